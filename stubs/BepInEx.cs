// Stand-in for BepInEx 5: the plugin base, its config file (BepInEx/config/GUID.cfg under the current folder), its logger and its input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; }
    }
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
            Logger = new ManualLogSource(guid);
        }
    }
    public sealed class UnityInput
    {
        public static UnityInput Current { get; } = new UnityInput();
        public bool GetKey(KeyCode key) => Input.GetKey(key);
        public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
    }
}
namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogError(object data) => Console.WriteLine("[Error: " + source + "] " + data);
    }
}
namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<(string section, string key, string description, Func<string> value)> entries = new List<(string, string, string, Func<string>)>();
        public bool SaveOnConfigSet { get; set; } = true;
        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
                    if (line.StartsWith("[")) section = line.Trim('[', ']');
                    else if (line.Contains("=") && !line.StartsWith("#")) { string[] pair = line.Split(new[] { '=' }, 2); saved[section + "." + pair[0].Trim()] = pair[1].Trim(); }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, defaultValue);
            // Only string and KeyboardShortcut settings are read back here. Any other T fails the
            // cast, and a malformed shortcut throws. BepInEx converts many types and keeps the
            // default, with a warning, when parsing fails.
            if (saved.TryGetValue(section + "." + key, out string text)) entry.value = (T)(typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(text) : (object)text);
            entries.Add((section, key, description, () => entry.Value.ToString()));
            if (SaveOnConfigSet) Save();
            return entry;
        }
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only bound entries are written, so a saved key that nothing has bound yet is dropped
            // from the file. BepInEx keeps such orphaned entries.
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(g => new[] { "[" + g.Key + "]" }.Concat(g.SelectMany(e => new[] { "# " + e.description, e.key + " = " + e.value(), "" }))));
        }
    }
    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        internal T value;
        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }
        public T Value { get => value; set { this.value = value; if (file.SaveOnConfigSet) file.Save(); } }
    }
    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }
        public override string ToString() => string.Join(" + ", Modifiers.Concat(new[] { MainKey }));
        internal static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys.Last(), keys.Take(keys.Length - 1).ToArray());
        }
    }
}
