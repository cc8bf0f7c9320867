using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dornenor.ToolUtilities.Forms;

namespace Dornenor.AssetManager {
	/// <summary>
	/// A dialog that names a new asset: its code and its file, and for a batch how many to make.
	/// AssetControlData makes it (Activator.CreateInstance), prepares and fills it, and reads it
	/// after OK.
	/// </summary>
	public abstract class CreateAssetDialog : Form {
		public abstract string Code { get; set; }
		public abstract string FilePath { get; set; }
		/// <summary>How many assets a batch makes; 1 otherwise.</summary>
		public abstract int Count { get; }

		/// <summary>The extensions a file may take (".pet"), the folder Browse starts in, and whether a count is asked for.</summary>
		public abstract void Prepare(IEnumerable<string> extensions, string directory, bool batch);
	}

	/// <summary>The default dialog for new, cloned and batch-made assets.</summary>
	public class AddAssetDialog : CreateAssetDialog {
		private readonly TextBox tbCode;
		private readonly TextBox tbFile;
		private readonly Button bBrowse;
		private readonly Label lCount;
		private readonly NumericUpDown nudCount;
		private readonly Button bOk;
		private readonly Button bCancel;
		private List<string> _extensions = new List<string>();
		private string _directory = "";

		public AddAssetDialog() {
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(440, 130);

			Controls.Add(new Label { Text = "Code:", Location = new Point(12, 15), AutoSize = true });
			tbCode = new TextBox { Name = "tbCode", Location = new Point(70, 12), Width = 358 };
			Controls.Add(new Label { Text = "File:", Location = new Point(12, 45), AutoSize = true });
			tbFile = new TextBox { Name = "tbFile", Location = new Point(70, 42), Width = 278 };
			bBrowse = new Button { Name = "bBrowse", Text = "Browse...", Location = new Point(353, 41), Width = 75 };
			bBrowse.Click += bBrowse_Click;
			lCount = new Label { Text = "Count:", Location = new Point(12, 75), AutoSize = true, Visible = false };
			nudCount = new NumericUpDown { Name = "nudCount", Location = new Point(70, 72), Width = 80, Minimum = 1, Maximum = 1000, Value = 1, Visible = false };
			bOk = new Button { Name = "bOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(272, 100), Width = 75 };
			bCancel = new Button { Name = "bCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(353, 100), Width = 75 };
			Controls.AddRange(new Control[] { tbCode, tbFile, bBrowse, lCount, nudCount, bOk, bCancel });
			AcceptButton = bOk;
			CancelButton = bCancel;
		}

		public override string Code {
			get { return tbCode.Text.Trim(); }
			set { tbCode.Text = value; }
		}

		public override string FilePath {
			get { return tbFile.Text.Trim(); }
			set { tbFile.Text = value; }
		}

		public override int Count {
			get { return (int)nudCount.Value; }
		}

		public override void Prepare(IEnumerable<string> extensions, string directory, bool batch) {
			_extensions = extensions.ToList();
			_directory = directory;
			lCount.Visible = batch;
			nudCount.Visible = batch;
		}

		/// <summary>Picks the file in a save dialog of the kinds' extensions, named after the code.</summary>
		private void bBrowse_Click(object sender, EventArgs e) {
			using (var dialog = new SaveFileDialog {
				Filter = String.Join("|", _extensions.Select(extension => DialogMethods.CreateFilter(extension, new[] { extension.TrimStart('.') }))),
				InitialDirectory = String.IsNullOrEmpty(FilePath) ? _directory : System.IO.Path.GetDirectoryName(FilePath),
				FileName = Code
			}) {
				if (dialog.ShowDialog(this) == DialogResult.OK)
					FilePath = dialog.FileName;
			}
		}
	}
}
