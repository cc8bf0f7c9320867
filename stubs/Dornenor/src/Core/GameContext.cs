// Stand-in for the game context of the game's core library (Dornenor.dll): the engine's start-up
// and tear-down, reduced to what the tools call. Initialize opens the file-backed asset lookup over
// the content root and loads the content databases from it; the render, sound and world parts of
// the engine are not here.
using System;
using System.Threading;
using Dornenor.Crafting;
using Dornenor.Farming;
using Dornenor.Items;
using Dornenor.Logic;
using Dornenor.Tiles;
using Dornenor.Treasures;

namespace Dornenor.Core
{
    [Flags]
    public enum GameContextInitFlags
    {
        None = 0,
        ToolMode = 1,
        ModManager = 2,
        SilentMode = 4
    }

    public static class GameContext
    {
        public static GameContextInitFlags Flags { get; private set; }
        public static bool Initialized { get; private set; }

        public static AssetBundleManager AssetBundleManager { get; private set; }
        private static ContentLoader _contentLoader;

        /// <summary>Before loading (and after tear-down) a loader over the current content root, as loading makes.</summary>
        public static ContentLoader ContentLoader
        {
            get { return _contentLoader ?? new ContentLoader(new AssetBundleManager(Properties.ContentRoot)); }
            private set { _contentLoader = value; }
        }
        public static Worker Worker { get; private set; }

        public static ItemDatabase ItemDatabase { get; private set; }
        public static TileDatabase TileDatabase { get; private set; }
        public static PlantDatabase PlantDatabase { get; private set; }
        public static RecipeDatabase RecipeDatabase { get; private set; }
        public static EmoteDatabase EmoteDatabase { get; private set; }
        public static PetDatabase PetDatabase { get; private set; }
        public static CharacterDesignDatabase CharacterDesignDatabase { get; private set; }
        public static TreasureDatabase TreasureDatabase { get; private set; }
        public static ReactionDatabase ReactionDatabase { get; private set; }
        public static DialogueDatabase DialogueDatabase { get; private set; }

        /// <summary>
        /// Opens the content under Properties.ContentRoot and loads every database from it. A
        /// second call starts again from the files on disk. A content file that fails to load
        /// throws ContentBuildException.
        /// </summary>
        public static void Initialize(GameContextInitFlags flags)
        {
            Deinitialize();
            Flags = flags;
            AssetBundleManager = new AssetBundleManager(Properties.ContentRoot);
            ContentLoader = new ContentLoader(AssetBundleManager);
            Worker = new Worker();

            ItemDatabase = new ItemDatabase();
            ItemDatabase.Load(ContentLoader, config => new Item(config), ".item", ".baseitem");
            TileDatabase = new TileDatabase();
            TileDatabase.Load(ContentLoader, config => new TilePlacerItem(config), ".tile");
            PlantDatabase = new PlantDatabase();
            PlantDatabase.Load(ContentLoader, config => new Items.Farming.Seed.SeedTool(config, new Plant()), ".plant");
            RecipeDatabase = new RecipeDatabase();
            RecipeDatabase.Load(ContentLoader, config => new Item(config), ".recipe");
            EmoteDatabase = new EmoteDatabase();
            EmoteDatabase.Load(ContentLoader, config => new Item(config), ".emote");
            PetDatabase = new PetDatabase();
            PetDatabase.Load(ContentLoader, config => new Item(config), ".pet");
            CharacterDesignDatabase = new CharacterDesignDatabase();
            CharacterDesignDatabase.Load(ContentLoader, config => new Item(config), ".accessory");
            TreasureDatabase = new TreasureDatabase();
            ReactionDatabase = new ReactionDatabase();
            DialogueDatabase = new DialogueDatabase();
            Initialized = true;
        }

        public static void Deinitialize()
        {
            Initialized = false;
            ItemDatabase = null;
            TileDatabase = null;
            PlantDatabase = null;
            RecipeDatabase = null;
            EmoteDatabase = null;
            PetDatabase = null;
            CharacterDesignDatabase = null;
            TreasureDatabase = null;
            ReactionDatabase = null;
            DialogueDatabase = null;
            Worker = null;
            ContentLoader = null;
            AssetBundleManager = null;
        }
    }

    /// <summary>The server side of the engine: its databases are the ones GameContext loads.</summary>
    public static class ServerContext
    {
        public static bool DatabasesInitialized { get; private set; }

        public static void InitializeDatabases()
        {
            DatabasesInitialized = true;
        }

        public static void DeinitializeDatabases()
        {
            DatabasesInitialized = false;
        }

        public static void Deinitialize()
        {
            DeinitializeDatabases();
        }
    }

    /// <summary>The client side of the engine (renderer, sound, input): nothing to tear down here.</summary>
    public static class ClientContext
    {
        public static void Deinitialize(bool force)
        {
        }
    }

    public static class Constants
    {
        public static int WorkerThreads = 2;

        // Price derivation factors of the content builder's price export. Stand-in values: the
        // game's tuning is not part of this project.
        public const double TreeBushFactor = 1.0;
        public const double GrowTimeValueMult = 0.1;
        public const double GrowTimeValueMultRegrow = 0.1;
        public const double GrowTimeValueMultRegrowDropPerSeason = 0.01;
        public const double PriceIncreasePerStage = 1.25;
        public const double RecipePriceMultiplier = 0.5;
    }

    /// <summary>Remembers which thread is the render thread; the engine checks GPU calls against it.</summary>
    public static class MustBeOnRenderThread
    {
        public static Thread RenderThread { get; private set; }

        public static void MarkRenderThread()
        {
            RenderThread = Thread.CurrentThread;
        }
    }
}
