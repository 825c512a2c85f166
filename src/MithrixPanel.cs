/*
 * Builds and drives a side panel that previews how Mithrix changes between two Karma values.
 * Create puts the panel last in the objective panel's vertical layout when that layout exists.
 * Otherwise it places the panel at a fixed top-right spot outside any layout. It also matches the
 * fonts to the HUD. Show and Hide only set the text and the visible flag. LateUpdate fades the
 * CanvasGroup each frame and, in the layout case, takes the panel out of the layout once it has
 * fully faded, so it leaves no gap.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KarmaWarnings;

internal sealed class MithrixPanel : MonoBehaviour
{
    private const float RiskUIHeaderFontSize = 16f;
    private const float RiskUIBodyFontSize = 13.5f;
    private const float FallbackHeaderFontSize = 13f;
    private const float FallbackBodyFontSize = 11f;
    private const int Padding = 10;
    private const float Spacing = 6f;
    private const float FallbackWidth = 300f;

    /// <summary>
    /// The fallback spot is measured from the top-right corner, because Create sets the anchors and
    /// pivot to (1,1) in that case.
    /// </summary>
    private static readonly Vector2 FallbackPosition = new Vector2(-24f, -220f);
    private static readonly Color BackgroundColor = new Color(0f, 0f, 0f, 0.55f);
    private static readonly Color BodyColor = new Color32(195, 199, 211, 255);
    /// <summary>
    /// A rich-text colour tag built from the banner's text colour, passed to the sidebar text so
    /// its highlights match the banner.
    /// </summary>
    private static readonly string AccentHex = "#" + ColorUtility.ToHtmlStringRGB(WarningBanner.TextColor);

    private CanvasGroup canvasGroup;
    private LayoutElement layoutElement;
    private bool inLayout;
    private TextMeshProUGUI header;
    private TextMeshProUGUI body;
    /// <summary>
    /// The last pair that was rendered. -1 means nothing has been rendered yet, so the first Show
    /// with non-negative values always writes the text.
    /// </summary>
    private int shownFrom = -1;
    private int shownTo = -1;
    private bool visible;

    public bool Visible => visible;
    /// <summary>
    /// True while the panel takes room in the parent layout. The fallback panel always ignores
    /// layout, so this is always false there.
    /// </summary>
    public bool TakesSpace => !layoutElement.ignoreLayout;
    public string Header => header.text;
    public string Body => body.text;

    public static MithrixPanel Create(RoR2.UI.HUD hud)
    {
        // Inactive children are searched too, so the objective panel is found even while it is
        // hidden.
        var objective = hud.GetComponentInChildren<RoR2.UI.ObjectivePanelController>(true);
        var objectiveRow = objective ? objective.transform.parent : null;
        var objectivePanel = objectiveRow ? objectiveRow.GetComponent<VerticalLayoutGroup>() : null;
        // The panel joins the objective row only when that row has a VerticalLayoutGroup;
        // otherwise it hangs off the main container.
        var parent = objectivePanel ? objectiveRow : hud.mainContainer.transform;

        var gameObject = new GameObject("KarmaWarningsMithrixPanel", typeof(RectTransform));
        gameObject.layer = parent.gameObject.layer;
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(parent, false);

        var panel = gameObject.AddComponent<MithrixPanel>();
        panel.inLayout = objectivePanel;
        panel.layoutElement = gameObject.AddComponent<LayoutElement>();

        if (panel.inLayout)
        {
            rect.SetAsLastSibling();

            // When the layout doesn't drive child width, the panel copies the objective panel's
            // current width so the two line up.
            if (!objectivePanel.childControlWidth)
            {
                rect.sizeDelta = new Vector2(((RectTransform)objective.transform).rect.width, 0f);
            }
        }
        else
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 1f);
            rect.anchoredPosition = FallbackPosition;
            rect.sizeDelta = new Vector2(FallbackWidth, 0f);
            panel.layoutElement.ignoreLayout = true;
        }

        // A fitter sizes the height to the text only when no parent layout drives it, since a
        // driven height would be overwritten.
        if (!panel.inLayout || !objectivePanel.childControlHeight)
        {
            gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        gameObject.AddComponent<Image>().color = BackgroundColor;

        var group = gameObject.AddComponent<VerticalLayoutGroup>();
        group.padding = new RectOffset(Padding, Padding, Padding, Padding);
        group.spacing = Spacing;
        group.childAlignment = TextAnchor.UpperLeft;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;

        var canvasGroup = gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        panel.canvasGroup = canvasGroup;

        var riskUi = RiskUICompat.IsRiskUIHud(hud);
        // A RiskUI HUD gets fixed sizes. Otherwise the header copies the objective panel's label
        // size and the body copies the tracker prefab's label size, each falling back when that
        // label is not found.
        var headerSize = riskUi
            ? RiskUIHeaderFontSize
            : FontSize(objective ? objective.transform : null, FallbackHeaderFontSize);
        var bodySize = riskUi
            ? RiskUIBodyFontSize
            : FontSize(objective && objective.objectiveTrackerPrefab ? objective.objectiveTrackerPrefab.transform : null,
                FallbackBodyFontSize);
        panel.header = CreateText(rect, "Header", headerSize, WarningBanner.TextColor, TextAlignmentOptions.BottomLeft);
        panel.body = CreateText(rect, "Body", bodySize, BodyColor, TextAlignmentOptions.TopLeft);

        if (riskUi)
        {
            RiskUICompat.ApplyFont(hud, panel.header);
            RiskUICompat.ApplyFont(hud, panel.body);
        }

        // The panel starts outside the layout, so while hidden it takes no space until the first
        // Show.
        panel.SetInLayout(false);

        if (KarmaWarningsPlugin.Settings.DebugLogging.Value)
        {
            KarmaWarningsPlugin.Log.LogInfo($"Mithrix panel: under {(panel.inLayout ? objectiveRow.name : "the fallback position")}, font sizes {headerSize}/{bodySize}, RiskUI={riskUi}");
        }

        return panel;
    }

    private static float FontSize(Transform owner, float fallback)
    {
        // The size is read from a child named "Label". A missing owner, label or text component,
        // or a size that isn't positive, gives the fallback.
        var label = owner ? owner.Find("Label") : null;
        var text = label ? label.GetComponent<TMP_Text>() : null;
        return text && text.fontSize > 0f ? text.fontSize : fallback;
    }

    private static TextMeshProUGUI CreateText(RectTransform parent, string name, float fontSize, Color color, TextAlignmentOptions alignment)
    {
        var gameObject = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        gameObject.transform.SetParent(parent, false);

        var text = gameObject.AddComponent<RoR2.UI.HGTextMeshProUGUI>();
        text.richText = true;
        text.enableWordWrapping = true;
        text.alignment = alignment;
        text.fontSize = fontSize;
        text.color = color;
        text.raycastTarget = false;
        return text;
    }

    public void Show(int fromKarma, int toKarma)
    {
        // No increase means there is nothing to preview, so the panel fades out instead.
        if (toKarma <= fromKarma)
        {
            Hide();
            return;
        }

        visible = true;
        // The panel rejoins the layout before the repeat check, so a repeated pair still gets its
        // space back after a Hide.
        SetInLayout(true);

        // Same pair as last time: the text is already current, so it is not rebuilt.
        if (fromKarma == shownFrom && toKarma == shownTo)
        {
            return;
        }

        shownFrom = fromKarma;
        shownTo = toKarma;
        header.text = $"Mithrix at Karma {toKarma}";
        body.text = MithrixEffects.SidebarText(fromKarma, toKarma, AccentHex);
    }

    public void Hide()
    {
        // The text stays. LateUpdate fades it out and only then drops the panel from the layout.
        visible = false;
    }

    private void LateUpdate()
    {
        var duration = visible ? WarningBanner.FadeInDuration : WarningBanner.FadeOutDuration;
        // Unscaled time keeps the fade moving while the game is paused. Each second of the
        // duration moves alpha by the full amount: at 60 fps a 0.075 s fade-in moves about 0.22
        // per frame and finishes in five frames.
        canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, visible ? 1f : 0f, Time.unscaledDeltaTime / duration);

        if (!inLayout)
        {
            return;
        }

        // The panel leaves the layout only once it is fully transparent, so it doesn't collapse in
        // the middle of a fade.
        if (!visible && canvasGroup.alpha <= 0f)
        {
            SetInLayout(false);
        }

        // RiskUI parents its controllers outside this container but adds its own children inside it.
        var parent = transform.parent;
        if (transform.GetSiblingIndex() != parent.childCount - 1)
        {
            transform.SetAsLastSibling();
        }
    }

    private void SetInLayout(bool value)
    {
        // Only a panel created inside a layout ever changes. If ignoreLayout equals the requested
        // value, the state is the opposite of what is wanted, so it flips: SetInLayout(true) with
        // ignoreLayout true sets it to false.
        if (inLayout && layoutElement.ignoreLayout == value)
        {
            layoutElement.ignoreLayout = !value;
        }
    }
}
