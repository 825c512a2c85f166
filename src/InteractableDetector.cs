/*
 * Warns about interactions that add karma: the catastrophe Descent shrine, a teleporter that will
 * start a major catastrophe, a Legendary Chest placed with certain scenes, and the Halcyon shrine.
 * All checks read the aimed target from the context. The first case that matches returns, so one
 * interaction gives at most one warning. IsCatastropheTeleporter asks the DLC progression
 * controller whether the catastrophe will start.
 */
using System;
using RoR2;
using UnityEngine;

namespace KarmaWarnings
{
    /// <summary>Non-item interactions karma is won and lost through.</summary>
    sealed class InteractableDetector : IWarningDetector
    {
        const string GoldChestName = "GOLDCHEST_NAME";

        static readonly string[] HiddenChestScenes = { "dampcavesimple", "rootjungle", "repurposedcrater" };

        // Interactions after which the Halcyon shrine is draining.
        const int InteractionsWhenDraining = 2;

        static readonly string[] CatastropheIds = { KarmaTriggers.SurviveMajorCatastrophe };
        static readonly string[] ChestIds = { KarmaTriggers.OpenHiddenGoldChest };
        static readonly string[] HalcyonIds = { KarmaTriggers.CompleteHalcyonShrine };

        const string CatastropheText = "when you survive the catastrophe teleporter";

        public bool TryGetWarning(WarningContext context, out KarmaWarning warning)
        {
            warning = default;

            AimedTarget target = context.Target;
            // With nothing aimed at, there is nothing to check.
            if (!target.Root) return false;

            // Test the Descent before the teleporter test.
            if (target.Descent && IsAvailable(target))
                return context.TryMake(CatastropheText, 100, CatastropheIds, false, out warning);

            // An uncharged teleporter gets the same catastrophe warning while the catastrophe is
            // pending. A charged one does not.
            if (target.Teleporter && !target.Teleporter.isCharged && IsCatastropheTeleporter())
                return context.TryMake(CatastropheText, 100, CatastropheIds, false, out warning);

            if (IsHiddenChest(context) && IsAvailable(target))
                return context.TryMake("when you open this Legendary Chest", 90, ChestIds, false, out warning);

            if (target.Halcyon)
            {
                // Example: after two interactions the shrine counts as draining, and the text
                // changes to what to do instead.
                bool draining = target.Halcyon.interactions >= InteractionsWhenDraining;
                // Once Draining the headline is hidden and the text tells what to do instead.
                string text = draining ? "Interact again before it fills to avoid Karma" : "when you kill the Halcyonite";
                bool warned = context.TryMake(text, 90, HalcyonIds, false, out warning);
                warning.HideHeadline = draining;
                return warned;
            }

            return false;
        }

        internal static bool IsCatastropheTeleporter()
        {
            DLC4ProgressionController progression = DLC4ProgressionController.instance;
            return progression && progression.catastropheProvider
                && progression.catastropheProvider.WillTriggerMajorCatastrophe();
        }

        /// <summary>
        /// A target without a purchase component always counts as available.
        /// </summary>
        static bool IsAvailable(AimedTarget target) => !target.Purchase || target.Purchase.available;

        static bool IsHiddenChest(WarningContext context)
        {
            AimedTarget target = context.Target;
            if (!target.Purchase || target.Purchase.displayNameToken != GoldChestName) return false;
            // Only the scenes listed in HiddenChestScenes count.
            if (Array.IndexOf(HiddenChestScenes, context.SceneName) < 0) return false;
            // Only a chest placed with the scene counts.
            return target.Identity && target.Identity.sceneId.Value != 0u;
        }
    }
}
