/*
 * Shows the controls manual as a scene opened over the current one. Open stores a close callback
 * and loads the scene. Start fills every label from localization ids and shows the second manual
 * page. Pressing B plays the cancel sound, runs the callback once and pops the scene.
 */
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Manual : MonoBehaviour
{
    private readonly int CANCEL_SE = 3; // キャンセルSE

    [SerializeField] List<GameObject> m_manualObjs = new List<GameObject>();
    [SerializeField] List<Text> m_switchTextObjs = new List<Text>();
    [SerializeField] List<Text> m_steamTextObjs = new List<Text>();
    [SerializeField] Text m_exit = null;
    /// <summary>
    /// Static because Open sets it before the scene's instance exists.
    /// </summary>
    private static System.Action m_closeCallBack = null;

    //===============================================================

    public static void Open(System.Action closeCallBack = null)
    {
        m_closeCallBack = closeCallBack;
        GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("Manual", false, false, false);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
        // Labels take consecutive ids from 100001 on: i = 0 gets 100001, i = 2 gets 100003.
        for (int i = 0; i < this.m_switchTextObjs.Count; i++)
        {
            m_switchTextObjs[i].text = LocalizeManager.Instance.GetText(100000 + (i + 1));
        }
        // This list needs at least 16 entries, and its ids are fixed per entry rather than
        // sequential.
        m_steamTextObjs[0].text = LocalizeManager.Instance.GetText(100010);
        m_steamTextObjs[1].text = LocalizeManager.Instance.GetText(100002);
        m_steamTextObjs[2].text = LocalizeManager.Instance.GetText(100004);
        m_steamTextObjs[3].text = LocalizeManager.Instance.GetText(100005);
        m_steamTextObjs[4].text = LocalizeManager.Instance.GetText(100006);
        m_steamTextObjs[5].text = LocalizeManager.Instance.GetText(100012);
        m_steamTextObjs[6].text = LocalizeManager.Instance.GetText(100014);
        m_steamTextObjs[7].text = LocalizeManager.Instance.GetText(100016);
        m_steamTextObjs[8].text = LocalizeManager.Instance.GetText(100008);
        m_steamTextObjs[9].text = LocalizeManager.Instance.GetText(100017);
        m_steamTextObjs[10].text = LocalizeManager.Instance.GetText(100018);
        m_steamTextObjs[11].text = LocalizeManager.Instance.GetText(100019);
        m_steamTextObjs[12].text = LocalizeManager.Instance.GetText(100020);
        m_steamTextObjs[13].text = LocalizeManager.Instance.GetText(100021);
        m_steamTextObjs[14].text = LocalizeManager.Instance.GetText(100022);
        m_steamTextObjs[15].text = LocalizeManager.Instance.GetText(100023);

        m_exit.text = LocalizeManager.Instance.GetText(100024);

        // Hides the first manual object and shows the second.
        this.m_manualObjs[0].SetActive(false);
        this.m_manualObjs[1].SetActive(true);
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // B入力
        if (InputManager.Instance.Just(ButtonType.B))
        {
            AudioManager.Instance.PlaySe(this.CANCEL_SE);
            // The callback is cleared after it runs so a later Open starts without it.
            if (m_closeCallBack != null) m_closeCallBack();
            m_closeCallBack = null;
            SceneManager.Instance.PopScene();
        }
    }
}
