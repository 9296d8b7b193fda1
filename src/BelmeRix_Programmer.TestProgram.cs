/*
 * Ties the programmer form's controls to the test program held in MTKTestProgram. The default
 * MTKTestProgramAll item is kept in step with the programming checkboxes in both directions:
 * RefreshGUIByTestItem copies the item onto the checkboxes, and RefreshTestItemByGUI copies the
 * checkboxes back and then runs CheckTestItem against the DUT's capabilities. Menu handlers open
 * the test-program and preferences dialogs, bracketed by BackupAndApplyAppStatus and
 * RestoreAppStatus. The run handlers react to MTKTestProgram's iteration, test and stop events.
 * They marshal grid and serial-port work onto the form's thread with Invoke, drive a DUT
 * multiplexer over a serial port, and write result logs according to the AutoLogTestsSetting
 * value.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BravoNix
{
    public partial class BelmeRix_Programmer : Form
    {
        #region Implementation for Resizing field of DUT info table
        /// <summary>
        /// Stretches the flex column of the DUT grid to fill whatever width the other visible
        /// columns leave over, and never shrinks it below DUTInfoDataGridFlexColumnWidth. For
        /// example, with a 600-pixel grid and visible fixed columns of 100 and 150, fixedWidth is
        /// 253 and the flex column gets 347. With a 300-pixel grid the result would be 47, so the
        /// stored minimum is used instead.
        /// </summary>
        protected void OnFormResize(EventArgs e)
        {
            // With no columns there is nothing to size, and indexing the flex column would fail.
            if (DUTInfoDataGridView.ColumnCount > 0)
            {
                int fixedWidth = 3; // +3 pixels for column borders
                int flexWidth = 0;
                // Hidden columns take no space, so only visible ones are added. The flex column
                // itself is left out because it receives the remainder.
                for (int i = 0; i < DUTInfoDataGridView.Columns.Count; i++)
                    if (i != DUTInfoDataGridFlexColumn)
                        if (DUTInfoDataGridView.Columns[i].Visible) fixedWidth += DUTInfoDataGridView.Columns[i].Width;
                // The result is negative when the fixed columns are wider than the grid; the
                // comparison below then falls back to the minimum width.
                flexWidth = DUTInfoDataGridView.Width - fixedWidth;
                if (DUTInfoDataGridFlexColumnWidth < flexWidth)
                    DUTInfoDataGridView.Columns[DUTInfoDataGridFlexColumn].Width = flexWidth;
                else
                    DUTInfoDataGridView.Columns[DUTInfoDataGridFlexColumn].Width = DUTInfoDataGridFlexColumnWidth;
            }
        }
        #endregion
        #region Menu Item Related Functions

        // 'Help -> About' menu
        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so the main form stays blocked until it is closed.
            AboutProgrammerDialog AboutMe = new AboutProgrammerDialog();
            AboutMe.ShowDialog();
        }

        #region Test Program Related Functions

        /// <summary>
        /// Check for valid parameters for the default test program tests.
        /// </summary>
        /// <param name="ProgAll">Reference to the default test program MTKTestProgramAll</param>
        /// <returns>TRUE if there were no inconsistencies detected</returns>
        private bool CheckTestItem(ref MTKTestProgramAll ProgAll)
        {
            // Every option the DUT cannot support is cleared on the item whether or not it was
            // set. The flag only records whether the user had asked for one, which makes the
            // method both a check and a correction.
            bool inputInconsistent = false;
            // Without BD address support, both writing a new address and keeping the old one are
            // turned off. KeepOldBDA is cleared silently because it only has meaning together with
            // ProgramBDA.
            if (!VELLELORDutProperties.Default.SupportProgrammingBDA)
            {
                if (ProgAll.ProgramBDA)
                {
                    Logger.PrintLog(this, "BD Address programming is not supported.",
                            LogDetailLevel.LogRelevant);
                    inputInconsistent = true;
                }
                ProgAll.ProgramBDA = false;
                ProgAll.KeepOldBDA = false;
            }

            // GenerateMFID is a bit set (1 generate MFi-ID, 2 keep MFi-ID, 4 Setup-ID, 8 token),
            // so any non-zero value counts as a request for an unsupported feature.
            if (!VELLELORDutProperties.Default.SupportProgrammingMFID)
            {
                if (ProgAll.GenerateMFID != 0)
                {
                    Logger.PrintLog(this, "MFi-ID/Setup-ID programming is not supported.",
                            LogDetailLevel.LogRelevant);
                    inputInconsistent = true;
                }
                ProgAll.GenerateMFID = 0;
            }

            // HCD firmware files are programmed without a read-back check, so Verify is forced off
            // for that file type.
            if (VELLELORDutProperties.Default.FileType == VELLELORFwFileType.HCD_FILE)
            {
                if (ProgAll.Verify)
                {
                    Logger.PrintLog(this, "Verification is not supported for programming HCD file.",
                            LogDetailLevel.LogRelevant);
                    inputInconsistent = true;
                }
                ProgAll.Verify = false;
            }

            // Only admin mode gets a pop-up. In every mode the details go to the log, and the
            // return value still reports the inconsistency.
            if (AdminMode)
                if (inputInconsistent)
                    MessageBox.Show("Inconsistent programmer setting was found, please see log window for details.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // True means nothing had to be changed. False means at least one requested option was
            // switched off on the item.
            return !inputInconsistent;
        }

        /// <summary>
        /// Copies the settings of the default programming item onto the checkboxes and enables
        /// groups according to DUT capabilities. When null is passed, the item is looked up in the
        /// test program, or created and appended if none exists, so the GUI always has an item to
        /// show.
        /// </summary>
        private void RefreshGUIByTestItem(MTKTestProgramAll ProgAll)
        {
            Logger.PrintLog(this, "#######RefreshGUIByTestItem", LogDetailLevel.LogEverything);
            // The loop does not stop at the first match, so if the program holds several
            // MTKTestProgramAll items, the last one is used.
            if (ProgAll == null)
            {
                // Checks if the default program test item(which is all DUT programs) exists..
                foreach (MTKTest TempTest in MTKTestProgram.TestProgram)
                {
                    if (TempTest.GetType().Name == "MTKTestProgramAll")
                    {
                        ProgAll = (MTKTestProgramAll)TempTest;
                    }
                }
                if (ProgAll == null)
                {
                    Logger.PrintLog(this, "No program test item exists!", LogDetailLevel.LogRelevant);
                    // The new item is added to the shared test program list, so later lookups here
                    // and in RefreshTestItemByGUI will find it.
                    ProgAll = new MTKTestProgramAll(Logger, MTKSerialPortDialog.DeviceSerialPort, DUTSerialPortDialog.DeviceSerialPort);
                    MTKTestProgram.TestProgram.Add(ProgAll);
                }
            }
            // Bits of GenerateMFID map to one checkbox each. A value of 9, for example, checks
            // Generate MFi-ID (1) and Program Token (8), and leaves Setup-ID (4) and Keep MFi-ID
            // (2) unchecked.
            HexFilePathTextBox.Text = ProgAll.SelectedHEXFilePath;
            GenMFIDCheckBox.Checked = ((ProgAll.GenerateMFID & 1) == 1);
            GenSetupIDCheckBox.Checked = ((ProgAll.GenerateMFID & 4) == 4);
            ProgTokenCheckBox.Checked = ((ProgAll.GenerateMFID & 8) == 8);
            GenBDACheckBox.Checked = ProgAll.ProgramBDA;
            GenUUIDOOBCheckBox.Checked = ProgAll.ProgramUUIDOOB;
            KeepMFIDCheckBox.Checked = ((ProgAll.GenerateMFID & 2) == 2);
            KeepBDACheckBox.Checked = ProgAll.KeepOldBDA;

            NoDLMinidrvCheckBox.Enabled = true;
            NoDLMinidrvCheckBox.Checked = ProgAll.NoDLMinidriver;
            NoDLMinidrvCheckBox.Visible = true;
            // Outside admin mode, the keep options are shown only when the loaded item already
            // uses them, so an operator cannot newly turn them on.
            if (!AdminMode)
            {
                KeepMFIDCheckBox.Visible = KeepMFIDCheckBox.Checked;
                KeepBDACheckBox.Visible = KeepBDACheckBox.Checked;
            }
            // Matches CheckTestItem, which clears Verify for HCD files, so the checkbox is greyed
            // out for that file type.
            VerifyCheckBox.Enabled = !(VELLELORDutProperties.Default.FileType == VELLELORFwFileType.HCD_FILE);
            VerifyCheckBox.Checked = ProgAll.Verify;

            ProgHomeKitGroup.Enabled = VELLELORDutProperties.Default.SupportProgrammingMFID;
            ProgBDAGroupBox.Enabled = VELLELORDutProperties.Default.SupportProgrammingBDA;
            // BD address settings matter only when a new address is generated rather than the old
            // one kept.
            BDASettingGroupBox.Enabled = (GenBDACheckBox.Checked && !KeepBDACheckBox.Checked);

            // Token programming needs HomeKit support plus either a visible Keep MFi-ID option or
            // at least one token in the database. When that is not met, the checkbox is also
            // unchecked so the next RefreshTestItemByGUI does not set bit 8.
            ProgTokenCheckBox.Enabled = ((ProgHomeKitGroup.Enabled) && (KeepMFIDCheckBox.Visible || TokenDatabase.GetDB(null).GetTokenCount() > 0));
            if (!ProgTokenCheckBox.Enabled) ProgTokenCheckBox.Checked = false;

            // This method runs repeatedly, and subscribing on every call would make each click
            // raise the handler once per earlier call. The flag limits the subscription to the
            // first call.
            if (!UserInputHooked)
            {
                GenMFIDCheckBox.Click += TestProgramUserInputCheckBox_Click;
                ProgTokenCheckBox.Click += TestProgramUserInputCheckBox_Click;
                GenSetupIDCheckBox.Click += TestProgramUserInputCheckBox_Click;
                GenBDACheckBox.Click += TestProgramUserInputCheckBox_Click;
                GenUUIDOOBCheckBox.Click += TestProgramUserInputCheckBox_Click;
                KeepBDACheckBox.Click += TestProgramUserInputCheckBox_Click;
                KeepMFIDCheckBox.Click += TestProgramUserInputCheckBox_Click;
                NoDLMinidrvCheckBox.Click += TestProgramUserInputCheckBox_Click;
                VerifyCheckBox.Click += TestProgramUserInputCheckBox_Click;
                UserInputHooked = true;
            }
        }

        /// <summary>
        /// Applies the GUI settings to the default program test item.
        /// </summary>
        /// <param name="ProgAll">Test Program All </param>
        /// <param name="VerifyParams">Whether the applied settings are checked for consistency</param>
        /// <returns>returns whether the test is valid or not</returns>
        private bool RefreshTestItemByGUI(MTKTestProgramAll ProgAll, bool VerifyParams)
        {
            // Same lookup as in RefreshGUIByTestItem, except that a missing item is not created
            // here; the method reports an error and returns false instead.
            if (ProgAll == null)
            {
                // Checks if the default program test item (which is all DUT programs) exists..
                foreach (MTKTest TempTest in MTKTestProgram.TestProgram)
                {
                    if (TempTest.GetType().Name == "MTKTestProgramAll")
                    {
                        ProgAll = (MTKTestProgramAll)TempTest;
                    }
                }
            }
            if (ProgAll == null)
            {
                MessageBox.Show("Can't initialize program test item because it doesn't exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
            {
                // An empty path is rejected before anything is written, so a failed call leaves
                // the item unchanged.
                if (HexFilePathTextBox.Text == "")
                {
                    MessageBox.Show("Hex file path cannot be left blank.",
                        "Information",
                        MessageBoxButtons.OK);
                    return false;
                }
                else
                {
                    ProgAll.SelectedHEXFilePath = HexFilePathTextBox.Text;
                    ProgAll.Verify = VerifyCheckBox.Checked;
                    // The flags are rebuilt from zero on each call, so clearing a checkbox also
                    // clears its bit. For example, Generate MFi-ID plus Keep MFi-ID gives 1 | 2 =
                    // 3.
                    ProgAll.GenerateMFID = 0;
                    if (GenMFIDCheckBox.Checked)
                        ProgAll.GenerateMFID = 1;
                    if (GenSetupIDCheckBox.Checked)
                        ProgAll.GenerateMFID |= 4;

                    if (KeepMFIDCheckBox.Checked)
                        ProgAll.GenerateMFID |= 2;

                    if (ProgTokenCheckBox.Checked)
                        ProgAll.GenerateMFID |= 8;

                    ProgAll.ProgramBDA = GenBDACheckBox.Checked;
                    ProgAll.ProgramUUIDOOB = GenUUIDOOBCheckBox.Checked;
                    // Keeping the old address is stored only together with ProgramBDA. Keep
                    // checked alone therefore saves false, which matches the rule in
                    // CheckTestItem.
                    ProgAll.KeepOldBDA = ProgAll.ProgramBDA && KeepBDACheckBox.Checked;

                    ProgAll.NoDLMinidriver = NoDLMinidrvCheckBox.Checked;

                    // CheckTestItem runs only when requested. If it had to switch options off, the
                    // program is marked as edited and the controls are refreshed for the changed
                    // program.
                    if (VerifyParams && !CheckTestItem(ref ProgAll))
                    {
                        MTKTestProgram.TestProgramEdited();
                        ToggleComponentsByRunningStatus(RunningState.DEFAULT_EDITABLE, ToogleAction.TestProgramChanged);
                    }
                }
            }
            // Still true after CheckTestItem corrected something, because the item now holds a
            // usable, adjusted configuration; false only marks a missing item or an empty HEX
            // path.
            return true;
        }

        /// <summary>
        /// Replaces the whole test program with a single default programming item bound to the
        /// current MTK and DUT serial ports. The next address from BDAGenerator is then pushed
        /// through UpdateBDA.
        /// </summary>
        private bool CreateDefaultTestProgram()
        {
            // Clearing first makes the new item the only entry, so the item lookups in this file
            // are certain to find it.
            MTKTestProgram.TestProgram.Clear();
            MTKTestProgramAll PrgAll = new MTKTestProgramAll(Logger, MTKSerialPortDialog.DeviceSerialPort, DUTSerialPortDialog.DeviceSerialPort);
            MTKTestProgram.TestProgram.Add(PrgAll);
            MTKTestProgram.TestProgramEdited();
            Logger.PrintLog(this, "Default test program created.", LogDetailLevel.LogRelevant);
            UpdateBDA(BDAGenerator.ConvertNum2BDA(BDAGenerator.BDAGen.NextBDANum));
            return true;
        }
        /// <summary>
        /// Returns true when the test program changed, either because the dialog was confirmed or
        /// because items were edited inside it before it was cancelled. Only a confirmed dialog
        /// replaces the list and refreshes the BD address.
        /// </summary>
        public bool EditTestProgramDialog(int PreSelectIndex)
        {
            Logger.PrintLog(this, "Editing test program.", LogDetailLevel.LogRelevant);

            // The dialog gets the live list and a fresh MTKTestBDA. On OK its TestProgramList is
            // taken back as the program.
            TestProgramDialog editTestPDialog = new TestProgramDialog(Logger, MTKSerialPortDialog.DeviceSerialPort, DUTSerialPortDialog.DeviceSerialPort);
            editTestPDialog.EnableMessages = Properties.Settings.Default.EnableTestProgDialogMsg;
            editTestPDialog.TestProgramList = MTKTestProgram.TestProgram;
            editTestPDialog.TestProgramOpenEditIndex = PreSelectIndex;
            editTestPDialog.BDAProgrammer = new MTKTestBDA();

            if (editTestPDialog.ShowDialog() == DialogResult.OK)
            {
                MTKTestProgram.TestProgram = editTestPDialog.TestProgramList;
                MTKTestProgram.TestProgramEdited();
                Logger.PrintLog(this, "Test program edits complete.", LogDetailLevel.LogRelevant);
                UpdateBDA(BDAGenerator.ConvertNum2BDA(BDAGenerator.BDAGen.NextBDANum));
                return true;
            }
            else if (editTestPDialog.TestItemEdited)
            {
                // A cancelled dialog can still have changed items in the list passed in, so the
                // program is flagged as edited and the caller still rebuilds its view.
                MTKTestProgram.TestProgramEdited();
                Logger.PrintLog(this, "Test program(s) was edited.", LogDetailLevel.LogRelevant);
                return true;
            }
            Logger.PrintLog(this, "Test program edits cancelled.", LogDetailLevel.LogRelevant);
            return false;
        }

        /// <summary>
        /// Wraps the edit dialog with the status-bar backup and restore. After a successful edit it
        /// enables saving and rebuilds the test grid from the new program.
        /// </summary>
        private void EditTestProgram(int PreSelectIndex)
        {
            BackupAndApplyAppStatus("Editing tests...");
            if (EditTestProgramDialog(PreSelectIndex))
            {
                // Enable the Save Test  and Save Test Program Menu
                SaveTestMenuItem.Enabled = true;
                SaveTestProgramAsMenuItem.Enabled = true;
                // A new array of MaxDUTs empty slots discards every DUT's earlier status list,
                // since the tests those lists described may have changed.
                DUT_TestStatus = new List<MTKTestStatus>[MTKTestManager.MaxDUTs];
                PopulateTestInfo(MTKTestProgram.TestProgram); // Set the items to the test grid.
            }
            // Runs on both paths, so the status text saved by BackupAndApplyAppStatus is always
            // put back.
            RestoreAppStatus();
        }

        private void TestProgramMenuItem_Click(object sender, EventArgs e)
        {
            // -1 is passed as the pre-select index when the editor is opened from the menu.
            EditTestProgram(-1);
        }
        /// <summary>
        /// After the preferences dialog is confirmed, applies the new settings. Both ports'
        /// connection checks are restarted with fresh options, and a changed DUT count rebuilds the
        /// DUT table, now or after the running tests stop.
        /// </summary>
        private void PreferencesMenuItem_Click(object sender, EventArgs e)
        {
            Logger.PrintLog(this, "Editing preferences.", LogDetailLevel.LogRelevant);
            BackupAndApplyAppStatus("Editing preferences...");
            if (MTKPreferences.ShowDialog() == DialogResult.OK)
            {
                Logger.EnableTestResultLogging = Properties.Settings.Default.AutoLogTests;
                if (MTKPreferences.RestartRequired)
                {
                    MessageBox.Show("Application has to be restarted for some settings to take effect!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // The checks are stopped before CheckDUTPresence is changed and started again
                // afterwards, so they run with the new flag. Only the DUT port looks for a DUT.
                MTKSerialPortDialog.StopCheckingConnectionStatus();
                DUTSerialPortDialog.StopCheckingConnectionStatus();

                MTKSerialPortDialog.CheckDUTPresence = false;
                DUTSerialPortDialog.CheckDUTPresence = true;

                // Default back to waiting state.
                DUTStatus.BackColor = Color.Red;
                MTKSerialPortDialog.StartCheckingConnectionStatus();
                DUTSerialPortDialog.StartCheckingConnectionStatus();

                MTKSerialPortDialog.CloseOnConnect = Properties.Settings.Default.CloseSerialDialog;
                DUTSerialPortDialog.CloseOnConnect = Properties.Settings.Default.CloseSerialDialog;

                // NumDUTsBackup holds the DUT count from before the dialog. The table is rebuilt
                // only when the count actually changed.
                if ((decimal)NumDUTsBackup != Properties.Settings.Default.NumDUTs)
                {
                    if (MTKTestProgram.TestProgramStatus == TestProgramState.Paused ||
                        MTKTestProgram.TestProgramStatus == TestProgramState.Pausing ||
                        MTKTestProgram.TestProgramStatus == TestProgramState.Running)
                    {
                        // Cleared first, so a stale deferred request does not rebuild the table a
                        // second time when the tests stop.
                        UpdateTestInfo = false;
                        if (MessageBox.Show("You are trying to update the DUT information table when a test program is running. Click \"OK\" to update now.",
                            "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.OK)
                        {
                            // After StopTests, the loop below spins until the program reports
                            // Stopped. Only then is SetupDUTRelated run, so the table is not
                            // rebuilt while a test still uses it.
                            StopTests();
                            while (MTKTestProgram.TestProgramStatus != TestProgramState.Stopped) ;

                            // Modify DUT related
                            SetupDUTRelated();
                        }
                        else
                        {
                            MessageBox.Show("The DUTs information table will be updated after the tests are stopped.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Defers the rebuild. MTKTestProgram_OnTestStopped checks this flag
                            // and runs SetupDUTRelated on the form thread.
                            UpdateTestInfo = true;
                        }
                    }
                    else
                    {
                        // Modify DUT related
                        SetupDUTRelated();
                    }
                }
                // Applied on every confirmed dialog, whether or not the DUT count changed.
                MTKTestProgram.IgnoreDUT = Properties.Settings.Default.IgnoreDUTs;
            }
            RestoreAppStatus();
        }
        #endregion
        #endregion
        #region Test Program Running Functions

        /// <summary>
        /// Stops the program and returns the form to its idle state. Menus are re-enabled by mode,
        /// each DUT row goes back to port and ID editing, a 'Run' cycle log is written when
        /// configured, and the last tested DUT is selected.
        /// </summary>
        private void HandleStop()
        {
            MTKTestProgram.StopTestProgram();

            ToggleComponentsByRunningStatus(1, ToogleAction.Stop);

            EditMenuItem.Enabled = true;
            LoadTestMenuItem.Enabled = true;
            CloseTestProgramMenuItem.Enabled = true;
            RecentMenuItem.Enabled = true;
            ExitMenuItem.Enabled = true;
            // Supervisor mode gets back every editing menu. Tester mode gets back save and edit
            // only when no program file is loaded.
            if (SupervisorModeMenuItem.Checked)
            {
                NewTestProgramMenuItem.Enabled = true;
                SaveTestMenuItem.Enabled = true;
                SaveTestProgramAsMenuItem.Enabled = true;
                TestProgramMenuItem.Enabled = true;
                PreferencesMenuItem.Enabled = true;
            }
            else if (!MTKTestProgram.IsFileLoaded)
            {
                // As in tester mode before the run: a pause turned these off.
                SaveTestMenuItem.Enabled = true;
                SaveTestProgramAsMenuItem.Enabled = true;
                TestProgramMenuItem.Enabled = true;
            }

            // After a stop, programming buttons are disabled and port selection and DUT ID editing
            // are enabled again for each DUT row.
            // The table may still have the rows of a NumDUTs change deferred until the stop.
            for (int i = 0; i < DUTInfoDataGridView.Rows.Count; i++)
            {
                ((DataGridViewDisableButtonCell)DUTInfoDataGridView[DUTGridColName_Prog, i]).Enabled = false;
                ((DataGridViewDisableButtonCell)DUTInfoDataGridView[DUTGridColName_Port, i]).Enabled = true;
                DUTInfoDataGridView[DUTGridColName_ID, i].ReadOnly = false;
            }
            // The grid is redrawn so the changed enabled states of the button cells show at once.
            DUTInfoDataGridView.Refresh();
            TestProgramGridView.ClearSelection();
            DUTInfoDataGridView.ClearSelection();

            // In 'Run' cycle mode, one file per run is written. Passing -1 to CollectTestResults
            // collects results without choosing a single DUT, and RunCount puts the run number
            // into the file name, for example Run#3_Results.
            if (Properties.Settings.Default.AutoLogTestsSetting == "'Run' cycle")
            {
                string Filename = Logger.GenerateTestResultsFileName("Run#" + RunCount.ToString() + "_Results");
                Logger.LogTestResults(Filename, MTKTestProgram.CollectTestResults(-1));
            }
            // Connection checking of the MTK port is started again now that the run has ended.
            MTKSerialPortDialog.StartCheckingConnectionStatus();
            Logger.PrintLog(this, "Test program stopped.", LogDetailLevel.LogRelevant);
            ApplicationStatus.Text = "Idle";
            AppStatBackup = "Idle";
            //select dut information to the last dut tested
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.ClearSelection(); }));
            // CurrentDUT must be a valid row index here. It points to the DUT tested last, whose
            // stored status is then shown.
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.Rows[MTKTestProgram.CurrentDUT].Selected = true; }));
            UpdateTestInfoForDUT(MTKTestProgram.CurrentDUT, DUT_TestStatus[MTKTestProgram.CurrentDUT]);
            // In manual BD address mode, focus goes back to the address box so the operator can
            // type the next address.
            if (Properties.Settings.Default.BDAManual && BDATextBox.Enabled)
                BDATextBox.Focus();
        }
        /// <summary>
        /// Stop handling touches controls, so when called from another thread it is sent to the
        /// form thread with a blocking Invoke.
        /// </summary>
        private void StopTests()
        {
            if (InvokeRequired)
            {
                this.Invoke(new SetVoidCallback(HandleStop), new object[] { });
            }
            else
            {
                HandleStop();
            }
        }

        /// <summary>
        /// Runs when the program reports a stop. It resets the form, uploads results when allowed,
        /// and then applies any DUT table rebuild that preferences deferred.
        /// </summary>
        private void MTKTestProgram_OnTestStopped()
        {
            StopTests();
            // Results are uploaded in tester mode, and in supervisor mode only when the shop-floor
            // service in use is the local SFCS_LOCAL type.
            try
            {
                //upload result to shopfloor.
                if (!MTKTestProgram.SupervisorMode || (SFCS.GetSFCS(Logger).GetType().ToString() == "BravoNix.SFCS_LOCAL"))
                    UploadResult();
            }
            catch (Exception ee)
            {
                // Upload failures are shown to the user and do not stop the deferred table update
                // below.
                MessageBox.Show("shopfloor error" + ee.Message);
            }
            // The DUT table change that PreferencesMenuItem_Click deferred until the tests stop.
            if (UpdateTestInfo)
            {
                UpdateTestInfo = false;
                // SetupDUTRelated rebuilds controls, so it is run on the form thread.
                Invoke(new MethodInvoker(SetupDUTRelated));
            }
        }

        /// <summary>
        /// Scrolls a grid so the current row sits near the middle of the visible rows. With 10
        /// visible rows the padding is 5: row 12 makes row 7 the first shown, and row 3 scrolls to
        /// the top.
        /// </summary>
        private void ScrollIfRequired(DataGridView DGVToScroll, int CurrentRow)
        {
            int RowPadding = DGVToScroll.DisplayedRowCount(false) / 2;
            if (CurrentRow > RowPadding)
                this.Invoke(new MethodInvoker(delegate () { DGVToScroll.FirstDisplayedScrollingRowIndex = CurrentRow - RowPadding; }));
            else
                this.Invoke(new MethodInvoker(delegate () { DGVToScroll.FirstDisplayedScrollingRowIndex = 0; }));
        }

        /// <summary>
        /// Only the empty-program error gets a message; every other error value is ignored here.
        /// </summary>
        private void MTKTestProgram_OnTestProgramRunError(TestManagerError Error, string Message)
        {
            if (Error == TestManagerError.TestProgramEmpty)
            {
                MessageBox.Show("Test program empty. Plese add tests to the current test program (Edit > Test Program).", "Information",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Prepares one DUT before its tests start. The DUT's serial port is handed to the program,
        /// its row is selected and marked as testing, and every test row is reset to Queued. When
        /// several DUTs share the DUT multiplexer and an Anritsu test is present, the multiplexer
        /// is checked first.
        /// </summary>
        private void MTKTestProgram_OnNextIteration(int CurrentDUT)
        {
            #region Trial to Find and Attach DUT Serial Port
            // -1 is handled as the moment to scan and attach all serial ports; no DUT row is
            // prepared.
            if (CurrentDUT == -1)
            {
                this.Invoke(new MethodInvoker(delegate () { CheckAllSerialPorts(true); }));
                return;
            }

            ScrollIfRequired(DUTInfoDataGridView, CurrentDUT); // DUT grid scroll management

            // Each step goes through a blocking Invoke, so the DUT port is attached before any
            // test of this iteration uses it.
            this.Invoke(new MethodInvoker(delegate () { MTKTestProgram.DUTPort = DUTSerialPorts[CurrentDUT]; })); // connect DUT port to test program
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.ClearSelection(); })); // reset selected DUT indication
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.Rows[CurrentDUT].Selected = true; })); // select the DUT being tested

            this.Invoke(new MethodInvoker(delegate () // initialize DUT row cell values
                { DUTInfoDataGridView.Rows[CurrentDUT].Cells[DUTGridColName_Status].Style = new DataGridViewCellStyle { ForeColor = Color.Black }; }));
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.Rows[CurrentDUT].Cells[DUTGridColName_Status].Value = "Testing..."; }));
            this.Invoke(new MethodInvoker(delegate () { TestProgramGridView.ClearSelection(); })); // reset selected test program indication
            // Invoke waits for each delegate to finish, so the AllTestIndex each one captures is
            // read before the loop moves on.
            for (int AllTestIndex = 0; AllTestIndex < MTKTestProgram.TestProgram.Count; AllTestIndex++) // initialize Test Program row cell values
            {
                this.Invoke(new MethodInvoker(delegate () {
                    TestProgramGridView.Rows[AllTestIndex].Cells["Status"].Style =
                        new DataGridViewCellStyle { ForeColor = Color.Black, BackColor = Color.White }; }));
                this.Invoke(new MethodInvoker(delegate () { TestProgramGridView.Rows[AllTestIndex].Cells["Status"].Value = "Queued"; }));
            }
            #endregion

            #region ClearTheDUTbeforeEachIteration
            // The multiplexer is cleared only when a connection dialog was just confirmed here. If
            // its port was already open, ClearDUT stays false and no clear command is sent.
            bool ClearDUT = false;
            if (Properties.Settings.Default.NumDUTs > 1 && MTKTestProgram.IsAnritsuTestPresent())
            {
                if (!DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                {
                    Logger.PrintLog(this, "DUT Multiplexer not connected.", LogDetailLevel.LogRelevant);
                    DialogResult MultiplexerDialogResult = DialogResult.None;
                    // The dialog is shown on the form thread, and its result is copied out through
                    // the captured variable.
                    this.Invoke(new MethodInvoker(delegate () { MultiplexerDialogResult = DUTSelectSerialPortDialog.ShowDialog(); }));//For connecting the DUT Multiplexer Mod for the Anritsu Test.
                    // Cancelling the connection stops the whole run.
                    if (MultiplexerDialogResult == DialogResult.Cancel)
                    {
                        StopTests();
                        ClearDUT = false;
                    }
                    else
                    {
                        // The chosen port name is saved to the settings, so the next start reuses
                        // it.
                        Properties.Settings.Default.DUTMultiplexerSerialPort = DUTSelectSerialPortDialog.DeviceSerialPort.PortName;
                        Properties.Settings.Default.Save();
                        ClearDUT = true;
                    }
                }
            }
            else
                ClearDUT = false;

            if (ClearDUT)
            {
                // output stays 0 when the read times out, so a silent multiplexer counts as a
                // wrong reply below.
                int output = 0;
                // The multiplexer is sent "G" and must answer 'g'. The 10 ms sleep gives it time
                // to reply before the single character is read.
                this.Invoke(new MethodInvoker(delegate () { DUTSelectSerialPortDialog.DeviceSerialPort.Write("G"); }));
                try
                {
                    Thread.Sleep(10);
                    this.Invoke(new MethodInvoker(delegate () { output = DUTSelectSerialPortDialog.DeviceSerialPort.ReadChar(); }));
                }
                catch { } // do nothing on timeout
                // Any other reply or no reply marks the overall result as failed and stops the
                // run.
                if (output != 'g')
                {
                    MTKTestProgram_OnOverallFail();
                    StopTests();
                }

            }
            #endregion
        }
        /// <summary>
        /// In per-DUT log mode, writes one result file for the DUT just finished, unless that DUT
        /// is being ignored. For DUT index 0 with "ABC" in cell 1 and no errors, the name becomes
        /// PASS_DUT#1_ABC_Results before GenerateTestResultsFileName turns it into a file name.
        /// </summary>
        private void MTKTestProgram_OnCurrentIterationComplete(int CurrentDUT)
        {
            if (Properties.Settings.Default.AutoLogTestsSetting == "DUT" &&
                MTKTestProgram.DUTOverallTestErrors[CurrentDUT] != MTKTestError.IgnoringDUT)
            {
                // The ?. gives an empty string when cell 1 has no value, so the name still forms,
                // as in DUT#1__Results.
                string logFileName = "DUT#" + (CurrentDUT + 1).ToString() + "_"
                    + DUTInfoDataGridView.Rows[CurrentDUT].Cells[1].Value?.ToString() + "_Results";
                if (MTKTestProgram.DUTOverallTestErrors[CurrentDUT] == MTKTestError.NoError)
                    logFileName = "PASS_" + logFileName;
                else
                    logFileName = "FAIL_" + logFileName;
                logFileName = Logger.GenerateTestResultsFileName(logFileName);
                Logger.LogTestResults(logFileName, MTKTestProgram.CollectTestResults(CurrentDUT));
            }
        }

        /// <summary>
        /// Highlights the test about to run and sets its status cell to Running..., each step on
        /// the form thread.
        /// </summary>
        private void SetupSelection(int CurrentTest)
        {
            this.Invoke(new MethodInvoker(delegate () { TestProgramGridView.ClearSelection(); }));
            this.Invoke(new MethodInvoker(delegate () { TestProgramGridView.Rows[CurrentTest].Selected = true; }));
            this.Invoke(new MethodInvoker(delegate ()
            { TestProgramGridView.Rows[CurrentTest].Cells[DUTGridColName_Status].Value = "Running..."; }));
        }

        /// <summary>
        /// Prepares the form for the next test. The status bar shows progress, for example "Running
        /// test 3/5" for index 2 of 5, the test row is scrolled to and selected, and the status
        /// handlers are hooked up. For Anritsu and crystal calibration tests, the current DUT is
        /// also selected on the multiplexer.
        /// </summary>
        private void MTKTestProgram_OnNextTest(int CurrentTest)
        {
            string DUTIndexHex;
            BackupAndApplyAppStatus("Running test " + (CurrentTest + 1).ToString() + "/" + MTKTestProgram.TestProgram.Count.ToString());

            ScrollIfRequired(TestProgramGridView, CurrentTest);// Test program grid scroll management
            SetupSelection(CurrentTest);                        // Setting the Selection

            // Get Test Array Type and Instance accordingly
            string TestType = MTKTestProgram.TestProgram[CurrentTest].GetType().Name;
            // Handlers are chosen by the runtime type name of the test.
            if (TestType == "MTKTestProgramAll")
            {
                // Removing a delegate that was never added does nothing, so remove-then-add leaves
                // exactly one subscription however often a test runs.
                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate -= new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate += new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);

                ((MTKTestProgramAll)MTKTestProgram.TestProgram[CurrentTest]).OnNumTestStatusUpdate -= new MTKTestProgramAll.NumTestStatusUpdateEventHandler(BelmeRix_MTK_OnNumTestStatusUpdate);
                ((MTKTestProgramAll)MTKTestProgram.TestProgram[CurrentTest]).OnNumTestStatusUpdate += new MTKTestProgramAll.NumTestStatusUpdateEventHandler(BelmeRix_MTK_OnNumTestStatusUpdate);
            }
            else if (TestType == "MTKPSoCProgrammer" || TestType == "MTKBCMProgrammer")
            {
                // For programmer tests, status also comes from the programmer object of the
                // current DUT, so it is hooked up as well.
                DUTProgrammers[MTKTestProgram.CurrentDUT].OnTestStatusUpdate -= new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
                DUTProgrammers[MTKTestProgram.CurrentDUT].OnTestStatusUpdate += new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);

                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate -= new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate += new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
            }
            else// if others
            {
                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate -= new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
                MTKTestProgram.TestProgram[CurrentTest].OnTestStatusUpdate += new MTKTest.TestStatusUpdateEventHandler(BelmeRix_MTK_OnTestStatusUpdate);
            }
            #region Scan the DUT if ANRITSU test happens
            if (TestType == "MTKTestAnritsu" || TestType == "MTKTestXOCalibration")
            {
                // The multiplexer is used when more than one DUT is configured or when its port is
                // already open.
                if (Properties.Settings.Default.NumDUTs > 1 || DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                {
                    bool ClearDUT = true;
                    // If the port is closed, the operator is asked to connect it. Cancel stops the
                    // run and skips the DUT selection.
                    if (!DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                    {
                        Logger.PrintLog(this, "DUT Multiplexer not connected.", LogDetailLevel.LogRelevant);
                        if (DUTSelectSerialPortDialog.ShowDialog() == DialogResult.Cancel)
                        {
                            StopTests();
                            ClearDUT = false;
                        }
                        else
                        {
                            Properties.Settings.Default.DUTMultiplexerSerialPort = DUTSelectSerialPortDialog.DeviceSerialPort.PortName;
                            Properties.Settings.Default.Save();
                        }
                    }
                    if (ClearDUT)
                    {
                        int output = 0;
                        // The DUT index is sent as a single uppercase hexadecimal digit, for
                        // example 10 becomes "A". From 16 on, the text has two digits.
                        DUTIndexHex = (MTKTestProgram.CurrentDUT).ToString("X1");
                        this.Invoke(new MethodInvoker(delegate () { DUTSelectSerialPortDialog.DeviceSerialPort.Write(DUTIndexHex); }));
                        try
                        {
                            // The 10 ms pause lets the multiplexer answer before one character is
                            // read. A timeout is swallowed and leaves output at 0.
                            Thread.Sleep(10);
                            this.Invoke(new MethodInvoker(delegate () { output = DUTSelectSerialPortDialog.DeviceSerialPort.ReadChar(); }));
                        }
                        catch { } // do nothing on timeout
                        if (output == 103)
                        {
                            MTKTestProgram_OnOverallFail();
                            StopTests();
                        }
                    }
                }
            }
            #endregion
            // Clear All Test Results  if Auto logging "test" is chosen
            if (Properties.Settings.Default.AutoLogTestsSetting == "test")
            {
                // In per-test log mode, stored results are cleared before each test, so the log
                // written when it completes holds only that test.
                MTKTestProgram.ClearTestResults(false);
            }
        }
        /// <summary>
        /// Runs after each test. In per-test log mode, it writes that test's results, and after an
        /// Anritsu or crystal calibration test it sends the multiplexer its clear command.
        /// </summary>
        public void MTKTestProgram_OnTestComplete()
        {
            string TestType = MTKTestProgram.TestProgram[MTKTestProgram.CurrentTestIndex].GetType().Name;
            // Logs Test result if auto logging "test" is chosen
            if (Properties.Settings.Default.AutoLogTestsSetting == "test")
            {
                // Passing -1 collects results without choosing a single DUT. An empty or null list
                // writes no file.
                List<MTKTestResult> Results = MTKTestProgram.CollectTestResults(-1);
                if (Results != null && Results.Count > 0)
                {
                    // For DUT index 0 and test index 2 of type MTKTestAnritsu, the name is
                    // Test#1-3_MTKTestAnritsu_Results.
                    string name = "Test#" + (MTKTestProgram.CurrentDUT + 1).ToString()
                                            + "-" + (MTKTestProgram.CurrentTestIndex + 1).ToString() + "_" + TestType + "_Results";
                    name = Logger.GenerateTestResultsFileName(name);
                    Logger.LogTestResults(name, Results);
                }
            }
            #region Resetting the DUT after ANRITSU test.
            if (TestType == "MTKTestAnritsu" || TestType == "MTKTestXOCalibration")
            {
                // Same condition as the DUT selection in MTKTestProgram_OnNextTest, so a
                // multiplexer that received a DUT index also receives the clear command.
                if (Properties.Settings.Default.NumDUTs > 1 || DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                {
                    bool ClearDUT = true;
                    if (!DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                    {
                        Logger.PrintLog(this, "DUT Multiplexer not connected.", LogDetailLevel.LogRelevant);
                        if (DUTSelectSerialPortDialog.ShowDialog() == DialogResult.Cancel)
                        {
                            StopTests();
                            ClearDUT = false;
                        }
                        Properties.Settings.Default.DUTMultiplexerSerialPort = DUTSelectSerialPortDialog.DeviceSerialPort.PortName;
                        Properties.Settings.Default.Save();
                    }
                    if (ClearDUT)
                    {
                        // output stays 0 when the read times out, which counts as a wrong reply
                        // below.
                        int output = 0;
                        // "G" is the clear command. The 10 ms pause lets the multiplexer answer
                        // before one character is read.
                        this.Invoke(new MethodInvoker(delegate () { DUTSelectSerialPortDialog.DeviceSerialPort.Write("G"); }));
                        try
                        {
                            Thread.Sleep(10);
                            this.Invoke(new MethodInvoker(delegate () { output = DUTSelectSerialPortDialog.DeviceSerialPort.ReadChar(); }));
                        }
                        catch { } // do nothing on timeout
                        // 103 is the character code of 'g'. Any other reply, or none, marks the
                        // overall result as failed and stops the run.
                        if (output != 103)
                        {
                            MTKTestProgram_OnOverallFail();
                            StopTests();
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Writes a status message from the programming item into the status cell of DUT row index,
        /// on the form thread.
        /// </summary>
        public void BelmeRix_MTK_OnNumTestStatusUpdate(int index, string Message)
        {
            this.Invoke(new MethodInvoker(delegate () { DUTInfoDataGridView.Rows[index].Cells[DUTGridColName_Status].Value = Message; }));
        }
        #endregion
    }
}
