using UnityEngine;

/// <summary>
/// Screen ripple: a ring spreads from a world point over a set time, its strength fading as it
/// goes. The state runs here each frame and is handed to the screen's ripple material.
/// </summary>
public class RippleEffect : SingletonMonoBehaviour<RippleEffect>
{
    public enum PlayType
    {
        Normal,
        /// <summary>
        /// Played with the screen flip (CameraManager.setEventReverse); handed to the material.
        /// </summary>
        Flip,
    }

    /// <summary>
    /// Material of the screen ripple; may be left empty, then only the state runs.
    /// </summary>
    [SerializeField]
    private Material m_material = null;

    private float m_strength;
    private float m_time;
    private float m_elapsed;
    private bool m_loop;

    public bool IsPlay { get; private set; }
    public PlayType Type { get; private set; }
    /// <summary>
    /// World point the ring spreads from.
    /// </summary>
    public Vector3 Center { get; private set; }
    public Color Color { get; private set; }
    /// <summary>
    /// Width of the ring, as a share of the screen height.
    /// </summary>
    public float Width { get; private set; }
    /// <summary>
    /// Rings in one ripple.
    /// </summary>
    public float Waves { get; private set; }
    /// <summary>
    /// How far the ring has spread, 0 to 1.
    /// </summary>
    public float Radius { get; private set; }
    /// <summary>
    /// Current strength: the given strength at the start, 0 when the ring has spread.
    /// </summary>
    public float Strength { get; private set; }

    /// <summary>
    /// One ripple of one ring from worldPos, spreading over time seconds.
    /// </summary>
    public void Play(PlayType type, Vector3 worldPos, Color color, float strength, float width, float time)
    {
        start(type, worldPos, color, strength, width, time, 1f, false);
    }

    /// <summary>
    /// Ripples of waves rings from worldPos, each spreading over time seconds, one after another
    /// until PlayLoopEnd.
    /// </summary>
    public void PlayLoop(PlayType type, Vector3 worldPos, Color color, float strength, float width, float time, float waves)
    {
        start(type, worldPos, color, strength, width, time, waves, true);
    }

    /// <summary>
    /// Ends the loop; the running ripple spreads out.
    /// </summary>
    public void PlayLoopEnd()
    {
        m_loop = false;
    }

    /// <summary>
    /// Clears any ripple at once.
    /// </summary>
    public void PlayEnd()
    {
        m_loop = false;
        IsPlay = false;
        Strength = 0f;
        apply();
    }

    private void start(PlayType type, Vector3 worldPos, Color color, float strength, float width, float time, float waves, bool loop)
    {
        Type = type;
        Center = worldPos;
        Color = color;
        Width = width;
        Waves = waves;
        m_strength = strength;
        m_time = time;
        m_loop = loop;
        m_elapsed = 0f;
        Radius = 0f;
        Strength = strength;
        IsPlay = true;
        apply();
    }

    private void Update()
    {
        if (!IsPlay)
        {
            return;
        }

        m_elapsed += Time.deltaTime;
        if (m_elapsed >= m_time)
        {
            if (m_loop)
            {
                m_elapsed = 0f;
            }
            else
            {
                PlayEnd();
                return;
            }
        }

        Radius = m_elapsed / m_time;
        Strength = m_strength * (1f - Radius);
        apply();
    }

    private void apply()
    {
        if (m_material == null)
        {
            return;
        }

        m_material.SetVector("_RippleCenter", CameraManager.Instance.TargetCamara.WorldToViewportPoint(Center));
        m_material.SetColor("_RippleColor", Color);
        m_material.SetFloat("_RippleStrength", Strength);
        m_material.SetFloat("_RippleRadius", Radius);
        m_material.SetFloat("_RippleWidth", Width);
        m_material.SetFloat("_RippleWaves", Waves);
        m_material.SetFloat("_RippleFlip", Type == PlayType.Flip ? 1f : 0f);
    }
}
