/*
 * Plays each of Lux's skills in a scene where she stands at the origin past her spawn, with
 * enemies and allies spawned along the z axis. Each test holds a skill input for a few frames,
 * steps the game frame by frame (60 per second, as the frames / 60f timing shows), then checks
 * health lost, buffs, speed and sounds. The damage figures are Lux's base damage of 12 times each
 * skill's coefficient.
 */
using System.Linq;
using LuxMod.Survivors.Lux;
using LuxMod.Survivors.Lux.Components;
using LuxMod.Survivors.Lux.SkillStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using static LuxMod.Tests.Play;

namespace LuxMod.Tests
{
    public class SkillTests
    {
        /// <summary>
        /// Returns the current state of the one state machine with the given custom name; Single
        /// throws if the body has none or several.
        /// </summary>
        private static EntityStates.EntityState State(CharacterBody body, string machine) =>
            body.GetComponents<EntityStateMachine>().Single(m => m.customName == machine).state;

        [Fact]
        public void LightBindingHitsAndRootsTheFirstTwoEnemies()
        {
            var g = WithLux();
            var first = g.Spawn(true, new Vector3(0f, 0f, 10f));
            var second = g.Spawn(true, new Vector3(0f, 0f, 15f));
            var third = g.Spawn(true, new Vector3(0f, 0f, 20f));
            g.Run(1);
            g.Aim(first.corePosition);
            g.Run(3, "primary");
            g.Run(30);
            // 33.6 is base damage 12 times Light Binding's 2.8. Only the first two enemies along
            // the line are hit, so the third at z = 20 loses nothing.
            Assert.Equal(33.6f, Lost(first), 3);
            Assert.Equal(33.6f, Lost(second), 3);
            Assert.Equal(0f, Lost(third));
            Assert.True(first.HasBuff(RoR2Content.Buffs.Entangle) && second.HasBuff(RoR2Content.Buffs.Entangle));
            // Entangle roots the target, so its speed is zero while the buff lasts.
            Assert.Equal(0f, first.moveSpeed);
            Assert.True(Posted("Play_Lux_sfx_LightBinding_OnCast"));
            // Sixty more frames is one second, the root's length, and the buff is gone by then.
            g.Run(60);
            Assert.False(first.HasBuff(RoR2Content.Buffs.Entangle));

            g = WithLux();
            var behindWall = g.Spawn(true, new Vector3(0f, 0f, 10f));
            // The wall sits at z = 5, between Lux and the enemy, and blocks the projectile, so no
            // damage lands.
            g.Wall(new Vector3(0f, 1f, 5f), new Vector3(4f, 4f, 0.5f));
            g.Run(1);
            g.Aim(behindWall.corePosition);
            g.Run(3, "primary");
            g.Run(60);
            Assert.Equal(0f, Lost(behindWall));
        }

