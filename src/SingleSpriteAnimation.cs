/*
 * Steps a SpriteRenderer on this object or a child through the frames array, showing one frame
 * every m_time seconds after a start delay. Play and Loop both run Init, which finds the renderer
 * and resets the index, timers and ended flag. In Once mode, the sprite is cleared after the last
 * frame and the run ends; in Loop mode, frame 0 is shown again at once.
 */
using UnityEngine;

/// <summary>
/// 流すのみ
/// 一回の場合は最後のものは表示しない
/// 表示してるのは親のスプライト
/// </summary>
public class SingleSpriteAnimation : MonoBehaviour
{
    public enum PLAYSTYLE
    {
        None,
        Once,
        Loop,
    }

    [SerializeField]
    float m_startDelay;
    [SerializeField]
    Sprite[] m_frames;
    SpriteRenderer m_renderer;
    int m_frameIndex;
    bool m_end;
    float m_durationTimer;
    float m_delayTimer;

    [SerializeField]
    float m_time = 1;

    /// <summary>
    /// Starts as Once, but Update does nothing until Play or Loop runs Init, since only Init sets
    /// the renderer.
    /// </summary>
    PLAYSTYLE m_playStyle = PLAYSTYLE.Once;

    public bool isEnd()
    {
        if (m_playStyle == PLAYSTYLE.Once)
        {
            return m_end;
        }

        return false;
    }

    void Init()
    {
        Stop();
        m_renderer = GetComponentInChildren<SpriteRenderer>();
        m_frameIndex = 0;
        m_end = false;
        m_durationTimer = m_time;
        m_delayTimer = m_startDelay;
    }

    void Update()
    {
        if (m_renderer == null)
        {
            return;
        }

        if ((int)m_playStyle > 0 && m_end == false)
        {
            if (m_delayTimer > 0)
            {
                m_delayTimer -= Time.deltaTime;
                return;
            }

            m_durationTimer -= Time.deltaTime;
            // Example: with 3 frames and m_time 0.1, frames 0, 1 and 2 appear about 0.1, 0.2 and
            // 0.3 seconds after the delay, and the sprite is cleared at about 0.4. Leftover
            // negative time is dropped when the timer resets.
            if (m_durationTimer < 0)
            {
                if (m_frames.Length <= m_frameIndex)
                {
                    m_renderer.sprite = null;
                    m_frameIndex = 0;

                    switch (m_playStyle)
                    {
                        case PLAYSTYLE.Once:
                            m_end = true;
                            break;
                        case PLAYSTYLE.Loop:
                            // Loop goes straight back to frame 0 and advances the index.
                            m_renderer.sprite = m_frames[m_frameIndex];
                            m_frameIndex++;
                            break;
                    }
                }
                else
                {
                    m_renderer.sprite = m_frames[m_frameIndex];
                    m_frameIndex++;
                }
                m_durationTimer = m_time;
            }
        }
    }

    public void Play()
    {
        Init();
        m_playStyle = PLAYSTYLE.Once;
    }

    public void Loop()
    {
        Init();
        m_playStyle = PLAYSTYLE.Loop;
    }

    public void Stop()
    {
        m_playStyle = PLAYSTYLE.None;
    }
}
