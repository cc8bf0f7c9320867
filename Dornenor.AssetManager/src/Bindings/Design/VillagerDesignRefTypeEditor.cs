/*
 * Lists the codes of villager design assets from the villager asset window as reference-editor
 * choices. The generic subclasses fix TMultiselect and TRetainOrder, and the plain one also uses
 * string for TCollection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class VillagerDesignRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // This filter keeps villager design assets only, and null entries fail the is check.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerDesignAsset);
            // The single "Villager Design Codes" group is returned even when empty. Codes keep
            // lookup order and are not de-duplicated.
            return new Dictionary<string, List<ListItem>> {{"Villager Design Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class VillagerDesignRefTypeEditor<TCollection> : VillagerDesignRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class VillagerDesignRefTypeEditor : VillagerDesignRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
