// Stand-in for the Unity engine: AudioClip, a placeholder holding only its length (1 second unless created longer).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] internal int m_Samples = 44100, m_Frequency = 44100;

        internal AudioClip() { }

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }
    }
}
