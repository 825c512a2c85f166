/*
 * Stand-in for the text library (TMPro): a text component that holds what the plug-in sets on it.
 */
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft,
    BottomLeft,
    Bottom,
}

public sealed class TMP_FontAsset : Object
{
}

public class TMP_Text : MonoBehaviour
{
    public string text { get; set; }
    public TMP_FontAsset font { get; set; }
    public Material fontSharedMaterial { get; set; }
    public float fontSize { get; set; } = 36f;
    public Color color { get; set; }
    public bool richText { get; set; }
    public bool enableWordWrapping { get; set; }
    public TextAlignmentOptions alignment { get; set; }
    public bool raycastTarget { get; set; }
    public Vector4 margin { get; set; }
}

public class TextMeshProUGUI : TMP_Text
{
}
