// Stands in for UnityEngine.ParticleSystem: no particle is simulated or drawn. The system holds its settings and
// knows from Time.time whether it plays (it plays from creation when playOnAwake, and ends "duration" seconds after
// Play unless it loops) and how many particles are alive (emitted at emissionRate while playing, or by Emit, each
// living startLifetime seconds, at most maxParticles). EmissionModule writes through to its system, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public int maxParticles = 1000;
        public float emissionRate = 10f;
        [SerializeField] private bool emissionEnabled = true;

        [NonSerialized] private List<float> _emitted = new List<float>();
        [NonSerialized] private float _created = Time.time;
        [NonSerialized] private bool _touched;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _start;
        [NonSerialized] private float _stop;

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get { return _system.emissionEnabled; }
                set { _system.emissionEnabled = value; }
            }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        private float PlayStart
        {
            get { return _touched ? _start : _created; }
        }

        private float End
        {
            get
            {
                float end = _touched && !_playing ? _stop : float.PositiveInfinity;
                return loop ? end : Math.Min(end, PlayStart + duration);
            }
        }

        private bool Started
        {
            get { return _touched ? _start <= _stop || _playing : playOnAwake; }
        }

        public bool isPlaying
        {
            get
            {
                return Started && Time.time < End;
            }
        }

        public bool isStopped
        {
            get { return !isPlaying && particleCount == 0; }
        }

        public int particleCount
        {
            get
            {
                float now = Time.time;
                _emitted.RemoveAll(t => t <= now);
                float alive = 0f;
                if (Started && emissionEnabled)
                {
                    alive = emissionRate * Math.Max(0f, Math.Min(now, End) - Math.Max(PlayStart, now - startLifetime));
                }
                return Math.Min(maxParticles, _emitted.Count + (int)alive);
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                if (!system.isPlaying)
                {
                    system._touched = true;
                    system._playing = true;
                    system._start = Time.time;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                if (system.isPlaying)
                {
                    system._start = system.PlayStart;
                    system._touched = true;
                    system._playing = false;
                    system._stop = Time.time;
                }
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _emitted.Add(Time.time + startLifetime);
            }
        }

        private ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
    }
}
