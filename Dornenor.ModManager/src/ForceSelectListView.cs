using System.Drawing;
using System.Windows.Forms;

namespace Dornenor.ModManager
{
    /// <summary>
    /// ListView that passes on mouse clicks only when they hit an item.
    /// </summary>
    internal class ForceSelectListView : ListView
    {
        protected override void WndProc(ref Message m)
        {
            // Covers button down, up and double-click for the left, right and middle buttons.
            if (m.Msg >= 0x0201 && m.Msg <= 0x0209)
            { //mouse down till mouse doubleclick events 
                // Client coordinates: x is the low word, y the high word.
                var pos = new Point(m.LParam.ToInt32() & 0xffff, m.LParam.ToInt32() >> 16); //retrieve where the event actually occured 
                var info = HitTest(pos); //retrieves details about what part of the listview was clicked 
                switch (info.Location)
                {
                    case ListViewHitTestLocations.None:
                    case ListViewHitTestLocations.BelowClientArea:
                    case ListViewHitTestLocations.RightOfClientArea:
                    case ListViewHitTestLocations.LeftOfClientArea:
                    case ListViewHitTestLocations.AboveClientArea:
                        // Returning before base.WndProc means the ListView never sees the click,
                        // so a click on empty space leaves the current selection as it is.
                        return; //ignore events where none of the items in a list view are hit. 
                    default:
                        break;
                }
            }
            base.WndProc(ref m);
        }
    }
}
