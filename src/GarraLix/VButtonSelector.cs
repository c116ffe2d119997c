/*
 * Moves the selection between the VButtons under this object using pad or keyboard input. Restart
 * marks the entry button as selected and every other button as unselected. Each frame, Update asks
 * the selected button for a neighbour in the pressed direction, moves the selection and plays a
 * select sound; when no move happens, it clicks the selected button on A. Input is handled only
 * while this object's scene is SceneManager's current scene, no Fade is playing and the selector
 * is active.
 */
using GarraLix.Scene;
using UnityEngine;
using GarraLix.CommonInput;
using GarraLix.Audio;

namespace GarraLix
{
    public class VButtonSelector : MonoBehaviour
    {
        [SerializeField]
        private VButton m_entryButton = null;
        public VButton EntryButton { set { m_entryButton = value; } }

        /// <summary>
        /// Axis threshold for both directions: with 0.8, a value above 0.8 or below -0.8 counts as
        /// a press.
        /// </summary>
        [SerializeField]
        float m_successStickPow = 0.8f;

        [SerializeField]
        
        bool m_playSe = true;

        readonly int SELECT_SE = 1;
        readonly int DECISION_SE = 2;

        public bool DecisionSeNotPlay { set { m_decisionSeNotPlay = value; } }
        /// <summary>
        /// Mutes only the decision sound; m_playSe mutes both sounds.
        /// </summary>
        private bool m_decisionSeNotPlay = false;

        VButton[] m_childButton;
        VButton m_select = null;
               
        /// <summary>
        /// 親となるシーン名の取得
        /// </summary>
        public string m_parentScene { get; private set; }
        public bool IsActive { get; private set; }

        void Awake()
        {
            // Set once here and compared with SceneManager.GetCurrentSceneName, so a selector in a
            // scene below another stacked scene ignores input.
            m_parentScene = gameObject.scene.name;
        }

        void Start()
        {
            Restart();
        }

        public VButton GetSelectVButton()
        {
            return m_select;
        }

        void Restart()
        {
            // IsActive and m_select change only if the entry button is among the children.
            // Otherwise the previous selection is kept, while every button found is shown as
            // unselected.
            m_childButton = gameObject.transform.GetComponentsInChildren<VButton>();

            if (m_childButton == null)
            {
                return;
            }

            for (int i = 0; i < m_childButton.Length; i++)
            {
                if (m_entryButton != m_childButton[i])
                {
                    m_childButton[i].SetActive(false);
                }
                else
                {
                    m_childButton[i].SetActive(true);
                    IsActive = true;
                    m_select = m_childButton[i];
                }
            }
        }

        void Update()
        {
            if (SceneManager.Instance.GetCurrentSceneName() !=
            m_parentScene)
            {
                return;
            }

            if (SingletonMonoBehaviour<Fade>.Instance.IsPlay())
            {
                return;
            }

            if (m_select == null || !IsActive)
            {
                return;
            }

            VButton nextSelect = null;
            // Directions are checked in a fixed order (right, left, up, down), and only the first
            // that passes is used. Example with a threshold of 0.8: a horizontal value of 0.9
            // picks NextRight even if the vertical value is also 0.9. A horizontal value of 0.5
            // with a vertical value of -0.85 picks NextDown.
            if (SingletonMonoBehaviour<InputManager>.Instance.HorizontalAxisJust(0) >
                m_successStickPow)
            {
                nextSelect = m_select.NextRight();
            }
            else if (SingletonMonoBehaviour<InputManager>.Instance.HorizontalAxisJust(0) <
                -m_successStickPow)
            {
                nextSelect = m_select.NextLeft();
            }
            else if (SingletonMonoBehaviour<InputManager>.Instance.VerticalAxisJust(0) >
                m_successStickPow)
            {
                nextSelect = m_select.NextUp();
            }
            else if (SingletonMonoBehaviour<InputManager>.Instance.VerticalAxisJust(0) <
                -m_successStickPow)
            {
                nextSelect = m_select.NextDown();
            }

            // A refused move (neighbour missing, locked or disabled) leaves nextSelect null and
            // falls through to the confirm check, so A can still register on that frame.
            if (nextSelect != null)
            {
                if (m_playSe)
                {
                    AudioManager.Instance.PlaySe(SELECT_SE);
                }
                m_select.SetActive(false);
                m_select = nextSelect;
                m_select.SetActive(true);
            }
            else
            {
                if (SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.A))
                {
                    if (m_playSe && !m_decisionSeNotPlay)
                    {
                        AudioManager.Instance.PlaySe(DECISION_SE);
                    }
                    // The button fires its event only if its own IsActive is set, which
                    // SetActive(true) ensured when it was selected.
                    m_select.Click();
                }
            }
        }

        public void SetActive(bool active)
        {
            IsActive = active;
        }

        /// <summary>
        /// Same as Restart, but scans obj's children, so the selector can take over buttons under
        /// another object. One of them is selected only if m_entryButton, set through EntryButton,
        /// is among them.
        /// </summary>
        public void Restart(GameObject obj)
        {
            m_childButton = obj.transform.GetComponentsInChildren<VButton>();

            if (m_childButton == null)
            {
                return;
            }

            for (int i = 0; i < m_childButton.Length; i++)
            {
                if (m_entryButton != m_childButton[i])
                {
                    m_childButton[i].SetActive(false);
                }
                else
                {
                    m_childButton[i].SetActive(true);
                    IsActive = true;
                    m_select = m_childButton[i];
                }
            }
        }
    }
}
