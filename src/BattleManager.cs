/*
 * Runs a stage as a scene singleton. Each frame it advances the battle timer, checks registered
 * characters against the stage area, and updates the camera, unless everything has been stopped.
 * Characters, transform floors, invisible stages, fall-checked characters and enemy weapons
 * register into lists here, and the pause, resume, reset and restart calls fan out over those
 * lists and the other managers. Passing a restart point snapshots the player's position, facing,
 * HP, MP and part of the play save data, and restart writes that snapshot back after reconnecting
 * the stage. createStageAction sets up the time limit and, when it is positive, watches for
 * time-up.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;
using GarraLix;
using GarraLix.Audio;
using GarraLix.Scene;

public class BattleManager : SingletonMonoBehaviour<BattleManager>
{
    #region パラメータ
    /// <summary>
    /// GetTreasureSprite indexes this list by stage number minus one, so entry 0 belongs to stage
    /// 1.
    /// </summary>
    [SerializeField]
    private List<Sprite> m_treasureSpriteList = new List<Sprite>();
    #endregion

    #region プロパティ
    /// <summary>
    /// Created in Start. GetTime, Debug_SetTime and CountTime tolerate null, but Update,
    /// createStageAction and exitStageAction use it directly.
    /// </summary>
    private BattleTimer            m_battleTimer;
    /// <summary>
    /// passRestartPoint sets this to true. Inside the restart callback, position, HP and MP are
    /// restored only when it is set.
    /// </summary>
    private bool                   m_passRestartPoint;
    /// <summary>
    /// Clamped to 0 or 1 in passRestartPoint. restartRestartPoint turns 0 into a facing of +1 and 1
    /// into -1.
    /// </summary>
    private short                  m_restartDir;
    private Vector2                m_restartPos;
    /// <summary>
    /// Copied back into SaveData.m_playSaveData on restart. Each restart point builds a new object
    /// for it, so an earlier snapshot is never shared with the live data.
    /// </summary>
    private SaveData.PlaySaveData  m_restartCachePlaySaveData;
    private int                    m_restartCacheHp;
    private short                  m_restartCacheMp;
    /// <summary>
    /// Written only by inStartPointCheck, and read by getTransformFloorMoveDir and inEndPointCheck.
    /// </summary>
    private TransformFloor         m_targetTransformFloor; //!< 現在座標下にある遷移床
    /// <summary>
    /// Set by stopAll and cleared by restartAll. While it is true, Update skips the timer, the fall
    /// checks and the camera.
    /// </summary>
    private bool                   m_isAllStop;
    /// <summary>
    /// Set by updatePlayerStageFloorIndex and read by isInStagePlayerNear. Both are zero until the
    /// first update.
    /// </summary>
    private int                    m_playerStageFloorIndexX;
    private int                    m_playerStageFloorIndexY;
    /// <summary>
    /// Largest floor-block distance, on each axis, that isInStagePlayerNear still counts as near.
    /// </summary>
    private const int STAGE_PLAYER_NEAR_FLOOR_NUM = 3;
    private bool                   m_isBossRoomAction;
    #endregion

    #region メモリ確保
    /// <summary>
    /// BGM index passed to AudioManager.PlayBgm while the time-up state is active.
    /// </summary>
    private readonly int MEDJED_BGM = 12;
    /// <summary>
    /// Value passed to the timer's SetTime once the time-up enemy is gone.
    /// </summary>
    private readonly int MEDJED_RESPAWN_TIME = 60;

    private List<TransformFloor>         m_transformFloors        = new List<TransformFloor>();      //!< 遷移床リスト
    private List<InvisibleStage>         m_invisibleStages        = new List<InvisibleStage>();      //!< 不可視にするステージのリスト
    private List<BattleCharaBase>        m_battleCharas           = new List<BattleCharaBase>();     //!< バトルするキャラリスト
    private List<BattleCharaBase>        m_fallAreaCheckCharas    = new List<BattleCharaBase>();     //!< FALLエリアと判定するリスト
    private List<EnemyWeapon>            m_enemyWeapons           = new List<EnemyWeapon>();         //!< 敵の武器リスト
    #endregion

    //--------------------------------------------------------------------------------
    /*!
     * @brief  バトルしているタイマーを取得する
     *         エラーは-1でかえります
     */
    public float GetTime()
    {
        // Before Start creates the timer, this returns -1.
        if(m_battleTimer != null )
        {
            return m_battleTimer.NowTime();
        }
        return -1f;
    }

    /*!
    * @brief  バトルしているタイマーを設定する
    */
    public void Debug_SetTime(float time)
    {
        if (m_battleTimer != null)
        {
            // Reinitialises the timer with the given time through the same Init that
            // createStageAction uses.
            m_battleTimer.Init(time);
        }
    }

    /*!
    * @brief  バトルしているタイマーを再開またはストップする
    */
    public void CountTime(bool counting)
    {
        // Does nothing before Start has created the timer.
        if (m_battleTimer == null)
        {
            return;
        }

        if (counting)
        {
            m_battleTimer.Restart();
        }
        else
        {
            m_battleTimer.Stop();
        }
    }

    //お宝テクスチャRef取得
    public Sprite GetTreasureSprite(int stageNo)
    {
        // Accepts stage numbers 1 to 40, for example 1 gives element 0 and 40 gives element 39,
        // while 0 or 41 gives null. The serialized list must hold an entry for each accepted
        // number, or indexing throws.
        if (stageNo <= 0 || 40 < stageNo)
        {
            return null;
        }

        return m_treasureSpriteList[stageNo - 1];
    }
    #region システムメソッド
    //--------------------------------------------------------------------------------
    /*!
     * @brief  初期化
     */
    private void Start()
    {
        // Takes a snapshot when the scene starts, so a restart before any restart point restores
        // the state the player entered with.
        m_restartCachePlaySaveData = new SaveData.PlaySaveData();
        copyRestartPlaySaveData(m_restartCachePlaySaveData, SaveData.m_playSaveData);
        m_battleTimer = new BattleTimer();   
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief  更新
     */
    private void Update()
    {
        // Time.timeScale is also 0 while everything is stopped, but this early return is what
        // halts the timer and the fall checks.
        if (m_isAllStop)
        {
            return;
        }

        m_battleTimer.Update();

        // Forces a full garbage collection on every 30th frame.
        if(Time.frameCount % 30 == 0)
        {
            System.GC.Collect();
        }

        // Falls are resolved before the camera updates, so the camera follows the frame's final
        // state.
        fallOutCheck();  //!< 落下判定
        SingletonMonoBehaviour<CameraManager>.Instance.update();
    }
    #endregion

    #region publicメソッド
    //--------------------------------------------------------------------------------
    /*!
     * @brief   ステージのリセット
     */
    public void resetStage()
    {
        // Gimmicks are reset before the characters.
        SingletonMonoBehaviour<GimmickManager>.Instance.reset();

        actionBattleCharaAll(chara => 
        {
            chara.resetStage();
        });
    }
    #endregion

    void PlayNormalBGM()
    {
        // Without a StageFloorDB instance, this falls back to the stage 1 BGM.
        if (StageFloorDB.Instance != null)
        {
            StageConnect.PlayStageBgm(StageFloorDB.Instance.StageNo);
        }
        else
        {
            StageConnect.PlayStageBgm(1);
        }
    }

    void PlayTimeUpBGM()
    {
        AudioManager.Instance.PlayBgm(MEDJED_BGM);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   リスタート
     */
    public void restart()
    {
        // The refresh also empties the weapon list, so weapons register again after the restart.
        refreshWeaponCollider(); //!< 敵の武器の当たり判定を戻す

        SingletonMonoBehaviour<DropItemManager>.Instance.refresh();
        SingletonMonoBehaviour<SpriteAnimationManager>.Instance.refresh();

        SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchDataInit();

        CharaArrangementDB.Instance.EnemyInstanceIdsClear();

        // Actions that depend on the reloaded stage run in this callback after the reconnect. The
        // second callback is empty.
        StageConnect.ReStartConnect(StageFloorDB.Instance.StageNo,() =>
        {
            // Writes the checkpoint snapshot back into the live save data once the reconnect has
            // cleared what is not carried over.
            copyRestartPlaySaveData(SaveData.m_playSaveData, m_restartCachePlaySaveData);

            // A passed restart point puts the player back there, with the HP and MP it had.
            if (m_passRestartPoint)
            {
                restartRestartPoint(m_restartPos, m_restartDir);
            }

            // Runs after the player has been placed, so gimmicks initialise against the restored
            // position.
            SingletonMonoBehaviour<GimmickManager>.Instance.updateInit();

            //ゲームオーバー画面が残ってたら無くす
            if (SingletonMonoBehaviour<SceneManager>.Instance.IsOpenScene ("GameOver")) 
            {
                GameOver.SceneClose ();
            }

            //ポーズ画面が残ってたら無くす
            if(SingletonMonoBehaviour<SceneManager>.Instance.IsOpenScene("PauseWindow"))
            {
                PauseWindow.SceneClose();
            }

        },() =>
        {

        });
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   リスタートポイント通過
     */
    public void passRestartPoint(Vector2 pos, short dir)
    {
        // Gimmicks and characters record their own restart state first, then this manager records
        // the player's position, facing, HP, MP and save data.
        SingletonMonoBehaviour<GimmickManager>.Instance.passRestartPoint();

        actionBattleCharaAll(chara => 
        {
            chara.passRestartPoint();
        });

        m_passRestartPoint = true;
        m_restartPos = pos;
        // Any facing value is forced to 0 or 1, for example 5 becomes 1 and -2 becomes 0.
        m_restartDir = (short)Mathf.Clamp(dir, 0, 1);
        m_restartCacheHp = PlayerController.Instance.HPNow;
        m_restartCacheMp = PlayerController.Instance.MPNow;
        // A fresh object each time keeps an earlier snapshot from being shared with the new one.
        m_restartCachePlaySaveData = new SaveData.PlaySaveData();
        copyRestartPlaySaveData(m_restartCachePlaySaveData, SaveData.m_playSaveData);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   リスタートポイントから再開する
     */
    private void restartRestartPoint(Vector2 pos, short dir)
    {
        // Gimmicks and characters return to their recorded state before the player is set back up.
        SingletonMonoBehaviour<GimmickManager>.Instance.restart();

        actionBattleCharaAll(chara => 
        {
            chara.applyRestartPoint();
        });

        // A stored facing of 0 gives a direction of 1f, and 1 gives -1f.
        PlayerController.Instance.setInit(pos, dir == 0 ? 1f : -1f);
        // HP and MP come from the values cached when the restart point was passed.
        PlayerController.Instance.setHP(m_restartCacheHp, false);
        PlayerController.Instance.setMP(m_restartCacheMp, false);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   PlaySaveDataのデータをコピーする
     */
    private void copyRestartPlaySaveData(SaveData.PlaySaveData copyTarget, SaveData.PlaySaveData copyBase)
    {
        // Builds a new array, so the target never shares its flags with the source and later
        // changes to the live data leave the snapshot intact. A null source array throws.
        copyTarget.m_importantItamFlag = new bool[copyBase.m_importantItamFlag.Length];

        for (int i = 0; i < copyBase.m_importantItamFlag.Length; ++i)
        {
            copyTarget.m_importantItamFlag[i] = copyBase.m_importantItamFlag[i];
        }

        // Only the important-item flags and the weapon type are copied; every other field of the
        // target stays as it was.
        copyTarget.m_weapnType = copyBase.m_weapnType;
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief  遷移床追加
     */
    public void addTransformFloor(TransformFloor floor)
    {
        // Transform floors register here; inStartPointCheck searches this list.
        GameParameter.addCollectionCheck(m_transformFloors, floor);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief  遷移床削除
     */
    public void removeTransformFloor(TransformFloor floor)
    {
        GameParameter.removeCollectionCheck(m_transformFloors, floor);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   遷移床のstartPointの上にいるかどうか
     */
    public bool inStartPointCheck(Vector3 pos)
    {
        // The first floor in list order whose start point contains the position wins and becomes
        // the target.
        for (int i = 0; i < m_transformFloors.Count; ++i)
        {
            if(m_transformFloors[i].inStartPointCheck(pos))
            {
                m_targetTransformFloor = m_transformFloors[i];
                return true;
            }
        }

        // A miss clears the target, so the two calls below then hit a null reference.
        m_targetTransformFloor = null;
        return false;
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   遷移床の動く方向
     */
    public float getTransformFloorMoveDir()
    {
        // Precondition: the most recent inStartPointCheck must have returned true, or
        // m_targetTransformFloor is null.
        return m_targetTransformFloor.getMoveDir();
    }
    
    //--------------------------------------------------------------------------------
    /*!
     * @brief   遷移床のendPointの上にいるかどうか
     */
    public bool inEndPointCheck(Vector3 pos)
    {
        // Checks against the same floor that inStartPointCheck chose, so it needs the same
        // precondition.
        return m_targetTransformFloor.inEndPointCheck(pos);
    }

    #region InvisibleStage制御
    //--------------------------------------------------------------------------------
    /*!
     * @brief   不可視にするステージを追加する
     */
    public void addInvisibleStage(InvisibleStage stage)
    {
        GameParameter.addCollectionCheck(m_invisibleStages, stage);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   不可視にするステージを削除する
     */
    public void removeInvisibleStage(InvisibleStage stage)
    {
        GameParameter.removeCollectionCheck(m_invisibleStages, stage);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   不可視ステージを可視化する
     */
    public void setInvisibleStage(bool visible)
    {
        // Applies the same visibility to every registered invisible stage.
        for (int i = 0; i < m_invisibleStages.Count; ++i)
        {
            m_invisibleStages[i].setVisible(visible);
        }
    }
    #endregion

    #region ステージメソッド群
    //--------------------------------------------------------------------------------
    /*!
     * @brief   開始処理
     */
    public void createStageAction()
    {
        //idの再割り当てをしないためにあえて止める
        stopBattleCharaAll();

        // Stays at -1 when no StageInfoManager exists, which takes the no-limit branch below.
        float timeLimit = -1f; //タイマーを止める

        if( SingletonMonoBehaviour<StageInfoManager>.IsInstance)
        {
            // TimeLimit is read only after FindTimeLimit has run.
            SingletonMonoBehaviour<StageInfoManager>.Instance.FindTimeLimit();
            float tmpT = SingletonMonoBehaviour<StageInfoManager>.Instance.TimeLimit;
            timeLimit = tmpT;
            PlayNormalBGM();
            SingletonMonoBehaviour<BattleUIManager>.Instance.OrbStateInit();
            SingletonMonoBehaviour<BattleUIManager>.Instance.TreasureImageSet();

            SingletonMonoBehaviour<GimmickManager>.Instance.MuralPieceNumInit();

            bool[] bArray = SingletonMonoBehaviour<GimmickManager>.Instance.GetStageWallScratchsColorType();
            SingletonMonoBehaviour<BattleUIManager>.Instance.MuralPieceInit(bArray);
        }

        // The timer is initialised and then held stopped. exitStageAction is what restarts it.
        m_battleTimer.Init(timeLimit);
        m_battleTimer.Stop();

        CharaArrangementDB.Instance.AddEnemyCache(213);

        // A limit of zero or less marks the timer as not counting, and no time-up watchers are set
        // up.
        if (timeLimit <= 0)
        {
            m_battleTimer.InvalidCount();
            return;
        }

        // Checks once per frame and emits the current value, then each change. The filter keeps
        // only true, so each false-to-true change spawns one time-up enemy and switches the BGM.
        // Like the one below it ends with the stage's EnemyManager, so a retry does not watch twice.
        this.ObserveEveryValueChanged(_ => m_battleTimer.Elapsed())
        .Where(_ => m_battleTimer.Elapsed())
        .Subscribe(_ =>
        {
            SingletonMonoBehaviour<EnemyManager>.Instance.TimeUpEnemy();

            PlayTimeUpBGM();
        })
        .AddTo(gameObject).AddTo(SingletonMonoBehaviour<EnemyManager>.Instance);

        // Emits the enemy's alive flag now and on each change, but passes only while the timer has
        // elapsed and the enemy is gone. For example, when the time-up enemy dies its flag goes
        // from true to false, and the timer gets SetTime(60) and the normal BGM resumes.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<EnemyManager>.Instance.IsTimeoutEnemyAlive)
            .Where(_ => m_battleTimer.Elapsed())
            .Where(_ => !SingletonMonoBehaviour<EnemyManager>.Instance.IsTimeoutEnemyAlive)
            .Subscribe(_ =>
            {
                m_battleTimer.SetTime(MEDJED_RESPAWN_TIME);

                PlayNormalBGM();
            }).AddTo(gameObject).AddTo(SingletonMonoBehaviour<EnemyManager>.Instance);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   終了処理
     */
    public void exitStageAction()
    {
        // Undoes the stops made at the start of createStageAction: characters move again and the
        // timer counts.
        restartBattleCharaAll();

        m_battleTimer.Restart();
    }
    #endregion

    //--------------------------------------------------------------------------------
    /*!
     * @brief   全て停止中か
     */
    public static bool isAllStop()
    {
        // Returns false when no instance exists, so it can be called before the singleton is
        // created.
        return IsInstance &&
               Instance.m_isAllStop;
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   全て停止
     */
    public void stopAll()
    {
        // A repeated stop is ignored, so the pause calls are not made twice.
        if(m_isAllStop)
        {
            return;
        }

        // Freezing timeScale stops everything driven by scaled time, not only the lists handled
        // here.
        Time.timeScale = 0f;

        stopBattleCharaAll();

        // Bullet and effect managers are optional and are paused only if present.
        if (BulletManager.IsInstance)
        {
            BulletManager.Instance.Pose(true);
        }

        if (EffectManager.IsInstance)
        {
            EffectManager.Instance.Pose(true);
        }
        // The flag is set last; Update checks it on later frames.
        m_isAllStop = true;
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   全て再開
     */
    public void restartAll()
    {
        // A resume without a matching stop is ignored.
        if(!m_isAllStop)
        {
            return;
        }

        Time.timeScale = 1f;

        restartBattleCharaAll();

        if (BulletManager.IsInstance)
        {
            BulletManager.Instance.Pose(false);
        }

        if (EffectManager.IsInstance)
        {
            EffectManager.Instance.Pose(false);
        }

        m_isAllStop = false;
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   敵を停止
     */
    public void stopUnit()
    {
        // Unlike stopAll, this leaves timeScale and m_isAllStop alone, so Update keeps advancing
        // the timer. It also stops gimmicks, and it has no guard against repeated calls.
        stopBattleCharaAll();

        if (BulletManager.IsInstance)
        {
            BulletManager.Instance.Pose(true);
        }

        if (EffectManager.IsInstance)
        {
            EffectManager.Instance.Pose(true);
        }

        if (GimmickManager.IsInstance)
        {
            GimmickManager.Instance.IsStop = true;
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   敵を再開
     */
    public void restartUnit()
    {
        // Mirror of stopUnit, including the gimmick flag, and it is likewise unguarded.
        restartBattleCharaAll();

        if (BulletManager.IsInstance)
        {
            BulletManager.Instance.Pose(false);
        }

        if (EffectManager.IsInstance)
        {
            EffectManager.Instance.Pose(false);
        }

        if (GimmickManager.IsInstance)
        {
            GimmickManager.Instance.IsStop = false;
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   バトルキャラ追加
     */
    public void addBattleChara(BattleCharaBase chara)
    {
        // Battle characters register here; all fan-out calls iterate this list.
        GameParameter.addCollectionCheck(m_battleCharas, chara);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   バトルキャラ削除
     */
    public void removeBattleChara(BattleCharaBase chara)
    {
        GameParameter.removeCollectionCheck(m_battleCharas, chara);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   バトルキャラストップ
     */
    public void stopBattleCharaAll()
    {
        actionBattleCharaAll(chara =>
        {
            chara.stop();
        });
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   猫エリア用バトルキャラストップ
     *          ギミックエリアが0の時は促されたキャラ以外全て止める
     */
    public void stopBattleCharaAll_CatArea()
    {
        // Stops every character without a Cat component and every Cat whose area id is 0. A Cat
        // with area id 2 keeps moving, while one with id 0 is stopped.
        for (int i = 0; i < m_battleCharas.Count; ++i)
        {
            var cat = m_battleCharas[i].GetComponent<Cat>();

            if (cat == null)
            {
                m_battleCharas[i].stop();
                continue;
            }

            if (cat.CatGimmickAreaId == 0)
            {
                m_battleCharas[i].stop();
                continue;
            }
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   猫エリア用バトルキャラを再度動かす
     *          ギミックエリアが0の時は促されたキャラ以外全て動かす
     */
    public void restartBattleCharaAll_CatArea()
    {
        // The same selection as the stop version, so each character it stopped is restarted.
        for (int i = 0; i < m_battleCharas.Count; ++i)
        {
            var cat = m_battleCharas[i].GetComponent<Cat>();

            if (cat == null)
            {
                m_battleCharas[i].restart();
                continue;
            }

            if (cat.CatGimmickAreaId == 0)
            {
                m_battleCharas[i].restart();
                continue;
            }
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   バトルキャラ再開
     */
    public void restartBattleCharaAll()
    {
        actionBattleCharaAll(chara =>
        {
            chara.restart();
        });
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   バトルキャラ全てに処理実行
     */
    public void actionBattleCharaAll(Action<BattleCharaBase> action)
    {
        // Loops by index and rereads Count on each pass, so the action sees the list as it stands.
        for (int i = 0; i < m_battleCharas.Count; ++i)
        {
            action(m_battleCharas[i]);
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   プレイヤーのステージ上インデックス更新
     */
    public void updatePlayerStageFloorIndex(PlayerController player)
    {
        // The player's world position is converted to floor-block indices, and isInStagePlayerNear
        // measures from them.
        m_playerStageFloorIndexX = StageFloorDB.GetFloorIndexX(player.Player.transform.position.x);
        m_playerStageFloorIndexY = StageFloorDB.GetFloorIndexY(player.Player.transform.position.y);
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   プレイヤーのいるステージブロック近くかどうか
     */
    public bool isInStagePlayerNear(Vector3 pos)
    {
        // Nearness is a square window of blocks around the player. If the player is at (5,2), a
        // position at (8,-1) has differences of 3 and -3 and counts as near, while (9,2) has a
        // difference of 4 and does not.
        int FloorIndexDiffX = (StageFloorDB.GetFloorIndexX(pos.x) - m_playerStageFloorIndexX);
        int FloorIndexDiffY = (StageFloorDB.GetFloorIndexY(pos.y) - m_playerStageFloorIndexY);

        return (-STAGE_PLAYER_NEAR_FLOOR_NUM <= FloorIndexDiffX &&
                 FloorIndexDiffX <= STAGE_PLAYER_NEAR_FLOOR_NUM &&
                -STAGE_PLAYER_NEAR_FLOOR_NUM <= FloorIndexDiffY &&
                 FloorIndexDiffY <= STAGE_PLAYER_NEAR_FLOOR_NUM);
    }

    /// <summary>
    /// Only a stored flag; setting it has no other effect here.
    /// </summary>
    public bool IsBossRoomAction
    {
        get { return m_isBossRoomAction; }
        set { m_isBossRoomAction = value; }
    }

    //--------------------------------------------------------------------------------
    /*!
     * @brief   落下当たり判定の処理
     */
    private void fallOutCheck()
    {
        // Removes destroyed characters first; Unity's overloaded == makes destroyed components
        // compare equal to null.
        m_fallAreaCheckCharas.RemoveAll(c => c == null);

        for (int i = 0; i < m_fallAreaCheckCharas.Count; ++i)
        {
         
            // Computed for every character, including a player that IgnoreFall will skip.
            bool res = StageFloorDB.Instance.InStageArea(m_fallAreaCheckCharas[i].getFallPos());

            if (m_fallAreaCheckCharas[i] is PlayerController)
            {
                PlayerController player = m_fallAreaCheckCharas[i] as PlayerController;

                // A player that ignores falls is skipped even when outside the stage area.
                if (player.IgnoreFall())
                {
                    continue;
                }

                if (!res)
                {
                    // fall is called on every frame that the fall position lies outside the stage
                    // area.
                    m_fallAreaCheckCharas[i].fall();
                }
            }
            else if (!res)
            {
                m_fallAreaCheckCharas[i].fall();
            }

        }
    }

    //--------------------------------------------------------------------------------
    /*!
     *  @brief  落下判定を追加する
     */
    public void addFallAreaChara(BattleCharaBase chara)
    {
        // Only characters registered here get the per-frame fall check.
        GameParameter.addCollectionCheck(m_fallAreaCheckCharas, chara);
    }

    //--------------------------------------------------------------------------------
    /*!
     *  @brief  落下判定を削除する
     */
    public void removeFallAreaChara(BattleCharaBase chara)
    {
        GameParameter.removeCollectionCheck(m_fallAreaCheckCharas, chara);
    }

    //--------------------------------------------------------------------------------
    /*!
     *  @brief  敵の武器を追加
     */
    public void addEnemyWeapon(EnemyWeapon weapon)
    {
        // The Contains check keeps each weapon in the list once.
        if(!m_enemyWeapons.Contains(weapon))
        {
            m_enemyWeapons.Add(weapon);
        }
    }

    //--------------------------------------------------------------------------------
    /*!
     *  @brief  敵の武器のコライダー更新
     */
    public void refreshWeaponCollider()
    {
        for (int i = 0; i < m_enemyWeapons.Count; ++i)
        {
            // Each weapon resets its collision before the list is cleared.
            m_enemyWeapons[i].refreshCollision();
        }

        // After clearing, weapons must register again to be refreshed next time.
        m_enemyWeapons.Clear();
    }
}
