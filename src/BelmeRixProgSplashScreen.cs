/*
 * Shows a fixed 440×240, borderless, screen-centred splash form with a banner image, a progress
 * bar and a status line. Other threads can update the progress and message through LoadStatus and
 * LoadMessage, which pass the change to the form's UI thread.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BravoNix
{
	public class BelmeRixProgSplashScreen : Form
	{
		private IContainer components;

		private ProgressBar LoadProgressBar;

		private Label LoadMsgLabel;

		private PictureBox pictureBox1;

		private Label VersionLabel;

		private Label TitleLabel;

		private Label CopyRightLabel;

		public int LoadStatus
		{
			get
			{
				return this.LoadProgressBar.Value;
			}
			set
			{
				// Values are clamped to the bar's default 0–100 range, so 150 shows as 100 and -5
				// as 0. A call from another thread is handed to the UI thread with Invoke, which
				// waits until the update has run.
				if (value > 100)
				{
					value = 100;
				}
				else if (value < 0)
				{
					value = 0;
				}
				if (this.InvokeRequired)
				{
					this.Invoke(new MethodInvoker(delegate()
					{
						this.LoadProgressBar.Value = value;
					}));
				}
				else
				{
					this.LoadProgressBar.Value = value;
					this.LoadProgressBar.Refresh();
				}
			}
		}

		public string LoadMessage
		{
			get
			{
				return this.LoadMsgLabel.Text;
			}
			set
			{
				if (this.InvokeRequired)
				{
					this.Invoke(new MethodInvoker(delegate()
					{
						this.LoadMsgLabel.Text = value;
					}));
				}
				else
				{
					this.LoadMsgLabel.Text = value;
					this.Refresh();
				}
			}
		}

		public string AppVersion
		{
			set
			{
				this.VersionLabel.Text = value;
			}
		}

		public string CopyRight
		{
			set
			{
				this.CopyRightLabel.Text = value;
			}
		}

		public BelmeRixProgSplashScreen()
		{
			this.InitializeComponent();
			// These labels have transparent backgrounds, so the picture box is made their parent
			// to let the banner show through them. Their locations now count from the picture box,
			// which sits at (0,0).
			this.TitleLabel.Parent = this.pictureBox1;
			this.VersionLabel.Parent = this.pictureBox1;
			this.CopyRightLabel.Parent = this.pictureBox1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.LoadProgressBar = new ProgressBar();
			this.LoadMsgLabel = new Label();
			this.VersionLabel = new Label();
			this.pictureBox1 = new PictureBox();
			this.TitleLabel = new Label();
			this.CopyRightLabel = new Label();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			this.SuspendLayout();
			// 
			// LoadProgressBar
			// 
			this.LoadProgressBar.Location = new Point(0, 200);
			this.LoadProgressBar.Name = "LoadProgressBar";
			this.LoadProgressBar.Size = new Size(440, 13);
			this.LoadProgressBar.TabIndex = 0;
			// 
			// LoadMsgLabel
			// 
			this.LoadMsgLabel.Location = new Point(0, 216);
			this.LoadMsgLabel.Name = "LoadMsgLabel";
			this.LoadMsgLabel.Size = new Size(440, 23);
			this.LoadMsgLabel.TabIndex = 1;
			this.LoadMsgLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// VersionLabel
			// 
			this.VersionLabel.AutoSize = true;
			this.VersionLabel.BackColor = Color.Transparent;
			this.VersionLabel.Font = new Font("Arial", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.VersionLabel.ForeColor = Color.White;
			this.VersionLabel.Location = new Point(273, 120);
			this.VersionLabel.Name = "VersionLabel";
			this.VersionLabel.Size = new Size(80, 14);
			this.VersionLabel.TabIndex = 3;
			this.VersionLabel.Text = "VersionLabel";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackgroundImage = Properties.Resources.SplashScreenBanner;
			this.pictureBox1.Location = new Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(440, 200);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// TitleLabel
			// 
			this.TitleLabel.AutoSize = true;
			this.TitleLabel.BackColor = Color.Transparent;
			this.TitleLabel.Font = new Font("Arial", 15.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.TitleLabel.ForeColor = Color.White;
			this.TitleLabel.Location = new Point(272, 57);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new Size(165, 48);
			this.TitleLabel.TabIndex = 4;
			this.TitleLabel.Text = "WICED Module \r\nProgrammer";
			// 
			// CopyRightLabel
			// 
			this.CopyRightLabel.AutoSize = true;
			this.CopyRightLabel.BackColor = Color.Transparent;
			this.CopyRightLabel.Font = new Font("Arial", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.CopyRightLabel.ForeColor = Color.White;
			this.CopyRightLabel.Location = new Point(273, 152);
			this.CopyRightLabel.Name = "CopyRightLabel";
			this.CopyRightLabel.Size = new Size(102, 14);
			this.CopyRightLabel.TabIndex = 5;
			this.CopyRightLabel.Text = "Copyright ©  2018";
			// 
			// BelmeRixProgSplashScreen
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(440, 240);
			this.Controls.Add(this.CopyRightLabel);
			this.Controls.Add(this.TitleLabel);
			this.Controls.Add(this.VersionLabel);
			this.Controls.Add(this.LoadMsgLabel);
			this.Controls.Add(this.LoadProgressBar);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MaximumSize = new Size(440, 240);
			this.MinimizeBox = false;
			this.MinimumSize = new Size(440, 240);
			this.Name = "BelmeRixProgSplashScreen";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "CyBLEMTKSplashScreen";
			((ISupportInitialize)this.pictureBox1).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
