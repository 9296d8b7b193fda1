/*
 * Downloads firmware to a device under test over an HCI serial link and reports the outcome as a
 * pass/fail programmer test. RunTest clears the per-run outputs and calls
 * DownloadAndRunVELLELORAppFromHCIMode, which loads the minidriver and application files and
 * resets the device. It then patches BD_ADDR, UUID/OOB or MFi-ID and token data into hex images
 * and streams their rows through DownloadHexFile, WriteFwBinary and SendWriteRam down to
 * ExecuteSyncCmd. ExecuteSyncCmd writes one HCI command and waits for the matching event.
 * WriteFwBinary keeps its buffer, next address and CRC block in fields between calls, so every
 * pass must open with stage 0 and close with stage 2. Certain file-name suffixes switch the run to
 * an OTP write, an erase only, a setup-info read or a hard reset.
 */
using System;
using System.Collections.Generic;
using System.Threading;




namespace BravoNix
{
    /// <summary>
    /// MTKBCMProgrammer is a specialized PSoC "Test" that downloads firmware to a VELLELOR device over HCI.
    /// </summary>
    public class MTKBCMProgrammer : MTKPSoCProgrammer
    {
        /************************************************************************/
        /* Variables                                                            */
        /************************************************************************/
        #region Variables

        /// <summary>
        /// VELLELOR Dut Configuration Parameters.
        /// </summary>
        public VELLELORDutProperties ProgParams = new VELLELORDutProperties();

        /// <summary>
        /// Shared MFID generator instance.
        /// </summary>
        public static MFIDGenerator MFIDGen = new MFIDGenerator(Properties.Settings.Default.BCMMFIDSavedFile);

        /// <summary>
        /// Flag indicates that if skip loading the user selected HexFile.
        /// </summary>
        private bool SkipLoadingOtherParams;

        /// <summary>
        /// ExecuteSyncCmd compares any 4-byte event against this table. On a match it logs that a
        /// chip erase is in progress and keeps waiting for the expected event, instead of failing.
        /// </summary>
        private static byte[] ChipEraseInProgressEvt = {0x04, 0xFF, 0x01, 0xCE
                                                       };

        /// <summary>
        /// TotalRowCount is summed in DownloadAndRunVELLELORAppFromHCIMode before anything is
        /// written. DownloadHexFile increments WritedRowCount once per hex row. Together they form
        /// the "n/max" progress text, and both are zeroed in Init and at the start of RunTest.
        /// </summary>
        private int TotalRowCount, WritedRowCount;

        /// <summary>
        /// Flag indicates that if need to replace MFI-ID with a new one.
        /// </summary>
        public bool GenerateMFID;
        /// <summary>
        /// Flag indicates that if need to replace MFi-SetupID.
        /// </summary>
        public bool GenerateSetupID;
        /// <summary>
        /// Flag indicates that if need to replace Token.
        /// </summary>
        public bool GenerateToken;
        /// <summary>
        /// Flag indicates that if need to program the old MFI-ID.
        /// </summary>
        public bool KeepOldMFID;

        /// <summary>
        /// Stores the programmed MFID value if programmed succeed.
        /// </summary>
        public int ProgrammedMFID;
        /// <summary>
        /// Stores the programmed Setup-ID string in DecString if programmed succeed.
        /// </summary>
        public string ProgrammedSetupIDStr;
        /// <summary>
        /// Stores the programmed TokenID value if programmed succeed.
        /// </summary>
        public string ProgrammedTokenID;

        /// <summary>
        /// Flag indicates that if need to replace BD_ADDR with a new one.
        /// </summary>
        public bool GenerateBDA;
        /// <summary>
        /// Flag indicates that if need to program the old BD_ADDR.
        /// </summary>
        public bool KeepOldBDAddr;
        /// <summary>
        /// Stores the programmed BD_ADDR in a ulong value.
        /// </summary>
        public ulong ProgrammedBDA;
        /// <summary>
        /// Stores the BD_ADDR in byte[] before download to DUT.
        /// </summary>
        private byte[] ToBeProgrammedBDA;

        /// <summary>
        /// Flag indicates that if need to replace UUID_OOB with a new one.
        /// </summary>
        public bool GenerateUUIDOOB;
        /// <summary>
        /// Stores the UUID_OOB in string format.
        /// </summary>
        public string ToBeProgrammedUUIDOOB;
        /// <summary>
        /// Stores the programmed UUID_OOB in string format if programmed succeed.
        /// </summary>
        public string ProgrammedUUIDOOB;

        /// <summary>
        /// Flag controls if need to download the minidriver.
        /// </summary>
        public bool NODLMINIDRIVER;

        /// <summary>
        /// The version number in EZ-Serial COMPONENT EVENT.
        /// </summary>
        public uint CHKVER_InEZSerailBootupMsg;

        /// <summary>
        /// Delay after entering HCI mode.
        /// </summary>
        public int WarmupDelayMs;
        /// <summary>
        /// Wait for bootup msg.
        /// </summary>
        public int BootupMsgDelayMs;
        /// <summary>
        /// Delay to wait for bootup msg and then discard it.
        /// </summary>
        public int DiscardBootupMsgDelayMs;

        /// <summary>
        /// SendWriteOTP and SendReadAndVerifyOTP reject any other length. The OTP read event is 11
        /// header bytes plus this value, so 52 bytes for 41 data bytes.
        /// </summary>
        public const int OTP_DATA_LEN = 41;

        /// <summary>
        /// Address to write to in-coming downloading data.
        /// </summary>
        private uint NextAddr;
        /// <summary>
        /// Size of pending downloading data in buffer.
        /// </summary>
        private int BufferedSize;
        /// <summary>
        /// Data Buffer. Size is equal to 2 * 251
        /// </summary>
        private byte[] BufferedData = new byte[502];
        /// <summary>
        /// CRC verify data.
        /// </summary>
        private BLOCK_CRC BlockCrc = new BLOCK_CRC();

        /// <summary>
        /// These hold the current contiguous download section, used only for logging. 0xCCCCCCCC
        /// marks that no section is open yet. When a write address differs from AddrNext, the
        /// finished section is printed and SectionID advances. DownloadHcdFile and DownloadHexFile
        /// reset all three fields at their start.
        /// </summary>
        private uint AddrStart = 0xCCCCCCCC, AddrNext = 0xCCCCCCCC;
        /// <summary>
        /// Numbers the sections printed within one file download, starting from 0 each time
        /// DownloadHcdFile or DownloadHexFile resets it.
        /// </summary>
        private int SectionID = 0;
        /// <summary>
        /// Prefix printed by PrintDownloadSectionInfo. The HCD and hex download methods set it, so
        /// section logs show which kind of file was being sent.
        /// </summary>
        private string DownloadDesc = "Unknown";

        #endregion

