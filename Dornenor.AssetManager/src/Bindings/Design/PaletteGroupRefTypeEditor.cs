/*
 * Lists the codes of palette-group assets from the palette asset window as the choices for an
 * asset-code reference editor. The subclasses pin TMultiselect and TRetainOrder, and the
 * non-generic one also fixes TCollection to string.
 */
using System.Collections.Generic;
using System.Linq;
using Dornenor.AssetManager.Bindings;
using Dornenor.AssetManager.Bindings.Design;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class PaletteGroupRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Other palette asset kinds and null entries fail the is check and are left out.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.PaletteAssets).
                Where(asset => asset is PaletteAssetControlData.PaletteGroupAsset);
            // There is always a single "Palette Group Codes" group, and it may be empty. Codes are
            // listed in lookup order without removing duplicates.
            return new Dictionary<string, List<ListItem>> {{"Palette Group Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class PaletteGroupRefTypeEditor<TCollection> : PaletteGroupRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class PaletteGroupRefTypeEditor : PaletteGroupRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
