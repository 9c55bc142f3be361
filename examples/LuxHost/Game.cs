// The host's part of the game, on the stand-in engine: loads the plug-ins as BepInEx would,
// lays a flat ground, spawns bodies, feeds the player's input and runs fixed frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.UI;
using UnityEngine;

namespace LuxHost
{
    /// <summary>
    /// Holds one running scene: the player's body, every spawned body in spawn order, the AI brain
    /// of each AI body and a lazily built character-select lobby, all of which NewScene empties.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Resolves to BepInEx/plugins under the directory the host executable runs from, not under
        /// the working directory.
        /// </summary>
        public static readonly string PluginsFolder = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");

        public CharacterBody player;
        /// <summary>
        /// A body's position in this list is the number that status output and the damage command
        /// use. Destroyed bodies are never removed, so later indices do not shift.
        /// </summary>
        public readonly List<CharacterBody> bodies = new List<CharacterBody>();
        /// <summary>
        /// Only bodies made by SpawnAI get an entry; Status uses it to show the AI's chosen skill
        /// driver.
        /// </summary>
        private readonly Dictionary<CharacterBody, BaseAI> brains = new Dictionary<CharacterBody, BaseAI>();
        private CharacterSelectController lobby;
        /// <summary>
        /// Counts how many entries of AkSoundEngine.postedEvents Sounds has already returned, so
        /// each call can skip past them.
        /// </summary>
        private int soundsRead;

        /// <summary>Loads the plug-ins once per process (the game's catalogs are static).</summary>
        public static Game Start(string configFolder)
        {
            // A second Game in the same process skips loading and reuses the plug-ins already
            // loaded, so a different configFolder has no effect then.
            if (Chainloader.PluginInfos.Count == 0)
            {
                Chainloader.LoadPlugins(PluginsFolder, configFolder);
            }
            return new Game();
        }

        /// <summary>A fresh scene: flat ground at y = 0 and nothing else.</summary>
        public void NewScene()
        {
            Engine.ResetScene();
            // The scene reset has just destroyed these bodies, so the lists are emptied to drop
            // the stale references.
            bodies.Clear();
            brains.Clear();
            lobby = null;
            player = null;
            // The event list and its read counter are reset together; otherwise the counter could
            // point past the end of the new list.
            AkSoundEngine.postedEvents.Clear();
            soundsRead = 0;
            // The box is 1 unit tall and centred at y = -0.5, so its top face is at -0.5 + 0.5 =
            // 0, where bodies stand.
            Wall(new Vector3(0f, -0.5f, 0f), new Vector3(1000f, 1f, 1000f));
        }

        public void Wall(Vector3 center, Vector3 size)
        {
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            // The size is the full extent along each axis, and the box is centred on the object's
            // position.
            wall.AddComponent<BoxCollider>().size = size;
            wall.transform.position = center;
        }

        private CharacterBody Add(GameObject bodyPrefab, Vector3 feet, TeamIndex team)
        {
            var body = UnityEngine.Object.Instantiate(bodyPrefab, feet, Quaternion.identity).GetComponent<CharacterBody>();
            // The team is set after instantiation, so it overrides whatever team the prefab
            // carries.
            body.teamComponent.teamIndex = team;
            bodies.Add(body);
            return body;
        }

