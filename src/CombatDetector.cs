/*
 * Gives warnings for kills and kick-outs that add karma, choosing a check by scene name. The
 * bazaar and exchange checks return their result directly, so the teleporter boss check never runs
 * in those scenes. In the other listed scenes, the boss check runs only when the scene's own check
 * gives no warning. Per-scene flags and caches are reset whenever the scene handle changes. Body
 * indexes are looked up by name once and cached. Describe builds a status line for diagnostics
 * from the same lookups.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KarmaWarnings
{
    /// <summary>
    /// Kills and kick-outs karma is won and lost through.
    ///
    /// - Killing the teleporter boss under 10% charge.
    /// - Being kicked out of the Bazaar by the Newt, or out of the exchange by SPEX.
    /// - Killing both elemental Elder Lemurians.
    /// - Killing the Alloy Worship Unit.
    /// - Killing the Lurid Basilica Scavenger.
    /// </summary>
    sealed class CombatDetector : IWarningDetector
    {
        /// <summary>
        /// Each array holds one id and is passed to context.TryMake together with the warning text.
        /// </summary>
        static readonly string[] BossIds = { KarmaTriggers.KillBossQuickly };
        static readonly string[] NewtIds = { KarmaTriggers.KickedOutOfBazaar };
        static readonly string[] SpexIds = { KarmaTriggers.KickedOutOfCompExchange };
        static readonly string[] LemurianIds = { KarmaTriggers.KilledElementalLemurians };
        static readonly string[] AwuIds = { KarmaTriggers.SuperRoboBallBossBeaten };
        static readonly string[] SanctumIds = { KarmaTriggers.ScavSanctumBeaten };

        /// <summary>
        /// Kept in step with sanctumIndexes: the name at position i is looked up into slot i.
        /// </summary>
        static readonly string[] SanctumBodyNames = { "ScavSanctum1Body", "ScavSanctum2Body", "ScavSanctum3Body" };

        /// <summary>
        /// Matches the "under 10% charge" in the boss text; the boss warning also waits until the
        /// boss group is at or below half health.
        /// </summary>
        const float QuickKillChargeFraction = 0.1f;
        const float BossHealthFractionToWarn = 0.5f;

        // Tolerances keep damage already in flight from counting.
        const float NewtKickHealthFraction = 0.99f;
        const float SpexKickHealthFraction = 0.9f;

        /// <summary>
        /// Limits both the cone test in IsAimingAt and the raycast length. RaycastNonAlloc keeps no
        /// more hits than the buffer holds.
        /// </summary>
        const float AimDistance = 80f;
        const int AimHitCapacity = 32;
        const float AimToleranceDegrees = 4f;
        /// <summary>
        /// One static buffer is shared by every raycast, so its contents are valid only inside
        /// FirstBodyUnderAim.
        /// </summary>
        static readonly RaycastHit[] aimHits = new RaycastHit[AimHitCapacity];

        /// <summary>
        /// These start as None and are filled in by Lookup the first time each is needed.
        /// </summary>
        BodyIndex newtIndex = BodyIndex.None, awuIndex = BodyIndex.None, eggIndex = BodyIndex.None;
        readonly BodyIndex[] sanctumIndexes = { BodyIndex.None, BodyIndex.None, BodyIndex.None };
        /// <summary>
        /// Caches the elemental check for each body. It is cleared when the scene changes, so it
        /// only holds bodies from the current scene.
        /// </summary>
        readonly Dictionary<CharacterBody, bool> elementalByBody = new Dictionary<CharacterBody, bool>();
        /// <summary>
        /// A value of -1 makes sure the first call in any scene resets that scene's state.
        /// </summary>
        int elementalSceneHandle = -1, awuSceneHandle = -1, sanctumSceneHandle = -1;

        /// <summary>
        /// Once the boss has been seen in this scene, the egg and sconce warnings stay off, even
        /// after the boss has died.
        /// </summary>
        bool awuSeen, sanctumBossSeen;
        BodyIndex sconceIndex = BodyIndex.None;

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
                case "sanctum":
                    if (SanctumBoss(context, out warning)) return true;
                    break;
            }

            // Used for every scene not listed above, and as the fallback when a listed scene's
            // check gives no warning.
            return TeleporterBoss(context, out warning);
        }

        static bool TeleporterBoss(WarningContext context, out KarmaWarning warning)
        {
            warning = default;
            TeleporterInteraction tele = TeleporterInteraction.instance;
            // A charged teleporter, or one without a holdout zone or boss group, has no quick kill
            // to warn about.
            if (!tele || tele.isCharged || !tele.holdoutZoneController || !tele.bossGroup) return false;

            // Only while a boss is actually present.
            BossGroup boss = tele.bossGroup;
            // Also makes sure the health ratio below never divides by zero.
            if (!boss.combatSquad || boss.combatSquad.memberCount == 0 || boss.totalMaxObservedMaxHealth <= 0f)
                return false;

            // Example: at 8% charge with the boss at 300 of 1000 health (0.3), both tests pass and
            // the warning is made. At 12% charge it stops here.
            if (tele.chargeFraction > QuickKillChargeFraction) return false;
            if (boss.totalObservedHealth / boss.totalMaxObservedMaxHealth > BossHealthFractionToWarn)
                return false;

            return context.TryMake("when you kill the boss under 10% charge", 80, BossIds, false, out warning);
        }

        // ---- Scavengers in Sunken Tombs --------------------------------------

        bool SanctumBoss(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            // Entering a new scene clears the seen flag, so the sconce warning can show again.
            if (sanctumSceneHandle != context.SceneHandle)
            {
                sanctumSceneHandle = context.SceneHandle;
                sanctumBossSeen = false;
            }

            CharacterBody scavenger = null;
            // Stops at the first live scavenger of any of the three body types.
            for (int i = 0; i < sanctumIndexes.Length && !scavenger; i++)
                scavenger = FindBody(Lookup(ref sanctumIndexes[i], SanctumBodyNames[i]));

            if (scavenger) sanctumBossSeen = true;

            if (scavenger)
                return IsAimingAt(context.Body, scavenger)
                    && context.TryMake("when you kill the Lurid Basilica Scavenger", 80, SanctumIds, false, out warning);

            // Before any scavenger has appeared, aiming at an unlit sconce gives the warning for
            // the scavenger it would summon.
            return !sanctumBossSeen && IsAimingAtUnlitSconce(context.Body)
                && context.TryMake("when you kill the Scavenger that the Ritual Sconces summon", 80, SanctumIds, false, out warning);
        }

        bool IsAimingAtUnlitSconce(CharacterBody player)
        {
            BodyIndex index = Lookup(ref sconceIndex, "Sconce");
            if (index == BodyIndex.None || !player.inputBank) return false;

            CharacterBody sconce = FirstBodyUnderAim(player);
            if (!sconce || sconce.bodyIndex != index) return false;

            // A sconce with no "Body" state machine is treated as unlit.
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(sconce.gameObject, "Body");
            return !bodyMachine || bodyMachine.state is EntityStates.Sconce.Inactive;
        }

        /// <summary>
        /// Exactly where a shot fired from the eyes goes: not a tolerance, the shot itself.
        /// Two sconces are closer together than any cone that hits one point blank.
        /// </summary>
        static CharacterBody FirstBodyUnderAim(CharacterBody player)
        {
            // Casts along the same ray the player aims with, up to AimDistance, and ignores
            // trigger colliders.
            var origin = player.inputBank.aimOrigin;
            int hits = Physics.RaycastNonAlloc(new Ray(origin, player.inputBank.aimDirection),
                aimHits, AimDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);

            RaycastHit nearest = default;
            float nearestDistance = float.MaxValue;
            // Keeps the closest hit that is not part of the player. The cheaper distance test runs
            // before the hierarchy test.
            for (int i = 0; i < hits; i++)
            {
                if (aimHits[i].distance >= nearestDistance) continue;
                // The player's own colliders are skipped.
                if (aimHits[i].collider.transform.IsChildOf(player.transform)) continue;
                nearest = aimHits[i];
                nearestDistance = aimHits[i].distance;
            }
            // The distance was never lowered, so every hit was the player's own or there were no
            // hits.
            if (nearestDistance == float.MaxValue) return null;

            // Returns null when the closest hit is scenery with no body above it.
            return nearest.collider.GetComponentInParent<CharacterBody>();
        }

        // ---- Newt --------------------------------------------------------

        bool Newt(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            // There is nothing to warn about in the bazaar until the shopkeeper body exists.
            CharacterBody newt = FindBody(Lookup(ref newtIndex, "ShopkeeperBody"));
            if (!newt) return false;

            float health = newt.healthComponent.healthFraction;
            // At full health, only while aiming at the Newt.
            if (health <= NewtKickHealthFraction || (health >= 1f && !IsAimingAt(context.Body, newt))) return false;

            return context.TryMake("when the Newt kicks you out", 80, NewtIds, false, out warning);
        }

        // ---- SPEX --------------------------------------------------------

        static bool Spex(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            ComputationalExchangeController spex = ComputationalExchangeController.instance;
            // The vendor must exist and be awake before any warning is made.
            if (!spex || !spex.solusVendorBody || !spex.isAwake) return false;

            CharacterBody body = spex.solusVendorBody;
            float health = body.healthComponent.healthFraction;
            // Same rule as the Newt but with a wider band: 0.95 warns, 1.0 needs aim, and 0.9 or
            // below does not warn.
            if (health <= SpexKickHealthFraction || (health >= 1f && !IsAimingAt(context.Body, body))) return false;

            return context.TryMake("when SPEX kicks you out", 80, SpexIds, false, out warning);
        }

        // ---- Fire/Ice Elder Lemurians ------------------------------------

        bool ElementalLemurians(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            // A new scene clears the cache, so bodies from the last scene are not kept.
            if (elementalSceneHandle != context.SceneHandle)
            {
                elementalSceneHandle = context.SceneHandle;
                elementalByBody.Clear();
            }

            return IsAimingAtElementalLemurian(context.Body)
                && context.TryMake("when you kill both elemental Elder Lemurians", 80, LemurianIds, false, out warning);
        }

        bool IsAimingAtElementalLemurian(CharacterBody player)
        {
            // Checks every live body. Cached classifications keep the repeated scans cheap.
            var instances = CharacterBody.readOnlyInstancesList;
            for (int i = 0; i < instances.Count; i++)
            {
                CharacterBody body = instances[i];
                if (body && IsElementalLemurian(body) && IsAimingAt(player, body)) return true;
            }
            return false;
        }

        bool IsElementalLemurian(CharacterBody body)
        {
            // Classified once per body.
            if (elementalByBody.TryGetValue(body, out bool known)) return known;

            CharacterMaster master = body.master;
            if (!master) return false; // not ours to decide from: answer again when there is a master

            // Uses a prefix match, so master names with a suffix, such as Unity's "(Clone)", still
            // match.
            known = IsElementalLemurianMaster(master.name);
            elementalByBody[body] = known;
            return known;
        }

        static bool IsElementalLemurianMaster(string name) =>
            name.StartsWith("LemurianBruiserMasterFire") || name.StartsWith("LemurianBruiserMasterIce");

        // ---- Alloy Worship Unit at the landing site ----------------------

        bool AlloyWorshipUnit(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            if (awuSceneHandle != context.SceneHandle)
            {
                awuSceneHandle = context.SceneHandle;
                awuSeen = false;
            }

            CharacterBody awu = FindBody(Lookup(ref awuIndex, "SuperRoboBallBossBody"));
            // Marks the boss as seen for this scene the first time it is found.
            if (awu) awuSeen = true;

            // While the boss is alive, only aiming at it gives the warning.
            if (awu) return IsAimingAt(context.Body, awu) && context.TryMake("when you kill the Alloy Worship Unit", 80, AwuIds, false, out warning);

            // Before it appears, warn while aiming at an egg.
            return !awuSeen && IsAimingAtEgg(context.Body) && context.TryMake("when you kill the Alloy Worship Unit that six eggs summon", 80, AwuIds, false, out warning);
        }

        bool IsAimingAtEgg(CharacterBody player)
        {
            // If the egg body cannot be found in the catalog, the egg warning is off.
            BodyIndex egg = Lookup(ref eggIndex, "VultureEggBody");
            if (egg == BodyIndex.None) return false;

            var instances = CharacterBody.readOnlyInstancesList;
            for (int i = 0; i < instances.Count; i++)
                if (instances[i] && instances[i].bodyIndex == egg && IsAimingAt(player, instances[i]))
                    return true;
            return false;
        }

        // ---- diagnostics -------------------------------------------------

        public string Describe(WarningContext context)
        {
            // Makes no warnings, but it does fill the same index and elemental caches that the
            // checks use.
            var sb = new System.Text.StringBuilder();

            TeleporterInteraction tele = TeleporterInteraction.instance;
            if (tele)
            {
                // P0 shows the charge as a whole percent, for example 0.08 as 8%.
                sb.Append($"teleporter {tele.activationState} at {tele.chargeFraction:P0}");
                BossGroup boss = tele.bossGroup;
                if (boss && boss.combatSquad && boss.combatSquad.memberCount > 0 && boss.totalMaxObservedMaxHealth > 0f)
                    sb.Append($", boss at {boss.totalObservedHealth / boss.totalMaxObservedMaxHealth:P0}");
            }
            else sb.Append("no teleporter");

            switch (context.SceneName)
            {
                case "bazaar":
                    CharacterBody newt = FindBody(Lookup(ref newtIndex, "ShopkeeperBody"));
                    sb.Append(newt ? $"; Newt at {newt.healthComponent.healthFraction:P1}" : "; no Newt found");
                    break;
                case "computationalexchange":
                    ComputationalExchangeController spex = ComputationalExchangeController.instance;
                    sb.Append(spex && spex.solusVendorBody ? $"; SPEX awake={spex.isAwake} at {spex.solusVendorBody.healthComponent.healthFraction:P1}" : "; no SPEX found");
                    break;
                case "goolake":
                    var lemurians = new List<string>();
                    // Lists every Elder Lemurian master and marks the ones that pass the elemental
                    // test.
                    foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                        if (body && body.master && body.master.name.Contains("LemurianBruiser"))
                            lemurians.Add(body.master.name + (IsElementalLemurian(body) ? " (elemental)" : ""));
                    sb.Append(lemurians.Count > 0 ? "; Elder Lemurian masters: " + string.Join(", ", lemurians) : "; no Elder Lemurians");
                    break;
                case "shipgraveyard":
                    BodyIndex egg = Lookup(ref eggIndex, "VultureEggBody");
                    int eggsLeft = 0;
                    // Counts eggs that are still alive. The count is zero if the egg index cannot
                    // be resolved.
                    foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                        if (body && egg != BodyIndex.None && body.bodyIndex == egg)
                            eggsLeft++;
                    bool awuAlive = FindBody(Lookup(ref awuIndex, "SuperRoboBallBossBody"));
                    sb.Append($"; {eggsLeft} Vulture Eggs left, Alloy Worship Unit {(awuAlive ? "alive" : "not here")}");
                    break;
                case "sanctum":
                    int scavengers = 0;
                    // Adds up the live bodies of all three scavenger types.
                    for (int i = 0; i < sanctumIndexes.Length; i++)
                    {
                        BodyIndex index = Lookup(ref sanctumIndexes[i], SanctumBodyNames[i]);
                        foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                            if (body && index != BodyIndex.None && body.bodyIndex == index) scavengers++;
                    }
                    sb.Append($"; {scavengers} Lurid Basilica boss bodies");
                    break;
            }
            return sb.ToString();
        }

        // ---- shared lookups ----------------------------------------------

        static BodyIndex Lookup(ref BodyIndex cached, string bodyName)
        {
            // None also means "not cached", so a failed lookup is tried again on the next call.
            if (cached == BodyIndex.None) cached = BodyCatalog.FindBodyIndex(bodyName);
            return cached;
        }

        static CharacterBody FindBody(BodyIndex index)
        {
            if (index == BodyIndex.None) return null;
            var instances = CharacterBody.readOnlyInstancesList;
            // Returns the first live match. If there are several, no particular one is chosen.
            for (int i = 0; i < instances.Count; i++)
                if (instances[i] && instances[i].bodyIndex == index) return instances[i];
            return null;
        }

        /// <summary>
        /// Whether the centre of a body is within the player's aim.
        /// </summary>
        static bool IsAimingAt(CharacterBody player, CharacterBody target)
        {
            if (!player.inputBank) return false;

            // Aims at the body's core position, measured from the camera's aim origin rather than
            // the body's feet.
            Vector3 toTarget = target.corePosition - player.inputBank.aimOrigin;
            float distance = toTarget.magnitude;
            // A target almost on the aim origin has no useful direction, so it is rejected.
            if (distance > AimDistance || distance < 0.01f) return false;

            // Widened by the angle the body subtends, so a large thing counts wherever it is hit.
            float tolerance = AimToleranceDegrees + Mathf.Atan(target.radius / distance) * Mathf.Rad2Deg;
            return Vector3.Angle(player.inputBank.aimDirection, toTarget) <= tolerance;
        }
    }
}
