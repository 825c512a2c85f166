/*
 * Stand-in for the engine's UI layout components (UnityEngine.UI): they hold the properties the
 * plug-in sets; there is no layout pass.
 */
namespace UnityEngine.UI;

public sealed class LayoutElement : MonoBehaviour
{
    public bool ignoreLayout { get; set; }
}

public sealed class VerticalLayoutGroup : MonoBehaviour
{
    public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
    public float spacing { get; set; }
    public TextAnchor childAlignment { get; set; }
    public bool childControlWidth { get; set; }
    public bool childControlHeight { get; set; }
    public bool childForceExpandWidth { get; set; }
    public bool childForceExpandHeight { get; set; }
}

public sealed class ContentSizeFitter : MonoBehaviour
{
    public enum FitMode
    {
        Unconstrained,
        MinSize,
        PreferredSize,
    }

    public FitMode horizontalFit { get; set; }
    public FitMode verticalFit { get; set; }
}

public sealed class Image : MonoBehaviour
{
    public Color color { get; set; }
}
