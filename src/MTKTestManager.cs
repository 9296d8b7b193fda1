/*
 * Drives a test program over up to MaxDUTs devices, one after another. RunTestProgram loops over
 * the DUTs and raises OnNextIteration so its handler can set DUTPort. RunTestsOnDUT then runs each
 * test in order, storing each result in that DUT's list and the first failure in the per-DUT
 * arrays. Pause, resume and stop only change TestProgramStatus or StopRequested, which the loop
 * polls before each test. Because RunTestProgram blocks until it ends, they work only from an
 * event handler or another thread. Save and load turn the program into an XML file of typed items
 * with positional parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace BravoNix
{
    /// <summary>
    /// Runs the test program: for each DUT, each test in turn on the DUT port that the handler of
    /// OnNextIteration hands over in DUTPort. Pause and stop take effect between tests. Keeps
    /// every DUT's overall result and what was programmed into it, and reads and writes test
    /// program files.
    /// </summary>
    public class MTKTestManager
    {
        /// <summary>
        /// Size of every per-DUT array below; RunTestProgram caps NumDUTs at this value, so asking
        /// for 20 runs 16.
        /// </summary>
        public const int MaxDUTs = 16;

        public delegate void DUTEventHandler(int CurrentDUT);
        public delegate void TestEventHandler(int CurrentTest);
        public delegate void TestManagerEventHandler();
        public delegate void TestProgramRunErrorEventHandler(TestManagerError Error, string Message);
        public event DUTEventHandler OnNextIteration;
        public event TestEventHandler OnNextTest;
        public event TestManagerEventHandler OnTestComplete;
        public event TestManagerEventHandler OnTestStopped;
        public event DUTEventHandler OnCurrentIterationComplete;
        public event TestProgramRunErrorEventHandler OnTestProgramRunError;
        public event TestManagerEventHandler OnOverallFail;

        public List<MTKTest> TestProgram = new List<MTKTest>();
        public TestProgramState TestProgramStatus = TestProgramState.Stopped;
        /// <summary>
        /// Zero-based index of the DUT being run; at the end of a run RunTestProgram clamps it back
        /// into range.
        /// </summary>
        public int CurrentDUT;
        public int CurrentTestIndex;
        public MTKSerialPort MTKPort;
        public MTKSerialPort DUTPort;
        /// <summary>
        /// Skip, as ignored, a DUT whose port is not open instead of failing it.
        /// </summary>
        public bool IgnoreDUT;
        public bool SupervisorMode;

        public bool IsFileLoaded;
        public bool IsFileSaved = true;
        public string FullFileName = "";
        public string TestFileName = "";

        /// <summary>
        /// Indexed by zero-based DUT: the first failing test's error, NoError when every test
        /// passed, or IgnoringDUT for a skipped DUT.
        /// </summary>
        public MTKTestError[] DUTOverallTestErrors = new MTKTestError[MaxDUTs];
        public uint[] DUTOverallSFCSErrCode = new uint[MaxDUTs];
        /// <summary>
        /// These four arrays are copied from an MTKTestProgramAll item's programmer after it runs;
        /// they stay null or 0 when no such item ran on that DUT since the last clear.
        /// </summary>
        public int[] DUTMFIDs = new int[MaxDUTs];
        public string[] DUTSetupIDs = new string[MaxDUTs];
        public string[] DUTTokenIDs = new string[MaxDUTs];
        public ulong[] DUTBDAs = new ulong[MaxDUTs];

        private LogManager Log;
        /// <summary>
        /// Set by StopTestProgram and cleared at the start of each run; polled before each test and
        /// between DUTs.
        /// </summary>
        private bool StopRequested;
        /// <summary>
        /// One list per DUT of every result stored during the run; ClearTestResults replaces all
        /// the lists, so none is null after construction.
        /// </summary>
        private readonly List<MTKTestResult>[] DUTResults = new List<MTKTestResult>[MaxDUTs];

        public MTKTestManager(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
        {
            Log = Logger;
            this.MTKPort = MTKPort;
            this.DUTPort = DUTPort;
            // Fills DUTResults before any use; CollectTestResults and the run would otherwise meet
            // null lists.
            ClearTestResults(true);
        }

        public int TestCaseCount
        {
            get { return TestProgram.Count; }
        }

        public void TestProgramEdited()
        {
            IsFileSaved = false;
        }

        /// <summary>
        /// Runs the program over NumDUTs DUTs and returns when it is done or stopped.
        /// </summary>
        public void RunTestProgram(int NumDUTs)
        {
            // An empty program reports an error and returns without changing TestProgramStatus or
            // raising OnTestStopped.
            if (TestProgram.Count == 0)
            {
                if (OnTestProgramRunError != null)
                    OnTestProgramRunError(TestManagerError.TestProgramEmpty, "Test program is empty.");
                return;
            }
            // Zero or a negative count runs no DUT, but the run still completes and raises
            // OnTestStopped.
            NumDUTs = Math.Min(NumDUTs, MaxDUTs);
            StopRequested = false;
            TestProgramStatus = TestProgramState.Running;
            // With one result file per session, the results of earlier runs stay for that file.
            if (Properties.Settings.Default.AutoLogTestsSetting == "session")
                ClearOverallResults();
            else
                ClearTestResults(true);
            Log.PrintLog(this, "Running test program on " + NumDUTs.ToString() + " DUT(s).", LogDetailLevel.LogRelevant);

            // Stop is checked only after a DUT finishes. A stop requested during a DUT's last test
            // still lets OnCurrentIterationComplete fire for that DUT before the loop ends.
            for (CurrentDUT = 0; CurrentDUT < NumDUTs && !StopRequested; CurrentDUT++)
            {
                // DUTPort is read only after this call, so a handler that switches it to this
                // DUT's port takes effect for the check below and for every test.
                if (OnNextIteration != null)
                    OnNextIteration(CurrentDUT);
                // Only when IgnoreDUT is set; otherwise a DUT with a closed or null port is still
                // run, and its tests meet that port.
                if (IgnoreDUT && (DUTPort == null || !DUTPort.IsOpen))
                {
                    Log.PrintLog(this, "Ignoring DUT#" + (CurrentDUT + 1).ToString() + ": its port is not open.", LogDetailLevel.LogRelevant);
                    DUTOverallTestErrors[CurrentDUT] = MTKTestError.IgnoringDUT;
                }
                else if (!RunTestsOnDUT())
                {
                    // A DUT that a stop cut short has no overall result.
                    break;
                }
                if (OnCurrentIterationComplete != null)
                    OnCurrentIterationComplete(CurrentDUT);
            }
            // Brings CurrentDUT back into range. A full run over 4 DUTs leaves it at 4, and this
            // makes it 3. A stopped run keeps the DUT it stopped on. NumDUTs of 0 gives Min(0, -1)
            // = -1, lifted to 0.
            CurrentDUT = Math.Max(0, Math.Min(CurrentDUT, NumDUTs - 1));
            TestProgramStatus = TestProgramState.Stopped;
            Log.PrintLog(this, "Test program " + (StopRequested ? "stopped." : "complete."), LogDetailLevel.LogRelevant);
            // Raised after both a completed and a stopped run; StopRequested, still set after a
            // stop, tells them apart.
            if (OnTestStopped != null)
                OnTestStopped();
        }

        /// <summary>
        /// Runs the tests on the current DUT; false when a stop ended it before all had run.
        /// </summary>
        private bool RunTestsOnDUT()
        {
            // CurrentTestIndex is public: after an early return it stays on the failing test, and
            // after all tests pass it equals the test count.
            for (CurrentTestIndex = 0; CurrentTestIndex < TestProgram.Count; CurrentTestIndex++)
            {
                // Checked before every test, so a pause or stop takes effect only between tests,
                // never inside one.
                if (!WaitWhilePaused())
                    return false;
                MTKTest Test = TestProgram[CurrentTestIndex];
                // The same test objects run for every DUT, so these fields are rewritten before
                // each run and keep the last DUT's values afterwards.
                Test.DUTPort = DUTPort;
                Test.NumTestIndex = CurrentDUT;
                Test.IsTheFirstTest = (CurrentTestIndex == 0);
                // True only for the final item of the program, whatever kind of test it is.
                Test.IsTheLastTestCaseThatNeedRunInAppMode = (CurrentTestIndex == TestProgram.Count - 1);
                if (OnNextTest != null)
                    OnNextTest(CurrentTestIndex);

                MTKTestError Error;
                try
                {
                    Error = Test.RunTest();
                }
                catch (Exception ex)
                {
                    // A test that throws fails this DUT like any other failing test.
                    Log.PrintLog(this, Test.ToString() + " on DUT#" + (CurrentDUT + 1).ToString() + " failed: " + ex.Message, LogDetailLevel.LogRelevant);
                    // Marks the result the test left behind as failed; the exception's message is
                    // only in the log.
                    Test.TestResult.Result = "FAIL";
                    Error = MTKTestError.TestFailed;
                }
                // Stamped after the run, because a test that threw, or that did not create a new
                // result, may still carry another DUT's number.
                Test.TestResult.DUTNumber = CurrentDUT + 1;
                // The reference is stored; tests that begin each run with InitializeTestResult get
                // a fresh object, so earlier entries stay as they were.
                DUTResults[CurrentDUT].Add(Test.TestResult);
                // Only the programming item records IDs, taken from its Programmer for the DUT
                // just run.
                MTKTestProgramAll ProgAll = Test as MTKTestProgramAll;
                if (ProgAll != null && ProgAll.Programmer != null)
                {
                    DUTMFIDs[CurrentDUT] = ProgAll.Programmer.ProgrammedMFID;
                    DUTSetupIDs[CurrentDUT] = ProgAll.Programmer.ProgrammedSetupIDStr;
                    DUTTokenIDs[CurrentDUT] = ProgAll.Programmer.ProgrammedTokenID;
                    DUTBDAs[CurrentDUT] = ProgAll.Programmer.ProgrammedBDA;
                }
                if (OnTestComplete != null)
                    OnTestComplete();

                if (Error != MTKTestError.NoError)
                {
                    // The first failing test ends this DUT's run and gives its error code.
                    DUTOverallTestErrors[CurrentDUT] = Error;
                    DUTOverallSFCSErrCode[CurrentDUT] = Test.TmplSFCSErrCode;
                    if (OnOverallFail != null)
                        OnOverallFail();
                    // Returns true because the DUT ended on its own result, not through a stop, so
                    // RunTestProgram goes on with the next DUT.
                    return true;
                }
            }
            return true;
        }

        private bool WaitWhilePaused()
        {
            // Pausing becomes Paused on the first pass, showing the request was seen; the loop
            // then polls every 50 ms until a resume or a stop.
            while (TestProgramStatus == TestProgramState.Pausing || TestProgramStatus == TestProgramState.Paused)
            {
                TestProgramStatus = TestProgramState.Paused;
                if (StopRequested)
                    break;
                Thread.Sleep(50);
            }
            // False when a stop ended the wait or was already requested; a stop with no pause also
            // returns false here, so it takes effect before the next test.
            return !StopRequested;
        }

        public void PauseTestProgram()
        {
            // Only a running program can pause; a stopped one ignores the call.
            if (TestProgramStatus == TestProgramState.Running)
                TestProgramStatus = TestProgramState.Pausing;
        }

        public void ResumeTestProgram()
        {
            // Switching to Running ends the polling loop in WaitWhilePaused within about 50 ms.
            if (TestProgramStatus == TestProgramState.Pausing || TestProgramStatus == TestProgramState.Paused)
                TestProgramStatus = TestProgramState.Running;
        }

        /// <summary>
        /// Ends a run after the current test; the run then reports OnTestStopped.
        /// </summary>
        public void StopTestProgram()
        {
            // A paused run leaves WaitWhilePaused on its next 50 ms poll; TestProgramStatus reads
            // Stopped only once RunTestProgram returns.
            StopRequested = true;
        }

        /// <summary>
        /// The results of one DUT, or of all DUTs when DUT is -1.
        /// </summary>
        public List<MTKTestResult> CollectTestResults(int DUT)
        {
            List<MTKTestResult> Results = new List<MTKTestResult>();
            // Results come out in DUT order, each DUT's in test order; a DUT of MaxDUTs or more
            // matches nothing and gives an empty list.
            for (int i = 0; i < MaxDUTs; i++)
            {
                if (DUT < 0 || DUT == i)
                    Results.AddRange(DUTResults[i]);
            }
            return Results;
        }

        /// <summary>
        /// Drops the collected results; with ClearAll, the DUTs' overall results and IDs too.
        /// </summary>
        public void ClearTestResults(bool ClearAll)
        {
            for (int i = 0; i < MaxDUTs; i++)
                DUTResults[i] = new List<MTKTestResult>();
            // Without ClearAll, the overall errors, SFCS codes and IDs of the last run stay.
            if (ClearAll)
                ClearOverallResults();
        }

        private void ClearOverallResults()
        {
            for (int i = 0; i < MaxDUTs; i++)
            {
                DUTOverallTestErrors[i] = MTKTestError.NoError;
                DUTOverallSFCSErrCode[i] = 0;
                DUTMFIDs[i] = 0;
                DUTSetupIDs[i] = null;
                DUTTokenIDs[i] = null;
                DUTBDAs[i] = 0;
            }
        }

        public bool IsAnritsuTestPresent()
        {
            // Matches by class name only, against the two names given.
            return TestProgram.Exists(t => t.GetType().Name == "MTKTestAnritsu" || t.GetType().Name == "MTKTestXOCalibration");
        }

        /// <summary>
        /// Writes the program as XML: a Test element per item, with its type and parameters.
        /// </summary>
        public bool SaveTestProgram(string FileName)
        {
            try
            {
                XmlDocument Doc = new XmlDocument();
                XmlElement Root = Doc.CreateElement("TestProgram");
                Doc.AppendChild(Root);
                foreach (MTKTest Test in TestProgram)
                {
                    XmlElement Item = Doc.CreateElement("Test");
                    Item.SetAttribute("Type", Test.GetType().Name);
                    // Parameters are written in index order and LoadTestProgram restores them by
                    // that position, so the Name attribute is never read back.
                    for (int i = 0; i < Test.TestParameterCount; i++)
                    {
                        XmlElement Param = Doc.CreateElement("Parameter");
                        Param.SetAttribute("Name", Test.GetTestParameterName(i));
                        Param.InnerText = Test.GetTestParameter(i);
                        Item.AppendChild(Param);
                    }
                    Root.AppendChild(Item);
                }
                Doc.Save(FileName);
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Failed to save test program: " + ex.Message, LogDetailLevel.LogRelevant);
                return false;
            }
            // The file name and saved flag change only after a successful save.
            SetFile(FileName);
            return true;
        }

        public bool LoadTestProgram(string FileName)
        {
            // Built in a separate list, so a failure anywhere leaves the current TestProgram
            // untouched.
            List<MTKTest> Loaded = new List<MTKTest>();
            try
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FileName);
                // Only Test elements directly under the root are read; the root's own name is not
                // checked.
                foreach (XmlElement Item in Doc.DocumentElement.SelectNodes("Test"))
                {
                    // Looked up in the BravoNix namespace of this assembly only, so
                    // Type="MTKTestProgramAll" resolves to BravoNix.MTKTestProgramAll.
                    Type TestType = typeof(MTKTest).Assembly.GetType("BravoNix." + Item.GetAttribute("Type"));
                    if (TestType == null || !typeof(MTKTest).IsAssignableFrom(TestType))
                        throw new FormatException("Unknown test " + Item.GetAttribute("Type"));
                    // Every test type needs a constructor taking a LogManager and two
                    // MTKSerialPort values; without one, CreateInstance throws and the whole load
                    // fails.
                    MTKTest Test = (MTKTest)Activator.CreateInstance(TestType, Log, MTKPort, DUTPort);
                    XmlNodeList Params = Item.SelectNodes("Parameter");
                    // Extra Parameter elements are ignored and missing ones keep the constructor's
                    // defaults; a value SetTestParameter rejects does not fail the load.
                    for (int i = 0; i < Params.Count && i < Test.TestParameterCount; i++)
                        Test.SetTestParameter(i, Params[i].InnerText);
                    Loaded.Add(Test);
                }
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Failed to load test program \"" + FileName + "\": " + ex.Message, LogDetailLevel.LogRelevant);
                return false;
            }
            // The new tests get the manager's current MTKPort; DUTPort is set again before every
            // test of a run.
            TestProgram = Loaded;
            SetFile(FileName);
            return true;
        }

        private void SetFile(string FileName)
        {
            FullFileName = FileName;
            TestFileName = Path.GetFileName(FileName);
            IsFileLoaded = true;
            IsFileSaved = true;
        }

        public override string ToString()
        {
            return "TestManager";
        }
    }
}
