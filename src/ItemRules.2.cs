/*
 * Holds the item karma rules as parallel arrays, with two tests for each index. Met asks whether
 * the current inventory already qualifies. WouldMeet asks whether it would after taking one given
 * pickup. Callers use the array index as the rule number, so Ids, Phrases and the switch cases
 * must stay in step. The tests are thresholds on tier totals, on lunar items plus lunar equipment,
 * and on the permanent counts of countable items.
 */
using System.Collections.ObjectModel;
using RoR2;
using UnityEngine;

namespace KarmaWarnings.V2;

/// <summary>
/// Item and equipment thresholds for the item-based karma triggers, tested here against the
/// inventory and the pickup on offer.
/// </summary>
internal static class ItemRules
{
    // Parallel arrays: the ids are trigger identifiers, the phrases complete "when you take this
    // and have <phrase>".
    public static readonly string[] Ids = {
        KarmaTriggers.CollectLunarItems, KarmaTriggers.CollectMealItems, KarmaTriggers.CollectHallowedItems,
        KarmaTriggers.CollectLotsOfItems, KarmaTriggers.GetEliteAffix, KarmaTriggers.PledgeLoyalty, KarmaTriggers.CollectMealItems,
    };

    /// <summary>
    /// Phrases[i] describes Ids[i]. Both arrays have seven entries, and ItemDetector uses these
    /// indices as mask bits.
    /// </summary>
    public static readonly string[] Phrases = {
        "3 Lunar items", "3 Meal items", "5 Hallowed items", "50 items", "an Elite Aspect", "Beads of Fealty", "Sautéed Worms",
    };

    private const int LunarThreshold = 3;
    private const int MealThreshold = 3;
    private const int HallowedThreshold = 5;
    private const int LotsThreshold = 50;

    private const ItemTier MealTier = (ItemTier)10;
    private const ItemTier HallowedTier = (ItemTier)11;
    private const ItemTier AssignedAtRuntimeTier = (ItemTier)13;

    public static int IndexOf(string id)
    {
        // Returns the first match, so CollectMealItems gives 1 even though index 6 names it too.
        // Returns -1 when the id is absent.
        for (int i = 0; i < Ids.Length; i++)
            if (Ids[i] == id) return i;
        return -1;
    }

    /// <summary>Whether the player is in a state where the trigger would accept: the gate.</summary>
    public static bool Met(int index, Inventory inventory)
    {
        switch (index)
        {
            // A null def leaves only what the inventory already holds.
            case 0: return LunarCount(inventory, null, default) >= LunarThreshold;
            // Also met by any permanent WyrmOnHit, whatever the tier count.
            case 1: return inventory.GetTotalItemCountOfTier(MealTier) >= MealThreshold || inventory.GetItemCountPermanent(DLC3Content.Items.WyrmOnHit) > 0;
            case 2: return inventory.GetTotalItemCountOfTier(HallowedTier) >= HallowedThreshold;
            case 3: return CountableItems(inventory) >= LotsThreshold;
            case 4: return IsEliteAspect(EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex));
            default: return false;
        }
    }

    /// <summary>Whether an item or equipment already sitting on the ground would satisfy the
    /// trigger once taken.</summary>
    public static bool WouldMeet(int index, Inventory inventory, PickupDef def, UniquePickup pickup)
    {
        var item = def.itemIndex != ItemIndex.None ? ItemCatalog.GetItemDef(def.itemIndex) : null;
        switch (index)
        {
            case 0: return LunarCount(inventory, def, pickup) >= LunarThreshold;
            // The +1 counts the single pickup being taken: 2 meal items plus a meal pickup reaches
            // 3.
            case 1: return item && item.tier == MealTier && inventory.GetTotalItemCountOfTier(MealTier) + 1 >= MealThreshold;
            case 2: return item && item.tier == HallowedTier && inventory.GetTotalItemCountOfTier(HallowedTier) + 1 >= HallowedThreshold;
            // Rental and temporary pickups never count toward the total.
            case 3: return IsCountable(item) && !pickup.isRental && !pickup.isTempItem && CountableItems(inventory) + 1 >= LotsThreshold;
            case 4: return def.equipmentIndex != EquipmentIndex.None && IsEliteAspect(EquipmentCatalog.GetEquipmentDef(def.equipmentIndex));
            // Any non-rental LunarTrinket meets this rule; there is no count threshold.
            case 5: return def.itemIndex == RoR2Content.Items.LunarTrinket.itemIndex && !pickup.isRental;
            case 6: return def.itemIndex == DLC3Content.Items.WyrmOnHit.itemIndex;
            default: return false;
        }
    }

    private static int LunarCount(Inventory inventory, PickupDef def, UniquePickup pickup)
    {
        int lunarItems = inventory.GetTotalItemCountOfTier(ItemTier.Lunar);
        var equipment = inventory.currentEquipmentIndex;
        // The pickup adds one if it is a lunar item.
        if (def != null && def.itemIndex != ItemIndex.None && ItemCatalog.GetItemDef(def.itemIndex).tier == ItemTier.Lunar) lunarItems++;
        // Taking equipment replaces the current one, so the pickup's equipment is counted in its
        // place. Two lunar items with lunar equipment, offered plain equipment, count 2, not 3.
        if (def != null && def.equipmentIndex != EquipmentIndex.None) equipment = def.equipmentIndex;
        var equipmentDef = EquipmentCatalog.GetEquipmentDef(equipment);
        if (equipmentDef != null && equipmentDef.isLunar) lunarItems++;
        return lunarItems;
    }

    private static bool IsEliteAspect(EquipmentDef equipment) =>
        equipment != null && equipment.passiveBuffDef != null && equipment.passiveBuffDef.isElite;

    /// <summary>
    /// Excludes the runtime-assigned tier, hidden items, NoTier and consumed items.
    /// </summary>
    private static bool IsCountable(ItemDef item) =>
        item && item.tier != AssignedAtRuntimeTier && !item.hidden && item.tier != ItemTier.NoTier && !item.isConsumed;

    private static int CountableItems(Inventory inventory)
    {
        int total = 0;
        // Walks the acquisition order and sums the permanent counts of countable items only.
        var order = inventory.itemAcquisitionOrder;
        for (int i = 0; i < order.Count; i++)
            if (IsCountable(ItemCatalog.GetItemDef(order[i]))) total += inventory.GetItemCountPermanent(order[i]);
        return total;
    }

    public static ReadOnlyCollection<PlayerCharacterMasterController> PlayerControllers => PlayerCharacterMasterController.instances;
}
