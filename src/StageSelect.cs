/*
 * Stage-select screen setup and button supervision. Open enables the camera, loads the scene and
 * records a sound-effect index and a first-mode flag in static fields. With index -1, Start exits
 * the fade at once and does not call SetUp on the buttons. Otherwise SeWait waits for that sound
 * effect and the fade, then calls SetUp on each button. Update disables the shared selector while
 * any button is animating and re-enables it once all are back to Normal.
 */
using GarraLix;

using UnityEngine;
using GarraLix.AB;
using GarraLix.Audio;
using GarraLix.Scene;

public class StageSelect : MonoBehaviour
{
	[SerializeField]
	private StageSelectButton[] m_stageButton = null;

	[SerializeField]
	private VButtonSelector m_vButtonSelector = null;

	private static int m_waitSeIndex = -1;
	private static bool m_firstMode = false;

	[SerializeField]
	private Transform m_effectParent = null;

	private Effect m_effect = null;

	public static void Open(int waitSeIndex, bool firstMode = false)
	{
		SingletonMonoBehaviour<GameMain>.Instance.SetCameraActive(true);
		AssetBundleUtility.AssetBundleLoadScene("StageSelect", true);
		m_waitSeIndex = waitSeIndex;
		m_firstMode = firstMode;
	}

	private void Start()
	{
		if (m_waitSeIndex == -1)
		{
			Fade.Instance.Exit();
		}
		else
		{
			EventInvoker.Instance.AddCoroutineParallel(SeWait(m_waitSeIndex));
		}
		
		// Keeps the result BGM if it is already playing; otherwise it switches to the temple BGM.
		if (AudioManager.Instance.GetPlayBgmId() != (int)GarraLix.Audio.BGM_ID.RESULT)
		{
			AudioManager.Instance.PlayBgm(GarraLix.Audio.BGM_ID.TEMPLE);
		}

		GameObject temple = SingletonMonoBehaviour<PrefabManager>.Instance.GetEffectPrefab( 1054 );
		if (temple != null)
		{
			GameObject effectObject = Instantiate( temple, Vector3.zero, Quaternion.identity, m_effectParent);
			effectObject.gameObject.transform.localPosition = new Vector3(0.0f, -1.0f, 10.0f);
			effectObject.gameObject.transform.localScale = new Vector3(0.8f, 2.0f, 3.0f);
			AssetBundleManager.FindParticleShader(effectObject);
		}
	}

	private void Update()
	{
		bool mode = false;

		// In first mode, the first button is pushed automatically on the first frame, and the flag
		// is cleared so it happens once.
		if (m_firstMode)
		{
			AudioManager.Instance.PlaySe(SE_ID.DETERMINATION);
			m_stageButton[0].NextStage();
			m_firstMode = false;
		}

		for (int i = 0; i < m_stageButton.Length; ++i)
		{
			if (m_stageButton[i].Mode != StageSelectButton.ButtonMode.Normal)
			{
				m_vButtonSelector.SetActive(false);
				mode = true;
				break;
			}
		}

		// Re-enables the selector only when no button is animating and it is not already on.
		if (!mode && !m_vButtonSelector.IsActive)
		{
			m_vButtonSelector.SetActive(true);
		}
	}

	// SEを待つ
	private System.Collections.IEnumerator SeWait(int waitSeIndex)
	{
		while (AudioManager.Instance.IsPlaySe(waitSeIndex))
		{
			yield return null;
		}

		Fade.Instance.Exit();

		while (Fade.Instance.IsPlay())
		{
			yield return null;
		}

		// Button intro animations begin only after the fade has finished.
		for (int i = 0; i < m_stageButton.Length; ++i)
		{
			m_stageButton[i].SetUp();
		}
		yield return null;
	}
}
