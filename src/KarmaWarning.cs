using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KarmaWarnings.V2;

/// <summary>
/// One warning above the crosshair: a headline and the text under it that says what you're about to trigger
/// </summary>
internal struct KarmaWarning
{
    public int Amount;

    public bool HideHeadline;

    public string Text;
    public int Priority;
}
