// Stand-in for the Unity engine: Keyframe and AnimationCurve, as Unity defines them (cubic Hermite, clamped ends).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        float m_Time;
        float m_Value;
        float m_InTangent;
        float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0; m_OutTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;

        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])Keys.Clone(); }
            set
            {
                Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                int[] order = new int[sorted.Length];
                for (int i = 0; i < order.Length; i++) order[i] = i;
                float[] times = new float[sorted.Length];
                for (int i = 0; i < times.Length; i++) times[i] = sorted[i].time;
                Array.Sort(order, (a, b) => times[a] != times[b] ? times[a].CompareTo(times[b]) : a.CompareTo(b));
                m_Keys = new Keyframe[sorted.Length];
                for (int i = 0; i < order.Length; i++) m_Keys[i] = sorted[order[i]];
            }
        }

        Keyframe[] Keys => m_Keys ?? (m_Keys = new Keyframe[0]);

        public Keyframe this[int index] => Keys[index];
        public int length => Keys.Length;

        /// <summary>Adds a key unless one exists at that time; returns its index or -1.</summary>
        public int AddKey(Keyframe key)
        {
            Keyframe[] k = Keys;
            int index = 0;
            while (index < k.Length && k[index].time < key.time) index++;
            if (index < k.Length && k[index].time == key.time) return -1;
            Keyframe[] n = new Keyframe[k.Length + 1];
            Array.Copy(k, 0, n, 0, index);
            n[index] = key;
            Array.Copy(k, index, n, index + 1, k.Length - index);
            m_Keys = n;
            return index;
        }

        /// <summary>Adds a key with smooth tangents, as Unity does.</summary>
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index != -1) SmoothTangents(index);
            return index;
        }

        public int MoveKey(int index, Keyframe key)
        {
            RemoveKey(index);
            return AddKey(key);
        }

        public void RemoveKey(int index)
        {
            Keyframe[] k = Keys;
            Keyframe[] n = new Keyframe[k.Length - 1];
            Array.Copy(k, 0, n, 0, index);
            Array.Copy(k, index + 1, n, index, k.Length - index - 1);
            m_Keys = n;
        }

        void SmoothTangents(int index)
        {
            Keyframe[] k = m_Keys;
            if (k.Length < 2) return;
            float m;
            if (index == 0) m = Slope(k[0], k[1]);
            else if (index == k.Length - 1) m = Slope(k[index - 1], k[index]);
            else m = 0.5F * Slope(k[index - 1], k[index]) + 0.5F * Slope(k[index], k[index + 1]);
            k[index].inTangent = m;
            k[index].outTangent = m;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dx = b.time - a.time;
            return dx != 0 ? (b.value - a.value) / dx : 0;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = Keys;
            if (k.Length == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time) i++;
            Keyframe lhs = k[i], rhs = k[i + 1];
            float dx = rhs.time - lhs.time, t = 0, m1 = 0, m2 = 0;
            if (dx != 0)
            {
                t = (time - lhs.time) / dx;
                m1 = lhs.outTangent * dx;
                m2 = rhs.inTangent * dx;
            }
            if (float.IsInfinity(m1) || float.IsNaN(m1) || float.IsInfinity(m2) || float.IsNaN(m2)) return lhs.value;
            float t2 = t * t, t3 = t2 * t;
            float a = 2 * t3 - 3 * t2 + 1, b = t3 - 2 * t2 + t, c = t3 - t2, d = -2 * t3 + 3 * t2;
            return a * lhs.value + b * m1 + c * m2 + d * rhs.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, 0.0f), new Keyframe(timeEnd, valueEnd, 0.0f, 0.0f));
        }
    }
}
