/*
 * Plug-in entry point: Awake records the running plug-in in the static instance, loads
 * LuxSoundbank.bnk from the folder holding the dll, then creates and initializes the Lux survivor.
 */
using BepInEx;
using LuxMod.Survivors.Lux;
using System.IO;

namespace LuxMod
{
    /// <summary>
    /// MODUID is the GUID that BepInEx keys this plug-in by and that names its GUID.cfg config
    /// file.
    /// </summary>
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    [BepInDependency("com.KingEnderBrine.ScrollableLobbyUI", BepInDependency.DependencyFlags.SoftDependency)]
    public class LuxPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.LuxMod.Lux";
        public const string MODNAME = "LuxMod";
        public const string MODVERSION = "1.0.0";

        public static LuxPlugin instance;

        private void Awake()
        {
            instance = this;

            // The sound bank ships in SoundBanks/ next to the dll; it holds the Play_Lux_* events.
            AkSoundEngine.LoadBank(Path.Combine(Path.GetDirectoryName(Info.Location), "SoundBanks", "LuxSoundbank.bnk"), out _);

            new LuxSurvivor().Initialize();
        }
    }
}
