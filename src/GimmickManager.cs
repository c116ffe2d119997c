/*
 * Keeps the stage's gimmicks registered and updates them once per frame, and tracks the
 * wall-scratch, door and break-effect state that depends on them. Gimmicks enter and leave through
 * addGimmcik and removeGimmcik, which rebuild two array snapshots that Update and every lookup
 * read by index. Update waits for the stop flags and for WallScratchsAllPreparationDone, spreads
 * player-near checks over several frames, and then runs each gimmick. Wall-scratch checks can
 * start doorOnceOpen, which halts the battle, pans the camera to the next-stage gate, opens it and
 * then resumes everything. The gate stored by that coroutine is what RepairOrBreakCheck and
 * DoorOpenWait later use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GimmickManager : SingletonMonoBehaviour<GimmickManager>
{
//----- param -----
    private bool m_stop = false;
    public bool IsStop { get { return m_stop; } set { m_stop = value; } }

    private bool m_eventInvokerNowFlag;
    public bool EventInvokerNowFlag { get { return m_eventInvokerNowFlag; } set { m_eventInvokerNowFlag = value; } }

    /// <summary>
    /// Cached in Start and used by Update for the player-near test, so Update expects Start to have
    /// run first.
    /// </summary>
    private BattleManager m_battleManager;

    /// <summary>
    /// Registration lists; both are changed only through addGimmcik and removeGimmcik.
    /// </summary>
    private List<GimmickBase>   m_gimmicks = new List<GimmickBase>();
    private List<Transform>     m_gimmickTransforms = new List<Transform>();

    /// <summary>
    /// Snapshots of the two lists. Update, damageGodMagicInCamera and setNeedUpdateLookBossRoom
    /// read index i of both arrays as the same gimmick, so the two must stay in step. Both are null
    /// until the first registration, and every loop below checks for that.
    /// </summary>
    private GimmickBase[]     m_gimmickArrays;
    private Transform[]     m_gimmickTransformArrays;

    const int PLAYER_NEAR_CHECK_SPLIT_NUM = 10;
    /// <summary>
    /// Index of the slice that the next split player-near check will cover.
    /// </summary>
    private int m_playerNearCheckSplitCnt = 0;


    private bool m_wallScratchsAllRepairFlag = false;
    public  bool IsWallScratchsAllRepairFlag { get { return m_wallScratchsAllRepairFlag; } }
    private bool m_wallScratchsAllBreakFlag = false;
    public bool IsWallScratchsAllBreakFlag { get { return m_wallScratchsAllBreakFlag; } }

    /// <summary>
    /// Ids of wall scratches, with duplicates kept out by AddWallScratchInstanceId.
    /// </summary>
    private List<int> m_wallScratchInstansIds = new List<int>(); 
    /// <summary>
    /// After WallScratchsOverlapCheck runs, this holds the caller's own list rather than a copy, so
    /// EnemyInstanceISCheck removes entries from that list too.
    /// </summary>
    public List<int> m_enemyInstanceIds = new List<int>(); 

    private List<int> m_muralPieceNums = new List<int>();
    /// <summary>
    /// Resets the counts to three zero slots. Before the first call the list is empty, so
    /// AddMuralPieceNum ignores every index and GetMuralPieceNum returns 0.
    /// </summary>
    public void MuralPieceNumInit()
    {
        m_muralPieceNums.Clear();
        for (int i = 0; i < 3; i++)
        {
            m_muralPieceNums.Add(0);
        }
    }
    public void AddMuralPieceNum(int index, int value)
    {
        // An index at or past the slot count is ignored, e.g. index 3 after MuralPieceNumInit.
        if (index >= m_muralPieceNums.Count)
        {
            return;
        }
        m_muralPieceNums[index] += value;
    }

    public int GetMuralPieceNum(int index)
    {
        if (index >= m_muralPieceNums.Count)
        {
            return 0;
        }
        return m_muralPieceNums[index];
    }

    private bool m_doorOnceOpenFlag = false;
    public bool DoorOnceOpenFlag { get { return m_doorOnceOpenFlag; } }

    /// <summary>
    /// Camera position saved when doorOnceOpen starts; the second pan moves the camera back to it.
    /// </summary>
    private Vector3 m_initCameraPos = Vector3.zero;
    /// <summary>
    /// Set only by doorOnceOpen and cleared by WallScratchDataInit; while it is null,
    /// RepairOrBreakCheck does nothing.
    /// </summary>
    private StageGate m_stageGate = null;

    private bool m_doorOpenRunning = false;
    public bool IsDoorOpenRunning { get { return m_doorOpenRunning; } set { m_doorOpenRunning = value; } }

    /// <summary>
    /// Cleared at the start of WallScratchsAllPreparationDone and set again when it ends. Update
    /// does nothing while it is false.
    /// </summary>
    private bool m_wallScratchsAllPreparationEnd = false;
    public bool WallScratchsAllPreparationEnd { get { return m_wallScratchsAllPreparationEnd; } set { m_wallScratchsAllPreparationEnd = value; } }


    [SerializeField]
    private GameObject m_effectBreak;
    private List<EffectBreak> m_effectBreaks = new List<EffectBreak>();

    /// <summary>
    /// Called at the end of each Update that is not stopped. An entry finishes once every Animator
    /// under its clone is at normalizedTime 1 or more on layer 0. The clone is then destroyed, the
    /// callback is run once and the entry leaves the list.
    /// </summary>
    private void EffectBreakPlay()
    {
        for (int i = 0; i < m_effectBreaks.Count; i++)
        {
            if (m_effectBreaks[i].m_effectBreakAnims != null && 0 < m_effectBreaks[i].m_effectBreakAnims.Length)
            {
                // Stays true only if no animator is still playing; the inner loop breaks at the
                // first one below 1.
                bool flag = true;
                for (int j = 0; j < m_effectBreaks[i].m_effectBreakAnims.Length; j++)
                {
                    if (m_effectBreaks[i].m_effectBreakAnims[j].GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag == true)
                {
                    m_effectBreaks[i].m_effectBreakAnims = null;
                    if (m_effectBreaks[i].m_work_effectBreak != null)
                    {
                        UnityEngine.Object.Destroy(m_effectBreaks[i].m_work_effectBreak);
                        m_effectBreaks[i].m_work_effectBreak = null;
                    }
                    if (m_effectBreaks[i].m_effectBreakCallback != null)
                    {
                        m_effectBreaks[i].m_effectBreakCallback();
                        m_effectBreaks[i].m_effectBreakCallback = null;
                    }
                    m_effectBreaks.Remove(m_effectBreaks[i]);
                }
            }
        }
    }

    /// <summary>
    /// One running break effect: the spawned clone, its animators and the callback to run when they
    /// finish.
    /// </summary>
    class EffectBreak
    {
        public GameObject m_work_effectBreak;
        public Animator[] m_effectBreakAnims = null;
        public Action m_effectBreakCallback;
    }

    /// <summary>
    /// pos is applied as localPosition under this manager's transform, so it is in the manager's
    /// local space. The animators are gathered once here, and EffectBreakPlay then polls them.
    /// </summary>
    public void EffectBreakPlayStart(Vector3 pos, Action callback)
    {
        EffectBreak work_effectBreak = new EffectBreak();

        GameObject clone = GameObject.Instantiate(m_effectBreak);
        clone.SetActive(true);
        clone.transform.SetParent(this.transform);
        clone.transform.localPosition = pos;
        clone.transform.localScale = Vector3.one;
        work_effectBreak.m_work_effectBreak = clone;
        work_effectBreak.m_effectBreakAnims = work_effectBreak.m_work_effectBreak.GetComponentsInChildren<Animator>();
        work_effectBreak.m_effectBreakCallback = callback;
        m_effectBreaks.Add(work_effectBreak);
    }

    public void AddWallScratchInstanceId(int instance)
    {
        // A linear search keeps each id in the list at most once.
        if (!IsWallScratchInstanceIdSameChaeck(instance))
        {
            m_wallScratchInstansIds.Add(instance);
        }
    }

    public bool IsWallScratchInstanceIdSameChaeck(int instance)
    {
        for (int i = 0; i < m_wallScratchInstansIds.Count; i++)
        {
            if (m_wallScratchInstansIds[i] == instance)
            {
                return true;
            }
        }
        return false;
    }

    public void WallScratchInstanceIdDelete(int instance)
    {
        m_wallScratchInstansIds.Remove(instance);
    }

    public void WallScratchInstanceIdClear()
    {
        m_wallScratchInstansIds.Clear();
    }

    //--------

    public void addGimmcik( GimmickBase gimmick )
    {
        if( GameParameter.addCollectionCheck<GimmickBase>(m_gimmicks, gimmick) )
        {
            m_gimmickArrays = m_gimmicks.ToArray();
        }
        if (GameParameter.addCollectionCheck<Transform>(m_gimmickTransforms, gimmick.transform))
        {
            m_gimmickTransformArrays = m_gimmickTransforms.ToArray();
        }
    }

    /// <summary>
    /// Mirrors addGimmcik: each snapshot is rebuilt only when its removeCollectionCheck call
    /// returns true.
    /// </summary>
    public void removeGimmcik( GimmickBase gimmick )
    {
        if (GameParameter.removeCollectionCheck<GimmickBase>(m_gimmicks, gimmick))
        {
            m_gimmickArrays = m_gimmicks.ToArray();
        }
        if (GameParameter.removeCollectionCheck<Transform>(m_gimmickTransforms, gimmick.transform))
        {
            m_gimmickTransformArrays = m_gimmickTransforms.ToArray();
        }
    }
    
//----- method -----
    // Use this for initialization
    void Start()
    {
        m_battleManager = SingletonMonoBehaviour< BattleManager >.Instance;
    }

    // Update is called once per frame
    void Update()
    {

        // Checked in order: global stop, this manager's stop, then wall-scratch preparation. When
        // any of them holds, the player-near checks, gimmick updates and break effects all wait.
        if ( BattleManager.isAllStop() )
        {
            return;
        }

        if ( m_stop )
        {
            return; //停止中
        }

        //初期化ができていないのでreturn
        if (m_wallScratchsAllPreparationEnd == false)
        {
            return;
        }


        if ( m_gimmickArrays != null )
        {
            int len = m_gimmickArrays.Length;

            //ボスステージじゃなかったら実行
            if(!SingletonMonoBehaviour<BattleManager>.Instance.IsBossRoomAction)
            { 
                if (PLAYER_NEAR_CHECK_SPLIT_NUM < len)
                {
                    // Splits the list into PLAYER_NEAR_CHECK_SPLIT_NUM slices and checks one slice
                    // per frame. Example: 25 gimmicks gives plusLen = ceil(2.5) = 3, so
                    // each frame covers 3 and slices 0..8 cover 0..26, clamped to 25. Slice 9 is
                    // empty.
                    int plusLen = (len + PLAYER_NEAR_CHECK_SPLIT_NUM - 1) / PLAYER_NEAR_CHECK_SPLIT_NUM;
                    // The end index is clamped to len because rounding can make plusLen * 10
                    // exceed the count. Rounding up means every index falls in some slice,
                    // e.g. 14 gimmicks gives plusLen = 2 and slices 0..6 cover all of them.
                    for (int i = (m_playerNearCheckSplitCnt + 0) * plusLen, n = Mathf.Clamp((m_playerNearCheckSplitCnt + 1) * plusLen, 0, len); i < n; i++)
                    {
                        m_gimmickArrays[i].NeedUpdate = m_battleManager.isInStagePlayerNear(m_gimmickTransformArrays[i].position);
                    }
                    // The slice index goes up by one and is passed through GameParameter.wrap with
                    // bounds 0 and the split count, so each frame checks the next slice.
                    m_playerNearCheckSplitCnt = GameParameter.wrap(m_playerNearCheckSplitCnt + 1, 0, PLAYER_NEAR_CHECK_SPLIT_NUM);
                }
                else
                {
                    // With 10 or fewer gimmicks, every one is checked every frame.
                    for (int i = 0; i < len; i++)
                    {
                        m_gimmickArrays[i].NeedUpdate = m_battleManager.isInStagePlayerNear(m_gimmickTransformArrays[i].position);
                    }
                }
            }

            // updateAlways runs for every gimmick each frame. update runs only for those marked
            // NeedUpdate that are not in the wall-mimicry state.
            for ( int i = 0; i < len; i++ )
            {
                m_gimmickArrays[i].updateAlways();
                
                //壁判定の壁(壁状態)は無視
                if (m_gimmickArrays[i].NeedUpdate && !m_gimmickArrays[i].WallMimicry)
                {
                    m_gimmickArrays[i].update();
                }

            }
        }

        EffectBreakPlay();
    }

    /// <summary>
    /// Forwards updateInit to each registered gimmick; does nothing before any registration.
    /// </summary>
    public void updateInit()
    {
        if( m_gimmickArrays != null )
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++ )
            {
                m_gimmickArrays[i].updateInit();
            }
        }
    }
    //--------
    public void WallScratchDataInit()
    {
        WallScratchInstanceIdClear();
        m_wallScratchsAllRepairFlag = false;
        m_wallScratchsAllBreakFlag = false;
        m_doorOnceOpenFlag = false;
        m_stageGate = null;
    }

    /// <summary>
    /// A gimmick is marked for update if it updates outside the boss room or StageFloorDB places it
    /// inside the boss room; updateInit then runs on it. The flags stay as set, because Update
    /// skips the near checks during the boss room.
    /// </summary>
    public void setNeedUpdateLookBossRoom()
    {

        if ( m_gimmickArrays != null )
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++ )
            {
                m_gimmickArrays[i].NeedUpdate = m_gimmickArrays[i].IsUpdateOutBossRoom || StageFloorDB.Instance.InBossRoom(m_gimmickTransformArrays[i].position);

                m_gimmickArrays[i].updateInit();
            }
        }
    }
    //--------

    //初期化
    public void reset()
    {
        if ( m_gimmickArrays != null )
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++ )
            {
                m_gimmickArrays[i].reset();
            }
        }
        
    }
    //リスタート位置通過
    public void passRestartPoint()
    {
        if ( m_gimmickArrays != null )
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++ )
            {
                m_gimmickArrays[i].passRestartPoint();
            }
        }
    }
    //リスタート
    public void restart()
    {
        if ( m_gimmickArrays != null )
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++ )
            {
                m_gimmickArrays[i].restart();
            }
        }
    }

    // --------
    // ダメージありが神魔法でカメラねにはいっていたら有無をいわさずダメージを与える
    public bool damageGodMagicInCamera()
    {
        bool result = false;
        if (m_gimmickArrays != null)
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if( m_gimmickArrays[i] is GimmickDamage && (m_gimmickArrays[i] as GimmickDamage).isNeedDamage && !SingletonMonoBehaviour< CameraManager >.Instance.CheckScreenOut(m_gimmickArrays[i].transform.position))
                {
                    if( (m_gimmickArrays[i] as GimmickDamage).damageMagicGimiick(Constants.AttributeType.God) == true )
                    {

                        result = true;
                        SingletonMonoBehaviour< EffectManager >.Instance.Create(1111, m_gimmickTransformArrays[i].position, Quaternion.Euler(Vector3.zero), null, false );

                    }
                }
            }
        }
        return result;
    }

    #region GimmickBossGate制御
    /// <summary>
    /// Returns the first BossGate in registration order whose GateType equals type, or null.
    /// </summary>
    public BossGate GetControlBossGate(Constants.CharacterArrangementType type)
    {
        
        if (m_gimmickArrays != null)
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if ( m_gimmickArrays[i] is BossGate)
                {
                    BossGate bossGate = m_gimmickArrays[i] as BossGate;
                    if( bossGate.GateType == type)
                    {
                        return bossGate;

                    }

                }
            }
        }

        return null; //あるゲートのみ返す
    }

    /// <summary>
    /// An exact type match wins, but a Boss exit also answers a LastBoss request. The first gate in
    /// array order that fits either rule is returned, so a Boss exit placed before a LastBoss exit
    /// is returned for LastBoss.
    /// </summary>
    public BossGateExit GetControlBossGateExit(Constants.CharacterArrangementType type)
    {

        if (m_gimmickArrays != null)
        {
            for( int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if ( m_gimmickArrays[i] is BossGateExit)
                {
                    BossGateExit bossGate = m_gimmickArrays[i] as BossGateExit;
                    if( bossGate.GateType == type)
                    {
                        return bossGate;
                    }
                    else if (bossGate.GateType == Constants.CharacterArrangementType.Boss&& type == Constants.CharacterArrangementType.LastBoss)
                    {
                        return bossGate;
                    }

                }
            }
        }

        return null; //あるゲートのみ返す
    }
    #endregion
    
    //冥界へ行くゲート
    public UnderWorldGate GetUnderWorldGate()
    {
        
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is UnderWorldGate)
                {
                    UnderWorldGate gate = m_gimmickArrays[i] as UnderWorldGate;
                    return gate;

                }
            }
        }

        return null; //あるゲートのみ返す
    }

    //エンディングゲート
    public StageGate GetEndingGate()
    {
        
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is StageGate)
                {
                    StageGate stageGate = m_gimmickArrays[i] as StageGate;
                    if( stageGate.IsEndingGate())
                    {

                        return stageGate;
                    }
                }
            }
        }

        return null; //あるゲートのみ返す
    }

    /// <summary>
    /// ボス前の対になる壁
    /// ボスの部屋で関わってくる事だけだと思う
    /// </summary>
    /// <returns></returns>
    public BossMural GetBossMural()
    {
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is BossMural)
                {
                    BossMural mural = m_gimmickArrays[i] as BossMural;
                    return mural;
                }
            }
        }

        return null;
    }

    //イベントで使用される可能性のある台座の情報のみ
    public Pedestal[] GetEventPedestal()
    {
        List<Pedestal> pedestalList = new List<Pedestal>();
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if ( m_gimmickArrays[i] is Pedestal)
                {
                    pedestalList.Add(m_gimmickArrays[i] as Pedestal);

                }
            }
        }

        return pedestalList.ToArray();
    }


    //エンディング用ステージオブジェクト
    public EndingStatue GetEndingStatue()
    {
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is EndingStatue)
                {
                    return m_gimmickArrays[i] as EndingStatue;

                }
            }
        }

        return null;
    }

    //ステージに配置されてるゲートを全て取得する
    public StageGate[] GetStageGate(StageGate.GateType type)
    {
        List<StageGate> gateList = new List<StageGate>();
        if (m_gimmickArrays != null)
        {
            for ( int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if ( m_gimmickArrays[i] is StageGate)
                {
                    StageGate gate = m_gimmickArrays[i] as StageGate;
                    if (gate.IsType(type))
                    {
                        gateList.Add(gate);
                    }
                }
            }
        }

        return gateList.ToArray(); //あるゲートのみ返す
    }

    /// <summary>
    /// Collects the WarpGates whose Conditons equal conditions; empty when none match.
    /// </summary>
    public WarpGate[] GetWarpGate(WarpGate.Conditions conditions)
    {
        List<WarpGate> gateList = new List<WarpGate>();
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is WarpGate)
                {
                    WarpGate gate = m_gimmickArrays[i] as WarpGate;
                    if (gate.Conditons == conditions)
                    {
                        gateList.Add(gate);
                    }
                }
            }
        }

        return gateList.ToArray(); //あるゲートのみ返す
    }

    /// <summary>
    /// Builds a new list on each call. With Visible true, only scratches reporting IsVisible are
    /// returned; by default every registered WallScratch is.
    /// </summary>
    public List<WallScratch> GetWallScratchs(bool Visible = false)
    {
        List<WallScratch> datas = new List<WallScratch>();
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is WallScratch)
                {
                    if (Visible)
                    {
                        if((m_gimmickArrays[i] as WallScratch).IsVisible)
                        { 
                            datas.Add(m_gimmickArrays[i] as WallScratch);
                        }
                    }
                    else
                    {
                        datas.Add(m_gimmickArrays[i] as WallScratch);
                    }
                }
            }
        }

        return datas;
    }

    /// <summary>
    /// Index 0, 1 and 2 are set when any scratch, visible or not, has Type1, Type2 or Type3.
    /// Example: scratches of Type1 and Type3 give {true, false, true}.
    /// </summary>
    public bool[] GetStageWallScratchsColorType()
    {
        bool[] array = new bool[3];
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].IsColorType == (int)WallScratch.ColorType.Type1)
            {
                array[0] = true;
            }
            if (datas[i].IsColorType == (int)WallScratch.ColorType.Type2)
            {
                array[1] = true;
            }
            if (datas[i].IsColorType == (int)WallScratch.ColorType.Type3)
            {
                array[2] = true;
            }
        }
        return array;
    }

    /// <summary>
    /// Returns false at the first unrepaired scratch; with no scratches the all-repaired flag is
    /// still set. When the door has not been opened yet, a dead player gives true without the door
    /// event. Otherwise the event starts on the first NextStage gate, or false is returned if there
    /// is none, with the flag already set. Once the door has opened, this returns true with no
    /// event.
    /// </summary>
    public bool WallScratchsAllRepairCheck()
    {
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].IsRepair == false)
            {
                return false;
            }
        }
        m_wallScratchsAllRepairFlag = true;

        //ドア状態が変化していなかったらサウンド演出を実施
        if (m_doorOnceOpenFlag == false)
        {

            if (PlayerController.Instance.isDead())
            {
                return true;
            }

            var storeGateList = GetStageGate(StageGate.GateType.NextStage);
            //存在してるか
            if (storeGateList != null && 0 < storeGateList.Length)
            {
                m_doorOpenRunning = true;
                SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(doorOnceOpen(storeGateList[0]));
            }
            else
            {
                return false;
            }

         
        }

        return true;
    }

    //ゲートが開くイベント
    public IEnumerator doorOnceOpen(StageGate sg)
    {
        m_stageGate = sg;

        //バトルの更新を止める
        SingletonMonoBehaviour< BattleManager >.Instance.stopBattleCharaAll();
        PlayerController.Instance.FullStop();
        // This manager is stopped as well, so its Update and break effects pause, while this
        // coroutine runs on EventInvoker and keeps going.
        SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;
        SingletonMonoBehaviour< EnemyManager >.Instance.IsStop = true;
        SingletonMonoBehaviour<EffectManager>.Instance.IsStop = true;
        SingletonMonoBehaviour<BulletManager>.Instance.IsStop = true;
        SingletonMonoBehaviour< CameraManager >.Instance.IsMoveFollowPlayerEventDuring = false;
        SingletonMonoBehaviour< CameraManager >.Instance.IsMoveFollowPlayerStop = true;
        SingletonMonoBehaviour< BattleManager >.Instance.CountTime(false);

        m_initCameraPos = SingletonMonoBehaviour< CameraManager >.Instance.transform.position;

        SingletonMonoBehaviour<CameraManager>.Instance.setEventMove(m_initCameraPos, m_stageGate.transform.position, 1f, () =>
        {
            //ドア開けるサウンド
            SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(27);

            //ドアを開く
            m_stageGate.Open();
        });

        while( !m_stageGate.IsOpen() )
        {
            yield return null;
        }
        // The return pan starts from wherever the camera is now, not from the gate position.
        Vector3 cameraInitPos = SingletonMonoBehaviour<CameraManager>.Instance.transform.position;

        SingletonMonoBehaviour<CameraManager>.Instance.setEventMove(cameraInitPos, m_initCameraPos, 1f, () =>
        {
            m_doorOnceOpenFlag = true;
            m_doorOpenRunning = false;


            //カメラを戻してバトルの更新を再開する
            SingletonMonoBehaviour<BattleManager>.Instance.restartBattleCharaAll();
            PlayerController.Instance.ResumeFromFullStop();
            SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = false;
            SingletonMonoBehaviour<EnemyManager>.Instance.IsStop = false;
            SingletonMonoBehaviour<EffectManager>.Instance.IsStop = false;
            SingletonMonoBehaviour<BulletManager>.Instance.IsStop = false;
            SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = true;
            SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop = false;
            SingletonMonoBehaviour<BattleManager>.Instance.CountTime(true);
        });

    }


    /// <summary>
    /// The reverse of the repair check: true, and the all-broken flag set, only when no scratch is
    /// repaired. With no scratches this is true.
    /// </summary>
    public bool WallScratchsAllBreakCheck()
    {
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].IsRepair == true)
            {
                return false;
            }
        }

        m_wallScratchsAllBreakFlag = true;

        return true;
    }
    
    /// <summary>
    /// 壁状態変化
    /// </summary>
    /// <param name="RepairOrBreak"></param>
    public void RepairOrBreakCheck(byte RepairOrBreak)
    {
        if (m_stageGate != null)
        {
            //開かれる方向の状態変化
            if (RepairOrBreak == 0 && m_stageGate.IsOpen() == false)
            {
                if (WallScratchsAllRepairCheck())
                {
                    m_stageGate.Open();
                }
            }
            else if (RepairOrBreak == 1 && m_stageGate.IsOpen() == true)
            {
                if (WallScratchsAllRepairCheck() == false)
                {
                    m_stageGate.Close();
                }
            }
        }
    }

    /// <summary>
    /// 後、壁状態に変化させる必要があるかチェックする
    /// 10/23
    /// </summary>
    public bool WallScratchsRepairLastOneCheck()
    {
        var storeGateList = GetStageGate(StageGate.GateType.NextStage);
        //存在してるか
        if (storeGateList != null && 0 == storeGateList.Length)
        {
            return false;
        }

        int checkCount = 0;
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].IsRepair == true)
            {
                checkCount++;
            }
        }

        return (datas.Count - checkCount) == 1 ? true : false;
    }

    /// <summary>
    /// Stores the given id list, then tells every registered scratch to start enemy detection.
    /// </summary>
    public void WallScratchsOverlapCheck(List<int> enemyInstanceIds)
    {
        this.m_enemyInstanceIds = enemyInstanceIds;

        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            datas[i].EnemyDetectionStart();
        }
    }

    /// <summary>
    /// Each id can be matched only once, because a match removes it from the list; a later call
    /// with the same id returns false.
    /// </summary>
    public bool EnemyInstanceISCheck(int instansId)
    {
        if (m_enemyInstanceIds.Contains(instansId))
        {
            m_enemyInstanceIds.Remove(instansId);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Expects m_stageGate to have been set by doorOnceOpen. It waits one frame at a time until
    /// that gate is open, then runs action if there is one.
    /// </summary>
    public IEnumerator DoorOpenWait(Action action = null)
    {
        while (!m_stageGate.IsOpen() )
        {
            yield return null;
        }
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Every CatArea whose id equals the cat's area id is handled, not only the first. An area that
    /// is not yet used up is linked to the cat; for an area already marked End, the cat's area mode
    /// is set to Invalid.
    /// </summary>
    public void CheckCatAreaLink(Cat lion)
    {
        List<CatArea> catAreas = new List<CatArea>();
        if (m_gimmickArrays != null)
        {
            for (int i = 0, len = m_gimmickArrays.Length; i < len; i++)
            {
                if (m_gimmickArrays[i] is CatArea)
                {
                    catAreas.Add(m_gimmickArrays[i] as CatArea);
                }
            }
        }
        for (int i = 0; i < catAreas.Count; i++)
        {
            if (catAreas[i].CatAreaId == lion.CatGimmickAreaId)
            {
                //使い終わっていない
                if (!catAreas[i].End)
                {
                    catAreas[i].SetLinkDatas(lion);
                }
                else
                {
                    lion.CatAreaMode = Cat.CatAreaModeEnum.Invalid;
                }
            }
        }
    }
    #region エンディング専用壁破壊演出
    // そのいろの壁面をいっきに破壊状態
    public void WallScratchsAllBreak(int colorType)
    {
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            // Only Line scratches are changed. All selects every colour, otherwise only the
            // matching colour.
            if( datas[i].IsModeType == (int)WallScratch.ModeType.Line)
            {
                if(colorType == (int)WallScratch.ColorType.All)
                {
                    // スキル効果いらない
                    datas[i].EnemyInfluenceDisabled = true;

                    datas[i].repairExe(); //なおし状態に変化
                }
                else if (datas[i].IsColorType == colorType)
                {
                    // スキル効果いらない
                    datas[i].EnemyInfluenceDisabled = true;

                    datas[i].repairExe(); //なおし状態に変化
                }
            }
        }
        //演出なので意味ないかも
        WallScratchsAllBreakCheck();
    }
    #endregion

    //全丸状態の壁面を検知再始動
    public void WallScratchsAllDetectionStart()
    {
        List<WallScratch> datas = GetWallScratchs();
        if (datas.Count == 0)
        {
            return;
        }
        for (int i = 0; i < datas.Count; i++)
        {
            datas[i].DetectionReStart();
        }
    }

    /// <summary>
    /// Runs the preparation coroutine on EventInvoker and passes the callback along with it.
    /// </summary>
    public void WallScratchsAllPreparationDoneAcync(Action callback)
    {
        SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(WallScratchsAllPreparationDone(), callback);
    }

    /// <summary>
    /// While this runs, Update is halted by the cleared preparation flag. With no scratches the
    /// flag is set again at once. Otherwise sorting groups are numbered from 1 in list order, and
    /// frames pass until every scratch's DetectionStart is 3.
    /// </summary>
    private IEnumerator WallScratchsAllPreparationDone()
    {
       
        m_wallScratchsAllPreparationEnd = false;
        var datas = GetWallScratchs(); //よびだしてる
        if (datas.Count == 0)
        {
            m_wallScratchsAllPreparationEnd = true;
            yield break;
        }

        for (int i = 0; i < datas.Count; i++)
        {
            //これはゲームスタートの状態
            datas[i].SetSortingGroup(i + 1);
        }
        //全部の状態チェック
        bool check = true;

        // Polls once per frame and never times out. A scratch that never reaches detection
        // state 3 (working) keeps gimmicks halted.
        while (true)
        {
            check = true;
            for (int i = 0; i < datas.Count; i++)
            {
                if (datas[i].DetectionStart != 3)
                {
                    check = false;
                    break;
                }
            }
            if (check) break; //checkがtrueだったらである。

            yield return null;
        }

        m_wallScratchsAllPreparationEnd = true;
    }

    /// <summary>
    /// Calls ReJudgment on every registered scratch; does nothing with none.
    /// </summary>
    public void WallScratchsAllReJudgment()
    {
        List<WallScratch> datas = GetWallScratchs();
        if (datas.Count == 0)
        {
            return;
        }
        for (int i = 0; i < datas.Count; i++)
        {
            datas[i].ReJudgment();
        }
    }

    /// <summary>
    /// True as soon as any registered scratch reports IsPlay; false with none.
    /// </summary>
    public bool WallScratchsAllPlayCheck()
    {
        //エンディングの演出でクリアした場所のゲートが開いてしまうので
        //壁面がダウン分していたら処理をストップしてあける
        List<WallScratch> datas = GetWallScratchs();
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].IsPlay)
            {
                return true;
            }
        }

        return false;
    }
}
