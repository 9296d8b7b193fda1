namespace BravoNix
{
    /// <summary>
    /// Programs the next BD address from BDAGenerator.BDAGen into the DUT (HCI vendor command
    /// through MTKSerialPort.SetBDAddress) and reports PASS or FAIL with the address in
    /// TestResult.Measured. An address that could not be programmed goes back to the pool.
    /// </summary>
    public class MTKTestBDA : MTKTest
    {
        public MTKTestBDA()
        {
        }

        public MTKTestBDA(LogManager Logger)
            : base(Logger)
        {
        }

        public MTKTestBDA(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
            : base(Logger, MTKPort, DUTPort)
        {
        }

        public override MTKTestError RunTest()
        {
            InitializeTestResult();
            TestResult.PassCriterion = "BD address written";

            // The generator gives the address as shown, most significant byte first; the module
            // takes it on the wire lowest byte first.
            byte[] BDA = BDAGenerator.BDAGen.GenBDA();
            TestResult.Measured = BDAGenerator.GetTextFromByteArray(BDA);
            TestStatusUpdate(MTKTestMessageType.Information, "Programming BD address " + TestResult.Measured);

            bool Done = false;
            if (!BDAGenerator.IsValidBDA(BDA))
            {
                Log.PrintLog(this, "Invalid BD address: " + TestResult.Measured, LogDetailLevel.LogRelevant);
            }
            else if (DUTPort == null || !DUTPort.IsOpen)
            {
                Log.PrintLog(this, "DUT port not open.", LogDetailLevel.LogRelevant);
            }
            else
            {
                byte[] WireBDA = (byte[])BDA.Clone();
                System.Array.Reverse(WireBDA);
                Done = DUTPort.SetBDAddress(WireBDA);
            }

            if (!Done && BDAGenerator.IsValidBDA(BDA))
            {
                BDAGenerator.BDAGen.ReturnBDA2Pool(BDA);
            }
            TestResult.Result = Done ? "PASS" : "FAIL";
            TestResultUpdate(TestResult);
            TestStatusUpdate(Done ? MTKTestMessageType.Success : MTKTestMessageType.Failure, "BD address " + TestResult.Measured + ": " + TestResult.Result);
            NumTestStatusUpdate(TestResult.Result);
            return Done ? MTKTestError.NoError : MTKTestError.TestFailed;
        }

        public override string GetDisplayText()
        {
            return "Program BD address";
        }
    }
}
