/*
 * Reads, builds, patches and writes Intel-HEX-style text firmware images. WICED_HEX_ROW holds one
 * record decoded into raw bytes (length, big-endian 16-bit address, type, data, checksum) and can
 * rebuild its text line. WICEDHexFile holds an ordered row list with totals. It is parsed from a
 * file or a string through the shared private Load(TextReader) and cached in a lock-guarded static
 * list keyed by name. Two generators build small images: one assembles three rows directly, the
 * other hands formatted text to a native routine and parses what comes back. UpdateBDAddr and
 * UpdatePayload return a patched copy and leave the source file's rows untouched.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// One record. decodedBytes is the whole record without the start character, so its last byte
    /// is the checksum, and every valid row has a byte sum of zero.
    /// </summary>
    public class WICED_HEX_ROW
    {
		public const char WHEX_ROW_START_CHAR = ':';
		public const byte WHEX_ROW_TYPE_DATA = 0;
		public const byte WHEX_ROW_TYPE_EXT_SEGMENT_ADDR = 2;
		public const byte WHEX_ROW_TYPE_START_SEGMENT_ADDR = 3;
		public const byte WHEX_ROW_TYPE_EXT_LINEAR_ADDR = 4;
		public const byte WHEX_ROW_TYPE_START_LINEAR_ADDR = 5;
		public const byte WHEX_ROW_TYPE_END = 1;
        public const byte WHEX_MAX_PAYLOAD_SIZE = 251;
        public const byte WHEX_HEADER_SIZE = 5;

        private char startChar;
        private byte[] decodedBytes;

        private WICEDHexFile fileBelongTo;
        private int rowIndex;
        /// <summary>
        /// Set only by the constructors; ToString returns an empty string for a row where this is
        /// false.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// Decodes pairs of hex digits of either case, with the first digit of a pair as the high
        /// nibble: for "1A", '1' is stored, then multiplied by 16 and 10 added, giving 0x1A.
        /// Decoding stops at the end of the string, at NUL, newline or '\a', or when the output
        /// array is full. Returns the byte count. Any other character, including a space or
        /// carriage return, gives -1, and an odd number of digits gives -2.
        /// </summary>
        public static int DecodeHexStr(string str, byte[] decodedBytes)
		{
			int ndx, i;
			for (ndx = 0, i = 0; ndx < str.Length && str[ndx] != '\x0' && str[ndx] != '\n' && str[ndx] != '\a' && i < decodedBytes.Length; ndx++)
			{
				byte val = (byte)str[ndx];
				if (val >= '0' && val <= '9')
				{
					val -= (byte)'0';
				}
				else if (val >= 'a' && val <= 'f')
				{
					// 87 is the distance from 'a' to the value 10, so 'a' gives 10 and 'f' gives
					// 15; in the same way, 'A' minus '7' gives 10.
					val -= 87;
				}
				else if (val >= 'A' && val <= 'F')
				{
					val -= (byte)'7';
				}
				else
				{
					return -1; // CY_RESULT_INVALID_CHARACTER
				}

				if (ndx % 2 != 0)
				{
					decodedBytes[i] *= 16;
					decodedBytes[i] += val;
					i++;
				}
				else
				{
					decodedBytes[i] = (byte)val;
				}
			}

			if (ndx % 2 != 0)
			{
				return -2; // CY_RESULT_BYTE_CORRUPTION
			}
			else
			{
				return ndx / 2;
			}
		}

        /// <summary>
        /// Adds bytes modulo 256 because byte arithmetic wraps, so 0xFF plus 0x01 gives 0.
        /// </summary>
        public static byte SUM(byte[] buf)
		{
			byte checksum = 0;

			for (int i = 0; i < (int)buf.Length; i++)
			{
				checksum += (byte)buf[i];
			}
			return (byte)(checksum);
		}

        /// <summary>
        /// Unlike the HCD file helper, bytes are joined with no separator, which is the record text
        /// form: {0x02, 0x00} becomes "0200".
        /// </summary>
        public static string FormatString(byte[] Buf, int Count=-1)
        {
            string retStr = string.Empty;
            int bytesAdded = 0;

            if (Count < 0)
                Count = Buf.Length;

            foreach (byte b in Buf)
            {
                if (bytesAdded >= Count)
                    break;
                retStr += b.ToString("X02");
                bytesAdded++;
            }
            retStr = retStr.TrimEnd(new char[] { ' ' });
            return retStr;
        }

        public byte PayloadSize
        {
            get { return decodedBytes[0]; }
        }

		public UInt16 Address
		{
			get { 
                // The address is stored high byte first, so bytes 12 34 give 0x1234.
                return (UInt16)((decodedBytes[1]<<8)+decodedBytes[2]); 
            }
		}

		public byte RowType
		{
			get { return decodedBytes[3]; }
		}

        public byte[] Payload
        {
            get
            {
                // Copies only the data bytes, dropping the 4 header bytes and the trailing
                // checksum.
                byte[] payload = new byte[decodedBytes.Length - 4 - 1];
                Buffer.BlockCopy(decodedBytes, 4, payload, 0, payload.Length);
                return payload;  
            }
        }

        public WICED_HEX_ROW(WICEDHexFile fileBelongTo, int rowIndex, string hexFileRowStr)
        {
            // An empty trim array makes TrimStart remove leading whitespace.
            String rowStr = hexFileRowStr.TrimStart(new char[] { });
            byte[] buf = new byte[512];

            this.fileBelongTo = fileBelongTo;
            this.rowIndex = rowIndex;
            decodedBytes = new byte[4];
            IsValid = false;

            // Eleven characters is the shortest record: the start character plus ten hex digits
            // for length, two address bytes, type and checksum. Shorter lines leave the row
            // invalid.
            if (rowStr.Length < 11)
                return;
            else
            {
                startChar = rowStr[0];
                int retValue = DecodeHexStr(rowStr.Substring(1), buf);
                // At least five decoded bytes are needed before the header fields can be read.
                // Decode errors (-1, -2) also fail this test and leave the row invalid with its
                // 4-byte placeholder.
                if (retValue > 4)
                {
                    decodedBytes = new byte[retValue];
                    Buffer.BlockCopy(buf, 0, decodedBytes, 0, retValue);
                    // The row is valid only when the declared length plus the checksum byte equals
                    // the bytes after the header, and all bytes sum to zero. ":00000001FF" decodes
                    // to 00 00 00 01 FF: length 0 fits, and 0x01 plus 0xFF wraps to 0.
                    if ((startChar == WHEX_ROW_START_CHAR) && (PayloadSize + 1 == decodedBytes.Length - 4))
						IsValid = (SUM(decodedBytes)==0);
                }
            }
        }

        public WICED_HEX_ROW(WICEDHexFile fileBelongTo, int rowIndex, byte PayloadSize, UInt16 Address, byte RowType, byte[] Payload)
        {
            this.fileBelongTo = fileBelongTo;
            this.rowIndex = rowIndex;
            // A zero PayloadSize skips the length check, so the end-of-file row can pass a null
            // Payload.
            if (PayloadSize > 0 && PayloadSize != Payload.Length)
            {
                IsValid = false;
                return;
            }
            startChar = WHEX_ROW_START_CHAR;
            decodedBytes = new byte[4 + PayloadSize + 1];
            decodedBytes[0] = PayloadSize;
            decodedBytes[1] = (byte)((Address >> 8) & 0xFF);
            decodedBytes[2] = (byte)(Address & 0xFF);
            decodedBytes[3] = RowType;

            if (PayloadSize > 0)
                Buffer.BlockCopy(Payload, 0, decodedBytes, 4, PayloadSize);
            // The checksum byte is zeroed before summing so it does not count itself, and 256
            // minus the sum makes the total wrap to zero. For 00 00 00 01 the sum is 1 and the
            // checksum is 0xFF; a sum of 0 gives 256, which the byte cast turns into 0.
            decodedBytes[4 + PayloadSize] = 0;
            decodedBytes[4 + PayloadSize] = (byte)(256 - SUM(decodedBytes));

            IsValid = true;
        }

        public override string ToString()
        {
            string str = string.Empty;

            if (!IsValid)
                return "";

            str += startChar;
            str += WICED_HEX_ROW.FormatString(decodedBytes);

            return str;
        }

        /// <summary>
        /// Builds a label from the owning file's quoted name, this row's index and the owner's row
        /// count.
        /// </summary>
        public string ToDbgString()
        {
            if (fileBelongTo != null) 
			fileBelongTo.ToString();

            if (!IsValid)
            {
                return fileBelongTo.ToString() + " Row[" + rowIndex.ToString() + "/" + fileBelongTo.GetRowCount().ToString() + "]: Invalid WICED HEX file row";
            }
            else
            {
                return fileBelongTo.ToString() + " Row[" + rowIndex.ToString() + "/" + fileBelongTo.GetRowCount().ToString() + "]";
            }
        }

        /// <summary>
        /// Overwrites data bytes starting at offset and recomputes the checksum. It refuses writes
        /// that would run past the payload: with PayloadSize 16, offset 10 accepts 6 bytes but not
        /// 7. An empty updateData only refreshes the checksum.
        /// </summary>
        public bool UpdatePayload(int offset, byte[] updateData)
        {
            if (PayloadSize < offset + updateData.Length)
            {
                return false;
            }

            if (updateData.Length != 0)
            {
                Buffer.BlockCopy(updateData, 0, decodedBytes, 4 + offset, updateData.Length);
            }
            decodedBytes[4 + PayloadSize] = 0;
            decodedBytes[4 + PayloadSize] = (byte)(256 - SUM(decodedBytes));

            return true;
        }

        /// <summary>
        /// Deep copy of the record bytes under a new owner; the row index is kept from the source
        /// row.
        /// </summary>
        public WICED_HEX_ROW(WICEDHexFile belongTo, WICED_HEX_ROW row)
        {
            startChar = row.startChar;
            decodedBytes = new byte[row.decodedBytes.Length];
            Buffer.BlockCopy(row.decodedBytes, 0, decodedBytes, 0, decodedBytes.Length);
            fileBelongTo = belongTo;
            rowIndex = row.rowIndex;
            IsValid = row.IsValid;
        }
    }

    /// <summary>
    /// Ordered record list for one image. rowCount counts kept rows and matches pRows.Count after a
    /// load or generation. Data rows feed maxWriteSize and totalPayloadSize, and rows of every
    /// other type feed nonDataRowCount.
    /// </summary>
    public class WICEDHexFile
    {
        public const int CY_ERROR_FAILURE = -1;
        public const int CY_ERROR_SUCCESS = 0;
        public const int CY_ERROR_FORMAT = -2;

        public const UInt32 INVALID_LAUNCH_ADDRESS = 0xCCCCCCCC;

        /// <summary>
        /// Guarded by a lock on itself; Load adds each new successful load and ClearBufferedFile
        /// empties it.
        /// </summary>
        private static List<WICEDHexFile> LoadedHEXFiles = new List<WICEDHexFile>();

        private int rowCount;
        protected List<WICED_HEX_ROW> pRows;
        private byte maxWriteSize;
        private UInt32 totalPayloadSize;
        private int nonDataRowCount;

        public UInt32 LaunchAddress;

        private string fullFileName;
        private string fileName;

        /// <summary>
        /// Native routine used by GenStaticDataHexFileStr; it receives the buffer pointer and size,
        /// and returns the byte length read back from that same buffer.
        /// </summary>
        [DllImport("hexgen2.dll", EntryPoint="GenStaticHexStr")]
        private static extern Int32 GenStaticHexStr(IntPtr pInOutBuf, Int32 len);

        public static void ClearBufferedFile()
        {
            lock (LoadedHEXFiles)
            {
                LoadedHEXFiles.Clear();
            }
        }

        /*
         * If HexContent != null, it will be used to load a WICED Hex File without reference to the 
         * file of absolute path fwFileName, which is also used as an uniqure Key to the WICED Hex File.
         */
        
        public static WICEDHexFile Load(string fwFileName, string HexContent)
        {
            lock (LoadedHEXFiles)
            {
                // A cached entry is returned whenever the name matches, even if HexContent differs
                // from the content it was loaded with.
                foreach (WICEDHexFile hex in LoadedHEXFiles)
                {
                    if (hex.fullFileName == fwFileName)
                        return hex;
                }

                WICEDHexFile newHexFwFile = new WICEDHexFile();
                if (HexContent == null)
                {
                    if(newHexFwFile.LoadFile(fwFileName) != CY_ERROR_SUCCESS)
                        return null;
                }
                else
                {
                    if(newHexFwFile.LoadHexStr(HexContent, fwFileName) != CY_ERROR_SUCCESS)
                        return null;
                }

                // Only successful loads are cached; a failed instance is discarded.
                LoadedHEXFiles.Add(newHexFwFile);
                return newHexFwFile;
            }
        }

        private WICEDHexFile()
        {
            pRows = new List<WICED_HEX_ROW>();
            rowCount = 0;
            maxWriteSize = 0;
            totalPayloadSize = 0;
            nonDataRowCount = 0;
            fullFileName = "null";
            fileName = "null";
            LaunchAddress = INVALID_LAUNCH_ADDRESS;
        }

        /// <summary>
        /// Copies the row list but not the rows, so both files share the same row objects until
        /// UpdatePayload swaps in edited copies.
        /// </summary>
        private WICEDHexFile(WICEDHexFile orgFile)
        {
            pRows = new List<WICED_HEX_ROW>();
            rowCount = orgFile.rowCount;
            maxWriteSize = orgFile.maxWriteSize;
            totalPayloadSize = orgFile.totalPayloadSize;
            nonDataRowCount = orgFile.nonDataRowCount;
            fullFileName = orgFile.fullFileName;
            fileName = orgFile.fileName;
            LaunchAddress = orgFile.LaunchAddress;
            foreach (WICED_HEX_ROW row in orgFile.pRows)
            {
                pRows.Add(row);
            }
        }

        /// <summary>
        /// Shared by both generators so each generated image in the process gets a distinct name.
        /// </summary>
        private static int GeneratedMFIDHexFileCount = 0;
        /// <summary>
        /// Builds a three-row image: an extended linear address row carrying the top 16 bits of
        /// DownloadAddress, a data row at the low 16 bits holding the ID and optionally the setup
        /// ID, and an end-of-file row. The result is not added to the cache.
        /// </summary>
        public static WICEDHexFile GenMFIDHexFile(MFIDGenerator MFIDGen, UInt32 DownloadAddress, int OldMFID, out int GeneratedID, bool GenSetupID, byte[] OldSetupID, out string SetupIDStr)
        {
            WICEDHexFile pNewHexFile = new WICEDHexFile();
            pNewHexFile.fileName = "AutoGenMFIDHex_" + (GeneratedMFIDHexFileCount.ToString());
            GeneratedMFIDHexFileCount++;
            pNewHexFile.fullFileName = pNewHexFile.fileName;
            SetupIDStr = "";

            byte[] setupID = null;

            // For DownloadAddress 0x00201000 this is {0x00, 0x20}, and the data row below sits at
            // address 0x1000.
            byte[] extSeg = new byte[2] {
                (byte)((DownloadAddress >> 24) & 0xFF),
                (byte)((DownloadAddress >> 16) & 0xFF)
            };

            // Zero means there is no earlier ID, so a new one is drawn; any other value is reused.
            if (OldMFID == 0)
                GeneratedID = MFIDGen.GenMFID();
            else
                GeneratedID = OldMFID;

            byte[] mfid;
            if (GenSetupID)
            {
                if (OldSetupID != null)
                    setupID = OldSetupID;
                else
                    setupID = MFIDGen.GenSetupID();

                foreach (byte b in setupID)
                {
                    // Each setup ID byte becomes one character, treating the bytes as character
                    // codes.
                    SetupIDStr += (char)(b);
                }

                // The ID is stored low byte first, so 0x12345678 becomes 78 56 34 12; only the
                // first four setup ID bytes are written.
                mfid = new byte[] {
                    (byte)(GeneratedID & 0xFF),
                    (byte)((GeneratedID >> 8) & 0xFF),
                    (byte)((GeneratedID >> 16) & 0xFF),
                    (byte)((GeneratedID >> 24) & 0xFF),
                    setupID[0],
                    setupID[1],
                    setupID[2],
                    setupID[3]
                };
            }
            else
            {
                mfid = new byte[] {
                    (byte)(GeneratedID & 0xFF),
                    (byte)((GeneratedID >> 8) & 0xFF),
                    (byte)((GeneratedID >> 16) & 0xFF),
                    (byte)((GeneratedID >> 24) & 0xFF),
                };
            }

            // All three rows get index 0. Type 4 is WHEX_ROW_TYPE_EXT_LINEAR_ADDR and type 1 is
            // the end row.
            WICED_HEX_ROW row_ext_seg = new WICED_HEX_ROW(pNewHexFile, 0, 2, 0, 4, extSeg);
            WICED_HEX_ROW row_mfid = new WICED_HEX_ROW(pNewHexFile, 0, (byte)mfid.Length, (UInt16)(0xFFFF & DownloadAddress), 0, mfid);
            WICED_HEX_ROW row_EOF = new WICED_HEX_ROW(pNewHexFile, 0, 0, 0, 1, null);

            pNewHexFile.pRows.Add(row_ext_seg);
            pNewHexFile.pRows.Add(row_mfid);
            pNewHexFile.pRows.Add(row_EOF);

            // Counters are set by hand because these rows do not go through Load; the two non-data
            // rows are the address row and the end row.
            pNewHexFile.rowCount = 3;
            pNewHexFile.nonDataRowCount = 2;
            pNewHexFile.maxWriteSize = (byte)mfid.Length;
            pNewHexFile.totalPayloadSize = (UInt32)mfid.Length;
            return pNewHexFile;
        }

        /// <summary>
        /// Writes the text lines into a zeroed 4 KB native buffer, and hexgen2.dll rewrites them in
        /// place as hex text. Returns "" if the call throws or the text is longer than the buffer.
        /// </summary>
        private static string GenStaticDataHexFileStr(UInt32 DownloadAddress, int SetupCode, byte[] SetupID, string UUID, string TokenB64)
        {
            Int32 bufSize = 4 * 1024;
            IntPtr hDataBuffer = Marshal.AllocHGlobal(bufSize);
            try
            {
                string SetupContent;
                // UUID and token are added only when both are non-empty; otherwise three lines are
                // written.
                if (UUID == null || TokenB64 == null || UUID.Length == 0 || TokenB64.Length == 0)
                {
                    // The lines are the address as eight uppercase hex digits, the setup code in
                    // decimal, and the setup ID decoded as ASCII.
                    SetupContent = string.Format("{0:X08}\n{1}\n{2}\n", DownloadAddress, SetupCode, System.Text.Encoding.ASCII.GetString(SetupID));
                }
                else
                {
                    SetupContent = string.Format("{0:X08}\n{1}\n{2}\n{3}\n{4}\n", DownloadAddress, SetupCode, System.Text.Encoding.ASCII.GetString(SetupID), UUID, TokenB64);
                }

                byte[] ZeroFilled = new byte[bufSize];

                // Clearing the whole buffer first leaves zero bytes after the text.
                Marshal.Copy(ZeroFilled, 0, hDataBuffer, bufSize);

                byte[] SetupData = System.Text.Encoding.ASCII.GetBytes(SetupContent);
                if (SetupData.Length > bufSize)
                    throw new ArgumentException("Setup text is longer than the buffer.");
                Marshal.Copy(SetupData, 0, hDataBuffer, SetupData.Length);

                // retLen is the number of bytes copied back from the same buffer. A negative value
                // makes the array allocation throw, and the catch turns that into an empty result.
                var retLen = GenStaticHexStr(hDataBuffer, bufSize);
                byte[] retBytes = new byte[retLen];
                Marshal.Copy(hDataBuffer, retBytes, 0, retLen);
                return System.Text.Encoding.ASCII.GetString(retBytes);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception on GenStaticHexStr API: " + ex);
            }
            finally
            {
                // Runs on every path, including the return inside the try.
                Marshal.FreeHGlobal(hDataBuffer);
            }
            return "";
        }

        /// <summary>
        /// Handles the ID the same way as GenMFIDHexFile, but always produces a setup ID. The image
        /// comes from parsing the native routine's text through LoadHexStr under the generated
        /// name. Returns null if that text is empty or fails to load; the result is not cached.
        /// </summary>
        public static WICEDHexFile GenStaticDataHexFile(MFIDGenerator MFIDGen, UInt32 DownloadAddress, int OldMFID, out int GeneratedMFID, byte[] OldSetupID, out string GeneratedSetupIDStr, string UUID, string TokenB64)
        {
            WICEDHexFile pNewHexFile = new WICEDHexFile();
            pNewHexFile.fileName = "AutoGenStaticDataHex_" + (GeneratedMFIDHexFileCount.ToString());
            GeneratedMFIDHexFileCount++;
            pNewHexFile.fullFileName = pNewHexFile.fileName;
            GeneratedSetupIDStr = "";

            byte[] setupID = null;

            if (OldMFID == 0)
                GeneratedMFID = MFIDGen.GenMFID();
            else
                GeneratedMFID = OldMFID;

            if (OldSetupID != null)
                setupID = OldSetupID;
            else
                setupID = MFIDGen.GenSetupID();

            foreach (byte b in setupID)
            {
                GeneratedSetupIDStr += (char)(b);
            }

            // The ID is passed as the setup code.
            string SetupIDStream = GenStaticDataHexFileStr(DownloadAddress, GeneratedMFID, setupID, UUID, TokenB64);
            // An empty string from the generator is an error, like text that fails to load.
            if (SetupIDStream.Length == 0 || pNewHexFile.LoadHexStr(SetupIDStream, pNewHexFile.fileName) != 0)
            {
                return null;
            }
            else
            {
                return pNewHexFile;
            }
        }

        /// <summary>
        /// Each line becomes a row indexed by the number of rows kept so far. Lines that fail
        /// validation are skipped, so the logged number is that count, not the line's position. Any
        /// exception makes the whole load fail, though rows added before it remain.
        /// </summary>
        private int Load(TextReader TxtReader)
		{
			int retValue = CY_ERROR_FAILURE;

			try
			{
				// Only rowCount is reset here; the list and totals continue from whatever the
				// instance already holds.
				rowCount = 0;
				String lineStr = TxtReader.ReadLine();
				while (lineStr != null)
				{
					WICED_HEX_ROW newRow = new WICED_HEX_ROW(this, rowCount, lineStr);

                    if (!newRow.IsValid)
                    {
                        Console.WriteLine("Ignore Unknown WICED HEX file row: " + rowCount.ToString());
                        lineStr = TxtReader.ReadLine();
                        continue;
                    }
					pRows.Add(newRow);

                    if (newRow.RowType == WICED_HEX_ROW.WHEX_ROW_TYPE_DATA)
                    {
                        if (newRow.PayloadSize > maxWriteSize)
                        {
                            maxWriteSize = newRow.PayloadSize;
                        }
                        totalPayloadSize += newRow.PayloadSize;
                    }
                    else
                    {
                        nonDataRowCount++;
                    }

					rowCount++;
					lineStr = TxtReader.ReadLine();
				}
				retValue = CY_ERROR_SUCCESS;
			}
			catch
			{
				return CY_ERROR_FAILURE;
			}

            return retValue;
		}

        private int LoadHexStr(string HexContent, string Name)
        {
            int retValue = CY_ERROR_FAILURE;
            StringReader hexFileReader = null;

            try
            {
                hexFileReader = new StringReader(HexContent);
                // The same name serves as both the cache key and the display name.
                fullFileName = Name;
                fileName = Name;
                retValue = Load(hexFileReader);
                return retValue;
            }
            catch
            {
                return CY_ERROR_FAILURE;
            }
            finally
            {
                if (hexFileReader != null)
                    hexFileReader.Close();
            }
        }

        private int LoadFile(string fileName)
        {
            int retValue = CY_ERROR_FAILURE;
            StreamReader hexFileReader = null;

            try
            {
                // Text is decoded as ASCII. The full path is the cache key, and ToString shows
                // only the file name part.
                hexFileReader = new StreamReader(fileName, Encoding.ASCII);

                fullFileName = fileName;
                this.fileName = Path.GetFileName(fullFileName);
                retValue = Load(hexFileReader);
                return retValue;
            }
            catch
            {
                return CY_ERROR_FAILURE;
            }
            finally
            {
                if (hexFileReader != null)
                    hexFileReader.Close();
            }
        }


        public int GetRowCount()
        {
            return rowCount;
        }

        /// <summary>
        /// An out-of-range index throws from the List indexer.
        /// </summary>
        public WICED_HEX_ROW GetRow(int index)
        {
            return pRows[index];    
        }

        public void DumpPrint()
        {
            for(int i=0; i<rowCount; i++)
            {
                Console.WriteLine(GetRow(i).ToString());
            }
        }

        /// <summary>
        /// Joins each row's text with "\n" after it, in load order.
        /// </summary>
        public string DumpToString()
        {
            string retStr = "";
            for (int i = 0; i < rowCount; i++)
            {
                WICED_HEX_ROW row = GetRow(i);
                retStr += row.ToString();
                retStr += "\n";
            }
            return retStr;
        }

        public override string ToString()
        {
            return "\"" + fileName + "\"";
        }

        /// <summary>
        /// Returns a patched copy, or null when the address is not six bytes or its bytes cannot
        /// all be placed.
        /// </summary>
        public WICEDHexFile UpdateBDAddr(byte[] BDAddr)
        {
            if (BDAddr.Length != 6)
            {
                return null;
            }

            // The bytes are reversed, so BDAddr[5] lands at the lowest address.
            byte[] newValue = { BDAddr[5], BDAddr[4], BDAddr[3], BDAddr[2], BDAddr[1], BDAddr[0] };

            // The target address is the sum of three configured values.
            return UpdatePayload(VELLELORDutProperties.Default.DLConfigSSSegmentAddr
                                    + VELLELORDutProperties.Default.DLConfigSSLocation
                                    + VELLELORDutProperties.Default.BDAddrOffsetInSS,
                                    newValue);
        }

        /// <summary>
        /// Walks the rows of a shallow copy, tracking the base address set by address rows, and
        /// writes NewPayload across as many consecutive data rows as it spans. Edited rows are
        /// copies, recorded with their list positions and swapped in only after the loop, because
        /// changing a List inside foreach throws. Returns the copy when every byte was written,
        /// otherwise null; the original file is not changed.
        /// </summary>
        private WICEDHexFile UpdatePayload(UInt32 UpdateAddr, byte[] NewPayload)
        {
            List<int> replaceIndex = new List<int>();
            List<WICED_HEX_ROW> replaceRow = new List<WICED_HEX_ROW>();
            int i = 0;

            UInt32 currentSegmentStartAddress = 0;
            UInt32 currentRowAddress = 0;

            WICEDHexFile newHexFile = new WICEDHexFile(this);

            foreach (WICED_HEX_ROW row in newHexFile.pRows)
            {
                switch (row.RowType)
                {
                    case WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_SEGMENT_ADDR:
                        {
                            // Extended segment: the 16-bit big-endian value times 16, so 10 00
                            // gives 0x10000.
                            currentSegmentStartAddress = (UInt32)(row.Payload[0] << 12) + (UInt32)(row.Payload[1] << 4);
                            break;
                        }

                    case WICED_HEX_ROW.WHEX_ROW_TYPE_START_SEGMENT_ADDR:
                        {
                            currentSegmentStartAddress = (UInt32)(row.Payload[0] << 12) + (UInt32)(row.Payload[1] << 4)
                                + (UInt32)(row.Payload[2] << 8) + (UInt32)row.Payload[3];
                            break;
                        }

                    case WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_LINEAR_ADDR:
                        {
                            // Extended linear: the value fills the upper 16 bits, so 00 20 gives
                            // 0x00200000.
                            currentSegmentStartAddress = (UInt32)(row.Payload[0] << 24) + (UInt32)(row.Payload[1] << 16);
                            break;
                        }

                    case WICED_HEX_ROW.WHEX_ROW_TYPE_START_LINEAR_ADDR:
                        {
                            currentSegmentStartAddress = (UInt32)(row.Payload[0] << 24) + (UInt32)(row.Payload[1] << 16)
                               + (UInt32)(row.Payload[2] << 8) + (UInt32)row.Payload[3];
                            break;
                        }

                    case WICED_HEX_ROW.WHEX_ROW_TYPE_DATA:
                        {
                            // The row address is added to the current base, and the row is used
                            // only when UpdateAddr falls inside its payload.
                            currentRowAddress = currentSegmentStartAddress + row.Address;
                            if (UpdateAddr >= currentRowAddress && UpdateAddr - currentRowAddress < row.PayloadSize)
                            {
                                byte[] updateData;
                                // Takes the smaller of the bytes still to write and the room left
                                // in this row after the offset. For example, a 16-byte row at
                                // 0x20100 with UpdateAddr 0x2010C and 6 bytes gives offset 12 and
                                // room for 4, so 4 bytes go here. UpdateAddr then moves to
                                // 0x20110, and the next row takes the last 2.
                                if (currentRowAddress + row.PayloadSize > UpdateAddr + (NewPayload.Length - i))
                                {
                                    updateData = new byte[NewPayload.Length - i];
                                }
                                else
                                {
                                    updateData = new byte[row.PayloadSize - (UInt32)(UpdateAddr - currentRowAddress)];
                                }


                                Buffer.BlockCopy(NewPayload, i, updateData, 0, updateData.Length);

                                WICED_HEX_ROW aRow = new WICED_HEX_ROW(newHexFile, row);
                                if (aRow.UpdatePayload((int)(UpdateAddr - currentRowAddress), updateData))
                                {
                                    // IndexOf compares by reference, finding this row's position
                                    // in the copied list.
                                    int ord = newHexFile.pRows.IndexOf(row);
                                    replaceIndex.Add(ord);
                                    replaceRow.Add(aRow);
                                    Console.WriteLine(string.Format("Updated {0} bytes of row[{1}] offset {2}  ", updateData.Length, newHexFile.pRows.IndexOf(row), (int)(UpdateAddr - currentRowAddress)));
                                    i = i + updateData.Length;
                                    UpdateAddr = (UInt32)(UpdateAddr + updateData.Length);
                                }
                                else
                                {
                                    Console.WriteLine("Failed to update payload of row " + (newHexFile.pRows.IndexOf(row)).ToString());
                                }
                            }
                            break;
                        }
                }
                // Stops as soon as all bytes are placed; later rows are not visited.
                if (i == NewPayload.Length)
                    break;
            }


            if (i == NewPayload.Length)
            {
                for (int ndx = 0; ndx < replaceIndex.Count; ndx++)
                {
                    // Removing and then inserting at the same index keeps every other row in
                    // place.
                    newHexFile.pRows.RemoveAt(replaceIndex[ndx]);
                    newHexFile.pRows.Insert(replaceIndex[ndx], replaceRow[ndx]);
                    Console.WriteLine("Replace row " + replaceIndex[ndx]);
                }
                return newHexFile;
            }
            else
            {
                return null;
            }
        }
    }
}
