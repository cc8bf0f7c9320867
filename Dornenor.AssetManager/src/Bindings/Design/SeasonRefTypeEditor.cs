/*
 * Offers the fixed set of Season enum member names as reference-editor choices, instead of looking
 * up assets. The subclasses preset the generic flags the same way the other reference editors here
 * do.
 */
using System.Collections.Generic;
using System.Linq;
using Dornenor.Logic;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class SeasonRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Enum.GetValues returns the members sorted by their underlying values, and that order
            // carries into the list.
            IEnumerable<Season> assets = (Season[])System.Enum.GetValues(typeof(Season));
            // Season.None is left out, and ToString yields each member's name, for example a
            // member Winter becomes the item "Winter".
            return new Dictionary<string, List<ListItem>> {{"Seasons", new List<ListItem>(assets.Where(season => season != Season.None).Select(season => new ListItem(season.ToString())))}};
        }
    }
    
    internal class SeasonRefTypeEditor<TCollection> : SeasonRefTypeEditor<TCollection, BoolTypeTrue, BoolTypeFalse> { }
    
    internal class SeasonRefTypeEditor : SeasonRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse> { }
    
}
