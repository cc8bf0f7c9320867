using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;
using Lansatia.Base;
using Newtonsoft.Json.Linq;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The assets of one asset window and what can be done with them. A window's data names its
	/// asset kinds, one file extension each; the assets are the files of those kinds under the
	/// content root. New, cloned and batch-made assets are written to their files at once, a
	/// removed one's file is deleted. The content system's events reach the assets through
	/// AssetMoved, AssetChanged and AssetRenamed, which the window subscribes.
	/// </summary>
	public abstract class AssetControlData {
		private readonly Dictionary<string, Func<Asset>> _kinds = new Dictionary<string, Func<Asset>>(StringComparer.OrdinalIgnoreCase);

		protected AssetControlData(ContentSystem content) {
			Content = content;
			Assets = new Dictionary<string, Asset>();
		}

		public class AssetSourceChangedEventArgs : EventArgs {
			public AssetSourceChangedEventArgs(bool rebind, Asset asset) {
				Rebind = rebind;
				Asset = asset;
			}

			/// <summary>True when the assets or their codes changed, so the view is built again; otherwise the asset is only drawn again.</summary>
			public bool Rebind { get; private set; }
			public Asset Asset { get; private set; }
		}

		public delegate void AssetSourceChangedEventHandler(AssetSourceChangedEventArgs args);

		public event AssetSourceChangedEventHandler AssetSourceChanged;

		public AssetFormControl OwnerControl { get; set; }
		/// <summary>The assets by code; never null.</summary>
		public Dictionary<string, Asset> Assets { get; private set; }
		public ContentSystem Content { get; private set; }

		/// <summary>The name of one asset in messages, e.g. "Animal".</summary>
		public abstract string GetAssetTypeName();

		/// <summary>Names an asset kind: files with the extension (".pet") are assets made by create.</summary>
		protected void AddAssetKind(string extension, Func<Asset> create) {
			_kinds[extension] = create;
		}

		/// <summary>
		/// Reads the assets from the content root again; false when that failed. With no content
		/// root loaded there are none.
		/// </summary>
		public virtual bool ReloadAssets() {
			Assets.Clear();
			if (!Content.Valid)
				return true;
			foreach (var path in Content.Paths.OrderBy(path => path, StringComparer.Ordinal)) {
				var asset = CreateAsset(path);
				if (asset == null)
					continue;
				asset.Source = Content.CreatePathFromRoot(path);
				asset.Read();
				AddAsset(asset);
			}
			return true;
		}

		/// <summary>An empty asset of the kind the file's extension names; null for a file of no kind of the window.</summary>
		private Asset CreateAsset(string path) {
			Func<Asset> create;
			if (!_kinds.TryGetValue(Path.GetExtension(path), out create))
				return null;
			var asset = create();
			asset.Data = this;
			return asset;
		}

		/// <summary>Lists a read asset under its code; one whose code is taken or empty is listed in error under its file.</summary>
		private void AddAsset(Asset asset) {
			Asset other;
			if (asset.Code.Length > 0 && !Assets.TryGetValue(asset.Code, out other)) {
				Assets[asset.Code] = asset;
				return;
			}
			if (!asset.HasError) {
				asset.HasError = true;
				asset.StatusMessage = asset.Code.Length == 0 ? "The asset has no code." : "The code is used by " + Assets[asset.Code].Source;
			}
			Assets[asset.Source] = asset;
		}

		private string KeyOf(Asset asset) {
			return Assets.First(pair => pair.Value == asset).Key;
		}

		private Asset FindBySource(string fullPath) {
			var path = FileSystem.NormalizePath(fullPath);
			return Assets.Values.FirstOrDefault(asset => asset.Source == path);
		}

		private void OnAssetSourceChanged(bool rebind, Asset asset) {
			if (AssetSourceChanged != null)
				AssetSourceChanged(new AssetSourceChangedEventArgs(rebind, asset));
		}

		private void Fail(string message) {
			MessageBox.Show(OwnerControl, message, GetAssetTypeName() + " Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private string Filter(IEnumerable<string> extensions) {
			return DialogMethods.CreateFilter(GetAssetTypeName() + " Files", extensions.Select(extension => extension.TrimStart('.')));
		}

		#region Creating assets

		/// <summary>The dialog, set up and answered; null when cancelled.</summary>
		private TDialog AskForAsset<TDialog>(string title, string code, string file, bool batch) where TDialog : CreateAssetDialog {
			var dialog = Activator.CreateInstance<TDialog>();
			dialog.Text = title;
			dialog.Prepare(_kinds.Keys, Content.Root, batch);
			dialog.Code = code;
			dialog.FilePath = file;
			if (dialog.ShowDialog(OwnerControl) == DialogResult.OK)
				return dialog;
			dialog.Dispose();
			return null;
		}

		/// <summary>
		/// An empty asset for a new file under the content root, of the kind its extension names;
		/// null, after saying why, when the code or the file cannot be used.
		/// </summary>
		private Asset NewAsset(string code, string file) {
			var path = String.IsNullOrEmpty(file) ? "" : FileSystem.NormalizePath(PathFacade.GetFullPath(file));
			Asset asset = null;
			string error = null;
			if (String.IsNullOrEmpty(code))
				error = "Enter a code for the " + GetAssetTypeName() + ".";
			else if (Assets.ContainsKey(code))
				error = "An asset with the code " + code + " exists already.";
			else if (!Content.Valid || !path.StartsWith(Content.Root + "/", StringComparison.Ordinal))
				error = "The file must be under the content root: " + path;
			else if (PathFacade.FileExists(path))
				error = "The file exists already: " + path;
			else if ((asset = CreateAsset(path)) == null)
				error = "The file must end with one of " + String.Join(", ", _kinds.Keys) + ": " + path;
			if (error != null) {
				Fail(error);
				return null;
			}
			asset.Source = path;
			return asset;
		}

		/// <summary>Writes the new asset (the JSON given with the code) to its file and lists it.</summary>
		private bool StoreNewAsset(Asset asset, string code, JObject json) {
			try {
				asset.Create(code, json);
				PathFacade.CreateDirectory(PathFacade.GetDirectoryName(asset.Source));
				asset.Write(asset.Source);
			} catch (Exception ex) {
				Fail("The file cannot be written: " + ex.Message);
				return false;
			}
			MarkSaved(asset);
			Assets[code] = asset;
			return true;
		}

		/// <summary>The file beside the asset's for the code, e.g. "animals/cow.pet" and "calf" give "animals/calf.pet".</summary>
		private static string FileBeside(Asset asset, string code) {
			return FileSystem.Combine(PathFacade.GetDirectoryName(asset.Source), code + Path.GetExtension(asset.Source));
		}

		public bool CreateNewAsset<TDialog>(out Asset asset) where TDialog : CreateAssetDialog {
			asset = null;
			using (var dialog = AskForAsset<TDialog>("New " + GetAssetTypeName(), "", "", false)) {
				if (dialog == null)
					return false;
				asset = NewAsset(dialog.Code, dialog.FilePath);
				return asset != null && StoreNewAsset(asset, dialog.Code, null);
			}
		}

		/// <summary>
		/// Lists asset files chosen in a file dialog. A file from outside the content root is copied
		/// to the root first; a file already listed is left out.
		/// </summary>
		public bool CreateAssetsFromExisting(out List<Asset> assets) {
			assets = new List<Asset>();
			string[] files;
			using (var dialog = new OpenFileDialog { Multiselect = true, Filter = Filter(_kinds.Keys), InitialDirectory = Content.Root, Title = "Add Existing " + GetAssetTypeName() + "s" }) {
				if (dialog.ShowDialog(OwnerControl) != DialogResult.OK)
					return false;
				files = dialog.FileNames;
			}
			if (!Content.Valid) {
				Fail("Content file system has not been loaded.");
				return false;
			}
			foreach (var file in files.Select(file => FileSystem.NormalizePath(PathFacade.GetFullPath(file)))) {
				var path = file;
				var asset = CreateAsset(path);
				if (asset == null || FindBySource(path) != null)
					continue;
				try {
					if (!path.StartsWith(Content.Root + "/", StringComparison.Ordinal)) {
						path = FileSystem.Combine(Content.Root, PathFacade.GetFileName(path));
						File.Copy(file, path);
					}
				} catch (Exception ex) {
					Fail("The file cannot be copied to the content root: " + ex.Message);
					continue;
				}
				asset.Source = path;
				asset.Read();
				AddAsset(asset);
				assets.Add(asset);
			}
			return true;
		}

		/// <summary>The folder the templates are kept in, beside config.cfg.</summary>
		private static string TemplateDirectory {
			get { return FileSystem.NormalizePath(PathFacade.GetFullPath("templates")); }
		}

		/// <summary>A new asset with the values of a template chosen in a file dialog.</summary>
		public bool CreateAssetFromTemplate<TDialog>(out Asset asset) where TDialog : CreateAssetDialog {
			asset = null;
			string template;
			using (var dialog = new OpenFileDialog { Filter = Filter(_kinds.Keys), InitialDirectory = TemplateDirectory, Title = GetAssetTypeName() + " Template" }) {
				if (dialog.ShowDialog(OwnerControl) != DialogResult.OK)
					return false;
				template = dialog.FileName;
			}
			JObject json;
			try {
				json = JObject.Parse(File.ReadAllText(template));
			} catch (Exception ex) {
				Fail("The template cannot be read: " + ex.Message);
				return false;
			}
			var file = FileSystem.Combine(Content.Root, PathFacade.GetFileName(template));
			using (var dialog = AskForAsset<TDialog>("New " + GetAssetTypeName() + " From Template", "", file, false)) {
				if (dialog == null)
					return false;
				asset = NewAsset(dialog.Code, dialog.FilePath);
				return asset != null && StoreNewAsset(asset, dialog.Code, json);
			}
		}

		/// <summary>
		/// Makes Count assets at once: the code and the file name take the numbers 1 to Count
		/// ("calf" gives "calf1", "calf2", ...). A clone copies the reference asset; new ones are
		/// empty, with the reference asset's folder and kind offered.
		/// </summary>
		public bool BatchCreateNewAssets<TDialog>(Asset referenceAsset, bool clone, out IEnumerable<Asset> assets) where TDialog : CreateAssetDialog {
			var made = new List<Asset>();
			assets = made;
			if (clone && (referenceAsset == null || !referenceAsset.Readable)) {
				Fail(referenceAsset == null ? "Select the " + GetAssetTypeName() + " to clone." : referenceAsset.StatusMessage);
				return false;
			}
			var code = referenceAsset == null ? "" : referenceAsset.Code;
			var file = referenceAsset == null ? "" : FileBeside(referenceAsset, code);
			using (var dialog = AskForAsset<TDialog>((clone ? "Batch Clone " : "Batch New ") + GetAssetTypeName() + "s", code, file, true)) {
				if (dialog == null)
					return false;
				if (String.IsNullOrEmpty(dialog.FilePath)) {
					Fail("Enter the file of the " + GetAssetTypeName() + "s.");
					return false;
				}
				var json = clone ? referenceAsset.ToJson() : null;
				var folder = PathFacade.GetDirectoryName(PathFacade.GetFullPath(dialog.FilePath));
				var name = PathFacade.GetFileNameWithoutExtension(dialog.FilePath);
				var extension = Path.GetExtension(dialog.FilePath);
				for (var i = 1; i <= dialog.Count; i++) {
					var asset = NewAsset(dialog.Code + i, FileSystem.Combine(folder, name + i + extension));
					if (asset == null || !StoreNewAsset(asset, dialog.Code + i, json))
						break;
					made.Add(asset);
				}
			}
			return made.Count > 0;
		}

		/// <summary>A copy of the asset, with its unsaved values, under the code and file chosen.</summary>
		public bool CloneAsset<TDialog>(Asset asset, out Asset newAsset) where TDialog : CreateAssetDialog {
			newAsset = null;
			if (!asset.Readable) {
				Fail(asset.Code + " cannot be cloned: " + asset.StatusMessage);
				return false;
			}
			var code = asset.Code + "_copy";
			using (var dialog = AskForAsset<TDialog>("Clone " + asset.Code, code, FileBeside(asset, code), false)) {
				if (dialog == null)
					return false;
				newAsset = NewAsset(dialog.Code, dialog.FilePath);
				return newAsset != null && StoreNewAsset(newAsset, dialog.Code, asset.ToJson());
			}
		}

		#endregion

		#region Saving and removing assets

		private static void MarkSaved(Asset asset) {
			asset.State = AssetState.Saved;
			asset.RequiresSaving = false;
			asset.SourceState = SourceState.Native;
			asset.StatusMessage = asset.Source;
		}

		/// <summary>Writes the asset to its file; false for an asset in error (its StatusMessage says why).</summary>
		public bool SaveAsset(Asset asset) {
			if (asset.HasError || !asset.Readable)
				return false;
			asset.Write(asset.Source);
			MarkSaved(asset);
			return true;
		}

		/// <summary>Writes the asset to a file chosen in a file dialog, which becomes its file.</summary>
		public bool SaveAssetAs(Asset asset) {
			if (!asset.Readable)
				return false;
			var extension = Path.GetExtension(asset.Source);
			using (var dialog = new SaveFileDialog {
				Filter = Filter(new[] { extension }),
				InitialDirectory = PathFacade.GetDirectoryName(asset.Source),
				FileName = PathFacade.GetFileName(asset.Source),
				Title = "Save " + asset.Code + " As"
			}) {
				if (dialog.ShowDialog(OwnerControl) != DialogResult.OK)
					return false;
				asset.Write(FileSystem.NormalizePath(PathFacade.GetFullPath(dialog.FileName)));
			}
			MarkSaved(asset);
			return true;
		}

		/// <summary>Saves every asset that needs it; the ones that cannot be saved are listed. True when one was saved.</summary>
		public bool SaveAll() {
			var saved = false;
			var errors = new List<object[]>();
			foreach (var pair in Assets.Where(pair => pair.Value.RequiresSaving)) {
				try {
					if (SaveAsset(pair.Value))
						saved = true;
					else
						errors.Add(new object[] { pair.Key, "Error - " + pair.Value.StatusMessage });
				} catch (Exception ex) {
					errors.Add(new object[] { pair.Key, ex.Message });
				}
			}
			if (errors.Count > 0)
				DialogMethods.DisplayErrors(OwnerControl, errors, "Save " + GetAssetTypeName() + " Error", "Errors while saving assets:");
			return saved;
		}

		/// <summary>Writes the asset's values without its code to a template file chosen in a file dialog.</summary>
		public void CreateAssetTemplate(Asset asset) {
			if (!asset.Readable) {
				Fail(asset.Code + " cannot be made a template: " + asset.StatusMessage);
				return;
			}
			var json = asset.ToJson();
			json.Remove("code");
			PathFacade.CreateDirectory(TemplateDirectory);
			using (var dialog = new SaveFileDialog {
				Filter = Filter(new[] { Path.GetExtension(asset.Source) }),
				InitialDirectory = TemplateDirectory,
				FileName = PathFacade.GetFileName(asset.Source),
				Title = GetAssetTypeName() + " Template"
			}) {
				if (dialog.ShowDialog(OwnerControl) != DialogResult.OK)
					return;
				try {
					File.WriteAllText(dialog.FileName, json.ToString());
				} catch (Exception ex) {
					Fail("The template cannot be written: " + ex.Message);
				}
			}
		}

		/// <summary>Deletes the asset's file, once confirmed, and takes it from the list.</summary>
		public bool RemoveAsset(Asset asset) {
			if (MessageBox.Show(OwnerControl, "Remove " + asset.Code + " and delete its file?\n" + asset.Source, "Remove " + GetAssetTypeName(),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return false;
			if (!FileSystem.DeleteFile(asset.Source, false)) {
				Fail("The file cannot be deleted: " + asset.Source);
				return false;
			}
			Assets.Remove(KeyOf(asset));
			return true;
		}

		public bool TryGetAsset(string code, out Asset asset) {
			return Assets.TryGetValue(code, out asset);
		}

		#endregion

		#region Validating and editing assets

		/// <summary>What is wrong with a readable asset, null when nothing is. Each window adds its own checks.</summary>
		protected virtual string ValidateAsset(Asset asset) {
			return String.IsNullOrEmpty(asset.DefinitionCode) ? "The asset has no code." : null;
		}

		/// <summary>Marks the assets in error that fail their checks, and lists them (or says that all are valid).</summary>
		public void ValidateAssets() {
			var errors = new List<object[]>();
			foreach (var pair in Assets) {
				var asset = pair.Value;
				var error = asset.Readable ? ValidateAsset(asset) : asset.StatusMessage;
				if (error == null && Assets.ContainsKey(asset.Code) && Assets[asset.Code] != asset)
					error = "The code is used by " + Assets[asset.Code].Source;
				asset.HasError = error != null;
				if (error == null)
					continue;
				asset.StatusMessage = error;
				errors.Add(new object[] { pair.Key, error });
			}
			OnAssetSourceChanged(true, null);
			if (errors.Count > 0)
				DialogMethods.DisplayErrors(OwnerControl, errors, "Validate " + GetAssetTypeName() + "s", "Errors found in assets:");
			else
				MessageBox.Show(OwnerControl, "All " + Assets.Count + " " + GetAssetTypeName() + "s are valid.", "Validate " + GetAssetTypeName() + "s",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Files the asset under its definition's code after that changed; false, with the asset
		/// in error, when the code is empty or another asset's.
		/// </summary>
		private bool Recode(Asset asset) {
			var code = asset.DefinitionCode ?? "";
			if (code == asset.Code)
				return true;
			if (code.Length == 0 || Assets.ContainsKey(code)) {
				asset.HasError = true;
				asset.StatusMessage = code.Length == 0 ? "The asset has no code." : "The code is used by " + Assets[code].Source;
				return false;
			}
			Assets.Remove(KeyOf(asset));
			asset.Code = code;
			Assets[code] = asset;
			return true;
		}

		/// <summary>
		/// Marks the asset edited after a property grid changed the property labelled so. A changed
		/// Code files the asset under the new one and has the view built again: then true, and
		/// the caller need not draw the asset again.
		/// </summary>
		public static bool SetAssetEdited(Asset asset, string propertyLabel) {
			asset.State = AssetState.Edited;
			asset.RequiresSaving = true;
			asset.StatusMessage = "Edited: " + propertyLabel;
			if (asset.Readable)
				asset.HasError = false;
			if (propertyLabel != "Code" || asset.Data == null || !asset.Data.Assets.ContainsValue(asset))
				return false;
			asset.Data.Recode(asset);
			asset.Data.OnAssetSourceChanged(true, asset);
			return true;
		}

		#endregion

		#region Content system events

		/// <summary>The asset's file was deleted: the asset stays, to be saved again.</summary>
		public void AssetMoved(ContentSystem.ContentSystemEventArgs args) {
			var asset = FindBySource(args.FullPath);
			if (asset == null)
				return;
			asset.SourceState = SourceState.Missing;
			asset.RequiresSaving = true;
			asset.StatusMessage = "The file was deleted: " + asset.Source;
			OnAssetSourceChanged(false, asset);
		}

		/// <summary>
		/// The asset's file changed on disk: an asset without unsaved edits reads it again, one with
		/// them is marked. A change the asset wrote itself is no change.
		/// </summary>
		public void AssetChanged(ContentSystem.ContentSystemEventArgs args) {
			var asset = FindBySource(args.FullPath);
			try {
				if (asset == null || !asset.DiffersFrom(File.ReadAllText(asset.Source)))
					return;
			} catch (IOException) {
				return;
			}
			if (asset.RequiresSaving) {
				asset.SourceState = SourceState.Changed;
				asset.StatusMessage = "The file changed on disk: " + asset.Source;
				OnAssetSourceChanged(false, asset);
				return;
			}
			asset.Read();
			asset.State = AssetState.None;
			asset.SourceState = SourceState.Native;
			Recode(asset);
			OnAssetSourceChanged(true, asset);
		}

		/// <summary>The asset's file was renamed or moved: the asset follows it.</summary>
		public void AssetRenamed(ContentSystem.ContentSystemRenamedEventArgs args) {
			var asset = FindBySource(args.OldFullPath);
			if (asset == null)
				return;
			asset.Source = FileSystem.NormalizePath(args.FullPath);
			asset.StatusMessage = "The file was renamed: " + asset.Source;
			OnAssetSourceChanged(false, asset);
		}

		#endregion
	}
}
