/*
 * Keeps a pool of tokens read from a CSV file and hands them out one at a time. Each token is
 * three values stored at the same index in three parallel lists, all guarded by locking UUIDs.
 * GetDB caches one instance per settings path. GetTokenData takes tokens from the front and
 * ReturnTokenData appends them to the back; both set TokensChanged, so PostUseTokens or Stop
 * rewrites the file with what remains. GenStaticDataHexFiles is a separate static utility that
 * writes numbered hex files from a four-column CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BravoNix
{
	public class TokenDatabase
	{
		private static string _DBName = "";

		private static TokenDatabase _DB = null;

		private string DBFileName = "";

		private string FileName = "";

		/// <summary>
		/// The three lists must keep equal length and change together under the UUIDs lock, since
		/// token i is TokenIDs[i], UUIDs[i] and TokenB64s[i].
		/// </summary>
		private List<string> TokenIDs = new List<string>();

		private List<string> UUIDs = new List<string>();

		private List<string> TokenB64s = new List<string>();

		protected LogManager Log;

		public static char[] TrimCharsOfCSV = new char[] { '\n', '\r', ' ', '\0', '"' };

		/// <summary>
		/// Set by any take or return; PostUseTokens writes the file only while it is set.
		/// </summary>
		private bool TokensChanged;

		private TokenDatabase(LogManager Logger, string TokensCSVFileName)
		{
			if (Logger == null)
			{
				this.Log = new LogManager();
			}
			else
			{
				this.Log = Logger;
			}
			// An empty name skips loading and leaves FileName empty, so PostUseTokens never writes
			// a file.
			if (TokensCSVFileName == null || TokensCSVFileName.Length == 0)
			{
				return;
			}
			this.Load(TokensCSVFileName);
		}

		public int Load(string ValidTokensFileName)
		{
			StreamReader streamReader = null;
			if (ValidTokensFileName == null || ValidTokensFileName.Length == 0)
			{
				return 0;
			}
			// The paths are recorded before the existence check, so a missing file still becomes
			// the save target. Rows are appended to the tokens already held, and the return value
			// is the total count, not just the rows read in this call.
			this.DBFileName = ValidTokensFileName;
			this.FileName = Path.GetFileName(ValidTokensFileName);
			try
			{
				if (File.Exists(ValidTokensFileName))
				{
					streamReader = new StreamReader(ValidTokensFileName, Encoding.ASCII);
					string line = streamReader.ReadLine();
					int rowNo = 0;
					for (; line != null; rowNo++, line = streamReader.ReadLine())
					{
						// Rows are saved as quoted fields, so both the whole line and each field
						// are trimmed of quotes, and the UUID of its braces ({...} as a GUID is
						// written). Row numbers in the log are zero-based.
						line = line.Trim(TokenDatabase.TrimCharsOfCSV);
						string[] fields = line.Split(new char[] { ',' });
						// A row with fewer than three fields, or one that fails the UUID or token
						// check, is logged and skipped; extra fields are ignored.
						if (fields.Length < 3)
						{
							this.Log.PrintLog(this, string.Format("Token CSV field count error on row[{0}].", rowNo), LogDetailLevel.LogRelevant);
						}
						else
						{
							fields[0] = fields[0].Trim(TokenDatabase.TrimCharsOfCSV);
							fields[1] = fields[1].Trim(TokenDatabase.TrimCharsOfCSV).Trim('{', '}');
							fields[2] = fields[2].Trim(TokenDatabase.TrimCharsOfCSV);
							if (!TokenDatabase.IsValidUUID(fields[1]) || !TokenDatabase.IsValidTokenB64(fields[2]))
							{
								this.Log.PrintLog(this, string.Format("Token CSV format error on row[{0}].", rowNo), LogDetailLevel.LogRelevant);
							}
							else
							{
								lock (this.UUIDs)
								{
									this.TokenIDs.Add(fields[0]);
									this.UUIDs.Add(fields[1]);
									this.TokenB64s.Add(fields[2]);
								}
							}
						}
					}
					streamReader.Close();
					streamReader = null;
				}
				else
				{
					this.Log.PrintLog(this, string.Format("Token file \"{0}\" was not found.", this.DBFileName), LogDetailLevel.LogRelevant);
				}
			}
			catch (Exception exception)
			{
				// An exception stops reading, but rows added before it stay loaded.
				this.Log.PrintLog(this, string.Concat("Exception on loading token file: ", exception), LogDetailLevel.LogRelevant);
			}
			if (streamReader != null)
			{
				streamReader.Close();
			}
			
			this.Log.PrintLog(this, string.Format("{0} tokens were loaded from file \"{1}\". ", this.UUIDs.Count, this.DBFileName), LogDetailLevel.LogRelevant);
			return this.UUIDs.Count;
		}

		public static void GenStaticDataHexFiles(string SetupIDAndTokensFileName)
		{
			StreamReader streamReader = null;
			try
			{
				if (File.Exists(SetupIDAndTokensFileName))
				{
					streamReader = new StreamReader(SetupIDAndTokensFileName, Encoding.ASCII);
					string line = streamReader.ReadLine();
					int fileCount = 0;
					while (line != null)
					{
						line = line.Trim(TokenDatabase.TrimCharsOfCSV);
						string[] fields = line.Split(new char[] { ',' });
						for (int i = 0; i < fields.Length; i++)
						{
							fields[i] = fields[i].Trim(TokenDatabase.TrimCharsOfCSV);
						}
						if (fields.Length >= 4)
						{
							int generatedMFID = 0;
							string generatedSetupIDStr = null;
							// Each row of at least four fields supplies a decimal integer, ASCII
							// bytes and two strings. A first field that is not an integer throws,
							// which ends the whole run.
							WICEDHexFile staticDataHexFile = WICEDHexFile.GenStaticDataHexFile(null, 0xff000800U, int.Parse(fields[0]), out generatedMFID, ASCIIEncoding.ASCII.GetBytes(fields[1]), out generatedSetupIDStr, fields[2], fields[3]);
							if (staticDataHexFile != null)
							{
								// Files are numbered from 1, counting only rows that produced a
								// hex file. They are written to the current directory and
								// overwrite any file with the same name.
								fileCount++;
								StreamWriter streamWriter = new StreamWriter(string.Format("staticdata_Dec18_{0}.hex", fileCount), false, Encoding.ASCII);
								streamWriter.Write(staticDataHexFile.DumpToString());
								streamWriter.Close();
							}
						}
						line = streamReader.ReadLine();
					}
					streamReader.Close();
					streamReader = null;
				}
			}
			catch (Exception exception)
			{
				// Being static, this method has no LogManager, so errors go to the console.
				Console.WriteLine(string.Concat("Exception on loading valid tokens file: ", exception));
			}
			if (streamReader != null)
			{
				streamReader.Close();
			}
		}

		public static TokenDatabase GetDB(LogManager Logger = null)
		{
			string tokenCSVFile = Properties.Settings.Default.TokenCSVFile;
			tokenCSVFile = tokenCSVFile.ToLower();
			// The settings path is lower-cased, so the cache match ignores case and the lowered
			// path is the one opened. A different path replaces the cached instance, and Logger is
			// used only when an instance is created.
			if (TokenDatabase._DB != null && tokenCSVFile == TokenDatabase._DBName)
			{
				return TokenDatabase._DB;
			}
			TokenDatabase._DBName = tokenCSVFile;
			TokenDatabase._DB = new TokenDatabase(Logger, TokenDatabase._DBName);
			return TokenDatabase._DB;
		}

		public bool GetTokenData(out string TokenID, out string UUID, out string TokenB64)
		{
			lock (this.UUIDs)
			{
				// Takes the oldest token at index 0, so tokens are used in file order and returned
				// ones go last.
				if (this.UUIDs.Count > 0)
				{
					TokenID = this.TokenIDs[0];
					this.TokenIDs.RemoveAt(0);
					UUID = this.UUIDs[0];
					this.UUIDs.RemoveAt(0);
					TokenB64 = this.TokenB64s[0];
					this.TokenB64s.RemoveAt(0);
					this.TokensChanged = true;
					return true;
				}
			}
			TokenID = null;
			UUID = null;
			TokenB64 = null;
			return false;
		}

		public int GetTokenCount()
		{
			int count;
			lock (this.UUIDs)
			{
				count = this.UUIDs.Count;
			}
			return count;
		}

		public static bool IsValidTokenB64(string TokenB64)
		{
			// Only the length is checked (at least 64 characters); the characters are not
			// validated as base64.
			if (TokenB64.Length < 64)
			{
				return false;
			}
			return true;
		}

		public static bool IsValidUUID(string UUID)
		{
			// Accepts 36 characters that split into exactly five hyphen-separated parts, as in
			// 8-4-4-4-12 groups; group lengths and hex digits are not checked.
			if (UUID.Length != 36)
			{
				return false;
			}
			if (UUID.Split(new char[] { '-' }).Length != 5)
			{
				return false;
			}
			return true;
		}

		public void PostUseTokens()
		{
			if (this.FileName != null && this.FileName.Length > 0 && this.TokensChanged)
			{
				this.SaveValidTokensToFile();
			}
		}

		public bool ReturnTokenData(string TokenID, string UUID, string TokenB64)
		{
			// Invalid input is logged and rejected with false, leaving the lists unchanged.
			if (TokenID == null || !TokenDatabase.IsValidUUID(UUID) || !TokenDatabase.IsValidTokenB64(TokenB64))
			{
				this.Log.PrintLog(this, "FATAL Error! ReturnTokenData's param error!", LogDetailLevel.LogRelevant);
				return false;
			}
			lock (this.UUIDs)
			{
				this.TokenIDs.Add(TokenID);
				this.UUIDs.Add(UUID);
				this.TokenB64s.Add(TokenB64);
				this.TokensChanged = true;
			}
			return true;
		}

		private void SaveValidTokensToFile()
		{
			StreamWriter streamWriter = null;
			try
			{
				// Overwrites the file with every remaining token, quoted as Load expects and
				// without the UUID braces Load removed.
				streamWriter = new StreamWriter(this.DBFileName, false, Encoding.ASCII);
				lock (this.UUIDs)
				{
					for (int i = 0; i < this.UUIDs.Count; i++)
					{
						streamWriter.WriteLine(string.Format("\"{0}\",\"{1}\",\"{2}\"", this.TokenIDs[i], this.UUIDs[i], this.TokenB64s[i]));
					}
				}
				this.Log.PrintLog(this, string.Format("{0} tokens were saved to file \"{1}\". ", this.UUIDs.Count, this.DBFileName), LogDetailLevel.LogRelevant);
			}
			catch (Exception exception)
			{
				this.Log.PrintLog(this, string.Concat("Exception on saving tokens to file: ", exception), LogDetailLevel.LogRelevant);
			}
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
		}

		public void Stop()
		{
			this.PostUseTokens();
		}

		public override string ToString()
		{
			// E.g. "TokenDB tokens.csv(12)" when 12 tokens remain.
			return string.Concat("TokenDB ", this.FileName, "(", this.UUIDs.Count.ToString(), ")");
		}
	}
}
