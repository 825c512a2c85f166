/*
 * Registers the plugin's config entries with the RiskOfOptions settings menu, along with a
 * description and an icon decoded from an embedded PNG. Register assumes RiskOfOptions is present;
 * Enabled tells whether BepInEx's chainloader loaded a plugin with that GUID.
 */
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;

namespace KarmaWarnings;

internal static class RiskOfOptionsCompat
{
    public const string GUID = "com.rune580.riskofoptions";

    private const string IconResource = "KarmaWarnings.icon.png";

    public static bool Enabled => Chainloader.PluginInfos.ContainsKey(GUID);

    /// <summary>
    /// Kept as a separate, non-inlined method so that RiskOfOptions types are only touched when
    /// Register itself runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    public static void Register(PluginConfig settings)
    {
        ModSettingsManager.SetModDescription("Warns you before you do something that raises your Karma.");

        // A missing or unreadable icon just skips SetModIcon.
        var icon = LoadIcon();
        if (icon)
        {
            ModSettingsManager.SetModIcon(icon);
        }

        ModSettingsManager.AddOption(new CheckBoxOption(settings.Enabled));
        ModSettingsManager.AddOption(new ChoiceOption(settings.MithrixPreview));
        ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugLogging));
        ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugAlwaysShow));
        ModSettingsManager.AddOption(new KeyBindOption(settings.DumpKey));
    }

    private static Sprite LoadIcon()
    {
        using var stream = typeof(RiskOfOptionsCompat).Assembly.GetManifestResourceStream(IconResource);
        if (stream == null)
        {
            return null;
        }

        using var memory = new MemoryStream();
        stream.CopyTo(memory);

        // The 2×2 size is only a starting point. LoadImage replaces it with the decoded image's
        // size, or returns false on bad data.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!ImageConversion.LoadImage(texture, memory.ToArray()))
        {
            return null;
        }

        // The sprite covers the whole texture and has a centred pivot.
        return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
