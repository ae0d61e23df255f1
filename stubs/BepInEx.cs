// Stand-in for the BepInEx mod loader, which cannot be had here: the plugin base class, its config
// file and its log, with only the members that src/, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Imitates the plug-in attribute, base class, config file and log just far enough for a
    /// plug-in to bind settings and write log lines.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// The name and version are dropped here; the real attribute keeps both, with the version
        /// parsed.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the config files; a relative one lies under the working folder.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    /// <summary>
    /// Info and Config are set from the class's [BepInPlugin] before the loader's Awake call.
    /// </summary>
    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) =>
            min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// The setter is internal here; in BepInEx it is public, and setting it clamps the value
        /// and saves the file.
        /// </summary>
        public T Value { get; internal set; }
    }

    /// <summary>
    /// The settings file: what it holds is read once; each Bind writes it anew with every entry bound
    /// so far, under its [section], with its description and "key = value".
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> held = new Dictionary<string, string>();
        private readonly List<(string section, string key, string description, object value)> bound =
            new List<(string, string, string, object)>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim().Trim('[', ']');
                }
                else if (equals > 0 && !line.StartsWith("#"))
                {
                    held[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same key twice adds a second entry and writes it twice here; BepInEx hands
        /// back the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            object value = held.TryGetValue(section + "." + key, out string text)
                ? typeof(T) == typeof(Vector3) ? Vector3.Parse(text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            value = configDescription?.AcceptableValues?.Clamp(value) ?? value;
            bound.Add((section, key, configDescription?.Description, value));

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(e => e.section).SelectMany(group =>
                group.SelectMany(e => new[] { "", "## " + e.description, e.key + " = " + Convert.ToString(e.value, CultureInfo.InvariantCulture) })
                    .Prepend("[" + group.Key + "]").Append("")));
            return new ConfigEntry<T> { Value = (T)value };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info : " + SourceName + "] " + data);
        }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
