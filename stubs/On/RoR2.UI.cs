// Stand-in for the MonoMod hook events of RoR2.UI.LoadoutPanelController.Row (On.RoR2.UI...):
// plain C#, no MonoMod here. Each handler gets `orig` (the game's code, or the next handler) and
// the arguments; the handler added last runs outermost, as with MonoMod hooks.
using System;
using LoadoutPanel = global::RoR2.UI.LoadoutPanelController;
using BodyIndex = global::RoR2.BodyIndex;

namespace On.RoR2.UI
{
    public static partial class LoadoutPanelController
    {
        public static partial class Row
        {
            public delegate void orig_ctor(object self, LoadoutPanel owner, BodyIndex bodyIndex, string titleToken);
            public delegate void hook_ctor(orig_ctor orig, object self, LoadoutPanel owner, BodyIndex bodyIndex, string titleToken);
            public delegate object orig_FromSkin(LoadoutPanel owner, BodyIndex bodyIndex);
            public delegate object hook_FromSkin(orig_FromSkin orig, LoadoutPanel owner, BodyIndex bodyIndex);

            public static event hook_ctor ctor;
            public static event hook_FromSkin FromSkin;

            internal static void InvokeCtor(orig_ctor orig, object self, LoadoutPanel owner, BodyIndex bodyIndex, string titleToken)
            {
                foreach (hook_ctor hook in ctor?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    var next = orig;
                    orig = (s, o, b, t) => hook(next, s, o, b, t);
                }
                orig(self, owner, bodyIndex, titleToken);
            }

            internal static object InvokeFromSkin(orig_FromSkin orig, LoadoutPanel owner, BodyIndex bodyIndex)
            {
                foreach (hook_FromSkin hook in FromSkin?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    var next = orig;
                    orig = (o, b) => hook(next, o, b);
                }
                return orig(owner, bodyIndex);
            }
        }
    }
}
