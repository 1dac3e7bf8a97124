// Stand-in for the BepInEx mod loader's API, which can't be had here: the plug-in attributes,
// BaseUnityPlugin with its Logger and Config, and a config file read and written as the loader's
// .cfg (BepInEx/config/<GUID>.cfg under the working folder).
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
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        readonly List<(string section, string key, string description, Func<string> value)> entries = new List<(string, string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Split('=', 2) is [string key, string value])
                    fileValues[(section, key.Trim())] = value.Trim();
            }
        }

        /// <summary>The file's value where it has one, else the default, which is then written to the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            // A value that does not convert throws here, whereas BepInEx logs a warning and keeps
            // the default.
            if (fileValues.TryGetValue((section, key), out string text))
                entry.value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            // A second Bind of one section and key adds a second entry and a second file line,
            // whereas BepInEx returns the existing entry.
            entries.Add((section, key, description, () => ToText(entry.value)));
            Save();
            return entry;
        }

        static string ToText(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(group =>
                new[] { $"[{group.Key}]", "" }.Concat(group.SelectMany(e => new[] { $"## {e.description}", $"{e.key} = {e.value()}", "" }))));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        internal T value;

        internal ConfigEntry(ConfigFile file, T defaultValue)
        {
            this.file = file;
            value = defaultValue;
        }

        /// <summary>Setting it writes the file, as the loader does.</summary>
        public T Value
        {
            get => value;
            set
            {
                // This saves on every set, even of an equal value, and raises no SettingChanged,
                // unlike BepInEx.
                this.value = value;
                file.Save();
            }
        }
    }
}
