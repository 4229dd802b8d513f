// Stand-in for UnityEngine.ParticleSystem (Unity engine): plain emission, movement and lifetimes of particles, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        readonly List<Particle> _particles = new List<Particle>();
        [System.NonSerialized] bool _playing, _paused, _emitting, _awoken;
        [System.NonSerialized] float _toEmit;
        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public float startLifetime = 5f, startSpeed = 5f, startSize = 1f;
        public Color startColor = Color.white;
        public int maxParticles = 1000;
        public uint randomSeed;
        public bool enableEmission = true;
        MinMaxCurve _rate = 10f;
        public float time;

        public struct Particle
        {
            public Vector3 position, velocity;
            public float startLifetime, remainingLifetime;
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // Module structs write straight through to their system, as Unity's do.
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public bool playOnAwake { get { return _system.playOnAwake; } set { _system.playOnAwake = value; } }
            public float startSizeMultiplier { get { return _system.startSize; } set { _system.startSize = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }
            public bool enabled { get { return _system.enableEmission; } set { _system.enableEmission = value; } }
            public MinMaxCurve rate { get { return _system._rate; } set { _system._rate = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public float emissionRate { get { return _rate.constant; } set { _rate = value; } }
        public int particleCount { get { return _particles.Count; } }
        public bool isPlaying { get { Awaken(); return _playing && !_paused; } }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || system._particles.Count > 0) return true;
            }
            return false;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._awoken = true;
                if (!system._playing) system.time = system._toEmit = 0f;
                system._playing = system._emitting = true;
                system._paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._awoken = true;
                system._playing = system._emitting = system._paused = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system._particles.Clear();
        }

        // Runs the system on by t seconds (from its start when restart) and leaves it paused, as Unity does.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            // The fixedTimeStep argument is ignored and the whole span t runs as one Advance step,
            // unlike Unity, which splits the span into fixed time steps when that flag is true.
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._awoken = true;
                if (restart)
                {
                    system._particles.Clear();
                    system.time = system._toEmit = 0f;
                }
                system._playing = system._emitting = system._paused = true;
                system.Advance(t);
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && _particles.Count < maxParticles; i++)
            {
                // Each particle starts exactly at the transform's position and moves along its
                // forward axis, unlike Unity, whose shape module spreads start positions and
                // directions.
                _particles.Add(new Particle
                {
                    position = transform.position, velocity = transform.forward * startSpeed,
                    startLifetime = startLifetime, remainingLifetime = startLifetime
                });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Mathf.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) _particles.Add(particles[i]);
        }

        internal override void EngineUpdate()
        {
            Awaken();
            if (!_paused) Advance(Time.deltaTime);
        }

        // A playOnAwake system starts playing the first time it is looked at or updated (the engine's awake hook is for Behaviours).
        void Awaken()
        {
            if (_awoken) return;
            _awoken = true;
            if (playOnAwake) Play(false);
        }

        void Advance(float dt)
        {
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) _particles.RemoveAt(i);
                else _particles[i] = p;
            }
            if (!_playing) return;
            time += dt;
            if (_emitting && enableEmission)
            {
                // Only constantMax (through constant) sets the rate, so a MinMaxCurve with two
                // different constants emits at the upper one, unlike Unity, which picks a value
                // between the two.
                _toEmit += _rate.constant * dt;
                int count = (int)_toEmit;
                _toEmit -= count;
                Emit(count);
            }
            if (time >= duration)
            {
                if (loop) time %= duration;
                else
                {
                    time = duration;
                    _emitting = false;
                }
            }
            if (!_emitting && _particles.Count == 0) _playing = false;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
