// Stand-in for the tile and farming content of the game's core library (Dornenor.dll), plain:
// tiles and plants are listed from their content files like items; a tile's representative tile
// is read from "representativeTile"; drops on break and plant growth are not modelled.
using System.Collections.Generic;
using Dornenor.Items;
using Dornenor.Items.ItemComponents;
using Lansatia.Base;

namespace Dornenor.Tiles
{
    public sealed class TileConfiguration : BaseItemConfiguration
    {
        public string RepresentativeTile;

        public TileConfiguration(string assetName, Blob blob) : base(assetName, blob)
        {
            RepresentativeTile = blob.GetString("representativeTile", null);
        }
    }

    /// <summary>The item that places a tile.</summary>
    public sealed class TilePlacerItem : Item
    {
        public TilePlacerItem(BaseItemConfiguration configuration) : base(configuration)
        {
        }

        public TileConfiguration TileConfig => Configuration as TileConfiguration;
    }

    /// <summary>What a tile drops when broken. The stand-in's tiles attach none.</summary>
    public sealed class SpawnOnBreakComponent : ItemComponent
    {
        public List<Item> GetAllDrops(bool includeRare)
        {
            return new List<Item>();
        }
    }

    public sealed class TileDatabase : ContentDatabase
    {
        protected override BaseItemConfiguration CreateConfiguration(string asset, Blob blob)
        {
            return new TileConfiguration(asset, blob);
        }
    }
}

namespace Dornenor.Farming
{
    public sealed class PlantStage
    {
        public string PickedTreasure;
    }

    /// <summary>A plant's growth. The stand-in reads no stages, so FullyGrownStage stays null.</summary>
    public sealed class Plant
    {
        public PlantStage FullyGrownStage;
        public double GrowthTime;
        public double RegrowTime;
        public List<string> GrowsInSeasonCodes = new List<string>();
    }

    public sealed class PlantDatabase : ContentDatabase
    {
        public static HashSet<string> CreateFilters()
        {
            return new HashSet<string>();
        }

        public void GetSeedsByFilter(List<Item> result, HashSet<string> includeFilters, HashSet<string> excludeFilters, string search, bool includeHidden, bool buyableOnly, bool unused1, bool unused2)
        {
            SearchByFilter(result, includeFilters, excludeFilters, null, search, includeHidden, buyableOnly, unused1, unused2);
        }
    }
}

namespace Dornenor.Items.Farming.Seed
{
    using Dornenor.Farming;

    /// <summary>The seed item of a plant.</summary>
    public sealed class SeedTool : Item
    {
        public SeedTool(BaseItemConfiguration configuration, Plant plant) : base(configuration)
        {
            Plant = plant;
        }

        public Plant Plant { get; }
    }
}
