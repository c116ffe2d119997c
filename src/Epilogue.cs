/*
 * Shows the ending. Open picks an ending type from treasures found and difficulty, then loads the
 * "Epilogue" scene. The instance plays the scenario script after a fade-in and steps through a
 * small mode machine: mode 1 plays the script, mode 10 shows a one-time unlock dialog, mode 20
 * opens the save window and then offers a return to the title, and mode 99 waits for a callback to
 * set the next mode.
 */
using GarraLix;
using GarraLix.Audio;
using GarraLix.Scene;
using UnityEngine;
public class Epilogue : MonoBehaviour
{
    /// <summary>
    /// Static so the instance's Start reads the type chosen in Open.
    /// </summary>
    public static int m_endType = 0; // エンドタイプ
    private int m_mode;

    //
    // Static (Systems)
    //
    public static void Open(int debugendType = -1, bool isAsync = false)
    {
        Tutorial.TutorialDataDelete();

        //エンド条件判定
        if (debugendType == -1)
        {
            int trasureCount = 0;
            trasureCount = SaveData.m_playSaveData.GetTreasureNum();
            byte diffType = SaveData.m_playSaveData.m_difficultyType;

            // 40 or more treasures on difficulty 0 or 1 gives type 1, and on difficulty 2 gives
            // type 2; fewer than 40, or a higher difficulty, gives 0. Example: 45 treasures on
            // difficulty 2 gives 2.
            if (trasureCount < 40)
            {
                // 通常
                m_endType = 0;
            }
            else if (diffType <= 1)
            {
                // エピローグ
                m_endType = 1;
            }
            else if (diffType == 2)
            {
                m_endType = 2;
            }
            else
            {
                m_endType = 0;
            }
        }
        else
        {
            // Any value other than -1 is used as given, without checks.
            m_endType = debugendType;
        }

        // シーン遷移
        if (isAsync)
        {
            GarraLix.AB.AssetBundleUtility.AssetBundleLoadSceneAsync("Epilogue", true);
        }
        else
        {
            GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("Epilogue", true,false,false);
        }

        GameMain.Instance.SetCameraActive(true);
    }

    //===============================================================

    private void Start()
    {
        // Script 1 is the epilogue, with the ending type as a byte; Opening uses script 0.
        SentenceScriptManager.Instance.Init(1, (byte)Epilogue.m_endType);
        // Mode 1 starts only once the fade-in completes, so the script is not advanced before
        // that.
        Fade.Instance.PlayBlackOutAuto(() =>
        {
            m_mode = 1;
            AudioManager.Instance.PlayBgm(7);
        }, 2f);
    }

    private void Update() 
    {
        if (m_mode == 1)
        {
            // シナリオ終了
            if (SentenceScriptManager.Instance.isEnd())
            {
                // Mode 99 stops this check from firing again while the fade runs; the fade
                // callback picks the next mode.
                m_mode = 99;
                Fade.Instance.PlayManual(() => {
                    AudioManager.Instance.StopBgm();
                    SentenceScriptManager.Instance.Hide();

                    // The unlock dialog appears only while the unlock flag is still false; later
                    // endings go straight to saving.
                    if (SaveData.m_optionSaveData.m_unlockPharaoh == false)
                    {
                        m_mode = 10;
                    }
                    else
                    {
                        m_mode = 20;
                    }
                }, null, 2f);
            }

            SentenceScriptManager.Instance.TextPerformance();
        }

        else if (m_mode == 10)
        {
            m_mode = 99;
            // The flag is written to the option save at once, before the dialog is shown.
            SaveData.m_optionSaveData.m_unlockPharaoh = true;
            SaveData.OptionSave();
            CommonDialog.OpenUnlock(LocalizeManager.Instance.GetText(40008), () =>
            {
                Fade.Instance.PlayManual(() => {
                    m_mode = 20;
                    // After the fade, the dialog scene is popped and the save step follows.
                    SceneManager.Instance.PopScene(null, nameof(CommonDialog));
                }, null, 1.0f);
            }, true);

            Fade.Instance.PlayBlackOutAuto(() => {
            }, 1f);
        }

        else if (m_mode == 20)
        {
            m_mode = 99;
            // The clear flag is set on the play data before the save window opens.
            SaveData.m_playSaveData.m_clearFlag = true;

            // outsideClose is true and there is no cancel callback, so after saving the window
            // stays open. Backing out with B runs this callback instead of popping. The window is
            // popped only when the title confirmation gets OK; cancelling leaves the save window
            // up.
            DataWindow.SaveOpen(0, () =>
            {
                CommonDialog.OpenOkCancel(LocalizeManager.Instance.GetText(40009), () =>
                {
                    Fade.Instance.PlayManual(() => {
                        SceneManager.Instance.PopScene(null, nameof(DataWindow));
                        Title.Open();
                    }, null, 2f);
                }, null);
            },true);

            Fade.Instance.PlayBlackOutAuto(()=> { }, 1f);
        }

    }

}
