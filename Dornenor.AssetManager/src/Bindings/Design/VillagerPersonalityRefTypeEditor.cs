/*
 * Lists the codes of villager personality assets from the villager asset window, which is separate
 * from the animation-window personalities, as choices for an asset-code reference editor.
 * Subclasses preset the generic flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class VillagerPersonalityRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Only VillagerPersonalityAsset entries pass, so animation personality assets never
            // appear here.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerPersonalityAsset);
            // A single "Villager Personality Codes" key is always returned, possibly with an empty
            // list.
            return new Dictionary<string, List<ListItem>> {{"Villager Personality Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class VillagerPersonalityRefTypeEditor<TCollection> : VillagerPersonalityRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class VillagerPersonalityRefTypeEditor : VillagerPersonalityRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
