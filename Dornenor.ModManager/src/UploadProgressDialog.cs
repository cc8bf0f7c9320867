using System;
using System.Windows.Forms;

namespace Dornenor.ModManager
{
    /// <summary>
    /// Shown modally while workshop items upload or download; the worker reports into it and
    /// closes it when done.
    /// </summary>
    public partial class UploadProgressDialog : Form
    {
        public UploadProgressDialog(string message)
        {
            InitializeComponent();
            lblMessage.Text = message;
        }

        public void UpdateProgBar(int percent)
        {
            pbProgress.Value = Math.Max(pbProgress.Minimum, Math.Min(pbProgress.Maximum, percent));
        }

        /// <summary>Shows "mod: status", or the status alone when no mod is named.</summary>
        public void UpdateStatus(ProgressMod progress)
        {
            lblStatus.Text = string.IsNullOrEmpty(progress.Modname) ? progress.Status : progress.Modname + ": " + progress.Status;
        }
    }
}
