// Stand-in for UnityEngine.ParticleSystem: settings are kept and play state follows the stand-in clock; no particle is
// emitted or drawn, so GetParticles finds none.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public Vector3 shapeScale = Vector3.one;
        }
        internal Settings s = new Settings();
        float startedAt = -1;

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get => p.s.duration; set => p.s.duration = value; }
            public bool loop { get => p.s.loop; set => p.s.loop = value; }
            public int maxParticles { get => p.s.maxParticles; set => p.s.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.s.simulationSpace; set => p.s.simulationSpace = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public Vector3 scale { get => p.s.shapeScale; set => p.s.shapeScale = value; }
        }
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public uint randomSeed { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public Vector3 GetCurrentSize3D(ParticleSystem system) => startSize3D;
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
        }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public bool isPlaying => startedAt >= 0 && (s.loop || Time.time - startedAt < s.duration);
        public float time => startedAt < 0 ? 0 : Time.time - startedAt;
        public void Play() { if (!isPlaying) startedAt = Time.time; }
        public void Stop() => startedAt = -1;
        public void Clear() { }
        /// <summary>
        /// Unlike Unity, which pauses the system after simulating, this leaves it playing, with
        /// time reading t.
        /// </summary>
        public void Simulate(float t) => startedAt = Time.time - t;
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
    }
}
