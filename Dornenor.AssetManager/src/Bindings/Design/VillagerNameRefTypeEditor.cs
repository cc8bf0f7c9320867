/*
 * Lists villager names for a reference editor, reading each Name from the definition binding of
 * every villager definition asset. Unlike the code editors, the item text here is a name, not a
 * code. Subclasses preset the generic flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class VillagerNameRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // This is the same filter the villager code editor uses, so both list the same assets
            // in the same order.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).
                Where(asset => asset is VillagerAssetControlData.VillagerDefinitionAsset);
            // The cast throws if a definition is not a VillagerDefinitionBinding. Two villagers
            // sharing a name produce two identical items.
            return new Dictionary<string, List<ListItem>> {{"Villager Names", new List<ListItem>(assets.Select(asset => new ListItem(((VillagerDefinitionBinding)asset.GetDefinition()).Name)))}};
        }
    }
    
    internal class VillagerNameRefTypeEditor<TCollection> : VillagerNameRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class VillagerNameRefTypeEditor : VillagerNameRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
