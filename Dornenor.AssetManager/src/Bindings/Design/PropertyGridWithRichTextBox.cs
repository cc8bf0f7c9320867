using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.AssetManager.Bindings.Design
{
    /// <summary>
    /// Property grid whose description pane shows text in a read-only rich text box, so URLs in
    /// descriptions become clickable.
    /// </summary>
    public class PropertyGridWithRichTextBox : PropertyGrid
    {
        public PropertyGridWithRichTextBox()
        {
            // Assumes the description pane is the first child control and its text label is its
            // second child. Mono lays the grid out otherwise: there the pane is the grid's Panel
            // and the description label comes first, before the title label.
            var control = Controls[0];
            var label = control.Controls.Count > 1 ? control.Controls[1] as Label : null;
            if (label == null)
            {
                control = Controls.OfType<Panel>().First();
                label = (Label) control.Controls[0];
            }
            var tb = new RichTextBox
            {
                Multiline = true, 
                WordWrap = true, 
                ReadOnly = true,
                BorderStyle = BorderStyle.None
            };
            tb.LinkClicked += RichTextBoxLinkEvent;
            
            control.Controls.Add(tb);
            // Index 0 puts the rich text box in front of the label so it covers it.
            control.Controls.SetChildIndex(tb, 0);
            // The label stays the source of truth. The box mirrors its text, size and position
            // whenever the grid updates them.
            label.TextChanged += (_, __) => tb.Text = label.Text;
            label.SizeChanged += (_, __) => tb.Size = label.Size;
            label.LocationChanged += (_, __) => tb.Location = label.Location;
        }

        private void RichTextBoxLinkEvent(object sender, LinkClickedEventArgs e)
        {
            // Opens the clicked link text with the shell's default handler.
            Process.Start(e.LinkText);
        }
    }
}
