/*
 * Runs the save/load slot screen, loaded as the "DataWindow" scene over whatever is current.
 * SaveOpen and LoadOpen store the mode and options in static fields, because they run before any
 * instance exists; Open refuses a second window while IsOpen is set, and OnDestroy clears it.
 * ClickSlot writes or reads a slot, starts that slot's blink animation and locks input through
 * ChangeConnectMode. Update waits for the animation to end, then either closes or reopens input
 * after a save, or tears down play state and moves on after a load. Close runs the cancel or close
 * callback and pops the scene unless outsideClose was requested.
 */
using GarraLix;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UnityEngine;
using UnityEngine.UI;

public class DataWindow : MonoBehaviour
{
    [SerializeField] Text m_title = null;
    [SerializeField] DataView[] m_dataView = null;
    [SerializeField] VButtonSelector m_vButtonSelector = null;
    private static System.Action m_closeCallBack = null;
    private static System.Action m_cancelCallBack = null;

    /// <summary>
    /// True while a save or load is running or the overwrite dialog is up. ClickSlot ignores clicks
    /// and Update skips the B-cancel path while it is set.
    /// </summary>
    private bool m_isConnect;
    public static bool IsOpen { get; private set; }

    /// <summary>
    /// Indexed by slot number, the same index as m_dataView, so both arrays need matching lengths.
    /// </summary>
    [SerializeField] BlinkingAnimation[] m_blingAnim = null;
    /// <summary>
    /// The animation Update is waiting on. It is null when nothing is pending, which sends Update
    /// to the B-cancel branch.
    /// </summary>
    private BlinkingAnimation m_updateAnim = null;

    /// <summary>
    /// Static so the options passed to SaveOpen or LoadOpen outlive the call and reach the
    /// instance.
    /// </summary>
    private static DataMode m_mode;
    private static short m_savePointId;
    private static bool m_outsideClose;
    /// <summary>
    /// True while the overwrite confirmation is open; Update does nothing until a button in it is
    /// chosen.
    /// </summary>
    private bool m_isDialog;
    /// <summary>
    /// Once set, the window has closed or handed off to a load, and Update and ClickSlot ignore
    /// further input.
    /// </summary>
    private bool m_exit;
    /// <summary>
    /// While true, B cannot close the window.
    /// </summary>
    private static bool m_notClose;
    private static bool m_firstTimeOnly;

    private readonly int CANCEL_SE = 3;
    private readonly int DECISION_SE = 2;
    private readonly int DECISION_SE2 = 103;


    //===============================================================

    private static bool Open(System.Action closeCallBack)
    {
        if (IsOpen) return false;

        // ダメなら戻る
        if (!GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("DataWindow", false, false, false))
        {
            IsOpen = false;
            return false;
        }

        IsOpen = true;
        m_closeCallBack = closeCallBack;
        return true;
    }

    /// <summary>
    /// セーブ画面を開く
    /// </summary>
    public static bool SaveOpen(short savePointId, System.Action closeCallBack = null, bool outsideClose = false, bool notClose = false, bool firstTimeOnly = false, System.Action cancelCallBack = null)
    {
        if (IsOpen) return false;
        // Mode and options are stored only after the scene load succeeded, so a failed open leaves
        // the previous static values in place.
        if (DataWindow.Open(closeCallBack))
        {
            m_mode = DataMode.Save;
            m_savePointId = savePointId;
            DataWindow.m_outsideClose = outsideClose;
            DataWindow.m_notClose = notClose;
            DataWindow.m_firstTimeOnly = firstTimeOnly;
            DataWindow.m_cancelCallBack = cancelCallBack;
            return true;
        }

        return false;
    }

    /// <summary>
    /// ロード画面を開く
    /// </summary>
    public static bool LoadOpen(System.Action closeCallBack = null, bool outsideClose = false)
    {
        if (IsOpen) return false;
        if (DataWindow.Open(closeCallBack))
        {
            m_mode = DataMode.Load;
            m_outsideClose = outsideClose;
            // Static flags left over from an earlier SaveOpen would otherwise apply to this load
            // window.
            DataWindow.m_cancelCallBack = null;
            DataWindow.m_notClose = false;
            DataWindow.m_firstTimeOnly = false;
            return true;
        }

        return false;
    }

    //===============================================================

