/*
 * Drives the title screen. Start resets play state, shows the logo set for the current language
 * and one random left and right image, and points the button selector at the cursor group for the
 * current platform. Update replays the logo animation every five seconds and, after 60 idle
 * seconds on the Title scene, fades into the opening demo. Each Push handler starts one blinking
 * animation, disables the selector and stores a callback. Update runs that callback once the
 * animation's IsAction turns false, and while m_targetAnim is set, further presses are ignored.
 */
using GarraLix;
using GarraLix.AB;
using GarraLix.Audio;
using GarraLix.CommonInput;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Title : MonoBehaviour
{
    // データ.
    #region 変数
    BlinkingAnimation       m_targetAnim;
    /// <summary>
    /// Pending action paired with m_targetAnim. Update runs it once the animation stops, and it
    /// re-enables the selector before opening the next screen.
    /// </summary>
    Action                  m_nextCallback;

    [SerializeField] GarraLix.VButtonSelector      m_vButtonSelector;
    [SerializeField] List<GarraLix.VButton>        m_vButtonSelectorStart;
    [SerializeField] GarraLix.VButton[]            m_debugButtons;
    /// <summary>
    /// Filled in Start from the active cursor group's children in hierarchy order. The Push
    /// handlers read indices 0 to 4, so that group needs at least five BlinkingAnimation
    /// components.
    /// </summary>
    List<BlinkingAnimation>     m_blingAnim             = new List<BlinkingAnimation>();

    /// <summary>
    /// Seconds without stick or listed button input. Reaching 60 starts the demo, and any input
    /// resets it to zero.
    /// </summary>
    float                       m_second                = 0;
    /// <summary>
    /// Seconds since the logo animation last restarted. At 5 it wraps to zero and the logo plays
    /// again.
    /// </summary>
    float                       m_logo_second           = 0;

    GarraLix.VButton      m_vButton;

    [SerializeField] Text                                m_debugText;
    [SerializeField] Animator                            m_logoAnime;
    [SerializeField]List<RuntimeAnimatorController>      m_logoAnimeController = new List<RuntimeAnimatorController>();
    [SerializeField] Sprite                              m_changeSprite;

    [SerializeField] List<GameObject>                    m_logoJP = new List<GameObject>();
    [SerializeField] List<GameObject>                    m_logoEN = new List<GameObject>();
    [SerializeField] List<Image>                         m_leftImage = new List<Image>();
    [SerializeField] List<Image>                         m_rightImage = new List<Image>();
    /// <summary>
    /// Read once in Start. The value 0 keeps the Japanese logos and the LogoJp state, and any other
    /// value keeps the English ones.
    /// </summary>
    int m_languageIndex;

    [SerializeField] List<GameObject> m_cursorObjects = new List<GameObject>();

    [SerializeField]GameObject m_LFimageObject;
    #endregion

    /// <summary>
    /// Clears tutorial data before loading the Title scene through the asset bundle loader, either
    /// asynchronously or directly.
    /// </summary>
    public static void Open(bool isAsync = false)
	{
		Tutorial.TutorialDataDelete();

		if (isAsync)
			AssetBundleUtility.AssetBundleLoadSceneAsync("Title", true);
		else
			AssetBundleUtility.AssetBundleLoadScene("Title", true);
	}
	void Start()
    {
        for (int i=0; i < m_debugButtons.Length; i++)
        {
            m_debugButtons[i].SetEnabled(false);
            m_debugButtons[i].gameObject.SetActive(false);        
        }
        m_debugText.gameObject.SetActive(false);
        // Only the logo pair for the other language is hidden, so both m_logoJP and m_logoEN need
        // two entries.
        m_languageIndex = LanguageManager.GetLanguage();
        if (m_languageIndex==0)
        {
            m_logoEN[0].gameObject.SetActive(false);
            m_logoEN[1].gameObject.SetActive(false);           
        }
        else
        {
            m_logoJP[0].gameObject.SetActive(false);         
            m_logoJP[1].gameObject.SetActive(false);
        }
        m_logoAnime.runtimeAnimatorController = m_logoAnimeController[0];
        
        for (int i = 0; i < m_leftImage.Count; i++)
        {
            m_leftImage[i].enabled = false;
        }
        for (int i = 0; i < m_rightImage.Count; i++)
        {
            m_rightImage[i].enabled = false;
        }
        
        // The integer Random.Range excludes its upper bound, so with three images this yields 0, 1
        // or 2. With an empty list it returns 0 and the Count check skips enabling anything.
        int rangeLeft = UnityEngine.Random.Range(0, m_leftImage.Count);
        if (m_leftImage.Count > 0 && rangeLeft <= m_leftImage.Count - 1)
        {
            m_leftImage[rangeLeft].enabled = true;
        }
        int rangeRight = UnityEngine.Random.Range(0, m_rightImage.Count);
        if (m_rightImage.Count > 0 && rangeRight <= m_rightImage.Count-1)
        {
            m_rightImage[rangeRight].enabled = true;
        }
        InputManager.Instance.SetLoackMode(false);

		SaveData.ResetPlaySaveData();

		AssetBundleUtility.DestroyPlayerAsset();

		Fade.Instance.Exit();

		AudioManager.Instance.StopSeAll();
		AudioManager.Instance.PlayBgm(BGM_ID.TITLE);
		GameMain.Instance.SetCameraActive(true);

		SaveData.NotCarryOverDataInitialize();

        // 未セーブ.
        SaveData.m_slotNumber = -1;

        // Platform 0 uses cursor group 0 and start button 0, and any other platform uses index 1
        // for both before the selector restarts on that group.
        if (GameMain.Instance.PlatformNumber == 0)
        {
            m_cursorObjects[0].SetActive(true);
            m_cursorObjects[1].SetActive(false);
            m_vButtonSelector.EntryButton = m_vButtonSelectorStart[0];
            m_vButtonSelector.Restart(m_cursorObjects[0]); 
        }
        else
        {
            m_cursorObjects[0].SetActive(false);
            m_cursorObjects[1].SetActive(true);
            m_vButtonSelector.EntryButton = m_vButtonSelectorStart[1];
            m_vButtonSelector.Restart(m_cursorObjects[1]);
        }

        m_blingAnim.Clear();
        // Rebuilds the animation list from the cursor group chosen by PlatformNumber, after
        // clearing entries from any earlier Start.
        BlinkingAnimation[] tempBlink = m_cursorObjects[GameMain.Instance.PlatformNumber].GetComponentsInChildren<BlinkingAnimation>();
        for (int i = 0; i < tempBlink.Length; i++)
        {
            m_blingAnim.Add(tempBlink[i]);
        }
    }
	
	void Update()
    {
        // 点滅アニメーション.
        if (m_targetAnim != null && m_targetAnim.IsAction == false)
        {
            // This fires in the first frame the pending animation reports IsAction as false.
            // m_targetAnim is then cleared so the Push handlers accept presses again.
            if (m_nextCallback != null)
                m_nextCallback();

            m_targetAnim = null;
        }

        m_logo_second += Time.deltaTime;
        // Restarts the language's logo state on layer 0 from normalized time 0 every five seconds.
        if (m_logo_second >= 5.0f)
        {
            m_logo_second = 0.0f;
            m_logoAnime.Play(m_languageIndex == 0? "LogoJp": "LogoEng" ,0,0);
        }

        // デモ.
        if (GarraLix.Scene.SceneManager.Instance.GetCurrentSceneName() == "Title" &&
			// Joystickが動いていないかつ
			InputManager.Instance.GetVerticalPow(0, false) == 0.0f &&
            InputManager.Instance.GetHorizontalPow(0, false) == 0.0f &&

            // ボタンがおされていないかつ
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.A) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.A) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.B) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.B) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.X) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.X) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.Y) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.Y) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.L) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.L) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.R) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.R) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.ZL) == false &&
            InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.ZL) == false &&
            InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.ZR) == false &&
             InputManager.Instance.Keep(GarraLix.CommonInput.ButtonType.ZR) == false   )
        {
            // The timer only grows while the scene manager reports Title as current and no stick
            // or listed button is active. At 60 frames per second that takes roughly 3600 quiet
            // frames.
            m_second += Time.deltaTime;
            if (m_second >= 60.0f)
            {
                m_second = 0.0f;
                // Fades out over 2 seconds, then opens the opening demo from the fade callback.
                Fade.Instance.PlayManual(() =>
                {
                    Opening.Open();
                }, null, 2.0f);
            }
        }
        else
        {
            // Any input, or a different current scene, restarts the idle count.
            m_second = 0.0f;
        }
    }

    public void PushNewGame()
    {
        // Ignores the press while another item's animation is still pending, so only one callback
        // is queued at a time.
        if (m_targetAnim != null)
            return;

        m_targetAnim = m_blingAnim[0];
        m_targetAnim.StartAnim();
        // The selector stays disabled until the callback runs, so no other item can be chosen
        // during the blink.
        m_vButtonSelector.SetActive(false);
        // Deferred until Update sees the animation end, then opens difficulty selection.
        m_nextCallback = () =>
        {
            m_vButtonSelector.SetActive(true);
            SelectDifficulty.Open(false);
        };
    }

    public void PushLoad()
    {
        if (m_targetAnim != null)
            return;

        m_targetAnim = m_blingAnim[1];
        m_targetAnim.StartAnim();
        m_vButtonSelector.SetActive(false);
        m_nextCallback = () =>
        {
            m_vButtonSelector.SetActive(true);
            // Opens the data window in load mode after the blink finishes.
            DataWindow.LoadOpen(null);
        };
    }

    public void PushOption()
    {
        if (m_targetAnim != null)
            return;

        m_targetAnim = m_blingAnim[2];
        m_targetAnim.StartAnim();
        m_vButtonSelector.SetActive(false);
        m_nextCallback = () =>
        {
            m_vButtonSelector.SetActive(true);
            // Opens the options screen once the blink has finished.
            Option.Open(null);
        };
    }

    public void PushCopyright()
    {
        if (m_targetAnim != null)
            return;

        m_targetAnim = m_blingAnim[3];
        m_targetAnim.StartAnim();
        m_vButtonSelector.SetActive(false);
        m_nextCallback = () =>
        {
            m_vButtonSelector.SetActive(true);
            Copyright.Open();
        };
    }

    public void PushExit()
    {
        if (m_targetAnim != null)
            return;

        m_targetAnim = m_blingAnim[4];
        m_targetAnim.StartAnim();
        m_vButtonSelector.SetActive(false);
        m_nextCallback = () =>
        {
            m_vButtonSelector.SetActive(true);
            // Quits the application once the exit item's blink has finished.
            Application.Quit();
        };
    }
}
