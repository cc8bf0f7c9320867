using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.Auth;

namespace Dornenor.Launcher {
    /// <summary>
    /// The launcher window: the account calls of LauncherAuth, the crash-log offer, Play and the
    /// server box. Every answer goes to the status line at the bottom, a MessageQueue.
    /// </summary>
    public partial class LauncherForm : Form {
        private delegate bool AuthCall(out string error);

        private readonly string _storage;
        private readonly LauncherAuth _auth;

        /// <param name="branch">The game branch the launcher was started for (/branch=), shown in
        /// the title; null when none was given.</param>
        /// <param name="storage">The game's storage folder (/storage=), which holds bin/ with its
        /// crash logs and the stored credentials; when null, the parent of the working folder,
        /// the bin/ folder the launcher runs from.</param>
        public LauncherForm(string branch, string storage) {
            InitializeComponent();
            if (!string.IsNullOrEmpty(branch)) {
                Text += " (" + branch + ")";
            }
            _storage = PathFacade.GetFullPath(string.IsNullOrEmpty(storage) ? ".." : storage);
            _auth = new LauncherAuth(_storage);
        }

        private void ShowStatus(string message, bool failed) {
            statusQueue.PushMessage(message, failed ? Color.LightCoral : Color.White, Color.FromArgb(160, 0, 0, 0));
        }

        /// <summary>
        /// Runs one auth call and shows its answer. An exception, such as the empty auth server
        /// key stopping Login or Create account before anything is sent, is shown as the answer.
        /// </summary>
        private void ShowAnswer(AuthCall call, Func<string> success) {
            string error;
            bool done;
            try {
                done = call(out error);
            } catch (Exception exception) {
                done = false;
                error = exception.Message;
            }
            ShowStatus(done ? success() : error, !done);
        }

        private void LauncherForm_Shown(object sender, EventArgs e) {
            ShowStatus(_auth.ValidCredentials() ? "Logged in as " + _auth.Username + "." : "Not logged in.", false);
            OfferCrashLogs();
        }

        /// <summary>
        /// Offers to send the crash reports the game left in the storage's bin\crashlogs folder.
        /// </summary>
        private void OfferCrashLogs() {
            var crashLogFolder = PathFacade.Combine(_storage, "bin\\crashlogs");
            if (!PathFacade.DirectoryExists(crashLogFolder)) {
                return;
            }
            var count = PathFacade.DirectoryGetFiles(crashLogFolder, "*.crash", SearchOption.AllDirectories).Length;
            if (count == 0 || MessageBox.Show(this, "The game left " + count + " crash report(s). Send them to help fix the problem?",
                    "Crash logs", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                return;
            }
            var userInfo = BlobAllocator.Blob(true);
            if (_auth.ValidCredentials()) {
                userInfo.SetString("username", _auth.Username);
                userInfo.SetString("uid", _auth.Uid);
            }
            string error;
            if (CrashLogClient.SendCrashLogs(userInfo, _storage, out error)) {
                ShowStatus("Crash logs sent, thank you.", false);
            } else {
                ShowStatus("Crash logs not sent: " + error, true);
            }
        }

        private void loginButton_Click(object sender, EventArgs e) {
            ShowAnswer((out string error) => _auth.Login(emailTextBox.Text, passwordTextBox.Text, out error),
                () => "Logged in as " + _auth.Username + ".");
        }

        private void createAccountButton_Click(object sender, EventArgs e) {
            ShowAnswer((out string error) => _auth.CreateAccount(usernameTextBox.Text, emailTextBox.Text, passwordTextBox.Text, productKeyTextBox.Text, out error),
                () => "Account created: confirm it through the e-mail sent to " + emailTextBox.Text + ".");
        }

        private void resetPasswordButton_Click(object sender, EventArgs e) {
            ShowAnswer((out string error) => _auth.PasswordResetRequest(emailTextBox.Text, out error),
                () => "A password reset e-mail was sent to " + emailTextBox.Text + ".");
        }

        private void claimKeyButton_Click(object sender, EventArgs e) {
            if (!_auth.ValidCredentials()) {
                ShowStatus("Log in to claim a product key for your account.", true);
                return;
            }
            ShowAnswer((out string error) => _auth.ClaimDornenorKey(_auth.Uid, productKeyTextBox.Text, out error),
                () => "Product key claimed.");
        }

        private void logOutButton_Click(object sender, EventArgs e) {
            _auth.LogOut();
            ShowStatus("Logged out.", false);
        }

        private void playButton_Click(object sender, EventArgs e) {
            var client = PathFacade.GetFullPath("Dornenor.Client.exe");
            if (!PathFacade.FileExists(client)) {
                ShowStatus("Dornenor.Client.exe is missing.", true);
                return;
            }
            Process.Start(client);
            ShowStatus("Starting the game.", false);
        }

        private void hostServerButton_Click(object sender, EventArgs e) {
            new CreateServerBox().Show(this);
        }

        private void LauncherForm_FormClosed(object sender, FormClosedEventArgs e) {
            _auth.Dispose();
        }
    }
}
