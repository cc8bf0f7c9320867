/*
 * Offers a picker group of achievement codes found by scanning the content root on disk, so each
 * GetAssets call reads every matching file again; the non-generic class pins the type arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Lansatia.Base;
using Newtonsoft.Json.Linq;

namespace Dornenor.AssetManager.Bindings.Design
{
    /// <summary>
    /// Lists achievement codes. Achievements have no asset window: the codes are read from the
    /// .achievement files under the content root; a file that cannot be read is left out.
    /// </summary>
    internal class AchievementRefTypeEditor<TCollection, TMultiselect, TRetainOrder>
        : AssetCodeReferenceTypeEditor<TCollection, TMultiselect, TRetainOrder>
        where TMultiselect : BoolType
        where TRetainOrder : BoolType
    {
        protected override Dictionary<string, List<ListItem>> GetAssets(ITypeDescriptorContext context)
        {
            var root = Preferences.ContentPathRoot;
            // A null, empty or missing root gives no files, and the result is then one group with
            // an empty list.
            var files = String.IsNullOrEmpty(root) || !PathFacade.DirectoryExists(root) ? new string[0] : PathFacade.DirectoryGetFiles(root, "*.achievement", SearchOption.AllDirectories);
            var codes = new List<ListItem>();
            // Ordinal order on the full path keeps the list stable however the file system
            // enumerates, e.g. "Z.achievement" before "a.achievement".
            foreach (var file in files.OrderBy(file => file, StringComparer.Ordinal))
            {
                try
                {
                    // A missing "code" key or a JSON null gives null and is skipped; an object or
                    // array value makes the cast throw and the catch drops it. Duplicate codes are
                    // kept.
                    var code = (string)JObject.Parse(File.ReadAllText(file))["code"];
                    if (code != null)
                        codes.Add(new ListItem(code));
                }
                catch (Exception)
                {
                }
            }
            return new Dictionary<string, List<ListItem>> {{"Achievement Codes", codes}};
        }
    }

    internal class AchievementRefTypeEditor : AchievementRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
