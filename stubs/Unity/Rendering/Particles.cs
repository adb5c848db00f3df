// Stand-in for Unity's particle systems (UnityEngine): start size, capacity and simulation space,
// and live particles whose remaining lifetime runs down as the frames pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        private static bool _hooked;
        private static readonly List<ParticleSystem> Systems = new List<ParticleSystem>();
        private Particle[] _particles = new Particle[0];
        private float _startSizeMultiplier = 1f;
        private int _maxParticles = 1000;
        private ParticleSystemSimulationSpace _simulationSpace;

        public MainModule main => new MainModule(this);
        public int particleCount => _particles.Length;

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public float startSizeMultiplier { get => _system._startSizeMultiplier; set => _system._startSizeMultiplier = value; }
            public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _system._simulationSpace; set => _system._simulationSpace = value; }
        }

        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime;
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            if (!_hooked)
            {
                _hooked = true;
                PlayerLoop.EngineUpdate += Advance;
            }
            _particles = new Particle[Math.Min(size, _maxParticles)];
            Array.Copy(particles, _particles, _particles.Length);
            if (!Systems.Contains(this)) Systems.Add(this);
        }

        private static void Advance(float dt)
        {
            foreach (ParticleSystem system in Systems.ToArray())
            {
                if (system.m_destroyed) { Systems.Remove(system); continue; }
                var alive = new List<Particle>();
                foreach (Particle p in system._particles)
                {
                    Particle next = p;
                    // Only the lifetime runs down. Positions never move and nothing is emitted,
                    // whereas Unity moves particles by their velocity and emits new ones while the
                    // system plays.
                    next.remainingLifetime -= dt;
                    if (next.remainingLifetime > 0f) alive.Add(next);
                }
                system._particles = alive.ToArray();
            }
        }
    }
}
