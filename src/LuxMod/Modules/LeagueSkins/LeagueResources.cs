namespace LuxMod.Modules.LeagueSkins
{
    using System.IO;

    /// <summary>
    /// Reads League skin files, which are user data: <c>&lt;plug-in folder&gt;/LeagueSkins/&lt;folder&gt;/&lt;file&gt;</c>, where
    /// the plug-in folder is the folder of this assembly.  None are shipped with the mod.
    /// </summary>
    internal static class LeagueResources
    {
        /// <summary>The file's bytes, or null when it (or the plug-in folder) cannot be found.</summary>
        internal static byte[] Load(string folder, string file)
        {
            string plugin = Path.GetDirectoryName(typeof(LeagueResources).Assembly.Location);
            if (string.IsNullOrEmpty(plugin) || string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(file))
            {
                return null;
            }

            string path = Path.Combine(plugin, "LeagueSkins", folder, file);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
