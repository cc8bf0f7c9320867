/*
 * Supplies the brushes used to paint asset, path-state and status indicators. All but
 * AssetSourceBrush hand back a stock system brush on each access.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dornenor.AssetManager {
	internal class ControlColours {
		public static Brush AssetErrorBrush {
			get {
				return Brushes.LightCoral;
			}
		}

		/// <summary>
		/// Same colour as PathStateExternalBrush.
		/// </summary>
		public static Brush AssetEditedBrush {
			get {
				return Brushes.Orange;
			}
		}

		public static Brush AssetSavedBrush {
			get {
				return Brushes.LightGreen;
			}
		}

		/// <summary>
		/// The static constructor sets this once, so every caller shares one brush instance.
		/// </summary>
		public static Brush AssetSourceBrush {
			get;
			private set;
		}

		public static Brush PathStateLocalBrush {
			get {
				return Brushes.ForestGreen;
			}
		}

		public static Brush PathStateExternalBrush {
			get {
				return Brushes.Orange;
			}
		}

		public static Brush PathStateInvalidBrush {
			get {
				return Brushes.Red;
			}
		}



		public static Brush StatusSuccessBrush { get { return Brushes.LimeGreen; } }
		public static Brush StatusNeutralBrush { get { return Brushes.Gray; } }
		public static Brush StatusFailBrush { get { return Brushes.Brown; } }

		static ControlColours() {
			// An alpha of 127 out of 255 makes the purple roughly half transparent over whatever
			// lies beneath.
			AssetSourceBrush = new SolidBrush(Color.FromArgb(127, Color.MediumPurple));
		}
	}
}
