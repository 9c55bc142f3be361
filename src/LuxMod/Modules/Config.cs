using BepInEx.Configuration;
using System;

namespace LuxMod.Modules
{
    /// <summary>
    /// Binds config entries into the plug-in's BepInEx config file; the section and key identify
    /// the stored value.
    /// </summary>
    public static class Config
    {
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description)
        {
            return LuxPlugin.instance.Config.Bind(section, name, defaultValue, new ConfigDescription(description));
        }

        // min and max become the entry's acceptable range.
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, float min, float max, string description) where T : IComparable
        {
            var range = new AcceptableValueRange<T>((T)Convert.ChangeType(min, typeof(T)), (T)Convert.ChangeType(max, typeof(T)));
            return LuxPlugin.instance.Config.Bind(section, name, defaultValue, new ConfigDescription(description, range));
        }
    }
}
