using System;
using System.Collections.Generic;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The assets of one asset window and what can be done with them. Declared with the main window
	/// (issue 9) with the members its host, AssetFormControl, calls: the assets, their type name and
	/// reload are for each window's data to give; creating, cloning and saving assets are written
	/// with the asset windows (issue 10) and throw until then.
	/// </summary>
	public abstract class AssetControlData {
		private const string WrittenWithIssue10 = "Written with the asset windows (issue 10).";

		protected AssetControlData(ContentSystem content) {
			Content = content;
			Assets = new Dictionary<string, Asset>();
		}

		public AssetFormControl OwnerControl { get; set; }
		/// <summary>The assets by code; never null.</summary>
		public Dictionary<string, Asset> Assets { get; private set; }
		public ContentSystem Content { get; private set; }

		/// <summary>The name of one asset in messages, e.g. "Animal".</summary>
		public abstract string GetAssetTypeName();

		/// <summary>Reads the assets from the content root again; false when that failed.</summary>
		public abstract bool ReloadAssets();

		public bool CreateNewAsset<TDialog>(out Asset asset) where TDialog : CreateAssetDialog {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool CreateAssetsFromExisting(out List<Asset> assets) {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool CreateAssetFromTemplate<TDialog>(out Asset asset) where TDialog : CreateAssetDialog {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool BatchCreateNewAssets<TDialog>(Asset referenceAsset, bool clone, out IEnumerable<Asset> assets) where TDialog : CreateAssetDialog {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool CloneAsset<TDialog>(Asset asset, out Asset newAsset) where TDialog : CreateAssetDialog {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool SaveAsset(Asset asset) {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public bool SaveAssetAs(Asset asset) {
			throw new NotImplementedException(WrittenWithIssue10);
		}

		public void CreateAssetTemplate(Asset asset) {
			throw new NotImplementedException(WrittenWithIssue10);
		}
	}
}
