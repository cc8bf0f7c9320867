/*
 * Lists the codes of weather assets from the climate asset window as the choices for an asset-code
 * reference editor. The subclasses pin TMultiselect and TRetainOrder, and the non-generic form
 * edits a single string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class WeatherRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Other climate asset kinds and nulls fail the is check and are excluded.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.ClimateAssets).
                Where(asset => asset is ClimateAssetControlData.WeatherAsset);
            // The "Weather Codes" key is always present. Codes follow lookup order and duplicates
            // are not removed.
            return new Dictionary<string, List<ListItem>> {{"Weather Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class WeatherRefTypeEditor<TCollection> : WeatherRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class WeatherRefTypeEditor : WeatherRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
