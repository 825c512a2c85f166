/*
 * Tests of the item warnings (ItemDetector, ItemRules) and of the triggers that count as earned
 * (KarmaTriggerState), through the plugin: what taking an aimed, bought or touched pickup would
 * meet, and which triggers give no warning for the rest of the run.
 */
using RoR2;
using UnityEngine;
using Xunit;

namespace KarmaWarnings.Tests;

public class ItemAndEarnedTests
{
    /// <summary>
    /// Six item-related trigger ids worth 1 each; the item rules warn only for triggers that exist
    /// in the run.
    /// </summary>
    private static readonly (string, int)[] ItemTriggers =
    {
        ("CollectLunarItems", 1), ("CollectMealItems", 1), ("CollectHallowedItems", 1), ("CollectLotsOfItems", 1),
        ("GetEliteAffix", 1), ("PledgeLoyalty", 1),
    };

    /// <summary>
    /// Registers a new definition on each call, so every call gives a separate item index.
    /// </summary>
    private static ItemDef Item(ItemTier tier, bool hidden = false) => ItemCatalog.Register(new ItemDef { tier = tier, hidden = hidden });

    private static EquipmentDef Equipment(bool lunar = false, bool elite = false) =>
        EquipmentCatalog.Register(new EquipmentDef { isLunar = lunar, passiveBuffDef = new BuffDef { isElite = elite } });

    private static UniquePickup Pickup(ItemDef item) => new UniquePickup(PickupCatalog.Register(new PickupDef { itemIndex = item.itemIndex }));

    private static UniquePickup Pickup(EquipmentDef equipment) =>
        new UniquePickup(PickupCatalog.Register(new PickupDef { equipmentIndex = equipment.equipmentIndex }));

    /// <summary>
    /// The default z of 20 puts the pickup outside touch range; the touch test shows z 4 counts and
    /// z 6 does not.
    /// </summary>
    private static GameObject Dropped(Game game, UniquePickup pickup, float z = 20f)
    {
        var controller = game.Make("GenericPickup").AddComponent<GenericPickupController>();
        controller.pickup = pickup;
        controller.transform.position = new Vector3(0f, 0f, z);
        return controller.gameObject;
    }

    /// <summary>
    /// Only permanent stacks; temporary stacks go through GiveItemTemp so the tests can check that
    /// they are ignored.
    /// </summary>
    private static void Give(Game game, ItemDef item, int count) => game.Inventory.GiveItemPermanent(item.itemIndex, count);

    /// <summary>
    /// Two held Lunar items plus the aimed one make 3, the count the warning names.
    /// </summary>
    [Fact]
    public void TakingAnAimedPickupThatMeetsARuleWarns()
    {
        using var game = new Game(triggers: ItemTriggers);
        var lunar = Item(ItemTier.Lunar);
        Give(game, lunar, 2);
        Assert.Equal("when you take this and have 3 Lunar items", game.Aim(Dropped(game, Pickup(lunar))));
    }

    /// <summary>
    /// One Lunar item, held Lunar equipment and the aimed item make 3, which warns. A Lunar
    /// equipment pickup would replace the held one and leave the count at 2, so it does not warn,
    /// and a rental Lunar item is not counted.
    /// </summary>
    [Fact]
    public void LunarRuleCountsHeldLunarEquipmentWhichAPickedUpEquipmentReplaces()
    {
        using var game = new Game(triggers: ItemTriggers);
        var lunar = Item(ItemTier.Lunar);
        Give(game, lunar, 1);
        game.Inventory.currentEquipmentIndex = Equipment(lunar: true).equipmentIndex;
        Assert.NotNull(game.Aim(Dropped(game, Pickup(lunar))));
        Assert.Null(game.Aim(Dropped(game, Pickup(Equipment(lunar: true)))));

        var rented = Pickup(lunar);
        rented.isRental = true;
        Assert.Null(game.Aim(Dropped(game, rented)));
    }

