using System;
using System.Linq;
using System.Threading;

namespace BravoNix
{
    /// <summary>
    /// The base class of all supported auxiliary board (PSoC reset GPIO kit). 
    /// The class provides Pin control API on GPIO kit
    /// </summary>
    public class ProgBoard
    {
        public const int PROGKIT_ENTER_PIN_MODE_BAUDRATE = 1200;  /* Capable to reset to pin mode if autobaud */
        public const int PROGKIT_EXIT_PIN_MODE_BAUDRATE = 8000000;  /* Highest baudrate */

        /* Board type */
        protected ProgBoardParams.ProgBoardType Type;

        /* Utils class */
        public LogManager Log;

        protected MTKSerialPort CtrlPort;
        protected int SavedBaudrate;
        private bool InPinMode;

        /// <summary>
        /// Create a specific type of board instance
        ///    Note: The function has protection for protecting multiple BaseBoard creation on an identical port
        /// </summary>
        /// <param name="CtrlSerialPort">The port on PC which connects to the target GPIO control board</param>
        /// <param name="Logger">LogManager</param>
        /// <param name="BoardType">Board Type</param>
        /// <returns>ProgBoard instance</returns>
        public static ProgBoard GetInstance(MTKSerialPort CtrlSerialPort, LogManager Logger, ProgBoardParams.ProgBoardType BoardType)
        {
            // At most one ProgBoard is kept per port. Asking for a different type replaces the
            // stored instance, and the old instance is no longer reachable from the port.
            if ( CtrlSerialPort.BaseBoard == null ||  CtrlSerialPort.BaseBoard.Type != BoardType)
            {
                /* Create a new BaseBoard connecting on this port if not yet created */
                CtrlSerialPort.BaseBoard = new ProgBoard(BoardType, CtrlSerialPort, Logger);
            }


            return CtrlSerialPort.BaseBoard;
        }

        /// <summary>
        /// Create a Progamming board instance
        /// </summary>
        /// <param name="BoardType">The aux. HW type</param>
        /// <param name="CtrlSerialPort">The port on PC which connects to the target GPIO control board</param>
        /// <param name="Log">LogManager</param>
        private ProgBoard(ProgBoardParams.ProgBoardType BoardType, MTKSerialPort CtrlSerialPort, LogManager Logger)
        {
            // Log is never null after construction, so the other members use it without checks.
            if (Logger == null)
            {

                Log = new LogManager();
            }
            else
            {
                Log = Logger;
            }
           
            CtrlPort = CtrlSerialPort;
            Type = BoardType;
        }

      
        /// <summary>
        /// Pull Pin (Reset DUT to Pin mode)
        /// </summary>
        public virtual bool PrePullPin()
        {
            // Guard makes nested or repeated calls a no-op. Only the first PrePullPin switches the
            // port, and only the matching PostPullPin switches it back.
            if (InPinMode)
            {
                return true;
            }
            // The flag is set before the port is touched, so a port exception still leaves the
            // board marked as in pin mode. PostPullPin will then still try to exit.
            InPinMode = true;

            try
            {
                // The check uses the default board type from ProgBoardParams, not this instance's
                // Type. Boards on other port types skip the baud-rate switch entirely.
                if (ProgBoardParams.IsCombinedPort_SAMI265(ProgBoardParams.Default.Type))
                {
                    // The current rate is saved here and restored right after the 300 baud step.
                    // PostPullPin restores to this same saved value.
                    SavedBaudrate = CtrlPort.BaudRate;
                    CtrlPort.BaudRate = 300;
                    Log.PrintLog(this, "###Enter Pin Mode###", LogDetailLevel.LogEverything);
                    Thread.Sleep(50);
                    // Bytes received at 300 baud are discarded so they are not read later as a
                    // response to a pin command.
                    CtrlPort.DiscardInBuffer();
                    CtrlPort.BaudRate = SavedBaudrate;
                }
            }
            catch
            {
                // Avoid COMPort unavailable exception
            }
            return true;
        }

        /// <summary>
        /// Pull Pin (Reset DUT to release)
        /// </summary>
        public virtual bool PostPullPin()
        {
            if (!InPinMode)
            {
                return true;
            }
            InPinMode = false;

            try
            {
                if (ProgBoardParams.IsCombinedPort_SAMI265(ProgBoardParams.Default.Type))
                {
                    // The short switch to 9000000 baud is the exit signal. Reaching this line
                    // needs a prior PrePullPin on a combined port, because SavedBaudrate is only
                    // set there.
                    CtrlPort.BaudRate = 9000000;
                    Thread.Sleep(50);
                    CtrlPort.BaudRate = SavedBaudrate;
                    Log.PrintLog(this, "###Exit Pin Mode###", LogDetailLevel.LogEverything);

                }
            }
            catch
            {
                // Avoid COMPort unavailable exception
            }

            return true;
        }

