// Stand-in for UnityEngine.ParticleSystem, its main module and ParticleSystemRenderer, and for
// Animator and AnimationClip: plain C#, no Unity here. Particles are plain data: a system records
// whether it plays; an animator records the states it was told to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public struct MinMaxCurve
    {
        public float constantMin;
        public float constantMax;

        public float constant
        {
            get => constantMax;
            set => constantMin = constantMax = value;
        }

        public MinMaxCurve(float constant)
        {
            constantMin = constantMax = constant;
        }

        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public Color color;

        public MinMaxGradient(Color color)
        {
            this.color = color;
        }

        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        internal class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public float simulationSpeed = 1f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public bool startSize3D;
            public MinMaxCurve startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f;
            public bool startRotation3D;
            public MinMaxCurve startRotation, startRotationX, startRotationY, startRotationZ;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public bool playOnAwake = true;
            public int maxParticles = 1000;
        }

        internal MainData data = new MainData();
        internal bool emissionEnabled = true;
        [NonSerialized] private bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public bool isEmitting => playing && emissionEnabled;

        private void OnEnable()
        {
            if (data.playOnAwake) playing = true;
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            playing = true;
            if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.playing = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = false;
            if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.playing = false;
        }

        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            private MainData d => system.data;

            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public bool startSize3D { get => d.startSize3D; set => d.startSize3D = value; }
            public MinMaxCurve startSizeX { get => d.startSizeX; set => d.startSizeX = value; }
            public MinMaxCurve startSizeY { get => d.startSizeY; set => d.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.startSizeZ; set => d.startSizeZ = value; }
            public bool startRotation3D { get => d.startRotation3D; set => d.startRotation3D = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxCurve startRotationX { get => d.startRotationX; set => d.startRotationX = value; }
            public MinMaxCurve startRotationY { get => d.startRotationY; set => d.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => d.startRotationZ; set => d.startRotationZ = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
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
        public float speed { get; set; } = 1f;

        [NonSerialized] private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> current = new Dictionary<int, int>();
        [NonSerialized] private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();

        public int layerCount => layers.Count;
        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public string GetLayerName(int layerIndex) => layers[layerIndex];
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;

        public bool HasState(int layerIndex, int stateID) =>
            layerIndex >= 0 && layerIndex < states.Count && states[layerIndex].Exists(s => StringToHash(s) == stateID);

        /// <summary>The state last played on a layer, by name (null if none).</summary>
        public string CurrentState(int layerIndex)
        {
            if (!current.TryGetValue(layerIndex, out int hash) || layerIndex >= states.Count) return null;
            return states[layerIndex].Find(s => StringToHash(s) == hash);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            if (layer < 0)
            {
                layer = states.FindIndex(l => l.Exists(s => StringToHash(s) == stateNameHash));
                if (layer < 0) return;
            }
            current[layer] = stateNameHash;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1) => Play(stateHashName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer);

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(int id, float value) => parameters[id.ToString()] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void Update(float deltaTime) { }
    }
}
