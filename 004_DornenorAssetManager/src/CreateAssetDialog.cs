using System.Windows.Forms;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The dialog that names a new asset. Declared with the main window (issue 9) because
	/// AssetFormControl names it; the dialogs are written with the asset windows (issue 10).
	/// </summary>
	public class CreateAssetDialog : Form {
	}

	/// <summary>The default dialog for new, cloned and batch-made assets (issue 10).</summary>
	public class AddAssetDialog : CreateAssetDialog {
	}
}
