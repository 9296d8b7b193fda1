using System.Collections.Generic;
using System.Threading;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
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

            // As the main form does: the default program's single item, and each DUT's port
            // handed over when its iteration starts.
            Manager = new MTKTestManager(fixture.Log, null, null);
            Manager.TestProgram.Add(new MTKTestProgramAll(fixture.Log, null, null) { SelectedHEXFilePath = FirmwareFileTests.DataFile("app20706.hex"), ProgramBDA = true });
            Manager.OnNextIteration += dut => { Manager.DUTPort = Fixture.Ports[dut]; Events.Add("DUT" + dut); };
            Manager.OnNextTest += test => Events.Add("test" + test);
            Manager.OnTestComplete += () => Events.Add("complete");
            Manager.OnCurrentIterationComplete += dut => Events.Add("done" + dut);
            Manager.OnTestStopped += () => Events.Add("stopped");
        }

        [Fact]
        public void DefaultProgramProgramsEveryDUT()
        {
            Dictionary<int, string> status = new Dictionary<int, string>();
            ((MTKTestProgramAll)Manager.TestProgram[0]).OnNumTestStatusUpdate += (index, message) => status[index] = message;
            Manager.RunTestProgram(2);

            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "test0", "complete", "done1", "stopped" }, Events);
            Assert.Equal(TestProgramState.Stopped, Manager.TestProgramStatus);
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[0]);
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[1]);
            Assert.Equal(0x00A050000100UL, Manager.DUTBDAs[0]);
            Assert.Equal(0x00A050000101UL, Manager.DUTBDAs[1]);
            Assert.Equal("PASS", status[0]);
            Assert.Equal("PASS", status[1]);
            List<MTKTestResult> results = Manager.CollectTestResults(1);
            Assert.Equal(2, Assert.Single(results).DUTNumber);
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

            Events.Clear();
            Manager.IgnoreDUT = true;
            Manager.RunTestProgram(2);
            Assert.Equal(MTKTestError.NoError, Manager.DUTOverallTestErrors[0]);
            Assert.Equal(MTKTestError.IgnoringDUT, Manager.DUTOverallTestErrors[1]);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "done1", "stopped" }, Events);
            Assert.Empty(Manager.CollectTestResults(1));
        }

        [Fact]
        public void StopAndPauseTakeEffectBetweenTests()
        {
            Manager.OnTestComplete += () =>
            {
                if (Manager.CurrentDUT == 0)
                    Manager.PauseTestProgram();
            };
            Thread run = new Thread(() => Manager.RunTestProgram(2));
            run.Start();
            while (Manager.TestProgramStatus != TestProgramState.Paused)
                Thread.Sleep(20);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1" }, Events);
            Manager.StopTestProgram();
            run.Join();
            Assert.Equal(TestProgramState.Stopped, Manager.TestProgramStatus);
            Assert.Equal(new[] { "DUT0", "test0", "complete", "done0", "DUT1", "done1", "stopped" }, Events);
            Assert.Equal(1, Manager.CurrentDUT);
        }
    }
}
