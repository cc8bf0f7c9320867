using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.ToolUtilities.Forms
{
    /// <summary>Dialog helpers shared by the tools.</summary>
    public static class DialogMethods
    {
        /// <summary>
        /// Shows the rows modally in a two-column list under the header; a row is
        /// [item, message], and the item is shown through its ToString (a list row shows its text).
        /// </summary>
        public static void DisplayErrors(IWin32Window owner, IEnumerable<object[]> rows, string caption, string header)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(560, 300);
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;

                var label = new Label { Text = header, Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
                var list = new ListView { View = View.Details, FullRowSelect = true, GridLines = true, Dock = DockStyle.Fill };
                list.Columns.Add("Item", 200);
                list.Columns.Add("Message", 340);
                foreach (object[] row in rows)
                {
                    string item = row.Length > 0 ? ItemText(row[0]) : "";
                    string message = row.Length > 1 ? Convert.ToString(row[1]) : "";
                    list.Items.Add(new ListViewItem(new[] { item, message }));
                }
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog(owner);
            }
        }

        private static string ItemText(object item)
        {
            var listItem = item as ListViewItem;
            if (listItem != null)
                return listItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
            return Convert.ToString(item);
        }

        /// <summary>A file dialog filter: ("Name", ["a", "b"]) gives "Name (*.a;*.b)|*.a;*.b".</summary>
        public static string CreateFilter(string name, IEnumerable<string> extensions)
        {
            string patterns = string.Join(";", extensions.Select(extension => "*." + extension));
            return name + " (" + patterns + ")|" + patterns;
        }
    }
}
