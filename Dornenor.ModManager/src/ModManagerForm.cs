/*
 * Runs a WinForms manager for .sxlmod packages and keeps them in step with the extracted copies
 * under the game root's mods folder. Each package is a zip archive holding a JSON "manifest" entry
 * that lists every mod file with a hash. ReloadMods scans the local packages folder and the
 * subscribed workshop folders. It compares each package with its extracted files and with the
 * installed copy of its manifest (mods/<name>.manifest), then stores the resulting
 * PackageInstallationState in the list row's Tag for the owner-drawn status column. Most actions
 * read the package path from the last list column, change files and manifests, run the external
 * ContentBuilder on a background worker behind a modal progress dialog, and reload the list.
 * Workshop upload and download go through an IPlatformModding instance that ConnectToSteam creates
 * lazily, with an inert stub when no platform is available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.Core;
using Dornenor.Platform;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;
using Extensions = Lansatia.Base.Extensions;
using FileSystem = Dornenor.ToolUtilities.FileSystem;

namespace Dornenor.ModManager
{
    public partial class ModManagerForm : Form
    {
        /// <summary>
        /// Bold version of the default system font, used only for the state labels drawn in column
        /// 0 ("Installed", "Out Of Date" and so on). It is built once in the constructor.
        /// </summary>
        private readonly Font _stateFont;
        /// <summary>
        /// Padding in pixels between the row edge and the state box; lvMods_DrawSubItem subtracts
        /// it twice from the row height to size the box.
        /// </summary>
        private const int CheckboxSpacing = 2;
        /// <summary>
        /// Nominal box width used to center the state box in column 0: the box's X is the cell X
        /// plus half of (cell width minus 15).
        /// </summary>
        private const int CheckboxWidth = 15;
        /// <summary>
        /// Only the Y value is read, in lvMods_DrawSubItem, where it moves the state box down by
        /// one pixel inside the cell.
        /// </summary>
        private Point _sourceBoxOffset = new Point(CheckboxSpacing, 1);

        /// <summary>
        /// Full path of the folder holding local .sxlmod files (root/../LocalContent/packages). It
        /// stays empty until SetupPaths runs, and every path combined from a list row's last column
        /// depends on it.
        /// </summary>
        private string _packageDirectoryPath = "";
        /// <summary>
        /// Full path of the extraction folder (root/mods). Mod folders and the installed
        /// &lt;name&gt;.manifest files live directly under it.
        /// </summary>
        private string _unpackDirectoryPath = "";
        /// <summary>
        /// Extensions accepted for drag-and-drop and for the open-file filter, stored without the
        /// dot. lvMods_DragDrop compares them case-insensitively, so "PACK.ZIP" is accepted.
        /// </summary>
        private readonly string[] _validPackageExtensions = {
            "sxlmod",
            "zip"
        };

        /// <summary>
        /// Remembers the user's answer to the banned-mod prompt for the life of the form, so
        /// RemoveModsThatHaveBeenBanned asks at most once.
        /// </summary>
        private enum UserResponse {
            NotChecked,
            No,
            Yes
        }

        /// <summary>
        /// Starts as NotChecked. It becomes No when the user declines, after which banned mods are
        /// never removed. It becomes Yes when the user accepts, after which later calls remove them
        /// without asking.
        /// </summary>
        private UserResponse _removingBannedMods = UserResponse.NotChecked;
        /// <summary>
        /// Last mouse position seen by lvMods_MouseMove. It starts off-screen at (-1,-1), so the
        /// first move event always counts as a new position.
        /// </summary>
        private Point _lastPos = new Point(-1, -1);
        /// <summary>
        /// The "o" round-trip ISO 8601 pattern, used both to write manifest dates and as the first
        /// format tried when reading them back.
        /// </summary>
        private const string DateTimeFormat = "o";
        /// <summary>
        /// CreateAndUploadTranslationPackage proceeds only when the platform user ID equals this
        /// constant.
        /// </summary>
        private const ulong TranslationUploaderUserId = 0;

        /// <summary>
        /// Game root that every derived folder is resolved against (mods, version.txt,
        /// ../LocalContent/packages). It is also passed, quoted, to the ContentBuilder process.
        /// </summary>
        private readonly string _rootPath;
        /// <summary>
        /// Set while a ContentBuilder run is in progress. Both build methods return without
        /// building when it is already true, so two builds never overlap.
        /// </summary>
        private bool _building;

        /// <summary>
        /// Created on first use by ConnectToSteam and disposed in OnFormClosed. Code that reads it
        /// must run after a ConnectToSteam call; ReloadMods reaches one through GetAllSxlFiles
        /// before it checks Available.
        /// </summary>
        private IPlatformModding _platformModding;
        /// <summary>
        /// Shared by UploadPackages and ForceDownloadWorkshopMods. worker_ProgressChange writes to
        /// whichever dialog was assigned last, so each operation assigns a new dialog before
        /// starting its worker.
        /// </summary>
        private UploadProgressDialog _uploadDialog;
        /// <summary>
        /// Replaced by each upload or forced download. UploadPackage reports progress through this
        /// field, so it must be the worker currently running.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// When false, both content-build methods skip the build; RunContentBuilder then returns
        /// true and leaves the items marked Validating.
        /// </summary>
        public bool BuildOnInstall { get; set; }

        #region _FormCreation_
        /// <summary>
        /// rootPath is the game root. reloadModList decides whether the workshop download, the list
        /// load and the package version check run when the form is first shown.
        /// </summary>
        public ModManagerForm(string rootPath, bool reloadModList)
        {
            InitializeComponent();

            // Shows the tooltip text of each item; the status column uses the separate toolTip1,
            // driven from lvMods_MouseMove.
            lvMods.ShowItemToolTips = true;

            toolTip1.SetToolTip(lvMods, ""); // Needed to ensure format

            _stateFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold);

            _rootPath = rootPath;

            BuildOnInstall = true;

            // The work runs in Shown rather than in the constructor because it opens modal dialogs
            // owned by this form, and these need the form to be visible. The order is: download
            // workshop items, load the list, run the version check, and reload the list so that it
            // shows what the check installed.
            if(reloadModList) {
                Shown += (sender, args) => {
                    ForceDownloadWorkshopMods();
                    // Passing true skips the orphan-manifest prompt for this first load;
                    // PerformModPackagesCheck deals with stale installs, and the reload after it
                    // uses false.
                    ReloadMods(true);
                    string versionFilePath = FileSystem.Combine(_rootPath, "version.txt");
                    if(PathFacade.FileExists(versionFilePath)) {
                        string version = Lansatia.Base.AtomicFile.ReadText(versionFilePath);
                        // version.txt holds a plain version string. outOfDateCheck is false here,
                        // so installed packages are not compared with their manifests during
                        // startup.
                        PerformModPackagesCheck(version, false);
                    } else if(System.Diagnostics.Debugger.IsAttached) {
                        // With no version file, an attached debugger still gets the check, using
                        // the fixed version "test".
                        PerformModPackagesCheck("test", false);
                    }
                    ReloadMods(false);
                };
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Releases the platform connection, if ConnectToSteam ever created one, before the
            // form's own teardown.
            if(_platformModding != null) _platformModding.Dispose();
            base.OnFormClosed(e);
        }

        #endregion _FormCreation_
        #region _Path/ModInfo_Processing_

        /// <summary>
        /// Resolves a path relative to the game root. "../LocalContent/" and "mods" are the two
        /// values passed in.
        /// </summary>
        private string CreatePathFromRoot(string localPath)
        {
            return FileSystem.Combine(_rootPath, localPath);
        }

        /// <summary>
        /// Tries the exact "o" pattern first and then a general invariant-culture parse, and
        /// converts the result to UTC. A string that neither parse accepts becomes
        /// DateTime.MinValue, which the list shows as "N/A".
        /// </summary>
        private static DateTime ConvertDateTimeUtc(String dateTime)
        {
            DateTime result;
            if(!DateTime.TryParseExact(dateTime, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result)) {
                return DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result) ? result : DateTime.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Writes a date in the same "o" pattern that the parser above tries first, so a saved
        /// value reads back unchanged.
        /// </summary>
        private static string ConvertDateTimeUtc(DateTime dateTime)
        {
            return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The mod folder is mods/&lt;first path segment&gt;; for example "MyMod\tiles\a.png" gives
        /// mods/MyMod. Every non-manifest entry must start with that segment and contain a
        /// separator, or this throws. A package holding only a manifest falls back to the manifest
        /// "name". Entry names are split on '\' and '/', whereas manifest keys in the next two
        /// methods are split on '/'.
        /// </summary>
        private string GetModPathFromPackage(ZipArchive package)
        {
            string rootPath;
            List<ZipArchiveEntry> files = package.Entries.Where(entry => entry.FullName != "manifest").ToList();

            if(files.Count <= 0) {
                // Reached only when the package has no entries other than "manifest". First throws
                // if the archive has no "manifest" entry either, so an empty archive fails here.
                ZipArchiveEntry manifestEntry = package.Entries.First(entry => entry.FullName == "manifest");
                Blob manifest = BlobAllocator.Blob(true);
                using(Stream stream = manifestEntry.Open()) {
                    using(MemoryStream ms = new MemoryStream()) {
                        stream.CopyTo(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        manifest.LoadJsonStream(ms);
                    }
                }
                return FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifest.GetString("name"));
            } else {
                rootPath = files[0].FullName.Split('\\', '/')[0];
                if(files.Any(entry => !entry.FullName.StartsWith(rootPath) || entry.FullName.IndexOfAny(new[] { '\\', '/' }) < 0)) throw new Exception("Root directory for mod package not found! Package is not valid.");
                return FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, rootPath);
            }
        }

        /// <summary>
        /// Takes the manifest's "files" blob, not the whole manifest; UninstallMod(Blob) passes it
        /// that way. Keys are split on '/', so "MyMod/tiles/a.png" gives mods/MyMod. An empty files
        /// blob throws instead of falling back to a name.
        /// </summary>
        private string GetModPathFromManifest(Blob manifest)
        {
            List<KeyValuePair<string, BlobEntry>> files = manifest.KeyValueIteratable.Where(entry => entry.Key != "manifest").ToList();
            if(files.Count <= 0) throw new Exception("Manifest file had no files in file blob. Possibly a broken manifest.");
            // The root segment comes from the first key. The check on the next line then requires
            // every other key to start with it and to contain a '/'.
            string rootPath = manifest.KeyValueIteratable.First().Key.Split('/')[0];

            if(files.Any(entry => !entry.Key.StartsWith(rootPath) || entry.Key.IndexOf('/') < 0)) throw new Exception("Root directory for mod package not found! Package is not valid.");
            return FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, rootPath);
        }

        /// <summary>
        /// Takes the whole manifest and reads its "files" blob itself; RemoveMod uses it with an
        /// installed manifest. When the files blob has no keys, the mod folder is named after the
        /// manifest's "name" value.
        /// </summary>
        private string GetModPathFromBlob(Blob blob)
        {
            Blob files = blob.GetBlob("files");
            string rootPath;

            List<KeyValuePair<string, BlobEntry>> fileBlob = files.KeyValueIteratable.Where(entry => entry.Key != "manifest").ToList();
            if(files.KeyValueIteratable.Count <= 0) {
                return FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, blob.GetString("name"));
            } else {
                rootPath = fileBlob[0].Key.Split('/')[0];
                if(fileBlob.Any(entry => !entry.Key.StartsWith(rootPath) || entry.Key.IndexOf('/') < 0)) throw new Exception("Root directory for mod package not found! Manifest is not valid.");
                return FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, rootPath);
            }
        }

        /// <summary>
        /// The last list column stores the package path relative to _packageDirectoryPath; this
        /// turns it back into a full path.
        /// </summary>
        private string GetFullPackagePath(string packagePath)
        {
            return FileSystem.Combine(_packageDirectoryPath, packagePath);
        }
        #endregion _Path/ModInfo_Processing_
        #region _Loading&Saving_
        /// <summary>
        /// Creates both folders if they are missing, so later file listings under them do not fail
        /// on a fresh install. Call it before any method that reads the two path fields.
        /// </summary>
        public void SetupPaths()
        {
            _packageDirectoryPath = FileSystem.Combine(CreatePathFromRoot("../LocalContent/"), "packages");
            if(!PathFacade.DirectoryExists(_packageDirectoryPath)) PathFacade.CreateDirectory(_packageDirectoryPath);

            // Mods extract to root/mods. For example, a package rooted at "MyMod" installs to
            // root/mods/MyMod, with its manifest copy at root/mods/MyMod.manifest.
            _unpackDirectoryPath = CreatePathFromRoot("mods");
            if(!PathFacade.DirectoryExists(_unpackDirectoryPath)) PathFacade.CreateDirectory(_unpackDirectoryPath);
        }

        /// <summary>
        /// Rebuilds the list from disk. For each package file it opens the zip, finds the mod
        /// folder, validates the manifest, works out the install state and builds one row.
        /// checkValidity set to true skips the orphan-manifest check at the end. A package that
        /// throws adds an error line and gets no row, and the other packages still load.
        /// </summary>
        public void ReloadMods(bool checkValidity = false)
        {
            SetupPaths();

            // Remembers the selected rows by their last cell (the relative package path), because
            // the items are recreated below. Matching rows are selected again afterwards.
            string[] selected = lvMods.SelectedItems.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text).ToArray();

            lvMods.BeginUpdate();
            lvMods.Items.Clear();

            List<object[]> errors = new List<object[]>();

            // Includes subscribed workshop folders. Gathering them may connect to the platform
            // and, if banned items are found, prompt the user and run a content build before any
            // row exists.
            List<string> allPackages = GetAllSxlFiles();

            List<string> knownPackages = new List<string>();
            foreach(string filePath in allPackages) {
                try {
                    using(FileStream packageFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                        using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {

                            string fullModPath = GetModPathFromPackage(package);

                            // When TryGetManifestBlob returns false, CheckManifest always throws:
                            // either the manifest entry is missing or it has no "files". After
                            // this line manifestBlob is therefore a loaded manifest that has a
                            // files blob.
                            if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);

                            // A missing mod folder means not installed. The checks below can only
                            // move the state from Local to External or RequiresUpdate.
                            PackageInstallationState installState = PathFacade.DirectoryExists(fullModPath) ? PackageInstallationState.Local : PackageInstallationState.Invalid;

                            if(installState == PackageInstallationState.Local) {        // Check if all files
                                // returnImmediately stops at the first extracted file that is
                                // absent from the manifest or whose hash differs. ignoreCache
                                // skips *.cache files, so cache files next to assets do not make a
                                // mod look modified.
                                if(!GetNonPartialModFiles(fullModPath, manifestBlob.GetBlob("files"), true, true, out _)) {
                                    installState = PackageInstallationState.External;
                                }
                            }

                            CreateModDialog.ModDetails details = GetModDetails(manifestBlob);

                            // The installed manifest copy is written at install time. If it no
                            // longer equals the package manifest, or cannot be parsed, the package
                            // has changed since it was installed and shows as "Out Of Date".
                            if(installState == PackageInstallationState.Local || installState == PackageInstallationState.External) {             // Check if manifest up to update.
                                string manifestFilePath = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name") + ".manifest");
                                if(PathFacade.FileExists(manifestFilePath)) {
                                    using(FileStream manifestFileStream = File.Open(manifestFilePath, FileMode.Open)) {
                                        Blob otherManifestBlob = BlobAllocator.Blob(true);
                                        try {
                                            otherManifestBlob.LoadJsonStream(manifestFileStream);
                                            if(!otherManifestBlob.BlobEquals(manifestBlob)) {
                                                installState = PackageInstallationState.RequiresUpdate;
                                            }
                                        } catch(Exception) { installState = PackageInstallationState.RequiresUpdate; }
                                    }
                                }
                            }

                            // Manifest names collected here are the ones
                            // CheckForManifestsWithNoPackage compares against installed manifest
                            // file names.
                            knownPackages.Add(manifestBlob.GetString("name"));

                            bool isNotWorkshopItem;
                            // Ownership decides whether the user may change, remake or upload the
                            // package. A package counts as the user's own when its manifest userID
                            // is 0 (never uploaded) or equals the signed-in user's ID.
                            if(_platformModding.Available) {            // If in release mode and in Dornenor, you have to able to connect to steam to upload
                                if(!_platformModding.TryGetUserId(out ulong userId)) throw new Exception("Was not able to get UserID even though Steam manager was initiated.");
                                ulong modUserId = (ulong)manifestBlob.GetLong("userID", 0);
                                isNotWorkshopItem = modUserId == 0 || modUserId == userId;
                            } else {
                                // Without a platform connection only never-uploaded packages count
                                // as owned, since there is no user ID to compare against.
                                isNotWorkshopItem = manifestBlob.GetLong("userID", 0) == 0;        // If never uploaded, you can upload ( Steam isn't available)
                            }

                            // Column order matches the designer: status (empty, drawn by hand),
                            // name, author, description, three dates, ownership as "True"/"False"
                            // at index 7, and package path last. Other methods read index 7 and
                            // the last cell directly, so moving columns breaks them.
                            ListViewItem item = new ListViewItem(new[] {
                                "",
                                details.Name,
                                details.Author,
                                details.Description,
                                details.CreatedOn == DateTime.MinValue ? "N/A" : details.CreatedOn.ToLocalTime().ToShortDateString(),
                                details.LastUpdated == DateTime.MinValue ? "N/A" : details.LastUpdated.ToLocalTime().ToShortDateString(),
                                details.LastInstalled == DateTime.MinValue ? "N/A" : details.LastInstalled.ToLocalTime().ToShortDateString(),
                                isNotWorkshopItem.ToString(),
                                FileSystem.NormalizePath(Extensions.MakePathRelative(_packageDirectoryPath, filePath)),
                                }) {
                                    // The install state lives in Tag. lvMods_DrawSubItem and the
                                    // tooltip read it, and install, uninstall and delete choose
                                    // their actions from it.
                                    Tag = installState
                                };
                            lvMods.Items.Add(item);
                        }
                    }
                } catch(Exception error) {           // In case a package is corrupt / broken, we shouldn't just break here
                    errors.Add(new object[] {
                        PathFacade.GetFileName(filePath),
                        error.Message
                    });
                }
            }

            // Failed packages are reported together in one dialog after the loop, not one message
            // per package.
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while Reloading Mod List", "Failed to open the following Sxlmods:");

            // Layout is resumed before the column sizing and selection below, because
            // AutoResizeColumns measures the rendered sub-item bounds.
            lvMods.EndUpdate();
            if(lvMods.Items.Count <= 0) {
                lvMods.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            } else {
                int lastItemIndex = lvMods.Columns.Count - 1;
                // With nothing selected before the reload, the first row is selected so the
                // context menu actions have a target.
                if(selected.Length == 0) lvMods.Items[0].Selected = true;
                else {
                    foreach(ListViewItem item in lvMods.Items.Cast<ListViewItem>().Where(item => selected.Contains(item.SubItems[lastItemIndex].Text))) item.Selected = true;
                }
                // All columns are sized to content when any package path is wider than its column,
                // and to header text otherwise. For example, a path cell 300 pixels wide in the
                // 200-pixel Package column switches the whole list to content sizing.
                lvMods.AutoResizeColumns(lvMods.Items.Cast<ListViewItem>().Max(item => item.SubItems[lastItemIndex].Bounds.Width) > lvMods.Columns[lastItemIndex].Width ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);

                if(!checkValidity) {
                    try {
                        // Offers to uninstall installed mods whose package is gone. Its errors are
                        // caught here so a broken manifest cannot stop the list from loading.
                        CheckForManifestsWithNoPackage(knownPackages);
                    } catch(Exception error) {           // In case a package is corrupt / broken, we shouldn't just break here
                        DialogMethods.DisplayErrors(this, new[] { new string[] {
                        "",
                        error.Message
                    } }, "Error while Reloading Mod List", "Failed to check/delete installed Sxlmods:");
                    }
                }
            }
        }

        /// <summary>
        /// Returns full paths of every *.sxlmod under the package folder (searched recursively)
        /// plus every *.sxlmod inside each subscribed workshop item folder that exists. The list
        /// may be empty.
        /// </summary>
        List<string> GetAllSxlFiles()
        {
            List<string> allPackages = new List<string>();


            allPackages.AddRange(PathFacade.DirectoryGetFiles(_packageDirectoryPath, "*.sxlmod", SearchOption.AllDirectories));
            // The lookup connects to the platform and may remove banned items before returning
            // their folders; with the stub it returns no folders.
            IEnumerable<string> workshopPackages = FindSteamWorkshopSubscribedItems();
            foreach(string workshopItemFolder in workshopPackages) {
                if(!PathFacade.DirectoryExists(workshopItemFolder)) { continue; }
                string[] directoryFiles = PathFacade.DirectoryGetFiles(workshopItemFolder, "*.sxlmod", SearchOption.AllDirectories);
                foreach(string sxlmodFile in directoryFiles) allPackages.Add(PathFacade.Combine(workshopItemFolder + "/", sxlmodFile));
            }

            return allPackages;
        }

        /// <summary>
        /// Compares each installed &lt;name&gt;.manifest in the mods folder with packageNames,
        /// which are manifest "name" values. Every name not in the list is shown in one prompt, and
        /// on Yes all of them are uninstalled. An empty list marks every installed manifest as
        /// orphaned. Returns true only if something was removed.
        /// </summary>
        public bool CheckForManifestsWithNoPackage(List<string> packageNames)
        {
            string[] manifests = PathFacade.DirectoryGetFiles(_unpackDirectoryPath, "*.manifest", SearchOption.TopDirectoryOnly);

            bool changeDone = false;

            List<string> manisToRemove = new List<string>();
            StringBuilder fileNames = new StringBuilder();

            foreach(string manifest in manifests) {
                // Matching is by file name without extension, so "MyMod.manifest" is kept when
                // "MyMod" is in the list. The comparison is case-sensitive.
                if(packageNames.Contains(PathFacade.GetFileNameWithoutExtension(manifest))) { continue; }
                manisToRemove.Add(manifest);
                fileNames.AppendLine(PathFacade.GetFileNameWithoutExtension(manifest));
            }
            // One Yes/No prompt covers all orphaned manifests; answering No leaves every one of
            // them installed.
            if(manisToRemove.Count > 0 && ClipboardMessageBox.Show(this, "The following Sxlmods no longer exist. Do you want to uninstall them?", fileNames.ToString(), "Sxlmod file no longer exists", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                foreach(string mani in manisToRemove) {
                    if(!File.Exists(mani)) {
                        FileSystem.DeleteDirectory(FileSystem.NormalizePath(mani.Remove(mani.Length - ".manifest".Length)), true);
                        File.Delete(mani);
                    } else {
                        // Existing manifest: the files it lists are uninstalled with the Blob
                        // overload, and the manifest itself is deleted once its stream is closed.
                        using(FileStream fs = new FileStream(mani, FileMode.Open)) {
                            Blob manifest = BlobAllocator.Blob(true);
                            manifest.LoadJsonStream(fs);
                            UninstallMod(manifest, false);
                        }
                        File.Delete(mani);
                    }
                    changeDone = true;
                }
            }
            return changeDone;
        }

        #endregion _Loading&Saving_
        #region _Management_
        /// <summary>
        /// Returns true only when the archive has an entry named exactly "manifest" whose JSON
        /// contains "files". Without the entry it returns false with a null blob; without "files"
        /// it returns false with the parsed blob. Callers pair a false result with CheckManifest,
        /// which throws in both cases.
        /// </summary>
        private static bool TryGetManifestBlob(ZipArchive package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)
        {
            manifestBlob = null;
            manifestEntry = package.Entries.FirstOrDefault(entry => entry.FullName == "manifest");
            if(manifestEntry == null) return false;
            manifestBlob = BlobAllocator.Blob(true);
            // The entry is copied to a MemoryStream before parsing, so LoadJsonStream reads from a
            // seekable stream that starts at position 0.
            using(Stream manifestStream = manifestEntry.Open()) {
                using(MemoryStream ms = new MemoryStream()) {
                    manifestStream.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    manifestBlob.LoadJsonStream(ms);
                }
            }
            // A manifest that parses but lacks "files" still comes back through manifestBlob, so
            // CheckManifest can tell "ill-formed" apart from "missing".
            return manifestBlob.Contains("files");
        }

        /// <summary>
        /// File-based variant used for installed &lt;name&gt;.manifest files. Any read or parse
        /// failure is logged to the console and returns false, so callers can fall back to another
        /// manifest.
        /// </summary>
        private static bool TryGetManifestBlob(string filepath, out Blob manifestBlob)
        {
            manifestBlob = null;
            if(!PathFacade.FileExists(filepath)) return false;
            try {
                manifestBlob = BlobAllocator.Blob(true);
                using(FileStream manifestStream = new FileStream(filepath, FileMode.Open)) {
                    using(MemoryStream ms = new MemoryStream()) {
                        manifestStream.CopyTo(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        manifestBlob.LoadJsonStream(ms);
                    }
                }
                return manifestBlob.Contains("files");
            } catch(Exception x) {
                Console.WriteLine(x);
                return false;
            }
        }



        /// <summary>
        /// Missing text fields become "", visibility defaults to "Public", missing dates become
        /// DateTime.MinValue (shown as "N/A") and missing tags become an empty set.
        /// </summary>
        private static CreateModDialog.ModDetails GetModDetails(Blob manifestBlob)
        {
            return new CreateModDialog.ModDetails {
                Name = manifestBlob.GetString("name", ""),
                Author = manifestBlob.GetString("author", ""),
                Description = manifestBlob.GetString("description", ""),
                Visibility = manifestBlob.GetString("visibility", "Public"),


                CreatedOn = manifestBlob.Contains("createdOn") ? ConvertDateTimeUtc(manifestBlob.GetString("createdOn")) : DateTime.MinValue,
                LastUpdated = manifestBlob.Contains("lastUpdated") ? ConvertDateTimeUtc(manifestBlob.GetString("lastUpdated")) : DateTime.MinValue,
                LastInstalled = manifestBlob.Contains("lastInstalled") ? ConvertDateTimeUtc(manifestBlob.GetString("lastInstalled")) : DateTime.MinValue,

                Tags = manifestBlob.Contains("tags") ? manifestBlob.GetStringList("tags").ToSet() : new HashSet<string>()
            };
        }

        /// <summary>
        /// Writes the details into the given blob and returns that same blob. Dates are stored in
        /// the "o" pattern. Callers pass either a fresh blob or a loaded manifest whose other keys,
        /// such as "files", "fileId" and "userID", are left in place.
        /// </summary>
        private static Blob FillModDetailsBlob(Blob manifestBlob, CreateModDialog.ModDetails details)
        {
            manifestBlob.SetString("name", details.Name);
            manifestBlob.SetString("author", details.Author);
            manifestBlob.SetString("description", details.Description);
            manifestBlob.SetString("visibility", details.Visibility);

            manifestBlob.SetString("createdOn", ConvertDateTimeUtc(details.CreatedOn));
            manifestBlob.SetString("lastUpdated", ConvertDateTimeUtc(details.LastUpdated));
            manifestBlob.SetString("lastInstalled", ConvertDateTimeUtc(details.LastInstalled));

            manifestBlob.SetString("visibility", details.Visibility);

            // The tag list is cleared and refilled from the HashSet, so old tags are dropped and
            // each tag appears once.
            var tags = manifestBlob.FetchList("tags");
            tags.Clear();
            foreach(string tag in details.Tags) {
                BlobEntry entry = BlobAllocator.ListEntry();
                entry.SetString(tag);
                tags.Add(entry);
            }

            return manifestBlob;
        }

        /// <summary>
        /// Used when an added archive has no manifest: the name comes from the file name, creation
        /// is stamped with the current UTC time, and the other dates stay MinValue so they show
        /// "N/A".
        /// </summary>
        private static CreateModDialog.ModDetails CreateDefaultModDetails(string nameSuggestion)
        {
            return new CreateModDialog.ModDetails() {
                Name = String.IsNullOrEmpty(nameSuggestion) ? "" : nameSuggestion,
                Author = "",
                Description = "",
                Visibility = "Public",

                CreatedOn = DateTime.UtcNow,
                LastUpdated = DateTime.MinValue,
                LastInstalled = DateTime.MinValue,

                Tags = new HashSet<string>()
            };
        }
        /// <summary>
        /// Called only after TryGetManifestBlob returned false. The first check catches a missing
        /// entry, where the blob is null; the second catches a manifest without "files".
        /// </summary>
        private static void CheckManifest(Blob manifestBlob, ZipArchiveEntry manifestEntry)
        {
            if(manifestEntry == null) throw new Exception("Missing manifest! Mod package is not valid.");
            if(!manifestBlob.Contains("files")) throw new Exception("Ill-formed manifest! Mod package is not valid.");
        }

        /// <summary>
        /// Returns every non-manifest entry after checking that there is at least one, that no
        /// entry name climbs to a parent folder, and that the sorted normalized entry names equal
        /// the sorted keys of the manifest's files blob. The package is rejected if it has an extra
        /// entry, a missing entry or a duplicate.
        /// </summary>
        private static IEnumerable<ZipArchiveEntry> CheckPackageFiles(Blob manifestBlob, ZipArchiveEntry manifestEntry, IEnumerable<ZipArchiveEntry> packageEntries)
        {
            Blob files = manifestBlob.GetBlob("files");
            IEnumerable<string> fileNames = files.KeyValueIteratable.Keys.Sorted();

            List<ZipArchiveEntry> actualFiles = packageEntries.Where(entry => entry != manifestEntry).ToList();
            if(actualFiles.Count <= 0) throw new Exception("Missing mod files! Mod package is not valid.");
            foreach(ZipArchiveEntry file in actualFiles)
                if(FileSystem.DetectParentTraversal(file.FullName))
                    throw new Exception("Parent directory traversal not allowed");
            // Entry names are normalized the same way the files keys were when packages were
            // built, so "MyMod\a.png" in the zip matches the key stored for it.
            IEnumerable<string> actualFileNames = actualFiles.Select(entry => FileSystem.NormalizePath(entry.FullName)).Sorted();

            if(!fileNames.SequenceEqual(actualFileNames)) throw new Exception("Manifest does not match mod files! Mod package is not valid.");
            return actualFiles;
        }

        /// <summary>
        /// Lists installed files whose hash matches the manifest as (manifest key, full path)
        /// pairs. It checks DLL and .mod files in the program folder first, then every file under
        /// fullModPath. With returnImmediately, any unknown or mismatched file returns false at
        /// once; otherwise mismatches are left out of the list. It also returns false when the DLL
        /// check fails or the mod folder is missing.
        /// </summary>
        private static bool GetNonPartialModFiles(string fullModPath, Blob manifestFilesBlob, bool returnImmediately, bool ignoreCache, out List<KeyValuePair<string, string>> nonPartialFiles)
        {
            if(!GetNonPartialDllModFiles(manifestFilesBlob, returnImmediately, out nonPartialFiles)) return false;
            if(!PathFacade.DirectoryExists(fullModPath)) return false;
            string[] allFiles = PathFacade.DirectoryGetFiles(fullModPath, "*.*", SearchOption.AllDirectories);
            foreach(string file in allFiles)  {
                if(ignoreCache && file.EndsWith(".cache")) {
                    continue;
                }
                // Rebuilds the manifest key from the disk path. For example, fullModPath
                // ...\mods\MyMod and file ...\mods\MyMod\tiles\a.png give "tiles\a.png" after
                // removing the prefix and its separator, and that joined under "MyMod" is the key
                // looked up. The file path must start with fullModPath plus one separator.
                string filePath = FileSystem.CombineWithNoParentTraversel(PathFacade.GetFileName(fullModPath), FileSystem.NormalizePath(file).Remove(0, fullModPath.Length + 1));
                if(!manifestFilesBlob.TryGetBlob(filePath, out Blob fileBlob)) {
                    if(returnImmediately) return false;
                    continue;
                }

                string hash;
                using(FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read)) {
                    hash = AssetBundle.Hash(fileStream);
                }

                // A file whose hash differs from the manifest is treated as a user change. Such
                // files are never added to the list, so uninstalling leaves them on disk.
                if(fileBlob.GetString("hash") != hash) {
                    if(returnImmediately) return false;
                } else nonPartialFiles.Add(new KeyValuePair<string, string>(filePath, file));
            }
            return true;
        }

        /// <summary>
        /// DLL and .mod entries are installed next to the running assembly, not under mods, so they
        /// are checked there by file name alone. A manifest DLL missing from that folder is skipped
        /// rather than counted as a mismatch. The out list is always created here, even when the
        /// method returns false.
        /// </summary>
        private static bool GetNonPartialDllModFiles(Blob manifestFilesBlob, bool returnImmediately, out List<KeyValuePair<string, string>> nonPartialFiles)
        {
            nonPartialFiles = new List<KeyValuePair<string, string>>();
            string modManagerLocation = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation());
            if(modManagerLocation == null) return false;
            List<string> allFiles = PathFacade.DirectoryGetFiles(modManagerLocation, "*.dll", SearchOption.TopDirectoryOnly).ToList();
            allFiles.AddAll(PathFacade.DirectoryGetFiles(modManagerLocation, "*.mod", SearchOption.TopDirectoryOnly));

            IEnumerable<KeyValuePair<string, BlobEntry>> dlls = manifestFilesBlob.KeyValueIteratable.Where(x => x.Key.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || x.Key.EndsWith(".mod", StringComparison.OrdinalIgnoreCase));
            foreach(var file in dlls) {
                // Matching uses only the file name, so "MyMod/lib/Foo.dll" in the manifest is
                // compared with Foo.dll in the program folder.
                string localFile = allFiles.FirstOrDefault(x => PathFacade.GetFileName(x) == PathFacade.GetFileName(file.Key));
                if(string.IsNullOrEmpty(localFile)) continue;

                string hash;
                using(FileStream fileStream = File.Open(localFile, FileMode.Open, FileAccess.Read)) {
                    hash = AssetBundle.Hash(fileStream);
                }
                if(file.Value.Blob().GetString("hash") != hash) {
                    if(returnImmediately) return false;
                } else nonPartialFiles.Add(new KeyValuePair<string, string>(file.Key, localFile));
            }

            return true;
        }

        /// <summary>
        /// Installs or reinstalls each row according to its state. Local rows ask for confirmation
        /// to reinstall; External and RequiresUpdate rows ask before overwriting changes. Every
        /// other state installs without asking. After the loop, ContentBuilder runs once if any
        /// package was installed, and the list is reloaded if reloadMods is true.
        /// </summary>
        private void InstallPackages(IEnumerable<ListViewItem> items, bool reloadMods = true)
        {
            List<object[]> errors = new List<object[]>();
            bool hasChanged = false;
            foreach(ListViewItem item in items) {
                string path = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
                try {
                    PackageInstallationState state = (PackageInstallationState)item.Tag;
                    bool reinstall = false;
                    // For reinstalls the old files are removed first, and reinstall=true then
                    // suppresses the DLL warning and the overwrite prompt in InstallPackage.
                    switch(state) {
                        case PackageInstallationState.Local:
                            if(MessageBox.Show(this, "The Sxlmod " + path + " is already installed. Are you sure you would like to re-install it?", "Installing Sxlmod", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                                continue;
                            }
                            UninstallMod(GetFullPackagePath(path), true);
                            reinstall = true;
                            break;
                        case PackageInstallationState.External:
                        case PackageInstallationState.RequiresUpdate:
                            if(MessageBox.Show(this, "The Sxlmod " + path + " is partially installed or out of date. Do you want to update it and overwrite any possible changes?", "Installing Sxlmod", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                                continue;
                            }
                            UninstallMod(GetFullPackagePath(path), true);
                            reinstall = true;
                            break;
                    }

                    InstallPackage(GetFullPackagePath(path), true, reinstall);
                    hasChanged = true;
                } catch(Exception error) {
                    errors.Add(new object[] {
                        path,
                        error.Message
                    });
                    // A failed row is marked Error so the status column shows it until the next
                    // reload replaces the row.
                    item.Tag = PackageInstallationState.Error;
                }
            }
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while Installing Sxlmods", "Failed to install the following Sxlmods:");
            // ContentBuilder runs once for the whole batch, with the installed rows shown as
            // Validating while it works.
            if(hasChanged) RunContentBuilder(items, true, "Running Content Builder. Please wait...", false);
            if(reloadMods) ReloadMods(false);
        }

        /// <summary>
        /// Validates the package, then extracts each entry under the mods folder. DLL and .mod
        /// entries go into the program folder instead. Finally it writes the installed manifest
        /// copy. Declining the DLL warning returns before anything is extracted. Declining the
        /// overwrite prompt returns before the installed manifest is written.
        /// </summary>
        public void InstallPackage(string fullPackagePath, bool checkOverwrite, bool reinstall)
        {
            if(!PathFacade.FileExists(fullPackagePath)) throw new Exception("The Sxlmod does not exist: " + fullPackagePath);
            using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open)) {
                using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {
                    if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);
                    IEnumerable<ZipArchiveEntry> packageFiles = CheckPackageFiles(manifestBlob, manifestEntry, package.Entries);
                    // The warning appears only for first-time installs; reinstall skips it because
                    // the user already accepted the same package.
                    if(!reinstall && packageFiles.Any(x => x.FullName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || x.FullName.EndsWith(".mod", StringComparison.OrdinalIgnoreCase))) {
                        if(MessageBox.Show(this, "The Sxlmod " + PathFacade.GetFileName(fullPackagePath) + " contains .dll files. These files can be malicious and cause damage to your computer. Are you sure you want to install this mod?", "Installing Sxlmod", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                    }
                    string modPath = GetModPathFromPackage(package);
                    if(!PathFacade.DirectoryExists(modPath)) PathFacade.CreateDirectory(modPath);

                    bool shownOverride = true;

                    foreach(ZipArchiveEntry file in packageFiles) {
                        string filePath = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, file.FullName);
                        string directoryPath = PathFacade.GetDirectoryName(filePath) ?? "";
                        // Example: "MyMod\lib\Foo.dll" is written as <program folder>\Foo.dll, so
                        // any subfolder inside the package is dropped for these files.
                        if( filePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || filePath.EndsWith(".mod", StringComparison.OrdinalIgnoreCase)) {
                            directoryPath = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()) ?? "";
                            filePath = directoryPath + PathFacade.DirectorySeparatorChar + PathFacade.GetFileName(filePath);
                        }
                        if(!PathFacade.DirectoryExists(directoryPath)) PathFacade.CreateDirectory(directoryPath);

                        // shownOverride turns false at the first file that already exists, so at
                        // most one overwrite question is asked per package. With checkOverwrite
                        // false, existing files are overwritten silently.
                        if(checkOverwrite & shownOverride && PathFacade.FileExists(filePath)) {
                            shownOverride = false;
                            if(!reinstall && MessageBox.Show(this, "The mod destination " + modPath + " contains files with the same names. Would you like to overwrite them?", "Installing Sxlmod", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                        }

                        // FileMode.Create truncates an existing file, so a shorter new file leaves
                        // no trailing bytes from the old one.
                        using(Stream packageFile = File.Open(filePath, FileMode.Create, FileAccess.Write)) {
                            using(Stream entryFile = file.Open()) {
                                entryFile.CopyTo(packageFile);
                            }
                        }
                    }
                    // Writing the installed manifest copy last marks the install complete;
                    // ReloadMods compares against this copy to detect updates.
                    UpdateInstallManifest(manifestBlob);
                }
            }
        }

        /// <summary>
        /// Rows marked Invalid (not installed) are skipped. ContentBuilder runs only when
        /// reloadMods is true and at least one mod was actually uninstalled.
        /// </summary>
        private void UninstallMods(IEnumerable<ListViewItem> items, bool reloadMods = true, bool reinstall = false)
        {
            List<object[]> errors = new List<object[]>();
            bool anyChanged = false;
            foreach(ListViewItem item in items) {
                string modPath = GetFullPackagePath(item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text);
                try {
                    if((PackageInstallationState)item.Tag == PackageInstallationState.Invalid) {
                        continue;
                    }
                    UninstallMod(modPath, reinstall);
                    anyChanged = true;
                } catch(Exception error) {
                    errors.Add(new object[] { modPath, error.Message });
                }
            }
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while Uninstalling Sxlmods", "Failed to uninstall mods:");
            if(reloadMods) {
                if(anyChanged) RunContentBuilder(items, true, "Running Content Builder. Please wait...", false);
                ReloadMods(false);
            }
        }

        /// <summary>
        /// Uninstalls using the installed manifest copy when it can be read, and the package's own
        /// manifest otherwise. Only files whose hashes still match are deleted, together with their
        /// ".cache" siblings. Empty folders are then removed bottom-up, and the installed manifest
        /// is deleted last. A package whose manifest lists no files can also delete the package
        /// file itself.
        /// </summary>
        public void UninstallMod(string fullPackagePath, bool reinstall)
        {
            if(!PathFacade.FileExists(fullPackagePath)) throw new Exception("The Sxlmod does not exist: " + fullPackagePath);
            bool deleteArchive = false;
            using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open)) {
                using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {
                    if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);


                    string manifestFilePath = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name") + ".manifest");
                    Blob realManifestBlob;
                    // The installed copy records what was actually extracted, which can differ
                    // from the package if the package was changed after installing.
                    if(!TryGetManifestBlob(manifestFilePath, out realManifestBlob)) realManifestBlob = manifestBlob;

                    Blob files = realManifestBlob.GetBlob("files");
                    // Example: a package created with no files has nothing to uninstall. Outside a
                    // reinstall the user is asked whether to delete the package itself, and
                    // declining returns with nothing changed.
                    if(files.KeyValueIteratable.Count <= 0)
                    {
                        if(!reinstall && MessageBox.Show(this, "The Sxlmod " + PathFacade.GetFileName(fullPackagePath) + " has no files and therefore cannot be reinstalled. Continuing will delete the package. Do you want to continue?", "Uninstalling Sxlmod", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            return;
                        }
                        deleteArchive = true;
                    }

                    string modPath = GetModPathFromPackage(package);

                    // returnImmediately is false, so every matching file is collected. Modified
                    // files and files not in the manifest are left behind.
                    GetNonPartialModFiles(modPath, files, false, false, out List<KeyValuePair<string, string>> nonPartialFiles);
                    string modManagerRootPath = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation());
                    foreach(KeyValuePair<string, string> file in nonPartialFiles) {
                        try {
                            if(file.Value.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.Value.EndsWith(".mod", StringComparison.OrdinalIgnoreCase)) {
                                string fileFileName = PathFacade.GetFileName(file.Value);
                                File.Delete(FileSystem.CombineWithNoParentTraversel(modManagerRootPath, fileFileName));
                            }
                            File.Delete(file.Value);
                            File.Delete(file.Value + ".cache");
                        } catch(Exception error) {
                            throw new Exception("Error while deleting file: " + file.Key + "\n" + error.Message);
                        }
                    }

                    if(PathFacade.DirectoryExists(modPath)) {
                        // Directories are sorted by separator count, deepest first. Because Where
                        // is evaluated as the loop advances, a parent whose children were just
                        // deleted is found empty and is removed too. For example, MyMod\a\b goes
                        // before MyMod\a.
                        IEnumerable<string> allDirectories = PathFacade.DirectoryGetDirectories(modPath, "*", SearchOption.AllDirectories).Sorted((x, y) => {
                            int xStrLen = x.Count(c => c == '\\' || c == '/');
                            int yStrLen = y.Count(c => c == '\\' || c == '/');
                            return xStrLen == yStrLen ? 0 : xStrLen < yStrLen ? 1 : -1;
                        });
                        foreach(string modDir in allDirectories.Where(modDir => !Directory.EnumerateFileSystemEntries(modDir).Any())) FileSystem.DeleteDirectory(modDir, false);
                        if(!Directory.EnumerateFileSystemEntries(modPath).Any()) FileSystem.DeleteDirectory(modPath, false);
                    }

                    if(PathFacade.FileExists(manifestFilePath)) File.Delete(manifestFilePath);
                }
            }
            // The package is deleted only after its stream and archive are closed, because the
            // open FileStream would block the delete.
            if(deleteArchive) File.Delete(fullPackagePath);
        }

        /// <summary>
        /// Uninstalls from a manifest alone, for installed manifests whose package no longer
        /// exists. It removes hash-matching files and empty folders like the path overload. The
        /// manifest file itself is left for the caller to delete.
        /// </summary>
        public void UninstallMod(Blob manifest, bool reinstall)
        {
            Blob files = manifest.GetBlob("files");
            string modPath = GetModPathFromManifest(files);

            GetNonPartialModFiles(modPath, files, false, false, out List<KeyValuePair<string, string>> nonPartialFiles);
            string modManagerRootPath = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation());
            foreach(KeyValuePair<string, string> file in nonPartialFiles) {
                try {
                    if(file.Value.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.Value.EndsWith(".mod", StringComparison.OrdinalIgnoreCase)) {
                        string fileFileName = PathFacade.GetFileName(file.Value);
                        File.Delete(FileSystem.CombineWithNoParentTraversel(modManagerRootPath, fileFileName));
                    }
                    File.Delete(file.Value);
                    File.Delete(file.Value + ".cache");
                } catch(Exception error) {
                    throw new Exception("Error while deleting file: " + file.Key + "\n" + error.Message);
                }
            }

            if(PathFacade.DirectoryExists(modPath)) {
                IEnumerable<string> allDirectories = PathFacade.DirectoryGetDirectories(modPath, "*", SearchOption.AllDirectories).Sorted((x, y) => {
                    int xStrLen = x.Count(c => c == '\\' || c == '/');
                    int yStrLen = y.Count(c => c == '\\' || c == '/');
                    return xStrLen == yStrLen ? 0 : xStrLen < yStrLen ? 1 : -1;
                });
                foreach(string modDir in allDirectories.Where(modDir => !Directory.EnumerateFileSystemEntries(modDir).Any())) FileSystem.DeleteDirectory(modDir, false);
                if(!Directory.EnumerateFileSystemEntries(modPath).Any()) FileSystem.DeleteDirectory(modPath, false);
            }
        }

        /// <summary>
        /// Asks once for the whole set, then uninstalls each installed package and deletes its
        /// file. ContentBuilder runs with no rows marked if anything was uninstalled, and the list
        /// reloads at the end.
        /// </summary>
        private void DeletePackages(ICollection<ListViewItem> packageItems)
        {
            if(MessageBox.Show(this, "The following Sxlmods will be deleted permanently: " + string.Join(", ", packageItems.Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text)) + ". Are you sure you would like to continue?", "Deleting Sxlmods", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            ReloadMods();

            List<object[]> errors = new List<object[]>(packageItems.Count);
            bool anyChange = false;
            foreach(ListViewItem item in packageItems) {
                string path = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
                try {
                    string fullPackagePath = FileSystem.Combine(_packageDirectoryPath, path);

                    PackageInstallationState state = (PackageInstallationState)item.Tag;
                    if(state != PackageInstallationState.Invalid) {
                        UninstallMod(fullPackagePath, false);
                        anyChange = true;
                    }
                    // FileSystem.DeleteFile reports failure or cancellation as false, which
                    // becomes a per-package error here.
                    if(!FileSystem.DeleteFile(fullPackagePath, true)) throw new Exception("Error while deleting the file or the deletion was aborted.");
                } catch(Exception error) {
                    errors.Add(new object[] { item, error.Message });
                }
            }
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while Deleting Sxlmods", "Failed to delete the following Sxlmods:");
            // An empty list is passed so no rows are marked Validating; the rows are rebuilt by
            // the reload that follows anyway.
            if(anyChange) RunContentBuilder(new List<ListViewItem>(), true, "Running Content Builder. Please wait...", false);
            ReloadMods();
        }

        /// <summary>
        /// Quotes one command-line argument using the Windows parsing rules. Backslashes are
        /// doubled only before a quote or the closing quote, and a quote is escaped with one more
        /// backslash. For example, C:\a b\ becomes "C:\a b\\" and a"b becomes "a\"b". Null gives
        /// "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if(value == null) return "\"\"";
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach(char c in value) {
                if(c == '\\') {
                    backslashes++;
                    continue;
                }
                // A run of n backslashes before a quote becomes 2n+1, so the parser reads n
                // literal backslashes followed by a literal quote.
                if(c == '"') builder.Append('\\', backslashes * 2 + 1);
                else builder.Append('\\', backslashes);
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is not read as escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Runs ContentBuilder on the calling thread with console output and no dialog. It blocks
        /// until the process exits and throws when the exit code is 1.
        /// </summary>
        public void RunContentBuilderInSync()
        {
            if(!BuildOnInstall || _building) return;

            Console.WriteLine();
            Console.WriteLine("Running Content Builder. This may take a while.");
            Console.WriteLine();

            _building = true;


            string contentBuilderExe = Lansatia.Base.PathFacade.Combine(PathFacade.EnvironmentCurrentDirectory, "Dornenor.ContentBuilder.exe");
            // When running from the ModManager build folder, the executable is taken from the
            // sibling ContentBuilder build folder instead.
            if (contentBuilderExe.Contains(@"\Dornenor.ModManager\bin\Debug\")) 
                contentBuilderExe = contentBuilderExe.Replace(@"\Dornenor.ModManager\bin\Debug\", @"\Dornenor.ContentBuilder\bin\Debug\");

            if (!PathFacade.FileExists(contentBuilderExe)) {
                throw new Exception("Failed to find ContentBuilder executable: "+ contentBuilderExe);
            }
            Process contentBuilder = new Process {
                StartInfo = new ProcessStartInfo(contentBuilderExe) {
                    Arguments = "/silent /modmanager " + QuoteArgument(_rootPath),
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                }
            };
            contentBuilder.Start();

            // Standard error is read to the end before WaitForExit, so the process cannot block on
            // a full redirected pipe while this thread waits for it.
            string errorText = contentBuilder.StandardError.ReadToEnd();
            Console.Write(errorText);

            contentBuilder.WaitForExit();

            _building = false;

            // Only exit code 1 counts as a failed build; any other code returns normally.
            if(contentBuilder.ExitCode == 1) {
                throw new Exception("Content Build error. Scroll up to find error.");
            }
        }

        /// <summary>
        /// Runs ContentBuilder on a BackgroundWorker while a modal progress dialog blocks this
        /// thread, then returns whether it succeeded. The given rows show Validating during the
        /// build and Error if the user cancels after a failure. With BuildOnInstall off or a build
        /// already running, nothing happens and true is returned.
        /// </summary>
        public bool RunContentBuilder(IEnumerable<ListViewItem> packageItems, bool formShown, string message, bool full)
        {
            bool success = true;

            if(packageItems == null) packageItems = new List<ListViewItem>();
            else {
                foreach(ListViewItem item in packageItems) {
                    item.Tag = PackageInstallationState.Validating;
                }
            }
            // Forces an immediate repaint so the Validating labels appear before the modal dialog
            // takes over.
            lvMods.Update();

            // _building is set before the worker starts and cleared in RunWorkerCompleted, so any
            // nested call made in the meantime returns without building.
            if(BuildOnInstall && !_building) {
                _building = true;
                BackgroundWorker builder = new BackgroundWorker();

                ProgressDialog dialog = new ProgressDialog("Content Builder", message) { ShowIcon = true };
                dialog.Shown += (o, args) => {
                    DisableControls();
                };
                dialog.Closed += (o, args) => {
                    EnableControls();
                };
                builder.DoWork += (o, args) => {
                    string contentBuilderExe = Lansatia.Base.PathFacade.Combine(PathFacade.EnvironmentCurrentDirectory, "Dornenor.ContentBuilder.exe");
                    if (contentBuilderExe.Contains(@"\Dornenor.ModManager\bin\Debug\")) 
                        contentBuilderExe = contentBuilderExe.Replace(@"\Dornenor.ModManager\bin\Debug\", @"\Dornenor.ContentBuilder\bin\Debug\");

                    if (!PathFacade.FileExists(contentBuilderExe)) {
                        throw new Exception("Failed to find ContentBuilder executable: "+contentBuilderExe);
                    }

                    string arguments;
                    
                    // A full build omits /modmanager; the "Validation Checks" menu item asks for
                    // this.
                    if(full)
                        arguments= "/silent " + QuoteArgument(_rootPath);
                    else
                        arguments= "/silent /modmanager " + QuoteArgument(_rootPath);

                    Process contentBuilder = new Process {
                        StartInfo = new ProcessStartInfo(contentBuilderExe) {
                            Arguments = arguments,
                            CreateNoWindow = true,
                            RedirectStandardError = true,
                            UseShellExecute = false
                        }
                    };
                    contentBuilder.Start();

                    string error = contentBuilder.StandardError.ReadToEnd();

                    contentBuilder.WaitForExit();

                    // An exception thrown in DoWork is handed to RunWorkerCompleted as args.Error,
                    // together with the process's stderr text.
                    if(contentBuilder.ExitCode == 1) throw new Exception("Content Build error. Scroll down to find the error: \n" + error);
                };
                // Runs on the UI thread after the worker ends. It either closes the dialog right
                // away, or, after a failure, asks Retry/Cancel first; either way closing the
                // dialog lets ShowDialog below return.
                builder.RunWorkerCompleted += (o, args) => {
                    _building = false;
                    if(args.Error != null) {

                        string modBuildException = PathFacade.Combine(PathFacade.EnvironmentCurrentDirectory, "ModException.txt");
                        if (modBuildException.Contains(@"\Dornenor.ModManager\bin\Debug\")) 
                            modBuildException = modBuildException.Replace(@"\Dornenor.ModManager\bin\Debug\", @"\Dornenor.ContentBuilder\bin\Debug\");


                        string exceptionMessage;
                        if(PathFacade.FileExists(modBuildException)) {
                            string exceptionFileText = Lansatia.Base.AtomicFile.ReadText(modBuildException);
                            // The first non-empty line of ModException.txt names the mod that
                            // broke the build. Without that file the message stays generic.
                            string[] lines = exceptionFileText.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                            if(lines.Length > 0) exceptionMessage = "Exception during asset building.\nThis was caused by the Mod: " + lines[0];
                            else exceptionMessage = "Exception during asset building.";
                        } else exceptionMessage = "Exception during asset building.";

                        DialogResult result = ClipboardMessageBox.Show(dialog, exceptionMessage,
                            args.Error.Message, "Build Assets Error", MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error);
                        // Retry starts a whole new build, with its own worker and dialog, while
                        // the current dialog is still open; its result replaces success.
                        if(result == DialogResult.Retry) success = RunContentBuilder(packageItems, formShown, "Retrying Content Builder. Please wait...", full);
                        else {
                            success = false;
                            foreach(ListViewItem item in packageItems) {
                                item.Tag = PackageInstallationState.Error;
                            }
                        }
                    }
                    dialog.Close();
                };
                builder.RunWorkerAsync();
                // formShown picks whether the dialog is owned by this form. ShowDialog blocks
                // until RunWorkerCompleted closes it, which is why success holds the final result
                // at the return.
                if(formShown) dialog.ShowDialog(this);
                else dialog.ShowDialog();
                dialog.BringToFront();
            }
            return success;
        }

        /// <summary>
        /// Disables the main menu and the row context menu while a progress dialog or detail dialog
        /// is open, so no second operation can start.
        /// </summary>
        private void DisableControls()
        {
            mainMenu.Enabled = false;
            cmsMod.Enabled = false;
        }

        private void EnableControls()
        {
            mainMenu.Enabled = true;
            cmsMod.Enabled = true;
        }


        public string AddExistingPackage(string file, List<object[]> errors, bool silent = false)
        {
            string newFile = null;
            try {
                // create new file path
                newFile = FileSystem.Combine(_packageDirectoryPath, PathFacade.GetFileNameWithoutExtension(file) + ".sxlmod");
                if(PathFacade.FileExists(newFile)) {
                    // Adding a package that is already the target file does nothing.
                    if(PathFacade.GetFullPath(file) == PathFacade.GetFullPath(newFile)) {
                        Console.WriteLine("The file is already in packages. Ignoring move.");
                        return newFile;
                    }
                    // Declining the replacement returns the existing path without copying. silent
                    // skips the question and always overwrites.
                    if(!silent && MessageBox.Show(this, "The Sxlmod " + newFile + " already exists. Would you like to replace it?", "Existing Sxlmod already exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return newFile;
                    File.Copy(file, newFile, true);
                } else File.Copy(file, newFile, false);


                using(FileStream packageFileStream = new FileStream(newFile, FileMode.Open, FileAccess.ReadWrite))

                using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Update, false)) {
                    // A complete manifest only needs its entries checked; CheckPackageFiles throws
                    // on any mismatch, which deletes the copy below.
                    if(TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) {
                        CheckPackageFiles(manifestBlob, manifestEntry, package.Entries);
                        return newFile;
                    }
                    // A manifest entry without "files" makes CheckManifest throw, so such archives
                    // are rejected, not repaired.
                    if(manifestEntry != null) {
                        CheckManifest(manifestBlob, manifestEntry);
                        CheckPackageFiles(manifestBlob, manifestEntry, package.Entries);
                        return newFile;
                    }

                    // Every existing entry is hashed under its normalized name before the manifest
                    // entry is added, so the generated manifest never lists itself.
                    manifestBlob = FillModDetailsBlob(BlobAllocator.Blob(true), CreateDefaultModDetails(PathFacade.GetFileNameWithoutExtension(newFile)));
                    var files = manifestBlob.FetchBlob("files");
                    foreach(ZipArchiveEntry entry in package.Entries.ToList()) {
                        using(Stream entryStream = entry.Open()) files.FetchBlob(FileSystem.NormalizePath(entry.FullName)).SetString("hash", AssetBundle.Hash(entryStream));
                    }
                    manifestEntry = package.CreateEntry("manifest");
                    using(MemoryStream ms = new MemoryStream()) {
                        manifestBlob.SaveJsonStream(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        using(Stream manifestStream = manifestEntry.Open()) {
                            ms.CopyTo(manifestStream);
                        }
                    }
                }
            } catch(Exception error) {
                errors.Add(new object[] { file, error.Message });
                // The copied package is removed so a rejected archive leaves nothing in the
                // package folder.
                if(newFile != null && PathFacade.FileExists(newFile)) File.Delete(newFile);
            }
            return newFile;
        }

        /// <summary>
        /// Adds each file in turn and reports all failures in one dialog. It does not reload the
        /// list; callers do that.
        /// </summary>
        public void AddExistingPackages(ICollection<string> filenames)
        {
            List<object[]> errors = new List<object[]>(filenames.Count);

            foreach(string file in filenames) AddExistingPackage(file, errors);
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while adding existing Sxlmods", "Failed to add the following Sxlmods:");
        }

        /// <summary>
        /// Acts on the selected rows that have a state and are installed; rows marked Invalid have
        /// no install folder to rebuild from.
        /// </summary>
        private void UpdateFromInstallation()
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            UpdateFromInstallation(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null && (PackageInstallationState)item.Tag != PackageInstallationState.Invalid));
        }

        /// <summary>
        /// Rebuilds each package from its install folder after a single confirmation. Rows whose
        /// ownership cell is "False" are skipped, with the refusal shown once. A partially
        /// installed (External) row asks again before continuing. The list reloads at the end.
        /// </summary>
        private void UpdateFromInstallation(IEnumerable<ListViewItem> items)
        {
            if(MessageBox.Show(this, "This will replace the contents of your Sxlmod with the files located in their install directories. Are you sure you would like to continue?", "Remaking Sxlmods from Install", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            List<object[]> errors = new List<object[]>();
            bool shownCannotError = false;
            foreach(ListViewItem packageItem in items) {
                // Index 7 is the "Can Change Mod" column that ReloadMods fills with
                // isNotWorkshopItem.ToString().
                if(packageItem.SubItems[7].Text == "False") {
                    if(!shownCannotError) {
                        MessageBox.Show("You cannot remake Sxlmods that you do not own.");
                        shownCannotError = true;
                    }
                    continue;
                }
                string path = packageItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
                if((PackageInstallationState)packageItem.Tag == PackageInstallationState.External) {
                    if(MessageBox.Show(this, "The Sxlmod " + path + " is only partially installed. Are you sure you would like to continue updating from a partially installed mod?", "Update From Mod Installation", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
                        continue;
                    }
                }
                try {
                    string fullPackagePath = GetFullPackagePath(path);
                    UpdatePackage(fullPackagePath);
                } catch(Exception error) {
                    errors.Add(new object[] { path, error.Message });
                }
            }

            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Remaking Sxlmods from Install", "Failed to remake the following Sxlmods:");
            ReloadMods(false);
        }

        /// <summary>
        /// Replaces every entry of the package with the current files under its install folder.
        /// Details, fileId and userID are kept, lastUpdated is stamped with the current time, and a
        /// new files blob of hashes is written. The installed manifest is updated too, so the
        /// package reads as Local afterwards. Throws without changing the package if CheckManifest
        /// fails or the folder listing fails.
        /// </summary>
        private void UpdatePackage(string fullPackagePath, bool newPackage = false)
        {
            using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open, FileAccess.ReadWrite))
            using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Update, false)) {
                if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);

                string fullModPath;
                // A freshly created package has only its manifest, so its folder comes from the
                // manifest name instead of the entry names.
                if(newPackage) fullModPath = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name"));
                else fullModPath = GetModPathFromPackage(package);

                // Listed before any entry is deleted, so a missing folder throws with the package untouched.
                string[] modFiles = PathFacade.DirectoryGetFiles(fullModPath, "*.*", SearchOption.AllDirectories);
                // Entries are copied to an array first because Delete changes the Entries
                // collection during enumeration.
                foreach(ZipArchiveEntry entry in package.Entries.ToArray()) entry.Delete();
                Blob newManifestBlob = FillModDetailsBlob(BlobAllocator.Blob(true), GetModDetails(manifestBlob));
                newManifestBlob.SetString("lastUpdated", ConvertDateTimeUtc(DateTime.UtcNow));
                // Keeping fileId and userID preserves the workshop link and ownership that an
                // earlier upload recorded.
                newManifestBlob.SetLong("fileId", manifestBlob.GetLong("fileId", 0));
                newManifestBlob.SetLong("userID", manifestBlob.GetLong("userID", 0));

                Blob files = newManifestBlob.FetchBlob("files");
                foreach(string file in modFiles) {
                    // The entry name is the path relative to mods, so it starts with the mod
                    // folder, e.g. "MyMod\tiles\a.png". Entries are written with '\'.
                    string filePath = file.Remove(0, _unpackDirectoryPath.Length + 1);
                    ZipArchiveEntry entry = package.CreateEntry(filePath.Replace('/', '\\'));
                    using(Stream entryFile = entry.Open()) {
                        using(FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                            fileStream.CopyTo(entryFile);
                            // The same file stream is rewound after copying so the hash covers the
                            // whole file, not the empty remainder.
                            fileStream.Seek(0, SeekOrigin.Begin);
                            files.FetchBlob(FileSystem.NormalizePath(filePath)).SetString("hash", AssetBundle.Hash(fileStream));
                        }
                    }
                }

                manifestEntry = package.CreateEntry("manifest");
                using(MemoryStream ms = new MemoryStream()) {
                    newManifestBlob.SaveJsonStream(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    using(Stream manifestStream = manifestEntry.Open()) {
                        ms.CopyTo(manifestStream);
                    }
                }

                // The installed copy is set to the new manifest, so the install and the package
                // match on the next reload.
                UpdateInstallManifest(newManifestBlob);
            }
        }

        /// <summary>
        /// Writes a package holding only a manifest with the given details and an empty files blob,
        /// then fills it from mods/&lt;Name&gt; through UpdatePackage. Any error, including a
        /// missing mods/&lt;Name&gt; folder, is shown in a message box.
        /// </summary>
        private void CreateNewPackage(CreateModDialog.ModDetails details)
        {
            try {
                CreateModDialog.ModDetails realDetails = details;
                string modPath = FileSystem.Combine(_packageDirectoryPath, details.Name + ".sxlmod");
                if(PathFacade.FileExists(modPath)) if(MessageBox.Show(this, "A sxlmod already exists with the name " + details.Name + ". Would you like to replace it?", "Create New Package", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

                // FileMode.Create truncates an existing package; this point is reached only when
                // none exists or the user agreed to replace it.
                using(Stream packageFileStream = new FileStream(modPath, FileMode.Create))
                using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Update, false)) {
                    Blob manifestBlob = FillModDetailsBlob(BlobAllocator.Blob(true), realDetails);
                    manifestBlob.FetchBlob("files");
                    ZipArchiveEntry manifestEntry = package.CreateEntry("manifest");


                    using(MemoryStream ms = new MemoryStream()) {
                        manifestBlob.SaveJsonStream(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        using(Stream manifestStream = manifestEntry.Open()) {
                            ms.CopyTo(manifestStream);
                        }
                    }
                }

                // newPackage is true because the new archive has no entries to derive the mod
                // folder from.
                UpdatePackage(modPath, true);

                ReloadMods(false);
            } catch(Exception error) {
                MessageBox.Show(this, error.Message, "Error while creating new Sxlmod", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing without a selection; otherwise it opens one details dialog per selected
        /// row.
        /// </summary>
        private void UpdateSxlmodDetails()
        {
            if(lvMods.SelectedItems.Count <= 0) return;

            UpdateSxlmodDetails(lvMods.SelectedItems.Cast<ListViewItem>());

        }
        /// <summary>
        /// Opens one modeless CreateModDialog per owned row and returns at once. Each dialog's
        /// Closing handler rewrites that package's manifest on OK. When the last dialog closes,
        /// packages whose preview image changed are rebuilt from their install folders, and the
        /// list reloads otherwise.
        /// </summary>
        private void UpdateSxlmodDetails(IEnumerable<ListViewItem> items)
        {
            ReloadMods(false);

            // Counts the open dialogs. Each dialog adds one after Show and removes one when it
            // closes; at zero the controls are enabled again and the follow-up runs.
            int windowCount = 0;

            List<object[]> errors = new List<object[]>();

            List<ListViewItem> updates = new List<ListViewItem>();
            bool shownCannotError = false;
            foreach(ListViewItem item in items) {
                if(item.SubItems[7].Text == "False") {
                    if(!shownCannotError) {
                        MessageBox.Show("You cannot update details for Sxlmods that you do not own.");
                        shownCannotError = true;
                    }
                    continue;
                }

                string path = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;

                try {
                    string fullPackagePath = GetFullPackagePath(path);

                    CreateModDialog dialog = new CreateModDialog(_rootPath);
                    Size off = Size - dialog.Size;
                    dialog.Location = Location + new Size(off.Width / 2, off.Height / 2);
                    dialog.Shown += (o, args) => {
                        DisableControls();
                    };
                    // Closing runs on the UI thread after this method has returned, so it reopens
                    // the package in update mode rather than using the stream from the loop.
                    dialog.Closing += (o, args) => {
                        windowCount--;
                        if(dialog.DialogResult == DialogResult.OK) {
                            using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open))
                            using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Update, false)) {
                                if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);
                                manifestBlob = FillModDetailsBlob(manifestBlob, dialog.Details);


                                manifestBlob.SetString("lastUpdated", ConvertDateTimeUtc(DateTime.UtcNow));

                                // The old manifest entry is deleted and a new one created, so the
                                // JSON is written into an empty entry.
                                manifestEntry.Delete();
                                manifestEntry = package.CreateEntry("manifest");
                                using(MemoryStream ms = new MemoryStream()) {
                                    manifestBlob.SaveJsonStream(ms);
                                    ms.Seek(0, SeekOrigin.Begin);
                                    using(Stream manifestStream = manifestEntry.Open()) {
                                        ms.CopyTo(manifestStream);
                                    }
                                }

                                // The installed copy is updated only if the mod is installed;
                                // otherwise no .manifest file is created for it.
                                if(PathFacade.FileExists(FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name") + ".manifest"))) UpdateInstallManifest(manifestBlob);
                            }
                            if(dialog.PreviewImageChanged) updates.Add(item);

                        }
                        // Only the last dialog to close runs the follow-up. A changed preview
                        // image needs the package rebuilt, and that rebuild also reloads the list.
                        if(windowCount == 0) {
                            EnableControls();
                            if(updates.Count > 0) UpdateFromInstallation(updates);
                            else ReloadMods(false);
                        }
                    };
                    using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open, FileAccess.Read))
                    using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {
                        if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);
                        dialog.Show(this, GetModDetails(manifestBlob));
                        windowCount++;
                    }
                } catch(Exception error) {
                    errors.Add(new object[] { path, error.Message });
                }
            }

            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while Changing Sxlmod Details", "Failed to change the details of the following Sxlmods:");
        }

        /// <summary>
        /// Writes mods/&lt;name&gt;.manifest, replacing any existing copy. ReloadMods and the
        /// uninstall methods treat this file as the record of what is installed.
        /// </summary>
        private void UpdateInstallManifest(Blob manifestBlob)
        {
            string installPath = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name") + ".manifest");
            using(FileStream fileStream = File.Open(installPath, FileMode.Create, FileAccess.Write)) {
                manifestBlob.SaveJsonStream(fileStream);
            }
        }
        #endregion _Management_
        #region _GUI_Interaction_
        /// <summary>
        /// Column headers keep the standard look; only the status cells are drawn by hand.
        /// </summary>
        private void lvMods_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Nothing is painted here; in Details view each cell is drawn through lvMods_DrawSubItem.
        /// </summary>
        private void lvMods_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
        }

        /// <summary>
        /// Only column 0 of rows with a state is drawn by hand. The background is filled, the state
        /// label is drawn in a color for its state, and then the cell's own text is drawn to the
        /// right of the state box.
        /// </summary>
        private void lvMods_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            if(e.Item == null || e.Item.Tag == null || e.ColumnIndex != 0) {
                e.DrawDefault = true;
                return;
            }
            bool isSelected = lvMods.SelectedItems.Contains(e.Item);
            // When the state flags do not mark the row hot, the cursor is hit-tested instead.
            // Points above the first visible row, such as the header, are ignored.
            bool isHot = e.ItemState.HasFlag(ListViewItemStates.Hot);
            if(!isHot) {
                Point cursorPosition = lvMods.PointToClient(Cursor.Position);
                if(cursorPosition.Y >= lvMods.TopItem.Bounds.Top) isHot = e.Item == lvMods.GetItemAt(cursorPosition.X, cursorPosition.Y);
            }

            // Selected rows get the highlight color, or the hot-track color while hovered; other
            // rows get the normal background.
            if(isSelected) e.Graphics.FillRectangle(isHot ? SystemBrushes.HotTrack : SystemBrushes.Highlight, e.Bounds);
            else e.DrawBackground();

            // Example: a 17-pixel row gives a 13-pixel box, and in the 80-pixel column the box
            // starts 32 pixels in, from (80 - 15) / 2.
            int boxWidth = e.Bounds.Height - CheckboxSpacing * 2;
            Rectangle boundedBox = new Rectangle(e.Bounds.X + (e.Bounds.Width - CheckboxWidth) / 2, e.Bounds.Y + _sourceBoxOffset.Y, boxWidth, boxWidth);
            // Each label is centered on the box with X = box X + (box width - text width) / 2.
            // Labels wider than the box extend equally on both sides.
            switch((PackageInstallationState)e.Item.Tag) {
                case PackageInstallationState.Local:
                    SizeF installedTextSize = e.Graphics.MeasureString("Installed", _stateFont);
                    if(isSelected) e.Graphics.DrawString("Installed", _stateFont, Brushes.GreenYellow, boundedBox.X + (boundedBox.Width - installedTextSize.Width) / 2, boundedBox.Y);
                    else e.Graphics.DrawString("Installed", _stateFont, Brushes.ForestGreen, boundedBox.X + (boundedBox.Width - installedTextSize.Width) / 2, boundedBox.Y);
                    break;
                case PackageInstallationState.External:
                    SizeF modifiedTextSize = e.Graphics.MeasureString("Modified", _stateFont);
                    e.Graphics.DrawString("Modified", _stateFont, Brushes.DarkSeaGreen, boundedBox.X + (boundedBox.Width - modifiedTextSize.Width) / 2, boundedBox.Y);
                    break;
                case PackageInstallationState.Error:
                    SizeF errorTextSize = e.Graphics.MeasureString("Error", _stateFont);
                    e.Graphics.DrawString("Error", _stateFont, Brushes.Red, boundedBox.X + (boundedBox.Width - errorTextSize.Width) / 2, boundedBox.Y);
                    break;
                case PackageInstallationState.RequiresUpdate:
                    SizeF outOfDateTextSize = e.Graphics.MeasureString("Out Of Date", _stateFont);
                    e.Graphics.DrawString("Out Of Date", _stateFont, Brushes.Red, boundedBox.X + (boundedBox.Width - outOfDateTextSize.Width) / 2, boundedBox.Y);
                    break;
                case PackageInstallationState.Validating:
                    SizeF validatingTextSize = e.Graphics.MeasureString("Validating", _stateFont);
                    e.Graphics.DrawString("Validating", _stateFont, Brushes.Yellow, boundedBox.X + (boundedBox.Width - validatingTextSize.Width)/2, boundedBox.Y);
                    break;
                case PackageInstallationState.Invalid:
                    SizeF invalidTextSize = e.Graphics.MeasureString("Not Installed", _stateFont);
                    if (isSelected) e.Graphics.DrawString("Not Installed", _stateFont, Brushes.Azure, boundedBox.X + (boundedBox.Width - invalidTextSize.Width) / 2, boundedBox.Y);
                    else e.Graphics.DrawString("Not Installed", _stateFont, Brushes.DimGray, boundedBox.X + (boundedBox.Width - invalidTextSize.Width) / 2, boundedBox.Y);
                    break;
                default:
                    // A Tag holding any value other than these six states fails the paint with an
                    // exception.
                    throw new ArgumentOutOfRangeException();
            }

            // The cell's own text starts two pixels right of the box; it is drawn white on a
            // selected row and in the cell's color otherwise.
            PointF secondColumnCorner = new PointF(boundedBox.Right + 2, e.Bounds.Y + 2);
            RectangleF boundingRect = new RectangleF(secondColumnCorner, new SizeF(e.Bounds.Right - secondColumnCorner.X + 2, e.Bounds.Bottom - secondColumnCorner.Y));
            using(SolidBrush textBrush = new SolidBrush(e.SubItem.ForeColor))
            {
                e.Graphics.DrawString(e.SubItem.Text, e.SubItem.Font, isSelected ? Brushes.White : textBrush, boundingRect);
            }
        }

        /// <summary>
        /// A right-click selects the row under the cursor before opening the context menu, so the
        /// menu acts on that row.
        /// </summary>
        private void lvMods_MouseClick(object sender, MouseEventArgs e)
        {
            if(e.Button != MouseButtons.Right) return;
            lvMods.GetItemAt(e.X, e.Y).Selected = true;
            cmsMod.Show(lvMods, e.Location);
        }

        /// <summary>
        /// Files with an accepted extension are added as packages. Others are reported as invalid
        /// in a separate dialog. The list always reloads afterwards.
        /// </summary>
        private void lvMods_DragDrop(object sender, DragEventArgs e)
        {
            if(!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            List<string> validFiles = new List<string>(files.Length);
            List<object[]> errors = new List<object[]>(files.Length);
            foreach(string file in files) {
                string ext = System.IO.Path.GetExtension(file);
                // GetExtension includes the dot, so ".zip" becomes "zip"; a name without an
                // extension becomes "" and matches nothing.
                ext = string.IsNullOrEmpty(ext) ? "" : ext.Substring(1);
                if(_validPackageExtensions.Any(valid => CultureInfo.InvariantCulture.CompareInfo.Compare(valid, ext, CompareOptions.IgnoreCase) == 0)) validFiles.Add(file);
                else errors.Add(new object[] { file, "Invalid package file." });
            }
            AddExistingPackages(validFiles);
            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while adding Existing Sxlmods", "Failed to add the following Sxlmods:");
            ReloadMods(false);
        }

        /// <summary>
        /// Shows the copy cursor only for file drops; anything else is refused before DragDrop can
        /// run.
        /// </summary>
        private void lvMods_DragEnter(object sender, DragEventArgs e)
        {
            if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effect = DragDropEffects.Copy;
            } else e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Opens the details dialog modeless and centered over the form; the package is created
        /// only when it closes with OK. Example: a 700×400 form and a 300×200 dialog give an offset
        /// of (200, 100).
        /// </summary>
        private void miModCreateNew_Click(object sender, EventArgs e)
        {
            CreateModDialog dialog = new CreateModDialog(_rootPath);
            Size off = Size - dialog.Size;
            dialog.Location = Location + new Size(off.Width / 2, off.Height / 2);
            dialog.Shown += (o, args) => {
                DisableControls();
            };
            dialog.Closing += (o, args) => {
                EnableControls();
                if(dialog.DialogResult != DialogResult.OK) return;
                CreateNewPackage(dialog.Details);
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Adds the chosen files as packages. Errors from the dialog itself go to a message box.
        /// The list reloads even when the user cancels.
        /// </summary>
        private void miNewAddExisting_Click(object sender, EventArgs e)
        {
            try {
                using(OpenFileDialog ofd = new OpenFileDialog()) {
                    ofd.CheckFileExists = true;
                    ofd.Multiselect = true;
                    ofd.Filter = DialogMethods.CreateFilter("Mod Package", _validPackageExtensions);
                    if(ofd.ShowDialog(this) != DialogResult.OK) return;
                    AddExistingPackages(ofd.FileNames);
                }
            } catch(Exception error) {
                MessageBox.Show(this, error.Message, "Error while adding Existing Sxlmods", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            ReloadMods(false);
        }

        private void miUpdateInstallation_Click(object sender, EventArgs e)
        {
            UpdateFromInstallation();
        }

        private void miChangeSxlmodDetails_Click(object sender, EventArgs e)
        {
            UpdateSxlmodDetails();
        }

        /// <summary>
        /// Refreshes workshop downloads before reloading, so newly downloaded workshop packages
        /// show up in the same reload.
        /// </summary>
        private void miModReloadMods_Click(object sender, EventArgs e)
        {
            ForceDownloadWorkshopMods();
            ReloadMods(false);
        }

        /// <summary>
        /// Rows without a Tag are filtered out because InstallPackages casts the Tag to a state.
        /// </summary>
        private void miModInstallPackages_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            InstallPackages(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null), true);
        }

        private void miModUninstallMods_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            UninstallMods(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null), true);
        }

        private void cmsUpdateInstallation_Click(object sender, EventArgs e)
        {
            UpdateFromInstallation();
        }

        private void cmsUpdateSxlmodDetails_Click(object sender, EventArgs e)
        {
            UpdateSxlmodDetails();
        }

        private void miModDeletePackages_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            DeletePackages(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null).ToArray());
        }

        /// <summary>
        /// Falls back to the LocalContent folder when the package folder is missing. Process.Start
        /// opens the folder in the shell.
        /// </summary>
        private void miViewPackageDirectory_Click(object sender, EventArgs e)
        {
            string directory = _packageDirectoryPath;
            if(!PathFacade.DirectoryExists(directory)) directory = CreatePathFromRoot("../LocalContent/");
            try {
                Process.Start(directory);
            } catch(Exception error) {
                ClipboardMessageBox.Show(this, "An error occurred while opening the directory:", error.Message, "Error while opening Directory", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Falls back to the game root when the mods folder does not exist yet.
        /// </summary>
        private void miViewModDirectory_Click(object sender, EventArgs e)
        {
            string directory = _unpackDirectoryPath;
            if(!PathFacade.DirectoryExists(directory)) directory = _rootPath;
            try {
                Process.Start(directory);
            } catch(Exception error) {
                ClipboardMessageBox.Show(this, "An error occurred while opening the directory:", error.Message, "Error while opening Directory", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the lower panel with one tab per selected package, each holding a tree of that
        /// package's entries without the manifest. A package that cannot be read adds an error line
        /// and gets no tab.
        /// </summary>
        private void miViewModContents_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            tcPackageContents.SuspendLayout();
            tcPackageContents.TabPages.Clear();

            List<object[]> errors = new List<object[]>();
            foreach(string path in lvMods.SelectedItems.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text)) {
                try {
                    string fullPackagePath = FileSystem.Combine(_packageDirectoryPath, path);
                    using(Stream packageFileStream = new FileStream(fullPackagePath, FileMode.Open))
                    using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {
                        if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);
                        List<ZipArchiveEntry> packageFiles = package.Entries.Where(entry => entry != manifestEntry).ToList();

                        if(packageFiles.Count <= 0) throw new Exception("Missing mod files! Mod package is not valid.");

                        TreeView tree = new TreeView { ShowPlusMinus = false, Dock = DockStyle.Fill };
                        tree.BeginUpdate();
                        foreach(ZipArchiveEntry entry in packageFiles) {
                            string nodePath = "";
                            TreeNodeCollection nodes = tree.Nodes;
                            // Entry names are split on '\' (how packages are built) and '/'.
                            foreach(string pathPart in entry.FullName.Split('\\', '/')) {
                                // Nodes are keyed by the path built so far, joined with '\'.
                                // "MyMod\tiles\a.png" therefore creates or finds "MyMod", then
                                // "MyMod\tiles", then "MyMod\tiles\a.png". Find searches the whole
                                // tree, so the entries of each folder share one node.
                                nodePath += pathPart;
                                TreeNode[] treeNodes = tree.Nodes.Find(nodePath, true);
                                nodes = treeNodes.Length != 0 ? treeNodes[0].Nodes : nodes.Add(nodePath, pathPart).Nodes;
                                nodePath += "\\";

                            }
                        }
                        tree.ExpandAll();
                        tree.EndUpdate();
                        var tabPage = new TabPage(path);
                        tabPage.Controls.Add(tree);
                        tcPackageContents.TabPages.Add(tabPage);
                    }
                } catch(Exception error) {
                    errors.Add(new object[] { path, error.Message });
                }
            }


            tcPackageContents.ResumeLayout(true);

            if(errors.Count > 0) DialogMethods.DisplayErrors(this, errors, "Error while viewing the contents of Sxlmod", "Failed to view contents of the following Sxlmods:");
        }

        /// <summary>
        /// Opens mods/&lt;name&gt; for each selected row, taking the folder name from the Name
        /// column. A missing folder shows a notice and moves on to the next row.
        /// </summary>
        private void cmsModOpenModDirs_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            try {
                foreach(ListViewItem item in lvMods.SelectedItems.Cast<ListViewItem>()) {
                    // Index 1 is the Name column, i.e. the manifest "name" from ReloadMods.
                    string file = item.SubItems[1].Text;
                    string path = FileSystem.Combine(_unpackDirectoryPath, file);
                    if(path == null) {
                        continue;
                    }
                    if(!PathFacade.DirectoryExists(path)) {
                        MessageBox.Show(this, "Mod does not exist (or has not been installed): " + file, "Error while opening Directory", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        continue;
                    }
                    Process.Start(path);
                }
            } catch(Exception error) {
                ClipboardMessageBox.Show(this, "An error occurred while opening the mod's directory:", error.Message, "Error while opening Directory", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void cmsModDeletePackages_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            DeletePackages(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null).ToArray());
        }

        #endregion _GUI_

        #region Workshop Methods
        /// <summary>
        /// Returns the subscribed item folders that are ready to use. Items the platform marks for
        /// removal go through RemoveModsThatHaveBeenBanned first. With no platform the list is
        /// empty.
        /// </summary>
        private IEnumerable<string> FindSteamWorkshopSubscribedItems() {
            ConnectToSteam();
            var result = new List<string>();
            if(!_platformModding.Available) return result;                                               // Cannot get any modding items if not available.
            var needToUninstall = new List<string>();
            _platformModding.GetSubscribedItemReadyPaths(result, needToUninstall);

            if(needToUninstall.Count > 0){
                RemoveModsThatHaveBeenBanned(needToUninstall);
            }

            return result;
        }

        /// <summary>
        /// Creates the platform connection on first call and sets up its update callback. When
        /// PlatformManager returns null, the stub is used and every platform feature reports
        /// unavailable.
        /// </summary>
        void ConnectToSteam(){
            if(_platformModding == null) {
                _platformModding = PlatformManager.CreateModding() ?? new PlatformModdingStub();
                _platformModding.SetupItemUpdateCallResult();
            }
        }

        private void cmsModUploadToSteamWorkshop_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count == 0) return;
            UploadPackages(lvMods.SelectedItems.Cast<ListViewItem>().Where(item => item.Tag != null).ToArray());
        }

        /// <summary>
        /// Uploads the given rows one after another on a background worker while a modal progress
        /// dialog is shown. It refuses at once if the platform is unavailable, asks for
        /// confirmation, reloads the list, and reloads again when the worker finishes.
        /// </summary>
        void UploadPackages(ICollection<ListViewItem> packageItems){
            _worker = new BackgroundWorker {
                WorkerReportsProgress = true
            };
            ConnectToSteam();
            if(!_platformModding.Available){
                MessageBox.Show(this, "Mod manager was unable to connect to Steam.", "Steam not available", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if(MessageBox.Show(this, "The following Sxlmods will be uploaded to the steam workshop: " + string.Join(", ", packageItems.Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text)) + ". Are you sure you would like to continue?", "Uploading Sxlmods", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            ReloadMods(false);
            _uploadDialog = new UploadProgressDialog("Uploading mod...");

            Size off = Size - _uploadDialog.Size;
            _uploadDialog.Location = Location + new Size(off.Width / 2, off.Height / 2);
            _uploadDialog.Shown += (o, args) => {
                DisableControls();
            };
            _uploadDialog.Closed += (o, args) => {
                EnableControls();
            };


            List<object[]> errors = new List<object[]>(packageItems.Count);

            bool shownCannotError = false;

            // Runs off the UI thread. Rows whose ownership cell is "False" are skipped with a
            // single notice, and each failure is added to errors for the completion handler.
            _worker.DoWork += (object o, DoWorkEventArgs args) => {
                foreach(ListViewItem packageItem in packageItems) {
                    if(packageItem.SubItems[7].Text == "False") {
                        if(!shownCannotError) {
                            MessageBox.Show("You cannot upload Sxlmods that you do not own.");
                            shownCannotError = true;
                        }
                        continue;
                    }
                    string path = packageItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
                    try {
                        string fullPackagePath = FileSystem.Combine(_packageDirectoryPath, path);
                        UploadPackage(fullPackagePath);
                    } catch(Exception error) {
                        errors.Add(new object[] { packageItem, error.Message });
                    }
                }
            };

            _worker.ProgressChanged += worker_ProgressChange;
            // Runs on the UI thread. The dialog is closed, errors are shown in one dialog, and the
            // list reloads.
            _worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
                _uploadDialog.Close();
                if(errors.Count > 0) {
                    _uploadDialog.UpdateProgBar(0);
                    _uploadDialog.UpdateStatus(new ProgressMod("", "Error Occured"));
                    DialogMethods.DisplayErrors(this, errors, "Error while uploading Sxlmods", "Failed to upload the following Sxlmods:");
                }

                ReloadMods(false);
            };

            _worker.RunWorkerAsync();

            _uploadDialog.ShowDialog(this);
        }
        
        /// <summary>
        /// Progress arrives either as a ProgressMod or as a plain status string; a string is
        /// wrapped with an empty file name.
        /// </summary>
        void worker_ProgressChange(object sender, ProgressChangedEventArgs e)
        {
            _uploadDialog.UpdateProgBar(e.ProgressPercentage);
            ProgressMod message = e.UserState as ProgressMod ?? new ProgressMod("", (string)e.UserState);
            _uploadDialog.UpdateStatus(message);
        }

        /// <summary>
        /// Validates the package, finds its preview image, checks ownership, and creates or reuses
        /// the workshop item ID. It then copies the package to a temporary folder, uploads that
        /// folder with the preview, and updates the installed manifest. Declining any prompt
        /// returns without uploading. bypassUserIdCheck skips the ownership step.
        /// </summary>
        private void UploadPackage(string fullPath, bool bypassUserIdCheck = false) {
            _worker.ReportProgress(0, new ProgressMod(PathFacade.GetFileName(fullPath), "Checking for Preview Image"));


            Blob manifest;
            // Check Preview Image exists
            MemoryStream previewStream = null;
            string extension = "";
            using(FileStream modFileStream = new FileStream(fullPath, FileMode.Open))
            using(ZipArchive package = new ZipArchive(modFileStream, ZipArchiveMode.Read, false)) {
                if(!TryGetManifestBlob(package, out manifest, out ZipArchiveEntry manifestEntry)) CheckManifest(manifest, manifestEntry);
                IEnumerable<ZipArchiveEntry> packageFiles = CheckPackageFiles(manifest, manifestEntry, package.Entries);
                // Packages with DLL or .mod files ask for confirmation before each upload.
                if(packageFiles.Any(x => x.FullName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || x.FullName.EndsWith(".mod", StringComparison.OrdinalIgnoreCase))) {
                    if(MessageBox.Show(this, "The mod " + PathFacade.GetFileName(fullPath) + " contains .dll files. These files can be malicious and cause damage to computers. Are you sure you want to upload this mod?", "Upload Workshop Item", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                }

                foreach(ZipArchiveEntry file in packageFiles) {
                    // Only "<folder>\preview.jpg" or "<folder>\preview.png" (either separator) qualifies, compared
                    // case-sensitively, and the first match wins. A preview at the archive root is
                    // not found.
                    if(file.FullName.Replace('/', '\\').EndsWith("\\preview.jpg") || file.FullName.Replace('/', '\\').EndsWith("\\preview.png")) {
                        extension = Path.GetExtension(file.FullName);
                        using(Stream entryStream = file.Open()) {
                            previewStream = new MemoryStream();
                            entryStream.CopyTo(previewStream);
                            previewStream.Seek(0, SeekOrigin.Begin);
                        }
                        break;
                    }
                }
            }
            // An upload without a preview image stops here, after the package is closed, with
            // instructions for adding one.
            if(previewStream == null) throw new Exception(
                "An image named \"preview.jpg\" or \"preview.png\" must be in the mod folder in order to upload to steam. You can add a preview image by going Change Details and clicking the browse button to choose a preview image.");

            // Previews of 1,000,000 bytes or more only trigger a warning; the user may continue
            // anyway.
            if(!(previewStream.Length < 1000000)) if(MessageBox.Show("The mod " + manifest.GetString("name") + " contains a preview image larger than 1000000 bytes (1 mB). This mod may not upload properly. Do you still want to continue?", "Preview Image too Large", MessageBoxButtons.YesNo) != DialogResult.Yes) return;

            // A never-uploaded manifest takes the current user's ID. An ID belonging to someone
            // else stops the upload. The ID is stored only in the in-memory manifest here.
            if (!bypassUserIdCheck) {
                _worker.ReportProgress(0, "Checking UserID.");
                // Check that user is correct (Or not there)
                ulong manifestUserId = (ulong)manifest.GetLong("userID", 0);
                if(!_platformModding.TryGetUserId(out ulong userId)) throw new Exception("Was not able to get UserID even though Steam manager was initiated.");
                if(manifestUserId == 0) {
                    manifestUserId = userId;
                } else {
                    if(manifestUserId != userId) throw new Exception("Cannot upload the mod " + manifest.GetString("name") + ". User is not the same user who uploaded");
                }
                manifest.SetLong("userID", (long)manifestUserId);
            }


            _worker.ReportProgress(0, "Creating workshop item.");
            // A fileId of 0 means no workshop item exists yet. A stored ID that the platform no
            // longer knows can be replaced by a new item after the user agrees.
            long fileId = manifest.GetLong("fileId", 0);
            if(fileId == 0){
                fileId = CreateSteamWorkshopItemAndUpdateManifest(manifest, fullPath);
            } else {
                if(!_platformModding.CheckIfWorkshopItemExists(fileId)) {
                    if(MessageBox.Show("The Sxlmod " + manifest.GetString("name") + " does not seem to be on the workshop anymore. Do you want to reupload as a new mod?", "Workshop Mod does not Exist", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                    fileId = CreateSteamWorkshopItemAndUpdateManifest(manifest, fullPath);
                }
            }

            _worker.ReportProgress(0, "Setting up items for submission.");

            // Copy files from update list to temporary folder
            string tempDir = Path.GetTempPath();
            // A fresh GUID folder in the temp directory holds only the copied package, which is
            // the content folder handed to the upload.
            string randomName = Guid.NewGuid().ToString("N");
            string tempFilePath = PathFacade.Combine(tempDir, randomName);
            PathFacade.CreateDirectory(tempFilePath);


            string tempSxlmod = PathFacade.Combine(tempFilePath + "/", PathFacade.GetFileName(fullPath));
            // The copy is made after any new workshop item ID was written into the package, so the
            // uploaded package carries its own fileId.
            File.Copy(fullPath, tempSxlmod);

            string tempImagePath = PathFacade.Combine(tempDir, randomName + extension);
            // The preview goes to a temp file beside the folder, named after the GUID with the
            // original extension, for example <guid>.png.
            AtomicFile.WriteStream(tempImagePath, previewStream);

            string title = manifest.GetString("name");
            string description = manifest.GetString("description");
            string[] tags = manifest.GetStringList("tags");
            string visibility = manifest.GetString("visibility", "Public");
            string metaData = "";

            try {
                // Progress from the platform is reported through the worker, so it reaches the
                // dialog on the UI thread.
                _platformModding.UploadWorkshopItem(fileId, title, description, metaData, tempFilePath, tempImagePath, tags, _worker.ReportProgress, visibility);
            } catch(Exception error) {
                _worker.ReportProgress(0, "Failed.");
                new ContentBuilder.ExceptionForm(error).ShowDialog();
                return;
            }finally{
                // Both temp paths are removed whether the upload succeeded or not.
                File.Delete(tempImagePath);
                PathFacade.DeleteDirectory(tempFilePath, true);
            }

            // The installed copy is updated only for installed mods, so it matches the manifest
            // the upload used.
            _worker.ReportProgress(100, "Updating the installation manifest.");
            if (PathFacade.FileExists(FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath,  manifest.GetString("name") + ".manifest"))){
                UpdateInstallManifest(manifest);
            }

        }

        /// <summary>
        /// Reads a JSON file into a blob. A missing or unreadable file yields an empty blob, so
        /// callers get defaults instead of an exception.
        /// </summary>
        public Blob GetManifestAtFilePath(string path){
            if(PathFacade.FileExists(path)){
                Blob manifestBlob = BlobAllocator.Blob(true);
                try{
                    using(FileStream manifestStream = File.Open(path, FileMode.Open)) {
                        using(MemoryStream ms = new MemoryStream()) {
                            manifestStream.CopyTo(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            manifestBlob.LoadJsonStream(ms);
                        }
                    }
                }catch(Exception){
                    manifestBlob = BlobAllocator.Blob(true);
                }

                return manifestBlob;
            }
            return BlobAllocator.Blob(true);
        }
        

        /// <summary>
        /// Asks the platform for a new workshop item, stores its ID in the manifest, and rewrites
        /// the package's manifest entry with it. If the workshop agreement has not been accepted it
        /// throws before anything is written.
        /// </summary>
        public long CreateSteamWorkshopItemAndUpdateManifest(Blob manifest, string fullPath){
            long newFileId;
            bool needToAcceptWorkShopAgreement;
            _platformModding.CreateWorkshopItem(out newFileId, out needToAcceptWorkShopAgreement);

            if(needToAcceptWorkShopAgreement) {
                throw new Exception(
                    "Steam reports that the Workshop Legal Agreement hasn't been accepted. Do this on your private workshop on steam.");
            }
            manifest.SetLong("fileId", newFileId);

            using(Stream packageFileStream = new FileStream(fullPath, FileMode.Open))
            using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Update, false)) {
                var manifestEntry = package.Entries.FirstOrDefault(entry => entry.FullName == "manifest");

                using(Stream manifestFileStream = manifestEntry.Open()) {
                    // The entry is truncated before writing, so JSON shorter than the old manifest
                    // leaves no old bytes at the end.
                    manifestFileStream.SetLength(0);
                    using(MemoryStream ms = new MemoryStream()) {
                        manifest.SaveJsonStream(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.CopyTo(manifestFileStream);
                    }
                }
            }
            return newFileId;
        }

        /// <summary>
        /// Keeps sxlmods.manifest in the package folder up to date. That file records the last game
        /// version, the package paths seen, and whether a content build is still owed. The method
        /// installs unknown packages, updates out-of-date ones when outOfDateCheck is set, removes
        /// orphaned installs, decides whether to build, and saves a new record. On any exception it
        /// builds anyway and saves the record, with the build flag set if that build also failed.
        /// </summary>
        public void PerformModPackagesCheck(string version, bool outOfDateCheck = true)
        {
            SetupPaths();
            List<string> packages = GetAllSxlFiles();
            string pathToManifest = PathFacade.Combine(_packageDirectoryPath, "sxlmods.manifest");
            string configFilePath = PathFacade.Combine(_unpackDirectoryPath, "settings.txt");

            bool needToRunContentBuilder = false;
            bool constructionLevelSuccess = true;
            try {
                bool noNewPackages = true;
                // With no packages left, only orphaned installs need handling. A build runs only
                // if something was removed, and the record is saved with an empty package list
                // before returning.
                if (packages.Count == 0) {
                    // Removing the files.
                    if(PathFacade.DirectoryGetFiles(_unpackDirectoryPath, "*.manifest", SearchOption.TopDirectoryOnly).Length != 0){
                        if(CheckForManifestsWithNoPackage(new List<string>())) constructionLevelSuccess = RunContentBuilder(null, false, "Running content builder to update game after deletion of mods. Please wait..", false);
                    }

                    Blob versionFile = BlobAllocator.Blob(true);
                    versionFile.SetString("version", version);
                    versionFile.SetBool("needToRunContentBuilder", !constructionLevelSuccess);
                    versionFile.FetchList("packages");
                    using(FileStream fs = File.Open(pathToManifest, FileMode.Create, FileAccess.Write)) {
                        versionFile.SaveJsonStream(fs);
                    }
                    return;
                }

                Blob versionNumFile = GetManifestAtFilePath(pathToManifest);

                Blob configFile;
                // settings.txt in the mods folder is created with both prompts turned off the
                // first time; later runs read the user's values.
                if(!PathFacade.FileExists(configFilePath)) {
                    configFile = BlobAllocator.Blob(true);
                    configFile.SetBool("askToUpdateMods", false);
                    configFile.SetBool("askToRunContentBuilderOnUpdate", false);
                    using(FileStream fileStream = File.Open(configFilePath, FileMode.Create, FileAccess.Write)) {
                        configFile.SaveJsonStream(fileStream);
                    }
                } else configFile = GetManifestAtFilePath(configFilePath);

                // Packages not listed in the previous record count as new. Without a record, every
                // package is new.
                List<string> unknownPackages = new List<string>();
                Console.WriteLine("Checking for unknown packages");
                if(versionNumFile.Contains("packages")) {
                    string[] oldPackages = versionNumFile.GetStringList("packages");
                    foreach(string package in packages) {
                        if(!oldPackages.Contains(FileSystem.NormalizePath(package))) {
                            unknownPackages.Add(FileSystem.NormalizePath(package));
                        }
                    }
                } else {
                    unknownPackages = packages;
                }
                string newModsQuestion = outOfDateCheck ? "Dornenor has detected new Sxlmods, do you want to install them?" : "Mod Manager has detected new Sxlmods, do you want to install them?";
                // On Yes each new package is cleared with UninstallMod and then installed. A
                // failure is shown in a message box and the remaining packages still install.
                if(unknownPackages.Count > 0 && MessageBox.Show(newModsQuestion, "Found new Sxlmods", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    foreach(string package in unknownPackages){
                        try {
                            // The package file's attributes are reset to Normal before it is
                            // opened and reinstalled.
                            File.SetAttributes(package, FileAttributes.Normal);
                            UninstallMod(package, true);
                            InstallPackage(package, false, false);
                        } catch(Exception error) { MessageBox.Show("An error has occured. " + error.Message); }
                    }
                    needToRunContentBuilder = true;
                    noNewPackages = false;
                }

                // Version and out-of-date checks apply only when at least one installed manifest
                // exists. A changed or missing version always requires a build.
                if(PathFacade.DirectoryGetFiles(_unpackDirectoryPath, "*.manifest", SearchOption.TopDirectoryOnly).Length != 0){

                    if(!versionNumFile.Contains("version") || version != versionNumFile.GetString("version")) needToRunContentBuilder = true;
                    if(!_platformModding.TryGetUserId(out ulong userId)) userId = 0;


                    // Each package manifest is compared with its installed copy, exactly as in
                    // ReloadMods; an unreadable copy also counts as out of date.
                    if(outOfDateCheck) {
                        List<string> knownPackages = new List<string>();
                        List<string> outOfDatePackages = new List<string>();
                        bool shouldBeCertain = false;
                        
                        foreach(string sxlFile in packages) {
                            // Read all .sxl Files, checks for mods without package(Take that to mean they were just installed)
                            using(FileStream packageFileStream = new FileStream(sxlFile, FileMode.Open))
                            using(ZipArchive package = new ZipArchive(packageFileStream, ZipArchiveMode.Read, false)) {
                                if(!TryGetManifestBlob(package, out Blob manifestBlob, out ZipArchiveEntry manifestEntry)) CheckManifest(manifestBlob, manifestEntry);

                                // Installed Checking
                                
                                string manifestFile = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, manifestBlob.GetString("name") + ".manifest");
                                knownPackages.Add(manifestBlob.GetString("name"));


                                if(PathFacade.FileExists(manifestFile))
                                using(FileStream manifestFileStream = File.Open(manifestFile, FileMode.Open)) {
                                    Blob otherManifestBlob = BlobAllocator.Blob(true);
                                    try {
                                        otherManifestBlob.LoadJsonStream(manifestFileStream);
                                        // A mismatch on a package the user owns (userID 0 or the
                                        // user's own) sets shouldBeCertain, which forces a
                                        // question before updating.
                                        if(!otherManifestBlob.BlobEquals(manifestBlob)) {
                                            outOfDatePackages.Add(sxlFile);
                                            ulong modUserId = (ulong)manifestBlob.GetLong("userID");
                                            if(modUserId == 0 || modUserId == userId) shouldBeCertain = true;
                                        }
                                    } catch(Exception) { outOfDatePackages.Add(sxlFile); }

                                }
                                
                            }
                        }
                        if(outOfDatePackages.Count > 0) {
                            // The question appears only when an owned package is out of date or
                            // askToUpdateMods is set; otherwise out-of-date packages update
                            // silently. Each one is uninstalled and then reinstalled with
                            // reinstall=true, so no DLL or overwrite prompts appear.
                            if(!(shouldBeCertain || configFile.GetBool("askToUpdateMods", false)) || MessageBox.Show("Dornenor has detected some out of date mods. Do you want to update them?", "Update out of date mods", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                                foreach(string package in outOfDatePackages){
                                    UninstallMod(package, true);
                                    InstallPackage(package, false, true);
                                }
                                needToRunContentBuilder = true;
                                noNewPackages = false;
                            }
                        }

                        // Orphaned installs found here also require a build.
                        if(CheckForManifestsWithNoPackage(knownPackages) ) needToRunContentBuilder = true;
                    }
                }



                // A build still owed from the previous run forces one now, even when nothing
                // changed this time.
                bool needToRunContentBuilderFromLastText = versionNumFile.GetBool("needToRunContentBuilder", false);
                if(needToRunContentBuilder | needToRunContentBuilderFromLastText) {
                    // The build runs without asking unless all of the following hold: nothing was
                    // installed or updated, no build is owed from before, and either
                    // outOfDateCheck is off or askToRunContentBuilderOnUpdate is set. Example: at
                    // startup after a version change with nothing installed, the user is asked.
                    if(!(noNewPackages && !needToRunContentBuilderFromLastText && (!outOfDateCheck || configFile.GetBool("askToRunContentBuilderOnUpdate", false))) || MessageBox.Show("Mod manager wants to run Content Builder in order make sure mods in dornenor work. This can take a while. Do you want to do this?", "Needs to run ContentBuilder", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                        constructionLevelSuccess = RunContentBuilder(null, false, "Running content builder to update mods. Please wait..", false);
                    }
                }

                Console.WriteLine("Saving version file.");

                // The record stores every current package path, normalized, so the next run finds
                // only packages added after now. The build flag is set when the last build failed.
                Blob newVersionNumFile = BlobAllocator.Blob(true);
                newVersionNumFile.SetString("version", version);
                newVersionNumFile.SetBool("needToRunContentBuilder", !constructionLevelSuccess);
                List<BlobEntry> newPackages = newVersionNumFile.FetchList("packages");
                
                foreach(string package in packages){
                    BlobEntry entry = BlobAllocator.ListEntry();
                    entry.SetString(FileSystem.NormalizePath(package));
                    newPackages.Add(entry);
                }


                using(FileStream fileStream = File.Open(pathToManifest, FileMode.Create, FileAccess.Write)) {
                    newVersionNumFile.SaveJsonStream(fileStream);
                }
            } catch(Exception x) {
                
                // Recovery path: any exception above ends in a build attempt and a saved record,
                // so the next run knows whether a build is still owed.
                MessageBox.Show("An error has occured. Will now attempt to recover. "+x.Message);

                try{
                    needToRunContentBuilder = !RunContentBuilder(null, false, "Running content builder to update mods. Please wait..", false);
                } catch{
                    needToRunContentBuilder = true;
                }   

                Blob versionNumFile = BlobAllocator.Blob(true);
                versionNumFile.SetString("version", version);
                versionNumFile.SetBool("needToRunContentBuilder", needToRunContentBuilder);
                List<BlobEntry> packageList = versionNumFile.FetchList("packages");
                foreach(string package in packages){
                    BlobEntry entry = BlobAllocator.ListEntry();
                    entry.SetString(FileSystem.NormalizePath(package));
                    packageList.Add(entry);
                }
                using(FileStream fileStream = File.Open(pathToManifest, FileMode.Create, FileAccess.Write)) {
                    versionNumFile.SaveJsonStream(fileStream);
                }
            }
        }

        /// <summary>
        /// Builds a package from a translation folder and uploads it. The folder needs a
        /// modDetails.txt with "translated" set to true and a preview image, and the user ID must
        /// match TranslationUploaderUserId. Unmet conditions print a console message and return;
        /// exceptions are printed and rethrown.
        /// </summary>
        public void CreateAndUploadTranslationPackage(string filepath){
            SetupPaths();

            ConnectToSteam();

            try{
                if(!_platformModding.TryGetUserId(out ulong userId)) throw new Exception("Was not able to get UserID even though Steam manager was initiated.");
                if(userId != TranslationUploaderUserId) {
                    Console.WriteLine("You do not have permission to upload this file.");
                    return;
                }
                string modDetailsFilePath = PathFacade.Combine(filepath, "modDetails.txt");
                Console.WriteLine(modDetailsFilePath);
                if(!PathFacade.FileExists(modDetailsFilePath)) {
                    Console.WriteLine("Does not contain a modDetails.txt file.");
                    return;
                }
                Blob modDetails = BlobAllocator.Blob(true);
                modDetails.ReadJson(AtomicFile.ReadText(modDetailsFilePath));

                if(!modDetails.GetBool("translated", false)) {
                    Console.WriteLine("modDetails.txt file is not translated.");
                    return;
                }
                // The preview is checked as preview.jpg or preview.png directly in the folder;
                // UploadPackage later looks for it inside the package.
                string previewImage = PathFacade.Combine(filepath, "preview");
                if(!PathFacade.FileExists(previewImage + ".jpg") && !PathFacade.FileExists(previewImage+".png")){
                    Console.WriteLine("Does not contain a preview.jpg or preview.png file.");
                    return;
                }


                CreateModDialog.ModDetails details = new CreateModDialog.ModDetails() {
                    Author = modDetails.GetString("Author"),
                    CreatedOn = File.GetCreationTime(modDetailsFilePath),
                    LastUpdated = DateTime.UtcNow,
                    Name = modDetails.GetString("Name"),
                    Visibility = "Public",
                    Description = modDetails.GetString("Description"),
                    Tags = modDetails.Contains("tags") ? modDetails.GetStringList("tags").ToSet() : new HashSet<string>()
                };
                string modFileLoc = PathFacade.Combine(filepath, details.Name+".sxlmod");
                long fileId = 0;
                Blob manifestBlob;
                ZipArchiveEntry manifestEntry;

                // A package already in the folder only supplies its fileId, so the rebuilt package
                // updates the same workshop item.
                if(PathFacade.FileExists(modFileLoc)){
                    using(FileStream modFileStream = new FileStream(modFileLoc, FileMode.Open, FileAccess.ReadWrite))
                    using(ZipArchive package = new ZipArchive(modFileStream, ZipArchiveMode.Update, false)) {
                        if(!TryGetManifestBlob(package, out manifestBlob, out manifestEntry)) CheckManifest(manifestBlob, manifestEntry);
                        fileId = manifestBlob.GetLong("fileId", 0);
                    }
                }


                Console.WriteLine("Creating Translation mod.");

                // FileMode.Create replaces the old package completely; its fileId was read above.
                using(FileStream newModFileStream = new FileStream(modFileLoc, FileMode.Create, FileAccess.ReadWrite))
                using(ZipArchive package = new ZipArchive(newModFileStream, ZipArchiveMode.Update, false)) {
                        manifestBlob = FillModDetailsBlob(BlobAllocator.Blob(true), details);
                        manifestBlob.SetLong("fileId", fileId);
                        
                        Blob files = manifestBlob.FetchBlob("files");

                        List<string> allFiles = PathFacade.DirectoryGetFiles(filepath, "*.*", SearchOption.AllDirectories).ToList();
                        foreach(string file in allFiles) {
                            // The package itself and modDetails.txt are left out; every other file
                            // becomes an entry under <Name>\ with its relative path, for example
                            // <Name>\lang\text.json.
                            if(file.EndsWith(".sxlmod") || file.EndsWith("modDetails.txt")){
                                continue;
                            }
                            string filePath = Lansatia.Base.PathFacade.Combine(details.Name, file.Remove(0, filepath.Length + 1));
                            ZipArchiveEntry entry = package.CreateEntry(filePath.Replace('/', '\\'));
                            using(Stream entryFile = entry.Open()) {
                                using(FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                                    fileStream.CopyTo(entryFile);
                                    fileStream.Seek(0, SeekOrigin.Begin);
                                    files.FetchBlob(FileSystem.NormalizePath(filePath)).SetString("hash", AssetBundle.Hash(fileStream));
                                }
                            }
                        }

                        manifestEntry = package.CreateEntry("manifest");
                        using(MemoryStream ms = new MemoryStream()) {
                            manifestBlob.SaveJsonStream(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            using(Stream manifestStream = manifestEntry.Open()) {
                                ms.CopyTo(manifestStream);
                            }
                        }
                    
                }

                // This temporary row has no ownership cell, so its last cell (index 7) is the
                // relative package path. UploadPackages combines that cell with the package folder
                // to find the file again.
                string[] modLine = new[] {
                    "",
                        details.Name,
                        details.Author,
                        details.Description,
                    details.CreatedOn == DateTime.MinValue ? "N/A" : details.CreatedOn.ToLocalTime().ToShortDateString(),
                    details.LastUpdated == DateTime.MinValue ? "N/A" : details.LastUpdated.ToLocalTime().ToShortDateString(),
                    details.LastInstalled == DateTime.MinValue ? "N/A" : details.LastInstalled.ToLocalTime().ToShortDateString(),
                        FileSystem.NormalizePath(Extensions.MakePathRelative(_packageDirectoryPath, modFileLoc))
                    };
                ListViewItem item = new ListViewItem(modLine) { Tag = PackageInstallationState.Local };
                lvMods.Items.Add(item);

                Console.WriteLine("Uploading Created package.");
                UploadPackages(new List<ListViewItem> { item });

            }catch(Exception x){
                Console.WriteLine(x.Message);
                throw x;
            }
        }


        #endregion Workshop Methods

        /// <summary>
        /// Shows the status tooltip only when the pointer has moved and is over column 0 of a row,
        /// and clears it elsewhere. The tooltip stays for 20 seconds.
        /// </summary>
        private void lvMods_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem currentItem = lvMods.GetItemAt(e.X, e.Y);
            ListViewHitTestInfo hoverHitTest = lvMods.HitTest(e.X, e.Y);
            // Comparing with the last position keeps repeated move events at the same point from
            // showing the tooltip again.
            if(_lastPos!= e.Location) {
                if(hoverHitTest.Item != null && hoverHitTest.SubItem != null && hoverHitTest.SubItem == hoverHitTest.Item.SubItems[0]) {
                    toolTip1.ToolTipTitle = hoverHitTest.Item.Text;
                    toolTip1.Show(GetLVText((PackageInstallationState)currentItem.Tag), hoverHitTest.Item.ListView, e.X + 20, e.Y, 20000);
                } else {
                    toolTip1.SetToolTip(lvMods, string.Empty);
                }
            }
            _lastPos = e.Location;
        }

        /// <summary>
        /// Maps each state to the text shown in the status tooltip; any unknown state gives an
        /// empty string.
        /// </summary>
        private string GetLVText(PackageInstallationState pkgState)
        {
            switch(pkgState) {
                case PackageInstallationState.Local:
                    return "This mod has been installed properly.";
                case PackageInstallationState.External:
                    return "This mod has been installed properly, but has some files changed.";
                case PackageInstallationState.Invalid:
                    return "This mod is not installed.";
                case PackageInstallationState.Error:
                    return "This mod caused an error when Content Building. Please fix this error or uninstall mod.";
                case PackageInstallationState.RequiresUpdate:
                    return "This mod has been updated since it was last installed. Update to get new features or fixes.";
                case PackageInstallationState.Validating:
                    return "This mod has been validated right now.";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Runs the normal /modmanager build after confirmation, with no rows marked.
        /// </summary>
        private void runContentBuilderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show(this, "Are you sure you want to run Content Builder? This can take a while.", "Run Content Builder", MessageBoxButtons.YesNo) == DialogResult.Yes)
            RunContentBuilder(null, true, "Running content builder. Please wait..", false);
        }

        /// <summary>
        /// Same as the plain build but with full=true, which leaves out /modmanager.
        /// </summary>
        private void runContentBuilderWithValidationChecksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Are you sure you want to run Content Builder? This can take a while.", "Run Content Builder", MessageBoxButtons.YesNo) == DialogResult.Yes)
                RunContentBuilder(null, true, "Running content builder. Please wait..", true);
        }

        /// <summary>
        /// Opens the folder containing each selected package file, taken from the last column; a
        /// missing folder shows a notice and moves on to the next row.
        /// </summary>
        private void openSxlmodDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(lvMods.SelectedItems.Count <= 0) return;
            try {
                foreach(ListViewItem item in lvMods.SelectedItems.Cast<ListViewItem>()) {
                    string file = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Last().Text;
                    FileInfo modPath = new FileInfo(Lansatia.Base.PathFacade.Combine(_packageDirectoryPath, file));
                    if(!PathFacade.DirectoryExists(modPath.Directory.FullName)) {
                        MessageBox.Show(this, "Mod does not exist (or has not been installed): " + file, "Error while opening Directory", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        continue;
                    }
                    Process.Start(modPath.Directory.FullName);
                }
            } catch(Exception error) {
                ClipboardMessageBox.Show(this, "An error occurred while opening the mod's directory:", error.Message, "Error while opening Directory", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes everything under mods, including all installed manifests, and the DLL and .mod
        /// files in the program folder. It then rebuilds and reloads, so every row shows as not
        /// installed.
        /// </summary>
        private void removeAllModdedFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show("This will delete all mod files and cannot be undone. Would you like to continue?", "Remove All Modded Files", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            
            RemoveAllMods();
            RunContentBuilder(null, false, "Running content builder after deleting all mods. Please wait..", false);
            ReloadMods(false);
        }

        /// <summary>
        /// Does nothing beyond the confirmation when no platform is available.
        /// </summary>
        private void unsubscribeFromAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show("Are you sure you want to unsubscribe to all items.", "Unsubscribe from all items.", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            ConnectToSteam();
            if(!_platformModding.Available) return;                                               // Cannot get any modding items if not available.
            _platformModding.UnsubscribeFromAllModdingItems();
            MessageBox.Show("Successfully unsubscribed from all workshop items.");
        }


        // Removes all mod files (bin/mods, bin/*.mod and their .dlls) and creates a clean mod folder.
        public void RemoveAllMods(){
            // The mods folder is deleted and then recreated empty, so the path stays valid for
            // later listings.
            Console.WriteLine("Removing all Modded files in /mods/.");
            FileSystem.DeleteDirectory(_unpackDirectoryPath, true);
            PathFacade.CreateDirectory(_unpackDirectoryPath);

            string mmBinaryDir = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation());
            Console.WriteLine("Removing all .mod files, and their .dlls, in /bin/.");
            string[] modFiles = PathFacade.DirectoryGetFiles(mmBinaryDir, "*.mod", SearchOption.AllDirectories);
            foreach(string modfile in modFiles){
                FileSystem.DeleteFile(modfile, true);
                // Each .mod file is paired with the DLL of the same base name; for example,
                // Foo.mod also removes Foo.dll.
                FileSystem.DeleteFile(System.IO.Path.ChangeExtension(modfile, ".dll"), true);
            }

        }

        // Removes an already installed mod and all of it's files.
        public void RemoveMod(string modname, bool silently)
        {
            // Works only from the installed copy mods/<modname>.manifest; an unreadable copy, or
            // one without "files", throws with the name in the message.
            string manifestFile = FileSystem.CombineWithNoParentTraversel(_unpackDirectoryPath, modname + ".manifest");
            
            if(!TryGetManifestBlob(manifestFile, out Blob manifestBlob)) throw new Exception("Unable to find a manifest file with the name "+modname+".manifest. Is the name spelt wrong?");
            Blob files = manifestBlob.GetBlob("files");

            string modPath = GetModPathFromBlob(manifestBlob);

            // Like the uninstall methods, only files whose hashes still match the manifest are
            // deleted; changed files stay behind.
            GetNonPartialModFiles(modPath, files, false, false, out List<KeyValuePair<string, string>> nonPartialFiles);
            string modManagerRootPath = PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation());
            foreach(KeyValuePair<string, string> file in nonPartialFiles) {
                try {
                    if(file.Value.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.Value.EndsWith(".mod", StringComparison.OrdinalIgnoreCase)) {
                        string fileFileName = PathFacade.GetFileName(file.Value);
                        File.Delete(Lansatia.Base.PathFacade.Combine(modManagerRootPath, fileFileName));
                    }
                    File.Delete(file.Value);
                } catch(Exception error) {
                    throw new Exception("Error while deleting file: " + file.Key + "\n" + error.Message);
                }
            }

            if(PathFacade.DirectoryExists(modPath)) {
                IEnumerable<string> allDirectories = PathFacade.DirectoryGetDirectories(modPath, "*", SearchOption.AllDirectories).Sorted((x, y) => {
                    int xStrLen = x.Count(c => c == '\\' || c == '/');
                    int yStrLen = y.Count(c => c == '\\' || c == '/');
                    return xStrLen == yStrLen ? 0 : xStrLen < yStrLen ? 1 : -1;
                });
                foreach(string modDir in allDirectories.Where(modDir => !Directory.EnumerateFileSystemEntries(modDir).Any())) FileSystem.DeleteDirectory(modDir, false);
                if(!Directory.EnumerateFileSystemEntries(modPath).Any()) FileSystem.DeleteDirectory(modPath, false);
            }

            // The installed manifest is deleted last, so a failure while deleting files leaves the
            // mod still recorded as installed.
            File.Delete(manifestFile);
        }

        // After some updates, some mods no longer work (Which generally would break ContentBuilding and cause crashes in Dornenor). This will uninstall them and unsubscribe them.
        public void RemoveModsThatHaveBeenBanned(List<string> modsToRemove)
        {
            // Asks only while the answer is unknown. A later No stops every call; Yes removes each
            // .sxlmod in the listed folders after uninstalling it, unsubscribes from the problem
            // items, and runs a build.
            if(_removingBannedMods == UserResponse.NotChecked && MessageBox.Show(this, "Some items need to be removed, as they have since been banned or do not work. Do you want to remove them?", "Found Banned/Broken mods", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                _removingBannedMods = UserResponse.No;
            } else {
                if(_removingBannedMods == UserResponse.No) return;
                _removingBannedMods = UserResponse.Yes;
                foreach(string directory in modsToRemove) {
                    foreach(var sxlFile in PathFacade.DirectoryGetFiles(directory, "*.sxlmod", SearchOption.AllDirectories)) {
                        UninstallMod(sxlFile, true);
                        File.Delete(sxlFile);
                    }
                }
                _platformModding.UnsubscribeFromProblemModdingItems();
                RunContentBuilder(null, true, "Running content builder after removing banned/broken mods. Please wait..", false);
            }

        }


        // Used when loading the manager. Checks all workshop items and forces redownload (While in release / in dornenor.
        public void ForceDownloadWorkshopMods()
        {
            // Returns at once with no platform. Otherwise the download runs on a worker behind a
            // modal dialog, so the caller continues only after the dialog closes and the list has
            // reloaded.
            ConnectToSteam();

            if(!_platformModding.Available) return;
            _worker = new BackgroundWorker {
                WorkerReportsProgress = true
            };
            _uploadDialog = new UploadProgressDialog("Checking if downloads are needed for workshop mods...") {
                Text = "Checking Workshop Mods"
            };
            Size off = Size - _uploadDialog.Size;
            _uploadDialog.Location = Location + new Size(off.Width / 2, off.Height / 2);
            _uploadDialog.Shown += (o, args) => {
                DisableControls();
            };
            _uploadDialog.Closed += (o, args) => {
                EnableControls();
            };


            _worker.DoWork += (object o, DoWorkEventArgs args) => {
                // Runs off the UI thread. ReportProgress routes each update to
                // worker_ProgressChange on the UI thread.
                _platformModding.ForceDownloadAllModdingItems(_worker.ReportProgress);
            };

            _worker.ProgressChanged += worker_ProgressChange;
            _worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
                _uploadDialog.Close();
                ReloadMods(false);
            };
            _worker.RunWorkerAsync();
            _uploadDialog.ShowDialog(this);

        }

        // Writes progress to console, not GUI.
        public void ForceDownloadModsSilent()
        {
            // Runs on the calling thread and returns when the platform finishes or is unavailable.
            ConnectToSteam();

            if(!_platformModding.Available) return;                                               // Cannot get any modding items if not available.

            _platformModding.ForceDownloadAllModdingItems((x, y) => {
                Console.WriteLine("Progress: "+x+". Status: "+y);

            });

        }


        /// <summary>
        /// Plain data holder with a flag and a hash string.
        /// </summary>
        internal class CreateModInfo
        {
            public bool IsFile { get; set; }
            public string Hash { get; set; }
        }

        #region Modding Code
        
        /// <summary>
        /// Fallback used when PlatformManager gives no modding service. It reports unavailable,
        /// fails user ID lookups with 0, says no workshop item exists, creates item ID 0, and
        /// ignores every other call.
        /// </summary>
        class PlatformModdingStub : IPlatformModding {
            public void Dispose() { }
            public bool Available { get { return false; } }
            public bool TryGetUserId(out ulong userId)
            {
                userId = 0;
                return false; 
            }
            public void GetSubscribedItemReadyPaths(List<string> result, List<string> needToUninstall) { }

            public void SetupItemUpdateCallResult() { }
            public bool CheckIfWorkshopItemExists(long fileId) { return false; }
            public void UploadWorkshopItem(long fileId, string title, string description, string metadata,
                string contentFolder, string previewImage, string[] tags, Action<int, object> report,
                string visibility) { }


            public void CreateWorkshopItem(out long fileId, out bool userNeedsToAcceptWorkshopLegalAgreement)
            {
                fileId = 0;
                userNeedsToAcceptWorkshopLegalAgreement = false;
            }
            public void UnsubscribeFromAllModdingItems() { }
            public void UnsubscribeFromProblemModdingItems() { }
            public void ForceDownloadAllModdingItems(Action<int, string> report) { }
        }
        #endregion
    }
}