        /// <summary>
        /// Parameterless constructor. It creates its own LogManager, fixes the connection mode to
        /// UART and reads IsVELLELORDev from settings before Init. It assigns no ports, so Init
        /// sets SelectedProgrammer to an empty string unless DUTPort already holds a port.
        /// </summary>
        public MTKBCMProgrammer()
            : base(false)
        {
            TestParameterCount = 0;

            DUTConnectionMode = DUTConnMode.UART;
            Log = new LogManager();
            IsVELLELORDev = Properties.Settings.Default.BCMDUTEnable;

            Init();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets neither DUTConnectionMode nor
        /// IsVELLELORDev, so both keep whatever value the base constructor leaves.
        /// </summary>
        public MTKBCMProgrammer(LogManager Logger)
            : base(false)
        {
            Log = Logger;
            Init();
        }

        /// <summary>
        /// The ports are stored before Init runs, because Init copies DUTPort.PortName into
        /// SelectedProgrammer.
        /// </summary>
        public MTKBCMProgrammer(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
            : base(false)
        {
            Log = Logger;
            this.MTKPort = MTKPort;
            this.DUTPort = DUTPort;
            Init();
        }

        /// <summary>
        /// Restores every setting and every per-unit output to its starting value. All three
        /// constructors call it last. ProgParams is replaced by VELLELORDutProperties.Default, so
        /// the instance built by the field initializer is not the one used afterwards.
        /// </summary>
        private void Init()
        {
            ProgParams = VELLELORDutProperties.Default;

            ProgrammerNumber = -1;
            TestParameterCount = 4;         // 0: Global, 1: MinidrvHexFile, 2: HexFile, 3: Verify
            if (DUTPort != null){SelectedProgrammer = DUTPort.PortName;}
            else{SelectedProgrammer = "";}
            GlobalProgrammerSelected = true;
            // While this is true, SetTestParameter accepts indexes 1 to 8 and reports success
            // without storing anything.
            SkipLoadingOtherParams = true;

            this.TotalRowCount = 0;
            this.WritedRowCount = 0;

            // No selected hex file
            SelectedHEXFilePath = "";
            // These values fill the base PSoC programmer's properties. The empty lists and empty
            // port array mean no programmer hardware options are offered for this HCI-based
            // download.
            SelectedAction = PSoCProgrammerAction.Program;
            ValidateAfterProgramming = true;
            PSoCProgrammerError = false;
            PSoCProgrammerInstalled = true;
            ProgrammerSupportedAquireMode = new List<string>();
            ProgrammerSupportedVoltage = new List<string>();
            ProgrammerSupportedConnectors = new List<string>();
            ProgrammerSupportedClocks = new List<string>();
            AvailableProgrammerPorts = new string[0];
            SelectedVoltageSetting = "";
            SelectedAquireMode = "";
            SelectedClock = "";
            ProgrammerVersion = "22";

            GenerateMFID = false;
            ProgrammedMFID = 0;
            ProgrammedSetupIDStr = null;
            ProgrammedTokenID = null;

            GenerateBDA = false;
            KeepOldBDAddr = false;
            ProgrammedBDA = 0;
            // RunTest sets this back to null before each run, so this 6-byte array matters only
            // until the first run.
            ToBeProgrammedBDA = new byte[6];

            GenerateUUIDOOB = false;
            ToBeProgrammedUUIDOOB = null;
            ProgrammedUUIDOOB = null;

            NODLMINIDRIVER = false;
            CHKVER_InEZSerailBootupMsg = 0;
            WarmupDelayMs = 0;
            BootupMsgDelayMs = 0;
            DiscardBootupMsgDelayMs = 0;

            // Reported as the default error code. DownloadAndRunVELLELORAppFromHCIMode replaces it
            // with a different code when the bootup version check fails.
            TmplSFCSErrCode = 0x0000100;
        }


        //============================================================// 
        private void Event_UpdateProgressBar(int value, int max)
        {
            // The same "value/max" text goes to both the status message and the numeric status.
            // For example, row 3 of 120 shows "3/120".
            TestStatusUpdate(MTKTestMessageType.Information, value.ToString() + "/" + max.ToString());
            NumTestStatusUpdate(value.ToString() + "/" + max.ToString());
        }
        //============================================================//

        /// <summary>
        /// This method starts the VELLELOR Programming operation.
        /// </summary>
        /// <returns>Returns whether or not the operation was succesful.</returns>
        public override MTKTestError RunTest()
        {
            // The result starts as NoError and only turns into TestFailed when the download call
            // returns false. An action other than Program or Erase does nothing and ends as PASS.
            MTKTestError error = MTKTestError.NoError;

            InitializeTestResult();

            // Outputs from the previous unit are cleared first, so a failed run never reports the
            // last unit's BD_ADDR, MFi-ID, token or UUID. It also matters for the BD_ADDR pool
            // check below, which relies on ProgrammedBDA staying 0 unless this run succeeded.
            ProgrammedBDA = 0;
            ToBeProgrammedBDA = null;

            ProgrammedMFID = 0;
            ProgrammedTokenID = null;
            ProgrammedSetupIDStr = null;
            ToBeProgrammedUUIDOOB  = null;
            ProgrammedUUIDOOB = null;

            this.WritedRowCount = 0;
            this.TotalRowCount = 0;
            NumTestStatusUpdate("Programing");

            string new_token_id, new_uuid, new_token_b64;

            //=========================================================================================//
            if (SelectedAction == PSoCProgrammerAction.Program)
            {
                // On failure, a token goes back to TokenDatabase only when new_uuid is non-empty.
                // new_uuid is filled only when a token was taken from the database. A token read
                // from the device with KeepOldMFID leaves it as "", so that token is never
                // returned.
                if (!DownloadAndRunVELLELORAppFromHCIMode(SelectedHEXFilePath, out new_token_id, out new_uuid, out new_token_b64))
                {
                    TestStatusUpdate(MTKTestMessageType.Information, "Error!!!");
                    error = MTKTestError.TestFailed;
                    if (new_uuid != null && new_uuid.Length > 0)
                    {
                        TokenDatabase.GetDB().ReturnTokenData(new_token_id, new_uuid, new_token_b64);
                    }
                }

                if (Properties.Settings.Default.ClosePortAfterProgramming && DUTPort.IsOpen)
                {
                    DUTPort.CloseIt();
                }
            }
            //=========================================================================================//
            else if (SelectedAction == PSoCProgrammerAction.Erase)
            {
                // Erase passes a null path, which becomes "". No application file is loaded, so
                // the run is reset, minidriver, chip erase (when EraseAddr is configured), then
                // the launch and app-mode steps. A failure returns any database token the same way
                // as in Program.
                if (!DownloadAndRunVELLELORAppFromHCIMode(null, out new_token_id, out new_uuid, out new_token_b64))
                {
                    TestStatusUpdate(MTKTestMessageType.Information, "Error!!!");
                    error = MTKTestError.TestFailed;
                    if (new_uuid != null && new_uuid.Length > 0)
                    {
                        TokenDatabase.GetDB().ReturnTokenData(new_token_id, new_uuid, new_token_b64);
                    }
                }

                if (Properties.Settings.Default.ClosePortAfterProgramming && DUTPort.IsOpen)
                {
                    DUTPort.CloseIt();
                }
            }
            //=========================================================================================//

            if (GenerateBDA && error != MTKTestError.NoError)
            {
                // Return auto-gen BDA to pool if fails
                if (!KeepOldBDAddr && BDAGenerator.IsValidBDA(ToBeProgrammedBDA) && !BDAGenerator.IsValidBDA(ProgrammedBDA) && BDAGenerator.BDAGen.AutoIncrementBDA)
                {
                    // The address goes back to the pool only when one was generated (not the
                    // unit's own, read back with KeepOldBDAddr), never reached ProgrammedBDA, and
                    // the generator hands out addresses by auto-increment.
                    Log.PrintLog(this, "Return auto-gen BDA to unused pool: " + BDAGenerator.GetTextFromByteArray(ToBeProgrammedBDA), LogDetailLevel.LogEverything);
                    BDAGenerator.BDAGen.ReturnBDA2Pool(ToBeProgrammedBDA);           
                }
            }

            // Both status channels and TestResult carry PASS or FAIL, and TestResultUpdate
            // publishes the record that InitializeTestResult and the download filled in.
            if (error == MTKTestError.NoError)
            {
                TestStatusUpdate(MTKTestMessageType.Success, "PASS");
                TestResult.Result = "PASS";
            }
            else
            {
                TestStatusUpdate(MTKTestMessageType.Failure, "FAIL");
                TestResult.Result = "FAIL";
            }
            TestResultUpdate(TestResult);
            return error;
        }

        /// <summary>
        /// This method returns the requested programmer test parameter as a string.
        /// </summary>
        /// <param name="TestParameterIndex">The index of the programmer test.</param>
        public override string GetTestParameter(int TestParameterIndex)
        {
            // Indexes 0 to 3 match the TestParameterCount of 4 set in Init. An empty file path is
            // reported as the literal string "null". Any other index falls back to the base class.
            switch (TestParameterIndex)
            {
                case (0):
                    return GlobalProgrammerSelected.ToString();
                case (1):
                    if (ProgParams.MinidrvHexFile == "") { return "null"; }
                    else { return ProgParams.MinidrvHexFile; }
                case (2):
                    if (SelectedHEXFilePath == "") { return "null"; }
                    else { return SelectedHEXFilePath; }
                case (3):
                    return ValidateAfterProgramming.ToString();
                default:
                    return base.GetTestParameter(TestParameterIndex);
            }
        }

        /// <summary>
        /// This method returns the name of the requested programmer test parameter.
        /// </summary>
        /// <param name="TestParameterIndex">The index of the programmer test.</param>
        public override string GetTestParameterName(int TestParameterIndex)
        {
            // The names line up index for index with GetTestParameter, and any other index falls
            // back to the base class.
            switch (TestParameterIndex)
            {
                case (0):
                    return "Global";
                case (1):
                    return "Minidriver HEXFile";
                case (2):
                    return "Firmware HEXFile";
                case (3):
                    return "Verify";
                default:
                    return base.GetTestParameterName(TestParameterIndex);
            }
        }

        /// <summary>
        /// This method sets the requested programmer test parameter to the pass string value.
        /// </summary>
        /// <param name="TestParameterIndex">The index of the programmer test.</param>
        /// <param name="ParameterValue">The value of the programmer test.</param>
        public override bool SetTestParameter(int TestParameterIndex, string ParameterValue)
        {
            // An empty value is rejected before the index is looked at, so it cannot clear any
            // setting.
            if (ParameterValue == "") { return false; }

            switch (TestParameterIndex)
            {
                case (0):
                    // The comparison ignores case, so "True" and "TRUE" both select the global
                    // programmer. The false branch leaves SkipLoadingOtherParams unchanged.
                    if (ParameterValue.ToLower() == "true")
                    {
                        GlobalProgrammerSelected = true;
                        SkipLoadingOtherParams = true;
                    }
                    else
                    {
                        GlobalProgrammerSelected = false;
                    }
                    return true;
                case (1):
                case (2):
                case (3):
                case (4):
                case (5):
                case (6):
                case (7):
                case (8):
                    // None of indexes 1 to 8 is stored. The return value only reflects
                    // SkipLoadingOtherParams, so files and the verify flag are not set through
                    // this method.
                    if (SkipLoadingOtherParams)
                    { return true; }
                    else
                    { return false; }
            }

            return false;
        }

        /// <summary>
        /// Measured starts as "N/A", which is exactly 3 characters. The download code tests
        /// Measured.Length &gt; 3 to decide whether to append to it or replace it.
        /// </summary>
        protected override void InitializeTestResult()
        {
            base.InitializeTestResult();
            TestResult.PassCriterion = "N/A";
            TestResult.Measured = "N/A";
        }

        /// <summary>
        /// Send valid command to DUT. Exam the received event.
        /// </summary>
        /// <param name="Command">Valid HCI Command(packet) to be sent to DUT.</param>
        /// <param name="ExpectedEvt">Expected HCI Event(packet) received from DUT.</param>
        /// <param name="CompareEvt">ON: ExpectedEvt is hex byte stream. Compare it to received event.\nOFF: Received event is free format.</param>
        /// <param name="TimeoutMs">Timeout of sending command. In milliseconds.</param>
        /// <returns></returns>
        private bool ExecuteSyncCmd(byte[] Command, byte[] ExpectedEvt, bool CompareEvt = true, int TimeoutMs = 2000)
        {
            // A null or empty command skips the write, so the call only waits for an event. A null
            // or empty expected event skips the wait. With both empty, the method returns true
            // without touching the port.
            if (Command != null && Command.Length > 0)
            {
                if (!HCISupport.WriteHCICmd(DUTPort, Log, this, Command, 20, true))
                {
                    return false;
                }
            }

            if (ExpectedEvt != null && ExpectedEvt.Length > 0)
            {
                byte[] EvtBuf;
                // The loop repeats only after a chip-erase-in-progress event. Each read gets its
                // own TimeoutMs, so a long erase can take well over TimeoutMs in total, as long as
                // a progress event arrives within each window.
                while (true)
                {
                    EvtBuf = HCISupport.ReadAPacketUntilTimeout(DUTPort, Log, this, HCIDefs.HCI_UART_PREFIX_EVENT, TimeoutMs);

                    if (EvtBuf != null && EvtBuf.Length > 0)
                    {
                        // In compare mode the expected bytes must match the received packet
                        // exactly. Any other event, apart from the erase-progress one, ends the
                        // wait with false.
                        if (CompareEvt)
                        {   // If (CompareEvt) {Compare Received Event with Expected Event}
                            // This exits the loop only when MemCmp reports the expected event and
                            // the received event as equal.
                            if (HCISupport.MemCmp(ExpectedEvt, EvtBuf) == 0)
                            {
                                break;
                            }
                            else if (EvtBuf.Length == 4 && HCISupport.MemCmp(EvtBuf, ChipEraseInProgressEvt) == 0)
                            {
                                // The length test comes first, so only a 4-byte packet is ever
                                // compared against the erase-progress table.
                                Log.PrintLog(this, "Chip erase in progress...", LogDetailLevel.LogRelevant);
                            }
                            else
                            {
                                // Only the first 16 bytes of an unexpected event are logged, to
                                // keep long packets out of the log.
                                Log.PrintLog(this, "Got an unwanted event: " + HCISupport.FormatString(EvtBuf, EvtBuf.Length > 16 ? 16 : EvtBuf.Length) + "...", LogDetailLevel.LogRelevant);
                                return false;
                            }
                        }
                        else
                        {   // Else (to check a event comes , irrelevant with the case of event content)
                            // In non-compare mode only the length is checked, and the received
                            // bytes are copied into ExpectedEvt. Callers then read data back out
                            // of that array. For example, a 4-byte RAM read expects an 11-byte
                            // event, and any other size fails.
                            if (EvtBuf.Length == ExpectedEvt.Length)
                            {
                                // Receive and Exam some msgs, successful
                                Buffer.BlockCopy(EvtBuf, 0, ExpectedEvt, 0, EvtBuf.Length);
                                break;
                            }
                            else
                            {
                                Log.PrintLog(this, "Event buffer is not equal expected " + ExpectedEvt.Length.ToString() + " != read " + EvtBuf.Length.ToString(), LogDetailLevel.LogRelevant);
                                return false;
                            }
                        }
                    }
                    else
                    {   // Receive nothing. Command NOT successful
                        // A null or empty read, meaning a timeout, counts as failure.
                        return false;
                    }
                }
            }
            Log.PrintLog(this, "ExecuteSyncCmd Success", LogDetailLevel.LogEverything);
            return true;
        }

        /// <summary>
        /// Send DOWNLOAD_MINIDRIVER command with fixed address and length.
        /// </summary>
        /// <returns></returns>
        private bool SendDownloadMinidriver()
        {
            // A standard HCI UART command packet: type byte 0x01, the two opcode bytes low byte
            // first, and a parameter length of 0. The expected reply is an HCI Command Complete
            // event (0x04, 0x0E) echoing the opcode with status 0. The timeout is only 200 ms, and
            // the caller ignores a failure.
            byte[] Cmd = { 0x01, 0x2E, 0xFC, 0x00 };
            byte[] Evt = { 4, 14, 4, 0x01, 0x2E, 0xFC, 0 };
            return ExecuteSyncCmd(Cmd, Evt, true, 200);
        }

        /// <summary>
        /// Send Launch_Ram(0x4E) command and exam the command event 
        /// to verify the command was sent out and FW received successfully.
        /// </summary>
        /// <param name="address">The memory address of firmware.</param>
        /// <returns></returns>
        private bool SendLaunchRamAddr(uint address)
        {
            // The template bytes 4 to 7 are overwritten with the launch address, low byte first.
            // For example, 0x00123456 is sent as 56 34 12 00. The default 2000 ms timeout applies.
            byte[] Cmd = { 0x01, 0x4E, 0xFC, 0x04, 0x00, 0x00, 0x22, 0x00 };
            byte[] Evt = { 4, 14, 4, 0x01, 0x4E, 0xFC, 0 };

            Cmd[4] = (byte)(address & 0xFF);
            Cmd[5] = (byte)((address >> 8) & 0xFF);
            Cmd[6] = (byte)((address >> 16) & 0xFF);
            Cmd[7] = (byte)((address >> 24) & 0xFF);

            return ExecuteSyncCmd(Cmd, Evt);
        }

        /// <summary>
        /// Send Chip_Erase command and exam the command event 
        /// to verify the command was sent out and FW received successfully.
        /// </summary>
        /// <param name="address">The memory address of firmware.</param>
        /// <returns></returns>
        private bool SendChipErase(uint address, int timeoutMs)
        {
            // The erase address overwrites bytes 4 to 7, low byte first, the same way as in
            // SendLaunchRamAddr. The caller's timeout applies to each event wait, and
            // erase-progress events extend the total wait as described in ExecuteSyncCmd.
            byte[] Cmd = { 0x01, 0xCE, 0xFF, 0x04, 0xEF, 0xEE, 0xBE, 0xFC };
            byte[] Evt = { 4, 14, 4, 0x01, 0xCE, 0xFF, 0 };

            Cmd[4] = (byte)(address & 0xFF);
            Cmd[5] = (byte)((address >> 8) & 0xFF);
            Cmd[6] = (byte)((address >> 16) & 0xFF);
            Cmd[7] = (byte)((address >> 24) & 0xFF);

            // With the ProgWithoutErase setting on, nothing is sent and success is reported, so
            // the rest of the download runs as if the erase had happened.
            if (Properties.Settings.Default.ProgWithoutErase)
            {
                Log.PrintLog(this, "Send ChipErase. Skipped", LogDetailLevel.LogRelevant);
                return true;
            }

            return ExecuteSyncCmd(Cmd, Evt, true, timeoutMs);
        }

        /// <summary>
        /// Bytes 4 and 5 stay zero, and the new rate fills bytes 6 to 9, low byte first. For
        /// example, 3000000 (0x002DC6C0) becomes C0 C6 2D 00. The host port is reopened at the new
        /// rate only after the device acknowledges at the old rate.
        /// </summary>
        private bool SendUpdateBaudRate(int newBaudRate)
        {
            byte[] Cmd = { 0x01, 0x18, 0xFC, 0x06, 0x00, 0x00, 0xAA, 0xAA, 0xAA, 0xAA };
            byte[] Evt = { 4, 14, 4, 0x01, 0x18, 0xFC, 0 };

            Cmd[6] = (byte)(newBaudRate & 0xFF);
            Cmd[7] = (byte)((newBaudRate >> 8) & 0xFF);
            Cmd[8] = (byte)((newBaudRate >> 16) & 0xFF);
            Cmd[9] = (byte)((newBaudRate >> 24) & 0xFF);

            if (ExecuteSyncCmd(Cmd, Evt))
            {
                DUTPort.CloseIt();
                DUTPort.BaudRate = newBaudRate;
                DUTPort.OpenIt();
                return DUTPort.IsOpen;
            }
            else
            {
                // On failure the port is closed and reopened at its unchanged rate and false is
                // returned. The caller only logs this and continues at the current rate.
                DUTPort.CloseIt();
                DUTPort.OpenIt();
                return false;
            }
        }


        /// <summary>
        /// The length byte is len + 1 (42 for 41 data bytes) because a 0x08 sub-command byte comes
        /// before the data. The whole packet is 5 + 41 = 46 bytes. The reply must equal the fixed
        /// 20-byte event below exactly.
        /// </summary>
        private bool SendWriteOTP(byte[] data, int offset, int len, bool readAndCompare)
        {
            byte[] Cmd;
            byte[] Evt = { 4, 14, 17, 0x01, 0xF3, 0xFC, 0x00,
                           0x08, 0x31, 0x01, 0xF3, 0xFC, 0x00, 0x09,
                           0, 0, 0, 0x05, 0x00, 0x00
                         };

            if (len != OTP_DATA_LEN)
            {
                Log.PrintLog(this, "OTP data size should be 0x29 (41), but size = " + len.ToString(), LogDetailLevel.LogRelevant);
                return false;
            }

            Cmd = new byte[5 + len];
            Cmd[0] = 0x01;
            Cmd[1] = 0xF3;
            Cmd[2] = 0xFC;
            Cmd[3] = (byte)(len + 1);
            Cmd[4] = 0x08;

            Buffer.BlockCopy(data, offset, Cmd, 5, len);

            if (ExecuteSyncCmd(Cmd, Evt))
            {
                Log.PrintLog(this, "Write OTP data successfully had written " + len.ToString() + " bytes.", LogDetailLevel.LogEverything);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The read command carries sub-command 0x09 and no data. The reply is built as 11 header
        /// bytes plus len, with Evt[2] = len + 8 counting everything after the first three bytes
        /// (49 for 41). With compare set, the OTP contents must equal data. Without it, only the
        /// reply length is checked and the read bytes are copied into data at offset.
        /// </summary>
        private bool SendReadAndVerifyOTP(byte[] data, int offset, int len, bool compare)
        {
            byte[] Cmd = { 0x01, 0xF3, 0xFC, 0x01, 0x09 };
            byte[] Evt;

            if (len != OTP_DATA_LEN)
            {
                Log.PrintLog(this, "OTP data size should be 0x29 (41), but size = " + len.ToString(), LogDetailLevel.LogRelevant);
                return false;
            }

            Evt = new byte[11 + len];

            Evt[0] = 4;
            Evt[1] = 14;
            Evt[2] = (byte)(len + 8);
            Evt[3] = 1;
            Evt[4] = 0xF3;
            Evt[5] = 0xFC;
            Evt[6] = 0;
            Evt[7] = 9;
            Evt[8] = 0;
            Evt[9] = 0;
            Evt[10] = 0;

            Buffer.BlockCopy(data, offset, Evt, 11, len);

            if (ExecuteSyncCmd(Cmd, Evt, compare))
            {
                if (compare)
                {
                    Log.PrintLog(this, "Read OTP successfully had verified " + len.ToString() + " bytes.", LogDetailLevel.LogEverything);
                }
                else
                {
                    Log.PrintLog(this, "Read OTP successfully had read " + len.ToString() + " bytes.", LogDetailLevel.LogEverything);
                    Buffer.BlockCopy(Evt, 11, data, offset, len);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Send Write_RAM command and exam the command event 
        /// to verify the command was sent out and FW received successfully.
        /// </summary>
        /// <param name="address">The memory address of firmware.</param>
        /// <param name="data">Firmware content.</param>
        /// <param name="offset">The offset within firmware.</param>
        /// <param name="len">The length to send in bytes.</param>
        /// <param name="readAndCompare">Send Read_RAM and compare the result.</param>
        /// <returns></returns>
        private bool SendWriteRam(uint address, byte[] data, int offset, int len, bool readAndCompare)
        {
            // With readAndCompare set, this method writes nothing. It reads the range back and
            // compares it, trying up to twice and flushing stale input before the retry. This is
            // how the VERIFY_DATA pass of DownloadHexFile checks memory by walking the same file a
            // second time.
            if (readAndCompare)
            {
                for (int retry = 0; retry < 2; retry++)
                {
                    if ((retry > 0))
                    {
                        Log.PrintLog(this, "Retry read and verify...", LogDetailLevel.LogRelevant);
                        DUTPort.DiscardInBuffer();
                    }
                    if (SendReadAndVerifyRam(address, data, offset, len, true)) 
                    {
                        if (retry > 0) { DUTPort.DiscardInBuffer(); }
                        return true; 
                    }
                }
                return false;
            }

            byte[] Cmd;
            byte[] Evt = { 4, 14, 4, 0x01, 0x4C, 0xFC, 0 };     // {4, 14, 4, 1, 76, 252, 0};

            // 251 is the largest payload because the one-byte length field holds 4 address bytes
            // plus data, and 4 + 251 = 255. For example, len 240 gives Cmd[3] = 244 and a 248-byte
            // packet.
            if (len > 251)
            {
                Log.PrintLog(this, "WRITE_RAM command size error. size = " + len.ToString(), LogDetailLevel.LogRelevant);
                return false;
            }

            Cmd = new byte[len + 8];
            Cmd[0] = 0x01;
            Cmd[1] = 0x4C;
            Cmd[2] = 0xFC;
            Cmd[3] = (byte)(4 + len);
            Cmd[4] = (byte)(address & 0xFF);
            Cmd[5] = (byte)((address >> 8) & 0xFF);
            Cmd[6] = (byte)((address >> 16) & 0xFF);
            Cmd[7] = (byte)((address >> 24) & 0xFF);

            Buffer.BlockCopy(data, offset, Cmd, 8, len);

            // A write that does not continue the open section closes it: the finished section is
            // logged, and a new one starts here. AddrNext advances only after the device
            // acknowledges, so a failed write leaves the section end unchanged.
            if (AddrNext != address)
            {
                if (AddrStart != 0xCCCCCCCC && AddrNext != 0xCCCCCCCC)
                {
                    PrintDownloadSectionInfo(SectionID, AddrStart, AddrNext);
                    SectionID++;
                }
                AddrStart = address;
                AddrNext = address;
            }

            if (ExecuteSyncCmd(Cmd, Evt))
            {
                AddrNext += (uint)len;
                Log.PrintLog(this, "Download hex successfully had written " + len.ToString() + " bytes to address " + address.ToString("X08"), LogDetailLevel.LogEverything);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Send Read_RAM command and exam the command event 
        /// to verify the command was sent out and FW received successfully.
        /// </summary>
        /// <param name="address">The memory address of firmware.</param>
        /// <param name="data">Firmware content.</param>
        /// <param name="offset">The offset within firmware.</param>
        /// <param name="len">The length to send in bytes.</param>
        /// <param name="compare">Whether or not readback data is expected.</param>
        /// <returns></returns>
        private bool SendReadAndVerifyRam(uint address, byte[] data, int offset, int len, bool compare)
        {
            // The read length travels in the single byte Cmd[8], so at most 255 bytes can be read,
            // and the address fills bytes 4 to 7, low byte first.
            byte[] Cmd = { 0x01, 0x4D, 0xFC, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] Evt;

            if (len > 255)
            {
                Log.PrintLog(this, "READ_RAM command size error." + len.ToString(), LogDetailLevel.LogEverything);
                return false;
            }

            Cmd[4] = (byte)(address & 0xFF);
            Cmd[5] = (byte)((address >> 8) & 0xFF);
            Cmd[6] = (byte)((address >> 16) & 0xFF);
            Cmd[7] = (byte)((address >> 24) & 0xFF);
            Cmd[8] = (byte)len;

            // The reply is 7 header bytes plus len, and Evt[2] counts everything after the first
            // three. Example: len 16 gives a 23-byte reply with Evt[2] = 20. Length 0 is valid and
            // is used as a probe in BringVELLELORToAppModeFromHCIMode.
            Evt = new byte[len + 7];
            Evt[0] = 4;
            Evt[1] = 14;
            Evt[2] = (byte)(len + 4);
            Evt[3] = 1;
            Evt[4] = 0x4D;
            Evt[5] = 0xFC;
            Evt[6] = 0;

            // In compare mode, the expected data is placed after the header so the whole reply
            // must match. In read mode these bytes are overwritten by ExecuteSyncCmd and copied
            // back into data.
            Buffer.BlockCopy(data, offset, Evt, 7, len);

            if (ExecuteSyncCmd(Cmd, Evt, compare))
            {
                if (compare)
                {
                    Log.PrintLog(this, "Download hex successfully had verified " + len.ToString() + " bytes to address " + address.ToString("X08"), LogDetailLevel.LogEverything);
                }
                else
                {
                    Log.PrintLog(this, len.ToString() + " bytes were read from address " + address.ToString("X08"), LogDetailLevel.LogEverything);
                    Buffer.BlockCopy(Evt, 7, data, offset, len);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the device to check a CRC over Size bytes starting at StartAddr, both packed low
        /// byte first. The expected reply carries BlockCrc.Crc in bytes 7 to 10, low byte first, so
        /// success means the reply matched the locally computed value exactly. For example, CRC
        /// 0x1A2B3C4D is expected as 4D 3C 2B 1A.
        /// </summary>
        private bool SendVerifyCRC(BLOCK_CRC BlockCrc)
        {
            Log.PrintLog(this, "VerifyCRC  checking " + BlockCrc.Size.ToString() + " bytes starting at 0x" + BlockCrc.StartAddr.ToString("X08") + "     Expecting CRC value 0x" + BlockCrc.Crc.ToString("X08"), LogDetailLevel.LogEverything);

            byte[] Cmd = { 0x01, 0xCC, 0xFC, 0x08, 0, 0, 0, 0, 0, 0, 0, 0 };
            byte[] Evt = { 0x04, 0x0E, 0x08, 0x01, 0xCC, 0xFC, 0, 0x00, 0, 0, 0 };

            Cmd[4] = (byte)(BlockCrc.StartAddr & 0xFF);
            Cmd[5] = (byte)((BlockCrc.StartAddr >> 8) & 0xFF);
            Cmd[6] = (byte)((BlockCrc.StartAddr >> 16) & 0xFF);
            Cmd[7] = (byte)((BlockCrc.StartAddr >> 24) & 0xFF);
            Cmd[8] = (byte)((BlockCrc.Size) & 0xFF);
            Cmd[9] = (byte)((BlockCrc.Size >> 8) & 0xFF);
            Cmd[10] = (byte)((BlockCrc.Size >> 16) & 0xFF);
            Cmd[11] = (byte)((BlockCrc.Size >> 24) & 0xFF);

            Evt[7] = (byte)((BlockCrc.Crc) & 0xFF);
            Evt[8] = (byte)((BlockCrc.Crc >> 8) & 0xFF);
            Evt[9] = (byte)((BlockCrc.Crc >> 16) & 0xFF);
            Evt[10] = (byte)((BlockCrc.Crc >> 24) & 0xFF); 
            
            if (ExecuteSyncCmd(Cmd, Evt))
            {
                Log.PrintLog(this, "Verify CRC data successfully.", LogDetailLevel.LogEverything);
                return true;
            }
            else
            {
                UInt32 returnedCrc = (UInt32)((Evt[10] << 24) + (Evt[9] << 16) + (Evt[8] << 8) + Evt[7]);
                Log.PrintLog(this, "Failed to verify CRC data. FW return " + returnedCrc.ToString("X08"), LogDetailLevel.LogRelevant);
                return false;
            }
        }

        /// <summary>
        /// Write data in a sequential way. Each time (a time at Stage=1) it writes less or equal than "maxWriteSize" bytes.
        /// </summary>
        /// <param name="maxWriteSize"></param>
        /// <param name="stage">0: Start Stage. Set write address to a defined one.\n1: Continue writing sequentially.\n2: End Stage. Write all remain data.</param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool WriteFwBinary(byte maxWriteSize, int stage, uint address, byte[] data, VELLELORFwVerifyMethod verify)
        {
            // Stage 1 calls append rows into BufferedData and send every full maxWriteSize chunk.
            // A row whose address does not continue the buffered bytes first flushes them. Stage 2
            // writes whatever is left. Between calls fewer than maxWriteSize bytes stay buffered,
            // so NextAddr, BufferedSize and BlockCrc must persist across calls within one pass.
            int offset;
            int len = data.Length;
            
            // DownloadHexFile calls stage 0 with address 0 and empty data, which only resets the
            // buffer and the CRC block. Because 0 equals NextAddr + BufferedSize, the flush branch
            // below does not run.
            if (stage == 0)
            {
                NextAddr = address;
                BufferedSize = 0;
                if (verify == VELLELORFwVerifyMethod.VERIFY_CRC)
                {
                    BlockCrc.Reset(address);
                }
            }

            // Rejects a chunk size above the 251-byte Write_RAM limit and any append that would
            // overflow the 502-byte buffer. Since at most 250 bytes stay buffered between calls,
            // any payload up to 252 bytes fits.
            if ((maxWriteSize > 251) || ((len + BufferedSize) > BufferedData.Length))
            {
                Log.PrintLog(this, "Buffered size is small. datasize = " + len.ToString(), LogDetailLevel.LogRelevant);
                return false;
            }

            // A gap or jump in addresses flushes the buffered bytes at their own address, then
            // restarts the buffer at the new address. In CRC mode the flushed bytes are folded in
            // and the whole contiguous block is checked, so each CRC covers one contiguous region
            // only.
            if (address != NextAddr + BufferedSize)
            {
                if ((BufferedSize > 0) && (!SendWriteRam(NextAddr, BufferedData, 0, BufferedSize, (verify == VELLELORFwVerifyMethod.VERIFY_DATA))))
                {
                    return false;
                }

                //Calculate HW-CRC on the fly
                if (verify == VELLELORFwVerifyMethod.VERIFY_CRC)
                {
                    // StartAddr is set only when the block is still empty, so a block opened by
                    // Reset at one address but first filled elsewhere still starts at the first
                    // byte actually written.
                    if (BlockCrc.Size == 0) { BlockCrc.StartAddr = NextAddr; }
                    BlockCrc.Crc = BlockCrc.Crc32Util.CalcCrc32(BlockCrc.Crc, BufferedData, 0, BufferedSize);
                    BlockCrc.Size += (uint)BufferedSize;
                    if ((BlockCrc.Size > 0) && (!SendVerifyCRC(BlockCrc)))
                    {
                        return false;
                    }
                    BlockCrc.Reset(address);
                }

                NextAddr = address;
                BufferedSize = 0;
            }

            // The new payload lands directly after any leftover bytes, which the previous call
            // moved to index 0.
            Buffer.BlockCopy(data, 0, BufferedData, BufferedSize, len);
            BufferedSize += len;

            offset = 0;
            // Sends full chunks from the front of the buffer. For example, with maxWriteSize 240,
            // 100 buffered bytes plus a 200-byte row give 300: one 240-byte write at NextAddr,
            // then NextAddr grows by 240 and 60 bytes remain at offset 240.
            while (BufferedSize >= maxWriteSize)
            {
                if ((maxWriteSize > 0) && (!SendWriteRam(NextAddr, BufferedData, offset, maxWriteSize, (verify == VELLELORFwVerifyMethod.VERIFY_DATA))))
                {
                    return false;
                }

                //Calculate HW-CRC on the fly
                if (verify == VELLELORFwVerifyMethod.VERIFY_CRC)
                {
                    // Each chunk is added to the running CRC only after the write succeeds. It is
                    // not checked here; the check waits for the region to end at a flush or at
                    // stage 2.
                    if (BlockCrc.Size == 0) { BlockCrc.StartAddr = NextAddr; }
                    BlockCrc.Crc = BlockCrc.Crc32Util.CalcCrc32(BlockCrc.Crc, BufferedData, offset, maxWriteSize);
                    BlockCrc.Size += maxWriteSize;
                }

                NextAddr += maxWriteSize;
                BufferedSize -= maxWriteSize;
                offset += maxWriteSize;
            }

            // At stage 2, DownloadHexFile passes address 0. Unless NextAddr + BufferedSize happens
            // to be 0, the discontinuity branch above has already written and CRC-checked the
            // remainder, so this block then finds nothing left and skips the check.
            if (stage == 2)
            {
                if ((BufferedSize > 0) && (!SendWriteRam(NextAddr, BufferedData, offset, BufferedSize, (verify == VELLELORFwVerifyMethod.VERIFY_DATA))))
                {
                    return false;
                }

                //Calculate HW-CRC on the fly
                if (verify == VELLELORFwVerifyMethod.VERIFY_CRC)
                {
                    if (BlockCrc.Size == 0) { BlockCrc.StartAddr = NextAddr; }
                    BlockCrc.Crc = BlockCrc.Crc32Util.CalcCrc32(BlockCrc.Crc, BufferedData, offset, BufferedSize);
                    BlockCrc.Size += (uint)BufferedSize;
                    if ((BlockCrc.Size > 0) && (!SendVerifyCRC(BlockCrc)))
                    {
                        return false;
                    }
                    // The next CRC block is opened just past the last byte written.
                    BlockCrc.Reset(NextAddr + (uint)BufferedSize);
                }

                NextAddr += (uint)BufferedSize;
                BufferedSize = 0;
                offset += BufferedSize;
            }

            // Moves the unsent tail to the start of the buffer, so the next call appends after it
            // and the next write starts at index 0. For example, the 60 bytes left at offset 240
            // move to index 0.
            if ((offset > 0) && (BufferedSize > 0))
            {
                Buffer.BlockCopy(BufferedData, offset, BufferedData, 0, BufferedSize); ;
            }

            return true;
        }

        /// <summary>
        /// Reads 4 bytes, or 8 when the setup ID is wanted, using a length-only read. The ID is
        /// taken low byte first from bytes 0 to 3, so 4E 61 BC 00 gives 12345678. Values above
        /// 99999998, and values MFIDGen rejects, count as failure with id 0. setupID stays a zeroed
        /// 4-byte array unless it is read.
        /// </summary>
        private bool ReadMFIIDFromNVRam(uint addr, out int id, bool readSetupID, out byte[] setupID)
        {
            byte[] data = new byte[8];
            setupID = new byte[4];
            id = 0;

            if (SendReadAndVerifyRam(addr, data, 0, readSetupID ? 8 : 4, false))
            {
                if (readSetupID)
                {
                    Buffer.BlockCopy(data, 4, setupID, 0, 4);
                }

                uint mfid = (uint)((data[3] << 24) + (data[2] << 16) + (data[1] << 8) + data[0]);
                if ((mfid <= 99999998) && (MFIDGen.IsValidMFID((int)mfid)))
                {
                    id = (int)mfid;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The BD_ADDR location is the sum of three ProgParams values and is read only when the
        /// segment address is not the 0xCCCCCCCC marker. A valid address is returned byte-reversed,
        /// so stored 11 22 33 44 55 66 comes back as 66 55 44 33 22 11. Every failure path returns
        /// a zeroed 6-byte array and false.
        /// </summary>
        private bool ReadBDAddrFromNVRam(out byte[] BDAddr)
        {
            byte[] storedBDAddr;
            if (ProgParams.DLConfigSSSegmentAddr != 0xCCCCCCCC)
            {
                storedBDAddr = new byte[6];
                if (SendReadAndVerifyRam(ProgParams.DLConfigSSSegmentAddr + ProgParams.DLConfigSSLocation + ProgParams.BDAddrOffsetInSS, storedBDAddr, 0, 6, false))
                {
                    if (BDAGenerator.IsValidBDA(storedBDAddr))
                    {
                        BDAddr = new byte[] { storedBDAddr[5], storedBDAddr[4], storedBDAddr[3], storedBDAddr[2], storedBDAddr[1], storedBDAddr[0] };
                        return true;
                    }
                    else
                    {
                        Log.PrintLog(this, "Invalid BD_ADDR: " + BDAGenerator.GetTextFromByteArray(storedBDAddr), LogDetailLevel.LogRelevant);          
                    }
                }
                else
                {
                    Log.PrintLog(this, "Read BD_ADDR from NVRam fail.", LogDetailLevel.LogRelevant);    
                }
            }
            else
            {
                Log.PrintLog(this, "BD_ADDR program address is not configured.", LogDetailLevel.LogRelevant);           
            }

            BDAddr = new byte[6];
            return false;
        }

        /// <summary>
        /// The length is the end address minus the start address, printed in hex and decimal. For
        /// example, 0x00200000 to 0x00200100 logs len 0x0100(256).
        /// </summary>
        private void PrintDownloadSectionInfo(int SectionID, uint AddrStart, uint AddrEnd)
        {
            uint len = AddrEnd - AddrStart;
            Log.PrintLog(this, string.Format("{5} Section[{4}] [0x{0} - 0x{1}] len 0x{2}({3}) bytes", AddrStart.ToString("X08"), AddrEnd.ToString("X08"), len.ToString("X04"), len.ToString(), SectionID, DownloadDesc), LogDetailLevel.LogEverything);
        }

        /// <summary>
        /// Each HCD row is already a complete HCI command packet and is sent unchanged. appLaunched
        /// reports whether a launch row from the file was sent. A failing row stops the download at
        /// once, so later rows are never sent.
        /// </summary>
        private bool DownloadHcdFile(WICEDHCDFile hcdFile, out bool appLaunched)
        {
            byte[] hcdRow;
            byte[] evt;
            bool isCmdLaunchApp;
            uint addr;
            uint len;

            AddrStart = 0xCCCCCCCC;
            AddrNext = 0xCCCCCCCC;
            SectionID = 0;
            DownloadDesc = "Downloaded_HCD";
            appLaunched = false;
            for (int rowIndex = 0; rowIndex < hcdFile.GetRowCount(); rowIndex++)
            {
                hcdRow = hcdFile.GetRow(rowIndex);
                // The expected Command Complete event echoes only the row's low opcode byte, with
                // 0xFC always used as the high byte.
                evt = new byte[] { 4, 14, 4, 0x01, hcdRow[1], 0xFC, 0 };
                isCmdLaunchApp = (hcdRow[1] == WICEDHCDFile.HCD_LAUNCH_COMMAND);
                // Rows carry the address in bytes 4 to 7, low byte first, and the data length is
                // the parameter length minus those 4 bytes. For example, hcdRow[3] = 0xF4 (244)
                // means 240 data bytes. A launch row has 4 parameter bytes, so its len is 0 and it
                // does not move AddrNext.
                addr = (uint)((hcdRow[7] << 24) + (hcdRow[6] << 16) + (hcdRow[5] << 8) + hcdRow[4]);
                len = (uint)(hcdRow[3] - 4);
                Event_UpdateProgressBar(rowIndex + 1, hcdFile.GetRowCount());
                // When a reset address is configured, the file's own launch row is dropped.
                // DownloadAndRunVELLELORAppFromHCIMode launches at ProgParams.ResetAddr after all
                // files are written.
                if (isCmdLaunchApp && ProgParams.ResetAddr != 0xCCCCCCCC)
                {   // Quick processing for Launch_RAM command in HCD file. Replace it with a predefined address.
                    Log.PrintLog(this, "LAUNCH_RAM command in hcd file will be replaced by a pre-defined one for this chipset.", LogDetailLevel.LogEverything);
                    continue;
                }

                if (AddrNext != addr)
                {
                    if (AddrStart != 0xCCCCCCCC && AddrNext != 0xCCCCCCCC)
                    {
                        PrintDownloadSectionInfo(SectionID, AddrStart, AddrNext);
                        SectionID++;
                    }
                    AddrStart = addr;
                    AddrNext = addr;
                }

                Event_UpdateProgressBar(rowIndex + 1, hcdFile.GetRowCount());
                if (ExecuteSyncCmd(hcdRow, evt))
                {
                    if (isCmdLaunchApp)
                    {
                        appLaunched = true;
                        Log.PrintLog(this, "Download HCD row successfully. Launch " + addr.ToString("X08"), LogDetailLevel.LogEverything);
                    }
                    else
                    {
                        Log.PrintLog(this, "Download HCD row successfully. Write " + len.ToString() + " bytes to address " + addr.ToString("X08"), LogDetailLevel.LogEverything);
                    }
                    AddrNext += len;
                }
                else
                {
                    if (isCmdLaunchApp)
                    {
                        appLaunched = true;
                        Log.PrintLog(this, "Download HCD row failed. Launch " + addr.ToString("X08"), LogDetailLevel.LogEverything);
                    }
                    else
                    {
                        Log.PrintLog(this, "Download HCD row failed. Write " + len.ToString() + " bytes to address " + addr.ToString("X08"), LogDetailLevel.LogEverything);
                    }
                    return false;
                }
            }

            // The last open section is only logged after the loop, because nothing later in the
            // file closes it.
            PrintDownloadSectionInfo(SectionID, AddrStart, AddrNext);
            SectionID++;

            return true;
        }

        /// <summary>
        /// Writes one Intel-HEX-style file through WriteFwBinary. The file's address records set
        /// the base for the data rows that follow. With verify set to VERIFY_DATA nothing is
        /// written; SendWriteRam reads each range back and compares it instead.
        /// </summary>
        private bool DownloadHexFile(byte maxWriteSize, WICEDHexFile hexFile, VELLELORFwVerifyMethod verify)
        {
            uint SegmentAddr = 0;
            uint addr = 0;
            int terminationRowIndex = 0;

            //Clear internal buffer
            WriteFwBinary(maxWriteSize, 0, 0, new byte[0], verify);

            AddrStart = 0xCCCCCCCC;
            AddrNext = 0xCCCCCCCC;
            SectionID = 0;
            DownloadDesc = "Downloaded_HEX";
            //Write HEX to SRAM one by one
            int cnt = hexFile.GetRowCount();
            int rowIndex;
            for (rowIndex = 0; rowIndex < cnt; rowIndex++)
            {
                WICED_HEX_ROW hexRow = hexFile.GetRow(rowIndex);
                if (hexRow == null)
                {
                    Log.PrintLog(this, "Failed to get hex row " + rowIndex.ToString(), LogDetailLevel.LogRelevant);
                    return false;
                }

                switch (hexRow.RowType)
                {
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_SEGMENT_ADDR):
                        // Extended segment records give a base shifted left by 4, built here from
                        // two big-endian payload bytes. For example, payload 12 34 gives
                        // 0x00012340.
                        SegmentAddr = (uint)((hexRow.Payload[0] << 12) + (hexRow.Payload[1] << 4));
                        Log.PrintLog(this, "Extended Segment Address(2) -> Set Segment Addr to :" + SegmentAddr.ToString("X08"), LogDetailLevel.LogEverything);
                        break;
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_START_SEGMENT_ADDR):
                        SegmentAddr = (uint)((hexRow.Payload[0] << 12) + (hexRow.Payload[1] << 4) + (hexRow.Payload[2] << 8) + hexRow.Payload[3]);
                        Log.PrintLog(this, "Start Segment Address(3) -> Set Segment Addr to :" + SegmentAddr.ToString("X08"), LogDetailLevel.LogEverything);
                        break;
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_LINEAR_ADDR):
                        // Extended linear records give the upper 16 address bits. For example,
                        // payload 00 20 gives 0x00200000, which is added to each following data
                        // row's 16-bit address.
                        SegmentAddr = (uint)((hexRow.Payload[0] << 24) + (hexRow.Payload[1] << 16));
                        Log.PrintLog(this, "Extended Linear Address(4) -> Set Segment Addr to :" + SegmentAddr.ToString("X08"), LogDetailLevel.LogEverything);
                        break;
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_START_LINEAR_ADDR):
                        SegmentAddr = (uint)((hexRow.Payload[0] << 24) + (hexRow.Payload[1] << 16) + (hexRow.Payload[2] << 8) + hexRow.Payload[3]);
                        Log.PrintLog(this, "Start Linear Address(5) -> Set Segment Addr to :" + SegmentAddr.ToString("X08"), LogDetailLevel.LogEverything);
                        break;
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_DATA):
                        // The absolute address is the row offset plus the current base. For
                        // example, offset 0x0100 under 0x00200000 is written at 0x00200100.
                        addr = hexRow.Address + SegmentAddr;
                        if (!WriteFwBinary(maxWriteSize, 1, addr, hexRow.Payload, verify))
                        {
                            Log.PrintLog(this, "WRITE_RAM Failed at " + hexRow.ToDbgString(), LogDetailLevel.LogRelevant);
                            return false;
                        }

                        // This check runs after each data row has already been buffered, so a file
                        // without a launch address fails at its first data row.
                        if (hexFile.LaunchAddress == WICEDHexFile.INVALID_LAUNCH_ADDRESS)
                        {
                            Log.PrintLog(this, hexFile.fileName + " LaunchAddress is not generated addr " + addr.ToString("X08"), LogDetailLevel.LogRelevant);
                            return false;                            
                        }
                        break;
                    case (WICED_HEX_ROW.WHEX_ROW_TYPE_END):
                        // The index of the end record is kept to confirm after the loop that it is
                        // the last row.
                        terminationRowIndex = rowIndex;
                        break;
                    default:
                        Log.PrintLog(this, "Unknown row type at Row: " + rowIndex.ToString() + " type " + hexRow.RowType.ToString(), LogDetailLevel.LogRelevant);
                        break;
                }

                // WritedRowCount runs across the minidriver, application, static-data and readback
                // passes. That matches TotalRowCount as summed in DownloadAndRunVELLELORAppFromHCIMode.
                WritedRowCount++;
                Event_UpdateProgressBar(WritedRowCount, TotalRowCount);
            }

            // The final flush runs before the end-record check, so buffered data is written even
            // when that check then fails the download.
            if (!WriteFwBinary(maxWriteSize, 2, 0, new byte[0], verify))
            {
                Log.PrintLog(this, "WRITE_RAM Failed on flushing the last row.", LogDetailLevel.LogRelevant);
                return false;
            }

            // The end record must be the file's last row. For example, 50 rows with the end record
            // at index 49 pass. A file with no end record leaves the index at 0 and passes only if
            // it has a single row.
            if (terminationRowIndex + 1 != cnt)
            {
                Log.PrintLog(this, "Unknown row type at Row: " + rowIndex.ToString() + terminationRowIndex.ToString() + "/" + cnt.ToString(), LogDetailLevel.LogRelevant);
                return false;
            }

            PrintDownloadSectionInfo(SectionID, AddrStart, AddrNext);
            SectionID++;

            Log.PrintLog(this, "Write hex file data Successfully", LogDetailLevel.LogEverything);
            return true;
        }

        /// <summary>
        /// Moves the device from HCI mode to its application by the configured ModeSwitchMethod.
        /// Returns false only for an unknown method, or when the probe loop for the VELLELOR20719
        /// chip model never gets a reply.
        /// </summary>
        private bool BringVELLELORToAppModeFromHCIMode()
        {
            bool appReady = false;
            int timeoutCounter = 0;

            switch (ProgParams.ModeSwitchMethod)
            {
                case (VELLELORModeSwitchMethod.VELLELORHelper):
                    // The fourth argument is 0 or 3 depending on
                    // IsTheLastTestCaseThatNeedRunInAppMode, and WarmupDelayMs is passed through
                    // to the helper.
                    MTKBCMHelper.ResetDutToApp(DUTPort, Log, this, IsTheLastTestCaseThatNeedRunInAppMode ? 0 : 3, WarmupDelayMs);
                    break;
                case (VELLELORModeSwitchMethod.UartCTS):
                    // This path closes the port, waits a fixed 8 seconds and reopens it, without
                    // sending any command.
                    DUTPort.CloseIt();
                    Thread.Sleep(8000);
                    DUTPort.OpenIt();
                    break;
                case (VELLELORModeSwitchMethod.Manual):
                    // This branch tests the chip model of VELLELORDutProperties.Default, not
                    // ProgParams, even though Init assigns ProgParams from that Default.
                    if (VELLELORDutProperties.Default.ChipModel == VELLELORChipModel.VELLELOR20719)
                    {
                        if (DUTPort.FlowControl == true)
                        {
                            DUTPort.CloseIt();
                            Thread.Sleep(8000);
                            DUTPort.OpenIt();
                            break;
                        }

                        // Check if App is actually ready before you issue the final LaunchRam command
                        while (timeoutCounter++ < 10)
                        {
                            // The probe is a zero-length RAM read at address 0 checked by length
                            // only, so any 7-byte reply counts. It is tried up to 10 times, 1
                            // second apart.
                            if (SendReadAndVerifyRam(0, new byte[0], 0, 0, false))
                            {
                                Log.PrintLog(this, "READ_RAM succ", LogDetailLevel.LogEverything);
                                appReady = true;
                                break;
                            }
                            Thread.Sleep(1000);
                        }

                        if (!appReady)
                        {
                            Log.PrintLog(this, "Timeout! Failed to enter app mode", LogDetailLevel.LogRelevant);
                            return false;
                        }

                        // The counter is incremented before each try, so success on the first try
                        // leaves it at 1, and success on the third try or later (more than 2) adds
                        // a further 5-second wait.
                        if (timeoutCounter > 2)
                        {
                            Log.PrintLog(this, "Waiting for application running.", LogDetailLevel.LogEverything);
                            Thread.Sleep(5000);
                        }
                    }
                    else
                    {
                        Log.PrintLog(this, "Launch Application command was sent, please check after a while...", LogDetailLevel.LogEverything);
                        // For other chip models nothing is probed; the method waits
                        // AppLaunchTimeOverride milliseconds when that is positive, otherwise 500
                        // ms, and returns true.
                        Thread.Sleep(Properties.Settings.Default.AppLaunchTimeOverride > 0 ? Properties.Settings.Default.AppLaunchTimeOverride : 500);
                        return true;
                    }
                    break;
                default:
                    Log.PrintLog(this, "Unknown swith method! Failed to enter app mode", LogDetailLevel.LogRelevant);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Waits WaitTimeMS, then makes a single read of up to 256 bytes and compares the version
        /// in the bootup message with Version. A read that throws, a message of 24 bytes or fewer,
        /// a text message and an unknown first byte all return false.
        /// </summary>
        private bool ReadAndCheckFirmwareVersion(MTKSerialPort SPort, uint Version, int WaitTimeMS)
        {
            byte[] evt = new byte[256];

            // Wait for bootup msg
            Thread.Sleep(WaitTimeMS);

            int LenRead = 0;
            try
            {
                LenRead = SPort.Read(evt, 0, evt.Length);
                Log.PrintLog(this, "Bootup msg: " + HCISupport.FormatString(evt, LenRead), LogDetailLevel.LogEverything);
            }
            catch
            {
                Log.PrintLog(this, "EZ-Serial version check fail. No bootup msg.", LogDetailLevel.LogRelevant);
                return false;
            }

            // Only messages longer than 24 bytes are examined. With first byte 0x80 the version is
            // bytes 4 to 7, low byte first; for example, 03 00 02 01 gives 0x01020003.
            if (LenRead > 24)
            {
                uint DUTVer = 0xFFFFFFFF;

                if (evt[0] == 0x80)
                {
                    DUTVer = (uint)((evt[7] << 24) + (evt[6] << 16) + (evt[5] << 8) + evt[4]);
                    if (Version != DUTVer)
                    {
                        Log.PrintLog(this, string.Format("EZ-Serial version check fail: {0} != {1}.", DUTVer.ToString("X08"), Version.ToString("X08")), LogDetailLevel.LogRelevant);
                    }
                    return (Version == DUTVer);
                }
                else if (evt[0] == 0x40)
                {
                    // If text event bootup message with version \"!SW-X.XXXX APP-START r049967[20100414]\" 
                    Log.PrintLog(this, "EZ-Serial Text bootup message is not supported!", LogDetailLevel.LogRelevant);
                    return false;
                }
            }
            Log.PrintLog(this, "Unknown bootup message!", LogDetailLevel.LogRelevant);
            return false;
        }



        /// <summary>
        /// Runs one full programming cycle and returns false at the first failed step. The order
        /// is: load files, reset into HCI or recover mode, change baud rate, prepare BD_ADDR,
        /// UUID/OOB and MFi-ID data, then minidriver, erase, application, static data and an
        /// optional verify pass. After that it launches, switches to app mode, checks the bootup
        /// version and publishes the Programmed* outputs. The out values identify a token taken
        /// from the database, so RunTest can return it on failure.
        /// </summary>
        private bool DownloadAndRunVELLELORAppFromHCIMode(string configPathname, out string newTokenID, out string newUUID, out string newTokenB64)
        {
            WICEDHexFile miniDriver = null, appFile = null, MFIDFile = null;
            WICEDHCDFile appFileHCD = null;
            
            this.TotalRowCount = 0;

            int newMFID = 0;
            int programmedMFID = 0;
            string newSetupIDStr = "";
            string oldUUID = null;
            string oldTokenB64 = null;
            byte[] oldSetupID = null;                
            newTokenID = "";
            newUUID = "";
            newTokenB64 = "";
            // Picks the verify method. With ValidateAfterProgramming off it is VERIFY_NONE. With
            // it on and DisableCRCVerify set it is VERIFY_DATA. Otherwise ProgParams.VerifyMethod
            // is used.
            VELLELORFwVerifyMethod verifyMethod = ValidateAfterProgramming ? (Properties.Settings.Default.DisableCRCVerify ? VELLELORFwVerifyMethod.VERIFY_DATA : ProgParams.VerifyMethod) : VELLELORFwVerifyMethod.VERIFY_NONE;

            DateTime beginningTime = DateTime.Now;

            // A local copy, so the single minidriver retry can clear it without changing the
            // public NODLMINIDRIVER field.
            bool NODLMINIDRIVER_ = NODLMINIDRIVER;
            bool CHECK_SSIDINFO = false;
            bool ONLY_HARD_RESET = false;

            // A null path from the Erase action becomes "", so the suffix checks below never see
            // null.
            if (configPathname == null)
            {
                configPathname = "";
            }

            // Suffixes are matched case-insensitively. The two OTP suffixes return at once, before
            // the port-open check, because the OTP method does its own port check and reset.
            if (configPathname.ToLower().EndsWith("-cybt013033_otp_fix-.hex") || configPathname.ToLower().EndsWith("-cybt013033_otp_fix-.hcd"))
            {
                return WriteOTP4CYBT013033PowerRippleIssueFromAppMode(false);
            }
            else if (configPathname.ToLower().EndsWith("-cybt013033_otp_verify-.hex") || configPathname.ToLower().EndsWith("-cybt013033_otp_verify-.hcd"))
            {
                return WriteOTP4CYBT013033PowerRippleIssueFromAppMode(true);
            }
            else if (configPathname.ToLower().EndsWith("-read_setupinfo-.hex") || configPathname.ToLower().EndsWith("-read_setupinfo-.hcd"))
            {
                // Read setup id info from associated Chip
                CHECK_SSIDINFO = true;
                // These two public fields are set on the instance and nothing in this method
                // restores them, so they stay set for later runs.
                KeepOldBDAddr = true;
                KeepOldMFID = true;
                Log.PrintLog(this, "Only read setup info and BD address.", LogDetailLevel.LogRelevant);
            }
            else if (configPathname.ToLower() == "reset")
            {
                // "reset" is accepted only with the helper switch method, since only that path can
                // hard reset the device.
                if (ProgParams.ModeSwitchMethod != VELLELORModeSwitchMethod.VELLELORHelper)
                {
                    Log.PrintLog(this, "Hard reset is only supported with GENERIC MTK BOARD.", LogDetailLevel.LogRelevant);
                    return false;
                }
                else
                {
                    ONLY_HARD_RESET = true;
                    Log.PrintLog(this, "Only do a hard reset through GENERIC MTK BOARD.", LogDetailLevel.LogRelevant);
                }
            }

            if (DUTPort.IsOpen == false)
            {
                NumTestStatusUpdate("Port not open");
                Log.PrintLog(this, "Unable to connect to the Serial Port.", LogDetailLevel.LogRelevant);
                return false;
            }

            // HCI is the default reset target; a hard reset targets App mode instead, and
            // NODLMINIDRIVER can later change it to Recover.
            VELLELORStartupMode startupMode = VELLELORStartupMode.HCI;
            if (ONLY_HARD_RESET)
            {
                startupMode = VELLELORStartupMode.App;
            }
            else
            {
                //Prepare content
                // Load Mini-driver and application data
                if (ProgParams.MinidrvHexFile != "" || ProgParams.MinidrvHexStr != "")
                {
                    // The minidriver comes from a file when one is set, otherwise from an embedded
                    // hex string. TotalRowCount is assigned, not added to, because this is the
                    // first count.
                    NumTestStatusUpdate("Load minidrv file");
                    if (ProgParams.MinidrvHexFile != "")
                    {
                        miniDriver = WICEDHexFile.Load(ProgParams.MinidrvHexFile);
                    }
                    else
                    {
                        miniDriver = WICEDHexFile.Load("InternalMinidrv_" + ProgParams.ModuleName, ProgParams.MinidrvHexStr);
                    }

                    if (miniDriver == null)
                    {
                        NumTestStatusUpdate("Minidrv File Fail");
                        Log.PrintLog(this, "Invalid minidriver hex file", LogDetailLevel.LogRelevant);
                        return false;
                    }
                    TotalRowCount = miniDriver.GetRowCount();
                }

                // A setup-info read loads no application file, since it stops before any download.
                if (!CHECK_SSIDINFO)
                {
                    if (configPathname != null && configPathname.Length > 0)
                    {
                        if (ProgParams.FileType == VELLELORFwFileType.HEX_FILE)
                        {
                            NumTestStatusUpdate("Load app file");
                            // Hex rows are counted a second time under VERIFY_DATA because the
                            // verify pass walks the file again. The BD_ADDR and UUID/OOB patches
                            // below are applied to the object that Clone returns.
                            appFile = WICEDHexFile.Load(configPathname, null, false, true);
                            if (appFile == null)
                            {
                                NumTestStatusUpdate("App File Fail");
                                Log.PrintLog(this, "Invalid application hex file", LogDetailLevel.LogRelevant);
                                return false;
                            }
                            TotalRowCount += appFile.GetRowCount();
                            if (verifyMethod == VELLELORFwVerifyMethod.VERIFY_DATA)
                            {
                                TotalRowCount += appFile.GetRowCount();
                            }

                            // Make a copy
                            appFile = appFile.Clone();
                        }
                        else if (ProgParams.FileType == VELLELORFwFileType.HCD_FILE)
                        {
                            // HCD rows are counted once, because only hex files get a separate
                            // readback pass.
                            NumTestStatusUpdate("Load app HCD file");
                            appFileHCD = WICEDHCDFile.Load(configPathname);
                            if (appFileHCD == null)
                            {
                                NumTestStatusUpdate("App HCD File Fail");
                                Log.PrintLog(this, "Invalid application HCD file", LogDetailLevel.LogRelevant);
                                return false;
                            }
                            TotalRowCount += appFileHCD.GetRowCount();
                        }    
                    }
                }
            }


            if (ProgParams.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper)
            {
                // When the minidriver download is skipped, the helper is asked whether it supports
                // recover mode. If it does, the host port is set to that mode's default
                // programming baud rate before the reset.
                if (NODLMINIDRIVER_)
                { // If no download minidriver required: Query helper to see if it supports recovery mode
                    if (MTKBCMHelper.QueryResetDutTo(DUTPort, Log, this, VELLELORStartupMode.Recover))
                    {
                        startupMode = VELLELORStartupMode.Recover;
                        if (DUTPort.BaudRate != VELLELORDutProperties.Default.DefaultProgBaudrateInRecoverMode)
                        {
                            DUTPort.BaudRate = VELLELORDutProperties.Default.DefaultProgBaudrateInRecoverMode;
                            Log.PrintLog(this, "Recover mode is enabled. Change DUT Serial Port's baudrate to " + DUTPort.BaudRate.ToString(), LogDetailLevel.LogRelevant);
                        }
                    }
                    else
                    { 
                        Log.PrintLog(this, "Reset DUT to " + startupMode.ToString() + " mode instead of Recover mode.", LogDetailLevel.LogRelevant);                    
                    }
                }
                // If miniDriver hex file is specified, tell MTKBCMHelper to boot into HCI mode.
                MTKBCMHelper.ResetDutTo(DUTPort, Log, this, startupMode, 0);
                // After the helper reset, any bootup message is allowed to arrive and then
                // discarded, so it is not read as a reply to the first command. A hard-reset
                // request finishes here.
                if (DiscardBootupMsgDelayMs > 0)
                {
                    Thread.Sleep(DiscardBootupMsgDelayMs);
                    DUTPort.DiscardInBuffer();
                }


                if (ONLY_HARD_RESET)
                {
                    Log.PrintLog(this, "Done! Hard reset DUT to " + startupMode.ToString(), LogDetailLevel.LogRelevant);
                    return true;
                }
            }

            NumTestStatusUpdate("Reset");
            // The last flag tells the reset routine whether the helper board is in use, and
            // startupMode tells it which mode to expect.
            if (!HCISupport.AutoDetectBaudRateAndReset(DUTPort, Log, this, (ProgParams.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper), startupMode, DiscardBootupMsgDelayMs))
            {
                NumTestStatusUpdate("Reset Fail");
                Log.PrintLog(this, "Failed to reset DUT", LogDetailLevel.LogRelevant);
                return false;
            }


            if (!NODLMINIDRIVER_)
            {
                // The baud rate is changed only when a minidriver will be downloaded and a
                // different rate is configured. A failure is only logged, and programming
                // continues at the current rate.
                if (ProgParams.ProgBaudrate != VELLELORDutProperties.DONT_CHANGE_BAUDRATE_FOR_PROGRAMMING && ProgParams.ProgBaudrate != DUTPort.BaudRate)
                {
                    if (SendUpdateBaudRate(ProgParams.ProgBaudrate))
                    {
                        Log.PrintLog(this, "Baudrate change to " + DUTPort.BaudRate.ToString() + " succeeded", LogDetailLevel.LogRelevant);
                    }
                    else
                    {
                        Log.PrintLog(this, "Failed to change baudrate to " + ProgParams.ProgBaudrate.ToString(), LogDetailLevel.LogRelevant);
                    }
                }
            }

            //If need to generate BD_ADDR, program a new BD_ADDR to the HEX file
            if (GenerateBDA)
            {
                // The old address is read from device memory here, before the chip erase further
                // down, which is why this runs before the download loop. A generated address comes
                // from the shared generator, and RunTest returns it to the pool if the run fails.
                if (KeepOldBDAddr)
                {
                    if (!ReadBDAddrFromNVRam(out ToBeProgrammedBDA))
                    {
                        Log.PrintLog(this, "Failed to read BD_ADDR", LogDetailLevel.LogRelevant);
                        return false;
                    }
                    TestResult.Measured = "Old BDA " + BDAGenerator.GetTextFromByteArray(ToBeProgrammedBDA);
                }
                else
                {
                    ToBeProgrammedBDA = BDAGenerator.BDAGen.GenBDA();
                    TestResult.Measured = "BDA " + BDAGenerator.GetTextFromByteArray(ToBeProgrammedBDA);
                }

                if (!BDAGenerator.IsValidBDA(ToBeProgrammedBDA))
                {
                    Log.PrintLog(this, "Invalid BD_ADDR to be programmed: " + BDAGenerator.GetTextFromByteArray(ToBeProgrammedBDA), LogDetailLevel.LogRelevant);
                    return false;
                }

                // BD_ADDR can be patched only into a loaded hex application. With an HCD file, or
                // no file at all, the run fails here.
                if (appFile != null)
                {
                    if (!appFile.UpdateBDAddr(ToBeProgrammedBDA))
                    {
                        Log.PrintLog(this, "Fail to update BD_ADDR in HEX file ", LogDetailLevel.LogRelevant);
                        return false;
                    }
                }
                else
                {
                    Log.PrintLog(this, "Program BD_ADDR with HCD file is NOT supported", LogDetailLevel.LogRelevant);
                    return false;
                }
                Log.PrintLog(this, "Updated BD_ADDR in HEX file to: " + BDAGenerator.GetTextFromByteArray(ToBeProgrammedBDA), LogDetailLevel.LogEverything);
            }

            //If need to generate UUID and OOB, program a new UUID_OOB to the HEX file
            if (GenerateUUIDOOB)
            {
                // Adds a new UUID and OOB pair to the application image. Any failure stops the run
                // before anything is downloaded.
                string uuid, oob;
                // Like BD_ADDR, UUID/OOB is patched only into a hex application, not an HCD file.
                if (appFile == null || !appFile.AddNewUUIDOOB(out uuid, out oob))
                {
                    Log.PrintLog(this, "Failed to Generate new UUID and OOB", LogDetailLevel.LogRelevant);
                    return false;
                }
                // Measured still equal to "N/A" (length 3) is replaced. Longer text gets a space
                // and the new part appended. For example, "BDA …" becomes "BDA … UUID_OOB
                // <uuid>_<oob>".
                ToBeProgrammedUUIDOOB = uuid + "_" + oob;

                if (TestResult.Measured.Length > 3)
                {
                    TestResult.Measured += ' ';
                }
                else
                {
                    TestResult.Measured = "";
                }
                TestResult.Measured += "UUID_OOB " + ToBeProgrammedUUIDOOB;

                Log.PrintLog(this, "New UUID_OOB in HEX file : " + ToBeProgrammedUUIDOOB, LogDetailLevel.LogEverything);

                if (Properties.Settings.Default.SaveMergedHexFile)
                {
                    appFile.Save(uuid + "_app.hex");
                }
            }

            
            //Generate MFID Data and token to hex file
            if (GenerateMFID)
            {
                // A setup ID is forced on, because the MFi-ID path here always includes one.
                if (!GenerateSetupID)
                { 
                    // Programming MFi-ID without Setup ID is no longer supported.
                    Log.PrintLog(this, "Programming MFi-ID without Setup ID is no longer supported. Enabled it by default.", LogDetailLevel.LogRelevant);
                    GenerateSetupID = true;
                }

                oldUUID = "";
                oldTokenB64 = "";

                // Keeping the old MFi-ID reads both it and the setup ID from device memory. With
                // GenerateToken it also reads the token from the device and marks newTokenID
                // "Old". newUUID stays "", so RunTest never returns that token to the database.
                if (KeepOldMFID)
                {
                    if (!ReadMFIIDFromNVRam(ProgParams.MFIDDownloadAddr, out programmedMFID, GenerateSetupID, out oldSetupID))
                    {
                        programmedMFID = 0;
                        Log.PrintLog(this, "Failed to read MFi-ID", LogDetailLevel.LogRelevant);
                        return false;
                    }

                    if (GenerateToken)
                    {
                        if (!HCISupport.ReadToken(DUTPort, Log, this, out oldUUID, out oldTokenB64))
                        {
                            Log.PrintLog(this, "Failed to read Token", LogDetailLevel.LogRelevant);
                            return false;
                        }
                        else
                        {
                            Log.PrintLog(this, "UUID     : " + oldUUID, LogDetailLevel.LogRelevant);
                            Log.PrintLog(this, "TokenB64 : " + oldTokenB64, LogDetailLevel.LogRelevant);

                            if (oldUUID.Length == 0 || oldTokenB64.Length == 0)
                            {
                                Log.PrintLog(this, "Read Token is invalid.", LogDetailLevel.LogRelevant);
                                return false;
                            }
                            newTokenID = "Old";
                        }
                    }
                }
                else
                {
                    if (GenerateToken)
                    {
                        // A new token is taken from the database. oldUUID and oldTokenB64 are
                        // reused below as the values to write.
                        if (!TokenDatabase.GetDB().GetTokenData(out newTokenID, out newUUID, out newTokenB64))
                        {
                            Log.PrintLog(this, "No valid Token in database.", LogDetailLevel.LogRelevant);
                            return false;
                        }
                        else
                        {
                            oldUUID = newUUID;
                            oldTokenB64 = newTokenB64;
                        }
                    }
                }

                // oldUUID is "" only when no token is involved. That case builds an MFi-ID-only
                // hex image; otherwise the static-data image also carries the UUID and token.
                if (oldUUID != null && oldUUID.Length == 0)
                {
                    MFIDFile = WICEDHexFile.GenMFIDHexFile(MFIDGen, ProgParams.MFIDDownloadAddr, programmedMFID, out newMFID, GenerateSetupID, oldSetupID, out newSetupIDStr);
                }
                else
                {
                    MFIDFile = WICEDHexFile.GenStaticDataHexFile(MFIDGen, ProgParams.MFIDDownloadAddr, programmedMFID, out newMFID, oldSetupID, out newSetupIDStr, oldUUID, oldTokenB64);
                }

                if (MFIDFile == null)
                {
                    Log.PrintLog(this, "Failed to generate static data hex file.", LogDetailLevel.LogRelevant);
                    return false;
                }

                if (TestResult.Measured.Length > 3)
                {
                    TestResult.Measured += ' ';
                }
                else
                {
                    TestResult.Measured = "";
                }
                
                // programmedMFID stays 0 unless an old ID was read from the device, so 0 selects
                // the labels for newly assigned values and any other value selects the "Old-"
                // labels.
                if (programmedMFID == 0)
                {
                    TestResult.Measured += "MFi-ID " + MFIDGenerator.GetMFIIDText(newMFID);
                    if (oldUUID.Length > 0)
                    {
                        TestResult.Measured += " Token-ID " + newTokenID;
                    }
                }
                else
                {
                    TestResult.Measured += "Old-MFi-ID " + MFIDGenerator.GetMFIIDText(newMFID);
                    if (oldUUID.Length > 0)
                    {
                        TestResult.Measured += " Old-Token";
                    }
                }

                if (newSetupIDStr.Length > 0)
                {
                    TestResult.Measured += " Setup-ID " + newSetupIDStr;
                }

                // Static-data rows are counted a second time under VERIFY_DATA, matching the
                // verify pass below.
                TotalRowCount += MFIDFile.GetRowCount();
                if (verifyMethod == VELLELORFwVerifyMethod.VERIFY_DATA)
                {
                    TotalRowCount += MFIDFile.GetRowCount();
                }

                if (Properties.Settings.Default.SaveMergedHexFile)
                {
                    MFIDFile.Save(MFIDGenerator.GetMFIIDText(newMFID) + "_staticdata.hex");
                }
            }

            // A setup-info read ends here with success, after the reads and before any erase or
            // download.
            if (CHECK_SSIDINFO)
            {
                Log.PrintLog(this, string.Format("Read information complete. ({0}{1}ms)", (GenerateBDA || GenerateMFID) ? TestResult.Measured + ", " : "", DateTime.Now.Subtract(beginningTime).TotalMilliseconds), LogDetailLevel.LogRelevant);
                return true;
            }


            // The loop body normally runs once. Only the minidriver retry continues it, and that
            // retry clears NODLMINIDRIVER_, so it can happen at most once.
            while (true) // Used for retrying the minidriver download
            {
                // The DOWNLOAD_MINIDRIVER command is sent unless the minidriver download is
                // skipped, but always for the CYW20735 chip model.
                if (!NODLMINIDRIVER_ || ProgParams.ChipModel == VELLELORChipModel.CYW20735)
                {
                    // Download Minidrv
                    Thread.Sleep(200);
                    Log.PrintLog(this, "Send download minidriver command...", LogDetailLevel.LogEverything);
                    if (!SendDownloadMinidriver())
                    {
                        // Ignore this error. Because ROMBL does not reply anything.
                        NumTestStatusUpdate("DLMiniDrv Fail");
                        Log.PrintLog(this, "No response to DOWNLOAD_MINIDRIVER command. Ignore!", LogDetailLevel.LogRelevant);
                    }
                }

                // The minidriver is written without verification and then started at its launch
                // address before the erase and application steps.
                if (miniDriver != null)
                {
                    Log.PrintLog(this, "Downloading minidriver...", LogDetailLevel.LogEverything);
                    if (DownloadHexFile(ProgParams.MaxWriteSize, miniDriver, VELLELORFwVerifyMethod.VERIFY_NONE))
                    {
                        // Launch Ram at minidrv.LaunchAddress
                        if (miniDriver.LaunchAddress != WICEDHexFile.INVALID_LAUNCH_ADDRESS)
                        {
                            if (!SendLaunchRamAddr(miniDriver.LaunchAddress))
                            {
                                NumTestStatusUpdate("Launch Mini Fail");
                                Log.PrintLog(this, "Failed to launch minidriver at " + miniDriver.LaunchAddress.ToString("X08"), LogDetailLevel.LogRelevant);
                                return false;
                            }
                        }
                    }
                    else
                    {   // If Download Failed: Exit or Retry (if first time)
                        // When a skipped-minidriver run fails here, the device is reset to HCI
                        // mode through the helper if there is one. The loop then repeats with
                        // DOWNLOAD_MINIDRIVER sent.
                        if (NODLMINIDRIVER_ == true)
                        {   // If NODLMINIDRIVER was specified, we could have detected the wrong baudrate. Retry Once: Change NODLMINIDRIVER flag and try again
                            Log.PrintLog(this, "Failed to download minidriver hex file. Remove \"-NODLMINIDRIVER\" and try again...", LogDetailLevel.LogRelevant);
                            NODLMINIDRIVER_ = false;

                            if (ProgParams.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper)
                            {
                                MTKBCMHelper.ResetDutTo(DUTPort, Log, this, VELLELORStartupMode.HCI, 0);
                            }
                            continue;
                        }
                        else
                        {
                            NumTestStatusUpdate("Down Mini Fail");
                            Log.PrintLog(this, "Failed to download minidriver hex file", LogDetailLevel.LogRelevant);
                            return false;
                        }
                    }
                }

            
                // Erase Chip
                if (ProgParams.EraseAddr != 0xCCCCCCCC)
                {
                    // Erasing happens only when an erase address is configured, and it comes after
                    // the minidriver is running.
                    Log.PrintLog(this, "Erasing chip...", LogDetailLevel.LogEverything);
                    if (!SendChipErase(ProgParams.EraseAddr, ProgParams.EraseCmdTimeoutMS))
                    {
                        NumTestStatusUpdate("Erase Fail");
                        Log.PrintLog(this, "Failed to erase chip at " + ProgParams.EraseAddr.ToString("X08"), LogDetailLevel.LogRelevant);                        
                        
                        if (ProgParams.ChipModel == VELLELORChipModel.CYW20735)
                        {
                            Log.PrintLog(this, "Please close the serial port and reset the module.", LogDetailLevel.LogRelevant);
                        }
                        return false;
                    }

                    // If download an erase chip file: return success if succeeds
                    if (configPathname.ToLower().EndsWith("-erasechip-.hex") || configPathname.ToLower().EndsWith("-erasechip-.hcd"))
                    {
                        // An erase-chip file name ends the run right after the erase, with no
                        // application download and no launch.
                        Log.PrintLog(this, "Chip erased!", LogDetailLevel.LogRelevant);
                        return true;
                    }
                }


                // Download Application
                if (appFileHCD != null)
                {
                    // HCD rows are sent as-is. If the file contains a launch row and no reset
                    // address is configured, the application has already been started inside
                    // DownloadHcdFile.
                    Log.PrintLog(this, "Downloading application from HCD file...", LogDetailLevel.LogEverything);
                    bool appLaunched = false;
                    if (!DownloadHcdFile(appFileHCD, out appLaunched))
                    {
                        NumTestStatusUpdate("Down HCD Fail");
                        Log.PrintLog(this, "Failed to download application hcd file", LogDetailLevel.LogRelevant);
                        return false;
                    }

                    if (appLaunched)
                    { // LaunchRam command in HCD file was processed. Do not need to lunch again.
                        NumTestStatusUpdate("App Launched");
                    }
                }

                // The application is written here with inline CRC checks or no checks. A
                // VERIFY_DATA readback is left to the separate pass below, after all writes.
                if (appFile != null)
                {
                    Log.PrintLog(this, "Downloading application...", LogDetailLevel.LogEverything);
                    if (!DownloadHexFile(ProgParams.MaxWriteSize, appFile, (verifyMethod == VELLELORFwVerifyMethod.VERIFY_CRC) ? VELLELORFwVerifyMethod.VERIFY_CRC : VELLELORFwVerifyMethod.VERIFY_NONE))
                    {
                        NumTestStatusUpdate("Down Fail");
                        Log.PrintLog(this, "Failed to download application hex file", LogDetailLevel.LogRelevant);
                        return false;
                    }
                }

                if (MFIDFile != null)
                {
                    Log.PrintLog(this, "Downloading MFi-ID...", LogDetailLevel.LogEverything);
                    if (!DownloadHexFile(ProgParams.MaxWriteSize, MFIDFile, (verifyMethod == VELLELORFwVerifyMethod.VERIFY_CRC) ? VELLELORFwVerifyMethod.VERIFY_CRC : VELLELORFwVerifyMethod.VERIFY_NONE))
                    {
                        NumTestStatusUpdate("Down MFi-ID Fail");
                        Log.PrintLog(this, "Failed to download MFi-ID hex file", LogDetailLevel.LogRelevant);
                        return false;
                    }
                }

                // The verify pass walks the static-data file and then the application again in
                // VERIFY_DATA mode, so SendWriteRam reads memory back instead of writing.
                // WritedRowCount keeps counting, which is why TotalRowCount included these rows
                // twice.
                if (verifyMethod == VELLELORFwVerifyMethod.VERIFY_DATA)
                {
                    if (MFIDFile != null)
                    {
                        if (!DownloadHexFile(ProgParams.MaxWriteSize, MFIDFile, VELLELORFwVerifyMethod.VERIFY_DATA))
                        {
                            NumTestStatusUpdate("Verify MFi-ID Fail");
                            Log.PrintLog(this, "Failed to verify MFi-ID hex file", LogDetailLevel.LogRelevant);
                            return false;
                        }
                    }

                    if (appFile != null)
                    {
                        if (!DownloadHexFile(ProgParams.MaxWriteSize, appFile, VELLELORFwVerifyMethod.VERIFY_DATA))
                        {
                            NumTestStatusUpdate("Verify Fail");
                            Log.PrintLog(this, "Failed to verify application hex file", LogDetailLevel.LogRelevant);
                            return false;
                        }
                    }
                }
                
                break;
            }



            Log.PrintLog(this, string.Format("Download complete. ({0}{1}ms)", (GenerateBDA || GenerateMFID || GenerateUUIDOOB) ? TestResult.Measured + ", " : "", DateTime.Now.Subtract(beginningTime).TotalMilliseconds), LogDetailLevel.LogRelevant);

            // Launch Ram at ProgParams.ResetAddr
            if (ProgParams.ResetAddr != 0xCCCCCCCC)
            {
                // Starts execution at the configured reset address once all images are written;
                // the 0xCCCCCCCC marker skips this.
                NumTestStatusUpdate("Run App");
                if (!SendLaunchRamAddr(ProgParams.ResetAddr))
                {
                    NumTestStatusUpdate("Run App Fail");
                    Log.PrintLog(this, "Failed to reset chip to " + ProgParams.ResetAddr.ToString("X08"), LogDetailLevel.LogRelevant);
                    return false;
                }
            }

            // In the app-mode path delayMs becomes the larger of WarmupDelayMs and the override,
            // and it is not slept here. In the other path it defaults to 500 ms and is slept.
            // Either way it counts as time already spent toward BootupMsgDelayMs.
            int delayMs = Properties.Settings.Default.AppLaunchTimeOverride;

            if (ProgParams.BringAppFromHCIMode)
            {
                Log.PrintLog(this, "Launching application", LogDetailLevel.LogEverything);
                if (!BringVELLELORToAppModeFromHCIMode())
                {
                    NumTestStatusUpdate("Program Fail");
                    return false;
                }

                delayMs = Math.Max(WarmupDelayMs, delayMs);
            }
            else
            {
                // Delay some time for the application reset
                if (delayMs <= 0)
                {
                    delayMs = 500;
                }
                Thread.Sleep(delayMs);
            }

            // Only the remaining part of the bootup wait is used. For example, BootupMsgDelayMs
            // 2000 with 500 already counted leaves 1500. If 2000 or more is already counted, the
            // result is 0.
            if (BootupMsgDelayMs > delayMs)
            {
                delayMs = BootupMsgDelayMs - delayMs;
            }
            else
            {
                delayMs = 0;
            }


            // Check Firmware Version
            if (CHKVER_InEZSerailBootupMsg > 0)
            {
                // When a version is configured, the bootup message is read and checked, and a
                // mismatch sets a separate error code. Otherwise a configured bootup wait is
                // followed by discarding the message.
                Log.PrintLog(this, "Checking EZ-Serial Version", LogDetailLevel.LogEverything);
                if (!ReadAndCheckFirmwareVersion(DUTPort, CHKVER_InEZSerailBootupMsg, delayMs))
                {
                    NumTestStatusUpdate("Version Error");
                    TmplSFCSErrCode = 0x0000200;
                    return false;
                }
            }
            else if (BootupMsgDelayMs > 0)
            {
                Thread.Sleep(delayMs);
                DUTPort.DiscardInBuffer();
            }

            // The Programmed* outputs are set only here, after every step has passed. RunTest
            // relies on this when it decides whether a generated BD_ADDR goes back to the pool.
            NumTestStatusUpdate("Program Succ");
            ProgrammedMFID = newMFID;
            ProgrammedSetupIDStr = newSetupIDStr;
            if (GenerateToken)
            {
                ProgrammedTokenID = newTokenID;
            }
            if (GenerateBDA)
            {
                ProgrammedBDA = BDAGenerator.ConvertBDA2Num(ToBeProgrammedBDA);
            }
            if (GenerateUUIDOOB)
            {
                ProgrammedUUIDOOB = ToBeProgrammedUUIDOOB;
            }
            // An AppBaudrate of 0 leaves the host port at the programming rate. Otherwise the host
            // side is switched to the application's rate, with no command sent to the device.
            if (ProgParams.AppBaudrate != 0 && ProgParams.AppBaudrate != DUTPort.BaudRate)
            {
                DUTPort.CloseIt();
                DUTPort.BaudRate = ProgParams.AppBaudrate;
                DUTPort.OpenIt();
                Log.PrintLog(this, "Change application baudrate to " + DUTPort.BaudRate.ToString(), LogDetailLevel.LogRelevant);
            }
            return true;
        }

        /// <summary>
        /// Resets the device into App mode and reads its 41 OTP bytes. All zeros means blank: the
        /// template is written and read back unless onlyVerify is set, in which case blank is
        /// reported and false is returned. Non-blank OTP is compared with the template. The port is
        /// closed on every path after the open check.
        /// </summary>
        private bool WriteOTP4CYBT013033PowerRippleIssueFromAppMode(bool onlyVerify)
        {
            DateTime beginningTime = DateTime.Now;

            bool writeOTPSuccessfully = false;

            if (DUTPort.IsOpen == false)
            {
                NumTestStatusUpdate("Port not open");
                Log.PrintLog(this, "Unable to connect to the Serial Port.", LogDetailLevel.LogRelevant);
                return false;
            }

            // Reset DUT into App mode.
            VELLELORStartupMode startupMode = VELLELORStartupMode.App;
            if (ProgParams.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper)
            {
                MTKBCMHelper.ResetDutTo(DUTPort, Log, this, startupMode, 0);
                if (DiscardBootupMsgDelayMs > 0)
                {
                    Thread.Sleep(DiscardBootupMsgDelayMs);
                    DUTPort.DiscardInBuffer();
                }
            }

            NumTestStatusUpdate("Reset");
            if (!HCISupport.AutoDetectBaudRateAndReset(DUTPort, Log, this, (ProgParams.ModeSwitchMethod == VELLELORModeSwitchMethod.VELLELORHelper), startupMode, DiscardBootupMsgDelayMs))
            {
                NumTestStatusUpdate("Reset Fail");
                Log.PrintLog(this, "Failed to reset DUT", LogDetailLevel.LogRelevant);
                DUTPort.CloseIt();
                return false;
            }


            // Write OTP.
            byte[] readOtpData = new byte[OTP_DATA_LEN];
            // The template is all zeros except bytes 33 and 35, and ZEROBytes is the blank pattern
            // that the first read is compared against.
            byte[] ZEROBytes = new byte[OTP_DATA_LEN];
            byte[] otpData = new byte[OTP_DATA_LEN];

            Array.Clear(ZEROBytes, 0, ZEROBytes.Length);
            Array.Clear(otpData, 0, otpData.Length);
            otpData[33] = 0x0C;
            otpData[35] = 0x04;

            // The first read is length-only, so whatever is in the OTP is copied into readOtpData.
            if (SendReadAndVerifyOTP(readOtpData, 0, readOtpData.Length, false))
            {
                if (HCISupport.MemCmp(readOtpData, ZEROBytes) == 0)
                {
                    // Data in the OTP is empty.
                    if (onlyVerify)
                    {   // I want to verify only
                        Log.PrintLog(this, "OTP data is empty.", LogDetailLevel.LogRelevant);
                        NumTestStatusUpdate("OTP Empty");
                    }
                    else if (SendWriteOTP(otpData, 0, otpData.Length, false))
                    {
                        if (SendReadAndVerifyOTP(otpData, 0, otpData.Length, true))
                        {
                            writeOTPSuccessfully = true;
                            Log.PrintLog(this, string.Format("Write&Verify OTP complete. ({0}ms)", DateTime.Now.Subtract(beginningTime).TotalMilliseconds), LogDetailLevel.LogRelevant);
                            NumTestStatusUpdate("Write OTP Succ");
                        }
                        else
                        {
                            Log.PrintLog(this, "Verify OTP fail", LogDetailLevel.LogRelevant);
                            NumTestStatusUpdate("Verify OTP Fail");
                        }
                    }
                    else
                    {
                        Log.PrintLog(this, "Write OTP fail", LogDetailLevel.LogRelevant);
                        NumTestStatusUpdate("Write OTP Fail");
                    }
                }
                else
                { 
                    // Data in the OTP is not empty.
                    // The "Data Interface Reset" bit would be cleared after writing OTP, so clear the bit for comparing.
                    readOtpData[35] = (byte)(readOtpData[35] & 0xfe);
                    // Once bit 0 of byte 35 is masked off, an exact match with the template counts
                    // as already written correctly.
                    if (HCISupport.MemCmp(readOtpData, otpData) == 0)
                    {
                        writeOTPSuccessfully = true;
                        Log.PrintLog(this, "OTP already written correctly.", LogDetailLevel.LogRelevant);
                        NumTestStatusUpdate("OTP Already Written Succ");
                    }
                    else
                    {
                        Log.PrintLog(this, "OTP already written incorrectly.", LogDetailLevel.LogRelevant);
                        NumTestStatusUpdate("OTP Already Written Fail");
                    }
                }
            }
            else
            {
                Log.PrintLog(this, "Read OTP fail", LogDetailLevel.LogRelevant);
                NumTestStatusUpdate("Read OTP Fail");
            }

            DUTPort.CloseIt();

            return writeOTPSuccessfully;
        }

        /// <summary>
        /// Returns a string describing the programmer assigned to this PSoC Test
        /// </summary>
        public override string ToString()
        {
            // Shows the programmer number and the DUT port name, for example "#Prog[-1]COM3 " with
            // the -1 that Init assigns.
            return "#Prog[" + ProgrammerNumber + "]" + DUTPort.PortName + " ";
        }

    }



}
