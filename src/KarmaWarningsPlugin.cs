/*
 * Entry point: loads the settings and registers them with RiskOfOptions when that optional mod is
 * present. It starts the earned-trigger tracking and attaches a warning controller to every HUD
 * whose target changes. Its own Update serves only the debug dump, which logs the karma manager's
 * state, the run's triggers and each controller's description.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace KarmaWarnings
{
    // Client-side: warns before an action would raise the run's karma.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(RiskOfOptionsCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class KarmaWarningsPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "lanrizo.KarmaWarnings";
        public const string PluginName = "KarmaWarnings";
        public const string PluginVersion = "1.2.1";

        internal static ManualLogSource Log;
        internal static PluginConfig Settings;

        void Awake()
        {
            Log = Logger;
            // The settings must exist before registration and before any controller's Update reads
            // them.
            Settings = new PluginConfig(Config);
            if (RiskOfOptionsCompat.Enabled)
            {
                RiskOfOptionsCompat.Register(Settings);
            }
            KarmaTriggerState.Install();
            HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
        }

        void OnDestroy()
        {
            // Removes the same handlers Awake added, so the static events stop calling into a
            // destroyed plugin.
            KarmaTriggerState.Uninstall();
            HUD.onHudTargetChangedGlobal -= OnHudTargetChanged;
        }

        // Each HUD gets its own controller.
        private static void OnHudTargetChanged(HUD hud)
        {
            // A HUD's target can change many times; the component check keeps it to one controller
            // per HUD.
            if (hud && !hud.GetComponent<KarmaWarningsController>())
            {
                hud.gameObject.AddComponent<KarmaWarningsController>();
            }
        }

        void Update()
        {
            // The dump key is read only while debug logging is on.
            if (Settings.DebugLogging.Value && Settings.DumpKey.Value.IsDown())
            {
                DumpKarma();
            }
        }

        private static void DumpKarma()
        {
            KarmaManager manager = KarmaManager.instance;
            if (!manager)
            {
                Log.LogInfo("Karma dump: no KarmaManager (not in a run)");
                return;
            }

            // The multiplier defaults to 1 outside a run, as in KarmaGate.AmountFor.
            int multiplier = Run.instance ? Run.instance.ruleBook.karmaMultiplier : 1;
            // canWarn is false when karma is disabled or already at the maximum.
            Log.LogInfo($"Karma dump: enabled={manager.NetworkisKarmaEnabled} karma={manager.NetworkactualKarma}/{KarmaManager.maxKarma} multiplier=x{multiplier} canWarn={KarmaGate.TryGetKarma(out _)}");
            Log.LogInfo("  triggers in this run: " + KarmaTriggerState.Describe());
            foreach (KarmaWarningsController controller in KarmaWarningsController.Instances)
            {
                Log.LogInfo("  " + controller.Describe());
            }
        }
    }
}
