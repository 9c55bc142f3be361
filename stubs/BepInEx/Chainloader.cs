// Stand-in for BepInEx.Bootstrap.Chainloader: plain C#, no BepInEx here. LoadPlugins does what
// BepInEx does at game start: finds the [BepInPlugin] types in the plug-in folder's assemblies,
// orders them by [BepInDependency], records each PluginInfo and adds the plug-in as a component of
// a manager GameObject, so its Awake runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Folder of the plug-ins' .cfg files (BepInEx/config).</summary>
        internal static string ConfigFolder { get; private set; } = Path.Combine("BepInEx", "config");

        private static GameObject manager;

        /// <summary>Host entry: loads every plug-in under pluginsFolder (searched recursively, as
        /// BepInEx does); config files go to configFolder. A GUID already loaded is skipped.</summary>
        public static void LoadPlugins(string pluginsFolder, string configFolder)
        {
            ConfigFolder = configFolder;
            var found = new Dictionary<string, (Type type, string location)>();
            foreach (var path in Directory.GetFiles(pluginsFolder, "*.dll", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                foreach (var type in PluginTypes(path))
                {
                    var guid = Metadata(type).GUID;
                    if (PluginInfos.ContainsKey(guid) || found.ContainsKey(guid))
                    {
                        Debug.LogWarning("Skipping [" + guid + "] from " + path + ": a plug-in with this GUID is already loaded");
                        continue;
                    }
                    found[guid] = (type, path);
                }
            }
            var loaded = new HashSet<string>();
            foreach (var guid in Order(found))
            {
                var (type, location) = found[guid];
                var missing = Dependencies(type).Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0
                    && !loaded.Contains(d.DependencyGUID) && !PluginInfos.ContainsKey(d.DependencyGUID)).Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    Debug.LogError("Could not load [" + guid + "] because it is missing its dependencies: " + string.Join(", ", missing));
                    continue;
                }
                if (manager == null) manager = new GameObject("BepInEx_Manager");
                var info = new PluginInfo { Metadata = Metadata(type), Location = location };
                PluginInfos[guid] = info;
                Debug.Log("Loading [" + info + "]");
                manager.AddComponent(type);
                loaded.Add(guid);
            }
        }

        private static BepInPlugin Metadata(Type type) => (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));

        private static IEnumerable<BepInDependency> Dependencies(Type type) => type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>();

        private static IEnumerable<Type> PluginTypes(string path)
        {
            Assembly assembly;
            try
            {
                var name = AssemblyName.GetAssemblyName(path);
                // An assembly the host already holds (the stand-ins, or a plug-in a test references) is used as is.
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.LoadFrom(path);
            }
            catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
            {
                return Enumerable.Empty<Type>();
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && Metadata(t) != null);
        }

        /// <summary>GUID order, each plug-in after the plug-ins it depends on.</summary>
        private static List<string> Order(Dictionary<string, (Type type, string location)> found)
        {
            var order = new List<string>();
            var visiting = new HashSet<string>();
            void Visit(string guid)
            {
                if (order.Contains(guid) || !visiting.Add(guid)) return;
                foreach (var d in Dependencies(found[guid].type))
                {
                    if (found.ContainsKey(d.DependencyGUID)) Visit(d.DependencyGUID);
                }
                order.Add(guid);
            }
            foreach (var guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal)) Visit(guid);
            return order;
        }
    }
}
