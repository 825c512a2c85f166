using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace KarmaWarnings.V2;

// One of these is on each HUD, and it warns about the body that HUD is showing.

internal sealed class KarmaWarningsController : MonoBehaviour
{
    private static readonly List<KarmaWarningsController> instances = new List<KarmaWarningsController>();

    // This stage and what you're aiming at, worked out once per frame and shared by every detector

    private readonly WarningContext context = new WarningContext();

    private readonly PortalDetector portals = new PortalDetector();
    private readonly CombatDetector combat = new CombatDetector();

    private IWarningDetector[] detectors;

    private HUD hud;

    private WarningBanner banner;

    private CharacterBody driverBody;
    private InteractionDriver driver;

    private bool showing;
    private KarmaWarning current;

    public static IReadOnlyList<KarmaWarningsController> Instances => instances;

    public bool Showing => showing;
    public KarmaWarning Current => current;

    private void Awake()
    {
        hud = GetComponent<HUD>();

        detectors = new IWarningDetector[] { portals, new InteractableDetector(), combat, new ItemDetector() };
    }

    private void OnEnable()
    {
        instances.Add(this);
    }

    private void OnDisable()
    {
        instances.Remove(this);
    }

    private void Update()
    {
        if (!banner)
        {
            // The HUD's main container may not exist yet

            if (!hud.mainContainer)
                return;

            banner = WarningBanner.Create(hud);
        }

        showing = TryGetWarning(out current);
        if (showing)
            banner.Show(current);
        else
            banner.Hide();
    }

    // Nothing while the mod is switched off; with DebugAlwaysShow on, a test warning
    // when no detector has one.

    private bool TryGetWarning(out KarmaWarning warning)
    {
        warning = new KarmaWarning();
        PluginConfig settings = KarmaWarningsPlugin.Settings;
        if (!settings.Enabled.Value)
            return false;

        if (TryFindDetectorWarning(out warning))
            return true;

        if (settings.DebugAlwaysShow.Value)
        {
            warning = new KarmaWarning { Amount = 1, Text = "when DebugAlwaysShow is on", Priority = WarningPriority.Debug };
            return true;
        }

        return false;
    }

    // Asked of the body this HUD is showing. On equal priority the detector listed first wins

    private bool TryFindDetectorWarning(out KarmaWarning warning)
    {
        warning = new KarmaWarning();

        var body = hud.localUserViewer?.cachedBody;
        if (!body || !KarmaGate.TryGetKarma(out var karma))
            return false;

        if (driverBody != body)
        {
            driverBody = body;
            driver = body.GetComponent<InteractionDriver>();
        }

        context.Update(body, karma, driver ? driver.currentInteractable : null);

        var found = false;
        foreach (var detector in detectors)
        {
            if (!detector.TryGetWarning(context, out var candidate))
                continue;

            if (!found || candidate.Priority > warning.Priority)
            {
                warning = candidate;
                found = true;
            }
        }

        return found;
    }

    // What the debug dump logs for this HUD

    public string Describe()
    {
        var body = hud.localUserViewer?.cachedBody;
        string shown = showing ? $"showing \"{current.Text}\" (+{current.Amount})" : "nothing to show";
        string aimed = context.Target.Root ? context.Target.Root.name : "nothing";

        return $"HUD of {(body ? body.GetDisplayName() : "no body")}: {shown}; " +
               $"stage {context.SceneName} (order {context.StageOrder}), aiming at {aimed}" +
               $"\n    exit: {portals.Describe(context)}" +
               $"\n    fights: {combat.Describe(context)}";
    }
}
