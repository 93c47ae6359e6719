// Stand-in for BepInEx's configuration classes, doing their real work: settings bound to a .cfg
// file, read from it, corrected by their acceptable values and written back for a user to edit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, string> saved;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            saved = Read(configPath);
        }

        public string ConfigFilePath { get; }

        public IReadOnlyList<ConfigEntryBase> Entries => entries;

        // While false, a changed value is not written to the file.
        public bool SaveOnConfigSet { get; set; } = true;

        // The value saved in the file when there is one that parses, else the default; either
        // corrected by the acceptable values.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding a section and key that is already bound adds a second entry here, so Save
            // writes that key twice; BepInEx returns the entry already bound instead.
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            entries.Add(entry);
            if (saved.TryGetValue(entry.Definition, out string text))
            {
                entry.SetSerializedValue(text);
            }
            // Saves even while SaveOnConfigSet is false, whereas BepInEx saves after a bind only
            // when it is true.
            Save();
            return entry;
        }

        // The values of a .cfg file by section and key; none when there is no file.
        public static Dictionary<ConfigDefinition, string> Read(string path)
        {
            var values = new Dictionary<ConfigDefinition, string>();
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadLines(path) : Enumerable.Empty<string>())
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    values[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>
        /// Only bound entries are written, with sections in the order they were first bound;
        /// BepInEx also writes back file values that no entry has bound yet and sorts sections by
        /// name.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.AppendLine("## " + entry.Description.Description);
                    text.AppendLine("# Default value: " + ConfigEntryBase.Serialize(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.AppendLine("# " + entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    text.AppendLine($"{entry.Definition.Key} = {ConfigEntryBase.Serialize(entry.BoxedValue)}").AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }

        // A text that does not parse as the setting's type leaves the value as it is.
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        internal static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = Corrected(defaultValue);
        }

        public event EventHandler SettingChanged;

        // A new value is corrected by the acceptable values; a change saves the file and is announced.
        public T Value
        {
            get => value;
            set
            {
                T corrected = Corrected(value);
                if (Equals(this.value, corrected))
                {
                    return;
                }
                this.value = corrected;
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
                // Raised with EventArgs.Empty, whereas BepInEx passes SettingChangedEventArgs
                // naming the changed entry.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Corrected(T candidate) =>
            Description.AcceptableValues == null ? candidate : (T)Description.AcceptableValues.Clamp(candidate);
    }

    public class ConfigDescription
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

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Accepts a minimum that is not below the maximum, which BepInEx's constructor rejects
        /// with an ArgumentException.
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
            FormattableString.Invariant($"Acceptable value range: From {MinValue} to {MaxValue}");
    }

    // A value that is not listed becomes the first listed.
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// Accepts an empty list, after which Clamp fails on AcceptableValues[0]; BepInEx's
        /// constructor throws for an empty list.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public T[] AcceptableValues { get; }

        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];

        public override string ToDescriptionString() => "Acceptable values: " + string.Join(", ", AcceptableValues);
    }
}
