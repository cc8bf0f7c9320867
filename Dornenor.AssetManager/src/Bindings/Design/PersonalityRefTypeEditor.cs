/*
 * Lists the codes of personality assets, which are taken from the animation asset window rather
 * than the villager one, as reference-editor choices. Subclasses preset the multiselect and
 * retain-order flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class PersonalityRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Only PersonalityAsset instances pass the filter. Other animation assets and nulls
            // are dropped.
            IEnumerable<Asset> assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.AnimationAssets).
                Where(asset => asset is AnimationAssetControlData.PersonalityAsset);
            // An empty filter result still yields the "Personality Codes" key with an empty list.
            return new Dictionary<string, List<ListItem>> {{"Personality Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code)))}};
        }
    }
    
    internal class PersonalityRefTypeEditor<TCollection> : PersonalityRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class PersonalityRefTypeEditor : PersonalityRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
