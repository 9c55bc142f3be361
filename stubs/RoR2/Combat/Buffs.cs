// Stand-in for RoR2's BuffDef, BuffIndex, BuffCatalog and the game's own buffs (RoR2Content.Buffs):
// plain C#, no game here. A buff gets its index only when registered (the game's own buffs at their
// creation); a body ignores a buff without one. Entangle roots a body and Slow50 halves its speed
// (CharacterBody computes both).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
    }

    public static partial class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Count ? buffDefs[(int)buffIndex] : null;

        /// <summary>Gives the buff its index; false when it is null or already registered.</summary>
        public static bool Register(BuffDef buffDef)
        {
            if (!buffDef || GetBuffDef(buffDef.buffIndex) == buffDef) return false;
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
            return true;
        }
    }

    public static partial class RoR2Content
    {
        public static partial class Buffs
        {
            public static BuffDef Entangle = Make("bdEntangle", new Color(0.4f, 0.9f, 0.3f));
            public static BuffDef Slow50 = Make("bdSlow50", new Color(0.6f, 0.8f, 1f));

            private static BuffDef Make(string name, Color color)
            {
                var buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = name;
                buff.buffColor = color;
                buff.isDebuff = true;
                BuffCatalog.Register(buff);
                return buff;
            }
        }
    }
}
