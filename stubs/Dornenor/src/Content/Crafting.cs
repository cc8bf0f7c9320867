// Stand-in for the crafting, treasure, dialogue and language content of the game's core library
// (Dornenor.dll), plain: recipes are listed from their .recipe files like items; recipe and
// reaction definitions, treasure pools and dialogue unlocks are empty.
using System.Collections.Generic;
using Dornenor.Items;
using Lansatia.Base;

namespace Dornenor.Crafting
{
    public sealed class RecipeDefinition
    {
        public string Code;
        public Item Result;
        public int ResultCount;
        public bool Starter;
    }

    public sealed class RecipeDatabase : ContentDatabase
    {
        public void GetRecipesByFilter(List<Item> result, HashSet<string> includeTags, HashSet<string> excludeTags, HashSet<string> categories, string search, bool includeHidden, bool buyableOnly, bool unused1, bool unused2)
        {
            SearchByFilter(result, includeTags, excludeTags, categories, search, includeHidden, buyableOnly, unused1, unused2);
        }

        public List<RecipeDefinition> GetAllRecipeDefinitions()
        {
            return new List<RecipeDefinition>();
        }
    }

    public sealed class ReactionReagent
    {
        public Blob ItemBlob;
        public int Quantity;
    }

    public sealed class ReactionResult
    {
        public Blob ItemBlob;
        public int Quantity;
        public string ReactionTreasure;
    }

    public sealed class ReactionDefinition
    {
        public List<ReactionReagent> Reagents = new List<ReactionReagent>();
        public List<ReactionResult> Results = new List<ReactionResult>();
    }

    public sealed class ReactionDatabase
    {
        private readonly Dictionary<string, ReactionDefinition> _reactions = new Dictionary<string, ReactionDefinition>();

        public Dictionary<string, ReactionDefinition> GetAllReactionDefinitions()
        {
            return _reactions;
        }
    }
}

namespace Dornenor.Treasures
{
    public sealed class TreasureDatabase
    {
        // Read by name through reflection by the content builder's catalogue job.
        private readonly Dictionary<string, TreasurePool> _treasurePools = new Dictionary<string, TreasurePool>();

        public TreasurePool GetPool(string code)
        {
            TreasurePool pool;
            if (!_treasurePools.TryGetValue(code, out pool))
                throw new KeyNotFoundException("Unknown treasure pool: " + code);
            return pool;
        }

        public sealed class TreasurePool
        {
            private readonly List<TreasureEntry> _entries = new List<TreasureEntry>();

            public List<TreasureEntry> GetEntries()
            {
                return _entries;
            }

            public sealed class TreasureEntry
            {
                private readonly double _weight;
                private readonly List<ItemStack> _stacks = new List<ItemStack>();

                public double GetWeight()
                {
                    return _weight;
                }

                public List<ItemStack> GetStacks()
                {
                    return _stacks;
                }
            }
        }
    }
}

namespace Dornenor.Logic
{
    public sealed class DialogueDatabase
    {
        /// <summary>Items that dialogues give or unlock: none in the stand-in.</summary>
        public List<Item> GetAllItemsAndUnlocks()
        {
            return new List<Item>();
        }
    }
}

namespace Dornenor.Translation
{
    /// <summary>The game's translations. The stand-in holds no language files: lookups give the default.</summary>
    public sealed class LanguageDatabase
    {
        private readonly Dictionary<string, string> _lines = new Dictionary<string, string>();

        public void Initialize(bool toolMode)
        {
            _lines.Clear();
        }

        public string GetString(string key, string _default)
        {
            string value;
            return _lines.TryGetValue(key, out value) ? value : _default;
        }
    }
}
