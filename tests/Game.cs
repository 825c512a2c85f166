/*
 * Test helper: does the host's part through the stand-in. It loads the plugin as the mod loader
 * does, then builds a stage, a run with its Karma manager, a HUD and a player body whose target the
 * HUD takes. Make adds more objects; Dispose destroys everything made, so the plugin unhooks.
 */
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using KarmaWarnings;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KarmaWarnings.Tests;

/// <summary>
/// Builds one whole game per test and owns every object that Make creates, so each test wraps it in
/// a using block and Dispose runs at the end. Settings, catalogs and the chainloader table are
/// static and shared between tests, so the assembly attribute above turns off xUnit's parallel test
/// runs.
/// </summary>
internal sealed class Game : IDisposable
{
    /// <summary>
    /// Filled in creation order, and Dispose walks it backwards. Objects from Child are not added
    /// here because Unity destroys them along with their parent.
    /// </summary>
    private readonly List<GameObject> made = new List<GameObject>();

    public readonly Run Run;
    public readonly KarmaManager Manager;
    public readonly HUD Hud;
    public readonly CharacterBody Body;
    public readonly CharacterMaster Master;
    public readonly GameObject ObjectiveRow;

    /// <summary>
    /// Each trigger pair is a Karma trigger id with its reward, and all are added before StartRun.
    /// The defaults give stage golemplains at order 1 with Karma 2.
    /// </summary>
    public Game(string scene = "golemplains", int stageOrder = 1, int karma = 2, bool optionsMenu = false, bool weekly = false,
        string hudName = "HUD", params (string Id, int Reward)[] triggers)
    {
        // Putting the options mod's GUID in the chainloader table before the plugin exists lets
        // the plugin find the options menu at load; Dispose clears the table again.
        if (optionsMenu) Chainloader.PluginInfos[RiskOfOptionsCompat.GUID] = new BepInEx.PluginInfo();
        // The plugin is made first, so its hooks are in place before the run, the HUD and the body
        // appear.
        Make("Plugin").AddComponent<KarmaWarningsPlugin>();

        LoadScene(scene, stageOrder);
        var runObject = Make("Run");
        Run = weekly ? runObject.AddComponent<WeeklyRun>() : runObject.AddComponent<Run>();
        Run.ruleBook.startingKarma = karma;
        Manager = Make("KarmaManager").AddComponent<KarmaManager>();
        // karma must not be negative, since the cast to uint below would wrap it.
        Manager.NetworkisKarmaEnabled = true;
        Manager.NetworkactualKarma = (uint)karma;
        foreach (var (id, reward) in triggers) Manager.AddTrigger(id, reward);
        Run.StartRun();

        // RectTransform because the HUD is UI; hudName lets a test pass "RiskUIHud" to get that
        // HUD's font handling.
        Hud = Make(hudName, typeof(RectTransform)).AddComponent<HUD>();
        Hud.mainContainer = Child(Hud.gameObject, "MainContainer");
        ObjectiveRow = Child(Hud.mainContainer, "ObjectivePanel");
        // WarningTests destroys this layout group to check the panel's fallback to the top right.
        ObjectiveRow.AddComponent<VerticalLayoutGroup>();
        var objective = Child(ObjectiveRow, "ObjectivePanelController").AddComponent<ObjectivePanelController>();
        // The label sizes 15 and 12 are what the sidebar test expects the panel's Header and Body
        // to copy.
        Child(objective.gameObject, "Label").AddComponent<HGTextMeshProUGUI>().fontSize = 15f;
        objective.objectiveTrackerPrefab = Make("ObjectiveTracker", typeof(RectTransform));
        Child(objective.objectiveTrackerPrefab, "Label").AddComponent<HGTextMeshProUGUI>().fontSize = 12f;
        Hud.moneyText = Child(Hud.mainContainer, "MoneyText").AddComponent<MoneyText>();
        // The RiskUI test gives this text a font and material and checks that the banner and panel
        // borrow them.
        Hud.moneyText.targetText = Hud.moneyText.gameObject.AddComponent<HGTextMeshProUGUI>();

        Master = Make("PlayerMaster").AddComponent<CharacterMaster>();
        Master.gameObject.AddComponent<Inventory>();
        // With PlayerCharacterMasterController the master counts as a player, so its inventory is
        // read like another player's would be.
        Master.gameObject.AddComponent<PlayerCharacterMasterController>();
        Body = Make("Player").AddComponent<CharacterBody>();
        Body.master = Master;
        Body.gameObject.AddComponent<InteractionDriver>();
        Body.gameObject.AddComponent<Interactor>();
        // Aim points along +z, the axis on which the tests place pickups and measure touch range.
        Body.gameObject.AddComponent<InputBankTest>().aimDirection = new Vector3(0f, 0f, 1f);
        // SetTarget comes last, after the body is complete; Controller below reads the controller
        // from the HUD and is null until one is attached.
        Hud.SetTarget(Body);
    }

    public KarmaWarningsController Controller => Hud.GetComponent<KarmaWarningsController>();
    public Inventory Inventory => Master.inventory;

    public static void LoadScene(string scene, int stageOrder)
    {
        // Registers the scene every call, so a test can call this again to move to another stage
        // within the same run.
        SceneCatalog.Register(new SceneDef { cachedName = scene, stageOrder = stageOrder, sceneType = SceneType.Stage });
        SceneManager.LoadScene(scene);
    }

    public GameObject Make(string name, params Type[] components)
    {
        var gameObject = new GameObject(name, components);
        made.Add(gameObject);
        return gameObject;
    }

    /// <summary>
    /// The child keeps its local layout (worldPositionStays false) and is destroyed with its parent
    /// rather than through made.
    /// </summary>
    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // Aims at the object and runs frames; the warning shown afterwards, or null.
    public string Aim(GameObject target, int frames = 1)
    {
        // Sets the driver's interactable directly instead of aiming through the world; null means
        // aiming at nothing, which leaves only touched pickups to check.
        Body.GetComponent<InteractionDriver>().currentInteractable = target;
        Frames(frames);
        return Controller.Showing ? Controller.Current.Text : null;
    }

    public void Frames(int count)
    {
        for (var i = 0; i < count; i++) Host.RunFrame();
    }

    // What a banner line shows, or null while it is hidden.
    public string Line(string name)
    {
        // Uses activeSelf, so a line counts as shown even if the banner itself is inactive.
        var line = Controller.Banner.transform.Find(name).GetComponent<TMP_Text>();
        return line.gameObject.activeSelf ? line.text : null;
    }

    /// <summary>
    /// Runs from 0 when hidden to 1 when fully shown; the tests read it frame by frame to check the
    /// fades.
    /// </summary>
    public float Alpha => Controller.Banner.GetComponent<CanvasGroup>().alpha;

    public void Dispose()
    {
        // Reverse order destroys later objects first, the HUD and body before the run and plugin;
        // destroying the plugin object is what unhooks it.
        for (var i = made.Count - 1; i >= 0; i--) UnityEngine.Object.Destroy(made[i]);
        Chainloader.PluginInfos.Clear();
        // Static registries are emptied so the next test starts with no plugin info and no
        // options.
        ModSettingsManager.Options.Clear();
    }
}
