/*
 * Warns before taking an item that would add karma. It combines bits for the aimed pickup or shop
 * item with bits for pickups close enough to be taken on touch. Each set bit stands for one entry
 * in ItemRules.Ids. The amounts are added up with each id counted once and capped at the karma
 * left below the maximum. The warning text is built from the phrases of the set bits and cached
 * for each mask.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace KarmaWarnings
{
    /// <summary>
    /// Items whose collection would add karma, capped at the maximum.
    ///
    /// What is aimed at, what a shop terminal would deliver, and what is standing close
    /// enough to be taken on touch.
    /// </summary>
    sealed class ItemDetector : IWarningDetector
    {
        const float TouchRange = 5f;
        /// <summary>
        /// Maps each bit mask to its finished warning text, so the text is built once per
        /// combination.
        /// </summary>
        readonly Dictionary<int, string> textByMask = new Dictionary<int, string>();

        public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
        {
            warning = default;
            if (!context.Inventory) return false;

            // Bit i set means rule i applies and would be met by an aimed or nearby pickup.
            int mask = AimedMask(context) | NearbyMask(context);
            if (mask == 0) return false;

            // Adds the amount for each set bit, skipping ids that an earlier set bit already
            // counted.
            int total = 0;
            for (int i = 0; i < ItemRules.Ids.Length; i++)
                if ((mask & (1 << i)) != 0 && !CountedEarlier(mask, i))
                    total += context.AmountFor(ItemRules.Ids[i]);

            // Example: with 10 points left below maxKarma and rules adding up to 25, the warning
            // shows 10. With none left, it gives no warning.
            total = Mathf.Min(total, KarmaManager.maxKarma - context.Karma);
            if (total <= 0) return false;

            warning = new KarmaWarning
            {
                Amount = total,
                Text = TextFor(mask),
                Priority = 60,
            };
            return true;
        }

        /// <summary>
        /// Two entries may name the same id with different conditions; an id met by
        /// several of them is counted only once.
        /// </summary>
        static bool CountedEarlier(int mask, int index)
        {
            // Looks for a lower set bit with the same id. Only the first bit with a given id adds
            // its amount.
            for (int i = 0; i < index; i++)
                if ((mask & (1 << i)) != 0 && ItemRules.Ids[i] == ItemRules.Ids[index])
                    return true;
            return false;
        }

        // ---- what is aimed at --------------------------------------------

        static int AimedMask(WarningContext context)
        {
            AimedTarget target = context.Target;

            // A pickup takes precedence over a shop terminal.
            if (target.Pickup) return MaskFor(context, target.Pickup.pickup);

            var purchase = target.Purchase;
            // A shop item is counted only if it is available, costs money or lunar coins, and the
            // player can afford it now.
            return target.Shop && purchase && purchase.available && IsPaidWithMoney(purchase) && CanAfford(context, purchase)
                ? MaskFor(context, target.Shop.CurrentPickup())
                : 0;
        }

        /// <summary>
        /// Whether the player's interactor can afford the purchase.
        /// </summary>
        static bool CanAfford(WarningContext context, PurchaseInteraction purchase)
        {
            // Without an Interactor on the body, nothing counts as affordable.
            Interactor interactor = context.Body.GetComponent<Interactor>();
            return interactor && purchase.CanBeAffordedByInteractor(interactor);
        }

        static bool IsPaidWithMoney(PurchaseInteraction purchase) =>
            purchase.costType == CostTypeIndex.Money || purchase.costType == CostTypeIndex.LunarCoin;

        // ---- what would be taken, and where ------------------------------

        static int NearbyMask(WarningContext context)
        {
            int mask = 0;
            // Checks every tracked pickup against the player's core position.
            List<GenericPickupController> pickups = InstanceTracker.GetInstancesList<GenericPickupController>();
            Vector3 from = context.Body.corePosition;

            for (int i = 0; i < pickups.Count; i++)
            {
                GenericPickupController pickup = pickups[i];
                // The aimed pickup is already covered by AimedMask.
                if (!pickup || pickup == context.Target.Pickup) continue;
                // Compares squared distances, so anything within 5 units is in range without
                // taking a square root.
                if ((pickup.transform.position - from).sqrMagnitude > TouchRange * TouchRange) continue;
                if (!IsTakenOnTouch(context, pickup.pickup)) continue;

                mask |= MaskFor(context, pickup.pickup);
            }
            return mask;
        }

        static bool IsTakenOnTouch(WarningContext context, UniquePickup pickup)
        {
            // A pickup with no catalog entry is never treated as taken on touch.
            PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null) return false;

            if (def.itemIndex != ItemIndex.None)
            {
                ItemTierDef tier = ItemTierCatalog.GetItemTierDef(ItemCatalog.GetItemDef(def.itemIndex).tier);
                if (tier)
                {
                    // Tiers that confirm every pickup are never taken by touch; those that confirm the first only for a duplicate.
                    if (tier.pickupRules == ItemTierDef.PickupRules.ConfirmAll) return false;
                    if (tier.pickupRules == ItemTierDef.PickupRules.ConfirmFirst &&
                        context.Inventory.GetItemCountEffective(def.itemIndex) <= 0) return false;
                }
            }

            // Checked separately from items, so a pickup with both an item and equipment must pass
            // both tests.
            if (def.equipmentIndex != EquipmentIndex.None)
            {
                // Lunar equipment, or any equipment once the set is full, is not taken by touch.
                if (EquipmentCatalog.GetEquipmentDef(def.equipmentIndex).isLunar || context.Inventory.EquipmentSetFull())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// One bit per rule that applies and that taking the pickup would meet.
        /// </summary>
        static int MaskFor(WarningContext context, UniquePickup pickup)
        {
            PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null) return 0;

            int mask = 0;
            // Bit i is set only when rule i applies in this context and taking this pickup would
            // meet it.
            for (int i = 0; i < ItemRules.Ids.Length; i++)
                if (context.Applies(ItemRules.Ids[i]) && ItemRules.WouldMeet(i, context.Inventory, def, pickup))
                    mask |= 1 << i;
            return mask;
        }

        // ---- wording -----------------------------------------------------

        /// <summary>Memoised per mask: the phrase set is tiny, the strings are assembled often.</summary>
        string TextFor(int mask)
        {
            if (!textByMask.TryGetValue(mask, out string text))
            {
                var sb = new StringBuilder("when you take this and have ");
                bool first = true;
                for (int i = 0; i < ItemRules.Phrases.Length; i++)
                {
                    if ((mask & (1 << i)) == 0) continue;
                    // Example: a mask with bits 0 and 2 set gives "when you take this and have "
                    // followed by phrase 0, " and ", then phrase 2. Phrases are matched to bits by
                    // the same index as Ids.
                    sb.Append(first ? "" : " and ").Append(ItemRules.Phrases[i]);
                    first = false;
                }
                text = sb.ToString();
                textByMask[mask] = text;
            }
            return text;
        }
    }
}
