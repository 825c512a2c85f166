/*
 * Stand-in for the game's items (RoR2): the item, tier, equipment and pickup catalogs that return
 * what the host registered, the two content defs the plug-in names, pickups, and an inventory that
 * counts permanent and temporary stacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1,
    }

    public enum EquipmentIndex
    {
        None = -1,
    }

    public enum PickupIndex
    {
        None = -1,
    }

    public enum ItemTier
    {
        Tier1 = 0,
        Tier2 = 1,
        Tier3 = 2,
        Lunar = 3,
        Boss = 4,
        NoTier = 5,
        FoodTier = 10,
        HallowedTier = 11,
        AssignedAtRuntime = 13,
    }

    public sealed class ItemDef : Object
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public bool hidden;
        public bool isConsumed;
    }

    public sealed class ItemTierDef : Object
    {
        public enum PickupRules
        {
            Default,
            ConfirmFirst,
            ConfirmAll,
        }

        public ItemTier tier;
        public PickupRules pickupRules;
    }

    public sealed class BuffDef : Object
    {
        public bool isElite;
    }

    public sealed class EquipmentDef : Object
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public bool isLunar;
        public BuffDef passiveBuffDef;
    }

    public sealed class PickupDef
    {
        public PickupIndex pickupIndex = PickupIndex.None;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public bool isRental;
        public bool isTempItem;

        public UniquePickup(PickupIndex pickupIndex)
        {
            this.pickupIndex = pickupIndex;
            isRental = false;
            isTempItem = false;
        }
    }

    // The defs a catalog holds, each at the index it was registered under.
    internal sealed class Registry<T> where T : class
    {
        private readonly List<T> defs = new List<T>();

        public int Add(T def)
        {
            defs.Add(def);
            return defs.Count - 1;
        }

        public T Get(int index) => index >= 0 && index < defs.Count ? defs[index] : null;
    }

    // The Register calls are host-side; each gives the def the next index.
    public static class ItemCatalog
    {
        private static readonly Registry<ItemDef> defs = new Registry<ItemDef>();

        public static ItemDef Register(ItemDef def)
        {
            // Indices follow registration order here. In the game ItemCatalog assigns them once,
            // when the catalog initialises.
            def.itemIndex = (ItemIndex)defs.Add(def);
            return def;
        }

        public static ItemDef GetItemDef(ItemIndex index) => defs.Get((int)index);
    }

    public static class ItemTierCatalog
    {
        private static readonly Dictionary<ItemTier, ItemTierDef> defs = new Dictionary<ItemTier, ItemTierDef>();

        public static void Register(ItemTierDef def) => defs[def.tier] = def;

        public static ItemTierDef GetItemTierDef(ItemTier tier) => defs.TryGetValue(tier, out var def) ? def : null;
    }

    public static class EquipmentCatalog
    {
        private static readonly Registry<EquipmentDef> defs = new Registry<EquipmentDef>();

        public static EquipmentDef Register(EquipmentDef def)
        {
            def.equipmentIndex = (EquipmentIndex)defs.Add(def);
            return def;
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => defs.Get((int)index);
    }

    public static class PickupCatalog
    {
        private static readonly Registry<PickupDef> defs = new Registry<PickupDef>();

        public static PickupIndex Register(PickupDef def)
        {
            def.pickupIndex = (PickupIndex)defs.Add(def);
            return def.pickupIndex;
        }

        public static PickupDef GetPickupDef(PickupIndex index) => defs.Get((int)index);
    }

    public static class RoR2Content
    {
        public static class Items
        {
            /// <summary>
            /// Registered the first time this class is touched, taking the next free index. In the
            /// game this def comes from the content pack.
            /// </summary>
            public static readonly ItemDef LunarTrinket = ItemCatalog.Register(new ItemDef { name = "LunarTrinket", tier = ItemTier.Lunar });
        }
    }

    public static class DLC3Content
    {
        public static class Items
        {
            public static readonly ItemDef WyrmOnHit = ItemCatalog.Register(new ItemDef { name = "WyrmOnHit" });
        }
    }

    public sealed class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> permanent = new Dictionary<ItemIndex, int>();
        private readonly Dictionary<ItemIndex, int> temporary = new Dictionary<ItemIndex, int>();

        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        // Host-side.
        public void GiveItemPermanent(ItemIndex index, int count = 1) => Give(permanent, index, count);
        public void GiveItemTemp(ItemIndex index, int count = 1) => Give(temporary, index, count);

        private void Give(Dictionary<ItemIndex, int> stacks, ItemIndex index, int count)
        {
            // An index enters the order even for a zero or negative count, and it is never
            // removed. The game's inventory lists only items it actually holds.
            if (!itemAcquisitionOrder.Contains(index)) itemAcquisitionOrder.Add(index);
            stacks[index] = Count(stacks, index) + count;
        }

        private static int Count(Dictionary<ItemIndex, int> stacks, ItemIndex index) => stacks.TryGetValue(index, out var count) ? count : 0;

        public int GetItemCountPermanent(ItemIndex index) => Count(permanent, index);
        public int GetItemCountPermanent(ItemDef def) => def ? Count(permanent, def.itemIndex) : 0;
        public int GetItemCountEffective(ItemIndex index) => Count(permanent, index) + Count(temporary, index);

        public int GetTotalItemCountPermanentOfTier(ItemTier tier) =>
            permanent.Where(stack => ItemCatalog.GetItemDef(stack.Key)?.tier == tier).Sum(stack => stack.Value);

        // One equipment slot, full while it holds something.
        public bool EquipmentSetFull() => currentEquipmentIndex != EquipmentIndex.None;
    }
}
