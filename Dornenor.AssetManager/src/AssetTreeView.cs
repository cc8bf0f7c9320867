using System.Drawing;
using System.Windows.Forms;
using Dornenor.AssetManager.FormUtils;
using Dornenor.AssetManager.Icons;

namespace Dornenor.AssetManager {
	/// <summary>
	/// A tree of assets that draws the text of each asset node itself, coloured by the asset's state
	/// like AssetListBox, with the source band for an asset whose file is not as it was read. Headings
	/// are drawn as usual.
	/// </summary>
	internal class AssetTreeView : TreeView {
		public AssetTreeView() {
			DrawMode = TreeViewDrawMode.OwnerDrawText;
		}

		protected override void OnDrawNode(DrawTreeNodeEventArgs e) {
			var asset = e.Node.GetAsset();
			if (asset == null || e.Bounds.IsEmpty) {
				e.DrawDefault = true;
				base.OnDrawNode(e);
				return;
			}

			var selected = (e.State & TreeNodeStates.Selected) != 0;
			var brush = selected ? SystemBrushes.Highlight : AssetMarks.GetStateBrush(asset);
			if (brush != null)
				e.Graphics.FillRectangle(brush, e.Bounds);
			if (asset.SourceState != SourceState.Native) {
				var band = e.Bounds;
				band.X += band.Width / 7;
				band.Width -= band.Width / 7;
				e.Graphics.FillRectangle(ControlColours.AssetSourceBrush, band);
			}
			TextRenderer.DrawText(e.Graphics, e.Node.Text, e.Node.NodeFont ?? Font, e.Bounds,
				selected ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			base.OnDrawNode(e);
		}
	}
}
