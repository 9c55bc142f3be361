// Stand-in for RoR2's body parts: HurtBox and HurtBoxGroup (hit colliders on the model),
// CharacterMotor (walks, falls and lands on world colliders), CharacterDirection (turns the model),
// InputBankTest (buttons, move and aim input), SetStateOnHurt, ModelLocator, CameraTargetParams with
// CharacterCameraParamsData, and CameraRigController: plain C#, no game here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        /// <summary>The box aimed at (the body's main one).</summary>
        public bool isBullseye;

        public Collider collider => GetComponent<Collider>();

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    /// <summary>Puts a body's machines into hurt or stun states in the game; nothing in the stand-in
    /// stuns, so it only lists the machines such a state would set idle.</summary>
    public partial class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
    }

    /// <summary>Moves the body by its move direction at the body's speed (times
    /// walkSpeedPenaltyCoefficient), with gravity; stops at world walls and stands on world ground.</summary>
    public partial class CharacterMotor : MonoBehaviour
    {
        public float walkSpeedPenaltyCoefficient = 1f;

        [NonSerialized] public Vector3 velocity;
        [NonSerialized] public Vector3 moveDirection;
        [NonSerialized] public int jumpCount;

        public bool isGrounded { get; private set; }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var body = GetComponent<CharacterBody>();
            float speed = body ? body.moveSpeed : 0f;
            Vector3 walk = Vector3.ProjectOnPlane(moveDirection, Vector3.up);
            if (walk.sqrMagnitude > 1f) walk.Normalize();
            walk *= speed * walkSpeedPenaltyCoefficient;
            float vy = isGrounded && velocity.y <= 0f ? 0f : velocity.y + Physics.gravity.y * dt;
            velocity = new Vector3(walk.x, vy, walk.z);

            int world = LayerIndex.world.mask;
            Vector3 position = transform.position;
            float halfHeight = body ? Mathf.Max(0.1f, position.y - body.footPosition.y) : 1f;
            float radius = body ? body.radius : 0.5f;
            Vector3 step = new Vector3(velocity.x, 0f, velocity.z) * dt;
            if (step.sqrMagnitude > 1e-10f && Physics.SphereCast(position, radius * 0.9f, step.normalized, out RaycastHit wall, step.magnitude + 0.05f, world, QueryTriggerInteraction.Ignore))
            {
                step = step.normalized * Mathf.Max(0f, wall.distance - 0.05f);
            }
            position += step + Vector3.up * (velocity.y * dt);

            // Ground: cast down from the head to a little below the feet.
            Vector3 top = position + Vector3.up * halfHeight;
            if (velocity.y <= 0f && Physics.Raycast(top, Vector3.down, out RaycastHit ground, 2f * halfHeight + 0.05f, world, QueryTriggerInteraction.Ignore))
            {
                position.y = ground.point.y + halfHeight;
                velocity = new Vector3(velocity.x, 0f, velocity.z);
                isGrounded = true;
                jumpCount = 0;
            }
            else
            {
                isGrounded = false;
            }
            transform.position = position;
        }
    }

    /// <summary>Turns the model (targetTransform) about the vertical toward the aim while the body
    /// aims, else toward where it walks.</summary>
    public partial class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        private const float turnSpeed = 720f;

        private void FixedUpdate()
        {
            if (!targetTransform) return;
            var body = GetComponent<CharacterBody>();
            var bank = GetComponent<InputBankTest>();
            var motor = GetComponent<CharacterMotor>();
            Vector3 want = body && body.shouldAim && bank ? bank.aimDirection : motor ? motor.moveDirection : Vector3.zero;
            want = Vector3.ProjectOnPlane(want, Vector3.up);
            if (want.sqrMagnitude < 1e-6f) return;
            targetTransform.rotation = Quaternion.RotateTowards(targetTransform.rotation, Quaternion.LookRotation(want), turnSpeed * Time.fixedDeltaTime);
        }
    }

    /// <summary>The body's input: set by the host's player or an AI each step.</summary>
    public partial class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;

            public bool justPressed => down && !wasDown;

            /// <summary>The button's state this step; a release frees the press for the next one.</summary>
            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        [NonSerialized] public ButtonState skill1, skill2, skill3, skill4, jump;
        [NonSerialized] public Vector3 moveVector;
        [NonSerialized] private Vector3 aim;

        /// <summary>Unit aim direction; the body's forward until set.</summary>
        public Vector3 aimDirection
        {
            get => aim.sqrMagnitude > 0f ? aim : transform.forward;
            set => aim = value.normalized;
        }

        public Vector3 aimOrigin
        {
            get
            {
                var body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }
    }

    public partial class ModelLocator : MonoBehaviour
    {
        [SerializeField] private Transform _modelTransform;
        public Transform modelBaseTransform;

        public Transform modelTransform
        {
            get => _modelTransform;
            set => _modelTransform = value;
        }
    }

    [Serializable]
    public partial struct CharacterCameraParamsData
    {
        public float minPitch;
        public float maxPitch;
        public float wallCushion;
        public float pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    /// <summary>Camera overrides a state asks for; the highest priority one is current.</summary>
    public partial class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            internal int id;
        }

        [NonSerialized] private readonly List<KeyValuePair<int, CameraParamsOverrideRequest>> overrides = new List<KeyValuePair<int, CameraParamsOverrideRequest>>();
        [NonSerialized] private int lastId;

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            overrides.Add(new KeyValuePair<int, CameraParamsOverrideRequest>(++lastId, request));
            return new CameraParamsOverrideHandle { id = lastId };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.RemoveAll(o => o.Key == handle.id);
            return default;
        }
    }

    /// <summary>A camera rig; the stand-in host makes none unless it wants a camera.</summary>
    public partial class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instances = new List<CameraRigController>();

        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instances.AsReadOnly();

        public Camera sceneCam;
        [NonSerialized] public LocalUser localUserViewer;

        private void OnEnable() => instances.Add(this);

        private void OnDisable() => instances.Remove(this);
    }
}
