// Stand-in for UnityEngine.ParticleSystem, its main module and ParticleSystemRenderer, and for
// Animator and AnimationClip: plain C#, no Unity here. Particles are plain data: nothing is drawn or
// simulated; an animator knows its layers and states.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        internal class MainData
        {
            public float duration = 5f;
            public float simulationSpeed = 1f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSize = 1f;
            public bool startSize3D;
            public MinMaxCurve startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f;
            public bool startRotation3D;
            public MinMaxCurve startRotationX, startRotationY, startRotationZ;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        internal MainData data = new MainData();

        public MainModule main => new MainModule(this);

        /// <summary>Stops emitting; nothing is emitted here, so there is nothing to stop.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            private MainData d => system.data;

            public float duration { get => d.duration; set => d.duration = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public bool startSize3D { get => d.startSize3D; set => d.startSize3D = value; }
            public MinMaxCurve startSizeX { get => d.startSizeX; set => d.startSizeX = value; }
            public MinMaxCurve startSizeY { get => d.startSizeY; set => d.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.startSizeZ; set => d.startSizeZ = value; }
            public bool startRotation3D { get => d.startRotation3D; set => d.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => d.startRotationX; set => d.startRotationX = value; }
            public MinMaxCurve startRotationY { get => d.startRotationY; set => d.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => d.startRotationZ; set => d.startRotationZ = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public Mesh mesh { get; set; }
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Unity's AnimationClip.length is read-only; here it is set directly.
        /// </summary>
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        /// <summary>Layer names in order; each layer holds the names of its states.</summary>
        public List<string> layers = new List<string>();
        public List<List<string>> states = new List<List<string>>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        [NonSerialized] private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> current = new Dictionary<int, int>();
        [NonSerialized] private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// The hash comes from string.GetHashCode, so it need not match Unity's value for the same
        /// name and, on .NET versions that randomise string hashes, can differ between processes;
        /// compare hashes only within one run.
        /// </summary>
        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();

        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;

        public bool HasState(int layerIndex, int stateID) =>
            layerIndex >= 0 && layerIndex < states.Count && states[layerIndex].Exists(s => StringToHash(s) == stateID);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>
        /// normalizedTime is ignored and an explicit layer is stored without checking the state
        /// exists there; a name found on no layer is dropped silently, where Unity logs a warning.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            if (layer < 0)
            {
                layer = states.FindIndex(l => l.Exists(s => StringToHash(s) == stateNameHash));
                if (layer < 0) return;
            }
            current[layer] = stateNameHash;
        }

        /// <summary>
        /// The switch is immediate and fixedTransitionDuration is ignored, where Unity blends over
        /// that many seconds.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1) => Play(stateHashName, layer);

        public void SetFloat(string name, float value) => parameters[name] = value;
    }
}
