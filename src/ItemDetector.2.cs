/*
 * Warns when taking an item or equipment would meet one of the item karma rules. Each bit of an
 * int mask stands for an ItemRules index. The aimed pickup or shop item, and every nearby pickup
 * that would be taken on touch, add their bits. The amounts for distinct trigger ids are summed
 * and capped at the karma still missing, and the phrases for the set bits form the text.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace KarmaWarnings.V2;

/// <summary>Item and equipment conditions.</summary>
internal sealed class ItemDetector : IWarningDetector
{
    private const float TouchRange = 5f;

    /// <summary>
    /// Keyed by the whole mask, so each combination of rules builds its text only once.
    /// </summary>
    private readonly Dictionary<int, string> textByMask = new();

    public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        if (!context.Inventory) return false;
        int mask = AimedMask(context) | NearbyMask(context);
        if (mask == 0) return false;
        int amount = 0;
        // Sums context.AmountFor over the set bits whose id was not already counted. Bits 1 and 6
        // both name CollectMealItems, so only bit 1 adds when both are set.
        for (int i = 0; i < ItemRules.Ids.Length; i++)
            if ((mask & (1 << i)) != 0 && !CountedEarlier(mask, i)) amount += context.AmountFor(ItemRules.Ids[i]);
        // Caps the sum at the room left. With karma 2 below the maximum and 3 summed, the result
        // is 2; at the maximum it is 0, which returns false.
        amount = Mathf.Min(amount, KarmaManager.maxKarma - context.Karma);
        if (amount <= 0) return false;
        warning = new KarmaWarning { Amount = amount, Text = TextFor(mask), Priority = 60 };
        return true;
    }

    // Two rules naming one trigger are one award, so overlapping rules are counted once.
    private static bool CountedEarlier(int mask, int index)
    {
        for (int earlier = 0; earlier < index; earlier++)
            if ((mask & (1 << earlier)) != 0 && ItemRules.Ids[earlier] == ItemRules.Ids[index]) return true;
        return false;
    }

    private static int AimedMask(WarningContext context)
    {
        var target = context.Target;
        if (target.Pickup) return MaskFor(context, target.Pickup.pickup);
        var purchase = target.Purchase;
        // A shop item counts only when it is available, paid in money or lunar coins, and
        // affordable by the player's Interactor.
        if (target.Shop && purchase && purchase.available && IsPaidWithMoney(purchase) && CanAfford(context, purchase))
            return MaskFor(context, target.Shop.CurrentPickup());
        return 0;
    }

    private static bool CanAfford(WarningContext context, PurchaseInteraction purchase)
    {
        var interactor = context.Body.GetComponent<Interactor>();
        return interactor && purchase.CanBeAffordedByInteractor(interactor);
    }

    private static bool IsPaidWithMoney(PurchaseInteraction purchase) =>
        purchase.costType == CostTypeIndex.Money || purchase.costType == CostTypeIndex.LunarCoin;

    private static int NearbyMask(WarningContext context)
    {
        int mask = 0;
        var pickups = InstanceTracker.GetInstancesList<GenericPickupController>();
        var origin = context.Body.corePosition;
        for (int i = 0; i < pickups.Count; i++)
        {
            var pickup = pickups[i];
            // The aimed pickup is skipped here because AimedMask already counted it, whether or
            // not touch would take it.
            if (!pickup || pickup == context.Target.Pickup) continue;
            // Compares squared distances: within 5 units means a squared distance of up to 25.
            if ((pickup.transform.position - origin).sqrMagnitude > TouchRange * TouchRange) continue;
            if (IsTakenOnTouch(context, pickup.pickup)) mask |= MaskFor(context, pickup.pickup);
        }
        return mask;
    }

    private static bool IsTakenOnTouch(WarningContext context, UniquePickup pickup)
    {
        var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
        if (def == null) return false;
        if (def.itemIndex != ItemIndex.None)
        {
            var tier = ItemTierCatalog.GetItemTierDef(ItemCatalog.GetItemDef(def.itemIndex).tier);
            if (tier)
            {
                // ConfirmAll tiers are never taken on touch. ConfirmFirst tiers are taken on touch
                // only once the player already holds that item.
                if (tier.pickupRules == ItemTierDef.PickupRules.ConfirmAll) return false;
                if (tier.pickupRules == ItemTierDef.PickupRules.ConfirmFirst
                    && context.Inventory.GetItemCountEffective(def.itemIndex) <= 0) return false;
            }
        }
        if (def.equipmentIndex != EquipmentIndex.None)
        {
            // Lunar equipment is not taken on touch, and neither is any equipment when the set is
            // full.
            if (EquipmentCatalog.GetEquipmentDef(def.equipmentIndex).isLunar || context.Inventory.EquipmentSetFull()) return false;
        }
        return true;
    }

    private static int MaskFor(WarningContext context, UniquePickup pickup)
    {
        var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
        if (def == null) return 0;
        int mask = 0;
        // Only rules that context.Applies accepts can set a bit.
        for (int i = 0; i < ItemRules.Ids.Length; i++)
            if (context.Applies(ItemRules.Ids[i]) && ItemRules.WouldMeet(i, context.Inventory, def, pickup)) mask |= 1 << i;
        return mask;
    }

    private string TextFor(int mask)
    {
        if (!textByMask.TryGetValue(mask, out string text))
        {
            var sb = new StringBuilder("when you take this and have ");
            bool first = true;
            for (int i = 0; i < ItemRules.Phrases.Length; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                // A mask of 3 gives "when you take this and have 3 Lunar items and 3 Meal items".
                sb.Append(first ? "" : " and ").Append(ItemRules.Phrases[i]);
                first = false;
            }
            text = sb.ToString();
            textByMask[mask] = text;
        }
        return text;
    }
}
