/*
 * Tests of the plugin's start, its settings and the debug dump, through the plugin as the mod
 * loader and the game drive it.
 */
using System;
using System.IO;
using System.Linq;
using RiskOfOptions;
using RoR2;
using UnityEngine;
using Xunit;

namespace KarmaWarnings.Tests;

public class PluginTests
{
    [Fact]
    public void PluginLoadsBindsRegistersAndAttachesOneControllerPerHud()
    {
        using var game = new Game(optionsMenu: true);
        var settings = KarmaWarningsPlugin.Settings;

        // The default settings: on, no Mithrix preview, no debug logging, and F8 as the dump key.
        Assert.True(settings.Enabled.Value);
        Assert.Equal(MithrixPreviewMode.Off, settings.MithrixPreview.Value);
        Assert.False(settings.DebugLogging.Value);
        Assert.False(settings.DebugAlwaysShow.Value);
        Assert.Equal(KeyCode.F8, settings.DumpKey.Value.MainKey);

        Assert.Equal("Warns you before you do something that raises your Karma.", ModSettingsManager.Description);
        Assert.Equal((32, 32), (ModSettingsManager.Icon.texture.width, ModSettingsManager.Icon.texture.height));
        // Options register in exactly this order, one per setting.
        Assert.Equal(new BepInEx.Configuration.ConfigEntryBase[] { settings.Enabled, settings.MithrixPreview, settings.DebugLogging, settings.DebugAlwaysShow, settings.DumpKey },
            ModSettingsManager.Options.Select(option => option.Entry));

        // Setting the target again and then clearing it must still leave a single controller on
        // the HUD.
        game.Hud.SetTarget(game.Body);
        game.Hud.SetTarget(null);
        Assert.Single(game.Hud.gameObject.GetComponentsInChildren<KarmaWarningsController>());
    }

    [Fact]
    public void WithoutTheOptionsMenuNothingIsRegistered()
    {
        using var game = new Game();
        // Without the options GUID in the chainloader table, the plugin registers no options.
        Assert.Empty(ModSettingsManager.Options);
    }

    [Fact]
    public void DumpKeyLogsKarmaTriggersAndControllersOnlyWithDebugLogging()
    {
        using var game = new Game(triggers: new[] { ("EnterArena", 1), ("CompletedArena", 1) });
        // One frame lets the controller run once before the dump describes it.
        game.Frames(1);

        // The dump prints nothing while DebugLogging is off, even when the key is pressed.
        Assert.Equal("", Dump());

        KarmaWarningsPlugin.Settings.DebugLogging.Value = true;
        var dump = Dump();
        // Karma 2 of a maximum of 8, with multiplier x1 and two triggers listed by id.
        Assert.Contains("Karma dump: enabled=True karma=2/8 multiplier=x1 canWarn=True", dump);
        Assert.Contains("triggers in this run: CompletedArena +1, EnterArena +1", dump);
        Assert.Contains("HUD of Player: nothing to show; stage golemplains (order 1), aiming at nothing", dump);
        Assert.Contains("exit: not aiming at an exit", dump);
        Assert.Contains("fights: no teleporter", dump);
    }

    /// <summary>
    /// Catches what is written to Console during one key press and one frame; the finally block
    /// puts Console output back even when the frame throws.
    /// </summary>
    internal static string Dump()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Host.Press(KeyCode.F8);
            Host.RunFrame();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
