namespace BravoNix
{
    partial class BelmeRix_Programmer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewTestProgramMenuItem;
        private System.Windows.Forms.ToolStripMenuItem LoadTestMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RecentMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveTestMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveTestProgramAsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CloseTestProgramMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TestProgramMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PreferencesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SupervisorModeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SerialPortsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MTKHostToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MultiplexerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DUTsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.StatusStrip MainStatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel ApplicationStatus;
        private System.Windows.Forms.ToolStripStatusLabel ApplicationMode;
        private System.Windows.Forms.ToolStripStatusLabel HostStatus;
        private System.Windows.Forms.ToolStripStatusLabel DUTStatus;
        private System.Windows.Forms.TableLayoutPanel MainLayout;
        private System.Windows.Forms.TabControl TabControlContent;
        private System.Windows.Forms.TabPage ProgrammingTabPage;
        private System.Windows.Forms.ComboBox DevFamilyComboBox;
        private System.Windows.Forms.ComboBox ProgBoardComboBox;
        private System.Windows.Forms.TextBox HexFilePathTextBox;
        private System.Windows.Forms.Button OpenHEXFileButton;
        private System.Windows.Forms.CheckBox VerifyCheckBox;
        private System.Windows.Forms.CheckBox NoDLMinidrvCheckBox;
        private System.Windows.Forms.GroupBox ProgHomeKitGroup;
        private System.Windows.Forms.CheckBox GenMFIDCheckBox;
        private System.Windows.Forms.CheckBox ProgTokenCheckBox;
        private System.Windows.Forms.CheckBox KeepMFIDCheckBox;
        private System.Windows.Forms.CheckBox GenSetupIDCheckBox;
        private System.Windows.Forms.GroupBox ProgBDAGroupBox;
        private System.Windows.Forms.CheckBox GenBDACheckBox;
        private System.Windows.Forms.CheckBox KeepBDACheckBox;
        private System.Windows.Forms.CheckBox GenUUIDOOBCheckBox;
        private System.Windows.Forms.GroupBox BDASettingGroupBox;
        private System.Windows.Forms.Label BaseAddressLabel;
        private HTextBox.HexTextBox BDATextBox;
        private System.Windows.Forms.CheckBox AutoIncrementBDACheckBox;
        private System.Windows.Forms.CheckBox GenRandomBDACheckBox;
        private HTextBox.HexTextBox RandomBDAMaskTextBox;
        private System.Windows.Forms.Label OrBDALabel;
        private System.Windows.Forms.FlowLayoutPanel RunPanel;
        private System.Windows.Forms.Button RunButton;
        private System.Windows.Forms.Button PauseButton;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.DataGridView DUTInfoDataGridView;
        private System.Windows.Forms.DataGridView TestProgramGridView;
        private System.Windows.Forms.TextBox LogTextBox;

        private static System.Windows.Forms.Label NewLabel(string Text, int X, int Y)
        {
            return new System.Windows.Forms.Label() { Text = Text, Location = new System.Drawing.Point(X, Y + 3), AutoSize = true };
        }

        private static System.Windows.Forms.CheckBox NewCheckBox(string Text, int X, int Y)
        {
            return new System.Windows.Forms.CheckBox() { Text = Text, Location = new System.Drawing.Point(X, Y), AutoSize = true };
        }

