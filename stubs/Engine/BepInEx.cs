// Stand-in for the BepInEx plug-in loader: the plug-in attribute, the base class with its logger and
// config file (saved on every change and read back on the next load), and the loading step that a
// host calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here; BepInEx's attribute keeps it as a Version
        /// property, which this stub lacks.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>Where the loader keeps its files; the host sets the folder.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = Path.Combine(Path.GetTempPath(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info.Name);
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to the console and to LogOutput.log in the loader's folder.</summary>
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data)
        {
            string line = "[" + level.PadRight(7) + ":" + _name.PadLeft(10) + "] " + data;
            Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>"[Section]" headers and "Key = value" lines; the file is rewritten on every change.</summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _loaded = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    _loaded[section + "." + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Each call adds a new entry, even for a section and key bound before; BepInEx returns the
        /// existing entry for a key already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (_loaded.TryGetValue(section + "." + key, out string text))
            {
                entry.SetSerialized(text);
            }
            _entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Only a "# description" line precedes each key here; BepInEx also writes the setting's
        /// type and default value as comment lines.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("# " + entry.Description);
                    lines.Add(entry.Key + " = " + entry.Serialized);
                }
                lines.Add(string.Empty);
            }
            File.WriteAllLines(_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Serialized { get; }
        internal abstract void SetSerialized(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _file.Save();
            }
        }

        internal override string Serialized => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(_value);

        internal override void SetSerialized(string text) => _value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Finds the plug-in class in the assembly and adds it to a new GameObject, as the
        /// loader does.</summary>
        public static BaseUnityPlugin Load(Assembly assembly)
        {
            Type type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
            var manager = new GameObject("BepInEx_Manager");
            return (BaseUnityPlugin)manager.AddComponent(type);
        }
    }
}
