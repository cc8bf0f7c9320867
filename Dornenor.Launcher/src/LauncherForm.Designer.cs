namespace Dornenor.Launcher {
    partial class LauncherForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LauncherForm));
            this.playButton = new System.Windows.Forms.Button();
            this.hostServerButton = new System.Windows.Forms.Button();
            this.accountGroupBox = new System.Windows.Forms.GroupBox();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.productKeyLabel = new System.Windows.Forms.Label();
            this.productKeyTextBox = new System.Windows.Forms.TextBox();
            this.loginButton = new System.Windows.Forms.Button();
            this.logOutButton = new System.Windows.Forms.Button();
            this.createAccountButton = new System.Windows.Forms.Button();
            this.resetPasswordButton = new System.Windows.Forms.Button();
            this.claimKeyButton = new System.Windows.Forms.Button();
            this.statusQueue = new Dornenor.Launcher.MessageQueue();
            this.accountGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // playButton
            // 
            this.playButton.Location = new System.Drawing.Point(12, 12);
            this.playButton.Name = "playButton";
            this.playButton.Size = new System.Drawing.Size(140, 40);
            this.playButton.Text = "Play";
            this.playButton.UseVisualStyleBackColor = true;
            this.playButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.playButton.Click += new System.EventHandler(this.playButton_Click);
            // 
            // hostServerButton
            // 
            this.hostServerButton.Location = new System.Drawing.Point(12, 58);
            this.hostServerButton.Name = "hostServerButton";
            this.hostServerButton.Size = new System.Drawing.Size(140, 23);
            this.hostServerButton.Text = "Host a server";
            this.hostServerButton.UseVisualStyleBackColor = true;
            this.hostServerButton.Click += new System.EventHandler(this.hostServerButton_Click);
            // 
            // accountGroupBox
            // 
            this.accountGroupBox.Controls.Add(this.usernameLabel);
            this.accountGroupBox.Controls.Add(this.usernameTextBox);
            this.accountGroupBox.Controls.Add(this.emailLabel);
            this.accountGroupBox.Controls.Add(this.emailTextBox);
            this.accountGroupBox.Controls.Add(this.passwordLabel);
            this.accountGroupBox.Controls.Add(this.passwordTextBox);
            this.accountGroupBox.Controls.Add(this.productKeyLabel);
            this.accountGroupBox.Controls.Add(this.productKeyTextBox);
            this.accountGroupBox.Controls.Add(this.loginButton);
            this.accountGroupBox.Controls.Add(this.logOutButton);
            this.accountGroupBox.Controls.Add(this.createAccountButton);
            this.accountGroupBox.Controls.Add(this.resetPasswordButton);
            this.accountGroupBox.Controls.Add(this.claimKeyButton);
            this.accountGroupBox.Location = new System.Drawing.Point(392, 12);
            this.accountGroupBox.Name = "accountGroupBox";
            this.accountGroupBox.Size = new System.Drawing.Size(236, 282);
            this.accountGroupBox.Text = "Account";
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(10, 20);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Text = "Username (new account):";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(10, 36);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new System.Drawing.Size(216, 20);
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Location = new System.Drawing.Point(10, 62);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Text = "Email:";
            // 
            // emailTextBox
            // 
            this.emailTextBox.Location = new System.Drawing.Point(10, 78);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(216, 20);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(10, 104);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(10, 120);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(216, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // productKeyLabel
            // 
            this.productKeyLabel.AutoSize = true;
            this.productKeyLabel.Location = new System.Drawing.Point(10, 146);
            this.productKeyLabel.Name = "productKeyLabel";
            this.productKeyLabel.Text = "Product key:";
            // 
            // productKeyTextBox
            // 
            this.productKeyTextBox.Location = new System.Drawing.Point(10, 162);
            this.productKeyTextBox.Name = "productKeyTextBox";
            this.productKeyTextBox.Size = new System.Drawing.Size(216, 20);
            // 
            // loginButton
            // 
            this.loginButton.Location = new System.Drawing.Point(10, 192);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new System.Drawing.Size(105, 23);
            this.loginButton.Text = "Login";
            this.loginButton.UseVisualStyleBackColor = true;
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // logOutButton
            // 
            this.logOutButton.Location = new System.Drawing.Point(121, 192);
            this.logOutButton.Name = "logOutButton";
            this.logOutButton.Size = new System.Drawing.Size(105, 23);
            this.logOutButton.Text = "Log out";
            this.logOutButton.UseVisualStyleBackColor = true;
            this.logOutButton.Click += new System.EventHandler(this.logOutButton_Click);
            // 
            // createAccountButton
            // 
            this.createAccountButton.Location = new System.Drawing.Point(10, 221);
            this.createAccountButton.Name = "createAccountButton";
            this.createAccountButton.Size = new System.Drawing.Size(105, 23);
            this.createAccountButton.Text = "Create account";
            this.createAccountButton.UseVisualStyleBackColor = true;
            this.createAccountButton.Click += new System.EventHandler(this.createAccountButton_Click);
            // 
            // resetPasswordButton
            // 
            this.resetPasswordButton.Location = new System.Drawing.Point(121, 221);
            this.resetPasswordButton.Name = "resetPasswordButton";
            this.resetPasswordButton.Size = new System.Drawing.Size(105, 23);
            this.resetPasswordButton.Text = "Reset password";
            this.resetPasswordButton.UseVisualStyleBackColor = true;
            this.resetPasswordButton.Click += new System.EventHandler(this.resetPasswordButton_Click);
            // 
            // claimKeyButton
            // 
            this.claimKeyButton.Location = new System.Drawing.Point(10, 250);
            this.claimKeyButton.Name = "claimKeyButton";
            this.claimKeyButton.Size = new System.Drawing.Size(216, 23);
            this.claimKeyButton.Text = "Claim key";
            this.claimKeyButton.UseVisualStyleBackColor = true;
            this.claimKeyButton.Click += new System.EventHandler(this.claimKeyButton_Click);
            // 
            // statusQueue
            // 
            this.statusQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.statusQueue.BackColor = System.Drawing.Color.FromArgb(32, 32, 40);
            this.statusQueue.ForeColor = System.Drawing.Color.White;
            this.statusQueue.Location = new System.Drawing.Point(0, 306);
            this.statusQueue.Name = "statusQueue";
            this.statusQueue.Size = new System.Drawing.Size(640, 114);
            this.statusQueue.ItemFadeoutSpeed = 5;
            this.statusQueue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LauncherForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Dornenor.Launcher.Properties.Resources.BackgroundImage;
            this.ClientSize = new System.Drawing.Size(640, 420);
            this.Controls.Add(this.statusQueue);
            this.Controls.Add(this.accountGroupBox);
            this.Controls.Add(this.hostServerButton);
            this.Controls.Add(this.playButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LauncherForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dornenor Launcher";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LauncherForm_FormClosed);
            this.Shown += new System.EventHandler(this.LauncherForm_Shown);
            this.accountGroupBox.ResumeLayout(false);
            this.accountGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button playButton;
        private System.Windows.Forms.Button hostServerButton;
        private System.Windows.Forms.GroupBox accountGroupBox;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.TextBox emailTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label productKeyLabel;
        private System.Windows.Forms.TextBox productKeyTextBox;
        private System.Windows.Forms.Button loginButton;
        private System.Windows.Forms.Button logOutButton;
        private System.Windows.Forms.Button createAccountButton;
        private System.Windows.Forms.Button resetPasswordButton;
        private System.Windows.Forms.Button claimKeyButton;
        private Dornenor.Launcher.MessageQueue statusQueue;
    }
}
