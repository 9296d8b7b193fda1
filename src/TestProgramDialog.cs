using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// The test program editor: lists the program's items and opens an item's own editor
    /// (MTKTestBtTxRxDialog for a Bt Tx/Rx test). Adding and removing items works on a copy of
    /// the list, handed back through TestProgramList on OK. An item editor changes the item
    /// itself, so such an edit stays even when this dialog is cancelled: TestItemEdited says so.
    /// </summary>
    public class TestProgramDialog : Form
    {
        private LogManager Log;
        private MTKSerialPort MTKPort;
        private MTKSerialPort DUTPort;
        private List<MTKTest> OriginalList = new List<MTKTest>();
        private List<MTKTest> ProgramList = new List<MTKTest>();
        private bool ItemEdited;

        private ListBox TestListBox;
        private Button AddTxRxButton;
        private Button EditButton;
        private Button RemoveButton;
        private Button OKButton;
        private Button CloseDialogButton;

        /// <summary>
        /// Asks before an item is removed.
        /// </summary>
        public bool EnableMessages;

        /// <summary>
        /// An item index whose editor opens as soon as the dialog is shown; -1 for none.
        /// </summary>
        public int TestProgramOpenEditIndex = -1;

        /// <summary>
        /// The BD address programming test the main form hands over; held, not listed.
        /// </summary>
        public MTKTestBDA BDAProgrammer;

        public TestProgramDialog(LogManager Logger, MTKSerialPort MTKPort, MTKSerialPort DUTPort)
        {
            Log = (Logger == null) ? new LogManager() : Logger;
            this.MTKPort = MTKPort;
            this.DUTPort = DUTPort;
            InitializeComponent();
        }

        /// <summary>
        /// Set: the program to edit (the list is copied, its items are not). Get: the edited list.
        /// </summary>
        public List<MTKTest> TestProgramList
        {
            get { return ProgramList; }
            set
            {
                OriginalList = (value == null) ? new List<MTKTest>() : value;
                ProgramList = new List<MTKTest>(OriginalList);
                RefreshList(0);
            }
        }

        /// <summary>
        /// True once an item of the program as it was handed in has been changed by its editor.
        /// </summary>
        public bool TestItemEdited
        {
            get { return ItemEdited; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (TestProgramOpenEditIndex >= 0 && TestProgramOpenEditIndex < ProgramList.Count)
            {
                TestListBox.SelectedIndex = TestProgramOpenEditIndex;
                EditItem(TestProgramOpenEditIndex);
            }
        }

        private void RefreshList(int SelectIndex)
        {
            TestListBox.Items.Clear();
            foreach (MTKTest Test in ProgramList)
            {
                TestListBox.Items.Add(Test.GetDisplayText());
            }
            if (ProgramList.Count > 0)
            {
                TestListBox.SelectedIndex = Math.Max(0, Math.Min(SelectIndex, ProgramList.Count - 1));
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            int Index = TestListBox.SelectedIndex;
            EditButton.Enabled = Index >= 0 && ProgramList[Index] is MTKTestBtTxRx;
            RemoveButton.Enabled = Index >= 0;
        }

        /// <summary>
        /// Opens the item's editor; true when it was changed. Only Bt Tx/Rx tests have one here:
        /// the main window edits the programming item through its own controls.
        /// </summary>
        private bool EditItem(int Index)
        {
            MTKTestBtTxRx TxRx = ProgramList[Index] as MTKTestBtTxRx;
            if (TxRx == null)
            {
                return false;
            }
            using (MTKTestBtTxRxDialog Editor = new MTKTestBtTxRxDialog(TxRx))
            {
                if (Editor.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }
            }
            if (OriginalList.Contains(TxRx))
            {
                ItemEdited = true;
            }
            Log.PrintLog(this, "Test " + (Index + 1).ToString() + " edited:" + TxRx.GetDisplayText(), LogDetailLevel.LogEverything);
            RefreshList(Index);
            return true;
        }

        private void AddTxRxButton_Click(object sender, EventArgs e)
        {
            MTKTestBtTxRx TxRx = new MTKTestBtTxRx(Log, MTKPort, DUTPort);
            using (MTKTestBtTxRxDialog Editor = new MTKTestBtTxRxDialog(TxRx))
            {
                if (Editor.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }
            int Index = TestListBox.SelectedIndex + 1;
            ProgramList.Insert(Index, TxRx);
            RefreshList(Index);
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (TestListBox.SelectedIndex >= 0)
            {
                EditItem(TestListBox.SelectedIndex);
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            int Index = TestListBox.SelectedIndex;
            if (Index < 0)
            {
                return;
            }
            if (EnableMessages && MessageBox.Show(this, "Remove test " + (Index + 1).ToString() + " (" + ProgramList[Index].GetDisplayText().Trim() + ")?",
                "Test program", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            ProgramList.RemoveAt(Index);
            RefreshList(Index);
        }

        private void InitializeComponent()
        {
            TestListBox = new ListBox();
            AddTxRxButton = new Button();
            EditButton = new Button();
            RemoveButton = new Button();
            OKButton = new Button();
            CloseDialogButton = new Button();
            SuspendLayout();

            TestListBox.Location = new Point(12, 12);
            TestListBox.Size = new Size(380, 199);
            TestListBox.IntegralHeight = false;
            TestListBox.HorizontalScrollbar = true;
            TestListBox.SelectedIndexChanged += (sender, e) => UpdateButtons();
            TestListBox.DoubleClick += EditButton_Click;

            AddTxRxButton.Text = "Add Bt Tx/Rx";
            AddTxRxButton.Location = new Point(402, 12);
            AddTxRxButton.Size = new Size(90, 25);
            AddTxRxButton.Click += AddTxRxButton_Click;

            EditButton.Text = "Edit";
            EditButton.Location = new Point(402, 43);
            EditButton.Size = new Size(90, 25);
            EditButton.Click += EditButton_Click;

            RemoveButton.Text = "Remove";
            RemoveButton.Location = new Point(402, 74);
            RemoveButton.Size = new Size(90, 25);
            RemoveButton.Click += RemoveButton_Click;

            OKButton.Text = "OK";
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new Point(321, 222);
            OKButton.Size = new Size(75, 25);

            CloseDialogButton.Text = "Cancel";
            CloseDialogButton.DialogResult = DialogResult.Cancel;
            CloseDialogButton.Location = new Point(402, 222);
            CloseDialogButton.Size = new Size(90, 25);

            AcceptButton = OKButton;
            CancelButton = CloseDialogButton;
            ClientSize = new Size(504, 259);
            Controls.AddRange(new Control[] { TestListBox, AddTxRxButton, EditButton, RemoveButton, OKButton, CloseDialogButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Test Program";
            ResumeLayout(false);
        }
    }
}