    /// <summary>
    /// セーブスロット情報へセーブデータをセットする
    /// </summary>
    private void SetUpSaveSlot()
    {
        // One view per slot; the loop index doubles as the save slot number.
        for (int i = 0; i < this.m_dataView.Length; i++)
        {
            // A null result marks an empty slot, which gets the no-data layout.
            SaveData.PlaySaveData data = SaveData.SlotLoad(i); // セーブスロット情報がある？

            // スロットに情報がある場合
            if (data != null) { this.m_dataView[i].SetUp(data, i); }
            // スロットに情報がない場合
            else { this.m_dataView[i].SetUpNoData(i); }
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
        if (m_mode == DataMode.Load) this.m_title.text = LocalizeManager.Instance.GetText(40002);

        else if (m_mode == DataMode.Save) this.m_title.text = LocalizeManager.Instance.GetText(40001);

        this.SetUpSaveSlot(); // セーブ情報を取得して更新

        // ClickSlot plays its own decision sound and picks a different one depending on the case.
        m_vButtonSelector.DecisionSeNotPlay = true;
    }


    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // The overwrite dialog is pending; its callbacks decide what happens next.
        if (m_isDialog) return;
        if (m_exit) return;
        // Screens opened over the window (difficulty select, dialogs) take the input meanwhile.
        if (SceneManager.Instance.GetCurrentSceneName() != "DataWindow") return;

        // A slot has been saved or loaded and its blink animation was started; nothing proceeds
        // until it finishes.
        if (m_isConnect && this.m_updateAnim)
        {
            if (!this.m_updateAnim.IsAction)
            {
                // Cleared so this completion branch runs only once per save or load.
                this.m_updateAnim = null;

                // セーブ
                if (m_mode == DataMode.Save)
                {
                    this.ChangeConnectMode(false);
                    // After a save, the window closes by itself only with notClose or a cancel
                    // callback. Otherwise input is re-enabled and the window stays open for
                    // another pick.
                    if (m_notClose || m_cancelCallBack != null)
                    {
                        if (m_firstTimeOnly)
                        {
                            // Keeps B locked while the one-time message is shown. The dialog's OK
                            // closes the window through the normal close-callback path.
                            m_notClose = true;
                            string s = LocalizeManager.Instance.GetText(40011);
                            CommonDialog.OpenOk(s, () =>
                            {
                                m_firstTimeOnly = false;
                                m_notClose = true;
                                this.Close(false);
                            });
                        }
                        else
                        {
                            m_notClose = false;
                            this.Close(false);
                        }
                    }
                }

                if (m_mode == DataMode.Load)
                {
                    // Load already ran in ClickSlot. Loaded player assets, tutorial data and any
                    // running battle are reset before moving on.
                    GarraLix.AB.AssetBundleUtility.DestroyPlayerAsset();
                    Tutorial.TutorialDataDelete();
                    if (BattleManager.IsInstance)
                    {
                        BattleManager.Instance.restartAll();
                        BattleManager.Instance.stopBattleCharaAll();
                    }

                    // A save whose play stage number is 1 goes through Result.Open after
                    // non-carried data is reset; any other save starts stage connection at 1.
                    if (SaveData.m_playSaveData.CheckPlayStageNo(1)) //チュートリアルへ
                    {
                        SaveData.NotCarryOverDataInitialize();
                        Result.Open(true);
                    }
                    else
                    {
                        StageConnect.StartConnect(1);
                    }
                    m_exit = true;
                }
            }
        }

        else
        {
            // Only reached when no save or load is pending, so B can cancel the window.
            if (m_notClose) return;

            // B入力
            if (InputManager.Instance.Just(ButtonType.B))
            {
                AudioManager.Instance.PlaySe(this.CANCEL_SE);
                this.Close(true);
            }
        }
    }


    /// <summary>
    /// 画面を閉じる
    /// </summary>
    public void Close(bool cancel)
    {
        // The cancel path runs the cancel callback and pops the window. m_closeCallBack is neither
        // called nor cleared here.
        if (cancel && m_cancelCallBack != null)
        {
            m_cancelCallBack();
            m_cancelCallBack = null;
            SceneManager.Instance.PopScene(null, "DataWindow");
            m_exit = true;

            return;
        }

        // With outsideClose the window stays loaded and IsOpen stays true. Only the close callback
        // runs, and it is not cleared, so the caller must pop the scene itself.
        if (!m_outsideClose)
        {
            // Ok.
            if(m_closeCallBack != null) m_closeCallBack();
            m_closeCallBack = null;
            SceneManager.Instance.PopScene(null, "DataWindow");
            m_exit = true;
        }
        else
        {
            if (m_closeCallBack != null) m_closeCallBack();
        }
    }


