/*
 * Keeps a queue of token records read from a CSV file; each record is a token ID, a UUID and a
 * base64 token held at the same index in three parallel lists. Load appends valid rows.
 * GetTokenData takes records from the front and ReturnTokenData adds them at the back, both under
 * a lock on the UUID list and both marking the set as changed. Stop then rewrites the file with
 * what remains, so tokens handed out drop out of it. GetDB caches one instance per token file name
 * taken from the application settings, and a separate static helper turns CSV rows into numbered
 * hex files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BravoNix
{
    public class TokenDatabase
    {
        /// <summary>
        /// Checks shape only: 36 characters and exactly four hyphens, with no check of hex digits
        /// or group lengths. Example: "D563B290-36A5-11E6-ACAB-0800200C9A66" passes, but the same
        /// value in braces is 38 characters and fails, so callers must strip braces first. A null
        /// argument throws.
        /// </summary>
        public static bool IsValidUUID(string UUID)
        { 
            // UUID samples:
            // {D563B290-36A5-11E6-ACAB-0800200C9A66}(GUID)
            // {D9781B00-32EE-11E6-870F-00505692F60A}

            if (UUID.Length != 36) return false; //General length check which is OK for all 3 types
            // Not supported: {00000000-0000-0000-D000-000000000024 } - a Bluetooth SIG assigned UUID. This type cannot be registered in Bluetooth Firmware.
            
            if (UUID.Split(new char[]{'-'}).Length != 5) return false; // General format check which is OK for all 3 types
        
            return true;
        }

        /// <summary>
        /// Checks only a minimum length of 64 characters; the content is never decoded as base64.
        /// </summary>
        public static bool IsValidTokenB64(string TokenB64)
        {
            if (TokenB64.Length >= 64) return true; //Galdenia TestRpt.exe gives 64 char tokens.
            return false;
        }

        /// <summary>
        /// Never null after construction, because the constructor supplies a fresh LogManager when
        /// none is given.
        /// </summary>
        protected LogManager Log;

        /// <summary>
        /// Holds the full path used for reading and writing, while FileName keeps only the name
        /// part for ToString and for Stop's decision to save.
        /// </summary>
        private string DBFileName ="";
        private string FileName = "";
        /// <summary>
        /// These three lists run in parallel: index i in each forms one record, so every add or
        /// remove must touch all three together inside lock(UUIDs).
        /// </summary>
        private List<string> TokenIDs = new List<string>();
        private List<string> UUIDs = new List<string>();
        private List<string> TokenB64s = new List<string>();
        /// <summary>
        /// Set whenever a record is taken or returned; Stop saves only when this is true.
        /// </summary>
        private bool TokensChanged = false;

        /// <summary>
        /// Private, so instances come from GetDB. A null or empty file name leaves an empty
        /// database that Stop will never save.
        /// </summary>
        private TokenDatabase(LogManager Logger, string TokensCSVFileName)
        {
            if (Logger == null)
            {
                Log = new LogManager();
            }
            else
            {
                Log = Logger;
            }

            if (TokensCSVFileName == null || TokensCSVFileName.Length == 0) return;

            Load(TokensCSVFileName);
        }

        /// <summary>
        /// CSV Format: "TokenID","{00000000-0000-0000-D000-000000000000}","<token base64>" 
        /// Bacuase TestRpt.exe uses following character precedence: \n \r <space> \0 " So we just trim it.
        /// </summary>
        public static char[] TrimCharsOfCSV = {'\n', '\r', ' ', '\0', '"'};

        /// <summary>
        /// File name.
        /// </summary>
        /// <param name="ValidTokensFileName"></param>
        /// <returns></returns>
        public int Load(string ValidTokensFileName)
        {
            // Returns the total count held afterwards, not just the rows read now. Records are
            // appended to any already held rather than replacing them, so loading the same file
            // twice duplicates every record.
            StreamReader file = null;
            if (ValidTokensFileName == null || ValidTokensFileName.Length == 0) return 0;
            
            DBFileName = ValidTokensFileName; // Record file name.
            FileName = Path.GetFileName(ValidTokensFileName);

            try
            {
                if (File.Exists(ValidTokensFileName))
                {
                    file = new StreamReader(ValidTokensFileName, System.Text.Encoding.ASCII);
                    string line = file.ReadLine();

                    for (int LineNo = 0; line != null; LineNo++, line = file.ReadLine())
                    {
                        // Trimming the whole line first removes the opening quote of the first
                        // field and the closing quote of the last; each field is trimmed again
                        // after splitting. The split is on every comma, so a field that contains a
                        // comma shifts the fields after it.
                        line = line.Trim(TrimCharsOfCSV);
                        string[] fields = line.Split(new char[] { ',' });
                        // Fields past the third are ignored. A blank line gives one field and is
                        // logged as a count error. Row numbers in the log start at 0.
                        if (fields.Length >= 3)
                        {
                            fields[0] = fields[0].Trim(TrimCharsOfCSV);
                            // The UUID is stored without braces so that IsValidUUID's 36-character
                            // check can pass.
                            fields[1] = fields[1].Trim(TrimCharsOfCSV).Trim('{', '}'); // braced UUID as in the CSV format
                            fields[2] = fields[2].Trim(TrimCharsOfCSV);

                            if (IsValidUUID(fields[1]) && IsValidTokenB64(fields[2]))
                            {
                                lock (UUIDs)
                                {
                                    TokenIDs.Add(fields[0]);
                                    UUIDs.Add(fields[1]);
                                    TokenB64s.Add(fields[2]);
                                }
                            }
                            else
                            {
                                Log.PrintLog(this, string.Format("Token CSV format error on row[{0}].", LineNo), LogDetailLevel.LogRelevant);
                            }
                        }
                        else
                        {
                            Log.PrintLog(this, string.Format("Token CSV field count error on row[{0}].", LineNo), LogDetailLevel.LogRelevant);
                        }
                    }

                    // Setting the reader to null after a normal close keeps the finally block from
                    // closing it a second time.
                    file.Close();
                    file = null;
                }
                else
                {
                    Log.PrintLog(this, string.Format("Token file \"{0}\" was not found.", DBFileName), LogDetailLevel.LogRelevant);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and records read before the failure stay
                // loaded.
                Log.PrintLog(this, "Exception on loading token file: " + ex, LogDetailLevel.LogRelevant);
            }
            finally
            {
                if (file != null) file.Close();
            }

            Log.PrintLog(this, string.Format("{0} tokens were loaded from file \"{1}\". ", UUIDs.Count, DBFileName), LogDetailLevel.LogRelevant);
            return UUIDs.Count;
        }

        /// <summary>
        /// Record unused token in local store.
        /// </summary>
        private void SaveValidTokensToFile()
        {
            StreamWriter file = null;
            try
            {
                // Overwrites the file with only the records still held, each field quoted. UUIDs
                // are written without braces, which Load accepts because its brace trimming then
                // removes nothing.
                file = new StreamWriter(DBFileName, false, System.Text.Encoding.ASCII);
                lock (UUIDs)
                {
                    for (int i = 0; i < UUIDs.Count; i++)
                    {
                            file.WriteLine(string.Format("\"{0}\",\"{1}\",\"{2}\"", TokenIDs[i], UUIDs[i], TokenB64s[i]));
                    }
                }
                Log.PrintLog(this, string.Format("{0} tokens were saved to file \"{1}\". ", UUIDs.Count, DBFileName), LogDetailLevel.LogRelevant);
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Exception on saving tokens to file: " + ex, LogDetailLevel.LogRelevant);
            }
            finally
            {
                if (file != null) file.Close();
            }
        }

        public void Stop()
        {
            // Skips saving for a database made without a file name, or one that never changed.
            if (FileName != null && FileName.Length > 0 && TokensChanged)
            {
                SaveValidTokensToFile();
            }
        }

        public override string ToString()
        {
            return "TokenDB " + FileName + "(" + UUIDs.Count.ToString() + ")";
        }

        public int GetTokenCount()
        {
            lock (UUIDs)
            {
                return UUIDs.Count;
            }
        }

        public bool GetTokenData(out string TokenID, out string UUID, out string TokenB64)
        {
            lock (UUIDs)
            {
                // Records leave from the front, so tokens are handed out in file order. On an
                // empty queue all outputs are null and the result is false.
                if (UUIDs.Count > 0)
                {
                    TokenID = TokenIDs[0];
                    TokenIDs.RemoveAt(0);
                    UUID = UUIDs[0];
                    UUIDs.RemoveAt(0);
                    TokenB64 = TokenB64s[0];
                    TokenB64s.RemoveAt(0);
                    TokensChanged = true;
                    return true;
                }
            }

            TokenID = null;
            UUID = null;
            TokenB64 = null;
            return false;
        }

        public bool ReturnTokenData(string TokenID, string UUID, string TokenB64)
        {
            // Rejects any record that Load's checks would reject, so the saved file reloads in
            // full; the UUID must be unbraced. An accepted record goes to the back and is handed
            // out after all others.
            if (TokenID == null || !IsValidUUID(UUID) || !IsValidTokenB64(TokenB64))
            {
                Log.PrintLog(this, "FATAL Error! ReturnTokenData's param error!", LogDetailLevel.LogRelevant);
                return false;
            }

            lock (UUIDs)
            {
                TokenIDs.Add(TokenID);
                UUIDs.Add(UUID);
                TokenB64s.Add(TokenB64);
                TokensChanged = true;
                return true;
            }
        }

        public static void GenStaticDataHexFiles(string SetupIDAndTokensFileName)
        {
            StreamReader file = null;

            try
            {
                if (File.Exists(SetupIDAndTokensFileName))
                {
                    file = new StreamReader(SetupIDAndTokensFileName, System.Text.Encoding.ASCII);
                    string line = file.ReadLine();
                    // Counts only rows that produced a hex file, so output files are numbered from
                    // 1 with no gaps, in the current directory.
                    int NCF = 0;

                    while (line != null)
                    {
                        line = line.Trim(TrimCharsOfCSV);

                        string[] fields = line.Split(new char[] { ',' });
                        for (int i = 0; i < fields.Length; i++) fields[i] = fields[i].Trim(TrimCharsOfCSV);

                        // Rows need the port, device name, power and address-offset fields in that
                        // order, and shorter rows are skipped without a message. A port that is
                        // not a number throws, which ends the whole run in the catch below.
                        if (fields.Length >= 4)
                        {
                            int NVRAMDataLength;
                            string TheFileName;
                            WICEDHexFile StaticDataHexFile = WICEDHexFile.GenStaticDataHexFile(
                                null,
                                0xFF000800,
                                int.Parse(fields[0]), //port
                                out NVRAMDataLength,
                                System.Text.Encoding.ASCII.GetBytes(fields[1]), //device name
                                out TheFileName, //output file name.
                                fields[2], //power dbm
                                fields[3]//bd addr offset.
                            );
                            if (StaticDataHexFile != null)
                            {
                                NCF++; 
                                StreamWriter OutputFile = new StreamWriter("staticdata_Dec18_" + NCF + ".hex", false, System.Text.Encoding.ASCII);
                                OutputFile.Write(StaticDataHexFile.DumpToString());
                                OutputFile.Close();
                            }
                        }
                        line = file.ReadLine();
                    }
                    file.Close();
                    file = null;
                }
            }
            catch (Exception ex)
            {
                // As a static helper it has no LogManager, so errors go to the console.
                System.Console.WriteLine("Exception on loading valid tokens file: " + ex);
            }
            finally
            {
                if (file != null) file.Close();
            }
        }

        static private string _DBName = "";
        static private TokenDatabase _DB = null;

        /// <summary>
        /// Returns the cached instance while the settings file name, lowercased, stays the same, so
        /// a change in letter case alone reuses it. A new name builds and loads a fresh instance,
        /// and Logger is used only then.
        /// </summary>
        static public TokenDatabase GetDB(LogManager Logger = null)
        {
            string NewName = Properties.Settings.Default.TokenCSVFile.ToLower();

            if (_DB != null && NewName == _DBName) return _DB;//Fast branch - re-use the DB

            _DBName = NewName;

            _DB = new TokenDatabase(Logger, _DBName);

            return _DB;
        }
    }
}
