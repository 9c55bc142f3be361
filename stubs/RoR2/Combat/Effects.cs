// Stand-in for RoR2's effects and helpers: EffectManager (spawns an effect prefab with its
// EffectData), EffectData, EffectComponent, VFXAttributes, DestroyOnTimer,
// DetachParticleOnDestroyAndEndEmission, Util (sounds, rotations, rolls) and LayerIndex (the physics
// layers: bodies, world, hurtboxes, projectiles): plain C#, no game here.
using UnityEngine;

namespace RoR2
{
    public static partial class EffectManager
    {
        /// <summary>Instantiates the effect at data.origin and data.rotation and hands it a copy of
        /// the data (transmit does nothing: the host is the only machine).</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            var effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation).GetComponent<EffectComponent>();
            if (effect) effect.Apply(effectData.Clone());
        }
    }

    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public uint genericUInt;

        /// <summary>The object the effect refers to (follows, or is parented to).</summary>
        public GameObject rootObject { get; set; }

        public void SetNetworkedObjectReference(GameObject networkedObject) => rootObject = networkedObject;

        internal EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public partial class EffectComponent : MonoBehaviour
    {
        public bool positionAtReferencedTransform;
        public bool parentToReferencedTransform;
        public bool applyScale;
        public string soundName;

        [System.NonSerialized] public EffectData effectData;

        /// <summary>Takes the data: parents to / moves onto the referenced object, scales, plays the sound.</summary>
        internal void Apply(EffectData data)
        {
            effectData = data;
            Transform referenced = data.rootObject ? data.rootObject.transform : null;
            if (referenced && parentToReferencedTransform) transform.SetParent(referenced, true);
            if (referenced && positionAtReferencedTransform) transform.SetPositionAndRotation(referenced.position, referenced.rotation);
            if (applyScale) transform.localScale = Vector3.one * data.scale;
            Util.PlaySound(soundName, gameObject);
        }
    }

    public partial class VFXAttributes : MonoBehaviour
    {
        public bool DoNotPool;
    }

    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;

        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    /// <summary>When its object goes, the particle system stops emitting and is left in the world
    /// until its particles have lived out.</summary>
    public partial class DetachParticleOnDestroyAndEndEmission : MonoBehaviour
    {
        public ParticleSystem particleSystem;

        private void OnDisable()
        {
            if (!particleSystem) return;
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            particleSystem.transform.SetParent(null, true);
            Destroy(particleSystem.gameObject, particleSystem.main.startLifetime.constantMax);
        }
    }

    public static partial class Util
    {
        /// <summary>Posts the sound event on the object; its playing id, 0 when nothing played.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => string.IsNullOrEmpty(soundString) ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);

        /// <summary>LookRotation, or identity for a zero vector.</summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        /// <summary>True with a chance of percentChance percent.</summary>
        public static bool CheckRoll(float percentChance) => percentChance > 0f && Random.value * 100f < percentChance;
    }

    public partial struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => intVal >= 0 ? 1 << intVal : 0;

        public static readonly LayerIndex body = new LayerIndex { intVal = 8 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };
    }
}