    /// <summary>
    /// セーブ or ロード
    /// </summary>
    /// <param name="slotNumber">選択された番号</param>
    public void ClickSlot(int slotNumber)
    {
        if (m_isConnect) return;
        if (m_exit) return;

        bool isUpdateAnim = false;
        if (m_mode == DataMode.Load)
        {
            // Empty slots cannot be loaded.
            if (m_dataView[slotNumber].IsSave == false) return; // データが空ならやらない

            AudioManager.Instance.PlaySe(this.DECISION_SE2);

            // A cleared save opens difficulty selection over the window instead of loading. Update
            // pauses while that scene is current, and input is not locked.
            if (m_dataView[slotNumber].IsClear)
            {
                SelectDifficulty.Open(true);
                return;
            }

            Load(slotNumber);
            isUpdateAnim = true;
        }

        else if (m_mode == DataMode.Save)
        {
            // セーブする場所にデータがある場合
            if (m_dataView[slotNumber].IsSave == true)
            {
                AudioManager.Instance.PlaySe(this.DECISION_SE);

                // セーブメッセージ
                string s1 = LocalizeManager.Instance.GetText(40003) + (slotNumber + 1);

                string s2 = LocalizeManager.Instance.GetText(40005);
                // The "●" placeholder in the message is replaced by the slot label built above.
                s2 = s2.Replace("●", s1);

                m_isDialog = true;
                CommonDialog.OpenOkCancel(s2,
                    () =>
                    {
                        AudioManager.Instance.PlaySe(this.DECISION_SE2);
                        // On OK, input is locked, the slot is overwritten and its animation is
                        // handed to Update, exactly as for an empty slot.
                        ChangeConnectMode(true);
                        Save(slotNumber);
                        m_isDialog = false;
                        this.m_updateAnim = this.m_blingAnim[slotNumber];
                        this.m_updateAnim.StartAnim();
                    }, () =>
                    {
                        // On cancel, input is unlocked again so another slot can be picked.
                        ChangeConnectMode(false);
                        m_isDialog = false;
                    });
            }
            // データがない場合
            else
            {
                // Empty slots are written at once, without confirmation.
                AudioManager.Instance.PlaySe(this.DECISION_SE2);
                Save(slotNumber);
                isUpdateAnim = true;
            }
        }

        if (isUpdateAnim)
        {
            this.m_updateAnim = this.m_blingAnim[slotNumber];
            this.m_updateAnim.StartAnim();
        }

        // Also runs right after the overwrite dialog opens, so input stays locked until one of its
        // buttons is chosen.
        ChangeConnectMode(true);
    }


    /// <summary>
    /// セーブする
    /// </summary>
    /// <param name="slotNumber">スロット番号</param>
    private void Save(int slotNumber)
    {
        byte areaLv = 0;

        // Without a StageFloorDB instance the stored save point id is reset to 0.
        if (StageFloorDB.Instance == null)
        {
            areaLv = 1;
            m_savePointId = 0;
        }
        else
        {
            areaLv = (byte)StageFloorDB.Instance.StageNo;
        }

        // プレイセーブ
        SaveData.PlaySave(slotNumber);

        // ビューに情報を再セット
        SaveData.PlaySaveData data = SaveData.SlotLoad(slotNumber); // セーブスロット情報がある？
        if (data != null) this.m_dataView[slotNumber].SetUp(data, slotNumber);

        // Records which slot now holds the current play.
        SaveData.m_slotNumber = slotNumber;
    }

    /// <summary>
    /// ロードする
    /// </summary>
    /// <param name="slotNumber">スロット番号</param>
    private void Load(int slotNumber)
    {
        // The slot is recorded before the data is read.
        SaveData.m_slotNumber = slotNumber;

        SaveData.PlayLoad(slotNumber);
    }

    // NOTE : 通信モード切り替え
    private void ChangeConnectMode(bool flag)
    {
        // Locks the slot selector while true and unlocks it when false, together with m_isConnect.
        if (flag)
        {
            this.m_isConnect = true;
            this.m_vButtonSelector.SetActive(false);
        }
        else
        {
            this.m_isConnect = false;
            this.m_vButtonSelector.SetActive(true);
        }
    }


    private void OnDestroy()
    {
        // The only reset of IsOpen after a successful open, so a new window can open only once
        // this one is destroyed.
        IsOpen = false;
    }

    /// <summary>
    /// マウスがあった時のアニメーション
    /// </summary>
    private void SacleAnimation()
    {
        // Pulses the button parent's scale. The count advances 1/60 per call and flips direction
        // every 0.4. The scale is 1 plus a curve-weighted lerp between m_start and m_end. Example:
        // count 0.2 gives t = 0.5; if the curve maps 0.5 to 0.5, x and y become 1.05.
        if (this.m_vButton != null)
        {
            m_count += 0.016666668f;
            if (m_count > this.m_countMax)
            {
                if (this.m_reverse == true) { this.m_reverse = false; }
                else { this.m_reverse = true; }
                m_count = 0.0f;
            }

            float num = this.m_curve.Evaluate(Mathf.Clamp(m_count / this.m_countMax, 0.0f, 1.0f));
            this.m_vButton.transform.parent.localScale = m_init_vec + new Vector3(
                Mathf.Lerp(m_reverse ? this.m_end.x : this.m_start.x, m_reverse ? this.m_start.x : this.m_end.x, num),
                Mathf.Lerp(m_reverse ? this.m_end.y : this.m_start.y, m_reverse ? this.m_start.y : this.m_end.y, num),
                Mathf.Lerp(m_reverse ? this.m_end.z : this.m_start.z, m_reverse ? this.m_start.z : this.m_end.z, num)
            );
        }
    }

    private VButton m_vButton;
    [SerializeField]
    private AnimationCurve m_curve = null;
    private float m_countMax = 0.4f;
    private float m_count = 0.0f;
    private Vector3 m_init_vec = new Vector3(1f, 1f, 1f);
    private Vector3 m_start = new Vector3(0f, 0f, 0f);
    private Vector3 m_end = new Vector3(0.1f, 0.1f, 0f);

    private bool m_reverse = false;

    /// <summary>
    /// Chosen by SaveOpen or LoadOpen. It selects the title text, the slot click behaviour and what
    /// Update does once the animation ends.
    /// </summary>
    private enum DataMode
    {
        Save, Load
    }
}
