// Stand-in for the Unity engine: UnityEngine.Audio, a mixer that holds nothing.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>Stand-in only: Unity makes mixers in the editor; a host makes one with new.</summary>
        public AudioMixer() { }
    }
}
