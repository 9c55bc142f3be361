using System.Linq;
using LuxMod.Survivors.Lux;
using LuxMod.Survivors.Lux.SkillStates;
using LuxMod.Survivors.Lux.SkillStates.Emotes;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;
using static LuxMod.Tests.Play;

namespace LuxMod.Tests
{
    public class EmoteAndAITests
    {
        private static EntityStates.EntityState Body(CharacterBody body) =>
            body.GetComponents<EntityStateMachine>().Single(m => m.customName == "Body").state;

        [Fact]
        public void EmoteKeysPlayOnTheGroundUntilMovedAndVoiceFollowsTheSetting()
        {
            var g = WithLux();
            g.Key(KeyCode.Alpha1);
            Assert.IsType<Taunt>(Body(g.player));
            Assert.True(Posted("Play_Lux_vo_Taunt3DGeneral"));
            g.Run(3 * 60 + 5);
            Assert.IsType<LuxMain>(Body(g.player));

            g.Key(KeyCode.Alpha4);
            var dance = Body(g.player);
            Assert.IsType<Dance>(dance);
            g.Run(5 * 60);
            g.Key(KeyCode.Alpha4);
            Assert.Same(dance, Body(g.player));
            g.Key(KeyCode.Alpha2);
            Assert.IsType<Joke>(Body(g.player));
            g.Move(Vector3.forward, 2);
            Assert.IsType<LuxMain>(Body(g.player));
            g.Key(KeyCode.Alpha4);
            g.Run(1, "jump");
            g.Run(1);
            Assert.IsType<LuxMain>(Body(g.player));
            g.Run(60);
            g.Key(KeyCode.Alpha4);
            g.Run(1, "utility");
            g.Run(1);
            Assert.IsType<LuxMain>(Body(g.player));

            g = WithLux();
            LuxConfig.voiceLines.Value = false;
            try
            {
                g.Key(KeyCode.Alpha3);
                Assert.IsType<Laugh>(Body(g.player));
                Assert.False(Posted("Play_Lux_vo_Laugh3DGeneral"));
            }
            finally
            {
                LuxConfig.voiceLines.Value = true;
            }

            g = WithLux();
            g.Run(2, "jump");
            g.Key(KeyCode.Alpha1);
            Assert.IsType<LuxMain>(Body(g.player));

            g = WithLux();
            LocalUserManager.GetFirstLocalUser().isUIFocused = true;
            try
            {
                g.Key(KeyCode.Alpha1);
                Assert.IsType<LuxMain>(Body(g.player));
            }
            finally
            {
                LocalUserManager.GetFirstLocalUser().isUIFocused = false;
            }
        }

        [Theory]
        [InlineData(30f, true, "Use Secondary Lucent Singularity")]
        [InlineData(52f, false, "Use Special Final Spark")]
        [InlineData(80f, false, "Chase")]
        public void AIPicksTheFirstDriverWhoseConditionsHold(float distance, bool wall, string driver)
        {
            var g = Scene();
            var target = g.Spawn(false, Vector3.zero);
            // The target does not die or move in the few frames the AI takes to choose.
            target.baseMaxHealth = 100000f;
            target.RecalculateStats();
            var ai = g.SpawnAI(TeamIndex.Monster, new Vector3(0f, 0f, distance));
            if (wall)
            {
                g.Wall(new Vector3(0f, 1f, distance / 2f), new Vector3(6f, 6f, 0.5f));
            }
            var brain = Object.FindObjectsOfType<BaseAI>().Single();
            string chosen = null;
            for (int i = 0; i < 60 && chosen == null; i++)
            {
                g.Run(1);
                if (brain.selectedSkilldriverName != null && Body(ai) is LuxMain)
                {
                    chosen = brain.selectedSkilldriverName;
                }
            }
            Assert.Equal(driver, chosen);
        }

        [Fact]
        public void AIUsesEachReadySkillBeforeFallingBackOnPrimary()
        {
            var g = Scene();
            var target = g.Spawn(false, Vector3.zero);
            target.baseMaxHealth = 100000f;
            target.RecalculateStats();
            var ai = g.SpawnAI(TeamIndex.Monster, new Vector3(0f, 0f, 30f));
            // At 50% health the barrier qualifies as well.
            g.Damage(ai, ai.healthComponent.fullHealth / 2f);
            var brain = Object.FindObjectsOfType<BaseAI>().Single();
            var chosen = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 300; i++)
            {
                g.Run(1);
                if (Body(ai) is LuxMain && brain.selectedSkilldriverName != null && !chosen.Contains(brain.selectedSkilldriverName))
                {
                    chosen.Add(brain.selectedSkilldriverName);
                }
            }
            Assert.Equal(new[] { "Use Secondary Lucent Singularity", "Use Utility Prismatic Barrier", "Use Special Final Spark", "Use Primary Light Binding" }, chosen);
        }
    }
}
