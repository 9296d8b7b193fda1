/*
 * Defines the base item of a test program that MTKTestManager runs. The manager sets DUTPort,
 * NumTestIndex and the first and last flags before each call to RunTest, then reads TestResult and
 * TmplSFCSErrCode. Subclasses override RunTest and the three parameter methods, which the manager
 * uses by index to write and read test program files. They report progress through the two
 * protected update helpers. Every default here does nothing, so a plain MTKTest passes and has no
 * parameters.
 */
using System;

namespace BravoNix
{
    /// <summary>
    /// The base of every item of a test program. An item runs on the host port (MTKPort) and the
    /// port of the DUT under test (DUTPort), reports its progress through OnTestStatusUpdate and
    /// OnNumTestStatusUpdate, and leaves its outcome in TestResult.
    /// </summary>
    public class MTKTest
    {
        public delegate void TestStatusUpdateEventHandler(MTKTestMessageType MessageType, string Message);
        public event TestStatusUpdateEventHandler OnTestStatusUpdate;

        /// <summary>
        /// Progress text for the DUT numbered NumTestIndex (0 for the first DUT).
        /// </summary>
        public delegate void NumTestStatusUpdateEventHandler(int index, string Message);
        public event NumTestStatusUpdateEventHandler OnNumTestStatusUpdate;
        /// <summary>
        /// InitializeTestResult turns this index into the one-based DUTNumber, so index 2 gives
        /// DUTNumber 3.
        /// </summary>
        public int NumTestIndex;

        public LogManager Log;
        public MTKSerialPort MTKPort;
        public MTKSerialPort DUTPort;
        /// <summary>
        /// Number of parameters SaveTestProgram writes and LoadTestProgram restores by position;
        /// the base leaves it 0, so nothing is saved for it.
        /// </summary>
        public int TestParameterCount;
        public MTKTestResult TestResult = new MTKTestResult();
        public uint TmplSFCSErrCode;
        public bool IsTheFirstTest;
        public bool IsTheLastTestCaseThatNeedRunInAppMode;
        public string CommandResult = "";

        public MTKTest()
            : this(new LogManager())
        {
        }

        public MTKTest(LogManager Logger)
        {
            // A null logger is replaced, so Log is never null for subclasses or for
            // TestResultUpdate.
            Log = (Logger == null) ? new LogManager() : Logger;
        }

        public MTKTest(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
            : this(Logger)
        {
            this.MTKPort = MTKPort;
            this.DUTPort = DUTPort;
        }

        public virtual MTKTestError RunTest()
        {
            return MTKTestError.NoError;
        }

        public virtual string GetTestParameter(int TestParameterIndex)
        {
            return "";
        }

        public virtual string GetTestParameterName(int TestParameterIndex)
        {
            return "";
        }

        public virtual bool SetTestParameter(int TestParameterIndex, string ParameterValue)
        {
            return false;
        }

        protected virtual void InitializeTestResult()
        {
            // Replaces the result rather than clearing it, so a result object the manager already
            // stored for an earlier DUT keeps its values.
            TestResult = new MTKTestResult();
            TestResult.TestName = GetType().Name;
            TestResult.DUTNumber = NumTestIndex + 1;
        }

        public virtual string GetDisplayText()
        {
            return GetType().Name;
        }

        protected void TestStatusUpdate(MTKTestMessageType MessageType, string Message)
        {
            if (OnTestStatusUpdate != null)
                OnTestStatusUpdate(MessageType, Message);
        }

        protected void NumTestStatusUpdate(string Message)
        {
            if (OnNumTestStatusUpdate != null)
                OnNumTestStatusUpdate(NumTestIndex, Message);
        }

        protected void TestResultUpdate(MTKTestResult Result)
        {
            Log.PrintLog(this, "Result: " + Result.Result + " " + Result.Measured, LogDetailLevel.LogRelevant);
        }

        public override string ToString()
        {
            return GetDisplayText();
        }
    }
}