        private static System.Windows.Forms.DataGridView NewGrid()
        {
            return new System.Windows.Forms.DataGridView()
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = System.Drawing.SystemColors.Window
            };
        }

        /// <summary>
        /// Builds the window: the menus, the programming settings, the DUT grid, the test program
        /// grid, the log window and the status bar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripMenuItem MenuItem(string Text, System.EventHandler Click)
            {
                System.Windows.Forms.ToolStripMenuItem Item = new System.Windows.Forms.ToolStripMenuItem(Text);
                if (Click != null) Item.Click += Click;
                return Item;
            }

            // Menus
            this.NewTestProgramMenuItem = MenuItem("&New", this.NewTestProgramMenuItem_Click);
            this.LoadTestMenuItem = MenuItem("&Open...", this.LoadTestMenuItem_Click);
            this.RecentMenuItem = MenuItem("&Recent", null);
            this.SaveTestMenuItem = MenuItem("&Save", this.SaveTestMenuItem_Click);
            this.SaveTestProgramAsMenuItem = MenuItem("Save &As...", this.SaveTestProgramAsMenuItem_Click);
            this.CloseTestProgramMenuItem = MenuItem("&Close", this.CloseTestProgramMenuItem_Click);
            this.ExitMenuItem = MenuItem("E&xit", this.ExitMenuItem_Click);
            this.FileMenuItem = MenuItem("&File", null);
            this.FileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.NewTestProgramMenuItem, this.LoadTestMenuItem, this.RecentMenuItem, this.SaveTestMenuItem,
                this.SaveTestProgramAsMenuItem, this.CloseTestProgramMenuItem, new System.Windows.Forms.ToolStripSeparator(), this.ExitMenuItem });
            this.TestProgramMenuItem = MenuItem("&Test Program", this.TestProgramMenuItem_Click);
            this.PreferencesMenuItem = MenuItem("&Preferences...", this.PreferencesMenuItem_Click);
            this.SupervisorModeMenuItem = MenuItem("&Supervisor Mode", this.SupervisorModeMenuItem_Click);
            this.EditMenuItem = MenuItem("&Edit", null);
            this.EditMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.TestProgramMenuItem, this.PreferencesMenuItem, this.SupervisorModeMenuItem });
            this.MTKHostToolStripMenuItem = MenuItem("&Host...", this.MTKHostToolStripMenuItem_Click);
            this.MultiplexerToolStripMenuItem = MenuItem("DUT &Multiplexer...", this.MultiplexerToolStripMenuItem_Click);
            this.DUTsMenuItem = MenuItem("&DUTs", null);
            this.SerialPortsMenuItem = MenuItem("&Serial Ports", null);
            this.SerialPortsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.MTKHostToolStripMenuItem, this.MultiplexerToolStripMenuItem, this.DUTsMenuItem });
            this.AboutMenuItem = MenuItem("&About", this.AboutMenuItem_Click);
            this.HelpMenuItem = MenuItem("&Help", null);
            this.HelpMenuItem.DropDownItems.Add(this.AboutMenuItem);
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.FileMenuItem, this.EditMenuItem, this.SerialPortsMenuItem, this.HelpMenuItem });

            // Status bar
            this.ApplicationStatus = new System.Windows.Forms.ToolStripStatusLabel("Idle") { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            this.ApplicationMode = new System.Windows.Forms.ToolStripStatusLabel("Tester");
            this.HostStatus = new System.Windows.Forms.ToolStripStatusLabel("Host") { BackColor = System.Drawing.Color.Red };
            this.DUTStatus = new System.Windows.Forms.ToolStripStatusLabel("DUT") { BackColor = System.Drawing.Color.Red };
            this.MainStatusStrip = new System.Windows.Forms.StatusStrip();
            this.MainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.ApplicationStatus, this.ApplicationMode, this.HostStatus, this.DUTStatus });

            // Programming settings
            this.DevFamilyComboBox = new System.Windows.Forms.ComboBox() { Location = new System.Drawing.Point(90, 6), Width = 200, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.DevFamilyComboBox.SelectedIndexChanged += this.DevFamilyComboBox_SelectedIndexChanged;
            this.ProgBoardComboBox = new System.Windows.Forms.ComboBox() { Location = new System.Drawing.Point(90, 33), Width = 200, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.ProgBoardComboBox.SelectedIndexChanged += this.ProgrammingBoardComboBox_SelectedIndexChanged;
            this.HexFilePathTextBox = new System.Windows.Forms.TextBox() { Location = new System.Drawing.Point(90, 60), Width = 300, ReadOnly = true };
            this.OpenHEXFileButton = new System.Windows.Forms.Button() { Text = "...", Location = new System.Drawing.Point(395, 59), Width = 30 };
            this.OpenHEXFileButton.Click += this.OpenHEXFileButton_Click;
            this.VerifyCheckBox = NewCheckBox("Verify", 6, 90);
            this.NoDLMinidrvCheckBox = NewCheckBox("No minidriver download", 130, 90);

            this.GenMFIDCheckBox = NewCheckBox("MFi-ID", 6, 18);
            this.GenMFIDCheckBox.MouseClick += this.GenMFIDCheckBox_MouseClick;
            this.GenMFIDCheckBox.CheckedChanged += this.GenMFIDCheckBox_CheckedChanged;
            this.ProgTokenCheckBox = NewCheckBox("Token", 130, 18);
            this.ProgTokenCheckBox.CheckedChanged += this.ProgTokenCheckBox_CheckedChanged;
            this.GenSetupIDCheckBox = NewCheckBox("Setup ID", 260, 18);
            this.KeepMFIDCheckBox = NewCheckBox("Keep old MFi-ID", 6, 42);
            this.ProgHomeKitGroup = new System.Windows.Forms.GroupBox() { Text = "HomeKit", Location = new System.Drawing.Point(0, 115), Size = new System.Drawing.Size(440, 68) };
            this.ProgHomeKitGroup.Controls.AddRange(new System.Windows.Forms.Control[] { this.GenMFIDCheckBox, this.ProgTokenCheckBox, this.GenSetupIDCheckBox, this.KeepMFIDCheckBox });

            this.BaseAddressLabel = NewLabel("Base address", 6, 18);
            this.BDATextBox = new HTextBox.HexTextBox() { Location = new System.Drawing.Point(130, 18), Width = 130 };
            this.BDATextBox.TextChanged += this.BDATextBox_TextChanged;
            this.AutoIncrementBDACheckBox = NewCheckBox("Auto increment", 6, 44);
            this.AutoIncrementBDACheckBox.CheckedChanged += this.AutoIncrementBDACheckBox_CheckedChanged;
            this.GenRandomBDACheckBox = NewCheckBox("Random, mask", 6, 68);
            this.GenRandomBDACheckBox.CheckedChanged += this.GenRandomBDACheckBox_CheckedChanged;
            this.RandomBDAMaskTextBox = new HTextBox.HexTextBox() { Location = new System.Drawing.Point(130, 66), Width = 130 };
            this.RandomBDAMaskTextBox.TextChanged += this.RandomBDAMaskTextBox_TextChanged;
            this.OrBDALabel = NewLabel("(1 = random bit)", 265, 66);
            this.BDASettingGroupBox = new System.Windows.Forms.GroupBox() { Text = "BD address", Location = new System.Drawing.Point(0, 66), Size = new System.Drawing.Size(440, 94) };
            this.BDASettingGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.BaseAddressLabel, this.BDATextBox, this.AutoIncrementBDACheckBox, this.GenRandomBDACheckBox, this.RandomBDAMaskTextBox, this.OrBDALabel });

            this.GenBDACheckBox = NewCheckBox("BD address", 6, 18);
            this.GenBDACheckBox.MouseClick += this.GenBDACheckBox_MouseClick;
            this.GenBDACheckBox.CheckedChanged += this.GenBDACheckBox_CheckedChanged;
            this.KeepBDACheckBox = NewCheckBox("Keep old", 130, 18);
            this.KeepBDACheckBox.CheckedChanged += this.GenBDACheckBox_CheckedChanged;
            this.GenUUIDOOBCheckBox = NewCheckBox("New UUID/OOB", 260, 18);
            this.ProgBDAGroupBox = new System.Windows.Forms.GroupBox() { Text = "Program", Location = new System.Drawing.Point(0, 190), Size = new System.Drawing.Size(440, 166) };
            this.ProgBDAGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] { this.GenBDACheckBox, this.KeepBDACheckBox, this.GenUUIDOOBCheckBox, this.BDASettingGroupBox });

            this.ProgrammingTabPage = new System.Windows.Forms.TabPage("Programming");
            this.ProgrammingTabPage.Controls.AddRange(new System.Windows.Forms.Control[] {
                NewLabel("Device family", 6, 6), this.DevFamilyComboBox, NewLabel("Board", 6, 33), this.ProgBoardComboBox,
                NewLabel("Firmware", 6, 60), this.HexFilePathTextBox, this.OpenHEXFileButton, this.VerifyCheckBox, this.NoDLMinidrvCheckBox,
                this.ProgHomeKitGroup, this.ProgBDAGroupBox });
            this.ProgrammingTabPage.Layout += this.TabControlContent_Layout;
            this.TabControlContent = new System.Windows.Forms.TabControl() { Dock = System.Windows.Forms.DockStyle.Fill };
            this.TabControlContent.TabPages.Add(this.ProgrammingTabPage);

            // Run controls
            this.RunButton = new System.Windows.Forms.Button() { Text = "&Run", Width = 90 };
            this.RunButton.Click += this.RunButton_Click;
            this.PauseButton = new System.Windows.Forms.Button() { Text = "&Pause", Width = 90, Enabled = false };
            this.PauseButton.Click += this.PauseButton_Click;
            this.StopButton = new System.Windows.Forms.Button() { Text = "S&top", Width = 90, Enabled = false };
            this.StopButton.Click += this.StopButton_Click;
            this.RunPanel = new System.Windows.Forms.FlowLayoutPanel() { Dock = System.Windows.Forms.DockStyle.Fill, AutoSize = true };
            this.RunPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.RunButton, this.PauseButton, this.StopButton });

            // Grids and log window
            this.DUTInfoDataGridView = NewGrid();
            this.DUTInfoDataGridView.Resize += this.DUTInfoDataGridView_Resize;
            this.TestProgramGridView = NewGrid();
            this.TestProgramGridView.AllowDrop = true;
            this.TestProgramGridView.ReadOnly = true;
            this.TestProgramGridView.DragEnter += this.TestProgramGridView_DragEnter;
            this.TestProgramGridView.DragDrop += this.TestProgramGridView_DragDrop;
            this.TestProgramGridView.CellDoubleClick += (sender, e) => { if (e.RowIndex >= 0 && this.EditMenuItem.Enabled && this.TestProgramMenuItem.Enabled) this.EditTestProgram(e.RowIndex); };
            this.LogTextBox = new System.Windows.Forms.TextBox()
            {
                Dock = System.Windows.Forms.DockStyle.Fill, Multiline = true, ReadOnly = true,
                ScrollBars = System.Windows.Forms.ScrollBars.Both, WordWrap = false, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8F)
            };

            this.MainLayout = new System.Windows.Forms.TableLayoutPanel() { Dock = System.Windows.Forms.DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            this.MainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 470F));
            this.MainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.MainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 400F));
            this.MainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.MainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.MainLayout.Controls.Add(this.TabControlContent, 0, 0);
            this.MainLayout.Controls.Add(this.DUTInfoDataGridView, 1, 0);
            this.MainLayout.Controls.Add(this.RunPanel, 0, 1);
            this.MainLayout.SetColumnSpan(this.RunPanel, 2);
            this.MainLayout.Controls.Add(this.TestProgramGridView, 0, 2);
            this.MainLayout.Controls.Add(this.LogTextBox, 1, 2);

            // Form
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.MainLayout);
            this.Controls.Add(this.MainStatusStrip);
            this.Controls.Add(this.MainMenu);
            this.MainMenuStrip = this.MainMenu;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BravoNix Programmer";
        }
    }
}
