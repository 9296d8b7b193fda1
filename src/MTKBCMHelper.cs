/*
 * Maps DUT serial ports to board DUT numbers and drives the reset and mode-select pins on a
 * programming board so each DUT starts in a chosen startup mode. InitDutPorts fills static state,
 * the port list and its index map, which GetDutNum reads through RemapDutNum. SetSerialPort stores
 * the helper port that ResetDutTo and QueryResetDutTo use to get a ProgBoard instance. Both then
 * hand pin work to the configured mode selector, and ResetDutToApp wraps ResetDutTo with optional
 * checks that the application is running. InitDutPorts must run before any DUT number lookup, and
 * SetSerialPort must run before resets when the board type is MTKBoard.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;


namespace BravoNix
{
    public class MTKBCMHelper
    {
        /// <summary>
        /// Set from the remap string in InitDutPorts, where "auto" sets it and anything else clears
        /// it; when set, the map stays the identity.
        /// </summary>
        static private bool gAutoRebuildDutNumMap = false;
        /// <summary>
        /// Board port stored by SetSerialPort; while it is null, resets and queries on an
        /// MTKBoard-type board fail early.
        /// </summary>
        static private MTKSerialPort gVELLELORHelperSPort = null;
        static private List<MTKSerialPort> gDutPorts = new List<MTKSerialPort>();
        /// <summary>
        /// Indexed by a port's position in gDutPorts and holding that DUT's zero-based number;
        /// InitDutPorts replaces it with an array sized to the port count.
        /// </summary>
        static private int[] gDutIdxMap = new int[MTKBCMHelper.BCMHELPER_MAX_DUT_COUNT];

        public const int BCMHELPER_DUT_NO_ALL = 0;
        public const int BCMHELPER_MAX_DUT_COUNT = 16;

        ///===========================
        /// DUT number remapping
        //============================
        public static void InitDutPorts(List<MTKSerialPort> DutPorts, String DutNumRemapStr, LogManager Log = null, Object Sender = null)
        {
            gDutPorts = DutPorts;
            // Map length equals the port count, so DumpDutNum2PortMap and RemapDutNum can index
            // both with the same i.
            gDutIdxMap = new int[DutPorts.Count];

            String[] remapStrSet;
            // ToLower makes the match case-insensitive, so "AUTO" also selects the identity map; a
            // null string throws here.
            if (DutNumRemapStr.ToLower() == "auto")
            {
                gAutoRebuildDutNumMap = true;
                remapStrSet = new String[0];
            }
            else
            {
                gAutoRebuildDutNumMap = false;
                // Split on single spaces, so a double space yields an empty entry that fails
                // conversion and leaves that port on identity while shifting later entries by one
                // position.
                remapStrSet = DutNumRemapStr.Trim().Split(' ');
            }

            for (int i = 0; i < gDutIdxMap.Length; i++)
            {
                // Identity is the default for every port, and only a valid remap entry overrides
                // it; entries beyond the port count are ignored.
                gDutIdxMap[i] = i;
                if (!gAutoRebuildDutNumMap && (i < remapStrSet.Length))
                {
                    try
                    {
                        // Entries are one-based, so with three ports "3 1 2" gives the map [2,0,1]
                        // and the first port becomes DUT#3; "0" or "9" is out of range and keeps
                        // identity, and non-numeric text throws, is caught and keeps identity.
                        // Duplicate entries are accepted as given, so two ports can resolve to the
                        // same DUT number.
                        int DutIdxFromRemapString = Convert.ToInt32(remapStrSet[i]) - 1;
                        if ((DutIdxFromRemapString >= 0) && (DutIdxFromRemapString < gDutIdxMap.Length))
                            gDutIdxMap[i] = DutIdxFromRemapString;
                    }
                    catch { }
                }
            }
        }

        public static void DumpDutNum2PortMap(LogManager Log, Object Sender = null)
        {
            int cnt = 0;
            if (null != Log)
            {
                Log.PrintLog(Sender, "===TEST[" + cnt.ToString() + "] Dut Setting===", LogDetailLevel.LogRelevant); cnt++;
                for (int i = 0; i < gDutIdxMap.Length; i++)
                {
                    // Closed ports are skipped, so the log lists only open DUTs with their
                    // one-based mapped numbers.
                    if (!gDutPorts[i].IsOpen) continue;
                    Log.PrintLog(Sender, " DUT#" + (gDutIdxMap[i] + 1).ToString() + " Serial Number: " + gDutPorts[i].SN + " " + gDutPorts[i].PortName, LogDetailLevel.LogRelevant);     
                }
                Log.PrintLog(Sender, "======================", LogDetailLevel.LogRelevant);
            }
        }


        ///===========================
        /// Interfaces
        //============================
        public static int GetDutNum(MTKSerialPort DutSPort, LogManager Log = null, Object Sender = null)
        {
            int DutIdx = 0;
            // Finds the port's position by == against the list from InitDutPorts; that position is
            // then translated through the remap table.
            for (DutIdx = 0; DutIdx < gDutPorts.Count; DutIdx++)
            {
                if (gDutPorts[DutIdx] == DutSPort) break;
            }
            if (DutIdx >= gDutPorts.Count)
            {
                if (Log != null) Log.PrintLog(Sender, "Can't find the Dut# of " + DutSPort.PortName, LogDetailLevel.LogRelevant);
                // Returning 0 for an unknown port lets callers treat any result of 0 or less as
                // failure, since RemapDutNum reports out-of-range with -1.
                return 0;
            }

            int DutNum = RemapDutNum(DutIdx, Log, Sender);

            if ((DutNum <= 0) && (Log != null))
                Log.PrintLog(Sender, "Can't find the mapped Dut# of " + DutSPort.PortName, LogDetailLevel.LogRelevant);

            return DutNum;
        } 


        private static int RemapDutNum(int DutIdx, LogManager Log = null, Object Sender = null)
        {
            int DutNum = DutIdx + 1;
            // The mapping is logged only when it differs from identity; in both branches DutNum
            // ends up as the map value plus one.
            if (DutIdx != gDutIdxMap[DutIdx])
            {
                DutNum = gDutIdxMap[DutIdx] + 1;
                if (Log != null) Log.PrintLog(Sender, "Map DUT#" + (DutIdx + 1).ToString() + " to DUT#" + DutNum.ToString(), LogDetailLevel.LogEverything);
            }
            else
            {
                DutNum = DutIdx + 1;
            }
            // With a map of length 4 the valid numbers are 1 to 4; any other value returns -1.
            if ((DutNum > gDutIdxMap.Length) || (DutNum <= 0))
            {
                if (Log != null) Log.PrintLog(Sender, "Dut number is out of range: " + DutNum.ToString(), LogDetailLevel.LogEverything);
                return -1;
            }
            return DutNum;
        }


        public static bool SetSerialPort(MTKSerialPort HelperSPort, LogManager Log = null, Object Sender = null)
        {
            if (HelperSPort == null) return false;
            gVELLELORHelperSPort = HelperSPort;

            // The board type is given explicitly as MTKBoard here, not read from
            // ProgBoardParams.Default.Type as the reset methods do.
            ProgBoard ProgBoard = ProgBoard.GetInstance(gVELLELORHelperSPort, Log, ProgBoardParams.ProgBoardType.MTKBoard);

            // assert a XRES with some delay	 
            bool Ret = true;
            if (!ProgBoard.PullDutPin(17, DutPinName.XRES, PullState.Low, 50)) Ret = false;            
            // Both pulls are always attempted, low then high with 50 each, and the result is false
            // if either fails.
            if (!ProgBoard.PullDutPin(17, DutPinName.XRES, PullState.High, 50))Ret = false;//force reset all

            return Ret;

        }

        public static bool ResetDutToApp(MTKSerialPort DutSPort, LogManager Log, Object Sender,  int SoftResetConfirmCnt, int DelayMsAfterAppLaunch=0)
        {
            // reset DUT to App mode, and check the APP is running or not
			int ConfirmCnt = SoftResetConfirmCnt;            
			// VELLELOR20737 always skips confirmation, so it gets exactly one reset, and that reset's
			// result is returned.
			if (VELLELORDutProperties.Default.ChipModel == VELLELORChipModel.VELLELOR20737)
				SoftResetConfirmCnt = 0;

			// For the chip model above this is 0, so the loop body runs once without any check and
			// Res keeps that reset's result.
			ConfirmCnt = SoftResetConfirmCnt;
			bool Res = false;
            do
            {
                // Every pass starts with a fresh reset, so a confirm count of 3 gives up to three
                // reset-and-check rounds.
                Res = ResetDutTo(DutSPort, Log, Sender, 
                    VELLELORStartupMode.App,DelayMsAfterAppLaunch);

                // Any successful check below returns true at once, whatever ResetDutTo returned in
                // that round.
                if (ConfirmCnt > 0)
                {
                    int cmdId;
                    // A negative dedicated ID means none is set, so the application-wide setting
                    // chooses the check.
                    if(VELLELORDutProperties.Default.DedicatedCheckAppCmdID<0)
                        cmdId = Properties.Settings.Default.CheckAppCmdID;
                    else
                        cmdId = VELLELORDutProperties.Default.DedicatedCheckAppCmdID;

                    if (cmdId == 2)
                    {
                        // With check ID 2 nothing is queried from the DUT; after a 300 ms wait the
                        // reset counts as confirmed.
                        System.Threading.Thread.Sleep(300);
                        return true;
                    }
                    else if (cmdId == 1)
                    {
                        //need to check the FW is correctly loaded                     
                        if (HCISupport.Reset(DutSPort, Log, Sender) == true)
                            return true;
                    }
                    else
                    {
                        byte[] out_data;
                        // Other check IDs read the BD address, retrying once; any non-null result
                        // confirms the application is running.
                        out_data = DutSPort.GetBDAddress();
                        if(out_data == null) out_data = DutSPort.GetBDAddress(); //Try again
                       
                        if (out_data != null) 
                            return true;
                    }
                    // Log is used here without a null test, so callers passing confirmations need
                    // a LogManager.
                    Log.PrintLog(Sender, "ResetDutToApp fail, Comfirmed " + ConfirmCnt.ToString(), LogDetailLevel.LogRelevant);
                    ConfirmCnt--;
                }

            } while (ConfirmCnt > 0);

            // When confirmations were asked for and every one failed, the reset counts as failed.
            if (SoftResetConfirmCnt > 0) Res = false;
            if (Res == false)
            {
                Log.PrintLog(Sender, "ResetDutToApp&Comfirm " + SoftResetConfirmCnt.ToString() + " Fail " + DutSPort.ToString(),
                    LogDetailLevel.LogRelevant);
            }
            return Res;
        }

        public static bool QueryResetDutTo(MTKSerialPort DutSPort, LogManager Log = null, Object Sender = null,
         VELLELORStartupMode StartupMode = VELLELORStartupMode.Normal)
        {
            // Same precondition checks as ResetDutTo, but no pins are driven; only the board's pin
            // table is consulted.
            if (VELLELORDutProperties.Default.ModeSwitchMethod != VELLELORModeSwitchMethod.VELLELORHelper)
            {
                if (Log != null) Log.PrintLog(Sender, "QueryResetDutTo Fail. VELLELORHelper is not supported.", LogDetailLevel.LogRelevant);
                return false;
            }

            if (ProgBoardParams.Default.Type == ProgBoardParams.ProgBoardType.MTKBoard)
            {
                if (gVELLELORHelperSPort == null)
                {
                    if (Log != null) Log.PrintLog(Sender, "QueryResetDutTo Fail. Multiplexor port is not Initialized!", LogDetailLevel.LogRelevant);
                    return false;
                }
            }
            
            int DutNum = GetDutNum(DutSPort, Log, Sender);
            if (DutNum <= 0)
            {
                if (Log != null) Log.PrintLog(Sender, "QueryResetDutTo Fail. Failed to get DutNum of" + DutSPort.ToString() + " to " + StartupMode.ToString(), LogDetailLevel.LogEverything);
                return false;
            }

            MTKSerialPort ProgBoardPort;
            // For combined-port board types the board is reached through the DUT's own port,
            // otherwise through the stored helper port.
            if (ProgBoardParams.IsCombinedPort_SAMI265(ProgBoardParams.Default.Type))
                ProgBoardPort = DutSPort;//Special configuration for WLBGA
            else
                ProgBoardPort = gVELLELORHelperSPort;

            ProgBoard ProgBoard = ProgBoard.GetInstance(ProgBoardPort, Log, ProgBoardParams.Default.Type);
            // True when the board reports a pin number above 0 for SDA on the mapped DUT.
            return (ProgBoard.GetPinNo(DutNum, DutPinName.SDA) > 0);
        }

        public static bool ResetDutTo(MTKSerialPort DutSPort, LogManager Log = null, Object Sender = null,
          VELLELORStartupMode StartupMode = VELLELORStartupMode.Normal, int DelayMsAfterAppLaunch = 0)
        {
            // assume that the gVELLELORHelperSPort is already opened
            if (VELLELORDutProperties.Default.ModeSwitchMethod != VELLELORModeSwitchMethod.VELLELORHelper)
            {
                if (Log != null) Log.PrintLog(Sender, "ResetDutTo Fail. VELLELORHelper is not supported.", LogDetailLevel.LogRelevant);
                return false;
            }

            if (ProgBoardParams.Default.Type == ProgBoardParams.ProgBoardType.MTKBoard)
            {
                if (gVELLELORHelperSPort == null)
                {
                    if (Log != null) Log.PrintLog(Sender, "ResetDutTo Fail. Multiplexor port is not Initialized!", LogDetailLevel.LogRelevant);
                    return false;
                }
            }
            
            int DutNum = GetDutNum(DutSPort, Log, Sender);
            if (DutNum <= 0)
            {
                if (Log != null) Log.PrintLog(Sender, "ResetDutTo Fail. Failed to get DutNum of" + DutSPort.ToString() + " to " + StartupMode.ToString(), LogDetailLevel.LogEverything);
                return false;
            }

            bool ret = false;
            try
            {
                // When enabled, the DUT port is closed across the reset, and the finally block
                // reopens it even after an exception.
                if (Properties.Settings.Default.ClosePortBeforeReset)
                    DutSPort.CloseIt();

                // The delay is the settings override when positive, else 500, raised to the
                // caller's value when larger: with no override and 800 requested it is 800, and
                // with an override of 1000 and 800 requested it stays 1000.
                int DelayMs = Properties.Settings.Default.AppLaunchTimeOverride > 0 ? 
                    Properties.Settings.Default.AppLaunchTimeOverride : 500;
                if (DelayMsAfterAppLaunch > DelayMs)
                    DelayMs = DelayMsAfterAppLaunch;

                MTKSerialPort ProgBoardPort;
                if (ProgBoardParams.IsCombinedPort_SAMI265(ProgBoardParams.Default.Type))
                    ProgBoardPort = DutSPort;//Special configuration for WLBGA
                else
                    ProgBoardPort = gVELLELORHelperSPort;

                ProgBoard ProgBoard = ProgBoard.GetInstance(ProgBoardPort, Log, ProgBoardParams.Default.Type);

                // The mode selector gets the mapped DUT number, not the port's list position, so
                // remapping changes which DUT on the board is reset.
                ret = VELLELORDutProperties.Default.ModeSelector.ResetDutTo(
                    ProgBoard, DutNum,StartupMode, DelayMs);

            }
            catch (Exception ex)
            {
                // An exception leaves ret false, so a failed reset or reopen reports failure after
                // logging.
                if (Log != null) Log.PrintLog(Sender,
                   "ResetDutTo Fail. Exception on reopen DUT UART after resetting " + ex.ToString(), LogDetailLevel.LogRelevant);
            }
            finally
            {
                if (Properties.Settings.Default.ClosePortBeforeReset)
                    //for DLL missing issue, the driver needs time to be ready when usb changed using memebuster
                    DutSPort.OpenIt();
            }

            return ret;
        }

        //=================================================================
        // board testing
        // power on during SS detect and BS measured
        //=================================================================
        public static bool PullModeSelectPinPrePostPowerSwitch(MTKSerialPort ProgBoardPort, MTKSerialPort DutSPort,
               LogManager Log = null,  Object Sender = null, 
               bool PrePowerSwitch =true, VELLELORStartupMode StartupMode = VELLELORStartupMode.Normal)
        {
            String FuncStr = "PullModeSelPin " + StartupMode.ToString() + (PrePowerSwitch ? " Pre-PowerSwith" : " Post-PowerSwith");
            // A null DUT port means all DUTs: one slot per configured DUT count, else a single
            // slot for the given port.
            int[] DutNums = new int[DutSPort == null ?
                Properties.Settings.Default.NumDUTs : 1];

            if (VELLELORDutProperties.Default.ModeSwitchMethod != VELLELORModeSwitchMethod.VELLELORHelper)
            {
                if (Log != null) Log.PrintLog(Sender, FuncStr + " Fail. VELLELORHelper reset is not supported.", LogDetailLevel.LogRelevant);
                return false;
            }

            // Unlike ResetDutTo, the board port comes from the caller and is required for every
            // board type.
            if (ProgBoardPort == null)
            {
                if (Log != null) Log.PrintLog(Sender, FuncStr + " Fail. Multiplexor port for VELLELORResetHelper is not Initialized!", LogDetailLevel.LogRelevant);
                return false;
            }

            for (int i = 0; i < DutNums.Length; i++)
            {      
                // In the all-DUTs case, slot numbers 1 to NumDUTs are used directly without the
                // remap table.
                if (DutSPort != null)
                    DutNums[i] = GetDutNum(DutSPort, Log, Sender);
                else
                    DutNums[i] = i + 1;
                // GetDutNum has logged why the port has no valid DUT number (0 would mean all DUTs).
                if (DutNums[i] <= 0) return false;

                ProgBoard ProgBoard = ProgBoard.GetInstance(ProgBoardPort, Log, ProgBoardParams.Default.Type);

                 bool ret;
                // Before the power switch the mode-select and XRES pins are held with 10; after it
                // they are released with 100.
                if (PrePowerSwitch)
                    ret =  VELLELORDutProperties.Default.ModeSelector.HoldModeSelAndXRES(ProgBoard, DutNums[i], 
                        StartupMode, 10);
                else 
                    ret = VELLELORDutProperties.Default.ModeSelector.ReleaseXRESAndModeSel(ProgBoard, DutNums[i],
                        StartupMode, 100);

                // A pin failure is logged and the loop continues with the next DUT.
                if (Log != null && !ret)
                    Log.PrintLog(Sender, FuncStr + " Fail Dut# " + DutNums[i].ToString() + " to " + StartupMode.ToString(),
                        LogDetailLevel.LogRelevant);
            }

            // This returns true whenever the mode switch, port and DUT number checks pass.
            // Per-DUT pin failures are only logged.
            return true;
        }
    }
}
