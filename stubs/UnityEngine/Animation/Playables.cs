// Stand-in for the Unity engine: UnityEngine.Playables, a Playable that only keeps its local time.
using System;

namespace UnityEngine.Playables
{
    public interface IPlayable { PlayableHandle GetHandle(); }

    public struct PlayableHandle
    {
        internal sealed class Data { internal double m_time; internal bool m_valid = true; }
        internal Data m_data;
        public bool IsValid() { return m_data != null && m_data.m_valid; }
        public static PlayableHandle Null { get { return default(PlayableHandle); } }
    }

    public struct PlayableGraph
    {
        internal bool m_valid;
        public static PlayableGraph Create() { return new PlayableGraph { m_valid = true }; }
        public static PlayableGraph Create(string name) { return Create(); }
        public bool IsValid() { return m_valid; }
        public void Destroy() { m_valid = false; }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        readonly PlayableHandle m_Handle;
        internal Playable(PlayableHandle handle) { m_Handle = handle; }
        public static Playable Null { get { return default(Playable); } }
        public static Playable Create(PlayableGraph graph, int inputCount = 0) { return new Playable(new PlayableHandle { m_data = new PlayableHandle.Data() }); }
        public PlayableHandle GetHandle() { return m_Handle; }
        public bool Equals(Playable other) { return m_Handle.m_data == other.m_Handle.m_data; }
    }

    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().IsValid(); }
        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            var data = playable.GetHandle().m_data;
            return data != null ? data.m_time : 0d;
        }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            var data = playable.GetHandle().m_data;
            if (data != null) data.m_time = value;
        }
        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            var data = playable.GetHandle().m_data;
            if (data != null) data.m_valid = false;
        }
    }
}
