namespace Dornenor.AssetManager {
	partial class AssetManagerForm {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.msMain = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miFilePreferences = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.miFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.contentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miContentSystemLive = new System.Windows.Forms.ToolStripMenuItem();
			this.miContentReload = new System.Windows.Forms.ToolStripMenuItem();
			this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miWindowsSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.miWindowsSearch = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miToolsModManager = new System.Windows.Forms.ToolStripMenuItem();
			this.ssMain = new System.Windows.Forms.StatusStrip();
			this.tsContentSystem = new System.Windows.Forms.ToolStripStatusLabel();
			this.fpAssets = new Dornenor.AssetManager.FormPanel();
			this.msMain.SuspendLayout();
			this.ssMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// msMain
			// 
			this.msMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.contentToolStripMenuItem,
			this.windowsToolStripMenuItem,
			this.toolsToolStripMenuItem});
			this.msMain.Location = new System.Drawing.Point(0, 0);
			this.msMain.Name = "msMain";
			this.msMain.Size = new System.Drawing.Size(1008, 24);
			this.msMain.TabIndex = 0;
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miFilePreferences,
			this.toolStripSeparator1,
			this.miFileExit});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Text = "File";
			// 
			// miFilePreferences
			// 
			this.miFilePreferences.Name = "miFilePreferences";
			this.miFilePreferences.Text = "Preferences...";
			this.miFilePreferences.Click += new System.EventHandler(this.miFilePreferences_Click);
			// 
			// miFileExit
			// 
			this.miFileExit.Name = "miFileExit";
			this.miFileExit.Text = "Exit";
			this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
			// 
			// contentToolStripMenuItem
			// 
			this.contentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miContentSystemLive,
			this.miContentReload});
			this.contentToolStripMenuItem.Name = "contentToolStripMenuItem";
			this.contentToolStripMenuItem.Text = "Content";
			// 
			// miContentSystemLive
			// 
			this.miContentSystemLive.Name = "miContentSystemLive";
			this.miContentSystemLive.Text = "Content System Live";
			this.miContentSystemLive.Click += new System.EventHandler(this.miContentSystemLive_Click);
			// 
			// miContentReload
			// 
			this.miContentReload.Name = "miContentReload";
			this.miContentReload.Text = "Load Content System";
			this.miContentReload.Click += new System.EventHandler(this.miContentReload_Click);
			// 
			// windowsToolStripMenuItem
			// 
			this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miWindowsSeparator,
			this.miWindowsSearch});
			this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
			this.windowsToolStripMenuItem.Text = "Windows";
			// 
			// miWindowsSearch
			// 
			this.miWindowsSearch.Name = "miWindowsSearch";
			this.miWindowsSearch.Text = "Search...";
			this.miWindowsSearch.Click += new System.EventHandler(this.miWindowsSearch_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miToolsModManager});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// miToolsModManager
			// 
			this.miToolsModManager.Name = "miToolsModManager";
			this.miToolsModManager.Text = "Mod Manager";
			this.miToolsModManager.Click += new System.EventHandler(this.miToolsModManager_Click);
			// 
			// ssMain
			// 
			this.ssMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsContentSystem});
			this.ssMain.Location = new System.Drawing.Point(0, 707);
			this.ssMain.Name = "ssMain";
			this.ssMain.Size = new System.Drawing.Size(1008, 22);
			this.ssMain.TabIndex = 1;
			// 
			// tsContentSystem
			// 
			this.tsContentSystem.Name = "tsContentSystem";
			this.tsContentSystem.Text = "Content System: not loaded";
			// 
			// fpAssets
			// 
			this.fpAssets.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.fpAssets.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fpAssets.Location = new System.Drawing.Point(0, 24);
			this.fpAssets.Name = "fpAssets";
			this.fpAssets.Size = new System.Drawing.Size(1008, 683);
			this.fpAssets.TabIndex = 2;
			// 
			// AssetManagerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1008, 729);
			this.Controls.Add(this.fpAssets);
			this.Controls.Add(this.ssMain);
			this.Controls.Add(this.msMain);
			this.MainMenuStrip = this.msMain;
			this.Name = "AssetManagerForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Asset Manager";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AssetManagerForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AssetManagerForm_FormClosed);
			this.Load += new System.EventHandler(this.AssetManagerForm_Load);
			this.msMain.ResumeLayout(false);
			this.msMain.PerformLayout();
			this.ssMain.ResumeLayout(false);
			this.ssMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.MenuStrip msMain;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem miFilePreferences;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem miFileExit;
		private System.Windows.Forms.ToolStripMenuItem contentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem miContentSystemLive;
		private System.Windows.Forms.ToolStripMenuItem miContentReload;
		private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator miWindowsSeparator;
		private System.Windows.Forms.ToolStripMenuItem miWindowsSearch;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem miToolsModManager;
		private System.Windows.Forms.StatusStrip ssMain;
		private System.Windows.Forms.ToolStripStatusLabel tsContentSystem;
		private FormPanel fpAssets;
	}
}
