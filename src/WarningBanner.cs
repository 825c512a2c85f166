/*
 * Builds and drives the centred warning above the crosshair: a vertical stack of a headline, the
 * warning text and an optional Mithrix line. The stack is sized to its content and faded through a
 * CanvasGroup. Show sets the visible flag, updates the lines and hides any line with empty text.
 * Hide only clears the flag, and LateUpdate moves alpha toward its target each frame. MithrixPanel
 * reuses the fade durations and the text colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KarmaWarnings;

internal sealed class WarningBanner : MonoBehaviour
{
    /// <summary>
    /// At 60 fps the fade-in step is about 0.22 alpha per frame (five frames), and the fade-out
    /// step about 0.11 (nine frames).
    /// </summary>
    internal const float FadeInDuration = 0.075f;
    internal const float FadeOutDuration = 0.15f;

    private const float Width = 1000f;
    private const float CrosshairClearance = 60f;
    private const float HeadlineFontSize = 34f;
    private const float SublineFontSize = 22f;
    private const float MithrixFontSize = 18f;
    private const float MithrixGap = 6f;

    internal static readonly Color TextColor = new Color32(184, 196, 255, 255);

    private static readonly Color MithrixColor = new Color32(146, 155, 201, 255);
    private const string HeadlineText = "Increases Karma";

    private CanvasGroup canvasGroup;
    private TextMeshProUGUI headline;
    private TextMeshProUGUI subline;
    private TextMeshProUGUI mithrix;
    private bool visible;

    /// <summary>
    /// Null while the Mithrix line is hidden, so it reports only what is on screen.
    /// </summary>
    public string MithrixText => mithrix.gameObject.activeSelf ? mithrix.text : null;

    public static WarningBanner Create(RoR2.UI.HUD hud)
    {
        // Parented to the main container and centred on screen, just above the crosshair.
        var parent = hud.mainContainer.transform;

        var gameObject = new GameObject("KarmaWarningsBanner", typeof(RectTransform));
        gameObject.layer = parent.gameObject.layer;
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        // The pivot sits on the bottom edge, so the banner grows upward from 60 units above centre
        // and doesn't cover the crosshair as lines are added.
        rect.pivot = new Vector2(0.5f, 0f);
        rect.sizeDelta = new Vector2(Width, 0f);
        rect.anchoredPosition = new Vector2(0f, CrosshairClearance);

        // Kept out of the parent's layout group.
        gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

        var group = gameObject.AddComponent<VerticalLayoutGroup>();
        group.childAlignment = TextAnchor.LowerCenter;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;

        // The height follows the preferred height of the visible lines; the width stays at the
        // fixed 1000.
        var fitter = gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var canvasGroup = gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        var banner = gameObject.AddComponent<WarningBanner>();
        banner.canvasGroup = canvasGroup;

        banner.headline = CreateText(rect, "Headline", HeadlineFontSize);
        banner.subline = CreateText(rect, "Subline", SublineFontSize);
        banner.mithrix = CreateText(rect, "Mithrix", MithrixFontSize);
        banner.mithrix.color = MithrixColor;
        // The top margin puts a small gap between the warning text and the Mithrix line.
        banner.mithrix.margin = new Vector4(0f, MithrixGap, 0f, 0f);

        if (RiskUICompat.IsRiskUIHud(hud))
        {
            RiskUICompat.ApplyFont(hud, banner.headline);
            RiskUICompat.ApplyFont(hud, banner.subline);
            RiskUICompat.ApplyFont(hud, banner.mithrix);
        }

        // Only the headline starts active; the other lines appear once Show gives them text.
        banner.subline.gameObject.SetActive(false);
        banner.mithrix.gameObject.SetActive(false);

        return banner;
    }

    private static TextMeshProUGUI CreateText(RectTransform parent, string name, float fontSize)
    {
        var gameObject = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        gameObject.transform.SetParent(parent, false);

        var text = gameObject.AddComponent<RoR2.UI.HGTextMeshProUGUI>();
        text.richText = true;
        text.enableWordWrapping = true;
        text.alignment = TextAlignmentOptions.Bottom;
        text.fontSize = fontSize;
        text.color = TextColor;
        text.raycastTarget = false;
        return text;
    }

    public void Show(KarmaWarning warning, string mithrixText)
    {
        visible = true;

        // A warning can hide the headline, leaving only its own text.
        var showHeadline = !warning.HideHeadline;
        // SetActive and text are written only when they change, so calling Show every frame leaves
        // unchanged lines untouched.
        if (headline.gameObject.activeSelf != showHeadline)
        {
            headline.gameObject.SetActive(showHeadline);
        }

        if (showHeadline && headline.text != HeadlineText)
        {
            headline.text = HeadlineText;
        }

        SetLine(subline, warning.Text);
        SetLine(mithrix, mithrixText);
    }

    private static void SetLine(TextMeshProUGUI line, string text)
    {
        // Null or empty text hides the line; its old text stays until the line is shown again.
        var show = !string.IsNullOrEmpty(text);
        if (line.gameObject.activeSelf != show)
        {
            line.gameObject.SetActive(show);
        }

        if (show && line.text != text)
        {
            line.text = text;
        }
    }

    public void Hide()
    {
        // The lines keep their text while LateUpdate fades the banner out.
        visible = false;
    }

    private void LateUpdate()
    {
        var duration = visible ? FadeInDuration : FadeOutDuration;
        // Unscaled time keeps the fade running while the game is paused.
        canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, visible ? 1f : 0f, Time.unscaledDeltaTime / duration);
    }
}
