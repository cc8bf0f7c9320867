namespace Dornenor.AssetManager {
    partial class ContentSystemLiveForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContentSystemLiveForm));
            this.cmsPath = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miPathCreateFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miPathCreateDir = new System.Windows.Forms.ToolStripMenuItem();
            this.miPathDeleteFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miPathDeleteDir = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lbMessages = new System.Windows.Forms.ListBox();
            this.tvContent = new System.Windows.Forms.TreeView();
            this.cmsPath.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmsPath
            // 
            this.cmsPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPathCreateFile,
            this.miPathCreateDir,
            this.miPathDeleteFile,
            this.miPathDeleteDir});
            this.cmsPath.Name = "cmsPath";
            this.cmsPath.Size = new System.Drawing.Size(169, 92);
            // 
            // miPathCreateFile
            // 
            this.miPathCreateFile.Name = "miPathCreateFile";
            this.miPathCreateFile.Size = new System.Drawing.Size(168, 22);
            this.miPathCreateFile.Text = "Create File...";
            this.miPathCreateFile.Click += new System.EventHandler(this.miPathCreateFile_Click);
            // 
            // miPathCreateDir
            // 
            this.miPathCreateDir.Name = "miPathCreateDir";
            this.miPathCreateDir.Size = new System.Drawing.Size(168, 22);
            this.miPathCreateDir.Text = "Create Directory...";
            this.miPathCreateDir.Click += new System.EventHandler(this.miPathCreateDir_Click);
            // 
            // miPathDeleteFile
            // 
            this.miPathDeleteFile.Name = "miPathDeleteFile";
            this.miPathDeleteFile.Size = new System.Drawing.Size(168, 22);
            this.miPathDeleteFile.Text = "Delete File";
            this.miPathDeleteFile.Click += new System.EventHandler(this.miPathDeleteFile_Click);
            // 
            // miPathDeleteDir
            // 
            this.miPathDeleteDir.Name = "miPathDeleteDir";
            this.miPathDeleteDir.Size = new System.Drawing.Size(168, 22);
            this.miPathDeleteDir.Text = "Delete Directory";
            this.miPathDeleteDir.Click += new System.EventHandler(this.miPathDeleteDir_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lbMessages);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tvContent);
            this.splitContainer1.Size = new System.Drawing.Size(625, 730);
            this.splitContainer1.SplitterDistance = 83;
            this.splitContainer1.TabIndex = 2;
            // 
            // lbMessages
            // 
            this.lbMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbMessages.FormattingEnabled = true;
            this.lbMessages.HorizontalScrollbar = true;
            this.lbMessages.Location = new System.Drawing.Point(0, 0);
            this.lbMessages.Name = "lbMessages";
            this.lbMessages.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.lbMessages.Size = new System.Drawing.Size(621, 79);
            this.lbMessages.TabIndex = 0;
            // 
            // tvContent
            // 
            this.tvContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvContent.Location = new System.Drawing.Point(0, 0);
            this.tvContent.Name = "tvContent";
            this.tvContent.ShowNodeToolTips = true;
            this.tvContent.Size = new System.Drawing.Size(621, 639);
            this.tvContent.TabIndex = 1;
            this.tvContent.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvContent_NodeMouseClick);
            // 
            // ContentSystemLiveForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 730);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ContentSystemLiveForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Content System Live";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ContentSystemLiveForm_FormClosing);
            this.cmsPath.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip cmsPath;
        private System.Windows.Forms.ToolStripMenuItem miPathCreateFile;
        private System.Windows.Forms.ToolStripMenuItem miPathCreateDir;
        private System.Windows.Forms.ToolStripMenuItem miPathDeleteFile;
        private System.Windows.Forms.ToolStripMenuItem miPathDeleteDir;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListBox lbMessages;
        private System.Windows.Forms.TreeView tvContent;

    }
}
