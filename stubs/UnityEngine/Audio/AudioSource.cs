// Stand-in for the Unity engine: AudioSource. Nothing is heard: a play lasts the clip's length in real time
// (unscaled, times pitch), loops if asked, and prints one line "Audio: play <clip> on <object>".
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] internal AudioClip m_audioClip;
        [SerializeField] internal bool m_PlayOnAwake = true, m_Loop;
        [SerializeField] internal float m_Volume = 1f, m_Pitch = 1f;

        bool m_playing, m_paused;
        double m_time; // summed in double so that 60 steps of 1/60 s reach 1
        readonly List<float> m_oneShots = new List<float>();

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        /// <summary>False once the clip has ended, after Stop, and while paused.</summary>
        public bool isPlaying { get { return (m_playing && !m_paused || m_oneShots.Count > 0) && isActiveAndEnabled; } }

        public void Play()
        {
            if (m_audioClip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            m_playing = true;
            m_paused = false;
            m_time = 0d;
            Debug.Log("Audio: play " + m_audioClip.name + " on " + name);
        }
        public void Stop() { m_playing = m_paused = false; m_time = 0d; m_oneShots.Clear(); }
        public void Pause() { if (m_playing) m_paused = true; }
        public void UnPause() { m_paused = false; }

        internal override void EngineUpdate()
        {
            float dt = Time.unscaledDeltaTime * Mathf.Abs(m_Pitch);
            for (int i = m_oneShots.Count - 1; i >= 0; i--)
                if ((m_oneShots[i] -= dt) <= 0f) m_oneShots.RemoveAt(i);
            if (!m_playing || m_paused) return;
            float length = m_audioClip != null ? m_audioClip.length : 0f;
            m_time += dt;
            if (m_time < length) return;
            if (m_Loop && length > 0f) m_time %= length;
            else Stop();
        }

        /// <summary>A source that comes alive plays its clip if playOnAwake; one that stops being alive stops.</summary>
        internal override void EngineAliveChanged(bool alive)
        {
            if (!alive) Stop();
            else if (m_PlayOnAwake && enabled) Play();
        }
    }
}
