/*
 * Supplies the choices for a property editor picking structure template codes: structure window
 * assets are filtered to template assets and their codes listed under one group heading.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design {
	internal class StructureTemplateRefTypeEditor<TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder> where TMultiselect : BoolType where TRetainOrder : BoolType {
		protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context) {
			// Only StructureTemplateAsset instances pass the filter, so other structure assets
			// never appear in the list.
			var assets = AssetManagerForm.GetAssetsForWindowType(AssetForm.AssetWindowType.StructureAssets).Where(asset => asset is StructureAssetControlData.StructureTemplateAsset);
			return new Dictionary<string,List<ListItem>> {
				{"Structure Template Codes", new List<ListItem>(assets.Select(asset => new ListItem(asset.Code, null)))}
			};
		}
	}
	/// <summary>
	/// Passes BoolTypeTrue for TMultiselect and BoolTypeFalse for TRetainOrder.
	/// </summary>
	internal class StructureTemplateRefTypeEditor<TCollection> : StructureTemplateRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
}
