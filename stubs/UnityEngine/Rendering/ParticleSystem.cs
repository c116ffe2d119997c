// Stand-in for the Unity engine: ParticleSystem with its main and emission modules. It counts particles (each lives
// its start lifetime), emits at the emission rate while playing, stops emitting after its duration unless it loops,
// and stays playing until its last particle has died, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant) : this() { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMax = constant; }

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }
            /// <summary>The value at normalized time; lerpFactor picks between the min and max of the two-value modes.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    default: return m_ConstantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A view of the system's main settings: writes go straight to the system, as in Unity.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_ParticleSystem;
            internal MainModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public float duration { get { return m_ParticleSystem.m_Duration; } set { m_ParticleSystem.m_Duration = value; } }
            public bool loop { get { return m_ParticleSystem.m_Looping; } set { m_ParticleSystem.m_Looping = value; } }
            public MinMaxCurve startLifetime { get { return m_ParticleSystem.m_StartLifetime; } set { m_ParticleSystem.m_StartLifetime = value; } }
            public MinMaxCurve startSize { get { return m_ParticleSystem.m_StartSize; } set { m_ParticleSystem.m_StartSize = value; } }
            public MinMaxCurve startSizeZ { get { return m_ParticleSystem.m_StartSizeZ; } set { m_ParticleSystem.m_StartSizeZ = value; } }
            public ParticleSystemScalingMode scalingMode { get { return m_ParticleSystem.m_ScalingMode; } set { m_ParticleSystem.m_ScalingMode = value; } }
        }

        [SerializeField] internal float m_Duration = 5f;
        [SerializeField] internal bool m_Looping = true;
        [SerializeField] internal bool m_PlayOnAwake = true;
        [SerializeField] internal MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] internal MinMaxCurve m_StartSize = 1f;
        [SerializeField] internal MinMaxCurve m_StartSizeZ = 1f;
        [SerializeField] internal float m_SimulationSpeed = 1f;
        [SerializeField] internal ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] internal int m_MaxParticles = 1000;
        [SerializeField] internal bool m_EmissionEnabled = true;
        [SerializeField] internal MinMaxCurve m_RateOverTime = 10f;

        /// <summary>Running or paused (not stopped).</summary>
        bool m_playing;
        bool m_paused, m_emitting;
        float m_time, m_toEmit;
        /// <summary>The remaining life of each live particle.</summary>
        readonly List<float> m_particles = new List<float>();

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return m_playing && !m_paused; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>Starts the system (from the start of its duration unless it is paused or still emitting).</summary>
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.m_paused && !(ps.m_playing && ps.m_emitting)) { ps.m_time = 0f; ps.m_toEmit = 0f; ps.m_emitting = true; }
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) if (ps.m_playing) ps.m_paused = true;
        }
        /// <summary>Stops emitting; the system stays playing until its live particles die (at once with StopEmittingAndClear).</summary>
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_emitting = false;
                ps.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_particles.Clear();
                ps.CheckEnd();
            }
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) { ps.m_particles.Clear(); ps.CheckEnd(); }
        }

        void Advance(float dt)
        {
            for (int i = m_particles.Count - 1; i >= 0; i--)
                if ((m_particles[i] -= dt) <= 0f) m_particles.RemoveAt(i);
            if (m_emitting)
            {
                float t = m_Duration > 0f ? m_time / m_Duration : 0f;
                if (m_EmissionEnabled) m_toEmit += m_RateOverTime.Evaluate(t) * dt;
                for (; m_toEmit >= 1f; m_toEmit -= 1f)
                    if (m_particles.Count < m_MaxParticles) m_particles.Add(m_StartLifetime.Evaluate(t));
                m_time += dt;
                if (m_time >= m_Duration)
                {
                    if (m_Looping) m_time = m_Duration > 0f ? m_time % m_Duration : 0f;
                    else { m_time = m_Duration; m_emitting = false; }
                }
            }
            CheckEnd();
        }

        void CheckEnd()
        {
            if (!m_emitting && m_particles.Count == 0) { m_playing = false; m_paused = false; }
        }

        internal override void EngineUpdate()
        {
            if (m_playing && !m_paused) Advance(Time.deltaTime * m_SimulationSpeed);
        }

        /// <summary>Coming alive plays a playOnAwake system from the start; going dead stops and clears it.</summary>
        internal override void EngineAliveChanged(bool alive)
        {
            m_playing = m_paused = m_emitting = false;
            m_particles.Clear();
            if (alive && m_PlayOnAwake) Play(false);
        }
    }
}
