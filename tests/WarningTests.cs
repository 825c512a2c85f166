/*
 * Tests of the banner, the Mithrix preview in the banner and in the side panel, RiskUI's fonts and
 * the rules that pick and size a warning, through the plugin's controller as the game drives it.
 */
using RoR2;
using TMPro;
using UnityEngine;
using Xunit;

namespace KarmaWarnings.Tests;

public class WarningTests
{
    /// <summary>
    /// ItemAndEarnedTests also uses this pair; the two triggers together add 2 Karma.
    /// </summary>
    internal static readonly (string, int)[] Arena = { ("EnterArena", 1), ("CompletedArena", 1) };
    private const string ArenaText = "when you start and finish the Void cells";

    /// <summary>
    /// The token becomes the exit's context token only when given, and destination sets the scene
    /// the exit leads to.
    /// </summary>
    internal static GameObject Exit(Game game, string token = null, string destination = null, string name = "Portal")
    {
        var exit = game.Make(name);
        if (token != null) exit.AddComponent<GenericInteraction>().contextToken = token;
        var controller = exit.AddComponent<SceneExitController>();
        if (destination != null) controller.destinationScene = new SceneDef { cachedName = destination };
        return exit;
    }

    [Fact]
    public void BannerShowsTheWarningFadingInAndOutAndOnlyWhileKarmaCanRise()
    {
        using var game = new Game(triggers: Arena);
        var exit = Exit(game, "PORTAL_ARENA_CONTEXT");

        Assert.Equal(ArenaText, game.Aim(exit));
        Assert.Equal("Increases Karma", game.Line("Headline"));
        Assert.Equal(ArenaText, game.Line("Subline"));
        Assert.Null(game.Line("Mithrix"));
        // One frame into the fade-in, alpha is between 0.1 and 0.5; four more frames bring it to
        // 1.
        Assert.InRange(game.Alpha, 0.1f, 0.5f);
        game.Frames(4);
        Assert.Equal(1f, game.Alpha);

        // Eight frames after aiming away, the warning is gone but alpha is still fading; two more
        // frames bring it to 0.
        Assert.Null(game.Aim(null, frames: 8));
        Assert.InRange(game.Alpha, 0.01f, 0.2f);
        game.Frames(2);
        Assert.Equal(0f, game.Alpha);

        // Warnings also stop when the plugin is off, when Karma is disabled, or at Karma 8 where
        // there is no room to rise.
        KarmaWarningsPlugin.Settings.Enabled.Value = false;
        Assert.Null(game.Aim(exit));
        KarmaWarningsPlugin.Settings.Enabled.Value = true;
        game.Manager.NetworkisKarmaEnabled = false;
        Assert.Null(game.Aim(exit));
        game.Manager.NetworkisKarmaEnabled = true;
        game.Manager.NetworkactualKarma = 8;
        Assert.Null(game.Aim(exit));
    }

    [Fact]
    public void DebugAlwaysShowShowsTheTestWarningWhenNothingIsDetected()
    {
        using var game = new Game();
        Assert.Null(game.Aim(null));

        // With nothing detected, DebugAlwaysShow shows a test warning on the same Subline.
        KarmaWarningsPlugin.Settings.DebugAlwaysShow.Value = true;
        Assert.Equal("when DebugAlwaysShow is on", game.Aim(null));
        Assert.Equal("when DebugAlwaysShow is on", game.Line("Subline"));
    }

    [Fact]
    public void BannerPreviewShowsAMithrixLinePerLevelGained()
    {
        using var game = new Game(triggers: Arena);
        KarmaWarningsPlugin.Settings.MithrixPreview.Value = MithrixPreviewMode.Banner;

        // Karma 2 plus the two arena triggers reaches 4, so there is one line each for levels 3
        // and 4.
        game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT"));

        Assert.Equal("Mithrix at Karma 3: hammer and needle attacks leave Lunar Ruin spikes\nMithrix at Karma 4: landings call a meteor storm",
            game.Line("Mithrix"));
        // Banner mode makes no side panel.
        Assert.Null(game.Controller.MithrixPanel);
    }

    [Fact]
    public void SidebarJoinsTheObjectiveLayoutAndLeavesItOnceFadedOut()
    {
        using var game = new Game(triggers: Arena);
        KarmaWarningsPlugin.Settings.MithrixPreview.Value = MithrixPreviewMode.Sidebar;

        // Five frames let the panel fade fully in before its layout is checked.
        game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT"), frames: 5);
        var panel = game.Controller.MithrixPanel;

        Assert.Same(game.ObjectiveRow.transform, panel.transform.parent);
        // The panel is the last child of the objective row, below the objectives.
        Assert.Equal(game.ObjectiveRow.transform.childCount - 1, panel.transform.GetSiblingIndex());
        Assert.Equal((15f, 12f), (Text(panel, "Header").fontSize, Text(panel, "Body").fontSize));
        Assert.Equal("Mithrix at Karma 4", panel.Header);
        // The body covers levels from 2 up to 4, with level numbers in the given colour.
        Assert.Equal(MithrixEffects.SidebarText(2, 4, "#B8C4FF"), panel.Body);
        Assert.True(panel.TakesSpace);
        Assert.Null(game.Line("Mithrix"));

        // After five frames of fading out the panel still holds its place; five more let it fade
        // out and leave the layout.
        game.Aim(null, frames: 5);
        Assert.True(panel.TakesSpace);
        game.Frames(5);
        Assert.False(panel.TakesSpace);
    }

