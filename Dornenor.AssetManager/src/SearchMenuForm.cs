/*
 * A borderless pop-up search box that lists asset codes containing the typed text and reports the
 * chosen one through GoClicked. Show refills the shared _codes list, either from the supplied
 * codes tagged with a fixed window type or from every window type via AssetManagerForm, then sorts
 * it by code. Typing filters _codes into cbItems and grows the form to show the list, and picking
 * an entry copies its code into the text box and shrinks the form again. The form moves along with
 * its owner and hides itself when it loses activation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Dornenor.AssetManager {
    public class SearchMenuForm : Form {
        /// <summary>
        /// The height of 47 shows only the search row; _maxSize is 72 tall so that cbItems, placed
        /// at y=45, becomes visible.
        /// </summary>
        private readonly Size _showSize = new Size(298, 47);
        private readonly Size _maxSize = new Size(298, 72);
        private Point _prevLocation;
        private readonly List<ListItem> _codes;
        private ListItem? _selectedItem;
        private AssetForm.AssetWindowType? _ownerType;
        private Form _owner;
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private ComboBox cbItems;
        private Label label1;
        private TextBox tbSearch;
        private Button bGo;
        public Form OwnerForm {
            get { return _owner; }
            set {
                _owner = value;
                // Shifts the popup by the owner's move; e.g. owner going from (100,100) to
                // (130,90) moves this form by (30,-10). _prevLocation must already hold the
                // owner's position before this setter runs.
                _owner.LocationChanged += (sender, args) => {
                    var offset = new Point(_owner.Location.X - _prevLocation.X, _owner.Location.Y - _prevLocation.Y);
                    _prevLocation = _owner.Location;
                    Location = new Point(Location.X + offset.X, Location.Y + offset.Y);
                };
            }
        }

        public event GoClickEventHandler GoClicked;

        public SearchMenuForm(Form parent) : this(parent, null) { }

        public SearchMenuForm(Form parent, AssetForm.AssetWindowType? windowType) {
            InitializeComponent();
            Size = _showSize;
            cbItems.Visible = false;
            // Set before OwnerForm so the first move is measured from the parent's current
            // position.
            _prevLocation = parent.Location;
            OwnerForm = parent;
            _ownerType = windowType;
            _codes = new List<ListItem>();
        }

        public void Show(Control control, Point position) {
            Show(control, position, null);
        }

        public void Show(Control control, Point position, IEnumerable<string> assetCodes) {
            _codes.Clear();
            // With a window type, each supplied code is tagged with that type; otherwise every
            // asset of every enum value is collected.
            if (_ownerType != null)
                _codes.AddRange(assetCodes.Select(code => new ListItem { Code = code, Type = (AssetForm.AssetWindowType)_ownerType }));
            else foreach (AssetForm.AssetWindowType type in Enum.GetValues(typeof(AssetForm.AssetWindowType))) {
                _codes.AddRange(AssetManagerForm.GetAssetsForWindowType(type).Select(asset => new ListItem { Code = asset.Code, Type = type }));
            }
            // default(ListItem) serves only as the comparer; Compare ignores its own fields and
            // orders by Code under the invariant culture.
            _codes.Sort(default(ListItem));

            cbItems.Visible = false;
            Size = _showSize;
            if (Visible) Activate();
            Show(control);
            // position is in the control's client coordinates, so it is converted to screen
            // coordinates.
            Location = control.PointToScreen(position);
            tbSearch.Focus();
        }

        private void SearchMenuForm_Deactivate(object sender, EventArgs e) {
            Hide();
            // An InternalForm owner is reactivated and then its top-level form too; a PopoutForm
            // owner is activated on its own and the method returns.
            var owner = OwnerForm as InternalForm;
            if (owner != null)
                owner.ActivateWindow();
            else if (OwnerForm is PopoutForm) {
                OwnerForm.Activate();
                return;
            }
            var parent = (Form)OwnerForm.TopLevelControl;
            if (parent != null) parent.Activate();
        }

        private void tbSearch_TextChanged(object sender, EventArgs e) {
            if (!Visible) return;
            var searchText = tbSearch.Text;
            cbItems.BeginUpdate();
            cbItems.Items.Clear();
            // Case-insensitive substring match; empty text matches at index 0, so every code is
            // listed.
            foreach (var code in _codes.Where(code => CultureInfo.InvariantCulture.CompareInfo.IndexOf(code.Code, searchText, CompareOptions.IgnoreCase) >= 0))
                cbItems.Items.Add(code);
            cbItems.EndUpdate();

            // Once the list is shown, later keystrokes only refill it.
            if (cbItems.Visible) return;
            cbItems.Visible = true;
            cbItems.DroppedDown = true;
            Cursor.Current = Cursors.Default;
            Size = _maxSize;
            tbSearch.Focus();
        }

        private void bGo_Click(object sender, EventArgs e) {
            // Go does nothing until an entry has been picked from the list.
            if (!Visible || _selectedItem == null) return;
            Hide();
            if (GoClicked != null) GoClicked((ListItem)_selectedItem);
        }

        private void cbItems_SelectedIndexChanged(object sender, EventArgs e) {
            if (!Visible) return;
            // A null selection, such as after the list is cleared, collapses the form back to the
            // search row.
            if (cbItems.SelectedItem == null) {
                cbItems.Visible = false;
                Size = _showSize;
                return;
            }

            _selectedItem = (ListItem)cbItems.SelectedItem;
            var text = _selectedItem.ToString();
            // Assigning the text re-runs tbSearch_TextChanged and refills cbItems; the lines after
            // it hide the list again.
            tbSearch.Text = text;
            tbSearch.Select(text.Length, 0);
            cbItems.Visible = false;
            Size = _showSize;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.bGo = new Button();
            this.cbItems = new ComboBox();
            this.label1 = new Label();
            this.tbSearch = new TextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.bGo);
            this.panel1.Controls.Add(this.cbItems);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tbSearch);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(298, 72);
            this.panel1.TabIndex = 0;
            // 
            // bGo
            // 
            this.bGo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bGo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.bGo.Location = new Point(260, 16);
            this.bGo.Name = "bGo";
            this.bGo.Size = new Size(31, 23);
            this.bGo.TabIndex = 6;
            this.bGo.Text = "-->";
            this.bGo.UseVisualStyleBackColor = true;
            this.bGo.Click += new EventHandler(this.bGo_Click);
            // 
            // cbItems
            // 
            this.cbItems.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbItems.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbItems.FormattingEnabled = true;
            this.cbItems.Location = new Point(6, 45);
            this.cbItems.Name = "cbItems";
            this.cbItems.Size = new Size(285, 21);
            this.cbItems.TabIndex = 5;
            this.cbItems.SelectedIndexChanged += new EventHandler(this.cbItems_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 2);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Search:";
            // 
            // tbSearch
            // 
            this.tbSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbSearch.Location = new Point(6, 18);
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new Size(248, 20);
            this.tbSearch.TabIndex = 3;
            this.tbSearch.TextChanged += new EventHandler(this.tbSearch_TextChanged);
            // 
            // SearchMenuForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(298, 72);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximumSize = new Size(298, 72);
            this.Name = "SearchMenuForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Search:";
            this.Deactivate += new EventHandler(this.SearchMenuForm_Deactivate);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        public delegate void GoClickEventHandler(ListItem searchedItem);

        /// <summary>
        /// The struct doubles as its own comparer, ordering items by Code.
        /// </summary>
        public struct ListItem : IComparer<ListItem> {
            public string Code;
            public AssetForm.AssetWindowType Type;

            public int Compare(ListItem x, ListItem y) {
                return String.Compare(x.Code, y.Code, StringComparison.InvariantCulture);
            }

            public override string ToString() {
                return Code;
            }
        }
    }
}
