namespace Dornenor.ContentBuilder
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    public partial class ContentBuilderForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected sealed override void Dispose(bool disposing)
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContentBuilderForm));
            this.button1 = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button5 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnMaterialFromTile = new System.Windows.Forms.Button();
            this.btnGeneratePrices = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.cbRebuildFromCore = new System.Windows.Forms.CheckBox();
            this.cbAddContext = new System.Windows.Forms.CheckBox();
            this.cbMakeReference = new System.Windows.Forms.CheckBox();
            this.cbApplyReferenceDelta = new System.Windows.Forms.CheckBox();
            this.btnRebuildFromCore = new System.Windows.Forms.Button();
            this.btnPrepareForEditing = new System.Windows.Forms.Button();
            this.btnPostEditCleanup = new System.Windows.Forms.Button();
            this.cbOptimizeStorage = new System.Windows.Forms.CheckBox();
            this.dialoguetag = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(140, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Validate Resources";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(158, 12);
            this.progressBar1.MarqueeAnimationSpeed = 10;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(271, 22);
            this.progressBar1.TabIndex = 1;
            this.progressBar1.UseWaitCursor = true;
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(12, 137);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(233, 23);
            this.button5.TabIndex = 1;
            this.button5.Text = "Fill in holes in all qb files";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(12, 166);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(233, 23);
            this.button4.TabIndex = 2;
            this.button4.Text = "Recompress all qb files";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(12, 195);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(233, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "Convert all sproxel files to qb";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // btnMaterialFromTile
            // 
            this.btnMaterialFromTile.Location = new System.Drawing.Point(12, 224);
            this.btnMaterialFromTile.Name = "btnMaterialFromTile";
            this.btnMaterialFromTile.Size = new System.Drawing.Size(233, 23);
            this.btnMaterialFromTile.TabIndex = 4;
            this.btnMaterialFromTile.Text = "Material from tile";
            this.btnMaterialFromTile.UseVisualStyleBackColor = true;
            this.btnMaterialFromTile.Click += new System.EventHandler(this.btnMaterialFromTile_Click);
            // 
            // btnGeneratePrices
            // 
            this.btnGeneratePrices.Location = new System.Drawing.Point(12, 253);
            this.btnGeneratePrices.Name = "btnGeneratePrices";
            this.btnGeneratePrices.Size = new System.Drawing.Size(233, 23);
            this.btnGeneratePrices.TabIndex = 5;
            this.btnGeneratePrices.Text = "Export Price List";
            this.btnGeneratePrices.UseVisualStyleBackColor = true;
            this.btnGeneratePrices.Click += new System.EventHandler(this.btnGeneratePrices_Click_1);
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(12, 282);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(233, 23);
            this.button6.TabIndex = 6;
            this.button6.Text = "Import Price List";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(12, 311);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(233, 23);
            this.button7.TabIndex = 7;
            this.button7.Text = "Compress .wav assets";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // cbRebuildFromCore
            // 
            this.cbRebuildFromCore.AutoSize = true;
            this.cbRebuildFromCore.Location = new System.Drawing.Point(302, 41);
            this.cbRebuildFromCore.Name = "cbRebuildFromCore";
            this.cbRebuildFromCore.Size = new System.Drawing.Size(109, 17);
            this.cbRebuildFromCore.TabIndex = 14;
            this.cbRebuildFromCore.Text = "Rebuild from core";
            this.cbRebuildFromCore.UseVisualStyleBackColor = true;
            this.cbRebuildFromCore.Visible = false;
            // 
            // cbAddContext
            // 
            this.cbAddContext.AutoSize = true;
            this.cbAddContext.Location = new System.Drawing.Point(302, 133);
            this.cbAddContext.Name = "cbAddContext";
            this.cbAddContext.Size = new System.Drawing.Size(81, 17);
            this.cbAddContext.TabIndex = 18;
            this.cbAddContext.Text = "AddContext";
            this.cbAddContext.UseVisualStyleBackColor = true;
            this.cbAddContext.Visible = false;
            // 
            // cbMakeReference
            // 
            this.cbMakeReference.AutoSize = true;
            this.cbMakeReference.Checked = true;
            this.cbMakeReference.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMakeReference.Location = new System.Drawing.Point(302, 64);
            this.cbMakeReference.Name = "cbMakeReference";
            this.cbMakeReference.Size = new System.Drawing.Size(103, 17);
            this.cbMakeReference.TabIndex = 15;
            this.cbMakeReference.Text = "MakeReference";
            this.cbMakeReference.UseVisualStyleBackColor = true;
            this.cbMakeReference.Visible = false;
            // 
            // cbApplyReferenceDelta
            // 
            this.cbApplyReferenceDelta.AutoSize = true;
            this.cbApplyReferenceDelta.Location = new System.Drawing.Point(302, 87);
            this.cbApplyReferenceDelta.Name = "cbApplyReferenceDelta";
            this.cbApplyReferenceDelta.Size = new System.Drawing.Size(127, 17);
            this.cbApplyReferenceDelta.TabIndex = 16;
            this.cbApplyReferenceDelta.Text = "ApplyReferenceDelta";
            this.cbApplyReferenceDelta.UseVisualStyleBackColor = true;
            this.cbApplyReferenceDelta.Visible = false;
            // 
            // btnRebuildFromCore
            // 
            this.btnRebuildFromCore.Location = new System.Drawing.Point(12, 379);
            this.btnRebuildFromCore.Name = "btnRebuildFromCore";
            this.btnRebuildFromCore.Size = new System.Drawing.Size(233, 23);
            this.btnRebuildFromCore.TabIndex = 9;
            this.btnRebuildFromCore.Text = "RebuildFromCore";
            this.btnRebuildFromCore.UseVisualStyleBackColor = true;
            this.btnRebuildFromCore.Click += new System.EventHandler(this.btnRebuildFromCore_Click);
            // 
            // btnPrepareForEditing
            // 
            this.btnPrepareForEditing.Location = new System.Drawing.Point(12, 408);
            this.btnPrepareForEditing.Name = "btnPrepareForEditing";
            this.btnPrepareForEditing.Size = new System.Drawing.Size(233, 23);
            this.btnPrepareForEditing.TabIndex = 10;
            this.btnPrepareForEditing.Text = "Process Material Tile";
            this.btnPrepareForEditing.UseVisualStyleBackColor = true;
            this.btnPrepareForEditing.Click += new System.EventHandler(this.button10_Click);
            // 
            // btnPostEditCleanup
            // 
            this.btnPostEditCleanup.Location = new System.Drawing.Point(12, 437);
            this.btnPostEditCleanup.Name = "btnPostEditCleanup";
            this.btnPostEditCleanup.Size = new System.Drawing.Size(233, 23);
            this.btnPostEditCleanup.TabIndex = 11;
            this.btnPostEditCleanup.Text = "Done Processing Material Tile";
            this.btnPostEditCleanup.UseVisualStyleBackColor = true;
            this.btnPostEditCleanup.Click += new System.EventHandler(this.btnPostEditCleanup_Click);
            // 
            // cbOptimizeStorage
            // 
            this.cbOptimizeStorage.AutoSize = true;
            this.cbOptimizeStorage.Location = new System.Drawing.Point(302, 110);
            this.cbOptimizeStorage.Name = "cbOptimizeStorage";
            this.cbOptimizeStorage.Size = new System.Drawing.Size(103, 17);
            this.cbOptimizeStorage.TabIndex = 17;
            this.cbOptimizeStorage.Text = "OptimizeStorage";
            this.cbOptimizeStorage.UseVisualStyleBackColor = true;
            this.cbOptimizeStorage.Visible = false;
            // 
            // dialoguetag
            // 
            this.dialoguetag.Location = new System.Drawing.Point(12, 474);
            this.dialoguetag.Name = "dialoguetag";
            this.dialoguetag.Size = new System.Drawing.Size(233, 23);
            this.dialoguetag.TabIndex = 12;
            this.dialoguetag.Text = "Tag dialogue and generate language file";
            this.dialoguetag.UseVisualStyleBackColor = true;
            this.dialoguetag.Click += new System.EventHandler(this.dialoguetag_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 340);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(233, 23);
            this.button2.TabIndex = 8;
            this.button2.Text = "Remove unused cache files";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_RemoveUnusedCacheFiles_Click);
            // 
            // button8
            // 
            this.button8.Location = new System.Drawing.Point(12, 503);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(233, 23);
            this.button8.TabIndex = 13;
            this.button8.Text = "Find all catalogue items not unlockable";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new System.EventHandler(this.findItems_click);
            // 
            // ContentBuilderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 538);
            this.Controls.Add(this.button8);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.dialoguetag);
            this.Controls.Add(this.cbOptimizeStorage);
            this.Controls.Add(this.btnPostEditCleanup);
            this.Controls.Add(this.btnPrepareForEditing);
            this.Controls.Add(this.btnRebuildFromCore);
            this.Controls.Add(this.cbApplyReferenceDelta);
            this.Controls.Add(this.cbMakeReference);
            this.Controls.Add(this.cbAddContext);
            this.Controls.Add(this.cbRebuildFromCore);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.btnGeneratePrices);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.btnMaterialFromTile);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ContentBuilderForm";
            this.Text = "Content Builder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ContentBuilderForm_FormClosing);
            this.Load += new System.EventHandler(this.ContentBuilderForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button button1;
        private ProgressBar progressBar1;
        private Button button3;
        private Button button4;
        private OpenFileDialog openFileDialog1;
        private Button button5;
        private Button btnMaterialFromTile;
        private Button btnGeneratePrices;
        private Button button6;
        private Button button7;
        private CheckBox cbRebuildFromCore;
        private CheckBox cbAddContext;
        private CheckBox cbMakeReference;
        private CheckBox cbApplyReferenceDelta;
        private Button btnRebuildFromCore;
        private Button btnPrepareForEditing;
        private Button btnPostEditCleanup;
		private CheckBox cbOptimizeStorage;
        private Button dialoguetag;
        private Button button2;
        private Button button8;
        private SaveFileDialog saveFileDialog1;
    }
}
