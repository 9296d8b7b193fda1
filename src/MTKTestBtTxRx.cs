/*
 * Runs a Bluetooth BR/EDR packet test between a host port (MTKPort) and a device-under-test port
 * (DUTPort), using paired vendor HCI Tx_Test and Rx_Test commands for each channel selected in
 * TestItemsMask. RunTest first resets both sides. RunTestHCIUART then soft-resets them over HCI,
 * gives the DUT an address, and runs an Rx phase (host transmits, DUT receives) followed by a Tx
 * phase with the roles swapped. Each item goes through TxRxTestProc, which sends both commands,
 * polls receiver statistics events until enough good packets arrive or time runs out, and makes up
 * to three attempts. Stage fields shared by these methods drive a percentage progress display, and
 * InitializeTestResult must run first because it builds the command list and the step sizes that
 * display uses.
 */
using System;
using System.Collections.Generic;

namespace BravoNix
{
    /// <summary>
    /// Test parameters exposed through the MTKTest parameter interface are, by index, PacketCount,
    /// PacketLength, RecvStatEvtTimeMs and TestItemsMask.
    /// </summary>
    public class MTKTestBtTxRx : MTKTest
    {
        /// <summary>
        /// Top-level progress stages that RunTestHCIUART passes through in order; their numeric
        /// values are added straight into the progress step count, so reordering or renumbering
        /// them shifts the displayed percentage.
        /// </summary>
        enum TestStage
        {
            Start = 0,
            ResetTx = 1,
            ResetRx = 2,
            WriteBDADDR = 3,
            RxIng = 4,
            TxIng = 5,
            TxRxStop = 6,
            Finished = 7,
        };
        private TestStage Stage;
        /// <summary>
        /// Sub-stages of one Tx/Rx item; values up to 7 are added to the step count, which is why
        /// InitializeTestResult keeps 7 of each item's steps out of the packet progress share.
        /// </summary>
        enum TxRxTestStage
        {
            NotStart = 0,
            Start = 1, 
            StartTx = 2,
            StartRx = 3,
            RecvRxStatistics = 4,
            StopRx = 5,
            StopTx = 6,
            Finished = 7,
        };
        /// <summary>
        /// Starts as Start, but InitializeTestResult sets it to NotStart before each run.
        /// </summary>
        private TxRxTestStage CurrentTxRxStage = TxRxTestStage.Start;
        /// <summary>
        /// Good packets the receiver must report for an item to pass; also the divisor when turning
        /// packet counts into progress steps.
        /// </summary>
        public int PacketCount;
        public int PacketLength;
        /// <summary>
        /// How long, in ms, one attempt keeps collecting statistics events.
        /// </summary>
        public int RecvStatEvtTimeMs;
        /// <summary>
        /// Derived as RecvStatEvtTimeMs / 10, so 2000 gives 200; written into each Rx_Test command
        /// and used as the read timeout for each statistics event.
        /// </summary>
        public int ReportPeriod;
        /// <summary>
        /// These two flags select the Rx phase (host sends, DUT receives) and the Tx phase (DUT
        /// sends, host receives).
        /// </summary>
        public bool RunTxTest;
        public bool RunRxTest;

        /// <summary>
        /// Bit flags for TestItemsMask: the low byte selects EDR items and the next byte selects BR
        /// items, each on frequency 0, 39 or 78. The mask is set as a decimal string, so 263 (7 +
        /// 256) selects the three EDR items plus BR on frequency 0.
        /// </summary>
        public const uint TEST_ACL_EDR_CHANNEL_0 = 0x0001;
        public const uint TEST_ACL_EDR_CHANNEL_39 = 0x0002;
        public const uint TEST_ACL_EDR_CHANNEL_78 = 0x0004;
        public const uint TEST_ACL_BR_CHANNEL_0 = 0x0100;
        public const uint TEST_ACL_BR_CHANNEL_39 = 0x0200;
        public const uint TEST_ACL_BR_CHANNEL_78 = 0x0400;
        public uint TestItemsMask;

        /// <summary>
        /// Running item index across both phases; the Tx phase continues after the Rx items, so
        /// with 3 pairs the Tx items are numbered 3 to 5.
        /// </summary>
        private int CurrentTxRxIndex;
        /// <summary>
        /// Progress steps earned from good packets in the current item; CurrentCmplPkgs keeps the
        /// raw good-packet count last reported.
        /// </summary>
        private int CurrentCmplPkgSteps;
        private int CurrentCmplPkgs;
        private const int StepsTotal = 100;
        /// <summary>
        /// Number of items to run, equal to the number of pairs times the number of enabled phases.
        /// </summary>
        private int TxRxTestCnt;
        /// <summary>
        /// Each item's share of 93 progress steps; StepsCmplPkgPerTxRx is the part of that share
        /// that tracks packets.
        /// </summary>
        private int StepsPerTxRx;
        private int StepsCmplPkgPerTxRx;
        /// <summary>
        /// Built commands alternate Tx then Rx, so pair i sits at indices 2i and 2i+1;
        /// ExecuteTxRxTest and TxRxTestProc patch these arrays in place.
        /// </summary>
        private List<byte[]> TxRxTestCmdPairs = new List<byte[]>();

        /// <summary>
        /// Every constructor ends with Init, so the parameters get their defaults whichever base
        /// constructor runs.
        /// </summary>
        public MTKTestBtTxRx()
        {
            Init();
        }

        public MTKTestBtTxRx(LogManager Logger)
            : base(Logger)
        {
            Init();
        }

