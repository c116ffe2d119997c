/*
 * Runs the pause menu as a scene loaded through the static Open, which keeps the caller's close
 * callback. Start pauses sound effects, plays the pause sound, shows the collected items and
 * treasure, and halts the battle. In Update, A reveals the menu window, while B or PLUS closes the
 * pause. Animation events call NextScene with a mode, which starts that mode's blinking animation
 * and disables the button selector. When the animation ends, Update opens the matching screen.
 * Sub-screens return through BackScene, which re-enables selection, and Close runs the callback,
 * resumes the battle and pops the scene.
 */
using UnityEngine;
using GarraLix.AB;
using GarraLix.Scene;
using GarraLix.CommonInput;
using GarraLix;
using GarraLix.Audio;
using UnityEngine.UI;

public class PauseWindow : MonoBehaviour
{
#pragma warning disable 0414
    [SerializeField]
    private Image m_legImage;
    [SerializeField]
    private Image m_armImage;
    [SerializeField]
    private Image m_bodyImage;
    [SerializeField]
    private Image m_headImage;
    [SerializeField]
    private GameObject m_baseObj;
    private readonly int SELECT_SE = 1;
    private readonly int DECISION_SE = 2;
    [SerializeField]
    private BlinkingAnimation[] m_blingAnim;
    /// <summary>
    /// -1 means no menu item is chosen. Otherwise it is both the index into m_blingAnim and the
    /// case handled in Update.
    /// </summary>
    private int m_openMode = -1;
    /// <summary>
    /// Holds the animation Update waits on before acting on m_openMode. Clearing it ends the wait.
    /// </summary>
    private BlinkingAnimation m_updateAnim;
    [SerializeField]
    private GameObject m_treasureParent;
    [SerializeField]
    private GameObject m_windowParent;
    [SerializeField]
    private VButtonSelector m_vButtonSelector;
    private bool m_menuOpen = false;
    /// <summary>
    /// Static so that Open can store the callback before any instance exists. Close runs it and
    /// then clears it.
    /// </summary>
    static private System.Action m_closeCallback = null;


    private VButton m_vButton = null;
    [SerializeField]
    private AnimationCurve m_curve = null; //制作したカーブを入れる変数
    private float m_count = 0f;
    /// <summary>
    /// Because SacleAnimation adds 1/60 per call, 0.4 is about 24 calls per half-swing.
    /// </summary>
    private float m_countMax = 0.4f; //グルグルが1往復する時間(値が大きくなると往復に時間がかかるようになる)

    //アイコンの初期値
    private Vector3 m_init_vec = new Vector3(1f, 1f, 1f);
    private Vector3 m_start = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// These offsets are added to m_init_vec, so the icon's x and y scale swing between 1 and 1.1.
    /// </summary>
    private Vector3 m_end = new Vector3(0.1f, 0.1f, 0f);
    private bool m_reverse = false;

    /// <summary>
    /// While set, Open returns at once without loading the pause scene.
    /// </summary>
    static private bool m_isNotOpen = false;
    static public bool IsNotOpen { set { m_isNotOpen = value; } }

    public static void Open(System.Action closeCallback = null)
    {
        if (m_isNotOpen)
            return;

        // The callback is kept only when the scene load call returns true.
        if (AssetBundleUtility.AssetBundleLoadScene("PauseWindow", false) == true)
        {
            PauseWindow.m_closeCallback = closeCallback;
        }
    }

    void Start()
    {
        GameParameter.pauseSeAll();
        GameParameter.playSe(SE_ID.POSE);

        // Indexes 0 to 3 are leg, arm, body, head; the array needs at least four entries.
        bool[] flags = GarraLix.SaveData.m_playSaveData.m_importantItamFlag;
        m_legImage.gameObject.SetActive(flags[0]);
        m_armImage.gameObject.SetActive(flags[1]);
        m_bodyImage.gameObject.SetActive(flags[2]);
        m_headImage.gameObject.SetActive(flags[3]);

        // The treasure icon is shown if the treasure flag is set or if GeTreasure reports it for
        // the current stage. Otherwise the icon is hidden.
        if (SaveData.m_playSaveData.m_getTreasureFlag)
        {
            //　宝箱の中身の表示
            Sprite spr = BattleManager.Instance.GetTreasureSprite(StageFloorDB.Instance.StageNo);
            m_treasureParent.transform.Find("TreasureItem").GetComponent<Image>().enabled = true;
            m_treasureParent.transform.Find("TreasureItem").GetComponent<Image>().sprite = spr;
        }
        else if (GarraLix.SaveData.m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo))
        {
            //　宝箱の中身の表示
            Sprite spr = BattleManager.Instance.GetTreasureSprite(StageFloorDB.Instance.StageNo);
            m_treasureParent.transform.Find("TreasureItem").GetComponent<Image>().enabled = true;
            m_treasureParent.transform.Find("TreasureItem").GetComponent<Image>().sprite = spr;
        }
        else
        {
            m_treasureParent.transform.Find("TreasureItem").GetComponent<Image>().enabled = false;
        }

