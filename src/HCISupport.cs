using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace BravoNix
{
    /// <summary>
    /// Sends HCI commands and reads HCI packets on a serial port. HCIDefs holds the constants and
    /// the packet layouts.
    /// </summary>
    public static class HCISupport
    {
        /// <summary>
        /// The rates AutoDetectBaudRateAndReset tries after the port's current one.
        /// </summary>
        public static readonly int[] DetectBaudRates = { 115200, 3000000, 1000000, 921600 };

        /// <summary>
        /// Writes a command packet (its first byte is the packet type, 0x01) and logs at most
        /// MaxLogBytes of it. DiscardInBuffer drops what the port received before.
        /// </summary>
        public static bool WriteHCICmd(MTKSerialPort SPort, LogManager Log, Object Sender, byte[] Cmd, int MaxLogBytes, bool DiscardInBuffer)
        {
            try
            {
                if (DiscardInBuffer)
                    SPort.DiscardInBuffer();
                Log.PrintLog(Sender, "HCI Cmd: " + FormatString(Cmd, MaxLogBytes), LogDetailLevel.LogEverything);
                SPort.Write(Cmd, 0, Cmd.Length);
                return true;
            }
            catch (Exception ex)
            {
                Log.PrintLog(Sender, "Failed to write HCI command to " + SPort.PortName + ": " + ex.Message, LogDetailLevel.LogRelevant);
                return false;
            }
        }

        /// <summary>
        /// Reads one packet of PacketType (4 for an event), skipping any bytes before it, and
        /// returns it whole: type, event code, length and parameters. Returns null when no whole
        /// packet came within TimeoutMs.
        /// </summary>
        public static byte[] ReadAPacketUntilTimeout(MTKSerialPort SPort, LogManager Log, Object Sender, byte PacketType, int TimeoutMs)
        {
            DateTime Deadline = DateTime.Now.AddMilliseconds(TimeoutMs);
            byte[] Header = new byte[3];
            int Got = 0;
            byte[] Packet = null;
            try
            {
                while (DateTime.Now < Deadline)
                {
                    if (SPort.BytesToRead == 0)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    byte b = (byte)SPort.ReadByte();
                    if (Packet == null)
                    {
                        if (Got == 0 && b != PacketType)
                            continue;
                        Header[Got++] = b;
                        if (Got == 3)
                        {
                            Packet = new byte[3 + Header[2]];
                            Buffer.BlockCopy(Header, 0, Packet, 0, 3);
                        }
                    }
                    else
                    {
                        Packet[Got++] = b;
                    }
                    if (Packet != null && Got == Packet.Length)
                    {
                        Log.PrintLog(Sender, "HCI Evt: " + FormatString(Packet, 32), LogDetailLevel.LogEverything);
                        return Packet;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.PrintLog(Sender, "Failed to read HCI packet from " + SPort.PortName + ": " + ex.Message, LogDetailLevel.LogRelevant);
                return null;
            }
            Log.PrintLog(Sender, "Timeout reading HCI packet from " + SPort.PortName, LogDetailLevel.LogEverything);
            return null;
        }

        /// <summary>
        /// HCI Reset; tried once more for each of Retries when the module doesn't complete it
        /// within a second. Other events that come first (test statistics) are passed over.
        /// </summary>
        public static bool Reset(MTKSerialPort SPort, LogManager Log, Object Sender, int Retries = 2)
        {
            byte[] Cmd = { 0x01, 0x03, 0x0C, 0x00 };
            byte[] Expected = { 0x04, 0x0E, 0x04, 0x01, 0x03, 0x0C, 0x00 };
            for (int i = 0; i <= Retries; i++)
            {
                if (!WriteHCICmd(SPort, Log, Sender, Cmd, 20, true))
                    return false;
                DateTime Deadline = DateTime.Now.AddMilliseconds(1000);
                byte[] Evt;
                while ((Evt = ReadAPacketUntilTimeout(SPort, Log, Sender, HCIDefs.HCI_UART_PREFIX_EVENT, (int)Math.Max(1, (Deadline - DateTime.Now).TotalMilliseconds))) != null)
                {
                    // The packet count byte is whatever the module reports.
                    if (Evt.Length == Expected.Length)
                        Expected[3] = Evt[3];
                    if (MemCmp(Expected, Evt) == 0)
                        return true;
                }
            }
            // Callers report the failure in their own terms; the connection check polls with it.
            Log.PrintLog(Sender, "HCI Reset failed on " + SPort.PortName, LogDetailLevel.LogEverything);
            return false;
        }

        /// <summary>
        /// Finds the rate the module answers HCI Reset at: the port's current rate first, then
        /// DetectBaudRates. With the helper board, the DUT is reset to StartupMode again before
        /// each further rate.
        /// </summary>
        public static bool AutoDetectBaudRateAndReset(MTKSerialPort SPort, LogManager Log, Object Sender, bool UseHelper, VELLELORStartupMode StartupMode, int DiscardBootupMsgDelayMs)
        {
            int Current = SPort.BaudRate;
            if (Reset(SPort, Log, Sender, 1))
                return true;
            foreach (int Rate in DetectBaudRates)
            {
                if (Rate == Current)
                    continue;
                if (UseHelper)
                {
                    MTKBCMHelper.ResetDutTo(SPort, Log, Sender, StartupMode, 0);
                    if (DiscardBootupMsgDelayMs > 0)
                    {
                        Thread.Sleep(DiscardBootupMsgDelayMs);
                        SPort.DiscardInBuffer();
                    }
                }
                SPort.BaudRate = Rate;
                if (Reset(SPort, Log, Sender, 1))
                {
                    Log.PrintLog(Sender, "DUT answers at " + Rate.ToString() + " baud", LogDetailLevel.LogRelevant);
                    return true;
                }
            }
            SPort.BaudRate = Current;
            return false;
        }

        /// <summary>
        /// Reads the token that the static data holds after the MFi-ID and setup ID: UUID (16
        /// bytes), token length (2 bytes, little-endian) and the token, given back as base64.
        /// </summary>
        public static bool ReadToken(MTKSerialPort SPort, LogManager Log, Object Sender, out string UUID, out string TokenB64)
        {
            UUID = "";
            TokenB64 = "";
            uint Addr = VELLELORDutProperties.Default.MFIDDownloadAddr + 8;
            byte[] Head = ReadRam(SPort, Log, Sender, Addr, 18);
            if (Head == null)
                return false;
            int Len = Head[16] + (Head[17] << 8);
            if (Len == 0 || Len == 0xFFFF)
                return true;
            byte[] Token = new byte[Len];
            for (int Done = 0; Done < Len; Done += 240)
            {
                int Chunk = Math.Min(240, Len - Done);
                byte[] Part = ReadRam(SPort, Log, Sender, Addr + 18 + (uint)Done, Chunk);
                if (Part == null)
                    return false;
                Buffer.BlockCopy(Part, 0, Token, Done, Chunk);
            }
            byte[] UUIDBytes = new byte[16];
            Buffer.BlockCopy(Head, 0, UUIDBytes, 0, 16);
            UUID = BLEMeshSupport.FormatUUIDOOBStr(UUIDBytes);
            TokenB64 = Convert.ToBase64String(Token);
            return true;
        }

        private static byte[] ReadRam(MTKSerialPort SPort, LogManager Log, Object Sender, uint Addr, int Len)
        {
            byte[] Cmd = { 0x01, 0x4D, 0xFC, 0x05, (byte)Addr, (byte)(Addr >> 8), (byte)(Addr >> 16), (byte)(Addr >> 24), (byte)Len };
            byte[] Expected = { 0x04, 0x0E, (byte)(Len + 4), 0x01, 0x4D, 0xFC, 0x00 };
            if (!WriteHCICmd(SPort, Log, Sender, Cmd, 20, true))
                return null;
            byte[] Evt = ReadAPacketUntilTimeout(SPort, Log, Sender, HCIDefs.HCI_UART_PREFIX_EVENT, 1000);
            if (Evt == null || Evt.Length != Len + 7 || MemCmp(Expected, Evt, Expected.Length) != 0)
                return null;
            byte[] Data = new byte[Len];
            Buffer.BlockCopy(Evt, 7, Data, 0, Len);
            return Data;
        }

        /// <summary>
        /// 0 when the buffers are equal: over their whole length (which must match) when Count is
        /// negative, else over their first Count bytes. Otherwise 1.
        /// </summary>
        public static int MemCmp(byte[] Buf1, byte[] Buf2, int Count = -1)
        {
            if (Buf1 == null || Buf2 == null)
                return 1;
            if (Count < 0)
            {
                if (Buf1.Length != Buf2.Length)
                    return 1;
                Count = Buf1.Length;
            }
            if (Buf1.Length < Count || Buf2.Length < Count)
                return 1;
            for (int i = 0; i < Count; i++)
            {
                if (Buf1[i] != Buf2[i])
                    return 1;
            }
            return 0;
        }

        public static string FormatString(byte[] Buf, int Count = -1)
        {
            return WICEDHCDFile.FormatString(Buf, Count);
        }

        public static byte[] StructToBytes<T>(T Struct, int Size) where T : struct
        {
            byte[] Bytes = new byte[Size];
            IntPtr Ptr = Marshal.AllocHGlobal(Math.Max(Size, Marshal.SizeOf(typeof(T))));
            try
            {
                Marshal.StructureToPtr(Struct, Ptr, false);
                Marshal.Copy(Ptr, Bytes, 0, Size);
            }
            finally
            {
                Marshal.FreeHGlobal(Ptr);
            }
            return Bytes;
        }

        public static T BytesToStruct<T>(byte[] Bytes, int Offset, int Length) where T : struct
        {
            int Size = Marshal.SizeOf(typeof(T));
            IntPtr Ptr = Marshal.AllocHGlobal(Size);
            try
            {
                Marshal.Copy(new byte[Size], 0, Ptr, Size);
                Marshal.Copy(Bytes, Offset, Ptr, Math.Min(Length, Size));
                return (T)Marshal.PtrToStructure(Ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(Ptr);
            }
        }
    }
}