    /// <summary>
    /// Karma 0 keeps the room left to rise large, so only the thresholds decide. Hallowed has 4
    /// temporary and 3 permanent stacks; only 3 + 1 = 4 counts, below 5, until one more permanent
    /// stack makes 5. The total is 40 + 3 common, 2 meal and 4 hallowed, which makes 49, and the
    /// pickup makes 50; the 10 hidden stacks are left out and a hidden pickup adds nothing.
    /// </summary>
    [Fact]
    public void EachItemRuleMeetsItsThresholdWithPermanentStacksOnly()
    {
        using var game = new Game(karma: 0, triggers: ItemTriggers);
        var meal = Item(ItemTier.FoodTier);
        var hallowed = Item(ItemTier.HallowedTier);
        var common = Item(ItemTier.Tier1);
        Give(game, meal, 2);
        game.Inventory.GiveItemTemp(hallowed.itemIndex, 4);
        Give(game, hallowed, 3);
        Give(game, common, 40);
        Give(game, Item(ItemTier.Tier1, hidden: true), 10);

        Assert.Equal("when you take this and have 3 Meal items", game.Aim(Dropped(game, Pickup(meal))));
        Assert.Equal("when you take this and have Sautéed Worms", game.Aim(Dropped(game, Pickup(DLC3Content.Items.WyrmOnHit))));
        Assert.Null(game.Aim(Dropped(game, Pickup(hallowed))));
        Give(game, hallowed, 1);
        Assert.Equal("when you take this and have 5 Hallowed items", game.Aim(Dropped(game, Pickup(hallowed))));
        Give(game, common, 3);
        Assert.Null(game.Aim(Dropped(game, Pickup(Item(ItemTier.Tier1, hidden: true)))));
        Assert.Equal("when you take this and have 50 items", game.Aim(Dropped(game, Pickup(common))));

        var aspect = Pickup(Equipment(elite: true));
        aspect.isTempItem = true;
        // An Elite equipment warns even when it is flagged as a temporary item, and a plain
        // equipment does not.
        Assert.Equal("when you take this and have an Elite Aspect", game.Aim(Dropped(game, aspect)));
        Assert.Null(game.Aim(Dropped(game, Pickup(Equipment()))));
    }

    /// <summary>
    /// At Karma 5 with a maximum of 8 (the dump shows karma 2/8), the room left is 3. Sautéed Worms
    /// lying at z 3 is in touch range and joins the meal warning, yet the amount stays 1, so both
    /// rules meet one trigger that counts once. The beads meet three triggers worth 1 each, making
    /// 3; at Karma 6 the room left of 2 caps the amount at 2.
    /// </summary>
    [Fact]
    public void RulesJoinAndATriggerCountsOnceCappedAtTheRoomLeft()
    {
        using var game = new Game(karma: 5, triggers: ItemTriggers);
        var lunar = Item(ItemTier.Lunar);
        var meal = Item(ItemTier.FoodTier);
        Give(game, lunar, 2);
        Give(game, meal, 2);
        Dropped(game, Pickup(DLC3Content.Items.WyrmOnHit), z: 3f);

        Assert.Equal("when you take this and have 3 Meal items and Sautéed Worms", game.Aim(Dropped(game, Pickup(meal))));
        Assert.Equal(1, game.Controller.Current.Amount);

        var beads = Dropped(game, Pickup(RoR2Content.Items.LunarTrinket));
        Assert.Equal("when you take this and have 3 Lunar items and Beads of Fealty and Sautéed Worms", game.Aim(beads));
        Assert.Equal(3, game.Controller.Current.Amount);
        game.Manager.NetworkactualKarma = 6;
        game.Aim(beads);
        Assert.Equal(2, game.Controller.Current.Amount);
    }

    /// <summary>
    /// The item costs 25 and the player starts with no money, so there is no warning. Afterwards
    /// the sale must be available, must not be paid in health, and its coin or money cost must be
    /// met.
    /// </summary>
    [Fact]
    public void ShopItemCountsWhenAvailablePaidInMoneyOrCoinsAndAffordable()
    {
        using var game = new Game(triggers: ItemTriggers);
        var lunar = Item(ItemTier.Lunar);
        Give(game, lunar, 2);
        var shop = game.Make("ShopTerminal");
        shop.AddComponent<ShopTerminalBehavior>().pickup = Pickup(lunar);
        var purchase = shop.AddComponent<PurchaseInteraction>();
        purchase.cost = 25;
        Assert.Null(game.Aim(shop));

        game.Master.money = 25;
        Assert.NotNull(game.Aim(shop));
        purchase.available = false;
        Assert.Null(game.Aim(shop));
        purchase.available = true;
        purchase.costType = CostTypeIndex.PercentHealth;
        Assert.Null(game.Aim(shop));
        purchase.costType = CostTypeIndex.LunarCoin;
        Assert.Null(game.Aim(shop));
        game.Master.lunarCoins = 25;
        Assert.NotNull(game.Aim(shop));
    }

