using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Dornenor.AssetManager.Bindings.Design {
	/// <summary>
	/// A property grid drop-down of the codes GetAssets gives. A single code (TCollection string)
	/// is picked from a list; with TMultiselect a checked list gives a collection of the type
	/// TCollection (an array, a list or another collection of strings): in the list's order, or
	/// with TRetainOrder in the order the codes were chosen. Codes of the value the list does not
	/// offer are kept.
	/// </summary>
	public abstract class AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder> : UITypeEditor
		where TMultiselect : BoolType
		where TRetainOrder : BoolType {
		/// <summary>The codes offered, by heading.</summary>
		protected abstract Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context);

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			var service = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			if (service == null)
				return value;
			var items = GetAssets(context).SelectMany(group => group.Value).ToList();
			return BoolType.ValueOf(typeof(TMultiselect)) ? PickMany(service, items, value) : PickOne(service, items, value);
		}

		private static object PickOne(IWindowsFormsEditorService service, List<ListItem> items, object value) {
			using (var list = new ListBox { BorderStyle = BorderStyle.None, Height = Math.Min(items.Count + 1, 16) * 15 }) {
				list.Items.AddRange(items.ToArray<object>());
				list.SelectedIndex = items.FindIndex(item => item.Code == value as string);
				var picked = false;
				list.Click += (sender, e) => {
					picked = true;
					service.CloseDropDown();
				};
				list.KeyDown += (sender, e) => {
					if (e.KeyCode != Keys.Enter)
						return;
					picked = true;
					service.CloseDropDown();
				};
				service.DropDownControl(list);
				var item = list.SelectedItem as ListItem;
				return picked && item != null ? item.Code : value;
			}
		}

		private static object PickMany(IWindowsFormsEditorService service, List<ListItem> items, object value) {
			var chosen = value is IEnumerable<string> ? ((IEnumerable<string>)value).ToList() : new List<string>();
			using (var list = new CheckedListBox { BorderStyle = BorderStyle.None, CheckOnClick = true, Height = Math.Min(items.Count + 1, 16) * 15 }) {
				foreach (var item in items)
					list.Items.Add(item, chosen.Contains(item.Code));
				list.ItemCheck += (sender, e) => {
					var code = ((ListItem)list.Items[e.Index]).Code;
					chosen.Remove(code);
					if (e.NewValue == CheckState.Checked)
						chosen.Add(code);
				};
				service.DropDownControl(list);
			}
			if (!BoolType.ValueOf(typeof(TRetainOrder)))
				chosen = items.Select(item => item.Code).Where(chosen.Contains).Concat(chosen.Where(code => items.All(item => item.Code != code))).ToList();
			return ToCollection(chosen);
		}

		private static object ToCollection(List<string> codes) {
			var type = typeof(TCollection);
			if (type.IsArray)
				return codes.ToArray();
			if (type.IsAssignableFrom(typeof(List<string>)))
				return codes;
			var collection = (ICollection<string>)Activator.CreateInstance(type);
			foreach (var code in codes)
				collection.Add(code);
			return collection;
		}
	}
}
