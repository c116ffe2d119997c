/*
 * Difficulty picker opened from stage select. Open stores its arguments in static fields before
 * loading the scene, so the new instance reads them later. Update refreshes the description for
 * the highlighted button and closes on B. Decision writes the difficulty into new save data and
 * starts a blink animation. Once that animation stops, Update fades out, resets any running
 * battle, enables the camera and opens character select, storing the orbiting-play flag in the
 * save.
 */
using GarraLix;

using System;

using UnityEngine;
using UnityEngine.UI;
using GarraLix.AB;
using GarraLix.CommonInput;
using SaveDataManager = GarraLix.SaveData;
using GarraLix.Audio;
using GarraLix.Scene;

// ステージ選択で難易度を設定するやつ
public class SelectDifficulty : MonoBehaviour
{
	private static readonly string m_sceneName = "SelectDifficulty";

	[SerializeField]
	private VButton m_casualButton = null;

	[SerializeField]
	private VButton m_normalButton = null;

	[SerializeField]
	private VButton m_pharaohButton = null;

	[SerializeField]
	private Text m_descriptionText = null;

	[SerializeField]
	private BlinkingAnimation[] m_blingAnim;

	private BlinkingAnimation m_targetAnim;

	[SerializeField]
	private VButtonSelector m_vButtonSelector = null;

	private bool m_exit = false;

	private readonly int CANCEL_SE = 3;

	private static bool m_isOrbitingPlay = false;
	public static int m_debugStartStageNo = 0;

	public static void Open(bool isOrbitingPlay = false, int debugStartStageNo = 0)
	{

		m_isOrbitingPlay = isOrbitingPlay;
		m_debugStartStageNo = debugStartStageNo;

		AssetBundleUtility.AssetBundleLoadScene(m_sceneName, false);
	}

	public void Close()
	{
		SceneManager.Instance.PopScene();
	}

	// Use this for initialization
	void Start ()
	{
		// Pharaoh stays locked until the option save data marks it unlocked.
		if (!SaveDataManager.m_optionSaveData.m_unlockPharaoh)
		{
			m_pharaohButton.SetLock(true);
		}
	}

	private VButton m_vButton;
	private static Action oc;

	// Update is called once per frame
	void Update ()
	{
		// Runs before the m_exit early return, so the chosen difficulty still completes after
		// input is disabled.
		if (m_targetAnim != null)
		{
			if (!m_targetAnim.IsAction)
			{
				// Cleared at once so the fade starts only once per decision.
				m_targetAnim = null;
				m_vButtonSelector.SetActive(true);
				Fade.Instance.PlayManual(() =>
				{
					if (BattleManager.IsInstance)
					{
						BattleManager.Instance.restartAll();
						BattleManager.Instance.stopBattleCharaAll();
					}

					GameMain.Instance.SetCameraActive(true);

					SaveDataManager.m_playSaveData.m_isOrbitingPlay = m_isOrbitingPlay;

					CharacterSelect.Open(false);
				});
			}
		}

		// Once a difficulty is chosen, description updates and B-cancel stop.
		if (m_exit)
		{
			return;
		}

		if (m_casualButton.IsActive)
		{
			m_descriptionText.text = LocalizeManager.Instance.GetText(20005);
		}
		else if (m_normalButton.IsActive)
		{
			m_descriptionText.text = LocalizeManager.Instance.GetText(20006);
		}
		else if (m_pharaohButton.IsActive)
		{
			m_descriptionText.text = LocalizeManager.Instance.GetText(20008);
		}

		if (InputManager.Instance.Just(ButtonType.B))
		{
			AudioManager.Instance.PlaySe(CANCEL_SE);
			Close();
		}
	}

	public void Decision(int type)
	{
		SaveDataManager.CreateNewSaveData();
		// type also indexes m_blingAnim, so it must be within that array's range.
		SaveDataManager.m_playSaveData.m_difficultyType = (byte)type;

		

		m_targetAnim = m_blingAnim[type];
		m_targetAnim.StartAnim();
		m_vButtonSelector.SetActive(false);
		m_exit = true;
	}
}
