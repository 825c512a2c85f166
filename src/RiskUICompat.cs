/*
 * Recognises a RiskUI HUD by the prefix of its object name and copies the HUD money text's font
 * and material onto a text. If that font is missing, the text is left as it was.
 */
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace KarmaWarnings;

internal static class RiskUICompat
{
    private const string HudPrefabName = "RiskUI";

    public static bool IsRiskUIHud(HUD hud)
    {
        return hud && hud.name.StartsWith(HudPrefabName);
    }

    // Uses the font of the HUD's money text.
    public static void ApplyFont(HUD hud, TMP_Text text)
    {
        var money = hud.moneyText ? hud.moneyText.targetText : null;
        if (!money || !money.font)
        {
            return;
        }

        text.font = money.font;
        text.fontSharedMaterial = money.fontSharedMaterial;
    }
}
