using System.Drawing;
using System.Windows.Forms;

namespace Dornenor.AssetManager {
	/// <summary>An asset window popped out of the main window into a window of its own.</summary>
	public class PopoutForm : AssetForm {
		public PopoutForm() {
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(268, 224);
			Name = "PopoutForm";
			StartPosition = FormStartPosition.Manual;
		}
	}
}
