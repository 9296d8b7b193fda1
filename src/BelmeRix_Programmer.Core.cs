/*
 * Sets up the main window and wires its menus and buttons to the test engine, which runs a test
 * program on a background thread. The constructor goes in order: logger, then the host, DUT and
 * multiplexer serial port dialogs, then nine DUT ports each paired with a programmer, then the
 * engine and its event handlers, then saved settings, advancing the splash screen at each step.
 * Loading, saving and closing a program all end in OnTestProgramFileChanged, which resets the
 * per-DUT status and redraws the window. The engine's events arrive on the test thread, so the
 * handlers marshal onto the UI thread before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using BravoNix.Properties;

namespace BravoNix
{
    /// <summary>
    /// The main window's parts, its start-up, and the code that joins its controls to the test
    /// program engine (MTKTestProgram).
    /// </summary>
    public partial class BelmeRix_Programmer : Form
    {
        private delegate void SetVoidCallback();

        /// <summary>
        /// The running status passed to ToggleComponentsByRunningStatus: 0 idle, 1 stopped,
        /// 2 running, DEFAULT_EDITABLE idle with the program edited in the window.
        /// </summary>
        private static class RunningState
        {
            public const int RUNNING = 2;
            public const int DEFAULT_EDITABLE = 10;
        }

        private LogManager Logger;
        private SerialPortSettingsDialog MTKSerialPortDialog;
        private SerialPortSettingsDialog DUTSerialPortDialog;
        private SerialPortSettingsDialog DUTSelectSerialPortDialog;
        /// <summary>
        /// DUTSerialPorts and DUTProgrammers are parallel lists. Index i of one belongs to index i
        /// of the other, and the constructor builds nine of each.
        /// </summary>
        private List<MTKSerialPort> DUTSerialPorts = new List<MTKSerialPort>();
        private List<MTKBCMProgrammer> DUTProgrammers = new List<MTKBCMProgrammer>();
        /// <summary>
        /// Holds one slot per DUT, indexed by the engine's CurrentDUT. A slot stays null until the
        /// first status for that DUT arrives. The whole array is replaced at each run start and
        /// each program change, which drops older results.
        /// </summary>
        private List<MTKTestStatus>[] DUT_TestStatus = new List<MTKTestStatus>[MTKTestManager.MaxDUTs];
        private MTKTestManager MTKTestProgram;
        private PreferencesDialog MTKPreferences;
        private BelmeRixProgSplashScreen SplashScreen;
        /// <summary>
        /// Marked as a background thread when created, so a run still in progress does not keep the
        /// process alive after the window closes.
        /// </summary>
        private Thread TestThread;
        private bool AdminMode;
        private bool ShowProgKit;
        private string TesterID;
        private int RunCount;
        private int SerialNmberAuto;
        private bool UserInputHooked;
        private bool UpdateTestInfo;
        private int NumDUTsBackup;
        private int MFIDCheckBoxClickCnt;
        private int BDACheckBoxClickCnt;
        private string AppStatBackup = "Idle";
        private Color DefaultApplicationModeColor;
        private ToolStripMenuItem RecentFile1, RecentFile2, RecentFile3, RecentFile4, RecentFile5;

        private int DUTGridCol_ID, DUTGridCol_Status, DUTGridCol_Prog, DUTGridCol_Port;
        private string DUTGridColName_Dev, DUTGridColName_ID, DUTGridColName_Status, DUTGridColName_Prog, DUTGridColName_Port;
        private int DUTInfoDataGridFlexColumn, DUTInfoDataGridFlexColumnWidth;
        private string DUTInfoDataGridFlexColumnName;
        private int TestProgramGridViewColumn1Width;

        public BelmeRix_Programmer(BelmeRixProgSplashScreen Splash)
        {
            SplashScreen = Splash;
            SplashScreen.LoadMessage = "Building the window...";
            InitializeComponent();
            // Read after InitializeComponent, because the designer's colour is only set on the
            // control from that point on.
            DefaultApplicationModeColor = ApplicationMode.BackColor;

            Logger = new LogManager();
            // Log lines can be printed from the test thread, so AppendLog posts them to the UI
            // thread instead of writing to the text box directly.
            Logger.OnLogPrint += AppendLog;
            Logger.EnableTestResultLogging = Settings.Default.AutoLogTests;
            WICEDHexFile.Log = Logger;
            // This is true only when the process's Windows identity is in the built-in
            // Administrators role. ShowComponentsByRunAs takes a flag of this kind.
            AdminMode = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            TesterID = Environment.MachineName;
            SplashScreen.LoadStatus = 20;

            SplashScreen.LoadMessage = "Setting up serial ports...";
            MTKSerialPortDialog = new SerialPortSettingsDialog(Logger) { ID = 1, Text = "Host Serial Port Setting", CloseOnConnect = Settings.Default.CloseSerialDialog };
            MTKSerialPortDialog.DeviceSerialPort.MTKHost = true;
            MTKSerialPortDialog.OnHostConnectionStatusChange += MTKSerialPortDialog_OnHostConnectionStatusChange;
            DUTSerialPortDialog = new SerialPortSettingsDialog(Logger) { ID = 2, Text = "DUT Serial Port Setting", CheckDUTPresence = true, SerialPortType = PortType.DUT, AutoVerifyON = true, CloseOnConnect = Settings.Default.CloseSerialDialog };
            DUTSerialPortDialog.OnDUTConnectionStatusChange += DUTSerialPortDialog_OnDUTConnectionStatusChange;
            DUTSelectSerialPortDialog = new SerialPortSettingsDialog(Logger) { ID = 3, Text = "DUT Multiplexer Serial Port Setting", CloseOnConnect = Settings.Default.CloseSerialDialog };
            // The multiplexer port is connected only when a port name was saved. The helper
            // receives the port only if that connection left it open.
            if (Settings.Default.DUTMultiplexerSerialPort != "")
                DUTSelectSerialPortDialog.FindAndConnectPortByName(Settings.Default.DUTMultiplexerSerialPort);
            if (DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
                MTKBCMHelper.SetSerialPort(DUTSelectSerialPortDialog.DeviceSerialPort, Logger, this);
            // One port and one programmer for each DUT setting, DUTSerialPort0 to DUTSerialPort8.
            for (int i = 0; i < 9; i++)
            {
                DUTSerialPorts.Add(new MTKSerialPort(Logger));
                DUTProgrammers.Add(new MTKBCMProgrammer(Logger, MTKSerialPortDialog.DeviceSerialPort, DUTSerialPorts[i]));
            }
            // This runs after the loop, because it receives the whole list of nine ports.
            MTKBCMHelper.InitDutPorts(DUTSerialPorts, "auto", Logger, this);
            SplashScreen.LoadStatus = 40;

            SplashScreen.LoadMessage = "Setting up the test program...";
            // The engine drives the host port and the port of the DUT dialog, not the nine per-DUT
            // ports.
            MTKTestProgram = new MTKTestManager(Logger, MTKSerialPortDialog.DeviceSerialPort, DUTSerialPortDialog.DeviceSerialPort);
            MTKTestProgram.IgnoreDUT = Settings.Default.IgnoreDUTs;
            MTKTestProgram.OnNextIteration += MTKTestProgram_OnNextIteration;
            MTKTestProgram.OnNextTest += MTKTestProgram_OnNextTest;
            MTKTestProgram.OnTestComplete += MTKTestProgram_OnTestComplete;
            MTKTestProgram.OnCurrentIterationComplete += MTKTestProgram_OnCurrentIterationComplete;
            // Both handlers are attached to the same event and run in the order they were added,
            // so the iteration handler runs before ShowDUTResult.
            MTKTestProgram.OnCurrentIterationComplete += ShowDUTResult;
            MTKTestProgram.OnTestStopped += MTKTestProgram_OnTestStopped;
            MTKTestProgram.OnTestProgramRunError += MTKTestProgram_OnTestProgramRunError;
            MTKTestProgram.OnOverallFail += MTKTestProgram_OnOverallFail;
            MTKPreferences = new PreferencesDialog();
            SplashScreen.LoadStatus = 60;

            SplashScreen.LoadMessage = "Loading settings...";
            // The combo box is filled before the default family is chosen, so setting SelectedItem
            // can match an entry.
            foreach (VELLELORDutProperties Dut in VELLELORDutProperties.SupportedDuts)
                DevFamilyComboBox.Items.Add(Dut.ModuleName);
            ProgBoardParams.SelectDefaultProgrammingBoard(Settings.Default.ProgrammingBoard);
            VELLELORDutProperties.SelectDefaultDutProperties(Settings.Default.ProductName);
            DevFamilyComboBox.SelectedItem = VELLELORDutProperties.Default.ModuleName;
            // The handler is called directly, so the family-dependent controls are set up whether
            // or not changing the selection raised the event.
            DevFamilyComboBox_SelectedIndexChanged(null, EventArgs.Empty);
            BDATextBox.Text = Settings.Default.BDA;
            RandomBDAMaskTextBox.Text = Settings.Default.BDARandomMask;
            GenRandomBDACheckBox.Checked = Settings.Default.BDARandom;
            AutoIncrementBDACheckBox.Checked = Settings.Default.BDAIncrement;
            InitializeRecentlyOpened();
            // This is subscribed only after the defaults were chosen, so the start-up selection
            // made above never reaches this handler.
            VELLELORDutProperties.OnDefaultDutPropertyChange += VELLELORDutProperties_OnDefaultDutPropertyChange;
            FileMenuItem.DropDownOpening += FileOrEditMenuItem_DropDownOpening;
            EditMenuItem.DropDownOpening += FileOrEditMenuItem_DropDownOpening;
            SplashScreen.LoadStatus = 100;
        }

        /// <summary>
        /// A new device family sets the programming options as at start for that family, and the
        /// test grid shows the program, which then holds a Program item if it had none.
        /// </summary>
        private void VELLELORDutProperties_OnDefaultDutPropertyChange()
        {
            RefreshGUIByTestItem(null);
            PopulateTestInfo(MTKTestProgram.TestProgram);
        }

        private void AppendLog(string Line)
        {
            // Lines logged before the window handle exists, or after the window is disposed, are
            // dropped. BeginInvoke needs a live handle.
            if (!IsHandleCreated || IsDisposed)
                return;
            // BeginInvoke does not wait, so a thread that logs is never blocked by a busy UI
            // thread.
            BeginInvoke(new MethodInvoker(delegate { LogTextBox.AppendText(Line + Environment.NewLine); }));
        }

        private void LoadDefaultProgram()
        {
            CreateDefaultTestProgram();
            MTKTestProgram.IsFileLoaded = false;
            // The default program counts as saved and has no file name. Closing it logs nothing,
            // and saving it always asks for a file.
            MTKTestProgram.IsFileSaved = true;
            MTKTestProgram.FullFileName = "";
            MTKTestProgram.TestFileName = "";
            OnTestProgramFileChanged();
        }

        /// <summary>
        /// Shows the program now held by the engine: its settings, its tests and its file.
        /// </summary>
        private void OnTestProgramFileChanged()
        {
            // A fresh array, so statuses from the previous program never show against the new one.
            DUT_TestStatus = new List<MTKTestStatus>[MTKTestManager.MaxDUTs];
            RefreshGUIByTestItem(null);
            PopulateTestInfo(MTKTestProgram.TestProgram);
            // For example, "BravoNix Programmer - board.xml" while a file is loaded, and just
            // "BravoNix Programmer" for the default program.
            Text = "BravoNix Programmer" + (MTKTestProgram.IsFileLoaded ? " - " + MTKTestProgram.TestFileName : "");
            CloseTestProgramMenuItem.Enabled = MTKTestProgram.IsFileLoaded;
        }

        /// <summary>
        /// Opens a test program file: FileName when FromPath is set, else the one the user picks.
        /// </summary>
        private void LoadTest(bool FromPath, string FileName = null)
        {
            if (!FromPath)
            {
                OpenFileDialog OpenDialog = new OpenFileDialog() { Filter = "Test Programs (*.xml)|*.xml|All Files (*.*)|*.*" };
                // Cancelling the file dialog leaves the current program and the window untouched.
                if (OpenDialog.ShowDialog() != DialogResult.OK)
                    return;
                FileName = OpenDialog.FileName;
            }
            // On failure the window is not refreshed and the recent-file list is not changed.
            if (!MTKTestProgram.LoadTestProgram(FileName))
            {
                MessageBox.Show("Failed to open " + FileName + ", see log window for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Logger.PrintLog(this, "Test program " + FileName + " opened.", LogDetailLevel.LogRelevant);
            OnTestProgramFileChanged();
            PushRecentlyOpened();
        }

        /// <summary>
        /// Saves the program, into a file the user picks with SaveAs or when it has none yet.
        /// Returns whether it was saved.
        /// </summary>
        private bool SaveTest(bool SaveAs)
        {
            // If this returns false, nothing is saved and no file dialog appears.
            if (!RefreshTestItemByGUI(null, true))
                return false;
            string FileName = MTKTestProgram.FullFileName;
            // A file is asked for when SaveAs is set, when no file is loaded (the default
            // program), or when the path is empty. The dialog starts with the current file name.
            if (SaveAs || !MTKTestProgram.IsFileLoaded || FileName == "")
            {
                SaveFileDialog SaveDialog = new SaveFileDialog() { Filter = "Test Programs (*.xml)|*.xml|All Files (*.*)|*.*", FileName = MTKTestProgram.TestFileName };
                if (SaveDialog.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = SaveDialog.FileName;
            }
            if (!MTKTestProgram.SaveTestProgram(FileName))
            {
                MessageBox.Show("Failed to save " + FileName + ", see log window for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            Logger.PrintLog(this, "Test program saved to " + FileName + ".", LogDetailLevel.LogRelevant);
            OnTestProgramFileChanged();
            PushRecentlyOpened();
            return true;
        }

        private void CloseTestProgram()
        {
            // Unsaved changes to a loaded file are only logged, never asked about, before the
            // default program replaces them.
            if (MTKTestProgram.IsFileLoaded && !MTKTestProgram.IsFileSaved)
                Logger.PrintLog(this, MTKTestProgram.TestFileName + " closed without saving its changes.", LogDetailLevel.LogRelevant);
            LoadDefaultProgram();
        }

        private void NewTestProgramMenuItem_Click(object sender, EventArgs e)
        {
            // New and Close behave the same: both replace the current program with the default
            // one.
            CloseTestProgram();
        }

        private void LoadTestMenuItem_Click(object sender, EventArgs e)
        {
            LoadTest(false);
        }

        private void SaveTestMenuItem_Click(object sender, EventArgs e)
        {
            SaveTest(false);
        }

        private void SaveTestProgramAsMenuItem_Click(object sender, EventArgs e)
        {
            SaveTest(true);
        }

        private void CloseTestProgramMenuItem_Click(object sender, EventArgs e)
        {
            CloseTestProgram();
        }

        private void AnyRecentFileMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item's caption is used as the path to load.
            LoadTest(true, ((ToolStripMenuItem)sender).Text);
        }

        /// <summary>
        /// Enables the controls for the running status (see RunningState); a change made in the
        /// window marks the program edited, a changed program is shown again.
        /// </summary>
        private void ToggleComponentsByRunningStatus(int RunningStatus, ToogleAction Action)
        {
            // Only RUNNING disables editing. Idle, stopped and DEFAULT_EDITABLE all leave the
            // tabs, Run and File enabled.
            bool Running = (RunningStatus == RunningState.RUNNING);
            TabControlContent.Enabled = !Running;
            RunButton.Enabled = !Running;
            PauseButton.Enabled = Running;
            StopButton.Enabled = Running;
            FileMenuItem.Enabled = !Running;
            // TestProgramGUIEdited marks the program edited and enables both save items, whatever
            // the running status.
            if (Action == ToogleAction.TestProgramGUIEdited)
            {
                MTKTestProgram.TestProgramEdited();
                SaveTestMenuItem.Enabled = true;
                SaveTestProgramAsMenuItem.Enabled = true;
            }
            else if (Action == ToogleAction.TestProgramChanged && RunningStatus == RunningState.DEFAULT_EDITABLE)
            {
                RefreshGUIByTestItem(null);
            }
        }

        /// <summary>
        /// Operators see the options that only an administrator may set when a program has them on.
        /// </summary>
        private void ShowComponentsByRunAs(bool Admin)
        {
            // Example: for an operator, an unchecked Keep MFID box is hidden, but a checked one
            // stays visible so the operator can see it is on.
            KeepMFIDCheckBox.Visible = Admin || KeepMFIDCheckBox.Checked;
            KeepBDACheckBox.Visible = Admin || KeepBDACheckBox.Checked;
            ApplicationMode.Text = Admin ? "Tester (Admin)" : "Tester";
        }

        private void RunButton_Click(object sender, EventArgs e)
        {
            // Pausing counts as paused, so pressing Run before a pause has finished resumes the
            // run instead of starting a second one.
            if (MTKTestProgram.TestProgramStatus == TestProgramState.Paused || MTKTestProgram.TestProgramStatus == TestProgramState.Pausing)
            {
                MTKTestProgram.ResumeTestProgram();
                FileMenuItem.Enabled = false;
                EditMenuItem.Enabled = false;
                PauseButton.Enabled = true;
                ApplicationStatus.Text = "Running...";
                // The return skips the window check, the run counter and the status reset; the
                // existing thread simply carries on.
                return;
            }
            if (!RefreshTestItemByGUI(null, true))
                return;
            MTKSerialPortDialog.StopCheckingConnectionStatus();
            DUTSerialPortDialog.StopCheckingConnectionStatus();
            // Counts runs started since launch; resuming a paused run does not count.
            RunCount++;
            // These settings are read again at each run, so changes to the preferences take effect
            // on the next run.
            Logger.EnableTestResultLogging = Settings.Default.AutoLogTests;
            MTKTestProgram.IgnoreDUT = Settings.Default.IgnoreDUTs;
            DUT_TestStatus = new List<MTKTestStatus>[MTKTestManager.MaxDUTs];
            // Only the first NumDUTs rows are reset and their port buttons locked, so the grid
            // must have at least that many rows.
            for (int i = 0; i < Settings.Default.NumDUTs; i++)
            {
                DUTInfoDataGridView.Rows[i].Cells[DUTGridColName_Status].Value = "Queued";
                DUTInfoDataGridView[DUTGridColName_Port, i].ReadOnly = true;
                ((DataGridViewDisableButtonCell)DUTInfoDataGridView[DUTGridColName_Port, i]).Enabled = false;
            }
            // Passing ToogleAction.Stop takes neither the edit branch nor the redraw branch; the
            // call only switches the controls to the running layout.
            ToggleComponentsByRunningStatus(RunningState.RUNNING, ToogleAction.Stop);
            EditMenuItem.Enabled = false;
            ApplicationStatus.Text = "Running...";
            Logger.PrintLog(this, "Run #" + RunCount.ToString() + " started.", LogDetailLevel.LogRelevant);
            // NumDUTs is copied into a local before the lambda, so the thread uses the value from
            // the moment Run was clicked.
            int NumDUTs = Settings.Default.NumDUTs;
            TestThread = new Thread(() => MTKTestProgram.RunTestProgram(NumDUTs)) { IsBackground = true };
            TestThread.Start();
        }

        private void PauseButton_Click(object sender, EventArgs e)
        {
            MTKTestProgram.PauseTestProgram();
            PauseButton.Enabled = false;
            RunButton.Enabled = true;
            ApplicationStatus.Text = "Paused";
            // The menus are enabled again here, and the direct call below then narrows them at
            // once to what a paused run allows.
            FileMenuItem.Enabled = true;
            EditMenuItem.Enabled = true;
            FileOrEditMenuItem_DropDownOpening(sender, e);
        }

        /// <summary>
        /// While a run is paused the File and Edit menus offer only Supervisor Mode, and what
        /// SupervisoryMode allows once the run has paused.
        /// </summary>
        private void FileOrEditMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Once the run has stopped, this handler leaves the menu items as they are.
            if (MTKTestProgram.TestProgramStatus == TestProgramState.Stopped)
                return;
            foreach (ToolStripItem Item in FileMenuItem.DropDownItems.Cast<ToolStripItem>().Concat(EditMenuItem.DropDownItems.Cast<ToolStripItem>()))
                Item.Enabled = (Item == SupervisorModeMenuItem);
            if (SupervisorModeMenuItem.Checked)
                SupervisoryMode(true);
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            // The run ends after the current test and then reports OnTestStopped.
            MTKTestProgram.StopTestProgram();
            ApplicationStatus.Text = "Stopping...";
        }

        private void TestStatusUpdate(int TestIndex, MTKTestMessageType MessageType, string Message)
        {
            if (InvokeRequired)
            {
                // Invoke waits, so the test thread blocks until the cell has been updated.
                Invoke(new MethodInvoker(delegate { TestStatusUpdate(TestIndex, MessageType, Message); }));
                return;
            }
            // A test index beyond the grid's rows is ignored instead of throwing.
            if (TestIndex >= TestProgramGridView.Rows.Count)
                return;
            DataGridViewCell Cell = TestProgramGridView.Rows[TestIndex].Cells["Status"];
            Cell.Value = Message;
            // Success shows green, Failure red, and Information black.
            Cell.Style.ForeColor = (MessageType == MTKTestMessageType.Success) ? Color.Green : (MessageType == MTKTestMessageType.Failure) ? Color.Red : Color.Black;
        }

        /// <summary>
        /// A status of the test that runs on the current DUT: kept for the DUT and shown.
        /// </summary>
        public void BelmeRix_MTK_OnTestStatusUpdate(MTKTestMessageType MessageType, string Message)
        {
            // Both values are read at the moment the event fires, on whichever thread raised it.
            int DUT = MTKTestProgram.CurrentDUT;
            int Test = MTKTestProgram.CurrentTestIndex;
            if (DUT_TestStatus[DUT] == null)
                DUT_TestStatus[DUT] = Enumerable.Range(0, MTKTestProgram.TestCaseCount).Select(i => new MTKTestStatus(MTKTestMessageType.Information, "Queued")).ToList();
            // The list length is fixed when the list is created, so an index beyond it is shown in
            // the grid but not stored.
            if (Test < DUT_TestStatus[DUT].Count)
                DUT_TestStatus[DUT][Test] = new MTKTestStatus(MessageType, Message);
            TestStatusUpdate(Test, MessageType, Message);
        }

        private void SetDUTResult(int DUT, string Result, Color ResultColor)
        {
            // Invoke is always used, so this can be called from the test thread; it needs the
            // window handle to exist.
            Invoke(new MethodInvoker(delegate
            {
                DUTInfoDataGridView.Rows[DUT].Cells[DUTGridColName_Status].Value = Result;
                DUTInfoDataGridView.Rows[DUT].Cells[DUTGridColName_Status].Style.ForeColor = ResultColor;
            }));
        }

        private void MTKTestProgram_OnOverallFail()
        {
            // Marks the DUT FAIL as soon as the engine reports it. ShowDUTResult later writes the
            // final result into the same cell.
            SetDUTResult(MTKTestProgram.CurrentDUT, "FAIL", Color.Red);
        }

        /// <summary>
        /// Shows a DUT's overall result once all its tests ran, and the next BD address.
        /// </summary>
        private void ShowDUTResult(int CurrentDUT)
        {
            MTKTestError Error = MTKTestProgram.DUTOverallTestErrors[CurrentDUT];
            // NoError shows PASS in green, IgnoringDUT shows Ignored in gray, and any other error
            // shows FAIL in red.
            if (Error == MTKTestError.NoError)
                SetDUTResult(CurrentDUT, "PASS", Color.Green);
            else if (Error == MTKTestError.IgnoringDUT)
                SetDUTResult(CurrentDUT, "Ignored", Color.Gray);
            else
                SetDUTResult(CurrentDUT, "FAIL", Color.Red);
            // After each DUT's result, the box shows the generator's next address number,
            // converted to bytes and then to text.
            UpdateBDA(BDAGenerator.ConvertNum2BDA(BDAGenerator.BDAGen.NextBDANum));
        }

        private void UpdateBDA(byte[] BDA)
        {
            if (InvokeRequired)
            {
                // This can be reached from the test thread, so it calls itself again on the UI
                // thread.
                Invoke(new MethodInvoker(delegate { UpdateBDA(BDA); }));
                return;
            }
            BDATextBox.Text = BDAGenerator.GetTextFromByteArray(BDA);
        }

        /// <summary>
        /// Shows each DUT's port in the grid; with Reconnect, a closed port is connected again to
        /// the port saved for it.
        /// </summary>
        private void CheckAllSerialPorts(bool Reconnect)
        {
            for (int i = 0; i < Settings.Default.NumDUTs; i++)
            {
                // A port is reconnected only when it is closed and has a saved name, so ports that
                // are already open are never touched.
                if (Reconnect && !DUTSerialPorts[i].IsOpen && GetDUTSerialPortSettings(i) != "")
                {
                    // The DUT dialog is pointed at port i to connect it, and then its checking is
                    // stopped. After the loop, the dialog keeps the last port it was pointed at.
                    DUTSerialPortDialog.DeviceSerialPort = DUTSerialPorts[i];
                    DUTSerialPortDialog.FindAndConnectPortByName(GetDUTSerialPortSettings(i));
                    DUTSerialPortDialog.StopCheckingConnectionStatus();
                }
                // The cell shows the port name while the port is open, and "Configure..." as the
                // button caption otherwise.
                DUTInfoDataGridView[DUTGridColName_Port, i].Value = DUTSerialPorts[i].IsOpen ? DUTSerialPorts[i].PortName : "Configure...";
            }
        }

        /// <summary>
        /// Applies the selected device family's and board's baud rate and flow control to the open
        /// DUT ports.
        /// </summary>
        private void CheckAllOpenedSerialPortsProperties()
        {
            // Closed ports are skipped. Both values come from the currently selected device
            // family's properties.
            foreach (MTKSerialPort Port in DUTSerialPorts.Where(p => p.IsOpen))
            {
                Port.BaudRate = VELLELORDutProperties.Default.InitBaudrate;
                Port.FlowControl = VELLELORDutProperties.Default.FlowCtrlEnable;
            }
        }
    }
}
