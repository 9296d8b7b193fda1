/*
 * Loads Intel HEX style firmware images as row lists, caches them by name, and edits the static
 * section: a run of data rows that holds TLV records such as a device address, UUID and OOB value.
 * Loading turns each line into a row and tallies payload sizes. A scan then derives the launch
 * address and, on request, gathers the static-section rows into ssRows. Edits parse those rows
 * into TLVs, reserialize them, swap the rows inside pRows and rescan. ssRows must only reference
 * objects held in pRows. Factories also build small generated images that hold an ID and a setup
 * code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace BravoNix
{
    public class WICEDHexFile
    {
        /// <summary>
        /// Native generator: GenStaticDataHexFileStr passes text in this buffer, then reads the
        /// returned number of bytes back from the same buffer as the hex output.
        /// </summary>
        [DllImport("hexgen2.dll")]
        private static extern int GenStaticHexStr(IntPtr pInOutBuf, int len);
        /// <summary>
        /// When Log or Sender is null, ShowErrorMsg and ShowDebugMsg write to the console instead.
        /// </summary>
        static public LogManager Log = null;
        static public Object Sender = new WICEDHexFile();

        /// <summary>
        /// CY_ERROR_FORMAT is returned only when a rescan changes the launch address or the TLV
        /// format.
        /// </summary>
        public const int CY_ERROR_FAILURE = -1;
        public const int CY_ERROR_SUCCESS = 0;
        public const int CY_ERROR_FORMAT = -2;

        public static void ShowErrorMsg(String str) 
        { 
            if(Log==null || Sender==null) Console.WriteLine("FATAL_ERROR! "+str); else Log.PrintLog(Sender, "FATAL_ERROR! "+str, LogDetailLevel.LogRelevant); 
        }
        public static void ShowDebugMsg(String str) 
        { 
            if (Log == null || Sender == null) Console.WriteLine(str); else Log.PrintLog(Sender, str, LogDetailLevel.LogEverything); 
        }

        /// <summary>
        /// Every accepted row in file order, non-data rows included; Save and DumpToString emit
        /// them in this order.
        /// </summary>
        protected List<WICED_HEX_ROW> pRows;
        /// <summary>
        /// Static-section rows, in pRows order and as the same objects held in pRows; empty unless
        /// a scan ran with ScanSS true.
        /// </summary>
        protected List<WICED_HEX_ROW> ssRows;
        /// <summary>
        /// Number of clones made from this file, used to give each clone a distinct _CloneN name.
        /// </summary>
        private int beClonedCnt;
        /// <summary>
        /// Largest data-row payload; UpdateSSBytes uses it as the row size for regenerated
        /// static-section rows.
        /// </summary>
        public byte maxWriteSize;
        private UInt32 totalPayloadSize; //Effective Payload Size not include Row-Head
        private int nonDataRowCount;

        /// <summary>
        /// Cache keyed by fullFileName; every access locks the list itself.
        /// </summary>
        private static List<WICEDHexFile> LoadedHEXFiles = new List<WICEDHexFile>();
        public static void ClearBufferedFile()
        {
            lock (LoadedHEXFiles)
            {
                LoadedHEXFiles.Clear();
            }
        }
        /// <summary>
        /// A cache hit returns the shared instance and ignores HexContent, calcSha256 and ScanSS,
        /// so a file first loaded without hashing or scanning stays that way. Failed loads return
        /// null and are not cached. Edits to a returned file change the cached object; Clone gives
        /// separate row objects.
        /// </summary>
        public static WICEDHexFile Load(String fwFileName, string HexContent = null, bool calcSha256 = false, bool ScanSS = false)
        {
            lock (LoadedHEXFiles)
            {
                foreach (WICEDHexFile hf in LoadedHEXFiles)
                {
                    // Exact string match, so two spellings of the same path make two entries.
                    if (hf.fullFileName == fwFileName)
                    {
                        return hf;
                    }
                }
                WICEDHexFile hexFile = new WICEDHexFile();
                if (HexContent == null)
                {
                    if (hexFile.LoadFile(fwFileName, calcSha256, ScanSS) != CY_ERROR_SUCCESS)
                    {
                        return null;
                    }
                }
                else if (hexFile.LoadHexStr(HexContent, fwFileName, ScanSS) != CY_ERROR_SUCCESS)
                {
                    return null;
                }

                LoadedHEXFiles.Add(hexFile);
                return hexFile;
            }
        }

        public string fullFileName;
        public string fileName;
        public string sha256 = "";
        public UInt32 LaunchAddress;
        public Boolean IsSS20706Format;
        /// <summary>
        /// Sentinel meaning no data row has set the launch address yet.
        /// </summary>
        public const UInt32 INVALID_LAUNCH_ADDRESS = 0xCCCCCCCC;

        /// <summary>
        /// One counter names both kinds of generated file, so their numbers never repeat across the
        /// two factories.
        /// </summary>
        private static int GeneratedMFIDHexFileCount=0;
        /// <summary>
        /// Seven-byte ASCII marker; a static section that starts with it has a 16-byte header and
        /// org-layout TLVs first.
        /// </summary>
        static byte[] Non706Header = new byte[] { (byte)'B', (byte)'R', (byte)'C', (byte)'M', (byte)'c', (byte)'f', (byte)'g' };

        private WICEDHexFile()
        {
            pRows = new List<WICED_HEX_ROW>();
            ssRows = new List<WICED_HEX_ROW>();
            maxWriteSize = 0;
            totalPayloadSize = 0;
            nonDataRowCount = 0;
            fullFileName = "null";
            fileName = "null";
            LaunchAddress = INVALID_LAUNCH_ADDRESS;
            IsSS20706Format = false;
            beClonedCnt = 0;
        }
        /// <summary>
        /// Builds new row objects and inserts _CloneN before the extension: the first clone of
        /// "fw.hex" is "fw_Clone0.hex", and the original's counter then rises. ssRows is rebuilt by
        /// position, so each original static-section row's index in the original pRows picks the
        /// matching copy.
        /// </summary>
        private WICEDHexFile(WICEDHexFile orgFile)
        {
            pRows = new List<WICED_HEX_ROW>();
            ssRows = new List<WICED_HEX_ROW>();
            maxWriteSize = orgFile.maxWriteSize;
            totalPayloadSize = orgFile.totalPayloadSize;
            nonDataRowCount = orgFile.nonDataRowCount;
            beClonedCnt = 0;

            int insertIndex = orgFile.fullFileName.LastIndexOf('.');
            // Without a dot the suffix goes at the end, e.g. "AutoGenMFIDHex_3" becomes
            // "AutoGenMFIDHex_3_Clone0".
            if (insertIndex < 0) insertIndex = orgFile.fullFileName.Length;
            fullFileName = orgFile.fullFileName.Insert(insertIndex, "_Clone" + orgFile.beClonedCnt.ToString());

            insertIndex = orgFile.fileName.LastIndexOf('.');
            if (insertIndex < 0) insertIndex = orgFile.fileName.Length;
            fileName = orgFile.fileName.Insert(insertIndex, "_Clone" + orgFile.beClonedCnt.ToString());

            orgFile.beClonedCnt++;

            LaunchAddress = orgFile.LaunchAddress;
            IsSS20706Format = orgFile.IsSS20706Format;

            int srIndex;
            List<int> ssRowIndexs = new List<int>();
            foreach (WICED_HEX_ROW wr in orgFile.ssRows)
            {
                srIndex = orgFile.pRows.IndexOf(wr);
                if (srIndex < 0)
                {
                    // Such a row is reported and left out of the copy's ssRows.
                    ShowErrorMsg("SSRow Not in pRows:" + wr);
                }
                else
                {
                    ssRowIndexs.Add(srIndex);
                }
            }
            srIndex = 0;
            foreach (WICED_HEX_ROW wr in orgFile.pRows)
            {
                WICED_HEX_ROW wrc = new WICED_HEX_ROW(this, wr);
                this.pRows.Add(wrc);
                if (ssRowIndexs.Contains(srIndex))
                {
                    ssRows.Add(wrc);
                }
                srIndex++;
            }
        }
        /// <summary>
        /// UpdateSSBytes removes each ss row from pRows, so every one must be found there by
        /// IndexOf first.
        /// </summary>
        public bool VerifyRows(String opName="")
        {
            foreach (WICED_HEX_ROW wr in this.ssRows)
            {
                if (pRows.IndexOf(wr) < 0)
                {
                    ShowErrorMsg(opName+" verifying SS Rows -- FAIL: " + wr);
                    return false;
                }
            }
            return true;
        }
        public WICEDHexFile Clone()
        {
            return new WICEDHexFile(this);
        }

        /// <summary>
        /// Builds three rows: an extended linear address row from the top 16 bits of
        /// DownloadAddress, a data row at its low 16 bits, and an end row. Example: address
        /// 0x00210000 gives the address payload 00 21 and data address 0x0000. An OldMFID of 0 asks
        /// MFIDGen for a new ID. The ID is stored little-endian, so 0x12345678 is written as 78 56
        /// 34 12, followed by the first four setup bytes when GenSetupID is set.
        /// </summary>
        public static WICEDHexFile GenMFIDHexFile(MFIDGenerator MFIDGen, UInt32 DownloadAddress, int OldMFID, out int GeneratedID, bool GenSetupID, byte[] OldSetupID, out string SetupIDStr)
        {
            WICEDHexFile hexFile = new WICEDHexFile();
            hexFile.fileName = "AutoGenMFIDHex_" + WICEDHexFile.GeneratedMFIDHexFileCount.ToString();
            WICEDHexFile.GeneratedMFIDHexFileCount++;
            hexFile.fullFileName = hexFile.fileName;

            SetupIDStr = "";
            byte[] SetupID = null;
            byte[] MFIDAddress = new byte[] { (byte)((DownloadAddress >> 24) & 0xFF), (byte)((DownloadAddress >> 16) & 0xFF) };
            if (OldMFID == 0)
            {
                GeneratedID = MFIDGen.GenMFID();
            }
            else
            {
                GeneratedID = OldMFID;
            }
            byte[] MFIDAndSetupID;
            if (GenSetupID)
            {
                if (OldSetupID != null)
                {
                    SetupID = OldSetupID;
                }
                else
                {
                    SetupID = MFIDGen.GenSetupID();
                }
                // Each setup byte is cast straight to a char, so SetupIDStr has one character per
                // byte.
                foreach (byte sb in SetupID)
                {
                    SetupIDStr += ((char)sb).ToString();
                }
                MFIDAndSetupID = new byte[] {
                (byte)((GeneratedID >> 0) & 0xFF), (byte)((GeneratedID >> 8) & 0xFF), (byte)((GeneratedID >> 16) & 0xFF), (byte)((GeneratedID >> 24) & 0xFF), 
                SetupID[0], SetupID[1], SetupID[2], SetupID[3]};
            }
            else
            {
                MFIDAndSetupID = new byte[] {
                (byte)((GeneratedID >> 0) & 0xFF), (byte)((GeneratedID >> 8) & 0xFF), (byte)((GeneratedID >> 16) & 0xFF), (byte)((GeneratedID >> 24) & 0xFF)};
            }

            WICED_HEX_ROW WAddressRow = new WICED_HEX_ROW(hexFile, 0, 2, 0, WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_LINEAR_ADDR, MFIDAddress);
            WICED_HEX_ROW WMFIDRow = new WICED_HEX_ROW(hexFile, 0, (byte)MFIDAndSetupID.Length, (ushort)((DownloadAddress >> 0) & 0xFFFF), WICED_HEX_ROW.WHEX_ROW_TYPE_DATA, MFIDAndSetupID);
            WICED_HEX_ROW EndRow = new WICED_HEX_ROW(hexFile, 0, 0, 0, WICED_HEX_ROW.WHEX_ROW_TYPE_END, null);
            hexFile.pRows.Add(WAddressRow);
            hexFile.pRows.Add(WMFIDRow);
            hexFile.pRows.Add(EndRow);
            // The address and end rows, matching what Load would tally for these rows.
            hexFile.nonDataRowCount = 2;
            hexFile.maxWriteSize = (byte)MFIDAndSetupID.Length;
            hexFile.totalPayloadSize = (UInt32)MFIDAndSetupID.Length;
            hexFile.LaunchAddress = DownloadAddress;
            return hexFile;
        }
        /// <summary>
        /// Writes newline-separated text: the address as 8 hex digits, the setup code in decimal
        /// and the setup ID as ASCII, with the UUID and token lines only when both are non-empty.
        /// It returns the native output as ASCII, or "" after reporting any exception. The
        /// unmanaged buffer is freed in finally on every path.
        /// </summary>
        private static string GenStaticDataHexFileStr(UInt32 DownloadAddress, int SetupCode, byte[] SetupID, string UUID, string TokenB64)
        {
            String hstr;
            int buf_size = 4096;
            IntPtr pBuf = Marshal.AllocHGlobal(buf_size);
            try
            {
                if (UUID == null || TokenB64 == null || UUID.Length == 0 || TokenB64.Length == 0)
                {
                    hstr = String.Format("{0:X08}\n{1}\n{2}\n", DownloadAddress, SetupCode, Encoding.ASCII.GetString(SetupID));
                }
                else
                {
                    hstr = String.Format("{0:X08}\n{1}\n{2}\n{3}\n{4}\n", DownloadAddress, SetupCode, Encoding.ASCII.GetString(SetupID), UUID, TokenB64);
                }
                // Zeroing first leaves NUL bytes after the text whenever it is shorter than the
                // buffer.
                Marshal.Copy(new byte[buf_size], 0, pBuf, buf_size);
                byte[] str_bin = Encoding.ASCII.GetBytes(hstr);
                if (str_bin.Length > buf_size)
                {
                    throw new ArgumentException("Setup text is longer than the buffer.");
                }
                Marshal.Copy(str_bin, 0, pBuf, str_bin.Length);
                int resultLen = GenStaticHexStr(pBuf, buf_size);
                // A negative resultLen makes this allocation throw, which ends in the catch block
                // and returns "".
                byte[] outBuf = new byte[resultLen];
                Marshal.Copy(pBuf, outBuf, 0, resultLen);

                return System.Text.Encoding.ASCII.GetString(outBuf);
            }
            catch (Exception x)
            {
                ShowErrorMsg("Exception on GenStaticHexStr API: " + x);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuf);
            }
            return "";
        }
        /// <summary>
        /// Reuses a nonzero OldMFID and a non-null OldSetupID, and generates either value
        /// otherwise. The ID is passed as the SetupCode argument. The text is parsed by LoadHexStr
        /// without a static-section scan. Returns null when no text comes back or parsing fails.
        /// The result is not added to the cache.
        /// </summary>
        public static WICEDHexFile GenStaticDataHexFile(MFIDGenerator MFIDGen, UInt32 DownloadAddress, int OldMFID, out int GeneratedMFID, byte[] OldSetupID, out string GeneratedSetupIDStr, string UUID, string TokenB64)
        {
            WICEDHexFile hexFile = new WICEDHexFile();
            hexFile.fileName = "AutoGenStaticDataHex_" + WICEDHexFile.GeneratedMFIDHexFileCount.ToString();
            WICEDHexFile.GeneratedMFIDHexFileCount++;
            hexFile.fullFileName = hexFile.fileName;

            GeneratedSetupIDStr = "";
            byte[] SetupID = null;
            if (OldMFID == 0)
            {
                GeneratedMFID = MFIDGen.GenMFID();
            }
            else
            {
                GeneratedMFID = OldMFID;
            }
            if (OldSetupID != null)
            {
                SetupID = OldSetupID;
            }
            else
            {
                SetupID = MFIDGen.GenSetupID();
            }

            foreach (byte sb in SetupID)
            {
                GeneratedSetupIDStr += ((char)sb).ToString();
            }

            string hstr = GenStaticDataHexFileStr(DownloadAddress, GeneratedMFID, SetupID, UUID, TokenB64);
            if (hstr.Length > 0)
            {
                if (hexFile.LoadHexStr(hstr, hexFile.fileName, false) != CY_ERROR_SUCCESS)
                {
                    return null;
                }
            }
            else
            { 
                return null;
            }
            return hexFile;
        }
        /// <summary>
        /// Returns the digest as 64 uppercase hex characters; the string overload hashes the ASCII
        /// bytes of the text.
        /// </summary>
        static private String SHA256Hex(String strIN)
        {
            SHA256Managed Sha256 = new SHA256Managed();
            byte[] bytValue = Sha256.ComputeHash(System.Text.Encoding.ASCII.GetBytes(strIN));
            Sha256.Clear();
            string result = "";
            foreach (byte b in bytValue)
            {
                result += b.ToString("X02");
            }
            return result;
        }
        static private String SHA256Hex(byte[] bytes)
        {
            SHA256Managed Sha256 = new SHA256Managed();
            byte[] bytValue = Sha256.ComputeHash(bytes);
            Sha256.Clear();
            string result = "";
            foreach (byte b in bytValue)
            {
                result += b.ToString("X02");
            }
            return result;
        }
        /// <summary>
        /// Hashes at most the first 10 MiB of the file; on an I/O error it reports and returns "".
        /// </summary>
        static public string CalcSHA256(string fileName)
        {
            string result = "";
            try
            {
                FileStream myStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader myReader = new BinaryReader(myStream);
                result = SHA256Hex(myReader.ReadBytes(10 * 1024 * 1024));
                ShowDebugMsg("\"" + fileName + "\" SHA256: " + result);
                myReader.Close();
                myStream.Close();
            }
            catch (Exception ex)
            {
                ShowErrorMsg("Exception on calc SHA256: " + ex);
            }
            return result;
        }

        /// <summary>
        /// Rows whose IsValid is false are skipped without advancing RowNumInfile, so row numbers
        /// count accepted rows only. Data rows update maxWriteSize and totalPayloadSize, and other
        /// rows raise nonDataRowCount. Rows are appended to pRows, so this expects a fresh
        /// instance. Any exception yields CY_ERROR_FAILURE; otherwise the scan's result is
        /// returned.
        /// </summary>
        private int Load(TextReader TxtReader, bool ScanSS)
        {
            int result = CY_ERROR_FAILURE;
            try
            {
                Int32 RowNumInfile = 0;
                String fileLine = TxtReader.ReadLine();
                while (fileLine != null)
                {
                    WICED_HEX_ROW eHexRow = new WICED_HEX_ROW(this, RowNumInfile, fileLine);
                    if (eHexRow.IsValid == false)
                    {
                        ShowDebugMsg("Ignore Unknown WICED HEX file row: " + RowNumInfile);
                        fileLine = TxtReader.ReadLine();
                        continue;
                    }
                    this.pRows.Add(eHexRow);
                    if (eHexRow.RowType == WICED_HEX_ROW.WHEX_ROW_TYPE_DATA)
                    {
                        if (eHexRow.PayloadSize > maxWriteSize) maxWriteSize = eHexRow.PayloadSize;
                        totalPayloadSize += eHexRow.PayloadSize;

                    }
                    else
                    {
                        this.nonDataRowCount++;
                    }
                    RowNumInfile++;
                    fileLine = TxtReader.ReadLine();
                }
                result = ScanSSRowsAndLaunchAddress(ScanSS);
            }
            catch
            {
                return CY_ERROR_FAILURE;
            }
            return result;
        }
        /// <summary>
        /// The name given here becomes both fullFileName and fileName, and Load uses it as the
        /// cache key.
        /// </summary>
        int LoadHexStr(String HexContent, String Name, bool ScanSS)
        {
            int result = CY_ERROR_FAILURE;
            StringReader sr = null;
            try
            {
                sr = new StringReader(HexContent);
                fullFileName = Name;
                fileName = Name;
                result = this.Load(sr, ScanSS);
            }
            catch
            {
                return CY_ERROR_FAILURE;
            }
            finally
            {
                if(sr != null) sr.Close();
            }
            return result;
        }
        /// <summary>
        /// Hashes the file before reading it when asked. fileName keeps only the last path
        /// component.
        /// </summary>
        int LoadFile(String fileName, bool calcSha256, bool ScanSS)
        {
            int result = CY_ERROR_FAILURE;
            StreamReader hexTextReader = null;
            try
            {
                if (calcSha256) this.sha256 = WICEDHexFile.CalcSHA256(fileName);
                hexTextReader = new StreamReader(fileName, Encoding.ASCII);
                this.fullFileName = fileName; 
                this.fileName = (Path.GetFileName(this.fullFileName));
                result = this.Load(hexTextReader, ScanSS);
            }
            catch
            {
                return CY_ERROR_FAILURE;
            }
            finally
            {
                if(hexTextReader!=null) hexTextReader.Close();
            }
            return result;
        }

        public int GetRowCount()
        {
            return pRows.Count;
        }
        public WICED_HEX_ROW GetRow(int index)
        {
            return pRows[index];
        }
        public void DumpPrint() 
        {
            foreach (WICED_HEX_ROW eHexRow in pRows)
            {
                Console.WriteLine(eHexRow.ToString());
            }
        } 
        /// <summary>
        /// Overwrites the target with one row text per line, defaulting to fullFileName; exceptions
        /// from opening or writing go to the caller.
        /// </summary>
        public void Save(String newFileName=null)
        {
            if (newFileName == null || newFileName.Length == 0)
            {
                newFileName = this.fullFileName;
            }
            StreamWriter sw = new StreamWriter(newFileName, false, Encoding.ASCII);
            sw.AutoFlush = true;
            foreach (WICED_HEX_ROW eHexRow in this.pRows)
            {
                sw.WriteLine(eHexRow);
            }
            sw.Close();
            ShowDebugMsg("File saved: " + newFileName);
        }
        public String DumpToString()
        {
            String dump = "";
            foreach (WICED_HEX_ROW wr in this.pRows)
            {
                dump += wr.ToString() + "\n";
            }
            return dump;
        }
        public override string ToString()
        {
            return "\"" + fileName + "\"";
        }

        //Method for SS manupulating.
        public void PrintSSRows(TLV[] tlvs)
        {
            ShowDebugMsg("======SS DUMP=====\n");
            if (this.ssRows.Count == 0)
            {
                ShowDebugMsg(String.Format("File \"{0}\". LaunchAddress 0x{1}, No-Static-Section.\n", this.fileName, LaunchAddress.ToString("X08")));
                return;
            }
            ShowDebugMsg(String.Format("File \"{0}\". LaunchAddress 0x{1} {2}", this.fileName, LaunchAddress.ToString("X08"), IsSS20706Format ? "SS20706Fmt" : ""));
            ShowDebugMsg("SSBytes   :"+BLEMeshSupport.DumpBytes(RetriveSSBytes()));
            foreach (TLV tlv in tlvs)
            {
                ShowDebugMsg(tlv.ToString());
            }
            if (VerifyRows("ParseSSRows"))
            {
                ShowDebugMsg("==================\n");
            }
            else
            {
                ShowDebugMsg("=======FAIL========\n");
            }
        }
        /// <summary>
        /// Walks the rows, keeping a base address from address records; the launch address is that
        /// base plus the first data row's address. Each data row must start where the previous one
        /// ended, beginning at row address 0, and the first gap stops the walk. So with ScanSS the
        /// static section is the leading contiguous run: rows at 0x0000 and 0x0010 of 16 bytes
        /// each, then 0x0100, keep only the first two. When the launch address was already set,
        /// this is a rescan and must not change it.
        /// </summary>
        int ScanSSRowsAndLaunchAddress(bool ScanSS)
        {
            UInt32 RowSetAddress = 0;
            UInt32 RowEndAddress = 0;
            UInt32 thisDataStartAddress = 0;
            bool RowAddressError = false;

            UInt32 PrevLaunchAddress = LaunchAddress;
            bool PrevIsSS20706Format = IsSS20706Format;
            bool UpdateSSSection = false;
            if (LaunchAddress != INVALID_LAUNCH_ADDRESS)
            {
                UpdateSSSection = true;
                LaunchAddress = INVALID_LAUNCH_ADDRESS;
            }
            this.ssRows = new List<WICED_HEX_ROW>();
            foreach (WICED_HEX_ROW wRow in this.pRows)
            {
                switch (wRow.RowType)
                {
                    // The 16-bit segment times 16: payload 12 34 gives 0x12340.
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_SEGMENT_ADDR: { RowSetAddress = (UInt32)(((wRow.Payload[0]) << 12) + ((wRow.Payload[1]) << 4)); } break;
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_START_SEGMENT_ADDR: { RowSetAddress = (UInt32)(((wRow.Payload[0]) << 12) + ((wRow.Payload[1]) << 4) + ((wRow.Payload[2]) << 8) + (wRow.Payload[3])); } break;
                    // The upper 16 bits of a 32-bit address: payload 00 21 gives 0x00210000.
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_LINEAR_ADDR: { RowSetAddress = (UInt32)(((wRow.Payload[0]) << 24) + ((wRow.Payload[1]) << 16)); } break;
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_START_LINEAR_ADDR: { RowSetAddress = (UInt32)(((wRow.Payload[0]) << 24) + ((wRow.Payload[1]) << 16) + ((wRow.Payload[2]) << 8) + (wRow.Payload[3])); } break;
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_DATA:
                        {
                            thisDataStartAddress = wRow.Address;
                            if (LaunchAddress == INVALID_LAUNCH_ADDRESS)
                            {
                                LaunchAddress = thisDataStartAddress + RowSetAddress;
                            }
                            if (thisDataStartAddress != RowEndAddress)
                            {
                                RowAddressError = true;
                            }
                            else
                            {
                                RowEndAddress = thisDataStartAddress + wRow.PayloadSize;
                                if (ScanSS) ssRows.Add(wRow);
                            }
                        }
                        break;
                    // End rows also land here and are only logged.
                    default:
                        ShowDebugMsg("Ignore Unknown Row Type " + wRow.ToDbgString());
                        break;
                }
                if (RowAddressError) break;
            }
            // ParseSSBytes, run through PrintSSRows, recomputes IsSS20706Format, so the comparison
            // below sees the rescanned format.
            if (ScanSS)
            {
                PrintSSRows(ParseSSBytes().ToArray());
                if (UpdateSSSection)
                {
                    if (PrevLaunchAddress != LaunchAddress || PrevIsSS20706Format != IsSS20706Format)
                    {
                        ShowErrorMsg("Re-ScanSSRowsAndLaunchAddress LaunchAddress or HexTLV-format changed");
                        return CY_ERROR_FORMAT;
                    }
                }
            }
            return CY_ERROR_SUCCESS;
        }
        /// <summary>
        /// The buffer size is the sum of the payload sizes, and each payload is placed at its row
        /// address as the offset. This lines up because the scan gathers only rows contiguous from
        /// address 0, so row addresses equal running offsets.
        /// </summary>
        private byte[] RetriveSSBytes()
        {
            int totalSize = 0;
            foreach (WICED_HEX_ROW ssRow in ssRows)
            {
                totalSize += ssRow.PayloadSize;
            }
            byte[] ssBytes = new byte[totalSize];
            foreach (WICED_HEX_ROW ssRow in ssRows)
            {
                System.Buffer.BlockCopy(ssRow.Payload, 0, ssBytes, (int)ssRow.Address, (int)ssRow.PayloadSize);
            }
            return ssBytes;
        }
        /// <summary>
        /// The format is the non-706 layout only when the bytes exceed the marker length and start
        /// with Non706Header. That layout skips a 16-byte header and reads org records until a
        /// terminator with group 0, then app records; the other layout reads app records
        /// throughout. Example for the org layout: 00 03 06 plus 6 bytes, FE 00 00, then E0 10 00
        /// plus 16 bytes give address, terminator and UUID. Parsing stops when fewer than three
        /// bytes remain or a record overruns.
        /// </summary>
        private List<TLV> ParseSSBytes()
        {
            byte[] ssBytes = RetriveSSBytes();
            List<TLV> tlvs = new List<TLV>();
            IsSS20706Format = true;
            if (ssBytes.Length > Non706Header.Length)
            {
                int i = 0;
                for (; i < Non706Header.Length; i++)
                {
                    if (ssBytes[i] != Non706Header[i]) break;
                }
                if (i == Non706Header.Length)
                {
                    IsSS20706Format = false;
                }
            }
            byte[] tlvs_bytes;
            if (!IsSS20706Format)
            {
                //16 bytes header before the TLVs.
                tlvs_bytes = new byte[ssBytes.Length - 16];
                System.Buffer.BlockCopy(ssBytes, 16, tlvs_bytes, 0, tlvs_bytes.Length);
            }
            else
            {
                tlvs_bytes = ssBytes;
            }
            bool isAppTlv = false;
            int offset = 0;
            while ((tlvs_bytes.Length - offset) >= 3) //at least TLenH,TLenL and 1 data
            {
                TLV tlv = TLV.New(IsSS20706Format || isAppTlv, tlvs_bytes, offset);
                if (tlv == null) break;
                tlvs.Add(tlv);
                offset += tlv.Size();
                if (tlv.item == TLV.ORGTLV_TERMINATE_ITEM && tlv.groupId == 0)
                {
                    isAppTlv = true;
                }
            }
            return tlvs;
        }
        /// <summary>
        /// Reserializes the records after the original 16-byte header when the non-706 layout
        /// applies. The bytes are cut into rows of maxWriteSize at the first ss row's address and
        /// list position, and the old ss rows are swapped out for the new ones. With no ss rows,
        /// the new rows go at index 1 from address 0. Returns false if verification or a removal
        /// fails, or if the rescan reports a change.
        /// </summary>
        private bool UpdateSSBytes(TLV[] tlvs)
        {
            int totalTlv_size=0;
            foreach (TLV tlv in tlvs)
            {
                totalTlv_size += tlv.Size();
            }
            byte[] ssSectionBytes = RetriveSSBytes();
            byte[] tlvs_bytes = new byte[totalTlv_size + (IsSS20706Format ? 0 : 16)];
            int offset = 0;
            if (!IsSS20706Format)
            {
                //16 bytes header before the TLVs.
                System.Buffer.BlockCopy(ssSectionBytes, 0, tlvs_bytes, 0, 16);
                offset = 16;
            }
            foreach (TLV tlv in tlvs)
            {
                tlv.ToBytes().CopyTo(tlvs_bytes, offset);
                offset += tlv.Size();
            }

            int ssRowInsertPos = 1;
            ushort ssRowStartAddr = 0;
            if (this.ssRows.Count > 0)
            {
                // ssRows is in pRows order, so the rows removed below sit at or after this index
                // and it stays valid for the insertion.
                ssRowInsertPos = pRows.IndexOf(ssRows[0]);
                ssRowStartAddr = ssRows[0].Address;
            }

            ShowDebugMsg("NewSSBytes: " + BLEMeshSupport.DumpBytes(tlvs_bytes));

            //AddressRow will be unchanged since generated static section has same lengths as original one.
            WICED_HEX_ROW[] WDataRows = WICED_HEX_ROW.GenDataRowsFromPayload(this, ssRowInsertPos, ssRowStartAddr, this.maxWriteSize, tlvs_bytes);

            if (!this.VerifyRows("UpdateSSBytes"))
            {
                return false;
            }
            foreach (WICED_HEX_ROW ssRow in ssRows)
            {
                if (!pRows.Remove(ssRow))
                {
                    ShowErrorMsg("\nFATAL ERROR on reomve ssRow: " + ssRow);
                    return false;
                }
            }
            ssRows.Clear();
            foreach (WICED_HEX_ROW wRow in WDataRows)
            {
                // The post-increment keeps the new rows in their generated order.
                pRows.Insert(ssRowInsertPos++, wRow);
            }
            // The rescan rebuilds ssRows from the inserted rows and fails if the launch address or
            // format changed.
            return (ScanSSRowsAndLaunchAddress(true) == CY_ERROR_SUCCESS);
        }
        

        /// <summary>
        /// A 16-byte UUID or OOB array whose first byte is 0 asks for a generated value, and other
        /// content is used as given. Either way the final value is copied back into the array; null
        /// or other lengths leave that record alone. Only the first matching record of each kind is
        /// updated. Records absent from the section are appended after a terminator, which is added
        /// if missing. Fails when there are no records, or an address was requested but no address
        /// record exists.
        /// </summary>
        public bool UpdateBDA_NewUUIDOOB(byte[] inNewBDAddr, byte[] inOutNewUUID, byte[] inOutNewOOB)
        {
            TLV uuidtlv = null;
            TLV ootlv = null;
            if (inOutNewUUID != null && inOutNewUUID.Length == 16)
            {
                // With a caller array the record's value is that same array, so the following copy
                // writes it onto itself.
                uuidtlv = TLV.NewUUID((inOutNewUUID[0] == 0) ? null : inOutNewUUID);
                uuidtlv.value.CopyTo(inOutNewUUID, 0);
            }
            if (inOutNewOOB != null && inOutNewOOB.Length == 16)
            {
                ootlv = TLV.NewOOB((inOutNewOOB[0] == 0) ? null : inOutNewOOB);
                ootlv.value.CopyTo(inOutNewOOB, 0);
            }
            List<TLV> tlvs = ParseSSBytes();
            if (tlvs.Count == 0)
            {
                ShowErrorMsg("No Static Section in Hex file.");
                return false;
            }
            bool Hasterminator=false;
            foreach (TLV tlv in tlvs)
            {
                if(tlv.IsTerminater())
                {
                    Hasterminator=true;
                }
                else if (tlv.IsBDA())
                {
                    if (inNewBDAddr != null)
                    {
                        // Written in place over the 6-byte value; a longer inNewBDAddr makes
                        // CopyTo throw. The reversal stores 00 11 22 33 44 55 as 55 44 33 22 11
                        // 00, and ReadBDAddr reverses it back.
                        inNewBDAddr.CopyTo(tlv.value, 0);
                        Array.Reverse(tlv.value);
                        ShowDebugMsg("Update BDA: " + tlv);
                        // Setting null marks the address as used; the check after the loop relies
                        // on this.
                        inNewBDAddr = null;
                    }
                }
                else if (tlv.IsUUID())
                {
                    if (uuidtlv != null)
                    {
                        tlv.value = uuidtlv.value;
                        ShowDebugMsg("Update UUID: " + tlv);
                        uuidtlv = null;
                    }
                }
                else if (tlv.IsOOB())
                {
                    if (ootlv != null)
                    {
                        tlv.value = ootlv.value;
                        ShowDebugMsg("Update OOB : " + tlv);
                        ootlv = null;
                    }
                }
            }
            if(inNewBDAddr!=null){
                ShowErrorMsg("No BDA TLV was found in SS.");
                return false;
            }
            // The terminator goes before any appended UUID or OOB so that ParseSSBytes reads those
            // records in app layout.
            if (!Hasterminator)
            {
                tlvs.Add(TLV.NewTerminater());
                ShowDebugMsg("Add Terminater");
            }
            if (uuidtlv != null)
            {
                tlvs.Add(uuidtlv);
                ShowDebugMsg("Add UUID: " + uuidtlv);
            }
            if(ootlv!=null)
            {
                tlvs.Add(ootlv);
                ShowDebugMsg("Add OOB : " + ootlv);
            }
            return UpdateSSBytes(tlvs.ToArray());
        }

        public bool UpdateBDAddr(byte[] BDAddr)
        {
            return UpdateBDA_NewUUIDOOB(BDAddr, null, null);
        }
        /// <summary>
        /// The zero first bytes request generated UUID and OOB values. On failure both strings are
        /// empty.
        /// </summary>
        public bool AddNewUUIDOOB(out string UUIDStr, out string OOBStr)
        {
            byte[] UUID = new byte[16];
            byte[] OOB = new byte[16];
            UUID[0] = 0;
            OOB[0] = 0;
            if (UpdateBDA_NewUUIDOOB(null, UUID, OOB))
            {
                UUIDStr = BLEMeshSupport.FormatUUIDOOBStr(UUID);
                OOBStr = BLEMeshSupport.FormatUUIDOOBStr(OOB);
                return true;
            }
            UUIDStr = "";
            OOBStr = "";
            return false;
        }
        /// <summary>
        /// Parses the section afresh each call (which also resets IsSS20706Format) and returns a
        /// reversed copy of the first address record's value, or null if none exists.
        /// </summary>
        public byte[] ReadBDAddr()
        {
            foreach (TLV tlv in ParseSSBytes().ToArray())
            {
                if (tlv.IsBDA())
                {
                    byte[] BDAddr = (byte[])tlv.value.Clone();
                    Array.Reverse(BDAddr);
                    return BDAddr;
                }
            }
            return null;
        }
    }
}
