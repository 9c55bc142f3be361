using System;
using System.IO;
using System.Linq;
using LuxHost;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LuxMod.Tests
{
    /// <summary>The game with the mod loaded once for the whole run (its catalogs are static),
    /// through the host example, and a fresh scene for each test.</summary>
    public static class Play
    {
        /// <summary>Where the tests' config files go, emptied for each run.</summary>
        public static string ConfigFolder(string name) => Path.Combine(AppContext.BaseDirectory, "test-config", name);

        private static readonly Lazy<Game> game = new Lazy<Game>(() =>
        {
            Debug.echo = false;
            if (Directory.Exists(ConfigFolder(""))) Directory.Delete(ConfigFolder(""), true);
            League.LeagueFiles.Write(Path.Combine(AppContext.BaseDirectory, "LeagueSkins"));
            return Game.Start(ConfigFolder("tests"));
        });

        public static Game Scene()
        {
            var g = game.Value;
            g.NewScene();
            return g;
        }

        /// <summary>A scene with the player's Lux at the origin, past her spawn state.</summary>
        public static Game WithLux()
        {
            var g = Scene();
            g.SpawnPlayer(Vector3.zero);
            g.Run(40);
            return g;
        }

        public static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;

        public static bool Posted(string sound) => AkSoundEngine.postedEvents.Any(e => e.name == sound);

        /// <summary>Runs the host example in its own process on the given input.</summary>
        public static string Host(string configFolder, string input = "")
        {
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "LuxHost.dll") + "\" --config \"" + configFolder + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
