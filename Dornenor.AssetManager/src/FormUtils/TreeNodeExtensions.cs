using System.Windows.Forms;

namespace Dornenor.AssetManager.FormUtils {
	/// <summary>The asset a tree node stands for, kept in its Tag.</summary>
	public static class TreeNodeExtensions {
		/// <summary>True for no node, and for a node that holds no asset (a heading such as "Species").</summary>
		public static bool IsInvalid(this TreeNode node) {
			return node == null || !(node.Tag is Asset);
		}

		/// <summary>The node's asset; null for no node or a heading.</summary>
		public static Asset GetAsset(this TreeNode node) {
			return node == null ? null : node.Tag as Asset;
		}
	}
}
