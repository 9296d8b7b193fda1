/*
 * Drives the BelmeRix_Programmer window end to end. DeviceStandIn serves two DUT ports, a host
 * port and a board port, and Settings.Default is filled in before the form is built. Each test
 * then clicks controls, calls private handlers by reflection and answers dialogs from timers. A
 * modal dialog blocks the click that opens it, so WhenShown and AnswerMessageBoxes are armed
 * first; their timers tick inside the dialog's message loop. Runs finish asynchronously and are
 * awaited on the engine status and the Run button. xUnit builds a new instance per test, so each
 * test gets its own form, devices and temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BravoNix;
using BravoNix.Properties;
using BravoNix.Stubs;
using Xunit;

namespace BravoNix.Tests
{
    /// <summary>
    /// The main window under Xvfb, with two stand-in DUTs and a stand-in host, driven through its handlers.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// DeviceStandIn is built with three modules. Ports 0 and 1 are the two DUTs, and port 2 is
        /// the MTK host port.
        /// </summary>
        private readonly DeviceStandIn StandIn;
        private readonly BelmeRix_Programmer Form;
        private readonly string Temp = Path.Combine(Path.GetTempPath(), "form-" + Path.GetRandomFileName());

        public MainFormTests()
        {
            Directory.CreateDirectory(Temp);
            StandIn = new DeviceStandIn(Path.Combine(Temp, "duts"), 3);
            StandIn.Start();
            // Settings are read when the form is constructed, so they must all be set before the
            // new BelmeRix_Programmer below.
            Settings.Default.MTKSerialPort = StandIn.PortPath(2);
            Settings.Default.DUTMultiplexerSerialPort = StandIn.BoardPath;
            Settings.Default.NumDUTs = 2;
            Settings.Default.DUTSerialPort0 = StandIn.PortPath(0) + ",115200";
            Settings.Default.DUTSerialPort1 = StandIn.PortPath(1) + ",115200";
            Settings.Default.ProductName = "CYBT-343026-01";
            Settings.Default.ProgrammingBoard = "CYBT-343026-01 ProgKit";
            Settings.Default.BDA = "00A050000200";
            Settings.Default.BDAIncrement = true;
            Settings.Default.BDARandom = false;
            Settings.Default.BDAManual = false;
            Settings.Default.AutoLogTests = true;
            Settings.Default.AutoLogTestsSetting = "DUT";
            Settings.Default.CloseSerialDialog = true;
            // Clearing all five recent-file slots means RecentFile1 can only show a program opened
            // during this test.
            foreach (int i in Enumerable.Range(1, 5))
                Settings.Default["RecentPath" + i] = "Empty";
            Form = new BelmeRix_Programmer(new BelmeRixProgSplashScreen());
            // Set after construction, so result CSVs go to this test's folder.
            Get<LogManager>("Logger").ResultsFolder = Path.Combine(Temp, "results");
            Form.Show();
            // The condition never holds, so this only pauses for 200 ms. That gives the freshly
            // shown form time to finish its start-up.
            DialogTests.WaitFor(() => false, 200);
        }

        public void Dispose()
        {
            Form.Close();
            StandIn.Stop();
        }

        private T Get<T>(string Name)
        {
            // Fields are looked up by name at run time. If a form field is renamed, the tests
            // still compile but fail here with a null reference.
            return (T)typeof(BelmeRix_Programmer).GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        private void Set(string Name, object Value)
        {
            typeof(BelmeRix_Programmer).GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Form, Value);
        }

        private object Call(string Name, params object[] Args)
        {
            // GetMethod by name throws if the name is overloaded, so only handlers with a single
            // signature can be called this way.
            return typeof(BelmeRix_Programmer).GetMethod(Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, Args);
        }

        /// <summary>
        /// Runs Handle on the first visible form of type T that a modal call opens.
        /// </summary>
        private static System.Windows.Forms.Timer WhenShown<T>(Action<T> Handle) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it keeps firing while a modal dialog
            // runs its own message loop.
            System.Windows.Forms.Timer Driver = new System.Windows.Forms.Timer() { Interval = 100 };
            Driver.Tick += (sender, e) =>
            {
                T Shown = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (Shown != null)
                {
                    // The timer is stopped before Handle runs, so Handle acts only once even if it
                    // opens further dialogs. The timer is returned so a caller can stop it when no
                    // dialog appears.
                    Driver.Stop();
                    Handle(Shown);
                }
            };
            Driver.Start();
            return Driver;
        }

        /// <summary>
        /// Answers the next message boxes with the buttons named, in turn.
        /// </summary>
        private static void AnswerMessageBoxes(params string[] Buttons)
        {
            int Next = 0;
            System.Windows.Forms.Timer Driver = new System.Windows.Forms.Timer() { Interval = 100 };
            Driver.Tick += (sender, e) =>
            {
                // Message boxes are matched by the runtime's internal form type name, since no
                // public type is available for them.
                Form Box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (Box == null)
                    return;
                // Each box that appears takes the next answer. Buttons must not be empty, and the
                // timer stops after the last answer, so any extra box stays open.
                string Answer = Buttons[Next++];
                if (Next == Buttons.Length)
                    Driver.Stop();
                Box.Controls.OfType<Button>().First(b => b.Text == Answer).PerformClick();
            };
            Driver.Start();
        }

        /// <summary>
        /// Whether Open, a double-click on the test program grid when not given, opens the test program editor.
        /// </summary>
        private bool OpensEditor(Action Open = null)
        {
            bool Opened = false;
            System.Windows.Forms.Timer Driver = WhenShown<TestProgramDialog>(Dialog => { Opened = true; Dialog.Close(); });
            if (Open != null)
                Open();
            else
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Get<DataGridView>("TestProgramGridView"), new object[] { new DataGridViewCellEventArgs(1, 0) });
            // Stopping the timer here keeps it from closing some later editor when this call
            // opened none.
            Driver.Stop();
            return Opened;
        }

        /// <summary>
        /// Saves a test program of the First tests, then Items Program items for app20706.hex, and returns its file.
        /// </summary>
        private string SaveProgram(int Items, params MTKTest[] First)
        {
            // The name is fixed, so each call in a test overwrites the same file.
            string FileName = Path.Combine(Temp, "program.xml");
            MTKTestManager Saver = new MTKTestManager(new LogManager(), null, null);
            Saver.TestProgram.AddRange(First);
            foreach (int i in Enumerable.Range(0, Items))
                Saver.TestProgram.Add(new MTKTestProgramAll(null, null, null) { SelectedHEXFilePath = FirmwareFileTests.DataFile("app20706.hex") });
            Saver.SaveTestProgram(FileName);
            return FileName;
        }

        private ToolStripItem[] FileAndEditItems()
        {
            return Get<ToolStripMenuItem>("FileMenuItem").DropDownItems.Cast<ToolStripItem>()
                .Concat(Get<ToolStripMenuItem>("EditMenuItem").DropDownItems.Cast<ToolStripItem>()).ToArray();
        }

        private string DUTStatus(int DUT)
        {
            // DUT index 0 is the first row, which the log and upload lines call DUT 1.
            return (string)Get<DataGridView>("DUTInfoDataGridView").Rows[DUT].Cells["Status"].Value;
        }

        [Fact]
        public void BoardListFollowsDeviceFamilyAndAdminMode()
        {
            ComboBox Family = Get<ComboBox>("DevFamilyComboBox");
            ComboBox Board = Get<ComboBox>("ProgBoardComboBox");
            // The saved family and board are selected at start-up; run as root, the program is in
            // admin mode and lists every board.
            Assert.True(Get<bool>("AdminMode"));
            Assert.Equal("CYBT-343026-01", Family.SelectedItem);
            Assert.Equal("CYBT-343026-01 ProgKit", ((ProgBoardParams)Board.SelectedItem).Name);
            // In admin mode every supported board is listed.
            Assert.Equal(ProgBoardParams.SupportedBoards.Length, Board.Items.Count);

            // A user who is not an administrator gets the boards up to the MTK board that fit.
            Set("AdminMode", false);
            Family.SelectedItem = "CYBT-423028-02";
            // Changing the family also switches the global default DUT properties and saves both
            // choices in Settings.
            Assert.Equal(VELLELORChipModel.VELLELOR20719, VELLELORDutProperties.Default.ChipModel);
            Assert.Equal(new[] { "UART Adapter Board" }, Board.Items.Cast<ProgBoardParams>().Select(b => b.Name));
            Assert.Equal("CYBT-423028-02", Settings.Default.ProductName);
            Assert.Equal("UART Adapter Board", Settings.Default.ProgrammingBoard);
        }

        [Fact]
        public void FamilyChangeSetsTheOptionsAsAtStart()
        {
            // A program left with Bt Tx/Rx alone by the editor gets a Program item, and the grid shows both.
            WhenShown<TestProgramDialog>(Dialog =>
            {
                // The editor's only item is replaced with a Bt Tx/Rx test before the dialog is
                // accepted.
                Dialog.TestProgramList[0] = new MTKTestBtTxRx(null, null, null);
                Dialog.AcceptButton.PerformClick();
            });
            Get<ToolStripMenuItem>("TestProgramMenuItem").PerformClick();
            Assert.Equal(1, Get<DataGridView>("TestProgramGridView").Rows.Count);
            ComboBox Family = Get<ComboBox>("DevFamilyComboBox");
            Family.SelectedItem = "CYBT-423028-02";
            // The family change adds the Program item back, and the grid is refreshed to match.
            Assert.Equal(2, Get<MTKTestManager>("MTKTestProgram").TestProgram.Count);
            Assert.Equal(2, Get<DataGridView>("TestProgramGridView").Rows.Count);
            // Verify and BD address programming are disabled for the CYBT-423028-02 family and
            // enabled again when switching back.
            Assert.False(Get<CheckBox>("VerifyCheckBox").Enabled);
            Assert.False(Get<GroupBox>("ProgBDAGroupBox").Enabled);
            Family.SelectedItem = "CYBT-343026-01";
            Assert.True(Get<CheckBox>("VerifyCheckBox").Enabled);
            Assert.True(Get<GroupBox>("ProgBDAGroupBox").Enabled);
        }

        [Fact]
        public void TestGridAndTestProgramMenuOpenTheEditorOnlyWhenEditTestProgramIsUsable()
        {
            Get<TextBox>("HexFilePathTextBox").Text = FirmwareFileTests.DataFile("app20706.hex");
            // PerformClick returns while the run goes on, so the first OpensEditor call happens
            // mid-run and must not open the editor.
            Get<Button>("RunButton").PerformClick();
            Assert.False(OpensEditor());
            MTKTestManager Engine = Get<MTKTestManager>("MTKTestProgram");
            Assert.True(DialogTests.WaitFor(() => Engine.TestProgramStatus == TestProgramState.Stopped && Get<Button>("RunButton").Enabled, 60000));
            Assert.True(OpensEditor());
            Assert.True(OpensEditor(() => Get<ToolStripMenuItem>("TestProgramMenuItem").PerformClick()));
        }

        [Fact]
        public void RunProgramsEveryDUTWithBDAddressesResultsAndUploads()
        {
            ((SFCS_LOCAL)SFCS.GetSFCS(null)).UploadFile = Path.Combine(Temp, "uploads.csv");
            // Bt Tx/Rx first: each DUT is reset into its app through the board, and the host only through HCI.
            Call("LoadTest", true, SaveProgram(1, new MTKTestBtTxRx(null, null, null)));
            List<string> Lines = new List<string>();
            Get<LogManager>("Logger").OnLogPrint += Lines.Add;
            Get<CheckBox>("GenBDACheckBox").Checked = true;
            Get<CheckBox>("GenMFIDCheckBox").Checked = true;
            // With increment on, the text box shows the next address to hand out, taken from
            // Settings BDA 00A050000200.
            Assert.Equal("00:A0:50:00:02:00", Get<TextBox>("BDATextBox").Text);

            Get<Button>("RunButton").PerformClick();
            MTKTestManager Engine = Get<MTKTestManager>("MTKTestProgram");
            Assert.True(DialogTests.WaitFor(() => Engine.TestProgramStatus == TestProgramState.Stopped && Get<Button>("RunButton").Enabled, 60000));
            // Gives the UI time to apply status updates queued after the engine stopped.
            DialogTests.WaitFor(() => false, 300);

            Assert.Equal("PASS", DUTStatus(0));
            Assert.Equal("PASS", DUTStatus(1));
            Assert.Contains(Lines, l => l.Contains("Reset DUT#2 to App"));
            // Log DUT numbers start at 1; a reset of DUT#0 would mean all DUTs at once.
            Assert.DoesNotContain(Lines, l => l.Contains("Can't find the Dut#") || l.Contains("Reset DUT#0"));
            Assert.Equal(0x00A050000200UL, Engine.DUTBDAs[0]);
            Assert.Equal(0x00A050000201UL, Engine.DUTBDAs[1]);
            Assert.NotEqual(0, Engine.DUTMFIDs[1]);
            // DUT 1 got ...200 and DUT 2 got ...201, so ...202 is next.
            Assert.Equal("00:A0:50:00:02:02", Get<TextBox>("BDATextBox").Text);
            // 0x00500003 is where the address sits in the static section, after the three bytes 40
            // 06 00. DUT 2's address ...201 appears reversed as 01 02 00 50 A0 00.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x50, 0xA0, 0x00 }, StandIn.Modules[1].ReadMemory(0x00500003, 6));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Temp, "results"), "PASS_DUT#*_Results_*.csv").Length);
            string[] Uploads = File.ReadAllLines(Path.Combine(Temp, "uploads.csv"));
            Assert.Equal(2, Uploads.Length);
            Assert.Contains(",MTK,2,0,PASS,", Uploads[1]);
            Assert.EndsWith(" " + Engine.DUTSetupIDs[1] + " 00:A0:50:00:02:01", Uploads[1]);
        }

        [Fact]
        public void GenricMTKBoardResetsEachDUTThroughTheMultiplexerConnectedAtStart()
        {
            // The board name is matched exactly as the list spells it.
            Get<ComboBox>("ProgBoardComboBox").SelectedItem = ProgBoardParams.SupportedBoards.First(b => b.Name == "Genric MTK");
            Call("LoadTest", true, SaveProgram(1));
            List<string> Lines = new List<string>();
            Get<LogManager>("Logger").OnLogPrint += Lines.Add;

            Get<Button>("RunButton").PerformClick();
            MTKTestManager Engine = Get<MTKTestManager>("MTKTestProgram");
            Assert.True(DialogTests.WaitFor(() => Engine.TestProgramStatus == TestProgramState.Stopped && Get<Button>("RunButton").Enabled, 60000));

            Assert.Contains(Lines, l => l.Contains("Reset DUT#1 to HCI"));
            Assert.Contains(Lines, l => l.Contains("Reset DUT#2 to HCI"));
            // Resets must go through the multiplexer port opened at start-up, not fail for lack of
            // it.
            Assert.DoesNotContain(Lines, l => l.Contains("Multiplexor port is not Initialized"));
        }

        [Fact]
        public void DUTSerialPortIsSetFromTheGrid()
        {
            DataGridView Grid = Get<DataGridView>("DUTInfoDataGridView");
            Assert.Equal(StandIn.PortPath(0), Grid["Serial Port", 0].Value);
            WhenShown<SerialPortSettingsDialog>(Dialog =>
            {
                Dialog.Controls.OfType<ComboBox>().First().Text = StandIn.PortPath(1);
                // The dialog keeps the baud rate. Only the port path changes, and it is written
                // back to DUTSerialPort0 with ",115200".
                Dialog.Controls.OfType<Button>().First(b => b.Text == "&Connect").PerformClick();
            });
            Call("DUTInfoDataGridView_CellClick", Grid, new DataGridViewCellEventArgs(Grid.Columns["Serial Port"].Index, 0));
            Assert.Equal(StandIn.PortPath(1), Grid["Serial Port", 0].Value);
            Assert.Equal(StandIn.PortPath(1) + ",115200", Settings.Default.DUTSerialPort0);
        }

        [Fact]
        public void ProgramIsSavedClosedAndOpenedFromRecentAndByDrop()
        {
            string File1 = SaveProgram(1);
            MTKTestManager Engine = Get<MTKTestManager>("MTKTestProgram");

            Call("LoadTest", true, File1);
            Assert.Equal(File1, Engine.FullFileName);
            Get<CheckBox>("GenBDACheckBox").Checked = true;
            // The false argument saves to the current file. The checkbox state is stored as the
            // item's ProgramBDA parameter.
            Assert.True((bool)Call("SaveTest", false));
            Assert.Contains("<Parameter Name=\"ProgramBDA\">True</Parameter>", File.ReadAllText(File1));

            Call("CloseTestProgram");
            // Closing clears the hex path and puts the file in the first recent slot.
            Assert.False(Engine.IsFileLoaded);
            Assert.Equal("", Get<TextBox>("HexFilePathTextBox").Text);
            ToolStripMenuItem Recent = Get<ToolStripMenuItem>("RecentFile1");
            Assert.Equal(File1, Recent.Text);
            Recent.PerformClick();
            Assert.Equal(File1, Engine.FullFileName);
            // Reopening takes the checkbox state from the saved file, not from the closed program.
            Assert.True(Get<CheckBox>("GenBDACheckBox").Checked);

            Call("CloseTestProgram");
            DataObject Drop = new DataObject(DataFormats.FileDrop, new[] { File1 });
            // The drop uses key state 0 at (0, 0) and offers only Copy.
            Call("TestProgramGridView_DragDrop", null, new DragEventArgs(Drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.True(Engine.IsFileLoaded);
            // The hex path text box shows the path of the program's first item.
            Assert.Equal(FirmwareFileTests.DataFile("app20706.hex"), Get<TextBox>("HexFilePathTextBox").Text);
        }

        [Fact]
        public void StartsInTesterModeAndSupervisorModeIsEnteredAndLeft()
        {
            // "(Admin)" appears only at start-up; leaving Supervisor mode shows plain "Tester".
            Assert.Equal("Tester (Admin)", Get<ToolStripStatusLabel>("ApplicationMode").Text);
            Assert.False(Get<ToolStripMenuItem>("PreferencesMenuItem").Enabled);
            Assert.False(Get<ToolStripMenuItem>("NewTestProgramMenuItem").Enabled);
            ToolStripMenuItem Supervisor = Get<ToolStripMenuItem>("SupervisorModeMenuItem");
            Supervisor.PerformClick();
            Assert.True(Get<MTKTestManager>("MTKTestProgram").SupervisorMode);
            Assert.Equal("Supervisor", Get<ToolStripStatusLabel>("ApplicationMode").Text);
            Assert.True(Get<ToolStripMenuItem>("PreferencesMenuItem").Enabled);
            Supervisor.PerformClick();
            Assert.False(Get<MTKTestManager>("MTKTestProgram").SupervisorMode);
            Assert.Equal("Tester", Get<ToolStripStatusLabel>("ApplicationMode").Text);
            Assert.False(Get<ToolStripMenuItem>("PreferencesMenuItem").Enabled);
        }

        [Fact]
        public void PausedRunAllowsOnlySupervisorChangesAndStopPassesNoDUTThatDidNotFinish()
        {
            ((SFCS_LOCAL)SFCS.GetSFCS(null)).UploadFile = Path.Combine(Temp, "uploads.csv");
            Call("LoadTest", true, SaveProgram(2));
            MTKTestManager Engine = Get<MTKTestManager>("MTKTestProgram");
            // Paused between DUT 1's two items.
            Engine.OnTestComplete += () =>
            {
                if (Engine.CurrentDUT == 0 && Engine.CurrentTestIndex == 0)
                    Form.Invoke(new Action(() => Get<Button>("PauseButton").PerformClick()));
            };
            Get<Button>("RunButton").PerformClick();
            Assert.False(Get<ToolStripMenuItem>("EditMenuItem").Enabled);
            Assert.True(DialogTests.WaitFor(() => Engine.TestProgramStatus == TestProgramState.Paused, 30000));
            Assert.Equal("Program Succ", DUTStatus(0));
            Assert.Equal("Queued", DUTStatus(1));
            // A DUT still queued in a paused run cannot have its serial port changed.
            Assert.False(((DataGridViewDisableButtonCell)Get<DataGridView>("DUTInfoDataGridView")["Serial Port", 1]).Enabled);

            Get<ToolStripMenuItem>("EditMenuItem").ShowDropDown();
            // While paused in Tester mode, only Supervisor Mode is enabled in the File and Edit
            // menus.
            Assert.Equal(new[] { "&Supervisor Mode" }, FileAndEditItems().Where(i => i.Enabled).Select(i => i.Text));
            Get<ToolStripMenuItem>("SupervisorModeMenuItem").PerformClick();
            Get<ToolStripMenuItem>("EditMenuItem").ShowDropDown();
            Assert.Equal(new[] { "&Save", "Save &As...", "&Preferences...", "&Supervisor Mode" }, FileAndEditItems().Where(i => i.Enabled).Select(i => i.Text));
            Get<ToolStripMenuItem>("EditMenuItem").HideDropDown();
            Assert.False(OpensEditor());

            // One DUT fewer, declined while paused: the table is rebuilt once the tests stop.
            WhenShown<PreferencesDialog>(Dialog =>
            {
                Dialog.Controls.OfType<NumericUpDown>().First().Value = 1;
                // The answers are armed before OK, because OK opens the boxes; "Cancel" declines
                // the first one.
                AnswerMessageBoxes("Cancel", "OK");
                Dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            Get<ToolStripMenuItem>("PreferencesMenuItem").PerformClick();
            // The DUT count change is deferred while paused, so both rows stay until the run
            // stops.
            Assert.Equal(2, Get<DataGridView>("DUTInfoDataGridView").Rows.Count);
            Get<Button>("StopButton").PerformClick();
            Assert.True(DialogTests.WaitFor(() => Engine.TestProgramStatus == TestProgramState.Stopped && Get<Button>("RunButton").Enabled, 10000));
            DialogTests.WaitFor(() => Get<DataGridView>("DUTInfoDataGridView").Rows.Count == 1, 2000);
            Assert.Equal(1, Get<DataGridView>("DUTInfoDataGridView").Rows.Count);
            string[] Uploads = File.ReadAllLines(Path.Combine(Temp, "uploads.csv"));
            // Stopping uploads both DUTs with their last status and code 65535. DUT 1 finished
            // only its first item and DUT 2 never started, so neither line shows PASS.
            Assert.Contains(",MTK,1,65535,Program Succ,NONE", Uploads[0]);
            Assert.Contains(",MTK,2,65535,Queued,NONE", Uploads[1]);
        }

        [Fact]
        public void PreferenceChangeRebuildsDUTTable()
        {
            // Preferences is enabled only in Supervisor mode.
            Get<ToolStripMenuItem>("SupervisorModeMenuItem").PerformClick();
            WhenShown<PreferencesDialog>(Dialog =>
            {
                Control.ControlCollection Controls = Dialog.Controls;
                Controls.OfType<NumericUpDown>().First().Value = 1;
                Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            Get<ToolStripMenuItem>("PreferencesMenuItem").PerformClick();
            Assert.Equal(1, Settings.Default.NumDUTs);
            Assert.Equal(1, Get<DataGridView>("DUTInfoDataGridView").Rows.Count);
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            string Shown = null;
            WhenShown<AboutProgrammerDialog>(Dialog =>
            {
                Shown = string.Join(" ", Dialog.Controls.OfType<Label>().Select(l => l.Text));
                Dialog.Close();
            });
            Call("AboutMenuItem_Click", null, EventArgs.Empty);
            // The dialog's labels together must contain the assembly version.
            Assert.Contains(typeof(BelmeRix_Programmer).Assembly.GetName().Version.ToString(), Shown);
        }
    }
}
