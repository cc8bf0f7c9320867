/*
 * Lists assets as sorted, multi-select, owner-drawn rows, with each item a KeyValuePair<string,
 * Asset>. Each row's background shows error or edit state, and a band marks assets whose source is
 * not native. Dragging with the left button exports the selected assets' existing source files as
 * a file drop. The typed members cast the base ListBox values, so any item of another type makes
 * them throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lansatia.Base;

namespace Dornenor.AssetManager
{
    internal sealed class AssetListBox : ListBox
    {
        /// <summary>
        /// With nothing selected, base.SelectedItem is null, and unboxing null to this struct
        /// throws, so callers should check HasSelectedItem first.
        /// </summary>
        public new KeyValuePair<string, Asset> SelectedItem
        {
            get { return (KeyValuePair<string, Asset>)base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        public new IEnumerable<KeyValuePair<string, Asset>> SelectedItems
        {
            get { return base.SelectedItems.Cast<KeyValuePair<string, Asset>>(); }
            set
            {
                // The current selection is cleared first, so only the given pairs end up selected.
                base.SelectedItems.Clear();
                foreach (var pair in value)
                    base.SelectedItems.Add(pair);
            }
        }

        public bool HasSelectedItem
        {
            get { return base.SelectedItem != null; }
        }

        public AssetListBox()
        {
            // Sorting uses each item's display text; with no DisplayMember that is the pair's
            // ToString, "[key, value]", so rows order by key.
            Sorted = true;
            SelectionMode = SelectionMode.MultiExtended;
            DrawMode = DrawMode.OwnerDrawFixed;
            FormattingEnabled = true;

            MouseMove += HandleMouseMove;
        }

        public KeyValuePair<string, Asset> ItemAt(int index)
        {
            return (KeyValuePair<string, Asset>)Items[index];
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw, for example in an empty list.
            if (e.Index < 0)
                return;

            if (Items.Count <= 0)
                return;

            var item = (KeyValuePair<string, Asset>)Items[e.Index];
            var asset = item.Value;

            // An error overrides the state colour, so an edited asset with an error is drawn as an
            // error.
            if (asset.HasError)
            {
                e.Graphics.FillRectangle(ControlColours.AssetErrorBrush, e.Bounds);
            }
            else
            {
                switch (asset.State)
                {
                    case AssetState.Edited:
                        e.Graphics.FillRectangle(ControlColours.AssetEditedBrush, e.Bounds);
                        break;
                    case AssetState.Saved:
                        e.Graphics.FillRectangle(ControlColours.AssetSavedBrush, e.Bounds);
                        break;
                    case AssetState.None:
                        e.DrawBackground();
                        break;
                    default:
                        // An unrecognised state throws during painting.
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (asset.SourceState != SourceState.Native)
            {
                var rectangle = e.Bounds;
                // The band starts one seventh of the way across, e.g. a 140 px row starts at 20
                // px. The width is unchanged, so the band reaches the right edge.
                rectangle.X += rectangle.Width/7;
                e.Graphics.FillRectangle(ControlColours.AssetSourceBrush, rectangle);
            }

            // Drawn last so the code text sits on top of every background fill; the brush is
            // disposed after each row.
            using (var brush = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(asset.Code, e.Font, brush, e.Bounds);
        }

        protected override void OnResize(EventArgs e)
        {
            // Rows are drawn to the control's width and the source band's offset depends on that
            // width, so a resize needs a full repaint.
            Invalidate();
            base.OnResize(e);
        }

        private void HandleMouseMove(object sender, MouseEventArgs args)
        {
            // A drag starts only while the left button is held and at least one row is selected.
            if (args.Button != MouseButtons.Left || base.SelectedItems.Count <= 0)
                return;

            // Null, empty or missing source paths are dropped, so the file list may be empty even
            // though the drag still starts; DoDragDrop returns only when the drag ends.
            DoDragDrop(new DataObject(DataFormats.FileDrop,           SelectedItems.Select(pair => pair.Value.Source)
                                             .Where(path => !String.IsNullOrEmpty(path) && PathFacade.FileExists(path)).ToArray()),DragDropEffects.Copy);
        }
    }
}
