/*
 * Runs the between-stage results scene. The static Open captures the player's HP, MP and weapon
 * attributes, plus the treasure and latest stage numbers, into static fields. It then passes a
 * callback to StageConnect.StartConnect that loads the "Result" scene from an asset bundle. Start
 * resets stop and pause flags, locks and marks the stage panels from save data, and registers
 * UniRx streams for setup, per-frame event checks, tutorials, skip and cursor input. The player
 * walks toward targets given by ResultEventState; on reaching one, CheckEvent runs that event's
 * coroutine or NextStage, and each coroutine walks the player to the next target. When the latest
 * stage matches the last stage number, the selection streams are not registered and the
 * SelectStage event plays the panel-flash ending that opens Epilogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using GarraLix.CommonInput;
using GarraLix.Audio;
using GarraLix;
using Constants;

public class Result : MonoBehaviour
{
    [SerializeField]
    BGControl m_bg;

    [SerializeField]
    private RightPanel m_rightPanel;

    [SerializeField]
    private ResultPanel[] m_resultPanel;

    [SerializeField]
    private ResultSelectCursor m_selectCursor;

    [SerializeField]
    private UINumber m_uiNumber;

    [SerializeField]
    private Canvas m_canvas;

    [SerializeField]
    private Canvas m_canvas2;

    [SerializeField]
    private Transform m_cameraPos;

    [SerializeField]
    private ResultWeaponCip m_resultWeaponCip;

    [SerializeField]
    private TreasureChipAction m_treasureCips;

    [SerializeField]
    private ResultPoint m_resultPoint;

    [SerializeField]
    private NextStageNumber m_nextNumber;

    /// <summary>
    /// Sequences the result events. Its SetUp flag gates CheckEvent and Skip, and its target
    /// positions decide where the player walks.
    /// </summary>
    private ResultEventState m_resultEventState;

    public bool test = false;

    public bool m_testHy = false;

    int m_updateStep = 0;

    /// <summary>
    /// Zero-based panel index, shown to the player as index + 1. NextStage reads it and then sets
    /// it to -100.
    /// </summary>
    int m_nowCursorIndex = 0;

    /// <summary>
    /// Index of the highest panel whose stage is open in save data. The cursor may go at most one
    /// panel past it.
    /// </summary>
    int m_maxSelectNum = 0;

    /// <summary>
    /// One-based stage number of the treasure obtained. Every use checks it against 0 before
    /// indexing with m_treasureStageNo - 1.
    /// </summary>
    static int m_treasureStageNo;

    /// <summary>
    /// Static so the value captured in Open before the scene load is still there when Start runs.
    /// </summary>
    static int m_latestStageNo;

    /// <summary>
    /// Set when the confirm dialog is accepted. EventSelectStage waits on it, and Skip uses it to
    /// go straight to NextStage.
    /// </summary>
    bool m_selectStage;

    /// <summary>
    /// Gates the cursor and confirm streams. It is true only while EventSelectStage is waiting for
    /// a choice.
    /// </summary>
    bool m_enableSelectStage;

    /// <summary>
    /// True when the latest stage is the last one and the scene was not opened from the road
    /// screen. This switches the sequence to the ending.
    /// </summary>
    bool m_endingStaging;

    /// <summary>
    /// Set by Skip so that coroutines started afterwards drop their waits, animations and walks.
    /// </summary>
    bool m_skip;

    [SerializeField]
    private Animator m_animator;

    /// <summary>
    /// Wraps m_animator; StartPanelFlasth waits on it before the final flashes.
    /// </summary>
    private AnimationController m_godPanelController;

    [SerializeField]
    private Transform m_auraEffect;

    [SerializeField]
    private GameObject m_frontBlack;

    /// <summary>
    /// X of the event target after the one just reached. CheckEvent stores it after NextEvent, so a
    /// coroutine must yield before reading it.
    /// </summary>
    float m_nextMovePositionX;

    /// <summary>
    /// Last accepted cursor index, restored when a move lands past the allowed range.
    /// </summary>
    int m_oldCursorIndex;

    /// <summary>
    /// Gates the PLUS skip stream. Start clears it while a result tutorial is pending.
    /// </summary>
    bool m_isSkippable;

    /// <summary>
    /// When true, Open leaves HP, MP and weapons at zero or empty, and the ending cannot trigger.
    /// </summary>
    static bool m_isRoadScreenFrom;

    static int m_stageClearHP;

    static int m_stageClearMP;

    private bool m_inConfirmation;

    /// <summary>
    /// Stays an empty list when opened from the road screen, so PlayerInfoSetUp grants no weapons.
    /// </summary>
    static List<AttributeType> m_stageClearWeaponType;

    /// <summary>
    /// Kept so Skip can discard the absorption effect early.
    /// </summary>
    private Effect m_darkEffect;

    /// <summary>
    /// The coroutine last started by EventControl, which Skip stops.
    /// </summary>
    private Coroutine m_coroutineNow;

    /// <summary>
    /// Must run while the stage's player still exists, because it reads that player's state before
    /// the result scene replaces the stage.
    /// </summary>
    public static void Open(bool isRoadScreenFrom = false)
    {
        Tutorial.TutorialDataDelete();

        m_isRoadScreenFrom = isRoadScreenFrom;


        m_stageClearWeaponType = new List<AttributeType>();
        m_stageClearHP = 0;
        m_stageClearMP = 0;
        if (!m_isRoadScreenFrom)
        {
            m_stageClearHP = PlayerController.Instance.HPNow;
            m_stageClearMP = PlayerController.Instance.MPNow;
            // Copied into a new list, so the captured set stays fixed even if the player's weapons
            // change before PlayerInfoSetUp applies them.
            m_stageClearWeaponType = new List<AttributeType>(PlayerController.Instance.GetHaveWeaponAttributeType());
        }

        m_treasureStageNo = SaveData.m_playSaveData.m_getTreasureStageNo;

        // Without the stage database, m_latestStageNo keeps whatever value the static field
        // already held.
        if (StageFloorDB.Instance != null)
        {
            m_latestStageNo = StageFloorDB.Instance.StageNo;
        }

        StageConnect.StartConnect(
            110,
            () =>
            {
                GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene(
                    "Result",
                    false,
                    false,
                    false
                );
            },
            null
        );
    }

    // Start is called before the first frame update
    void Start()
    {
        //Scene initialize
        SingletonMonoBehaviour<AudioManager>.Instance.PlayBgm(
            BGM_ID.RESULT
        );

        // Clears the stop and pause flags left over from the stage, so characters, effects,
        // bullets, gimmicks and the timer run during the result sequence.
        SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = false;
        SingletonMonoBehaviour<BattleManager>.Instance.restartBattleCharaAll();
        PlayerController.Instance.ResumeFromFullStop();
        SingletonMonoBehaviour<EffectManager>.Instance.Pose(false);
        SingletonMonoBehaviour<BulletManager>.Instance.Pose(false);
        SingletonMonoBehaviour<BattleManager>.Instance.CountTime(true);
        SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = false;
        SingletonMonoBehaviour<GimmickManager>.Instance.EventInvokerNowFlag = false;
        m_frontBlack.SetActive(false);

        //Prefabs search
        m_skip = false;
        // Replaces the serialized array with every child ResultPanel, including inactive ones, in
        // hierarchy order; index i stands for stage i + 1.
        m_resultPanel = GetComponentsInChildren<ResultPanel>(true);
        m_maxSelectNum = 0;
        m_resultEventState = new ResultEventState();
        m_isSkippable = true;
        m_uiNumber.ShowHyphen(true);
        m_godPanelController = new AnimationController(m_animator);

        //Variable initialize
        m_inConfirmation = false;
        m_uiNumber.ShowHyphen(true);
        // The ending check also depends on Open having set m_latestStageNo.
        m_endingStaging = m_nextNumber.MacthLastStageNum(m_latestStageNo) && !m_isRoadScreenFrom;

        //Tutorial checker
        bool isFirstTutorial = !SaveData.m_playSaveData.CheckTutorial((byte)TutorialType.Result);
        bool isRecoveryTutorial = !SaveData.m_playSaveData.CheckTutorial((byte)TutorialType.Result2);

        // Either pending tutorial blocks skipping. The PlayerController.SetUp subscription
        // restores skipping when the recovery tutorial will not appear.
        if (isFirstTutorial || isRecoveryTutorial)
        {
            m_isSkippable = false;
        }

        // Pause stays blocked until NextStage completes or the ending opens Epilogue.
        PauseWindow.IsNotOpen = true;

        // The subscription is disposed right after Subscribe, so the body runs only if a current
        // value passes the filter at that moment, that is, only when the BattleManager already
        // exists at Start.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<BattleManager>.IsInstance)
            .Where(_ => SingletonMonoBehaviour<BattleManager>.IsInstance)
            .Subscribe(_ =>
            {
                //Panel setting - パネルの設定
                for (int i = 0; i < m_resultPanel.Length; i++)
                {
                    //Stage open check
                    bool isStageOpen = SaveData.m_playSaveData.m_playStageNo[i];

                    // The last open index wins. For example, if only stages 1 and 2 are open,
                    // m_maxSelectNum is 1, later panels are locked, and panel index 2 is released
                    // below.
                    if (isStageOpen)
                    {
                        m_maxSelectNum = i;
                    }
                    else
                    {
                        m_resultPanel[i].Lock();
                    }

                    //Treasure check
                    bool isArriveTreasureStageNo = (m_treasureStageNo == (i + 1));
                    m_resultPanel[i].SetTreasure(
                        SaveData.m_playSaveData.m_stageGetTreasure[i],
                        i + 1,
                        isArriveTreasureStageNo
                    );
                }
                // Releases the single next stage after the highest open one, unless the highest
                // open stage is already the last panel.
                if (m_maxSelectNum + 1 < m_resultPanel.Length)
                {
                    m_resultPanel[m_maxSelectNum + 1].Release();
                }
            })
            .Dispose();

        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<CameraManager>.IsInstance)
            .Where(_ => SingletonMonoBehaviour<CameraManager>.IsInstance)
            .Subscribe(_ =>
            {
                CanvasInit();
            })
            .Dispose();

        // This setup waits for the player to be ready, because SetUp and PlayerInfoSetUp drive
        // PlayerController.
        this.ObserveEveryValueChanged(_ => PlayerController.SetUp)
            .Where(_ => PlayerController.SetUp == true)
            .Subscribe(_ =>
            {
                SetUp();
                bool isUnderPoint = isRecoveryTutorial && PlayerController.Instance.IsUnderDefaulPoint();
                // The recovery tutorial fires only when the player is under the default point.
                // Otherwise no tutorial is pending, so skipping is allowed again.
                if (!isFirstTutorial && isRecoveryTutorial && !isUnderPoint)
                {
                    m_isSkippable = true;
                }
            })
            .Dispose();

        // Checks every frame whether the player has reached the current event target. The stream
        // is tied to both this object's and the player's lifetime.
        this.UpdateAsObservable()
            .Where(_ => m_resultEventState.SetUp)
            .Where(_ => PlayerController.IsInstance)
            .Subscribe(_ =>
            {
                CheckEvent();
            })
            .AddTo(this.gameObject)
            .AddTo(PlayerController.Instance);

        // Opens the first result tutorial once, after the scene's fade has finished, and saves
        // that it was seen.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<Fade>.Instance.IsPlay())
            .Where(_ => !SingletonMonoBehaviour<Fade>.Instance.IsPlay())
            .Where(_ => isFirstTutorial)
            .First()
            .Subscribe(_ =>
            {
                Tutorial.Open(TutorialType.Result, () =>
                {
                    SaveData.m_playSaveData.SetTutorial((byte)TutorialType.Result);
                    SaveData.PlaySave(SaveData.m_slotNumber);
                }, true);
            })
            .AddTo(this.gameObject);

        // Opens the recovery tutorial once the state reaches StageTransition with the player under
        // the default point. The ResultPoint animation speed stays stopped until the tutorial's
        // callback restores it.
        this.ObserveEveryValueChanged(_ => m_resultEventState.NowEventType)
            .Where(_ => m_resultEventState.NowEventType == ResultEventState.EventType.StageTransition)
            .Where(_ => isRecoveryTutorial)
            .Where(_ => PlayerController.Instance.IsUnderDefaulPoint())
            .First()
            .Subscribe(_ =>
            {
                Tutorial.Open(TutorialType.Result2, () =>
                {
                    SaveData.m_playSaveData.SetTutorial((byte)TutorialType.Result2);
                    SaveData.PlaySave(SaveData.m_slotNumber);
                    m_resultPoint.AnimaController.UndoSpeed();
                }, true);

                m_resultPoint.AnimaController.StopSpeed();
            })
            .AddTo(this.gameObject);

        this.UpdateAsObservable()
            .Where(_ => SingletonMonoBehaviour<InputManager>.IsInstance)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.PLUS))
            .Where(_ => m_isSkippable)
            .Subscribe(_ =>
            {
                Skip();
            })
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);

        // In the ending, none of the stage-selection input streams below are registered.
        if (m_endingStaging)
        {
            return;
        }

        // Right moves +1, left -1, up +8 and down -8. ThrottleFirstFrame(10) ignores further moves
        // for 10 frames, so holding the stick repeats about every 10 frames.
        this.UpdateAsObservable()
            .Where(_ => m_enableSelectStage)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.GetHorizontalPow(0) > 0.9f)
            .ThrottleFirstFrame(10)
            .Subscribe(_ => MoveCursor(1))
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);

        this.UpdateAsObservable()
            .Where(_ => m_enableSelectStage)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.GetHorizontalPow(0) < -0.9f)
            .ThrottleFirstFrame(10)
            .Subscribe(_ => MoveCursor(-1))
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);

        this.UpdateAsObservable()
            .Where(_ => m_enableSelectStage)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.GetVerticalPow(0) > 0.9f)
            .ThrottleFirstFrame(10)
            .Subscribe(_ => MoveCursor(8))
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);

        this.UpdateAsObservable()
            .Where(_ => m_enableSelectStage)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.GetVerticalPow(0) < -0.9f)
            .ThrottleFirstFrame(10)
            .Subscribe(_ => MoveCursor(-8))
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);

        // Confirm replaces "●" in the localized text with the next stage number. OK calls
        // SeletStage, while Cancel re-enables selection.
        this.UpdateAsObservable()
            .Where(_ => !m_inConfirmation)
            .Where(_ => m_enableSelectStage)
            .Where(_ => SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.A))
            .Subscribe(_ =>
            {
                m_inConfirmation = true;
                m_enableSelectStage = false;
                string message = LocalizeManager.Instance.GetText(40010, string.Empty);
                message = message.Replace("●", m_nextNumber.GetNextStage(m_nowCursorIndex).ToString());

                CommonDialog.OpenOkCancel(
                    message,
                    () => { SeletStage(); },
                    () =>
                    {
                        m_enableSelectStage = true;
                        m_inConfirmation = false;
                    }
                );
            })
            .AddTo(this.gameObject)
            .AddTo(SingletonMonoBehaviour<InputManager>.Instance);
    }

    /// <summary>
    /// Both canvases are drawn by the camera manager's camera. With planeDistance 17 against 20,
    /// the second canvas sits nearer the camera.
    /// </summary>
    private void CanvasInit()
    {
        //Canvas setting - キャンバスの設定
        m_canvas.worldCamera = SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara;
        m_canvas.planeDistance = 20;
        m_canvas.sortingLayerName = "CloseFar4";
        // Locks the camera at m_cameraPos and stops it following the player, so the result layout
        // stays framed.
        SingletonMonoBehaviour<CameraManager>.Instance.LockCamera(m_cameraPos.position, true);
        SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop = true;
        m_canvas2.worldCamera = SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara;
        m_canvas2.planeDistance = 17;
        m_canvas2.sortingLayerName = "CloseFar4";

        //Effect setting - エフェクトの設定
        m_auraEffect.transform.SetParent(SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara.transform);
        // Parents the aura to the camera at a fixed local offset, so it stays in view.
        m_auraEffect.transform.localPosition = new Vector3(0.0f, 5.0f, 10.0f);
        m_auraEffect.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Runs once the player is ready; it prepares the UI and the player, then starts the walk to
    /// the first event.
    /// </summary>
    private void SetUp()
    {
        SingletonMonoBehaviour<CameraManager>.Instance.LockCamera(m_cameraPos.position, true);
        SingletonMonoBehaviour<BattleUIManager>.Instance.HideStageNo();

        // The ending hides the battle UI and the number displays, while the normal flow hides only
        // the right panel.
        if (m_endingStaging)
        {
            SingletonMonoBehaviour<BattleUIManager>.Instance.HideAllUI();
            m_uiNumber.gameObject.SetActive(false);
            m_nextNumber.gameObject.SetActive(false);
        }
        else
        {
            m_rightPanel.gameObject.SetActive(false);
        }

        PlayerInfoSetUp();

        // The player counts as enchanted when above the default point or holding any weapon. This
        // and the under-default flag let InitSetUp choose the event sequence.
        bool isInAnEnchantedState = PlayerController.Instance.IsOverDefaulPoint() || PlayerController.Instance.HaveWeaponTypeNum > 0;
        bool isUnderDefaulPoint = PlayerController.Instance.IsUnderDefaulPoint();
        m_resultEventState.InitSetUp(
            m_endingStaging,
            isInAnEnchantedState,
            isUnderDefaulPoint
        );

        // The walk to the first target starts here; the events themselves begin when CheckEvent
        // sees the player arrive.
        PlayerController.Instance.setEventWalk(m_resultEventState.GetTargetPos().x);
        m_nowCursorIndex = 0;
    }

    /// <summary>
    /// Applies the values captured in Open to the player in this scene. The ending returns after
    /// setting the event flags and leaves status and weapons unchanged.
    /// </summary>
    private void PlayerInfoSetUp()
    {
        PlayerController.Instance.EventScene = true;
        PlayerController.Instance.EnableButtonPlus = false;

        if (m_endingStaging)
        {
            return;
        }

        if (!m_isRoadScreenFrom)
        {
            //Status update - ステータスの更新
            PlayerController.Instance.setHP(m_stageClearHP);
            // MP is applied as a short.
            PlayerController.Instance.setMP((short)m_stageClearMP);
        }

        //武器の更新
        List<AttributeType> haveWeaponType = m_stageClearWeaponType;
        bool enableDevelopWeapon = haveWeaponType.Count > 0;
        // activeWeapon is called only when at least one captured type was applied.
        if (enableDevelopWeapon)
        {
            for (int i = 0; i < haveWeaponType.Count; i++)
            {
                PlayerWeaponState.WeaponAttributeType type = PlayerWeaponState.WeponTypeConvert(haveWeaponType[i]);
                PlayerController.Instance.setWeaponAttributeType(type);
            }

            PlayerController.Instance.activeWeapon();
        }
    }

    private void SeletStage()
    {
        m_selectStage = true;
        m_enableSelectStage = false;
    }

    /// <summary>
    /// Adds the step, passes the index through GameParameter.wrap with 0 and the panel count, then
    /// rejects any index above m_maxSelectNum + 1. For example, with m_maxSelectNum 1 any result
    /// above 2 reverts to m_oldCursorIndex, with no sound and no cursor move.
    /// </summary>
    private void MoveCursor(int stepNum)
    {
        m_nowCursorIndex += stepNum;

        m_nowCursorIndex = GameParameter.wrap(m_nowCursorIndex, 0, m_resultPanel.Length);

        if ((m_maxSelectNum + 1) < m_nowCursorIndex)
        {
            m_nowCursorIndex = m_oldCursorIndex;
            return;
        }

        //Audio output - 音の出力
        GameParameter.playSe(
            SE_ID.SELECTION
        );

        Vector3 newPos = m_resultPanel[m_nowCursorIndex].GetPosition();

        m_selectCursor.Set(newPos, true);

        m_uiNumber.UpdateDisplayNumber(
            m_nowCursorIndex + 1
        );

        m_oldCursorIndex = m_nowCursorIndex;
    }

    /// <summary>
    /// Replaces the target's y with the player's, so only the horizontal distance must be under
    /// 0.5.
    /// </summary>
    private void CheckEvent()
    {
        Vector3 pos = m_resultEventState.GetTargetPos();
        pos.y = PlayerController.Instance.PlayerCenterPos.y;

        if (ixnoRia.Collision.CircleCollisionXY(pos, PlayerController.Instance.PlayerCenterPos, 0.5f))
        {
            // EventControl runs before NextEvent, so it acts on the event just reached; the next
            // target's x is stored afterwards.
            EventControl();
            m_resultEventState.NextEvent();
            m_nextMovePositionX = m_resultEventState.GetTargetPos().x;
        }
    }
    /// <summary>
    /// Seth, SelectStage and God start coroutines that Skip can stop, while StageTransition starts
    /// the stage connection at once. Other event types do nothing.
    /// </summary>
    private void EventControl()
    {
        switch (m_resultEventState.NowEventType)
        {
            case ResultEventState.EventType.Seth:
                m_coroutineNow = StartCoroutine(EventSeth());
                break;
            case ResultEventState.EventType.SelectStage:
                m_coroutineNow = StartCoroutine(EventSelectStage());
                break;
            case ResultEventState.EventType.God:
                m_coroutineNow = StartCoroutine(EventGod());
                break;
            case ResultEventState.EventType.StageTransition:
                NextStage();
                break;
        }
    }

    /// <summary>
    /// Waits half of time, then invokes the callback if it is not null; for example, time 2 waits 1
    /// second.
    /// </summary>
    private IEnumerator StartAnima(System.Action m_callvack, float time)
    {
        yield return new WaitForSeconds(0.5f * time);
        m_callvack?.Invoke();
    }

    /// <summary>
    /// Waits 1 second, takes the player's weapons, absorbs their points and walks on. Because
    /// WeaponConfiscationEvent returns 3, the absorption branch runs each time and waits 3.2
    /// seconds.
    /// </summary>
    private IEnumerator EventSeth()
    {
        yield return new WaitForSeconds(1);

        float teim = WeaponConfiscationEvent();

        if (teim > 0.0f || PlayerController.Instance.IsOverDefaulPoint())
        { 
            GameParameter.playSe(SE_ID.RESULT_LIFE_ABSORPTION);
            PlayerController.Instance.RestoreMaxPoint();
            m_darkEffect = SingletonMonoBehaviour<EffectManager>.Instance.Create(
                1102,
                PlayerController.Instance.transform.position,
                Quaternion.identity,
                null,
                false,
                0,
                true
            );
            m_darkEffect.SetSize(3);
            yield return new WaitForSeconds(teim + 0.2f);
        }

        // After a skip, Skip has already placed the player and reset the event state, so no walk
        // is started.
        if (!m_skip)
        {
            PlayerController.Instance.setEventWalk(m_nextMovePositionX);
        }
    }

    /// <summary>
    /// Waits 1 second. A player under the default point gets the ResultPoint animation, checked
    /// each end of frame, followed by a reset to default points and a recovery effect. The walk
    /// onward always follows.
    /// </summary>
    private IEnumerator EventGod()
    {
        yield return new WaitForSeconds(1);

        WaitForEndOfFrame tmp = new WaitForEndOfFrame();

        if (PlayerController.Instance.IsUnderDefaulPoint())
        {
            m_resultPoint.ActionStart();

            GameParameter.playSe(SE_ID.RESULT_LIFE_GRANT);
            while (!m_resultPoint.End())
            {
                yield return tmp;
            }

            PlayerController.Instance.DefaulPoint();
            PlayerController.Instance.PlayRecoverEffect();

            GameParameter.playSe(SE_ID.HP_RECOVERY);
            GameParameter.playSe(SE_ID.RESULT_LIFE_GRANT);
        }
        PlayerController.Instance.setEventWalk(m_nextMovePositionX);
    }

    /// <summary>
    /// Captures m_maxSelectNum at the start. It plays the treasure chip moving to its panel,
    /// without animation when skipped, then either runs the ending or waits for a confirmed choice.
    /// </summary>
    private IEnumerator EventSelectStage()
    {
        int nextStageNo = m_maxSelectNum;

        WaitForEndOfFrame tmp = new WaitForEndOfFrame();

        if (!m_skip)
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (m_treasureStageNo != 0)
        {
            m_treasureCips.Set(m_resultPanel[m_treasureStageNo - 1].GetPosition(), m_treasureStageNo, !m_skip);

            while (!m_treasureCips.IsEnd)
            {
                yield return tmp;
            }

            // Marks the treasure on its panel after the chip arrives; Skip makes the same call.
            m_resultPanel[m_treasureStageNo - 1].SetTreasure(true, m_treasureStageNo, false);
        }

        if (m_endingStaging)
        {
            yield return StartCoroutine(StartPanelFlasth());
            // The ending never starts a walk; it leaves through Epilogue instead.
            yield break;
        }

        // Setting the index to the highest open stage and then moving +1 puts the cursor on the
        // newest unlocked panel.
        m_nowCursorIndex = nextStageNo;
        MoveCursor(1);

        m_enableSelectStage = true;

        while (!m_selectStage)
        {
            yield return tmp;
        }

        m_selectCursor.Hidden();

        PlayerController.Instance.setEventWalk(m_nextMovePositionX);
    }

    /// <summary>
    /// Starts the chip animation with the player's current weapon types before removing them, since
    /// reading them afterwards would give none. The fixed 3 seconds returned here is the length
    /// EventSeth waits.
    /// </summary>
    private float WeaponConfiscationEvent()
    {
        m_resultWeaponCip.StartWeaponAnimation(PlayerController.Instance.GetHaveWeaponAttributeType().ToArray());

        PlayerController.Instance.AllRemoveWeapon();

        return 3.0f;
    }

    /// <summary>
    /// Lightens the background, shakes the camera and flashes each panel whose StartFlash returns
    /// true, 0.4 seconds apart. The shake lasts 0.4 × panel count + 5 seconds, for example 9
    /// seconds with 10 panels.
    /// </summary>
    private IEnumerator StartPanelFlasth()
    {
        m_bg.StartAdd(0.3f);

        yield return new WaitForSeconds(1.0f);

        SingletonMonoBehaviour<CameraManager>.Instance.setEventShake(
            0.4f * m_resultPanel.Length + 5,
            new Vector2(0.02f, 0.02f),
            true,
            null,
            true
        );

        int flashNum = 0;

        for (int i = 0; i < m_resultPanel.Length; i++)
        {
            if (m_resultPanel[i].StartFlash())
            {
                GameParameter.playSe(SE_ID.RESULT_PANEL_GET);
                flashNum += 1;

                // The right panel brightens one stage at the 15th and 40th flashed panel.
                if (flashNum == 15 || flashNum == 40)
                {
                    m_rightPanel.UpLightnessOneStage();
                }

                if (m_treasureStageNo != 0 && m_treasureStageNo == i + 1)
                {
                    m_treasureCips.Flash();
                }

                yield return new WaitForSeconds(0.4f);
            }
        }

        yield return new WaitForSeconds(2.0f);

        SingletonMonoBehaviour<Fade>.Instance.PlayAuto(
            () =>
            {
                m_rightPanel.HideAndTransparent(0.2f);
            },
            null,
            3.0f,
            Color.white,
            false);

        GameParameter.playSe(SE_ID.ABILITY_RAISE);

        yield return new WaitForSeconds(3.0f);

        // The looping sound's handle is kept so it can be stopped with stopSe once the final fade
        // is done.
        int seManageNum = GameParameter.playSe(SE_ID.ABILITY_RAISE, true);

        // Waits for the god panel animation to end before the two closing flashes.
        yield return new WaitWhile(() => m_godPanelController.iSEnd(true) == false);

        yield return new WaitForSeconds(1.0f);

        SingletonMonoBehaviour<Fade>.Instance.PlayFlash();

        GameParameter.playSe(SE_ID.WARP_WHEN_COME_DOOR);

        yield return new WaitForSeconds(1.0f);

        SingletonMonoBehaviour<Fade>.Instance.PlayFlash();

        GameParameter.playSe(SE_ID.ABILITY_RAISE);

        yield return new WaitForSeconds(0.5f);

        SingletonMonoBehaviour<EffectManager>.Instance.Create(
            1144,
            Vector3.zero,
            Quaternion.identity,
            gameObject.transform,
            false,
            0,
            true
        ).SetSize(3);

        SingletonMonoBehaviour<Fade>.Instance.PlayAuto(
            () =>
            {
                m_frontBlack.SetActive(true);
            },
            null,
            3.0f,
            Color.white,
            false);

        yield return new WaitForSeconds(4.0f);

        GameParameter.stopSe(seManageNum);

        // Allows pausing again before handing over to the epilogue.
        PauseWindow.IsNotOpen = false;

        Epilogue.Open();
    }

    /// <summary>
    /// Reads the target stage from the cursor index before overwriting it with -100, and allows
    /// pausing again once the connection completes.
    /// </summary>
    private void NextStage()
    {
        StageConnect.StartConnect(
            m_nextNumber.GetNextStage(m_nowCursorIndex),
            null,
            () =>
            {
                PauseWindow.IsNotOpen = false;
            }
        );

        m_nowCursorIndex = -100;

        Tutorial.TutorialDataDelete();
    }

    /// <summary>
    /// Works only once the player, EventManager and event state exist.
    /// </summary>
    private void Skip()
    {
        if (!PlayerController.IsInstance)
        {
            return;
        }

        if (!SingletonMonoBehaviour<EventManager>.IsInstance)
        {
            return;
        }

        if (!m_resultEventState.SetUp)
        {
            return;
        }

        // Relies on the enum order: only events up to SelectStage can be skipped. The skip places
        // the player at the centre without weapons and at full points, finishes the treasure and
        // chip animations, stops the running coroutine and jumps the state to the stage-select
        // event.
        if (m_resultEventState.NowEventType <= ResultEventState.EventType.SelectStage)
        {
            PlayerController.Instance.SetPositionX(m_resultEventState.GetCenterPos().x);
            PlayerController.Instance.AllRemoveWeapon();
            PlayerController.Instance.RestoreMaxPoint();

            if( m_darkEffect != null)
            {
                m_darkEffect.Discard();
            }

            if (m_treasureStageNo != 0)
            {
                m_resultPanel[m_treasureStageNo - 1].SetTreasure(true, m_treasureStageNo, false);
            }

            if(m_coroutineNow != null)
            {
                StopCoroutine(m_coroutineNow);
                m_coroutineNow = null;
            }

            m_resultWeaponCip.ForcedEnd();
            m_treasureCips.Skip();

            m_skip = true;
            m_resultEventState.SetStageSelectEvent();
        }

        // If a stage was already confirmed, skipping goes straight to the stage connection.
        if (m_selectStage)
        {
            NextStage();
        }
    }
}
