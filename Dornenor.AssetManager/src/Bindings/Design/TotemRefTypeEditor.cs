/*
 * Lists the codes of totem assets from the structure asset window as the choices for an asset-code
 * reference editor. The subclasses set TMultiselect to BoolTypeTrue or BoolTypeFalse and
 * TRetainOrder to BoolTypeFalse.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class TotemRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Other structure assets and null entries fail the is test and do not appear.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.StructureAssets).
                Where(asset => asset is StructureAssetControlData.TotemAsset);
            // The "Totem Codes" key is always present. Its items keep lookup order and any
            // duplicate codes.
            return new Dictionary<string, List<ListItem>> {{"Totem Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class TotemRefTypeEditor<TCollection> : TotemRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class TotemRefTypeEditor : TotemRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