        /// <summary>
        /// Converting from PinName to IO number
        /// </summary>
        /// <param name="DutNo">Dut No.</param>
        /// <param name="PinName">Request Pin Name</param>
        /// <returns></returns>
        public virtual int GetPinNo(int DutNo, DutPinName PinName) 
        {
            // Each array is indexed by (int)PinName, so the DutPinName values must stay within
            // 0..3. A larger value throws IndexOutOfRangeException. An entry of -1 means the board
            // has no such pin.
            int[] PinNos = null;
            switch (Type)
            {
                case ProgBoardParams.ProgBoardType.ProgKit013025: 
                    PinNos = new int[4] {1, -1, 2, 3}; 
                    break;
                case ProgBoardParams.ProgBoardType.ProgKit343026:
                    PinNos = new int[4] { 1, 2, -1, 3 };
                    break;
                case ProgBoardParams.ProgBoardType.ProgKit423028:
                    PinNos = new int[4] { 1, 2, -1, -1 };
                    break;
                case ProgBoardParams.ProgBoardType.ProgKit353027:
                    PinNos = new int[4] { 1, 2, -1, 3 };
                    break;
                case ProgBoardParams.ProgBoardType.MTKBoard:
                    // The pin numbers depend on DutNo. DUT 1 gives pins {2, 1, 1, -1}; DUT 2 gives
                    // {4, 3, 3, -1}. The other board types ignore DutNo.
                    PinNos = new int[4] { DutNo * 2, DutNo * 2 - 1, DutNo * 2 - 1, -1 };
                    break;
                   
            }
            if (PinNos != null)
            {
                return PinNos[(int)PinName];
            }
            // An unlisted board type maps every pin to -1, so PullDutPin reports the pin as
            // unsupported.
            return -1;
        }

       
        /// <summary>
        /// Pull the DUT Pin
        ///    Instruction: 
        ///    Set DUT pin Command Format: 0PPPPPPS
        ///    Pull resp. Format: 001PPPPP
        ///    PPPPP = pin no. (0x01access Pin0, 0x02access Pin 1, etc.)
        ///    S = State (0=tri-state, 1=set pin)
        /// </summary>
        /// <param name="PinNo">Pin Number. (1 = first pin, 2 = second pin, up to 31)</param>
        /// <param name="PullTo">
        ///   ePullState.High: Set the pin High
        ///   ePullState.Low: Set the pin Low
        ///   ePullState.High_HighZ: Set tri-state, Set the pin High
        ///   ePullState.Low_HighZ: Set tri-state, Set the pin Low
        /// </param>
        /// <param name="WaitTime">
        ///   Delay in ms after pull pin
        /// </param>
        /// <returns></returns>
        public virtual bool PullDutPin(int DutNo, DutPinName PinName, PullState PullTo, int WaitTime=50)
        {
            ProgBoardParams.ProgBoardType BoardType = Type;
            // An unset board type (the enum default) sends nothing and fails at once.
            if (BoardType == default(ProgBoardParams.ProgBoardType))
            {
                return false;
            }

            // Only MTKBoard uses the SAMI211 encoding. Every other board type uses the SAMI265
            // encoding.
            if (BoardType == ProgBoardParams.ProgBoardType.MTKBoard)
            {
                return PullDutPin_SAMI211(DutNo, PinName, PullTo, WaitTime);
            }

            return PullDutPin_SAMI265(DutNo, PinName, PullTo, WaitTime);
        }


