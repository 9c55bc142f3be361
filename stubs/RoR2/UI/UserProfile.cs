// Stand-in for RoR2's UserProfile and Loadout: plain C#, no game here. The loadout keeps the
// chosen skin index of each body.
using System.Collections.Generic;

namespace RoR2
{
    public partial class UserProfile
    {
        public Loadout loadout = new Loadout();
    }

    public partial class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public partial class BodyLoadoutManager
        {
            private readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out var skin) ? skin : 0u;
        }
    }
}
