/*
 * Tests of the combat warnings (CombatDetector): the teleporter boss, the kick-outs, the elemental
 * Elder Lemurians, the Alloy Worship Unit and the Lurid Basilica Scavenger, as the player in each
 * scene sees them through the plugin.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace KarmaWarnings.Tests;

public class CombatTests
{
    /// <summary>
    /// Any entity state other than EntityStates.Sconce.Inactive; the sconce tests set it to stand
    /// for a sconce that is no longer inactive, which stops that sconce's warning.
    /// </summary>
    private sealed class Lit : EntityState
    {
    }

    /// <summary>
    /// Each trigger identifier is given with 1, and every Game in this class is built with the
    /// whole list, so one setup serves all six fights.
    /// </summary>
    private static readonly (string, int)[] Fights =
    {
        ("KillBossQuickly", 1), ("KickedOutOfBazaar", 1), ("KickedOutOfCompExchange", 1), ("KilledElementalLemurians", 1),
        ("SuperRoboBallBossBeaten", 1), ("ScavSanctumBeaten", 1),
    };

    // The player stands at the origin aiming along z: a body at (0, 0, z) is aimed at, one at (20, 0, 10) is not.
    private static CharacterBody Enemy(Game game, string bodyName, float x = 0f, float z = 10f, float health = 1f)
    {
        var body = game.Make(bodyName).AddComponent<CharacterBody>();
        body.bodyIndex = BodyCatalog.Register(bodyName);
        body.transform.position = new Vector3(x, 0f, z);
        // The health argument is a fraction of 100: the default 1 gives 100 and 0.95 gives 95,
        // which is why tests later set healthComponent.health directly in these units.
        body.gameObject.AddComponent<HealthComponent>().health = health * 100f;
        return body;
    }

    /// <summary>
    /// Builds a Charging teleporter at the given charge fraction whose boss group stands at 300 of
    /// 1000 health, 30 percent, with one master in its combat squad; the checks below change one of
    /// these at a time.
    /// </summary>
    private static (TeleporterInteraction, BossGroup) Teleporter(Game game, float charge)
    {
        var teleporter = game.Make("Teleporter").AddComponent<TeleporterInteraction>();
        teleporter.activationState = TeleporterInteraction.ActivationState.Charging;
        teleporter.gameObject.AddComponent<HoldoutZoneController>().charge = charge;
        var boss = teleporter.gameObject.AddComponent<BossGroup>();
        teleporter.gameObject.AddComponent<CombatSquad>().members.Add(game.Make("BossMaster").AddComponent<CharacterMaster>());
        boss.totalObservedHealth = 300f;
        boss.totalMaxObservedMaxHealth = 1000f;
        return (teleporter, boss);
    }

    [Fact]
    public void KillingTheTeleporterBossEarlyWarns()
    {
        using var game = new Game(triggers: Fights);
        Teleporter(game, 0.08f);
        // A charge of 0.08 and 30 percent boss health are both under the limits, and nothing needs
        // to be aimed at.
        Assert.Equal("when you kill the boss under 10% charge", game.Aim(null));
    }

    [Fact]
    public void BossWarningHoldsAtOrUnderTenPercentChargeAndHalfHealth()
    {
        using var game = new Game(triggers: Fights);
        var (teleporter, boss) = Teleporter(game, 0.1f);
        // Both limits are inclusive: 0.1 charge with 500 of 1000 health, exactly half, still
        // warns, while 600 (60 percent), 0.12 charge, a Charged teleporter or an empty combat
        // squad each stop it.
        boss.totalObservedHealth = 500f;
        Assert.NotNull(game.Aim(null));

        boss.totalObservedHealth = 600f;
        Assert.Null(game.Aim(null));
        boss.totalObservedHealth = 300f;
        teleporter.GetComponent<HoldoutZoneController>().charge = 0.12f;
        Assert.Null(game.Aim(null));
        teleporter.GetComponent<HoldoutZoneController>().charge = 0.05f;
        teleporter.activationState = TeleporterInteraction.ActivationState.Charged;
        Assert.Null(game.Aim(null));
        teleporter.activationState = TeleporterInteraction.ActivationState.Charging;
        boss.combatSquad.members.Clear();
        Assert.Null(game.Aim(null));
    }

    [Fact]
    public void NewtKicksOutJustBelowFullHealthOrAtFullWhileAimedAndNoBossCheckRunsInTheBazaar()
    {
        using var game = new Game(scene: "bazaar", stageOrder: 0, triggers: Fights);
        // A teleporter at 5 percent charge, which warns on an ordinary stage, gives nothing in the
        // bazaar.
        Teleporter(game, 0.05f);
        Assert.Null(game.Aim(null));

        var newt = Enemy(game, "ShopkeeperBody", x: 20f);
        Assert.Null(game.Aim(null));
        // Off the aim line at x 20, the Newt warns only in a narrow band under full health: 100
        // gives nothing, 99.5 warns and 99 gives nothing again.
        newt.healthComponent.health = 99.5f;
        Assert.Equal("when the Newt kicks you out", game.Aim(null));
        newt.healthComponent.health = 99f;
        Assert.Null(game.Aim(null));

        newt.healthComponent.health = 100f;
        // Once the Newt is on the aim line, full health is enough to warn.
        newt.transform.position = new Vector3(0f, 0f, 10f);
        Assert.Equal("when the Newt kicks you out", game.Aim(null));
    }

    [Fact]
    public void SpexKicksOutAwakeWithANinetyPercentBand()
    {
        using var game = new Game(scene: "computationalexchange", stageOrder: 0, triggers: Fights);
        var spex = game.Make("Exchange").AddComponent<ComputationalExchangeController>();
        // The vendor starts at 95 of 100 and off the aim line; it warns only once isAwake is set,
        // and then 95 warns while 90 and a full 100 do not.
        spex.solusVendorBody = Enemy(game, "SolusVendorBody", x: 20f, health: 0.95f);
        Assert.Null(game.Aim(null));

        spex.isAwake = true;
        Assert.Equal("when SPEX kicks you out", game.Aim(null));
        spex.solusVendorBody.healthComponent.health = 90f;
        Assert.Null(game.Aim(null));
        spex.solusVendorBody.healthComponent.health = 100f;
        Assert.Null(game.Aim(null));
        // Moved onto the aim line at z 30, the vendor warns even at full health.
        spex.solusVendorBody.transform.position = new Vector3(0f, 0f, 30f);
        Assert.Equal("when SPEX kicks you out", game.Aim(null));
    }

    [Fact]
    public void OnlyElementalElderLemuriansWarnWhenAimedAt()
    {
        using var game = new Game(scene: "goolake", stageOrder: 2, triggers: Fights);
        var plain = Enemy(game, "LemurianBruiserBody");
        // A master named without an element gives nothing even while its body sits on the aim
        // line.
        plain.master = game.Make("LemurianBruiserMaster(Clone)").AddComponent<CharacterMaster>();
        Assert.Null(game.Aim(null));

        var ice = Enemy(game, "LemurianBruiserBody", x: 20f);
        ice.master = game.Make("LemurianBruiserMasterIce(Clone)").AddComponent<CharacterMaster>();
        Assert.Null(game.Aim(null));
        // An x offset of 0.5 at distance 40 still counts as aimed, unlike the offset of 20 just
        // before.
        ice.transform.position = new Vector3(0.5f, 0f, 40f);
        Assert.Equal("when you kill both elemental Elder Lemurians", game.Aim(null));
    }

    [Fact]
    public void EggsWarnOnlyUntilTheAlloyWorshipUnitIsSeenInTheScene()
    {
        using var game = new Game(scene: "shipgraveyard", stageOrder: 4, triggers: Fights);
        // Two eggs, only the first on the aim line; the Describe check below counts both.
        Enemy(game, "VultureEggBody");
        Enemy(game, "VultureEggBody", x: 20f);
        Assert.Equal("when you kill the Alloy Worship Unit that six eggs summon", game.Aim(null));

        var unit = Enemy(game, "SuperRoboBallBossBody", z: 30f);
        // Once an Alloy Worship Unit exists in the scene the text drops the eggs part, and after
        // it is destroyed nothing is shown although an egg is still aimed at.
        Assert.Equal("when you kill the Alloy Worship Unit", game.Aim(null));
        Assert.Contains("; 2 Vulture Eggs left, Alloy Worship Unit alive", game.Controller.Describe());
        Object.Destroy(unit.gameObject);
        Assert.Null(game.Aim(null));

        // Loading the scene again starts over, so the egg warning returns.
        Game.LoadScene("shipgraveyard", 4);
        Assert.Equal("when you kill the Alloy Worship Unit that six eggs summon", game.Aim(null));
    }

    [Fact]
    public void FirstBodyUnderTheAimDecidesTheSconceWarning()
    {
        using var game = new Game(scene: "sanctum", stageOrder: 5, triggers: Fights);
        // A single sconce at z 20 that is still Inactive warns.
        var far = Sconce(game, 20f);
        Assert.Equal("when you kill the Scavenger that the Ritual Sconces summon", game.Aim(null));

        var near = Sconce(game, 10f);
        // A lit sconce at z 10 is hit first and silences the warning although the Inactive one
        // stands behind it; swapping the two states brings the warning back.
        near.state = new Lit();
        Assert.Null(game.Aim(null));
        far.state = new Lit();
        near.state = new EntityStates.Sconce.Inactive();
        Assert.NotNull(game.Aim(null));

        // A collider with no CharacterBody at z 5 is hit before both sconces and stops the
        // warning.
        var pillar = game.Make("Pillar").AddComponent<SphereCollider>();
        pillar.transform.position = new Vector3(0f, 0f, 5f);
        Assert.Null(game.Aim(null));
    }

    [Fact]
    public void ScavengerWarnsWhenAimedAtAndEndsTheSconceWarningForTheScene()
    {
        using var game = new Game(scene: "sanctum", stageOrder: 5, triggers: Fights);
        Sconce(game, 10f);
        // The Scavenger at z 30 decides the text although the Inactive sconce is nearer on the aim
        // line.
        var scavenger = Enemy(game, "ScavSanctum2Body", z: 30f);
        Assert.Equal("when you kill the Lurid Basilica Scavenger", game.Aim(null));
        Assert.Contains("; 1 Lurid Basilica boss bodies", game.Controller.Describe());

        // With the Scavenger gone, the Inactive sconce still on the aim line gives nothing: the
        // sconce warning stays off for the rest of the scene.
        Object.Destroy(scavenger.gameObject);
        Assert.Null(game.Aim(null));
    }

    private static EntityStateMachine Sconce(Game game, float z)
    {
        // An x of 0.3 with a sphere radius of 1 keeps the sconce on the aim line, and the state
        // machine named Body starts Inactive, the state the sconce warning needs.
        var sconce = Enemy(game, "Sconce", x: 0.3f, z: z);
        sconce.gameObject.AddComponent<SphereCollider>().radius = 1f;
        var machine = sconce.gameObject.AddComponent<EntityStateMachine>();
        machine.customName = "Body";
        machine.state = new EntityStates.Sconce.Inactive();
        return machine;
    }
}
