/*
 * Lets the user choose a serial port and baud rate, opens or closes the MTKSerialPort, and then
 * polls that port in the background. Connect stops any running check and reopens the port. It then
 * starts a one-shot timer that re-arms itself after each tick, so ticks never overlap. Each tick
 * reads a status under CheckLock and passes it to ReportStatus, which raises an event only when
 * the status differs from LastStatus and posts the label update to the UI thread.
 * StopCheckingConnectionStatus runs first on every path that replaces, closes or disposes the
 * port.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// Picks a serial port and baud rate, and connects or disconnects DeviceSerialPort. Once a
    /// port is connected it checks in the background, until StopCheckingConnectionStatus, whether
    /// the device is there: with CheckDUTPresence and AutoVerifyON a module must answer HCI Reset,
    /// otherwise the port must be open. Changes are raised as "CONNECTED" / "DISCONNECTED" through
    /// OnDUTConnectionStatusChange when CheckDUTPresence is set, else OnHostConnectionStatusChange.
    /// </summary>
    public class SerialPortSettingsDialog : Form
    {
        public delegate void ConnectionStatusChangeEventHandler(string ConnStatus);
        public event ConnectionStatusChangeEventHandler OnDUTConnectionStatusChange;
        public event ConnectionStatusChangeEventHandler OnHostConnectionStatusChange;

        /// <summary>
        /// Within this class it feeds only ToString; for example, ID 2 gives "SerialPortDialog2".
        /// </summary>
        public int ID;
        public bool CheckDUTPresence;
        public PortType SerialPortType;
        public bool CloseOnConnect;
        public bool AutoVerifyON;

        /// <summary>
        /// Pause from the end of one check to the start of the next: the timer is one-shot and
        /// re-armed after each tick, so a slow HCI Reset stretches the period instead of
        /// overlapping the next check.
        /// </summary>
        private const int CheckIntervalMs = 1000;
        /// <summary>
        /// Presets for the baud box; because the box is a DropDown, other rates can be typed, and
        /// ConnectButton_Click accepts any that parse as a positive int.
        /// </summary>
        private static readonly int[] BaudRates = { 115200, 921600, 1000000, 3000000 };

        private LogManager Log;
        private MTKSerialPort Port;
        // Held around the background check's port I/O; StopCheckingConnectionStatus takes it, so
        // once that returns no check talks on the port until the next Start.
        private readonly object CheckLock = new object();
        private System.Threading.Timer CheckTimer;
        /// <summary>
        /// Volatile because the tick reads it outside CheckLock to decide whether to report; once
        /// false, any pending or running tick does nothing further.
        /// </summary>
        private volatile bool Checking;
        /// <summary>
        /// Last status given to ReportStatus; empty means none yet, so the next status of either
        /// kind is raised.
        /// </summary>
        private string LastStatus = "";

        private ComboBox PortComboBox;
        private ComboBox BaudComboBox;
        private Button ConnectButton;
        private Button DisconnectButton;
        private Label StatusLabel;
        private Button OKButton;
        private Button CloseDialogButton;

        public SerialPortSettingsDialog(LogManager Logger)
        {
            // A null logger is replaced, so Log is never null for the PrintLog calls below.
            Log = (Logger == null) ? new LogManager() : Logger;
            Port = new MTKSerialPort(Log);
            InitializeComponent();
        }

        /// <summary>
        /// The port this dialog connects. Setting it stops the check of the previous port.
        /// </summary>
        public MTKSerialPort DeviceSerialPort
        {
            get { return Port; }
            set
            {
                // Stopped first so no tick reads or reports on the old port after the swap.
                StopCheckingConnectionStatus();
                Port = value;
                // Cleared so the new port's first status is reported even if it equals the old
                // port's last one.
                LastStatus = "";
                ShowState();
            }
        }

        /// <summary>
        /// Connects to the port that PortParamsDesc saved ("name,baud"; a bare name keeps the
        /// current rate). False for an empty text or when the port doesn't open.
        /// </summary>
        public bool FindAndConnectPortByName(string PortParams)
        {
            if (string.IsNullOrEmpty(PortParams) || PortParams.Trim() == "")
                return false;
            // For example, "COM3,921600" connects COM3 at 921600, while "COM3", "COM3,abc" or
            // "COM3,0" keep Port.BaudRate; anything after a second comma is ignored.
            string[] Parts = PortParams.Split(',');
            int Baud;
            if (Parts.Length < 2 || !int.TryParse(Parts[1].Trim(), out Baud) || Baud <= 0)
                Baud = Port.BaudRate;
            return Connect(Parts[0].Trim(), Baud);
        }

        public void DisconnectSerialPort()
        {
            // Stopped before closing so no new tick reads the port while it closes.
            StopCheckingConnectionStatus();
            Port.CloseIt();
            // Raised only if the last status wasn't already DISCONNECTED, so a check that saw the
            // module vanish followed by a Disconnect gives one event, not two.
            ReportStatus("DISCONNECTED");
            ShowState();
        }

        public void StartCheckingConnectionStatus()
        {
            lock (CheckLock)
            {
                // A second start keeps the running timer instead of creating another.
                if (Checking)
                    return;
                Checking = true;
                // The first check after a start reports the status even when it didn't change.
                LastStatus = "";
                // A due time of 0 and no period make it fire once, right away, on a pool thread;
                // CheckTimer_Tick re-arms it.
                CheckTimer = new System.Threading.Timer(CheckTimer_Tick, null, 0, Timeout.Infinite);
            }
        }

        public void StopCheckingConnectionStatus()
        {
            lock (CheckLock)
            {
                // Cleared under the lock, so a tick in the middle of ReadStatus finishes before
                // this returns, and later ticks see Checking false.
                Checking = false;
                if (CheckTimer != null)
                {
                    // Dispose doesn't wait for a callback already queued; such a callback returns
                    // at once because Checking is now false.
                    CheckTimer.Dispose();
                    CheckTimer = null;
                }
            }
        }

        private bool Connect(string Name, int Baud)
        {
            StopCheckingConnectionStatus();
            // An empty name fails before the current port is closed; both callers trim, so a
            // whitespace name also ends here.
            if (Name == "")
                return false;
            // Closed before renaming so the new name and rate take effect on the next open.
            Port.CloseIt();
            // A bad name or rate throws here; the port stays closed and the failure is only
            // logged.
            try
            {
                Port.PortName = Name;
                Port.BaudRate = Baud;
            }
            catch (Exception ex)
            {
                Log.PrintLog(this, "Invalid port " + Name + " / " + Baud.ToString() + ": " + ex.Message, LogDetailLevel.LogRelevant);
                ShowState();
                return false;
            }
            bool Opened = Port.OpenIt();
            if (Opened)
            {
                Log.PrintLog(this, "Connected to " + Port.PortParamsDesc, LogDetailLevel.LogRelevant);
                // Checking restarts only after a successful open; on failure it stays stopped.
                StartCheckingConnectionStatus();
            }
            ShowState();
            return Opened;
        }

        private void CheckTimer_Tick(object State)
        {
            string Status;
            lock (CheckLock)
            {
                // A tick queued before Stop ends here without touching the port.
                if (!Checking)
                    return;
                // ReadStatus runs under the lock so that Stop waits until the port I/O, possibly
                // an HCI Reset, is over.
                Status = ReadStatus();
            }
            // Raised outside the lock: a handler may disconnect (and so stop the check) at once.
            if (Checking)
                ReportStatus(Status);
            // Re-armed only while checking and while the timer still exists, so a stop during the
            // report leaves it unarmed.
            lock (CheckLock)
            {
                if (Checking && CheckTimer != null)
                    CheckTimer.Change(CheckIntervalMs, Timeout.Infinite);
            }
        }

        private string ReadStatus()
        {
            // Copied once so a setter that replaces Port mid-check can't come between the null
            // test and the use.
            MTKSerialPort SPort = Port;
            if (SPort == null || !SPort.IsOpen)
                return "DISCONNECTED";
            // Without both flags, only whether the port is open matters.
            if (!(CheckDUTPresence && AutoVerifyON))
                return "CONNECTED";
            // An open port with no answer to the reset still counts as DISCONNECTED.
            return HCISupport.Reset(SPort, Log, this, 0) ? "CONNECTED" : "DISCONNECTED";
        }

        /// <summary>
        /// Raises the status event when Status differs from the last one reported.
        /// </summary>
        private void ReportStatus(string Status)
        {
            // Exchange stores the new status and returns the old one atomically, so the timer
            // thread and the UI thread can't both see the same change. For example, with the last
            // status "CONNECTED", a new "DISCONNECTED" differs and goes on; a second
            // "DISCONNECTED" returns here.
            if (Interlocked.Exchange(ref LastStatus, Status) == Status)
                return;
            Log.PrintLog(this, Port.PortName + " " + Status, LogDetailLevel.LogEverything);
            try
            {
                // Ticks arrive on a pool thread, so the label update is posted to the UI thread;
                // BeginInvoke returns without waiting for it.
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(ShowState));
                else
                    ShowState();
            }
            catch (InvalidOperationException)
            {
                // The dialog's window went away meanwhile; nothing to show.
            }
            // The event is chosen at report time from CheckDUTPresence, and handlers run on the
            // reporting thread, often the timer thread, so any UI work in them must be marshalled
            // by the handler.
            ConnectionStatusChangeEventHandler Handler = CheckDUTPresence ? OnDUTConnectionStatusChange : OnHostConnectionStatusChange;
            if (Handler != null)
                Handler(Status);
        }

        /// <summary>
        /// Touches controls, so it must run on the UI thread: UI-side callers call it directly, and
        /// ReportStatus reaches it through BeginInvoke.
        /// </summary>
        private void ShowState()
        {
            if (Port == null || !Port.IsOpen)
            {
                StatusLabel.Text = "Not connected";
                DisconnectButton.Enabled = false;
                return;
            }
            string State = "Connected to " + Port.PortName + " at " + Port.BaudRate.ToString() + " baud";
            // The module part is shown only while a verifying check runs; before the first result
            // LastStatus is empty and nothing is added.
            if (CheckDUTPresence && AutoVerifyON && Checking)
            {
                if (LastStatus == "CONNECTED")
                    State += ", module answers";
                else if (LastStatus == "DISCONNECTED")
                    State += ", no module answers";
            }
            StatusLabel.Text = State;
            DisconnectButton.Enabled = true;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Rebuilt each time the dialog is shown, so adapters attached since then appear.
                PortComboBox.Items.Clear();
                string[] Names = SerialPort.GetPortNames();
                Array.Sort(Names);
                PortComboBox.Items.AddRange(Names);
                // An open port keeps its name even if it is no longer listed; otherwise the first
                // sorted name is proposed.
                if (Port.IsOpen || Array.IndexOf(Names, Port.PortName) >= 0)
                    PortComboBox.Text = Port.PortName;
                else if (Names.Length > 0)
                    PortComboBox.SelectedIndex = 0;
                BaudComboBox.Text = Port.BaudRate.ToString();
                ShowState();
            }
            base.OnVisibleChanged(e);
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            int Baud;
            // Checked here because Connect uses Baud as given; for example "abc", "0" or "-9600"
            // stop before any port is touched.
            if (!int.TryParse(BaudComboBox.Text.Trim(), out Baud) || Baud <= 0)
            {
                StatusLabel.Text = "Invalid baud rate";
                return;
            }
            if (Connect(PortComboBox.Text.Trim(), Baud))
            {
                // Setting DialogResult closes the form only when it is shown modally; a modeless
                // dialog stays open.
                if (CloseOnConnect && Modal)
                    DialogResult = DialogResult.OK;
            }
            else
            {
                // Overwrites the text that Connect's ShowState has just set.
                StatusLabel.Text = "Could not open " + PortComboBox.Text.Trim();
            }
        }

        private void DisconnectButton_Click(object sender, EventArgs e)
        {
            DisconnectSerialPort();
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the timer before the controls go, so no tick posts ShowState to a disposed
            // form.
            StopCheckingConnectionStatus();
            base.Dispose(disposing);
        }

        public override string ToString()
        {
            return "SerialPortDialog" + ID.ToString();
        }

        /// <summary>
        /// OK and Cancel close a modal dialog through their DialogResult, and Enter and Esc reach
        /// them through AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            Label PortLabel = new Label();
            Label BaudLabel = new Label();
            PortComboBox = new ComboBox();
            BaudComboBox = new ComboBox();
            ConnectButton = new Button();
            DisconnectButton = new Button();
            StatusLabel = new Label();
            OKButton = new Button();
            CloseDialogButton = new Button();
            SuspendLayout();

            PortLabel.Text = "Port";
            PortLabel.Location = new Point(12, 15);
            PortLabel.AutoSize = true;

            // DropDown, not DropDownList: ports the system doesn't list (ptys) can be typed in.
            PortComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            PortComboBox.Location = new Point(90, 12);
            PortComboBox.Size = new Size(200, 21);

            BaudLabel.Text = "Baud rate";
            BaudLabel.Location = new Point(12, 44);
            BaudLabel.AutoSize = true;

            BaudComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            BaudComboBox.Location = new Point(90, 41);
            BaudComboBox.Size = new Size(200, 21);
            foreach (int Rate in BaudRates)
                BaudComboBox.Items.Add(Rate.ToString());

            ConnectButton.Text = "&Connect";
            ConnectButton.Location = new Point(90, 72);
            ConnectButton.Size = new Size(95, 25);
            ConnectButton.Click += ConnectButton_Click;

            DisconnectButton.Text = "&Disconnect";
            DisconnectButton.Location = new Point(195, 72);
            DisconnectButton.Size = new Size(95, 25);
            DisconnectButton.Click += DisconnectButton_Click;

            StatusLabel.Location = new Point(12, 108);
            StatusLabel.Size = new Size(280, 30);
            StatusLabel.Text = "Not connected";

            OKButton.Text = "OK";
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new Point(134, 145);
            OKButton.Size = new Size(75, 25);

            CloseDialogButton.Text = "Cancel";
            CloseDialogButton.DialogResult = DialogResult.Cancel;
            CloseDialogButton.Location = new Point(215, 145);
            CloseDialogButton.Size = new Size(75, 25);

            AcceptButton = OKButton;
            CancelButton = CloseDialogButton;
            ClientSize = new Size(302, 182);
            Controls.AddRange(new Control[] { PortLabel, PortComboBox, BaudLabel, BaudComboBox, ConnectButton, DisconnectButton, StatusLabel, OKButton, CloseDialogButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Serial Port Setting";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
