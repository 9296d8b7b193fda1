/*
 * Connects the programmer form's option controls to shared default objects and to saved settings.
 * Most handlers read a control, push its value into a static default (DUT properties, programming
 * board or the BDA generator) and save it to Settings.Default straight away. Changing the device
 * family rebuilds the board list, filtered by admin mode, the kit flag, hidden state and family
 * compatibility, and sets the selected board. The layout handler lines up three columns of check
 * boxes by their measured widths. UploadResult walks the DUT grid row by row, works out an error
 * code and a space-joined value string from the test program's per-DUT arrays, and sends one
 * record per DUT through the SFCS object.
 */
using System;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BravoNix.Properties;
using System.IO;
using ExtensionMethods;

namespace BravoNix
{
    public partial class BelmeRix_Programmer : Form
    {
        #region DevFamilySetting
        private void DevFamilyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The family comes from SelectedItem cast to string and trimmed, and it is applied to
            // the default DUT properties before being saved.
            string selectedFamily = ((string)DevFamilyComboBox.SelectedItem).Trim();


            VELLELORDutProperties.SelectDefaultDutProperties(selectedFamily);

            Settings.Default.ProductName = ((string)DevFamilyComboBox.SelectedItem).Trim();
            Settings.Default.Save();

            // A null sender means a direct call rather than a combo box event, so the board list
            // is always rebuilt then; for UI events it is rebuilt only outside admin mode.
            if ((sender == null) || (AdminMode == false))
            {
                ProgBoardComboBox.Items.Clear();
                // Selecting a board below changes the default, so the default is taken first.
                ProgBoardParams DefaultBoard = ProgBoardParams.Default;
                foreach (ProgBoardParams board in ProgBoardParams.SupportedBoards)
                {
                    // Admin mode lists every board. Otherwise a board needs the kit flag or a type
                    // no later than MTKBoard in enum order, must not be hidden unless it is the
                    // current default, and must be compatible with the family. This keeps a hidden
                    // default board listed so the current choice survives.
                    if ((AdminMode) || (((ShowProgKit) || (board.Type <= ProgBoardParams.ProgBoardType.MTKBoard)) && ((!board.Hidden) || (DefaultBoard == board)) && (board.IsCompatiableWith(selectedFamily))))
                    {
                        ProgBoardComboBox.Items.Add(board);
                        // The default board always takes the selection. Otherwise the first board
                        // added is selected so the list is not left without a choice, and a
                        // default found later replaces that first pick.
                        if (DefaultBoard == board)
                        {
                            ProgBoardComboBox.SelectedItem = board;
                        }
                        else if (ProgBoardComboBox.SelectedItem == null)
                        {
                            ProgBoardComboBox.SelectedItem = board;
                        }
                    }
                }

                // Open serial ports are rechecked only after a UI-driven change, not on a direct
                // call.
                if (sender != null)
                {
                    CheckAllOpenedSerialPortsProperties();
                }
            }
        }
        #endregion DevFamilySetting
        #region ProgrammingBoard            
        private void ProgrammingBoardComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The board's Name is the key used both to select the default board and to store the
            // setting.
            ProgBoardParams.SelectDefaultProgrammingBoard(((ProgBoardParams)ProgBoardComboBox.SelectedItem).Name);