    /// <summary>
    /// Aiming at nothing leaves only touched pickups; z 4 is in range and z 6 is not.
    /// </summary>
    [Fact]
    public void PickupWithinTouchRangeCountsUnlessItNeedsConfirming()
    {
        using var game = new Game(triggers: ItemTriggers);
        var lunar = Item(ItemTier.Lunar);
        Give(game, lunar, 2);
        ItemTierCatalog.Register(new ItemTierDef { tier = ItemTier.Lunar, pickupRules = ItemTierDef.PickupRules.Default });
        var touched = Dropped(game, Pickup(lunar), z: 6f);
        Assert.Null(game.Aim(null));
        touched.transform.position = new Vector3(0f, 0f, 4f);
        Assert.NotNull(game.Aim(null));

        // ConfirmAll never counts a touch. ConfirmFirst counts one only when the item is already
        // held, and a temporary stack is enough for that, as the steps below show.
        ItemTierCatalog.Register(new ItemTierDef { tier = ItemTier.Lunar, pickupRules = ItemTierDef.PickupRules.ConfirmAll });
        Assert.Null(game.Aim(null));
        ItemTierCatalog.Register(new ItemTierDef { tier = ItemTier.Lunar, pickupRules = ItemTierDef.PickupRules.ConfirmFirst });
        Assert.NotNull(game.Aim(null));
        var other = Item(ItemTier.Lunar);
        touched.GetComponent<GenericPickupController>().pickup = Pickup(other);
        Assert.Null(game.Aim(null));
        game.Inventory.GiveItemTemp(other.itemIndex, 1);
        Assert.NotNull(game.Aim(null));
        // Back to Default, so the equipment steps below depend only on touch.
        ItemTierCatalog.Register(new ItemTierDef { tier = ItemTier.Lunar, pickupRules = ItemTierDef.PickupRules.Default });

        // A touched Lunar equipment is expected to give no warning, while an Elite one warns until
        // some equipment is already held.
        touched.GetComponent<GenericPickupController>().pickup = Pickup(Equipment(lunar: true));
        Assert.Null(game.Aim(null));
        touched.GetComponent<GenericPickupController>().pickup = Pickup(Equipment(elite: true));
        Assert.Equal("when you take this and have an Elite Aspect", game.Aim(null));
        game.Inventory.currentEquipmentIndex = Equipment().equipmentIndex;
        Assert.Null(game.Aim(null));
    }

    [Fact]
    public void TriggerEarnedOnItsHomeStageGivesNoWarningUntilANewRun()
    {
        // The run starts on the arena stage at order 0, and the arena triggers then count as
        // earned there; after moving to golemplains the arena exit gives no warning.
        using var game = new Game(scene: "arena", stageOrder: 0, triggers: WarningTests.Arena);
        game.Manager.NetworkactualKarma = 3;
        Game.LoadScene("golemplains", 1);
        var exit = WarningTests.Exit(game, "PORTAL_ARENA_CONTEXT");
        Assert.Null(game.Aim(exit));

        // Destroying the run and starting a new one clears what counts as earned, so the exit
        // warns again.
        Object.Destroy(game.Run.gameObject);
        game.Make("NewRun").AddComponent<Run>().StartRun();
        Assert.NotNull(game.Aim(exit));
    }

    [Fact]
    public void CompletedOrWorldReadTriggersAreEarnedButRepeatableOnesNever()
    {
        using var game = new Game(triggers: ItemTriggers);
        var champRush = game.Manager.AddTrigger("BeatChampRushReaper", 1);
        var lunar = Item(ItemTier.Lunar);
        var exit = WarningTests.Exit(game, "PORTAL_CHAMP_RUSH_CONTEXT");
        Assert.Equal("when you kill the Anima Harvester", game.Aim(exit));

        // A completed trigger counts as earned until it is marked repeatable.
        game.Manager.FindInstancedTrigger(champRush.karmaTriggerIndex).isComplete = true;
        Assert.Null(game.Aim(exit));
        game.Manager.FindInstancedTrigger(champRush.karmaTriggerIndex).repeatable = true;
        Assert.NotNull(game.Aim(exit));

        // Describe lists every trigger in the run by id with its reward; the repeatable
        // BeatChampRushReaper carries no earned mark here.
        game.Make("DLC4").AddComponent<DLC4ProgressionController>().ReaperBossDefeated = true;
        game.Manager.AddTrigger("DefeatSolusHeart", 1);
        Assert.Equal("BeatChampRushReaper +1, CollectHallowedItems +1, CollectLotsOfItems +1, CollectLunarItems +1, CollectMealItems +1, "
            + "DefeatSolusHeart +1, GetEliteAffix +1, PledgeLoyalty +1", KarmaTriggerState.Describe());

        Give(game, lunar, 2);
        var pickup = Dropped(game, Pickup(lunar));
        Assert.NotNull(game.Aim(pickup));
        // Another player master already holding 3 Lunar items marks CollectLunarItems as earned,
        // so the aimed pickup stops warning.
        var otherPlayer = game.Make("OtherPlayerMaster");
        otherPlayer.AddComponent<Inventory>().GiveItemPermanent(lunar.itemIndex, 3);
        otherPlayer.AddComponent<CharacterMaster>();
        otherPlayer.AddComponent<PlayerCharacterMasterController>();
        Assert.Null(game.Aim(pickup));
        Assert.Contains("CollectLunarItems +1 (earned)", KarmaTriggerState.Describe());
    }
}
