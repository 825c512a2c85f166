using System.Collections.Generic;
using RoR2;

namespace KarmaWarnings.V2;

// What a doorway leads to, found by its context token or else by the scene it sends you to.
// The destination is asked of the game's SceneExitController rather than reasoned about.

internal sealed class PortalDetector : IWarningDetector
{
    private static readonly Row Arena = new Row("when you start and finish the Void cells",
        KarmaTriggers.EnterArena, KarmaTriggers.CompletedArena);

    private static readonly Row GildedCoast = new Row("when you kill Aurelionite", KarmaTriggers.DefeatAurelionite);

    // The Artifact Trial's stages; its portal only counts when it leads to one of them
    private static readonly string[] AmbryStages = { "artifactworld", "artifactworld01", "artifactworld02", "artifactworld03" };

    private static readonly Row Ambry = new Row("when you finish the Artifact Trial", KarmaTriggers.ArtifactWorldComplete)
    {
        RequiredObjectName = "PortalArtifactworld",
        AllowedDestinations = AmbryStages,
    };

    private static readonly Row Threshold = new Row("when you kill the Anima Harvester", KarmaTriggers.BeatChampRushReaper);

    private static readonly Row Lucidity = new Row("when you kill the secret boss", KarmaTriggers.KillProvidence);

    private static readonly Row NeuralSanctum = new Row("when you kill the Solus Heart", KarmaTriggers.DefeatSolusHeart);

    // No context token maps to these two; they are only found by destination

    private static readonly Row SolutionalHaunt = new Row("when you kill the Solus Wing", KarmaTriggers.DefeatSolusWing);
    private static readonly Row Meridian = new Row("when you kill False Son", KarmaTriggers.DefeatFalseSon);

    private static readonly Dictionary<string, Row> ByToken = new Dictionary<string, Row>
    {
        { "PORTAL_ARENA_CONTEXT", Arena },
        { "PORTAL_GOLDSHORES_CONTEXT", GildedCoast },
        { "PORTAL_ARTIFACTWORLD_CONTEXT", Ambry },
        { "PORTAL_CHAMP_RUSH_CONTEXT", Threshold },
        { "PORTAL_ULTIMA_CONTEXT", Lucidity },
        { "PORTAL_SOLUSWEB_CONTEXT", NeuralSanctum },
    };

    // Rows by the name of the scene an exit leads to

    private static readonly Dictionary<string, Row> ByDestination = BuildByDestination();

    // Built in a method so every one of the Ambry's stages maps to the same row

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
        foreach (var stage in AmbryStages)
            rows[stage] = Ambry;
        return rows;
    }

    private static readonly string[] NoIds = new string[0];

    private sealed class Row
    {
        public Row(string text, params string[] ids)
        {
            Text = text;
            Ids = ids;
        }

        public readonly string Text;
        public readonly string[] Ids;

        // Optional checks a token match must also pass: the name of the doorway object,
        // and the scenes it may lead to

        public string RequiredObjectName;
        public string[] AllowedDestinations;
    }

    public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = new KarmaWarning();
        AimedTarget target = context.Target;
        if (!target.Root)
            return false;

        bool ending = target.Teleporter ? IsLeavingTeleporter(target) : target.Exit;
        string destination = target.Exit ? DestinationName(context, target.Exit) : null;

        // The token picks the row first; the destination only when no token matched

        Row row = null;
        if (target.ContextToken != null && ByToken.TryGetValue(target.ContextToken, out row) && !MatchesRow(target, row))
            row = null;
        if (row == null && destination != null)
            ByDestination.TryGetValue(destination, out row);

        if (row != null && context.TryMake(row.Text, WarningPriority.Stage, row.Ids, ending, out warning))
            return true;

        // The way out of the fifth stage starts a new loop
        return ending && context.LeavesLoopStage && LoopWarning(context, out warning);
    }

    // The teleporter counts as the way out while it's idle or once it's charged

    private static bool IsLeavingTeleporter(AimedTarget target)
    {
        var teleporter = target.Teleporter;
        return target.IsTeleporter && (teleporter.isIdle || teleporter.isCharged);
    }

    public string Describe(WarningContext context)
    {
        AimedTarget target = context.Target;
        if (target.IsTeleporter)
        {
            var teleporter = target.Teleporter;

            return $"teleporter {teleporter.activationState}, aimed at {(target.AimedAtMoon ? "the moon" : "the next stage")}, " +
                   $"counts as leaving: {IsLeavingTeleporter(target)}, catastrophe: {InteractableDetector.IsCatastropheTeleporter()}";
        }

        return target.Exit
            ? $"exit to {DestinationName(context, target.Exit) ?? "a destination set by the server"} (token {target.ContextToken ?? "none"})"
            : "not aiming at an exit";
    }

    private static bool MatchesRow(AimedTarget target, Row row)
    {
        if (row.RequiredObjectName != null)
        {
            if (!target.Generic || !target.Generic.name.StartsWith(row.RequiredObjectName))
                return false;
        }

        var destination = target.Exit ? target.Exit.destinationScene : null;
        return row.AllowedDestinations == null || !destination || System.Array.IndexOf(row.AllowedDestinations, destination.cachedName) >= 0;
    }

    private static bool LoopWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = new KarmaWarning();
        if (!context.Applies(KarmaTriggers.LoopAtLeastOnce))
            return false;

        AimedTarget target = context.Target;
        warning = new KarmaWarning
        {
            Amount = context.AmountFor(KarmaTriggers.LoopAtLeastOnce),
            Text = target.IsTeleporter && target.AimedAtMoon ? "when you go to the moon" : "when you start a new loop",
            Priority = WarningPriority.Loop,
        };

        return warning.Amount > 0;
    }

    // Where the SceneExitController is going, preferring the tier the exit leads to if it has an alternate

    private static string DestinationName(WarningContext context, SceneExitController exit)
    {
        SceneDef destination = exit.destinationScene;

        if (exit.isAlternatePath)
        {
            SceneDef alternate = null;

            // The alternate destination is picked by the order of the stage the exit leads to
            switch (NextStageOrder(context))
            {
                case 1: alternate = exit.tier1AlternateDestinationScene; break;
                case 2: alternate = exit.tier2AlternateDestinationScene; break;
                case 3: alternate = exit.tier3AlternateDestinationScene; break;
                case 4: alternate = exit.tier4AlternateDestinationScene; break;
                case 5: alternate = exit.tier5AlternateDestinationScene; break;
            }

            if (alternate)
                destination = alternate;
        }

        return destination ? destination.cachedName : null;
    }

    // The order of the stage this door leads to. Past stage five it follows the last
    // looping stage seen, in a normal stage order only; 0 when that is unknown.

    private static int NextStageOrder(WarningContext context)
    {
        if (context.StageOrder <= 5)
            return context.StageOrder + 1;

        var run = Run.instance;
        if (!run || run.ruleBook.stageOrder != StageOrder.Normal || WarningContext.LastLoopStageOrder == 0)
            return 0;

        return WarningContext.LastLoopStageOrder % 5 + 1;
    }
}
