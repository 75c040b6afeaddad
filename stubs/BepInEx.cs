// Stand-in for BepInEx 5: the plug-in attribute, its metadata, logger and config entries.
#nullable enable
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        public Version Version;
        public BepInPlugin(string guid, string name, string version) => (GUID, Name, Version) = (guid, name, new Version(version));
    }

    public class PluginInfo { public BepInPlugin Metadata = null!; }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new();

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>()! };
            Logger = new ManualLogSource(Info.Metadata.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;
        public AcceptableValueRange(T min, T max) => (this.min, this.max) = (min, max);
        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public class ConfigDescription
    {
        public AcceptableValueBase? AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues) => AcceptableValues = acceptableValues;
    }

    public abstract class ConfigEntryBase { public abstract object BoxedValue { get; set; } }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigDescription description;
        private T value = default!;
        public ConfigEntry(ConfigDescription description) => this.description = description;
        public T Value { get => value; set => this.value = (T)(description.AcceptableValues?.Clamp(value!) ?? value!); }
        public override object BoxedValue { get => value!; set => Value = (T)value; }
    }

    // Kept in memory; the host sets an entry as the config file would.
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new();
        public ConfigEntryBase this[string section, string key] => entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            // Binding the same section and key again creates a new entry with the default and
            // replaces the old one, unlike BepInEx, which returns the entry already bound, with
            // its current value.
            var entry = new ConfigEntry<T>(description) { Value = defaultValue };
            entries[(section, key)] = entry;
            return entry;
        }
    }
}
