/*
 * Loads the user settings into the controls each time the dialog becomes visible, and writes them
 * back only when OK is pressed. Cancel closes it through CancelButton without saving. The auto-log
 * choice is stored as the text of the chosen combo item, which MTKTestManager compares with
 * "session".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BravoNix.Properties;

namespace BravoNix
{
    /// <summary>
    /// Edits the preferences the main form reads and saves them on OK. RestartRequired tells
    /// whether a changed setting only applies after a restart.
    /// </summary>
    public class PreferencesDialog : Form
    {
        /// <summary>
        /// These strings serve both as the combo's items and as the stored setting values, so
        /// changing one changes which saved settings match.
        /// </summary>
        private static readonly string[] AutoLogTestsSettings = { "DUT", "test", "'Run' cycle", "session" };

        private bool Restart;

        private NumericUpDown NumDUTsNumericUpDown;
        private CheckBox AutoLogTestsCheckBox;
        private ComboBox AutoLogTestsSettingComboBox;
        private CheckBox CloseSerialDialogCheckBox;
        private CheckBox IgnoreDUTsCheckBox;
        private CheckBox BDAManualCheckBox;
        private CheckBox EnableTestProgDialogMsgCheckBox;
        private Button OKButton;
        private Button CloseDialogButton;

        public PreferencesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by OK when BDAManual changed: the main form sets up its BD address controls from it
        /// at start-up. The others apply at once (the main form rebuilds the DUT table itself when
        /// NumDUTs changes).
        /// </summary>
        public bool RestartRequired
        {
            get { return Restart; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Cleared on each showing, so RestartRequired reflects only the latest OK.
                Restart = false;
                // Clamps the stored count into the control's 1 to 8, since assigning Value outside
                // Minimum and Maximum throws; a stored 12 shows as 8.
                NumDUTsNumericUpDown.Value = Math.Max(NumDUTsNumericUpDown.Minimum, Math.Min(NumDUTsNumericUpDown.Maximum, Settings.Default.NumDUTs));
                AutoLogTestsCheckBox.Checked = Settings.Default.AutoLogTests;
                // An unknown stored value gives IndexOf -1, lifted to 0, so the first choice is
                // shown.
                AutoLogTestsSettingComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(AutoLogTestsSettings, Settings.Default.AutoLogTestsSetting));
                AutoLogTestsSettingComboBox.Enabled = AutoLogTestsCheckBox.Checked;
                CloseSerialDialogCheckBox.Checked = Settings.Default.CloseSerialDialog;
                IgnoreDUTsCheckBox.Checked = Settings.Default.IgnoreDUTs;
                BDAManualCheckBox.Checked = Settings.Default.BDAManual;
                EnableTestProgDialogMsgCheckBox.Checked = Settings.Default.EnableTestProgDialogMsg;
            }
            base.OnVisibleChanged(e);
        }

        private void AutoLogTestsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            AutoLogTestsSettingComboBox.Enabled = AutoLogTestsCheckBox.Checked;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Compared before BDAManual is overwritten below; after that assignment the two would
            // always match.
            Restart = Settings.Default.BDAManual != BDAManualCheckBox.Checked;
            Settings.Default.NumDUTs = (int)NumDUTsNumericUpDown.Value;
            Settings.Default.AutoLogTests = AutoLogTestsCheckBox.Checked;
            Settings.Default.AutoLogTestsSetting = (string)AutoLogTestsSettingComboBox.SelectedItem;
            Settings.Default.CloseSerialDialog = CloseSerialDialogCheckBox.Checked;
            Settings.Default.IgnoreDUTs = IgnoreDUTsCheckBox.Checked;
            Settings.Default.BDAManual = BDAManualCheckBox.Checked;
            Settings.Default.EnableTestProgDialogMsg = EnableTestProgDialogMsgCheckBox.Checked;
            Settings.Default.Save();
            // Setting DialogResult closes the modal dialog; Cancel gets there through the button's
            // own DialogResult.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label NumDUTsLabel = new Label();
            NumDUTsNumericUpDown = new NumericUpDown();
            AutoLogTestsCheckBox = new CheckBox();
            AutoLogTestsSettingComboBox = new ComboBox();
            CloseSerialDialogCheckBox = new CheckBox();
            IgnoreDUTsCheckBox = new CheckBox();
            BDAManualCheckBox = new CheckBox();
            EnableTestProgDialogMsgCheckBox = new CheckBox();
            OKButton = new Button();
            CloseDialogButton = new Button();
            ((System.ComponentModel.ISupportInitialize)NumDUTsNumericUpDown).BeginInit();
            SuspendLayout();

            NumDUTsLabel.Text = "Number of DUTs";
            NumDUTsLabel.Location = new Point(12, 14);
            NumDUTsLabel.AutoSize = true;

            // The main form keeps 8 DUT ports.
            NumDUTsNumericUpDown.Location = new Point(205, 12);
            NumDUTsNumericUpDown.Size = new Size(60, 20);
            NumDUTsNumericUpDown.Minimum = 1;
            NumDUTsNumericUpDown.Maximum = 8;

            AutoLogTestsCheckBox.Text = "Log test results, one file per";
            AutoLogTestsCheckBox.Location = new Point(12, 42);
            AutoLogTestsCheckBox.Size = new Size(188, 20);
            AutoLogTestsCheckBox.CheckedChanged += AutoLogTestsCheckBox_CheckedChanged;

            AutoLogTestsSettingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            AutoLogTestsSettingComboBox.Location = new Point(205, 41);
            AutoLogTestsSettingComboBox.Size = new Size(95, 21);
            AutoLogTestsSettingComboBox.Items.AddRange(AutoLogTestsSettings);

            CloseSerialDialogCheckBox.Text = "Close the serial port dialog once connected";
            CloseSerialDialogCheckBox.Location = new Point(12, 70);
            CloseSerialDialogCheckBox.Size = new Size(290, 20);

            IgnoreDUTsCheckBox.Text = "Skip DUTs whose serial port is not connected";
            IgnoreDUTsCheckBox.Location = new Point(12, 96);
            IgnoreDUTsCheckBox.Size = new Size(290, 20);

            BDAManualCheckBox.Text = "Enter BD addresses by hand (needs a restart)";
            BDAManualCheckBox.Location = new Point(12, 122);
            BDAManualCheckBox.Size = new Size(290, 20);

            EnableTestProgDialogMsgCheckBox.Text = "Show messages in the test program editor";
            EnableTestProgDialogMsgCheckBox.Location = new Point(12, 148);
            EnableTestProgDialogMsgCheckBox.Size = new Size(290, 20);

            OKButton.Text = "OK";
            OKButton.Location = new Point(144, 182);
            OKButton.Size = new Size(75, 25);
            OKButton.Click += OKButton_Click;

            CloseDialogButton.Text = "Cancel";
            CloseDialogButton.DialogResult = DialogResult.Cancel;
            CloseDialogButton.Location = new Point(225, 182);
            CloseDialogButton.Size = new Size(75, 25);

            AcceptButton = OKButton;
            CancelButton = CloseDialogButton;
            ClientSize = new Size(312, 219);
            Controls.AddRange(new Control[] { NumDUTsLabel, NumDUTsNumericUpDown, AutoLogTestsCheckBox, AutoLogTestsSettingComboBox,
                CloseSerialDialogCheckBox, IgnoreDUTsCheckBox, BDAManualCheckBox, EnableTestProgDialogMsgCheckBox, OKButton, CloseDialogButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Preferences";
            ((System.ComponentModel.ISupportInitialize)NumDUTsNumericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
