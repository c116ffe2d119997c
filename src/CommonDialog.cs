/*
 * Shows a modal message dialog by loading the "CommonDialog" scene, with static fields carrying
 * the request from the static Open* methods to the instance that runs inside that scene. An Open*
 * call stores the message, callbacks, dialog type and outsideClose flag, and sets m_use, which
 * makes every later Open* call a no-op until a button is pressed. Start reads the stored type to
 * choose the button group, button sprites and text height, then plays the open sound. Update waits
 * for A or B and pops the scene unless outsideClose is set. It then runs the matching callback,
 * clears both callbacks and releases m_use.
 */
using UnityEngine;
using GarraLix.CommonInput;
using System.Collections.Generic;
using UnityEngine.UI;
using GarraLix.Scene;
using GarraLix.AB;
using System;
using GarraLix.Audio;

public class CommonDialog : MonoBehaviour
{
    /// <summary>
    /// Selects the layout in Start: OkCancel shows the two-button group; Ok and Unlock show the
    /// single-button group, and Unlock also shows the unlock icon and uses the lower text position.
    /// </summary>
    enum DialogType
    {
        OkCancel = 0,
        Ok,
        Unlock,
    }

    readonly int OK_SE = 2;
    readonly int CHANCEL_SE = 3;
    readonly int OPEN_WINDOW_SE = 73;
    readonly int CLOSE_WINDOW_SE = 74;

    /// <summary>
    /// Static so that the instance created by the loaded scene can reach the callbacks passed to
    /// Open. Update clears both after any press, so a callback fires at most once per opening.
    /// </summary>
    static System.Action m_okCallback;
    static System.Action m_chancelCallback;

    /// <summary>
    /// True from Open until a button press is handled in Update; while it is set, OpenOk,
    /// OpenOkCancel and OpenUnlock return without doing anything.
    /// </summary>
    static bool m_use;
    /// <summary>
    /// When true, Update does not pop the dialog scene after a press, so the scene stays loaded
    /// until code outside this class removes it.
    /// </summary>
    static bool m_outsideClose;

    /// <summary>
    /// Set in Start from the dialog type; Update ignores a button whose flag is false, so B does
    /// nothing in Ok and Unlock dialogs.
    /// </summary>
    bool m_useButtonOk;
    bool m_useButtonChancel;

    [SerializeField]
    private Text m_mainMessage;

    [SerializeField]
    private GameObject m_unlockIcon;

    [SerializeField]
    private GameObject m_okChancelParent;

    [SerializeField]
    private GameObject m_okParent;

    [SerializeField]
    private float m_unlockTextPosY = -70f;

    [SerializeField]
    private float m_textPosY = -30f;

    /// <summary>
    /// Indexed only at 0 and 1; which index goes on which button depends on PlatformNumber.
    /// </summary>
    [SerializeField]
    private List<Sprite> m_buttonSprites  = new List<Sprite>();

    /// <summary>
    /// Index 0 is the single button of the Ok and Unlock layouts; indices 1 and 2 are the OK and
    /// Cancel buttons of the OkCancel layout.
    /// </summary>
    [SerializeField]
    private List<Image> m_buttonImageObject = new List<Image>();


