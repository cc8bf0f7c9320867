using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;

namespace Dornenor.AssetManager
{
    // ReSharper disable InconsistentNaming
    partial class AssetFormControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer Generated Code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.assetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetReload = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetValidateAssets = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miAssetAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddClone = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddExisting = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddFromTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.batchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miBatchNewDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.miBatchClone = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetExport = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveAsset = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveAssetAs = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveAllAssets = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetCreateTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miAssetClose = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewMode = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewSim = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewSource = new System.Windows.Forms.ToolStripMenuItem();
            this.miSourceFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miSourceDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.windowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miWindowPopout = new System.Windows.Forms.ToolStripMenuItem();
            this.miWindowPopin = new System.Windows.Forms.ToolStripMenuItem();
            this.miAssetImport = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.assetToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.windowToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(602, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // assetToolStripMenuItem
            // 
            this.assetToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAssetReload,
            this.miAssetValidateAssets,
            this.toolStripSeparator2,
            this.miAssetAdd,
            this.miAssetRemove,
            this.miAssetExport,
            this.miAssetImport,
            this.miAssetCreateTemplate,
            this.toolStripSeparator1,
            this.miAssetClose});
            this.assetToolStripMenuItem.Name = "assetToolStripMenuItem";
            this.assetToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.assetToolStripMenuItem.Text = "Asset";
            // 
            // miAssetReload
            // 
            this.miAssetReload.Name = "miAssetReload";
            this.miAssetReload.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.miAssetReload.Size = new System.Drawing.Size(187, 22);
            this.miAssetReload.Text = "Reload Assets";
            this.miAssetReload.Click += new System.EventHandler(this.miAssetReload_Click);
            // 
            // miAssetValidateAssets
            // 
            this.miAssetValidateAssets.Name = "miAssetValidateAssets";
            this.miAssetValidateAssets.Size = new System.Drawing.Size(187, 22);
            this.miAssetValidateAssets.Text = "Validate Assets";
            this.miAssetValidateAssets.Click += new System.EventHandler(this.miAssetValidateAssets_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(184, 6);
            // 
            // miAssetAdd
            // 
            this.miAssetAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAddNew,
            this.miAddClone,
            this.miAddExisting,
            this.miAddFromTemplate,
            this.batchToolStripMenuItem});
            this.miAssetAdd.Name = "miAssetAdd";
            this.miAssetAdd.Size = new System.Drawing.Size(187, 22);
            this.miAssetAdd.Text = "Add";
            // 
            // miAddNew
            // 
            this.miAddNew.Name = "miAddNew";
            this.miAddNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.miAddNew.Size = new System.Drawing.Size(187, 22);
            this.miAddNew.Text = "New Asset...";
            this.miAddNew.Click += new System.EventHandler(this.miAddNew_Click);
            // 
            // miAddClone
            // 
            this.miAddClone.Name = "miAddClone";
            this.miAddClone.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.miAddClone.Size = new System.Drawing.Size(187, 22);
            this.miAddClone.Text = "Clone Asset...";
            this.miAddClone.Click += new System.EventHandler(this.miAddClone_Click);
            // 
            // miAddExisting
            // 
            this.miAddExisting.Name = "miAddExisting";
            this.miAddExisting.Size = new System.Drawing.Size(187, 22);
            this.miAddExisting.Text = "Existing Asset...";
            this.miAddExisting.Click += new System.EventHandler(this.miAddExisting_Click);
            // 
            // miAddFromTemplate
            // 
            this.miAddFromTemplate.Name = "miAddFromTemplate";
            this.miAddFromTemplate.Size = new System.Drawing.Size(187, 22);
            this.miAddFromTemplate.Text = "From Template...";
            this.miAddFromTemplate.Click += new System.EventHandler(this.miAddFromTemplate_Click);
            // 
            // batchToolStripMenuItem
            // 
            this.batchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miBatchNewDefault,
            this.miBatchClone});
            this.batchToolStripMenuItem.Name = "batchToolStripMenuItem";
            this.batchToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.batchToolStripMenuItem.Text = "Batch";
            // 
            // miBatchNewDefault
            // 
            this.miBatchNewDefault.Name = "miBatchNewDefault";
            this.miBatchNewDefault.Size = new System.Drawing.Size(148, 22);
            this.miBatchNewDefault.Text = "New Default...";
            this.miBatchNewDefault.Click += new System.EventHandler(this.miBatchNewDefault_Click);
            // 
            // miBatchClone
            // 
            this.miBatchClone.Name = "miBatchClone";
            this.miBatchClone.Size = new System.Drawing.Size(148, 22);
            this.miBatchClone.Text = "Clone...";
            this.miBatchClone.Click += new System.EventHandler(this.miBatchClone_Click);
            // 
            // miAssetRemove
            // 
            this.miAssetRemove.Name = "miAssetRemove";
            this.miAssetRemove.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete)));
            this.miAssetRemove.Size = new System.Drawing.Size(187, 22);
            this.miAssetRemove.Text = "Remove";
            this.miAssetRemove.Click += new System.EventHandler(this.miAssetRemove_Click);
            // 
            // miAssetExport
            // 
            this.miAssetExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSaveAsset,
            this.miSaveAssetAs,
            this.miSaveAllAssets});
            this.miAssetExport.Name = "miAssetExport";
            this.miAssetExport.Size = new System.Drawing.Size(187, 22);
            this.miAssetExport.Text = "Save";
            // 
            // miSaveAsset
            // 
            this.miSaveAsset.Name = "miSaveAsset";
            this.miSaveAsset.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.miSaveAsset.Size = new System.Drawing.Size(196, 22);
            this.miSaveAsset.Text = "Asset";
            this.miSaveAsset.Click += new System.EventHandler(this.miSaveAsset_Click);
            // 
            // miSaveAssetAs
            // 
            this.miSaveAssetAs.Name = "miSaveAssetAs";
            this.miSaveAssetAs.Size = new System.Drawing.Size(196, 22);
            this.miSaveAssetAs.Text = "Asset As...";
            this.miSaveAssetAs.Click += new System.EventHandler(this.miSaveAssetAs_Click);
            // 
            // miSaveAllAssets
            // 
            this.miSaveAllAssets.Name = "miSaveAllAssets";
            this.miSaveAllAssets.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.miSaveAllAssets.Size = new System.Drawing.Size(196, 22);
            this.miSaveAllAssets.Text = "All Assets";
            this.miSaveAllAssets.Click += new System.EventHandler(this.miSaveAllAssets_Click);
            // 
            // miAssetCreateTemplate
            // 
            this.miAssetCreateTemplate.Name = "miAssetCreateTemplate";
            this.miAssetCreateTemplate.Size = new System.Drawing.Size(187, 22);
            this.miAssetCreateTemplate.Text = "Create Template...";
            this.miAssetCreateTemplate.Click += new System.EventHandler(this.miAssetCreateTemplate_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(184, 6);
            // 
            // miAssetClose
            // 
            this.miAssetClose.Name = "miAssetClose";
            this.miAssetClose.Size = new System.Drawing.Size(187, 22);
            this.miAssetClose.Text = "Close";
            this.miAssetClose.Click += new System.EventHandler(this.miAssetClose_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewMode,
            this.miViewSource,
            this.miViewSearch});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // miViewMode
            // 
            this.miViewMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewEdit,
            this.miViewSim});
            this.miViewMode.Enabled = false;
            this.miViewMode.Name = "miViewMode";
            this.miViewMode.Size = new System.Drawing.Size(158, 22);
            this.miViewMode.Text = "Mode";
            // 
            // miViewEdit
            // 
            this.miViewEdit.Name = "miViewEdit";
            this.miViewEdit.Size = new System.Drawing.Size(131, 22);
            this.miViewEdit.Text = "Edit";
            // 
            // miViewSim
            // 
            this.miViewSim.Name = "miViewSim";
            this.miViewSim.Size = new System.Drawing.Size(131, 22);
            this.miViewSim.Text = "Simulation";
            // 
            // miViewSource
            // 
            this.miViewSource.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSourceFile,
            this.miSourceDirectory});
            this.miViewSource.Name = "miViewSource";
            this.miViewSource.Size = new System.Drawing.Size(158, 22);
            this.miViewSource.Text = "Source";
            // 
            // miSourceFile
            // 
            this.miSourceFile.Name = "miSourceFile";
            this.miSourceFile.Size = new System.Drawing.Size(156, 22);
            this.miSourceFile.Text = "File";
            this.miSourceFile.Click += new System.EventHandler(this.miSourceFile_Click);
            // 
            // miSourceDirectory
            // 
            this.miSourceDirectory.Name = "miSourceDirectory";
            this.miSourceDirectory.Size = new System.Drawing.Size(156, 22);
            this.miSourceDirectory.Text = "File in Directory";
            this.miSourceDirectory.Click += new System.EventHandler(this.miSourceDirectory_Click);
            // 
            // miViewSearch
            // 
            this.miViewSearch.Name = "miViewSearch";
            this.miViewSearch.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.miViewSearch.Size = new System.Drawing.Size(158, 22);
            this.miViewSearch.Text = "Search...";
            this.miViewSearch.Click += new System.EventHandler(this.miViewSearch_Click);
            // 
            // windowToolStripMenuItem
            // 
            this.windowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miWindowPopout,
            this.miWindowPopin});
            this.windowToolStripMenuItem.Name = "windowToolStripMenuItem";
            this.windowToolStripMenuItem.Size = new System.Drawing.Size(63, 20);
            this.windowToolStripMenuItem.Text = "Window";
            // 
            // miWindowPopout
            // 
            this.miWindowPopout.Name = "miWindowPopout";
            this.miWindowPopout.Size = new System.Drawing.Size(118, 22);
            this.miWindowPopout.Text = "Pop-out";
            this.miWindowPopout.Click += new System.EventHandler(this.miWindowPopout_Click);
            // 
            // miWindowPopin
            // 
            this.miWindowPopin.Enabled = false;
            this.miWindowPopin.Name = "miWindowPopin";
            this.miWindowPopin.Size = new System.Drawing.Size(118, 22);
            this.miWindowPopin.Text = "Pop-in";
            this.miWindowPopin.Click += new System.EventHandler(this.miWindowPopin_Click);
            // 
            // miAssetImport
            // 
            this.miAssetImport.Name = "miAssetImport";
            this.miAssetImport.Size = new System.Drawing.Size(187, 22);
            this.miAssetImport.Text = "Import";            
            // 
            // UserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.menuStrip1);
            this.Name = "AssetFormControl";
            this.Size = new System.Drawing.Size(602, 468);
            this.ParentChanged += new System.EventHandler(this.AssetFormControl_ParentChanged);            
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion              

        private MenuStrip menuStrip1;
        private ToolStripMenuItem assetToolStripMenuItem;
        private ToolStripMenuItem miAssetReload;
        private ToolStripMenuItem miAssetValidateAssets;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem miAssetAdd;
        private ToolStripMenuItem miAddNew;
        private ToolStripMenuItem miAddClone;
        private ToolStripMenuItem miAddExisting;
        private ToolStripMenuItem miAddFromTemplate;
        private ToolStripMenuItem miAssetRemove;
        private ToolStripMenuItem miAssetExport;
        private ToolStripMenuItem miSaveAsset;
        private ToolStripMenuItem miSaveAssetAs;
        private ToolStripMenuItem miSaveAllAssets;
        private ToolStripMenuItem miAssetCreateTemplate;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem miAssetClose;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem miViewMode;
        private ToolStripMenuItem miViewEdit;
        private ToolStripMenuItem miViewSim;
        private ToolStripMenuItem miViewSource;
        private ToolStripMenuItem miSourceFile;
        private ToolStripMenuItem miSourceDirectory;
        private ToolStripMenuItem miViewSearch;
        private ToolStripMenuItem windowToolStripMenuItem;
        private ToolStripMenuItem miWindowPopout;
        private ToolStripMenuItem miWindowPopin;
        private ToolStripMenuItem batchToolStripMenuItem;
        private ToolStripMenuItem miBatchNewDefault;
        private ToolStripMenuItem miBatchClone;
        private ToolStripMenuItem miAssetImport;        
    }
    // ReSharper restore InconsistentNaming
}
