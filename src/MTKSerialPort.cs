using System;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace BravoNix
{
    /// <summary>
    /// A serial port to a module (host or DUT) or to a programming board.
    /// </summary>
    public class MTKSerialPort : SerialPort
    {
        public LogManager Log;

        /// <summary>
        /// The programming board reached through this port, made by ProgBoard.GetInstance.
        /// </summary>
        public ProgBoard BaseBoard;

        /// <summary>
        /// The serial number of the adapter behind the port, where the system reports one.
        /// </summary>
        public string SN = "";

        /// <summary>
        /// Set for the port of a host kit that can be reset by its watchdog.
        /// </summary>
        public bool MTKHost;

        public MTKSerialPort(LogManager Logger = null)
        {
            Log = (Logger == null) ? new LogManager() : Logger;
            BaudRate = 115200;
            ReadTimeout = 1000;
            WriteTimeout = 1000;
        }

        /// <summary>
        /// The port name and baud rate as "name,baud"; FindAndConnectPortByName reads it back.
        /// </summary>
        public string PortParamsDesc
        {
            get { return PortName + "," + BaudRate.ToString(); }
        }

        /// <summary>
        /// The number at the end of the port name: 5 for COM5, 3 for /dev/ttyUSB3; 0 without one.
        /// </summary>
        public int PortNum
        {
            get
            {
                Match m = Regex.Match(PortName, @"(\d+)$");
                return m.Success ? int.Parse(m.Groups[1].Value) : 0;
            }
        }

        /// <summary>
        /// RTS/CTS flow control.
        /// </summary>
        public bool FlowControl
        {
            get { return Handshake == Handshake.RequestToSend; }
            set { Handshake = value ? Handshake.RequestToSend : Handshake.None; }
        }

        public bool OpenIt()
        {
            try
            {
                if (!IsOpen)
                    Open();
                return true;
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Failed to open " + PortName + ": " + ex.Message, LogDetailLevel.LogRelevant);
                return false;
            }
        }

        public bool CloseIt()
        {
            try
            {
                if (IsOpen)
                    Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Failed to close " + PortName + ": " + ex.Message, LogDetailLevel.LogRelevant);
                return false;
            }
        }

        public bool IsMTKHost()
        {
            return MTKHost;
        }

        /// <summary>
        /// Restarts the host's firmware. The first call of a pair may leave the restart to be
        /// finished by a second call, after the DUT was reset.
        /// </summary>
        public bool WatchDogReset(bool Start, bool Finish)
        {
            if (!Finish)
                return true;
            return HCISupport.Reset(this, Log, this);
        }

        /// <summary>
        /// Reads the module's BD address (HCI Read BD_ADDR) in the order it comes on the wire,
        /// lowest byte first; null when the module doesn't answer.
        /// </summary>
        public byte[] GetBDAddress()
        {
            byte[] Cmd = { 0x01, 0x09, 0x10, 0x00 };
            byte[] Expected = { 0x04, 0x0E, 0x0A, 0x01, 0x09, 0x10, 0x00 };
            if (!HCISupport.WriteHCICmd(this, Log, this, Cmd, 20, true))
                return null;
            byte[] Evt = HCISupport.ReadAPacketUntilTimeout(this, Log, this, HCIDefs.HCI_UART_PREFIX_EVENT, 1000);
            if (Evt == null || Evt.Length != 13 || HCISupport.MemCmp(Expected, Evt, Expected.Length) != 0)
                return null;
            byte[] BDAddr = new byte[6];
            Buffer.BlockCopy(Evt, 7, BDAddr, 0, 6);
            return BDAddr;
        }

        /// <summary>
        /// Writes the module's BD address (vendor command 0xFC01), lowest byte first.
        /// </summary>
        public bool SetBDAddress(byte[] BDAddr)
        {
            byte[] Cmd = { 0x01, 0x01, 0xFC, 0x06, 0, 0, 0, 0, 0, 0 };
            byte[] Expected = { 0x04, 0x0E, 0x04, 0x01, 0x01, 0xFC, 0x00 };
            Buffer.BlockCopy(BDAddr, 0, Cmd, 4, 6);
            if (!HCISupport.WriteHCICmd(this, Log, this, Cmd, 20, true))
                return false;
            byte[] Evt = HCISupport.ReadAPacketUntilTimeout(this, Log, this, HCIDefs.HCI_UART_PREFIX_EVENT, 1000);
            return Evt != null && HCISupport.MemCmp(Expected, Evt) == 0;
        }

        public override string ToString()
        {
            return PortName;
        }
    }
}
