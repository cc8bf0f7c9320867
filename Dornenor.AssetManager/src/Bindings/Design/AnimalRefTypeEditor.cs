/*
 * Lists the codes of farm-animal and pet assets from the animal asset window as the choices for an
 * asset-code reference editor. The two subclasses below fix the generic flags for the common
 * single-value and collection cases.
 */
using System.Collections.Generic;
using System.Linq;
using Dornenor.AssetManager.Bindings;
using Dornenor.AssetManager.Bindings.Design;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class AnimalRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // The is checks keep only the two animal kinds and also skip null entries. The order
            // is whatever the window lookup returns.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.AnimalAssets).
                Where(asset => asset is AnimalAssetControlData.FarmAnimalAsset || asset is AnimalAssetControlData.PetAsset);
            // The result always holds this one group key, even when nothing matches. Duplicate
            // codes stay as separate items.
            return new Dictionary<string, List<ListItem>> {{"Animal Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class AnimalRefTypeEditor<TCollection> : AnimalRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class AnimalRefTypeEditor : AnimalRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
