/*
 * Offers the codes of villager dialogue pool assets as one "Dialogue Pool Codes" group. The list
 * is read from the villager asset window on each GetAssets call, and the subclasses only set the
 * type arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class DialoguePoolRefTypeEditor<TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            // Only VillagerDialoguePoolAsset entries pass the type test, so plain dialogue assets
            // from the same window are excluded.
            var villagerAssets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).Where(asset => asset is VillagerAssetControlData.VillagerDialoguePoolAsset);

            return new Dictionary<string, List<ListItem>>
                   {
                       { "Dialogue Pool Codes", new List<ListItem>(villagerAssets.Select(asset => new ListItem(asset.Code))) }
                   };
        }
    }

    /// <summary>
    /// TMultiselect is BoolTypeTrue here, while the non-generic class below sets both flags to
    /// BoolTypeFalse.
    /// </summary>
    internal class DialoguePoolRefTypeEditor<TCollection> : DialoguePoolRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse>
    {
    }

    internal class DialoguePoolRefTypeEditor : DialoguePoolRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