        /// <summary>
        /// Pull the DUT Pin
        ///    Instruction:  VELLELORHelper
        ///    Pull Cmd Format: 0NNNNNNS
        ///    Pull resp. Format: 1NNNNNNV
        ///         N = pin no. (0x02access Pin0, 0x04access Pin 1, etc.)
        ///         S = State (0=tri-state, 1=set pin)
        ///         V = Value (0=low, 1=high, resp only)
        /// </summary>
        /// <param name="DutNo">1 or 2</param>
        /// <param name="PinName">
        ///         DutPinName.XRES
        ///         DutPinName.CTS
        ///         DutPinName.SDA
        ///         DutPinName.UART_RX
        /// </param>
        /// <param name="PullTo">
        ///   ePullState.High: Set the pin High
        ///   ePullState.Low: Set the pin Low
        ///   ePullState.High_HighZ: Set tri-state, Set the pin High
        ///   ePullState.Low_HighZ: Set tri-state, Set the pin Low
        /// </param>
        /// <param name="WaitTime">Delay in ms after pull pin</param>
        /// <returns></returns>
        public virtual bool PullDutPin_SAMI211(int DutNo, DutPinName PinName, PullState PullTo, int WaitTime = 50)
        {
            /* Mapping PinName to PinNO */
            var PinNo = GetPinNo(DutNo, PinName);

            /* Log message */
            string Msg = string.Format("Pull Dut#{0} {1}_Pin to {2}", DutNo.ToString(), PinName, PullTo);
            Log.PrintLog(this, Msg, LogDetailLevel.LogEverything);

            // An unmapped pin returns false without touching the port. Mode-select callers ignore
            // this result, so a missing pin only shows in the log.
            if (PinNo < 0)
            {
                Log.PrintLog(this, PinName.ToString() + " is not supported.", LogDetailLevel.LogRelevant);
                return false;
            }


            try
            {
                /* Prepare Command */
                byte[] PullCmd = new byte[] { (byte)(PinNo << 1) };
                // PullState.Low has no case here, so its command byte is just PinNo << 1. For
                // example, pin 2 Low sends 0x04, and pin 2 High sends 0x04 | 0x01 = 0x05.
                switch (PullTo)
                {
                    case PullState.High:
                        PullCmd[0] |= 0x01; /* Set High */
                        break;
                    case PullState.High_HighZ:
                        PullCmd[0] |= 0x81; /* TeirState, Set High */

                        break;
                    case PullState.Low_HighZ:
                        PullCmd[0] |= 0x50; /* TeirState, Set Low */
                        break;
                }
                int Resp = PullCmd[0];

                // The lock on the shared port keeps each write and its one-byte echo together.
                // Another board instance on the same port cannot interleave its own command.
                lock (CtrlPort)
                {
                    // With a 200 ms timeout, a board that never answers makes ReadByte throw a
                    // TimeoutException. The catch below turns this into false.
                    CtrlPort.ReadTimeout = 200;

                    /* Write Command to Control board. */
                    Log.PrintLog(this, "Writting VELLELORHelper Cmd: " + PullCmd[0].ToString("X02"), LogDetailLevel.LogEverything);
                    // Stale output is dropped so only this single command byte goes out.
                    CtrlPort.DiscardOutBuffer();
                    CtrlPort.Write(PullCmd, 0, PullCmd.Length);
                    // The wait comes before the read. The caller's WaitTime is therefore a settle
                    // time for the pin, not just a response timeout.
                    Thread.Sleep(WaitTime);

                    /* Check Resp */
                    Resp = CtrlPort.ReadByte();
                    // The board must echo the exact command byte. Any other byte is a failure, and
                    // leftover input is discarded so it cannot match the next command.
                    if (Resp != PullCmd[0])
                    {

                        Log.PrintLog(this, "Fail to " + Msg + ", Resp from VELLELORHelper: " + Resp.ToString("X02"), LogDetailLevel.LogRelevant);
                        CtrlPort.DiscardInBuffer();
                        return false;
                    }
                   
                }
            }
            catch (Exception e)
            { 
                /* Exception: In case COM Port access failure */
                Log.PrintLog(this, "Exception on " + Msg + e.ToString(), LogDetailLevel.LogRelevant);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Pull the DUT Pin
        ///    Instruction:  VELLELORHelper
        ///    Set DUT pin Command Format: 0PPPPPPS
        ///    Pull resp. Format: 001PPPPP
        ///         N = pin no. (0x02access Pin0, 0x04access Pin 1, etc.)
        ///         S = State (0=tri-state, 1=set pin)
        ///         V = Value (0=low, 1=high, resp only)
        /// </summary>
        /// <param name="DutNo">1 or 2</param>
        /// <param name="PinName">
        ///         DutPinName.XRES
        ///         DutPinName.CTS
        ///         DutPinName.SDA
        ///         DutPinName.UART_RX
        /// </param>
        /// <param name="PullTo">
        ///   ePullState.High: Set the pin High
        ///   ePullState.Low: Set the pin Low
        ///   ePullState.High_HighZ: Set tri-state, Set the pin High
        ///   ePullState.Low_HighZ: Set tri-state, Set the pin Low
        /// </param>
        /// <param name="WaitTime">
        ///   Delay in ms after pull pin
        /// </param>
        /// <returns></returns>
        public virtual bool PullDutPin_SAMI265(int DutNo, DutPinName PinName, PullState PullTo, int WaitTime = 50)
        {
            /* Mapping PinName to PinNO */
            var PinNo = GetPinNo(DutNo, PinName);

            /* Log message */
            string Msg = string.Format("Pull Dut#{0} {1}_Pin to {2}", DutNo.ToString(), PinName, PullTo);
            Log.PrintLog(this, Msg,  LogDetailLevel.LogEverything);


            if (PinNo < 0)
            {
                Log.PrintLog(this, PinName.ToString() + " is not supported.", LogDetailLevel.LogRelevant);
                return false;
            }

            try
            {
                /* Prepare Command */
                byte[] PullCmd = new byte[] { (byte)(PinNo << 1) };
                switch (PullTo)
                {
                    case PullState.High:
                        PullCmd[0] |= 0xC1; /* Set High */
                        break;
                    case PullState.Low:
                        PullCmd[0] |= 0xC0; /* Set Low */
                        break;
                    case PullState.High_HighZ:
                        PullCmd[0] |= 0x41; /* TeirState, Set High */

                        break;
                    case PullState.Low_HighZ:
                        PullCmd[0] |= 0x40; /* TeirState, Set Low */
                        break;
                }
                int Resp = PullCmd[0];

                lock (CtrlPort)
                {
                    CtrlPort.ReadTimeout = 200;

                    /* Write Command to Control board. */
                    Log.PrintLog(this, "Writting VELLELORHelper Cmd: " + PullCmd[0].ToString("X02"), LogDetailLevel.LogEverything);
                    CtrlPort.DiscardOutBuffer();
                    CtrlPort.Write(PullCmd, 0, PullCmd.Length);
                    Thread.Sleep(WaitTime);

                    /* Check Resp */
                    Resp = CtrlPort.ReadByte();
                    // A mismatch here is logged only at LogEverything detail, unlike the SAMI211
                    // path, which logs it at LogRelevant.
                    if (Resp != PullCmd[0])
                    {
                        Log.PrintLog(this, "Warnning! Invalid " + Msg + " resp from VELLELORHelper: " + Resp.ToString("X02"), LogDetailLevel.LogEverything);
                        CtrlPort.DiscardInBuffer();
                        return false;
                    }
                   
                }
            }
            catch (Exception e)
            { 
                /* Exception: In case COM Port access failure */
                Log.PrintLog(this, 
                    "Exception on " + Msg + e.ToString(), 
                    LogDetailLevel.LogRelevant);
                return false;

            }
            return true;
        }


        public override string ToString()
        {
            // Example output is "#MTKBoardCOM3": the type and port name are joined with no
            // separator.
            return "#" + Type.ToString() + CtrlPort.PortName;
        }
    }

    /// <summary>
    /// ModeSelection Base Class. Provides API's used to Reset DUT
    /// </summary>
    public abstract class ModeSelect
    {
        /// <summary>
        /// Hold XRES and pull PinName to hold Firmware mode
        /// </summary>
        /// <param name="Board">Auxiliary Programming Board to control pin HW </param>
        /// <param name="DutNo">1 or 2 on SAMI-265</param>
        /// <param name="Mode">Mode</param>
        /// <param name="XRESHoldTime">Hold XRES to Low for time(ms) </param>
        /// <returns></returns>
        public abstract bool HoldModeSelAndXRES(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int XRESHoldTime = 10);

        /// <summary>
        /// Release XRES and pull PinName to release Firmware mode
        /// </summary>
        /// <param name="Board">Auxiliary Programming Board to control pin HW </param>
        /// <param name="DutNo">1 or 2 on SAMI-265</param>
        /// <param name="Mode">0: HCI mode, 1: App mode</param>
        /// <param name="FWReadyTime">Wait for FW bootup</param>
        /// <returns></returns>
        public abstract bool ReleaseXRESAndModeSel(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int FWReadyTime = 100);

        /// <summary>
        /// Reset DUT to Mode
        /// </summary>
        /// <param name="Board">Auxiliary Programming Board to control pin HW</param>
        /// <param name="DutNo">1 or 2 on SAMI-265</param>
        /// <param name="Mode">Target Mode, HCI or APP mode</param>
        /// <param name="WaitTime">Wait for FW bootup after mode reset</param>
        /// <returns></returns>
        public virtual bool ResetDutTo(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int WaitTime)
        {
            // Pin mode is entered once around both steps. PostPullPin below always runs, whatever
            // the result, so the board never stays in pin mode after a reset.
            Board.PrePullPin();

            // The non-short-circuit | always runs the release step, even when the hold step
            // returned false, so XRES is never left held low by this method. The status is true if
            // either step returned true. Both steps only return false for an unsupported mode;
            // failed pin pulls are not counted.
            bool status = HoldModeSelAndXRES(Board, DutNo, Mode, 10) 
                | ReleaseXRESAndModeSel(Board, DutNo, Mode, WaitTime);

            Board.PostPullPin();

            if (status == false)
            {
                Board.Log.PrintLog(this, 
                      "Fail to reset DUT#" + DutNo.ToString() + " to " + Mode.ToString(),
                      LogDetailLevel.LogRelevant);
                return status;
            }

            Board.Log.PrintLog(this, "Reset DUT#" + DutNo.ToString() + " to " + Mode.ToString(), LogDetailLevel.LogRelevant);
            return status;
        }
    }

    public class ModeSelectVELLELOR20719 : ModeSelect

    {
        public override bool HoldModeSelAndXRES(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int XRESHoldTime = 10)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.CTS;
                    State = PullState.High;
                    break;
                case VELLELORStartupMode.Recover:
                default:
                    return false;
            }

            // Locking the board keeps the mode pin and XRES pulls of one DUT from interleaving
            // with another thread using the same board. The hold sleep runs outside the lock.
            lock (Board)
            {
                // The mode pin is set before XRES goes low, so the level is already stable while
                // the chip is held in reset.
                Board.PullDutPin(DutNo, PinName, State, 50);
                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.Low, 50);
            }
            System.Threading.Thread.Sleep(XRESHoldTime); // Delay, Mode selection requires time to hold
            return true;
        }

