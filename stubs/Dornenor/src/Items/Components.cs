// Stand-in for the item components and pricing of the game's core library (Dornenor.dll), plain:
// PricingComponent is the item file's "pricing" block; PricingManager prices from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Lansatia.Base;

namespace Dornenor.Items.ItemComponents
{
    public abstract class ItemComponent
    {
    }

    public sealed class ComponentList
    {
        public static readonly ComponentList Empty = new ComponentList();

        private readonly List<ItemComponent> _components = new List<ItemComponent>();

        public void Add(ItemComponent component)
        {
            _components.Add(component);
        }

        public bool Contains<T>() where T : ItemComponent
        {
            return _components.OfType<T>().Any();
        }

        public T Get<T>() where T : ItemComponent
        {
            var component = GetOrDefault<T>();
            if (component == null)
                throw new KeyNotFoundException("No component " + typeof(T).Name);
            return component;
        }

        public T GetOrDefault<T>() where T : ItemComponent
        {
            return _components.OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>Marks an item given by quests. The stand-in's content files attach none.</summary>
    public sealed class QuestItemComponent : ItemComponent
    {
    }
}

namespace Dornenor.Items.Pricing
{
    using Dornenor.Items.ItemComponents;

    /// <summary>The "pricing" block: value, sellPrice, buyable, appearsInCatalogue, catalogueUnlockedFromStart.</summary>
    public sealed class PricingComponent : ItemComponent
    {
        public long Value;
        public long SellPrice;
        public bool Buyable;
        public bool AppearsInCatalogue;
        public bool CatalogueUnlockedFromStart;

        public PricingComponent(Blob pricing)
        {
            Value = pricing.GetLong("value", 0);
            SellPrice = pricing.GetLong("sellPrice", 0);
            Buyable = pricing.GetBool("buyable", false);
            AppearsInCatalogue = pricing.GetBool("appearsInCatalogue", false);
            CatalogueUnlockedFromStart = pricing.GetBool("catalogueUnlockedFromStart", false);
        }
    }

    /// <summary>Prices from the item's pricing block; an item without one costs 0.</summary>
    public sealed class PricingManager
    {
        public PricingManager(bool serverSide)
        {
        }

        public int GetItemBuyPrice(object buyer, Item item, int discount)
        {
            var pricing = item.GetComponents().GetOrDefault<PricingComponent>();
            return pricing == null ? 0 : (int)pricing.Value;
        }

        public int GetItemSellPrice(object seller, Item item, int bonus)
        {
            var pricing = item.GetComponents().GetOrDefault<PricingComponent>();
            return pricing == null ? 0 : (int)pricing.SellPrice;
        }
    }
}
