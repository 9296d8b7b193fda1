using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    /// <summary>
    /// The test program editor, driven through its own controls and the Tx/Rx item's editor (needs
    /// a display: run under xvfb-run).
    /// </summary>
    public class TestProgramDialogTests
    {
        private static Button FindButton(Form Parent, string Text)
        {
            return Parent.Controls.OfType<Button>().First(b => b.Text == Text);
        }

        [Fact]
        public void EditsTxRxPacketCountThroughItsEditor()
        {
            MTKTestBtTxRx TxRx = new MTKTestBtTxRx();
            List<MTKTest> Program = new List<MTKTest> { TxRx };
            using (TestProgramDialog Dialog = new TestProgramDialog(new LogManager(), null, null))
            using (Timer Driver = new Timer())
            {
                Dialog.TestProgramList = Program;
                Dialog.TestProgramOpenEditIndex = 0;
                Dialog.BDAProgrammer = new MTKTestBDA();
                ListBox Items = Dialog.Controls.OfType<ListBox>().First();
                DateTime Deadline = DateTime.Now.AddSeconds(15);
                decimal CountShown = -1;

                // Both dialogs are modal: the timer ticks inside their message loops. The item's
                // editor opens by itself (TestProgramOpenEditIndex); it gets the new count and OK,
                // then the program dialog gets OK.
                Driver.Interval = 100;
                Driver.Tick += (sender, e) =>
                {
                    MTKTestBtTxRxDialog Editor = Application.OpenForms.OfType<MTKTestBtTxRxDialog>().FirstOrDefault(f => f.Visible);
                    if (Editor != null)
                    {
                        CountShown = Editor.PKTCNTNumericUpDown.Value;
                        Editor.PKTCNTNumericUpDown.Value = 250;
                        FindButton(Editor, "&OK").PerformClick();
                    }
                    else if (Dialog.Visible && Items.Items.Count == 1 && ((string)Items.Items[0]).Contains("Count 250"))
                    {
                        Driver.Stop();
                        FindButton(Dialog, "OK").PerformClick();
                    }
                    else if (DateTime.Now > Deadline)
                    {
                        Driver.Stop();
                        Dialog.Close();
                    }
                };
                Driver.Start();

                Assert.Equal(DialogResult.OK, Dialog.ShowDialog());
                Assert.Equal(100m, CountShown);
                Assert.Equal(250, TxRx.PacketCount);
                Assert.True(Dialog.TestItemEdited);
                Assert.Equal(new MTKTest[] { TxRx }, Dialog.TestProgramList);
                Assert.NotSame(Program, Dialog.TestProgramList);
            }
        }
    }
}
