/*
 * Plays the opening scenario. Open loads the "Opening" scene; Start prepares script 0 and, once
 * the fade-in ends, switches to mode 1 and starts the music. In mode 1 each frame advances the
 * text, and either the script ending or an A press fades out to the title.
 */
using GarraLix;
using GarraLix.Audio;
using GarraLix.CommonInput;
using UnityEngine;

public class Opening : MonoBehaviour
{
    /// <summary>
    /// 0 until the fade-in ends, 1 while the script plays, 99 once the move to the title has
    /// started.
    /// </summary>
    private int m_mode;

    //
    // Static (Systems)
    //
    public static void Open(bool isAsync = false)
    {
        if (isAsync)
        {
            GarraLix.AB.AssetBundleUtility.AssetBundleLoadSceneAsync("Opening", true);
        }
        else
        {
            GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("Opening", true,false,false);
        }
    }

    //===============================================================

    private void Start()
    {
        SentenceScriptManager.Instance.Init(0, 0);
        Fade.Instance.PlayBlackOutAuto(() =>
        {
            m_mode = 1;
            AudioManager.Instance.PlayBgm(4);
        }, 2f);
    }

    private void Update() 
    {
        if (m_mode == 1)
        {
            // シナリオ終了
            if (SentenceScriptManager.Instance.isEnd())
            {
                // Mode 99 stops Update so the fade to the title is requested only once.
                m_mode = 99;
                Fade.Instance.PlayManual(() => { Title.Open(); }, null, 2f);
                return;
            }

            // 入力したら飛ばす
            if (InputManager.Instance.Just(ButtonType.A))
            {
                // A skips the rest of the script, with the same fade as the normal end.
                m_mode = 99;
                Fade.Instance.PlayManual(() => { Title.Open();}, null, 2f);
            }

            // Still runs on the frame A was pressed, after the skip was requested.
            SentenceScriptManager.Instance.TextPerformance();
        }

    }

}
