/*
 * Turns an aimed exit or teleporter into a Karma warning. It first looks up the exit's context
 * token and keeps that match only if MatchesRow confirms that the aimed object and destination
 * fit. Failing that, it looks up the destination scene's name. A matched row becomes a
 * priority-100 warning through WarningContext.TryMake, which adds the loop trigger only when the
 * player is really leaving. If there is no row, or all of the row's triggers are already earned, a
 * player leaving the last stage of a loop gets the priority-20 loop warning instead.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KarmaWarnings;

internal sealed class PortalDetector : IWarningDetector
{
    /// <summary>
    /// One objective: the banner text and the trigger ids whose amounts are added up, plus optional
    /// checks that apply only to token matches.
    /// </summary>
    private sealed class Row
    {
        public readonly string Text;
        public readonly string[] Ids;
        /// <summary>
        /// The prefix the aimed object's name must start with, and the scene names the exit may
        /// lead to, for the token to count. Null skips that check.
        /// </summary>
        public string RequiredObjectName;
        public string[] AllowedDestinations;

        public Row(string text, params string[] ids)
        {
            Text = text;
            Ids = ids;
        }
    }

    /// <summary>
    /// Two ids, so starting and finishing are added together while both still apply.
    /// </summary>
    private static readonly Row Arena = new Row("when you start and finish the Void cells", KarmaTriggers.EnterArena, KarmaTriggers.CompletedArena);
    private static readonly Row GildedCoast = new Row("when you kill Aurelionite", KarmaTriggers.DefeatAurelionite);
    private static readonly string[] AmbryStages = { "artifactworld", "artifactworld01", "artifactworld02", "artifactworld03" };
    private static readonly Row Ambry = new Row("when you finish the Artifact Trial", KarmaTriggers.ArtifactWorldComplete)
    {
        RequiredObjectName = "PortalArtifactworld",
        AllowedDestinations = AmbryStages
    };
    private static readonly Row Threshold = new Row("when you kill the Anima Harvester", KarmaTriggers.BeatChampRushReaper);
    private static readonly Row Lucidity = new Row("when you kill the secret boss", KarmaTriggers.KillProvidence);
    private static readonly Row NeuralSanctum = new Row("when you kill the Solus Heart", KarmaTriggers.DefeatSolusHeart);
    private static readonly Row SolutionalHaunt = new Row("when you kill the Solus Wing", KarmaTriggers.DefeatSolusWing);
    private static readonly Row Meridian = new Row("when you kill False Son", KarmaTriggers.DefeatFalseSon);

    // Some exits carry a context token, the same string the game shows in its HUD prompt.
    private static readonly Dictionary<string, Row> ByToken = new()
    {
        { "PORTAL_ARENA_CONTEXT", Arena },
        { "PORTAL_GOLDSHORES_CONTEXT", GildedCoast },
        { "PORTAL_ARTIFACTWORLD_CONTEXT", Ambry },
        { "PORTAL_CHAMP_RUSH_CONTEXT", Threshold },
        { "PORTAL_ULTIMA_CONTEXT", Lucidity },
        { "PORTAL_SOLUSWEB_CONTEXT", NeuralSanctum },
    };

    private static readonly Dictionary<string, Row> ByDestination = BuildByDestination();

    private static Dictionary<string, Row> BuildByDestination()
    {
        var rows = new Dictionary<string, Row>
        {
            { "arena", Arena },
            { "goldshores", GildedCoast },
            { "champrush", Threshold },
            { "ultima", Lucidity },
            { "solusweb", NeuralSanctum },
            { "solutionalhaunt", SolutionalHaunt },
            { "meridian", Meridian },
        };

        // Every trial stage maps to the same Ambry row, so an exit into any of them is recognised
        // by name.
        foreach (var stage in AmbryStages)
        {
            rows[stage] = Ambry;
        }

        return rows;
    }

    private static readonly string[] NoIds = System.Array.Empty<string>();

    public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = default;

        var target = context.Target;
        if (!target.Root)
        {
            return false;
        }

        // An idle or charged teleporter counts as leaving. Any other aimed exit counts whenever
        // one is present.
        var leaving = target.Teleporter
            ? IsLeavingTeleporter(target)
            : target.Exit;
        // When no exit component is aimed at, the destination is null and only the token can pick
        // a row.
        var destination = target.Exit ? DestinationName(context, target.Exit) : null;

        Row row = null;
        var token = target.ContextToken;
        // A token whose row fails MatchesRow is dropped, and the destination lookup gets a chance
        // instead. For example, the Ambry token on an object whose name doesn't start with
        // PortalArtifactworld falls through to the destination lookup.
        if (token != null && ByToken.TryGetValue(token, out row) && !MatchesRow(target, row))
        {
            row = null;
        }

        if (row == null && destination != null)
        {
            ByDestination.TryGetValue(destination, out row);
        }

        // TryMake returns false when every id is already earned or the sum is capped to zero; the
        // loop fallback below still runs in that case.
        if (row != null && context.TryMake(row.Text, priority: 100, row.Ids, includeLoop: leaving, out warning))
        {
            return true;
        }

        // A player who isn't leaving, such as at a teleporter that is mid-charge, gets no loop
        // warning either.
        return leaving && context.LeavesLoopStage && LoopWarning(context, out warning);
    }

    private static bool IsLeavingTeleporter(AimedTarget target)
    {
        var interaction = target.Teleporter;
        // IsTeleporter must also hold, so having a Teleporter component alone is not enough.
        return target.IsTeleporter && (interaction.isIdle || interaction.isCharged);
    }

    /// <summary>
    /// Debug text for the dump key. It reports the same leaving and destination decisions that
    /// TryGetWarning uses.
    /// </summary>
    public string Describe(WarningContext context)
    {
        var target = context.Target;
        if (target.IsTeleporter)
        {
            var interaction = target.Teleporter;
            return $"teleporter {interaction.activationState}, aimed at {(target.AimedAtMoon ? "the moon" : "the next stage")}, " +
                   $"counts as leaving: {IsLeavingTeleporter(target)}, catastrophe: {InteractableDetector.IsCatastropheTeleporter()}";
        }

        return target.Exit
            ? $"exit to {DestinationName(context, target.Exit) ?? "a destination set by the server"} (token {target.ContextToken ?? "none"})"
            : "not aiming at an exit";
    }

    // Several exits can lead to the same scene, and only one of them belongs to the objective that
    // puts its name in the token. When the token doesn't describe the aimed exit the destination is
    // matched alone instead.
    private static bool MatchesRow(AimedTarget target, Row row)
    {
        // A row that needs a name prefix fails when no generic object is aimed at, or when its
        // name has a different prefix.
        if (row.RequiredObjectName != null
            && (!target.Generic || !target.Generic.name.StartsWith(row.RequiredObjectName)))
        {
            return false;
        }

        // A missing destination scene passes, since there is nothing to contradict the token.
        var scene = target.Exit ? target.Exit.destinationScene : null;
        return row.AllowedDestinations == null || !scene
            || System.Array.IndexOf(row.AllowedDestinations, scene.cachedName) >= 0;
    }

    private static bool LoopWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = default;

        // A trigger that is already earned or not part of this run gives no warning.
        if (!context.Applies(KarmaTriggers.LoopAtLeastOnce))
        {
            return false;
        }

        // The text follows the teleporter's aim; any other exit is described as starting a new
        // loop.
        var moon = context.Target.IsTeleporter && context.Target.AimedAtMoon;
        warning = new KarmaWarning
        {
            Amount = context.AmountFor(KarmaTriggers.LoopAtLeastOnce),
            Text = moon ? "when you go to the moon" : "when you start a new loop",
            Priority = 20
        };
        // An amount of zero counts as no warning.
        return warning.Amount > 0;
    }

    private static string DestinationName(WarningContext context, SceneExitController exit)
    {
        var destination = exit.destinationScene;

        // Alternate-path exits choose their scene by the tier of the next stage. An unmatched tier
        // or a missing alternate keeps the base destination.
        if (exit.isAlternatePath)
        {
            SceneDef alternate = null;
            switch (NextStageOrder(context))
            {
                case 1: alternate = exit.tier1AlternateDestinationScene; break;
                case 2: alternate = exit.tier2AlternateDestinationScene; break;
                case 3: alternate = exit.tier3AlternateDestinationScene; break;
                case 4: alternate = exit.tier4AlternateDestinationScene; break;
                case 5: alternate = exit.tier5AlternateDestinationScene; break;
            }

            if (alternate)
            {
                destination = alternate;
            }
        }

        return destination ? destination.cachedName : null;
    }

    private static int NextStageOrder(WarningContext context)
    {
        // Within a loop the next tier is one more: stage 3 leads to tier 4. Stage 5 gives 6, which
        // matches no alternate case.
        if (context.StageOrder <= 5)
        {
            return context.StageOrder + 1;
        }

        var run = Run.instance;
        // Past stage 5, a tier is given only for a normal stage order with a recorded loop stage;
        // 0 selects no alternate.
        if (!run || run.ruleBook.stageOrder != StageOrder.Normal || WarningContext.LastLoopStageOrder == 0)
        {
            return 0;
        }

        // Continues after the last loop stage seen, wrapping 5 back to 1: a last stage of 2 gives
        // 3, and a last stage of 5 gives 1.
        return WarningContext.LastLoopStageOrder % 5 + 1;
    }
}
