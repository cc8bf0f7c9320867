/*
 * Shows a content system as a live folder tree, with a capped log of recent changes above it.
 * ReloadContentSystem builds the tree from the system's listed paths plus the directories on disk,
 * then subscribes to the system's create, delete and rename events, which patch single nodes in
 * place. Directory nodes are tagged with full paths and file nodes with paths relative to the
 * root; both lookups and the context-menu actions depend on that split. The menu actions only
 * change the disk, so the tree changes only when the content system raises its events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;

namespace Dornenor.AssetManager {
    public partial class ContentSystemLiveForm : Form {
        /// <summary>
        /// Upper bound on log lines; once it is passed, the oldest line is dropped.
        /// </summary>
        private const int MessageItemCount = 50;
        /// <summary>
        /// The system whose events are currently subscribed; ReloadContentSystem swaps it.
        /// </summary>
        private ContentSystem _contentSystem;

        #region Constructors

        /// <summary>
        /// The empty PathNode is never shown; it serves only as the sort comparer for the tree.
        /// </summary>
        private ContentSystemLiveForm() {
            InitializeComponent();
            tvContent.Sorted = true;
            tvContent.TreeViewNodeSorter = new PathNode("");
        }

        public ContentSystemLiveForm(ContentSystem contentSystem)
            : this() {
            ReloadContentSystem(contentSystem);
        }

        #endregion

        /// <summary>
        /// Unsubscribing from the previous system first stops a replaced system from still editing
        /// the tree, and stops a reload with the same system from attaching each handler twice.
        /// </summary>
        public void ReloadContentSystem(ContentSystem contentSystem) {
            if (_contentSystem != null) {
                _contentSystem.FileCreated -= FileCreated;
                _contentSystem.FileDeleted -= FileDeleted;
                _contentSystem.FileRenamed -= FileRenamed;
            }

            _contentSystem = contentSystem;
            // BeginUpdate and SuspendLayout stop a redraw and sort for every node added while the
            // whole tree is rebuilt.
            tvContent.BeginUpdate();
            tvContent.SuspendLayout();
            tvContent.Nodes.Clear();
            // The root node is a directory node, so it is tagged with the full root path using the
            // platform separator.
            var rootTreeNode = CreateNode(PathFacade.GetFileName(_contentSystem.Root), _contentSystem.Root.Replace('/', PathFacade.DirectorySeparatorChar), true);
            SetupContentTree(_contentSystem, rootTreeNode);
            tvContent.Nodes.Add(rootTreeNode);
            rootTreeNode.Expand();
            tvContent.ResumeLayout(true);
            tvContent.EndUpdate();
            // Subscribing only after the tree is complete keeps events from landing on a
            // half-built tree.
            _contentSystem.FileCreated += FileCreated;
            _contentSystem.FileDeleted += FileDeleted;
            _contentSystem.FileRenamed += FileRenamed;
        }

        /// <summary>
        /// Each node also serves as the comparer for its tree; IsDirectory picks the sort group and
        /// the tag form (full path or root-relative).
        /// </summary>
        private class PathNode : TreeNode, IComparer {
            public bool IsDirectory { get; set; }

            public PathNode(string name)
                : base(name) {
            }

            #region IComparer Members

            /// <summary>
            /// Nodes of the same kind compare by ordinal text; otherwise a directory compares
            /// greater, so files sort above directories, e.g. "z.txt" before folder "a".
            /// </summary>
            public int Compare(object left, object right) {
                var l = (PathNode)left;
                var r = (PathNode)right;

                if ((l.IsDirectory && r.IsDirectory) || (!l.IsDirectory && !r.IsDirectory))
                    return string.Compare(l.Text, r.Text, StringComparison.Ordinal);
                return l.IsDirectory ? 1 : -1;
            }

            #endregion
        }

        /// <summary>
        /// Events for folders not in the tree are dropped, as are paths that vanished before the
        /// event was handled.
        /// </summary>
        private void FileCreated(ContentSystem.ContentSystemEventArgs args) {
            var parentNode = GetDirNodeByPath(args.FullPath);
            if (parentNode == null)
                return;

            if (!PathFacade.FileExists(args.FullPath) && !PathFacade.DirectoryExists(args.FullPath))
                return;

            var isDir = System.IO.File.GetAttributes(args.FullPath).HasFlag(FileAttributes.Directory);
            // A directory node gets the full path as tag and a file node the root-relative path,
            // matching the tags SetupContentTree produces.
            parentNode.Nodes.Add(CreateNode(PathFacade.GetFileName(args.ContentSystemPath), (isDir ? args.FullPath : args.ContentSystemPath).Replace('/', PathFacade.DirectorySeparatorChar), isDir));
            AddMessage((isDir ? "Directory" : "File") + " created: " + args.ContentSystemPath);
        }

        private void FileDeleted(ContentSystem.ContentSystemEventArgs args) {
            var parentNode = GetDirNodeByPath(args.FullPath);
            if (parentNode == null)
                return;

            // The string indexer finds the child by its Name key, which CreateNode sets to the
            // file name.
            var node = (PathNode)parentNode.Nodes[PathFacade.GetFileName(args.ContentSystemPath)];
            // Read before removal, because the log text needs the node's kind.
            var isDir = node.IsDirectory;
            parentNode.Nodes.Remove(node);
            AddMessage((isDir ? "Directory" : "File") + " deleted: " + args.ContentSystemPath);
        }

        /// <summary>
        /// The node is found under its old parent, then removed and added back so the sorted tree
        /// puts it where its new name belongs.
        /// </summary>
        private void FileRenamed(ContentSystem.ContentSystemRenamedEventArgs args) {
            var parentNode = GetDirNodeByPath(args.OldFullPath);
            if (parentNode == null)
                return;

            var node = (PathNode)parentNode.Nodes[PathFacade.GetFileName(args.OldContentSystemPath)];
            parentNode.Nodes.Remove(node);
            var name = PathFacade.GetFileName(args.ContentSystemPath);
            // If no new name can be taken from the path, the node stays removed.
            if (name == null)
                return;
            var isDir = System.IO.File.GetAttributes(args.FullPath).HasFlag(FileAttributes.Directory);
            node.Text = node.Name = name;
            node.Tag = (isDir ? args.FullPath : args.ContentSystemPath).Replace('/', PathFacade.DirectorySeparatorChar);
            node.ToolTipText = isDir ? args.FullPath : args.ContentSystemPath;
            node.IsDirectory = isDir;
            // A renamed directory's children are built again, so their tags hold the new path.
            if (isDir) {
                node.Nodes.Clear();
                SetupContentTree(_contentSystem, node);
            }
            // The node goes back under the old parent found from OldFullPath.
            parentNode.Nodes.Add(node);
            AddMessage((isDir ? "Directory" : "File") + " renamed: " + args.OldContentSystemPath + " -> " +
                       args.ContentSystemPath);
        }

        /// <summary>
        /// Finds the tree node for the folder holding path: it searches the whole tree for nodes
        /// keyed by that folder's name, then keeps the first directory whose tag equals the folder
        /// path exactly, so folders with the same name in different places are told apart.
        /// </summary>
        private TreeNode GetDirNodeByPath(string path) {
            var dirPath = PathFacade.GetDirectoryName(path);
            var dirName = PathFacade.GetFileName(dirPath);
            var findNodes = tvContent.Nodes.Find(dirName, true);
            return findNodes.FirstOrDefault(x => ((PathNode)x).IsDirectory && (string)x.Tag == dirPath);
        }

        /// <summary>
        /// Newest message goes on top; at 51 entries the bottom, oldest one is removed, leaving 50.
        /// </summary>
        private void AddMessage(string message) {
            lbMessages.Items.Insert(0, message);
            if (lbMessages.Items.Count > ContentSystemLiveForm.MessageItemCount)
                lbMessages.Items.RemoveAt(lbMessages.Items.Count - 1);
        }

        /// <summary>
        /// Builds the tree breadth first: each pass fills the nodes of one level and gathers their
        /// subdirectory nodes for the next pass, ending when a level has no subdirectories.
        /// </summary>
        private static void SetupContentTree(ContentSystem contentSystem, TreeNode rootNode) {
            var rootName = contentSystem.Root.Replace('/', PathFacade.DirectorySeparatorChar);
            // Paths from the content system are relative to the root; separators are made uniform
            // so directory names compare correctly.
            var allFiles = contentSystem.Paths.Select(@file => @file.Replace('/', PathFacade.DirectorySeparatorChar)).ToList();
            var processing = new List<TreeNode> { rootNode };
            while (processing.Count > 0) {
                var children = new List<TreeNode>();
                foreach (var node in processing) {
                    var pathTag = (string)node.Tag;
                    // File nodes, and directory nodes whose folder has vanished, have no children
                    // to add.
                    if (pathTag == null || !PathFacade.DirectoryExists(pathTag))
                        continue;

                    // Turns the full tag into a root-relative folder, e.g. root "C:\content" and
                    // tag "C:\content\maps" give "maps"; the root node itself gives an empty path.
                    var localPath = pathTag.Remove(0, rootName.Length);
                    if (localPath.StartsWith(PathFacade.DirectorySeparatorChar.ToString()))
                        localPath = localPath.Remove(0, 1);

                    // Files come from the content system's list, while directories below come from
                    // the disk, so folders holding no listed files still appear.
                    var files = allFiles.Where(@file => PathFacade.GetDirectoryName(@file) == localPath);
                    foreach (var file in files)
                        node.Nodes.Add(CreateNode(PathFacade.GetFileName(file), file, false));

                    var dirs = PathFacade.DirectoryGetDirectories(pathTag, "*", SearchOption.TopDirectoryOnly);
                    foreach (var dirNode in dirs.Select(dir => CreateNode(PathFacade.GetFileName(dir), dir, true))) {
                        node.Nodes.Add(dirNode);
                        children.Add(dirNode);
                    }
                }
                processing.Clear();
                processing.AddRange(children);
            }
        }

        /// <summary>
        /// Name doubles as the lookup key for Nodes.Find and the Nodes indexer, so it must stay
        /// equal to the file or folder name.
        /// </summary>
        private static TreeNode CreateNode(string name, string path, bool isDirectory) {
            return new PathNode(name) {
                Name = name,
                Tag = path,
                ToolTipText = FileSystem.NormalizePath(path),
                IsDirectory = isDirectory
            };
        }

        #region UI Events

        #region Tree View

        /// <summary>
        /// Only right-clicks open the menu; selecting the node first lets the menu handlers read it
        /// from SelectedNode.
        /// </summary>
        private void tvContent_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            if (e.Button != MouseButtons.Right)
                return;
            tvContent.SelectedNode = e.Node;
            // Each delete entry shows only on its own kind of node.
            miPathDeleteFile.Visible = !((PathNode)e.Node).IsDirectory;
            miPathDeleteDir.Visible = ((PathNode)e.Node).IsDirectory;
            cmsPath.Show(tvContent, e.Location);
        }

        #endregion

        #region Form

        /// <summary>
        /// A user close only hides the form, keeping its tree and subscriptions for the next show;
        /// any other close reason proceeds normally.
        /// </summary>
        private void ContentSystemLiveForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            e.Cancel = true;
            Hide();
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// A directory tag is already a full path; a file tag is root-relative, so it is expanded
        /// from the root and its folder is used as the start folder.
        /// </summary>
        private void miPathCreateFile_Click(object sender, EventArgs e) {
            var selectedNode = (PathNode)tvContent.SelectedNode;
            if (selectedNode == null)
                return;

            using (var dialog = new SaveFileDialog { CreatePrompt = false, OverwritePrompt = true, CheckFileExists = false }) {
                dialog.InitialDirectory = selectedNode.IsDirectory
                    ? (string)selectedNode.Tag
                    : PathFacade.GetDirectoryName(
                        _contentSystem.CreatePathFromRoot((string)selectedNode.Tag));
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // The path must begin with the root, so files outside the content system are
                // refused.
                if (!dialog.FileName.StartsWith(_contentSystem.Root.Replace('/', PathFacade.DirectorySeparatorChar))) {
                    MessageBox.Show(this, @"File must be created within the content system.", @"File Creation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // Closing at once releases the handle of the new empty file; the tree updates only
                // through the FileCreated event.
                System.IO.File.Create(dialog.FileName).Close();
            }
        }

        /// <summary>
        /// A file-open dialog is used with CheckFileExists off, so the user can type the name of a
        /// folder that does not exist yet.
        /// </summary>
        private void miPathCreateDir_Click(object sender, EventArgs e) {
            var selectedNode = (PathNode)tvContent.SelectedNode;
            if (selectedNode == null)
                return;

            using (var dialog = new OpenFileDialog
            {
                CheckFileExists = false,
                InitialDirectory = selectedNode.IsDirectory
                    ? (string)selectedNode.Tag
                    : PathFacade.GetDirectoryName(
                        _contentSystem.CreatePathFromRoot((string)selectedNode.Tag)),
                Multiselect = false,
                ShowReadOnly = false
            }) {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // A name with an extension, or an existing file, is replaced by its folder, e.g.
                // "C:\content\maps\a.txt" becomes "C:\content\maps", which then fails the exists
                // check below.
                if (Path.HasExtension(dialog.FileName) || PathFacade.FileExists(dialog.FileName))
                    dialog.FileName = PathFacade.GetDirectoryName(dialog.FileName) ?? "";
                if (PathFacade.DirectoryExists(dialog.FileName)) {
                    MessageBox.Show(this, @"Directory already exists: " + dialog.FileName + @".",
                        @"Directory Creation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                if (!dialog.FileName.StartsWith(_contentSystem.Root.Replace('/', PathFacade.DirectorySeparatorChar))) {
                    MessageBox.Show(this, @"Directory must be created within the content system.",
                        @"Directory Creation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                PathFacade.CreateDirectory(dialog.FileName);
            }
        }

        /// <summary>
        /// The Delete File entry works only on file nodes; a directory selection does nothing.
        /// </summary>
        private void miPathDeleteFile_Click(object sender, EventArgs e) {
            var selectedNode = (PathNode)tvContent.SelectedNode;
            if (selectedNode == null || selectedNode.IsDirectory)
                return;

            if (MessageBox.Show(this, @"Are you sure you would like to delete " + selectedNode.Text + @"?",
                @"Delete File",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // File tags are root-relative, so the full path is built from the root before
            // deleting.
            var file = _contentSystem.CreatePathFromRoot((string)selectedNode.Tag);
            if (FileSystem.DeleteFile(file, true))
                return;
            MessageBox.Show(this, @"Failed to delete file " + file + @"!", @"Delete File Error",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// For a file node the target is its containing folder; right-clicks normally show this
        /// entry only on directory nodes.
        /// </summary>
        private void miPathDeleteDir_Click(object sender, EventArgs e) {
            var selectedNode = (PathNode)tvContent.SelectedNode;
            if (selectedNode == null)
                return;

            var dir = selectedNode.IsDirectory
                    ? (string)selectedNode.Tag
                    : PathFacade.GetDirectoryName(
                        _contentSystem.CreatePathFromRoot((string)selectedNode.Tag));
            if (dir == null)
                return;

            if (MessageBox.Show(this, @"Are you sure you would like to delete " + selectedNode.Text + @"?",
                @"Delete Directory",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            FileSystem.DeleteDirectory(dir, true);
        }
        #endregion
        #endregion

    }
}
