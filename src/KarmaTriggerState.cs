/*
 * Tracks which non-repeatable karma triggers count as already earned, so no warning is shown for
 * them. It hooks run start, run end and client karma changes. A rise in karma while on one of the
 * listed stages credits that stage's triggers. IsEarned also accepts a trigger the game marks
 * complete, or one whose condition can be read from the current world. The state is static and
 * shared by all HUDs and is reset at each run start and destroy, so Install must run before a run
 * begins or that run's first rise goes uncredited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.Karma;

namespace KarmaWarnings
{
    // Which triggers a player has earned this run, as far as is observable: completed triggers,
    // those credited on a stage where karma rose, and those read from the world when asked.
    static class KarmaTriggerState
    {
        // The stages on which a rise in karma means these triggers were earned.
        private static readonly Dictionary<string, string[]> HomeStages = new Dictionary<string, string[]>
        {
            { "arena",         new[] { KarmaTriggers.EnterArena, KarmaTriggers.CompletedArena } },
            { "goldshores",    new[] { KarmaTriggers.DefeatAurelionite } },
            { "meridian",      new[] { KarmaTriggers.DefeatFalseSon } },
            { "solutionalhaunt", new[] { KarmaTriggers.DefeatSolusWing } },
            { "solusweb",      new[] { KarmaTriggers.DefeatSolusHeart } },
            { "champrush",     new[] { KarmaTriggers.BeatChampRushReaper } },
            { "ultima",        new[] { KarmaTriggers.KillProvidence } },
        };

        /// <summary>
        /// Cleared on run start and on run destroy; within a run it only grows.
        /// </summary>
        private static readonly HashSet<string> earned = new HashSet<string>();
        /// <summary>
        /// A value of -1 means no run has started since install; karma changes are then recorded
        /// but never credited.
        /// </summary>
        private static int lastKarma = -1;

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
            // Negative starting karma is read as 0, so the first rise is measured from 0.
            lastKarma = Math.Max(run.ruleBook.startingKarma, 0);
        }

        private static void OnRunDestroy(Run run)
        {
            earned.Clear();
            lastKarma = -1;
        }

        private static void OnKarmaChanged(KarmaManager manager, int karma)
        {
            // The new value is stored before the check, so every change moves the baseline, drops
            // included.
            int previousKarma = lastKarma;
            lastKarma = karma;
            if (previousKarma < 0 || karma <= previousKarma)
            {
                return;
            }

            // A rise in karma on one of the home stages credits that stage's triggers.
            SceneDef scene = SceneCatalog.GetSceneDefForCurrentScene();
            // For example, karma going from 2 to 3 on arena credits both EnterArena and
            // CompletedArena at once; a rise on any other stage credits nothing.
            if (scene && HomeStages.TryGetValue(scene.cachedName, out string[] ids))
            {
                foreach (string id in ids)
                {
                    earned.Add(id);
                }
            }
        }

        // True when completing the trigger would not grant a karma, so a warning would be wrong.
        public static bool IsEarned(string id)
        {
            KarmaManager manager = KarmaManager.instance;
            if (!manager)
            {
                return false;
            }

            KarmaTriggerDef def = manager.FindKarmaTriggerByIdentifier(id);
            // A trigger with no definition or no instance in this run reports as not earned.
            BaseKarmaTrigger instance = def != null ? manager.FindInstancedTrigger(def.karmaTriggerIndex) : null;
            // Repeatable triggers are never counted as earned.
            if (instance == null || instance.IsRepeatable())
            {
                return false;
            }

            // Either completed in the game's own state or credited by a karma rise on its home
            // stage.
            if (instance.isComplete || earned.Contains(id))
            {
                return true;
            }

            // A player who arrived with the state already in place never sees the change that set it.
            // Read from the world at the moment the warning is shown.
            if (InferFromWorld(id))
            {
                // Only a true answer is cached, so a false answer is read from the world again on
                // every call.
                earned.Add(id);
                return true;
            }
            return false;
        }

        private static bool InferFromWorld(string id)
        {
            if (id == KarmaTriggers.BeatChampRushReaper)
            {
                DLC4ProgressionController progression = DLC4ProgressionController.instance;
                return progression && progression.ReaperBossDefeated;
            }

            // Only identifiers with an item rule can be inferred, and all others report false.
            // PledgeLoyalty resolves to index 5, which Met never reports as met.
            int item = ItemRules.IndexOf(id);
            if (item < 0)
            {
                return false;
            }

            // A single player meeting the rule marks the trigger as earned.
            foreach (PlayerCharacterMasterController controller in ItemRules.PlayerControllers)
            {
                CharacterMaster master = controller.master;
                if (master && master.inventory && ItemRules.Met(item, master.inventory))
                {
                    return true;
                }
            }
            return false;
        }

        // Used by the debug dump only.
        public static string Describe()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string id in KarmaTriggers.All)
            {
                // Lists only triggers this run uses, as "id +reward" with " (earned)" appended.
                // Calling IsEarned here can also cache newly inferred triggers.
                KarmaTriggerDef definition = KarmaTriggers.FindInRun(id);
                if (definition != null)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(id).Append(" +").Append(definition.baseKarmaReward)
                      .Append(IsEarned(id) ? " (earned)" : "");
                }
            }
            return sb.Length > 0 ? sb.ToString() : "no triggers in this run";
        }
    }
}
