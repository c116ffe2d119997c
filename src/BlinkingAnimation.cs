using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blinks the alpha of this object's UI graphic (Image, Text) or sprite. A blink is hidden for one
/// interval, then shown for one; menus wait for IsAction to turn false before acting. Runs on
/// unscaled time, so it also blinks in the pause menu.
/// </summary>
public class BlinkingAnimation : MonoBehaviour
{
    /// <summary>
    /// Blinks per StartAnim; unused while looping.
    /// </summary>
    [SerializeField]
    private int m_blinkCount = 3;

    /// <summary>
    /// Seconds hidden, and then seconds shown, in one blink.
    /// </summary>
    [SerializeField]
    private float m_interval = 0.1f;

    /// <summary>
    /// Blinks until ResetAnim or until the object is disabled (the loading label).
    /// </summary>
    [SerializeField]
    private bool m_loop = false;

    private Graphic m_graphic;
    private SpriteRenderer m_sprite;
    private float m_initAlpha;
    private bool m_isInit;
    private float m_time;

    /// <summary>
    /// True while blinking.
    /// </summary>
    public bool IsAction { get; private set; }

    /// <summary>
    /// Starts blinking from the initial look.
    /// </summary>
    public void StartAnim()
    {
        init();
        m_time = 0f;
        IsAction = true;
        setAlpha(0f);
    }

    /// <summary>
    /// Stops blinking and restores the initial look.
    /// </summary>
    public void ResetAnim()
    {
        init();
        IsAction = false;
        setAlpha(m_initAlpha);
    }

    /// <summary>
    /// Looks up the graphic and its initial alpha on first use, which may come before Awake on an
    /// inactive object.
    /// </summary>
    private void init()
    {
        if (m_isInit)
        {
            return;
        }

        m_isInit = true;
        m_graphic = GetComponent<Graphic>();
        m_sprite = GetComponent<SpriteRenderer>();
        m_initAlpha = m_graphic != null ? m_graphic.color.a : m_sprite.color.a;
    }

    private void setAlpha(float alpha)
    {
        if (m_graphic != null)
        {
            var color = m_graphic.color;
            color.a = alpha;
            m_graphic.color = color;
        }
        else
        {
            var color = m_sprite.color;
            color.a = alpha;
            m_sprite.color = color;
        }
    }

    private void Update()
    {
        if (!IsAction)
        {
            return;
        }

        m_time += Time.unscaledDeltaTime;
        // Half blinks counted so far: even ones are hidden, odd ones shown. With 3 blinks of 0.1
        // seconds this ends after 0.6 seconds.
        int half = (int)(m_time / m_interval);
        if (!m_loop && half >= m_blinkCount * 2)
        {
            ResetAnim();
            return;
        }

        setAlpha(half % 2 == 0 ? 0f : m_initAlpha);
    }

    private void OnDisable()
    {
        if (IsAction)
        {
            ResetAnim();
        }
    }
}
