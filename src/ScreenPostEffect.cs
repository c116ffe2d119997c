using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen colour effect: a screen overlay tinted in the colour of the effect type, weighted
/// from 0 (off) to 1 (fully applied).
/// </summary>
public class ScreenPostEffect : SingletonMonoBehaviour<ScreenPostEffect>
{
    public enum Type
    {
        /// <summary>
        /// Tint while a boss appears.
        /// </summary>
        DifferentWorld,
        /// <summary>
        /// Darkening (FallSun).
        /// </summary>
        Dim,
    }

    /// <summary>
    /// Full-screen overlay.
    /// </summary>
    [SerializeField]
    private Image m_image = null;

    /// <summary>
    /// Overlay colour of each Type at full weight.
    /// </summary>
    [SerializeField]
    private Color[] m_typeColor = new Color[] { new Color(0.4f, 0f, 0.5f, 0.4f), new Color(0f, 0f, 0f, 0.5f) };

    private float m_targetWeight;
    private float m_time;

    public Type CurrentType { get; private set; }

    /// <summary>
    /// How far the effect is applied, 0 to 1.
    /// </summary>
    public float Weight { get; private set; }

    /// <summary>
    /// Applies type (release false) or releases it (release true) over time frames, from the
    /// weight it has now.
    /// </summary>
    public void Play(Type type, bool release, float time)
    {
        CurrentType = type;
        m_targetWeight = release ? 0f : 1f;
        m_time = time;
    }

    private void Update()
    {
        // A time under one frame changes at once.
        Weight = m_time > 1f ? Mathf.MoveTowards(Weight, m_targetWeight, 1f / m_time) : m_targetWeight;

        var color = m_typeColor[(int)CurrentType];
        color.a *= Weight;
        m_image.color = color;
        m_image.enabled = Weight > 0f;
    }
}
