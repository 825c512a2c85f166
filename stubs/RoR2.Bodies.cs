/*
 * Stand-in for the game's characters (RoR2): live bodies with their health, aim and inventory,
 * the body catalog, masters and player controllers, and the state machines the game runs on them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1,
    }

    public static class BodyCatalog
    {
        private static readonly Dictionary<string, BodyIndex> byName = new Dictionary<string, BodyIndex>();

        // Host-side: the index of the name, registering it the first time.
        public static BodyIndex Register(string bodyName)
        {
            if (!byName.TryGetValue(bodyName, out var index))
            {
                byName[bodyName] = index = (BodyIndex)byName.Count;
            }
            return index;
        }

        public static BodyIndex FindBodyIndex(string bodyName) => byName.TryGetValue(bodyName, out var index) ? index : BodyIndex.None;
    }

    public sealed class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instancesList.AsReadOnly();

        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;
        public float radius = 1f;

        // The master's inventory, or the body's own without a master.
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        /// <summary>
        /// Always the object's own position here. The game uses the body's core transform when it
        /// has one.
        /// </summary>
        public Vector3 corePosition => transform.position;

        /// <summary>
        /// The GameObject's name here. The game returns the localized name from the body's name
        /// token.
        /// </summary>
        public string GetDisplayName() => name;

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);
    }

    public sealed class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public float fullHealth = 100f;

        public float healthFraction => health / fullHealth;
    }

    public sealed class InputBankTest : MonoBehaviour
    {
        public Vector3 aimOrigin;
        public Vector3 aimDirection;
    }

    public sealed class CharacterMaster : MonoBehaviour
    {
        public uint money;
        public uint lunarCoins;

        public Inventory inventory => GetComponent<Inventory>();
    }

    public sealed class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = instancesList.AsReadOnly();

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);
    }

    public sealed class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityState state;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.Components.OfType<EntityStateMachine>().FirstOrDefault(machine => machine.customName == customName);
    }
}

namespace EntityStates
{
    public class EntityState
    {
    }
}

namespace EntityStates.LunarTeleporter
{
    public class LunarTeleporterBaseState : EntityState
    {
    }

    public class Idle : LunarTeleporterBaseState
    {
    }
}

namespace EntityStates.Sconce
{
    public class Inactive : EntityState
    {
    }
}
