/*
 * Stand-in for the options menu (RiskOfOptions): it keeps the description, icon and options it is
 * given, so a host can list them and change a setting through an option's entry, as the in-game
 * menu does.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static string Description { get; private set; }
        public static Sprite Icon { get; private set; }
        public static List<BaseOption> Options { get; } = new List<BaseOption>();

        public static void SetModDescription(string description) => Description = description;
        public static void SetModIcon(Sprite icon) => Icon = icon;
        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(ConfigEntryBase entry) => Entry = entry;

        public ConfigEntryBase Entry { get; }
    }

    public sealed class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> entry) : base(entry) { }
    }

    // Offers the values of the entry's enum.
    public sealed class ChoiceOption : BaseOption
    {
        public ChoiceOption(ConfigEntryBase entry) : base(entry) { }
    }

    public sealed class KeyBindOption : BaseOption
    {
        public KeyBindOption(ConfigEntry<KeyboardShortcut> entry) : base(entry) { }
    }
}
