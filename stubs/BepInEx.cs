/*
 * Stand-in for the mod loader (BepInEx): the plugin base class with its logger and settings, the
 * plugin attributes, settings held in memory, keyboard shortcuts read from the engine's input, a
 * logger that writes to the console, and the table of loaded plugins, which the host fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public sealed class PluginInfo
    {
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var plugin = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Logger = new ManualLogSource(plugin.Name);
        }

        protected ManualLogSource Logger { get; }
        /// <summary>
        /// Held in memory only. Real BepInEx backs Config with a .cfg file named after the plugin's
        /// GUID.
        /// </summary>
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // By GUID; the host fills it.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        // The same entry for the same section and key.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The description argument is dropped and nothing is saved. Real BepInEx keeps the
            // description on the entry and writes the .cfg file.
            if (!entries.TryGetValue((section, key), out var entry))
            {
                entries[(section, key)] = entry = new ConfigEntry<T>(section, key, defaultValue);
            }
            return (ConfigEntry<T>)entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        /// <summary>
        /// This comes from the default's runtime type, so a null default throws. Real BepInEx gives
        /// typeof(T).
        /// </summary>
        public Type SettingType => DefaultValue.GetType();
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue) : base(section, key, defaultValue) => Value = defaultValue;

        /// <summary>
        /// A plain property here. Real BepInEx clamps the value to the entry's acceptable values
        /// and raises SettingChanged when it changes.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public readonly struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }

        // The main key went down this frame while every modifier is held.
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
    }
}
