namespace LuxMod.Modules
{
    /// <summary>
    /// Brackets the building of a rule set. Lux's rules (LuxItemDisplays) name no item display
    /// prefabs, so there is no prefab lookup to build before them or to release after them.
    /// </summary>
    internal static class ItemDisplays
    {
        internal static void LazyInit()
        {
        }

        internal static void DisposeWhenDone()
        {
        }
    }
}
