/*
 * Hosts an asset control inside a non-top-level form that lives in a FormPanel, and filters the
 * form's window messages in DefWndProc. When Preferences.RestrictWindowBounds is on, moving and
 * sizing messages are rewritten so the form stays inside the panel's screen work area, or inside
 * its own client area when there is no live panel. Mouse-down messages raise FormClicked. A
 * WM_SYSCOMMAND minimize message carrying a 1 or 0 flag drives the Minimized state, saving or
 * restoring bounds before raising MinimizeStateChanged. The Minimized setter sends that same
 * message, so both paths share one state update.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dornenor.AssetManager {
    public class InternalForm: AssetForm {
        private readonly FormPanel _parentContainer;
        private bool _minimized;
        private Rectangle _restoreBounds;
        private IContainer components;

        public event MinimizedEventHandler MinimizeStateChanged;
        public event EventHandler FormClicked;

        protected InternalForm() {
            InitializeComponent();
            // Clearing TopLevel lets the form sit inside another control's Controls collection
            // instead of being its own desktop window.
            TopLevel = false;
            _minimized = false;
            // ActivateWindow runs each time a handle is created, including when the handle is
            // recreated.
            HandleCreated += delegate { ActivateWindow(); };
        }

        /// <summary>
        /// Forms built through the protected constructor keep _parentContainer null, and DefWndProc
        /// then clamps against the form's own client area.
        /// </summary>
        public InternalForm(FormPanel container): this() {
            _parentContainer = container;
        }

        /// <summary>
        /// The control becomes this form's AssetControl and its handler is hooked to FormClosing so
        /// it sees the form close; DetachAssetControl undoes these steps.
        /// </summary>
        public override void AttachAssetControl(AssetFormControl control) {
            AssetControl = control;
            WindowType = control.WindowType;
            control.Owner = this;
            Controls.Add(control);
            FormClosing += control.AssetControlClosing;
        }

        /// <summary>
        /// Must follow AttachAssetControl, since with AssetControl null the first line throws.
        /// Unhooking FormClosing first keeps a detached control from hearing this form close.
        /// </summary>
        public override void DetachAssetControl() {
            FormClosing -= AssetControl.AssetControlClosing;
            Controls.Remove(AssetControl);
            AssetControl.Owner = null;
            AssetControl = null;
        }

        public bool Minimized {
            get { return _minimized; }
            set {
                if (_minimized == value)
                    return;
                // The setter never writes _minimized itself; the field changes only when the
                // WM_SYSCOMMAND branch of DefWndProc handles this message, which reads lParam as 1
                // to minimize and 0 to restore. Off Windows there is no user32: the message goes
                // to this window's own handling directly.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                    NativeMethods.SendMessageW(Handle, 0x0112, (IntPtr)0xF020, (IntPtr)(value ? 1 : 0));
                } else {
                    var m = Message.Create(Handle, 0x0112, (IntPtr)0xF020, (IntPtr)(value ? 1 : 0));
                    WndProc(ref m);
                }
                // Activation runs even when the message left the state unchanged.
                ActivateWindow();
            }
        }
        
        protected override void DefWndProc(ref Message m) {
            Rect r;
            // The clamp area is recomputed on every message, so it follows the panel's current
            // work area. A disposed panel falls back to the form's own client rectangle in screen
            // coordinates.
            Rectangle bounds = _parentContainer != null && !_parentContainer.IsDisposed ? _parentContainer.GetWorkAreaOnScreen() : RectangleToScreen(ClientRectangle);
            Rect parentRect = new Rect { Left = bounds.X, Top = bounds.Y, Right = bounds.Right, Bottom = bounds.Bottom };

            switch (m.Msg) {
            case 0x0216: //WM_MOVING
                if (!Preferences.RestrictWindowBounds)
                    break;
                // Here lParam points to the RECT the system will use. Clamping keeps the size and
                // only shifts the position, and writing the struct back applies it.
                r = (Rect)Marshal.PtrToStructure(m.LParam, typeof(Rect));
                ClampRect(ref r, parentRect);
                Marshal.StructureToPtr(r, m.LParam, false);
                break;
            case 0x0214: //WM_SIZING
                if (!Preferences.RestrictWindowBounds)
                    break;
                r = (Rect)Marshal.PtrToStructure(m.LParam, typeof(Rect));
                // Sizing clamps each edge on its own, so the window shrinks instead of moving.
                // Right and Bottom stay one pixel inside: with a parent Right of 800, a Right of
                // 820 becomes 799.
                if (r.Left < parentRect.Left) {
                    r.Left = parentRect.Left;
                }
                if (r.Right >= parentRect.Right) {
                    r.Right = parentRect.Right - 1;
                }
                if (r.Top < parentRect.Top) {
                    r.Top = parentRect.Top;
                }
                if (r.Bottom >= parentRect.Bottom) {
                    r.Bottom = parentRect.Bottom - 1;
                }
                Marshal.StructureToPtr(r, m.LParam, false);
                break;
            case 0x0003: //WM_MOVE
                if (!Preferences.RestrictWindowBounds)
                    break;
                // lParam packs x in the low word and y in the high word. The short cast and the
                // arithmetic shift keep negative coordinates negative, so x = -10 stays -10 and is
                // then clamped up to the parent's Left.
                r.Left = (short)(int)m.LParam;
                r.Top = (int)m.LParam >> 16;
                r.Right = r.Left + Size.Width;
                r.Bottom = r.Top + Size.Height;
                /* WM_MOVE doesn't restrict to parent, can only set location, so clamp it. */
                ClampRect(ref r, parentRect);
                // The clamped position is repacked with the same word layout before default
                // handling sees it.
                m.LParam = new IntPtr((r.Top << 0x10) | (r.Left & 0xFFFF));
                break;
            case 0x0005: //WM_SIZE
                if (!Preferences.RestrictWindowBounds)
                    break;
                int width = (int)m.LParam >> 16;
                int height = (short)(int)m.LParam;
                r.Left = Location.X;
                r.Top = Location.Y;
                r.Right = r.Left + width;
                r.Bottom = r.Top + height;
                /* WM_SIZE doesn't restrict to parent, can only set size, so clamp it. */
                ClampRect(ref r, parentRect);
                m.LParam = new IntPtr((width << 0x10) | height);
                break;
            /* non-client mouse down messages */
            case 0x00A1:
            case 0x00A4:
            case 0x00A7:
            case 0x00AB:
            /* client mouse down messages */
            case 0x0201:
            case 0x0204:
            case 0x0207:
            case 0x020B:
                // The event fires before default handling, which still runs after the break.
                if (FormClicked != null)
                    FormClicked(this, EventArgs.Empty);
                break;
            /* Detect window minimize */
            case 0x0112: //WM_SYSCOMMAND = 0x0112, SC_MINIMIZE = 0xF020
                // Other system commands go on to default handling unchanged.
                if (m.WParam.ToInt32() != 0xF020) 
                    break;
                // With no subscriber, the message is consumed without changing _minimized or the
                // bounds.
                if (MinimizeStateChanged == null)
                    return;
                _minimized = (int)m.LParam != 0;
                if (_minimized) {
                    _restoreBounds = Bounds;
                } else {
                    Bounds = _restoreBounds;
                }
                MinimizeStateChanged(this, new MinimizedEventArgs { Minimized = _minimized });
                return;
            }
            base.DefWndProc(ref m);
        }

        /// <summary>
        /// Wrapper over the Rect overload for Rectangle values, rebuilding the size from absolute
        /// edge differences.
        /// </summary>
        public static void ClampRect(ref Rectangle rect, Rectangle clamp) {
            Rect r = new Rect { Left = rect.Left, Top = rect.Top, Right = rect.Right, Bottom = rect.Bottom };
            ClampRect(ref r, new Rect { Left = clamp.Left, Top = clamp.Top, Right = clamp.Right, Bottom = clamp.Bottom });
            rect = new Rectangle(r.Left, r.Top, Math.Abs(r.Right - r.Left), Math.Abs(r.Bottom - r.Top));
        }

        private static void ClampRect(ref Rect rect, Rect clamp) {
            // Keeps the size fixed and only shifts the origin. With a clamp of 0..100, a rect of
            // 90..130 (width 40) crosses the right edge, so Left becomes 60 and Right 100. The
            // left and top checks run last, so a rect wider than the clamp is aligned to the left
            // or top edge and overflows on the other side.
            Size size = new Size(Math.Abs(rect.Right - rect.Left), Math.Abs(rect.Bottom - rect.Top));
            /* Bound form to inside the parent form. */
            if (rect.Right >= clamp.Right) {
                rect.Left = clamp.Right - size.Width;
            }
            if (rect.Left < clamp.Left) {
                rect.Left = clamp.Left;
            }
            if (rect.Bottom >= clamp.Bottom) {
                rect.Top = clamp.Bottom - size.Height;
            }
            if (rect.Top < clamp.Top) {
                rect.Top = clamp.Top;
            }
            rect.Right = rect.Left + size.Width;
            rect.Bottom = rect.Top + size.Height;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A manual start position keeps whatever location the caller sets, and turning off
        /// ShowInTaskbar keeps the child form out of the taskbar.
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(268, 224);
            Name = "InternalForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
        }

        /// <summary>
        /// Carries the new minimized state, which only this assembly can set.
        /// </summary>
        public class MinimizedEventArgs: EventArgs {
            public bool Minimized { get; internal set; }
        }

        public delegate void MinimizedEventHandler(object sender, MinimizedEventArgs e);

        /// <summary>
        /// Used only on Windows, by the Minimized setter.
        /// </summary>
        private static class NativeMethods {
            [DllImport("user32.dll")]
            public static extern int SendMessageW(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        }

        //Marshaling copy of the Windows RECT struct
        public struct Rect {
            /// <summary>
            /// The field order Left, Top, Right, Bottom matches the RECT that the moving and sizing
            /// messages point to, because Marshal copies the fields in declaration order.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
