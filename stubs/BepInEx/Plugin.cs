// Stand-in for BepInEx, the mod loader, which is not served here: the plugin attributes, the plugin
// base class with its config file, and the loader that creates the plugins of a game folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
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
        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The plugin's <GUID>.cfg in the config folder, there before Awake runs.
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }

        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string PluginPath { get; internal set; }
        public static string ConfigPath { get; internal set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // The loaded plugins by GUID.
        public static readonly Dictionary<string, BaseUnityPlugin> Plugins = new Dictionary<string, BaseUnityPlugin>();

        // Holds every plugin; destroying it, as quitting the game does, destroys them.
        public static GameObject ManagerObject { get; private set; }

        // Loads the DLLs of the game folder's BepInEx/plugins and creates each plugin in them.
        public static void Start(string gameDirectory)
        {
            Paths.PluginPath = Path.Combine(gameDirectory, "BepInEx", "plugins");
            Paths.ConfigPath = Path.Combine(gameDirectory, "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            ManagerObject = new GameObject("BepInEx_Manager");
            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                {
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    if (info != null && type.IsSubclassOf(typeof(BaseUnityPlugin)))
                    {
                        Console.WriteLine($"[Info   ] Loading [{info.Name} {info.Version}]");
                        Plugins[info.GUID] = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                    }
                }
            }
        }
    }
}
