/*
 * One stage button on the stage-select screen. A stage is new when it is unlocked, is not stage 1
 * and has not been played yet. A new stage's intro scale animation plays once per flag reset,
 * tracked in the static m_playNewAnim indexed by stage number minus 1, so stage numbers must be 1
 * to 5. Until SetUp runs, a button waiting for its intro stays hidden and locked. Update then
 * moves Mode from NewAnim or PushAnim back to Normal: after the intro it shows the "new" badge,
 * and after a push it starts the stage and records it as played.
 */
using GarraLix.Audio;
using SaveDataManager = GarraLix.SaveData;
using UnityEngine;
using UnityEngine.UI;

public class StageSelectButton : MonoBehaviour
{
	public enum ButtonMode
	{
		Normal,    // アニメーション終わっている
		NewAnim,   // 最初のアニメーション
		PushAnim,  // 選択時のアニメーション
	}

	[SerializeField]
	private int m_stageNo = 0;
	[SerializeField]
	private GameObject m_onParent;
	[SerializeField]
	private Image m_newObject;
	[SerializeField]
	private GarraLix.VButton m_vButton = null;
	[SerializeField]
	private Image m_stageText;

	private bool m_isNew;
	private static bool[] m_playNewAnim = new bool[5];
	private readonly int SET_SE = 72;

	[SerializeField]
	private Image m_targetImage;
	[SerializeField]
	private ScaleAnimation m_scaleAnimation = null;
	[SerializeField]
	private BlinkingAnimation m_okAnim = null;
	[SerializeField]
	private BlinkingAnimation m_defaultAnim = null;

	public ButtonMode Mode { get; private set; }
	private bool m_useNewAnim;

	// Use this for initialization
	void Start ()
	{
		Mode = ButtonMode.Normal;

		// A stage opens once the stage before it was played; stage 1 is always open and never new.
		if (m_stageNo == 1 || SaveDataManager.m_playSaveData.CheckPlayStageNo(m_stageNo - 1))
		{
			ChangeActiveMode(true);
			// For example, stage 3 with stage 2 played but stage 3 not played is unlocked and new.
			bool newFlag = (m_stageNo != 1 && !SaveDataManager.m_playSaveData.CheckPlayStageNo(m_stageNo));
			m_isNew = newFlag;
			m_newObject.enabled = false;
		}
		else
		{
			ChangeActiveMode(false);
		}

		if (m_isNew)
		{
			// When the intro has not played yet, the button is hidden again until SetUp animates
			// it in; otherwise the badge is shown straight away.
			if (!m_playNewAnim[m_stageNo - 1])
			{
				m_useNewAnim = true;
				ChangeActiveMode(false);
			}
			else
			{
				SetNewMode();
				m_useNewAnim = false;
				m_stageText.enabled = m_vButton.IsActive;
			}
		}
	}

	public void SetUp()
	{
		if (m_useNewAnim)
		{
			ChangeActiveMode(true);
			m_stageText.enabled = false;

			m_scaleAnimation.ManualStart();
			Mode = ButtonMode.NewAnim;
			AudioManager.Instance.PlaySe(SET_SE);
			m_stageText.enabled = m_vButton.IsActive;
		}

		if (m_defaultAnim != null)
		{
			m_defaultAnim.StartAnim();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (Mode == ButtonMode.NewAnim)
		{
			if (m_scaleAnimation.IsEnd)
			{
				SetNewMode();
			}
		}
		else if (Mode == ButtonMode.PushAnim)
		{
			if (!m_okAnim.IsAction)
			{
				// Runs only after the OK blink has stopped, so the stage starts once the push
				// animation is done.
				StageConnect.StartConnect(m_stageNo);
				SaveDataManager.m_playSaveData.SetPlayStageNo(m_stageNo);
				Mode = ButtonMode.Normal;
			}
		}
		else 
		{
			// In Normal mode, the stage label is shown only while m_vButton reports active.
			m_stageText.enabled = m_vButton.IsActive;
		}

	}

	private void ChangeActiveMode(bool mode)
	{
		m_vButton.SetLock(!mode);
		m_onParent.SetActive(mode);
	}

	public void NextStage()
	{
		Mode = ButtonMode.PushAnim;

		if (m_defaultAnim != null)
		{
			m_defaultAnim.ResetAnim();
		}

		if (m_okAnim != null)
		{
			m_okAnim.StartAnim();
		}
	}

	private void SetNewMode()
	{
		m_newObject.enabled = true;
		// Marks the intro as played so that later Start calls in this session show the badge
		// without replaying it.
		m_playNewAnim[m_stageNo - 1] = true;
		Mode = ButtonMode.Normal;
	}

	/// <summary>
	/// Clears every intro flag so that new-stage intros play again.
	/// </summary>
	public static void ResetNewMode()
	{
		for (int i = 0; i < m_playNewAnim.Length; ++i)
		{
			m_playNewAnim[i] = false;
		}
	}
}
