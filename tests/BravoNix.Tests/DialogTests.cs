using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BravoNix;
using BravoNix.Properties;
using BravoNix.Stubs;
using ExtensionMethods;
using HTextBox;
using Xunit;

namespace BravoNix.Tests
{
    /// <summary>
    /// The main form's dialogs and controls, driven through their own controls (needs a display:
    /// run under xvfb-run).
    /// </summary>
    public class DialogTests
    {
        private static T Find<T>(Control Parent, string Text = null) where T : Control
        {
            return Parent.Controls.OfType<T>().First(c => Text == null || c.Text == Text);
        }

        private static bool WaitFor(Func<bool> Condition, int TimeoutMs)
        {
            DateTime Deadline = DateTime.Now.AddMilliseconds(TimeoutMs);
            while (!Condition() && DateTime.Now < Deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return Condition();
        }

        [Fact]
        public void SerialDialogReportsModuleConnectedThenDisconnected()
        {
            DeviceStandIn StandIn = new DeviceStandIn(Path.Combine(Path.GetTempPath(), "standin-" + Path.GetRandomFileName()), 1);
            StandIn.Start();
            SerialPortSettingsDialog Dialog = new SerialPortSettingsDialog(new LogManager());
            try
            {
                List<string> Events = new List<string>();
                Dialog.CheckDUTPresence = true;
                Dialog.AutoVerifyON = true;
                Dialog.OnDUTConnectionStatusChange += Status => { lock (Events) Events.Add(Status); };
                Dialog.Show();
                Find<ComboBox>(Dialog).Text = StandIn.PortPath(0);
                Find<Button>(Dialog, "&Connect").PerformClick();
                Assert.True(Dialog.DeviceSerialPort.IsOpen);
                Assert.Equal(StandIn.PortPath(0) + ",115200", Dialog.DeviceSerialPort.PortParamsDesc);
                Assert.True(WaitFor(() => { lock (Events) return Events.Contains("CONNECTED"); }, 5000));

                // The stand-in stops, as if the adapter were unplugged: the module no longer answers.
                StandIn.Stop();
                Assert.True(WaitFor(() => { lock (Events) return Events.Contains("DISCONNECTED"); }, 5000));
                Find<Button>(Dialog, "&Disconnect").PerformClick();
                Assert.False(Dialog.DeviceSerialPort.IsOpen);
                lock (Events)
                    Assert.Equal(new[] { "CONNECTED", "DISCONNECTED" }, Events);
            }
            finally
            {
                Dialog.StopCheckingConnectionStatus();
                Dialog.DeviceSerialPort.CloseIt();
                Dialog.Dispose();
                StandIn.Stop();
            }
        }

        [Fact]
        public void PreferenceChangeIsSavedOnOK()
        {
            int OldNumDUTs = Settings.Default.NumDUTs;
            bool OldBDAManual = Settings.Default.BDAManual;
            int NewNumDUTs = OldNumDUTs == 3 ? 4 : 3;
            try
            {
                PreferencesDialog Dialog = new PreferencesDialog();
                Dialog.Show();
                Find<NumericUpDown>(Dialog).Value = NewNumDUTs;
                Find<Button>(Dialog, "OK").PerformClick();
                Assert.False(Dialog.RestartRequired);
                Settings.Default.Reload();
                Assert.Equal(NewNumDUTs, Settings.Default.NumDUTs);

                Dialog.Hide();
                Dialog.Show();
                CheckBox BDAManual = Find<CheckBox>(Dialog, "Enter BD addresses by hand (needs a restart)");
                BDAManual.Checked = !BDAManual.Checked;
                Find<Button>(Dialog, "OK").PerformClick();
                Assert.True(Dialog.RestartRequired);
                Settings.Default.Reload();
                Assert.Equal(!OldBDAManual, Settings.Default.BDAManual);
                Dialog.Dispose();
            }
            finally
            {
                Settings.Default.NumDUTs = OldNumDUTs;
                Settings.Default.BDAManual = OldBDAManual;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void BDABoxGivesBytesAndTextWithoutDelimiters()
        {
            using (Form Host = new Form())
            {
                HexTextBox Box = new HexTextBox();
                Host.Controls.Add(Box);
                Host.Show();
                Box.Text = "00:a0:50:12:34:56";
                Assert.Equal("00:A0:50:12:34:56", Box.Text);
                Assert.Equal(new byte[] { 0x00, 0xA0, 0x50, 0x12, 0x34, 0x56 }, Box.ToByteArray());
                Assert.Equal("00A050123456", Box.GetTextWithoutDelimiters());
                Box.Text = "00A050123456";
                Assert.Equal("00:A0:50:12:34:56", Box.Text);
            }
        }

        [Fact]
        public void DisabledButtonCellsComeFromTheColumnTemplate()
        {
            using (Form Host = new Form())
            {
                DataGridView Grid = new DataGridView();
                DataGridViewDisableButtonColumn Column = new DataGridViewDisableButtonColumn();
                ((DataGridViewDisableButtonCell)Column.CellTemplate).Enabled = false;
                Grid.Columns.Add(Column);
                Grid.Rows.Add("N/A");
                Host.Controls.Add(Grid);
                Host.Show();
                DataGridViewDisableButtonCell Cell = (DataGridViewDisableButtonCell)Grid[0, 0];
                Assert.False(Cell.Enabled);
                Cell.Enabled = true;
                Assert.True(((DataGridViewDisableButtonCell)Grid[0, 0]).Enabled);
                Grid.Refresh();
            }
        }
    }
}
