/*
 * Countdown helpers that a caller sets and then checks once per frame: the time count drops by
 * Time.deltaTime and stops at zero, while the frame count drops by one and is never clamped.
 */
using UnityEngine;

public class TimeElapsed
{
    private float m_time;
    private float m_frame;

    public float SetWaitTime
    {
        set { m_time = value; }
    }

    public float GetNowWaitTime
    {
        get { return m_time; }
    }

    public float SetWaitFrame
    {
        set { m_frame = value; }
    }

    public float GetNowWaitFrame
    {
        get { return m_frame; }
    }

    public bool TimeOutCheck()
    {
        m_time -= Time.deltaTime;

        if (0.0f >= m_time)
        {
            m_time = 0.0f;
            return true;
        }

        return false;
    }

    public bool FrameOutCheck()
    {
        m_frame--;

        if (0.0f >= m_frame)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True once the remaining count is at or below frame; starting from 10 with frame 3, the
    /// seventh call returns true.
    /// </summary>
    public bool FrameOutCheck(int frame)
    {
        m_frame--;

        if (frame >= m_frame)
        {
            return true;
        }

        return false;
    }
}
