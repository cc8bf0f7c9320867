namespace Dornenor.ContentBuilder
{
    using System.Windows.Forms;

    public partial class ExceptionForm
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
            this.exceptionTypeLabel = new System.Windows.Forms.Label();
            this.exceptionMessageBox = new System.Windows.Forms.TextBox();
            this.exceptionBox = new System.Windows.Forms.TextBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // exceptionTypeLabel
            // 
            this.exceptionTypeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exceptionTypeLabel.Location = new System.Drawing.Point(12, 9);
            this.exceptionTypeLabel.Name = "exceptionTypeLabel";
            this.exceptionTypeLabel.Size = new System.Drawing.Size(560, 20);
            this.exceptionTypeLabel.TabIndex = 0;
            // 
            // exceptionMessageBox
            // 
            this.exceptionMessageBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exceptionMessageBox.Location = new System.Drawing.Point(12, 32);
            this.exceptionMessageBox.Multiline = true;
            this.exceptionMessageBox.Name = "exceptionMessageBox";
            this.exceptionMessageBox.ReadOnly = true;
            this.exceptionMessageBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.exceptionMessageBox.Size = new System.Drawing.Size(560, 60);
            this.exceptionMessageBox.TabIndex = 1;
            // 
            // exceptionBox
            // 
            this.exceptionBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exceptionBox.Location = new System.Drawing.Point(12, 98);
            this.exceptionBox.Multiline = true;
            this.exceptionBox.Name = "exceptionBox";
            this.exceptionBox.ReadOnly = true;
            this.exceptionBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.exceptionBox.Size = new System.Drawing.Size(560, 222);
            this.exceptionBox.TabIndex = 2;
            this.exceptionBox.WordWrap = false;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(497, 326);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // ExceptionForm
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.exceptionBox);
            this.Controls.Add(this.exceptionMessageBox);
            this.Controls.Add(this.exceptionTypeLabel);
            this.Name = "ExceptionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected Label exceptionTypeLabel;
        protected TextBox exceptionMessageBox;
        protected TextBox exceptionBox;
        private Button closeButton;
    }
}