            Settings.Default.ProgrammingBoard = ((ProgBoardParams)ProgBoardComboBox.SelectedItem).Name;
            Settings.Default.Save();
        }
        #endregion ProgramingBoard
        #region BDASettingControl
        private void GenRandomBDACheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Random generation and auto-increment exclude each other in the UI: turning random on
            // disables increment.
            AutoIncrementBDACheckBox.Enabled = !GenRandomBDACheckBox.Checked;

            BDAGenerator.BDAGen.AutoGenRandomBDA = GenRandomBDACheckBox.Checked;

            Settings.Default.BDARandom = BDAGenerator.BDAGen.AutoGenRandomBDA;
            Settings.Default.Save();
        }

        private void BDATextBox_TextChanged(object sender, EventArgs e)
        {
            // Every text change updates the generator's next BDA, but the text is saved only when
            // the BDAManual setting is false.
            BDAGenerator.BDAGen.SetNextBDA(BDATextBox.ToByteArray());
            if (Settings.Default.BDAManual == false)
            {
                Settings.Default.BDA = BDATextBox.GetTextWithoutDelimiters();
                Settings.Default.Save();
            }
        }

        private void RandomBDAMaskTextBox_TextChanged(object sender, EventArgs e)
        {
            // The mask is parsed to bytes, then turned into a number for the generator, while the
            // setting stores the text with delimiters removed.
            BDAGenerator.BDAGen.RandomBDAMask = BDAGenerator.ConvertBDA2Num(RandomBDAMaskTextBox.ToByteArray());

            Settings.Default.BDARandomMask = RandomBDAMaskTextBox.GetTextWithoutDelimiters();
            Settings.Default.Save();
        }

        private void AutoIncrementBDACheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BDAGenerator.BDAGen.AutoIncrementBDA = AutoIncrementBDACheckBox.Checked;

            Settings.Default.BDAIncrement = BDAGenerator.BDAGen.AutoIncrementBDA;
            Settings.Default.Save();
        }
        #endregion BDASettingControl
        #region HexFileSetting
        private void OpenHEXFileButton_Click(object sender, EventArgs e)
        {
            // Both buffered firmware files are cleared before the dialog opens, so they are
            // cleared even if the user cancels.
            WICEDHCDFile.ClearBufferedFile();
            WICEDHexFile.ClearBufferedFile();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The file filter follows the firmware file type of the default DUT properties;
            // FilterIndex 1 picks its first entry.
            if (VELLELORDutProperties.Default.FileType == VELLELORFwFileType.HCD_FILE)
            {
                openFileDialog.Filter = "HCD Files (*.hcd)|*.hcd|All Files (*.*)|*.*";
            }
            else if (VELLELORDutProperties.Default.FileType == VELLELORFwFileType.HEX_FILE)
            {
                openFileDialog.Filter = "HEX Files (*.hex)|*.hex|All Files (*.*)|*.*";
            }
            else
            {
                openFileDialog.Filter = "All Files (*.*)|*.*";
            }

            openFileDialog.FilterIndex = 1;

            string ProjDir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // The dialog starts in the folder of the current path if one is set, or else in the
            // executable's folder.
            if (HexFilePathTextBox.Text != "")
            {
                openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(HexFilePathTextBox.Text);
            }
            else
            {
                openFileDialog.InitialDirectory = ProjDir;
            }

            if (openFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            // Only a path that differs from the current one marks the test program as edited.
            if (HexFilePathTextBox.Text != openFileDialog.FileName)
            {
                ToggleComponentsByRunningStatus(RunningState.DEFAULT_EDITABLE, ToogleAction.TestProgramGUIEdited);
            }

            HexFilePathTextBox.Text = openFileDialog.FileName;
        }
        #endregion HexFileSetting
        #region SetupMFIDRelatedSetting
        private void GenMFIDCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            // The counter is never reset, so the 11th click and every later one shows the
            // keep-MFID box and enables the token box.
            MFIDCheckBoxClickCnt++;
            if (MFIDCheckBoxClickCnt > 10)
            {
                KeepMFIDCheckBox.Visible = true;
                ProgTokenCheckBox.Enabled = true;
            }
        }

        private void GenBDACheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Same rule as the MFID box: after more than 10 clicks the keep-BDA box is shown.
            BDACheckBoxClickCnt++;
            if (BDACheckBoxClickCnt > 10)
            {
                KeepBDACheckBox.Visible = true;
            }
        }
        #endregion SetupMFIDRelatedSetting
        private void TestProgramUserInputCheckBox_Click(object sender, EventArgs e)
        {
            ToggleComponentsByRunningStatus(RunningState.DEFAULT_EDITABLE, ToogleAction.TestProgramGUIEdited);
        }


        /// <summary>
        /// Returns the largest Left + Width among the controls, or 0 for an empty array.
        /// </summary>
        private int GetMaxRight(Control[] components)
        {
            int maxR = 0;
            foreach (Control c in components)
            {
                if ((c.Left + c.Width) > maxR)
                {
                    maxR = c.Width + c.Left;
                }
            }
            return maxR;
        }

        private void SetLeft(Control[] components, int left)
        {
            foreach (Control c in components)
            {
                c.Left = left;
            }
        }

        /// <summary>
        /// For alignment issue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControlContent_Layout(object sender, LayoutEventArgs e)
        {
            // Columns are placed left to right: cs0 keeps its left edge, cs1 starts 5 px past the
            // widest cs0 control, and cs2 starts 5 px past cs1. For example, cs0 at left 10 with a
            // widest right edge of 120 puts cs1 at 125.
            Control[] cs0 = { VerifyCheckBox, GenMFIDCheckBox, GenBDACheckBox };
            Control[] cs1 = { NoDLMinidrvCheckBox, ProgTokenCheckBox, KeepBDACheckBox, BDATextBox };
            Control[] cs2 = { KeepMFIDCheckBox, GenSetupIDCheckBox, GenUUIDOOBCheckBox };

            int cs0_left = cs0[0].Left;
            int cs1_left = GetMaxRight(cs0) + 5;
            int cs2_left = GetMaxRight(cs1) + 5;

            SetLeft(cs0, cs0_left);
            SetLeft(cs1, cs1_left);
            SetLeft(cs2, cs2_left);

            // The BDA controls set below are positioned relative to the group box, so the column
            // offsets are shifted by the box's left edge.
            cs0_left -= BDASettingGroupBox.Left;
            cs1_left -= BDASettingGroupBox.Left;


            BaseAddressLabel.Left = AutoIncrementBDACheckBox.Left = GenRandomBDACheckBox.Left = cs0_left;
            BDATextBox.Left = cs1_left;
            // The mask box sits 5 px right of the random check box, and the label sits 5 px right
            // of the mask box.
            RandomBDAMaskTextBox.Left = GenRandomBDACheckBox.Right + 5;
            OrBDALabel.Left = RandomBDAMaskTextBox.Right + 5;
        }

        #region FormResizeControl
        private void DUTInfoDataGridView_Resize(object sender, EventArgs e)
        {
            // A null argument is passed to the form's resize logic.
            OnFormResize(null);
        }

        private void GenBDACheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The BDA group is usable only when BDAs are generated and existing ones are not kept.
            // In manual BDA mode the random and mask controls are off, and auto-increment also
            // needs random to be off, matching the random check box handler.
            BDASettingGroupBox.Enabled = GenBDACheckBox.Checked && (!KeepBDACheckBox.Checked);
            GenRandomBDACheckBox.Enabled = !Settings.Default.BDAManual;
            RandomBDAMaskTextBox.Enabled = !Settings.Default.BDAManual;
            AutoIncrementBDACheckBox.Enabled = !Settings.Default.BDAManual && !GenRandomBDACheckBox.Checked;
        }

        private void GenMFIDCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The setup ID follows the MFID box, and clearing MFID clears the token. Together with
            // the token handler, this means a checked token always implies a checked MFID.
            GenSetupIDCheckBox.Checked = GenMFIDCheckBox.Checked;
            if (!GenMFIDCheckBox.Checked)
            {
                ProgTokenCheckBox.Checked = false;
            }
        }

        private void ProgTokenCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ProgTokenCheckBox.Checked)
            {
                GenMFIDCheckBox.Checked = true;
            }
        }
        #endregion FormResizeControl

        #region SerialPortDialogEventhandlers
        void DUTSerialPortDialog_OnDUTConnectionStatusChange(string ConnStatus)
        {
            // Only the exact strings CONNECTED and DISCONNECTED have an effect. Invoke runs the
            // colour change on the UI thread and is skipped until the form's handle exists.
            if (ConnStatus == "CONNECTED")
            {
                if (this.IsHandleCreated)
                    this.Invoke(new MethodInvoker(delegate
                    {
                        DUTStatus.BackColor = Color.Green;
                    }));
            }
            else if (ConnStatus == "DISCONNECTED")
            {
                if (this.IsHandleCreated)
                    this.Invoke(new MethodInvoker(delegate
                    {
                        DUTStatus.BackColor = Color.Red;
                    }));
            }
        }

        void MTKSerialPortDialog_OnHostConnectionStatusChange(string ConnStatus)
        {
            if (ConnStatus == "CONNECTED")
            {
                if (this.IsHandleCreated)
                    this.Invoke(new MethodInvoker(delegate
                    {
                        HostStatus.BackColor = Color.Green;
                    }));
            }
            else if (ConnStatus == "DISCONNECTED")
            {
                // On host disconnect, the dialog's serial port is closed on the UI thread first,
                // guarded by the dialog's own handle, and then the indicator turns red.
                if (MTKSerialPortDialog.IsHandleCreated)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        MTKSerialPortDialog.DisconnectSerialPort();
                    }));
                }
                if (this.IsHandleCreated)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        HostStatus.BackColor = Color.Red;
                    }));
                }
            }
        }
        #endregion SerialPortDialogEventhandlers

        #region DragnDropOperations

        private void TestProgramGridView_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, with the copy effect; other data leaves the effect
            // unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void TestProgramGridView_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Only the first dropped file is loaded.
            if (files.Count() > 0)
            {
                LoadTest(true, files[0]);
            }
        }

        #endregion DragnDropOperations

        private void MultiplexerToolStripMenuItem_Click(object sender, EventArgs e)
        {            
            DUTSelectSerialPortDialog.ShowDialog();
            // The port is saved, and handed to MTKBCMHelper for the MTK board, only if it is still open after the dialog closes.
            if (DUTSelectSerialPortDialog.DeviceSerialPort.IsOpen)
            {
                Settings.Default.DUTMultiplexerSerialPort = DUTSelectSerialPortDialog.DeviceSerialPort.PortName;
                Settings.Default.Save();
                MTKBCMHelper.SetSerialPort(DUTSelectSerialPortDialog.DeviceSerialPort, Logger, this);
            }
        }


        /// <summary>
        /// rc starts true and turns false on any row error, but the loop goes on so every remaining
        /// DUT is still tried.
        /// </summary>
        public bool UploadResult()
        {
            bool rc = true;
            SFCS SFCSRunner;

            SFCSRunner = SFCS.GetSFCS(Logger);

            string SerialNo;
            string ModuleName = "Unknown";
            for (int i = 0; i < this.DUTInfoDataGridView.Rows.Count; i++)
            {
                SerialNo = this.DUTInfoDataGridView.Rows[i].Cells[this.DUTGridColName_ID].Value.ToString();
                string PortNo = this.DUTInfoDataGridView.Rows[i].Cells[this.DUTGridColName_Port].Value.ToString();
                Logger.PrintLog(this, "UploadResult Dut " + (i + 1).ToString() + " S/N " + SerialNo + " Port " + PortNo.ToString(), LogDetailLevel.LogEverything);
                // don't log empty result from non-existing DUT
                
                if (SerialNo.Length > 0)
                {
                    // The port text "Configure..." marks a DUT whose serial port was never set up.
                    if ("Configure..." == PortNo)
                    {
                        MessageBox.Show("Seiral Port is not configured. ", "Error on Dut " + (i + 1).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        rc = false;
                        continue;
                    }

                    // The module name is the first 8 characters of the serial number, or empty
                    // when the serial number is shorter.
                    if (SerialNo.Length >= 8)
                    {
                        ModuleName = SerialNo.Substring(0, 8);
                    }
                    else if (SerialNo.Length == 0)
                    {
                        continue;
                    }
                    else
                    {
                        ModuleName = "";
                    }
                }
                else if (SFCS.GetSFCS(Logger).GetType().ToString() == "BravoNix.SFCS_LOCAL" ||
                            SFCS.GetSFCS(Logger).GetType().ToString() == "BravoNix.SFCS")
                {
                    // if SFCS supports auto-generating SerialNo, use the auto-generated one.
                    SerialNo = "Auto-" + SerialNmberAuto.ToString("D09");
                    // With a counter of 42 the generated serial reads Auto-000000042. The module
                    // name comes from the default DUT properties, and the counter advances after
                    // each use.
                    ModuleName = VELLELORDutProperties.Default.ModuleName;

                    SerialNmberAuto++;
                }
                else
                {
                    // For other SFCS types, an empty serial number on an unconfigured port is
                    // skipped with only a log entry, while one on a configured port is reported as
                    // an error.
                    if ("Configure..." == PortNo)
                    {
                        Logger.PrintLog(this, "Ignore empty s/n without port configured. ", LogDetailLevel.LogEverything);
                        continue;
                    }
                    else
                    {
                        MessageBox.Show("Invalid Serial Number.", "Error on Dut " + (i + 1).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        rc = false;
                        continue;
                    }
                }

                // wait for SFCS result upload 
                this.DUTInfoDataGridView.Rows[i].Cells[this.DUTGridColName_ID].Value = "Uploading test result...";

                
                // The status cell text, compared case-insensitively, decides the error code sent.
                string ResultStr = this.DUTInfoDataGridView.Rows[i].Cells[this.DUTGridColName_Status].Value.ToString();
                uint SFCSErrCode;

                // A pass always sends 0, even when the stored code is nonzero; that mismatch is
                // only logged.
                if (ResultStr.ToLower() == "pass")
                {
                    if (MTKTestProgram.DUTOverallSFCSErrCode[i] != 0)
                    {
                        Logger.PrintLog(this, "SFCS error code. PASS but ErrCode = " + MTKTestProgram.DUTOverallSFCSErrCode[i].ToString(), LogDetailLevel.LogRelevant);
                    }
                    SFCSErrCode = 0;
                }
                else
                {
                    // A non-pass uses the stored code. If that code is 0, "ignored" becomes 1 and
                    // any other status becomes UInt16.MaxValue, that is 65535.
                    SFCSErrCode = MTKTestProgram.DUTOverallSFCSErrCode[i];
                    if (SFCSErrCode == 0)
                    {
                        if(ResultStr.ToLower() == "ignored")
                            SFCSErrCode = 1;
                        else
                        {
                            Logger.PrintLog(this, "SFCS error code. " + ResultStr.ToString() + " but ErrCode = " + MTKTestProgram.DUTOverallSFCSErrCode[i].ToString(), LogDetailLevel.LogRelevant);
                        
                            // give it a value if it wasn't properly set. 
                            SFCSErrCode = UInt16.MaxValue; 
                        }
                    }
                }                    
                

                // The value joins MFID text, setup ID, token ID and BDA text in that order, with a
                // space only between parts that are present. For example, only a setup ID and a
                // BDA give "setupid bdatext".
                string Value = null;    // set no data uploaded as "NONE" instead of "" becuase SFSC servers doens't allow empty strings

                if (MTKTestProgram.DUTMFIDs[i] != 0) // MFiToken != 0
                {
                    Value = MFIDGenerator.GetMFIIDText(MTKTestProgram.DUTMFIDs[i]);
                }
                if (MTKTestProgram.DUTSetupIDs[i] != null && MTKTestProgram.DUTSetupIDs[i].Length > 0) // SetupID not empty
                {
                    if (Value != null)
                    {
                        Value += " ";
                    }
                    Value += MTKTestProgram.DUTSetupIDs[i];
                }
                if (MTKTestProgram.DUTTokenIDs[i] != null && MTKTestProgram.DUTTokenIDs[i].Length > 0) // TokenID not empty
                {
                    if (Value != null)
                    {
                        Value += " ";
                    }
                    Value += MTKTestProgram.DUTTokenIDs[i];
                }
                if (MTKTestProgram.DUTBDAs[i] != 0) // BDA != 0
                {
                    if (Value != null)
                    {
                        Value += " ";
                    }
                    Value += BDAGenerator.GetTextFromBDANum(MTKTestProgram.DUTBDAs[i]);
                }
                if (Value == null)
                {
                    Value = "NONE";
                }
                
                // The tester label is "MTK" and the slot number is one-based (i + 1).
                bool uploadresult = SFCSRunner.UploadTestResult(SerialNo, ModuleName, TesterID, "MTK", (i+1), SFCSErrCode, ResultStr, Value);

                // clear pending upload information
                this.DUTInfoDataGridView.Rows[i].Cells[this.DUTGridColName_ID].Value = "";

                // The ID cell is already cleared at this point. A failed upload shows the SFCS
                // object's LastError and marks the overall result false.
                if (uploadresult == false)
                {
                    MessageBox.Show(SFCSRunner.LastError, "Error on Dut " + (i + 1).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    rc = false;
                }
            }
            return rc;
        }


        /// <summary>
        /// override for displaying the name on log outputs
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A fixed name is used so log lines identify this form.
            return "#WICEDModuleProg";
        }

        /// <summary>
        /// Release Resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer component container is disposed only on explicit disposal, before the
            // base form's cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
