/*
 * Runs the programming items and the Bt Tx/Rx test against one DeviceStandIn shared by all tests
 * in the class through StandInFixture. Each test selects the global device family and board before
 * building an item, then checks its result, status text, log lines or module memory. The fixture
 * outlives each test, so the constructor resets the module faults, port states and the CRC setting
 * that earlier tests may have changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BravoNix;
using BravoNix.Stubs;
using Xunit;

namespace BravoNix.Tests
{
    public class ProgrammerTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture Fixture;

        public ProgrammerTests(StandInFixture fixture)
        {
            Fixture = fixture;
            foreach (SimulatedModule module in fixture.StandIn.Modules)
            {
                // Clear any fault flags a previous test set on this module.
                module.Silent = false;
                module.BadCell = null;
                module.CrcError = 0;
                module.TxDead = false;
            }
            foreach (MTKSerialPort port in fixture.Ports)
                port.OpenIt();
            Properties.Settings.Default.DisableCRCVerify = false;
        }

        private MTKBCMProgrammer Programmer(string family, string board, string file, int dut = 0)
        {
            // The defaults are global, so they must be selected before the programmer is
            // constructed.
            VELLELORDutProperties.SelectDefaultDutProperties(family);
            ProgBoardParams.SelectDefaultProgrammingBoard(board);
            return new MTKBCMProgrammer(Fixture.Log, null, Fixture.Ports[dut]) { SelectedHEXFilePath = file };
        }

        private MTKBCMProgrammer HexProgrammer(int dut = 0)
        {
            return Programmer("CYBT-343026-01", "CYBT-343026-01 ProgKit", FirmwareFileTests.DataFile("app20706.hex"), dut);
        }

        /// <summary>The main window's programming item, which runs an MTKBCMProgrammer on the first module.</summary>
        private MTKTestProgramAll HexProgramAll()
        {
            VELLELORDutProperties.SelectDefaultDutProperties("CYBT-343026-01");
            ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343026-01 ProgKit");
            return new MTKTestProgramAll(Fixture.Log, null, Fixture.Ports[0]) { SelectedHEXFilePath = FirmwareFileTests.DataFile("app20706.hex") };
        }

        private byte[] Memory(int dut, uint addr, int len)
        {
            return Fixture.StandIn.Modules[dut].ReadMemory(addr, len);
        }

        [Fact]
        public void HexFileIsProgrammedWithCRCVerify()
        {
            MTKBCMProgrammer programmer = HexProgrammer();
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());
            Assert.Equal("PASS", programmer.TestResult.Result);
            // The static section starts at 0x00500000, and its address bytes land as 11 22 33 in
            // the first six bytes.
            Assert.Equal(new byte[] { 0x40, 0x06, 0x00, 0x11, 0x22, 0x33 }, Memory(0, 0x00500000, 6));
            // The code row from the hex file lands at 0x00500100 as 0x20 through 0x3F.
            Assert.Equal(Enumerable.Range(0x20, 32).Select(i => (byte)i).ToArray(), Memory(0, 0x00500100, 32));

            // A module that reports another CRC fails.
            Fixture.StandIn.Modules[0].CrcError = 1;
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
        }

        [Fact]
        public void DataVerifyReadsTheDataBackInsteadOfAskingForCRC()
        {
            string status = null;
            Properties.Settings.Default.DisableCRCVerify = true;
            MTKBCMProgrammer programmer = HexProgrammer(1);
            programmer.OnNumTestStatusUpdate += (index, message) => status = message;
            // With DisableCRCVerify set, a wrong CRC is never asked for, so this run still passes.
            Fixture.StandIn.Modules[1].CrcError = 1;
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());

            // A module with a bad memory byte fails when the data is read back.
            Fixture.StandIn.Modules[1].BadCell = 0x00500105;
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.Equal("Verify Fail", status);
        }

        [Fact]
        public void HCDFileIsProgrammed()
        {
            string hcd = Path.GetTempFileName();
            File.WriteAllBytes(hcd, new byte[] { 0x4C, 0xFC, 0x08, 0x00, 0x20, 0x50, 0x00, 9, 8, 7, 6, 0x4E, 0xFC, 0x04, 0x00, 0x20, 0x50, 0x00 });
            MTKBCMProgrammer programmer = Programmer("CYBT-423028-02", "CYBT-423028-02 ProgKit", hcd);
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());
            // Read low byte first, the address bytes 00 20 50 00 give 0x00502000, where the four
            // data bytes are expected.
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, Memory(0, 0x00502000, 4));

            // A new UUID/OOB goes only into a hex application: with an HCD file the item fails.
            programmer.GenerateUUIDOOB = true;
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
        }

        [Fact]
        public void NewUUIDAndOOBAreProgrammedIntoTheStaticSection()
        {
            MTKTestProgramAll programAll = HexProgramAll();
            programAll.ProgramUUIDOOB = true;
            Assert.Equal(MTKTestError.NoError, programAll.RunTest());
            string[] uuidOOB = programAll.Programmer.ProgrammedUUIDOOB.Split('_');
            // The 41 bytes at 0x0050000E are 6 bytes FE0000E01000, then 16 UUID bytes, 3 bytes
            // E11000 and 16 OOB bytes.
            Assert.Equal("FE0000E01000" + uuidOOB[0].Replace("-", "") + "E11000" + uuidOOB[1].Replace("-", ""), BitConverter.ToString(Memory(0, 0x0050000E, 41)).Replace("-", ""));
        }

        [Fact]
        public void FailedProgrammingReturnsBDAddressToPool()
        {
            BDAGenerator.BDAGen.AutoGenRandomBDA = false;
            BDAGenerator.BDAGen.AutoIncrementBDA = true;
            BDAGenerator.BDAGen.SetNextBDA(new byte[] { 0x00, 0xA0, 0x50, 0x00, 0x00, 0x10 });
            MTKBCMProgrammer programmer = HexProgrammer();
            programmer.GenerateBDA = true;
            Fixture.StandIn.Modules[0].CrcError = 1;
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.Equal(0UL, programmer.ProgrammedBDA);
            // The address of the failed run is given back, so the generator hands out ...10 again.
            Assert.Equal(new byte[] { 0x00, 0xA0, 0x50, 0x00, 0x00, 0x10 }, BDAGenerator.BDAGen.GenBDA());

            // The unit's own address, read back to be kept, is not put in the pool.
            programmer.KeepOldBDAddr = true;
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.StartsWith("Old BDA ", programmer.TestResult.Measured);
            Assert.Equal(new byte[] { 0x00, 0xA0, 0x50, 0x00, 0x00, 0x11 }, BDAGenerator.BDAGen.GenBDA());
        }

        [Fact]
        public void DUTResetFailsForAPortWithNoDUTNumberABoardWithNoHelperOrAnAppThatDoesNotAnswer()
        {
            VELLELORDutProperties.SelectDefaultDutProperties("CYBT-343026-01");
            ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343026-01 ProgKit");
            // Not one of the DUT ports: its DUT number 0 would mean all DUTs.
            MTKSerialPort unknown = new MTKSerialPort(Fixture.Log) { PortName = "/nonexistent/dut" };
            Assert.False(MTKBCMHelper.ResetDutTo(unknown, Fixture.Log, null, VELLELORStartupMode.HCI));
            Assert.False(MTKBCMHelper.QueryResetDutTo(unknown, Fixture.Log));
            Assert.False(MTKBCMHelper.PullModeSelectPinPrePostPowerSwitch(Fixture.Ports[0], unknown, Fixture.Log));

            // The reset goes through, but the app never answers the confirmation.
            Fixture.StandIn.Modules[0].Silent = true;
            // Silent makes the module ignore the app's confirmation, so the reset reports failure.
            Assert.False(MTKBCMHelper.ResetDutToApp(Fixture.Ports[0], Fixture.Log, null, 1));

            // With no reset helper on the board, each refuses, also when given no log.
            ProgBoardParams.SelectDefaultProgrammingBoard("UART Adapter Board");
            Assert.False(MTKBCMHelper.ResetDutTo(Fixture.Ports[0]));
            Assert.False(MTKBCMHelper.QueryResetDutTo(Fixture.Ports[0]));
            Assert.False(MTKBCMHelper.PullModeSelectPinPrePostPowerSwitch(Fixture.Ports[0], Fixture.Ports[0]));
        }

        [Fact]
        public void MFiIDWithSetupIDIsProgrammed()
        {
            MTKBCMProgrammer programmer = HexProgrammer();
            programmer.GenerateMFID = true;
            programmer.GenerateSetupID = true;
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());
            Assert.NotEqual(0, programmer.ProgrammedMFID);
            // BitConverter order is used, matching the four ID bytes at 0x005FF000; the setup ID
            // follows as four ASCII bytes.
            Assert.Equal(BitConverter.GetBytes(programmer.ProgrammedMFID), Memory(0, 0x005FF000, 4));
            Assert.Equal(programmer.ProgrammedSetupIDStr, new string(Memory(0, 0x005FF004, 4).Select(b => (char)b).ToArray()));
            Assert.Contains("MFi-ID " + MFIDGenerator.GetMFIIDText(programmer.ProgrammedMFID) + " Setup-ID " + programmer.ProgrammedSetupIDStr, programmer.TestResult.Measured);
        }

        [Fact]
        public void TokenFromTheDatabaseIsProgrammedAndKeptOnReprogramming()
        {
            // 256 bytes: a length misread by a byte comes out short, never longer than the
            // program's 4 KB static data buffer.
            string token = Convert.ToBase64String(Enumerable.Range(0, 256).Select(i => (byte)i).ToArray());
            // The program lower-cases the database path; the random name is lower-case.
            string csv = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            File.WriteAllText(csv, "7,01234567-89ab-cdef-0123-456789abcdef," + token + "\n");
            Properties.Settings.Default.TokenCSVFile = csv;
            MTKTestProgramAll programAll = HexProgramAll();
            // Flag 2 is left out here; it is added below to keep the old MFi-ID.
            programAll.GenerateMFID = 1 | 4 | 8;
            Assert.Equal(MTKTestError.NoError, programAll.RunTest());
            Assert.Contains(" Token-ID 7 ", programAll.TestResult.Measured);
            // 282 = 8 bytes of ID and setup ID, 18 bytes of UUID and 0001, and 256 bytes of token.
            byte[] staticData = Memory(0, 0x005FF000, 282);
            Assert.Equal("0123456789ABCDEF0123456789ABCDEF0001", BitConverter.ToString(staticData, 8, 18).Replace("-", ""));
            Assert.Equal(token, Convert.ToBase64String(staticData, 26, 256));

            // Keeping the old MFi-ID reads ID, setup ID and token back and programs them again.
            programAll.GenerateMFID |= 2;
            Assert.Equal(MTKTestError.NoError, programAll.RunTest());
            Assert.Contains(" Old-Token ", programAll.TestResult.Measured);
            Assert.Equal(staticData, Memory(0, 0x005FF000, 282));

            // A token whose text does not fit the 4 KB static data buffer fails the item.
            csv = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            // 3200 bytes become 4268 Base64 characters, more than the 4096 of a 4 KB buffer.
            File.WriteAllText(csv, "8,01234567-89ab-cdef-0123-456789abcdef," + Convert.ToBase64String(new byte[3200]) + "\n");
            Properties.Settings.Default.TokenCSVFile = csv;
            programAll.GenerateMFID = 1 | 4 | 8;
            Assert.Equal(MTKTestError.TestFailed, programAll.RunTest());
        }

        [Fact]
        public void ClosedPortOrBrokenFileFails()
        {
            string status = null;
            MTKBCMProgrammer programmer = HexProgrammer();
            programmer.OnNumTestStatusUpdate += (index, message) => status = message;
            // Closing port 0 gives the "Port not open" status; the port is reopened before the
            // file checks.
            Fixture.Ports[0].CloseIt();
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.Equal("FAIL", programmer.TestResult.Result);
            Assert.Equal("Port not open", status);

            Fixture.Ports[0].OpenIt();
            programmer.SelectedHEXFilePath = Path.GetTempFileName();
            File.WriteAllText(programmer.SelectedHEXFilePath, "not a hex file\n");
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.Equal("Down Fail", status);

            programmer.SelectedHEXFilePath = "/nonexistent/app.hex";
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());
            Assert.Equal("App File Fail", status);
        }

        [Fact]
        public void OTPFixFileWritesTheOTP()
        {
            string status = null;
            // The path names no file in the data folder; the test expects this name to lead to an
            // OTP write.
            MTKBCMProgrammer programmer = Programmer("CYBT-343026-01", "CYBT-343026-01 ProgKit", "app-cybt013033_otp_fix-.hex");
            programmer.OnNumTestStatusUpdate += (index, message) => status = message;
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());
            Assert.Equal("Write OTP Succ", status);
        }

        [Fact]
        public void ResetFileResetsTheDUTOnlyWithTheHelperBoard()
        {
            // Without a reset helper on the board, the reset item fails.
            MTKBCMProgrammer programmer = Programmer("CYBT-343026-01", "UART Adapter Board", "reset");
            Assert.Equal(MTKTestError.TestFailed, programmer.RunTest());

            // The reset drops the BD address the module was given over HCI.
            byte[] ownBDAddress = Fixture.Ports[0].GetBDAddress();
            // The address given over HCI is set and confirmed first, so the check after the reset
            // shows it was dropped.
            Assert.True(Fixture.Ports[0].SetBDAddress(new byte[] { 1, 2, 3, 4, 5, 6 }));
            programmer = Programmer("CYBT-343026-01", "CYBT-343026-01 ProgKit", "RESET");
            Assert.Equal(MTKTestError.NoError, programmer.RunTest());
            Assert.Equal(ownBDAddress, Fixture.Ports[0].GetBDAddress());
        }

        [Fact]
        public void TxRxTestPassesAndFailsWhenDUTDoesNotTransmit()
        {
            VELLELORDutProperties.SelectDefaultDutProperties("CYBT-343026-01");
            // Ports[0] is the DUT and Ports[1] its peer. Parameter 2 is set as text after
            // construction.
            MTKTestBtTxRx test = new MTKTestBtTxRx(Fixture.Log, Fixture.Ports[0], Fixture.Ports[1]) { PacketCount = 20, TestItemsMask = MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_39, IsTheFirstTest = true };
            test.SetTestParameter(2, "1000");
            List<string> Lines = new List<string>();
            Fixture.Log.OnLogPrint += Lines.Add;
            try
            {
                // As the first item on a board with a reset helper, the DUT and its peer are reset into their app first.
                ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343026-01 ProgKit");
                Assert.Equal(MTKTestError.NoError, test.RunTest());
                Assert.Equal("PASS", test.TestResult.Result);
                Assert.Contains(Lines, l => l.Contains("Reset DUT#1 to App"));
                Assert.Contains(Lines, l => l.Contains("Reset DUT#2 to App"));

                // On a board without one, nothing is reset through pins.
                ProgBoardParams.SelectDefaultProgrammingBoard("UART Adapter Board");
                Lines.Clear();
                Assert.Equal(MTKTestError.NoError, test.RunTest());
                Assert.DoesNotContain(Lines, l => l.Contains("Reset DUT#"));

                // The DUT receives what the host sends, but the host gets no good packet from it; it is then put back into its app.
                ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343026-01 ProgKit");
                test.IsTheFirstTest = false;
                Fixture.StandIn.Modules[1].TxDead = true;
                Lines.Clear();
                Assert.Equal(MTKTestError.TestFailed, test.RunTest());
                Assert.Equal("FAIL", test.TestResult.Result);
                Assert.Contains(Lines, l => l.Contains("Reset DUT#2 to App"));
            }
            finally
            {
                // The fixture's log outlives this test, so the handler is removed even when an
                // assert fails.
                Fixture.Log.OnLogPrint -= Lines.Add;
            }
        }
    }
}
