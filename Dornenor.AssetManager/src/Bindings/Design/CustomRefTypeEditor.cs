/*
 * Builds a picker group from a pluggable handler type: the handler supplies the group heading and
 * the references, and GetAssets turns each reference into a ListItem. The two shorter generic
 * classes fix the collection and flag arguments so that only the handler type is left to choose.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class CustomRefTypeEditor<TRefHandler, TCollection, TMultiselect, TRetainOrder> : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TRefHandler : ICustomRefHandler, new()
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        /// <summary>
        /// Static in a generic class, so each closed combination of type arguments holds its own
        /// instance; e.g. the string and collection variants of one handler each create one.
        /// </summary>
        private static TRefHandler _handler;

        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            // Created on the first GetAssets call and reused by every later call for the same
            // closed type.
            if (_handler == null)
            {
                _handler = new TRefHandler();
            }

            return new Dictionary<string, List<ListItem>>
                   {
                       {
                           _handler.GetDescription(), new List<ListItem>(
                               _handler.GetReferences(context)
                                       .Select(reference => new ListItem(
                                                             reference.Ref.ToString(),
                                                             reference.DisplayName != null
                                                                 ? reference.DisplayName.ToString(CultureInfo.InvariantCulture)
                                                                 : null)))
                       }
                   };
        }
    }

    internal class CustomRefTypeEditor<TRefHandler, TCollection> : CustomRefTypeEditor<TRefHandler, TCollection, BoolTypeTrue, BoolTypeFalse>
        where TRefHandler : ICustomRefHandler, new()
    {
    }

    internal class CustomRefTypeEditor<TRefHandler> : CustomRefTypeEditor<TRefHandler, string, BoolTypeFalse, BoolTypeFalse>
        where TRefHandler : ICustomRefHandler, new()
    {
    }
}
