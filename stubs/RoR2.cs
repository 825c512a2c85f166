/*
 * Stand-in for the game's run and Karma (RoR2, RoR2.Karma): the run with its rule book and start
 * and end events, the Karma manager with the triggers the host defines, and the scene catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Karma;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public enum StageOrder
    {
        Normal,
        Random,
    }

    public sealed class RuleBook
    {
        public int karmaMultiplier = 1;
        public int startingKarma;
        public StageOrder stageOrder;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        public RuleBook ruleBook = new RuleBook();

        // Host-side: the run begins once its rule book is set.
        public void StartRun()
        {
            // The host calls this. In the game a Run sets itself as instance when enabled and
            // raises onRunStartGlobal from its own start-up.
            instance = this;
            onRunStartGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
            onRunDestroyGlobal?.Invoke(this);
        }
    }

    public sealed class WeeklyRun : Run
    {
    }

    public sealed class KarmaManager : MonoBehaviour
    {
        public static int maxKarma = 8;
        public static KarmaManager instance { get; private set; }
        public static event Action<KarmaManager, int> onKarmaChangedClient;

        private readonly List<KarmaTriggerDef> triggers = new List<KarmaTriggerDef>();
        private readonly Dictionary<int, BaseKarmaTrigger> instanced = new Dictionary<int, BaseKarmaTrigger>();
        private uint actualKarma;

        public bool NetworkisKarmaEnabled;

        public uint NetworkactualKarma
        {
            get => actualKarma;
            set
            {
                if (value == actualKarma) return;
                actualKarma = value;
                onKarmaChangedClient?.Invoke(this, (int)value);
            }
        }

        private void Awake() => instance = this;

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        // Host-side: defines a trigger, and instances it when the run uses it.
        public KarmaTriggerDef AddTrigger(string identifier, int baseKarmaReward, bool usedInRun = true, bool repeatable = false)
        {
            var def = new KarmaTriggerDef { identifier = identifier, karmaTriggerIndex = triggers.Count, baseKarmaReward = baseKarmaReward };
            triggers.Add(def);
            if (usedInRun) instanced[def.karmaTriggerIndex] = new BaseKarmaTrigger { repeatable = repeatable };
            return def;
        }

        public KarmaTriggerDef FindKarmaTriggerByIdentifier(string identifier) => triggers.FirstOrDefault(def => def.identifier == identifier);

        public bool IsRunUsingTrigger(int karmaTriggerIndex) => instanced.ContainsKey(karmaTriggerIndex);

        public BaseKarmaTrigger FindInstancedTrigger(int karmaTriggerIndex) => instanced.TryGetValue(karmaTriggerIndex, out var trigger) ? trigger : null;
    }

    public enum SceneType
    {
        Menu,
        Stage,
        Intermission,
    }

    public sealed class SceneDef : UnityEngine.Object
    {
        public string cachedName;
        public int stageOrder;
        public SceneType sceneType;
    }

    public static class SceneCatalog
    {
        private static readonly Dictionary<string, SceneDef> byName = new Dictionary<string, SceneDef>();

        // Host-side; a def replaces an earlier one of the same name.
        public static void Register(SceneDef def) => byName[def.cachedName] = def;

        public static SceneDef GetSceneDefForCurrentScene() => byName.TryGetValue(SceneManager.GetActiveScene().name, out var def) ? def : null;
    }
}

namespace RoR2.Karma
{
    public sealed class KarmaTriggerDef
    {
        public string identifier;
        public int karmaTriggerIndex;
        public int baseKarmaReward;
    }

    public class BaseKarmaTrigger
    {
        public bool isComplete;
        public bool repeatable;

        public bool IsRepeatable() => repeatable;
    }
}
