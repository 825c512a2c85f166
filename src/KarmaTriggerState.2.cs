using System;
using System.Collections.Generic;
using System.Text;
using RoR2;
using TMPro;
using UnityEngine;

namespace KarmaWarnings.V2;

// Which one-time Karma triggers have already paid out this run. A trigger's own state is used
// where it is set; otherwise a rise in Karma on a trigger's home stage, or what the world shows,
// marks it as earned. Nothing writes to the game

internal static class KarmaTriggerState
{
    public static void Install()
    {
        Run.onRunStartGlobal += OnRunStart;
        Run.onRunDestroyGlobal += OnRunDestroy;
        KarmaManager.onKarmaChangedClient += OnKarmaChanged;
    }

    public static void Uninstall()
    {
        Run.onRunStartGlobal -= OnRunStart;
        Run.onRunDestroyGlobal -= OnRunDestroy;
        KarmaManager.onKarmaChangedClient -= OnKarmaChanged;
    }

    private static void OnRunStart(Run run)
    {
        earned.Clear();
        lastKarma = Math.Max(run.ruleBook.startingKarma, 0);
    }

    private static void OnRunDestroy(Run run)
    {
        earned.Clear();
        lastKarma = -1;
    }

    private static void OnKarmaChanged(KarmaManager manager, int karma)
    {
        var before = lastKarma;
        lastKarma = karma;
        if (before < 0 || karma <= before)
            return;

        var scene = SceneCatalog.GetSceneDefForCurrentScene();
        if (scene && HomeStages.TryGetValue(scene.cachedName, out var ids))
            foreach (var id in ids)
                earned.Add(id);
    }

    public static bool IsEarned(string id)
    {
        var manager = KarmaManager.instance;
        if (!manager)
            return false;

        var def = manager.FindKarmaTriggerByIdentifier(id);
        var trigger = def != null ? manager.FindInstancedTrigger(def.karmaTriggerIndex) : null;
        if (trigger == null || trigger.IsRepeatable())
            return false;

        if (trigger.isComplete || earned.Contains(id))
            return true;

        if (InferFromWorld(id))
        {
            earned.Add(id);
            return true;
        }

        return false;
    }

    // The stage each trigger pays out on: a rise in Karma there marks its triggers as earned

    private static readonly Dictionary<string, string[]> HomeStages = new Dictionary<string, string[]>
    {
        { "arena", new[] { KarmaTriggers.EnterArena, KarmaTriggers.CompletedArena } },

        { "goldshores", new[] { KarmaTriggers.DefeatAurelionite } },
        { "meridian", new[] { KarmaTriggers.DefeatFalseSon } },
        { "solutionalhaunt", new[] { KarmaTriggers.DefeatSolusWing } },
        { "solusweb", new[] { KarmaTriggers.DefeatSolusHeart } },

        { "champrush", new[] { KarmaTriggers.BeatChampRushReaper } },

        { "ultima", new[] { KarmaTriggers.KillProvidence } },
    };

    // Trigger ids known to have paid out this run
    private static readonly HashSet<string> earned = new HashSet<string>();

    // -1 until one has been seen this run, so the first change after joining is taken
    // to be where the count starts rather than a gain

    private static int lastKarma = -1;

    private static bool InferFromWorld(string id)
    {
        if (id == KarmaTriggers.BeatChampRushReaper)
        {
            var progression = DLC4ProgressionController.instance;
            return progression && progression.ReaperBossDefeated;
        }

        var itemIndex = ItemRules.IndexOf(id);
        if (itemIndex < 0)
            return false;

        foreach (var controller in ItemRules.PlayerControllers)
        {
            var master = controller.master;
            if (master && master.inventory && ItemRules.Met(itemIndex, master.inventory))
                return true;
        }

        return false;
    }

    public static string Describe()
    {
        var text = new StringBuilder();
        foreach (var id in KarmaTriggers.All)
        {
            var trigger = KarmaTriggers.FindInRun(id);
            if (trigger == null)
                continue;

            if (text.Length > 0)
                text.Append(", ");
            text.Append(id).Append(" +").Append(trigger.baseKarmaReward).Append(IsEarned(id) ? " (earned)" : "");
        }

        return text.Length > 0 ? text.ToString() : "no triggers in this run";
    }
}
