/*
 * Checks MTKTestManager and LogManager with no device attached: running an empty program, saving a
 * two-item program to XML and loading it into a second manager, and writing a results CSV only
 * after logging is switched on. Each test builds its own managers and uses fresh random temp
 * paths, so the tests share no state and can run in any order.
 */
using System.Collections.Generic;
using System.IO;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    public class EngineTests
    {
        private static string TempPath(string ext)
        {
            // GetRandomFileName only makes up a name and creates nothing. With an empty ext the
            // result is used as a folder path (see ResultsFolder below).
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
        }

        [Fact]
        public void EmptyProgramRaisesTestProgramEmpty()
        {
            MTKTestManager manager = new MTKTestManager(new LogManager(), null, null);
            List<TestManagerError> errors = new List<TestManagerError>();
            bool stopped = false;
            manager.OnTestProgramRunError += (error, message) => errors.Add(error);
            manager.OnTestStopped += () => stopped = true;
            // With nothing in TestProgram the run is refused before it starts. The error is raised
            // exactly once, OnTestStopped never fires, and the status stays Stopped.
            manager.RunTestProgram(2);
            Assert.Equal(TestManagerError.TestProgramEmpty, Assert.Single(errors));
            Assert.False(stopped);
            Assert.Equal(TestProgramState.Stopped, manager.TestProgramStatus);
        }

        [Fact]
        public void ProgramWithProgramAllAndTxRxRoundTripsThroughFile()
        {
            LogManager log = new LogManager();
            MTKTestManager manager = new MTKTestManager(log, null, null);
            MTKTestProgramAll progAll = new MTKTestProgramAll(log, null, null)
            {
                SelectedHEXFilePath = "/data/app.hex", Verify = false, GenerateMFID = 13, ProgramBDA = true, ProgramUUIDOOB = true, NoDLMinidriver = true
            };
            MTKTestBtTxRx txrx = new MTKTestBtTxRx(log) { PacketCount = 250, TestItemsMask = MTKTestBtTxRx.TEST_ACL_BR_CHANNEL_39 };
            txrx.SetTestParameter(2, "3000");
            manager.TestProgram.Add(progAll);
            manager.TestProgram.Add(txrx);
            // TestProgramEdited marks the program as changed. That is why IsFileSaved reads false
            // here and turns true only once SaveTestProgram succeeds.
            manager.TestProgramEdited();
            Assert.False(manager.IsFileSaved);

            string file = TempPath(".xml");
            Assert.True(manager.SaveTestProgram(file));
            Assert.True(manager.IsFileSaved);

            MTKTestManager loaded = new MTKTestManager(log, null, null);
            Assert.True(loaded.LoadTestProgram(file));
            Assert.True(loaded.IsFileLoaded);
            Assert.Equal(Path.GetFileName(file), loaded.TestFileName);
            Assert.Equal(2, loaded.TestCaseCount);
            for (int t = 0; t < 2; t++)
            {
                // The items are compared by position. Each reloaded item must have the same
                // concrete type and return the same text for every parameter index.
                MTKTest original = manager.TestProgram[t], copy = loaded.TestProgram[t];
                Assert.IsType(original.GetType(), copy);
                for (int i = 0; i < original.TestParameterCount; i++)
                    Assert.Equal(original.GetTestParameter(i), copy.GetTestParameter(i));
            }
            // The text "3000" given as parameter 2 is expected to come back as ReportPeriod 300 on
            // the loaded copy.
            Assert.Equal(300, ((MTKTestBtTxRx)loaded.TestProgram[1]).ReportPeriod);

            // The file now names an unknown test type. LoadTestProgram must return false and keep
            // the two items it loaded before.
            File.WriteAllText(file, "<TestProgram><Test Type=\"NoSuchTest\" /></TestProgram>");
            Assert.False(loaded.LoadTestProgram(file));
            Assert.Equal(2, loaded.TestCaseCount);
        }

        [Fact]
        public void ResultFileIsWrittenOnlyWithResultLoggingOn()
        {
            LogManager log = new LogManager { ResultsFolder = TempPath("") };
            List<MTKTestResult> results = new List<MTKTestResult> { new MTKTestResult { TestName = "MTKTestProgramAll", DUTNumber = 1, Result = "PASS", Measured = "BDA 00:A0:50:00:00:01" } };
            string file = log.GenerateTestResultsFileName("PASS_DUT#1__Results");
            Assert.StartsWith(Path.Combine(log.ResultsFolder, "PASS_DUT#1__Results_"), file);
            // EnableTestResultLogging starts off, so this first call must not create the file.
            log.LogTestResults(file, results);
            Assert.False(File.Exists(file));

            log.EnableTestResultLogging = true;
            log.LogTestResults(file, results);
            string[] lines = File.ReadAllLines(file);
            // The file holds one header line plus one line per result. The row starts with the DUT
            // number and test name and ends with Result, N/A and the quoted Measured text.
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("1,MTKTestProgramAll,", lines[1]);
            Assert.EndsWith(",PASS,N/A,\"BDA 00:A0:50:00:00:01\"", lines[1]);
        }
    }
}
