/*
 * Wraps MTKBCMProgrammer as a test program item. Each RunTest picks or creates the programmer kept
 * for the current DUT, copies this item's parameters and run flags into it, runs it, and takes
 * over its result and SFCS code. The programmer's progress events are raised again as this item's
 * own, so listeners on the item see them. Parameters are read and written by index, in the order
 * of ParameterNames, for the test program file.
 */
using System.Collections.Generic;

namespace BravoNix
{
    /// <summary>
    /// The default program's single item: programs the DUT under test with the selected file and
    /// options, through one MTKBCMProgrammer per DUT, and reports that DUT's progress through
    /// OnNumTestStatusUpdate.
    /// </summary>
    public class MTKTestProgramAll : MTKTest
    {
        public string SelectedHEXFilePath = "";
        public bool Verify = true;
        /// <summary>
        /// Bit mask: 1 generate the MFi-ID, 2 keep the old one, 4 setup ID, 8 token.
        /// </summary>
        public int GenerateMFID;
        public bool ProgramBDA;
        public bool KeepOldBDA;
        public bool ProgramUUIDOOB;
        public bool NoDLMinidriver;

        /// <summary>
        /// This order fixes each parameter's index in the switches below and its position in saved
        /// files.
        /// </summary>
        private static readonly string[] ParameterNames = { "SelectedHEXFilePath", "Verify", "GenerateMFID", "ProgramBDA", "KeepOldBDA", "ProgramUUIDOOB", "NoDLMinidriver" };
        /// <summary>
        /// Keyed by zero-based DUT index; each entry lives as long as this item, across runs.
        /// </summary>
        private readonly Dictionary<int, MTKBCMProgrammer> Programmers = new Dictionary<int, MTKBCMProgrammer>();

        /// <summary>
        /// The programmer of the last DUT run, with what it programmed.
        /// </summary>
        public MTKBCMProgrammer Programmer;

        public MTKTestProgramAll(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
            : base(Logger, MTKPort, DUTPort)
        {
            TestParameterCount = ParameterNames.Length;
        }

        public override MTKTestError RunTest()
        {
            // The out argument writes the public Programmer field, which the manager reads after
            // the run to record this DUT's IDs.
            if (!Programmers.TryGetValue(NumTestIndex, out Programmer))
            {
                Programmer = new MTKBCMProgrammer(Log, MTKPort, DUTPort);
                Programmer.NumTestIndex = NumTestIndex;
                // Handlers are added only when a programmer is created, so repeated runs never add
                // them twice. The programmer's own index is dropped, and NumTestStatusUpdate
                // supplies this item's NumTestIndex, which is the same DUT.
                Programmer.OnNumTestStatusUpdate += (index, Message) => NumTestStatusUpdate(Message);
                Programmer.OnTestStatusUpdate += (MessageType, Message) => TestStatusUpdate(MessageType, Message);
                Programmers[NumTestIndex] = Programmer;
            }
            // Everything is copied again on every run, so ports changed by the manager and
            // parameters edited since the last run take effect.
            Programmer.DUTPort = DUTPort;
            Programmer.MTKPort = MTKPort;
            Programmer.ProgParams = VELLELORDutProperties.Default;
            Programmer.SelectedHEXFilePath = SelectedHEXFilePath;
            Programmer.ValidateAfterProgramming = Verify;
            // Each bit is tested on its own: GenerateMFID = 5 (binary 0101) sets GenerateMFID and
            // GenerateSetupID, and leaves KeepOldMFID and GenerateToken false.
            Programmer.GenerateMFID = (GenerateMFID & 1) != 0;
            Programmer.KeepOldMFID = (GenerateMFID & 2) != 0;
            Programmer.GenerateSetupID = (GenerateMFID & 4) != 0;
            Programmer.GenerateToken = (GenerateMFID & 8) != 0;
            Programmer.GenerateBDA = ProgramBDA;
            Programmer.KeepOldBDAddr = KeepOldBDA;
            Programmer.GenerateUUIDOOB = ProgramUUIDOOB;
            Programmer.NODLMINIDRIVER = NoDLMinidriver;
            Programmer.IsTheFirstTest = IsTheFirstTest;
            Programmer.IsTheLastTestCaseThatNeedRunInAppMode = IsTheLastTestCaseThatNeedRunInAppMode;

            MTKTestError Error = Programmer.RunTest();
            // The programmer's result object itself becomes this item's result, renamed so the
            // results list this item's class.
            TestResult = Programmer.TestResult;
            TestResult.TestName = GetType().Name;
            TmplSFCSErrCode = Programmer.TmplSFCSErrCode;
            return Error;
        }

        public override string GetDisplayText()
        {
            return "Program " + System.IO.Path.GetFileName(SelectedHEXFilePath);
        }

        public override string GetTestParameterName(int TestParameterIndex)
        {
            if (TestParameterIndex >= 0 && TestParameterIndex < ParameterNames.Length)
                return ParameterNames[TestParameterIndex];
            // Indexes outside the seven names fall to the base, which returns an empty name.
            return base.GetTestParameterName(TestParameterIndex);
        }

        public override string GetTestParameter(int TestParameterIndex)
        {
            switch (TestParameterIndex)
            {
                case 0: return SelectedHEXFilePath;
                // Booleans are saved as True or False, which bool.TryParse reads back regardless
                // of case.
                case 1: return Verify.ToString();
                case 2: return GenerateMFID.ToString();
                case 3: return ProgramBDA.ToString();
                case 4: return KeepOldBDA.ToString();
                case 5: return ProgramUUIDOOB.ToString();
                case 6: return NoDLMinidriver.ToString();
            }
            return base.GetTestParameter(TestParameterIndex);
        }

        public override bool SetTestParameter(int TestParameterIndex, string ParameterValue)
        {
            switch (TestParameterIndex)
            {
                case 0: SelectedHEXFilePath = ParameterValue; return true;
                // TryParse writes its out argument even on failure, so a value that does not parse
                // leaves the field false or 0 and returns false.
                case 1: return bool.TryParse(ParameterValue, out Verify);
                case 2: return int.TryParse(ParameterValue, out GenerateMFID);
                case 3: return bool.TryParse(ParameterValue, out ProgramBDA);
                case 4: return bool.TryParse(ParameterValue, out KeepOldBDA);
                case 5: return bool.TryParse(ParameterValue, out ProgramUUIDOOB);
                case 6: return bool.TryParse(ParameterValue, out NoDLMinidriver);
            }
            // Indexes outside 0 to 6 fall to the base, which returns false.
            return base.SetTestParameter(TestParameterIndex, ParameterValue);
        }
    }
}
