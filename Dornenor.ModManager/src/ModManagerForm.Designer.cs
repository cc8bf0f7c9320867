using System;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.ModManager
{
    partial class ModManagerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModManagerForm));
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.modToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewCreateNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewAddExisting = new System.Windows.Forms.ToolStripMenuItem();
            this.miModReloadMods = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miModInstallPackages = new System.Windows.Forms.ToolStripMenuItem();
            this.miModUpdatePackage = new System.Windows.Forms.ToolStripMenuItem();
            this.updateSxlmodsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miModUninstallMods = new System.Windows.Forms.ToolStripMenuItem();
            this.miModDeletePackages = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.runContentBuilderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewPackageDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewModDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewModContents = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeAllModdedFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unsubscribeFromAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadWorkshopItemsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsMod = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmsModInstallPackages = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsUpdateSxlmodDetails = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsUpdateInstallation = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsModUninstallMods = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsModDeletePackages = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmsModViewContents = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsModOpenModDirs = new System.Windows.Forms.ToolStripMenuItem();
            this.openSxlmodDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.cmsModUploadToSteamWorkshop = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lvMods = new Dornenor.ModManager.ForceSelectListView();
            this.chInstalled = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chAuthor = new System.Windows.Forms.ColumnHeader();
            this.chDescription = new System.Windows.Forms.ColumnHeader();
            this.chCreated = new System.Windows.Forms.ColumnHeader();
            this.chUpdated = new System.Windows.Forms.ColumnHeader();
            this.chInstalledOn = new System.Windows.Forms.ColumnHeader();
            this.chCanChangeMod = new System.Windows.Forms.ColumnHeader();
            this.chPackage = new System.Windows.Forms.ColumnHeader();
            this.tcPackageContents = new System.Windows.Forms.TabControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.runContentBuilderWithValidationChecksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenu.SuspendLayout();
            this.cmsMod.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.toolsStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(689, 24);
            this.mainMenu.TabIndex = 1;
            this.mainMenu.Text = "menuStrip1";
            // 
            // modToolStripMenuItem
            // 
            this.modToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createToolStripMenuItem,
            this.miModReloadMods,
            this.toolStripSeparator1,
            this.miModInstallPackages,
            this.miModUpdatePackage,
            this.updateSxlmodsToolStripMenuItem,
            this.miModUninstallMods,
            this.miModDeletePackages,
            this.toolStripSeparator2});
            this.modToolStripMenuItem.Name = "modToolStripMenuItem";
            this.modToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.modToolStripMenuItem.Text = "Sxl Mods";
            // 
            // createToolStripMenuItem
            // 
            this.createToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewCreateNew,
            this.miNewAddExisting});
            this.createToolStripMenuItem.Name = "createToolStripMenuItem";
            this.createToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.createToolStripMenuItem.Text = "New";
            // 
            // miNewCreateNew
            // 
            this.miNewCreateNew.Name = "miNewCreateNew";
            this.miNewCreateNew.Size = new System.Drawing.Size(176, 22);
            this.miNewCreateNew.Text = "Create New Mod...";
            this.miNewCreateNew.Click += new System.EventHandler(this.miModCreateNew_Click);
            // 
            // miNewAddExisting
            // 
            this.miNewAddExisting.Name = "miNewAddExisting";
            this.miNewAddExisting.Size = new System.Drawing.Size(176, 22);
            this.miNewAddExisting.Text = "Add Existing Mod...";
            this.miNewAddExisting.Click += new System.EventHandler(this.miNewAddExisting_Click);
            // 
            // miModReloadMods
            // 
            this.miModReloadMods.Name = "miModReloadMods";
            this.miModReloadMods.Size = new System.Drawing.Size(221, 22);
            this.miModReloadMods.Text = "Reload Mod List";
            this.miModReloadMods.Click += new System.EventHandler(this.miModReloadMods_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(218, 6);
            // 
            // miModInstallPackages
            // 
            this.miModInstallPackages.Name = "miModInstallPackages";
            this.miModInstallPackages.Size = new System.Drawing.Size(221, 22);
            this.miModInstallPackages.Text = "Install/Update Mods";
            this.miModInstallPackages.Click += new System.EventHandler(this.miModInstallPackages_Click);
            // 
            // miModUpdatePackage
            // 
            this.miModUpdatePackage.Name = "miModUpdatePackage";
            this.miModUpdatePackage.Size = new System.Drawing.Size(221, 22);
            this.miModUpdatePackage.Text = "Change Mods Details";
            this.miModUpdatePackage.Click += new System.EventHandler(this.miChangeSxlmodDetails_Click);
            // 
            // updateSxlmodsToolStripMenuItem
            // 
            this.updateSxlmodsToolStripMenuItem.Name = "updateSxlmodsToolStripMenuItem";
            this.updateSxlmodsToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.updateSxlmodsToolStripMenuItem.Text = "Remake Sxlmod from install";
            this.updateSxlmodsToolStripMenuItem.Click += new System.EventHandler(this.miUpdateInstallation_Click);
            // 
            // miModUninstallMods
            // 
            this.miModUninstallMods.Name = "miModUninstallMods";
            this.miModUninstallMods.Size = new System.Drawing.Size(221, 22);
            this.miModUninstallMods.Text = "Uninstall Mods";
            this.miModUninstallMods.Click += new System.EventHandler(this.miModUninstallMods_Click);
            // 
            // miModDeletePackages
            // 
            this.miModDeletePackages.Name = "miModDeletePackages";
            this.miModDeletePackages.Size = new System.Drawing.Size(221, 22);
            this.miModDeletePackages.Text = "Delete Mods";
            this.miModDeletePackages.Click += new System.EventHandler(this.miModDeletePackages_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(218, 6);
            // 
            // runContentBuilderToolStripMenuItem
            // 
            this.runContentBuilderToolStripMenuItem.Name = "runContentBuilderToolStripMenuItem";
            this.runContentBuilderToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.runContentBuilderToolStripMenuItem.Text = "Run Content Builder";
            this.runContentBuilderToolStripMenuItem.Click += new System.EventHandler(this.runContentBuilderToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewPackageDirectory,
            this.miViewModDirectory,
            this.miViewModContents});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // miViewPackageDirectory
            // 
            this.miViewPackageDirectory.Name = "miViewPackageDirectory";
            this.miViewPackageDirectory.Size = new System.Drawing.Size(199, 22);
            this.miViewPackageDirectory.Text = "Open Sxl Mod Directory";
            this.miViewPackageDirectory.Click += new System.EventHandler(this.miViewPackageDirectory_Click);
            // 
            // miViewModDirectory
            // 
            this.miViewModDirectory.Name = "miViewModDirectory";
            this.miViewModDirectory.Size = new System.Drawing.Size(199, 22);
            this.miViewModDirectory.Text = "Open Install Directory";
            this.miViewModDirectory.Click += new System.EventHandler(this.miViewModDirectory_Click);
            // 
            // miViewModContents
            // 
            this.miViewModContents.Name = "miViewModContents";
            this.miViewModContents.Size = new System.Drawing.Size(199, 22);
            this.miViewModContents.Text = "Package Contents";
            this.miViewModContents.Click += new System.EventHandler(this.miViewModContents_Click);
            // 
            // toolsStripMenuItem
            // 
            this.toolsStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runContentBuilderToolStripMenuItem,
            this.runContentBuilderWithValidationChecksToolStripMenuItem,
            this.removeAllModdedFilesToolStripMenuItem,
            this.unsubscribeFromAllToolStripMenuItem});
            this.toolsStripMenuItem.Name = "toolsStripMenuItem";
            this.toolsStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.toolsStripMenuItem.Text = "Tools";
            // 
            // removeAllModdedFilesToolStripMenuItem
            // 
            this.removeAllModdedFilesToolStripMenuItem.Name = "removeAllModdedFilesToolStripMenuItem";
            this.removeAllModdedFilesToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.removeAllModdedFilesToolStripMenuItem.Text = "Remove All Modded Files";
            this.removeAllModdedFilesToolStripMenuItem.Click += new System.EventHandler(this.removeAllModdedFilesToolStripMenuItem_Click);
            // 
            // unsubscribeFromAllToolStripMenuItem
            // 
            this.unsubscribeFromAllToolStripMenuItem.Name = "unsubscribeFromAllToolStripMenuItem";
            this.unsubscribeFromAllToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.unsubscribeFromAllToolStripMenuItem.Text = "Unsubscribe from all workshop mods";
            this.unsubscribeFromAllToolStripMenuItem.Click += new System.EventHandler(this.unsubscribeFromAllToolStripMenuItem_Click);
            // 
            // downloadWorkshopItemsToolStripMenuItem
            // 
            this.downloadWorkshopItemsToolStripMenuItem.Name = "downloadWorkshopItemsToolStripMenuItem";
            this.downloadWorkshopItemsToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // cmsMod
            // 
            this.cmsMod.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmsModInstallPackages,
            this.cmsUpdateSxlmodDetails,
            this.cmsUpdateInstallation,
            this.cmsModUninstallMods,
            this.cmsModDeletePackages,
            this.toolStripSeparator3,
            this.cmsModViewContents,
            this.cmsModOpenModDirs,
            this.openSxlmodDirectoryToolStripMenuItem,
            this.toolStripSeparator5,
            this.cmsModUploadToSteamWorkshop});
            this.cmsMod.Name = "cmsMod";
            this.cmsMod.Size = new System.Drawing.Size(222, 214);
            // 
            // cmsModInstallPackages
            // 
            this.cmsModInstallPackages.Name = "cmsModInstallPackages";
            this.cmsModInstallPackages.Size = new System.Drawing.Size(221, 22);
            this.cmsModInstallPackages.Text = "Install/Update";
            this.cmsModInstallPackages.Click += new System.EventHandler(this.miModInstallPackages_Click);
            // 
            // cmsUpdateSxlmodDetails
            // 
            this.cmsUpdateSxlmodDetails.Name = "cmsUpdateSxlmodDetails";
            this.cmsUpdateSxlmodDetails.Size = new System.Drawing.Size(221, 22);
            this.cmsUpdateSxlmodDetails.Text = "Change Details";
            this.cmsUpdateSxlmodDetails.Click += new System.EventHandler(this.cmsUpdateSxlmodDetails_Click);
            // 
            // cmsUpdateInstallation
            // 
            this.cmsUpdateInstallation.Name = "cmsUpdateInstallation";
            this.cmsUpdateInstallation.Size = new System.Drawing.Size(221, 22);
            this.cmsUpdateInstallation.Text = "Remake Sxlmod from install";
            this.cmsUpdateInstallation.Click += new System.EventHandler(this.cmsUpdateInstallation_Click);
            // 
            // cmsModUninstallMods
            // 
            this.cmsModUninstallMods.Name = "cmsModUninstallMods";
            this.cmsModUninstallMods.Size = new System.Drawing.Size(221, 22);
            this.cmsModUninstallMods.Text = "Uninstall";
            this.cmsModUninstallMods.Click += new System.EventHandler(this.miModUninstallMods_Click);
            // 
            // cmsModDeletePackages
            // 
            this.cmsModDeletePackages.Name = "cmsModDeletePackages";
            this.cmsModDeletePackages.Size = new System.Drawing.Size(221, 22);
            this.cmsModDeletePackages.Text = "Delete";
            this.cmsModDeletePackages.Click += new System.EventHandler(this.cmsModDeletePackages_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(218, 6);
            // 
            // cmsModViewContents
            // 
            this.cmsModViewContents.Name = "cmsModViewContents";
            this.cmsModViewContents.Size = new System.Drawing.Size(221, 22);
            this.cmsModViewContents.Text = "View Contents";
            this.cmsModViewContents.Click += new System.EventHandler(this.miViewModContents_Click);
            // 
            // cmsModOpenModDirs
            // 
            this.cmsModOpenModDirs.Name = "cmsModOpenModDirs";
            this.cmsModOpenModDirs.Size = new System.Drawing.Size(221, 22);
            this.cmsModOpenModDirs.Text = "Open Install Directory";
            this.cmsModOpenModDirs.Click += new System.EventHandler(this.cmsModOpenModDirs_Click);
            // 
            // openSxlmodDirectoryToolStripMenuItem
            // 
            this.openSxlmodDirectoryToolStripMenuItem.Name = "openSxlmodDirectoryToolStripMenuItem";
            this.openSxlmodDirectoryToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.openSxlmodDirectoryToolStripMenuItem.Text = "Open Sxlmod Directory";
            this.openSxlmodDirectoryToolStripMenuItem.Click += new System.EventHandler(this.openSxlmodDirectoryToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(218, 6);
            // 
            // cmsModUploadToSteamWorkshop
            // 
            this.cmsModUploadToSteamWorkshop.Name = "cmsModUploadToSteamWorkshop";
            this.cmsModUploadToSteamWorkshop.Size = new System.Drawing.Size(221, 22);
            this.cmsModUploadToSteamWorkshop.Text = "Upload to Steam Workshop";
            this.cmsModUploadToSteamWorkshop.Click += new System.EventHandler(this.cmsModUploadToSteamWorkshop_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lvMods);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tcPackageContents);
            this.splitContainer1.Size = new System.Drawing.Size(689, 359);
            this.splitContainer1.SplitterDistance = 218;
            this.splitContainer1.TabIndex = 4;
            // 
            // lvMods
            // 
            this.lvMods.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvMods.AllowDrop = true;
            this.lvMods.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chInstalled,
            this.chName,
            this.chAuthor,
            this.chDescription,
            this.chCreated,
            this.chUpdated,
            this.chInstalledOn,
            this.chCanChangeMod,
            this.chPackage});
            this.lvMods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMods.FullRowSelect = true;
            this.lvMods.GridLines = true;
            this.lvMods.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvMods.HideSelection = false;
            this.lvMods.Location = new System.Drawing.Point(0, 0);
            this.lvMods.Name = "lvMods";
            this.lvMods.OwnerDraw = true;
            this.lvMods.ShowGroups = false;
            this.lvMods.Size = new System.Drawing.Size(685, 214);
            this.lvMods.TabIndex = 3;
            this.lvMods.UseCompatibleStateImageBehavior = false;
            this.lvMods.View = System.Windows.Forms.View.Details;
            this.lvMods.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvMods_DrawColumnHeader);
            this.lvMods.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.lvMods_DrawItem);
            this.lvMods.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvMods_DrawSubItem);
            this.lvMods.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvMods_DragDrop);
            this.lvMods.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvMods_DragEnter);
            this.lvMods.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvMods_MouseClick);
            this.lvMods.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvMods_MouseMove);
            // 
            // chInstalled
            // 
            this.chInstalled.Text = "Installed     ";
            this.chInstalled.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chInstalled.Width = 80;
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 100;
            // 
            // chAuthor
            // 
            this.chAuthor.Text = "Author";
            this.chAuthor.Width = 100;
            // 
            // chDescription
            // 
            this.chDescription.Text = "Description";
            this.chDescription.Width = 100;
            // 
            // chCreated
            // 
            this.chCreated.Text = "Created On";
            this.chCreated.Width = 100;
            // 
            // chUpdated
            // 
            this.chUpdated.Text = "Last Updated";
            this.chUpdated.Width = 100;
            // 
            // chInstalledOn
            // 
            this.chInstalledOn.Text = "Last Installed";
            this.chInstalledOn.Width = 100;
            // 
            // chCanChangeMod
            // 
            this.chCanChangeMod.Text = "Can Change Mod";
            // 
            // chPackage
            // 
            this.chPackage.Text = "Package";
            this.chPackage.Width = 200;
            // 
            // tcPackageContents
            // 
            this.tcPackageContents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcPackageContents.Location = new System.Drawing.Point(0, 0);
            this.tcPackageContents.Name = "tcPackageContents";
            this.tcPackageContents.SelectedIndex = 0;
            this.tcPackageContents.Size = new System.Drawing.Size(685, 133);
            this.tcPackageContents.TabIndex = 0;
            // 
            // runContentBuilderWithValidationChecksToolStripMenuItem
            // 
            this.runContentBuilderWithValidationChecksToolStripMenuItem.Name = "runContentBuilderWithValidationChecksToolStripMenuItem";
            this.runContentBuilderWithValidationChecksToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.runContentBuilderWithValidationChecksToolStripMenuItem.Text = "Run Content Builder with Validation Checks";
            this.runContentBuilderWithValidationChecksToolStripMenuItem.Click += new System.EventHandler(this.runContentBuilderWithValidationChecksToolStripMenuItem_Click);
            // 
            // ModManagerForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(689, 383);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.mainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenu;
            this.Name = "ModManagerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mod Manager";
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.cmsMod.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private MenuStrip mainMenu;
        private ToolStripMenuItem modToolStripMenuItem;
        private ToolStripMenuItem toolsStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem miViewPackageDirectory;
        private ToolStripMenuItem miModReloadMods;
        private ToolStripSeparator toolStripSeparator1;
        private ContextMenuStrip cmsMod;
        private ToolStripMenuItem cmsModOpenModDirs;
        private ToolStripMenuItem miViewModContents;
        private ToolStripMenuItem createToolStripMenuItem;
        private ToolStripMenuItem miNewCreateNew;
        private ToolStripMenuItem miNewAddExisting;
        private SplitContainer splitContainer1;
        private ForceSelectListView lvMods;
        private ToolStripMenuItem miViewModDirectory;
        private ToolStripMenuItem miModInstallPackages;
        private ColumnHeader chPackage;
        private ColumnHeader chInstalled;
        private ToolStripMenuItem cmsModDeletePackages;
        private ToolStripMenuItem cmsModInstallPackages;
        private ToolStripMenuItem cmsModUninstallMods;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem cmsModViewContents;
        private TabControl tcPackageContents;
        private ToolStripMenuItem miModDeletePackages;
        private ToolStripMenuItem miModUpdatePackage;
        private ColumnHeader chCreated;
        private ColumnHeader chUpdated;
        private ColumnHeader chInstalledOn;
        private ColumnHeader chName;
        private ColumnHeader chAuthor;
        private ColumnHeader chDescription;
        private ToolStripMenuItem downloadWorkshopItemsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem cmsModUploadToSteamWorkshop;
        private ToolStripMenuItem updateSxlmodsToolStripMenuItem;
        private ToolStripMenuItem cmsUpdateSxlmodDetails;
        private ToolStripMenuItem cmsUpdateInstallation;
        private ToolStripMenuItem miModUninstallMods;
        private ColumnHeader chCanChangeMod;
        private ToolTip toolTip1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem runContentBuilderToolStripMenuItem;
        private ToolStripMenuItem removeAllModdedFilesToolStripMenuItem;
        private ToolStripMenuItem openSxlmodDirectoryToolStripMenuItem;
        private ToolStripMenuItem unsubscribeFromAllToolStripMenuItem;
        private ToolStripMenuItem runContentBuilderWithValidationChecksToolStripMenuItem;
    }
}
