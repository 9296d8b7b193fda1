using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// This class defines the splash screen of the programmer.
    /// </summary>
    public partial class BelmeRixProgSplashScreen : Form
    {
        /// <summary>
        /// In Percentage. Indicating the progress of loading. Set to 100 will reach the maximum. 
        /// </summary>
        public int LoadStatus
        {
            get
            {
                return LoadProgressBar.Value;
            }

            set
            {
                // ProgressBar.Value throws outside Minimum..Maximum, which are left at 0 and 100,
                // so the value is clamped. For example, 150 becomes 100.
                if (value > 100) value = 100;
                else if (value < 0) value = 0;

                // Invoke blocks the loading thread until the UI thread has applied the value. This
                // path skips the Refresh below.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        LoadProgressBar.Value = value;
                    });
                    return;
                }

                LoadProgressBar.Value = value;
                // Repaints at once, because the UI thread may be busy loading and not pumping
                // paint messages.
                LoadProgressBar.Refresh();
            }
        }

        /// <summary>
        /// Show a label text which indicate loading progress.
        /// </summary>
        public string LoadMessage
        {
            get
            {
                return LoadMsgLabel.Text;
            }

            set
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        LoadMsgLabel.Text = value;
                    });
                    return;
                }

                LoadMsgLabel.Text = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Display version information.
        /// </summary>
        public string AppVersion { set { VersionLabel.Text = value; } }

        public string CopyRight { set { CopyRightLabel.Text = value; } }
        public BelmeRixProgSplashScreen()
            : base()
        {
            InitializeComponent();  
            // Putting labels in pictureBox. Due to definitions in the InitializeComponent,pictureBox can only be set after InitializeComponent.
            TitleLabel.Parent = pictureBox1;
            VersionLabel.Parent = pictureBox1;
            CopyRightLabel.Parent = pictureBox1;
        }
    }
}
