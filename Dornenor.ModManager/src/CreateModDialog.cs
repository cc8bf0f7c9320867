using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;

namespace Dornenor.ModManager
{
    /// <summary>
    /// Asks for a mod's details, empty for a new mod or filled by Show(owner, details). It is shown
    /// modeless; the owner reads Details when it closes with OK.
    /// </summary>
    public partial class CreateModDialog : Form
    {
        public class ModDetails
        {
            public string Name { get; set; }
            public string Author { get; set; }
            public string Description { get; set; }
            public string Visibility { get; set; }
            public DateTime CreatedOn { get; set; }
            public DateTime LastUpdated { get; set; }
            public DateTime LastInstalled { get; set; }
            public HashSet<string> Tags { get; set; }
        }

        private readonly string _rootPath;
        private ModDetails _shownDetails;
        private string _previewImagePath;

        public CreateModDialog(string rootPath)
        {
            InitializeComponent();
            _rootPath = rootPath;
            cbVisibility.SelectedIndex = 0;
        }

        /// <summary>The details entered, set when the dialog closes with OK.</summary>
        public ModDetails Details { get; private set; }

        /// <summary>True when OK copied a new preview image into the mod's folder.</summary>
        public bool PreviewImageChanged { get; private set; }

        /// <summary>Shows the dialog modeless with its fields filled from the details; their dates are kept.</summary>
        public void Show(IWin32Window owner, ModDetails details)
        {
            _shownDetails = details;
            tbName.Text = details.Name;
            tbAuthor.Text = details.Author;
            tbDescription.Text = details.Description;
            if(!cbVisibility.Items.Contains(details.Visibility)) cbVisibility.Items.Add(details.Visibility);
            cbVisibility.SelectedItem = details.Visibility;
            tbTags.Text = string.Join(", ", details.Tags);
            Show(owner);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using(OpenFileDialog ofd = new OpenFileDialog()) {
                ofd.CheckFileExists = true;
                ofd.Filter = DialogMethods.CreateFilter("Preview Image", new[] { "png", "jpg" });
                if(ofd.ShowDialog(this) != DialogResult.OK) return;
                _previewImagePath = ofd.FileName;
                tbPreview.Text = ofd.FileName;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = tbName.Text.Trim();
            if(name.Length == 0) {
                MessageBox.Show(this, "The mod needs a name.", "Sxlmod Details", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            try {
                ModDetails details = new ModDetails {
                    Name = name,
                    Author = tbAuthor.Text.Trim(),
                    Description = tbDescription.Text.Trim(),
                    Visibility = (string)cbVisibility.SelectedItem,
                    CreatedOn = _shownDetails?.CreatedOn ?? DateTime.UtcNow,
                    LastUpdated = _shownDetails?.LastUpdated ?? DateTime.MinValue,
                    LastInstalled = _shownDetails?.LastInstalled ?? DateTime.MinValue,
                    Tags = tbTags.Text.Split(',').Select(tag => tag.Trim()).Where(tag => tag.Length > 0).ToSet()
                };
                // The preview goes into the mod's install folder, where a remake packs it and the
                // upload looks for <mod folder>\preview.png|jpg.
                if(_previewImagePath != null) {
                    string extension = Path.GetExtension(_previewImagePath).ToLowerInvariant() == ".png" ? ".png" : ".jpg";
                    string modFolder = FileSystem.CombineWithNoParentTraversel(FileSystem.Combine(_rootPath, "mods"), name);
                    PathFacade.CreateDirectory(modFolder);
                    File.Copy(_previewImagePath, FileSystem.Combine(modFolder, "preview" + extension), true);
                    PreviewImageChanged = true;
                }
                Details = details;
            } catch(Exception error) {
                MessageBox.Show(this, error.Message, "Sxlmod Details", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