        //　バトルシーンの更新を止める
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.stopAll();
        }
    }

    /// <summary>
    /// The counter advances a fixed 1/60 per call rather than by frame time. When it passes
    /// m_countMax, the direction flips and the count restarts. Reversing swaps the Lerp endpoints,
    /// so the scale shrinks back. For example, at m_count 0.2 the curve is evaluated at 0.5, and a
    /// linear curve would give a scale of 1.05.
    /// </summary>
    void SacleAnimation()
    {
        if (m_vButton != null)
        {
            m_count += 1.0f / 60.0f; //何フレームで1往復させるか(0.01666.....＝1/60でだいたい60fpsの1往復)
            if (m_count > m_countMax)
            {
                if (m_reverse)
                {
                    m_reverse = false;
                }
                else
                {
                    m_reverse = true;
                }

                m_count = 0f; //往復が終わったらカウントを0に
            }

            //カーブから0～1までの値を取得してlerpで指定した値間を動かす
            float curve_timer = m_curve.Evaluate(Mathf.Clamp(m_count / m_countMax, 0.0f, 1.0f));
            m_vButton.transform.localScale = m_init_vec + new Vector3(
                Mathf.Lerp(!m_reverse ? m_start.x : m_end.x, !m_reverse ? m_end.x : m_start.x, curve_timer),
                Mathf.Lerp(!m_reverse ? m_start.y : m_end.y, !m_reverse ? m_end.y : m_start.y, curve_timer),
                Mathf.Lerp(!m_reverse ? m_start.z : m_end.z, !m_reverse ? m_end.z : m_start.z, curve_timer)
            );
        }
    }

    void Update()
    {
        if (!m_menuOpen)
        {
            if (InputManager.Instance.Just(ButtonType.A))
            {
                AudioManager.Instance.PlaySe(DECISION_SE, false);

                m_windowParent.SetActive(true);
                m_menuOpen = true;
            }
            else if (InputManager.Instance.Just(ButtonType.B) ||
                InputManager.Instance.Just(ButtonType.PLUS)) //暫定仕様
            {
                AudioManager.Instance.PlaySe(SE_ID.CANCEL, false);
                Close();
            }
        }
        else
        {
            // After a choice is made, input is ignored until the chosen item's blinking animation
            // reports IsAction false.
            if (m_openMode >= 0)
            {
                if (m_updateAnim != null)
                {
                    if (m_updateAnim.IsAction == false)
                    {
                        switch (m_openMode)
                        {
                            case 0:
                                DataWindow.LoadOpen(BackScene);
                                break;
                            case 1:
                                // Retry confirmation. OK marks a retry, stops events, deletes
                                // tutorial data, ends the ripple effect, reverses the camera and
                                // restarts the battle. Cancel returns to the menu through
                                // BackScene.
                                CommonDialog.OpenOkCancel(LocalizeManager.Instance.GetText(90011),
                                                          () =>
                                                          {
                                                              GarraLix.SaveData.m_playSaveData.m_retry = true;
                                                              EventInvoker.Instance.StopAll();
                                                              Tutorial.TutorialDataDelete();
                                                              RippleEffect.Instance.PlayEnd();
                                                              CameraManager.Instance.endEventReverse(true);
                                                              BattleManager.Instance.restart();
                                                          },
                                                          () =>
                                                          {
                                                              BackScene();
                                                          });
                                break;
                            case 2:
                                // Return-to-title confirmation. OK fades out, then restarts the
                                // battle, enables the camera and opens the title. Cancel returns
                                // to the menu.
                                CommonDialog.OpenOkCancel(LocalizeManager.Instance.GetText(90001), () =>
                                {
                                    Fade.Instance.PlayManual(()=>
                                    {
                                        BattleManager.Instance.restartAll();
                                        GameMain.Instance.SetCameraActive(true);
                                        Title.Open(); 

                                    }, null, 1.0f);
                                }, () =>
                                {
                                    BackScene();
                                });
                                break;
                            case 3:
                                Manual.Open(BackScene);
                                break;
                            case 4:
                                Option.Open(BackScene);
                                break;
                            case 5:
                                Close();
                                break;
                        }
                        // Clearing this stops the dispatch from repeating next frame. m_openMode
                        // stays set until BackScene, so NextScene keeps rejecting new choices in
                        // the meantime.
                        m_updateAnim = null;
                    }
                }
            }
            else if (InputManager.Instance.Just(ButtonType.B))
            {
                AudioManager.Instance.PlaySe(SE_ID.CANCEL, false);
                Close();
            }
        }
    }

    /// <summary>
    /// Runs the callback before resuming the battle and popping this scene. Clearing it afterwards
    /// makes the callback run only once.
    /// </summary>
    void Close()
    {
        if (m_closeCallback != null)
        {
            m_closeCallback();
        }

        m_closeCallback = null;

        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.restartAll();
        }

        SceneManager.Instance.PopScene(null, "");
    }

    //　アニメーションで呼ばれる
    public void NextScene(int mode)
    {
        // Rejects a new choice while one is pending or its animation is still tracked.
        if (m_openMode != -1) return;
        if (m_updateAnim != null) return;

        m_openMode = mode;
        // The mode indexes m_blingAnim directly, so the array needs an entry for every mode used.
        // Handling mode 5 takes six entries.
        m_updateAnim = m_blingAnim[m_openMode];
        m_updateAnim.StartAnim();

        m_vButtonSelector.SetActive(false);
    }

    //　メニュー系が出てきたあとやめたとき　VButtonSelectorをアクティブにしてください
    public void BackScene()
    {
        // Resetting the mode lets NextScene accept a choice again, and the selector takes input
        // once more.
        m_openMode = -1;
        m_vButtonSelector.SetActive(true);
    }

    public static void SceneClose()
    {
        // Pops the scene by name without running the close callback or restarting the battle,
        // unlike Close.
        SceneManager.Instance.PopScene(null, "PauseWindow");
    }
}