        public MTKTestBtTxRx(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
            : base(Logger, MTKPort, DUTPort)
        {
            Init();
        }

        private void Init()
        {
            TestParameterCount = 4;
            PacketCount = 100;
            PacketLength = 100;
            RecvStatEvtTimeMs = 2000;
            // Kept at one tenth of the collection window; SetTestParameter recomputes it the same
            // way.
            ReportPeriod = RecvStatEvtTimeMs / 10;
            TmplSFCSErrCode = 0x301;
            RunTxTest = true;
            RunRxTest = true;
            TestItemsMask = TEST_ACL_EDR_CHANNEL_0 | TEST_ACL_EDR_CHANNEL_39 | TEST_ACL_EDR_CHANNEL_78;
        }

        /// <summary>
        /// Builds a one-line summary; with the defaults it returns "BT-RxTx: Count 100 | Len 100 |
        /// Time 2000 | EDR_CH0 | EDR_CH39 | EDR_CH78".
        /// </summary>
        public override string GetDisplayText()
        {
            string Text = " Count " + PacketCount.ToString() + " | Len " + PacketLength.ToString() + " | Time " + RecvStatEvtTimeMs.ToString();
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_0) != 0)
            {
                Text += " | EDR_CH0";
            }
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_39) != 0)
            {
                Text += " | EDR_CH39";
            }
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_78) != 0)
            {
                Text += " | EDR_CH78";
            }
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_0) != 0)
            {
                Text += " | BR_CH0";
            }
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_39) != 0)
            {
                Text += " | BR_CH39";
            }
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_78) != 0)
            {
                Text += " | BR_CH78";
            }

            // The prefix shows which phases are enabled; BT-None means neither phase will run.
            if (RunRxTest && RunTxTest)
            {
                return "BT-RxTx:" + Text;
            }
            if (RunRxTest)
            {
                return "BT-Rx:" + Text;
            }
            if (RunTxTest)
            {
                return "BT-Tx:" + Text;
            }
            return "BT-None:" + Text;
        }

        /// <summary>
        /// The index order here must match GetTestParameterName and SetTestParameter; any other
        /// index falls through to the base class.
        /// </summary>
        public override string GetTestParameter(int TestParameterIndex)
        {
            switch (TestParameterIndex)
            {
                case 0:
                    return PacketCount.ToString();
                case 1:
                    return PacketLength.ToString();
                case 2:
                    return RecvStatEvtTimeMs.ToString();
                case 3:
                    // The mask comes back as a decimal number, the same form SetTestParameter
                    // parses.
                    return TestItemsMask.ToString();
            }
            return base.GetTestParameter(TestParameterIndex);
        }

        public override string GetTestParameterName(int TestParameterIndex)
        {
            switch (TestParameterIndex)
            {
                case 0:
                    return "PacketCount";
                case 1:
                    return "PacketLength";
                case 2:
                    return "RecvStatEvtTimeMs";
                case 3:
                    return "TestItemsMask";
            }
            return base.GetTestParameterName(TestParameterIndex);
        }

        /// <summary>
        /// Returns false, changing nothing, for an empty value or an index outside 0 to 3. Values
        /// go through int.Parse or uint.Parse, which throw on text that is not a number.
        /// </summary>
        public override bool SetTestParameter(int TestParameterIndex, string ParameterValue)
        {
            if (ParameterValue == "")
            {
                return false;
            }
            switch (TestParameterIndex)
            {
                case 0:
                    PacketCount = int.Parse(ParameterValue);
                    return true;
                case 1:
                    PacketLength = int.Parse(ParameterValue);
                    return true;
                case 2:
                    RecvStatEvtTimeMs = int.Parse(ParameterValue);
                    // Keeps ReportPeriod tied to the window, so setting 3000 gives 300.
                    ReportPeriod = RecvStatEvtTimeMs / 10;
                    return true;
                case 3:
                    TestItemsMask = uint.Parse(ParameterValue);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 on success, 1 when a host reset fails and 2 when a DUT reset fails; RunTest
        /// maps these codes to HOST FAIL and DUT FAIL. A hard DUT reset happens only when it is
        /// requested and the NvType setting is non-zero.
        /// </summary>
        protected int ResetHostAndDut(bool HardresetHost, bool SoftResetHost, bool HardResetDut, int SoftResetDutConfirmCnt = 2)
        {
            bool DoHardResetDut = HardResetDut && VELLELORDutProperties.Default.NvType != 0;

            // This host watchdog reset runs before any DUT reset and receives !DoHardResetDut as
            // its second argument; when DoHardResetDut is set, a second watchdog reset (false,
            // true) follows the DUT reset.
            if (HardresetHost && MTKPort.IsMTKHost() && !MTKPort.WatchDogReset(true, !DoHardResetDut))
            {
                Log.PrintLog(this, "Watchdog_reset MTKHost Fail" + MTKPort.ToString(), LogDetailLevel.LogRelevant);
                return 1;
            }

            // The hard DUT reset goes through the helper only when the helper mode-switch method
            // is set and the chip model is 20719 or 20706; in any other case no DUT reset happens
            // here.
            if (DoHardResetDut && VELLELORDutProperties.Default.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper && VELLELORDutProperties.Default.NvType != 0)
            {
                VELLELORChipModel ChipModel = VELLELORDutProperties.Default.ChipModel;
                if (ChipModel == VELLELORChipModel.VELLELOR20719 || ChipModel == VELLELORChipModel.VELLELOR20706)
                {
                    if (!MTKBCMHelper.ResetDutToApp(DUTPort, Log, this, SoftResetDutConfirmCnt, 0))
                    {
                        Log.PrintLog(this, "Reset DUT fail " + DUTPort.PortName, LogDetailLevel.LogRelevant);
                        return 2;
                    }
                    // When MTKPort is not an MTK host, it is reset to app mode the same way as the
                    // DUT.
                    if (!MTKPort.IsMTKHost() && !MTKBCMHelper.ResetDutToApp(MTKPort, Log, this, SoftResetDutConfirmCnt, 0))
                    {
                        Log.PrintLog(this, "Reset DUT (HOST) fail " + MTKPort.PortName, LogDetailLevel.LogRelevant);
                        return 2;
                    }
                }
            }

            if (MTKPort.IsMTKHost())
            {
                // Second watchdog reset, done only in the case where the first one was passed
                // false for its second argument.
                if (HardresetHost && DoHardResetDut && !MTKPort.WatchDogReset(false, true))
                {
                    Log.PrintLog(this, "Watchdog_reset MTKHost 2" + MTKPort.ToString(), LogDetailLevel.LogRelevant);
                    return 1;
                }
                // The soft HCI reset of the host runs last, after any hard resets.
                if (SoftResetHost && !HCISupport.Reset(MTKPort, Log, this, 0))
                {
                    Log.PrintLog(this, "Soft_reset MTKHost Fail 2" + MTKPort.ToString(), LogDetailLevel.LogRelevant);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Order matters: InitializeTestResult builds the command pairs and progress sizes before
        /// any reset or test, and at the end an MTK host is watchdog-reset whether the test passed
        /// or not.
        /// </summary>
        public override MTKTestError RunTest()
        {
            MTKTestError RetVal = MTKTestError.NoError;
            InitializeTestResult();

            // Soft-resets an MTK host; the DUT gets a hard reset only on the first test.
            int ResetResult = ResetHostAndDut(false, true, IsTheFirstTest, 2);
            if (ResetResult != 0)
            {
                TestStatusUpdate(MTKTestMessageType.Failure, ResetResult == 1 ? "HOST FAIL" : "DUT FAIL");
                RetVal = MTKTestError.TestFailed;
                TestResult.Result = "FAIL";
                TestResultUpdate(TestResult);
                return RetVal;
            }

            // The host soft reset is skipped because ResetHostAndDut above already soft-resets an
            // MTK host; the DUT is still soft-reset.
            RetVal = RunTestHCIUART(true, false);
            if (RetVal != MTKTestError.NoError)
            {
                // After a failure the DUT goes back to app mode, either through the helper
                // (confirm count 0 when this is the last test that needs app mode, 2 otherwise) or
                // through an HCI reset that falls back to a hard reset into app mode.
                if (VELLELORDutProperties.Default.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper && VELLELORDutProperties.Default.NvType != 0)
                {
                    MTKBCMHelper.ResetDutToApp(DUTPort, Log, this, IsTheLastTestCaseThatNeedRunInAppMode ? 0 : 2, 0);
                }
                else
                {
                    Log.PrintLog(this, "Reseting DUT to disconnect from MTK_HOST...", LogDetailLevel.LogEverything);
                    if (!HCISupport.Reset(DUTPort, Log, this, 0))
                    {
                        Log.PrintLog(this, "Reset DUT Failed. So hard reset it...", LogDetailLevel.LogRelevant);
                        MTKBCMHelper.ResetDutTo(DUTPort, Log, this, VELLELORStartupMode.App, 0);
                    }
                }
            }

            // Recovery watchdog reset of an MTK host; if it fails, even a passing test becomes
            // FAIL.
            if (ResetHostAndDut(true, false, false, 2) != 0)
            {
                TestStatusUpdate(MTKTestMessageType.Failure, "HOST FAIL");
                RetVal = MTKTestError.TestFailed;
                TestResult.Result = "FAIL";
                Log.PrintLog(this, "Result: Recover HOST FAIL", LogDetailLevel.LogRelevant);
            }

            TestResultUpdate(TestResult);
            return RetVal;
        }

        /// <summary>
        /// Appends one Tx_Test command (20 bytes) and one matching Rx_Test command (18 bytes). The
        /// Rx command copies frequency, modulation, logical channel, packet type and length from
        /// the Tx one so both ends use the same settings. ExecuteTxRxTest fills in the address
        /// later, and TxRxTestProc overwrites the length and report period set here.
        /// </summary>
        private void AddTxRxCmdPair(byte Frequency, byte Logical_Channel)
        {
            HCIDefs.HCI_CMD_TX_TEST TxCmd = new HCIDefs.HCI_CMD_TX_TEST();
            TxCmd.Header.UartPrefix = HCIDefs.HCI_UART_PREFIX_COMMAND;
            TxCmd.Header.OpCode = 0xFC51;
            // Size counts the parameter bytes after the 4-byte header (prefix, two opcode bytes,
            // size), so 16 gives the 20-byte array below and the Rx command's 14 gives 18.
            TxCmd.Header.Size = 16;
            TxCmd.Hopping_Mode = 1;
            TxCmd.Frequency = Frequency;
            TxCmd.Modulation_Type = 3;
            TxCmd.Logical_Channel = Logical_Channel;
            TxCmd.BB_Packet_Type = 14;
            TxCmd.BB_Packet_Length = 100;
            TxCmd.Tx_Power_Level = 0;
            byte[] CmdBytes = HCISupport.StructToBytes(TxCmd, 20);
            TxRxTestCmdPairs.Add(CmdBytes);

            HCIDefs.HCI_CMD_RX_TEST RxCmd = new HCIDefs.HCI_CMD_RX_TEST();
            RxCmd.Header.UartPrefix = HCIDefs.HCI_UART_PREFIX_COMMAND;
            RxCmd.Header.OpCode = 0xFC52;
            RxCmd.Header.Size = 14;
            RxCmd.Report_Period = 200;
            RxCmd.Frequency = TxCmd.Frequency;
            RxCmd.Modulation_Type = TxCmd.Modulation_Type;
            RxCmd.Logical_Channel = TxCmd.Logical_Channel;
            RxCmd.BB_Packet_Type = TxCmd.BB_Packet_Type;
            RxCmd.BB_Packet_Length = TxCmd.BB_Packet_Length;
            CmdBytes = HCISupport.StructToBytes(RxCmd, 18);
            TxRxTestCmdPairs.Add(CmdBytes);
        }

        /// <summary>
        /// BR items are added before EDR items, each on frequencies 0, 39 and 78, with logical
        /// channel 1 for BR and 0 for EDR; this order sets the pair indices shown in
        /// TestResult.Measured. With the default mask the list holds 6 arrays (3 pairs).
        /// </summary>
        private void InitializeCmdPairs()
        {
            TxRxTestCmdPairs.Clear();
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_0) != 0)
            {
                AddTxRxCmdPair(0, 1);
            }
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_39) != 0)
            {
                AddTxRxCmdPair(39, 1);
            }
            if ((TestItemsMask & TEST_ACL_BR_CHANNEL_78) != 0)
            {
                AddTxRxCmdPair(78, 1);
            }
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_0) != 0)
            {
                AddTxRxCmdPair(0, 0);
            }
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_39) != 0)
            {
                AddTxRxCmdPair(39, 0);
            }
            if ((TestItemsMask & TEST_ACL_EDR_CHANNEL_78) != 0)
            {
                AddTxRxCmdPair(78, 0);
            }
        }

        /// <summary>
        /// Rebuilds the command list from the current mask and resets all progress state, so a
        /// changed mask takes effect on the next run.
        /// </summary>
        protected override void InitializeTestResult()
        {
            base.InitializeTestResult();
            TestResult.PassCriterion = "N/A";
            TestResult.Measured = "N/A";
            InitializeCmdPairs();
            // Default mask with both phases gives 3 + 3 = 6 items, so StepsPerTxRx = 93 / 6 = 15
            // and 15 - 7 = 8 of those steps track packets; one pair in one phase gives 93 and 86.
            TxRxTestCnt = (RunRxTest ? TxRxTestCmdPairs.Count / 2 : 0) + (RunTxTest ? TxRxTestCmdPairs.Count / 2 : 0);
            StepsPerTxRx = 93 / TxRxTestCnt;
            StepsCmplPkgPerTxRx = StepsPerTxRx - 7;
            Stage = TestStage.Start;
            CurrentTxRxIndex = 0;
            CurrentTxRxStage = TxRxTestStage.NotStart;
            CurrentCmplPkgSteps = 0;
            CurrentCmplPkgs = 0;
        }

        /// <summary>
        /// The step count is the top-stage value, plus earlier items times StepsPerTxRx, plus the
        /// sub-stage value, plus packet steps, reported as a share of 100; Finished always shows
        /// 100%. With the defaults, RxIng (4), item 1, RecvRxStatistics (4) and 4 packet steps give
        /// 4 + 15 + 4 + 4 = 27, shown as "27%".
        /// </summary>
        private int UpdatePercentageComplete()
        {
            int Steps;
            if (Stage == TestStage.Finished)
            {
                Steps = StepsTotal;
            }
            else
            {
                Steps = (int)Stage + CurrentTxRxIndex * StepsPerTxRx + (int)CurrentTxRxStage + CurrentCmplPkgSteps;
            }
            int Percentage = Steps * 100 / StepsTotal;
            TestStatusUpdate(MTKTestMessageType.Information, Percentage.ToString() + "%");
            return Percentage;
        }

        private void UpdateTestStage(TestStage S)
        {
            Stage = S;
            UpdatePercentageComplete();
        }

        /// <summary>
        /// Moves an item to a sub-stage; a negative index keeps the current item. The change
        /// applies only during RxIng or TxIng with an index below TxRxTestCnt; otherwise state is
        /// left as it is and the call is logged. Sub-stages before RecvRxStatistics clear the
        /// packet progress, so each new attempt or item starts from zero.
        /// </summary>
        private void UpdateTxRxStage(TxRxTestStage TxRxS, int TxRxIndex = -1)
        {
            if (TxRxIndex < 0)
            {
                TxRxIndex = CurrentTxRxIndex;
            }
            if ((Stage == TestStage.RxIng || Stage == TestStage.TxIng) && TxRxIndex < TxRxTestCnt)
            {
                CurrentTxRxIndex = TxRxIndex;
                CurrentTxRxStage = TxRxS;
                if (CurrentTxRxStage < TxRxTestStage.RecvRxStatistics)
                {
                    CurrentCmplPkgs = CurrentCmplPkgSteps = 0;
                }
                UpdatePercentageComplete();
                return;
            }
            Log.PrintLog(this, "==>UpdateTxRxStage Parameters ERROR. Stage = " + Stage.ToString() + " CurrentTxRxIndex = " + CurrentTxRxIndex.ToString() + " CurrentTxRxStage = " + CurrentTxRxStage.ToString() + " CurrentCmplPkgs = " + CurrentCmplPkgs.ToString(), LogDetailLevel.LogRelevant);
        }

        /// <summary>
        /// Turns a good-packet count into progress steps, only while statistics are being
        /// collected. The count is capped at PacketCount for the step math but stored uncapped;
        /// with 8 packet steps and PacketCount 100, 50 packets give 4 steps and 150 give 8.
        /// </summary>
        private void UpdateTxRxCmplPkg(int CompletedPkgs)
        {
            if ((Stage == TestStage.RxIng || Stage == TestStage.TxIng) && CurrentTxRxStage == TxRxTestStage.RecvRxStatistics)
            {
                CurrentCmplPkgs = CompletedPkgs;
                CompletedPkgs = CompletedPkgs > PacketCount ? PacketCount : CompletedPkgs;
                CurrentCmplPkgSteps = CompletedPkgs * StepsCmplPkgPerTxRx / PacketCount;
                if (CurrentTxRxStage < TxRxTestStage.RecvRxStatistics)
                {
                    CurrentCmplPkgs = CurrentCmplPkgSteps = 0;
                }
                UpdatePercentageComplete();
                return;
            }
            Log.PrintLog(this, "==>UpdateTxRxCmplPkg Parameters ERROR. Stage = " + Stage.ToString() + " CurrentTxRxIndex = " + CurrentTxRxIndex.ToString() + " CurrentTxRxStage = " + CurrentTxRxStage.ToString() + " CurrentCmplPkgs = " + CurrentCmplPkgs.ToString() + " (" + StepsCmplPkgPerTxRx.ToString() + ")", LogDetailLevel.LogRelevant);
        }

        /// <summary>
        /// Reads one event packet within ReadTimeout. Returns null when nothing arrived, the packet
        /// when it matches (ExpectedEvtCode 0 accepts any packet), and an empty array for an empty
        /// or unwanted packet, so callers can keep polling. Byte 1 is the event code after the UART
        /// prefix; a non-zero LESubCode must also match byte 3.
        /// </summary>
        protected byte[] HCIReadEvent(MTKSerialPort SPort, byte ExpectedEvtCode, byte LESubCode, int ReadTimeout)
        {
            byte[] Packet = HCISupport.ReadAPacketUntilTimeout(SPort, Log, this, HCIDefs.HCI_UART_PREFIX_EVENT, ReadTimeout);
            if (Packet == null)
            {
                Log.PrintLog(this, "No specified event (EventCode = " + ExpectedEvtCode.ToString("X02") + ") on stage " + Stage.ToString() + "-" + CurrentTxRxStage.ToString(), LogDetailLevel.LogRelevant);
                return null;
            }
            if (Packet.Length != 0)
            {
                if (ExpectedEvtCode == 0)
                {
                    return Packet;
                }
                if (Packet[1] == ExpectedEvtCode && (LESubCode == 0 || (Packet.Length > 3 && Packet[3] == LESubCode)))
                {
                    return Packet;
                }
                Log.PrintLog(this, "Drop an unwanted event (EventCode = " + Packet[1].ToString("X02") + ") on stage " + Stage.ToString(), LogDetailLevel.LogRelevant);
            }
            return new byte[0];
        }

        /// <summary>
        /// Copies BDAddr into bytes 4 to 9 of Cmd in place, right after the prefix, opcode and size
        /// bytes. It then sends the command and waits up to 500 ms for a matching Command Complete
        /// event. Returns false for a missing or non-6-byte address, a failed write, or a missing
        /// or different reply.
        /// </summary>
        public static bool ExecuteTxRxTest(MTKSerialPort SPort, LogManager Log, object Sender, byte[] BDAddr, byte[] Cmd)
        {
            if (BDAddr == null || BDAddr.Length != 6)
            {
                return false;
            }
            Buffer.BlockCopy(BDAddr, 0, Cmd, 4, 6);

            string CmdName;
            // Byte 1 is the low opcode byte: 0x51 for Tx_Test and 0x52 for Rx_Test, as built in
            // AddTxRxCmdPair.
            if (Cmd[1] == 0x51)
            {
                if (Log.LogDetails >= LogDetailLevel.LogEverything)
                {
                    DumpTxTestCmd(Log, Sender, HCISupport.BytesToStruct<HCIDefs.HCI_CMD_TX_TEST>(Cmd, 0, Cmd.Length));
                }
                CmdName = "Tx_Test Command";
            }
            else if (Cmd[1] == 0x52)
            {
                if (Log.LogDetails >= LogDetailLevel.LogEverything)
                {
                    DumpRxTestCmd(Log, Sender, HCISupport.BytesToStruct<HCIDefs.HCI_CMD_RX_TEST>(Cmd, 0, Cmd.Length));
                }
                CmdName = "Rx_Test Command";
            }
            else
            {
                CmdName = "Unknown_Test Command";
            }
            Log.PrintLog(Sender, CmdName + ": " + HCISupport.FormatString(Cmd, Cmd.Length), LogDetailLevel.LogEverything);

            // The expected reply is the event prefix, Command Complete (0x0E), 4 parameter bytes,
            // a command-packet count, this command's opcode and status 0.
            byte[] ExpectedEvent = new byte[] { 0x04, 0x0E, 0x04, 0x01, Cmd[1], 0xFC, 0x00 };
            if (HCISupport.WriteHCICmd(SPort, Log, Sender, Cmd, 20, true))
            {
                byte[] Response = HCISupport.ReadAPacketUntilTimeout(SPort, Log, Sender, HCIDefs.HCI_UART_PREFIX_EVENT, 500);
                // The command-packet count is copied from a reply of the same length, so only the
                // other bytes are compared.
                if (Response != null && Response.Length == ExpectedEvent.Length)
                {
                    ExpectedEvent[3] = Response[3];
                }
                if (Response != null && HCISupport.MemCmp(ExpectedEvent, Response, -1) == 0)
                {
                    Log.PrintLog(Sender, CmdName + " Success", LogDetailLevel.LogEverything);
                    return true;
                }
            }
            Log.PrintLog(Sender, CmdName + " Failed", LogDetailLevel.LogRelevant);
            return false;
        }

        /// <summary>
        /// Accepts the event only if its size is 33 and its sub-code is the statistics one. Fields
        /// are logged only when the log detail reaches LogLevel, but the result does not depend on
        /// logging.
        /// </summary>
        private bool CheckDumpRxTestStatistics(LogDetailLevel LogLevel, HCIDefs.HCI_EVENT_RX_TEST_STATISTICS RxTestStat)
        {
            if (RxTestStat.Header.Size == 33 && RxTestStat.EvtSubCode == HCIDefs.HCI_VENDOR_RX_TEST_STATISTICS_EVT)
            {
                if (Log.LogDetails >= LogLevel)
                {
                    Log.PrintLog(this, "-----Connectionless Rx Test Statistics-----", LogLevel);
                    Log.PrintLog(this, "Event_Sub_Code = " + RxTestStat.EvtSubCode.ToString(), LogLevel);
                    Log.PrintLog(this, "Sync_Timeout_Count = " + RxTestStat.Sync_Timeout_Count.ToString(), LogLevel);
                    Log.PrintLog(this, "HEC_Error_Count = " + RxTestStat.HEC_Error_Count.ToString(), LogLevel);
                    Log.PrintLog(this, "Total_Received_Packets = " + RxTestStat.Total_Received_Packets.ToString(), LogLevel);
                    Log.PrintLog(this, "Good_Packets = " + RxTestStat.Good_Packets.ToString(), LogLevel);
                    Log.PrintLog(this, "CRC_Error_Packets = " + RxTestStat.CRC_Error_Packets.ToString(), LogLevel);
                    Log.PrintLog(this, "Total_Received_Bits = " + RxTestStat.Total_Received_Bits.ToString(), LogLevel);
                    Log.PrintLog(this, "Good_Bits = " + RxTestStat.Good_Bits.ToString(), LogLevel);
                    Log.PrintLog(this, "Error_Bits = " + RxTestStat.Error_Bits.ToString(), LogLevel);
                    Log.PrintLog(this, "--------------------------------------------", LogLevel);
                }
                return true;
            }
            Log.PrintLog(this, "Invalid RX Test Statistics Event", LogLevel);
            return false;
        }

        public static void DumpRxTestCmd(LogManager Log, object Sender, HCIDefs.HCI_CMD_RX_TEST RxTestCmd)
        {
            Log.PrintLog(Sender, "---------------Rx_Test Cmd---------------------", LogDetailLevel.LogRelevant);
            // RemoteBDAddr4_5 is printed as 4 hex digits followed by RemoteBDAddr0_3 as 8, giving
            // one 12-digit address.
            Log.PrintLog(Sender, "Remote_Device_BD_ADDR = " + RxTestCmd.RemoteBDAddr4_5.ToString("X04") + RxTestCmd.RemoteBDAddr0_3.ToString("X08"), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Report_Period = " + RxTestCmd.Report_Period.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Frequency = " + RxTestCmd.Frequency.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Modulation_Type = " + RxTestCmd.Modulation_Type.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Logical_Channel = " + RxTestCmd.Logical_Channel.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "BB_Packet_Type = " + RxTestCmd.BB_Packet_Type.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "BB_Packet_Length = " + RxTestCmd.BB_Packet_Length.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "--------------------------------------------", LogDetailLevel.LogRelevant);
        }

        public static void DumpTxTestCmd(LogManager Log, object Sender, HCIDefs.HCI_CMD_TX_TEST TxTestCmd)
        {
            Log.PrintLog(Sender, "------------------Tx_Test Cmd-------------------", LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Local_Device_BD_ADDR = " + TxTestCmd.LocalBDAddr4_5.ToString("X04") + TxTestCmd.LocalBDAddr0_3.ToString("X08"), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Hopping_Mode = " + TxTestCmd.Hopping_Mode.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Frequency = " + TxTestCmd.Frequency.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Modulation_Type = " + TxTestCmd.Modulation_Type.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Logical_Channel = " + TxTestCmd.Logical_Channel.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "BB_Packet_Type = " + TxTestCmd.BB_Packet_Type.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "BB_Packet_Length = " + TxTestCmd.BB_Packet_Length.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "Tx_Power_Level = " + TxTestCmd.Tx_Power_Level.ToString(), LogDetailLevel.LogRelevant);
            Log.PrintLog(Sender, "--------------------------------------------", LogDetailLevel.LogRelevant);
        }

        /// <summary>
        /// Runs one item: TxPort transmits using TxBDAddr, and RxPort receives and reports
        /// statistics. Up to three attempts are made. Only a short good-packet count causes a
        /// retry; a failed command, an event timeout or a failed reset returns false at once.
        /// </summary>
        private bool TxRxTestProc(MTKSerialPort TxPort, byte[] TxTestCmd, MTKSerialPort RxPort, byte[] RxTestCmd, byte[] TxBDAddr, int StatEvtCollectMs, int MaxGoodPackets)
        {
            HCIDefs.HCI_EVENT_RX_TEST_STATISTICS RxStat = new HCIDefs.HCI_EVENT_RX_TEST_STATISTICS();

            for (int Retry = 0; Retry < 3; Retry++)
            {
                UpdateTxRxStage(TxRxTestStage.StartTx);
                // Bytes 15 and 16 of the Tx command hold the packet length, low byte first, so 300
                // becomes 0x2C, 0x01.
                TxTestCmd[15] = (byte)(PacketLength & 0xFF);
                TxTestCmd[16] = (byte)((PacketLength >> 8) & 0xFF);
                if (!ExecuteTxRxTest(TxPort, Log, this, TxBDAddr, TxTestCmd))
                {
                    Log.PrintLog(this, "Send Tx_Test Command Failed.", LogDetailLevel.LogRelevant);
                    return false;
                }

                // In the Rx command the length sits at bytes 16 and 17 and the report period at
                // bytes 10 and 11, both low byte first.
                RxTestCmd[16] = (byte)(PacketLength & 0xFF);
                RxTestCmd[17] = (byte)((PacketLength >> 8) & 0xFF);
                RxTestCmd[10] = (byte)(ReportPeriod & 0xFF);
                RxTestCmd[11] = (byte)((ReportPeriod >> 8) & 0xFF);
                UpdateTxRxStage(TxRxTestStage.StartRx);
                if (!ExecuteTxRxTest(RxPort, Log, this, TxBDAddr, RxTestCmd))
                {
                    Log.PrintLog(this, "Send Rx_Test Command Failed.", LogDetailLevel.LogRelevant);
                    return false;
                }

                UpdateTxRxStage(TxRxTestStage.RecvRxStatistics);
                DateTime StartTime = DateTime.Now;
                // The window starts once Rx_Test is accepted; each read can wait up to
                // ReportPeriod, so the last read may end after the deadline.
                DateTime Deadline = StartTime.AddMilliseconds(StatEvtCollectMs);
                do
                {
                    byte[] Event = HCIReadEvent(RxPort, HCIDefs.HCI_VENDOR_SPECIFIC_EVT, 0, ReportPeriod);
                    // No event within ReportPeriod fails the item at once, with no retry.
                    if (Event == null)
                    {
                        return false;
                    }
                    // Events of any other length are logged and skipped; empty arrays from dropped
                    // events are ignored.
                    if (Event.Length == HCIDefs.HCI_VENDOR_RX_TEST_STATISTICS_EVT_LEN)
                    {
                        RxStat = HCISupport.BytesToStruct<HCIDefs.HCI_EVENT_RX_TEST_STATISTICS>(Event, 0, Event.Length);
                        if (CheckDumpRxTestStatistics(LogDetailLevel.LogEverything, RxStat))
                        {
                            UpdateTxRxCmplPkg((int)RxStat.Good_Packets);
                            // Polling stops as soon as the reported good packets reach the target,
                            // which is PacketCount at both call sites.
                            if (RxStat.Good_Packets >= MaxGoodPackets)
                            {
                                break;
                            }
                        }
                    }
                    else if (Event.Length != 0)
                    {
                        Log.PrintLog(this, "Invalid RX Test Statistics Event Length " + Event.Length.ToString(), LogDetailLevel.LogRelevant);
                    }
                } while (DateTime.Now.CompareTo(Deadline) < 0);

                // Tx-phase item numbers continue after the Rx items, so the modulo maps them back
                // to a pair; with 3 pairs, item 4 is pair 1.
                int PairIndex = CurrentTxRxIndex % (TxRxTestCmdPairs.Count / 2);
                string TestName = (Stage == TestStage.RxIng) ? "Rx_Test" : "Tx_Test";
                int ElapsedMs = (int)DateTime.Now.Subtract(StartTime).TotalMilliseconds;
                // Example summary "Rx_Test[0]:98/100/2010" means 98 good packets out of 100
                // received, in 2010 ms; RxStat holds the last valid statistics, or default values
                // if none arrived.
                string Summary = TestName + "[" + PairIndex.ToString() + "]:" + RxStat.Good_Packets.ToString() + "/" + RxStat.Total_Received_Packets.ToString() + "/" + ElapsedMs.ToString();
                // Pair 0 starts a new Measured string and later pairs append to it, so after both
                // phases it lists only the Tx-phase summaries.
                if (PairIndex == 0)
                {
                    TestResult.Measured = Summary;
                }
                else
                {
                    TestResult.Measured = TestResult.Measured + "|" + Summary;
                }

                // Both sides are HCI-reset after every attempt, receiver first, before the next
                // attempt or item.
                UpdateTxRxStage(TxRxTestStage.StopRx);
                if (!HCISupport.Reset(RxPort, Log, this, 0))
                {
                    Log.PrintLog(this, "Reset RxPort Failed. " + Summary, LogDetailLevel.LogRelevant);
                    return false;
                }

                UpdateTxRxStage(TxRxTestStage.StopTx);
                if (!HCISupport.Reset(TxPort, Log, this, 0))
                {
                    Log.PrintLog(this, "Reset TxPort Failed. " + Summary, LogDetailLevel.LogRelevant);
                    return false;
                }

                // A pass requires at least MaxGoodPackets good packets in the last accepted
                // statistics event.
                if (RxStat.Good_Packets < MaxGoodPackets)
                {
                    Log.PrintLog(this, "Fail[" + Retry.ToString() + "] " + Summary, LogDetailLevel.LogRelevant);
                }
                else
                {
                    Log.PrintLog(this, "Success. " + Summary, LogDetailLevel.LogEverything);
                    UpdateTxRxStage(TxRxTestStage.Finished);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every failure inside the try is raised as a bare exception and handled by the single
        /// catch, which marks the result FAIL; PASS is set only when every enabled item succeeds.
        /// </summary>
        private MTKTestError RunTestHCIUART(bool SkipSoftResetHost, bool SkipSoftResetDut)
        {
            CommandResult = "";
            int RxIndex = 0;
            int TxIndex = 0;
            MTKTestError RetVal = MTKTestError.NoError;

            Log.PrintLog(this, GetDisplayText(), LogDetailLevel.LogEverything);
            UpdateTestStage(TestStage.Start);
            UpdateTestStage(TestStage.ResetTx);
            try
            {
                if (!SkipSoftResetHost && !HCISupport.Reset(MTKPort, Log, this, 0))
                {
                    Log.PrintLog(this, "Reset MTKPort Failed.", LogDetailLevel.LogRelevant);
                    throw new Exception();
                }

                UpdateTestStage(TestStage.ResetRx);
                if (!SkipSoftResetDut && !HCISupport.Reset(DUTPort, Log, this, 0))
                {
                    Log.PrintLog(this, "Reset DUTPort Failed.", LogDetailLevel.LogRelevant);
                    throw new Exception();
                }

                UpdateTestStage(TestStage.WriteBDADDR);
                // The host address is the transmitter address used during the Rx phase.
                byte[] HostBDAddr = MTKPort.GetBDAddress();
                if (HostBDAddr == null)
                {
                    Log.PrintLog(this, "Read MTKHost BD Address Failed.", LogDetailLevel.LogRelevant);
                    throw new Exception();
                }

                // The first two bytes are replaced with DUTPort.PortNum, low byte first, so DUTs
                // on different port numbers get different addresses; this address is used when the
                // DUT transmits.
                byte[] DutBDAddr = new byte[] { 0x30, 0x00, 0x20, 0x6A, 0x70, 0x20 };
                DutBDAddr[0] = (byte)(DUTPort.PortNum & 0xFF);
                DutBDAddr[1] = (byte)((DUTPort.PortNum >> 8) & 0xFF);
                if (!DUTPort.SetBDAddress(DutBDAddr))
                {
                    Log.PrintLog(this, "Set DUT BD Address Failed.", LogDetailLevel.LogRelevant);
                    throw new Exception();
                }

                if (RunRxTest)
                {
                    UpdateTestStage(TestStage.RxIng);
                    for (; RxIndex < TxRxTestCmdPairs.Count / 2; RxIndex++)
                    {
                        // Rx phase: the host sends the Tx command of pair RxIndex and the DUT runs
                        // the matching Rx command.
                        UpdateTxRxStage(TxRxTestStage.Start, RxIndex);
                        if (!TxRxTestProc(MTKPort, TxRxTestCmdPairs[RxIndex * 2], DUTPort, TxRxTestCmdPairs[RxIndex * 2 + 1], HostBDAddr, RecvStatEvtTimeMs, PacketCount))
                        {
                            Log.PrintLog(this, "Rx Failed: " + MTKPort.PortName + " -> " + DUTPort.PortName, LogDetailLevel.LogRelevant);
                            throw new Exception();
                        }
                    }
                }

                if (RunTxTest)
                {
                    UpdateTestStage(TestStage.TxIng);
                    for (; TxIndex < TxRxTestCmdPairs.Count / 2; TxIndex++)
                    {
                        // Tx phase: the roles swap, and item numbers continue after the RxIndex Rx
                        // items.
                        UpdateTxRxStage(TxRxTestStage.Start, RxIndex + TxIndex);
                        if (!TxRxTestProc(DUTPort, TxRxTestCmdPairs[TxIndex * 2], MTKPort, TxRxTestCmdPairs[TxIndex * 2 + 1], DutBDAddr, RecvStatEvtTimeMs, PacketCount))
                        {
                            Log.PrintLog(this, "Tx Failed: " + DUTPort.PortName + " -> " + MTKPort.PortName, LogDetailLevel.LogRelevant);
                            throw new Exception();
                        }
                    }
                }
            }
            catch
            {
                TestStatusUpdate(MTKTestMessageType.Failure, "FAIL");
                RetVal = MTKTestError.TestFailed;
                TestResult.Result = "FAIL";
                Log.PrintLog(this, "Result: FAIL", LogDetailLevel.LogRelevant);
            }

            // Reports the index of the last started item times PacketCount, on pass or fail; with
            // 6 passing items and 100 packets this gives 500.
            CommandResult = (CurrentTxRxIndex * PacketCount).ToString();
            if (RetVal == MTKTestError.NoError)
            {
                UpdateTestStage(TestStage.Finished);
                TestStatusUpdate(MTKTestMessageType.Success, "PASS");
                Log.PrintLog(this, "Result: PASS", LogDetailLevel.LogEverything);
                TestResult.Result = "PASS";
            }
            return RetVal;
        }

        /// <summary>
        /// Gives an identifier such as "#TestBtXCOM3-COM4" built from the two port names.
        /// </summary>
        public override string ToString()
        {
            return "#TestBtX" + MTKPort.PortName + "-" + DUTPort.PortName;
        }
    }
}
