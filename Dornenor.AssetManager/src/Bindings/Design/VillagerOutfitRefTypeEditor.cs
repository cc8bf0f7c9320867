/*
 * Lists the codes of villager outfit assets from the villager asset window as reference-editor
 * choices. The subclasses set TMultiselect to true or false and always set TRetainOrder to false.
 */
using System.Collections.Generic;
using System.Linq;
namespace Dornenor.AssetManager.Bindings.Design
{
    internal class VillagerOutfitRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Outfit assets alone pass the is check, and null entries are skipped.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerOutfitAsset);
            // The "Villager Outfit Codes" group exists even with no outfits. Its items keep lookup
            // order and any duplicates.
            return new Dictionary<string, List<ListItem>> {{"Villager Outfit Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class VillagerOutfitRefTypeEditor<TCollection> : VillagerOutfitRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class VillagerOutfitRefTypeEditor : VillagerOutfitRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
