/*
 * Runs the main window's non-layout logic: the recent-files menu, the DUT grid and its serial
 * ports, the test program grid, supervisor mode, and the setup and teardown of the form. The five
 * recent-file items hold full paths as their Text, with "Empty" marking an unused slot; that text
 * is loaded from and saved back to the RecentPath1..RecentPath5 settings. Each DUT has a grid row
 * index, a DUTSerialPorts entry and a saved DUTSerialPortN setting, all with the same zero-based
 * number; that number ties the grid, the DUTs menu and the settings together. OnLoad connects the
 * ports and builds the grids, and OnFormClosing stops the tests, closes the ports and saves the
 * settings, in that order.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Principal;

namespace BravoNix
{
    public partial class BelmeRix_Programmer : Form
    {
        /// <summary>
        /// Builds the five recent-file items as disabled "Empty" placeholders, all sharing one
        /// click handler, then fills them from the saved RecentPath settings in order.
        /// </summary>
        private void InitializeRecentlyOpened()
        {
            RecentFile1 = new ToolStripMenuItem("Empty");
            RecentFile1.Click += AnyRecentFileMenuItem_Click;
            RecentFile1.Enabled = false;

            RecentFile2 = new ToolStripMenuItem("Empty");
            RecentFile2.Click += AnyRecentFileMenuItem_Click;
            RecentFile2.Enabled = false;

            RecentFile3 = new ToolStripMenuItem("Empty");
            RecentFile3.Click += AnyRecentFileMenuItem_Click;
            RecentFile3.Enabled = false;

            RecentFile4 = new ToolStripMenuItem("Empty");
            RecentFile4.Click += AnyRecentFileMenuItem_Click;
            RecentFile4.Enabled = false;

            RecentFile5 = new ToolStripMenuItem("Empty");
            RecentFile5.Click += AnyRecentFileMenuItem_Click;
            RecentFile5.Enabled = false;

            // Slot 1 is the only one whose placeholder is shown when empty, so the Recent submenu
            // never opens with no entries. The first "Empty" slot ends the method, so any later
            // slot after it is not added here, even if it holds a path.
            if (global::BravoNix.Properties.Settings.Default.RecentPath1 == "Empty")
            {
                RecentMenuItem.DropDownItems.Add(RecentFile1);

                return;
            }
            else
            {
                RecentFile1.Text = global::BravoNix.Properties.Settings.Default.RecentPath1;
                // The tooltip shows only the file name, while the item text keeps the full path
                // that PushRecentlyOpened compares against.
                RecentFile1.ToolTipText = System.IO.Path.GetFileName(RecentFile1.Text);
                RecentFile1.Enabled = true;
                RecentMenuItem.DropDownItems.Add(RecentFile1);
            }

            if (global::BravoNix.Properties.Settings.Default.RecentPath2 == "Empty")
            {
                return;
            }
            else
            {
                RecentFile2.Text = global::BravoNix.Properties.Settings.Default.RecentPath2;
                RecentFile2.ToolTipText = System.IO.Path.GetFileName(RecentFile2.Text);
                RecentFile2.Enabled = true;
                RecentMenuItem.DropDownItems.Add(RecentFile2);
            }

            if (global::BravoNix.Properties.Settings.Default.RecentPath3 == "Empty")
            {
                return;
            }
            else
            {
                RecentFile3.Text = global::BravoNix.Properties.Settings.Default.RecentPath3;
                RecentFile3.ToolTipText = System.IO.Path.GetFileName(RecentFile3.Text);
                RecentFile3.Enabled = true;
                RecentMenuItem.DropDownItems.Add(RecentFile3);
            }

            if (global::BravoNix.Properties.Settings.Default.RecentPath4 == "Empty")
            {
                return;
            }
            else
            {
                RecentFile4.Text = global::BravoNix.Properties.Settings.Default.RecentPath4;
                RecentFile4.ToolTipText = System.IO.Path.GetFileName(RecentFile4.Text);
                RecentFile4.Enabled = true;
                RecentMenuItem.DropDownItems.Add(RecentFile4);
            }

            if (global::BravoNix.Properties.Settings.Default.RecentPath5 == "Empty")
            {
                return;
            }
            else
            {
                RecentFile5.Text = global::BravoNix.Properties.Settings.Default.RecentPath5;
                RecentFile5.ToolTipText = System.IO.Path.GetFileName(RecentFile5.Text);
                RecentFile5.Enabled = true;
                RecentMenuItem.DropDownItems.Add(RecentFile5);
            }
        }

        /// <summary>
        /// Rebuilds the Recent submenu from the item texts after PushRecentlyOpened has reordered
        /// them.
        /// </summary>
        private void UpdateRecentlyOpened()
        {
            // Clearing first means each item is added at most once, however often this runs.
            RecentMenuItem.DropDownItems.Clear();

            // An empty slot 1 means the list holds nothing, so only its disabled placeholder is
            // shown and the other slots are not checked.
            if (RecentFile1.Text == "Empty")
            {
                RecentFile1.Enabled = false;
                RecentFile1.ToolTipText = "";
                RecentMenuItem.DropDownItems.Add(RecentFile1);

                return;
            }
            else
            {
                RecentFile1.Enabled = true;
                RecentFile1.ToolTipText = System.IO.Path.GetFileName(RecentFile1.Text);
                RecentMenuItem.DropDownItems.Add(RecentFile1);
            }

            // Unlike InitializeRecentlyOpened, slots 2 to 5 are each checked on their own, so
            // every one that holds a path is shown, even one that follows an empty slot.
            if (RecentFile2.Text != "Empty")
            {
                RecentFile2.Enabled = true;
                RecentFile2.ToolTipText = System.IO.Path.GetFileName(RecentFile2.Text);
                RecentMenuItem.DropDownItems.Add(RecentFile2);
            }

            if (RecentFile3.Text != "Empty")
            {
                RecentFile3.Enabled = true;
                RecentFile3.ToolTipText = System.IO.Path.GetFileName(RecentFile3.Text);
                RecentMenuItem.DropDownItems.Add(RecentFile3);
            }

            if (RecentFile4.Text != "Empty")
            {
                RecentFile4.Enabled = true;
                RecentFile4.ToolTipText = System.IO.Path.GetFileName(RecentFile4.Text);
                RecentMenuItem.DropDownItems.Add(RecentFile4);
            }

            if (RecentFile5.Text != "Empty")
            {
                RecentFile5.Enabled = true;
                RecentFile5.ToolTipText = System.IO.Path.GetFileName(RecentFile5.Text);
                RecentMenuItem.DropDownItems.Add(RecentFile5);
            }
        }

        /// <summary>
        /// Moves the current test program's full path to the front of the five-slot list. An entry
        /// already in the list moves up and the entries above it shift down one place. A new path
        /// pushes all entries down and drops slot 5. Example: with A,B,C,D,E, opening D gives
        /// D,A,B,C,E, and opening F gives F,A,B,C,D.
        /// </summary>
        private void PushRecentlyOpened()
        {
            // Already first, so the order is unchanged and the menu is not rebuilt.
            if (MTKTestProgram.FullFileName == RecentFile1.Text)
            {
                return;
            }
            else if (MTKTestProgram.FullFileName == RecentFile2.Text)
            {
                String tempPath = RecentFile2.Text;
                RecentFile2.Text = RecentFile1.Text;
                RecentFile1.Text = tempPath;
            }
            else if (MTKTestProgram.FullFileName == RecentFile3.Text)
            {
                String tempPath = RecentFile3.Text;
                RecentFile3.Text = RecentFile2.Text;
                RecentFile2.Text = RecentFile1.Text;
                RecentFile1.Text = tempPath;
            }
            else if (MTKTestProgram.FullFileName == RecentFile4.Text)
            {
                String tempPath = RecentFile4.Text;
                RecentFile4.Text = RecentFile3.Text;
                RecentFile3.Text = RecentFile2.Text;
                RecentFile2.Text = RecentFile1.Text;
                RecentFile1.Text = tempPath;
            }
            else if (MTKTestProgram.FullFileName == RecentFile5.Text)
            {
                String tempPath = RecentFile5.Text;
                RecentFile5.Text = RecentFile4.Text;
                RecentFile4.Text = RecentFile3.Text;
                RecentFile3.Text = RecentFile2.Text;
                RecentFile2.Text = RecentFile1.Text;
                RecentFile1.Text = tempPath;
            }
            else
            {
                // A path not in the list enters at slot 1, and whatever was in slot 5 is lost.
                RecentFile5.Text = RecentFile4.Text;
                RecentFile4.Text = RecentFile3.Text;
                RecentFile3.Text = RecentFile2.Text;
                RecentFile2.Text = RecentFile1.Text;
                RecentFile1.Text = MTKTestProgram.FullFileName;
            }

            UpdateRecentlyOpened();
        }

        /// <summary>
        /// Builds the DUT grid with one row per configured DUT and connects each DUT to its saved
        /// serial port. It also rebuilds the DUTs menu, closes the ports of DUT slots beyond the
        /// configured count, and sets the values the resize code uses.
        /// </summary>
        private void InitializeDUTInfo()
        {
            // These indexes must match the final column order: the three bound columns DUT #, ID
            // and Status are 0 to 2, and the two button columns added later become 3 and 4.
            DUTGridCol_ID = 1;
            DUTGridCol_Status = 2;
            DUTGridCol_Prog = 3;
            DUTGridCol_Port = 4;
            DUTGridColName_Dev = "DUT #";
            DUTGridColName_ID = "Unique ID";
            DUTGridColName_Status = "Status";
            DUTGridColName_Prog = "DUT Programmer";
            DUTGridColName_Port = "Serial Port";

            // Create new DataTable instance.
            DataTable myDataTable = new DataTable("myTable");
            DataColumn myDataColumn;
            DataView myDataView;

            myDataColumn = new DataColumn(DUTGridColName_Dev);
            myDataColumn.DataType = System.Type.GetType("System.Int32");
            myDataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn(DUTGridColName_ID);
            myDataColumn.DataType = System.Type.GetType("System.String");
            myDataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn(DUTGridColName_Status);
            myDataColumn.DataType = System.Type.GetType("System.String");
            myDataTable.Columns.Add(myDataColumn);

            // These two columns are unbound button columns, so they survive a change of
            // DataSource. The Programmer column's cells start disabled.
            DataGridViewDisableButtonColumn DUTSerialColumn = new DataGridViewDisableButtonColumn();
            DUTSerialColumn.Name = DUTGridColName_Port;
            DataGridViewDisableButtonColumn DUTProgColumn = new DataGridViewDisableButtonColumn();
            DUTProgColumn.Name = DUTGridColName_Prog;
            ((DataGridViewDisableButtonCell)DUTProgColumn.CellTemplate).Enabled = false;

            // Create new DataRow objects and add to DataTable.
            for (int i = 1; i <= global::BravoNix.Properties.Settings.Default.NumDUTs; i++)
            {
                DataRow myDataRow = myDataTable.NewRow();
                // DUT numbers in the grid are 1-based, while row indexes and DUTSerialPorts
                // indexes are 0-based.
                myDataRow[0] = i;
                myDataRow[1] = "";
                myDataRow[2] = "Queued";
                myDataTable.Rows.Add(myDataRow);
            }

            // Create a DataView using the DataTable.
            myDataView = new DataView(myDataTable);

            // Set a DataGridView control's DataSource to the DataView.
            myDataView.AllowDelete = false;
            myDataView.AllowEdit = true;
            myDataView.AllowNew = false;
            DUTInfoDataGridView.DataSource = myDataView;

            // Format DUT#, Status & ID columns
            DataGridViewColumn tempColumn = DUTInfoDataGridView.Columns[0];
            tempColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            tempColumn.ReadOnly = true;
            tempColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            tempColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            DUTInfoDataGridView.Columns[DUTGridCol_Status].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_Status].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_Status].ReadOnly = true;
            DUTInfoDataGridView.Columns[DUTGridCol_Status].SortMode = DataGridViewColumnSortMode.NotSortable;

            DUTInfoDataGridView.Columns[DUTGridCol_ID].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_ID].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_ID].SortMode = DataGridViewColumnSortMode.NotSortable;

            // Remove "Serial Port" & "Programmer" columns if already exist to avoid duplicates
            if (DUTInfoDataGridView.Columns.Count > 3)
            {
                // On a repeat call the button columns from the earlier call are still present.
                // Without removing them, the Add calls below would fail or create duplicates, and
                // indexes 3 and 4 would no longer point at them.
                DUTInfoDataGridView.Columns.Remove(DUTGridColName_Port);
                DUTInfoDataGridView.Columns.Remove(DUTGridColName_Prog);
            }

            // Add "Programmer" column and Format it
            DUTInfoDataGridView.Columns.Add(DUTProgColumn);
            DUTInfoDataGridView.Columns[DUTGridCol_Prog].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_Prog].SortMode = DataGridViewColumnSortMode.NotSortable;

            // Add "Port" column and Format it
            DUTInfoDataGridView.Columns.Add(DUTSerialColumn);
            DUTInfoDataGridView.Columns[DUTGridCol_Port].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DUTInfoDataGridView.Columns[DUTGridCol_Port].SortMode = DataGridViewColumnSortMode.NotSortable;

            // Removing the handler before adding it keeps one subscription, so a click opens one
            // dialog even after this method has run more than once.
            DUTInfoDataGridView.CellClick -= DUTInfoDataGridView_CellClick;
            DUTInfoDataGridView.CellClick += DUTInfoDataGridView_CellClick;

            #region DUT Serial port configuration

            // Provide "Serial Port Settings" with COM Port #, Baud Rate & # of Stop Bits for each DUT
            SerialPortSettingsDialog TempDUTSerialPortDialog = new SerialPortSettingsDialog(Logger);
            // One dialog is shared by every DUT in the loop below. Only its DeviceSerialPort
            // changes per DUT, and it is never shown to the user.
            TempDUTSerialPortDialog.ID = 64;
            TempDUTSerialPortDialog.CheckDUTPresence = true;
            TempDUTSerialPortDialog.Text = "DUT Serial Port Setting";
            TempDUTSerialPortDialog.SerialPortType = PortType.DUT;
            TempDUTSerialPortDialog.CloseOnConnect = global::BravoNix.Properties.Settings.Default.CloseSerialDialog;
            TempDUTSerialPortDialog.AutoVerifyON = true;
            TempDUTSerialPortDialog.OnDUTConnectionStatusChange += DUTSerialPortDialog_OnDUTConnectionStatusChange;

            /**  SerialPortSettingsDialog.OnDUTConnectionStatusChange Event Invocation **/
            DUTsMenuItem.DropDownItems.Clear();
            // For each DUT, this tries to reopen the saved port on the DUT's own DUTSerialPorts
            // entry and shows the result in both the grid and the DUTs menu.
            for (int i = 0; i < global::BravoNix.Properties.Settings.Default.NumDUTs; i++)
            {

                string DUTLastConnectedPort = GetDUTSerialPortSettings(i);
                DUTInfoDataGridView[DUTGridColName_Prog, i].Value = "N/A";
                // The dialog works directly on the DUT's port object, so a successful
                // FindAndConnectPortByName leaves DUTSerialPorts[i] open.
                TempDUTSerialPortDialog.DeviceSerialPort = DUTSerialPorts[i];
                TempDUTSerialPortDialog.FindAndConnectPortByName(DUTLastConnectedPort);

                if (DUTSerialPorts[i].IsOpen)
                {
                    DUTInfoDataGridView[DUTGridColName_Port, i].Value = DUTSerialPorts[i].PortName;
                }
                else
                {
                    DUTInfoDataGridView[DUTGridColName_Port, i].Value = "Configure...";

                    // A saved port that could not be opened is erased from the settings, so the
                    // next start does not try it again.
                    if (DUTLastConnectedPort != "")
                    {
                        SaveDUTSerialPortSettings(i, "");
                    }
                }
                ToolStripMenuItem DUTItemMenu = new ToolStripMenuItem();

                // The menu text starts with the 1-based DUT number and a colon. DUTMenuItem_Click
                // parses that prefix to find the DUT, so the format must stay "n: ...".
                DUTItemMenu.Text = (i + 1).ToString() + ": " + (DUTSerialPorts[i].IsOpen ? DUTSerialPorts[i].PortName : "Configure...");
                DUTItemMenu.Name = "DUT" + i.ToString() + "MenuItem";
                DUTItemMenu.Click += DUTMenuItem_Click;
                DUTsMenuItem.DropDownItems.Add(DUTItemMenu);

                // Stops the shared dialog's status checking for this DUT's port before the dialog
                // moves on to the next DUT.
                TempDUTSerialPortDialog.StopCheckingConnectionStatus();
            }

            // The handler is detached after the loop so the temporary dialog stops reporting
            // connection changes.
            TempDUTSerialPortDialog.OnDUTConnectionStatusChange -= DUTSerialPortDialog_OnDUTConnectionStatusChange;

            // Ports for DUT slots above NumDUTs, up to index 7, are closed, so lowering the DUT
            // count releases them. A failure on one port is ignored and the loop moves on to the
            // next.
            for (int i = global::BravoNix.Properties.Settings.Default.NumDUTs; i < 8; i++)
            {
                try
                {
                    if (DUTSerialPorts[i].IsOpen)
                    {
                        DUTSerialPorts[i].CloseIt();
                    }
                }
                catch
                {
                    continue;
                }
            }

            // The Status column is the one that stretches or shrinks. Its starting width and name
            // are recorded for the resize handling.
            DUTInfoDataGridFlexColumn = DUTGridCol_Status; //Column to stretch/shrink
            DUTInfoDataGridFlexColumnWidth = DUTInfoDataGridView.Columns[DUTInfoDataGridFlexColumn].Width;
            DUTInfoDataGridFlexColumnName = DUTInfoDataGridView.Columns[DUTInfoDataGridFlexColumn].Name;
            DUTInfoDataGridView.RowHeadersDefaultCellStyle.Padding = new Padding(3);
            // Records the DUT count this grid was built for.
            NumDUTsBackup = global::BravoNix.Properties.Settings.Default.NumDUTs;
            DUTInfoDataGridView.RowHeadersVisible = false;
            DUTInfoDataGridView.Columns[DUTGridColName_Prog].Visible = false;
            DUTInfoDataGridView.Columns[DUTGridColName_ID].Visible = false;
            // Applies the column sizing at once, since the Programmer and ID columns were just
            // hidden.
            OnFormResize(null);
            DUTInfoDataGridView.Refresh();

            #endregion DUT Serial port configuration
        }

        void DUTMenuItem_Click(object sender, EventArgs e)
        {
            // ToolStripItem.ToString returns the item's Text, so "3: COM5" splits to "3", which
            // gives DUT index 2.
            int DUTNo = int.Parse(sender.ToString().Split(new char[] { ':' })[0]) - 1;

            SerialPortSettingsDialog TempDUTSerialPortDialog = new SerialPortSettingsDialog(Logger);
            TempDUTSerialPortDialog.ID = 65;
            TempDUTSerialPortDialog.CheckDUTPresence = true;
            TempDUTSerialPortDialog.Text = "DUT Serial Port Setting";
            TempDUTSerialPortDialog.SerialPortType = PortType.DUT;
            TempDUTSerialPortDialog.CloseOnConnect = global::BravoNix.Properties.Settings.Default.CloseSerialDialog;
            TempDUTSerialPortDialog.AutoVerifyON = true;
            TempDUTSerialPortDialog.OnDUTConnectionStatusChange += DUTSerialPortDialog_OnDUTConnectionStatusChange;

            // The dialog works directly on this DUT's existing port object.
            TempDUTSerialPortDialog.DeviceSerialPort = DUTSerialPorts[DUTNo];

            // On OK the port is stored, shown in column 4 (the Serial Port column) and saved. Any
            // other result, including cancel, marks the DUT unconfigured and erases its saved
            // setting.
            if (TempDUTSerialPortDialog.ShowDialog() == DialogResult.OK)
            {
                DUTSerialPorts[DUTNo] = TempDUTSerialPortDialog.DeviceSerialPort;
                DUTInfoDataGridView[4, DUTNo].Value = DUTSerialPorts[DUTNo].PortName;
                SaveDUTSerialPortSettings(DUTNo, DUTSerialPorts[DUTNo].PortParamsDesc);
            }
            else
            {
                DUTInfoDataGridView[4, DUTNo].Value = "Configure...";
                SaveDUTSerialPortSettings(DUTNo, "");
            }

            TempDUTSerialPortDialog.StopCheckingConnectionStatus();
            TempDUTSerialPortDialog.OnDUTConnectionStatusChange -= DUTSerialPortDialog_OnDUTConnectionStatusChange;
        }

        /// <summary>
        /// Maps a zero-based DUT number to its saved port setting. Numbers 0 to 8 each have a
        /// setting, and any other number returns an empty string, which counts as no saved port.
        /// </summary>
        private string GetDUTSerialPortSettings(int DUTNumber)
        {

            switch (DUTNumber)
            {
                case 0:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort0;
                case 1:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort1;
                case 2:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort2;
                case 3:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort3;
                case 4:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort4;
                case 5:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort5;
                case 6:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort6;
                case 7:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort7;
                case 8:
                    return global::BravoNix.Properties.Settings.Default.DUTSerialPort8;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Currently only builds the DUT grid. OnLoad calls it last, after the host port and the
        /// default test program are set up.
        /// </summary>
        private void SetupDUTRelated()
        {
            InitializeDUTInfo();
        }

        /// <summary>
        /// Rebuilds the test program grid with one "Queued" row per test, numbered from 1 and
        /// labelled with each test's display text.
        /// </summary>
        private void PopulateTestInfo(List<MTKTest> TestList)
        {
            // Runs before the grid is replaced, so the controls reflect the changed test program
            // before its rows appear.
            ToggleComponentsByRunningStatus(0, ToogleAction.TestProgramChanged);

            // Create new DataTable instance.
            DataTable myDataTable = new DataTable("myTable");
            DataColumn myDataColumn;
            DataView myDataView;

            myDataColumn = new DataColumn("#");
            myDataColumn.DataType = System.Type.GetType("System.Int32");
            myDataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("Test");
            myDataColumn.DataType = System.Type.GetType("System.String");
            myDataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("Status");
            myDataColumn.DataType = System.Type.GetType("System.String");
            myDataTable.Columns.Add(myDataColumn);

            // Create new DataRow objects and add to DataTable.
            for (int i = 0; i < TestList.Count; i++)
            {
                DataRow myDataRow = myDataTable.NewRow();
                myDataRow[0] = (i + 1);

                myDataRow[1] = TestList[i].GetDisplayText();
                myDataRow[2] = "Queued";
                myDataTable.Rows.Add(myDataRow);
            }

            // Create a DataView using the DataTable.
            myDataView = new DataView(myDataTable);

            // Set a DataGridView control's DataSource to the DataView.
            myDataView.AllowDelete = false;
            myDataView.AllowEdit = true;
            myDataView.AllowNew = false;
            TestProgramGridView.DataSource = myDataView;

            //Format the Data grid header
            TestProgramGridView.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            TestProgramGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            TestProgramGridView.Columns[0].ReadOnly = true;
            TestProgramGridView.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;

            TestProgramGridView.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            TestProgramGridView.Columns[1].ReadOnly = true;
            TestProgramGridView.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;

            TestProgramGridView.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            TestProgramGridView.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            TestProgramGridView.Columns[0].Resizable = DataGridViewTriState.False;
            TestProgramGridView.Columns[2].ReadOnly = true;
            TestProgramGridView.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;

            TestProgramGridView.RowHeadersDefaultCellStyle.Padding = new Padding(3);
            TestProgramGridView.RowHeadersVisible = false;

            TestProgramGridView.Columns[0].Frozen = false;
            TestProgramGridView.Columns[1].Frozen = false;
            TestProgramGridView.Columns[2].Frozen = false;
            TestProgramGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            // The Test column takes all the space left over, while the number and status columns
            // size to their contents.
            TestProgramGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            TestProgramGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            // Records the fill column's width after the new layout has set it.
            TestProgramGridViewColumn1Width = TestProgramGridView.Columns[1].Width;
        }

        /// <summary>
        /// A click on an enabled Serial Port button opens the port dialog for that DUT's row. A
        /// click anywhere else on a row shows that DUT's last test results, but only while tests
        /// are paused or stopped.
        /// </summary>
        void DUTInfoDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have RowIndex -1 and are ignored, which also keeps the DUTSerialPorts
            // and DUT_TestStatus lookups in range.
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == DUTInfoDataGridView.Columns[DUTGridColName_Port].Index)
                {
                    // Disabled button cells do nothing here, so the click falls through to the
                    // result display below.
                    if (((DataGridViewDisableButtonCell)DUTInfoDataGridView[DUTGridColName_Port, e.RowIndex]).Enabled == true)
                    {
                        SerialPortSettingsDialog TempDUTSerialPortDialog = new SerialPortSettingsDialog(Logger);
                        TempDUTSerialPortDialog.ID = 66;
                        TempDUTSerialPortDialog.CheckDUTPresence = true;
                        TempDUTSerialPortDialog.Text = "DUT Serial Port Setting";
                        TempDUTSerialPortDialog.SerialPortType = PortType.DUT;
                        TempDUTSerialPortDialog.CloseOnConnect = global::BravoNix.Properties.Settings.Default.CloseSerialDialog;
                        TempDUTSerialPortDialog.AutoVerifyON = true;
                        TempDUTSerialPortDialog.OnDUTConnectionStatusChange += DUTSerialPortDialog_OnDUTConnectionStatusChange;

                        TempDUTSerialPortDialog.DeviceSerialPort = DUTSerialPorts[e.RowIndex];

                        if (TempDUTSerialPortDialog.ShowDialog() == DialogResult.OK)
                        {
                            DUTSerialPorts[e.RowIndex] = TempDUTSerialPortDialog.DeviceSerialPort;
                            DUTInfoDataGridView[e.ColumnIndex, e.RowIndex].Value = DUTSerialPorts[e.RowIndex].PortName;
                            SaveDUTSerialPortSettings(e.RowIndex, DUTSerialPorts[e.RowIndex].PortParamsDesc);
                        }
                        else
                        {
                            DUTInfoDataGridView[e.ColumnIndex, e.RowIndex].Value = "Configure...";
                            SaveDUTSerialPortSettings(e.RowIndex, "");
                        }

                        TempDUTSerialPortDialog.StopCheckingConnectionStatus();
                        TempDUTSerialPortDialog.OnDUTConnectionStatusChange -= DUTSerialPortDialog_OnDUTConnectionStatusChange;
                        // Returning here means a port click never also replaces the test grid with
                        // results.
                        return;
                    }
                }

                // While tests are running, the test grid shows live progress, so a DUT's stored
                // results are shown only when paused or stopped.
                if (MTKTestProgram.TestProgramStatus == TestProgramState.Paused || MTKTestProgram.TestProgramStatus == TestProgramState.Stopped)
                {
                    UpdateTestInfoForDUT(e.RowIndex, DUT_TestStatus[e.RowIndex]);
                }
            }
        }

        /// <summary>
        /// Shows one DUT's stored per-test statuses in the test grid. A null list, for a DUT with
        /// no results, leaves the grid unchanged.
        /// </summary>
        private void UpdateTestInfoForDUT(int DUTno, List<MTKTestStatus> TestStatus)
        {
            if (TestStatus != null)
            {
                // The count comes from the test program, not from the list, so a non-null list
                // must hold at least TestCaseCount entries.
                for (int i = 0; i < MTKTestProgram.TestCaseCount; i++)
                {
                    TestStatusUpdate(i, TestStatus[i].MessageType, TestStatus[i].Message);
                }
            }
        }

        /// <summary>
        /// Stores a DUT's port description under its own setting and writes the settings at once. A
        /// number outside 0 to 8 changes nothing, but the settings are still saved.
        /// </summary>
        private void SaveDUTSerialPortSettings(int DUTNumber, string PortParamsDesc)
        {
            switch (DUTNumber)
            {
                case 0:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort0 = PortParamsDesc;
                    break;
                case 1:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort1 = PortParamsDesc;
                    break;
                case 2:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort2 = PortParamsDesc;
                    break;
                case 3:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort3 = PortParamsDesc;
                    break;
                case 4:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort4 = PortParamsDesc;
                    break;
                case 5:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort5 = PortParamsDesc;
                    break;
                case 6:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort6 = PortParamsDesc;
                    break;
                case 7:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort7 = PortParamsDesc;
                    break;
                case 8:
                    global::BravoNix.Properties.Settings.Default.DUTSerialPort8 = PortParamsDesc;
                    break;
            }

            global::BravoNix.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The host port name is saved whenever the port is open after the dialog closes, whatever
        /// button closed it.
        /// </summary>
        void MTKHostToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MTKSerialPortDialog.ShowDialog();

            if (MTKSerialPortDialog.DeviceSerialPort.IsOpen == true)
            {
                global::BravoNix.Properties.Settings.Default.MTKSerialPort = MTKSerialPortDialog.DeviceSerialPort.PortName;
                global::BravoNix.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Switches between supervisor and tester mode and sets the menus to match. Leaving
        /// supervisor mode with unsaved changes asks whether to save them first. If that save
        /// fails, the method calls itself with true and stays in supervisor mode; that inner call
        /// cannot recurse again, because Saved is only set to false on the exit path.
        /// </summary>
        private void SupervisoryMode(Boolean SupervisoryModeEnabled)
        {
            Boolean Saved = true;
            MTKTestProgram.SupervisorMode = SupervisoryModeEnabled;

            SupervisorModeMenuItem.Checked = SupervisoryModeEnabled;
            PreferencesMenuItem.Enabled = SupervisoryModeEnabled;
            NewTestProgramMenuItem.Enabled = SupervisoryModeEnabled;

            // The save and edit items of the test program follow the mode only when a file is
            // loaded; otherwise they keep their current state.
            if (MTKTestProgram.IsFileLoaded == true)
            {
                TestProgramMenuItem.Enabled = SupervisoryModeEnabled;
                SaveTestProgramAsMenuItem.Enabled = SupervisoryModeEnabled;
                SaveTestMenuItem.Enabled = SupervisoryModeEnabled;
            }

            if (SupervisoryModeEnabled == true)
            {
                // While tests run, every editing item is disabled even in supervisor mode. While
                // paused, Preferences and the save items stay enabled, but editing the test
                // program and creating a new one do not.
                if (MTKTestProgram.TestProgramStatus != TestProgramState.Paused && MTKTestProgram.TestProgramStatus != TestProgramState.Stopped)
                {
                    PreferencesMenuItem.Enabled = false;
                    TestProgramMenuItem.Enabled = false;
                    SaveTestMenuItem.Enabled = false;
                    SaveTestProgramAsMenuItem.Enabled = false;
                    NewTestProgramMenuItem.Enabled = false;
                }
                else if (MTKTestProgram.TestProgramStatus == TestProgramState.Paused) //Supervisory mode active but test paused
                {
                    TestProgramMenuItem.Enabled = false;
                    NewTestProgramMenuItem.Enabled = false;
                }

                ApplicationMode.Text = "Supervisor";
                ApplicationMode.BackColor = Color.Red;
            }
            else
            {
                // Answering No closes the test program, so its unsaved changes are not kept in
                // tester mode.
                if (MTKTestProgram.IsFileSaved == false && MTKTestProgram.IsFileLoaded == true)
                {
                    if (MessageBox.Show(MTKTestProgram.TestFileName + " - not saved. Do you want to save this file before exiting Supervisor mode?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        // SaveTest(false) decides whether the mode change goes ahead, through
                        // Saved below.
                        Saved = SaveTest(false);
                    }
                    else
                    {
                        CloseTestProgram();
                    }
                }

                ApplicationMode.Text = "Tester";
                ApplicationMode.BackColor = DefaultApplicationModeColor;
            }

            if (Saved == false) //Saving failed, stay in supervisor mode
            {
                SupervisoryMode(true);
            }
        }

        /// <summary>
        /// Saves the current status text, then shows a new one. Only one earlier text is kept: from
        /// "Idle", Backup("Programming") then Backup("Verifying") leaves "Programming" as the text
        /// that RestoreAppStatus brings back.
        /// </summary>
        private void BackupAndApplyAppStatus(String AppStatus)
        {
            if (InvokeRequired)
            {
                // From another thread, both steps run on the UI thread through two separate
                // blocking Invoke calls, in this order.
                Invoke(new MethodInvoker(delegate { AppStatBackup = ApplicationStatus.Text; }));
                Invoke(new MethodInvoker(delegate { ApplicationStatus.Text = AppStatus; }));
            }
            else
            {
                AppStatBackup = ApplicationStatus.Text;
                ApplicationStatus.Text = AppStatus;
            }
        }

        /// <summary>
        /// Puts back the text saved by the latest BackupAndApplyAppStatus, on the UI thread if
        /// needed.
        /// </summary>
        private void RestoreAppStatus()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate { ApplicationStatus.Text = AppStatBackup; }));
            }
            else
            {
                ApplicationStatus.Text = AppStatBackup;
            }
        }

        private void SupervisorModeMenuItem_Click(object sender, EventArgs e)
        {
            // The menu's check mark holds the current mode; SupervisoryMode updates it.
            if (SupervisorModeMenuItem.Checked == false)
            {
                SupervisoryMode(true);
                Logger.PrintLog(this, "Supervisory mode entered.", LogDetailLevel.LogRelevant);
            }
            else
            {
                SupervisoryMode(false);
                Logger.PrintLog(this, "Supervisory mode exited.", LogDetailLevel.LogRelevant);
            }
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Startup order: connect the host port from its saved name, load the default program,
        /// enter tester mode, set up the controls for the run-as mode, then build the DUT grid and
        /// ports.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            MTKSerialPortDialog.FindAndConnectPortByName(global::BravoNix.Properties.Settings.Default.MTKSerialPort);
            LoadDefaultProgram();
            // Comes after the default program is loaded, so the menu items that depend on
            // IsFileLoaded are set for the loaded file.
            SupervisoryMode(false);
            ShowComponentsByRunAs(AdminMode);
            SetupDUTRelated();

            // Raises the Load event only after the setup above, then closes the splash screen and
            // clears its reference.
            base.OnLoad(e);

            // Close and nullify splash screen
            SplashScreen.Refresh();
            SplashScreen.Close();
            SplashScreen = null;
        }

        /// <summary>
        /// Shutdown order: stop the tests, log session results, close every port, close the test
        /// program, stop the background generators and the token database, save the recent-file
        /// list, and finally stop logging. Logging stops last so each earlier step can still write
        /// to the log.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Logger.PrintLog(this, "Cleaning Up...", LogDetailLevel.LogRelevant);
            // Unsubscribes first, so no DUT property change reaches the form while it is closing.
            VELLELORDutProperties.OnDefaultDutPropertyChange -= VELLELORDutProperties_OnDefaultDutPropertyChange;

            // Tests are stopped before the thread is aborted, so a running program goes through
            // StopTests before its thread ends.
            if (TestThread != null)
            {
                if (MTKTestProgram.TestProgramStatus != TestProgramState.Stopped)
                {
                    StopTests();
                }

                TestThread.Abort();
            }

            // Collected test results from the entire session and log
            if (global::BravoNix.Properties.Settings.Default.AutoLogTestsSetting == "session")
            {
                // Only the "session" setting writes results here, into a generated file name.
                string newFileName = Logger.GenerateTestResultsFileName("Test_Results");
                Logger.LogTestResults(newFileName, MTKTestProgram.CollectTestResults(-1)); // Log all test results out into a file
            }

            // Close serial ports
            try
            {
                // An exception from any disconnect here skips the rest of this block; the finally
                // loop below then closes all eight DUT ports directly.
                MTKSerialPortDialog.DisconnectSerialPort();
                for (int i = 0; i < global::BravoNix.Properties.Settings.Default.NumDUTs; i++)
                {
                    // The shared DUT dialog is pointed at each configured DUT's port in turn so it
                    // can disconnect it.
                    DUTSerialPortDialog.DeviceSerialPort = DUTSerialPorts[i];
                    DUTSerialPortDialog.DisconnectSerialPort();
                }

                DUTSelectSerialPortDialog.DisconnectSerialPort();
            }
            catch
            {
            }
            finally
            {    //just to make sure they are all closed
                // Runs whether or not the disconnects above failed, covering all eight DUT slots,
                // not only the configured ones. A failure on one port does not stop the others.
                for (int i = 0; i < 8; i++)
                {
                    try
                    {
                        if (DUTSerialPorts[i].IsOpen)
                            DUTSerialPorts[i].CloseIt();
                    }
                    catch { 
                        continue; 
                    }
                }
            }

            // Close any open test program (to preserve contents/etc and report file changes, if any)
            CloseTestProgram();

            // Close VELLELOR Programmer Thread
            MTKBCMProgrammer.MFIDGen.Stop();

            // Close BDA Generator Thread
            BDAGenerator.BDAGen.Stop();

            // Stops the token database's background work with the same logger the rest of the form
            // uses.
            TokenDatabase.GetDB(Logger).Stop();

            // Save Recently Opened Setting
            global::BravoNix.Properties.Settings.Default.RecentPath1 = RecentFile1.Text;
            global::BravoNix.Properties.Settings.Default.RecentPath2 =RecentFile2.Text;
            global::BravoNix.Properties.Settings.Default.RecentPath3 = RecentFile3.Text;
            global::BravoNix.Properties.Settings.Default.RecentPath4 = RecentFile4.Text;
            global::BravoNix.Properties.Settings.Default.RecentPath5 = RecentFile5.Text;
            // Placeholder "Empty" texts are saved as they are, which InitializeRecentlyOpened
            // reads as unused slots on the next start.
            global::BravoNix.Properties.Settings.Default.Save();

            // Close the log file and end the app/process
            Logger.StopLogging();

            // Raises the FormClosing event only after all the cleanup above has run.
            base.OnFormClosing(e);
        }
    }
}
