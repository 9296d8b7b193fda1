/*
 * Parses a binary HCD firmware image into a list of records ready to send, and keeps a shared,
 * lock-guarded list of loaded images. On disk, each record is a 3-byte header followed by that
 * many data bytes. The header holds command byte 0x4C or 0x4E, then 0xFC, then a data length of at
 * least 4. The first four data bytes hold a little-endian address. Load first looks in the shared
 * list for an entry with the same full path; otherwise it builds a new instance and calls
 * LoadFile, which resets state through Init and reads records until the stream ends. Probe applies
 * the same header test to the first record only.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace BravoNix
{
    public class WICEDHCDFile
    {
        public const int CY_ERROR_FAILURE = -1;
        public const int CY_ERROR_SUCCESS = 0;
        public const int CY_ERROR_FORMAT = -2;
        /// <summary>
        /// The two allowed first bytes of a record header; the second header byte must equal
        /// HCD_COMMAND_BYTE2.
        /// </summary>
        public const int HCD_LAUNCH_COMMAND = 0x4E;
        public const int HCD_WRITE_COMMAND = 0x4C;
        public const int HCD_COMMAND_BYTE2 = 0xFC;

        /// <summary>
        /// Shared by all callers; every access in this class is inside a lock on the list itself.
        /// Load searches it and ClearBufferedFile empties it.
        /// </summary>
        private static List<WICEDHCDFile> LoadedHCDFiles = new List<WICEDHCDFile>();

        public static void ClearBufferedFile()
        {
            lock (LoadedHCDFiles)
            {
                LoadedHCDFiles.Clear();
            }
        }

        public static bool Probe(string fileName)
        {
            using (FileStream hcdFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // Only the first record's header is read and checked. Its data bytes and any
                    // later records are not examined, so a file that passes Probe can still fail
                    // LoadFile.
                    byte[] rowCmdBuf = new BinaryReader(hcdFileStream).ReadBytes(3);
                    if (rowCmdBuf.Length != 3)
                    {
                        Console.WriteLine("Wrong HCD file format trying to read the commands.");
                        return false;
                    }
                    else
                    {
                        if ((rowCmdBuf[2] >= 4) && (rowCmdBuf[1] == HCD_COMMAND_BYTE2)
                            && (rowCmdBuf[0] == HCD_WRITE_COMMAND || rowCmdBuf[0] == HCD_LAUNCH_COMMAND))
                        {
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Wrong HCD file format trying to read the command information: " + FormatString(rowCmdBuf));
                            return false;
                        }
                    }
                }
                catch
                {
                    // Any read failure counts as "not an HCD file". Opening the file happens
                    // before the try, so exceptions from the FileStream constructor reach the
                    // caller.
                    return false;
                }
            }
        }

        public static WICEDHCDFile Load(string fwFileName)
        {
            lock(LoadedHCDFiles)
            {
                // Matching is by exact string comparison of the path as given, so two spellings of
                // the same file are treated as different entries.
                foreach (WICEDHCDFile hcd in LoadedHCDFiles)
                {
                    if (hcd.fullFileName == fwFileName)
                        return hcd;
                }

                WICEDHCDFile newHCDFwFile = new WICEDHCDFile();
                // On any nonzero result from LoadFile, the partly filled instance is dropped and
                // null is returned.
                if (newHCDFwFile.LoadFile(fwFileName) != CY_ERROR_SUCCESS)
                    return null;
                else
                    return newHCDFwFile;
            }
        }

        private int rowCount;
        /// <summary>
        /// Each entry is one record in send form, built in LoadFile; rowCount matches its Count
        /// after a load.
        /// </summary>
        protected List<byte[]> pRows;
        /// <summary>
        /// Sum of record data lengths, including each record's four address bytes but not the
        /// 3-byte headers.
        /// </summary>
        public int totalPayloadSize;
        private string fullFileName;
        private string fileName;

        private WICEDHCDFile()
        {
            Init();
        }

        private void Init()
        {
            pRows = new List<byte[]>();
            rowCount = 0;
            totalPayloadSize = 0;
            fullFileName = "null";
            fileName = "null";
        }

        public int LoadFile(string fileName)
        {
            FileStream hcdFileStream = null;
            int retValue = CY_ERROR_FAILURE;
            // Init runs first so a reused instance does not keep rows or totals from an earlier
            // load.
            Init();
            try
            {
                hcdFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader hcdFileReader = new BinaryReader(hcdFileStream);

                fullFileName = fileName;
                this.fileName = Path.GetFileName(fullFileName);

                for (; ; )  // Read lines 
                {
                    byte[] rowCmdBuf = hcdFileReader.ReadBytes(3);
                    if (rowCmdBuf.Length != 3)
                    {
                        // Zero bytes here means the stream ended exactly on a record boundary,
                        // which is success; one or two bytes means a truncated header. An empty
                        // file therefore loads successfully with no rows.
                        retValue = (rowCmdBuf.Length == 0 ? CY_ERROR_SUCCESS : CY_ERROR_FORMAT);
                        break;
                    }

                    byte rowLen = rowCmdBuf[2];
                    // A length below 4 is rejected because the first four data bytes are read as
                    // the address below.
                    if ((rowLen < 4) || (rowCmdBuf[1] != HCD_COMMAND_BYTE2)
                        || (rowCmdBuf[0] != HCD_WRITE_COMMAND && rowCmdBuf[0] != HCD_LAUNCH_COMMAND))
                    {
                        Console.WriteLine("Wrong HCD file format trying to read the command information: " + FormatString(rowCmdBuf));
                        retValue = CY_ERROR_FORMAT;
                        break;
                    }

                    byte[] rowBuf = hcdFileReader.ReadBytes(rowLen);
                    if (rowBuf.Length != rowLen)
                    {
                        Console.WriteLine("Not enough HCD data bytes in record. Need " + rowLen.ToString() + " but " + rowBuf.Length.ToString());
                        retValue = CY_ERROR_FORMAT;
                        break;
                    }

                    // Little-endian: data bytes 00 10 20 00 give address 0x00201000.
                    UInt32 remoteAddress = ((UInt32)rowBuf[3] << 24) + ((UInt32)rowBuf[2] << 16) + ((UInt32)rowBuf[1] << 8) + (UInt32)rowBuf[0];
                    Console.Write("Row[" + rowCount.ToString() + "] Addr 0x" + remoteAddress.ToString("X08")
                        + " Cmd " + (rowCmdBuf[0] == HCD_LAUNCH_COMMAND ? "Launch" : "Write") );

                    // Send form is a 0x01 prefix byte, the three header bytes, then the data.
                    // Header 4C FC 08 with 8 data bytes becomes a 12-byte buffer starting 01 4C FC
                    // 08.
                    byte[] payloadBuf = new byte[4 + rowBuf.Length];
                    payloadBuf[0] = 1;
                    Buffer.BlockCopy(rowCmdBuf, 0, payloadBuf, 1, rowCmdBuf.Length);
                    Buffer.BlockCopy(rowBuf, 0, payloadBuf, 4, rowBuf.Length);
                    totalPayloadSize += rowBuf.Length;
                    pRows.Add(payloadBuf);
                    rowCount++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception on loading HCD file: " + ex.ToString());
                retValue = CY_ERROR_FAILURE;
            }
            finally
            {
                if (hcdFileStream != null)
                    hcdFileStream.Close();
            }
            // On a format error or exception, rows parsed before the failure stay in pRows and
            // rowCount; only the return value reports the failure.
            return retValue;
        }

        public int GetRowCount()
        {
            return rowCount;
        }

        public byte[] GetRow(int index)
        {
            // There is no range check here; an index outside 0..rowCount-1 makes the List indexer
            // throw ArgumentOutOfRangeException.
            return pRows[index];
        }

        public void DumpPrint()
        {
            for (int i = 0; i < rowCount; i++)
            {
                Console.WriteLine(WICEDHCDFile.FormatString(GetRow(i)));
            }
        }

        public override string ToString()
        {
            return "HCD File \"" + fileName + "\" (" + totalPayloadSize.ToString() + " bytes)";
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits separated by single spaces, stopping after
        /// Count bytes; a negative Count means the whole buffer. For {0x4C, 0xFC} it returns "4C
        /// FC", and Count 0 returns an empty string.
        /// </summary>
        public static string FormatString(byte[] Buf, int Count = -1)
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
                retStr += " ";
                bytesAdded++;
            }
            retStr = retStr.TrimEnd(new char[] { ' ' });
            return retStr;
        }
    }

}
