// Stand-in for the BepInEx 5 plugin loader's API (BepInPlugin, BaseUnityPlugin, Paths, ConfigFile,
// ConfigEntry, ManualLogSource): settings are read from and written to the loader's .cfg file form,
// and the log is printed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public static class Paths
    {
        private static string configPath;

        /// <summary>BepInEx/config under the current folder, unless set.</summary>
        public static string ConfigPath
        {
            get { return configPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
            set { configPath = value; }
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }
        private void Write(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it: nothing is written to the file and no change event is
        /// raised, unlike BepInEx, whose entry raises SettingChanged and by default saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// A .cfg file: "[Section]" lines, "## description" lines and "Key = Value" lines.
    /// </summary>
    public class ConfigFile
    {
        private class Setting { public string section, key, value, description; }
        private readonly List<Setting> settings = new List<Setting>();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    settings.Add(new Setting { section = section, key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim() });
            }
        }

        /// <summary>The file's value for the key; when the file lacks it, the default, which is then written there.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each call makes a new entry, so binding the same section and key twice gives two
            // unlinked entries, unlike BepInEx, which hands back the entry already bound.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            Setting s = settings.FirstOrDefault(x => x.section == section && x.key == key);
            if (s != null)
            {
                s.description = description;
                // A value that fails to parse is dropped silently here and the default kept, where
                // BepInEx logs a warning that the value is ignored.
                try { entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), s.value, true) : (T)Convert.ChangeType(s.value, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
                return entry;
            }
            string text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            settings.Add(new Setting { section = section, key = key, value = defaultValue is bool ? text.ToLowerInvariant() : text, description = description });
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var w = new StreamWriter(ConfigFilePath))
            {
                foreach (IGrouping<string, Setting> section in settings.GroupBy(s => s.section))
                {
                    w.WriteLine("[" + section.Key + "]");
                    w.WriteLine();
                    foreach (Setting s in section)
                    {
                        if (s.description != null) w.WriteLine("## " + s.description);
                        w.WriteLine(s.key + " = " + s.value);
                        w.WriteLine();
                    }
                }
            }
        }
    }
}
