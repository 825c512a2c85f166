/*
 * Names the game's karma triggers by identifier and looks one up only while the run uses it. Each
 * constant's value equals its own name. All lists every one of the twenty-four constants. Other
 * classes pass these strings as trigger ids when making warnings and testing rules.
 */
using RoR2;
using RoR2.Karma;

namespace KarmaWarnings.V2;

/// <summary>
/// Identifier strings for the game's karma triggers. FindInRun returns a trigger only while the
/// current run uses it.
/// </summary>
internal static class KarmaTriggers
{
    public const string ArtifactWorldComplete = "ArtifactWorldComplete";
    public const string BeatChampRushReaper = "BeatChampRushReaper";
    public const string CollectHallowedItems = "CollectHallowedItems";
    public const string CollectLotsOfItems = "CollectLotsOfItems";
    public const string CollectLunarItems = "CollectLunarItems";
    public const string CollectMealItems = "CollectMealItems";
    public const string CompletedArena = "CompletedArena";
    public const string CompleteHalcyonShrine = "CompleteHalcyonShrine";
    public const string DefeatAurelionite = "DefeatAurelionite";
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
    public const string SuperRoboBallBossBeaten = "SuperRoboBallBossBeaten";
    public const string SurviveMajorCatastrophe = "SurviveMajorCatastrophe";

    /// <summary>
    /// Holds one entry for each constant above, with none repeated.
    /// </summary>
    public static readonly string[] All = {
        ArtifactWorldComplete, BeatChampRushReaper, CollectHallowedItems, CollectLotsOfItems, CollectLunarItems,
        CollectMealItems, CompletedArena, CompleteHalcyonShrine, DefeatAurelionite, DefeatFalseSon,
        DefeatSolusHeart, DefeatSolusWing, EnterArena, GetEliteAffix, KickedOutOfBazaar,
        KickedOutOfCompExchange, KillBossQuickly, KilledElementalLemurians, KillProvidence,
        LoopAtLeastOnce, OpenHiddenGoldChest, PledgeLoyalty, SuperRoboBallBossBeaten, SurviveMajorCatastrophe,
    };

    public static KarmaTriggerDef FindInRun(string id)
    {
        var manager = KarmaManager.instance;
        // With no KarmaManager instance, nothing can be found.
        if (!manager) return null;
        var trigger = manager.FindKarmaTriggerByIdentifier(id);
        // A trigger the manager knows but the current run does not use also gives null, so callers
        // need only a null check.
        if (trigger == null || !manager.IsRunUsingTrigger(trigger.karmaTriggerIndex)) return null;
        return trigger;
    }
}
