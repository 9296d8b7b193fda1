/*
 * Runs MTKTestManager end to end over the ports of a shared StandInFixture and checks the order of
 * its events, the per-DUT errors and the collected results. xUnit builds a new instance for each
 * test, so the constructor reopens every port a previous test closed. It also resets the global
 * DUT, programming board, BDA and logging settings before wiring a manager whose program starts
 * with one programming item. Every manager event is appended to Events as a short tag such as
 * "DUT0" or "done1", and tests compare the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    /// <summary>
    /// The fixture is shared by all tests of the class, so its ports and Fixture.Log carry over
    /// from one test to the next.
    /// </summary>
    public class EngineRunTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture Fixture;
        private readonly MTKTestManager Manager;
        private readonly List<string> Events = new List<string>();

        public EngineRunTests(StandInFixture fixture)
        {
            Fixture = fixture;
            foreach (MTKSerialPort port in fixture.Ports)
                port.OpenIt();
            VELLELORDutProperties.SelectDefaultDutProperties("CYBT-343026-01");
            ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343026-01 ProgKit");
            BDAGenerator.BDAGen.AutoGenRandomBDA = false;
            BDAGenerator.BDAGen.AutoIncrementBDA = true;
            BDAGenerator.BDAGen.SetNextBDA(new byte[] { 0x00, 0xA0, 0x50, 0x00, 0x01, 0x00 });
            // Reset here because SessionLoggingKeepsTheResultsOfEveryRun changes it and settings
            // outlive a test.
            Properties.Settings.Default.AutoLogTestsSetting = "DUT";

            // As the main form does: the default program's single item, and each DUT's port
            // handed over when its iteration starts.
            Manager = new MTKTestManager(fixture.Log, null, null);
            Manager.TestProgram.Add(new MTKTestProgramAll(fixture.Log, null, null) { SelectedHEXFilePath = FirmwareFileTests.DataFile("app20706.hex"), ProgramBDA = true });
            // Ports[dut] becomes the DUT port; Ports[1] is also the host port of the Tx/Rx items
            // below.
            Manager.OnNextIteration += dut => { Manager.DUTPort = Fixture.Ports[dut]; Events.Add("DUT" + dut); };
            Manager.OnNextTest += test => Events.Add("test" + test);
            Manager.OnTestComplete += () => Events.Add("complete");
            Manager.OnCurrentIterationComplete += dut => Events.Add("done" + dut);
            Manager.OnTestStopped += () => Events.Add("stopped");
        }

        [Fact]
        public void TxRxItemRunsBetweenTheDUTAndTheHostPort()
        {
            // DUT 0 is on Ports[0] and Ports[1] is the host side; 20 packets on one channel keep
            // the item short.
            Manager.TestProgram.Add(new MTKTestBtTxRx(Fixture.Log, Fixture.Ports[1], null) { PacketCount = 20, TestItemsMask = MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_39 });
            Manager.RunTestProgram(1);
            // One DUT and two items: each test start is followed by complete, then the iteration
            // ends and the run stops.
            Assert.Equal(new[] { "DUT0", "test0", "complete", "test1", "complete", "done0", "stopped" }, Events);
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[0]);
            Assert.Equal(new[] { "PASS", "PASS" }, Manager.CollectTestResults(0).Select(r => r.Result));
        }

        [Fact]
        public void ThrowingTestFailsItsDUTAndTheRunGoesOn()
        {
            // A Tx/Rx item with no channel divides by zero.
            Manager.TestProgram[0] = new MTKTestBtTxRx(Fixture.Log, Fixture.Ports[1], null) { TestItemsMask = 0 };
            // Log lines are collected to find the failure message the manager writes for the
            // throwing item.
            List<string> Lines = new List<string>();
            int OverallFails = 0;
            Fixture.Log.OnLogPrint += Lines.Add;
            Manager.OnOverallFail += () => OverallFails++;
            try
            {
                // Two DUTs: each throws in its only item, yet the second still runs.
                Manager.RunTestProgram(2);
            }
            finally
            {
                // Unsubscribed even on failure because Fixture.Log is shared with later tests.
                Fixture.Log.OnLogPrint -= Lines.Add;
            }
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "test0", "complete", "done1", "stopped" }, Events);
            Assert.Equal(MTKTestError.TestFailed, Manager.DUTOverallTestErrors[1]);
            Assert.Equal(2, OverallFails);
            Assert.Equal("FAIL", Manager.CollectTestResults(1).Single().Result);
            // DUT index 1 is logged as DUT#2; the message comes from a new exception, so the check
            // holds in any language.
            Assert.Contains(Lines, l => l.Contains("DUT#2 failed: " + new DivideByZeroException().Message));
        }

        [Fact]
        public void SessionLoggingKeepsTheResultsOfEveryRun()
        {
            Properties.Settings.Default.AutoLogTestsSetting = "session";
            // With Ports[1] closed, DUT 1 fails the first run; once reopened, it passes the
            // second.
            Fixture.Ports[1].CloseIt();
            Manager.RunTestProgram(2);
            Fixture.Ports[1].OpenIt();
            Manager.RunTestProgram(2);
            // Session logging keeps both runs: 2 DUTs × 2 runs × 1 item = 4 results, while
            // DUTOverallTestErrors holds only the latest run.
            Assert.Equal(4, Manager.CollectTestResults(-1).Count);
            Assert.Equal(new[] { "FAIL", "PASS" }, Manager.CollectTestResults(1).Select(r => r.Result));
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[1]);

            Properties.Settings.Default.AutoLogTestsSetting = "'Run' cycle";
            Manager.RunTestProgram(2);
            // With "'Run' cycle" only the latest run is kept: 2 DUTs × 1 item = 2 results.
            Assert.Equal(2, Manager.CollectTestResults(-1).Count);
        }

        [Fact]
        public void FailingAndIgnoredDUTsAreReported()
        {
            int overallFails = 0;
            Manager.OnOverallFail += () => overallFails++;
            Fixture.Ports[1].CloseIt();
            Manager.RunTestProgram(2);
            Assert.Equal(MTKTestError.TestFailed, Manager.DUTOverallTestErrors[1]);
            Assert.Equal(0x100u, Manager.DUTOverallSFCSErrCode[1]);
            Assert.Equal(1, overallFails);

            // Cleared so the second run's event order is checked on its own; overallFails was
            // already checked.
            Events.Clear();
            Manager.IgnoreDUT = true;
            // DUT 0 still runs, while DUT 1, which failed the last run, starts and ends its
            // iteration with no test events or results and gets IgnoringDUT rather than
            // TestFailed.
            Manager.RunTestProgram(2);
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[0]);
            Assert.Equal(MTKTestError.IgnoringDUT, Manager.DUTOverallTestErrors[1]);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "done1", "stopped" }, Events);
            Assert.Empty(Manager.CollectTestResults(1));
        }

        [Fact]
        public void StopWhilePausedLeavesTheWaitingDUTWithoutResult()
        {
            // Pausing from DUT 0's OnTestComplete takes effect once DUT 1's iteration has begun,
            // before its first test.
            Manager.OnTestComplete += () =>
            {
                if (Manager.CurrentDUT == 0)
                    Manager.PauseTestProgram();
            };
            // RunTestProgram blocks while paused, so it runs on a background thread, which can't
            // keep the process alive if it hangs.
            Thread run = new Thread(() => Manager.RunTestProgram(3)) { IsBackground = true };
            run.Start();
            DateTime Deadline = DateTime.Now.AddSeconds(30);
            while (Manager.TestProgramStatus != TestProgramState.Paused && DateTime.Now < Deadline)
                Thread.Sleep(20);
            Assert.Equal(TestProgramState.Paused, Manager.TestProgramStatus);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1" }, Events);
            // Stopping a paused run ends it: the only new event is stopped, and Join confirms the
            // thread returned within 5 s.
            Manager.StopTestProgram();
            Assert.True(run.Join(5000));
            Assert.Equal(TestProgramState.Stopped, Manager.TestProgramStatus);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "stopped" }, Events);
            // CurrentDUT stays on the DUT that was waiting, and that DUT gets no result.
            Assert.Equal(1, Manager.CurrentDUT);
            Assert.Empty(Manager.CollectTestResults(1));
        }
    }
}
