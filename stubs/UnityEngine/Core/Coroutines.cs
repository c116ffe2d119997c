// Stand-in for the Unity engine: coroutines and yield instructions. A coroutine runs its first step at once, then
// resumes after Update (null, WaitForSeconds in scaled time, WaitWhile/WaitUntil, a yielded Coroutine or
// AsyncOperation) or at the end of the frame (WaitForEndOfFrame). A yielded IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines keeps each running routine in one list, with a stack of nested enumerators. Start
    /// steps a routine at once up to its first yield. EngineHost.Frame calls Resume after Update
    /// and again at the end of the frame; there Ready uses the stored yield and frame number to
    /// decide whether to step again. Finish marks the handle done, and routines that yielded that
    /// handle watch for this.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool m_done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    internal static class Coroutines
    {
        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public Coroutine handle = new Coroutine();
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public float until;
            public int frame;
        }

        static readonly List<Routine> s_routines = new List<Routine>();

        internal static void Clear() { s_routines.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e)
        {
            var r = new Routine { owner = owner, root = e };
            r.stack.Push(e);
            s_routines.Add(r);
            Step(r);
            return r.handle;
        }

        static void Step(Routine r)
        {
            while (!r.handle.m_done)
            {
                var top = r.stack.Peek();
                bool moved = false;
                EngineHost.Guard(() => moved = top.MoveNext());
                if (r.handle.m_done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { r.stack.Push(nested); continue; }
                r.wait = y;
                r.frame = Time.frameCount;
                if (y is WaitForSeconds w) r.until = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Routine r, bool endOfFrame)
        {
            var y = r.wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= r.frame) return false;
            if (y is WaitForSeconds) return Time.time >= r.until;
            if (y is CustomYieldInstruction c) return !c.keepWaiting;
            if (y is Coroutine co) return co.m_done;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var r in s_routines.ToArray())
            {
                if (r.handle.m_done) continue;
                if (!r.owner || !r.owner.m_gameObject.IsAlive) { Finish(r); continue; }
                if (Ready(r, endOfFrame)) Step(r);
            }
        }

        static void Finish(Routine r)
        {
            r.handle.m_done = true;
            s_routines.Remove(r);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            foreach (var r in s_routines.ToArray()) if (ReferenceEquals(r.owner, owner) && r.handle == c) Finish(r);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator e)
        {
            foreach (var r in s_routines.ToArray()) if (ReferenceEquals(r.owner, owner) && r.root == e) Finish(r);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var r in s_routines.ToArray()) if (ReferenceEquals(r.owner, owner)) Finish(r);
        }
    }
}
