using System;
using UnityEngine;
using UnityEngine.UI;

namespace GarraLix
{
    /// <summary>
    /// Full-screen fader. Every fade is one run of cover (tween to a full colour), the covered
    /// callback, an optional hold until Exit, and uncover (tween to clear) with the end callback.
    /// Runs on unscaled time, so it also works while Time.timeScale is 0.
    /// </summary>
    public class Fade : SingletonMonoBehaviour<Fade>
    {
        private enum Step
        {
            None,
            Cover,
            Hold,
            Uncover,
        }

        /// <summary>
        /// Seconds the flash takes to reach white and to clear again.
        /// </summary>
        private const float FLASH_IN_TIME = 0.1f;
        private const float FLASH_OUT_TIME = 0.4f;

        /// <summary>
        /// Full-screen cover.
        /// </summary>
        [SerializeField]
        private Image m_image = null;

        /// <summary>
        /// Circle that grows over the screen in PlayCircleFade (a round sprite on the same canvas).
        /// </summary>
        [SerializeField]
        private Image m_circle = null;

        private Step m_step = Step.None;
        private Color m_from;
        private Color m_to;
        private float m_coverTime;
        private float m_uncoverTime;
        private float m_elapsed;
        private bool m_hold;
        private bool m_exit;
        private bool m_isCircle;
        private Vector2 m_circlePos;
        private Action m_onCovered;
        private Action m_onEnd;

        /// <summary>
        /// True from the start of a fade until it has cleared, including while it is held.
        /// </summary>
        public bool IsPlay()
        {
            return m_step != Step.None;
        }

        /// <summary>
        /// Releases a held fade: it clears and then calls its end callback. Called before the cover
        /// is complete, the fade clears as soon as it is.
        /// </summary>
        public void Exit()
        {
            if (m_step == Step.Cover || m_step == Step.Hold)
            {
                m_exit = true;
            }
        }

        /// <summary>
        /// Turns the screen black at once and holds it until Exit, which clears it over time.
        /// </summary>
        public void PlayBlackOutManual(float time)
        {
            play(Color.black, Color.black, 0f, time, null, true, null);
        }

        /// <summary>
        /// Clears the screen from black over time, then calls onEnd.
        /// </summary>
        public void PlayBlackOutAuto(Action onEnd, float time)
        {
            play(Color.black, Color.black, 0f, time, null, false, onEnd);
        }

        /// <summary>
        /// Covers the screen with color over time, calls onCovered, holds until Exit, clears over
        /// time and calls onEnd. default(Color) means black. flag is accepted for the callers; no
        /// behaviour depends on it.
        /// </summary>
        public bool PlayManual(Action onCovered, Action onEnd = null, float time = 1f, Color color = default(Color), bool flag = false)
        {
            play(currentColor(color), coverColor(color), time, time, onCovered, true, onEnd);
            return true;
        }

        /// <summary>
        /// Same as PlayManual but clears by itself once covered. Refused (false) while another
        /// fade plays.
        /// </summary>
        public bool PlayAuto(Action onCovered, Action onEnd = null, float time = 1f, Color color = default(Color), bool flag = false)
        {
            if (IsPlay())
            {
                return false;
            }

            play(currentColor(color), coverColor(color), time, time, onCovered, false, onEnd);
            return true;
        }

        /// <summary>
        /// White flash; onPeak runs when the screen is fully white. A held fade, or one whose
        /// callbacks are still to come, is not replaced: onPeak runs at once and that fade goes on.
        /// </summary>
        public void PlayFlash(Action onPeak = null)
        {
            if (m_step == Step.Hold || m_onCovered != null || m_onEnd != null)
            {
                if (onPeak != null)
                {
                    onPeak();
                }
                return;
            }

            play(currentColor(Color.white), Color.white, FLASH_IN_TIME, FLASH_OUT_TIME, onPeak, false, null);
        }

        /// <summary>
        /// A circle of color grows from screenPos until it covers the screen, then onEnd. The
        /// screen stays covered until the next fade or Exit.
        /// </summary>
        public void PlayCircleFade(Vector2 screenPos, Action onEnd, float time, Color color)
        {
            play(currentColor(color), coverColor(color), time, time, onEnd, true, null);
            m_isCircle = true;
            m_circlePos = screenPos;
            m_circle.color = coverColor(color);
            m_circle.enabled = true;
            updateCircle(0f);
        }

