// Stand-in for the BepInEx mod loader's configuration: a .cfg file of [Section] and
// "Key = Value" lines, read when it exists and written back as entries are bound and set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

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
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No check that MinValue is below MaxValue, unlike BepInEx, which throws an
        /// ArgumentException when MinValue is not lower.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            FormattableString.Invariant($"# Acceptable value range: From {MinValue} to {MaxValue}");
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile m_file;

        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }

        /// Sets the value from its text in the file's form.
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        /// Setting a value clamps it to the acceptable values; a change is announced and saved.
        public T Value
        {
            get => m_value;
            set
            {
                value = Clamped(value);
                if (EqualityComparer<T>.Default.Equals(value, m_value))
                {
                    return;
                }
                m_value = value;
                m_file.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        /// <summary>
        /// Text that does not convert throws out of this stub, while BepInEx catches the failure,
        /// logs a warning and keeps the current value, so a bad server value passed in by
        /// SynchronizationManager.ReceiveServerConfig ends that loop here.
        /// </summary>
        public override void SetSerializedValue(string value) => Value = Parse(value);

        internal static T Parse(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        internal T Clamped(T value) =>
            Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);

        internal void Load(T value) => m_value = Clamped(value);
    }

    public sealed class ConfigFile
    {
        private static readonly ManualLogSource s_log = Logger.CreateLogSource("BepInEx");
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> m_read = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && line.Contains('='))
                    {
                        int split = line.IndexOf('=');
                        m_read[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                    }
                }
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ICollection<ConfigDefinition> Keys => m_entries.Keys;

        public ConfigEntryBase this[ConfigDefinition key] => m_entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// Binds an entry once: the value in the file wins over the default, unless it does not
        /// read as the entry's type.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (m_entries.TryGetValue(definition, out ConfigEntryBase bound))
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T>
            {
                m_file = this,
                Definition = definition,
                Description = configDescription ?? new ConfigDescription(""),
                DefaultValue = defaultValue
            };
            T value = defaultValue;
            if (m_read.TryGetValue(definition, out string text))
            {
                try
                {
                    value = ConfigEntry<T>.Parse(text);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    s_log.LogWarning($"[{section}] {key} = {text} in {ConfigFilePath} does not read as {typeof(T).Name}; the default {Text(defaultValue)} is kept. {e.Message}");
                }
            }
            entry.Load(value);
            m_entries[definition] = entry;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet)
            {
                Save();
            }
        }

        /// <summary>
        /// Only bound entries are written, so a key read from the file but never bound, such as an
        /// old setting name, is dropped on the next save; BepInEx keeps such orphaned entries and
        /// writes them back.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using var writer = new StreamWriter(ConfigFilePath);
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.Values.GroupBy(e => e.Definition.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                writer.WriteLine();
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                    writer.WriteLine("# Default value: " + Text(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                    {
                        writer.WriteLine(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    writer.WriteLine($"{entry.Definition.Key} = {Text(entry.BoxedValue)}");
                    writer.WriteLine();
                }
            }
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
