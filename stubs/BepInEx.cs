// Stand-in for the mod loader, BepInEx: the plug-in attributes, the plug-in base class, a logger that
// writes to the console and a config file read from and written to `[Section]` / `Key = Value` lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here; in BepInEx the attribute parses it into a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);

        public string GUID { get; }
        public string Name { get; }
    }

    /// The stand-in loads every plug-in it is given, so dependencies are only declared.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    public static class Paths
    {
        /// The folder of the plug-ins' config files; the host may point it elsewhere.
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes straight to the console here; in BepInEx a log source hands each message to the
    /// registered log listeners, which decide where it goes.
    /// </summary>
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);

        public void LogDebug(object data) => Log("Debug", data);

        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// The values the file held when it was opened, by section and key.
        private readonly Dictionary<(string, string), string> _fileValues = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            var section = "";
            foreach (var line in File.ReadLines(configPath).Select(line => line.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                {
                    _fileValues[(section, key.Trim())] = value.Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntryBase this[string section, string key] =>
            _entries.Single(entry => entry.Definition.Section == section && entry.Definition.Key == key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var value = _fileValues.TryGetValue((section, key), out var text)
                ? (T)TomlTypeConverter.ConvertToValue(text, typeof(T))
                : defaultValue;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), value, configDescription);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(entry => entry.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    text.AppendLine($"## {entry.Description.Description}")
                        .AppendLine($"{entry.Definition.Key} = {Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)}")
                        .AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }
    }

    public sealed record ConfigDefinition(string Section, string Key);

    public sealed record ConfigDescription(string Description, AcceptableValueBase AcceptableValues = null);

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>
    /// There is no check here that minValue is below maxValue; the BepInEx constructor throws an
    /// ArgumentException when it is not.
    /// </summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = configFile;
        public ConfigDefinition Definition { get; } = definition;
        public ConfigDescription Description { get; } = description;
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T value, ConfigDescription description)
            : base(configFile, definition, description) => _value = Clamp(value);

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (Equals(value, _value))
                {
                    return;
                }
                _value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override Type SettingType => typeof(T);

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; } = changedSetting;
    }

    public static class TomlTypeConverter
    {
        public static object ConvertToValue(string value, Type valueType) =>
            valueType.IsEnum ? Enum.Parse(valueType, value, true) : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
    }
}