        /// <summary>
        /// Turns the cover to color over time, then onEnd. The screen stays covered until the next
        /// fade or Exit.
        /// </summary>
        public void ChangeColor(Color color, Action onEnd, float time)
        {
            play(currentColor(color), coverColor(color), time, time, onEnd, true, null);
        }

        /// <summary>
        /// Starts a fade in place of any running one.
        /// </summary>
        private void play(Color from, Color to, float coverTime, float uncoverTime, Action onCovered, bool hold, Action onEnd)
        {
            m_step = Step.Cover;
            m_from = from;
            m_to = to;
            m_coverTime = coverTime;
            m_uncoverTime = uncoverTime;
            m_elapsed = 0f;
            m_hold = hold;
            m_exit = false;
            hideCircle();
            m_onCovered = onCovered;
            m_onEnd = onEnd;
            m_image.color = from;
            m_image.enabled = true;
        }

        /// <summary>
        /// Full cover colour; default(Color) (alpha 0) is black.
        /// </summary>
        private static Color coverColor(Color color)
        {
            return color.a == 0f ? Color.black : new Color(color.r, color.g, color.b, 1f);
        }

        /// <summary>
        /// Start of a new cover: the colour showing now, or the new colour still clear.
        /// </summary>
        private Color currentColor(Color color)
        {
            if (m_image.enabled)
            {
                return m_image.color;
            }

            Color from = coverColor(color);
            from.a = 0f;
            return from;
        }

        /// <summary>
        /// Only PlayCircleFade shows the circle, so only it needs m_circle set.
        /// </summary>
        private void hideCircle()
        {
            if (m_isCircle)
            {
                m_circle.enabled = false;
                m_isCircle = false;
            }
        }

        private void updateCircle(float rate)
        {
            // The circle's radius reaches the farthest screen corner, e.g. the centre of a
            // 1920x1080 screen needs about 1101 pixels.
            float radius = new Vector2(
                Mathf.Max(m_circlePos.x, Screen.width - m_circlePos.x),
                Mathf.Max(m_circlePos.y, Screen.height - m_circlePos.y)).magnitude;
            m_circle.rectTransform.position = m_circlePos;
            m_circle.rectTransform.sizeDelta = Vector2.one * radius * 2f * rate;
        }

        private void Update()
        {
            if (m_step == Step.None || (m_step == Step.Hold && !m_exit))
            {
                return;
            }

            if (m_step == Step.Hold)
            {
                m_step = Step.Uncover;
                m_elapsed = 0f;
                m_from = m_image.color;
            }

            m_elapsed += Time.unscaledDeltaTime;

            if (m_step == Step.Cover)
            {
                float rate = m_coverTime <= 0f ? 1f : Mathf.Clamp01(m_elapsed / m_coverTime);
                if (m_isCircle)
                {
                    updateCircle(rate);
                }
                else
                {
                    m_image.color = Color.Lerp(m_from, m_to, rate);
                }

                if (rate < 1f)
                {
                    return;
                }

                m_image.color = m_to;
                hideCircle();
                // The next step is set before the callback, so a callback may start another fade
                // or call Exit.
                m_step = m_hold && !m_exit ? Step.Hold : Step.Uncover;
                m_elapsed = 0f;
                m_from = m_to;
                var onCovered = m_onCovered;
                m_onCovered = null;
                if (onCovered != null)
                {
                    onCovered();
                }
            }
            else
            {
                float rate = m_uncoverTime <= 0f ? 1f : Mathf.Clamp01(m_elapsed / m_uncoverTime);
                m_image.color = Color.Lerp(m_from, new Color(m_from.r, m_from.g, m_from.b, 0f), rate);
                if (rate < 1f)
                {
                    return;
                }

                m_image.enabled = false;
                m_step = Step.None;
                var onEnd = m_onEnd;
                m_onEnd = null;
                if (onEnd != null)
                {
                    onEnd();
                }
            }
        }
    }
}
