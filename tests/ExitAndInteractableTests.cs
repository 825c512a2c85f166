/*
 * Tests of the exit and interactable warnings (PortalDetector, InteractableDetector): what the
 * banner shows when the player aims at an exit, a teleporter, a shrine or a chest.
 */
using EntityStates.LunarTeleporter;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static KarmaWarnings.Tests.WarningTests;

namespace KarmaWarnings.Tests;

public class ExitAndInteractableTests
{
    private sealed class ActiveLunarState : LunarTeleporterBaseState
    {
    }

    /// <summary>
    /// Every exit test builds its Game from these identifiers, each worth 1, except the test that
    /// passes its own shorter list.
    /// </summary>
    private static readonly (string, int)[] Exits =
    {
        ("EnterArena", 1), ("CompletedArena", 1), ("DefeatAurelionite", 1), ("ArtifactWorldComplete", 1),
        ("DefeatFalseSon", 1), ("DefeatSolusWing", 1), ("DefeatSolusHeart", 1), ("LoopAtLeastOnce", 1),
    };

    [Fact]
    public void ExitWarnsByItsContextToken()
    {
        using var game = new Game(triggers: Exits);
        Assert.Equal("when you start and finish the Void cells", game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT")));
        // The arena token counts EnterArena and CompletedArena at 1 each, so the amount is 2.
        Assert.Equal(2, game.Controller.Current.Amount);
        Assert.Equal("when you kill Aurelionite", game.Aim(Exit(game, "PORTAL_GOLDSHORES_CONTEXT")));
    }

    [Fact]
    public void TokenCountsOnlyWhereItFitsElseTheDestinationDecides()
    {
        using var game = new Game(triggers: Exits);
        // The same artifact token gives the Artifact Trial text only with artifactworld01 and a
        // PortalArtifactworld(Clone) name; with meridian the False Son text wins whatever the
        // name, and with no scene and a shop portal nothing is shown.
        Assert.Equal("when you finish the Artifact Trial",
            game.Aim(Exit(game, "PORTAL_ARTIFACTWORLD_CONTEXT", "artifactworld01", "PortalArtifactworld(Clone)")));
        Assert.Equal("when you kill False Son", game.Aim(Exit(game, "PORTAL_ARTIFACTWORLD_CONTEXT", "meridian", "PortalArtifactworld")));
        Assert.Equal("when you kill False Son", game.Aim(Exit(game, "PORTAL_ARTIFACTWORLD_CONTEXT", "meridian", "PortalShop")));
        Assert.Null(game.Aim(Exit(game, "PORTAL_ARTIFACTWORLD_CONTEXT", null, "PortalShop")));
        // With no token the destination alone decides.
        Assert.Equal("when you kill the Solus Wing", game.Aim(Exit(game, destination: "solutionalhaunt")));
    }

    [Fact]
    public void AlternatePathTakesTheTierOfTheNextStage()
    {
        using var game = new Game(stageOrder: 3, triggers: Exits);
        // At stage 3 the alternate path leads to stage 4, so the tier-4 scene, meridian, decides
        // rather than golemplains.
        var exit = Exit(game, destination: "golemplains");
        var controller = exit.GetComponent<SceneExitController>();
        controller.isAlternatePath = true;
        controller.tier4AlternateDestinationScene = new SceneDef { cachedName = "meridian" };
        controller.tier5AlternateDestinationScene = new SceneDef { cachedName = "solutionalhaunt" };
        Assert.Equal("when you kill False Son", game.Aim(exit));

        // After a frame on stage4 at order 4, a hidden stage at order 6 makes the tier-5 scene,
        // solutionalhaunt, decide.
        Game.LoadScene("stage4", 4);
        game.Frames(1);
        Game.LoadScene("hiddenstage", 6);
        Assert.Equal("when you kill the Solus Wing", game.Aim(exit));

        // With a random stage order the alternate path gives nothing.
        game.Run.ruleBook.stageOrder = StageOrder.Random;
        Game.LoadScene("hiddenstage2", 6);
        Assert.Null(game.Aim(exit));
    }

    [Fact]
    public void LeavingStageFiveAddsTheLoopOrWarnsOfItAlone()
    {
        using var game = new Game(stageOrder: 5, triggers: Exits);
        game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT"));
        // At stage 5 the arena exit also counts the loop: 2 for the arena plus 1 gives 3.
        Assert.Equal(3, game.Controller.Current.Amount);
        // An exit with no token warns of the loop alone.
        Assert.Equal("when you start a new loop", game.Aim(Exit(game)));

        var teleporter = game.Make("Teleporter").AddComponent<TeleporterInteraction>();
        // The lunar state is read from a state machine on a child named LunarState: Idle gives the
        // loop, another LunarTeleporterBaseState gives the moon, and a Charging teleporter gives
        // nothing until it is Charged.
        var machine = Game.Child(teleporter.gameObject, "LunarState").AddComponent<EntityStateMachine>();
        machine.state = new Idle();
        Assert.Equal("when you start a new loop", game.Aim(teleporter.gameObject));
        machine.state = new ActiveLunarState();
        Assert.Equal("when you go to the moon", game.Aim(teleporter.gameObject));
        teleporter.activationState = TeleporterInteraction.ActivationState.Charging;
        Assert.Null(game.Aim(teleporter.gameObject));
        teleporter.activationState = TeleporterInteraction.ActivationState.Charged;
        Assert.Equal("when you go to the moon", game.Aim(teleporter.gameObject));

        // In moon2 leaving gives no loop warning.
        Game.LoadScene("moon2", 5);
        Assert.Null(game.Aim(Exit(game)));
    }

    [Fact]
    public void NoLoopWarningInAWeeklyRun()
    {
        using var game = new Game(stageOrder: 5, weekly: true, triggers: Exits);
        Assert.Null(game.Aim(Exit(game)));
    }

    [Fact]
    public void EarnedOrUnusedTriggersAddNothing()
    {
        using var game = new Game(triggers: new[] { ("EnterArena", 1), ("CompletedArena", 1) });
        // DefeatFalseSon is added with usedInRun false, so the meridian exit below gives nothing.
        game.Manager.AddTrigger("DefeatFalseSon", 1, usedInRun: false);
        var arena = Exit(game, "PORTAL_ARENA_CONTEXT");
        var enter = game.Manager.FindKarmaTriggerByIdentifier("EnterArena");
        // With EnterArena complete only CompletedArena is left, amount 1; the trigger one index
        // after EnterArena is then marked too, and the arena gives nothing.
        game.Manager.FindInstancedTrigger(enter.karmaTriggerIndex).isComplete = true;

        game.Aim(arena);
        Assert.Equal(1, game.Controller.Current.Amount);
        game.Manager.FindInstancedTrigger(enter.karmaTriggerIndex + 1).isComplete = true;
        Assert.Null(game.Aim(arena));
        Assert.Null(game.Aim(Exit(game, destination: "meridian")));
    }

    /// <summary>
    /// Every interactable test builds its Game from these three identifiers, each worth 1.
    /// </summary>
    private static readonly (string, int)[] Interactables = { ("SurviveMajorCatastrophe", 1), ("OpenHiddenGoldChest", 1), ("CompleteHalcyonShrine", 1) };
    private const string CatastropheText = "when you survive the catastrophe teleporter";

    [Fact]
    public void DescentShrineWarnsWhileAvailable()
    {
        using var game = new Game(triggers: Interactables);
        var shrine = game.Make("ShrineCatastrophe");
        shrine.AddComponent<ShrineCatastropheBehavior>();
        var purchase = shrine.AddComponent<PurchaseInteraction>();
        Assert.Equal(CatastropheText, game.Aim(shrine));

        // Once the shrine is no longer available it gives nothing.
        purchase.available = false;
        Assert.Null(game.Aim(shrine));
    }

    [Fact]
    public void UnchargedTeleporterWarnsWhileTheCatastropheIsPending()
    {
        using var game = new Game(triggers: Interactables);
        var teleporter = game.Make("Teleporter").AddComponent<TeleporterInteraction>();
        var progression = game.Make("DLC4").AddComponent<DLC4ProgressionController>();
        var provider = progression.gameObject.AddComponent<CatastropheProvider>();
        // With no pending catastrophe the teleporter gives nothing; a pending one makes it warn
        // until the teleporter is Charged.
        Assert.Null(game.Aim(teleporter.gameObject));

        provider.majorCatastrophePending = true;
        Assert.Equal(CatastropheText, game.Aim(teleporter.gameObject));
        teleporter.activationState = TeleporterInteraction.ActivationState.Charged;
        Assert.Null(game.Aim(teleporter.gameObject));
    }

    [Fact]
    public void LegendaryChestCountsOnlyPlacedWithTheListedScenes()
    {
        using var game = new Game(scene: "dampcavesimple", stageOrder: 4, triggers: Interactables);
        var chest = game.Make("GoldChest");
        chest.AddComponent<PurchaseInteraction>().displayNameToken = "GOLDCHEST_NAME";
        var identity = chest.AddComponent<NetworkIdentity>();
        // A scene id of 0, which the NetworkIdentity stub gives a run-time spawned object, is not
        // counted; 12 on dampcavesimple at stage 4 is, and the same chest on goolake gives
        // nothing.
        Assert.Null(game.Aim(chest));

        identity.sceneId = new NetworkSceneId(12);
        Assert.Equal("when you open this Legendary Chest", game.Aim(chest));

        Game.LoadScene("goolake", 2);
        Assert.Null(game.Aim(chest));
    }

    [Fact]
    public void HalcyonShrineTellsWhatToDoOnceDraining()
    {
        using var game = new Game(triggers: Interactables);
        // The Mithrix preview is set to Banner before the checks on the Headline and Mithrix
        // lines.
        KarmaWarningsPlugin.Settings.MithrixPreview.Value = MithrixPreviewMode.Banner;
        var shrine = game.Make("HalcyoniteShrine").AddComponent<HalcyoniteShrineInteractable>();
        // One interaction warns of the Halcyonite kill under an Increases Karma headline; at two
        // the text turns into advice and neither the headline nor the Mithrix line is shown.
        shrine.interactions = 1;
        Assert.Equal("when you kill the Halcyonite", game.Aim(shrine.gameObject));
        Assert.Equal("Increases Karma", game.Line("Headline"));

        shrine.interactions = 2;
        Assert.Equal("Interact again before it fills to avoid Karma", game.Aim(shrine.gameObject));
        Assert.Null(game.Line("Headline"));
        Assert.Null(game.Line("Mithrix"));
    }
}
