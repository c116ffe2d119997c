/*
 * Runs a stage exit door. Unity's Update drives the door animation, while the gimmick update
 * watches for the player standing at the open door and pushing up. Trigger callbacks set the
 * player-hit flag, and the first frame of contact shows an UP button help keyed by this object's
 * instance id. On a valid press the gate type picks the exit: a debug stage jump, a return to
 * stage select, a boss exit, an ending connection, or a scripted walk-in that leads to the results
 * screen. m_exit blocks a second activation.
 */
using UnityEngine;
using System.Collections;
using GarraLix;
using GarraLix.Audio;
using GarraLix.CommonInput;

public class StageGate : GimmickBase, IGimmickArrangement {
    //==============================================================
    //　↓ Public Input ↓
    //--------------------------------------------------------------
    public enum GateType : int {
        StageSelect,            // ステージセレクト開始ゲート
        Ending,                 // エンディングゲート
        Debug,                  // デバッグ操作
        BossGate,               // ボス部屋ゲーﾄ
        NextStage,              // 通常進行・ボスじゃない
    };

	//==============================================================
	//　↓ Functions ↓
	//--------------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		m_playerLayer = LayerMask.NameToLayer("Player");
	}

	void Update () {

		// The Instance check comes first, so isAllStop is reached only when a BattleManager
		// exists; while it reports a stop, the door animation pauses.
		if (SingletonMonoBehaviour<BattleManager>.Instance && BattleManager.isAllStop())
		{
			return;
		}

		if ( m_gate != null )
		{
			m_gate.DoorUpdate();
		}
	}

	public override void update() {
        // All interaction waits for the Open mode; any other mode skips the rest.
        var gateMode = m_gate.GetOpenMode();
        if (gateMode == GateAction.OpenMode.Open)
        {
            if (m_playerHit)
            {
                // m_inArea makes ButtonHelp.Create run once per visit instead of every frame.
                if (!m_inArea)
                {
                    ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID());
                    m_inArea = true;
                }
                
                // Entry needs nearly full up input, 0.98 or more. It is refused while already
                // exiting, while the player is dead, while a wall scratch plays, during an event
                // or during a magic animation.
                if (SingletonMonoBehaviour<InputManager>.Instance.GetVerticalPow() >= .98f)
                {
                    if (!m_exit && !PlayerController.Instance.isDead() && !SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllPlayCheck() && !SingletonMonoBehaviour<EventManager>.Instance.IsEvent && !PlayerController.Instance.IsNowMagicalAnimation())
                    {

                        // An active slip effect is ended first, clearing both the stage flag and
                        // the player's slip state.
                        if (SingletonMonoBehaviour<StageInfoManager>.Instance.StageEffect_Slip)
                        {
                            SingletonMonoBehaviour<StageInfoManager>.Instance.StageEffect_Slip = false;
                            PlayerController.Instance.EndSlip();
                        }

                        if (m_gateType == GateType.Debug)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE);

                            OpenNextStage();
                        }
                        else if (m_gateType == GateType.StageSelect)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE);


                            // Clear time, stage number and a slot save are written before the fade
                            // starts.
                            SaveData.m_playSaveData.m_stageClearTime =SingletonMonoBehaviour<BattleManager>.Instance.GetTime();

                            SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
                            SaveData.PlaySave(SaveData.m_slotNumber);

                            SingletonMonoBehaviour<Fade>.Instance.PlayManual(() => StageSelect.Open(GATE_WARP_SE), null, 1, new Color());
                        }
                        else if (m_gateType == GateType.BossGate)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE);

                            SaveData.m_playSaveData.m_stageClearTime =SingletonMonoBehaviour<BattleManager>.Instance.GetTime();

                            SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
                            SaveData.PlaySave(SaveData.m_slotNumber);

                            // For boss gates, m_exit is reset inside the fade callback, so this
                            // gate can fire again after stage select opens; other types stay
                            // locked.
                            SingletonMonoBehaviour<Fade>.Instance.PlayManual(() =>
                            {
                                m_exit = false;
                                StageSelect.Open(GATE_WARP_SE);
                            }, null, 1, new Color());

                            m_exit = true;
							// Battle characters are frozen while the fade runs.
							SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
                        }
                        else if (m_gateType == GateType.Ending)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE);

                            SaveData.m_playSaveData.m_stageClearTime = SingletonMonoBehaviour<BattleManager>.Instance.GetTime();

                            SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
                            SaveData.PlaySave(SaveData.m_slotNumber);

							// The ending gate connects straight to m_connectStageNo without a fade
							// here.
							StageConnect.StartConnect(m_connectStageNo, null, null);
                        }
                        else if (m_gateType == GateType.NextStage)
                        {
							SaveData.m_playSaveData.m_stageClearTime = SingletonMonoBehaviour<BattleManager>.Instance.GetTime();

							SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
							// NextStage also overwrites treasure data before saving, and it plays
							// no sound at this point; its sounds come later in the door callback.
							SaveData.m_playSaveData.OverwriteTreasure();
							SaveData.PlaySave(SaveData.m_slotNumber);

                            // The UP help is removed, manager flags are raised, characters are
                            // frozen and time counting stops before the goal event is prepared.
                            SingletonMonoBehaviour<GimmickManager>.Instance.EventInvokerNowFlag = true;
                            ButtonHelp.Delete(gameObject.GetInstanceID());
                            
                            SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = true;
							SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
							SingletonMonoBehaviour<BattleManager>.Instance.CountTime(false);
							SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;

                            PlayerController.Instance.GoalEventPreparation();
                            // The walk-in coroutine runs first; the callback then plays the door
                            // sounds, hides the player and opens results once the jingle ends.
                            SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel
                                (
                                // 開幕待機
                                EnterTheDoorEvent(),
                                // ドア開幕
                                () =>
                                {
									SingletonMonoBehaviour<AudioManager>.Instance.StopBgm();
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE);
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE);

                                    // GoalEvent gets 60 and a callback that hides the player
                                    // object. Results open from the jingle's completion callback,
                                    // not from GoalEvent.
                                    PlayerController.Instance.GoalEvent(60, 
                                    () =>
                                    {
                                        PlayerController.Instance.Player.SetActive(false);
                                    });

                                    // リザルトに行く
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SE_ID.STAGE_CLEAR_WHEN_USE_JINGLE, () =>
                                    {
                                        Result.Open();
                                    });
                                });
                        }

                        // Set after every branch, so holding up cannot start the exit again on
                        // later frames.
                        m_exit = true;
                    }
                }
            }
            else if (m_inArea)
            {
                // Leaving the trigger while the door is open removes the help once and allows it
                // to be shown again on return.
                m_inArea = false;
                ButtonHelp.Delete(gameObject.GetInstanceID());
            }
        }
    }
    //--------------------------------------------------------------
    // 次のステージを開く
    private void OpenNextStage() {
        // A connect number of 0 or below falls back to 99, so an unset 0 connects to stage 99.
        int stage = m_connectStageNo;
        if (stage <= 0) {
            stage = 99;
        }

		StageConnect.StartConnect(stage, null, null);
    }
    //--------------------------------------------------------------
    // 初期設定
    public void SetUp(BaseData.GimmickArrangementData data) {

        // sParam[0] overrides the serialized default type. Debug and StageSelect gates open at
        // once through Open(true); the others wait for Open.
        m_gateType = (GateType)data.m_sParam[0];
        bool openFlag = m_gateType == GateType.Debug || m_gateType == GateType.StageSelect;
        if (openFlag) {
			// 最初から開いてる
			m_gate.Open(true);
        }

		// 繋げるステージ
        m_connectStageNo = data.m_sParam[1];
    }
    //--------------------------------------------------------------
    //　ドアを開ける
    public void Open() {
        // Open and Close do nothing when no GateAction is assigned.
        if (m_gate == null) {
            return;
        }
        m_gate.Open();
    }
    //--------------------------------------------------------------
    //　ドアを閉じる
    public void Close() {
        if (m_gate == null) {
            return;
        }
        m_gate.Close();
    }
    public bool IsOpen() {
        return m_gate.GetOpenMode() == GateAction.OpenMode.Open;
    }
    //--------------------------------------------------------------
    ///////////////////////////////////
    //
    //  種類関連
    //
    //////////////////////////////////
    // エンディングゲートか？
    public bool IsEndingGate() {
        return m_gateType == GateType.Ending;
    }
    // ボスゲートか？
    public bool IsBossGate() {
        return m_gateType == GateType.BossGate;
    }
    // ステージ選択ゲートか？
    public bool IsStartGate() {
        return m_gateType == GateType.StageSelect;
    }
    // 指定のタイプか？
    public bool IsType(GateType type) {
        return type == m_gateType;
    }
	// 今のタイプを返す
	public GateType GetType()
	{
		// Declaring GetType hides object.GetType. Calls through a StageGate reference return the
		// gate type, while calls through object or base-class references still return the runtime
		// Type.
		return m_gateType;
	}
	//--------------------------------------------------------------
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
		{
			// While WallMimicry is set, entering leaves m_playerHit untouched, so the door cannot
			// be used; exit still clears it.
			if (WallMimicry)
			{
				return;
			}
			m_playerHit = true;
		}
	}
	//--------------------------------------------------------------
	private void OnTriggerExit2D(Collider2D collision)
	{
		if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
		{
			m_playerHit = false;
		}
	}
	//==============================================================
	//　↓ Private Function Word ↓
	//--------------------------------------------------------------
	private IEnumerator EnterTheDoorEvent() {

        // After a one-second pause the player walks to the gate's x, and the loop then yields each
        // frame until setEventWalk's callback sets exit.
        yield return new WaitForSeconds(1f);

        bool exit = false;
        PlayerController.Instance.setEventWalk(transform.position.x, () =>
        {
            exit = true;
        });

        while (!exit)
        {
            yield return null;
        }

        // 演出上必要な硬直
        yield return new WaitForSeconds(0.2f);
    }

    //==============================================================
    //　↓ Private Variable ↓
    //--------------------------------------------------------------
    // ゲートの挙動
    [SerializeField]
    private GateType m_gateType = GateType.Debug;
    // 繋げるステージ番号
    [SerializeField]
    private int m_connectStageNo;

    /// <summary>
    /// This is the door controller: its open mode gates all interaction, and its DoorUpdate runs
    /// from Update.
    /// </summary>
    [SerializeField]
    private GateAction m_gate;

    // 抜けたか？
    private bool m_exit;

    private bool m_inArea;

    /// <summary>
    /// Sound ids passed to PlaySe; GATE_WARP_SE is also passed to StageSelect.Open.
    /// </summary>
    private readonly int GATE_IN_SE = 69;
    private readonly int GATE_WARP_SE = 70;
    private readonly int GATE_KEY_SE = 21;

	private int m_playerLayer;

    /// <summary>
    /// Set and cleared by the trigger callbacks, and read by update to tell whether the player is
    /// at the door.
    /// </summary>
    private bool m_playerHit;
}
