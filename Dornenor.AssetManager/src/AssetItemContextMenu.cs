/*
 * Shows a right-click menu for one asset item. Its first entry is a bold label holding the asset
 * code, and after it come commands that each pass their Click on to a matching public event. The
 * owner sets AssetCode before showing the menu and subscribes to the events; the menu does no work
 * of its own.
 */
using System;
using System.Windows.Forms;

namespace Dornenor.AssetManager
{
    internal sealed class AssetItemContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// Reads and writes the text of Items[0], so the label added first in the constructor must
        /// stay at index 0, or this property would rename another entry.
        /// </summary>
        public string AssetCode
        {
            get { return Items[0].Text; }
            set
            {
                Items[0].Text = value;
                // Re-measures the menu so its width fits a longer or shorter code.
                PerformLayout();
            }
        }

        /// <summary>
        /// Each event is raised with the clicked ToolStripMenuItem as sender, not this menu; the
        /// null checks skip events with no subscriber.
        /// </summary>
        public event EventHandler CloneClicked;
        public event EventHandler RemoveClicked;
        public event EventHandler SaveClicked;
        public event EventHandler SaveAsClicked;
        public event EventHandler ViewFileClicked;
        public event EventHandler ViewFileDirectoryClicked;

        public AssetItemContextMenu()
        {
            // Layout is suspended while items are added, so it is computed once at ResumeLayout
            // rather than after each item.
            SuspendLayout();
            var assetCode = new ToolStripLabel("");
            // Keeps the label's current font family and size and only adds bold.
            assetCode.Font = new System.Drawing.Font(assetCode.Font, System.Drawing.FontStyle.Bold);
            Items.Add(assetCode);
            Items.Add(new ToolStripSeparator());


            var cloneItem = new ToolStripMenuItem("Clone...");
            cloneItem.Click += (sender, args) => { if (CloneClicked != null) CloneClicked(sender, args); };
            Items.Add(cloneItem);

            var removeItem = new ToolStripMenuItem("Remove");
            removeItem.Click += (sender, args) => { if (RemoveClicked != null) RemoveClicked(sender, args); };
            Items.Add(removeItem);
            
            var saveItem = new ToolStripMenuItem("Save");
            saveItem.Click += (sender, args) => { if (SaveClicked != null) SaveClicked(sender, args); };
            Items.Add(saveItem);

            var saveAsItem = new ToolStripMenuItem("Save As...");
            saveAsItem.Click += (sender, args) => { if (SaveAsClicked != null) SaveAsClicked(sender, args); };
            Items.Add(saveAsItem);

            Items.Add(new ToolStripSeparator());

            // The View entry has no Click handler of its own; only its two child items raise
            // events.
            var viewSourceMenu = new ToolStripMenuItem("View");
            var viewSourceItem = new ToolStripMenuItem("Source File");
            viewSourceItem.Click += (sender, args) => { if (ViewFileClicked != null) ViewFileClicked(sender, args); };
            viewSourceMenu.DropDownItems.Add(viewSourceItem);

            var viewDirectory = new ToolStripMenuItem("Source File Directory");
            viewDirectory.Click += (sender, args) => { if (ViewFileDirectoryClicked != null) ViewFileDirectoryClicked(sender, args); };
            viewSourceMenu.DropDownItems.Add(viewDirectory);
            Items.Add(viewSourceMenu);

            ResumeLayout();
        }
    }
}