    [Fact]
    public void SidebarFallsBackToTheTopRightWithoutAnObjectiveLayout()
    {
        using var game = new Game(triggers: Arena);
        Object.Destroy(game.ObjectiveRow.GetComponent<UnityEngine.UI.VerticalLayoutGroup>());
        KarmaWarningsPlugin.Settings.MithrixPreview.Value = MithrixPreviewMode.Sidebar;

        game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT"));
        var panel = game.Controller.MithrixPanel;

        // Without a layout group the panel sits on the main container, anchored top right, and
        // takes no space in the objective list.
        Assert.Same(game.Hud.mainContainer.transform, panel.transform.parent);
        Assert.Equal(new Vector2(1f, 1f), ((RectTransform)panel.transform).anchorMin);
        Assert.False(panel.TakesSpace);
    }

    [Fact]
    public void RiskUIHudLendsItsMoneyFontToTheBannerAndPanel()
    {
        // The name RiskUIHud is what makes the plugin treat the HUD as RiskUI's.
        using var game = new Game(hudName: "RiskUIHud", triggers: Arena);
        var font = game.Hud.moneyText.targetText.font = new TMP_FontAsset();
        var material = game.Hud.moneyText.targetText.fontSharedMaterial = new Material();
        KarmaWarningsPlugin.Settings.MithrixPreview.Value = MithrixPreviewMode.Sidebar;

        game.Aim(Exit(game, "PORTAL_ARENA_CONTEXT"));

        foreach (var text in new[] { Text(game.Controller.Banner, "Headline"), Text(game.Controller.Banner, "Subline"), Text(game.Controller.MithrixPanel, "Body") })
        {
            Assert.Same(font, text.font);
            Assert.Same(material, text.fontSharedMaterial);
        }
        // The header is expected at 16 rather than the 15 of the objective label.
        Assert.Equal(16f, Text(game.Controller.MithrixPanel, "Header").fontSize);
    }

    [Fact]
    public void EarlierDetectorWinsOnEqualPriorityAndAHigherPriorityWins()
    {
        // Stage order 5 is used for the loop trigger. An exit to the arena that is also a
        // catastrophe shrine is expected to give the arena warning, while a plain exit with a
        // shrine gives the catastrophe warning over the loop.
        using var game = new Game(stageOrder: 5, triggers: new[] { ("EnterArena", 1), ("SurviveMajorCatastrophe", 1), ("LoopAtLeastOnce", 1) });
        var both = Exit(game, destination: "arena");
        both.AddComponent<ShrineCatastropheBehavior>();
        Assert.Equal(ArenaText, game.Aim(both));

        var loopOrShrine = Exit(game);
        loopOrShrine.AddComponent<ShrineCatastropheBehavior>();
        Assert.Equal("when you survive the catastrophe teleporter", game.Aim(loopOrShrine));
    }

    [Fact]
    public void AmountFollowsTheMultiplierCappedAtTheRoomLeft()
    {
        using var game = new Game(karma: 4, triggers: Arena);
        var exit = Exit(game, "PORTAL_ARENA_CONTEXT");
        // Two triggers of 1 each times 3 give 6, capped at the 8 - 4 = 4 left.
        game.Run.ruleBook.karmaMultiplier = 3;

        game.Aim(exit);
        Assert.Equal(4, game.Controller.Current.Amount);

        game.Run.ruleBook.karmaMultiplier = 1;
        // With multiplier 1 at Karma 7, the 2 are capped at the 1 left.
        game.Manager.NetworkactualKarma = 7;
        game.Aim(exit);
        Assert.Equal(1, game.Controller.Current.Amount);
    }

    [Fact]
    public void MithrixTextsCoverTheLevelsAboveTheStartUpToTheTarget()
    {
        // From 2 to 5 there is one line each for levels 3, 4 and 5.
        Assert.Equal(3, MithrixEffects.BannerText(2, 5).Split('\n').Length);
        // Up to 8 the first two levels get a line each, and the remaining six are joined into one
        // summary line.
        Assert.Equal("Mithrix at Karma 1: shields himself about every sixth of health lost\n"
            + "Mithrix at Karma 2: +30% speed; leap bombs, gravity pull, dash spikes\n"
            + "Mithrix at Karma 3–8: 6 more levels of changes", MithrixEffects.BannerText(0, 8));
        // Targets above 8 give the same text as 8, and a target equal to the start gives an empty
        // string.
        Assert.Equal(MithrixEffects.BannerText(7, 8), MithrixEffects.BannerText(7, 12));
        Assert.Equal("", MithrixEffects.BannerText(4, 4));

        // The sidebar lists levels 2 to 6 in the given colour and leaves out level 1 and texts of
        // levels it does not cover.
        var sidebar = MithrixEffects.SidebarText(1, 6, "#FFF");
        foreach (var level in new[] { 2, 3, 4, 5, 6 }) Assert.Contains($"<color=#FFF>{level}:</color>", sidebar);
        Assert.Contains("Leap landings call meteors", sidebar);
        Assert.DoesNotContain("Up to 6 spires", sidebar);
        Assert.DoesNotContain("1:", sidebar);
    }

    /// <summary>
    /// Finds a named child's text; the child must exist, or GetComponent is called on null.
    /// </summary>
    private static TMP_Text Text(Component owner, string name) => owner.transform.Find(name).GetComponent<TMP_Text>();
}
