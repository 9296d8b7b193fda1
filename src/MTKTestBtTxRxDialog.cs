/*
 * Lets a user edit the settings of an MTKTestBtTxRx test in a fixed-size dialog. OnLoad copies the
 * packet count, packet length, timeout and three channel bits of TestItemsMask into the controls.
 * OK writes them back and closes with DialogResult.OK. Cancel or Escape closes without touching
 * the test object.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using HTextBox;

namespace BravoNix
{
    public class MTKTestBtTxRxDialog : Form
    {
        private MTKTestBtTxRx BtTxRxTest = null;

        public NumericUpDown PKTCNTNumericUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button OKButton;
        public System.Windows.Forms.NumericUpDown TimeoutNumericUpDown;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.NumericUpDown PKTLENNumericUpDown;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox Channel00CheckBox;
        private System.Windows.Forms.CheckBox Channel39CheckBox;
        private System.Windows.Forms.CheckBox Channel78CheckBox;
        private System.ComponentModel.IContainer components;

        public MTKTestBtTxRxDialog()
        {
            InitializeComponent();
            BtTxRxTest = new MTKTestBtTxRx();
        }
        /// <summary>
        /// The chained this() runs InitializeComponent and builds a default test first; the
        /// caller's object then replaces it, so OK edits the object the caller holds.
        /// </summary>
        public MTKTestBtTxRxDialog(MTKTestBtTxRx NewBtTxRxTest):this()
        {
            BtTxRxTest = NewBtTxRxTest;
        }
        /// <summary>
        /// We load the arguments into our dialog 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // NumericUpDown.Value throws ArgumentOutOfRangeException for values outside 0 to
            // 65535, the range set in InitializeComponent.
            PKTCNTNumericUpDown.Value       = BtTxRxTest.PacketCount;
            PKTLENNumericUpDown.Value       = BtTxRxTest.PacketLength;
            TimeoutNumericUpDown.Value      = BtTxRxTest.RecvStatEvtTimeMs;
            Channel00CheckBox.Checked = (BtTxRxTest.TestItemsMask & MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_0) != 0;
            Channel39CheckBox.Checked = (BtTxRxTest.TestItemsMask & MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_39) != 0;
            Channel78CheckBox.Checked = (BtTxRxTest.TestItemsMask & MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_78) != 0;
            base.OnLoad(e);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            BtTxRxTest.PacketCount = (int)PKTCNTNumericUpDown.Value;
            BtTxRxTest.RecvStatEvtTimeMs = (int)TimeoutNumericUpDown.Value;
            BtTxRxTest.PacketLength = (int)PKTLENNumericUpDown.Value;
            // Clearing first drops channels that are now unchecked, along with any other bits in
            // the mask; a mask with channels 0 and 39 and only Channel 78 checked becomes just
            // TEST_ACL_EDR_CHANNEL_78.
            BtTxRxTest.TestItemsMask = 0;
            if (Channel00CheckBox.Checked)
                BtTxRxTest.TestItemsMask |= MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_0;
            if (Channel39CheckBox.Checked)
                BtTxRxTest.TestItemsMask |= MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_39;
            if (Channel78CheckBox.Checked)
                BtTxRxTest.TestItemsMask |= MTKTestBtTxRx.TEST_ACL_EDR_CHANNEL_78;
            DialogResult = DialogResult.OK;
            Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The starting values here (1000, 679, 5000) are replaced by the test's values in OnLoad
        /// before the dialog shows.
        /// </summary>
        private void InitializeComponent()
        {
            PKTCNTNumericUpDown = new System.Windows.Forms.NumericUpDown();
            label3 = new System.Windows.Forms.Label();
            CloseButton = new System.Windows.Forms.Button();
            OKButton = new System.Windows.Forms.Button();
            TimeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            label1 = new System.Windows.Forms.Label();
            PKTLENNumericUpDown = new System.Windows.Forms.NumericUpDown();
            label2 = new System.Windows.Forms.Label();
            Channel00CheckBox = new System.Windows.Forms.CheckBox();
            Channel39CheckBox = new System.Windows.Forms.CheckBox();
            Channel78CheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(PKTCNTNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(TimeoutNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(PKTLENNumericUpDown)).BeginInit();
            SuspendLayout();
            // 
            // PKTCNTNumericUpDown
            // 
            PKTCNTNumericUpDown.Location = new System.Drawing.Point(140, 6);
            PKTCNTNumericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            PKTCNTNumericUpDown.Name = "PKTCNTNumericUpDown";
            PKTCNTNumericUpDown.Size = new System.Drawing.Size(159, 20);
            PKTCNTNumericUpDown.TabIndex = 40;
            PKTCNTNumericUpDown.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(11, 8);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(72, 13);
            label3.TabIndex = 41;
            label3.Text = "Packet Count";
            // 
            // CloseButton
            // 
            CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            CloseButton.Location = new System.Drawing.Point(180, 123);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new System.Drawing.Size(75, 23);
            CloseButton.TabIndex = 39;
            CloseButton.Text = "&Cancel";
            CloseButton.UseVisualStyleBackColor = true;
            // 
            // OKButton
            // 
            OKButton.Location = new System.Drawing.Point(59, 123);
            OKButton.Name = "OKButton";
            OKButton.Size = new System.Drawing.Size(75, 23);
            OKButton.TabIndex = 38;
            OKButton.Text = "&OK";
            OKButton.UseVisualStyleBackColor = true;
            OKButton.Click += new System.EventHandler(OKButton_Click);
            // 
            // TimeoutNumericUpDown
            // 
            TimeoutNumericUpDown.Location = new System.Drawing.Point(140, 58);
            TimeoutNumericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            TimeoutNumericUpDown.Name = "TimeoutNumericUpDown";
            TimeoutNumericUpDown.Size = new System.Drawing.Size(159, 20);
            TimeoutNumericUpDown.TabIndex = 42;
            TimeoutNumericUpDown.Value = new decimal(new int[] { 5000, 0, 0, 0 });
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(11, 60);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(110, 13);
            label1.TabIndex = 43;
            label1.Text = "Timeout (milliseconds)";
            // 
            // PKTLENNumericUpDown
            // 
            PKTLENNumericUpDown.Location = new System.Drawing.Point(140, 32);
            PKTLENNumericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            PKTLENNumericUpDown.Name = "PKTLENNumericUpDown";
            PKTLENNumericUpDown.Size = new System.Drawing.Size(159, 20);
            PKTLENNumericUpDown.TabIndex = 44;
            PKTLENNumericUpDown.Value = new decimal(new int[] { 679, 0, 0, 0 });
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(11, 34);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(125, 13);
            label2.TabIndex = 45;
            label2.Text = "Packet Length (0-65535)";
            // 
            // Channel00CheckBox
            // 
            Channel00CheckBox.AutoSize = true;
            Channel00CheckBox.Location = new System.Drawing.Point(14, 93);
            Channel00CheckBox.Name = "Channel00CheckBox";
            Channel00CheckBox.Size = new System.Drawing.Size(80, 17);
            Channel00CheckBox.TabIndex = 46;
            Channel00CheckBox.Text = "Channel 00";
            Channel00CheckBox.UseVisualStyleBackColor = true;
            // 
            // Channel39CheckBox
            // 
            Channel39CheckBox.AutoSize = true;
            Channel39CheckBox.Location = new System.Drawing.Point(118, 93);
            Channel39CheckBox.Name = "Channel39CheckBox";
            Channel39CheckBox.Size = new System.Drawing.Size(80, 17);
            Channel39CheckBox.TabIndex = 47;
            Channel39CheckBox.Text = "Channel 39";
            Channel39CheckBox.UseVisualStyleBackColor = true;
            // 
            // Channel78CheckBox
            // 
            Channel78CheckBox.AutoSize = true;
            Channel78CheckBox.Location = new System.Drawing.Point(218, 93);
            Channel78CheckBox.Name = "Channel78CheckBox";
            Channel78CheckBox.Size = new System.Drawing.Size(80, 17);
            Channel78CheckBox.TabIndex = 48;
            Channel78CheckBox.Text = "Channel 78";
            Channel78CheckBox.UseVisualStyleBackColor = true;
            // 
            // MTKTestBtTxRxDialog
            // 
            AcceptButton = OKButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = CloseButton;
            ClientSize = new System.Drawing.Size(310, 158);
            Controls.Add(Channel78CheckBox);
            Controls.Add(Channel39CheckBox);
            Controls.Add(Channel00CheckBox);
            Controls.Add(PKTLENNumericUpDown);
            Controls.Add(label2);
            Controls.Add(TimeoutNumericUpDown);
            Controls.Add(label1);
            Controls.Add(PKTCNTNumericUpDown);
            Controls.Add(label3);
            Controls.Add(CloseButton);
            Controls.Add(OKButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MTKTestBtTxRxDialog";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "BT Rx Tx Test Parameters";
            ((System.ComponentModel.ISupportInitialize)(PKTCNTNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(TimeoutNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(PKTLENNumericUpDown)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
