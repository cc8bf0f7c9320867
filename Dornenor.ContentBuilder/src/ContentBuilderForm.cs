/*
 * A Windows Forms tool for maintaining game content files, where each button runs one batch job
 * over the content root. There are two styles of job. The voxel, sound and cache jobs run straight
 * on the UI thread. Revalidation, price export, price import, dialogue tagging and the catalogue
 * scan run on a pool thread via delegate BeginInvoke: they disable the shared buttons, catch any
 * exception, and pass it back with Invoke to a Complete or Cleanup method that reports it and
 * re-enables the buttons. The enabled state of button1 doubles as the busy flag that stops the
 * form closing mid-job.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LZ4Net;
using Lansatia.Base;
using Dornenor;
using Dornenor.Allocator;
using Dornenor.Commands;
using Dornenor.ContentBuilder.Helpers;
using Dornenor.Core;
using Dornenor.Crafting;
using Dornenor.Farming;
using Dornenor.Items;
using Dornenor.Items.Farming.Seed;
using Dornenor.Items.Pricing;
using Dornenor.Items.ItemComponents;
using Dornenor.Logic;
using Dornenor.ToolUtilities;
using Dornenor.Tools;
using Dornenor.Tiles;
using Dornenor.Translation;
using Dornenor.Treasures;
using Dornenor.Voxel;

namespace Dornenor.ContentBuilder
{
    public partial class ContentBuilderForm : Form
    {
        /// <summary>
        /// Callback shapes for background work. BeginInvoke runs the target on a thread-pool
        /// thread, and Invoke marshals it back to the UI thread. The Exception slot carries a job's
        /// failure to its completion method; callers pass null when they start a job.
        /// </summary>
        private delegate void ActionDelegate(Exception error);
        private delegate void PriceImportDelegate(Exception error, string file);
        private delegate void TagDialogueFileDelegate(Exception error, string file);

        /// <summary>
        /// Copied from Dornenor.Properties.ContentRoot once at construction. Config paths are built
        /// by plain string concatenation onto this, so it must end with a path separator.
        /// </summary>
        private readonly string _contentRoot;

        public ContentBuilderForm()
        {
            InitializeComponent();
            _contentRoot = Dornenor.Properties.ContentRoot;

            // Blocks style is the idle look; jobs switch to Marquee while they run and their
            // completion methods switch back.
            progressBar1.Style = ProgressBarStyle.Blocks;
            button1.Enabled = true;
        }

        /// <summary>
        /// Starts full revalidation off the UI thread. Disabling button1 both blocks a second click
        /// and marks the form as busy for ContentBuilderForm_FormClosing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            progressBar1.Style = ProgressBarStyle.Marquee;
            Taskbar.SetState(this, Taskbar.ProgressState.Indeterminate);
            button1.Enabled = false;
            var action = new ActionDelegate(Revalidate);
            action.BeginInvoke(null, null, null);
        }

        /// <summary>
        /// Runs on a pool thread. Any exception from DoAllSilent is caught and handed to Cleanup,
        /// never left to escape the thread, so button1 is always re-enabled.
        /// </summary>
        public void Revalidate(Exception dummy)
        {
            Exception error = null;
            try
            {
                DoAllSilent(false);
            }
            catch (Exception thrown)
            {
                error = thrown;
            }
            var closing = new ActionDelegate(Cleanup);
            // Invoke blocks this worker until Cleanup has finished on the UI thread. The controls
            // may only be touched there.
            Invoke(closing, error);
        }

        /// <summary>
        /// UI-thread end of revalidation: logs and shows any error in a modal ExceptionForm, then
        /// resets the progress bar, the taskbar state and button1.
        /// </summary>
        private void Cleanup(Exception e)
        {
            if (e != null)
            {
                Logger.LogException(e);
                new ExceptionForm(e).ShowDialog();
            }
            progressBar1.Style = ProgressBarStyle.Blocks;
            Taskbar.SetState(this, Taskbar.ProgressState.NoProgress);
            button1.Enabled = true;
        }

        /// <summary>
        /// Tears down and rebuilds the game and server contexts twice in silent tool mode (or
        /// mod-manager mode when modmanager is true). It then checks item codes, optionally
        /// generates translations, and prunes stale caches. Any failure propagates to the caller as
        /// an exception.
        /// </summary>
        public static void DoAllSilent(bool modmanager)
        {
            // Marks the calling thread as the render thread. When run from Revalidate this is the
            // pool thread, not the UI thread.
            MustBeOnRenderThread.MarkRenderThread();
            // The flags are combined with |=, so SilentMode is added to whichever base mode is
            // picked.
            var serverMode = modmanager? GameContextInitFlags.ModManager : GameContextInitFlags.ToolMode;
            serverMode |= GameContextInitFlags.SilentMode;

            Console.WriteLine("Start Revalidation");
            Console.WriteLine("Content Building can take up to a couple minutes. If rebuilding a lot of tiles, it can take longer.");
            Console.WriteLine("Precleanup");

            if (PathFacade.FileExists("ModException.txt"))
            {
                AtomicFile.Delete("ModException.txt");
            }

            // Server databases are shut down before GameContext, and each Initialize below starts
            // GameContext before the server databases. Both passes keep this nesting.
            ServerContext.DeinitializeDatabases();
            GameContext.Deinitialize();

            // Runs before the first Initialize, so the listed file is gone before any content is
            // loaded.
            RemoveBadFiles(Dornenor.Properties.ContentRoot);
            
            Console.WriteLine("Validation pass 1");
            // First pass: a full load that is then torn down, so pass 2 starts from a fresh
            // initialization.
            GameContext.Initialize(serverMode);
            ServerContext.InitializeDatabases();

            Console.WriteLine("Validation pass 1 cleanup");
            ServerContext.DeinitializeDatabases();
            GameContext.Deinitialize();

            Console.WriteLine("Validation pass 2");
            GameContext.Initialize(serverMode);
            ServerContext.InitializeDatabases();

            // Runs while pass 2 is still initialized. The databases must be loaded for the item
            // searches it performs.
            ValidateNoDuplicateBuyableItems();

            // Translation generation runs only under a debugger, so a plain run never touches the
            // language data.
            if (Debugger.IsAttached)
            {
                Console.WriteLine("Generating missing translation lines");
                GenerateAllItemTranslations();
            }

            Console.WriteLine("Removing old cache files");
            // Needs the asset bundle manager from pass 2, which is left initialized when this
            // method returns.
            RemoveOldCacheFiles();            

            Console.WriteLine("Validation pass 2 completed");
            
            Console.WriteLine("Completed Revalidation");
        }

        public static void JustInit()
        {
            GameContext.Initialize(GameContextInitFlags.ModManager);
        }


        /// <summary>
        /// Collects items from the item, tile, plant, emote, recipe and pet databases into one
        /// list. It throws on the first item code seen twice. The dictionary is used only as a set
        /// of codes. Example: if a tile and a pet both report code "x", the second one reached
        /// throws "Two items exist with the code: x".
        /// </summary>
        public static void ValidateNoDuplicateBuyableItems()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            List<Item> itemSource = new List<Item>();

            // The empty filter sets and boolean arguments are passed the same way to every
            // database here. Only the emote call takes one flag fewer.
            GameContext.ItemDatabase.SearchByFilter(itemSource, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, false, true, false, false);
            GameContext.TileDatabase.SearchByFilter(itemSource, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, false, true, false, false);
            GameContext.PlantDatabase.GetSeedsByFilter(itemSource, PlantDatabase.CreateFilters(), PlantDatabase.CreateFilters(), null, false, true, false, false);
            GameContext.EmoteDatabase.GetEmotesByFilter(itemSource, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, false, true, false);
            GameContext.RecipeDatabase.GetRecipesByFilter(itemSource, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, false, true, false, false);
            GameContext.PetDatabase.SearchByFilter(itemSource, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, false, true, false, false);

            foreach (var item in itemSource)
            {
                var itemCode = item.GetItemCode();

                if (result.ContainsKey(itemCode))
                {
                    throw new Exception($"Two items exist with the code: {itemCode}");
                }
                result.Add(itemCode, 0);
            }
        }

        /// <summary>
        /// Loads a LanguageDatabase and asks every item from six databases for its translation and
        /// description. The return values are discarded, so whatever this achieves happens inside
        /// those calls and the database.
        /// </summary>
        static void GenerateAllItemTranslations()
        {
            var database = new LanguageDatabase();
            database.Initialize(true);

            var allItems = new List<Item>();

            GameContext.ItemDatabase.SearchByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true,false, false, false);
            GameContext.TileDatabase.SearchByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
            GameContext.PlantDatabase.GetSeedsByFilter(allItems, PlantDatabase.CreateFilters(), PlantDatabase.CreateFilters(), null, true, false, false, false);
            GameContext.RecipeDatabase.GetRecipesByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
            GameContext.CharacterDesignDatabase.GetClothingByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
            GameContext.PetDatabase.SearchByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);

            foreach (var item in allItems)
            {
                item.GetItemTranslation(database);
                item.GetItemDescription(database);
            }
        }

        /// <summary>
        /// Deletes asset-bundle ".cache" entries whose base resource no longer exists. Example:
        /// "a/b.qb.cache" strips to "a/b.qb"; if the manager has no such resource, the file under
        /// the content root is deleted. A bare ".cache" strips to an empty name and is kept.
        /// </summary>
        static void RemoveOldCacheFiles()
        {
            var caches = GameContext.AssetBundleManager.FindByExtension(".cache");
            foreach (string cacheFile in caches)
            {
                // Removes the suffix by length. This relies on FindByExtension returning names
                // that end in ".cache".
                string presumablyBaseFile = cacheFile.Remove(cacheFile.Length - ".cache".Length);
                if (presumablyBaseFile.Length > 0 && !GameContext.AssetBundleManager.ContainsResource(presumablyBaseFile))
                {
                    Console.WriteLine("Old cache file found: " + cacheFile);
                }
                else
                {
                    continue;
                }

                // Joined onto ContentRoot and switched to forward slashes before deleting.
                string absoluteCacheFilePath = PathFacade.Combine(Dornenor.Properties.ContentRoot, cacheFile).Replace("\\", "/");
                try
                {
                    AtomicFile.Delete(absoluteCacheFilePath);
                }
                catch (Exception)
                {
                    // Under a debugger a failed delete rethrows and stops the pass. Otherwise the
                    // failure is logged and the loop moves on to the next cache file.
                    if (Debugger.IsAttached)
                    {
                        throw;
                    }
                    Console.WriteLine("Failed to delete cache file: " + cacheFile);
                }
            }
        }

        private void ContentBuilderForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Converts every .sxl and then every .csv file under the content loader root into a .qb
        /// beside it, overwriting any existing .qb. This runs on the UI thread, so the form does
        /// not respond until it finishes.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            foreach (var sproxelFile in PathFacade.DirectoryEnumerateFiles(GameContext.ContentLoader.RootDirectory, "*.sxl", SearchOption.AllDirectories))
            {
                VoxelObject vobj;
                using (var stream = File.OpenRead(sproxelFile))
                {
                    vobj = VoxelLoader.LoadSxl(stream);
                }
                // The string argument is the model name written into the .qb: "sxl" or "csv" for
                // converted files.
                VoxelLoader.SaveQb(vobj.Dimensions, vobj.ColorData, "sxl", PathFacade.ChangeExtension(sproxelFile, ".qb"));
            }
            
            // Matches every .csv anywhere under the root, and each one must load as voxel data. A
            // CSV that does not parse throws out of this handler.
            foreach (var csvFile in PathFacade.DirectoryEnumerateFiles(GameContext.ContentLoader.RootDirectory, "*.csv", SearchOption.AllDirectories))
            {
                VoxelObject vobj;
                using (var stream = File.OpenRead(csvFile))
                {
                    vobj = VoxelLoader.LoadCsv(stream);
                }
                VoxelLoader.SaveQb(vobj.Dimensions, vobj.ColorData, "csv", PathFacade.ChangeExtension(csvFile, ".qb"));
            }
        }

        /// <summary>
        /// Refuses to close while a background job has button1 disabled. Otherwise it starts a
        /// background thread that ends the whole process five seconds after the close was accepted,
        /// whether or not other threads are still running.
        /// </summary>
        private void ContentBuilderForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!button1.Enabled)
            {
                MessageBox.Show(this, "Work is in progress.");
                e.Cancel = true;
            }

            if (e.Cancel)
            {
                return;
            }

            // IsBackground means this thread alone does not keep the process alive.
            // Environment.Exit(0) ends all threads after the sleep.
            var killer = new Thread(() =>
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Thread.Sleep(5000);
                Environment.Exit(0);
            }) {IsBackground = true};

            killer.Start();
        }

        /// <summary>
        /// Rewrites each single-model .qb under the root after OptimizeInsides. ChangeExtension to
        /// ".qb" gives back the same path, so each file is replaced in place.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            foreach (var qbFile in PathFacade.DirectoryEnumerateFiles(GameContext.ContentLoader.RootDirectory, "*.qb", SearchOption.AllDirectories))
            {
                Dictionary<string, VoxelObject> loaded;
                using (var stream = AtomicFile.ReadStream(qbFile, true))
                {
                    loaded = VoxelLoader.InnerLoadQb(stream, qbFile, false, Vector3I.Zero, new Vector3I(int.MaxValue));
                }
                // Files holding zero or several named models are left untouched.
                if (loaded.Count != 1)
                {
                    continue;
                }

                var content = loaded.Single();
                content.Value.OptimizeInsides();
                VoxelLoader.SaveQb(content.Value.Dimensions, content.Value.ColorData, content.Key, PathFacade.ChangeExtension(qbFile, ".qb"));
            }
        }

        /// <summary>
        /// Builds a material from a tile the user picks. The result is written next to it with
        /// ".material.qb" appended, so "foo.qb" becomes "foo.qb.material.qb".
        /// </summary>
        private void btnMaterialFromTile_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var tile = VoxelObject.Load(openFileDialog1.FileName, x => AtomicFile.ReadStream(x, true), Vector3I.Zero, new Vector3I(int.MaxValue));
            var target = VoxelHelper.BuildMaterialFromCoreTile(tile);
            target.OptimizeInsides();
            VoxelLoader.SaveQb(target.Dimensions, target.ColorData, "material", openFileDialog1.FileName + ".material.qb");
        }

        /// <summary>
        /// The same per-file pass as button4, but it calls OptimizeHoles and runs the files in
        /// parallel through PLINQ. Each worker reads and writes only its own file. An exception in
        /// any worker ends ForAll with an AggregateException on the UI thread.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            PathFacade.DirectoryEnumerateFiles(GameContext.ContentLoader.RootDirectory, "*.qb", SearchOption.AllDirectories).AsParallel().ForAll(
                voxelFile =>
                {
                    Dictionary<string, VoxelObject> loaded;
                    using (var stream = AtomicFile.ReadStream(voxelFile, true))
                    {
                        loaded = VoxelLoader.InnerLoadQb(stream, voxelFile, false, Vector3I.Zero, new Vector3I(int.MaxValue));
                    }
                    if (loaded.Count == 1)
                    {
                        var result = loaded.Single();
                        result.Value.OptimizeHoles();
                        VoxelLoader.SaveQb(result.Value.Dimensions, result.Value.ColorData, result.Key, PathFacade.ChangeExtension(voxelFile, ".qb"));
                    }
                });
        }

        /// <summary>
        /// Starts price export on a pool thread. The five buttons disabled here are the same set
        /// every background job disables and every completion method re-enables.
        /// </summary>
        private void btnGeneratePrices_Click_1(object sender, EventArgs e)
        {
            progressBar1.Style = ProgressBarStyle.Marquee;
            var action = new ActionDelegate(ProcessPriceExport);
            btnGeneratePrices.Enabled = false;
            button8.Enabled = false;
            button6.Enabled = false;
            dialoguetag.Enabled = false;
            button1.Enabled = false;
            action.BeginInvoke(null, null, null);
        }

        /// <summary>
        /// One row of the price CSV: item code, buy price, sell price, searchable flag and buyable
        /// flag. Export writes these fields in this order and import parses them back in the same
        /// order. -1 prices mean the item has no pricing.
        /// </summary>
        private struct PriceCluster
        {
            public readonly string ItemCode;
            public readonly int BuyPrice;
            public readonly int SellPrice;
            public readonly bool Searchable;
            public readonly bool Buyable;

            public PriceCluster(string itemCode, int buyPrice, int sellPrice, bool searchable, bool buyable)
            {
                ItemCode = itemCode;
                BuyPrice = buyPrice;
                SellPrice = sellPrice;
                Searchable = searchable;
                Buyable = buyable;
            }
        }

        /// <summary>
        /// Builds pricedata.csv in the working directory. The steps are: initialize content, gather
        /// items, compute override prices (craft, then recipe, then plant), then turn each
        /// configured item into a PriceCluster. Items without a Configuration are skipped. Errors
        /// are passed to CompletePriceGeneration.
        /// </summary>
        public void ProcessPriceExport(Exception dummy)
        {
            Exception error = null;
            var result = new List<PriceCluster>();
            try
            {
                JustInit();
                var manager = new PricingManager(false);

                var allItems = new List<Item>();
                GameContext.ItemDatabase.SearchByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
                GameContext.TileDatabase.SearchByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
                GameContext.PlantDatabase.GetSeedsByFilter(allItems, PlantDatabase.CreateFilters(), PlantDatabase.CreateFilters(), null, true, false, false, false);
                GameContext.RecipeDatabase.GetRecipesByFilter(allItems, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, false, false, false);
                var clothing = GameContext.CharacterDesignDatabase.GetClothingPrices();
                allItems.AddAll(clothing);

                // Order matters. Recipe overrides read the craft overrides for a recipe's result,
                // and plant overrides are written last, so they replace any craft price for the
                // same harvested item.
                var overrides = GenerateCraftOverrides(manager);
                GenerateRecipeOverrides(manager, overrides);
                GeneratePlantOverrides(manager, overrides);
                
                foreach (var item in allItems)
                {
                    // Checked against the live item's components. A missing PricingComponent with
                    // no override leaves both prices at -1.
                    var hasPricing = item.GetComponents().Contains<PricingComponent>();

                    if (item.Configuration != null)
                    {
                        int buyPrice = -1;
                        int sellPrice = -1;
                        // An override wins over the pricing manager. The sell price is derived as
                        // 60% truncated, so a buy price of 101 gives (int)60.6 = 60.
                        if (overrides.TryGetValue(item.GetItemCode(), out var overridePrice))
                        {
                            buyPrice = overridePrice;
                            sellPrice = (int) (buyPrice * 0.6);
                        }
                        else if (hasPricing)
                        {
                            buyPrice = manager.GetItemBuyPrice(null, item, 0);
                            sellPrice = manager.GetItemSellPrice(null, item, 0);
                        }

                        // A negative sell price is clamped to 0 only while the buy price is
                        // positive. The next check resets both to -1 when the buy price is zero or
                        // below.
                        if (sellPrice < 0)
                        {
                            sellPrice = 0;
                        }

                        // This keeps the rule the import parser checks: buy -1 always comes with
                        // sell -1. Example: a manager buy price of 0 exports as "-1,-1".
                        if (buyPrice <= 0)
                        {
                            buyPrice = -1;
                            sellPrice = -1;
                        }

                        var searchable = ((BaseItemConfiguration)item.Configuration).Searchable;

                        bool buyable;
                        if (hasPricing)
                        {
                            buyable = item.GetComponents().Get<PricingComponent>().Buyable;
                        }
                        else
                        {
                            buyable = false;
                        }

                        // A row with no valid buy price is never marked buyable. Import rejects
                        // "-1 with buyable True".
                        if (buyPrice == -1)
                        {
                            buyable = false;
                        }
                        result.Add(new PriceCluster(item.GetItemCode(), buyPrice, sellPrice, searchable, buyable));
                    }
                }

                var fileName = "pricedata.csv";
                // Rows are sorted by code so repeated exports list items in the same order.
                result.Sort((x1,x2) => x1.ItemCode.CompareTo(x2.ItemCode));
                using (var mem = new MemoryStream())
                {
                    // A row is written as code,buy,sell,Searchable,Buyable. The bools print as
                    // "True"/"False", which Boolean.TryParse in the import accepts. Flushing after
                    // each line pushes the text into mem before the rewind.
                    TextWriter writer = new StreamWriter(mem);
                    foreach (var writeMe in result)
                    {
                        writer.WriteLine(writeMe.ItemCode + "," + writeMe.BuyPrice + "," + writeMe.SellPrice + "," + writeMe.Searchable + "," + writeMe.Buyable);
                        writer.Flush();
                    }
                    mem.Seek(0L, SeekOrigin.Begin);
                    // The whole file is built in memory first and then written in one AtomicFile
                    // call.
                    AtomicFile.WriteStream(fileName, mem);
                }
            }
            catch (Exception thrown)
            {
                error = thrown;
            }
            // Runs in both the success and failure paths, so the UI is always restored.
            var action = new ActionDelegate(CompletePriceGeneration);
            Invoke(action, error);
        }

        private static readonly Random _randomTime = new Random();

        /// <summary>
        /// Sets an override price on the item each plant is harvested for, keyed by that item's
        /// code, not the seed's. The seed's buy price is the base; tree and bush codes get an extra
        /// factor; plants with a fully grown stage are scaled by growth time; then the result is
        /// raised by 5/3. Seeds with no fully grown stage or no picked treasure add nothing.
        /// </summary>
        private static void GeneratePlantOverrides(PricingManager manager, Dictionary<string, int> overrides)
        {
            var allItems = new List<Item>();
            GameContext.PlantDatabase.GetSeedsByFilter(allItems, PlantDatabase.CreateFilters(), PlantDatabase.CreateFilters(), null, true, false, false, false);

            foreach (var item in allItems)
            {
                // The seed list holds SeedTool items; the cast reaches the plant definition.
                var plant = (item as SeedTool).Plant;

                double buyPrice = manager.GetItemBuyPrice(null, item, 0);

                // Matches by substring in the code, not by a plant property.
                if (item.GetItemCode().Contains("dornenor.tree.") || item.GetItemCode().Contains("dornenor.bush."))
                {
                    buyPrice *= Constants.TreeBushFactor;
                }
                if (plant.FullyGrownStage != null)
                {
                    if (plant.RegrowTime > 0)
                    {
                        // Regrowing plants lose part of the growth multiplier for each season
                        // beyond the first. Example: with 3 season codes the bonus is
                        // GrowTimeValueMultRegrow minus 2 × GrowTimeValueMultRegrowDropPerSeason.
                        var bonus = Constants.GrowTimeValueMultRegrow - ((plant.GrowsInSeasonCodes.Count - 1) * Constants.GrowTimeValueMultRegrowDropPerSeason);
                        buyPrice *= 1.5 + (plant.GrowthTime * bonus);
                    }
                    else
                    {
                        buyPrice *= 1.8 + (Constants.GrowTimeValueMult * plant.GrowthTime);
                    }

                    // Example: a scaled price of 30 becomes 50 here, which is truncated to int
                    // when stored.
                    buyPrice *= 5.0 / 3.0;

                    if (!plant.FullyGrownStage.PickedTreasure.IsNullOrEmpty())
                    {
                        var pool = GameContext.TreasureDatabase.GetPool(plant.FullyGrownStage.PickedTreasure);
                        double totalWeight = 0;
                        TreasureDatabase.TreasurePool.TreasureEntry bestEntry = null;
                        foreach (var entry in pool.GetEntries())
                        {
                            // The heaviest entry is the harvested item; the first wins a tie.
                            if (bestEntry != null && entry.GetWeight() <= totalWeight)
                                continue;
                            totalWeight = entry.GetWeight();
                            bestEntry = entry;
                        }
                        var stack = bestEntry.GetStacks().First();
                        // Only the first stack of the chosen entry is priced. A later plant
                        // harvesting the same item overwrites this value.
                        overrides[stack.Item.GetItemCode()] = (int)buyPrice;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each recipe definition a price keyed by recipe.Code. The result's unit price (the
        /// craft override if there is one, otherwise the pricing manager) times ResultCount is
        /// scaled by RecipePriceMultiplier and truncated. Example: craft price 40 with ResultCount
        /// 3 gives 120 before the multiplier.
        /// </summary>
        private static void GenerateRecipeOverrides(PricingManager manager, Dictionary<string, int> overrides)
        {
            var recipes = GameContext.RecipeDatabase.GetAllRecipeDefinitions();
            foreach (var recipe in recipes)
            {
                int buyPrice;
                // Reads the craft overrides from GenerateCraftOverrides, so that method must have
                // filled the dictionary first.
                if (overrides.TryGetValue(recipe.Result.GetItemCode(), out var craftPrice))
                {
                    buyPrice = craftPrice * recipe.ResultCount;
                }
                else
                {
                    buyPrice = manager.GetItemBuyPrice(null, recipe.Result, 0) * recipe.ResultCount;
                }
                overrides[recipe.Code] = (int)(buyPrice * Constants.RecipePriceMultiplier);
            }
        }

        /// <summary>
        /// Prices each reaction's results from its inputs. The buy prices of priced reagents times
        /// their quantities are summed, scaled by PriceIncreasePerStage, then split evenly across
        /// each result's quantity. When several reactions produce the same item, the cheapest
        /// per-unit price is kept.
        /// </summary>
        private static Dictionary<string, int> GenerateCraftOverrides(PricingManager manager)
        {
            var reactions = GameContext.ReactionDatabase.GetAllReactionDefinitions();
            var result = new Dictionary<string, int>();
            foreach (var reaction in reactions)
            {
                int priceTotal = 0;
                // Reagents without a PricingComponent add nothing, so a reaction made only of
                // unpriced reagents gives its results a price of 0.
                foreach (var reagent in reaction.Value.Reagents)
                {
                    var item = GameContext.ItemDatabase.SpawnItem(reagent.ItemBlob, Item.NullItem);
                    if (item.GetComponents().GetOrDefault<PricingComponent>() != null)
                    {
                        priceTotal += manager.GetItemBuyPrice(null, item, 0) * reagent.Quantity;
                    }
                }
                // Scaled and truncated once per reaction, before splitting.
                priceTotal = (int)(priceTotal * Constants.PriceIncreasePerStage);
                
                foreach (var target in reaction.Value.Results)
                {
                    // A plain text test on the result blob. Results whose blob lacks both
                    // substrings are not priced.
                    if (target.ItemBlob.Contains("kind") || target.ItemBlob.Contains("code"))
                    {
                        var item = GameContext.ItemDatabase.SpawnItem(target.ItemBlob, Item.NullItem);
                        if (item != Item.NullItem)
                        {
                            // Integer division. Example: a scaled total of 25 with a result
                            // quantity of 2 gives 12 per unit.
                            int priceForPass = priceTotal / target.Quantity;

                            // Keeps the lower price when an item was already priced by an earlier
                            // reaction, so the order of reactions does not change the outcome.
                            if (result.TryGetValue(item.GetItemCode(), out var knownPrice))
                            {
                                priceForPass = Math.Min(priceForPass, knownPrice);
                            }

                            result[item.GetItemCode()] = priceForPass;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// UI-thread completion for price export: shows any error, then restores the progress bar
        /// and the shared buttons.
        /// </summary>
        private void CompletePriceGeneration(Exception e)
        {
            if (e != null)
            {
                MessageBox.Show(this, e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            progressBar1.Style = ProgressBarStyle.Blocks;
            button1.Enabled = true;
            button6.Enabled = true;
            btnGeneratePrices.Enabled = true;
            dialoguetag.Enabled = true;
            button8.Enabled = true;
        }

        /// <summary>
        /// Asks for a price CSV, then runs ProcessPriceImport on a pool thread with the chosen
        /// path.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            progressBar1.Style = ProgressBarStyle.Marquee;
            var action = new PriceImportDelegate(ProcessPriceImport);
            button1.Enabled = false;
            btnGeneratePrices.Enabled = false;
            button6.Enabled = false;
            dialoguetag.Enabled = false;
            button8.Enabled = false;
            // The file name is read here on the UI thread and passed to the worker, so the worker
            // never touches the dialog.
            action.BeginInvoke(null, openFileDialog1.FileName, null, null);
        }
        /// <summary>
        /// Applies a price CSV back to the item definition files. First it parses and validates
        /// every row, then loads every item-like JSON asset in parallel, then for each row edits
        /// its blob and writes it straight to disk. A row that fails stops the import, but files
        /// for earlier rows have already been written.
        /// </summary>
        public void ProcessPriceImport(Exception dummy, string fileName)
        {
            Exception error = null;

            var itemDictionary = new Dictionary<string, KeyValuePair<string, Blob>>();
            try
            {
                var lines = new List<PriceCluster>();
                using (var reader = new StreamReader(File.OpenRead(fileName)))
                {
                    var lineNumber = 0;
                    while (!reader.EndOfStream)
                    {
                        ++lineNumber;
                        var line = reader.ReadLine();
                        var result = line.Split(',');
                        // A row needs exactly five fields, integer prices and boolean flags. A -1
                        // buy price must have a -1 sell price and buyable false. Example:
                        // "x,-1,0,True,False" is rejected, and so is "x,-1,-1,True,True". Because
                        // || short-circuits, the buyable field is parsed only after the first
                        // price check passes.
                        if (result.Length < 5 || result.Length > 5 || 
                            !Int32.TryParse(result[1], out var buyPrice) ||
                            !Int32.TryParse(result[2], out var sellPrice) ||
                            !Boolean.TryParse(result[3], out var searchable) ||
                            (buyPrice == -1 && sellPrice != -1) ||
                            !Boolean.TryParse(result[4], out var buyable) ||
                            (buyPrice == -1 && buyable))
                        {
                            throw new Exception($"Invalid csv price format at line: {lineNumber}: {line}");
                        }
                        lines.Add(new PriceCluster(result[0], buyPrice, sellPrice, searchable, buyable));
                    }
                }

                JustInit();
                // These seven extensions decide which definitions can be priced. A code in the CSV
                // from any other file type fails as "No such item".
                var itemFiles = GameContext.AssetBundleManager.FindByExtension(".item").ToList();
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".baseitem"));
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".tile"));
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".plant"));
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".emote"));
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".recipe"));
                itemFiles.AddAll(GameContext.AssetBundleManager.FindByExtension(".accessory"));

                // Each file is read and parsed as a job on GameContext.Worker. The wrapper
                // exception names the file that failed.
                var itemDefinitions = new List<Future<KeyValuePair<string, Blob>>>();
                foreach (var itemFile in itemFiles)
                {
                    string fileCapture = itemFile;
                    itemDefinitions.Add(GameContext.Worker.Execute(()=> 
                    {
                        try
                        {
                            var blob = BlobAllocator.Blob(true);
                            using (var read = GameContext.ContentLoader.ReadStream(fileCapture))
                            {
                                blob.LoadJsonStream(read);
                            }
                            return new KeyValuePair<string, Blob>(fileCapture, blob);
                        }
                        catch (Exception inner)
                        {
                            throw new Exception("Exception while itemFile: " + fileCapture, inner);
                        }
                    }));
                }
                // Waits for the futures in list order, pumping the worker meanwhile. A failed
                // job's exception surfaces from Result here.
                foreach (var future in itemDefinitions)
                {
                    GameContext.Worker.PumpWhileWaiting(future);
                    var kvp = future.Result();
                    // Dictionary.Add throws if two definition files share a "code" value.
                    itemDictionary.Add(kvp.Value.GetString("code"), kvp);
                }

                foreach (var line in lines)
                {
                    if (!itemDictionary.TryGetValue(line.ItemCode, out var kvp))
                    {
                        throw new Exception($"No such item: {line.ItemCode}");
                    }
                    var blob = kvp.Value;
                    // A non-negative buy price rewrites the pricing sub-blob. The old value and
                    // sellPrice keys are deleted, then set again as longs along with buyable. A
                    // negative buy price removes the pricing blob entirely.
                    if (line.BuyPrice >= 0)
                    {
                        var sub = blob.FetchBlob("pricing");
                        sub.Delete("value");
                        sub.Delete("sellPrice");
                        sub.SetLong("value", line.BuyPrice);
                        sub.SetLong("sellPrice", line.SellPrice);
                        sub.SetBool("buyable", line.Buyable);
                    }
                    else
                    {
                        // Searchable is written in both branches, so every listed item gets it
                        // even when unpriced.
                        blob.Delete("pricing");
                    }
                    blob.SetBool("searchable", line.Searchable);
                    
                    // Serialized to memory and then written atomically to the asset's disk path,
                    // replacing the source JSON.
                    using (var mem = new MemoryStream())
                    {
                        blob.SaveJsonStream(mem);
                        mem.Seek(0L, SeekOrigin.Begin);
                        var realPath = GameContext.AssetBundleManager.DiskFilePath(kvp.Key);
                        AtomicFile.WriteStream(realPath, mem);
                    }
                }
            }
            catch (Exception thrown)
            {
                error = thrown;
            }
            var action = new ActionDelegate(CompletePriceImport);
            Invoke(action, error);
        }

        private void CompletePriceImport(Exception e)
        {
            if (e != null)
            {
                MessageBox.Show(this, e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            progressBar1.Style = ProgressBarStyle.Blocks;
            button1.Enabled = true;
            button6.Enabled = true;
            btnGeneratePrices.Enabled = true;
            dialoguetag.Enabled = true;
            button8.Enabled = true;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            ConvertWavToCsr(Dornenor.Properties.ContentRoot);
        }

        /// <summary>
        /// Encodes each .wav under the directory with CustomWaveCoder, LZ4-compresses it behind an
        /// int length prefix, writes it as "&lt;name&gt;.wav.csr", then deletes the .wav. One
        /// encode context is reused for all files and released at the end.
        /// </summary>
        public static void ConvertWavToCsr(string directory)
        {
            var encodeContext = LZ4EncodeContextAllocator.Allocate();
            foreach (var wavFile in PathFacade.DirectoryEnumerateFiles(directory, "*.wav", SearchOption.AllDirectories))
            {
                var content = CustomWaveCoder.Encode(AtomicFile.ReadStream(wavFile, true));
                var writeOut = new MemoryStream();
                // The prefix is the uncompressed encoded length, written ahead of the compressed
                // data in the same stream.
                StreamExtensions.WriteInt(writeOut, (int)content.Length);
                Compression.Compress(encodeContext, content, writeOut);

                writeOut.Seek(0L, SeekOrigin.Begin);
                AtomicFile.WriteStream(wavFile + ".csr", writeOut);
                // The original is deleted only after the .csr write has returned.
                AtomicFile.Delete(wavFile);
                Console.WriteLine($"Converted {wavFile} to csr");
            }
            // Not reached if a file throws. The context is released only when every file converts.
            LZ4EncodeContextAllocator.Release(ref encodeContext);
        }



        /// <summary>
        /// Loads a picked .qb and runs it through ProcessMaterialQB using whatever the option check
        /// boxes hold. The three preset handlers below set those boxes and then call this.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            
            var filename = openFileDialog1.FileName;
            var target = VoxelObject.Load(filename, x => AtomicFile.ReadStream(x, true), Vector3I.Zero, new Vector3I(int.MaxValue));

            ProcessMaterialQB(filename, target);
        }

        /// <summary>
        /// Material tile pipeline, each step switched by a check box: apply the delta from a stored
        /// reference copy, rebuild from the core tile, trim to the tile layout (always), add core
        /// and context shapes, optimize storage. The result is saved over the source file, and a
        /// fresh reference copy is made if asked. The sidecar reference path is filename +
        /// ".reference.qb".
        /// </summary>
        void ProcessMaterialQB(string filename, VoxelObject target)
        {
            var referenceFile = filename + ".reference.qb";
            // The context and core shapes are applied using the reference copy saved by an earlier
            // run with MakeReference.
            if (cbApplyReferenceDelta.Checked)
            {
                if (PathFacade.FileExists(referenceFile))
                {
                    var reference = VoxelObject.Load(referenceFile, x => AtomicFile.ReadStream(x, true), Vector3I.Zero, new Vector3I(int.MaxValue));

                    var layout = BlobAllocator.Blob(true);
                    layout.ReadJson(AtomicFile.ReadText(_contentRoot + "contextlayout.config", true));
                    VoxelHelper.ApplyContextShapes(target, reference, layout);
                    VoxelHelper.ApplyCoreShapes(target, reference);
                    target.BlackInsides();
                }
            }
            else if (PathFacade.FileExists(referenceFile))
            {
                // When not applying a delta, an old reference is removed so a later run cannot
                // apply a stale one.
                File.Delete(referenceFile);
            }

            if (cbRebuildFromCore.Checked)
            {
                //extract from core content region
                var result = new VoxelObject(new Vector3I(48, 48, 48),
                    Vector3I.Zero,
                    Vector3I.Zero,
                    new Vector3I(48,48,84),
                    new Microsoft.Xna.Framework.Color[48*48*48],
                    false);
                // Copies the 48×48×48 block that begins at x = 192 of the source into the new
                // object. Example: result voxel (0, 5, 7) reads source (192, 5, 7).
                // BuildMaterialFromCoreTile then turns that block into a material.
                var start = new Vector3I(192, 0, 0);
                for (var row = 0; row < result.Dimensions.Y; row++)
                {
                    for (var slice = 0; slice < result.Dimensions.Z; slice++)
                    {
                        for (var col = 0; col < result.Dimensions.X; col++)
                        {
                            var color = target.Read(start.X + col, start.Y + row, start.Z + slice);
                            result.Write(col, row, slice, color);
                        }
                    }
                }
                target = VoxelHelper.BuildMaterialFromCoreTile(result);
            }

            //chop off anything not within the bounds of the layout:
            {
                // Always runs. KeepOnlyTouched, given the layout from tilelayout.config, replaces
                // target with its result.
                var layout = BlobAllocator.Blob(true);
                layout.ReadJson(AtomicFile.ReadText(_contentRoot + "tilelayout.config", true));
                target = VoxelHelper.KeepOnlyTouched(target, layout);
                target.BlackInsides();
            }

            // BlackInsides is called between each shape step, so each step works on an object
            // whose insides were just blacked.
            if (cbAddContext.Checked)
            {
                target.BlackInsides();
                VoxelHelper.AddCoreShapes(target);
                target.BlackInsides();

                var layout = BlobAllocator.Blob(true);
                layout.ReadJson(AtomicFile.ReadText(_contentRoot + "contextlayout.config", true));
                VoxelHelper.AddContextShapes(target, layout);
                target.BlackInsides();
            }

            // Only the cleanup preset turns this on. Holes and insides are optimized after
            // blacking.
            if (cbOptimizeStorage.Checked)
            {
                target.BlackInsides();
                target.OptimizeHoles();
                target.OptimizeInsides();
            }
            
            // Overwrites the file the user picked with the processed object, under the model name
            // "material".
            VoxelLoader.SaveQb(target.Dimensions, target.ColorData, "material", filename);
            // The reference is always deleted here, so the File.Copy below, which does not
            // overwrite, cannot fail on an existing file.
            AtomicFile.Delete(referenceFile);

            // The new reference is a byte copy of the just-saved output. A later delta run
            // compares against it.
            if (cbMakeReference.Checked)
            {
                System.IO.File.Copy(filename, referenceFile);
            }
        }

        /// <summary>
        /// Preset for building a tile from its core region: rebuild from core, add context and keep
        /// a reference, with no delta and no optimization. The option boxes are hidden on the form,
        /// so these presets are how the options get set.
        /// </summary>
        private void btnRebuildFromCore_Click(object sender, EventArgs e)
        {
            cbAddContext.Checked = true;
            cbApplyReferenceDelta.Checked = false;
            cbMakeReference.Checked = true;
            cbRebuildFromCore.Checked = true;
            cbOptimizeStorage.Checked = false;
            button8_Click(sender, e);
        }

        /// <summary>
        /// Preset that reapplies the reference delta, adds context and renews the reference, ready
        /// for editing.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {
            cbAddContext.Checked = true;
            cbApplyReferenceDelta.Checked = true;
            cbMakeReference.Checked = true;
            cbRebuildFromCore.Checked = false;
            cbOptimizeStorage.Checked = false;
            button8_Click(sender, e);
        }

        /// <summary>
        /// Preset for after editing: applies the reference delta, skips context, optimizes storage
        /// and keeps no reference. The reference file ends up deleted by ProcessMaterialQB.
        /// </summary>
        private void btnPostEditCleanup_Click(object sender, EventArgs e)
        {
            cbAddContext.Checked = false;
            cbApplyReferenceDelta.Checked = true;
            cbMakeReference.Checked = false;
            cbRebuildFromCore.Checked = false;
            cbOptimizeStorage.Checked = true;
            button8_Click(sender, e);
        }

        /// <summary>
        /// Narrows the open dialog to dialogue file types for this one pick, then tags the chosen
        /// file on a pool thread. The old filter is restored on both the cancel and the start
        /// paths.
        /// </summary>
        private void dialoguetag_Click(object sender, EventArgs e)
        {
            // Set dialogue-specific filters.
            var priorFilter = openFileDialog1.Filter;
            openFileDialog1.Filter = "Dialogue files (*.dialogue)" + 
                                     "|*.dialogue|NPC Conversation (*.npcconversation)" +
                                     "|*.npcconversation";

            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                openFileDialog1.Filter = priorFilter; // Revert to the default filter.
                return;
            }
            progressBar1.Style = ProgressBarStyle.Marquee;
            var action = new TagDialogueFileDelegate(ProcessDialogueFileTagging);
            button1.Enabled = false;
            btnGeneratePrices.Enabled = false;
            button6.Enabled = false;
            dialoguetag.Enabled = false;
            button8.Enabled = false;
            action.BeginInvoke(null, openFileDialog1.FileName, null, null);
            // Safe to restore here, because FileName was already read when BeginInvoke was called.
            openFileDialog1.Filter = priorFilter; // Revert to the default filter.
        }


        /// <summary>
        /// Adds lines to the dialogue file and, when AddLines returns a path, generates the
        /// translation file for the dialogue code it reported. Errors go to
        /// CompleteDialogueTagging.
        /// </summary>
        private void ProcessDialogueFileTagging(Exception dummy, string fileName)
        {
            Exception error = null;

            try
            {
                var dialogueJsonFile = 
                    DialogueLineAdder.AddLines(fileName, out string dialogueCode);

                // A null path means there is nothing for which to generate a translation file.
                if (dialogueJsonFile != null)
                {
                    DialogueTranslationFileGenerator
                        .GenerateTranslationFile(dialogueJsonFile, dialogueCode);
                }
            }
            catch (Exception thrown)
            {
                error = thrown;
            }
            var action = new ActionDelegate(CompleteDialogueTagging);
            Invoke(action, error);
        }

        private void CompleteDialogueTagging(Exception e)
        {
            if (e != null)
            {
                MessageBox.Show(this, e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            progressBar1.Style = ProgressBarStyle.Blocks;
            button1.Enabled = true;
            button6.Enabled = true;
            btnGeneratePrices.Enabled = true;
            dialoguetag.Enabled = true;
            button8.Enabled = true;
        }


        /// <summary>
        /// Deletes every *.cache file on disk under path whose base file no longer exists. Unlike
        /// RemoveOldCacheFiles, this checks the file system rather than the asset bundle manager.
        /// Example: "x.qb.cache" loses ".cache" (5 letters plus the dot) to give "x.qb"; if that
        /// file is missing, the cache is deleted.
        /// </summary>
        public static void RemoveUnusedCacheFiles(string path)
        {
            var allCaches = PathFacade.DirectoryEnumerateFiles(path, "*.cache", SearchOption.AllDirectories);
            foreach (var cacheFile in allCaches)
            {
                // The length arithmetic assumes each name ends in ".cache", which the "*.cache"
                // pattern supplies.
                var presumablyBaseFile = cacheFile.Substring(0, cacheFile.Length - "cache".Length-1);
                if (!PathFacade.FileExists(presumablyBaseFile))
                {
                    Console.WriteLine("Removing unused cache file: " + cacheFile);
                    File.Delete(cacheFile);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread against the content root read in the constructor.
        /// </summary>
        private void button2_RemoveUnusedCacheFiles_Click(object sender, System.EventArgs e)
        {
            RemoveUnusedCacheFiles(_contentRoot);
        }

        /// <summary>
        /// Asks where to save a CSV, then runs FindAllItems on a pool thread. It reuses
        /// TagDialogueFileDelegate because it has the same (Exception, string) signature.
        /// </summary>
        private void findItems_click(object sender, EventArgs e)
        {
            // Set CSV-specific filters.
            var priorFilter = saveFileDialog1.Filter;
            saveFileDialog1.Filter = "CSV Files (*.csv)" +
                                     "|*.csv";

            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                saveFileDialog1.Filter = priorFilter; // Revert to the default filter.
                return;
            }
            progressBar1.Style = ProgressBarStyle.Marquee;
            // Same button lockout as the other background jobs, so FormClosing and
            // CompleteFindingItems treat it alike.
            var action = new TagDialogueFileDelegate(FindAllItems);
            button1.Enabled = false;
            btnGeneratePrices.Enabled = false;
            button6.Enabled = false;
            dialoguetag.Enabled = false;
            button8.Enabled = false;
            action.BeginInvoke(null, saveFileDialog1.FileName, null, null);
            saveFileDialog1.Filter = priorFilter; // Revert to the default filter.
        }

        /// <summary>
        /// Lists the codes of catalogue items that no other source unlocks. It keeps buyable
        /// catalogue entries that are not unlocked from the start and are not quest items. It then
        /// removes anything obtainable from treasure pools, reaction results, starter recipes,
        /// dialogue, representative tiles or tile break drops. The rest is written one code per
        /// line.
        /// </summary>
        private void FindAllItems(Exception dummy, string filename)
        {
            Exception error = null;
            try
            {
                JustInit();

                //Grab all tiles and items for catalogue from database.
                Console.WriteLine("Grabbing all items.");
                var itemList = new List<Item>();
                GameContext.ItemDatabase.SearchByFilter(itemList, new HashSet<string>(), new HashSet<string>(),new HashSet<string>(),null,true, true, false, false);
                var tileList = new List<Item>();
                GameContext.TileDatabase.SearchByFilter(tileList, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, true, false, false);
                itemList.AddRange(tileList);

                GameContext.PlantDatabase.GetSeedsByFilter(itemList,PlantDatabase.CreateFilters(),PlantDatabase.CreateFilters(),null,true, true, false, false);
                GameContext.RecipeDatabase.GetRecipesByFilter(itemList,new HashSet<string>(),new HashSet<string>(),new HashSet<string>(),null,true, true, false, false);
                GameContext.CharacterDesignDatabase.GetClothingByFilter(itemList,new HashSet<string>(),new HashSet<string>(),new HashSet<string>(),null,true, true, false, false);
                GameContext.PetDatabase.SearchByFilter(itemList, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), null, true, true, false, false);
                Console.WriteLine($"Found {itemList.Count} items.");

                Console.WriteLine("Removing items not found in catalogue.");
                // An item stays only if it has a PricingComponent, is buyable, appears in the
                // catalogue and is not unlocked from the start.
                itemList = itemList.FindAll(x =>
                {
                    var pricing = ((BaseItemConfiguration)x.Configuration).Components.GetOrDefault<PricingComponent>();
                    if (pricing == null)
                    {
                        return false;
                    }

                    if (!pricing.Buyable)
                    {
                        return false;
                    }

                    return pricing.AppearsInCatalogue && !pricing.CatalogueUnlockedFromStart;
                });
                Console.WriteLine($"Found {itemList.Count} relevant items.");

                Console.WriteLine("Removing quest items.");
                // Read from the configuration's components, as the pricing check above is.
                itemList = itemList.FindAll(x => ((BaseItemConfiguration)x.Configuration).Components.GetOrDefault<QuestItemComponent>() == null);
                Console.WriteLine($"Found {itemList.Count} relevant items.");

                // we've removed all the items that come from and for quests
                // now start looking for other stuff
                Console.WriteLine("Creating a list of codes from items.");
                HashSet<string> find_these_items = new HashSet<string>();
                foreach (var item in itemList)
                {
                    find_these_items.Add(item.GetItemCode());
                }
                Console.WriteLine($"Found {find_these_items.Count} unique items.");

                // now remove all the items that show up as the reward to
                // treasure boxes, treasuretools, and plant harvest.
                // These items don't need to be added to the catalogue
                // because you get them for free after a period of time.
                Console.WriteLine("Removing all items in treasures.");
                // Reads the private _treasurePools field by reflection. If that field is renamed,
                // GetField returns null and the GetValue call throws, which ends the scan with an
                // error.
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public;
                var poolsField = typeof(TreasureDatabase).GetField("_treasurePools", flags);
                var treasures = (Dictionary<string, TreasureDatabase.TreasurePool>)poolsField.GetValue(GameContext.TreasureDatabase);
                foreach (var kvp in treasures)
                {
                    foreach (var treasureEntry in kvp.Value.GetEntries())
                    {
                        foreach (var stack in treasureEntry.GetStacks())
                        {
                            find_these_items.Remove(stack.Item.GetItemCode());
                        }
                    }
                }
                Console.WriteLine($"Down to {find_these_items.Count} unique items after treasures.");

                Console.WriteLine("Removing all items resulting from recipes.");
                var reactions = GameContext.ReactionDatabase.GetAllReactionDefinitions();
                foreach (var reaction in reactions)
                {
                    if (reaction.Value.Results != null)
                    {
                        foreach (var target in reaction.Value.Results)
                        {
                            // Results that carry a ReactionTreasure are skipped. Only direct item
                            // results are spawned and removed.
                            if (target.ReactionTreasure.IsNullOrEmpty())
                            {
                                var item = GameContext.ItemDatabase.SpawnItem(target.ItemBlob, null);
                                find_these_items.Remove(item.GetItemCode());
                            }
                        }
                    }
                }

                Console.WriteLine($"Down to {find_these_items.Count} unique items after reaction results.");

                Console.WriteLine("Removing all starting recipes.");
                // remove starting recipes
                var recipes = GameContext.RecipeDatabase.GetAllRecipeDefinitions();
                // Starter recipes are removed by recipe code, matching how recipe items were
                // collected above.
                foreach (var recipe in recipes)
                {
                    if (recipe.Starter)
                    {
                        find_these_items.Remove(recipe.Code);
                    }
                }

                Console.WriteLine($"Down to {find_these_items.Count} unique items after removing stater recipes.");

                Console.WriteLine("Removing results found in dialogue files.");
                // Covers items and unlocks granted through dialogue.
                List<Item> dialogueList = GameContext.DialogueDatabase.GetAllItemsAndUnlocks();
                foreach (var i in dialogueList)
                {
                    find_these_items.Remove(i.GetItemCode());
                }
                Console.WriteLine($"Down to {find_these_items.Count} unique items after removing dialogue items.");

                Console.WriteLine("Removing results found in spawnonbreaks files.");
                foreach (var thisGuy in tileList)  // tileList is from the tile database search above
                {
                    var tile = thisGuy as TilePlacerItem;
                    if (tile != null)
                    {
                        var tileConfig = tile.TileConfig;
                        if (tileConfig != null)
                        {
                            // A tile that names a representative tile has its own code removed.
                            if (!tileConfig.RepresentativeTile.IsNullOrEmpty())
                            {
                                find_these_items.Remove(tileConfig.Code);
                            }

                            var spawnOnBreakComponent = tileConfig.Components.GetOrDefault<SpawnOnBreakComponent>();
                            if (spawnOnBreakComponent != null)
                            {
                                // Every possible drop of the tile's spawn-on-break component is
                                // removed from the set.
                                var allDrops = spawnOnBreakComponent.GetAllDrops(true);
                                foreach (var drop in allDrops)
                                {
                                    find_these_items.Remove(drop.GetItemCode());
                                }
                            }
                        }
                    }
                }
                Console.WriteLine($"Down to {find_these_items.Count} unique items after removing spawn on break items.");

                // write all the leftovers uniques to file to add to catalogue
                Console.WriteLine("Writing leftovers uniques to file.");
                // HashSet order is not defined, so lines may come out in any order. The file is
                // written atomically in one call.
                using (var mem = new MemoryStream())
                {
                    TextWriter writer = new StreamWriter(mem);
                    foreach (var writeMe in find_these_items)
                    {
                        writer.WriteLine(writeMe);
                        writer.Flush();
                    }
                    mem.Seek(0L, SeekOrigin.Begin);
                    AtomicFile.WriteStream(filename, mem);
                }

                Console.WriteLine($"Complete. Wrote {find_these_items.Count} items to file.");
            }
            catch (Exception thrown)
            {
                error = thrown;
            }
            var action = new ActionDelegate(CompleteFindingItems);
            Invoke(action, error);
        }

        /// <summary>
        /// UI-thread completion for the catalogue scan: shows any error and restores the progress
        /// bar and the shared buttons.
        /// </summary>
        private void CompleteFindingItems(Exception e)
        {
            if (e != null)
            {
                MessageBox.Show(this, e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            progressBar1.Style = ProgressBarStyle.Blocks;
            button1.Enabled = true;
            button6.Enabled = true;
            btnGeneratePrices.Enabled = true;
            dialoguetag.Enabled = true;
            button8.Enabled = true;
        }

        /// <summary>
        /// Deletes one named reaction file under the content path if it exists. DoAllSilent calls
        /// this before any content is loaded.
        /// </summary>
        public static void RemoveBadFiles(string contentPath)
        {
            if (File.Exists(PathFacade.Combine(contentPath, "dornenor/crafting/reactions/crafting/wood/CarveClassicWoodBlock.reaction")))
            {
                File.Delete(PathFacade.Combine(contentPath,"dornenor/crafting/reactions/crafting/wood/CarveClassicWoodBlock.reaction"));
                Console.WriteLine("Removed CarveClassicWoodBlock.");
            }
        }
    }
}
