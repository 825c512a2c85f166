using RoR2;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KarmaWarnings.V2;

/// <summary>
/// What the detectors are being asked about on this frame: the stage, and who's aiming at what
/// </summary>
internal sealed class WarningContext
{
    public CharacterBody Body;
    public Inventory Inventory;
    public int Karma;

    public int SceneHandle { get; private set; } = -1;
    public SceneDef Scene;
    public string SceneName = "";
    public int StageOrder;

    // The order of the last looping stage (one to five) seen, which decides where
    // an exit past the fifth stage leads.

    public static int LastLoopStageOrder;

    public readonly AimedTarget Target = new AimedTarget();

    // Leaving the fifth stage starts a new loop, except from the moon and in a
    // weekly run.

    public bool LeavesLoopStage => StageOrder == 5
                                   && SceneName != "moon" && SceneName != "moon2"
                                   && !(Run.instance is WeeklyRun);

    public void Update(CharacterBody body, int karma, GameObject aimed)
    {
        Body = body;
        Inventory = body.inventory;
        Karma = karma;

        int handle = SceneManager.GetActiveScene().handle;
        if (handle != SceneHandle)
        {
            SceneHandle = handle;
            Scene = SceneCatalog.GetSceneDefForCurrentScene();
            SceneName = Scene ? Scene.cachedName : "";
            StageOrder = Scene ? Scene.stageOrder : 0;

            if (Scene && Scene.sceneType == SceneType.Stage && StageOrder >= 1 && StageOrder <= 5)
                LastLoopStageOrder = StageOrder;
        }

        Target.Refresh(aimed);
    }

    // Whether a trigger is in this run and has not paid out yet

    public bool Applies(string id) => KarmaTriggers.FindInRun(id) != null && !KarmaTriggerState.IsEarned(id);

    public int AmountFor(string id)
    {
        var trigger = KarmaTriggers.FindInRun(id);
        return trigger == null ? 0 : KarmaGate.AmountFor(trigger.baseKarmaReward, Karma);
    }

    // Adds up what the listed triggers pay, plus the loop trigger when this also leaves the fifth stage

    public bool TryMake(string text, int priority, string[] ids, bool includeLoop, out KarmaWarning warning)
    {
        int amount = 0;
        foreach (var id in ids)
            if (Applies(id))
                amount += AmountFor(id);
        if (amount > 0 && includeLoop && LeavesLoopStage && Applies(KarmaTriggers.LoopAtLeastOnce))
            amount += AmountFor(KarmaTriggers.LoopAtLeastOnce);

        // Karma can't rise past the cap

        amount = Mathf.Min(amount, KarmaManager.maxKarma - Karma);
        warning = new KarmaWarning { Amount = amount, Text = text, Priority = priority };
        return amount > 0;
    }
}
