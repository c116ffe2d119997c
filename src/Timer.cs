/*
 * A serializable countdown driven by Time.deltaTime. create and set give it a duration in seconds.
 * update adds time while the timer is enabled, and returns true once when the end is reached, then
 * disables itself. The position getters clamp the elapsed time to the duration, or to 0..1.
 */
using UnityEngine;
using System;

//カウント管理クラス
[System.Serializable]
public class Timer
{
    /// <summary>
    /// Elapsed seconds; update can take it past m_countSec, and the getters clamp it.
    /// </summary>
    float m_cnt;
    [SerializeField]float m_countSec;
    bool m_enable;

    public bool Enable { get { return m_enable; } }

    public static Timer create(float countSec , bool enable = true)
    {
        Timer timer = new Timer();
        timer.m_enable = enable;
        timer.m_cnt = 0;
        timer.m_countSec = countSec;
        return timer;

    }

    /// <summary>
    /// Clears the count and disables the timer but keeps the duration; reset or set is needed
    /// before update counts again.
    /// </summary>
    public void init()
    {
        m_cnt = 0;
        m_enable = false;
    }

    public void set(float countSec)
    {
        reset();
        m_countSec = countSec;
    }

    public void reset()
    {
        m_cnt = 0;
        m_enable = true;
    }

    //進行（終わったらtrue）
    public bool update()
    {
        // The end check comes before the increment, so true arrives on the call after the count
        // reaches the duration: with 1 second and 0.4 per frame, the calls go 0.4, 0.8, 1.2, and
        // the fourth call returns true. A zero duration returns true on the first call.
        if (m_enable)
        {
            if (isEnd())
            {
                m_enable = false;
                return true;
            }

            m_cnt += Time.deltaTime;

        }

        return false;
    }

    public bool isEnd()
    {
        return m_countSec <= m_cnt;
    }

    public float getPosition()
    {
        // Clamped, because m_cnt keeps the last frame's overshoot.
        return Mathf.Clamp(m_cnt, 0, m_countSec);
    }

    //0～1の数値を返す
    public float getNormalizePosition()
    {
        // Divides by the duration, so a zero duration gives no usable fraction;
        // getNormalizePositionCheckZero exists for that case.
        return Mathf.Clamp(m_cnt/m_countSec,0,1);
    }

    //割る数がゼロの場合は1を返す
    public float getNormalizePositionCheckZero()
    {
        return m_countSec == 0 ? 1f : getNormalizePosition();
    }

    public float getCountSec()
    {
        return m_countSec;
    }


}
