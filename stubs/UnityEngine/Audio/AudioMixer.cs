// Stand-in for the Unity engine: UnityEngine.Audio, a mixer that keeps the values of its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        /// <summary>Stand-in only: Unity makes mixers in the editor; a host makes one with new.</summary>
        public AudioMixer() { }

        public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_values.Remove(name); }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_audioMixer;
        /// <summary>Stand-in only: a group of the given mixer.</summary>
        public AudioMixerGroup(AudioMixer mixer) { m_audioMixer = mixer; }
        public AudioMixer audioMixer { get { return m_audioMixer; } }
    }
}
