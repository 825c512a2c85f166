/*
 * Decides, for each item-based karma rule, whether a player's inventory already meets it and
 * whether a given pickup would meet it. A caller resolves a trigger identifier to a rule index
 * with IndexOf, then passes that index to Met with an inventory, or to WouldMeet with the pickup's
 * definition. Both count only permanent items, so rented and temporary items never advance a rule,
 * and both share the counting helpers below.
 */
using System.Collections.ObjectModel;
using RoR2;

namespace KarmaWarnings
{
    // The per-item rules: whether a condition has been met and whether the pickup in question
    // would meet it. Each rule is identified by its index in Ids.
    static class ItemRules
    {
        /// <summary>
        /// Index 6 repeats the meal identifier, so IndexOf always resolves that identifier to index
        /// 1. Index 6 is reached only by passing the number directly, and only WouldMeet has a case
        /// for it.
        /// </summary>
        public static readonly string[] Ids =
        {
            KarmaTriggers.CollectLunarItems,
            KarmaTriggers.CollectMealItems,
            KarmaTriggers.CollectHallowedItems,
            KarmaTriggers.CollectLotsOfItems,
            KarmaTriggers.GetEliteAffix,
            KarmaTriggers.PledgeLoyalty,
            KarmaTriggers.CollectMealItems, // Sautéed Worms also count toward Meal items
        };

        // What each rule asks for, by the same index as Ids.
        public static readonly string[] Phrases =
        {
            "3 Lunar items",
            "3 Meal items",
            "5 Hallowed items",
            "50 items",
            "an Elite Aspect",
            "Beads of Fealty",
            "Sautéed Worms",
        };

        private const int LunarThreshold = 3;
        private const int MealThreshold = 3;
        private const int HallowedThreshold = 5;
        private const int LotsThreshold = 50;

        /// <summary>
        /// A linear scan that returns the first match, or -1 when the identifier has no item rule.
        /// </summary>
        public static int IndexOf(string id)
        {
            for (int i = 0; i < Ids.Length; i++)
            {
                if (Ids[i] == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Indexes 5, 6 and any unknown index fall to default and report false, so Beads of Fealty
        /// is never read from an inventory. The meal rule counts as met with three food-tier items
        /// or with any single permanent worm item.
        /// </summary>
        public static bool Met(int index, Inventory inventory)
        {
            switch (index)
            {
                case 0: return LunarCount(inventory, null, default) >= LunarThreshold;
                case 1: return inventory.GetTotalItemCountPermanentOfTier(ItemTier.FoodTier) >= MealThreshold
                              || inventory.GetItemCountPermanent(DLC3Content.Items.WyrmOnHit) > 0;
                case 2: return inventory.GetTotalItemCountPermanentOfTier(ItemTier.HallowedTier) >= HallowedThreshold;
                case 3: return CountableItems(inventory) >= LotsThreshold;
                case 4: return IsEliteAspect(EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex));
                default: return false;
            }
        }

        // Whether picking up the given pickup would meet the rule.
        public static bool WouldMeet(int index, Inventory inventory, PickupDef def, UniquePickup pickup)
        {
            // Equipment pickups have no item index, so item stays null and the tier checks below
            // fail through Unity's object-to-bool conversion.
            var item = def.itemIndex != ItemIndex.None ? ItemCatalog.GetItemDef(def.itemIndex) : null;
            bool counted = !pickup.isRental && !pickup.isTempItem;

            switch (index)
            {
                case 0: return counted && LunarCount(inventory, def, pickup) >= LunarThreshold;
                // The pickup itself is added: with 2 meal items held, a third gives 2 + 1 = 3,
                // which meets the threshold of 3.
                case 1: return counted && item && item.tier == ItemTier.FoodTier
                            && inventory.GetTotalItemCountPermanentOfTier(ItemTier.FoodTier) + 1 >= MealThreshold;
                case 2: return counted && item && item.tier == ItemTier.HallowedTier
                            && inventory.GetTotalItemCountPermanentOfTier(ItemTier.HallowedTier) + 1 >= HallowedThreshold;
                case 3: return IsCountable(item) && counted
                            && CountableItems(inventory) + 1 >= LotsThreshold;
                // The aspect rule does not check counted, so a rented or temporary aspect still
                // qualifies.
                case 4: return def.equipmentIndex != EquipmentIndex.None
                            && IsEliteAspect(EquipmentCatalog.GetEquipmentDef(def.equipmentIndex));
                case 5: return def.itemIndex == RoR2Content.Items.LunarTrinket.itemIndex && counted;
                case 6: return counted && def.itemIndex == DLC3Content.Items.WyrmOnHit.itemIndex;
                default: return false;
            }
        }

        // Lunar items plus a held lunar equipment; def, when given, is counted as if picked up.
        private static int LunarCount(Inventory inventory, PickupDef def, UniquePickup pickup)
        {
            int count = inventory.GetTotalItemCountPermanentOfTier(ItemTier.Lunar);
            EquipmentIndex held = inventory.currentEquipmentIndex;
            if (def != null)
            {
                if (def.itemIndex != ItemIndex.None && ItemCatalog.GetItemDef(def.itemIndex).tier == ItemTier.Lunar)
                {
                    count++;
                }
                // Picking up equipment replaces the held one, so the pickup's equipment takes its
                // place instead of adding to it. Holding a lunar equipment and picking up a
                // non-lunar one lowers the count by one.
                if (def.equipmentIndex != EquipmentIndex.None)
                {
                    held = def.equipmentIndex;
                }
            }

            // For example, 2 lunar items plus a held lunar equipment gives 3, which meets the
            // threshold.
            var equipment = EquipmentCatalog.GetEquipmentDef(held);
            if (equipment && equipment.isLunar)
            {
                count++;
            }
            return count;
        }

        private static bool IsEliteAspect(EquipmentDef equipment)
        {
            return equipment && equipment.passiveBuffDef && equipment.passiveBuffDef.isElite;
        }

        private static bool IsCountable(ItemDef item)
        {
            // Hidden, untiered, runtime-assigned and consumed items do not count toward the 50.
            return item && item.tier != ItemTier.AssignedAtRuntime && !item.hidden
                && item.tier != ItemTier.NoTier && !item.isConsumed;
        }

        private static int CountableItems(Inventory inventory)
        {
            int total = 0;
            // Sums the stack counts of every distinct item in acquisition order, so 10 copies of
            // one item add 10.
            var acquisitionOrder = inventory.itemAcquisitionOrder;
            for (int i = 0; i < acquisitionOrder.Count; i++)
            {
                if (IsCountable(ItemCatalog.GetItemDef(acquisitionOrder[i])))
                {
                    total += inventory.GetItemCountPermanent(acquisitionOrder[i]);
                }
            }
            return total;
        }

        /// <summary>
        /// The live list of player controllers, which KarmaTriggerState walks to check every
        /// player's inventory.
        /// </summary>
        public static ReadOnlyCollection<PlayerCharacterMasterController> PlayerControllers =>
            PlayerCharacterMasterController.instances;
    }
}
