// Stand-in for BepInEx.Configuration (ConfigFile, ConfigEntry, ConfigDefinition, ConfigDescription,
// AcceptableValueRange): plain C#, no BepInEx here. ConfigFile reads and writes a real .cfg file
// in BepInEx's text format; values are read back on the next start, as in BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public partial class ConfigFile
    {
        private readonly BepInPlugin ownerMetadata;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> orphanedEntries = new Dictionary<ConfigDefinition, string>();

        private readonly string configFilePath;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            configFilePath = Path.GetFullPath(configPath);
            this.ownerMetadata = ownerMetadata;
            // Reload is private in this stub, unlike BepInEx's public Reload, so the file is read
            // only here, when the ConfigFile is built.
            if (File.Exists(configFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            if (configDescription?.AcceptableValues != null && configDescription.AcceptableValues.ValueType != typeof(T))
            {
                throw new ArgumentException("AcceptableValues has a different type (" + configDescription.AcceptableValues.ValueType.Name + ") than the setting type (" + typeof(T).Name + ")");
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            if (orphanedEntries.TryGetValue(definition, out var text))
            {
                orphanedEntries.Remove(definition);
                entry.SetSerializedValue(text);
            }
            Save();
            return entry;
        }

        /// <summary>Reads the file: values of bound entries are set, the others kept for later binds.</summary>
        private void Reload()
        {
            string section = string.Empty;
            foreach (var raw in File.ReadAllLines(configFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                var split = line.Split(new[] { '=' }, 2);
                if (split.Length != 2) continue;
                var definition = new ConfigDefinition(section, split[0].Trim());
                var text = split[1].Trim();
                if (entries.TryGetValue(definition, out var entry)) entry.SetSerializedValue(text);
                else orphanedEntries[definition] = text;
            }
        }

        /// <summary>Writes every entry (and the file's unbound ones) with its description, type, default and range.</summary>
        internal void Save()
        {
            var directory = Path.GetDirectoryName(configFilePath);
            if (directory != null) Directory.CreateDirectory(directory);
            var writer = new StringBuilder();
            if (ownerMetadata != null)
            {
                writer.AppendLine("## Settings file was created by plugin " + ownerMetadata.Name + " v" + ownerMetadata.Version);
                writer.AppendLine("## Plugin GUID: " + ownerMetadata.GUID);
                writer.AppendLine();
            }
            var all = entries.Select(e => (definition: e.Key, entry: e.Value, value: e.Value.GetSerializedValue()))
                .Concat(orphanedEntries.Select(o => (definition: o.Key, entry: (ConfigEntryBase)null, value: o.Value)));
            foreach (var section in all.GroupBy(x => x.definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                writer.AppendLine("[" + section.Key + "]");
                foreach (var item in section)
                {
                    writer.AppendLine();
                    item.entry?.WriteDescription(writer);
                    writer.AppendLine(item.definition.Key + " = " + item.value);
                }
                writer.AppendLine();
            }
            File.WriteAllText(configFilePath, writer.ToString(), new UTF8Encoding(false));
        }
    }

    public sealed partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// No characters are rejected here, while BepInEx throws on a section or key holding '=',
        /// quotes, brackets, tabs or line breaks, which this text format cannot read back.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public partial class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
        }
    }

    public abstract partial class AcceptableValueBase
    {
        public Type ValueType { get; }

        protected AcceptableValueBase(Type valueType) => ValueType = valueType;

        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue has to be higher than minValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue) + " to " + TomlTypeConverter.ConvertToString(MaxValue);
    }

    public abstract partial class ConfigEntryBase
    {
        private object boxedValue;

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description ?? new ConfigDescription("");
            DefaultValue = defaultValue;
            // The default is set straight, so one outside its range stays unclamped in this stub;
            // BepInEx assigns it through BoxedValue, which clamps it.
            boxedValue = defaultValue;
        }

        public object BoxedValue
        {
            get => boxedValue;
            set
            {
                value = Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
                if (Equals(boxedValue, value)) return;
                boxedValue = value;
                // This stub only saves here, while BepInEx also raises SettingChanged on the entry
                // and on its ConfigFile.
                ConfigFile.Save();
            }
        }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue);

        /// <summary>Parses a value read from the file; one that does not parse is ignored with a warning.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Config value of setting \"" + Definition + "\" could not be parsed and will be ignored. Reason: " + e.Message + "; Value: " + value);
            }
        }

        internal void WriteDescription(StringBuilder writer)
        {
            if (!string.IsNullOrEmpty(Description.Description)) writer.AppendLine("## " + Description.Description.Replace("\n", "\n## "));
            writer.AppendLine("# Setting type: " + SettingType.Name);
            writer.AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(DefaultValue));
            // Unlike BepInEx, this stub writes no line for a [Flags] enum saying several values
            // may be set at once, separated by commas.
            if (Description.AcceptableValues != null) writer.AppendLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum) writer.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
        }

        public T Value
        {
            get => (T)BoxedValue;
            set => BoxedValue = value;
        }
    }

    /// <summary>Text form of config values as BepInEx writes them: invariant culture, lower-case
    /// booleans, enum names.</summary>
    internal static class TomlTypeConverter
    {
        internal static string ConvertToString(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case Enum e:
                    return e.ToString();
                case IConvertible c:
                    // Strings are written as they are in this stub, while BepInEx escapes
                    // backslashes and control characters such as line breaks.
                    return c.ToString(CultureInfo.InvariantCulture);
                default:
                    return value?.ToString() ?? "";
            }
        }

        internal static object ConvertToValue(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            // Only IConvertible types parse here, while BepInEx also converts Unity colors,
            // vectors and quaternions; in this stub those fail, and SetSerializedValue keeps the
            // old value with a warning.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
