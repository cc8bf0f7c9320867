using System;
using System.Windows.Forms;

namespace Dornenor.ContentBuilder {
    /// <summary>
    /// Shows an exception: its type, its message and the full text with the stack trace.
    /// ContentExceptionForm fills the same boxes with the unwrapped cause.
    /// </summary>
    public partial class ExceptionForm : Form {

        public ExceptionForm(Exception exception) {
            InitializeComponent();

            exceptionTypeLabel.Text = exception.GetType().ToString();
            exceptionMessageBox.Text = exception.Message;
            exceptionBox.Text = exception.ToString();
        }

        private void closeButton_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
