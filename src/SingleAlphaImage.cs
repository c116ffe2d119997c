/*
 * Fades the alpha of an Image on this object, or of a RawImage when no Image is found. Init runs
 * on enable and from Loop and ReverseLoop. It picks the component type once, clamps both alphas to
 * 0–1, resets the timers and shows the component. After the delay, Update moves alpha across the
 * duration in the chosen style: Once stops and sends the finish message, Loop restarts, and
 * ReverseLoop restarts with the direction flipped.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity Standard Assetsを修正使用
/// </summary>
public class SingleAlphaImage : MonoBehaviour
{
    /// <summary>
    /// Update plays only styles above zero, so None is the one idle value.
    /// </summary>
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
    /// <summary>
    /// Not serialized, and Awake sets it to None, so nothing plays until Play, Loop or ReverseLoop
    /// is called.
    /// </summary>
    PLAYSTYLE m_playStyle;

    // 仕方ないので追加
    [SerializeField]
    GameObject m_eventReceiver;

    [SerializeField]
    string m_callWhenFinished;

    Image m_image;
    RawImage m_rawIamge;

    bool m_end;
    float m_durationTimer;
    float m_delayTimer;
    /// <summary>
    /// Flipped only at a ReverseLoop restart and never cleared here, so a later Loop or Init keeps
    /// the last direction.
    /// </summary>
    bool m_reverse;

    /// <summary>
    /// Stays -1 until Init sets it: 0 means Image and 1 means RawImage. Update returns early while
    /// it is -1.
    /// </summary>
    [SerializeField]
    int m_imageType = -1;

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
        if(m_imageType == -1)
        {
            return;
        }
        else if(m_imageType == 0)
        {
            if (m_image == null)
            {
                return;
            }
        }
        else
        {
            if (m_rawIamge == null)
            {
                return;
            }
        }

        if ((int)m_playStyle > 0 && m_end == false)
        {
            if(m_delayTimer > 0)
            {
                m_delayTimer -= Time.deltaTime;
                return;
            }

            m_durationTimer -= Time.deltaTime;
            // Example: with a duration of 2, 0.5 seconds elapsed leaves the timer at 1.5, so t = 1
            // - 0.75 = 0.25. Mathf.Lerp clamps t, so once t passes 1 the alpha holds the end
            // value. A duration of 0 makes t infinite on the first frame, which ends the pass at
            // once.
            float t = 1 - (m_durationTimer / m_duration);
            switch(m_playStyle)
            {
                case PLAYSTYLE.Once:
                    {
                        m_tempColor.a = Mathf.Lerp(m_startAlpha, m_endAlpha, t);
                        if(m_imageType == 0)
                        {
                            m_image.color = m_tempColor;
                        }
                        else
                        {
                            m_rawIamge.color = m_tempColor;
                        }

                        // Ends once the duration has passed (t 1), as Lerp can miss the end
                        // value by a rounding step.
                        float endAlpha = m_endAlpha;
                        if (t >= 1.0f || m_tempColor.a == endAlpha)
                        {
                          m_end = true;
                          if(m_eventReceiver != null && !string.IsNullOrEmpty(m_callWhenFinished))
                          {
                              m_eventReceiver.SendMessage(m_callWhenFinished, SendMessageOptions.DontRequireReceiver);
                          }
                        }
                    }
                    break;
                case PLAYSTYLE.Loop:
                    {
                        m_tempColor.a = (m_reverse) ? Mathf.Lerp(m_endAlpha, m_startAlpha, t) : Mathf.Lerp(m_startAlpha, m_endAlpha, t);
                        if (m_imageType == 0)
                        {
                          m_image.color = m_tempColor;
                        }
                        else
                        {
                          m_rawIamge.color = m_tempColor;
                        }

                        float endAlpha = (m_reverse) ? m_startAlpha : m_endAlpha;
                        if (t >= 1.0f || m_tempColor.a == endAlpha)
                          {
                            // Resets the timers and alpha without changing direction, so each pass
                            // repeats the same fade from the start alpha.
                            Init();
                          }
                    }
                    break;
                case PLAYSTYLE.ReverseLoop:
                    {
                        m_tempColor.a = (m_reverse) ? Mathf.Lerp(m_endAlpha, m_startAlpha, t) : Mathf.Lerp(m_startAlpha, m_endAlpha, t);
                        if (m_imageType == 0)
                        {
                          m_image.color = m_tempColor;
                        }
                        else
                        {
                          m_rawIamge.color = m_tempColor;
                        }

                        float endAlpha = (m_reverse) ? m_startAlpha : m_endAlpha;
                        if (t >= 1.0f || m_tempColor.a == endAlpha)
                        {
                            Init();
                            // Flipped after Init, so Init first sets alpha to where the finished
                            // pass ended and the next pass fades back from there.
                            m_reverse = !m_reverse;
                        }
                    }
                    break;
            }
        }
    }

    void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Copies the current color so only alpha changes. It sets alpha to the start value when
    /// reversed and to the end value otherwise.
    /// </summary>
    void Init()
    {
        if(m_imageType == -1)
        {
            var image = GetComponent<Image>();
            if(image != null)
            {
                m_imageType = 0;
            }
            else
            {
                m_imageType = 1;
            }
        }

        m_startAlpha = Mathf.Clamp(m_startAlpha, 0.0f, 1.0f);
        m_endAlpha = Mathf.Clamp(m_endAlpha, 0.0f, 1.0f);

        if (m_imageType == 0)
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }
            m_tempColor = m_image.color;
            m_tempColor.a = (m_reverse) ? m_startAlpha : m_endAlpha;
            m_image.color = m_tempColor;
            m_image.enabled = true;
        }
        else
        {
            if (m_rawIamge == null)
            {
                m_rawIamge = GetComponent<RawImage>();
            }
            m_tempColor = m_rawIamge.color;
            m_tempColor.a = (m_reverse) ? m_startAlpha : m_endAlpha;
            m_rawIamge.color = m_tempColor;
            m_rawIamge.enabled = true;
        }
        m_durationTimer = m_duration;
        m_delayTimer = m_startDelay;
        enabled = true;
        m_end = false;
    }

    /// <summary>
    /// Sets the style to None, so the new values wait for Play. Unlike Init, it sets alpha to the
    /// start value and does not clamp; a later Init clamps.
    /// </summary>
    public void SetParam(float sAlpha, float eAlpha, float duration, float startDelay)
    {
      m_startAlpha = sAlpha;
      m_endAlpha = eAlpha;
      m_duration = duration;
      m_startDelay = startDelay;
      m_playStyle = PLAYSTYLE.None;
      // Init is run first when no image has been found yet, so the type and reference are set.
      if (m_image == null && m_rawIamge == null)
      {
        Init();
      }
      if (m_imageType == 0)
      {
        m_tempColor = m_image.color;
        m_tempColor.a = m_startAlpha;
        m_image.color = m_tempColor;
        m_image.enabled = true;
      }
      else
      {
        m_tempColor = m_rawIamge.color;
        m_tempColor.a = m_startAlpha;
        m_rawIamge.color = m_tempColor;
        m_rawIamge.enabled = true;
      }
      m_durationTimer = m_duration;
      m_delayTimer = m_startDelay;
      enabled = true;
      m_end = false;
    }

    /// <summary>
    /// Does not run Init, so after a Once run has ended the ended flag stays set and Update does
    /// nothing until SetParam, Init or re-enabling resets it.
    /// </summary>
    public void Play()
    {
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
    /// Re-enabling this behaviour runs Init through OnEnable, which shows the component again.
    /// </summary>
    public void End()
    {
        m_playStyle = PLAYSTYLE.None;
        if (m_imageType == 0)
        {
            m_image.enabled = false;
        }
        else
        {
            m_rawIamge.enabled = false;
        }
        enabled = false;
    }
}
