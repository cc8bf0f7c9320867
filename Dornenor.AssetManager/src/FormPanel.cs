using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The main window's area that holds the InternalForms. A click on one brings it to the front; a
	/// minimized one shrinks to a title strip along the bottom edge until it is restored.
	/// </summary>
	public class FormPanel : Panel {
		private const int MinimizedWidth = 160;

		/// <summary>The client area in screen coordinates, which InternalForm keeps its windows in.</summary>
		public Rectangle GetWorkAreaOnScreen() {
			return RectangleToScreen(ClientRectangle);
		}

		public void AddForm(InternalForm form) {
			form.FormClicked += FormClicked;
			form.MinimizeStateChanged += MinimizeStateChanged;
			form.FormClosed += (sender, e) => {
				form.FormClicked -= FormClicked;
				form.MinimizeStateChanged -= MinimizeStateChanged;
				ArrangeMinimized();
			};
			Controls.Add(form);
			form.Show();
		}

		private void FormClicked(object sender, System.EventArgs e) {
			((InternalForm)sender).ActivateWindow();
		}

		private void MinimizeStateChanged(object sender, InternalForm.MinimizedEventArgs e) {
			// A restored window has its bounds back from InternalForm; the strips left close ranks.
			ArrangeMinimized();
		}

		private void ArrangeMinimized() {
			var height = SystemInformation.CaptionHeight + 2 * SystemInformation.FrameBorderSize.Height;
			var x = 0;
			foreach (var form in Controls.OfType<InternalForm>().Where(form => form.Minimized && !form.IsDisposed)) {
				form.Bounds = new Rectangle(x, ClientSize.Height - height, MinimizedWidth, height);
				x += MinimizedWidth;
			}
		}
	}
}
