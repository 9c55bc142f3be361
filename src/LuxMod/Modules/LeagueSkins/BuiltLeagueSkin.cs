namespace LuxMod.Modules.LeagueSkins
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>A League skin built onto the body model: its definition, its icon and the objects it shows.</summary>
    internal class BuiltLeagueSkin
    {
        internal LeagueSkinDefinition definition;
        internal Sprite icon;
        internal readonly List<GameObject> parts = new List<GameObject>();
    }
}
