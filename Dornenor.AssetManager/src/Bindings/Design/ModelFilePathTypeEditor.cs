/*
 * Restricts a file-path editor to model files with the qb and layered extensions, and builds its
 * dialog filter from that list.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Dornenor.AssetManager.Bindings.Design
{
    internal class ModelFilePathTypeEditor : FilePathTypeEditor
    {
        protected override void FillExtensions(ITypeDescriptorContext context)
        {
            // Filling only an empty list stops repeated calls from adding the two extensions
            // again.
            if (Extensions.Count > 0)
                return;
            Extensions.AddRange(new[] {"qb", "layered"});
        }

        protected override string CreateFilter()
        {
            return Dornenor.ToolUtilities.Forms.DialogMethods.CreateFilter("Model", Extensions);
        }
    }
}
