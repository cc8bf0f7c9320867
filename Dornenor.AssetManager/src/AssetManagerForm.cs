using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The main window. Asset windows open inside its FormPanel and can pop out into windows of their
	/// own; which ones were open, and where, is saved in config.cfg on close and brought back on the
	/// next start. One content system serves every asset window.
	/// </summary>
	public partial class AssetManagerForm : Form {
		/// <summary>An asset window the Windows menu opens: its name, its control, and its data alone (for GetAssetsForWindowType).</summary>
		public sealed class AssetWindow {
			public string Name;
			public Func<AssetForm, ContentSystem, AssetFormControl> CreateControl;
			public Func<ContentSystem, AssetControlData> CreateData;
		}

		/// <summary>The asset windows by type, in menu order; filled by RegisterAssetWindows.</summary>
		public static readonly SortedDictionary<AssetForm.AssetWindowType, AssetWindow> AssetWindows = new SortedDictionary<AssetForm.AssetWindowType, AssetWindow>();

		private static AssetManagerForm _current;

		private readonly ContentSystem _contentSystem;
		private readonly List<AssetForm> _assetForms = new List<AssetForm>();
		private readonly SearchMenuForm _search;
		private ContentSystemLiveForm _contentSystemLive;

		static AssetManagerForm() {
			RegisterAssetWindows();
		}

		/// <summary>Registers the asset windows the program has (AssetManagerForm.AssetWindows.cs).</summary>
		static partial void RegisterAssetWindows();

		public static void RegisterAssetWindow(AssetForm.AssetWindowType type, string name, Func<AssetForm, ContentSystem, AssetFormControl> createControl, Func<ContentSystem, AssetControlData> createData) {
			AssetWindows[type] = new AssetWindow { Name = name, CreateControl = createControl, CreateData = createData };
		}

		/// <summary>
		/// The assets of a window type as saved under the content root, whether a window of the type
		/// is open or not; none while the content system is not loaded.
		/// </summary>
		public static IEnumerable<Asset> GetAssetsForWindowType(AssetForm.AssetWindowType type) {
			AssetWindow window;
			if (_current == null || !_current._contentSystem.Valid || !AssetWindows.TryGetValue(type, out window))
				return Enumerable.Empty<Asset>();
			var data = window.CreateData(_current._contentSystem);
			data.ReloadAssets();
			return data.Assets.Values;
		}

		public AssetManagerForm() {
			InitializeComponent();
			_current = this;
			foreach (var window in AssetWindows) {
				var type = window.Key;
				var item = new ToolStripMenuItem(window.Value.Name) { Name = "miWindows" + type };
				item.Click += (sender, e) => OpenAssetWindow(type);
				windowsToolStripMenuItem.DropDownItems.Insert(windowsToolStripMenuItem.DropDownItems.IndexOf(miWindowsSeparator), item);
			}

			// The content system exists even when not loaded, so windows can subscribe to it.
			_contentSystem = new ContentSystem();
			_contentSystem.Reloaded += ContentSystemReloaded;
			// The game library reads its files from the same root.
			Dornenor.Properties.SetContentRoot(Preferences.ContentPathRoot);
			if (Preferences.LoadContentSystem)
				_contentSystem.Load(Preferences.ContentPathRoot);

			if (Configuration.Maximized)
				WindowState = FormWindowState.Maximized;

			_search = new SearchMenuForm(this);
			_search.GoClicked += GoToAsset;
		}

		/// <summary>Opens the asset window of the type inside this window, or brings forward the one already open.</summary>
		public AssetForm OpenAssetWindow(AssetForm.AssetWindowType type) {
			var open = _assetForms.FirstOrDefault(form => form.WindowType == type);
			if (open != null) {
				open.ActivateWindow();
				return open;
			}

			var window = AssetWindows[type];
			var internalForm = new InternalForm(fpAssets) { Text = window.Name };
			var control = window.CreateControl(internalForm, _contentSystem);
			control.PopoutClicked += PopOut;
			control.PopinClicked += PopIn;
			internalForm.AttachAssetControl(control);
			Track(internalForm);
			fpAssets.AddForm(internalForm);
			return internalForm;
		}

		private void Track(AssetForm form) {
			_assetForms.Add(form);
			form.FormClosed += (sender, e) => _assetForms.Remove(form);
		}

		/// <summary>Moves the control out of its window inside this one into a window of its own, where it was on screen.</summary>
		private void PopOut(AssetFormControl control) {
			var internalForm = control.Owner;
			var popout = new PopoutForm { Text = internalForm.Text, Bounds = internalForm.Parent.RectangleToScreen(internalForm.Bounds) };
			internalForm.DetachAssetControl();
			internalForm.Close();
			popout.AttachAssetControl(control);
			Track(popout);
			popout.Show();
		}

		/// <summary>Moves the control back into a window inside this one, where it was on screen as far as the panel allows.</summary>
		private void PopIn(AssetFormControl control) {
			var popout = control.Owner;
			var bounds = fpAssets.RectangleToClient(popout.Bounds);
			InternalForm.ClampRect(ref bounds, fpAssets.ClientRectangle);
			var internalForm = new InternalForm(fpAssets) { Text = popout.Text, Bounds = bounds };
			popout.DetachAssetControl();
			popout.Close();
			internalForm.AttachAssetControl(control);
			Track(internalForm);
			fpAssets.AddForm(internalForm);
		}

		private void GoToAsset(SearchMenuForm.ListItem item) {
			OpenAssetWindow(item.Type).AssetControl.SelectAsset(item.Code);
		}

		private void ContentSystemReloaded(ContentSystem.ReloadEventArgs args) {
			tsContentSystem.Text = _contentSystem.Valid ? "Content System: " + _contentSystem.Root : "Content System: not loaded";
			if (_contentSystemLive != null)
				_contentSystemLive.ReloadContentSystem(_contentSystem);
		}

		/// <summary>Starts a program that sits beside this one; a failure is reported, not thrown.</summary>
		private void StartProgram(string program, string arguments, bool elevated) {
			try {
				// Elevation (runas) goes through the Windows shell; elsewhere the program runs directly.
				var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
				Process.Start(new ProcessStartInfo(PathFacade.Combine(PathFacade.EnvironmentCurrentDirectory, program), arguments) {
					UseShellExecute = elevated && windows,
					Verb = elevated && windows ? "runas" : ""
				});
			} catch (Exception ex) {
				MessageBox.Show(this, "Failed to start " + program + ": " + ex.Message, "Asset Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#region Form

		private void AssetManagerForm_Load(object sender, EventArgs e) {
			if (!Preferences.LoadPreviousWindows)
				return;
			foreach (var config in Configuration.OpenAssetWindows.Where(config => AssetWindows.ContainsKey(config.Type)).ToList()) {
				var form = OpenAssetWindow(config.Type);
				if (config.IsPoppedOut) {
					// Popped out through the window's own Pop-out item (in its Window menu), so that its
					// menu offers Pop-in.
					var control = form.AssetControl;
					control.Controls.OfType<MenuStrip>().SelectMany(menu => menu.Items.OfType<ToolStripMenuItem>())
						.SelectMany(menu => menu.DropDownItems.Find("miWindowPopout", false)).First().PerformClick();
					form = control.Owner;
				}
				form.Location = config.Location;
				form.Size = config.Size;
				if (config.State == FormWindowState.Minimized && form is InternalForm)
					((InternalForm)form).Minimized = true;
				else
					form.WindowState = config.State;
			}
		}

		/// <summary>
		/// Notes the layout, then closes every asset window, each of which may ask to save its assets;
		/// a Cancel there keeps this window open. The layout goes to config.cfg.
		/// </summary>
		private void AssetManagerForm_FormClosing(object sender, FormClosingEventArgs e) {
			var layout = _assetForms.Select(form => {
				// A minimized window is noted with the bounds it is restored to.
				var minimized = form is InternalForm && ((InternalForm)form).Minimized;
				if (minimized)
					((InternalForm)form).Minimized = false;
				return new Configuration.OpenWindowConfig {
					Type = form.WindowType,
					Location = form.Location,
					Size = form.Size,
					IsPoppedOut = form is PopoutForm,
					State = minimized ? FormWindowState.Minimized : form.WindowState
				};
			}).ToList();
			foreach (var form in _assetForms.ToList()) {
				form.Close();
				if (_assetForms.Contains(form)) {
					e.Cancel = true;
					return;
				}
			}
			Configuration.Maximized = WindowState == FormWindowState.Maximized;
			Configuration.OpenAssetWindows = layout;
			Configuration.Save();
		}

		private void AssetManagerForm_FormClosed(object sender, FormClosedEventArgs e) {
			_contentSystem.Dispose();
			_search.Dispose();
			if (_contentSystemLive != null)
				_contentSystemLive.Dispose();
			if (_current == this)
				_current = null;
		}

		#endregion

		#region Menu Items

		/// <summary>
		/// Ok stores the preferences. A changed content root is loaded; a changed file association
		/// is made by the elevated setup.
		/// </summary>
		private void miFilePreferences_Click(object sender, EventArgs e) {
			var root = Preferences.ContentPathRoot;
			var associate = Preferences.AssociateStxlmodFiles;
			using (var form = new PreferencesForm()) {
				if (form.ShowDialog(this) != DialogResult.OK)
					return;
			}
			if (Preferences.AssociateStxlmodFiles != associate)
				StartProgram("Dornenor.ElevatedSetup.exe", "/associatePackages=" + Preferences.AssociateStxlmodFiles.ToString().ToLowerInvariant() + " /setupFirewall=false", true);
			if (Preferences.ContentPathRoot != root)
				_contentSystem.Load(Preferences.ContentPathRoot);
		}

		private void miFileExit_Click(object sender, EventArgs e) {
			Close();
		}

		private void miContentSystemLive_Click(object sender, EventArgs e) {
			if (_contentSystemLive == null)
				_contentSystemLive = new ContentSystemLiveForm(_contentSystem) { Owner = this };
			_contentSystemLive.Show();
			_contentSystemLive.Activate();
		}

		private void miContentReload_Click(object sender, EventArgs e) {
			_contentSystem.Load(Preferences.ContentPathRoot);
		}

		private void miWindowsSearch_Click(object sender, EventArgs e) {
			_search.Show(this, new Point(ClientSize.Width - _search.Width, msMain.Height));
		}

		private void miToolsModManager_Click(object sender, EventArgs e) {
			StartProgram("Dornenor.ModManager.exe", "/buildOnInstall=" + Preferences.BuildModsOnInstall.ToString().ToLowerInvariant(), false);
		}

		#endregion
	}
}
