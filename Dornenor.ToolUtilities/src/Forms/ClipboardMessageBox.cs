using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dornenor.ToolUtilities.Forms
{
    /// <summary>
    /// A message box with a read-only details box and a button that copies message and details
    /// to the clipboard.
    /// </summary>
    public static class ClipboardMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string message, string details, string caption, MessageBoxButtons buttons)
        {
            return Show(owner, message, details, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string message, string details, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(480, 260);
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;

                var top = new Panel { Dock = DockStyle.Top, Height = 48 };
                Icon systemIcon = IconFor(icon);
                if (systemIcon != null)
                    top.Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Left, Width = 48 });
                var label = new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
                top.Controls.Add(label);
                label.BringToFront();

                var detailsBox = new TextBox { Text = details ?? "", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

                var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                foreach (DialogResult result in ResultsFor(buttons))
                {
                    var button = new Button { Text = result.ToString(), DialogResult = result };
                    bottom.Controls.Add(button);
                    if (form.AcceptButton == null)
                        form.AcceptButton = button;
                }
                var copy = new Button { Text = "Copy" };
                copy.Click += (sender, args) => Clipboard.SetText(message + Environment.NewLine + Environment.NewLine + details);
                bottom.Controls.Add(copy);

                form.Controls.Add(detailsBox);
                form.Controls.Add(top);
                form.Controls.Add(bottom);
                return form.ShowDialog(owner);
            }
        }

        /// <summary>The results in right-to-left order, so the first button of the set ends leftmost.</summary>
        private static DialogResult[] ResultsFor(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Cancel, DialogResult.Retry };
                default: return new[] { DialogResult.OK };
            }
        }

        private static Icon IconFor(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }
    }
}
