/*
 * Resolves the aimed GameObject into the components that warning detectors read, and turns them
 * into warnings about interactables. Refresh rebuilds every lookup together, and only when the
 * root changes. InteractableDetector then reads context.Target and tests its conditions in a fixed
 * order. It returns the result of the first branch whose condition holds. Only the Halcyonite
 * branch changes the warning after making it: it hides the headline once the shrine is draining.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KarmaWarnings.V2;

/// <summary>
/// The interactable under the centre of the screen, resolved from the root the engine's raycast
/// returns. The components that conditions read may sit on the root, below it or above it, so
/// each is found by GetComponent, then GetComponentInChildren, then GetComponentInParent.
/// </summary>
internal sealed class AimedTarget
{
    /// <summary>
    /// Empty unless the root itself carries the TeleporterInteraction. AimedAtMoon scans this
    /// array, so it must be rebuilt whenever Root changes, and Refresh does that.
    /// </summary>
    private EntityStateMachine[] teleporterMachines = System.Array.Empty<EntityStateMachine>();

    public GameObject Root;
    public GenericInteraction Generic;
    public PurchaseInteraction Purchase;
    public SceneExitController Exit;
    public ShrineCatastropheBehavior Descent;
    public HalcyoniteShrineInteractable Halcyon;
    public GenericPickupController Pickup;
    public ShopTerminalBehavior Shop;
    public TeleporterInteraction Teleporter;
    public NetworkIdentity Identity;

    /// <summary>
    /// Prefers the GenericInteraction token, falls back to the purchase token, and gives null when
    /// neither component was found.
    /// </summary>
    public string ContextToken => Generic ? Generic.contextToken : (Purchase ? Purchase.contextToken : null);

    /// <summary>
    /// A TeleporterInteraction found on a child or parent of the root does not count; only one on
    /// the root itself does.
    /// </summary>
    public bool IsTeleporter => Teleporter && Root == Teleporter.gameObject;

    /// <summary>True while one of the aimed teleporter's state machines is in a lunar teleporter
    /// state other than Idle.</summary>
    public bool AimedAtMoon
    {
        get
        {
            foreach (EntityStateMachine machine in teleporterMachines)
            {
                // Idle is itself a lunar teleporter state, so it is excluded by name. A machine in
                // Idle gives false; any other state derived from the base gives true.
                if (machine && machine.state is EntityStates.LunarTeleporter.LunarTeleporterBaseState
                    && !(machine.state is EntityStates.LunarTeleporter.Idle)) return true;
            }
            return false;
        }
    }

    public void Refresh(GameObject aimed)
    {
        // Skipping an unchanged root keeps each call to one comparison. All fields below are
        // rebuilt together, so they always describe the same Root.
        if (aimed == Root) return;
        Root = aimed;
        Generic = Find<GenericInteraction>(aimed);
        Purchase = Find<PurchaseInteraction>(aimed);
        Exit = Find<SceneExitController>(aimed);
        Descent = Find<ShrineCatastropheBehavior>(aimed);
        Halcyon = Find<HalcyoniteShrineInteractable>(aimed);
        Pickup = Find<GenericPickupController>(aimed);
        Shop = Find<ShopTerminalBehavior>(aimed);
        Teleporter = Find<TeleporterInteraction>(aimed);
        Identity = Find<NetworkIdentity>(aimed);
        // Must run after Teleporter is assigned, because IsTeleporter reads both Teleporter and
        // Root.
        teleporterMachines = IsTeleporter ? Teleporter.GetComponentsInChildren<EntityStateMachine>() : System.Array.Empty<EntityStateMachine>();
    }

    private static T Find<T>(GameObject root) where T : Component
    {
        // A null or destroyed root yields null for every component, which clears fields left from
        // the previous target.
        if (!root) return null;
        T found = root.GetComponent<T>();
        // The search goes self, then descendants, then ancestors, and the first hit wins, so a
        // component on the root shadows one in its children.
        if (!found) found = root.GetComponentInChildren<T>();
        if (!found) found = root.GetComponentInParent<T>();
        return found;
    }
}

/// <summary>Interactable conditions: descents, hidden chests, Halcyonite shrines.</summary>
internal sealed class InteractableDetector : IWarningDetector
{
    private const string GoldChestName = "GOLDCHEST_NAME";
    private const int InteractionsWhenDraining = 2;
    private const string CatastropheText = "when you survive the catastrophe teleporter";

    private static readonly string[] HiddenChestScenes = { "dampcavesimple", "rootjungle", "repurposedcrater" };

    private static readonly string[] CatastropheIds = { KarmaTriggers.SurviveMajorCatastrophe };
    private static readonly string[] ChestIds = { KarmaTriggers.OpenHiddenGoldChest };
    private static readonly string[] HalcyonIds = { KarmaTriggers.CompleteHalcyonShrine };

    public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
    {
        warning = default;
        var target = context.Target;
        // With nothing aimed, no interactable warning is possible.
        if (!target.Root) return false;

        // Only the first branch whose condition holds is tried. A failing TryMake returns false
        // and does not fall through to the checks below.
        if (target.Descent && IsAvailable(target))
            return context.TryMake(CatastropheText, 100, CatastropheIds, false, out warning);
        // Warns only for an uncharged teleporter, and only while the progression controller
        // reports that it will trigger a major catastrophe.
        if (target.Teleporter && !target.Teleporter.isCharged && IsCatastropheTeleporter())
            return context.TryMake(CatastropheText, 100, CatastropheIds, false, out warning);
        if (IsHiddenChest(context) && IsAvailable(target))
            return context.TryMake("when you open this Legendary Chest", 90, ChestIds, false, out warning);
        if (target.Halcyon)
        {
            // Two or more interactions count as draining. With interactions at 2, the warning has
            // the "interact again" text and a hidden headline; at 1 it has the kill text.
            bool drained = target.Halcyon.interactions >= InteractionsWhenDraining;
            bool ok = context.TryMake(drained ? "Interact again before it fills to avoid Karma" : "when you kill the Halcyonite", 90, HalcyonIds, false, out warning);
            warning.HideHeadline = drained;
            return ok;
        }
        return false;
    }

    internal static bool IsCatastropheTeleporter()
    {
        var progression = DLC4ProgressionController.instance;
        return progression && progression.catastropheProvider && progression.catastropheProvider.WillTriggerMajorCatastrophe();
    }

    /// <summary>
    /// A target without a PurchaseInteraction counts as available.
    /// </summary>
    private static bool IsAvailable(AimedTarget target) => !target.Purchase || target.Purchase.available;

    private static bool IsHiddenChest(WarningContext context)
    {
        var target = context.Target;
        // Three tests in turn: the purchase token must be the gold chest's, the scene must be one
        // of the listed ones, and the object must have a nonzero sceneId, which Unity networking
        // gives to objects saved in the scene rather than spawned at runtime.
        if (!target.Purchase || target.Purchase.displayNameToken != GoldChestName) return false;
        if (System.Array.IndexOf(HiddenChestScenes, context.SceneName) < 0) return false;
        return target.Identity && target.Identity.sceneId.Value != 0;
    }
}
