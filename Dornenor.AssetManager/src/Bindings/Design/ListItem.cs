namespace Dornenor.AssetManager.Bindings.Design {
	/// <summary>One code a picker offers, shown by its display name when it has one.</summary>
	public class ListItem {
		public ListItem(string code, string displayName = null) {
			Code = code;
			DisplayName = displayName;
		}

		public string Code { get; private set; }
		public string DisplayName { get; private set; }

		public override string ToString() {
			return DisplayName ?? Code;
		}
	}
}
