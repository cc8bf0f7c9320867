/*
 * Lists the codes of accessory assets held by the character asset window as one "Accessory Codes"
 * group. The three-parameter class does the work, and the two subclasses only fix its type
 * arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class CharacterAccessoryRefTypeEditor<TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            // The runtime type test keeps only AccessoryAsset entries, so other kinds of character
            // asset never appear in the list.
            var characterAssets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.CharacterAssets).Where(asset => asset is CharacterAssetControlData.AccessoryAsset);

            return new Dictionary<string, List<ListItem>>
                   {
                       { "Accessory Codes", new List<ListItem>(characterAssets.Select(asset => new ListItem(asset.Code))) }
                   };
        }
    }

    /// <summary>
    /// Collection variant: TMultiselect is BoolTypeTrue and TRetainOrder is BoolTypeFalse.
    /// </summary>
    internal class CharacterAccessoryRefTypeEditor<TCollection> : CharacterAccessoryRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse>
    {
    }

    /// <summary>
    /// Single-value variant: TCollection is string and both flags are BoolTypeFalse.
    /// </summary>
    internal class CharacterAccessoryRefTypeEditor : CharacterAccessoryRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
