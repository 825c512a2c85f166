/*
 * Runs on each HUD object and asks its detectors every frame for a warning about the HUD's viewed
 * body. It shows the warning with the highest priority in a banner. The banner and the Mithrix
 * sidebar are created on the HUD when first needed, then shown or hidden each frame. The preview
 * setting chooses whether the karma levels gained appear in the banner, in the sidebar or nowhere.
 * All live controllers sit in a shared static list so the plugin's debug dump can describe each
 * one.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace KarmaWarnings
{
    // One per HUD: finds the strongest warning for the HUD's body and shows it in a banner, with an
    // optional preview of what the karma gained changes about Mithrix.
    internal sealed class KarmaWarningsController : MonoBehaviour
    {
        /// <summary>
        /// OnEnable adds to it and OnDisable removes from it, so disabled or destroyed controllers
        /// drop out.
        /// </summary>
        public static IReadOnlyList<KarmaWarningsController> Instances => instances;

        private static readonly List<KarmaWarningsController> instances = new List<KarmaWarningsController>();

        public bool Showing => showing;
        public KarmaWarning Current => current;
        public WarningBanner Banner => banner;
        public MithrixPanel MithrixPanel => mithrixPanel;

        /// <summary>
        /// One context is reused and refreshed each frame before the detectors run.
        /// </summary>
        private readonly WarningContext context = new WarningContext();
        /// <summary>
        /// Unlike the other detectors, these two are kept in fields so Describe can report their
        /// state.
        /// </summary>
        private readonly PortalDetector portals = new PortalDetector();
        private readonly CombatDetector combat = new CombatDetector();

        private IWarningDetector[] detectors;
        private HUD hud;
        private WarningBanner banner;
        private MithrixPanel mithrixPanel;
        private CharacterBody driverBody;
        private InteractionDriver driver;
        private bool showing;
        private KarmaWarning current;
        private int currentKarma;

        private void Awake()
        {
            hud = GetComponent<HUD>();
            // Order decides ties: a later detector replaces the current pick only with a strictly
            // higher priority, so on equal priority the earlier one wins.
            detectors = new IWarningDetector[]
            {
                portals,
                new InteractableDetector(),
                combat,
                new ItemDetector(),
            };
        }

        private void OnEnable() => instances.Add(this);

        private void OnDisable() => instances.Remove(this);

        private void Update()
        {
            // The banner can only be built once the HUD's main container exists; until then the
            // frame is skipped.
            if (!banner)
            {
                if (!hud.mainContainer)
                {
                    return;
                }
                banner = WarningBanner.Create(hud);
            }

            showing = TryGetWarning(out current, out currentKarma);
            // A warning that hides its headline turns the Mithrix preview off whatever the setting
            // says.
            MithrixPreviewMode preview = current.HideHeadline ? MithrixPreviewMode.Off : KarmaWarningsPlugin.Settings.MithrixPreview.Value;
            // The target level is capped at the maximum: with karma one below it and an amount of
            // 3, to equals the maximum.
            int to = Mathf.Min(currentKarma + current.Amount, KarmaManager.maxKarma);

            if (showing)
            {
                banner.Show(current, preview == MithrixPreviewMode.Banner ? MithrixEffects.BannerText(currentKarma, to) : null);
            }
            else
            {
                banner.Hide();
            }

            // The sidebar is created on first use in sidebar mode and is hidden in every other
            // case.
            if (showing && preview == MithrixPreviewMode.Sidebar)
            {
                if (!mithrixPanel)
                {
                    mithrixPanel = MithrixPanel.Create(hud);
                }
                mithrixPanel.Show(currentKarma, to);
            }
            else if (mithrixPanel)
            {
                mithrixPanel.Hide();
            }
        }

        private bool TryGetWarning(out KarmaWarning warning, out int karma)
        {
            warning = default;
            karma = 0;
            var config = KarmaWarningsPlugin.Settings;
            if (!config.Enabled.Value)
            {
                return false;
            }

            if (TryFindDetectorWarning(out warning, out karma))
            {
                return true;
            }

            // For confirming placement while nothing real is detected: no karma gate, no rule.
            if (config.DebugAlwaysShow.Value)
            {
                // The result is ignored. Karma holds the current value when karma is enabled and 0
                // otherwise, and the fixed warning is shown either way.
                KarmaGate.TryGetKarma(out karma);
                warning = new KarmaWarning { Amount = 1, Text = "when DebugAlwaysShow is on", Priority = 0 };
                return true;
            }
            return false;
        }

        private bool TryFindDetectorWarning(out KarmaWarning warning, out int karma)
        {
            warning = default;
            CharacterBody body = hud.localUserViewer?.cachedBody;
            karma = 0;
            // With no viewed body, or karma unable to rise (no manager, karma disabled or at the
            // maximum), no detector runs.
            if (!body || !KarmaGate.TryGetKarma(out karma))
            {
                return false;
            }

            // The interaction driver is looked up only when the viewed body changes, not every
            // frame.
            if (body != driverBody)
            {
                driverBody = body;
                driver = body.GetComponent<InteractionDriver>();
            }
            context.Update(body, karma, driver ? driver.currentInteractable : null);
            bool hasWarning = false;
            foreach (IWarningDetector detector in detectors)
            {
                if (detector.TryGetWarning(context, out KarmaWarning w))
                {
                    // With priorities 2, 5 and 5 in detector order, the first 5 is kept.
                    if (!hasWarning || w.Priority > warning.Priority)
                    {
                        warning = w;
                        hasWarning = true;
                    }
                }
            }
            return hasWarning;
        }

        // Used by the debug dump only.
        public string Describe()
        {
            CharacterBody body = hud.localUserViewer?.cachedBody;
            // Reports the latest frame's result and context, plus the portal and combat detectors'
            // own descriptions.
            string shown = showing ? $"showing \"{current.Text}\" (+{current.Amount})" : "nothing to show";
            string aiming = context.Target.Root ? context.Target.Root.name : "nothing";
            return $"HUD of {(body ? body.GetDisplayName() : "no body")}: {shown}; " +
                   $"stage {context.SceneName} (order {context.StageOrder}), aiming at {aiming}" +
                   $"\n    exit: {portals.Describe(context)}" +
                   $"\n    fights: {combat.Describe(context)}";
        }
    }
}
