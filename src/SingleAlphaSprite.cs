/*
 * Fades a SpriteRenderer's alpha on this object. After the delay, Update lerps between the clamped
 * start and end alphas over the duration, following the direction flag in every style. When a pass
 * ends, Once marks the run ended and sends the finish message, Loop restarts, and ReverseLoop
 * restarts with the direction flipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleAlphaSprite : MonoBehaviour
{
    public enum PLAYSTYLE
    {
        None,
        Once,
        Loop,
        ReverseLoop,
    }

    [SerializeField]
    private float m_startAlpha;
    [SerializeField]
    float m_endAlpha = 1.0f;
    [SerializeField]
    float m_duration;
    [SerializeField]
    float m_startDelay;
    PLAYSTYLE m_playStyle;

    [SerializeField]
    GameObject m_eventReceiver;

    [SerializeField]
    string m_callWhenFinished;

    /// <summary>
    /// Fetched in Init, which OnEnable runs. Update does nothing until it is set.
    /// </summary>
    SpriteRenderer m_renderer;

    bool m_end;
    float m_durationTimer;
    float m_delayTimer;
    bool m_reverse;

    Color m_tempColor = Color.white;

    void Awake()
    {
        Stop();
    }

    public bool isEnd()
    {
        if(m_playStyle == PLAYSTYLE.Once)
        {
            return m_end;
        }

        return false;
    }

    void Update()
    {
        if (m_renderer == null)
        {
            return;
        }

        if ((int)m_playStyle > 0 && m_end == false)
        {
            if(m_delayTimer > 0)
            {
                m_delayTimer -= Time.deltaTime;
                return;
            }

            m_durationTimer -= Time.deltaTime;
            // Example: with a duration of 1, 0.25 seconds elapsed gives t = 0.25. Mathf.Lerp
            // clamps t, so alpha holds the end value once t passes 1.
            float t = 1 - (m_durationTimer / m_duration);

            m_tempColor.a = (m_reverse) ? Mathf.Lerp(m_endAlpha, m_startAlpha, t) : Mathf.Lerp(m_startAlpha, m_endAlpha, t);
            m_renderer.color = m_tempColor;

            float endAlpha = (m_reverse) ? m_startAlpha : m_endAlpha;
            // Ends once t reaches 1, as Lerp can miss the end value by a rounding step.
            if (t >= 1.0f || m_tempColor.a == endAlpha)
            {
              switch (m_playStyle)
              {
                  case PLAYSTYLE.Once:
                      {
                        m_end = true;
                        if(m_eventReceiver != null && !string.IsNullOrEmpty(m_callWhenFinished))
                        {
                            m_eventReceiver.SendMessage(m_callWhenFinished, SendMessageOptions.DontRequireReceiver);
                        }
                      }
                      break;
                  case PLAYSTYLE.Loop:
                      {
                          Init();
                      }
                      break;
                  case PLAYSTYLE.ReverseLoop:
                      {
                          Init();
                          // Flipped after Init, so the reset alpha matches where the finished pass
                          // ended and the next pass runs back the other way.
                          m_reverse = !m_reverse;
                      }
                      break;
              }
            }
      }
    }

    void OnEnable()
    {
        Init();
    }

    void Init()
    {
        if (m_renderer == null)
        {
            m_renderer = GetComponent<SpriteRenderer>();
        }

        m_startAlpha = Mathf.Clamp(m_startAlpha, 0.0f, 1.0f);
        m_endAlpha = Mathf.Clamp(m_endAlpha, 0.0f, 1.0f);

        m_tempColor = m_renderer.color;
        m_tempColor.a = (m_reverse) ? m_startAlpha : m_endAlpha;
        m_renderer.color = m_tempColor;

        m_durationTimer = m_duration;
        m_delayTimer = m_startDelay;
        m_renderer.enabled = true;
        enabled = true;
        m_end = false;
    }

    /// <summary>
    /// Init resets the timers and the ended flag first, so Play can restart a finished Once run. If
    /// a ReverseLoop left the direction flag set, the Once fade runs from end to start.
    /// </summary>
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

    public void ReverseLoop()
    {
        Init();
        m_playStyle = PLAYSTYLE.ReverseLoop;
    }

    public void Stop()
    {
        m_playStyle = PLAYSTYLE.None;
    }

    /// <summary>
    /// Re-enabling this behaviour runs Init through OnEnable, which shows the renderer again.
    /// </summary>
    public void End()
    {
        m_playStyle = PLAYSTYLE.None;
        m_renderer.enabled = false;
        enabled = false;
    }
}