        public static GameObject BodyPrefab(string name) => BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(name));

        public CharacterBody SpawnPlayer(Vector3 feet)
        {
            player = Add(BodyPrefab("LuxBody"), feet, TeamIndex.Player);
            // The player's body is registered as the first local user's body, so code that asks
            // the local user for its body finds this one.
            LocalUserManager.GetFirstLocalUser().cachedBody = player;
            return player;
        }

        /// <summary>An enemy (a monster-team LemurianBody) or an ally (a player-team CommandoBody).</summary>
        public CharacterBody Spawn(bool enemy, Vector3 feet) =>
            Add(BodyPrefab(enemy ? "LemurianBody" : "CommandoBody"), feet, enemy ? TeamIndex.Monster : TeamIndex.Player);

        /// <summary>An AI-driven Lux: LuxMonsterMaster's body.</summary>
        public CharacterBody SpawnAI(TeamIndex team, Vector3 feet)
        {
            var master = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("LuxMonsterMaster")).GetComponent<CharacterMaster>();
            // The team is set on the master before its body spawns, and set again on the spawned
            // body's team component.
            master.teamIndex = team;
            var body = master.SpawnBody(feet, Quaternion.identity);
            body.teamComponent.teamIndex = team;
            bodies.Add(body);
            brains[body] = master.GetComponent<BaseAI>();
            return body;
        }

        /// <summary>
        /// The aim direction is the offset from the aim origin to the target, assigned
        /// unnormalized. For an origin of (0, 1.5, 0) and a point of (0, 1.5, 10), it becomes (0,
        /// 0, 10).
        /// </summary>
        public void Aim(Vector3 point) => player.inputBank.aimDirection = point - player.inputBank.aimOrigin;

        /// <summary>Runs frames holding one of the player's buttons (or none).</summary>
        public void Run(int frames, string hold = null)
        {
            // Every frame pushes a state to all five buttons: the named one down and the rest up.
            // A null or unknown name therefore releases all of them.
            for (int i = 0; i < frames; i++)
            {
                // This is a Unity null check, so it is false once the player's body is destroyed,
                // and frames still run without any input.
                if (player)
                {
                    var bank = player.inputBank;
                    bank.skill1.PushState(hold == "primary");
                    bank.skill2.PushState(hold == "secondary");
                    bank.skill3.PushState(hold == "utility");
                    bank.skill4.PushState(hold == "special");
                    bank.jump.PushState(hold == "jump");
                }
                Engine.RunFrame();
            }
        }

        public void Move(Vector3 direction, int frames)
        {
            player.inputBank.moveVector = direction;
            Run(frames);
            // Zeroing the move vector afterwards stops the body from walking on through later Run
            // or Key calls.
            player.inputBank.moveVector = Vector3.zero;
        }

        /// <summary>Presses a key for one frame.</summary>
        public void Key(KeyCode key)
        {
            Input.Press(key);
            // The key is held for one frame and then released for one more frame, so the release
            // is also seen; a Key call always takes two frames.
            Run(1);
            Input.Release(key);
            Run(1);
        }

        /// <summary>
        /// With a zero proc coefficient, the hit triggers no on-hit item effects. No attacker is
        /// set.
        /// </summary>
        public void Damage(CharacterBody body, float amount) =>
            body.healthComponent.TakeDamage(new DamageInfo { damage = amount, position = body.corePosition, procCoefficient = 0f });

        /// <summary>Opens character select on a survivor (its display) or just builds the loadout
        /// panel for any body.</summary>
        public LoadoutPanelController Lobby(string bodyName)
        {
            // The lobby is built on first use and reused after that; the Unity truthiness check
            // also rebuilds it if it has been destroyed.
            if (!lobby) lobby = new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
            // Bodies that no survivor uses, such as LemurianBody, find no match here. They go to
            // the else branch, which fills the loadout panel from the body index alone.
            var survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name == bodyName);
            if (survivor) lobby.SelectSurvivor(survivor);
            else lobby.loadoutPanel.SetDisplayData(new LoadoutPanelController.DisplayData { userProfile = lobby.userProfile, bodyIndex = BodyCatalog.FindBodyIndex(bodyName) });
            Run(3);
            return lobby.loadoutPanel;
        }

        /// <summary>
        /// The value is rounded to two decimals, and adding 0.0 turns a negative zero into 0, so
        /// -0.004 prints "0" rather than "-0". Trailing zeros are dropped (2.50 prints "2.5"), and
        /// the decimal point is always '.'.
        /// </summary>
        private static string F(float v) => (Math.Round(v, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture);
        private static string F(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        /// <summary>
        /// Reads only the registered prefabs, catalogs and language tokens, never the scene. First
        /// throws if no survivor uses a LuxBody prefab.
        /// </summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            var survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab && s.bodyPrefab.name == "LuxBody");
            var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            text.AppendLine("Survivor: " + Language.GetString(survivor.displayNameToken) + ", " + Language.GetString(body.subtitleNameToken));
            text.AppendLine("  health " + F(body.baseMaxHealth) + ", regen " + F(body.baseRegen) + ", armor " + F(body.baseArmor) + ", damage " + F(body.baseDamage) + ", speed " + F(body.baseMoveSpeed));
            text.AppendLine("  passive: " + Language.GetString(skills.passiveSkill.skillNameToken));
            foreach (var slot in new[] { skills.primary, skills.secondary, skills.utility, skills.special })
            {
                // Each slot's family lists its default skill first, so only that variant is
                // described.
                var def = slot.skillFamily.variants[0].skillDef;
                text.AppendLine("  " + def.skillName + ": " + Language.GetString(def.skillNameToken) + " - " + Language.GetString(def.skillDescriptionToken));
            }
            var skins = survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            text.AppendLine("  skins: " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken))));
            var master = MasterCatalog.FindMasterPrefab("LuxMonsterMaster");
            text.Append("  AI drivers: " + string.Join(", ", master.GetComponents<AISkillDriver>().Select(d => d.customName)));
            return text.ToString();
        }

        public string Status()
        {
            var text = new StringBuilder();
            for (int i = 0; i < bodies.Count; i++)
            {
                var b = bodies[i];
                // A destroyed body still takes up its index and is reported as gone, keeping the
                // numbers in step with the spawn command's output.
                if (!b)
                {
                    text.AppendLine(i + " (gone)");
                    continue;
                }
                var buffs = b.activeBuffsList.Select(x => BuffCatalog.GetBuffDef(x).name);
                // Each state machine appears as its custom name and the type name of its current
                // state, or "-" when it has none; for example "Body:GenericCharacterMain".
                var states = b.GetComponents<EntityStateMachine>().Select(m => m.customName + ":" + (m.state != null ? m.state.GetType().Name : "-"));
                brains.TryGetValue(b, out var ai);
                text.AppendLine(i + " " + b.name.Replace("(Clone)", "") + " team " + b.teamComponent.teamIndex + " at " + F(b.footPosition)
                    + " health " + F(b.healthComponent.health) + "/" + F(b.healthComponent.fullHealth) + " barrier " + F(b.healthComponent.barrier)
                    + " speed " + F(b.moveSpeed) + " buffs [" + string.Join(", ", buffs) + "] states [" + string.Join(", ", states) + "]"
                    + (ai ? " driver " + (ai.selectedSkilldriverName ?? "-") : ""));
            }
            // Trimming drops the newline after the last body line.
            return text.ToString().TrimEnd();
        }

        /// <summary>The sound events posted since the last call.</summary>
        public List<string> Sounds()
        {
            // Skipping the entries already read returns only events posted since the last call.
            // Each event is tagged with the emitting object's name without its "(Clone)" suffix,
            // or left untagged when it has no object.
            var posted = AkSoundEngine.postedEvents.Skip(soundsRead).Select(e => e.name + (e.gameObject ? " @" + e.gameObject.name.Replace("(Clone)", "") : "")).ToList();
            soundsRead = AkSoundEngine.postedEvents.Count;
            return posted;
        }
    }
}
