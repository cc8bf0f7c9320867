/*
 * Base user control for an asset editor. It hosts the designer-built menu, routes each menu click
 * to an overridable hook, and gives derived controls shared helpers for creating, cloning, saving,
 * reloading and opening assets. Asset work goes through the AssetControlData passed to the
 * constructor, whose Assets dictionary (keyed by code) is read by selection, search, closing and
 * save-all. When a creation helper succeeds, it calls RefreshAssetView and then the virtual
 * SelectAsset(Asset); both are empty here. Import entries must be added through AddImportHandler
 * before the handle is created, because an Import menu that is still empty at that point is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;

namespace Dornenor.AssetManager
{
    // ReSharper disable InconsistentNaming
    public partial class AssetFormControl : UserControl
    {
        /// <summary>
        /// Assigned only by the two-argument constructor, so a control built with the parameterless
        /// constructor alone has it null and every helper that reads it would throw.
        /// </summary>
        protected readonly AssetControlData AssetData;
        /// <summary>
        /// Keeps the search popup owned by whatever form now hosts this control, so it follows the
        /// control when it is popped out or back in. The cast requires the new parent to be a Form;
        /// any other container type would throw InvalidCastException here.
        /// </summary>
        private void AssetFormControl_ParentChanged(object sender, EventArgs e)
        {
            // Nothing to do before the search control exists or while the control is detached
            // (Parent becomes null on removal).
            if(SearchControl == null || Parent == null)
                return;

            SearchControl.OwnerForm = (Form)Parent;
        }

        /// <summary>
        /// Raised after the Window menu's pop-out and pop-in items have already swapped their
        /// enabled state. The control passes itself so one handler can serve several asset
        /// controls.
        /// </summary>
        public event PopClickEventHandler PopoutClicked;
        public event PopClickEventHandler PopinClicked;
        public delegate void PopClickEventHandler(AssetFormControl sender);

        /// <summary>
        /// Popup list used by OpenSearchBar; ParentChanged keeps its OwnerForm in step with the
        /// hosting form.
        /// </summary>
        protected SearchMenuForm SearchControl;

        protected AssetFormControl()
        {
            InitializeComponent();

            // Runs once the window handle exists, after all constructors and derived-class setup
            // have had a chance to call AddImportHandler.
            HandleCreated += delegate
            {
                Dock = DockStyle.Fill;

                // An Import item with no entries would be a dead menu, so it is removed and the
                // field nulled; the null field is what makes later AddImportHandler calls throw.
                if (miAssetImport == null || !miAssetImport.DropDownItems.Empty()) return;
                assetToolStripMenuItem.DropDownItems.Remove(miAssetImport);
                miAssetImport = null;
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs and the menu fields
        /// exist before the owner and data are attached. The data object is pointed back at this
        /// control before it is stored.
        /// </summary>
        protected AssetFormControl(AssetForm owner, AssetControlData assetData)
            : this()
        {
            Owner = owner;
            assetData.OwnerControl = this;
            AssetData = assetData;
        }

        /// <summary>
        /// Adds one entry under Asset &gt; Import with no image. This is only valid while
        /// miAssetImport is non-null: once the handle-created step has removed an empty Import
        /// menu, every call throws. If the menu already had entries at that point, it stays and
        /// later calls still succeed.
        /// </summary>
        protected void AddImportHandler(string text, EventHandler handler)
        {
            if (miAssetImport == null)
                throw new Exception("Cannot add import handler after window handle has been created.");
            miAssetImport.DropDownItems.Add(text, null, handler);
        }

        public AssetForm Owner { get; set; }
        /// <summary>
        /// Set only by this class or derived classes; nothing in this base assigns it.
        /// </summary>
        public AssetForm.AssetWindowType WindowType { get; protected set; }

        #region Asset Selection

        /// <summary>
        /// Adapter for search-popup results: only the item's Code is used, and the lookup goes
        /// through the string overload.
        /// </summary>
        protected void SelectAsset(SearchMenuForm.ListItem item)
        {
            SelectAsset(item.Code);
        }

        /// <summary>
        /// Looks the code up in AssetData.Assets. An unknown code shows a warning and selects
        /// nothing. A known code is passed to the virtual overload, which does nothing unless a
        /// derived control overrides it.
        /// </summary>
        public void SelectAsset(string code)
        {
            Asset asset;
            if (!AssetData.Assets.TryGetValue(code, out asset))
            {
                MessageBox.Show(this, @"No asset exists with the code: " + code, @"Search Assets Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SelectAsset(asset);
        }

        protected virtual void SelectAsset(Asset asset)
        {

        }

        #endregion

        #region Assets Events

        /// <summary>
        /// Shows the search popup at the control's top-right corner, listing every asset code. For
        /// example, Width 602 with a 200-wide popup places it at (402, 0). Nothing is shown when
        /// Owner is null.
        /// </summary>
        public void OpenSearchBar()
        {
            if (Owner != null)
                SearchControl.Show(Owner, new Point(Width - SearchControl.Width, 0), AssetData.Assets.Keys);
        }

        #endregion

        #region Necessary Context Events

        protected void SimpleFailMessage(string message)
        {
            MessageBox.Show(this, message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Uses the clipboard-capable box so long detail text, such as exception traces, can be
        /// copied.
        /// </summary>
        protected void ComplexFailMessage(string message, string complexMessage)
        {
            ClipboardMessageBox.Show(this, message, complexMessage, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Asset Loader Events

        /// <summary>
        /// A close that is already cancelled is left alone. The prompt appears once, at the first
        /// unsaved asset. Yes saves every unsaved asset, No closes without saving, and Cancel or
        /// any other result cancels the close. A save that fails also cancels it.
        /// </summary>
        public void AssetControlClosing(object sender, FormClosingEventArgs e)
        {
            if (e.Cancel)
                return;

            var bSaveCheck = false;
            // Used to word the prompt, e.g. a type name of Item gives "Some Items have not yet
            // been saved".
            var assetTypeName = AssetData.GetAssetTypeName();

            foreach (var pair in AssetData.Assets)
            {
                var code = pair.Key;
                var asset = pair.Value;
                if (!asset.RequiresSaving)
                    continue;

                try
                {
                    // bSaveCheck makes the prompt a one-time gate. Assets that do not need saving
                    // are skipped before reaching it, so nothing is asked when all assets are
                    // saved.
                    if (!bSaveCheck)
                    {
                        const string msgText = "Some {0}s have not yet been saved. Would you like to save them now?";
                        bSaveCheck = true; 
                        var result = MessageBox.Show(this, string.Format(msgText, assetTypeName), @"Save " + assetTypeName + @"s", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                        switch (result)
                        {
                            case DialogResult.Yes:
                                break;
                            case DialogResult.No:
                                // Returning here leaves e.Cancel false, so the close proceeds and
                                // the remaining unsaved assets are not saved.
                                return;
                            default:
                                e.Cancel = true;
                                return;
                        }
                    }

                    // A failed save is reported per asset and the loop goes on with the rest; the
                    // window stays open.
                    if (!SaveAsset(asset))
                    {
                        SimpleFailMessage("Asset has an error and cannot be saved: " + code + @" - " +
                            asset.StatusMessage);
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    // Only the message text is shown here, unlike SaveAsset, which reports the
                    // full exception including its stack trace.
                    ComplexFailMessage("An error occured while saving an asset:", ex.Message);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Offers to save unsaved assets, then always reloads through AssetData, except when the
        /// user cancels. With reloadForced, the prompt only offers Yes and No, and any answer other
        /// than Yes discards unsaved changes. Otherwise No skips saving and Cancel returns false
        /// without reloading. The return value is ReloadAssets' result.
        /// </summary>
        protected bool SaveAndReloadAssets(bool reloadForced = false)
        {
            var bSaveCheck = false;
            var assetTypeName = AssetData.GetAssetTypeName();

            var errors = new List<object[]>();
            foreach (var pair in AssetData.Assets)
            {
                var code = pair.Key;
                var asset = pair.Value;
                if (!asset.RequiresSaving)
                    continue;

                try
                {
                    if (!bSaveCheck)
                    {
                        bSaveCheck = true;
                        var saveAssets = true;
                        const string msgText = "Some {0}s have not yet been saved. Would you like to save them now?";
                        const string reloadText = "Content system has been reloaded but some {0}s have not yet been saved. Would you like to save them (if no, unsaved changes will be lost)?";
                        var result = MessageBox.Show(this,
                            string.Format(reloadForced ? reloadText : msgText, assetTypeName), @"Save " + assetTypeName + "s",
                            reloadForced ? MessageBoxButtons.YesNo : MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (reloadForced)
                        {
                            if (result != DialogResult.Yes) saveAssets = false;
                        }
                        else
                        {
                            switch (result)
                            {
                                case DialogResult.Yes:
                                    break;
                                case DialogResult.No:
                                    saveAssets = false;
                                    break;
                                default:
                                    return false;
                            }
                        }

                        // Leaving the loop at the first prompt skips every save, so the reload
                        // drops all unsaved changes.
                        if (!saveAssets)
                            break;
                    }

                    // Save failures do not stop the loop. Each is collected as a code and message
                    // pair and shown together in one dialog before the reload. An exception inside
                    // SaveAsset is also shown by SaveAsset itself before it returns false.
                    if (!SaveAsset(asset))
                        errors.Add(new object[] { code, @"Error - " + asset.StatusMessage });
                }
                catch (Exception ex)
                {
                    errors.Add(new object[] { code, ex.Message });
                }
            }

            if (errors.Count > 0)
                DialogMethods.DisplayErrors(this, errors, @"Save " + assetTypeName + @" Error", @"Errors while saving assets:");

            return AssetData.ReloadAssets();
        }

        protected virtual void RefreshAssetView()
        {
        }

        #endregion

        #region Asset Constructors

        /// <summary>
        /// The parameterless creation helpers use AddAssetDialog. The generic overloads let a
        /// derived control supply its own CreateAssetDialog subclass.
        /// </summary>
        protected void CreateNewAsset()
        {
            CreateNewAsset<AddAssetDialog>();
        }

        protected void CreateNewAsset<TDialog>() where TDialog : CreateAssetDialog
        {
            Asset newAsset;
            if (!AssetData.CreateNewAsset<TDialog>(out newAsset))
                return;

            // The view is refreshed before selecting, so the new asset is already listed when the
            // selection is applied.
            RefreshAssetView();
            SelectAsset(newAsset);
        }

        protected void CreateAssetsFromExisting()
        {
            List<Asset> newAssets;
            if (!AssetData.CreateAssetsFromExisting(out newAssets))
                return;

            // A confirmed call can still yield no assets. In that case neither the refresh nor the
            // selection happens.
            if(!(newAssets.Count > 0))
                return;

            RefreshAssetView();
            SelectAsset(newAssets.Last());
        }

        protected void CreateAssetFromTemplate()
        {
            CreateAssetFromTemplate<AddAssetDialog>();
        }

        protected void CreateAssetFromTemplate<TDialog>() where TDialog : CreateAssetDialog
        {
            Asset newAsset;
            if (!AssetData.CreateAssetFromTemplate<TDialog>(out newAsset))
                return;

            RefreshAssetView();
            SelectAsset(newAsset);
        }

        protected void BatchCreateNewAssets(Asset referenceAsset, bool clone = false)
        {
            BatchCreateNewAssets<AddAssetDialog>(referenceAsset, clone);
        }

        protected void BatchCreateNewAssets<TDialog>(Asset referenceAsset, bool clone = false) where TDialog : CreateAssetDialog
        {
            IEnumerable<Asset> newAssets;
            if (!AssetData.BatchCreateNewAssets<TDialog>(referenceAsset, clone, out newAssets))
                return;

            // Reuses the sequence if it is already a List, and otherwise materializes it once, so
            // the Count check and Last() do not enumerate twice.
            var addedAssets = newAssets as List<Asset> ?? newAssets.ToList();
            if(!(addedAssets.Count > 0))
                return;

            RefreshAssetView();
            SelectAsset(addedAssets.Last());
        }

        protected void CloneAssets(IEnumerable<Asset> assets)
        {
            CloneAssets<AddAssetDialog>(assets);
        }

        /// <summary>
        /// Clones each asset in turn through its own dialog. A clone that is declined or fails is
        /// skipped and the rest continue. Only the last successful clone is selected, and the view
        /// refreshes once at the end.
        /// </summary>
        protected void CloneAssets<TDialog>(IEnumerable<Asset> assets) where TDialog : CreateAssetDialog
        {
            var newAssets = new List<Asset>();
            
            foreach (var asset in assets)
            {
                Asset newAsset;
                if(CloneAsset<TDialog>(asset, out newAsset))
                    newAssets.Add(newAsset);
            }

            if (!(newAssets.Count > 0))
                return;

            RefreshAssetView();
            SelectAsset(newAssets.Last());
        }

        private bool CloneAsset<TDialog>(Asset asset, out Asset newAsset) where TDialog : CreateAssetDialog
        {
            return AssetData.CloneAsset<TDialog>(asset, out newAsset);
        }

        #endregion

        #region Asset Implementations

        /// <summary>
        /// Returns false for an asset that needs no saving as well as for a failed save, so callers
        /// cannot treat false as an error on its own. An exception is reported with its full text,
        /// including the stack trace, and also yields false.
        /// </summary>
        protected bool SaveAsset(Asset asset)
        {
            if (!asset.RequiresSaving)
                return false;

            try
            {
                return AssetData.SaveAsset(asset);
            }
            catch (Exception ex)
            {
                ComplexFailMessage("An error occured while saving an asset:", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Unlike SaveAsset, this does not check RequiresSaving, so it always attempts the save.
        /// </summary>
        protected bool SaveAssetAs(Asset asset)
        {
            try
            {
                return AssetData.SaveAssetAs(asset);
            }
            catch (Exception ex)
            {
                ComplexFailMessage("An error occured while saving an asset as:", ex.ToString());
            }

            return false;
        }

        protected void OpenAssetSource(Asset asset)
        {
            // Stops early with a hint when no editor is configured in the preferences.
            if (string.IsNullOrEmpty(Preferences.EditorPath))
            {
                MessageBox.Show(this, @"Select a text editor you would like to use from your preferences.", @"View Asset Source Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                if (asset.RequiresSaving)
                {
                    const string msgText = "Asset {0} is different to its source (or the source has been deleted/renamed). Would you like to save the asset first?";
                    var confirm = MessageBox.Show(this, string.Format(msgText, asset.Code), @"View Asset Source",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);
                    if (confirm == DialogResult.Cancel)
                        return;

                    // A missing source file goes through SaveAssetAs, and an existing one through
                    // SaveAsset. Neither result is checked, so the editor is launched either way.
                    // Answering No opens the source without saving.
                    if (confirm == DialogResult.Yes)
                    {
                        if (!PathFacade.FileExists(asset.Source))
                            AssetData.SaveAssetAs(asset);
                        else
                            AssetData.SaveAsset(asset);
                    }
                }

                // $(fpath) in the editor arguments is replaced by the quoted source path, e.g. "-n
                // $(fpath)" with Source "a.xml" gives "-n \"a.xml\"". Empty arguments pass just the
                // path.
                var source = "\"" + asset.Source + "\"";
                var args = string.IsNullOrEmpty(Preferences.EditorArgs) ? source : Preferences.EditorArgs.Replace("$(fpath)", source);
                // A configured editor path that no longer exists on disk falls back to
                // notepad.exe, which receives only the quoted path and not the configured
                // arguments.
                if (string.IsNullOrEmpty(Preferences.EditorPath) || !PathFacade.FileExists(Preferences.EditorPath))
                    Process.Start(@"notepad.exe", source);
                else
                    Process.Start(Preferences.EditorPath, args);
            }
            catch (Exception ex)
            {
                // A launch failure caused by a missing editor path gets a specific message; any
                // other failure shows the exception message.
                if (!PathFacade.FileExists(Preferences.EditorPath))
                {
                    MessageBox.Show(this, @"Editor Path does not exist: " + Preferences.EditorPath,
                        @"View Asset Source Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                ComplexFailMessage("An error occured while starting an asset's source file:", ex.Message);
            }
        }

        /// <summary>
        /// Opens the folder holding the asset's source by handing the directory path to
        /// Process.Start. It does nothing when the directory does not exist on disk.
        /// </summary>
        protected void OpenSourceDirectory(Asset asset)
        {
            var assetDirectory = PathFacade.GetDirectoryName(asset.Source);

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (assetDirectory == null)
                return;

            try
            {
                if (!PathFacade.DirectoryExists(assetDirectory))
                    return;

                Process.Start(assetDirectory);
            }
            catch (Exception ex)
            {
                ComplexFailMessage("An error occured while opening an asset's source directory:", ex.Message);
            }
        }

        protected void CreateTemplateAsset(Asset asset)
        {
            AssetData.CreateAssetTemplate(asset);
        }

        #endregion

        #region Menu Items

        /// <summary>
        /// Each private designer handler forwards to a protected virtual hook that is empty here,
        /// so a menu item does nothing until a derived control overrides its hook.
        /// </summary>
        private void miAssetReload_Click(object sender, EventArgs e)
        {
            MiAssetReloadClick();
        }

        protected virtual void MiAssetReloadClick()
        {
        }

        private void miAssetValidateAssets_Click(object sender, EventArgs e)
        {
            MiAssetValidateAssetsClick();
        }

        protected virtual void MiAssetValidateAssetsClick()
        {
        }

        private void miAddNew_Click(object sender, EventArgs e)
        {
            MiAddNew();
        }

        protected virtual void MiAddNew()
        {
        }

        private void miAddClone_Click(object sender, EventArgs e)
        {
            MiAddClone();
        }

        protected virtual void MiAddClone()
        {
        }

        private void miAddExisting_Click(object sender, EventArgs e)
        {
            MiAddExisting();
        }

        protected virtual void MiAddExisting()
        {
        }

        private void miAddFromTemplate_Click(object sender, EventArgs e)
        {
            MiAddFromTemplate();
        }

        protected virtual void MiAddFromTemplate()
        {
        }

        private void miBatchNewDefault_Click(object sender, EventArgs e)
        {
            MiBatchNewDefault();
        }

        protected virtual void MiBatchNewDefault()
        {
        }

        private void miBatchClone_Click(object sender, EventArgs e)
        {
            MiBatchClone();
        }

        protected virtual void MiBatchClone()
        {
        }

        private void miAssetRemove_Click(object sender, EventArgs e)
        {
            MiAssetRemove();
        }

        protected virtual void MiAssetRemove()
        {
        }

        private void miSaveAsset_Click(object sender, EventArgs e)
        {
            MiSaveAsset();
        }

        protected virtual void MiSaveAsset()
        {
        }

        private void miSaveAssetAs_Click(object sender, EventArgs e)
        {
            MiSaveAssetAs();
        }

        protected virtual void MiSaveAssetAs()
        {
        }

        private void miSaveAllAssets_Click(object sender, EventArgs e)
        {
            MiSaveAllAssets();
        }

        protected virtual void MiSaveAllAssets()
        {
        }

        private void miAssetCreateTemplate_Click(object sender, EventArgs e)
        {
            MiAssetCreateTemplate();
        }

        protected virtual void MiAssetCreateTemplate()
        {
        }

        private void miAssetClose_Click(object sender, EventArgs e)
        {
            MiAssetClose();
        }

        protected virtual void MiAssetClose()
        {
        }

        private void miSourceFile_Click(object sender, EventArgs e)
        {
            MiSourceFile();
        }

        protected virtual void MiSourceFile()
        {
        }

        private void miSourceDirectory_Click(object sender, EventArgs e)
        {
            MiSourceDirectory();
        }

        protected virtual void MiSourceDirectory()
        {
        }

        private void miViewSearch_Click(object sender, EventArgs e)
        {
            MiViewSearch();
        }

        protected virtual void MiViewSearch()
        {
        }

        private void miWindowPopout_Click(object sender, EventArgs e)
        {
            // The two items are kept mutually exclusive: pop-in starts disabled in the designer,
            // and each click re-enables the other item before the event is raised.
            miWindowPopout.Enabled = false;
            miWindowPopin.Enabled = true;

            // The null check covers the case where no handler is subscribed.
            if (PopoutClicked != null)
                PopoutClicked(this);
        }

        private void miWindowPopin_Click(object sender, EventArgs e)
        {
            // This reverses the pop-out state so the control can be popped out again.
            miWindowPopout.Enabled = true;
            miWindowPopin.Enabled = false;

            if (PopinClicked != null)
                PopinClicked(this);
        }
        #endregion
    }
    // ReSharper restore InconsistentNaming
}