        [Fact]
        public void LucentSingularityHoversSlowsAndDetonatesOnTheSecondPress()
        {
            var g = WithLux();
            var near = g.Spawn(true, new Vector3(2f, 0f, 20f));
            var far = g.Spawn(true, new Vector3(0f, 0f, 30f));
            var ally = g.Spawn(false, new Vector3(-2f, 0f, 20f));
            g.Aim(new Vector3(0f, 0f, 20f));
            g.Run(3, "secondary");
            g.Run(40);
            var orb = Object.FindObjectOfType<LuxLucentSingularityProjectile>();
            // The orb flies to the aim point and hovers there 1.8 units above the spawns' ground
            // level.
            Assert.Equal(20f, orb.transform.position.z, 1);
            Assert.Equal(1.8f, orb.transform.position.y, 1);
            // The near enemy is 2 units from the orb and gets Slow50, which halves its speed to
            // 3.5. The far enemy is 10 units away and is not slowed. The ally is just as close as
            // the near enemy but is also not slowed, so only enemies are affected.
            Assert.True(near.HasBuff(RoR2Content.Buffs.Slow50));
            Assert.Equal(3.5f, near.moveSpeed, 3);
            Assert.False(far.HasBuff(RoR2Content.Buffs.Slow50));
            Assert.False(ally.HasBuff(RoR2Content.Buffs.Slow50));
            var secondary = g.player.skillLocator.secondary;
            // The cast spends the single stock, so the second press detonates instead of casting
            // again.
            Assert.Equal(0, secondary.stock);
            g.Run(3, "secondary");
            g.Run(5);
            // 60 is base damage 12 times 500%. After detonation the orb is destroyed, which
            // Unity's bool conversion reports as false.
            Assert.Equal(60f, Lost(near), 3);
            Assert.Equal(0f, Lost(far));
            Assert.Equal(0f, Lost(ally));
            Assert.False(orb);
            Assert.Equal(0, secondary.stock);
            // Recharge counts from the first cast, not from the detonation: 3 + 40 + 3 + 5 = 51
            // frames is 0.85 seconds, inside the window.
            Assert.InRange(secondary.rechargeStopwatch, 0.7f, 0.9f);

            g = WithLux();
            var waiting = g.Spawn(true, new Vector3(2f, 0f, 20f));
            g.Aim(new Vector3(0f, 0f, 20f));
            g.Run(3, "secondary");
            int frames = 0;
            // If left alone, the orb detonates by itself. The loop steps one frame at a time until
            // the enemy takes damage. It stops at 600 frames (ten seconds), so if the orb never
            // goes off, the range check fails instead of the test hanging.
            while (Lost(waiting) == 0f && frames < 600)
            {
                g.Run(1);
                frames++;
            }
            Assert.InRange(frames / 60f, 4f, 5f);

            g = WithLux();
            g.Aim(new Vector3(0f, 0f, 100f));
            g.Run(3, "secondary");
            g.Run(120);
            // When aimed 100 units out, the orb stops at z = 60, its range limit measured from Lux
            // at the origin.
            Assert.Equal(60f, Object.FindObjectOfType<LuxLucentSingularityProjectile>().transform.position.z, 1);
        }

        [Fact]
        public void DetonateBeforeTheOrbRegistersIsKeptForOneSecond()
        {
            var g = WithLux();
            var tracker = g.player.GetComponent<LuxSingularityTracker>();
            // This detonate request comes before any orb exists. It is held, so the orb cast next
            // goes off as it registers and is gone 60 frames later.
            tracker.DetonateAll();
            var enemy = g.Spawn(true, new Vector3(0f, 0f, 20f));
            g.Aim(new Vector3(0f, 0f, 20f));
            g.Run(3, "secondary");
            g.Run(60);
            Assert.False(Object.FindObjectOfType<LuxLucentSingularityProjectile>());

            // This request waits 70 frames, more than a second, so it expires; stock is set to 1
            // so the new cast goes ahead regardless of recharge, and that orb survives.
            tracker.DetonateAll();
            g.Run(70);
            g.player.skillLocator.secondary.stock = 1;
            g.Run(3, "secondary");
            g.Run(40);
            Assert.True(Object.FindObjectOfType<LuxLucentSingularityProjectile>());
            Assert.True(tracker.HasActiveSingularity);
        }

        [Fact]
        public void PrismaticBarrierShieldsLuxSpeedsHerAndShieldsAlliesBothWays()
        {
            var g = WithLux();
            var ally = g.Spawn(false, new Vector3(0f, 0f, 10f));
            // Stronger than Lux: the barrier it gets is still hers.
            ally.baseMaxHealth = 300f;
            ally.RecalculateStats();
            var enemy = g.Spawn(true, new Vector3(1f, 0f, 15f));
            g.Aim(new Vector3(0f, 1.4f, 30f));
            g.Run(3, "utility");
            g.Run(22);
            // The barrier is 35% of Lux's 110 max health, 38.5; the ranges below allow for decay
            // since it was given.
            float expected = 0.35f * 110f;
            Assert.InRange(g.player.healthComponent.barrier, expected - 1f, expected);
            // 9.1 is Lux's base speed of 7 raised 30% by the barrier's speed buff; after 180 more
            // frames the buff is gone and speed is back at 7.
            Assert.Equal(9.1f, g.player.moveSpeed, 3);
            Assert.InRange(ally.healthComponent.barrier, expected - 2f, expected);
            g.Run(60);
            // The ally is shielded again as the barrier comes back, so it holds nearly twice the
            // amount less decay; the enemy in the path gets none.
            Assert.InRange(ally.healthComponent.barrier, 2 * expected - 15f, 2 * expected - 5f);
            Assert.Equal(0f, enemy.healthComponent.barrier);
            g.Run(180);
            Assert.Equal(7f, g.player.moveSpeed, 3);
        }

