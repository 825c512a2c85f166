/*
 * Stand-in for the game's HUD (RoR2.UI): the HUD with its target-changed event, main container,
 * viewer and money text, the objective panel, and the game's text class.
 */
using System;
using TMPro;
using UnityEngine;

namespace RoR2
{
    public sealed class LocalUser
    {
        public CharacterBody cachedBody;
    }
}

namespace RoR2.UI
{
    public sealed class HUD : MonoBehaviour
    {
        public static event Action<HUD> onHudTargetChangedGlobal;

        public GameObject mainContainer;
        public LocalUser localUserViewer;
        public MoneyText moneyText;

        // Host-side: the HUD now views this body.
        public void SetTarget(CharacterBody body)
        {
            localUserViewer ??= new LocalUser();
            localUserViewer.cachedBody = body;
            onHudTargetChangedGlobal?.Invoke(this);
        }
    }

    public sealed class MoneyText : MonoBehaviour
    {
        public TextMeshProUGUI targetText;
    }

    public sealed class ObjectivePanelController : MonoBehaviour
    {
        public GameObject objectiveTrackerPrefab;
    }

    public sealed class HGTextMeshProUGUI : TextMeshProUGUI
    {
    }
}
