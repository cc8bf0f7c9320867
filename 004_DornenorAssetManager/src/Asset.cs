namespace Dornenor.AssetManager {
	/// <summary>
	/// One asset of an asset window: a file under the content root with its code. Declared with the
	/// main window (issue 9) with just the members its host, AssetFormControl, reads; the asset
	/// model itself is written with the asset windows (issue 10).
	/// </summary>
	public abstract class Asset {
		public string Code { get; set; }
		/// <summary>The asset's file.</summary>
		public string Source { get; set; }
		/// <summary>True while the asset differs from its file.</summary>
		public bool RequiresSaving { get; set; }
		public string StatusMessage { get; set; }
	}
}
