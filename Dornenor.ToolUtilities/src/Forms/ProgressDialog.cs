using System.Drawing;
using System.Windows.Forms;

namespace Dornenor.ToolUtilities.Forms
{
    /// <summary>
    /// A message with a running progress bar, shown modally while a long job runs; the job's
    /// completion closes it, the user can not.
    /// </summary>
    public class ProgressDialog : Form
    {
        public ProgressDialog(string title, string message)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 80);

            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom, Height = 24 });
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
