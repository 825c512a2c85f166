using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2;
using RoR2.Artifacts;
using RoR2.ContentManagement;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace KarmaWarnings;

// Warns above the crosshair before you do something that raises your Karma

[BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
public class KarmaWarningsPlugin : BaseUnityPlugin
{
    public const string PluginGUID = "lanrizo.KarmaWarnings";
    public const string PluginName = "KarmaWarnings";
    public const string PluginVersion = "1.1.0";

    internal static ManualLogSource Log;
    internal static PluginConfig Settings;

    private void Awake()
    {
        Log = Logger;
        Settings = new PluginConfig(Config);

        if (RiskOfOptionsCompat.Enabled)
            RiskOfOptionsCompat.Register(Settings);

        KarmaTriggerState.Install();
        HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
    }

    private void OnDestroy()
    {
        KarmaTriggerState.Uninstall();
        HUD.onHudTargetChangedGlobal -= OnHudTargetChanged;
    }

    // Any HUD without a warnings component gets one when its target changes

    private static void OnHudTargetChanged(HUD hud)
    {
        if (hud && !hud.GetComponent<KarmaWarningsController>())
            hud.gameObject.AddComponent<KarmaWarningsController>();
    }

    // The dump key is polled here rather than by each controller, which also makes
    // it work before one exists

    private void Update()
    {
        if (!Settings.DebugLogging.Value)
            return;

        if (Settings.DumpKey.Value.IsDown())
            DumpKarma();
    }

    // Every number the warnings compute, so a wrong amount says which value was wrong

    private static void DumpKarma()
    {
        KarmaManager manager = KarmaManager.instance;
        if (!manager)
        {
            Log.LogInfo("Karma dump: no KarmaManager (not in a run)");
            return;
        }

        int multiplier = Run.instance ? Run.instance.ruleBook.karmaMultiplier : 1;
        Log.LogInfo($"Karma dump: enabled={manager.NetworkisKarmaEnabled} " +
                    $"karma={manager.NetworkactualKarma}/{KarmaManager.maxKarma} " +
                    $"multiplier=x{multiplier} canWarn={KarmaGate.TryGetKarma(out _)}");
        Log.LogInfo("  triggers in this run: " + KarmaTriggerState.Describe());

        foreach (KarmaWarningsController controller in KarmaWarningsController.Instances)
            Log.LogInfo("  " + controller.Describe());
    }
}

internal sealed class PluginConfig
{
    public readonly ConfigEntry<bool> Enabled;

    public readonly ConfigEntry<bool> DebugLogging;
    public readonly ConfigEntry<bool> DebugAlwaysShow;
    public readonly ConfigEntry<KeyboardShortcut> DumpKey;

    public PluginConfig(ConfigFile config)
    {
        Enabled = config.Bind("General", "Enabled", true,
            "Show a warning above the crosshair before you do something that raises your Karma.");

        DebugLogging = config.Bind("Debug", "DebugLogging", false,
            "Enable the dump key, which logs the Karma state and what the mod sees around " +
            "you.");

        DebugAlwaysShow = config.Bind("Debug", "DebugAlwaysShow", false,
            "Show a warning even when nothing would raise your Karma, for testing.");

        DumpKey = config.Bind("Debug", "DumpKey", new KeyboardShortcut(KeyCode.F8),
            "With DebugLogging on, press to log the Karma state, what the warning banner shows, " +
            "the exit you're aiming at, and what the fight checks for this stage see.");
    }
}

// Optional: when RiskOfOptions is installed this adds the screen to reconfigure everything. Its methods must
// not be referenced unless RiskOfOptions is present, which is why this is kept in a class of its own.

internal static class RiskOfOptionsCompat
{
    public const string GUID = "com.rune580.riskofoptions";

    public static bool Enabled => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GUID);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
    public static void Register(PluginConfig settings)
    {
        RiskOfOptions.ModSettingsManager.SetModDescription(
            "Warns you before you do something that raises your Karma.");

        Sprite icon = LoadIcon();
        if (icon)
            RiskOfOptions.ModSettingsManager.SetModIcon(icon);

        RiskOfOptions.ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(settings.Enabled));
        RiskOfOptions.ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(settings.DebugLogging));
        RiskOfOptions.ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(settings.DebugAlwaysShow));
        RiskOfOptions.ModSettingsManager.AddOption(new RiskOfOptions.Options.KeyBindOption(settings.DumpKey));
    }

    private const string IconResource = "KarmaWarnings.icon.png";

    private static Sprite LoadIcon()
    {
        using System.IO.Stream stream = typeof(RiskOfOptionsCompat).Assembly.GetManifestResourceStream(IconResource);
        if (stream == null)
            return null;

        using System.IO.MemoryStream memory = new System.IO.MemoryStream();
        stream.CopyTo(memory);

        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!ImageConversion.LoadImage(texture, memory.ToArray()))
            return null;

        return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}

