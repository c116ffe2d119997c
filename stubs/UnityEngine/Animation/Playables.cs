// Stand-in for the Unity engine: UnityEngine.Playables, a Playable whose SetTime keeps nothing (the game creates none).
using System;

namespace UnityEngine.Playables
{
    public interface IPlayable { }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        public bool Equals(Playable other) { return true; }
    }

    public static class PlayableExtensions
    {
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { }
    }
}
