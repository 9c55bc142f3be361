// Stand-in for BepInEx's plug-in base class and attributes: plain C#, no BepInEx here. As in
// BepInEx 5, the constructor reads [BepInPlugin], takes its PluginInfo from the Chainloader and
// opens the plug-in's config file <config folder>/<GUID>.cfg.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException("Can't create an instance of " + GetType().FullName + " because the BepInPlugin attribute is missing.");
            Info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info
                : new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            Config = new ConfigFile(Path.Combine(Chainloader.ConfigFolder, metadata.GUID + ".cfg"), false, metadata);
        }
    }
}
