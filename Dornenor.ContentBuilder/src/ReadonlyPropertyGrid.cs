/*
 * PropertyGrid that claims every dialog key as handled, so the base never processes it.
 */
using System.Windows.Forms;

namespace Dornenor.ContentBuilder {
    internal sealed class ReadonlyPropertyGrid : PropertyGrid {
        protected sealed override bool ProcessDialogKey(Keys keyData) {
            return true;
        }
    }
}
