using System;

namespace BravoNix
{
    /// <summary>
    /// Prints the program's log lines; a line is kept when its level is within LogDetails.
    /// </summary>
    public class LogManager
    {
        public LogDetailLevel LogDetails = LogDetailLevel.LogRelevant;
        public bool EnableTestResultLogging;

        public delegate void LogPrintEventHandler(string Line);
        public event LogPrintEventHandler OnLogPrint;

        public void PrintLog(object sender, string text, LogDetailLevel level)
        {
            if (level > LogDetails)
                return;
            string Line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + (sender == null ? "" : sender.ToString()) + ": " + text;
            Console.WriteLine(Line);
            if (OnLogPrint != null)
                OnLogPrint(Line);
        }
    }
}