    void Start()
    {
        switch (m_dialogType)
        {
            case DialogType.Ok:
                m_useButtonOk = true;
                m_useButtonChancel = false;
                m_okParent.SetActive(true);

                // PlatformNumber 0 puts sprite 0 on the single button; any other value puts sprite
                // 1 there.
                if (GameMain.Instance.PlatformNumber == 0)
                    m_buttonImageObject[0].sprite = m_buttonSprites[0];
                else
                    m_buttonImageObject[0].sprite = m_buttonSprites[1];
                
                m_mainMessage.rectTransform.localPosition = new Vector3(0, m_textPosY, 0);
                break;

            case DialogType.OkCancel:
                m_useButtonOk = true;
                m_useButtonChancel = true;
                m_okChancelParent.SetActive(true);

                // Same rule for the pair: platform 0 gives OK sprite 0 and Cancel sprite 1, and
                // any other platform swaps them, so the two images always show different sprites.
                if (GameMain.Instance.PlatformNumber == 0)
                {
                    m_buttonImageObject[1].sprite = m_buttonSprites[0];
                    m_buttonImageObject[2].sprite = m_buttonSprites[1];
                }
                else
                {
                    m_buttonImageObject[1].sprite = m_buttonSprites[1];
                    m_buttonImageObject[2].sprite = m_buttonSprites[0];
                }

                m_mainMessage.rectTransform.localPosition = new Vector3(0, m_textPosY, 0);
                break;

            case DialogType.Unlock:
                m_useButtonOk = true;
                m_useButtonChancel = false;
                m_unlockIcon.SetActive(true);
                m_okParent.SetActive(true);

                if (GameMain.Instance.PlatformNumber == 0)
                    m_buttonImageObject[0].sprite = m_buttonSprites[0];
                else
                    m_buttonImageObject[0].sprite = m_buttonSprites[1];
                
                m_mainMessage.rectTransform.localPosition = new Vector3(0, m_unlockTextPosY, 0);
                break;
        }
        // m_message was set by Open before the scene was loaded, so the text comes from the most
        // recent accepted request.
        m_mainMessage.text = m_message;
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe (OPEN_WINDOW_SE, false);

    }

    void Update()
    {
        bool flag = false;

        bool isOk = false;
        bool isChancel = false;

        //A でOkボタン
        if (SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.A) && m_useButtonOk)
        {
            flag = true;
            isOk = true;
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(OK_SE, false);
        }
        //B でChancelボタン
        else if (SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.B) && m_useButtonChancel)
        {
            flag = true;
            isChancel = true;
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(CHANCEL_SE, false);
        }

        if (flag)
        {
            //押した判定なので外からの操作は禁止
            if (!m_outsideClose)
            {
                // The pop is requested before the callback runs, so a callback that opens a new
                // dialog is still blocked by m_use, which is cleared only at the end of this
                // block.
                SingletonMonoBehaviour<SceneManager>.Instance.PopScene();
            }

            if (isOk && m_okCallback != null)
            {
                m_okCallback();
            }
            if (isChancel && m_chancelCallback != null)
            {
                m_chancelCallback();
            }

            // Clearing here keeps a later dialog from reusing callbacks that belong to this one;
            // Ok and Unlock dialogs already stored a null cancel callback.
            m_okCallback = null;
            m_chancelCallback = null;

            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe (CLOSE_WINDOW_SE, false);

            m_use = false; //クリア
        }

    }

    public static void OpenOkCancel(string message, System.Action okCallback , System.Action chancelCallback, bool outsideClose = false)
    {
        // A request made while another dialog is open is dropped, not queued; its callbacks are
        // never stored.
        if (m_use)
        {
            return;
        }

        Open(message, okCallback, chancelCallback);
        m_dialogType = DialogType.OkCancel;
        m_outsideClose = outsideClose;
    }

    public static void OpenOk(string message, System.Action okCallback, bool outsideClose = false) 
    {
        if (m_use)
        {
            return;
        }

        Open(message, okCallback, null);
        m_dialogType = DialogType.Ok;
        m_outsideClose = outsideClose;
    }

    public static void OpenUnlock(string message, System.Action okCallback, bool outsideClose = false)
    {
        if (m_use)
        {
            return;
        }

        Open(message, okCallback, null);
        m_dialogType = DialogType.Unlock;
        m_outsideClose = outsideClose;
    }

    static string m_message = string.Empty;

    static DialogType m_dialogType = DialogType.Ok;

    /// <summary>
    /// Marks the dialog as in use and stores the request before loading the scene; the public Open*
    /// methods then set the type and outsideClose flag.
    /// </summary>
    static void Open(string message, System.Action okCallback , System.Action chancelCallback)
    {
        m_use = true;
        m_message = message;
        m_okCallback = okCallback;
        m_chancelCallback = chancelCallback;
        
        AssetBundleUtility.AssetBundleLoadScene("CommonDialog", false,  false, false);
    }

}
