// Stand-in for RoR2's EntityStates.GenericCharacterMain, GenericCharacterDeath and
// SpawnTeleporterState: plain C#, no game here. The main state drives the body from its input bank
// (move, jump, skills); the death state plays the death sound and animation and removes the body
// later; the spawn state waits a moment, then goes to the main state.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public partial class GenericCharacterMain : BaseState
    {
        /// <summary>Each fixed step: motor move direction from the move input, a jump on the jump
        /// press, and each skill slot whose button is down tries to execute (a mustKeyPress skill
        /// once per press).</summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            if (!isAuthority || !bank) return;
            var motor = characterMotor;
            var body = characterBody;
            if (motor)
            {
                motor.moveDirection = bank.moveVector;
                if (bank.jump.justPressed && body && motor.jumpCount < body.maxJumpCount)
                {
                    var velocity = motor.velocity;
                    velocity.y = body.jumpPower;
                    motor.velocity = velocity;
                    motor.jumpCount++;
                }
            }
            var skills = skillLocator;
            if (!skills) return;
            HandleSkill(skills.primary, ref bank.skill1);
            HandleSkill(skills.secondary, ref bank.skill2);
            HandleSkill(skills.utility, ref bank.skill3);
            HandleSkill(skills.special, ref bank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || !skill.skillDef) return;
            if (skill.skillDef.mustKeyPress && button.hasPressBeenClaimed) return;
            if (skill.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }
    }

    public partial class GenericCharacterDeath : BaseState
    {
        /// <summary>Seconds the corpse stays before the body object is removed.</summary>
        public static float bodyPreservationDuration = 4f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayDeathSound();
            PlayDeathAnimation();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= bodyPreservationDuration) Object.Destroy(gameObject);
        }

        /// <summary>The body's own death sound; a plain body has none.</summary>
        public virtual void PlayDeathSound() { }

        /// <summary>Crossfades to "Death" on the model's "Body" layer when it has that state.</summary>
        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            var animator = GetModelAnimator();
            if (!animator) return;
            int layer = animator.GetLayerIndex("Body");
            if (animator.HasState(layer, Animator.StringToHash("Death"))) animator.CrossFadeInFixedTime("Death", crossfadeDuration, layer);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public partial class SpawnTeleporterState : BaseState
    {
        /// <summary>Seconds before the body takes control.</summary>
        public static float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
