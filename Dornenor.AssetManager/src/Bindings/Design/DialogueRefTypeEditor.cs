/*
 * Offers the codes of villager dialogue assets as one "Dialogue Codes" group, taken from the
 * villager asset window each time GetAssets runs. The subclasses only fix the type arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class DialogueRefTypeEditor<TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            // The type test keeps VillagerDialogueAsset entries only, so dialogue pools from the
            // same window are left out.
            var villagerAssets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.VillagerAssets).Where(asset => asset is VillagerAssetControlData.VillagerDialogueAsset);

            return new Dictionary<string, List<ListItem>>
                   {
                       { "Dialogue Codes", new List<ListItem>(villagerAssets.Select(asset => new ListItem(asset.Code))) }
                   };
        }
    }

    /// <summary>
    /// TCollection stays open, TMultiselect is BoolTypeTrue and TRetainOrder is BoolTypeFalse.
    /// </summary>
    internal class DialogueRefTypeEditor<TCollection> : DialogueRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse>
    {
    }

    internal class DialogueRefTypeEditor : DialogueRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
