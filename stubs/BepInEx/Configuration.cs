// Stand-in for BepInEx (the plug-in loader): configuration entries saved to a plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && Section == o.Section && Key == o.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? new object[0]; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue must be >= minValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
        {
            var v = (T)value;
            return MaxValue.CompareTo(v) < 0 ? MaxValue : MinValue.CompareTo(v) > 0 ? MinValue : v;
        }
        public override bool IsValid(object value) => Equals(Clamp(value), value);
        public override string ToDescriptionString() => "# Acceptable value range: From " + TomlConverter.Write(MinValue) + " to " + TomlConverter.Write(MaxValue);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("acceptableValues is empty");
            AcceptableValues = acceptableValues;
        }
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => TomlConverter.Write(x)));
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        public event EventHandler SettingChanged;

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType;
            DefaultValue = defaultValue; Description = description ?? ConfigDescription.Empty;
        }

        public string GetSerializedValue() => TomlConverter.Write(BoxedValue);
        public void SetSerializedValue(string value)
        {
            // A parse failure is printed straight to the console here, while BepInEx sends this
            // warning through its own logger.
            try { BoxedValue = TomlConverter.Read(value, SettingType); }
            catch (Exception e) { System.Console.Out.WriteLine($"[Warning: BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        protected T ClampValue<T>(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

        protected void OnSettingChanged(object sender)
        {
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            SettingChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike BepInEx, which writes through a StreamWriter and also emits "# Setting type:" and
        /// "# Default value:" lines (and lists the enum names when no acceptable values are given),
        /// this stub writes only the description and acceptable-value lines, into a StringBuilder.
        /// </summary>
        public void WriteDescription(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Description.Description)) sb.Append("## ").AppendLine(Description.Description.Replace("\n", "\n## "));
            if (Description.AcceptableValues != null) sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description) { _value = ClampValue(defaultValue); }

        /// <summary>Set clamps through the acceptable values, saves the file and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                value = ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A plain text file: [Section], ## description, Key = value.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        /// <summary>A value already in the file wins over the default; a new key is written out.</summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlConverter.CanConvert(typeof(T))) throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system");
            if (_entries.TryGetValue(definition, out ConfigEntryBase old)) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries[definition] = entry;
            if (_orphans.Remove(definition, out string raw))
            {
                bool save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entry.SetSerializedValue(raw);
                SaveOnConfigSet = save;
            }
            else if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again: every bound entry takes the value written there.</summary>
        public void Reload()
        {
            string section = "";
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            try
            {
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                    string value = line.Substring(eq + 1).Trim();
                    if (_entries.TryGetValue(def, out ConfigEntryBase e)) e.SetSerializedValue(value);
                    else _orphans[def] = value;
                }
            }
            finally { SaveOnConfigSet = save; }
        }

        /// <summary>Writes every entry (and the unknown keys read from the file) grouped by section.</summary>
        public void Save()
        {
            // No header is written here, whereas BepInEx starts a file owned by a plug-in with
            // that plug-in's name, version and GUID.
            var sb = new StringBuilder();
            var all = _entries.Keys.Concat(_orphans.Keys);
            foreach (var group in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (ConfigDefinition def in group)
                {
                    if (_entries.TryGetValue(def, out ConfigEntryBase e))
                    {
                        e.WriteDescription(sb);
                        sb.Append(def.Key).Append(" = ").AppendLine(e.GetSerializedValue()).AppendLine();
                    }
                    else sb.Append(def.Key).Append(" = ").AppendLine(_orphans[def]).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    /// <summary>Text form of the supported setting types; numbers in the invariant culture.</summary>
    internal static class TomlConverter
    {
        /// <summary>
        /// The supported types are a fixed test in this stub, while BepInEx keeps a converter
        /// registry that plug-ins can extend with TomlTypeConverter.AddConverter, so binding such
        /// an added type throws here.
        /// </summary>
        public static bool CanConvert(Type t) => t == typeof(string) || t == typeof(KeyboardShortcut) || t.IsEnum || t.IsPrimitive || t == typeof(decimal);

        public static string Write(object v) => v switch
        {
            null => "",
            bool b => b ? "true" : "false",
            string s => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r"),
            IFormattable f when !(v is Enum) => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString(),
        };

        public static object Read(string s, Type t)
        {
            if (t == typeof(string)) return s.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A main key plus held modifiers, read from UnityEngine.Input.</summary>
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        private readonly KeyCode[] _modifiers;
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = (modifiers ?? new KeyCode[0]).Where(k => k != KeyCode.None && k != mainKey).Distinct().OrderBy(k => (int)k).ToArray();
        }

        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                KeyCode[] keys = str.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => (KeyCode)Enum.Parse(typeof(KeyCode), x)).ToArray();
                return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            catch (ArgumentException) { return Empty; }
        }

        public string Serialize() => ToString();
        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        /// <summary>
        /// This only checks that the modifiers are held, while the BepInEx shortcut test also fails
        /// when any key outside the shortcut is down, so holding Ctrl+Shift+A matches a Ctrl+A
        /// shortcut here but not in BepInEx.
        /// </summary>
        private bool ModifiersHeld() => Modifiers.All(Input.GetKey);
        /// <summary>Main key went down this frame and every modifier is held. KeyCode.None never counts.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && ModifiersHeld();
        public bool IsUp() => MainKey != KeyCode.None && Input.GetKeyUp(MainKey) && ModifiersHeld();

        public bool Equals(KeyboardShortcut o) => MainKey == o.MainKey && Modifiers.SequenceEqual(o.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut k && Equals(k);
        public override int GetHashCode() => Modifiers.Aggregate((int)MainKey, (h, k) => h * 31 + (int)k);
        public static bool operator ==(KeyboardShortcut a, KeyboardShortcut b) => a.Equals(b);
        public static bool operator !=(KeyboardShortcut a, KeyboardShortcut b) => !a.Equals(b);
    }
}
