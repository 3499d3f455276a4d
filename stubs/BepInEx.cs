// Stand-in for BepInEx: the plug-in attribute, the base class that gives a plug-in its config
// file and logger, the config entries and the log source. ConfigFile reads
// BepInEx/config/<GUID>.cfg under the working folder when it exists ([Section], then
// `Key = value`, # for comments); the log source writes to the console.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                var eq = line.IndexOf('=');
                if (eq > 0) _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// This event is raised with empty arguments here, whereas BepInEx raises SettingChanged
        /// with a SettingChangedEventArgs that names the entry that changed.
        /// </summary>
        public event EventHandler<EventArgs> SettingChanged;

        // The file's value, when it has one, replaces the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, defaultValue, configDescription);
            if (_read.TryGetValue((section, key), out var text)) entry.Load(Parse<T>(text));
            return entry;
        }

        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// A shortcut is parsed as a bare KeyCode name, so text with modifiers such as "F8 +
        /// LeftControl" throws here. BepInEx's KeyboardShortcut reads modifier keys and also checks
        /// them in IsDown.
        /// </summary>
        private static T Parse<T>(string text) => typeof(T) == typeof(KeyboardShortcut)
            ? (T)(object)new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text))
            : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description) => Description = description;
        public ConfigDescription Description { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description) : base(description)
        {
            _file = file;
            Load(defaultValue);
        }

        // Setting a new value raises the file's SettingChanged.
        public T Value
        {
            get => _value;
            set
            {
                var old = _value;
                Load(value);
                if (!Equals(old, _value)) _file.OnSettingChanged();
            }
        }

        internal void Load(T value) =>
            _value = Description?.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    // Values outside the range are clamped into it.
    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;
        public KeyCode MainKey { get; }
        // True on the frame the key goes down.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }
}
