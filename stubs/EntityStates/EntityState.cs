// Stand-in for RoR2's EntityStates.EntityState, BaseState, BaseSkillState, Idle, InterruptPriority,
// SerializableEntityStateType and RoR2.AimAnimator: plain C#, no game here. A state runs inside an
// EntityStateMachine, ages by the frame time and reaches the body's components through its machine.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>Who may cut a state short: a request wins when its priority is at least the state's minimum.</summary>
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    /// <summary>A state type kept by name, as serialized data (survives Instantiate).</summary>
    [Serializable]
    public struct SerializableEntityStateType
    {
        private static readonly Dictionary<string, Type> resolved = new Dictionary<string, Type>();

        [SerializeField] private string _typeName;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = null;
            this.stateType = stateType;
        }

        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                if (resolved.TryGetValue(_typeName, out var type)) return type;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(_typeName);
                    if (type != null) break;
                }
                type = type != null && typeof(EntityState).IsAssignableFrom(type) ? type : null;
                if (type != null) resolved[_typeName] = type;
                return type;
            }
            set
            {
                _typeName = value != null && typeof(EntityState).IsAssignableFrom(value) ? value.FullName : null;
                if (_typeName != null) resolved[_typeName] = value;
            }
        }
    }

    public partial class EntityState
    {
        public EntityStateMachine outer;

        /// <summary>Seconds since OnEnter, counted in Update.</summary>
        public float age { get; protected set; }

        /// <summary>Seconds since OnEnter, counted in FixedUpdate.</summary>
        public float fixedAge { get; protected set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;

        /// <summary>The host is the server and runs every body itself.</summary>
        protected bool isAuthority => true;

        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => outer.GetComponent<CameraTargetParams>();

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual void Update() => age += Time.deltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        /// <summary>The aim ray from the input bank, or the body's forward without one.</summary>
        protected Ray GetAimRay()
        {
            var bank = inputBank;
            return bank ? new Ray(bank.aimOrigin, bank.aimDirection) : new Ray(transform.position, transform.forward);
        }

        protected Transform GetModelTransform()
        {
            var locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        protected Animator GetModelAnimator()
        {
            var model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected AimAnimator GetAimAnimator()
        {
            var model = GetModelTransform();
            return model ? model.GetComponent<AimAnimator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            var model = GetModelTransform();
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            var animator = GetModelAnimator();
            if (animator) PlayAnimationOnAnimator(animator, layerName, animationStateName);
        }

        /// <summary>Plays the state and sets the playback-rate parameter so one pass lasts duration
        /// (the state's clip length by name, 1 s when the animator has no such clip).</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            var animator = GetModelAnimator();
            if (!animator) return;
            float length = 1f;
            if (animator.runtimeAnimatorController)
            {
                foreach (var clip in animator.runtimeAnimatorController.animationClips)
                {
                    if (clip && clip.name == animationStateName) length = clip.length;
                }
            }
            animator.SetFloat(playbackRateParam, duration > 0f ? length / duration : 1f);
            PlayAnimationOnAnimator(animator, layerName, animationStateName);
        }

        private static void PlayAnimationOnAnimator(Animator animator, string layerName, string animationStateName)
        {
            int layer = animator.GetLayerIndex(layerName);
            if (animator.HasState(layer, Animator.StringToHash(animationStateName))) animator.Play(animationStateName, layer);
        }

        /// <summary>Camera kick; the stand-in has no camera to shake.</summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    /// <summary>A state that reads the body's stats when it starts.</summary>
    public partial class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            critStat = body.crit;
        }

        /// <summary>True with a chance of critStat percent.</summary>
        protected bool RollCrit() => critStat > 0f && UnityEngine.Random.value * 100f < critStat;
    }

    /// <summary>A state entered by a skill.</summary>
    public partial class BaseSkillState : BaseState
    {
    }

    /// <summary>Does nothing; the default state of a machine with none set.</summary>
    public partial class Idle : EntityState
    {
    }
}

namespace RoR2
{
    /// <summary>Turns the model toward the aim; here a switch the states turn off and on.</summary>
    public partial class AimAnimator : MonoBehaviour
    {
    }
}
