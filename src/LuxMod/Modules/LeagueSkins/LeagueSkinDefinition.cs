namespace LuxMod.Modules.LeagueSkins
{
    using System.Collections.Generic;

    /// <summary>
    /// One catalogued League skin: where its files are, how it is named, and which textures and parts it uses.
    /// </summary>
    internal class LeagueSkinDefinition
    {
        internal string folder;
        internal string meshFile;
        internal string skeletonFile;
        internal string nameToken;
        internal string displayName;
        /// <summary>Null means the icon is in <see cref="folder"/>.</summary>
        internal string iconFolder;
        /// <summary>Null or empty means the skin has no icon of its own.</summary>
        internal string iconTexture;
        internal string defaultTexture;
        /// <summary>Part name (case-sensitive) to texture file; may be null.</summary>
        internal Dictionary<string, string> partTextures;
        internal string[] hiddenParts;
    }
}