        [Fact]
        public void FinalSparkChargesThenHitsEveryEnemyOnTheLineThroughWalls()
        {
            var g = WithLux();
            var close = g.Spawn(true, new Vector3(0f, 0f, 10f));
            var behindWall = g.Spawn(true, new Vector3(0f, 0f, 50f));
            var distant = g.Spawn(true, new Vector3(0f, 0f, 100f));
            var offLine = g.Spawn(true, new Vector3(8f, 0f, 30f));
            g.Wall(new Vector3(0f, 1f, 40f), new Vector3(4f, 4f, 0.5f));
            // Aim is level with the aim origin, so the beam runs straight along z through the
            // three enemies on the axis.
            g.Aim(new Vector3(0f, g.player.inputBank.aimOrigin.y, 100f));
            g.Run(3, "special");
            Assert.IsType<FinalSpark>(State(g.player, "Weapon"));
            // While charging, Lux walks at 20% speed, and 30 frames in nothing has been hit yet.
            Assert.Equal(0.2f, g.player.characterMotor.walkSpeedPenaltyCoefficient, 3);
            g.Run(30);
            Assert.Equal(0f, Lost(close));
            g.Run(60);
            foreach (var enemy in new[] { close, behindWall, distant })
            {
                // 144 is base damage 12 times 1200%. The enemy behind the wall at z = 40 and the
                // one 100 units out take the same damage, while the one 8 units off the line takes
                // none.
                Assert.Equal(144f, Lost(enemy), 3);
            }
            Assert.Equal(0f, Lost(offLine));
        }

        [Fact]
        public void IlluminationBurstsOnlyOnAnotherSkillsHit()
        {
            var g = WithLux();
            var ally = g.Spawn(false, new Vector3(0f, 0f, 5f));
            var enemy = g.Spawn(true, new Vector3(0f, 0f, 10f));
            g.Run(1);
            g.Aim(enemy.corePosition);
            g.Run(3, "primary");
            g.Run(60);
            g.Run(3, "primary");
            g.Run(60);
            // Two Light Bindings deal 2 × 33.6 with no burst, because a primary hit does not set
            // off the mark left by another primary.
            Assert.Equal(2 * 33.6f, Lost(enemy), 3);
            g.Run(3, "special");
            g.Run(90);
            // Final Spark adds 144, and the primary's mark bursts for 18, which is base damage 12
            // times 150%.
            Assert.Equal(2 * 33.6f + 144f + 18f, Lost(enemy), 3);
            Assert.Equal(0f, Lost(ally));
            Assert.False(ally.GetComponent<LuxIlluminationMarks>());
            // A skill hit that reaches an ally anyway (friendly fire) is taken, but marks nothing.
            ally.healthComponent.TakeDamage(new DamageInfo { attacker = g.player.gameObject, damage = 1f, damageType = DamageTypeCombo.GenericPrimary });
            Assert.Equal(1f, Lost(ally), 3);
            Assert.False(ally.GetComponent<LuxIlluminationMarks>());

            var marks = enemy.GetComponent<LuxIlluminationMarks>();
            // The mark now on the enemy is the one Final Spark's hit left.
            Assert.True(marks.TryGet(g.player.gameObject, out var source));
            Assert.Equal(DamageSource.Special, source);
            // Six seconds (360 frames) later, the mark has expired.
            g.Run(6 * 60);
            Assert.False(marks.TryGet(g.player.gameObject, out _));
        }

        [Fact]
        public void DeathPlaysItsSoundsAndStopsTheMotor()
        {
            var g = WithLux();
            // 1000 damage is far past Lux's 110 health; two frames later the Body machine is in
            // her death state, with its sounds posted and the motor off.
            g.Damage(g.player, 1000f);
            g.Run(2);
            Assert.IsType<LuxDeathState>(State(g.player, "Body"));
            Assert.True(Posted("Play_Lux_sfx_Death3D_cast"));
            Assert.True(Posted("Play_Lux_vo_Death3D"));
            Assert.False(g.player.characterMotor.enabled);
        }
    }
}
