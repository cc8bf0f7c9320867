/*
 * A dialog for editing application preferences. The constructor copies each Preferences value into
 * a matching text box or check box, and bOk_Click copies the same pairs back before
 * Configuration.Save persists them. The two "..." buttons fill the path boxes from a folder or
 * file picker, normalizing the choice, and write nothing to Preferences themselves. Cancel acts
 * only through its DialogResult and has no Click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;

namespace Dornenor.AssetManager {
    /// <summary>
    /// Loads the stored preferences into the controls when built. Ok writes them back and saves the
    /// configuration; Cancel closes without writing anything.
    /// </summary>
    public class PreferencesForm : Form {
        /// <summary>
        /// Holds the tooltip component, so Dispose releases it along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Button bCancel;
        private Button bOk;
        private ToolTip ttEditorArgs;
        private GroupBox groupBox2;
        private CheckBox cbAssociateModFiles;
        private CheckBox cbBuildMods;
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private Label label3;
        private CheckBox cbRestrictWindowBounds;
        private CheckBox cbLoadPreviousWindows;
        private CheckBox cbLoadContentSystem;
        private Button bEditorPath;
        private Button bContentRoot;
        private TextBox tbEditorArgs;
        private TextBox tbEditorPath;
        private TextBox tbContentRoot;

        public PreferencesForm() {
            InitializeComponent();
            // An unset root stays blank instead of being resolved to a full path. A set root is
            // shown as a full, normalized path.
            tbContentRoot.Text = String.IsNullOrEmpty(Preferences.ContentPathRoot) ? "" : FileSystem.NormalizePath(PathFacade.GetFullPath(Preferences.ContentPathRoot));
            // The editor path is normalized but, unlike the content root, not passed through
            // GetFullPath.
            tbEditorPath.Text = String.IsNullOrEmpty(Preferences.EditorPath) ? "" : FileSystem.NormalizePath(Preferences.EditorPath);
            tbEditorArgs.Text = Preferences.EditorArgs;
            cbLoadContentSystem.Checked = Preferences.LoadContentSystem;
            cbLoadPreviousWindows.Checked = Preferences.LoadPreviousWindows;
            cbRestrictWindowBounds.Checked = Preferences.RestrictWindowBounds;
            cbBuildMods.Checked = Preferences.BuildModsOnInstall;
            cbAssociateModFiles.Checked = Preferences.AssociateStxlmodFiles;
        }

        /// <summary>
        /// bOk has DialogResult.OK, so the form closes after this handler runs.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e) {
            // Here the root is normalized without the GetFullPath call the constructor makes, so
            // the text is stored as typed apart from normalization.
            Preferences.ContentPathRoot = FileSystem.NormalizePath(tbContentRoot.Text);
            // Runs right after the root is stored and reads back the value just assigned, before
            // the remaining fields are written.
            Dornenor.Properties.SetContentRoot(Preferences.ContentPathRoot);
            Preferences.EditorPath = FileSystem.NormalizePath(tbEditorPath.Text);
            Preferences.EditorArgs = tbEditorArgs.Text;
            Preferences.LoadContentSystem = cbLoadContentSystem.Checked;
            Preferences.LoadPreviousWindows = cbLoadPreviousWindows.Checked;
            Preferences.RestrictWindowBounds = cbRestrictWindowBounds.Checked;
            Preferences.BuildModsOnInstall = cbBuildMods.Checked;
            Preferences.AssociateStxlmodFiles = cbAssociateModFiles.Checked;
            // The preferences are changed in memory above; this call persists them.
            Configuration.Save();
        }

        private void bContentRoot_Click(object sender, EventArgs e) {
            // Forward slashes in the box become the platform separator before the dialog opens at
            // that path.
            var dialog = new FolderBrowserDialog {
                SelectedPath = tbContentRoot.Text.Replace('/', PathFacade.DirectorySeparatorChar),
                Description = "Select a content root directory:",
                ShowNewFolderButton = true
            };
            // The dialog is disposed whether or not a folder was chosen.
            using(dialog) {
                if(dialog.ShowDialog(this) == DialogResult.OK)
                    tbContentRoot.Text = FileSystem.NormalizePath(dialog.SelectedPath);
            }
        }

        private void bEditorPath_Click(object sender, EventArgs e) {
            // Starts in the folder of the current editor path, or in no particular folder when the
            // box is empty.
            var dialog = new OpenFileDialog {
                CheckFileExists = true,
                Multiselect = false,
                InitialDirectory = tbEditorPath.Text.Length > 0 ? PathFacade.GetDirectoryName(tbEditorPath.Text) : ""
            };
            using(dialog) {
                // Only OK replaces the text, so dismissing the picker keeps the previous path.
                if(dialog.ShowDialog(this) == DialogResult.OK)
                    tbEditorPath.Text = FileSystem.NormalizePath(dialog.FileName);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Click handlers are attached only to bOk, bEditorPath and
        /// bContentRoot, and ttEditorArgs sets tooltips on label3 and tbEditorArgs.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesForm));
            this.panel1 = new Panel();
            this.bCancel = new Button();
            this.bOk = new Button();
            this.ttEditorArgs = new ToolTip(this.components);
            this.groupBox2 = new GroupBox();
            this.cbBuildMods = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.cbRestrictWindowBounds = new CheckBox();
            this.cbLoadPreviousWindows = new CheckBox();
            this.cbLoadContentSystem = new CheckBox();
            this.bEditorPath = new Button();
            this.bContentRoot = new Button();
            this.tbEditorArgs = new TextBox();
            this.tbEditorPath = new TextBox();
            this.tbContentRoot = new TextBox();
            this.cbAssociateModFiles = new CheckBox();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Location = new Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(393, 251);
            this.panel1.TabIndex = 0;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(331, 269);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 23);
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bOk.DialogResult = DialogResult.OK;
            this.bOk.Location = new Point(250, 269);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 23);
            this.bOk.TabIndex = 2;
            this.bOk.Text = "Ok";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new EventHandler(this.bOk_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.BackColor = Color.White;
            this.groupBox2.Controls.Add(this.cbAssociateModFiles);
            this.groupBox2.Controls.Add(this.cbBuildMods);
            this.groupBox2.Location = new Point(3, 177);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(388, 73);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Mod Manager";
            // 
            // cbBuildMods
            // 
            this.cbBuildMods.AutoSize = true;
            this.cbBuildMods.Location = new Point(133, 19);
            this.cbBuildMods.Name = "cbBuildMods";
            this.cbBuildMods.Size = new Size(221, 17);
            this.cbBuildMods.TabIndex = 11;
            this.cbBuildMods.Text = "Automatically Build Mods After Installation";
            this.cbBuildMods.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.BackColor = Color.White;
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cbRestrictWindowBounds);
            this.groupBox1.Controls.Add(this.cbLoadPreviousWindows);
            this.groupBox1.Controls.Add(this.cbLoadContentSystem);
            this.groupBox1.Controls.Add(this.bEditorPath);
            this.groupBox1.Controls.Add(this.bContentRoot);
            this.groupBox1.Controls.Add(this.tbEditorArgs);
            this.groupBox1.Controls.Add(this.tbEditorPath);
            this.groupBox1.Controls.Add(this.tbContentRoot);
            this.groupBox1.Location = new Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(388, 167);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Asset Manager";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(29, 22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(98, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Content Root Path:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(29, 48);
            this.label2.Name = "label2";
            this.label2.Size = new Size(99, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Source Editor Path:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(1, 74);
            this.label3.Name = "label3";
            this.label3.Size = new Size(127, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Source Editor Arguments:";
            this.ttEditorArgs.SetToolTip(this.label3, "Use %fpath% to insert the asset file path.");
            // 
            // cbRestrictWindowBounds
            // 
            this.cbRestrictWindowBounds.AutoSize = true;
            this.cbRestrictWindowBounds.Location = new Point(133, 143);
            this.cbRestrictWindowBounds.Name = "cbRestrictWindowBounds";
            this.cbRestrictWindowBounds.Size = new Size(243, 17);
            this.cbRestrictWindowBounds.TabIndex = 21;
            this.cbRestrictWindowBounds.Text = "Restrict Internal Windows to Manager Bounds";
            this.cbRestrictWindowBounds.UseVisualStyleBackColor = true;
            // 
            // cbLoadPreviousWindows
            // 
            this.cbLoadPreviousWindows.AutoSize = true;
            this.cbLoadPreviousWindows.Location = new Point(133, 120);
            this.cbLoadPreviousWindows.Name = "cbLoadPreviousWindows";
            this.cbLoadPreviousWindows.Size = new Size(241, 17);
            this.cbLoadPreviousWindows.TabIndex = 20;
            this.cbLoadPreviousWindows.Text = "Load Previously Opened Windows on Startup";
            this.cbLoadPreviousWindows.UseVisualStyleBackColor = true;
            // 
            // cbLoadContentSystem
            // 
            this.cbLoadContentSystem.AutoSize = true;
            this.cbLoadContentSystem.Location = new Point(133, 97);
            this.cbLoadContentSystem.Name = "cbLoadContentSystem";
            this.cbLoadContentSystem.Size = new Size(179, 17);
            this.cbLoadContentSystem.TabIndex = 19;
            this.cbLoadContentSystem.Text = "Load Content System on Startup";
            this.cbLoadContentSystem.UseVisualStyleBackColor = true;
            // 
            // bEditorPath
            // 
            this.bEditorPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bEditorPath.Location = new Point(353, 45);
            this.bEditorPath.Name = "bEditorPath";
            this.bEditorPath.Size = new Size(30, 20);
            this.bEditorPath.TabIndex = 18;
            this.bEditorPath.Text = "...";
            this.bEditorPath.UseVisualStyleBackColor = true;
            this.bEditorPath.Click += new EventHandler(this.bEditorPath_Click);
            // 
            // bContentRoot
            // 
            this.bContentRoot.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bContentRoot.Location = new Point(353, 19);
            this.bContentRoot.Name = "bContentRoot";
            this.bContentRoot.Size = new Size(30, 20);
            this.bContentRoot.TabIndex = 17;
            this.bContentRoot.Text = "...";
            this.bContentRoot.UseVisualStyleBackColor = true;
            this.bContentRoot.Click += new EventHandler(this.bContentRoot_Click);
            // 
            // tbEditorArgs
            // 
            this.tbEditorArgs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEditorArgs.Location = new Point(133, 71);
            this.tbEditorArgs.Name = "tbEditorArgs";
            this.tbEditorArgs.Size = new Size(214, 20);
            this.tbEditorArgs.TabIndex = 16;
            this.ttEditorArgs.SetToolTip(this.tbEditorArgs, "Use $(fpath) to insert the asset file path.");
            // 
            // tbEditorPath
            // 
            this.tbEditorPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEditorPath.Location = new Point(133, 45);
            this.tbEditorPath.Name = "tbEditorPath";
            this.tbEditorPath.Size = new Size(214, 20);
            this.tbEditorPath.TabIndex = 15;
            // 
            // tbContentRoot
            // 
            this.tbContentRoot.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbContentRoot.Location = new Point(133, 19);
            this.tbContentRoot.Name = "tbContentRoot";
            this.tbContentRoot.Size = new Size(214, 20);
            this.tbContentRoot.TabIndex = 12;
            // 
            // cbAssociateModFiles
            // 
            this.cbAssociateModFiles.AutoSize = true;
            this.cbAssociateModFiles.Location = new Point(133, 43);
            this.cbAssociateModFiles.Name = "cbAssociateModFiles";
            this.cbAssociateModFiles.Size = new Size(240, 17);
            this.cbAssociateModFiles.TabIndex = 12;
            this.cbAssociateModFiles.Text = "Associate stxlmod files with the Mod Manager";
            this.cbAssociateModFiles.UseVisualStyleBackColor = true;
            // 
            // PreferencesForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(418, 304);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.panel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "PreferencesForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Preferences";
            this.panel1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
