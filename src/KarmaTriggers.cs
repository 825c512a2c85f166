/*
 * Names the game's karma triggers by their string identifiers and resolves an identifier to its
 * definition in the current run. The warnings, the item rules and the earned-state tracker all
 * share these constants, so they refer to a trigger by the same string. FindInRun filters out
 * triggers the current run does not use.
 */
using RoR2;
using RoR2.Karma;

namespace KarmaWarnings
{
    // The identifiers of the game's karma triggers, looked up by identifier rather than by index.
    static class KarmaTriggers
    {
        /// <summary>
        /// Each value is passed unchanged to FindKarmaTriggerByIdentifier, so it must match the
        /// game's identifier exactly. Otherwise no trigger is found and the trigger is treated as
        /// absent from the run.
        /// </summary>
        public const string DefeatAurelionite = "DefeatAurelionite";
        public const string ArtifactWorldComplete = "ArtifactWorldComplete";
        public const string BeatChampRushReaper = "BeatChampRushReaper";
        public const string CollectHallowedItems = "CollectHallowedItems";
        public const string CollectLotsOfItems = "CollectLotsOfItems";
        public const string CollectLunarItems = "CollectLunarItems";
        public const string CollectMealItems = "CollectMealItems";
        public const string CompletedArena = "CompletedArena";
        public const string CompleteHalcyonShrine = "CompleteHalcyonShrine";
        public const string DefeatFalseSon = "DefeatFalseSon";
        public const string DefeatSolusHeart = "DefeatSolusHeart";
        public const string DefeatSolusWing = "DefeatSolusWing";
        public const string EnterArena = "EnterArena";
        public const string GetEliteAffix = "GetEliteAffix";
        public const string KickedOutOfBazaar = "KickedOutOfBazaar";
        public const string KickedOutOfCompExchange = "KickedOutOfCompExchange";
        public const string KillBossQuickly = "KillBossQuickly";
        public const string KilledElementalLemurians = "KilledElementalLemurians";
        public const string KillProvidence = "KillProvidence";
        public const string LoopAtLeastOnce = "LoopAtLeastOnce";
        public const string OpenHiddenGoldChest = "OpenHiddenGoldChest";
        public const string PledgeLoyalty = "PledgeLoyalty";
        public const string ScavSanctumBeaten = "ScavSanctumBeaten";
        public const string SuperRoboBallBossBeaten = "SuperRoboBallBossBeaten";
        public const string SurviveMajorCatastrophe = "SurviveMajorCatastrophe";

        /// <summary>
        /// Each identifier appears once, in alphabetical order. KarmaTriggerState.Describe walks
        /// this list, so the dump follows this order and leaves out any constant not added here.
        /// </summary>
        public static readonly string[] All =
        {
            ArtifactWorldComplete,
            BeatChampRushReaper,
            CollectHallowedItems,
            CollectLotsOfItems,
            CollectLunarItems,
            CollectMealItems,
            CompletedArena,
            CompleteHalcyonShrine,
            DefeatAurelionite,
            DefeatFalseSon,
            DefeatSolusHeart,
            DefeatSolusWing,
            EnterArena,
            GetEliteAffix,
            KickedOutOfBazaar,
            KickedOutOfCompExchange,
            KillBossQuickly,
            KilledElementalLemurians,
            KillProvidence,
            LoopAtLeastOnce,
            OpenHiddenGoldChest,
            PledgeLoyalty,
            ScavSanctumBeaten,
            SuperRoboBallBossBeaten,
            SurviveMajorCatastrophe,
        };

        // The trigger's definition, if the running game uses it.
        public static KarmaTriggerDef FindInRun(string id)
        {
            // Outside a run there is no manager, so every identifier is reported as absent.
            KarmaManager manager = KarmaManager.instance;
            if (!manager)
            {
                return null;
            }
            KarmaTriggerDef trigger = manager.FindKarmaTriggerByIdentifier(id);
            // A trigger the game knows but this run does not use is treated the same as an unknown
            // one.
            if (trigger == null || !manager.IsRunUsingTrigger(trigger.karmaTriggerIndex))
            {
                return null;
            }
            return trigger;
        }
    }
}
