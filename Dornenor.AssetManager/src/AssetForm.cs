using System.Windows.Forms;

namespace Dornenor.AssetManager {
	/// <summary>
	/// A window hosting one asset window control: inside the main window (InternalForm) or on its
	/// own (PopoutForm). The control is moved between the two when it is popped out and in.
	/// </summary>
	public class AssetForm : Form {
		/// <summary>The kinds of asset window; config.cfg stores them as numbers, so new ones go last.</summary>
		public enum AssetWindowType {
			AnimalAssets,
			CharacterAssets,
			VillagerAssets,
			StructureAssets,
			PaletteAssets,
			AnimationAssets,
			CraftingAssets,
			ClimateAssets
		}

		public AssetFormControl AssetControl { get; protected set; }
		public AssetWindowType WindowType { get; protected set; }

		protected AssetForm() {
		}

		/// <summary>Hosts the control; closing the window then asks the control to save its assets.</summary>
		public virtual void AttachAssetControl(AssetFormControl control) {
			AssetControl = control;
			WindowType = control.WindowType;
			control.Owner = this;
			Controls.Add(control);
			FormClosing += control.AssetControlClosing;
		}

		/// <summary>Undoes AttachAssetControl, so the control can move to another window.</summary>
		public virtual void DetachAssetControl() {
			FormClosing -= AssetControl.AssetControlClosing;
			Controls.Remove(AssetControl);
			AssetControl.Owner = null;
			AssetControl = null;
		}

		/// <summary>Brings the window to the front: a window of its own is activated, one inside the main window gets the focus.</summary>
		public void ActivateWindow() {
			BringToFront();
			if (TopLevel)
				Activate();
			else
				Focus();
		}
	}
}
