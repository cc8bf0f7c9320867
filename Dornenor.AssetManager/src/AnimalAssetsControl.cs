/*
 * A WinForms control for browsing and editing animal assets. A combo box picks one of three asset
 * kinds, a list box shows the matching entries of AssetData.Assets, and selecting an entry loads
 * its definition into the property grid on the matching tab. The constructor routes content-system
 * file events to AssetData and rebuilds or repaints the list when the asset source changes;
 * ControlDestroyed detaches the content-system handlers. Base-class menu overrides act on the
 * list's current selection, while the context-menu handlers act on the asset whose code was stored
 * in aiMenu by a right-click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lansatia.Base;
using Dornenor.AssetManager.Bindings.Design;

namespace Dornenor.AssetManager {
	public class AnimalAssetsControl : AssetFormControl {
		/// <summary>
		/// GetViewMode and SetViewMode map these kinds to combo box indices 0, 1 and 2, so those
		/// indices must keep the order of the items added to cbViewMode in InitializeComponent.
		/// </summary>
		private enum ListViewMode {
			FarmAnimal,
			Pet,
			AnimalModel
		}

		private System.ComponentModel.IContainer components;
		private AssetItemContextMenu aiMenu;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel tsStatusMessage;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox cbViewMode;
		private System.Windows.Forms.TabControl tcDefinitions;
		private System.Windows.Forms.TabPage tpFarmAnimal;
		private PropertyGridWithRichTextBox pgFarmAnimal;
		private System.Windows.Forms.TabPage tpPet;
		private PropertyGridWithRichTextBox pgPet;
		private AssetListBox lbAssets;
		private System.Windows.Forms.TabPage tpAnimalModel;
		private PropertyGridWithRichTextBox pgAnimalModel;

		/// <summary>
		/// InitializeComponent must run first because it creates the controls and wires their event
		/// handlers.
		/// </summary>
		public AnimalAssetsControl(AssetForm owner, ContentSystem contentSystem) : base(owner, new AnimalAssetControlData(contentSystem)) {
			InitializeComponent();

			WindowType = AssetForm.AssetWindowType.AnimalAssets;

			SearchControl = new SearchMenuForm(owner, WindowType);
			SearchControl.GoClicked += SelectAsset;
			
			// Going from no selection to index 0 raises cbViewMode_SelectedIndexChanged, which
			// fills the list once before ReloadAssets below.
			cbViewMode.SelectedIndex = 0;
			lbAssets.DisplayMember = "Key";
			lbAssets.ValueMember = "Key";

			ReloadAssets();

			// A rebind rebuilds the list from AssetData; otherwise the existing items are only
			// repainted.
			AssetData.AssetSourceChanged += args => {
				if (args.Rebind) RefreshAssetView();
				else lbAssets.Invalidate();
			};
			
			// These handlers are removed again in ControlDestroyed.
			contentSystem.FileDeleted += AssetData.AssetMoved;
			contentSystem.FileRenamed += AssetData.AssetRenamed;
			contentSystem.FileChanged += AssetData.AssetChanged;
			contentSystem.Reloaded += ReloadContent;

			HandleDestroyed += ControlDestroyed;
		}

		/// <summary>
		/// Detaches the four handlers attached in the constructor, reaching the content system
		/// through AssetData.Content.
		/// </summary>
		private void ControlDestroyed(object sender, EventArgs args) {
			AssetData.Content.FileDeleted -= AssetData.AssetMoved;
			AssetData.Content.FileRenamed -= AssetData.AssetRenamed;
			AssetData.Content.FileChanged -= AssetData.AssetChanged;
			AssetData.Content.Reloaded -= ReloadContent;
		}

		/// <summary>
		/// The reload event may arrive off the UI thread, so the reload is marshalled with Invoke
		/// before the list box is touched. It always forces a reload.
		/// </summary>
		private void ReloadContent(ContentSystem.ReloadEventArgs args) {
			if (InvokeRequired) Invoke(new Action(() => {
				ReloadAssets(true);
			}));
			else ReloadAssets(true);
		}

		/// <summary>
		/// The type check is exact, so an asset whose runtime type is a subclass of TAsset is not
		/// returned.
		/// </summary>
		private IEnumerable<KeyValuePair<string, Asset>> GetAllAssets<TAsset>() where TAsset : AnimalAssetControlData.AnimalAsset => AssetData.Assets.Where(pair => pair.Value.GetType() == typeof(TAsset));

		/// <summary>
		/// The view is rebuilt only when SaveAndReloadAssets reports true.
		/// </summary>
		private void ReloadAssets(bool forceReload = false) {
			if (SaveAndReloadAssets(forceReload)) {
				RefreshAssetView();
			}
		}

		/// <summary>
		/// Rebuilds the list for the current view mode while trying to keep the selection. It first
		/// reselects the old items. If none is selected afterwards, it reselects by key. Otherwise
		/// it falls back to the first item. For example, if "cow" was selected and a reload
		/// replaced its asset object, the key pass finds "cow" again. An empty list is left with
		/// nothing selected.
		/// </summary>
		private void RefreshListView() {
			// The selection is copied before Items.Clear discards it.
			var previouslySelectedItems = lbAssets.SelectedItems.ToArray();
			var previousKeys = previouslySelectedItems.Select(pair => pair.Key).ToSet();
			IEnumerable<KeyValuePair<string, Asset>> list;

			switch (GetViewMode()) {
				case ListViewMode.FarmAnimal:
					list = GetAllAssets<AnimalAssetControlData.FarmAnimalAsset>();
					break;
				case ListViewMode.Pet:
					list = GetAllAssets<AnimalAssetControlData.PetAsset>();
					break;
				case ListViewMode.AnimalModel:
					list = GetAllAssets<AnimalAssetControlData.AnimalModelAsset>();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// BeginUpdate and EndUpdate hold repainting until the refill is done. The list is
			// Sorted, so item order comes from the list box, not from AssetData.
			lbAssets.BeginUpdate();
			lbAssets.Items.Clear();
			
			foreach (var asset in list) {
				lbAssets.Items.Add(asset);
			}

			lbAssets.EndUpdate();

			if (lbAssets.Items.Count <= 0) {
				return;
			}
			
			// With no earlier selection, the first item is selected, which also fills the property
			// grid.
			if (previouslySelectedItems.Length == 0) {
				lbAssets.SelectedIndex = 0;
				return;
			}

			lbAssets.SelectedItems = previouslySelectedItems;

			if (lbAssets.HasSelectedItem) {
				return;
			}

			// Matching by key catches entries whose asset object has changed but whose key is
			// still present.
			for (int i = 0; i < lbAssets.Items.Count; i++) {
				if (previousKeys.Contains(lbAssets.ItemAt(i).Key)) lbAssets.SelectedIndices.Add(i);
			}

			if (!lbAssets.HasSelectedItem) {
				lbAssets.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Throws when the combo box has no selection (index -1).
		/// </summary>
		private ListViewMode GetViewMode() {
			switch (cbViewMode.SelectedIndex) {
				case 0:
					return ListViewMode.FarmAnimal;
				case 1:
					return ListViewMode.Pet;
				case 2:
					return ListViewMode.AnimalModel;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void SetViewMode(ListViewMode mode) {
			switch (mode) {
				case ListViewMode.FarmAnimal:
					cbViewMode.SelectedIndex = 0;
					return;
				case ListViewMode.Pet:
					cbViewMode.SelectedIndex = 1;
					return;
				case ListViewMode.AnimalModel:
					cbViewMode.SelectedIndex = 2;
					return;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Switches the view to the asset's kind, which rebuilds the list only when the combo index
		/// actually changes. It then selects the single item whose value is this same asset object.
		/// If no item holds that reference, the selection is left as it is. A non-AnimalAsset
		/// argument fails at the cast.
		/// </summary>
		protected override void SelectAsset(Asset asset) {
			switch (((AnimalAssetControlData.AnimalAsset) asset).Type) {
				case AnimalAssetControlData.AnimalAssetType.FarmAnimal:
					SetViewMode(ListViewMode.FarmAnimal);
					break;
				case AnimalAssetControlData.AnimalAssetType.Pet:
					SetViewMode(ListViewMode.Pet);
					break;
				case AnimalAssetControlData.AnimalAssetType.AnimalModel:
					SetViewMode(ListViewMode.AnimalModel);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			for (int i = 0; i < lbAssets.Items.Count; i++) {
				if (!ReferenceEquals(lbAssets.ItemAt(i).Value, asset)) {
					continue;
				}

				lbAssets.SelectedIndices.Clear();
				lbAssets.SelectedIndices.Add(i);
				return;
			}
		}

		protected override void RefreshAssetView() {
			RefreshListView();
		}

		/// <summary>
		/// Reloading is refused with a message box while the content file system is not valid.
		/// </summary>
		protected override void MiAssetReloadClick() {
			if (!AssetData.Content.Valid) {
				System.Windows.Forms.MessageBox.Show(this, "Content file system has not been loaded.", "Asset Reload Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return;
			}
			ReloadAssets();
		}

		protected override void MiAssetValidateAssetsClick() {
			AssetData.ValidateAssets();
		}

		protected override void MiAddNew() {
			CreateNewAsset();
		}

		protected override void MiAddClone() {
			if (!lbAssets.SelectedItems.Any())
				return;

			CloneAssets(lbAssets.SelectedItems.Select(pair => pair.Value));
		}

		protected override void MiAddExisting() {
			CreateAssetsFromExisting();
		}

		protected override void MiAddFromTemplate() {
			CreateAssetFromTemplate();
		}

		/// <summary>
		/// Batch creation uses only the primary selected item, or null when nothing is selected.
		/// The second argument is false here and true in MiBatchClone.
		/// </summary>
		protected override void MiBatchNewDefault() {
			BatchCreateNewAssets(lbAssets.HasSelectedItem ? lbAssets.SelectedItem.Value : null, false);
		}

		protected override void MiBatchClone() {
			BatchCreateNewAssets(lbAssets.HasSelectedItem ? lbAssets.SelectedItem.Value : null, true);
		}

		/// <summary>
		/// Removes each selected asset and rebuilds the list once if at least one removal
		/// succeeded.
		/// </summary>
		protected override void MiAssetRemove() {
			if (!lbAssets.SelectedItems.Any()) {
				return;
			}

			var success = false;

			foreach (KeyValuePair<string, Asset> pair in lbAssets.SelectedItems) {
				if (AssetData.RemoveAsset(pair.Value)) success = true;
			}

			if (success) {
				RefreshAssetView();
			}
		}

		/// <summary>
		/// Saving leaves list membership unchanged, so a repaint is enough when at least one save
		/// succeeds.
		/// </summary>
		protected override void MiSaveAsset() {
			if (!lbAssets.SelectedItems.Any()) {
				return;
			}

			var success = false;
			
			foreach (KeyValuePair<string, Asset> pair in lbAssets.SelectedItems) {
				if (SaveAsset(pair.Value)) success = true;
			}

			if (success) {
				lbAssets.Invalidate();
			}
		}

		protected override void MiSaveAssetAs() {
			if (!lbAssets.SelectedItems.Any()) {
				return;
			}

			var success = false;
			
			foreach (KeyValuePair<string, Asset> pair in lbAssets.SelectedItems) {
				if (SaveAssetAs(pair.Value)) success = true;
			}

			if (success) {
				lbAssets.Invalidate();
			}
		}

		protected override void MiSaveAllAssets() {
			if (AssetData.SaveAll()) {
				lbAssets.Invalidate();
			}
		}

		protected override void MiAssetCreateTemplate() {
			if (lbAssets.HasSelectedItem) {
				CreateTemplateAsset(lbAssets.SelectedItem.Value);
			}
		}

		protected override void MiAssetClose() {
			Owner.Close();
		}

		protected override void MiSourceFile() {
			if (!lbAssets.SelectedItems.Any()) {
				return;
			}

			foreach (KeyValuePair<string, Asset> pair in lbAssets.SelectedItems) {
				OpenAssetSource(pair.Value);
			}
		}

		protected override void MiSourceDirectory() {
			if (!lbAssets.SelectedItems.Any()) {
				return;
			}

			foreach (KeyValuePair<string, Asset> pair in lbAssets.SelectedItems) {
				OpenSourceDirectory(pair.Value);
			}
		}

		protected override void MiViewSearch() {
			OpenSearchBar();
		}

		private void cbViewMode_SelectedIndexChanged(object sender, EventArgs e) {
			RefreshAssetView();
		}

		/// <summary>
		/// Shows the selected asset's definition in the grid for the current view mode and switches
		/// to that tab. The asset itself is kept in the grid's Tag for the PropertyValueChanged
		/// handlers. With multiple selection, only SelectedItem is shown.
		/// </summary>
		private void lbAssets_SelectedIndexChanged(object sender, EventArgs e) {
			if (!lbAssets.HasSelectedItem) {
				return;
			}

			switch (GetViewMode()) {
				case ListViewMode.FarmAnimal:
					pgFarmAnimal.SelectedObject = lbAssets.SelectedItem.Value.GetDefinition();
					pgFarmAnimal.Tag = lbAssets.SelectedItem.Value;
					tcDefinitions.SelectedTab = tpFarmAnimal;
					break;
				case ListViewMode.Pet:
					pgPet.SelectedObject = lbAssets.SelectedItem.Value.GetDefinition();
					pgPet.Tag = lbAssets.SelectedItem.Value;
					tcDefinitions.SelectedTab = tpPet;
					break;
				case ListViewMode.AnimalModel:
					pgAnimalModel.SelectedObject = lbAssets.SelectedItem.Value.GetDefinition();
					pgAnimalModel.Tag = lbAssets.SelectedItem.Value;
					tcDefinitions.SelectedTab = tpAnimalModel;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Shows the status message of the item under the pointer. The text is cleared when there
		/// are no assets or IndexFromPoint finds no item.
		/// </summary>
		private void lbAssets_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (AssetData.Assets.Count <= 0) {
				tsStatusMessage.Text = "";
				return;
			}

			var index = lbAssets.IndexFromPoint(e.Location);
			if (index < 0 || index >= lbAssets.Items.Count) {
				tsStatusMessage.Text = "";
				return;
			}

			var pair = (KeyValuePair<string, Asset>) lbAssets.Items[index];
			tsStatusMessage.Text = pair.Value.StatusMessage;
		}

		/// <summary>
		/// A right-click replaces any multi-selection with the item under the pointer. It stores
		/// that asset's code in aiMenu, where the aiMenu_* handlers read it back.
		/// </summary>
		private void lbAssets_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button != System.Windows.Forms.MouseButtons.Right) {
				return;
			}

			var index = lbAssets.IndexFromPoint(e.Location);
			if (index < 0 || index >= lbAssets.Items.Count) {
				return;
			}

			lbAssets.SelectedIndex = index;
			aiMenu.AssetCode = ((KeyValuePair<string, Asset>) lbAssets.Items[index]).Value.Code;
			aiMenu.Show(lbAssets.PointToScreen(e.Location));
		}

		/// <summary>
		/// Tag stays null until an item has been selected, so edits before that are ignored. The
		/// changed property's label is passed to SetAssetEdited, and the list is repainted only
		/// when that call returns false.
		/// </summary>
		private void pgFarmAnimal_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e) {
			if (pgFarmAnimal.Tag == null) {
				return;
			}

			if (!AssetControlData.SetAssetEdited((Asset) pgFarmAnimal.Tag, e.ChangedItem.Label)) {
				lbAssets.Invalidate();
			}
		}

		private void pgPet_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e) {
			if (pgPet.Tag == null) {
				return;
			}

			if (!AssetControlData.SetAssetEdited((Asset) pgPet.Tag, e.ChangedItem.Label)) {
				lbAssets.Invalidate();
			}
		}

		private void pgAnimalModel_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e) {
			if (pgAnimalModel.Tag == null) {
				return;
			}

			if (!AssetControlData.SetAssetEdited((Asset) pgAnimalModel.Tag, e.ChangedItem.Label)) {
				lbAssets.Invalidate();
			}
		}

		/// <summary>
		/// Each context-menu handler looks the asset up again by code and does nothing if it is no
		/// longer in AssetData.
		/// </summary>
		private void aiMenu_CloneClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			CloneAssets(new[] {asset});
		}

		private void aiMenu_RemoveClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			if (AssetData.RemoveAsset(asset)) {
				RefreshAssetView();
			}
		}

		private void aiMenu_SaveClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			if (SaveAsset(asset)) {
				lbAssets.Invalidate();
			}
		}

		private void aiMenu_SaveAsClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			if (SaveAssetAs(asset)) {
				lbAssets.Invalidate();
			}
		}

		private void aiMenu_ViewFileClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			OpenAssetSource(asset);
		}

		private void aiMenu_ViewFileDirectoryClicked(object sender, EventArgs e) {
			if (!AssetData.TryGetAsset(aiMenu.AssetCode, out var asset)) {
				return;
			}
			OpenSourceDirectory(asset);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			// The item menu is in no container and not among the controls.
			if (disposing)
				aiMenu.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: the list and view combo on the left of the split, the three
		/// property-grid tabs on the right, and a status strip below. The list allows extended
		/// multi-selection and is owner-drawn.
		/// </summary>
		private void InitializeComponent() {
			splitContainer1 = new System.Windows.Forms.SplitContainer();
			panel1 = new System.Windows.Forms.Panel();
			lbAssets = new AssetListBox();
			cbViewMode = new System.Windows.Forms.ComboBox();
			tcDefinitions = new System.Windows.Forms.TabControl();
			tpFarmAnimal = new System.Windows.Forms.TabPage();
			pgFarmAnimal = new PropertyGridWithRichTextBox();
			tpPet = new System.Windows.Forms.TabPage();
			pgPet = new PropertyGridWithRichTextBox();
			tpAnimalModel = new System.Windows.Forms.TabPage();
			pgAnimalModel = new PropertyGridWithRichTextBox();
			statusStrip1 = new System.Windows.Forms.StatusStrip();
			tsStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
			aiMenu = new AssetItemContextMenu();
			((System.ComponentModel.ISupportInitialize) splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			panel1.SuspendLayout();
			tcDefinitions.SuspendLayout();
			tpFarmAnimal.SuspendLayout();
			tpPet.SuspendLayout();
			tpAnimalModel.SuspendLayout();
			statusStrip1.SuspendLayout();
			SuspendLayout();

			// splitContainer1
			splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainer1.Location = new System.Drawing.Point(0, 24);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Panel1.Controls.Add(panel1);
			splitContainer1.Panel2.Controls.Add(tcDefinitions);
			splitContainer1.Size = new System.Drawing.Size(1364, 503);
			splitContainer1.SplitterDistance = 534;
			splitContainer1.TabIndex = 8;

			// panel1
			panel1.Controls.Add(lbAssets);
			panel1.Controls.Add(cbViewMode);
			panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			panel1.Location = new System.Drawing.Point(0, 0);
			panel1.Margin = new System.Windows.Forms.Padding(0);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(530, 499);
			panel1.TabIndex = 3;

			// lbAssets
			lbAssets.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			lbAssets.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			lbAssets.FormattingEnabled = true;
			lbAssets.Location = new System.Drawing.Point(4, 31);
			lbAssets.Name = "lbAssets";
			lbAssets.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			lbAssets.Size = new System.Drawing.Size(523, 407);
			lbAssets.Sorted = true;
			lbAssets.TabIndex = 3;
			lbAssets.SelectedIndexChanged += lbAssets_SelectedIndexChanged;
			lbAssets.MouseMove += lbAssets_MouseMove;
			lbAssets.MouseUp += lbAssets_MouseUp;

			// cbViewMode
			cbViewMode.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			cbViewMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cbViewMode.FormattingEnabled = true;
			cbViewMode.Items.AddRange(new object[] {"Farm Animals", "Pets", "Animal Models"});
			cbViewMode.Location = new System.Drawing.Point(4, 4);
			cbViewMode.Name = "cbViewMode";
			cbViewMode.Size = new System.Drawing.Size(523, 21);
			cbViewMode.TabIndex = 2;
			cbViewMode.SelectedIndexChanged += cbViewMode_SelectedIndexChanged;

			// tcDefinitions
			tcDefinitions.Controls.Add(tpFarmAnimal);
			tcDefinitions.Controls.Add(tpPet);
			tcDefinitions.Controls.Add(tpAnimalModel);
			tcDefinitions.Dock = System.Windows.Forms.DockStyle.Fill;
			tcDefinitions.Location = new System.Drawing.Point(0, 0);
			tcDefinitions.Name = "tcDefinitions";
			tcDefinitions.SelectedIndex = 0;
			tcDefinitions.Size = new System.Drawing.Size(822, 499);
			tcDefinitions.TabIndex = 0;

			// tpFarmAnimal
			tpFarmAnimal.Controls.Add(pgFarmAnimal);
			tpFarmAnimal.Location = new System.Drawing.Point(4, 22);
			tpFarmAnimal.Name = "tpFarmAnimal";
			tpFarmAnimal.Padding = new System.Windows.Forms.Padding(3);
			tpFarmAnimal.Size = new System.Drawing.Size(814, 473);
			tpFarmAnimal.TabIndex = 0;
			tpFarmAnimal.Text = "Farm Animal";
			tpFarmAnimal.UseVisualStyleBackColor = true;

			// pgFarmAnimal
			pgFarmAnimal.CategoryForeColor = System.Drawing.Color.Black;
			pgFarmAnimal.Dock = System.Windows.Forms.DockStyle.Fill;
			pgFarmAnimal.Location = new System.Drawing.Point(3, 3);
			pgFarmAnimal.Name = "pgFarmAnimal";
			pgFarmAnimal.Size = new System.Drawing.Size(808, 467);
			pgFarmAnimal.TabIndex = 0;
			pgFarmAnimal.PropertyValueChanged += pgFarmAnimal_PropertyValueChanged;

			// tpPet
			tpPet.Controls.Add(pgPet);
			tpPet.Location = new System.Drawing.Point(4, 22);
			tpPet.Name = "tpPet";
			tpPet.Padding = new System.Windows.Forms.Padding(3);
			tpPet.Size = new System.Drawing.Size(829, 539);
			tpPet.TabIndex = 1;
			tpPet.Text = "Pet";
			tpPet.UseVisualStyleBackColor = true;

			// pgPet
			pgPet.CategoryForeColor = System.Drawing.Color.Black;
			pgPet.Dock = System.Windows.Forms.DockStyle.Fill;
			pgPet.Location = new System.Drawing.Point(3, 3);
			pgPet.Name = "pgPet";
			pgPet.Size = new System.Drawing.Size(823, 533);
			pgPet.TabIndex = 0;
			pgPet.PropertyValueChanged += pgPet_PropertyValueChanged;

			// tpAnimalModel
			tpAnimalModel.Controls.Add(pgAnimalModel);
			tpAnimalModel.Location = new System.Drawing.Point(4, 22);
			tpAnimalModel.Name = "tpAnimalModel";
			tpAnimalModel.Size = new System.Drawing.Size(829, 539);
			tpAnimalModel.TabIndex = 2;
			tpAnimalModel.Text = "Animal Models";
			tpAnimalModel.UseVisualStyleBackColor = true;

			// pgAnimalModel
			pgAnimalModel.CategoryForeColor = System.Drawing.Color.Black;
			pgAnimalModel.Dock = System.Windows.Forms.DockStyle.Fill;
			pgAnimalModel.Location = new System.Drawing.Point(0, 0);
			pgAnimalModel.Name = "pgAnimalModel";
			pgAnimalModel.Size = new System.Drawing.Size(829, 539);
			pgAnimalModel.TabIndex = 1;
			pgAnimalModel.PropertyValueChanged += pgAnimalModel_PropertyValueChanged;

			// statusStrip1
			statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {tsStatusMessage});
			statusStrip1.Location = new System.Drawing.Point(0, 527);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new System.Drawing.Size(1364, 22);
			statusStrip1.TabIndex = 7;
			statusStrip1.Text = "statusStrip1";

			// tsStatusMessage
			tsStatusMessage.Name = "tsStatusMessage";
			tsStatusMessage.Size = new System.Drawing.Size(0, 17);

			// aiMenu
			aiMenu.AssetCode = "";
			aiMenu.Name = "aiMenu";
			aiMenu.Size = new System.Drawing.Size(124, 129);
			aiMenu.CloneClicked += aiMenu_CloneClicked;
			aiMenu.RemoveClicked += aiMenu_RemoveClicked;
			aiMenu.SaveClicked += aiMenu_SaveClicked;
			aiMenu.SaveAsClicked += aiMenu_SaveAsClicked;
			aiMenu.ViewFileClicked += aiMenu_ViewFileClicked;
			aiMenu.ViewFileDirectoryClicked += aiMenu_ViewFileDirectoryClicked;

			// AnimalAssetsControl
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(splitContainer1);
			Controls.Add(statusStrip1);
			Name = "AnimalAssetsControl";
			Size = new System.Drawing.Size(1364, 549);
			Controls.SetChildIndex(statusStrip1, 0);
			Controls.SetChildIndex(splitContainer1, 0);
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize) splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			panel1.ResumeLayout(false);
			tcDefinitions.ResumeLayout(false);
			tpFarmAnimal.ResumeLayout(false);
			tpPet.ResumeLayout(false);
			tpAnimalModel.ResumeLayout(false);
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
