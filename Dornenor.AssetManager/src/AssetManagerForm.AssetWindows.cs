namespace Dornenor.AssetManager {
	public partial class AssetManagerForm {
		/// <summary>The asset windows of the Windows menu, with their controls and data.</summary>
		static partial void RegisterAssetWindows() {
			RegisterAssetWindow(AssetForm.AssetWindowType.AnimalAssets, "Animal Assets",
				(owner, contentSystem) => new AnimalAssetsControl(owner, contentSystem),
				contentSystem => new AnimalAssetControlData(contentSystem));
			RegisterAssetWindow(AssetForm.AssetWindowType.CharacterAssets, "Character Assets",
				(owner, contentSystem) => new CharacterAssetsControl(owner, contentSystem),
				contentSystem => new CharacterAssetControlData(contentSystem));
		}
	}
}
