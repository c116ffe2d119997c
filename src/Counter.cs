/*
 * Counts update calls while enabled. The first call that finds the count at or past the target
 * returns true once and disables the counter until set or reset enables it again.
 */
using UnityEngine;

[System.Serializable]
public class Counter
{
    float m_cnt = 0f;
    [SerializeField]
    float m_countNum = 0f;
    bool m_enable = false;
    public float Cnt { get { return m_cnt; } }
    public float CountNum { get { return m_countNum; } }
    public bool Enable { get { return m_enable; } }

    static public Counter create(int countNum, bool enable = true)
    {
        Counter counter = new Counter();
        counter.m_enable = enable;
        counter.m_cnt = 0f;
        counter.m_countNum = countNum;
        return counter;
    }

    public void set(int countNum)
    {
        reset();
        m_countNum = countNum;
    }

    public void reset()
    {
        this.m_cnt = 0f;
        m_enable = true;
    }


    /// <summary>
    /// 更新
    /// </summary>
    public bool update()
    {
        // With a target of 3, calls one to three raise the count to 3 and return false, and the
        // fourth returns true. A target of 0 returns true on the first call.
        if (m_enable)
        {
            if (isEnd())
            {
                m_enable = false;
                return true;
            }
            m_cnt++;
        }
        return false;
    }

    public bool isEnd()
    {
        return m_countNum <= m_cnt;
    }
}
