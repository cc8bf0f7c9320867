/*
 * Lists villager codes for a reference editor. Each code is read from the villager definition
 * binding of every definition asset, not from the asset's own Code property. Subclasses preset the
 * generic multiselect and retain-order flags.
 */
using System.Collections.Generic;
using System.Linq;
using Dornenor.AssetManager.Bindings;
using Dornenor.AssetManager.Bindings.Design;

namespace Dornenor.AssetManager.Bindings.Design
{

    internal class VillagerCodeRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Only VillagerDefinitionAsset entries pass, so design, job, outfit and personality
            // assets are excluded.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerDefinitionAsset);
            // The cast throws InvalidCastException if GetDefinition returns something other than a
            // VillagerDefinitionBinding. That Code, not asset.Code, becomes the item text.
            return new Dictionary<string, List<ListItem>> {{"Villager Codes", new List<ListItem>(assets.Select(asset => new ListItem(((VillagerDefinitionBinding)asset.GetDefinition()).Code)))}};
        }
    }
    
    internal class VillagerCodeRefTypeEditor<TCollection> : VillagerCodeRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }

    internal class VillagerCodeRefTypeEditor : VillagerCodeRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }

}
