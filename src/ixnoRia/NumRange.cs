using UnityEngine;

namespace ixnoRia
{
    /// <summary>
    /// 数値関係のクラス
    /// </summary>
    public class NumRange
    {
        /// <summary>
        /// 最大値
        /// </summary>
        float m_max;
        /// <summary>
        /// 最小値
        /// </summary>
        float m_min;
        /// <summary>
        /// 現在の値
        /// </summary>
        float m_now;

        /// <summary>
        /// 最大値を取得する
        /// </summary>
        public float Max
        {
            get { return m_max; }
        }
        /// <summary>
        /// 最小値を取得する
        /// </summary>
        public float Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// 今の値を取得する
        /// </summary>
        public float Now
        {
            get { return m_now; }
        }
        /// <summary>
        /// セットする
        /// </summary>
        /// <param name="value"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        public void Set(float value, float max, float min)
        {
            m_now = value;
            SetMax(max);
            SetMin(min);
        }
        /// <summary>
        /// 今の値を加算する
        /// </summary>
        /// <param name="value"></param>
        public void AddNow(float value)
        {
            // Clamps to the current bounds. Set assigns the value without clamping, so the value
            // can sit outside the bounds until the next add or set.
            m_now = Mathf.Clamp(m_now + value, m_min, m_max);
        }
        /// <summary>
        /// 現在の値をセットする
        /// </summary>
        /// <param name="value"></param>
        public void SetNow(float value)
        {
            m_now = Mathf.Clamp(value, m_min, m_max);
        }

        /// <summary>
        /// 最大値をセットする
        /// </summary>
        /// <param name="value"></param>
        public void SetMax(float value)
        {
            m_max = value;
        }
        /// <summary>
        /// 最大値を加算する
        /// </summary>
        /// <param name="value"></param>
        public void AddMax(float value)
        {
            // The current value is not clamped again when the maximum shrinks.
            m_max += value;
        }
        /// <summary>
        /// 最小値をセットする
        /// </summary>
        /// <param name="value"></param>
        public void SetMin(float value)
        {
            m_min = value;
        }

        /// <summary>
        /// 今の値÷最大値
        /// </summary>
        public float Rate()
        {
            // Returns Infinity or NaN when Max is 0. It is not offset by Min, so with Min 10, Max
            // 100, Now 10 it returns 0.1.
            return Now / Max;
        }
        /// <summary>
        /// 今の値に最大値を入れる
        /// </summary>
        public void Full()
        {
            m_now = m_max;
        }
        /// <summary>
        /// 今の値に最小値を入れる
        /// </summary>
        public void Empty()
        {
            m_now = m_min;
        }
        /// <summary>
        /// 今の値は最大値かどうか
        /// </summary>
        public bool IsFull()
        {
            return m_now >= m_max;
        }
        /// <summary>
        /// 今の値は最小値かどうか
        /// </summary>
        public bool IsEmpty()
        {
            return m_now <= m_min;
        }
    }
}
