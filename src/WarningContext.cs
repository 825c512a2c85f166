/*
 * Holds what the detectors read each frame: the player's body and inventory, current Karma, the
 * active scene's def and stage order, and the aimed target. Update refreshes the scene data only
 * when the active scene's handle changes. It also records the loop's last stage as the run passes
 * through stages 1 to 5. Applies, AmountFor and TryMake turn trigger ids into a Karma amount
 * capped at the maximum.
 */
using RoR2;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KarmaWarnings;

internal sealed class WarningContext
{
    public CharacterBody Body;
    public Inventory Inventory;
    public int Karma;
    public string SceneName = "";
    public SceneDef Scene;
    public int StageOrder;
    public int SceneHandle { get; private set; } = -1;
    public readonly AimedTarget Target = new AimedTarget();

    // The last stage of a loop, taken off the SceneDef as the run passes through it.
    public static int LastLoopStageOrder;

    public bool LeavesLoopStage
    {
        get
        {
            // Stage 5 counts as the end of a loop, except in the moon scenes and in a weekly run.
            return StageOrder == 5
                && SceneName != "moon" && SceneName != "moon2"
                && Run.instance is not WeeklyRun;
        }
    }

    public void Update(CharacterBody body, int karma, GameObject aimed)
    {
        Body = body;
        Inventory = body.inventory;
        Karma = karma;

        var handle = SceneManager.GetActiveScene().handle;
        if (handle != SceneHandle)
        {
            SceneHandle = handle;
            Scene = SceneCatalog.GetSceneDefForCurrentScene();
            SceneName = Scene ? Scene.cachedName : "";
            StageOrder = Scene ? Scene.stageOrder : 0;

            if (Scene && Scene.sceneType == SceneType.Stage && StageOrder is >= 1 and <= 5)
            {
                LastLoopStageOrder = StageOrder;
            }
        }

        Target.Refresh(aimed);
    }

    public bool Applies(string id)
    {
        // A trigger counts only if it exists in this run and hasn't been earned yet.
        return KarmaTriggers.FindInRun(id) != null && !KarmaTriggerState.IsEarned(id);
    }

    public int AmountFor(string id)
    {
        var def = KarmaTriggers.FindInRun(id);
        // An unknown id gives 0.
        return def == null ? 0 : KarmaGate.AmountFor(def.baseKarmaReward, Karma);
    }

    // Sums the listed triggers that still apply; the loop entry is added when the thing that leads
    // there also leaves the last stage of a loop.
    public bool TryMake(string text, int priority, string[] ids, bool includeLoop, out KarmaWarning warning)
    {
        var amount = 0;

        foreach (var id in ids)
        {
            if (Applies(id))
            {
                amount += AmountFor(id);
            }
        }

        if (amount > 0 && includeLoop && LeavesLoopStage && Applies(KarmaTriggers.LoopAtLeastOnce))
        {
            amount += AmountFor(KarmaTriggers.LoopAtLeastOnce);
        }

        // The amount is capped at the room left under maxKarma. If the triggers add up to 5 but
        // Karma is 2 below the maximum, the warning shows 2; at the maximum it returns false.
        amount = Mathf.Min(amount, KarmaManager.maxKarma - Karma);
        warning = new KarmaWarning { Amount = amount, Text = text, Priority = priority };
        return amount > 0;
    }
}
