/*
 * A selectable UI button in a grid of VButtons linked through four serialized neighbour
 * references. SetActive shows selection by switching the Image between the on and off sprites.
 * SetLock shows a lock overlay and blocks navigation into the button. The Next methods return the
 * neighbour a selector should move to, or null when the move is refused. Click fires the
 * serialized UnityEvent only on the selected button and, like navigation, does nothing while Fade
 * reports IsPlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GarraLix
{
    /// <remarks>
    /// 使用時にImageアタッチを忘れないこと！
    /// </remarks> 
    [RequireComponent(typeof(Image))]
    public class VButton : MonoBehaviour
    {
        [SerializeField]
        VButton m_nextUp = null;
        [SerializeField]
        VButton m_nextDown = null;
        [SerializeField]
        VButton m_nextRight = null;
        [SerializeField]
        VButton m_nextLeft = null;
        [SerializeField]
        Sprite m_on = null;
        [SerializeField]
        Sprite m_off = null;
        [SerializeField]
        Image m_lockImg = null;

        [SerializeField]
        Image m_img = null;

        [SerializeField]
        Image m_linkImg = null;

        public string m_parentScene { get; private set; }
        public bool IsActive { get; private set; }
        public bool IsLock { get; private set; }

        [SerializeField]
        UnityEvent m_event = null;

        public void Awake()
        {
            // Replaces any Inspector value with the Image on this object. raycastTarget is turned
            // off so UI raycasts ignore this Image.
            m_img = GetComponent<Image>();

            if (m_img != null)
            {
                m_img.raycastTarget = false;
            }
        }

        public void Click()
        {
            if (!IsControl())
            {
                return;
            }

            // IsActive means this button is currently selected, so only the highlighted button
            // fires its event.
            if (IsActive && m_event != null)
            {
                m_event.Invoke();
            }
        }

        public void SetActive(bool active)
        {
            if (m_img != null)
            {
                if (active)
                {
                    // A missing sprite hides the Image instead of showing it with no sprite;
                    // m_linkImg is shown only while the button is selected.
                    m_img.enabled = (m_on != null) ? true : false;
                    m_img.sprite = m_on;

                    if (m_linkImg)
                    {
                        m_linkImg.enabled = true;
                    }
                }
                else if (!active)
                {
                    m_img.enabled = (m_off != null) ? true : false;
                    m_img.sprite = m_off;

                    if (m_linkImg)
                    {
                        m_linkImg.enabled = false;
                    }
                }
            }

            // Stored even when there is no Image, so selection still works for a button without
            // visuals.
            IsActive = active;
        }

        public void SetLock(bool lockMode)
        {
            IsLock = lockMode;

            // The overlay is toggled only when its state differs. IsLock is set whether or not an
            // overlay exists.
            if (m_lockImg != null &&
                m_lockImg.gameObject.activeSelf != lockMode)
            {
                m_lockImg.gameObject.SetActive(lockMode);
            }
        }

        /// <summary>
        /// Returns null while Fade is playing, when no right neighbour is set, or when that
        /// neighbour is locked or its component is disabled. NextLeft, NextDown and NextUp apply
        /// the same checks to their own links.
        /// </summary>
        public VButton NextRight()
        {
            if (!IsControl())
            {
                return null;
            }

            if (m_nextRight != null)
            {
                if (m_nextRight.IsLock ||
                    !m_nextRight.IsEnabled())
                {
                    return null;
                }
            }

            return m_nextRight;
        }

        public VButton NextLeft()
        {
            if (!IsControl())
            {
                return null;
            }

            if (m_nextLeft != null)
            {
                if (m_nextLeft.IsLock ||
                    !m_nextLeft.IsEnabled())
                {
                    return null;
                }
            }

            return m_nextLeft;
        }

        public VButton NextDown()
        {
            if (!IsControl())
            {
                return null;
            }

            if (m_nextDown != null)
            {
                if (m_nextDown.IsLock ||
                    !m_nextDown.IsEnabled())
                {
                    return null;
                }
            }

            return m_nextDown;
        }

        public VButton NextUp()
        {
            if (!IsControl())
            {
                return null;
            }

            if (m_nextUp != null)
            {
                if (m_nextUp.IsLock ||
                    !m_nextUp.IsEnabled())
                {
                    return null;
                }
            }

            return m_nextUp;
        }

        public void ChangeOffSprite(Sprite sprite)
        {
            m_off = sprite;

            // Reapplies the current state so the new sprite shows at once.
            SetActive(IsActive);
        }

        public void ChangeOnSprite(Sprite sprite)
        {
            m_on = sprite;

            SetActive(IsActive);
        }

        bool IsControl()
        {
            if (SingletonMonoBehaviour<Fade>.Instance.IsPlay())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the MonoBehaviour enabled flag; neighbours use it to refuse navigation into this
        /// button.
        /// </summary>
        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool flag)
        {
            enabled = flag;
        }
    }
}
