/*
 * Shows a stack of wrapped text messages anchored to the bottom of a panel, and drops the oldest
 * messages first. PushMessage wraps each message into a MessageQueueItem and queues it. It then
 * trims old items so the total line count fits the panel height, and restacks every item upward
 * from the bottom edge. A one-shot pool timer waits ItemVisibleTime, then marks the queue head as
 * the fading item. A 16 ms timer on the window thread moves that item up and lowers its alpha
 * until it leaves the top, then removes it and restarts the countdown. The panel draws all item
 * text itself in OnPaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.Launcher {
    internal sealed class MessageQueue : Panel {
        public enum FadeDirection {
            Up,
            Down
        }

        private sealed class MessageQueueItem : Label {
            public sealed class Line {
                public string Text { get; set; }
                public SizeF Size { get; set; }
            }

            public readonly List<Line> Lines = new List<Line>();
            /// <summary>
            /// ForeColorAlpha and BackColorAlpha are the starting alphas that the fade scales down
            /// from and never exceeds.
            /// </summary>
            public int ForeColorAlpha { get; set; }
            public int BackColorAlpha { get; set; }
            /// <summary>
            /// This is Top at the moment fading began; the fade ratio divides by the panel height
            /// minus this value.
            /// </summary>
            public int StartFadeY { get; set; }

            /// <summary>
            /// Greedy word wrap: a line is emitted when the next prefix up to a space no longer
            /// measures under width. A word too wide alone stays on its line, so it overflows. The
            /// label height becomes the sum of the line heights.
            /// </summary>
            public MessageQueueItem InitialiseLines(int width) {
                Lines.Clear();

                var graphics = CreateGraphics();
                var totalHeight = 0.0F;

                var substring = Text;
                var lastString = "";

                // index is the space that ends the current probe and length is where the next
                // search starts; length -1 marks that no space remains, so the loop makes its last
                // pass.
                var index = -1;
                var length = 0;
                while (index < (substring.Length - 1) && length != -1) {
                    length = index + 1;
                    index = substring.IndexOf(' ', length);
                    if (index == -1) {
                        length = -1;
                        index = substring.Length - 1;
                    }
                    // Take "aa bb cc" where "aa bb" is too wide: the probe "aa" fits and the probe
                    // "aa bb" does not, so "aa" becomes a line and the remainder is " bb cc".
                    // Later lines keep the space that separated them.
                    var thisString = substring.Substring(0, index);
                    var size = graphics.MeasureString(thisString, Font);
                    // An empty lastString means the probe is the first word of a line, and that
                    // word is accepted even when too wide.
                    if (size.Width < width || lastString.Length == 0) {
                        lastString = thisString;
                    }
                    else {
                        totalHeight += size.Height;
                        substring = substring.Substring(lastString.Length);
                        Lines.Add(new Line {
                            Text = lastString,
                            Size = graphics.MeasureString(lastString, Font)
                        });
                        // Setting index to 0 makes the next search start at 1, past the leading
                        // space of the remainder.
                        index = 0;
                        lastString = "";
                    }
                }
                // Whatever is left becomes the last line, including the whole text when it fits.
                // Empty text skips the loop and yields one empty line.
                var finalAdjust = graphics.MeasureString(substring, Font);
                graphics.Dispose();
                Lines.Add(new Line {
                    Text = substring,
                    Size = finalAdjust
                });
                totalHeight += finalAdjust.Height;
                // Ceiling keeps fractional heights, so two lines of 15.6 give 31.2 and a 32 pixel
                // label.
                ClientSize = new Size(ClientSize.Width, (Int32) Math.Ceiling(totalHeight));
                Size = ClientSize;

                return this;
            }

            /// <summary>
            /// The label draws nothing itself; the panel's RenderItem paints its background and
            /// Lines at the label's bounds.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e) {}
        }

        /// <summary>
        /// Keeps the total wrapped line count of queued items so PushMessage can compare it with
        /// how many lines fit. Enqueue and Dequeue use new, so the count stays right only through
        /// an ItemQueue-typed reference, and only while queued items keep their Lines unchanged.
        /// </summary>
        private class ItemQueue : Queue<MessageQueueItem> {
            public int LineCount { get; private set; }

            public new void Enqueue(MessageQueueItem item) {
                LineCount += item.Lines.Count;
                base.Enqueue(item);
            }

            public new MessageQueueItem Dequeue() {
                var result = base.Dequeue();
                LineCount -= result.Lines.Count;
                return result;
            }
        }

        private readonly ItemQueue _visibleMessages;
        private readonly System.Timers.Timer _visibleTimer;
        private readonly System.Timers.Timer _fadeTimer;
        private readonly object _fadeLock = new object();
        /// <summary>
        /// Holds the queue head while it scrolls off, or null. The countdown timer sets it, and it
        /// is cleared when the item leaves or when PushMessage trims. It is read under _fadeLock.
        /// </summary>
        private MessageQueueItem _fadeItem;
        private static readonly StringFormat LineFormat = StringFormat.GenericTypographic;
        /// <summary>
        /// Holds how many Font-height lines fit. It stays 0 until the first SizeChanged, and while
        /// it is 0 every push trims down to the newest message.
        /// </summary>
        private Int32 _maxLineCount;

        /// <summary>
        /// This is the delay before the oldest message starts fading. The timer is one-shot and
        /// restarted after each removal, so messages leave one at a time.
        /// </summary>
        [DefaultValue(2000)]
        public double ItemVisibleTime {
            get { return _visibleTimer.Interval; }
            set { _visibleTimer.Interval = value; }
        }

        /// <summary>
        /// This is how many pixels the fading item moves up per 16 ms tick; 5 gives about 312
        /// pixels a second.
        /// </summary>
        [DefaultValue(5)]
        public Int32 ItemFadeoutSpeed { get; set; }

        [DefaultValue(ContentAlignment.MiddleLeft)]
        public ContentAlignment TextAlign { get; set; }


        public MessageQueue() {
            DoubleBuffered = true;


            _visibleMessages = new ItemQueue();
            _visibleTimer = new System.Timers.Timer {
                AutoReset = false,
                Interval = 2000.0
            };
            // Runs on a pool thread. It only picks the head with Peek, so the item stays queued
            // and shown until the fade timer removes it.
            _visibleTimer.Elapsed += (sender, args) => {
                lock (_fadeLock) {
                    lock (_visibleMessages) {
                        if (_visibleMessages.Count <= 0) {
                            return;
                        }
                        _fadeItem = _visibleMessages.Peek();
                        _fadeItem.StartFadeY = _fadeItem.Top;
                    }
                }
            };

            _fadeTimer = new System.Timers.Timer {
                AutoReset = true,
                Interval = 16.0,
                SynchronizingObject = this
            };
            // Elapsed is raised on the window thread (SynchronizingObject), so a busy window thread
            // holds no pool thread; Invoke there runs the change at once.
            _fadeTimer.Elapsed += (sender, args) => {
                lock (_fadeLock) {
                    if (_fadeItem == null) {
                        return;
                    }
                    Invoke(new Action(() => {
                        _fadeItem.Top -= ItemFadeoutSpeed;
                        if (_fadeItem.Bottom < 0) {
                            lock (_visibleMessages) {
                                // The head is the item being faded, since it was taken with Peek
                                // and a trim clears _fadeItem.
                                Controls.Remove(_visibleMessages.Dequeue());
                            }
                            _fadeItem.Dispose();
                            _fadeItem = null;
                            // Restarting the one-shot countdown gives the next head its full
                            // visible time.
                            _visibleTimer.Start();
                        }
                        else {
                            // fade is Top divided by the panel height minus StartFadeY, so alpha
                            // only starts dropping once Top falls below that distance; Math.Min
                            // caps it before then. With Height 200 and StartFadeY 150, fade is 3
                            // at the start (full alpha) and 0.5 at Top 25. It turns negative once
                            // Top passes 0, and Math.Max clamps that to 0.
                            var fade = (float) _fadeItem.Top/(Height - _fadeItem.StartFadeY);
                            Int32 value;
                            // A fully transparent color is left as it is.
                            if (_fadeItem.ForeColor.A > 0) {
                                value = Math.Max(((int) (_fadeItem.ForeColorAlpha*fade)), 0);
                                _fadeItem.ForeColor = Color.FromArgb(Math.Min(value, _fadeItem.ForeColorAlpha),
                                    _fadeItem.ForeColor);
                            }

                            // This return leaves only the Invoke lambda and skips the back color.
                            if (_fadeItem.BackColor.A <= 0) {
                                return;
                            }
                            value = Math.Max(((int) (_fadeItem.BackColorAlpha*fade)), 0);
                            _fadeItem.BackColor = Color.FromArgb(Math.Min(value, _fadeItem.BackColorAlpha),
                                _fadeItem.BackColor);
                        }
                    }));
                }
            };
            Disposed += (sender, args) => {
                _visibleTimer.Stop();
                _fadeTimer.Stop();
            };
            // The fade timer's SynchronizingObject and Invoke both marshal onto the window, so it
            // starts only once a handle exists.
            HandleCreated += (sender, args) => _fadeTimer.Start();
            SizeChanged += (sender, args) => {
                // This is integer division: a 100 pixel panel with a 13 pixel font holds 7 lines.
                _maxLineCount = Height/Font.Height;
            };
        }

        public void PushMessage(string message, Color messageColor, Color messageBackColor) {
            var messageLabel = CreateMessage(message, messageColor, messageBackColor);
            // The lock is needed because the countdown timer reads the queue from a pool thread.
            lock (_visibleMessages) {
                _visibleMessages.Enqueue(messageLabel);
                if (_visibleMessages.LineCount > _maxLineCount) {
                    // Trimming changes the queue head, so the pending countdown is stopped and
                    // restarted below, and a fade of the old head ends with it.
                    if (_visibleTimer.Enabled) {
                        _visibleTimer.Stop();
                    }
                    _fadeItem = null;

                    // The Count check keeps the new message, e.g. when it alone exceeds
                    // _maxLineCount; it then fades like any other.
                    while (_visibleMessages.LineCount > _maxLineCount && _visibleMessages.Count > 1) {
                        var removed = _visibleMessages.Dequeue();
                        Controls.Remove(removed);
                        removed.Dispose();
                    }
                }

                Controls.Add(messageLabel);
                // The newest item sits at the bottom with each older one above it. With Height
                // 200, an old item 40 high and a new one 20 high get Tops 140 and 180. Every
                // queued item is placed again, including one being faded.
                var y = Height;
                foreach (var item in _visibleMessages.Reverse()) {
                    y -= item.Height;
                    item.Location = new Point(item.Location.X, y);
                }
            }
            // Starts the countdown unless one is already pending.
            if (!_visibleTimer.Enabled) {
                _visibleTimer.Start();
            }
        }

        private MessageQueueItem CreateMessage(String message, Color messageColor, Color messageBackColor) {
            // Size height 20 is replaced once InitialiseLines measures the wrapped lines. The
            // wrapping width leaves out Margin, matching the offsets RenderItem draws at.
            var finalItem = new MessageQueueItem {
                ForeColorAlpha = messageColor.A,
                BackColorAlpha = messageBackColor.A,
                Text = message,
                AutoSize = false,
                Size = new Size(Width, 20),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Font = Font,
                ForeColor = Color.FromArgb(messageColor.A, messageColor),
                BackColor = Color.FromArgb(messageBackColor.A, messageBackColor)
            }.InitialiseLines(Width - Margin.Left - Margin.Right);

            // Places the item at the panel's bottom edge; PushMessage restacks it anyway.
            finalItem.Top = Height - finalItem.Height;
            finalItem.Location = new Point(0, Height - finalItem.Height);
            
            return finalItem;
        }

        protected override void OnPaint(PaintEventArgs e) {
            using (var brush = new SolidBrush(BackColor)) {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            if (BorderStyle == BorderStyle.FixedSingle) {
                using (var pen = new Pen(ForeColor)) {
                    e.Graphics.DrawRectangle(pen, ClientRectangle);
                }
            }
            lock (Controls) {
                // Each MessageQueueItem child, including one mid-fade, is painted with the panel's
                // Graphics at its own bounds.
                foreach (var label in Controls.OfType<MessageQueueItem>()) {
                    RenderItem(label, e.Graphics);
                }
            }
        }

        private void RenderItem(MessageQueueItem item, Graphics graphics) {
            using (var brush = new SolidBrush(item.BackColor)) {
                graphics.FillRectangle(brush, item.Left, item.Top, item.Width, item.Height);
            }
            using (var brush = new SolidBrush(item.ForeColor)) {
                var drawY = item.Top;
                foreach (var line in item.Lines) {
                    var desiredX = TextAlign == ContentAlignment.MiddleLeft
                        ? item.Left + Margin.Left
                        : TextAlign == ContentAlignment.MiddleCenter
                            ? (Width - line.Size.Width)/2 + Margin.Left
                            : Width - line.Size.Width - Margin.Right;
                    graphics.DrawString(line.Text, item.Font, brush, desiredX, drawY, LineFormat);
                    // Each line's height is truncated, so 15.6 advances 15 pixels.
                    drawY += (Int32) line.Size.Height;
                }
            }
        }
    }
}
