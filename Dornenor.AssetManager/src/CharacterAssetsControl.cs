/*
 * Lists character assets (body types, species and accessories) in a tree and edits the selected
 * one in a property grid. The asset set lives in AssetData, built over a ContentSystem whose file
 * events feed it and whose Reloaded event triggers a forced reload on the UI thread.
 * RefreshTreeView rebuilds tvAssets from a snapshot in the layout chosen by cbViewMode, and each
 * rebuild points every asset's OwningNode at its newest node so later repaints can target it.
 * Selecting a node shows its definition in the matching grid, whose Tag remembers the asset. Grid
 * edits then go to SetAssetEdited and either rebuild or repaint the tree, while context menu
 * actions carry only an asset code and resolve it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.AssetManager.Controls.Json;
using Dornenor.AssetManager.FormUtils;
using Dornenor.AssetManager.Icons;
using Dornenor.Logic;
using Dornenor.World;

namespace Dornenor.AssetManager
{
    /// <summary>
    /// Hosts the tree, the view mode combo, three property grids and a status bar; the base class
    /// supplies AssetData, the save and reload logic and the search form.
    /// </summary>
    public class CharacterAssetsControl : AssetFormControl
    {
        /// <summary>
        /// The numeric values line up with the cbViewMode items (0 body types, 1 species, 2
        /// accessories), although GetViewMode and SetViewMode map them with explicit switches
        /// rather than casts.
        /// </summary>
        private enum TreeViewMode
        {
            BodyType,
            Species,
            Accessory
        }

        #region Initialize

        public CharacterAssetsControl(AssetForm owner, ContentSystem contentSystem)
            : base(owner, new CharacterAssetControlData(contentSystem))
        {
            // Must run first, because every later step touches tvAssets, cbViewMode or aiMenu,
            // which are created there.
            InitializeComponent();
            WindowType = AssetForm.AssetWindowType.CharacterAssets;
            SearchControl = new SearchMenuForm(owner, WindowType);
            // The search form's Go action goes to SelectAsset, which switches the view mode and
            // selects the asset's root node.
            SearchControl.GoClicked += SelectAsset;

            // Setting the index raises SelectedIndexChanged, which already builds the tree once
            // before ReloadAssets runs. The tree is built again only if SaveAndReloadAssets
            // returns true.
            cbViewMode.SelectedIndex = (int)TreeViewMode.BodyType;

            ReloadAssets();

            // A rebind rebuilds the whole tree, since the set or placement of nodes may have
            // changed.
            AssetData.AssetSourceChanged += delegate(AssetControlData.AssetSourceChangedEventArgs args)
            {
                if(args.Rebind) {
                    RefreshAssetView();
                }
                else if(((CharacterAssetControlData.CharacterAsset)args.Asset).OwningNode != null) {
                    // A change that does not alter the tree shape only repaints the asset's own
                    // node instead of rebuilding; an asset listed under no node has none to repaint.
                    tvAssets.Invalidate(((CharacterAssetControlData.CharacterAsset)args.Asset).OwningNode.Bounds);
                }
            };

            // File deletions in the content system are handled by AssetMoved, while renames and
            // content changes each have their own handler.
            contentSystem.FileDeleted += AssetData.AssetMoved;
            contentSystem.FileRenamed += AssetData.AssetRenamed;
            contentSystem.FileChanged += AssetData.AssetChanged;

            // Routed through ReloadContent so the reload is marshalled onto the UI thread.
            contentSystem.Reloaded += ReloadContent;

            // Handlers are removed when the handle is destroyed, which pairs with the
            // subscriptions made above.
            HandleDestroyed += ControlDestroyed;
        }

        /// <summary>
        /// Unhooks the content system events added in the constructor. Otherwise the handlers would
        /// keep running against a control whose handle is gone.
        /// </summary>
        private void ControlDestroyed(object sender, EventArgs args)
        {
            AssetData.Content.FileDeleted -= AssetData.AssetMoved;
            AssetData.Content.FileRenamed -= AssetData.AssetRenamed;
            AssetData.Content.FileChanged -= AssetData.AssetChanged;

            AssetData.Content.Reloaded -= ReloadContent;
        }

        /// <summary>
        /// Always forces the reload, unlike the reload menu item, which uses the default false.
        /// </summary>
        private void ReloadContent(ContentSystem.ReloadEventArgs args)
        {
            // Reloaded may be raised off the UI thread, and the tree may only be touched on the
            // thread that owns the control.
            if(InvokeRequired) {
                // Invoke is synchronous, so the thread that raised Reloaded waits until the tree
                // has been reloaded on the UI thread.
                Invoke((Action)(() => ReloadAssets(true)));
            }
            else {
                ReloadAssets(true);
            }
        }

        #endregion

        /// <summary>
        /// OfType filters by runtime class, so assets of any other class are skipped silently
        /// instead of throwing. Order follows the enumeration of Assets.Values.
        /// </summary>
        private IEnumerable<TAsset> GetAllAssets<TAsset>()
            where TAsset : CharacterAssetControlData.CharacterAsset
        {
            // ToList takes a snapshot, so the tree can be rebuilt even if the asset collection
            // changes while it is being read.
            return AssetData.Assets.Values.OfType<TAsset>().ToList();
        }

        /// <summary>
        /// Splits every asset into three new lists in one pass, using the Type property rather than
        /// the runtime class; an asset whose Type matches none of the three cases is dropped.
        /// </summary>
        private void GetAllAssets(out List<CharacterAssetControlData.BodyTypeAsset> bodyTypes,
            out List<CharacterAssetControlData.SpeciesAsset> species,
            out List<CharacterAssetControlData.AccessoryAsset> accessories)
        {
            bodyTypes = new List<CharacterAssetControlData.BodyTypeAsset>();
            species = new List<CharacterAssetControlData.SpeciesAsset>();
            accessories = new List<CharacterAssetControlData.AccessoryAsset>();

            foreach(Asset asset in AssetData.Assets.Values) {
                // Every asset here is expected to be a CharacterAsset; any other type makes this
                // cast throw. The as-casts below add null if Type disagrees with the runtime
                // class.
                switch(((CharacterAssetControlData.CharacterAsset)asset).Type) {
                    case CharacterAssetControlData.CharacterAssetType.BodyType:
                        bodyTypes.Add(asset as CharacterAssetControlData.BodyTypeAsset);
                        break;
                    case CharacterAssetControlData.CharacterAssetType.Species:
                        species.Add(asset as CharacterAssetControlData.SpeciesAsset);
                        break;
                    case CharacterAssetControlData.CharacterAssetType.Accessory:
                        accessories.Add(asset as CharacterAssetControlData.AccessoryAsset);
                        break;
                }
            }
        }
        
        /// <summary>
        /// The node text is the code passed in, which every caller takes from Definition.Code. In
        /// body type mode an asset listed under two body types ends with OwningNode set to the node
        /// created last.
        /// </summary>
        private static TreeNode CreateAssetNode(string code, CharacterAssetControlData.CharacterAsset asset)
        {
            TreeNode node = new TreeNode(code) { Tag = asset };
            // OwningNode is replaced on every rebuild. Repaints after saves and source changes use
            // it to invalidate just that node's bounds.
            asset.OwningNode = node;
            return node;
        }

        /// <summary>
        /// Shared by the constructor, the reload menu item and content reloads; the save prompt and
        /// the reload itself happen in the base class.
        /// </summary>
        private void ReloadAssets(bool forceReload = false)
        {
            if(SaveAndReloadAssets(forceReload)) {
                RefreshAssetView();
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch and tries to keep the selection by asset code. Both exit
        /// paths call ResumeLayout and EndUpdate to balance the calls below, so any new early
        /// return must do the same.
        /// </summary>
        private void RefreshTreeView()
        {
            tvAssets.BeginUpdate();
            tvAssets.SuspendLayout();

            TreeNode selectedNode = tvAssets.SelectedNode;
            Asset selectedAsset = null;
            
            // Nodes are about to be cleared, so the old node cannot be reselected. Only the asset
            // is kept, and the selection is found again by matching its code against the rebuilt
            // nodes.
            if(!selectedNode.IsInvalid()) {
                selectedAsset = selectedNode.GetAsset();
                selectedNode = null;
            }

            tvAssets.Nodes.Clear();

            switch(GetViewMode()) {
                case TreeViewMode.BodyType: {
                    // This mode needs all three kinds at once, so the single pass fills all three
                    // lists together. Each body type then scans the full species and accessory
                    // lists, so the work grows with body types times the other assets.
                    GetAllAssets(out var bodyTypes, out var species, out var accessories);
                    
                    foreach(CharacterAssetControlData.BodyTypeAsset bodyTypeAsset in bodyTypes) {
                        TreeNode bodyNode = CreateAssetNode(bodyTypeAsset.Definition.Code, bodyTypeAsset);
                        // Both headings are created even when empty, so each body node has exactly
                        // two children, and neither heading is passed through CreateAssetNode.
                        TreeNode speciesNode = bodyNode.Nodes.Add("Species");
                        TreeNode accessoriesNode = bodyNode.Nodes.Add("Accessories");

                        // A species is listed under every body type named by its Male or Female
                        // entry. One species can appear under two body nodes, and a later match
                        // overwrites selectedNode.
                        var filteredSpecies = species.Where(speciesAsset =>
                            speciesAsset.Definition.Male.BodyType == bodyTypeAsset.Definition.Code ||
                            speciesAsset.Definition.Female.BodyType == bodyTypeAsset.Definition.Code);

                        foreach(CharacterAssetControlData.SpeciesAsset speciesAsset in filteredSpecies) {
                            TreeNode node = CreateAssetNode(speciesAsset.Definition.Code, speciesAsset);
                            speciesNode.Nodes.Add(node);

                            if(selectedAsset != null && speciesAsset.Definition.Code == selectedAsset.Code) {
                                selectedNode = node;
                            }
                        }

                        // An accessory is listed under each body type for which its BodyType
                        // contains the code, so it can also appear in several places.
                        var filteredAccessories = accessories.Where(accessoryAsset =>
                            accessoryAsset.Definition.BodyType.Contains(bodyTypeAsset.Definition.Code));

                        foreach(CharacterAssetControlData.AccessoryAsset accessoryAsset in filteredAccessories) {
                            TreeNode node = CreateAssetNode(accessoryAsset.Definition.Code, accessoryAsset);
                            accessoriesNode.Nodes.Add(node);

                            if(selectedAsset != null && accessoryAsset.Definition.Code == selectedAsset.Code) {
                                selectedNode = node;
                            }
                        }

                        // The body node goes into the root collection only after its children are
                        // built.
                        tvAssets.Nodes.Add(bodyNode);

                        // This check runs after the children are added. If a body type and a child
                        // share the selected code, the body node wins for this body type.
                        if(selectedAsset != null && bodyTypeAsset.Definition.Code == selectedAsset.Code) {
                            selectedNode = bodyNode;
                        }

                        // The Accessories heading is left collapsed; only the body node and its
                        // Species heading are expanded.
                        bodyNode.Expand();
                        speciesNode.Expand();
                    }
                    break;
                }
                case TreeViewMode.Species: {
                    // Species and accessory modes list their assets flat at the root, one node per
                    // asset.
                    IEnumerable<CharacterAssetControlData.SpeciesAsset> species = GetAllAssets<CharacterAssetControlData.SpeciesAsset>();
                    
                    foreach(CharacterAssetControlData.SpeciesAsset asset in species) {
                        TreeNode node = CreateAssetNode(asset.Definition.Code, asset);
                        tvAssets.Nodes.Add(node);

                        if(selectedAsset != null && asset.Definition.Code == selectedAsset.Code) {
                            // In these modes the selection is set inside the loop and selectedNode
                            // stays null, so the restore step after the loop does nothing.
                            tvAssets.SelectedNode = node;
                        }
                    }
                    break;
                }
                case TreeViewMode.Accessory: {
                    IEnumerable<CharacterAssetControlData.AccessoryAsset> accessories =
                        GetAllAssets<CharacterAssetControlData.AccessoryAsset>();
                    
                    foreach(CharacterAssetControlData.AccessoryAsset asset in accessories) {
                        TreeNode node = CreateAssetNode(asset.Definition.Code, asset);
                        tvAssets.Nodes.Add(node);

                        if(selectedAsset != null && asset.Definition.Code == selectedAsset.Code) {
                            tvAssets.SelectedNode = node;
                        }
                    }
                    break;
                }
            }

            // Return early if nothing is in the tree
            if(tvAssets.Nodes.Count <= 0) {
                // Skips the selection step, since there is no node to select.
                tvAssets.ResumeLayout(true);
                tvAssets.EndUpdate();
                return;
            }

            // With no earlier selection the first root node is selected. If the earlier asset no
            // longer exists, the selection is left as the cleared tree has it.
            if(selectedAsset == null) {
                // For example, after switching modes with nothing selected, the first body type,
                // species or accessory becomes selected; setting it raises AfterSelect, which
                // fills the matching grid.
                tvAssets.SelectedNode = tvAssets.Nodes[0];
            }
            else if(selectedNode != null) {
                tvAssets.SelectedNode = selectedNode;
            }

            tvAssets.ResumeLayout(true);
            tvAssets.EndUpdate();
        }

        private TreeViewMode GetViewMode()
        {
            // Indices follow the order of cbViewMode.Items, which matches the TreeViewMode order.
            // Reordering either breaks the mapping.
            switch(cbViewMode.SelectedIndex) {
                case 0:
                    return TreeViewMode.BodyType;
                case 1:
                    return TreeViewMode.Species;
                case 2:
                    return TreeViewMode.Accessory;
                default:
                    // SelectedIndex is -1 until the constructor sets it, so a call before then
                    // ends here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writing SelectedIndex is what rebuilds the tree, through
        /// cbViewMode_SelectedIndexChanged.
        /// </summary>
        private void SetViewMode(TreeViewMode mode)
        {
            switch(mode) {
                case TreeViewMode.BodyType:
                    cbViewMode.SelectedIndex = 0;
                    break;
                case TreeViewMode.Species:
                    cbViewMode.SelectedIndex = 1;
                    break;
                case TreeViewMode.Accessory:
                    cbViewMode.SelectedIndex = 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void InvalidateNode(TreeNode node)
        {
            // In body type mode one asset can be drawn under several nodes, so the whole tree is
            // repainted rather than just one node.
            if(GetViewMode() == TreeViewMode.BodyType) {
                tvAssets.Invalidate();
            }
            else {
                // In the flat modes each asset has a single node, so repainting its bounds is
                // enough.
                tvAssets.Invalidate(node.Bounds);
            }
        }
        
        /// <summary>
        /// The cast throws if the asset is not a CharacterAsset, and an unknown Type throws before
        /// any mode change.
        /// </summary>
        protected override void SelectAsset(Asset asset)
        {
            switch(((CharacterAssetControlData.CharacterAsset)asset).Type) {
                case CharacterAssetControlData.CharacterAssetType.BodyType:
                    SetViewMode(TreeViewMode.BodyType);
                    break;
                case CharacterAssetControlData.CharacterAssetType.Species:
                    SetViewMode(TreeViewMode.Species);
                    break;
                case CharacterAssetControlData.CharacterAssetType.Accessory:
                    SetViewMode(TreeViewMode.Accessory);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Only root nodes are searched. Switching the mode first places each asset kind at the
            // root, but the tree is rebuilt only if the index actually changes.
            foreach(TreeNode node in tvAssets.Nodes.Cast<TreeNode>().Where(node => node.Tag == asset)) {
                tvAssets.SelectedNode = node;
                break;
            }
        }
        
        protected override void RefreshAssetView()
        {
            RefreshTreeView();
        }

        protected override void MiAssetReloadClick()
        {
            // Stops before any reload when the content file system is not valid, and tells the
            // user why.
            if(!AssetData.Content.Valid) {
                MessageBox.Show(this, "Content file system has not been loaded.", "Asset Reload Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ReloadAssets();
        }

        protected override void MiAssetValidateAssetsClick()
        {
            AssetData.ValidateAssets();
        }

        protected override void MiAddNew()
        {
            CreateNewAsset();
        }

        protected override void MiAddClone()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            // Clones only the single selected asset, wrapped in a one-element array.
            CloneAssets(new[] { tvAssets.SelectedNode.GetAsset() });
        }

        protected override void MiAddExisting()
        {
            CreateAssetsFromExisting();
        }

        protected override void MiAddFromTemplate()
        {
            CreateAssetFromTemplate();
        }

        protected override void MiBatchNewDefault()
        {
            // Null is passed when nothing is selected.
            BatchCreateNewAssets(tvAssets.SelectedNode.IsInvalid() ? null : tvAssets.SelectedNode.GetAsset());
        }

        protected override void MiBatchClone()
        {
            // Same selection rule as MiBatchNewDefault, but passes true as the second argument.
            BatchCreateNewAssets(tvAssets.SelectedNode.IsInvalid() ? null : tvAssets.SelectedNode.GetAsset(), true);
        }

        protected override void MiAssetRemove()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            // The tree is rebuilt only when RemoveAsset reports that the asset was removed.
            if(AssetData.RemoveAsset(tvAssets.SelectedNode.GetAsset())) {
                RefreshAssetView();
            }
        }

        protected override void MiSaveAsset()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            if(SaveAsset(tvAssets.SelectedNode.GetAsset())) {
                // Unlike grid edits, which go through InvalidateNode, this repaints only the
                // selected node's bounds in every view mode.
                tvAssets.Invalidate(tvAssets.SelectedNode.Bounds);
            }
        }

        protected override void MiSaveAssetAs()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            if(SaveAssetAs(tvAssets.SelectedNode.GetAsset())) {
                tvAssets.Invalidate(tvAssets.SelectedNode.Bounds);
            }
        }

        protected override void MiSaveAllAssets()
        {
            // A successful save of every asset can change how many nodes are drawn, so the whole
            // tree is repainted.
            if(AssetData.SaveAll()) {
                tvAssets.Invalidate();
            }
        }

        protected override void MiAssetCreateTemplate()
        {
            if(!tvAssets.SelectedNode.IsInvalid()) {
                CreateTemplateAsset(tvAssets.SelectedNode.GetAsset());
            }
        }

        protected override void MiAssetClose()
        {
            // Closes the owning AssetForm, not just this control.
            Owner.Close();
        }

        protected override void MiSourceFile()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            OpenAssetSource(tvAssets.SelectedNode.GetAsset());
        }

        protected override void MiSourceDirectory()
        {
            if(tvAssets.SelectedNode.IsInvalid()) {
                return;
            }

            OpenSourceDirectory(tvAssets.SelectedNode.GetAsset());
        }

        protected override void MiViewSearch()
        {
            OpenSearchBar();
        }

        /// <summary>
        /// Fires on every index change, including the one set in the constructor and those made by
        /// SetViewMode.
        /// </summary>
        private void cbViewMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshAssetView();
        }

        /// <summary>
        /// Only the grid and tab for the selected asset's type are updated. The other grids keep
        /// their last object and Tag, so their edit handlers still act on that earlier asset.
        /// </summary>
        private void tvAssets_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes without a character asset, such as the Species and Accessories group headings,
            // do not open a property grid.
            if(!(e.Node.GetAsset() is CharacterAssetControlData.CharacterAsset asset)) {
                return;
            }

            switch(asset.Type) {
                case CharacterAssetControlData.CharacterAssetType.BodyType: {
                    // The cast follows Type, so it throws if Type and the runtime class disagree.
                    pgBodyType.SelectedObject = ((CharacterAssetControlData.BodyTypeAsset)asset).Definition;
                    // The Tag records which asset the grid edits, so the change handlers know what
                    // to mark as edited.
                    pgBodyType.Tag = asset;
                    tcDefinitions.SelectedTab = tpBodyType;
                    break;
                }
                case CharacterAssetControlData.CharacterAssetType.Species: {
                    pgSpecies.SelectedObject = ((CharacterAssetControlData.SpeciesAsset)asset).Definition;
                    pgSpecies.Tag = asset;
                    tcDefinitions.SelectedTab = tpSpecies;
                    break;
                }
                case CharacterAssetControlData.CharacterAssetType.Accessory: {
                    pgAccessory.SelectedObject = ((CharacterAssetControlData.AccessoryAsset)asset).Definition;
                    pgAccessory.Tag = asset;
                    tcDefinitions.SelectedTab = tpAccessory;
                    break;
                }
            }
        }

        private void tvAssets_MouseMove(object sender, MouseEventArgs e)
        {
            TreeNode node = tvAssets.GetNodeAt(e.Location);

            if(node.IsInvalid()) {
                return;
            }

            // Shows the status of the asset under the cursor. Empty space and nodes without an
            // asset leave the last message.
            tsStatusMessage.Text = node.GetAsset().StatusMessage;
        }

        /// <summary>
        /// Handles right clicks only, and only on nodes that pass the IsInvalid check.
        /// </summary>
        private void tvAssets_MouseUp(object sender, MouseEventArgs e)
        {
            if(e.Button != MouseButtons.Right) {
                return;
            }

            TreeNode node = tvAssets.GetNodeAt(e.Location);

            if(node.IsInvalid()) {
                return;
            }

            // Selecting the node first makes the grids follow the node the menu was opened on.
            tvAssets.SelectedNode = node;
            // The menu holds only the code. Each handler looks the asset up again and does nothing
            // if the code no longer resolves.
            aiMenu.AssetCode = node.GetAsset().Code;
            aiMenu.Show(tvAssets.PointToScreen(e.Location));
        }

        /// <summary>
        /// Body type edits never change the tree's shape, so this handler never rebuilds; it only
        /// records the edit and possibly repaints.
        /// </summary>
        private void pgBodyType_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Tag stays null until some body type has been selected, and edits to an empty tree
            // are ignored.
            if(tvAssets.Nodes.Count <= 0 || pgBodyType.Tag == null) {
                return;
            }

            // When SetAssetEdited returns true, the node is not repainted here.
            if(AssetControlData.SetAssetEdited((Asset)pgBodyType.Tag, e.ChangedItem.Label)) {
                return;
            }

            // The selected node is normally the one whose asset is in this grid; in body type mode
            // InvalidateNode repaints the whole tree anyway.
            InvalidateNode(tvAssets.SelectedNode);
        }

        private void pgSpecies_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if(tvAssets.Nodes.Count <= 0 || pgSpecies.Tag == null) {
                return;
            }

            // The cast throws if the Tag holds anything but a species asset, which AfterSelect
            // never puts there.
            var species = (CharacterAssetControlData.SpeciesAsset)pgSpecies.Tag;
            string label = e.ChangedItem.Label;

            // These properties decide where the species sits in the body type tree, so the tree is
            // rebuilt before the edit is recorded.
            if(label == "Female" || label == "Male" || label == "BodyType") {
                if(GetViewMode() == TreeViewMode.BodyType) {
                    RefreshAssetView();
                }
            }

            // SetAssetEdited is called on AssetControlData itself, not through the AssetData
            // instance, with the asset and the changed property's label.
            if(AssetControlData.SetAssetEdited(species, e.ChangedItem.Label)) {
                return;
            }

            InvalidateNode(tvAssets.SelectedNode);
        }

        private void pgAccessory_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if(tvAssets.Nodes.Count <= 0 || pgAccessory.Tag == null) {
                return;
            }

            // An accessory's BodyType decides which body nodes list it, so only the body type view
            // needs rebuilding.
            if(e.ChangedItem.Label == "BodyType" && GetViewMode() == TreeViewMode.BodyType) {
                // The rebuild runs before SetAssetEdited, the same order as in the species
                // handler.
                RefreshAssetView();
            }

            if(AssetControlData.SetAssetEdited((Asset)pgAccessory.Tag, e.ChangedItem.Label)) {
                return;
            }

            InvalidateNode(tvAssets.SelectedNode);
        }

        private void aiMenu_CloneClicked(object sender, EventArgs e)
        {
            // The code was taken when the menu opened, so this looks up whatever asset now has it.
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            CloneAssets(new[] { asset });
        }

        private void aiMenu_RemoveClicked(object sender, EventArgs e)
        {
            // Same flow as MiAssetRemove, but the asset comes from the code held by the menu
            // instead of the selected node.
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            if(AssetData.RemoveAsset(asset)) {
                RefreshAssetView();
            }
        }

        private void aiMenu_SaveClicked(object sender, EventArgs e)
        {
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            if(SaveAsset(asset)) {
                // OwningNode is the node from the latest rebuild.
                tvAssets.Invalidate(((CharacterAssetControlData.CharacterAsset)asset).OwningNode.Bounds);
            }
        }

        private void aiMenu_SaveAsClicked(object sender, EventArgs e)
        {
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            if(SaveAssetAs(asset)) {
                // Same repaint rule as the Save handler above, applied after a save under a new
                // name.
                tvAssets.Invalidate(((CharacterAssetControlData.CharacterAsset)asset).OwningNode.Bounds);
            }
        }

        private void aiMenu_ViewFileClicked(object sender, EventArgs e)
        {
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            // Does nothing if the code stored when the menu opened no longer names an asset.
            OpenAssetSource(asset);
        }

        private void aiMenu_ViewFileDirectoryClicked(object sender, EventArgs e)
        {
            if(!AssetData.TryGetAsset(aiMenu.AssetCode, out Asset asset)) {
                return;
            }

            OpenSourceDirectory(asset);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// aiMenu is disposed separately below, since it is not released through components or the
        /// control tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            // The item menu is in no container and not among the controls.
            if(disposing)
                aiMenu.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a split container with the view mode combo and tree on the left, a
        /// tab control with one property grid per asset kind on the right, and a status strip at
        /// the bottom. The combo items are added in TreeViewMode order, and all tree, grid and menu
        /// event handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tsStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbViewMode = new System.Windows.Forms.ComboBox();
            this.tvAssets = new AssetTreeView();
            this.tcDefinitions = new System.Windows.Forms.TabControl();
            this.tpBodyType = new System.Windows.Forms.TabPage();
            this.pgBodyType = new Bindings.Design.PropertyGridWithRichTextBox();
            this.tpSpecies = new System.Windows.Forms.TabPage();
            this.pgSpecies = new Bindings.Design.PropertyGridWithRichTextBox();
            this.tpAccessory = new System.Windows.Forms.TabPage();
            this.pgAccessory = new Bindings.Design.PropertyGridWithRichTextBox();
            this.aiMenu = new AssetItemContextMenu();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tcDefinitions.SuspendLayout();
            this.tpBodyType.SuspendLayout();
            this.tpSpecies.SuspendLayout();
            this.tpAccessory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsStatusMessage});
            this.statusStrip1.Location = new System.Drawing.Point(0, 539);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1334, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tsStatusMessage
            // 
            this.tsStatusMessage.Name = "tsStatusMessage";
            this.tsStatusMessage.Size = new System.Drawing.Size(0, 17);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbViewMode);
            this.panel1.Controls.Add(this.tvAssets);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(430, 511);
            this.panel1.TabIndex = 2;
            // 
            // cbViewMode
            // 
            this.cbViewMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbViewMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbViewMode.FormattingEnabled = true;
            this.cbViewMode.Items.AddRange(new object[] {
            "Body Types",
            "Species",
            "Accessories"});
            this.cbViewMode.Location = new System.Drawing.Point(4, 4);
            this.cbViewMode.Name = "cbViewMode";
            this.cbViewMode.Size = new System.Drawing.Size(423, 21);
            this.cbViewMode.TabIndex = 2;
            this.cbViewMode.SelectedIndexChanged += new System.EventHandler(this.cbViewMode_SelectedIndexChanged);
            // 
            // tvAssets
            // 
            this.tvAssets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvAssets.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvAssets.Location = new System.Drawing.Point(4, 31);
            this.tvAssets.Name = "tvAssets";
            this.tvAssets.ShowNodeToolTips = true;
            this.tvAssets.Size = new System.Drawing.Size(423, 475);
            this.tvAssets.TabIndex = 1;
            this.tvAssets.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAssets_AfterSelect);
            this.tvAssets.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvAssets_MouseMove);
            this.tvAssets.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvAssets_MouseUp);
            // 
            // tcDefinitions
            // 
            this.tcDefinitions.Controls.Add(this.tpBodyType);
            this.tcDefinitions.Controls.Add(this.tpSpecies);
            this.tcDefinitions.Controls.Add(this.tpAccessory);
            this.tcDefinitions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcDefinitions.Location = new System.Drawing.Point(0, 0);
            this.tcDefinitions.Name = "tcDefinitions";
            this.tcDefinitions.SelectedIndex = 0;
            this.tcDefinitions.Size = new System.Drawing.Size(892, 511);
            this.tcDefinitions.TabIndex = 3;
            // 
            // tpBodyType
            // 
            this.tpBodyType.Controls.Add(this.pgBodyType);
            this.tpBodyType.Location = new System.Drawing.Point(4, 22);
            this.tpBodyType.Name = "tpBodyType";
            this.tpBodyType.Padding = new System.Windows.Forms.Padding(3);
            this.tpBodyType.Size = new System.Drawing.Size(884, 485);
            this.tpBodyType.TabIndex = 0;
            this.tpBodyType.Text = "Body Type";
            this.tpBodyType.UseVisualStyleBackColor = true;
            // 
            // pgBodyType
            // 
            this.pgBodyType.CategoryForeColor = System.Drawing.Color.Black;
            this.pgBodyType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgBodyType.Location = new System.Drawing.Point(3, 3);
            this.pgBodyType.Name = "pgBodyType";
            this.pgBodyType.Size = new System.Drawing.Size(878, 479);
            this.pgBodyType.TabIndex = 0;
            this.pgBodyType.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgBodyType_PropertyValueChanged);
            // 
            // tpSpecies
            // 
            this.tpSpecies.Controls.Add(this.pgSpecies);
            this.tpSpecies.Location = new System.Drawing.Point(4, 22);
            this.tpSpecies.Name = "tpSpecies";
            this.tpSpecies.Padding = new System.Windows.Forms.Padding(3);
            this.tpSpecies.Size = new System.Drawing.Size(884, 509);
            this.tpSpecies.TabIndex = 1;
            this.tpSpecies.Text = "Species";
            this.tpSpecies.UseVisualStyleBackColor = true;
            // 
            // pgSpecies
            // 
            this.pgSpecies.CategoryForeColor = System.Drawing.Color.Black;
            this.pgSpecies.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgSpecies.Location = new System.Drawing.Point(3, 3);
            this.pgSpecies.Name = "pgSpecies";
            this.pgSpecies.Size = new System.Drawing.Size(878, 503);
            this.pgSpecies.TabIndex = 0;
            this.pgSpecies.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgSpecies_PropertyValueChanged);
            // 
            // tpAccessory
            // 
            this.tpAccessory.Controls.Add(this.pgAccessory);
            this.tpAccessory.Location = new System.Drawing.Point(4, 22);
            this.tpAccessory.Name = "tpAccessory";
            this.tpAccessory.Padding = new System.Windows.Forms.Padding(3);
            this.tpAccessory.Size = new System.Drawing.Size(884, 509);
            this.tpAccessory.TabIndex = 2;
            this.tpAccessory.Text = "Accessory";
            this.tpAccessory.UseVisualStyleBackColor = true;
            // 
            // pgAccessory
            // 
            this.pgAccessory.CategoryForeColor = System.Drawing.Color.Black;
            this.pgAccessory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgAccessory.Location = new System.Drawing.Point(3, 3);
            this.pgAccessory.Name = "pgAccessory";
            this.pgAccessory.Size = new System.Drawing.Size(878, 503);
            this.pgAccessory.TabIndex = 0;
            this.pgAccessory.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgAccessory_PropertyValueChanged);
            // 
            // aiMenu
            // 
            this.aiMenu.AssetCode = "";
            this.aiMenu.Name = "aiMenu";
            this.aiMenu.Size = new System.Drawing.Size(124, 129);
            this.aiMenu.CloneClicked += new System.EventHandler(this.aiMenu_CloneClicked);
            this.aiMenu.RemoveClicked += new System.EventHandler(this.aiMenu_RemoveClicked);
            this.aiMenu.SaveClicked += new System.EventHandler(this.aiMenu_SaveClicked);
            this.aiMenu.SaveAsClicked += new System.EventHandler(this.aiMenu_SaveAsClicked);
            this.aiMenu.ViewFileClicked += new System.EventHandler(this.aiMenu_ViewFileClicked);
            this.aiMenu.ViewFileDirectoryClicked += new System.EventHandler(this.aiMenu_ViewFileDirectoryClicked);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Controls.Add(this.tcDefinitions);
            this.splitContainer1.Size = new System.Drawing.Size(1334, 515);
            this.splitContainer1.SplitterDistance = 434;
            this.splitContainer1.TabIndex = 3;
            // 
            // CharacterAssetsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "CharacterAssetsControl";
            this.Size = new System.Drawing.Size(1334, 561);
            this.Controls.SetChildIndex(this.statusStrip1, 0);
            this.Controls.SetChildIndex(this.splitContainer1, 0);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tcDefinitions.ResumeLayout(false);
            this.tpBodyType.ResumeLayout(false);
            this.tpSpecies.ResumeLayout(false);
            this.tpAccessory.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
        /// <summary>
        /// Stays null here, because no shown code assigns a container to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Status text shown for the asset under the mouse pointer.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel tsStatusMessage;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Its SelectedIndex is the view mode, read through GetViewMode.
        /// </summary>
        private System.Windows.Forms.ComboBox cbViewMode;
        /// <summary>
        /// Holds one node per asset in the flat modes and possibly several per asset in body type
        /// mode; the grids and repaints work from its SelectedNode.
        /// </summary>
        private AssetTreeView tvAssets;
        private System.Windows.Forms.TabControl tcDefinitions;
        private System.Windows.Forms.TabPage tpBodyType;
        private System.Windows.Forms.TabPage tpSpecies;
        private System.Windows.Forms.TabPage tpAccessory;
        /// <summary>
        /// Edits the selected body type's Definition; its Tag holds the asset being edited.
        /// </summary>
        private Bindings.Design.PropertyGridWithRichTextBox pgBodyType;
        private Bindings.Design.PropertyGridWithRichTextBox pgSpecies;
        private Bindings.Design.PropertyGridWithRichTextBox pgAccessory;
        /// <summary>
        /// Context menu shown on right click; it holds only an asset code, which each click handler
        /// resolves again.
        /// </summary>
        private AssetItemContextMenu aiMenu;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}
