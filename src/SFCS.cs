using System;
using System.IO;

namespace BravoNix
{
    /// <summary>
    /// Uploads test results to the shop floor control system. No shop-floor server is set up for
    /// this program, so GetSFCS hands out SFCS_LOCAL, which records the uploads in a file; this
    /// base class refuses them.
    /// </summary>
    public class SFCS
    {
        private static SFCS Instance;

        public string LastError = "";
        protected LogManager Log;

        public static SFCS GetSFCS(LogManager Logger)
        {
            if (Instance == null)
                Instance = new SFCS_LOCAL();
            Instance.Log = Logger;
            return Instance;
        }

        public virtual bool UploadTestResult(string SerialNumber, string ModuleName, string TesterID, string Station, int DUTNumber, uint ErrorCode, string Result, string Value)
        {
            LastError = "No shop-floor server is set up.";
            return false;
        }
    }

    /// <summary>
    /// Records each upload as a line of UploadFile, where a user can read it.
    /// </summary>
    public class SFCS_LOCAL : SFCS
    {
        public string UploadFile = Path.Combine(Environment.CurrentDirectory, "SFCS_Local.csv");

        public override bool UploadTestResult(string SerialNumber, string ModuleName, string TesterID, string Station, int DUTNumber, uint ErrorCode, string Result, string Value)
        {
            try
            {
                File.AppendAllText(UploadFile, string.Join(",", DateTime.Now.ToString("s"), SerialNumber, ModuleName, TesterID, Station, DUTNumber, ErrorCode, Result, Value) + Environment.NewLine);
                if (Log != null)
                    Log.PrintLog(this, "Uploaded result of DUT#" + DUTNumber.ToString() + " to " + UploadFile, LogDetailLevel.LogRelevant);
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }
    }
}
