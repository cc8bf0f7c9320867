using System.Drawing;

namespace Dornenor.AssetManager.Icons {
	/// <summary>How an asset is marked in the asset lists: the colour of its state, as AssetListBox draws it.</summary>
	internal static class AssetMarks {
		/// <summary>The error colour before the edited or saved one; null for an asset in no state.</summary>
		public static Brush GetStateBrush(Asset asset) {
			if (asset.HasError)
				return ControlColours.AssetErrorBrush;
			switch (asset.State) {
				case AssetState.Edited:
					return ControlColours.AssetEditedBrush;
				case AssetState.Saved:
					return ControlColours.AssetSavedBrush;
				default:
					return null;
			}
		}
	}
}
