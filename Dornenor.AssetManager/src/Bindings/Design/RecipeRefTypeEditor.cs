/*
 * Offers the codes of recipe assets from the crafting asset window as one "Recipe Codes" group,
 * rebuilt on each GetAssets call. The subclasses only set the type arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class RecipeRefTypeEditor<TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            // Only RecipeAsset entries pass, so other crafting asset kinds never reach the list;
            // the order is the window's order.
            var craftingAssets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.CraftingAssets).Where(asset => asset is CraftingAssetControlData.RecipeAsset);

            return new Dictionary<string, List<ListItem>>
                   {
                       { "Recipe Codes", new List<ListItem>(craftingAssets.Select(asset => new ListItem(asset.Code))) }
                   };
        }
    }

    internal class RecipeRefTypeEditor<TCollection> : RecipeRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse>
    {
    }

    /// <summary>
    /// TCollection is string, and TMultiselect and TRetainOrder are both BoolTypeFalse.
    /// </summary>
    internal class RecipeRefTypeEditor : RecipeRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
