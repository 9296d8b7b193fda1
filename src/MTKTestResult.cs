using System;

namespace BravoNix
{
    /// <summary>
    /// The result of one test on one DUT, as logged and uploaded.
    /// </summary>
    public class MTKTestResult
    {
        public string TestName = "";
        public int DUTNumber;
        public DateTime Time = DateTime.Now;
        public string Result = "N/A";
        public string PassCriterion = "N/A";
        public string Measured = "N/A";
    }

    /// <summary>
    /// One status message of a test, as shown for a DUT.
    /// </summary>
    public class MTKTestStatus
    {
        public MTKTestMessageType MessageType;
        public string Message;

        public MTKTestStatus(MTKTestMessageType MessageType, string Message)
        {
            this.MessageType = MessageType;
            this.Message = Message;
        }
    }
}
