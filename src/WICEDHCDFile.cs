/*
 * Reads two firmware file formats into memory. WICEDHCDFile parses a binary stream of records,
 * each a 3-byte header (command byte, 0xFC, payload length) followed by that many payload bytes,
 * and stores each record behind an HCIDefs.HCI_UART_PREFIX_COMMAND byte. Parsed files go into a
 * static cache keyed by path: Load checks the cache before calling LoadFile, and ClearBufferedFile
 * empties it. WICED_HEX_ROW holds one decoded Intel HEX style row, laid out as length, big-endian
 * address, type, payload and checksum. A row is built from a text line, from fields (the checksum
 * is computed), or by GenDataRowsFromPayload, which splits a buffer into consecutive data rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace BravoNix
{
    public class WICEDHCDFile
    {
        /// <summary>
        /// Return codes of LoadFile: 0 when the whole file parsed, -2 when a record header or
        /// payload is malformed or cut short, -1 when an exception was thrown, such as the file
        /// failing to open.
        /// </summary>
        public const int CY_ERROR_FAILURE = -1;
        public const int CY_ERROR_SUCCESS = 0;
        public const int CY_ERROR_FORMAT = -2;

        /// <summary>
        /// Byte 0 of every record header must equal one of these two values, and byte 1 must equal
        /// HCD_COMMAND_BYTE2; Probe and LoadFile both enforce this.
        /// </summary>
        public const int HCD_LAUNCH_COMMAND = 0x4E;
        public const int HCD_WRITE_COMMAND = 0x4C;
        public const int HCD_COMMAND_BYTE2 = 0xFC;

        /// <summary>
        /// After LoadFile, rowCount equals pRows.Count; each entry of pRows is one whole record:
        /// prefix byte, the 3 header bytes, then the payload.
        /// </summary>
        private int rowCount;
        protected List<byte[]> pRows;

        /// <summary>
        /// the payload size of all HCD records
        /// </summary>
        public int totalPayloadSize;
        /// <summary>
        /// Stays empty unless LoadFile was called with calcSha256 set.
        /// </summary>
        public string sha256 = "";

        /// <summary>
        /// Cache shared by all callers in the process; every access locks the list itself, so
        /// concurrent Load calls can't both load the same path or modify the list at once.
        /// </summary>
        static List<WICEDHCDFile> LoadedHCDFiles = new List<WICEDHCDFile>();
        /// <summary>
        /// Clear buffered file when new device connected
        /// </summary>
        public static void ClearBufferedFile()
        {
            lock (LoadedHCDFiles)
            {
                LoadedHCDFiles.Clear();
            }
        }
        /// <summary>
        /// Checks only the first record header, using the same rules as LoadFile, so a file with
        /// broken later records still passes. It returns false for a file shorter than 3 bytes or
        /// an exception while reading.
        /// </summary>
        public static bool Probe(string fileName)
        {
            FileStream sm = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            byte[] bytes = null;
            BinaryReader Reader;

            try
            {
                Reader = new BinaryReader(sm);
                bytes = Reader.ReadBytes(3);
                if (bytes.Length != 3)
                {
                    Console.WriteLine("Wrong HCD file format trying to read the commands.");
                    return false;
                }

                byte Length = bytes[2];

                // A length below 4 is rejected; e.g. header 4C FC 05 passes, while 4C FC 03 or 4D
                // FC 05 fail.
                if (Length < 4 ||
                    bytes[1] != HCD_COMMAND_BYTE2 ||
                    (bytes[0] != HCD_WRITE_COMMAND && bytes[0] != HCD_LAUNCH_COMMAND))
                {
                    Console.WriteLine("Wrong HCD file format trying to read the command information: " + FormatString(bytes));
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (sm != null) sm.Close();
            }
        }


        /// <summary>
        /// Returns the cached instance when the exact path string was loaded before, even if
        /// calcSha256 differs from that first load, so sha256 may stay empty. A path spelled
        /// differently is loaded again. Files that fail to parse return null and are not cached.
        /// </summary>
        public static WICEDHCDFile Load(string fwFileName, bool calcSha256 = false)
        {
            lock (LoadedHCDFiles)
            {
                //Try loaded HCD files
                foreach (var v in LoadedHCDFiles)
                {
                    if (v.fullFileName == fwFileName) return v;
                }

                //Load the HCD file
                WICEDHCDFile newFile = new WICEDHCDFile();
                if (newFile.LoadFile(fwFileName, calcSha256) != CY_ERROR_SUCCESS)
                    return null;

                LoadedHCDFiles.Add(newFile);
                return newFile;
            }
        }

        /// <summary>
        /// Renders bytes as uppercase two-digit hex separated by spaces, stopping after Count bytes
        /// (all bytes when Count is negative); e.g. {0x4C, 0xFC, 0x05} gives "4C FC 05".
        /// </summary>
        public static string FormatString(byte[] Buf, int Count = -1)
        {
            string text = string.Empty;
            int index = 0;
            if (Count < 0)
                Count = Buf.Length;

            foreach (byte value in Buf)
            {
                if (index >= Count) break;
                text += value.ToString("X02");
                text += " ";
                index++;
            }
            text = text.TrimEnd(' ');
            return text;
        }

        /// <summary>
        /// Private, so outside code gets instances only through Load and its cache.
        /// </summary>
        WICEDHCDFile()
        {
            Init();
        }

        /// <summary>
        /// Resets all parse state, so a second LoadFile call starts empty rather than appending
        /// rows.
        /// </summary>
        private void Init()
        {
            pRows = new List<byte[]>();
            rowCount = 0;
            totalPayloadSize = 0;
            fullFileName = "null";
            fileName = "null";
        }

        private string fullFileName;
        private string fileName;
        /// <summary>
        /// Reads records until end of file. Ending exactly at a record boundary gives success; 1 or
        /// 2 leftover bytes, a bad header or a short payload give CY_ERROR_FORMAT. Rows parsed
        /// before an error stay in pRows.
        /// </summary>
        public int LoadFile(string fileName,bool calcSha256)
        {
            Init();

            FileStream sm = null;
            BinaryReader Reader;
            byte[] bytes,paybuf;
            byte Length;
            int retv;
            byte[] row;
            try
            {
                if (calcSha256)
                    this.sha256 = WICEDHexFile.CalcSHA256(fileName);
                sm = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                Reader = new BinaryReader(sm);

                fullFileName = fileName;
                this.fileName = Path.GetFileName(fullFileName);

                while (true)
                {
                    // ReadBytes returns fewer bytes at end of stream instead of throwing, so the
                    // length tells a clean end (0 bytes) from a truncated header.
                    bytes = Reader.ReadBytes(3);
                    if (bytes.Length != 3)
                    {
                        retv = bytes.Length == 0 ? CY_ERROR_SUCCESS : CY_ERROR_FORMAT;
                        break;
                    }
                    Length = bytes[2];

                    if (Length < 4 ||
                        bytes[1] != HCD_COMMAND_BYTE2 ||
                        (bytes[0] != HCD_WRITE_COMMAND && bytes[0] != HCD_LAUNCH_COMMAND))
                    {
                        Console.WriteLine("Wrong HCD file format trying to read the command information: " + FormatString(bytes));
                        retv = CY_ERROR_FORMAT;
                        break;
                    }
                    paybuf = Reader.ReadBytes(Length);
                    if (paybuf.Length != Length)
                    {
                        Console.WriteLine("Not enough HCD data bytes in record. Need " + Length.ToString() + " but " + paybuf.Length.ToString());
                        retv = CY_ERROR_FORMAT;
                        break;
                    }

                    // Example: header 4C FC 05 plus 5 payload bytes becomes a 9-byte row [prefix,
                    // 4C, FC, 05, p0..p4], with the header copied to offset 1 and the payload to
                    // offset 4.
                    row = new byte[4 + paybuf.Length];
                    row[0] = HCIDefs.HCI_UART_PREFIX_COMMAND;//Write HCD, padding for HCI_Command_Packet
                    Buffer.BlockCopy(bytes, 0, row, 1, bytes.Length);
                    Buffer.BlockCopy(paybuf, 0, row, 4, paybuf.Length);

                    // Counts payload bytes only, not the headers or prefix; ToString reports this
                    // total.
                    this.totalPayloadSize += paybuf.Length;

                    pRows.Add(row);

                    rowCount++;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception on loading HCD file: " + exc.ToString());
                retv = CY_ERROR_FAILURE;
            }finally
            {
                if (sm != null) sm.Close();
            }
            return retv;
        }

        public int GetRowCount()
        {
            return rowCount;
        }

        /// <summary>
        /// The index must lie in 0..GetRowCount()-1; otherwise the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public byte[] GetRow(int index)
        {
            return pRows[index];
        }

        public void DumpPrint()
        {
            for(int r = 0;r<rowCount;r++)
            {
                Console.WriteLine(FormatString(GetRow(r)));
            }
        }

        public override string ToString()
        {
            return "HCD File \"" + fileName + "\" (" + totalPayloadSize + " bytes)";
        }
    }

    /// <summary>
    /// One row of an Intel HEX style file. decodedBytes holds [LL, address high, address low, type,
    /// payload..., checksum], and a valid row's bytes sum to 0 modulo 256.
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

        /// <summary>
        /// 251 payload bytes plus the 5 fixed bytes make a decoded row of at most 256 bytes.
        /// WHEX_HEADER_SIZE counts the start char with LL, AA AA and TT; in decodedBytes those
        /// fields take only 4 bytes, hence WHEX_HEADER_SIZE - 1.
        /// </summary>
        public const byte WHEX_MAX_PAYLOAD_SIZE = 251;
        public const byte WHEX_HEADER_SIZE = 5;/*':' + LL + AA AA + TT*/

        char startChar;
        byte[] decodedBytes;
        WICEDHexFile fileBelongTo;
        int rowIndex;
        public bool IsValid;

        /// <summary>
        /// Decodes pairs of hex digits (either case) into decodedBytes, stopping at the string end,
        /// '\0', '\n', '\a', or a full buffer. It returns the byte count, -1 at any other character
        /// (spaces and '\r' included), or -2 after an odd number of digits. E.g. "0A1b" gives
        /// {0x0A, 0x1B} and returns 2.
        /// </summary>
        public static int DecodeHexStr(string str, byte[] decodedBytes)
        {
            int len;
            int bytesCount;

            for (len = 0, bytesCount = 0; len < str.Length && str[len] != '\0' && str[len] != '\n' && str[len] != '\a' && bytesCount < decodedBytes.Length; len++)
            {
                byte nibble = (byte)str[len];
                if ((byte)'0' <= nibble && nibble <= '9') nibble -= (byte)'0';
                else if (nibble >= 'a' && nibble <= 'f') nibble -= (byte)'a' - 0xA;
                else if (nibble >= 'A' && nibble <= 'F') nibble -= (byte)'A' - 0xA;
                else return -1;

                // Even positions store the high nibble; odd positions shift it up and add the low
                // nibble, which completes one byte.
                if (len % 2 != 0)
                {
                    decodedBytes[bytesCount] *= 16;
                    decodedBytes[bytesCount] += nibble;
                    bytesCount++;
                }
                else
                {
                    decodedBytes[bytesCount] = nibble;
                }
            }
            if (len % 2 != 0) return -2;
            return len / 2;
        }

        /// <summary>
        /// Sum modulo 256, because byte addition wraps; e.g. 0x01 + 0xFF gives 0x00.
        /// </summary>
        public static byte SUM(byte[] buf)
        {
            byte sum = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                sum += buf[i];
            }
            return sum;
        }

        /// <summary>
        /// Unlike the HCD version, this puts no separators between bytes, giving the contiguous
        /// digits of a hex file line.
        /// </summary>
        public static string FormatString(byte[] Buf,int Count = -1)
        {
            string text = string.Empty;
            int index = 0;
            if (Count < 0)
                Count = Buf.Length;

            foreach (byte value in Buf)
            {
                if (index >= Count) break;
                text += value.ToString("X02");
                index++;
            }
            text = text.TrimEnd(' ');
            return text;
        }

        public byte PayloadSize
        {
            get
            {
                return decodedBytes[0];
            }
        }
        public UInt16 Address
        {
            get
            {
                // Big-endian: bytes 12 34 give 0x1234.
                return (UInt16)((UInt16)(decodedBytes[1] << 8) + (UInt16)(decodedBytes[2]));
            }
        }
        public byte RowType
        {
            get
            {
                return decodedBytes[3];
            }
        }
        public byte[] Payload
        {
            get
            {
                // Skips the 4 leading fields and the trailing checksum, so a row of length LL + 5
                // yields the LL bytes that start at offset 4.
                byte[] buf = new byte[decodedBytes.Length - WHEX_HEADER_SIZE];
                Buffer.BlockCopy(decodedBytes, WHEX_HEADER_SIZE - 1, buf, 0, buf.Length);
                return buf;
            }
        }



        /// <summary>
        /// Parses a text line. Lines shorter than 11 characters (start char plus 10 digits for LL,
        /// AAAA, TT, CC) stay invalid with 4 zero bytes, so the properties read as zero. A row is
        /// valid only with ':' as start, total length LL + 5 and a zero byte sum; e.g.
        /// ":00000001FF" decodes to 00 00 00 01 FF, where 0+1 == 5-4 and the sum 0x100 wraps to 0.
        /// </summary>
        public WICED_HEX_ROW(WICEDHexFile fileBelongTo, int rowIndex, string hexFileRowStr)
        {
            string rowStr = hexFileRowStr.TrimStart();
            byte[] buffer = new byte[512];
            int decoded;
            
            this.fileBelongTo = fileBelongTo;
            this.rowIndex = rowIndex;
            decodedBytes =new byte[WHEX_HEADER_SIZE - 1];
            IsValid = false;
            if (rowStr.Length < (WHEX_HEADER_SIZE * 2 + 1)) return;//Skip empty row
            
            startChar = rowStr[0];

            decoded = DecodeHexStr(rowStr.Substring(1), buffer);
            // At least 5 bytes are needed (4 fields plus checksum); negative error codes from
            // DecodeHexStr also leave the row invalid.
            if(decoded > (WHEX_HEADER_SIZE-1))
            {
                decodedBytes = new byte[decoded];
                Buffer.BlockCopy(buffer, 0, decodedBytes, 0, decoded);
                if (startChar == WHEX_ROW_START_CHAR)
                {
                    if((decodedBytes[0] + 1) == (decodedBytes.Length - (WHEX_HEADER_SIZE - 1)))
                    {
                        IsValid = (SUM(decodedBytes) == 0);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a row from fields. Payload is read only when PayloadSize is non-zero, so it may
        /// be null for empty rows. Oversized or mismatched input returns early with IsValid false
        /// and decodedBytes unset.
        /// </summary>
        public WICED_HEX_ROW(WICEDHexFile fileBelongTo, int rowIndex, byte PayloadSize, UInt16 Address, byte RowType, byte[] Payload)
        {
            this.fileBelongTo = fileBelongTo;
            this.rowIndex = rowIndex;

            if (PayloadSize > WHEX_MAX_PAYLOAD_SIZE ||
                (PayloadSize > 0 && PayloadSize != Payload.Length))
            {
                IsValid = false;
                return;
            }
            startChar = WHEX_ROW_START_CHAR;
            decodedBytes = new byte[1 + 2 + 1 + PayloadSize + 1];
            decodedBytes[0] = PayloadSize;
            decodedBytes[1] = (byte)((Address >> 8) & 0xFF);
            decodedBytes[2] = (byte)((Address >> 0) & 0xFF);
            decodedBytes[3] = RowType;
            if (PayloadSize > 0)
                Buffer.BlockCopy(Payload, 0, decodedBytes, 4, PayloadSize); 
            // The checksum slot is zeroed before summing so it doesn't count itself, and the
            // checksum is then the two's complement of the sum. E.g. size 0, address 0, type 1
            // sums to 1, giving checksum 0xFF and ":00000001FF"; a sum of 0 gives 0x100, which the
            // cast turns into 0.
            decodedBytes[4 + PayloadSize] = 0x00;
            decodedBytes[4 + PayloadSize] = (byte)(0x100 - SUM(decodedBytes));
            IsValid = true;
        }

        /// <summary>
        /// Invalid rows render as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (IsValid == false) return "";
            return startChar.ToString() + FormatString(decodedBytes);
        }

        /// <summary>
        /// Formats as the owning file's ToString followed by Row[index/rowcount], and appends an
        /// invalid-row note when IsValid is false.
        /// </summary>
        public string ToDbgString()
        {
            if(fileBelongTo != null)
                fileBelongTo.ToString();
            if (IsValid == false) return fileBelongTo.ToString()+ " Row[" + rowIndex.ToString() + "/" + fileBelongTo.GetRowCount().ToString() + "]: Invalid WICED HEX file row";
            return fileBelongTo.ToString() + " Row[" + rowIndex.ToString() + "/" + fileBelongTo.GetRowCount().ToString() + "]";
        }

        /// <summary>
        /// Gives the copy its own array of decoded bytes and attaches it to another owning file,
        /// keeping the row index and validity.
        /// </summary>
        public WICED_HEX_ROW(WICEDHexFile belongTo, WICED_HEX_ROW row)
        {
            this.startChar = row.startChar;
            this.decodedBytes = new byte[row.decodedBytes.Length];
            Buffer.BlockCopy(row.decodedBytes, 0, this.decodedBytes, 0, decodedBytes.Length);
            this.fileBelongTo = belongTo;
            this.rowIndex = row.rowIndex;
            this.IsValid = row.IsValid;
        }

        /// <summary>
        /// Splits payload into consecutive data rows of at most maxWriteSize bytes, numbered from
        /// rowIndex. address + length may equal but not exceed 0x10000; otherwise ShowErrorMsg is
        /// called and null returned. An empty payload gives an empty array, and a maxWriteSize
        /// above 251 gives rows with IsValid false.
        /// </summary>
        public static WICED_HEX_ROW[] GenDataRowsFromPayload(WICEDHexFile fileBelongTo, int rowIndex, UInt16 address, byte maxWriteSize, byte[] payload)
        {
            if ((address + payload.Length) > 0x10000)
            {
                WICEDHexFile.ShowErrorMsg("GenDataRows() address + payload size is out-of-range. Addr 0x" + address.ToString("X02") + " Len 0x" + payload.Length.ToString("X02"));
                return null;
            }
            int NumRows;
            int LeftBytes;
            WICED_HEX_ROW[] rows;
            byte WriteLen;
            byte[] PayloadOfLine;
            UInt16 RowOffset;

            // Ceiling division; e.g. 40 bytes with maxWriteSize 16 gives 2 + 1 = 3 rows of 16, 16
            // and 8 bytes at offsets 0, 16 and 32.
            NumRows = payload.Length / maxWriteSize + (payload.Length % maxWriteSize == 0 ? 0 : 1);
            LeftBytes = payload.Length;
            rows = new WICED_HEX_ROW[NumRows];            
            for (int i = 0; i < NumRows; i++)
            {
                RowOffset = (UInt16)(i * maxWriteSize);
                if (LeftBytes > maxWriteSize)
                {
                    WriteLen = maxWriteSize;
                }
                else
                {
                    WriteLen = (byte)LeftBytes;
                }
                LeftBytes -= WriteLen;
                PayloadOfLine = new byte[WriteLen];
                Buffer.BlockCopy(payload, RowOffset, PayloadOfLine, 0, WriteLen);                
                // The range check above keeps address + RowOffset below 0x10000, so the cast
                // doesn't wrap.
                rows[i] = new WICED_HEX_ROW(fileBelongTo,rowIndex + i, WriteLen, (UInt16)(address + RowOffset), WHEX_ROW_TYPE_DATA,PayloadOfLine);
            }

            return rows;
        }
    }
}