        public override bool ReleaseXRESAndModeSel(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int FWReadyTime)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    // HCI always waits 100 ms, whatever FWReadyTime was passed. App mode uses the
                    // caller's value.
                    FWReadyTime = 100;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.Recover:
                default:
                    return false;

            }

            /* Release XRES */
            lock (Board)
            {
                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.High, 50);
            }

            System.Threading.Thread.Sleep(FWReadyTime); // Necessary

            lock (Board)
            {
                // In HCI mode CTS is left driven low after release. Only App mode drives CTS low
                // again after boot.
                if (Mode != VELLELORStartupMode.HCI)
                {
                    Board.PullDutPin(DutNo, PinName, State, 50);
                }
            }
            return true;
        }
    }

    public class ModeSelectVELLELOR20737 : ModeSelect
    {
        public override bool HoldModeSelAndXRES(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int XRESHoldTime = 10)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.UART_RX;
                    State = PullState.High;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.UART_RX;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.Recover:
                    PinName = DutPinName.SDA;
                    State = PullState.Low;
                    break;
                default:
                    return false;
            }

            lock (Board)
            {
                Board.PullDutPin(DutNo, PinName, State, 50);
                // The sleep between setting the mode pin and pulling XRES low is held inside the
                // lock. This family therefore waits for XRESHoldTime twice per reset.
                System.Threading.Thread.Sleep(XRESHoldTime); // Delay, Mode selection requires time to hold

                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.Low, 50);
            }
            System.Threading.Thread.Sleep(XRESHoldTime); // Delay, Mode selection requires time to hold
            
            return true;

        }

        public override bool ReleaseXRESAndModeSel(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int FWReadyTime = 100)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.UART_RX;
                    // Every mode ends by releasing the selection pin to tri-state, leaving it
                    // undriven for normal operation.
                    State = PullState.High_HighZ;
                    FWReadyTime = 100;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.UART_RX;
                    State = PullState.High_HighZ;
                    break;
                case VELLELORStartupMode.Recover:
                    PinName = DutPinName.SDA;
                    State = PullState.High_HighZ;
                    // Recover and HCI ignore the caller's FWReadyTime and wait a fixed 100 ms.
                    FWReadyTime = 100;
                    break;
                default:
                    return false;
            }

            /* 1. Release XRES */
            lock (Board)
            {
                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.High, 50);
            }

            System.Threading.Thread.Sleep(FWReadyTime); // Necessary, wait for FW bootup

            /* 2. Release mode selection pin */
            lock (Board)
            {
                Board.PullDutPin(DutNo, PinName, State, 50);
            }
            return true;
        }
    }

    public class ModeSelectVELLELOR20706 : ModeSelect
    {
        public override bool HoldModeSelAndXRES(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int XRESHoldTime = 10)
        {
            lock (Board)
            {

                switch (Mode)
                {
                    case VELLELORStartupMode.HCI:
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.High, 50);
                        break;
                    case VELLELORStartupMode.App:
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.High, 50);
                        break;
                    case VELLELORStartupMode.Recover:
                        // Recover drives both CTS and SDA low before reset. HCI and App need only
                        // CTS high.
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.Low, 50);
                        Board.PullDutPin(DutNo, DutPinName.SDA, PullState.Low, 50);
                        break;
                    default:
                        return false;
                }

                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.Low, 50);
            }

            System.Threading.Thread.Sleep(XRESHoldTime); // Delay, Mode selection requires time to hold
            return true;

        }

        public override bool ReleaseXRESAndModeSel(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int FWReadyTime)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.Recover:
                    PinName = DutPinName.SDA;
                    State = PullState.High_HighZ;
                    // The Recover release puts SDA into tri-state, but CTS stays low from the hold
                    // step.
                    FWReadyTime = 100;
                    break;
                default:
                    return false;
            }

            /* 1. Release XRES */
            lock (Board)
            {
                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.High, 50);
            }

            // The mode pin is released only after this boot wait. Releasing it earlier would
            // change the level sampled while the firmware starts.
            System.Threading.Thread.Sleep(FWReadyTime); // Necessary, CTS Pull to Low late after XRES High.

            /* 2. Release mode selection pin */
            lock (Board)
            {
                Board.PullDutPin(DutNo, PinName, State, 50);
            }
            return true;
        }
    }

    public class ModeSelectCYW20707_36PIN : ModeSelect
    {
        public override bool HoldModeSelAndXRES(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int XRESHoldTime = 10)
        {
            lock (Board)
            {
                switch (Mode)
                {
                    case VELLELORStartupMode.HCI:
                        // In HCI and App modes, both strap pins are tri-stated rather than driven,
                        // so external pulls set their levels during reset.
                        Board.PullDutPin(DutNo, DutPinName.SDA, PullState.High_HighZ, 50);
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.High_HighZ, 50);
                        break;
                    case VELLELORStartupMode.App:
                        Board.PullDutPin(DutNo, DutPinName.SDA, PullState.High_HighZ, 50);
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.High_HighZ, 50);
                        break;
                    case VELLELORStartupMode.Recover:
                        // Recover is the only mode here that actively drives pins: CTS low and SDA
                        // high.
                        Board.PullDutPin(DutNo, DutPinName.CTS, PullState.Low, 50);
                        Board.PullDutPin(DutNo, DutPinName.SDA, PullState.High, 50);
                        break;
                    default:
                        return false;
                }

                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.Low, 50);
            }

            System.Threading.Thread.Sleep(XRESHoldTime); // Delay, Mode selection requires time to hold
            return true;

        }

        public override bool ReleaseXRESAndModeSel(ProgBoard Board, int DutNo, VELLELORStartupMode Mode, int FWReadyTime)
        {
            DutPinName PinName;
            PullState State;

            switch (Mode)
            {
                case VELLELORStartupMode.HCI:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.App:
                    PinName = DutPinName.CTS;
                    State = PullState.Low;
                    break;
                case VELLELORStartupMode.Recover:
                    PinName = DutPinName.SDA;
                    State = PullState.High_HighZ;
                    // Recover uses a fixed 100 ms boot wait. HCI and App use the caller's
                    // FWReadyTime.
                    FWReadyTime = 100;
                    break;
                default:
                    return false;
            }

            /* 1. Release XRES */
            lock (Board)
            {
                Board.PullDutPin(DutNo, DutPinName.XRES, PullState.High, 50);
            }

            System.Threading.Thread.Sleep(FWReadyTime); // Necessary, CTS Pull to Low late after XRES High.

            /* 2. Release mode selection pin */
            lock (Board)
            {
                Board.PullDutPin(DutNo, PinName, State, 50);
            }
            return true;
        }
    }

}
