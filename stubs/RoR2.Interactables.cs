/*
 * Stand-in for the game's interactables (RoR2): what the player aims at and interacts with (exits,
 * shrines, purchases, pickups, shop terminals, the teleporter with its charge and boss) and the
 * controllers of the DLC stages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public sealed class InteractionDriver : MonoBehaviour
    {
        /// <summary>
        /// The host sets this directly. In the game the driver keeps it updated itself from what
        /// the body is aiming at.
        /// </summary>
        public GameObject currentInteractable;
    }

    public sealed class Interactor : MonoBehaviour
    {
    }

    public sealed class GenericInteraction : MonoBehaviour
    {
        public string contextToken;
    }

    public enum CostTypeIndex
    {
        None,
        Money,
        PercentHealth,
        LunarCoin,
    }

    public sealed class PurchaseInteraction : MonoBehaviour
    {
        public string contextToken;
        public string displayNameToken;
        public bool available = true;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public int cost;

        // Compares the cost with the money or lunar coins of the interactor's master.
        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            // Only money and lunar coins are checked here, so a PercentHealth or None cost is
            // compared against money. The game asks the cost type's definition whether the
            // interactor can pay.
            var body = activator.GetComponent<CharacterBody>();
            var master = body ? body.master : null;
            return master && (costType == CostTypeIndex.LunarCoin ? master.lunarCoins : master.money) >= cost;
        }
    }

    public sealed class SceneExitController : MonoBehaviour
    {
        public SceneDef destinationScene;
        public bool isAlternatePath;
        public SceneDef tier1AlternateDestinationScene;
        public SceneDef tier2AlternateDestinationScene;
        public SceneDef tier3AlternateDestinationScene;
        public SceneDef tier4AlternateDestinationScene;
        public SceneDef tier5AlternateDestinationScene;
    }

    public sealed class ShrineCatastropheBehavior : MonoBehaviour
    {
    }

    public sealed class HalcyoniteShrineInteractable : MonoBehaviour
    {
        public int interactions;
    }

    public static class InstanceTracker
    {
        private static readonly Dictionary<System.Type, IList> lists = new Dictionary<System.Type, IList>();

        public static List<T> GetInstancesList<T>()
        {
            if (!lists.TryGetValue(typeof(T), out var list)) lists[typeof(T)] = list = new List<T>();
            return (List<T>)list;
        }
    }

    public sealed class GenericPickupController : MonoBehaviour
    {
        public UniquePickup pickup;

        private void OnEnable() => InstanceTracker.GetInstancesList<GenericPickupController>().Add(this);

        private void OnDisable() => InstanceTracker.GetInstancesList<GenericPickupController>().Remove(this);
    }

    public sealed class ShopTerminalBehavior : MonoBehaviour
    {
        public UniquePickup pickup;

        public UniquePickup CurrentPickup() => pickup;
    }

    public sealed class TeleporterInteraction : MonoBehaviour
    {
        public enum ActivationState
        {
            Idle,
            IdleToCharging,
            Charging,
            Charged,
            Finished,
        }

        public static TeleporterInteraction instance { get; private set; }

        public ActivationState activationState;

        public bool isIdle => activationState == ActivationState.Idle;
        public bool isCharged => activationState == ActivationState.Charged;
        public HoldoutZoneController holdoutZoneController => GetComponent<HoldoutZoneController>();
        public BossGroup bossGroup => GetComponent<BossGroup>();
        public float chargeFraction => holdoutZoneController ? holdoutZoneController.charge : 0f;

        private void Awake() => instance = this;

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }

    public sealed class HoldoutZoneController : MonoBehaviour
    {
        public float charge;
    }

    public sealed class BossGroup : MonoBehaviour
    {
        public float totalObservedHealth;
        public float totalMaxObservedMaxHealth;

        public CombatSquad combatSquad => GetComponent<CombatSquad>();
    }

    public sealed class CombatSquad : MonoBehaviour
    {
        public readonly List<CharacterMaster> members = new List<CharacterMaster>();

        public int memberCount => members.Count;
    }

    // The catastrophe provider of the DLC's progression controller.
    public sealed class CatastropheProvider : MonoBehaviour
    {
        public bool majorCatastrophePending;

        public bool WillTriggerMajorCatastrophe() => majorCatastrophePending;
    }

    public sealed class DLC4ProgressionController : MonoBehaviour
    {
        public static DLC4ProgressionController instance { get; private set; }

        public bool ReaperBossDefeated;

        public CatastropheProvider catastropheProvider => GetComponent<CatastropheProvider>();

        private void Awake() => instance = this;

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }

    public sealed class ComputationalExchangeController : MonoBehaviour
    {
        public static ComputationalExchangeController instance { get; private set; }

        public CharacterBody solusVendorBody;
        public bool isAwake;

        private void Awake() => instance = this;

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
