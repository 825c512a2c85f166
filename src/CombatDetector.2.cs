/*
 * Warns about encounters tied to karma triggers: hitting the Newt or SPEX vendors, the elemental
 * Elder Lemurians, the egg-summoned Alloy Worship Unit, and a teleporter boss brought low early.
 * TryGetWarning picks a check by scene name. The two vendor scenes return their own result
 * directly. Every other scene reaches the teleporter check, including goolake and shipgraveyard
 * when their own check makes no warning. Body indices are resolved lazily into fields, and the
 * per-scene state resets whenever context.SceneHandle changes. Describe builds a status line from
 * the same lookups, and IsAimingAt decides aim for the body checks.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace KarmaWarnings.V2;

/// <summary>Combat and encounter conditions: the holdout bosses, Newt, SPEX, Elder Lemurians, AWU.</summary>
internal sealed class CombatDetector : IWarningDetector
{
    private const float QuickKillChargeFraction = 0.1f;
    private const float BossHealthFractionToWarn = 0.5f;
    private const float NewtKickHealthFraction = 0.99f;
    private const float SpexKickHealthFraction = 0.9f;
    private const float AimDistance = 80f;
    private const float AimToleranceDegrees = 4f;

    private static readonly string[] BossIds = { KarmaTriggers.KillBossQuickly };
    private static readonly string[] NewtIds = { KarmaTriggers.KickedOutOfBazaar };
    private static readonly string[] SpexIds = { KarmaTriggers.KickedOutOfCompExchange };
    private static readonly string[] LemurianIds = { KarmaTriggers.KilledElementalLemurians };
    private static readonly string[] AwuIds = { KarmaTriggers.SuperRoboBallBossBeaten };

    /// <summary>
    /// BodyIndex.None means not yet resolved; Lookup fills these fields on first use.
    /// </summary>
    private BodyIndex newtIndex = BodyIndex.None;
    private BodyIndex awuIndex = BodyIndex.None;
    private BodyIndex eggIndex = BodyIndex.None;
    /// <summary>
    /// Holds a verdict per body, taken from its master's name. ElementalLemurians clears it on a
    /// scene change, so bodies from earlier scenes do not pile up.
    /// </summary>
    private readonly Dictionary<CharacterBody, bool> elementalByBody = new();
    private int elementalSceneHandle = -1;
    private int awuSceneHandle = -1;
    /// <summary>
    /// Latches true once the AWU body is found in the current scene, and resets only when the scene
    /// handle changes.
    /// </summary>
    private bool awuSeen;

    public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
    {
        switch (context.SceneName)
        {
            case "bazaar":
                return Newt(context, out warning);
            case "computationalexchange":
                return Spex(context, out warning);
            case "goolake":
                if (ElementalLemurians(context, out warning)) return true;
                break;
            case "shipgraveyard":
                if (AlloyWorshipUnit(context, out warning)) return true;
                break;
        }
        return TeleporterBoss(context, out warning);
    }

    // Under 10% charge with the boss below half health.
    private static bool TeleporterBoss(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        var teleporter = TeleporterInteraction.instance;
        // Needs a live, uncharged teleporter that has both a holdout zone and a boss group.
        if (!teleporter || teleporter.isCharged || !teleporter.holdoutZoneController || !teleporter.bossGroup) return false;
        var boss = teleporter.bossGroup;
        // Empty squads and zero max health are rejected here, before the division below.
        if (!boss.combatSquad || boss.combatSquad.memberCount == 0 || boss.totalMaxObservedMaxHealth <= 0f) return false;
        // Both limits are inclusive. Charge 0.10 with the boss at 500 of 1000 health still warns;
        // charge 0.11 or health 501 does not.
        if (teleporter.chargeFraction > QuickKillChargeFraction) return false;
        if (boss.totalObservedHealth / boss.totalMaxObservedMaxHealth > BossHealthFractionToWarn) return false;
        return context.TryMake("when you kill the boss under 10% charge", 80, BossIds, false, out warning);
    }

    private bool Newt(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        // FindBody returns the first live body with the resolved index, or null if there is none.
        var newt = FindBody(Lookup(ref newtIndex, "ShopkeeperBody"));
        if (!newt) return false;
        float health = newt.healthComponent.healthFraction;
        // Warns only in a narrow band. Health 0.995 warns even without aim, full health warns only
        // while aiming at the Newt, and 0.99 or below never warns.
        if (health <= NewtKickHealthFraction) return false;
        if (health >= 1f && !IsAimingAt(context.Body, newt)) return false;
        return context.TryMake("when the Newt kicks you out", 80, NewtIds, false, out warning);
    }

    private static bool Spex(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        var exchange = ComputationalExchangeController.instance;
        // SPEX must be awake as well as present.
        if (!exchange || !exchange.solusVendorBody || !exchange.isAwake) return false;
        var spex = exchange.solusVendorBody;
        float health = spex.healthComponent.healthFraction;
        // Same banding as the Newt, with a wider margin: above 0.9 and below full health warns
        // without aim, and full health needs aim.
        if (health <= SpexKickHealthFraction) return false;
        if (health >= 1f && !IsAimingAt(context.Body, spex)) return false;
        return context.TryMake("when SPEX kicks you out", 80, SpexIds, false, out warning);
    }

    private bool ElementalLemurians(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        // A new scene handle invalidates every cached body verdict.
        if (elementalSceneHandle != context.SceneHandle)
        {
            elementalSceneHandle = context.SceneHandle;
            elementalByBody.Clear();
        }
        // Only aim decides; the Lemurians' health is not read.
        if (!IsAimingAtElementalLemurian(context.Body)) return false;
        return context.TryMake("when you kill both elemental Elder Lemurians", 80, LemurianIds, false, out warning);
    }

    private bool IsAimingAtElementalLemurian(CharacterBody player)
    {
        var bodies = CharacterBody.readOnlyInstancesList;
        for (int i = 0; i < bodies.Count; i++)
        {
            var body = bodies[i];
            if (body && IsElementalLemurian(body) && IsAimingAt(player, body)) return true;
        }
        return false;
    }

    private bool IsElementalLemurian(CharacterBody body)
    {
        // False verdicts are cached as well, so each body's master name is tested once.
        if (elementalByBody.TryGetValue(body, out bool cached)) return cached;
        var master = body.master;
        // A body without a master is not cached, so it is tested again on the next call.
        if (!master) return false;
        cached = IsElementalLemurianMaster(master.name);
        elementalByBody[body] = cached;
        return cached;
    }

    /// <summary>
    /// Matches by name prefix, so names that continue after Fire or Ice also count.
    /// </summary>
    private static bool IsElementalLemurianMaster(string name) =>
        name.StartsWith("LemurianBruiserMasterFire") || name.StartsWith("LemurianBruiserMasterIce");

    // Destroying all six eggs spawns the AWU; once the body has been seen the eggs mean nothing.
    private bool AlloyWorshipUnit(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        // Resetting on a new scene handle lets the eggs warn again when the stage is entered anew.
        if (awuSceneHandle != context.SceneHandle)
        {
            awuSceneHandle = context.SceneHandle;
            awuSeen = false;
        }
        var awu = FindBody(Lookup(ref awuIndex, "SuperRoboBallBossBody"));
        // Once the body has been seen, the eggs stop warning for the rest of the scene, even after
        // the AWU dies.
        if (awu) awuSeen = true;
        // While the AWU is alive, only aiming at it warns. Short-circuiting means TryMake is not
        // called when the aim test fails.
        if (awu) return IsAimingAt(context.Body, awu) && context.TryMake("when you kill the Alloy Worship Unit", 80, AwuIds, false, out warning);
        return !awuSeen && IsAimingAtEgg(context.Body) && context.TryMake("when you kill the Alloy Worship Unit that six eggs summon", 80, AwuIds, false, out warning);
    }

    private bool IsAimingAtEgg(CharacterBody player)
    {
        var egg = Lookup(ref eggIndex, "VultureEggBody");
        // If the catalog has no egg body, no egg is ever matched.
        if (egg == BodyIndex.None) return false;
        var bodies = CharacterBody.readOnlyInstancesList;
        for (int i = 0; i < bodies.Count; i++)
        {
            var body = bodies[i];
            if (body && body.bodyIndex == egg && IsAimingAt(player, body)) return true;
        }
        return false;
    }

    public string Describe(WarningContext context)
    {
        // Makes no warning, but it does fill the index fields and the elemental cache as a side
        // effect.
        var sb = new StringBuilder();
        var teleporter = TeleporterInteraction.instance;
        if (teleporter)
        {
            // P0 shows a fraction as a whole percentage, so 0.05 appears as about 5%.
            sb.Append($"teleporter {teleporter.activationState} at {teleporter.chargeFraction:P0}");
            var boss = teleporter.bossGroup;
            // Same guard as TeleporterBoss, so the division is never by zero.
            if (boss && boss.combatSquad && boss.combatSquad.memberCount > 0 && boss.totalMaxObservedMaxHealth > 0f)
                sb.Append($", boss at {boss.totalObservedHealth / boss.totalMaxObservedMaxHealth:P0}");
        }
        else sb.Append("no teleporter");
        switch (context.SceneName)
        {
            case "bazaar":
                var newt = FindBody(Lookup(ref newtIndex, "ShopkeeperBody"));
                sb.Append(newt ? $"; Newt at {newt.healthComponent.healthFraction:P1}" : "; no Newt found");
                break;
            case "computationalexchange":
                var exchange = ComputationalExchangeController.instance;
                sb.Append(exchange && exchange.solusVendorBody
                    ? $"; SPEX awake={exchange.isAwake} at {exchange.solusVendorBody.healthComponent.healthFraction:P1}"
                    : "; no SPEX found");
                break;
            case "goolake":
                var masters = new List<string>();
                foreach (var body in CharacterBody.readOnlyInstancesList)
                    if (body && body.master && body.master.name.Contains("LemurianBruiser")) masters.Add(body.master.name + (IsElementalLemurian(body) ? " (elemental)" : ""));
                sb.Append(masters.Count > 0 ? "; Elder Lemurian masters: " + string.Join(", ", masters) : "; no Elder Lemurians");
                break;
            case "shipgraveyard":
                var egg = Lookup(ref eggIndex, "VultureEggBody");
                int eggCount = 0;
                foreach (var body in CharacterBody.readOnlyInstancesList)
                    if (body && egg != BodyIndex.None && body.bodyIndex == egg) eggCount++;
                bool awuHere = FindBody(Lookup(ref awuIndex, "SuperRoboBallBossBody"));
                sb.Append($"; {eggCount} Vulture Eggs left, Alloy Worship Unit {(awuHere ? "alive" : "not here")}");
                break;
        }
        return sb.ToString();
    }

    // Body indices are looked up once and cached in the given field.
    private static BodyIndex Lookup(ref BodyIndex cached, string bodyName)
    {
        // A failed lookup leaves the field at None, so the catalog is queried again on later
        // calls.
        if (cached == BodyIndex.None) cached = BodyCatalog.FindBodyIndex(bodyName);
        return cached;
    }

    private static CharacterBody FindBody(BodyIndex index)
    {
        if (index == BodyIndex.None) return null;
        var bodies = CharacterBody.readOnlyInstancesList;
        for (int i = 0; i < bodies.Count; i++)
            if (bodies[i] && bodies[i].bodyIndex == index) return bodies[i];
        return null;
    }

    // The tolerance widens by the angle the target's radius covers at its distance.
    private static bool IsAimingAt(CharacterBody player, CharacterBody target)
    {
        // A body without an input bank has no aim, so it is never aiming at anything.
        if (!player.inputBank) return false;
        var toTarget = target.corePosition - player.inputBank.aimOrigin;
        float distance = toTarget.magnitude;
        // Nothing beyond 80 units counts. Under 0.01 units the offset is too short to give a
        // meaningful angle.
        if (distance > AimDistance || distance < 0.01f) return false;
        // A radius of 2 at distance 20 adds atan(0.1), about 5.7 degrees, for a tolerance near
        // 9.7. At 80 units the same radius adds only about 1.4 degrees.
        float tolerance = AimToleranceDegrees + Mathf.Atan(target.radius / distance) * Mathf.Rad2Deg;
        return Vector3.Angle(player.inputBank.aimDirection, toTarget) <= tolerance;
    }
}
