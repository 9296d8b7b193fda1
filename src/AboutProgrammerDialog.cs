/*
 * Builds a small fixed-size About dialog in code, with no designer file. The product name and
 * version both come from the assembly that contains this class. Two labels and one OK button are
 * placed at fixed pixel positions.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// Shows the program's name and version, read from the assembly.
    /// </summary>
    public class AboutProgrammerDialog : Form
    {
        public AboutProgrammerDialog()
        {
            Assembly Program = typeof(AboutProgrammerDialog).Assembly;
            AssemblyProductAttribute Product = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(Program, typeof(AssemblyProductAttribute));
            // If the assembly has an AssemblyProduct attribute with a non-empty value, that value
            // is used. Otherwise the assembly's simple name is used, and the result is shown both
            // in the label and in the window title.
            string Name = (Product != null && Product.Product != "") ? Product.Product : Program.GetName().Name;

            Label NameLabel = new Label();
            NameLabel.Text = Name;
            NameLabel.Font = new Font(Font.FontFamily, 12, FontStyle.Bold);
            NameLabel.Location = new Point(12, 15);
            NameLabel.AutoSize = true;

            Label VersionLabel = new Label();
            VersionLabel.Text = "Version " + Program.GetName().Version.ToString();
            VersionLabel.Location = new Point(12, 45);
            VersionLabel.AutoSize = true;

            Button OKButton = new Button();
            OKButton.Text = "OK";
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new Point(157, 75);
            OKButton.Size = new Size(75, 25);

            // The OK button is both the accept and the cancel button, so Enter and Esc both close
            // the dialog with DialogResult.OK.
            AcceptButton = OKButton;
            CancelButton = OKButton;
            ClientSize = new Size(244, 112);
            Controls.AddRange(new Control[] { NameLabel, VersionLabel, OKButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + Name;
        }
    }
}
