/*
 * Drives the serial port and preferences dialogs through their own controls. Find locates a direct
 * child control by type and caption. WaitFor polls a condition while pumping the message loop, so
 * work the dialogs post with BeginInvoke, and events raised from the timer thread, complete before
 * the assertions. The serial test follows one connect, the loss of the module and a disconnect;
 * the preferences test checks that a change needing a restart is persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BravoNix;
using BravoNix.Properties;
using BravoNix.Stubs;
using Xunit;

namespace BravoNix.Tests
{
    /// <summary>
    /// The main form's dialogs and controls, driven through their own controls (needs a display:
    /// run under xvfb-run).
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Searches direct children only, and First throws InvalidOperationException when nothing
        /// matches; a null Text takes the first control of that type, for example the port box,
        /// which is added before the baud box.
        /// </summary>
        private static T Find<T>(Control Parent, string Text = null) where T : Control
        {
            return Parent.Controls.OfType<T>().First(c => Text == null || c.Text == Text);
        }

        /// <summary>
        /// DoEvents runs posted UI work such as ShowState from ReportStatus; the final Condition
        /// call makes the result reflect the state at the deadline.
        /// </summary>
        internal static bool WaitFor(Func<bool> Condition, int TimeoutMs)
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
                // The handler runs on the timer thread, so Events is locked on both sides.
                Dialog.OnDUTConnectionStatusChange += Status => { lock (Events) Events.Add(Status); };
                Dialog.Show();
                Find<ComboBox>(Dialog).Text = StandIn.PortPath(0);
                Find<Button>(Dialog, "&Connect").PerformClick();
                Assert.True(Dialog.DeviceSerialPort.IsOpen);
                // 115200 is the rate the new port already had, because the baud box was left as
                // OnVisibleChanged filled it.
                Assert.Equal(StandIn.PortPath(0) + ",115200", Dialog.DeviceSerialPort.PortParamsDesc);
                Assert.True(WaitFor(() => { lock (Events) return Events.Contains("CONNECTED"); }, 5000));

                // The stand-in stops, as if the adapter were unplugged: the module no longer answers.
                StandIn.Stop();
                // Polling reports DISCONNECTED once HCI Reset goes unanswered, while the port is
                // still open.
                Assert.True(WaitFor(() => { lock (Events) return Events.Contains("DISCONNECTED"); }, 5000));
                Find<Button>(Dialog, "&Disconnect").PerformClick();
                Assert.False(Dialog.DeviceSerialPort.IsOpen);
                // Exactly two events: the Disconnect click's DISCONNECTED equals the last status,
                // so ReportStatus raises nothing more.
                lock (Events)
                    Assert.Equal(new[] { "CONNECTED", "DISCONNECTED" }, Events);
            }
            finally
            {
                // Runs even after a failed assert, so no timer or open port outlives the test.
                Dialog.StopCheckingConnectionStatus();
                Dialog.DeviceSerialPort.CloseIt();
                Dialog.Dispose();
                StandIn.Stop();
            }
        }

        [Fact]
        public void PreferenceNeedingARestartIsSavedOnOK()
        {
            bool OldBDAManual = Settings.Default.BDAManual;
            try
            {
                PreferencesDialog Dialog = new PreferencesDialog();
                Dialog.Show();
                CheckBox BDAManual = Find<CheckBox>(Dialog, "Enter BD addresses by hand (needs a restart)");
                BDAManual.Checked = !BDAManual.Checked;
                Find<Button>(Dialog, "OK").PerformClick();
                Assert.True(Dialog.RestartRequired);
                // Reload rereads the stored settings, so the assert proves that OK saved the
                // change rather than only setting it in memory.
                Settings.Default.Reload();
                Assert.Equal(!OldBDAManual, Settings.Default.BDAManual);
                Dialog.Dispose();
            }
            finally
            {
                // Restores the in-memory value for later tests.
                Settings.Default.BDAManual = OldBDAManual;
            }
        }
    }
}
