// The host example: starts the stand-in game with the mod loaded, prints the registered survivor,
// spawns the player's Lux on flat ground and runs the commands read from stdin (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;

namespace LuxHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the exact pair "--config <folder>" picks the config folder. Any other arguments
            // fall back to BepInEx/config, relative to the working directory.
            string config = args.Length == 2 && args[0] == "--config" ? args[1] : Path.Combine("BepInEx", "config");
            // With echo off, log lines are only collected in Debug.lines; the loading log is then
            // printed with its "[Info]" lines filtered out.
            Debug.echo = false;
            var game = Game.Start(config);
            foreach (var line in Debug.lines.Where(l => !l.StartsWith("[Info]"))) Console.WriteLine(line);
            Console.WriteLine(Game.Describe());
            game.NewScene();
            game.SpawnPlayer(Vector3.zero);
            // One frame runs before any command is read, so the player's body has gone through a
            // frame before the first command sees it.
            game.Run(1);

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                var w = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with '#' are skipped without being echoed.
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                Console.WriteLine("> " + command.Trim());
                try
                {
                    Execute(game, w);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.WriteLine("  ? " + e.Message);
                }
                // Exceptions collected by the engine during the command's frames are printed once
                // each, then cleared so the next command starts fresh.
                foreach (var e in Engine.exceptions) Console.WriteLine("  ! " + e.GetType().Name + ": " + e.Message);
                Engine.exceptions.Clear();
            }
            return 0;
        }

        private static float N(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static int I(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads three consecutive words starting at the given index as x, y and z; for example
        /// "wall 0 1 5 2 2 1" reads its centre from index 1 and its size from index 4.
        /// </summary>
        private static Vector3 V(string[] w, int at) => new Vector3(N(w[at]), N(w[at + 1]), N(w[at + 2]));

        private static void Execute(Game game, string[] w)
        {
            switch (w[0])
            {
                case "spawn":
                    var body = game.Spawn(w[1] == "enemy", V(w, 2));
                    // A new body is always appended, so its index is the list count minus one.
                    Console.WriteLine("  " + (game.bodies.Count - 1) + " " + body.name.Replace("(Clone)", ""));
                    break;
                case "ai":
                    game.SpawnAI(w[1] == "monster" ? TeamIndex.Monster : TeamIndex.Player, V(w, 2));
                    Console.WriteLine("  " + (game.bodies.Count - 1) + " LuxBody (AI)");
                    break;
                case "wall":
                    game.Wall(V(w, 1), V(w, 4));
                    break;
                case "aim":
                    game.Aim(V(w, 1));
                    break;
                case "hold":
                    game.Run(I(w[2]), w[1]);
                    break;
                case "move":
                    // Only x and z come from the command, so the move stays on the ground plane:
                    // "move 1 0 30" walks along +x for 30 frames.
                    game.Move(new Vector3(N(w[1]), 0f, N(w[2])), I(w[3]));
                    break;
                case "key":
                    // A key name starting with a digit becomes a number key, so "1" becomes
                    // Alpha1. Any other word must match a KeyCode name exactly.
                    game.Key((KeyCode)Enum.Parse(typeof(KeyCode), char.IsDigit(w[1][0]) ? "Alpha" + w[1] : w[1]));
                    break;
                case "wait":
                    game.Run(I(w[1]));
                    break;
                case "damage":
                    game.Damage(game.bodies[I(w[1])], N(w[2]));
                    // One frame runs after the hit so that the following status shows its outcome.
                    game.Run(1);
                    break;
                case "lobby":
                    var panel = game.Lobby(w.Length > 1 ? w[1] : "LuxBody");
                    // The scroller is found by component name as a string, so this type has no
                    // compile-time reference to the component's type.
                    var scroller = panel.GetComponentsInChildren<Transform>().Any(t => t.GetComponent("LuxSkinRowScroller"));
                    var buttons = panel.GetComponentsInChildren<UnityEngine.UI.Button>().Length;
                    Console.WriteLine("  skin row: " + buttons + " buttons, " + (scroller ? "scrolling" : "not scrolling"));
                    break;
                case "status":
                    Console.WriteLine(game.Status());
                    break;
                case "sounds":
                    Console.WriteLine("  " + string.Join(", ", game.Sounds()));
                    break;
                default:
                    throw new FormatException("unknown command " + w[0]);
            }
        }
    }
}
