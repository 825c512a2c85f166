/*
 * Tracks which game object the survivor is aiming at and finds its interaction components
 * (generic, purchase, scene exit, shrines, pickup, shop terminal, teleporter, network identity).
 * Refresh redoes the lookups only when the aimed object changes, so callers can run it every tick
 * and then read the cached fields. Teleporter state machines are gathered only when the teleporter
 * itself is aimed at, and AimedAtMoon checks whether any of them is in an active lunar teleporter
 * state.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KarmaWarnings
{
    /// <summary>What the survivor is aiming at, resolved across the object's components.</summary>
    sealed class AimedTarget
    {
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
        /// Starts as an empty array so AimedAtMoon can loop without a null check before the first
        /// Refresh.
        /// </summary>
        EntityStateMachine[] teleporterMachines = Array.Empty<EntityStateMachine>();

        /// <summary>The context token of the aimed interaction, if any.</summary>
        public string ContextToken => Generic ? Generic.contextToken : Purchase ? Purchase.contextToken : null;

        /// <summary>
        /// Find may return a teleporter from a parent or child, so this is true only when the aimed
        /// object is the teleporter's own object.
        /// </summary>
        public bool IsTeleporter => Teleporter && Root == Teleporter.gameObject;

        /// <summary>Whether a teleporter state machine is in a lunar teleporter state other than Idle.</summary>
        public bool AimedAtMoon
        {
            get
            {
                foreach (var machine in teleporterMachines)
                    if (machine && machine.state is EntityStates.LunarTeleporter.LunarTeleporterBaseState
                        and not EntityStates.LunarTeleporter.Idle)
                        return true;
                return false;
            }
        }

        /// <summary>Resolves the components once per object, not once per tick.</summary>
        public void Refresh(GameObject aimed)
        {
            // Comparing with the cached root skips every component search while the aim stays on
            // the same object.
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
            // Any other target clears the machines, so AimedAtMoon is false unless the teleporter
            // itself is aimed at.
            teleporterMachines = IsTeleporter ? Teleporter.GetComponentsInChildren<EntityStateMachine>() : Array.Empty<EntityStateMachine>();
        }

        static T Find<T>(GameObject root) where T : Component
        {
            // A null or destroyed object leaves every field null.
            if (!root) return null;
            T found = root.GetComponent<T>();
            // The object itself first, then its children, then its parents.
            if (!found) found = root.GetComponentInChildren<T>();
            if (!found) found = root.GetComponentInParent<T>();
            return found;
        }
    }
}
