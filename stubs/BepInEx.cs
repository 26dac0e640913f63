// Stand-in for the BepInEx 6 plugin loader, which can't be had here: the plugin attribute, and
// BaseUnityPlugin with a console logger and a config file under BepInEx/config.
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
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;

        public string Name { get; } = Name;

        public string Version { get; } = Version;
    }
}

namespace BepInEx.Unity.Mono
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile($"BepInEx/config/{info.GUID}.cfg");
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string name)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string _path;
        // Values saved in the file, by section and key.
        private readonly Dictionary<(string, string), string> _saved = new();
        private readonly List<(string Section, string Lines)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            string section = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                // A line holding more than one '=' is skipped here; BepInEx splits at the first
                // '=' and keeps the rest as the value.
                string[] pair = line.Split('=');
                if (line.StartsWith("[")) section = line.Trim().Trim('[', ']');
                else if (pair.Length == 2 && !line.StartsWith("#")) _saved[(section, pair[0].Trim())] = pair[1].Trim();
            }
        }

        // The saved value if there is one, else the default; the file is written anew.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (_saved.TryGetValue((section, key), out string saved))
            {
                entry.Value = (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture);
            }
            _entries.Add((section, $"\n# {description}\n{key} = {Convert.ToString(entry.Value, CultureInfo.InvariantCulture)}"));
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // Rebuilt from this instance's binds alone, so saved keys not yet bound are dropped;
            // BepInEx keeps such orphaned entries on save.
            File.WriteAllLines(_path, _entries.GroupBy(e => e.Section)
                .Select(g => $"[{g.Key}]" + string.Concat(g.Select(e => e.Lines)) + "\n"));
            return entry;
        }
    }
}
