// Stand-in for the item model of the game's core library (Dornenor.dll), plain: an item is its
// content file's "code", its "searchable" flag and its components, of which only the "pricing"
// block (PricingComponent) is read from the file.
using System;
using System.Collections.Generic;
using System.Linq;
using Dornenor.Items.ItemComponents;
using Dornenor.Items.Pricing;
using Dornenor.Translation;
using Lansatia.Base;

namespace Dornenor.Items
{
    public class BaseItemConfiguration
    {
        public string Code;
        public bool Searchable;
        /// <summary>The asset the configuration was read from.</summary>
        public string AssetName;
        public ComponentList Components = new ComponentList();

        public BaseItemConfiguration()
        {
        }

        public BaseItemConfiguration(string assetName, Blob blob)
        {
            AssetName = assetName;
            Code = blob.GetString("code");
            Searchable = blob.GetBool("searchable", true);
            Blob pricing;
            if (blob.TryGetBlob("pricing", out pricing))
                Components.Add(new PricingComponent(pricing));
        }
    }

    public class Item
    {
        /// <summary>The item that stands for "nothing": no configuration, empty code.</summary>
        public static readonly Item NullItem = new Item(null);

        public Item(BaseItemConfiguration configuration)
        {
            Configuration = configuration;
        }

        public BaseItemConfiguration Configuration { get; }

        public string GetItemCode()
        {
            return Configuration == null ? "" : Configuration.Code;
        }

        public ComponentList GetComponents()
        {
            return Configuration == null ? ComponentList.Empty : Configuration.Components;
        }

        /// <summary>The item's name in the language, its code where the language has none.</summary>
        public string GetItemTranslation(LanguageDatabase database)
        {
            return database.GetString(GetItemCode() + ".name", GetItemCode());
        }

        public string GetItemDescription(LanguageDatabase database)
        {
            return database.GetString(GetItemCode() + ".description", "");
        }
    }

    public sealed class ItemStack
    {
        public Item Item;
        public int Count;
    }

    /// <summary>
    /// What the content databases share: the items of every content file with their extensions,
    /// in asset-name order, and the search the tools call.
    /// </summary>
    public abstract class ContentDatabase
    {
        protected readonly List<Item> ItemList = new List<Item>();

        /// <summary>
        /// Reads each file as JSON. A file that fails to load throws ContentBuildException, naming
        /// the mod when the file lies under mods/&lt;name&gt;/.
        /// </summary>
        public void Load(Core.ContentLoader loader, Func<BaseItemConfiguration, Item> create, params string[] extensions)
        {
            foreach (var extension in extensions)
            {
                foreach (var asset in loader.Assets.FindByExtension(extension))
                {
                    BaseItemConfiguration configuration;
                    try
                    {
                        var blob = BlobAllocator.Blob(true);
                        using (var stream = loader.ReadStream(asset))
                        {
                            blob.LoadJsonStream(stream);
                        }
                        configuration = CreateConfiguration(asset, blob);
                    }
                    catch (Exception e)
                    {
                        throw Modding.ContentBuildException.ForAsset(asset, e);
                    }
                    ItemList.Add(create(configuration));
                }
            }
        }

        protected virtual BaseItemConfiguration CreateConfiguration(string asset, Blob blob)
        {
            return new BaseItemConfiguration(asset, blob);
        }

        /// <summary>
        /// Adds the items to the list. Hidden (not searchable) items only with includeHidden, and
        /// with buyableOnly only those whose pricing says buyable. The tag sets and the search text
        /// are not applied by this stand-in (the tools pass none).
        /// </summary>
        public void SearchByFilter(List<Item> result, HashSet<string> includeTags, HashSet<string> excludeTags, HashSet<string> categories, string search, bool includeHidden, bool buyableOnly, bool unused1, bool unused2)
        {
            foreach (var item in ItemList)
            {
                if (!includeHidden && !item.Configuration.Searchable)
                    continue;
                if (buyableOnly)
                {
                    var pricing = item.GetComponents().GetOrDefault<PricingComponent>();
                    if (pricing == null || !pricing.Buyable)
                        continue;
                }
                result.Add(item);
            }
        }

        public IEnumerable<Item> All => ItemList;
    }

    public sealed class ItemDatabase : ContentDatabase
    {
        /// <summary>The item named by the blob's "code", or the fallback when there is none.</summary>
        public Item SpawnItem(Blob itemBlob, Item fallback)
        {
            var code = itemBlob == null ? null : itemBlob.GetString("code", null);
            return ItemList.FirstOrDefault(x => x.GetItemCode() == code) ?? fallback;
        }
    }

    public sealed class PetDatabase : ContentDatabase
    {
    }

    public sealed class EmoteDatabase : ContentDatabase
    {
        public void GetEmotesByFilter(List<Item> result, HashSet<string> includeTags, HashSet<string> excludeTags, HashSet<string> categories, string search, bool includeHidden, bool buyableOnly, bool unused)
        {
            SearchByFilter(result, includeTags, excludeTags, categories, search, includeHidden, buyableOnly, unused, false);
        }
    }

    /// <summary>The character designer's accessories (clothing).</summary>
    public sealed class CharacterDesignDatabase : ContentDatabase
    {
        public void GetClothingByFilter(List<Item> result, HashSet<string> includeTags, HashSet<string> excludeTags, HashSet<string> categories, string search, bool includeHidden, bool buyableOnly, bool unused1, bool unused2)
        {
            SearchByFilter(result, includeTags, excludeTags, categories, search, includeHidden, buyableOnly, unused1, unused2);
        }

        /// <summary>Every accessory, for the price list.</summary>
        public List<Item> GetClothingPrices()
        {
            return ItemList.ToList();
        }
    }
}
