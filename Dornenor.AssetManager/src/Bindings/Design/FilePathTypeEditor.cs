using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;
using Lansatia.Base;

namespace Dornenor.AssetManager.Bindings.Design {
	/// <summary>
	/// Picks a file for a path property in a file dialog of the editor's extensions. A file under
	/// the content root is stored relative to it, with '/'; another keeps its full path.
	/// </summary>
	public abstract class FilePathTypeEditor : UITypeEditor {
		private readonly List<string> _extensions = new List<string>();

		/// <summary>The extensions offered, without the dot ("qb").</summary>
		protected List<string> Extensions {
			get { return _extensions; }
		}

		protected abstract void FillExtensions(ITypeDescriptorContext context);

		protected virtual string CreateFilter() {
			return DialogMethods.CreateFilter("Files", Extensions);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			FillExtensions(context);
			var root = String.IsNullOrEmpty(Preferences.ContentPathRoot) ? "" : FileSystem.NormalizePath(PathFacade.GetFullPath(Preferences.ContentPathRoot)).TrimEnd('/');
			using (var dialog = new OpenFileDialog { Filter = CreateFilter(), InitialDirectory = root }) {
				if (dialog.ShowDialog() != DialogResult.OK)
					return value;
				var path = FileSystem.NormalizePath(dialog.FileName);
				return root.Length > 0 && path.StartsWith(root + "/", StringComparison.Ordinal) ? path.Substring(root.Length + 1) : path;
			}
		}
	}
}
