/*
 * The start: does the host's part through the stand-in. As the mod loader it loads the plugin with
 * the options menu present; as the game it builds a stage, a run, a HUD and a player; as the player
 * it aims at the Void cells' exit, switches the Mithrix preview through the options menu, and
 * presses the dump key. It prints what the plugin shows.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using KarmaWarnings;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The mod loader.
Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo();
var plugin = new GameObject("BepInEx_Manager").AddComponent<KarmaWarningsPlugin>();

// The game.
SceneCatalog.Register(new SceneDef { cachedName = "golemplains", stageOrder = 1, sceneType = SceneType.Stage });
SceneManager.LoadScene("golemplains");
var run = new GameObject("Run").AddComponent<Run>();
run.ruleBook.startingKarma = 2;
var karma = new GameObject("KarmaManager").AddComponent<KarmaManager>();
karma.NetworkisKarmaEnabled = true;
karma.NetworkactualKarma = 2;
karma.AddTrigger("EnterArena", 1);
karma.AddTrigger("CompletedArena", 1);
run.StartRun();

var hud = new GameObject("HUD", typeof(RectTransform)).AddComponent<HUD>();
hud.mainContainer = Child(hud.gameObject, "MainContainer");
var row = Child(hud.mainContainer, "ObjectivePanel");
row.AddComponent<VerticalLayoutGroup>();
var objectives = Child(row, "ObjectivePanelController").AddComponent<ObjectivePanelController>();
objectives.objectiveTrackerPrefab = new GameObject("ObjectiveTracker", typeof(RectTransform));
hud.moneyText = Child(hud.mainContainer, "MoneyText").AddComponent<MoneyText>();
hud.moneyText.targetText = hud.moneyText.gameObject.AddComponent<HGTextMeshProUGUI>();

var body = new GameObject("Commando").AddComponent<CharacterBody>();
var driver = body.gameObject.AddComponent<InteractionDriver>();
body.gameObject.AddComponent<Inventory>();
body.gameObject.AddComponent<InputBankTest>();
hud.SetTarget(body);

// The player.
var exit = new GameObject("PortalArena");
exit.AddComponent<GenericInteraction>().contextToken = "PORTAL_ARENA_CONTEXT";
exit.AddComponent<SceneExitController>();
driver.currentInteractable = exit;
Frames(10);
Console.WriteLine($"Banner (alpha {Find(hud.mainContainer, "KarmaWarningsBanner").GetComponent<CanvasGroup>().alpha}):");
foreach (var line in Find(hud.mainContainer, "KarmaWarningsBanner").GetComponentsInChildren<TMP_Text>())
{
    Console.WriteLine("  " + line.text);
}

SetOption("MithrixPreview", "Banner");
Frames(1);
Console.WriteLine("Mithrix line: " + Find(Find(hud.mainContainer, "KarmaWarningsBanner"), "Mithrix").GetComponent<TMP_Text>().text);

SetOption("MithrixPreview", "Sidebar");
Frames(10);
var panel = Find(row, "KarmaWarningsMithrixPanel");
Console.WriteLine("Side panel: " + Find(panel, "Header").GetComponent<TMP_Text>().text);
Console.WriteLine(Find(panel, "Body").GetComponent<TMP_Text>().text);

SetOption("DebugLogging", true);
Host.Press(KeyCode.F8);
Frames(1);

UnityEngine.Object.Destroy(plugin.gameObject);

static GameObject Child(GameObject parent, string name)
{
    var child = new GameObject(name, typeof(RectTransform));
    child.transform.SetParent(parent.transform, false);
    return child;
}

static GameObject Find(GameObject parent, string name) => parent.transform.Find(name).gameObject;

static void Frames(int count)
{
    for (var i = 0; i < count; i++) Host.RunFrame();
}

// As the options menu does: through the option's entry.
static void SetOption(string key, object value)
{
    var entry = ModSettingsManager.Options.Single(option => option.Entry.Key == key).Entry;
    entry.BoxedValue = value is string name ? Enum.Parse(entry.SettingType, name) : value;
}
