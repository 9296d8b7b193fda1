using System;
using System.Collections.Generic;
using System.IO;

namespace BravoNix
{
    /// <summary>
    /// Prints the program's log lines (a line is kept when its level is within LogDetails) and
    /// writes test result files into ResultsFolder.
    /// </summary>
    public class LogManager
    {
        public LogDetailLevel LogDetails = LogDetailLevel.LogRelevant;
        public bool EnableTestResultLogging;
        public string ResultsFolder = Path.Combine(Environment.CurrentDirectory, "TestResults");

        public delegate void LogPrintEventHandler(string Line);
        public event LogPrintEventHandler OnLogPrint;

        private bool Stopped;

        public void PrintLog(object sender, string text, LogDetailLevel level)
        {
            if (level > LogDetails || Stopped)
                return;
            string Line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + (sender == null ? "" : sender.ToString()) + ": " + text;
            Console.WriteLine(Line);
            if (OnLogPrint != null)
                OnLogPrint(Line);
        }

        /// <summary>
        /// A new file name in ResultsFolder: the name, the date and time, ".csv".
        /// </summary>
        public string GenerateTestResultsFileName(string Name)
        {
            return Path.Combine(ResultsFolder, Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".csv");
        }

        /// <summary>
        /// Writes one line per result when result logging is on and there are results.
        /// </summary>
        public void LogTestResults(string FileName, List<MTKTestResult> Results)
        {
            if (!EnableTestResultLogging || Results == null || Results.Count == 0)
                return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                using (StreamWriter Writer = new StreamWriter(FileName, false))
                {
                    Writer.WriteLine("DUT,Test,Time,Result,PassCriterion,Measured");
                    foreach (MTKTestResult Result in Results)
                        Writer.WriteLine(string.Join(",", Result.DUTNumber, Result.TestName, Result.Time.ToString("s"), Result.Result, Result.PassCriterion, "\"" + Result.Measured + "\""));
                }
                PrintLog(this, "Test results written to " + FileName, LogDetailLevel.LogRelevant);
            }
            catch (Exception ex)
            {
                PrintLog(this, "Failed to write test results to " + FileName + ": " + ex.Message, LogDetailLevel.LogRelevant);
            }
        }

        public void StopLogging()
        {
            Stopped = true;
        }

        public override string ToString()
        {
            return "Log";
        }
    }
}