// Compat for RiskUI: its HUD is recognised by name, and the banner borrows its font

internal static class RiskUICompat
{
    private const string HudPrefabName = "RiskUI";

    public static bool IsRiskUIHud(HUD hud) =>
        hud && hud.name.StartsWith(HudPrefabName);

    public static void ApplyFont(HUD hud, TMP_Text text)
    {
        TextMeshProUGUI target = hud.moneyText ? hud.moneyText.targetText : null;
        if (!target || !target.font)
            return;

        text.font = target.font;
        text.fontSharedMaterial = target.fontSharedMaterial;
    }
}

// One warning above the crosshair: a headline, a sublist, whatever it needs about the threat.
//
// Passive. It never takes focus, never blocks a click and never pauses. It only shows
// while there is something to say, so most of a run it is not there at all.

internal sealed class WarningBanner : MonoBehaviour
{
    // The banner appears fast enough to read and fades out a little slower.

    private const float FadeInDuration = 0.075f;
    private const float FadeOutDuration = 0.15f;

    private const float Width = 1000f;

    // Distance above the centre of the screen, so the banner sits just above the crosshair.
    private const float CrosshairClearance = 60f;

    private const float HeadlineFontSize = 34f;
    private const float SublineFontSize = 22f;

    private const string HeadlineText = "Increases Karma";

    private static readonly Color TextColor = new Color32(184, 196, 255, 255);

    private CanvasGroup canvasGroup;
    private TextMeshProUGUI headline;
    private TextMeshProUGUI subline;
    private bool visible;

    // Built as part of the HUD, so it disappears with the HUD and alongside the rest
    // of the UI instead of needing to be managed

    public static WarningBanner Create(HUD hud)
    {
        Transform parent = hud.mainContainer.transform;

        GameObject root = new GameObject("KarmaWarningsBanner", typeof(RectTransform));
        root.layer = parent.gameObject.layer;

        RectTransform rect = root.transform as RectTransform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0f);
        rect.sizeDelta = new Vector2(Width, 0f);
        rect.anchoredPosition = new Vector2(0f, CrosshairClearance);

        // Keeps the HUD's corner layout from stretching it across the whole screen
        LayoutElement escape = root.AddComponent<LayoutElement>();
        escape.ignoreLayout = true;

        VerticalLayoutGroup layout = root.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.LowerCenter;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        ContentSizeFitter fitter = root.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        CanvasGroup canvasGroup = root.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        WarningBanner banner = root.AddComponent<WarningBanner>();
        banner.canvasGroup = canvasGroup;

        banner.headline = CreateText(rect, "Headline", HeadlineFontSize);
        banner.subline = CreateText(rect, "Subline", SublineFontSize);

        if (RiskUICompat.IsRiskUIHud(hud))
        {
            RiskUICompat.ApplyFont(hud, banner.headline);
            RiskUICompat.ApplyFont(hud, banner.subline);
        }

        banner.subline.gameObject.SetActive(false);

        return banner;
    }

    // HGTextMeshProUGUI, the class RoR2's stock HUD labels use, so the game styles it
    // and any font replacement mod picks it up

    private static TextMeshProUGUI CreateText(RectTransform parent, string name, float fontSize)
    {
        GameObject textObject = new GameObject(name, typeof(RectTransform));
        textObject.layer = parent.gameObject.layer;
        textObject.transform.SetParent(parent, false);

        HGTextMeshProUGUI text = textObject.AddComponent<HGTextMeshProUGUI>();
        text.richText = true;
        text.enableWordWrapping = true;
        text.alignment = TextAlignmentOptions.Bottom;
        text.fontSize = fontSize;
        text.color = TextColor;
        text.raycastTarget = false;

        return text;
    }

    // Called every frame a warning has something to say; Hide is called once there
    // is nothing left to say

    public void Show(KarmaWarning warning)
    {
        visible = true;

        bool showHeadline = !warning.HideHeadline;
        if (headline.gameObject.activeSelf != showHeadline)
            headline.gameObject.SetActive(showHeadline);
        if (showHeadline && headline.text != HeadlineText)
            headline.text = HeadlineText;

        bool showSubline = !string.IsNullOrEmpty(warning.Text);
        if (subline.gameObject.activeSelf != showSubline)
            subline.gameObject.SetActive(showSubline);
        if (showSubline && subline.text != warning.Text)
            subline.text = warning.Text;
    }

    public void Hide()
    {
        visible = false;
    }

    private void LateUpdate()
    {
        float duration = visible ? FadeInDuration : FadeOutDuration;
        canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, visible ? 1f : 0f, Time.unscaledDeltaTime / duration);
    }
}

internal static class PluginVersionInfo
{
    public const string Version = "1.1.0";
}
