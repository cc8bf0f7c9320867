/*
 * Lists the codes of villager job assets from the villager asset window as the choices for an
 * asset-code reference editor. Subclasses preset the two boolean generic flags for single and
 * collection use.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class VillagerJobRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Only VillagerJobAsset instances remain. Other villager asset kinds and nulls are
            // filtered out.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerJobAsset);
            // One "Villager Job Codes" key is always returned, and its list may be empty.
            return new Dictionary<string, List<ListItem>> {{"Villager Job Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class VillagerJobRefTypeEditor<TCollection> : VillagerJobRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class VillagerJobRefTypeEditor : VillagerJobRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
