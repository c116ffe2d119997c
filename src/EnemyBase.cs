/*
 * Drives a 2D enemy's life cycle for a manager that calls update each frame. Init rebuilds flags,
 * timers, pose and colliders from the DB data loaded by SetUpArrangementDB or SetDataBase. update
 * then dispatches on a four-value status after early exits for pause, petrification, hit stop and
 * freeze. A death goes through dead or fall into the dying state, whose ToDie starts a dissolve
 * coroutine ending in Delete or destroy, and a revive timer later re-runs Init through Revival.
 * Subclasses supply Action and use the shared helpers for movement, raycast terrain checks,
 * facing, rotation coroutines and bullet creation, all of which read m_transform. m_transform is
 * assigned only in StartStatusSave here, and Init reads it, so StartStatusSave is expected to run
 * first.
 */
using UnityEngine;
using System;
using GarraLix.Audio;
using Collision = ixnoRia.Collision;
/// <summary>
/// 敵のベース
/// </summary>
public abstract class EnemyBase : BattleEnemy
{
    /// <summary>
    /// 敵の生存状態
    /// </summary>
    private enum EnemyStatus
    {
        /// <summary>
        /// update switches on this value. SummonAfter and InResurrection wait for m_summonTime and
        /// then become InSurvival, InSurvival runs Action, and InDeath calls DiedAcion each frame
        /// until ToDie marks the enemy dead.
        /// </summary>
        SummonAfter,        // 召喚後
        InSurvival,         // 生存中
        InDeath,            // 死亡中
        InResurrection,     // 復活中
    }

    // 現在の生存状態
    private EnemyStatus m_nowStatus;

    // 自分のトランスフォーム
    protected Transform m_transform;

    // モデルのトランスフォーム
    [SerializeField]
    private Transform m_model_transform;

    // ターゲットのトランスフォーム
    protected Transform m_target;

    /// <summary> ダメージ判定用コライダー </summary>
    [SerializeField]
    protected EnemyDamageCollider m_damagColliders;

    // スピード
    protected Vector3 m_speed;

    // 一時的に保存した座標
    protected Vector3 m_savedTemporarilyPosition;

    // 設置されたときのポジション
    private Vector3 m_installationPosition;

    // 設置されたときのクオータニオン
    private Quaternion m_installationQuaternion;

    // 設置されたときのオイラー角
    private Vector3 m_installationEulerAngles;

    // リセット用経過時間
    private TimeElapsed m_resetTimeElapsed;

    // 停止時間
    private TimeElapsed m_freezeTime;

    //召喚経過時間
    private TimeElapsed m_summonTime;

    // リジッドボディ
    [SerializeField]
    protected Rigidbody2D m_rigibody;

    // 弾情報
    protected BulletManager.Data m_bulletData;

    // フラッシュ情報
    [SerializeField]
    public FlashControl m_flash;

    // アニメ情報
    [SerializeField]
    protected EnemyAnimation m_anima;

    // キャラ配置情報
    protected BaseData.CharaArrangementData m_caharaData;

    /// <summary>
    /// m_resetTime is static, so it is shared by every enemy; update reloads it into the revive
    /// timer while the enemy is on camera and moving. m_reviveTime is replaced from the DB on each
    /// Init and is what ToDie arms after a death; the unit is whatever TimeElapsed.SetWaitTime
    /// uses.
    /// </summary>
    private static float m_resetTime = 60f; // 復活する時間
    private float m_reviveTime = 60f; // デフォの復活する時間


    /// <summary> ベースDBデータ </summary>
    private BaseData.EnemyBaseData m_dbData;

    /// <summary> 状態 </summary>
    protected EnemyState m_state;

    // 召喚コンポーネント
    protected Summon m_summon;

    // ユニークID
    int m_uniqueId;

    /// <summary> 自動消滅フラグ </summary>
  protected   bool m_isAutoDisappear;
    /// <summary> 復活フラグ </summary>
    protected bool m_isRevive;
    /// <summary> ドロップするか </summary>
    protected bool m_isDrop;

    /// <summary> 弾発射オブジェクト </summary>
    [SerializeField]
    protected Transform m_shotPosition;

    /// <summary>
    /// Subclasses read this after Init, when it already holds the level-converted value rather than
    /// the Inspector value.
    /// </summary>
    [SerializeField]
    protected float m_waitFrame;
    // m_waitFrame as serialized, kept on the first Init so the level factor applies to it once.
    private float? m_serializedWaitFrame;

    /// <summary>
    /// Horizontal size of the knockback impulse in dead, paired with a fixed vertical component of
    /// 1.
    /// </summary>
    [SerializeField]
    protected float m_deadFlyPow = 6f;

    /// <summary>
    /// Push strength handed to the hit stop in damage; it is used only for non-boss enemies that
    /// are alive and not frozen.
    /// </summary>
    [SerializeField]
    protected float m_hitExtrusionPow = 3f;

    /// <summary>
    /// Model yaw used when the body's forward.x is positive. InitModelSlope, SetRotateAddModel and
    /// SetRotateModel pick between this and m_leftModelAngle.
    /// </summary>
    [SerializeField]
    private float m_rightModelAngle;
    [SerializeField]
    private float m_leftModelAngle;
    /// <summary> 行動開始しているかのフラグ </summary>
    protected bool m_moveStart;
    /// <summary> 停止中かのフラグ </summary>
    protected bool m_isFreeze;
    /// <summary> ボスかどうかのフラグ </summary>
    protected bool m_isBoss;
    /// <summary> 移動距離 </summary>
    private float m_distance;
    /// <summary> 死亡しているか </summary>
    private bool m_isKilled;
    /// <summary> 死亡しているか </summary>
    private bool m_isDead;
    /// <summary> ダメージか </summary>
    private bool m_isDamage;
    /// <summary> ダメージモーションを行わないか </summary>
    protected bool m_notDamageMotion;
    /// <summary> 回転中か </summary>
    private bool m_rotating;
    /// <summary> 回転計算をスキップ </summary>
    protected bool m_rotatingSkip;
    /// <summary> オブジェクトが停止しているか </summary>
    private bool m_isPaused;
    /// <summary> カメラ内にいるか </summary>
    protected bool m_inCamera;
    /// <summary> 石化状態か </summary>
    private bool m_isPetrification;

    /// <summary> 最終速度 </summary>
    protected float m_afterSpeed;

    /// <summary> 最終速度2 </summary>
    protected float m_afterSpeed2;

    /// <summary> 強制で動かすか </summary>
    private bool m_forceMoveStart;

    /// <summary> 行動関数 </summary>
    public abstract void Action();

    /// <summary> 本体のコルーチン </summary>
    private System.Collections.IEnumerator m_rotateCoroutine;
    /// <summary> モデルのコルーチン </summary>
    private System.Collections.IEnumerator m_rotateModelCoroutine;
    /// <summary> 壁壊しでやられました </summary>
    private bool m_isWallBreakDamage;

    /// <summary> 位置 </summary>
    public Vector3 Position
    {
        get { return m_transform.position; }
    }

    /// <summary>
    /// 上に補正した位置
    /// </summary>
    public Vector3 UpCorrectionPosition
    {
        // The offset is along the body's own up axis. For a body flipped with a -180 pitch by
        // SetUpArrangementDB, the point therefore lies one unit below in world space.
        get { return m_transform.position + (m_transform.up * 1f); }
    }

    /// <summary> ターゲットオブジェクト </summary>
    public Transform Target
    {
        // Write-only. Right() tolerates a null m_target, but IsNearTarget, IsWithForwardTarget()
        // and GetAngleToPlayer read m_target.position, so they need it assigned first.
        set { m_target = value; }
    }

    /// <summary> 経過時間 </summary>
    protected TimeElapsed m_time
    {
        // Replaced by a new TimeElapsed on every Init. DieAnimaEnd and WallBreakDieEnd reuse it as
        // their frame timer.
        get;
        set;
    }

    /// <summary>
    /// ユニークをゲット
    /// </summary>
    public int UniqueID
    {
        get { return m_uniqueId; }
    }

    /// <summary> アイテムID  </summary>
    public short FirstDropItemID
    {
        // These drop values come from the arrangement record stored by SetUpArrangementDB.
        get { return m_caharaData.m_firstDropItemID; }
    }
    /// <summary> アイテムID  </summary>
    public short DropItemID
    {
        get { return m_caharaData.m_dropItemId; }
    }

    /// <summary> アイテムを落とす確率 </summary>
    public byte DropItemProbility
    {
        get { return m_caharaData.m_dropItemProbility; }
    }
    /// <summary> 難易度ドロップの状況 </summary>
    public bool [ ] DifficultyDropFlag
    {
        get { return m_caharaData.m_difficultyDropFlag; }
    }

    /// <summary> ドロップし確率 </summary>
    public bool SetDrop
    {
        // Init sets the flag back to true and SettingAtSummon clears it. dead calls Drop only
        // while it is true.
        get { return m_isDrop; }
        set { m_isDrop = value; }
    }

    /// <summary> 検知範囲 </summary>
    protected byte SensedRange
    {
        // Ranges are bytes taken from the DB record that SetUpArrangementDB or SetDataBase loaded.
        get { return m_dbData.m_sensingRange; }
    }

    /// <summary> 攻撃範囲 </summary>
    protected byte AttackRange
    {
        get { return m_dbData.m_attackStartRange; }
    }

    /// <summary> ボスかどうか </summary>
    public bool IsBoss
    {
        get { return m_isBoss; }
    }

    /// <summary> 距離を設定 </summary>
    protected float SetDistance
    {
        // Loads the budget that HasMovedDistance counts down.
        set { m_distance = value; }
    }

    /// <summary> 死亡しているかどうか </summary>
    public bool IsDead
    {
        get { return m_isDead; }
    }

    /// <summary> 復活する時間をセット </summary>
    public float ReviveTime
    {
        // Init overwrites m_reviveTime from m_dbData.m_revivalTime, so a value set here lasts only
        // until the next Init or revival.
        set { m_reviveTime = value; }
    }

    /// <summary> ダメージか </summary>
    protected bool IsDamage
    {
        get { return m_isDamage; }
        // damage sets this when it starts the damage motion, and DamageAnimaEnd clears it. While
        // it is true, update skips Action.
        set { m_isDamage = value; }
    }

    /// <summary> 回転中か </summary>
    protected bool Rotating
    {
        get { return m_rotating; }
        set { m_rotating = value; }
    }
    /// <summary> 強制で動かすか </summary>
    protected bool ForceMoveStart
    {
        get
        {
            // Reading consumes the flag. After damage sets it, the first read returns true and
            // clears it, so a second read in the same frame returns false.
            bool r = m_forceMoveStart;
            m_forceMoveStart = false;
            return r;
        }
    }

    /// <summary> ギミックエリアid </summary>
    public int CatGimmickAreaId
    {
        get { return m_caharaData.m_catGimmickAreaId; }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public virtual void Init()
    {
        // Runs on first setup and again on every revival through Revival, so every per-life flag
        // and timer is rebuilt here. m_isBoss is cleared here and nowhere else in this class, so a
        // boss subclass has to set it after calling base.Init.
        m_isDead = false;
        m_isKilled = false;
        m_isBoss = false;

        // Switching the object on first lets the later code guarded by activeSelf (the flash calls
        // in damage, stop and restart) run on this life.
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true); // オンにする
        }

        if (m_weapon != null)
        {
            m_weapon.enableColision(true);
        }

        // An id of 0 or less skips the status copy. m_reviveTime is still read from m_dbData on
        // the next step either way.
        if (m_dbData.m_id > 0)
        {// データベースの情報をコピー
            SetUpStatusDB(m_dbData);
        }

        // リセットの間隔を保存
        m_reviveTime = m_dbData.m_revivalTime;

        // Fresh timers for each life, so no summon, freeze or die wait left from an earlier life
        // carries over into a revival.
        m_time = new TimeElapsed();
        m_resetTimeElapsed = new TimeElapsed();
        m_freezeTime = new TimeElapsed();
        m_summonTime = new TimeElapsed();
        m_anima.Init();

        if(m_damagColliders != null)
        {
            m_damagColliders.Init();
        }

        // Restores the saved installation position and rotation before InitModelSlope, which picks
        // the model yaw from the restored forward direction.
        StartStatusApplication();
        // While this is true, damage never starts the damage animation or sets m_isDamage. A
        // subclass clears it after base.Init to enable that motion.
        m_notDamageMotion = true;
        SetComeExp = true;
        InitModelSlope();
        m_flash.ResetAlpha();
        m_flash.DissolveValue(0f);

        m_moveStart = false;
        m_isPaused = false;
        m_isRevive = true;
        m_isDrop = true;
        m_rotating = false;
        m_isWallBreakDamage = false;
        m_forceMoveStart = false;
        m_isAutoDisappear = true;
        // Every Init starts the enemy alive. Revival changes this to InResurrection afterwards
        // when the enemy had been killed through dead.
        m_nowStatus = EnemyStatus.InSurvival;

        // Attack strength is set once per life here. The Shot overloads fill only the per-shot
        // fields, so m_atk keeps this value.
        m_bulletData.m_atk = AttackInfo.AttackData.m_atk;
        m_bulletData.SetTargetType(BulletManager.TaegetType.Player);

        if(m_state == null)
        {
            m_state = new EnemyState();
        }

        m_state.Init();
        reset(); // リセットを呼ぶ

        m_isPetrification = false;
        // Arms the revive timer with the DB revive time. update re-arms it with m_resetTime while
        // the enemy is visible and moving, and ToDie arms it again at death.
        m_resetTimeElapsed.SetWaitTime = m_reviveTime;

        // GetInstanceID stays the same for the object's whole life, so the id survives revivals.
        // The Shot methods stamp it on bullets as the owner id.
        m_uniqueId = gameObject.GetInstanceID();

        m_hitStop = new HitStop(m_anima.Controller, m_rigibody);

        // The level factor is applied to the serialized value each time, so revivals do not
        // compound it.
        if (!m_serializedWaitFrame.HasValue) { m_serializedWaitFrame = m_waitFrame; }
        m_waitFrame = m_serializedWaitFrame.Value;
        // Example: with 30 serialized, the first Init stores 30. Every later Init converts from 30
        // again, not from the value a previous conversion produced.
        EnemyManager.ConvertWaitFrameByLevel(ref m_waitFrame);
    }

    /// <summary>
    /// 出現情報を設定する
    /// </summary>
    public void SetUpArrangementDB(BaseData.CharaArrangementData data)
    {
        // データベースの情報をコピー
        m_caharaData = data;
        // Indexes EnemyDB by the record's id. SetDataBase performs the same lookup from a bare id.
        m_dbData = EnemyDB.Instance[data.m_id];

        // A zero X position is treated as no placement, and the transform keeps its current pose.
        // StartStatusSave captures this placement only if it runs after this call.
        if(data.m_posX != 0 )
        {//配置位置を設定
            transform.position = new Vector3(
                    data.m_posX,
                    data.m_posY,
                    0f);

            // Without the vertical flip, yaw 90 gives forward +x and yaw -90 gives forward -x. The
            // -180 pitch for m_invertedUD also reverses forward, so an upside-down enemy with yaw
            // 90 faces -x.
            transform.rotation = Quaternion.Euler(
                data.m_invertedUD ? -180 : 0,
                data.m_invertedLR ? 90 : -90,
                0);
        }
    }

    public void SetDataBase(short id)
    {
        m_dbData = EnemyDB.Instance[id];
    }
    /// <summary>
    /// 更新関数 EnenyManagerから呼んで下さい
    /// </summary>
    public void update()
    {
        // Pause and petrification exit before everything else, including the revive check, so a
        // dead enemy that is paused does not revive.
        if (m_isPaused || m_isPetrification)
        {
            return;
        }

        // While the hit stop reports true, this frame also skips the freeze countdown, the camera
        // check and revival.
        if (m_hitStop.Update())
        {
            return;
        }

        // A frozen enemy returns every frame until m_freezeTime runs out. On the frame it runs
        // out, the animator speed is restored and the rest of update runs in that same frame.
        if (m_isFreeze)
        {
            // 時間が来たら
            if (m_freezeTime.FrameOutCheck())
            {
                m_isFreeze = false;
                m_anima.Controller.UndoSpeed();
            }
            else
            {
                return;
            }
        }

        UpdateInCamera();

        // Revival needs all three conditions: the enemy may revive, the timer is out, and it is
        // already marked dead. After fall the wait is 0, so revival comes on the next update;
        // after ToDie it waits m_reviveTime.
        if (m_isRevive && m_resetTimeElapsed.TimeOutCheck() && m_isDead)
        {// 復活できるが、時間が来たら復活させる
            Revival();
        }

        // Revival runs Init, which clears m_isDead, so a revived enemy carries on into the state
        // switch on the same frame.
        if (m_isDead)
        {// 以下はいらない
            return;
        }

        // While the enemy is visible and has started moving, the revive timer is re-armed with the
        // shared m_resetTime every frame.
        if (InCamera() && m_moveStart)
        {
            m_resetTimeElapsed.SetWaitTime = m_resetTime;
        }

        switch (m_nowStatus)
        {
            case EnemyStatus.SummonAfter:       // 召喚後
                SummonAfter();
                break;
            case EnemyStatus.InSurvival:        // 生存中
                // A running damage motion holds Action off entirely until DamageAnimaEnd clears
                // m_isDamage.
                if (m_isDamage)
                {
                    return;
                }
                Action();
                break;
            case EnemyStatus.InDeath:           // 死亡中
                // Reached on the first update after dead sets InDeath. DiedAcion ends in ToDie,
                // which sets m_isDead, so later frames stop at the m_isDead check above.
                DiedAcion();
                break;
            case EnemyStatus.InResurrection:    // 復活中
                InResurrection();
                break;
        }
    }

    /// <summary> 死んでいるときの関数 </summary>
    public virtual void DiedAcion()
    {
        // Overrides can play their own death sequence before calling ToDie. Until ToDie runs,
        // m_isDead stays false and update keeps calling this every frame.
        ToDie(); // 死んでください
    }

    /// <summary>
    /// 召喚後関数
    /// </summary>
    public void SummonAfter()
    {
        // Runs each frame of the wait set by SettingAtSummon. When the wait ends, it restores the
        // colliders disabled there and clears the appearance-animation flag.
        if (m_summonTime.FrameOutCheck())
        {
            // 生存可能にさせてください
            m_nowStatus = EnemyStatus.InSurvival;

            if (m_weapon != null)
            {
                m_weapon.UndoColision();
            }

            if (m_damagColliders != null)
            {
                m_damagColliders.UndoDamageColision();
            }

            // 先塗り表示しない
            m_anima.AppAnime(false);
        }
    }

    /// <summary>
    /// 復活後関数
    /// </summary>
    public void InResurrection()
    {
        // Same wait as SummonAfter, using the 30 frames set by Revival, but it leaves the
        // appearance animation alone.
        if (m_summonTime.FrameOutCheck())
        {
            // 生存可能にさせてください
            m_nowStatus = EnemyStatus.InSurvival;

            if (m_weapon != null)
            {
                m_weapon.UndoColision();
            }

            if (m_damagColliders != null)
            {
                m_damagColliders.UndoDamageColision();
            }
        }
    }

    /// <summary>
    /// 復活させる
    /// </summary>
    private void Revival()
    {
        // Read before Init, because Init resets m_isKilled. Only an enemy that died through dead
        // gets the 30-frame fade-in. One removed by fall gets 0, so after Init it is simply alive
        // again.
        int flaseSpeed = m_isKilled ? 30 : 0;

        Init();
        if (flaseSpeed == 0)
        {
            return;
        }

        // The revival effect is oriented like the body, with its yaw zeroed.
        Vector3 eularAngles = m_transform.eulerAngles;
        eularAngles.y = 0;

        // エフェクト
        SingletonMonoBehaviour<EffectManager>.Instance.Create(1102, m_transform.position, Quaternion.Euler(eularAngles), null, false, 0, true).SetSize(3f, ParticleSystemScalingMode.Local);

        // 先塗りを透明にする
        m_flash.SetAlpha(0, 0f, null);
        // Alpha drops to 0 at once and then fades to 1 over the same 30 that is set as the summon
        // wait below, so collisions return once the fade has run.
        m_flash.SetAlpha(flaseSpeed, 1, null);
        // 復活中にさせてください
        m_nowStatus = EnemyStatus.InResurrection;
        // n秒後にダメ有り
        m_summonTime.SetWaitFrame = flaseSpeed;

        // Both colliders stay off until InResurrection restores them when m_summonTime runs out.
        if (m_weapon != null)
        {
            m_weapon.DisableColision();
        }

        if (m_damagColliders != null)
        {
            m_damagColliders.DisableDamageColision();
        }
    }

    /// <summary>
    /// ポジションを保存する
    /// </summary>
    protected void SavePoition()
    {
        m_savedTemporarilyPosition = m_transform.position;
    }

    /// <summary>
    /// 最初の情報を保存する
    /// </summary>
    public void StartStatusSave()
    {
        // Caches transform on the first call, then records the pose that every Init restores and
        // that InActRange measures from. The model angles saved here are reapplied by
        // InitModelSlope before its yaw is replaced.
        if(m_transform == null)
        {
            m_transform = transform;
        }

        m_installationPosition = m_transform.position;
        m_installationQuaternion = m_transform.rotation;
        m_installationEulerAngles = m_model_transform.eulerAngles;
    }

    /// <summary>
    /// 最初の情報を再設定する
    /// </summary>
    public void StartStatusApplication()
    {
        m_transform.position = m_installationPosition;
        m_transform.rotation = m_installationQuaternion;
    }

    /// <summary>
    /// 正面向いているかを確認する
    /// </summary>
    /// <returns></returns>
    private bool ToFaceForward()
    {
        int absValue = Mathf.CeilToInt(Mathf.Abs(m_transform.eulerAngles.y % 180.0f));
        // 正面にいる
        return absValue == 90;
    }

    /// <summary>
    /// 右を向いているか
    /// </summary>
    public bool IsRight()
    {
        // Decided by the sign of forward.x; an x of exactly 0 counts as left.
        return m_transform.forward.x > 0;
    }

    /// <summary>
    /// 目標位置に回転する
    /// </summary>
    public void LockAt(
        float tagX,
        int frame = 30)
    {
        Vector3 EulerAngle = m_transform.eulerAngles;

        // Keeps the current x and z and sets yaw 90 when tagX lies right of the body, otherwise
        // -90. The step is 90/frame degrees: the default 30 gives 3 degrees per step, 90 degrees
        // by the 30-frame cutoff, after which RotateModel snaps to the target.
        EulerAngle.y = Right(tagX) ? 90 : -90;
        SetRotateModel(EulerAngle, 90f / frame, (short)frame);
    }

    /// <summary>
    /// 前に向かって進む
    /// </summary>
    protected void UpdatePositionForward()
    {
        // m_speed.x acts as a scalar speed along the facing, so a positive value moves the way the
        // body points.
        m_transform.position += m_transform.forward * m_speed.x * Time.deltaTime;
    }

    /// <summary>
    /// 後ろに向かって進む
    /// </summary>
    protected void UpdatePositionBack()
    {
        m_transform.position += (-m_transform.forward) * m_speed.x * Time.deltaTime;
    }

    /// <summary>
    /// スピードの方向に向かって進む
    /// </summary>
    protected void UpdatePosition()
    {
        // Uses the whole m_speed vector in world axes and ignores the facing.
        m_transform.position += m_speed * Time.deltaTime;
    }

    /// <summary>
    /// 弾け
    /// </summary>
    /// <param name="id">DBID</param>
    /// <param name="speed">スピード</param>
    /// <param name="shotAngle">弾速度</param>
    /// <param name="existenceTime">存在時間</param>
    /// <param name="shotWaitFrame">発射待機フレーム</param>
    /// <param name="opeStartFrame">開始フレーム</param>
    /// <param name="op">操作か</param>
    /// <returns></returns>
    protected Bullet Shot(
        int id,
        float speed = 0,
        float shotAngle = 0,
        int existenceTime = 0,
        int shotWaitFrame = 0,
        int opeStartFrame = 0,
        bool op = false,
        bool stageHitStop = true,
        Action callBack = null
        )
    {
        // Fields set here replace those of the previous shot on m_bulletData. Fields not touched
        // here, such as m_atk from Init, keep their last value.
        m_bulletData.m_speed = speed;
        m_bulletData.m_ownerId = m_uniqueId;
        m_bulletData.m_addShotWaitFrame = shotWaitFrame;
        m_bulletData.m_addPriorStartFrame = 0;
        m_bulletData.m_angle = shotAngle;
        m_bulletData.SetTargetType(BulletManager.TaegetType.Player);
        m_bulletData.m_hitAction = callBack;

        // Spawns at m_shotPosition with its rotation and hands m_target to the bullet as its
        // target.
        return SingletonMonoBehaviour<BulletManager>.Instance.Create(
            id,
            m_bulletData,
            m_shotPosition.position, m_shotPosition.rotation,
            m_target);
    }

    /// <summary>
    /// 弾け
    /// </summary>
    /// <param name="id">DBID</param>
    /// <param name="shotPos">発射地点</param>
    /// <param name="q">クオータ</param>
    /// <param name="speed">スピード</param>
    /// <param name="shotAngle">弾速度</param>
    /// <param name="existenceTime">存在時間</param>
    /// <param name="shotWaitFrame">発射待機フレーム</param>
    /// <param name="opeStartFrame">開始フレーム</param>
    /// <returns></returns>
    protected Bullet Shot(
        int id,
        Vector3 shotPos,
        Quaternion q,
        float speed = 0,
        float shotAngle = 0,
        int existenceTime = 0,
        int shotWaitFrame = 0,
        int opeStartFrame = 0,
        Action callBack = null
        )
    {
        // Same field setup as the first overload, but with a caller-given spawn pose for shots
        // that do not start at m_shotPosition.
        m_bulletData.m_speed = speed;
        m_bulletData.m_ownerId = m_uniqueId;
        m_bulletData.m_addShotWaitFrame = shotWaitFrame;
        m_bulletData.m_addPriorStartFrame = opeStartFrame;
        m_bulletData.m_angle = shotAngle;
        m_bulletData.SetTargetType(BulletManager.TaegetType.Player);
        m_bulletData.m_hitAction = callBack;
        return SingletonMonoBehaviour<BulletManager>.Instance.Create(id, m_bulletData, shotPos, q, m_target);
    }
    /// <summary>
    /// 弾です
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="speed">スピード</param>
    /// <param name="shotAngle">弾のスピードの速さ</param>
    /// <param name="shotWaitFrame">弾発射フレーム</param>
    /// <param name="opeStartFrame">開始フレーム</param>
    /// <returns></returns>
    protected Bullet Shot(
        int id,
        Vector3 targetPosition,
        float speed = 0,
        float shotAngle = 0,
        int shotWaitFrame = 0,
        int opeStartFrame = 0,
        Action callBack = null,
        bool screenOutAction = false
        )
    {
        // Spawns at m_shotPosition like the first overload, but aims at a fixed world position
        // instead of the m_target transform.
        m_bulletData.m_speed = speed;
        m_bulletData.m_ownerId = m_uniqueId;
        m_bulletData.m_addShotWaitFrame = shotWaitFrame;
        m_bulletData.m_addPriorStartFrame = opeStartFrame;
        m_bulletData.m_angle = shotAngle;
        m_bulletData.SetTargetType(BulletManager.TaegetType.Player);
        m_bulletData.m_hitAction = callBack;

        return SingletonMonoBehaviour<BulletManager>.Instance.Create(
            id,
            m_bulletData,
            m_shotPosition.position, m_shotPosition.rotation,
            targetPosition);
    }

    /// <summary>
    /// 弾け
    /// </summary>
    /// <param name="id">DBID</param>
    /// <param name="parent">親子付け</param>
    /// <param name="speed">スピード</param>
    /// <param name="shotAngle">弾速度</param>
    /// <param name="existenceTime">存在時間</param>
    /// <param name="shotWaitFrame">発射待機フレーム</param>
    /// <param name="opeStartFrame">開始フレーム</param>
    /// <returns></returns>
    protected Bullet Shot(
        int id,
        Transform parent,
        float speed = 0,
        float shotAngle = 0,
        int existenceTime = 0,
        int shotWaitFrame = 0,
        int opeStartFrame = 0,
        Action callBack = null
        )
    {
        // Gives BulletManager a parent transform instead of a spawn pose.
        m_bulletData.m_speed = speed;
        m_bulletData.m_ownerId = m_uniqueId;
        m_bulletData.m_addShotWaitFrame = shotWaitFrame;
        m_bulletData.m_addPriorStartFrame = opeStartFrame;
        m_bulletData.m_angle = shotAngle;
        m_bulletData.m_hitAction = callBack;
        m_bulletData.SetTargetType(BulletManager.TaegetType.Player);
        return SingletonMonoBehaviour<BulletManager>.Instance.Create(id, m_bulletData, parent, m_target);
    }

    /// <summary>
    /// ステージ外になるかを判定しUターンをする
    /// </summary>
    /// <param name="vec"></param>
    /// <param name="distacne"></param>
    /// <param name="addAngle"></param>
    /// <returns></returns>
    protected bool TurnBackOutsideStage(
        Vector3 vec,
        float distacne,
        float addAngle,
        bool containGimmickRidable = true)
    {
        // Speeds of 3 or less are treated as 4, so a slow or stopped enemy still probes a point
        // ahead. At deltaTime 1/60 that point is about 0.067 units forward.
        float spd = m_speed.x <= 3.0f ? 4.0f : m_speed.x;
        Vector3 nextPos = m_transform.position + m_transform.forward * spd * Time.deltaTime;
        // Casts two rays: one from the look-ahead point along vec, and one from the current
        // position along vec plus forward. A Stage/Stage hit on either means there is footing, so
        // no turn is made.
        bool hit = (Collision.RayCheck(nextPos, vec, distacne, "Stage", "Stage") || Collision.RayCheck(m_transform.position, vec + m_transform.forward, distacne, "Stage", "Stage"));
        if(hit)
        {
            return false;
        }

        // With containGimmickRidable, the same two rays against the Stage/Gimmick filter also
        // count as footing.
        if (containGimmickRidable)
        {
            hit = (Collision.RayCheck(nextPos, vec, distacne, "Stage", "Gimmick") || Collision.RayCheck(m_transform.position, vec + m_transform.forward, distacne, "Stage", "Gimmick"));
           
        }

        // Uターン
        if (hit)
        {
            return false;
        }

        // With no footing ahead, the body turns 180 degrees at once and the model follows over up
        // to 60 frames. The true result tells the caller a turn happened.
        SetRotateAddModel(new Vector3(0, 180.0f, 0), addAngle, 60);

        return true;
    }

    /// <summary>
    /// 指定範囲に壁があるかを判定しUターンをする
    /// </summary>
    /// <param name="distacne"></param>
    /// <param name="addAngle"></param>
    /// <returns></returns>
    protected bool TurnBackWall(
        float distacne, 
        float addAngle,
        bool posAdd = true,
        bool containGimmickRidable = true)
    {
        // By default the ray starts 0.3 units along the body's up axis, lifting it off the feet.
        Vector3 chackPos = m_transform.position;
        if (posAdd)
        {
            chackPos += m_transform.up * 0.3f;
        }

        // Each flag is true when its ray hits nothing. A hit by either ray makes the method turn
        // the enemy and return true.
        bool stageMono = !Collision.RayCheck(chackPos, m_transform.forward, distacne, "Stage", "Stage");
        bool gimicMono = true;
        if (containGimmickRidable)
        {
            gimicMono = !Collision.RayCheck(chackPos, m_transform.forward, distacne, "Stage", string.Empty);
        }

        if (stageMono && gimicMono)
        {// 進む方向に壁がないとき
            return false;
        }

        // Uターン回転
        SetRotateAddModel(new Vector3(0, 180.0f, 0), addAngle, 60);

        return true;
    }

    /// <summary>
    /// 指定範囲に足場があるかを調べる
    /// </summary>
    /// <returns></returns>
    protected bool CheckStage(
        Vector3 vec,
        float distacne,
        bool includegimic = false)
    {
        // Checks Stage/Stage first, then Stage/Gimmick and the AntHell filter when includegimic is
        // set, and returns true on the first hit.
        if(Collision.RayCheck(m_transform.position, vec, distacne, "Stage", "Stage"))
        {
            return true;
        }

        if(includegimic && Collision.RayCheck(m_transform.position, vec, distacne, "Stage", "Gimmick"))
        {
            return true;
        }

        if (includegimic && Collision.RayCheck(m_transform.position, vec, distacne, "AntHell", string.Empty))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Same three checks, cast from the body position plus addPos. WallDuringPlayer calls this with
    /// addPos set to the body's up vector.
    /// </summary>
    protected bool CheckStage(
        Vector3 addPos,
        Vector3 vec,
        float distacne,
        bool includegimic = false)
    {
        Vector3 pos = m_transform.position + addPos;
        if (Collision.RayCheck(pos, vec, distacne, "Stage", "Stage"))
        {
            return true;
        }

        if (includegimic && Collision.RayCheck(pos, vec, distacne, "Stage", "Gimmick"))
        {
            return true;
        }

        if (includegimic && Collision.RayCheck(pos, vec, distacne, "AntHell", string.Empty))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 目標位置に地面があるかを調べる
    /// </summary>
    /// <returns></returns>
    protected bool CheckDestinationGround(
        Vector3 vec,
        float distacne)
    {
        // Same look-ahead rule as TurnBackOutsideStage, with speeds of 3 or less counted as 4. The
        // start is raised 0.5 units, and only the Stage/Stage filter counts.
        float spd = m_speed.x <= 3.0f ? 4.0f : m_speed.x;
        Vector3 nextPos = m_transform.position + m_transform.forward * spd * Time.deltaTime;
        nextPos.y += 0.5f; // 少し持ち上げてから当たり判定をとる
        return Collision.RayCheck(nextPos, vec, distacne, "Stage", "Stage");
    }

    /// <summary>
    /// 足場の角度を調べる
    /// </summary>
    /// <returns></returns>
    protected float GroundAngle(
        Vector3 vec,
        float distacne)
    {
        // Uses m_speed.x without the minimum, so at speed 0 it probes straight down from the
        // current position.
        Vector3 checkPosition = m_transform.position + m_transform.forward * m_speed.x * Time.deltaTime;
        checkPosition.y += 0.1f; // 足場が欠けることがあるので少し持ち上げてから当たり判定をとっている
        float angle = Collision.GetRayHitAngle(checkPosition, vec, distacne, "Stage", "Stage");
        // float.MaxValue is the no-hit value from GetRayHitAngle; only on a Stage miss is the
        // Gimmick filter tried.
        if (angle == float.MaxValue)
        {
            angle = Collision.GetRayHitAngle(checkPosition, vec, distacne, "Stage", "Gimmick");
        }

        // A hit returns the absolute angle, so the result gives the steepness of the slope but not
        // which way it falls.
        if (angle != float.MaxValue)
        {
            angle = Mathf.Abs(angle);

            return angle;
        }

        return float.MaxValue;
    }

    /// <summary>
    /// 足場の傾きに合わせる
    /// Casts from just above the feet along vec for distance (Stage tag, then Gimmick) and on a hit
    /// writes the slope into the pitch angle.x, facing taken from angle.y: ground falling away ahead
    /// pitches the nose down (positive). No hit leaves angle unchanged.
    /// </summary>
    protected void FollowToGround(
        Vector3 vec,
        float distance,
        ref Vector3 angle)
    {
        Vector3 checkPosition = m_transform.position;
        checkPosition.y += 0.1f; // 足場が欠けることがあるので少し持ち上げてから当たり判定をとっている
        float slope = Collision.GetRayHitAngle(checkPosition, vec, distance, "Stage", "Stage");
        if (slope == float.MaxValue)
        {
            slope = Collision.GetRayHitAngle(checkPosition, vec, distance, "Stage", "Gimmick");
        }

        if (slope != float.MaxValue)
        {
            // The slope is positive when the ground normal leans right, i.e. the ground falls to
            // the right: nose down facing right (y 90), nose up facing left (y -90 or 270).
            angle.x = Mathf.Sin(angle.y * Mathf.Deg2Rad) >= 0f ? slope : -slope;
        }
    }

    /// <summary>
    /// 近くに足場がある地点を返す
    /// 移動させる予定地点チェックですが
    /// </summary>
    /// <returns></returns>
    protected Vector2 NearStagePosition(
        Vector3 vec,
        float distacne)
    {
        // Returns the Stage/Stage hit point from the look-ahead point as a Vector2. What a miss
        // returns is up to GetRayHitPos.
        Vector3 checkPosition = m_transform.position + m_transform.forward * m_speed.x * Time.deltaTime;
        checkPosition.y += 0.1f; // 足場が欠けることがあるので少し持ち上げてから当たり判定をとっている
        RaycastHit2D[] raycastHit2Ds = Collision.GetRayHitObject(checkPosition, vec, distacne);
        // フィットさせたものをゲットする
        Vector2 fitPos = Collision.GetRayHitPos(checkPosition, vec, distacne, "Stage", "Stage");
        return fitPos;
    }

    /// <summary>
    /// 壁に埋まらないようにする
    /// </summary>
    /// <returns></returns>
    protected void Fit(
        Vector3 vec,
        float distacne)
    {
        // The body moves straight to whatever point GetRayHitPos returns, so callers confirm
        // ground first, for example with CheckStage.
        Vector3 checkPosition = m_transform.position + m_transform.forward * m_speed.x * Time.deltaTime;
        checkPosition.y += 0.1f; // 足場が欠けることがあるので少し持ち上げてから当たり判定をとっている
        // フィットさせたものをゲットする
        Vector3 fitPos = Collision.GetRayHitPos(checkPosition, vec, distacne, "Stage", "Stage");
        m_transform.position = fitPos;
    }

    /// <summary>
    /// ある地点から指定の地点までに距離が足りないものを返す
    /// </summary>
    /// <param name="vec"></param>
    /// <param name="distacne"></param>
    /// <returns></returns>
    protected float GetStageDictance(
        Vector3 vec,
        float distacne)
    {
        Vector3 checkPosition = m_transform.position + m_transform.forward * m_speed.x * Time.deltaTime;
        checkPosition.y += 0.1f; // 足場が欠けることがあるので少し持ち上げてから当たり判定をとっている
        float stageDistanece = 9999.0f;
        stageDistanece = Collision.GetRayHitDistance(checkPosition, vec, distacne, "Stage", "Stage");
        float gimickStageDistance = Collision.GetRayHitDistance(checkPosition, vec, distacne, "Stage",  "Gimmick");
        // Keeps the smaller of the Stage and Gimmick hit distances, so whichever surface is nearer
        // along vec decides the result.
        if(stageDistanece > gimickStageDistance)
        {
            stageDistanece = gimickStageDistance;
        }

        return stageDistanece;
    }

    /// <summary>
    /// プレイヤーが壁を挟んでそうか調べる
    /// </summary>
    /// <returns></returns>
    protected bool WallDuringPlayer()
    {
        // 対象位置を決める
        Vector3 target = PlayerController.Instance.PlayerCenterPos;
        // 敵からプレイヤーの距離を求める
        float distance = GetPlayerDistance();

        // 壁があるかどうかを調べる
        bool wall = CheckStage(
            m_transform.up,
            target - m_transform.position,
            distance);

        // 敵に必要な移動距離を求める
        bool distanceCheck = GetStageDictance(target - m_transform.position, distance) <= distance;

        // True only when both checks agree. The ray from one unit up toward the player must hit
        // stage within the player distance, and the distance query from the look-ahead point must
        // find stage or gimmick no farther than that distance.
        return wall && distanceCheck;
    }

    /// <summary>
    ///  カメラ内にいるか取得
    /// </summary>
    public bool InCamera()
    {
        return m_inCamera;
    }

    /// <summary>
    /// カメラ内にいるか
    /// </summary>
    protected virtual void UpdateInCamera()
    {
        // Uses a -0.2 to 1.2 box, narrower than the -1 to 2 box that IsOneRoomDestination passes
        // to the same check.
        m_inCamera = !SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(m_transform.position, -0.2f, -0.2f, 1.2f, 1.2f);
    }

    /// <summary>
    /// 設置されているところからいける距離だけかを調べる
    /// </summary>
    /// <returns></returns>
    protected bool InActRange()
    {
        // XY circle test around the installation point saved by StartStatusSave, with the DB
        // tracking distance as the radius.
        return Collision.CircleCollisionXY(m_transform.position, m_installationPosition, m_dbData.m_trackingDistance);
    }

    /// <summary>
    /// 右にいるか
    /// </summary>
    public bool Right(float x)
    {
        // True only when x is strictly greater than the body's x; an equal x counts as left.
        return m_transform.position.x < x;
    }

    /// <summary>
    /// ドロップ
    /// </summary>
    private void Drop()
    {
       
        // Passes 1 when facing right and 0 otherwise, cast to short, to dropCheck.
        int right = IsRight() ? 1 : 0;

        SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(this, (short)right, false);
    }

    /// <summary>
    /// SEを再生
    /// </summary>
    /// <param name="num"></param>
    /// <param name="loop"></param>
    /// <returns></returns>
    public int PlaySE(int num, bool loop = false)
    {
        return AudioManager.Instance.PlaySe(num, loop);
    }

    /// <summary>
    /// SEを再生
    /// </summary>
    /// <param name="id"></param>
    /// <param name="loop"></param>
    /// <returns></returns>
    public int PlaySE(SE_ID id, bool loop = false)
    {
        return AudioManager.Instance.PlaySe(id, loop);
    }

    /// <summary>
    /// SEを止める
    /// </summary>
    /// <param name="num"></param>
    public void StopSE(int num)
    {
        AudioManager.Instance.StopSe(num);
    }

    /// <summary>
    /// ターゲットの方を向く
    /// </summary>
    /// <param name="frame"></param>
    /// <returns></returns>
    protected bool LockAtTarget(int frame = 30)
    {
        Vector3 eularAngle = m_transform.eulerAngles;
        // With no target, Right() returns false and the turn goes to -90. The result says whether
        // SetRotateModel started a model turn.
        eularAngle.y = Right() ? 90 : -90;

        return SetRotateModel(eularAngle, 90.0f / frame, (short)frame);
    }


    /// <summary>
    /// ターゲットとの距離を求める
    /// </summary>
    protected float GetPlayerDistance()
    {
        // プレイヤーと敵の位置を求める
        Vector3 position = m_transform.position;
        // Measures to the player centre from PlayerController, not to m_target, and zeroes z so
        // only x and y count.
        Vector3 target = PlayerController.Instance.PlayerCenterPos;
        target.z = position.z = 0;

        return Vector2.Distance(position, target);
    }

    /// <summary>
    /// タゲが近いかを確認する
    /// </summary>
    /// <param name="dis">範囲</param>
    /// <returns></returns>
    protected bool IsNearTarget(float dis)
    {
        // Measures against m_target with CollisionX, unlike TargetRangeInWithIs, which uses the
        // circular XY test against the player centre.
        return (Collision.CollisionX(m_transform.position, m_target.position, dis));
    }

    /// <summary>
    /// プレイヤーの方向と範囲内かを表す判定です
    /// ※縦の範囲も攻撃範囲に見ているので見てください。
    /// </summary>
    /// <returns></returns>
    protected bool TargetRangeInWithIs(float dis)
    {
        return Collision.CircleCollisionXY(m_transform.position, PlayerController.Instance.PlayerCenterPos, dis);
    }

    /// <summary>
    /// 距離分移動したか
    /// </summary>
    protected bool HasMovedDistance(float speed)
    {
        // Subtracts |speed|·deltaTime on each call. Example: SetDistance 2 and speed -4 at
        // deltaTime 0.02 removes 0.08 a call and reaches 0 on the 25th call; it then stays true
        // until SetDistance reloads it.
        m_distance -= Mathf.Abs(speed) * Time.deltaTime;
        return m_distance <= 0.0f;
    }

    /// <summary>
    /// 目標オブジェクトが右にいるか
    /// </summary>
    public bool Right()
    {
        // A null target returns false, so callers such as LockAtTarget and damage treat a missing
        // target as lying to the left.
        if(m_target == null)
        {
            return false;
        }
        return m_transform.position.x < m_target.position.x;
    }

    /// <summary>
    /// 目標オブジェクトとの距離よりも前にいるか
    /// </summary>
    public bool IsWithForwardTarget()
    {
        return IsWithForwardTarget(m_target.position);
    }

    /// <summary>
    /// 任意座標との距離よりも前にいるか
    /// </summary>
    public bool IsWithForwardTarget(Vector3 targetPosition)
    {
        Vector3 position = m_transform.position;
        Vector3 target = targetPosition;

        position.z = target.z = 0;

        // A positive cosine means the flattened direction lies within 90 degrees of forward;
        // exactly 90 degrees counts as not in front.
        float cosValue = Mathf.Cos(Vector3.Angle(m_transform.forward, (target - position)) * Mathf.Deg2Rad);

        return cosValue > 0.0f;
    }
    /// <summary>
    /// プレイヤーとの角度
    /// </summary>
    /// <returns></returns>
    public float GetAngleToPlayer()
    {
        // 前方
        Vector3 forward = m_transform.forward;
        // 位置
        Vector3 pos = m_transform.position;
        // プレイヤーの位置の高さも調べる
        pos.y += Mathf.Abs(m_target.position.y - PlayerController.Instance.PlayerCenterPos.y);
        // 目標位置
        Vector3 target = PlayerController.Instance.PlayerCenterPos - pos;

        // The origin is first raised by the vertical gap between m_target and the player centre.
        // The result is the unsigned angle from forward, 0 to 180 degrees.
        return Vector2.Angle(forward, target);
    }

    /// <summary>
    /// 一部屋分の範囲内にいるか
    /// </summary>
    public bool IsOneRoomDestination()
    {
        // 一部屋分離れている いるならfalse
        bool isRange = !SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(m_transform.position, -1.0f, -1.0f, 2.0f, 2.0f);
        // The -1 to 2 box is wider than the one UpdateInCamera uses, so this can be true where
        // m_inCamera is false.
        return isRange;
    }

    /// <summary>
    /// プレイヤーがワープできるようになった通知
    /// </summary>
    public virtual void PlayerWarpNotification()
    {
    }

    /// <summary>
    /// ダメージ
    /// </summary>
    /// <param name="attackData"></param>
    /// <returns></returns>
    public override bool damage(Attak.AttackData attackData)
    {
        // Enemies already dead, by this class's flag or by the base isDead, and instances of Cat
        // return false with no side effects.
        if (m_isDead || isDead())
        {
            return false;
        }

        if(isCat())
        {
            return false;
        }

        // The base result r gates the motion and the flash below. The hit stop still runs for any
        // living, unfrozen non-boss even when r is false; its direction is 1 when the target is to
        // the right and -1 otherwise.
        bool r = base.damage(attackData);
        if (!m_isBoss && !isDead() && !m_isFreeze)
        {
            m_hitStop.HitReceived(Right() ? 1 : -1, 10, m_hitExtrusionPow);
        }

        // Starts only when m_notDamageMotion is cleared, no motion is running and the hit landed.
        // m_isDamage then holds Action off, and m_rotatingSkip makes any running rotation
        // coroutine exit at its next step and snap to its target.
        if (!m_notDamageMotion && !m_isDamage && r)
        {
            m_anima.DamaAnime(true);
            StartCoroutine(DamageAnimaEnd());
            m_isDamage = true;
            m_rotatingSkip = true;
        }

        if (gameObject.activeSelf && r)
        {
            // 先塗りです
            m_flash.DamageFlash(120, m_isConvertAtk,false);
        }

        // Set on every call that gets past the dead and Cat checks, whatever r is. Subclasses
        // consume it once through ForceMoveStart.
        m_forceMoveStart = true;

        return r;
    }

    public bool isCat()
    {
        return this is Cat;
    }
    /// <summary>
    /// ダメージアニメーション終了待機
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator DamageAnimaEnd()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        yield return wait;

        while (!m_anima.Controller.IsDesignatedAnimation("damage"))
        {
            yield return wait;
        }

        while (!m_anima.EndAnima(false))
        {
            yield return wait;
        }

        m_anima.DamaAnime(false);

        while (!m_anima.Controller.ExamineAnimeSwitched())
        {
            yield return wait;
        }

        // ダメージアニメーションが終わりました
        m_isDamage = false;
    }

    /// <summary>
    /// 指定ギミックがエネミーに効くかどうかを調べる
    /// </summary>
    public bool IsUnaffectedDamageGimmick(Constants.DamageGimmick damageGimmick)
    {
        return EnemyDB.IsUnaffectedDamageGimmick(m_dbData.m_unaffectedDamageGimmick, damageGimmick);
    }

    /// <summary>
    /// SVRエネミー撃破演出
    /// </summary>
    public void GodBless()
    {
        SingletonMonoBehaviour<EffectManager>.Instance.Create(1138, m_transform.position, m_transform.rotation, null, false, 0, true);
    }

    /// <summary>
    /// 無属性のダメージを負わせる
    /// </summary>
    public void DamageNoAttribute(int atk)
    {
        // Wraps atk in a GimickAttack and sends it through damage, so the dead and Cat checks and
        // the hit stop all apply.
        var attackInfo = new Attak.GimickAttack(atk);
        damage( attackInfo.AttackData );
    }

    /// <summary>
    /// 壁壊しダメージ
    /// </summary>
    public void BreakDamage()
    {
        // Set before either branch, so that when this leads to dead, the knockback impulse is
        // skipped and ToDie takes the WallBreakDieEnd path. A boss instead takes five times the
        // player's attack: atk 12 sends 60 into damage.
        m_isWallBreakDamage = true;

        if(IsBoss)
        {
            DamageNoAttribute(PlayerController.Instance.Status.m_atk * 5);
        }
        else
        {
            KillSelf(true);
        }
    }

    /// <summary>
    /// 削除
    /// </summary>
    public void Delete()
    {

        // Unregisters from EnemyManager and then destroys the GameObject. The die coroutines
        // choose this path only for enemies that are neither revivable nor bosses.
        SingletonMonoBehaviour<EnemyManager>.Instance.Remove(this);
        Destroy( this.gameObject );
    }

    /// <summary>
    /// 死ぬを処理
    /// </summary>
    protected void ToDie()
    {
        // Marking the enemy dead first stops update before the state switch, so ToDie runs once
        // per death. Any running rotations are stopped so they do not keep turning the body.
        m_isDead = true;
        StopRotate();
        StopRotateModel();

        // Every Init turns auto-disappear on, and then a coroutine plays out the death. Otherwise
        // a non-boss is removed at once and a boss is left in place.
        if (m_isAutoDisappear)
        {
            if(m_isWallBreakDamage)
            {
                StartCoroutine(WallBreakDieEnd());
            }
            else
            {
                m_anima.StartDieAnima();
                StartCoroutine(DieAnimaEnd());
            }
        }
        else
        {
            if (!IsBoss)
            {               
                if (!m_isRevive)
                {
                    Delete();
                }
                else
                {
                    destroy();
                }
            }
        }

        // Arms the revive wait. update revives only while m_isRevive is set, so a summoned enemy,
        // whose flag is off, never comes back.
        m_resetTimeElapsed.SetWaitTime = m_reviveTime;

        // A dying boss asks EnemyManager to check whether all its target enemies are down.
        if (m_isBoss)
        {// ボスだった場合は
            // ボス十字かをチェックする
            SingletonMonoBehaviour<EnemyManager>.Instance.CheckTargetEnemyAllDead();
        }
    }

    /// <summary>
    /// 自滅
    /// </summary>
    /// <param name="defeatSame"></param>
    public void KillSelf(bool defeatSame = true)
    {
        // true goes through dead: knockback, drop, sound and a fade-in on revival. false uses
        // fall, which marks the enemy dead at once and arms a zero revive wait without running
        // ToDie.
        if (defeatSame)
        {
            dead();
        }
        else
        {
            fall();
        }
    }

    /// <summary>
    /// 消滅
    /// </summary>
    public void Disappear()
    {
        destroy();
    }

    /// <summary>
    /// 死ぬ演出処理
    /// </summary>
    protected override void dead()
    {
        // Ignored once ToDie has marked the enemy dead.
        if (m_isDead)
        {
            return;
        }

        base.dead();

        // Knockback applies only to non-boss, unfrozen deaths that are not from a wall break. With
        // the default 6, the impulse is (-6, 1) when the target is to the right and (6, 1)
        // otherwise.
        if (!m_isBoss && m_rigibody != null && !m_isFreeze && !m_isWallBreakDamage)
        {
            m_rigibody.AddForce(new Vector2((Right() ? -1 : 1) * m_deadFlyPow, 1), ForceMode2D.Impulse);
        }

        if (m_isDrop)
        {
            Drop();
        }

        // 死亡中にさせてください
        m_nowStatus = EnemyStatus.InDeath;
        // 死亡時のサウンドを再生
        PlaySE(SE_ID.ENEMY_DIED, false);
        // Tells Revival to play the fade-in; it stays true until that Init.
        m_isKilled = true;
    }

    /// <summary>
    /// 死ぬ演出処理
    /// </summary>
    public override void fall()
    {
        // Sets m_isDead here, so update returns before the InDeath branch and neither DiedAcion
        // nor ToDie runs. The zero wait lets the next update call Revival when m_isRevive is set.
        base.fall();
        m_isDead = true;

        m_resetTimeElapsed.SetWaitTime = 0;
        // 死亡中にさせてください
        m_nowStatus = EnemyStatus.InDeath;
    }

    /// <summary>
    /// 死亡アニメ終了待機
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator DieAnimaEnd()
    {
        // Each of the first two waits is capped at 120 frames of m_time, so a missing die
        // animation still finishes. Then comes a 60-frame dissolve, about 300 frames at most plus
        // the single extra yields.
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        yield return wait;
        m_time.SetWaitFrame = 120.0f;
        while (!m_anima.IsDieAnima() && !m_time.FrameOutCheck())
        {
            yield return wait;
        }
        m_time.SetWaitFrame = 120.0f;
        while (!m_anima.EndAnima(false) && !m_time.FrameOutCheck())
        {
            yield return wait;
        }

        yield return wait;

        m_flash.Dissolve(60);
        m_time.SetWaitFrame = 60.0f;
        while (!m_time.FrameOutCheck())
        {
            yield return wait;
        }

        yield return wait;

        // Bosses and revivable enemies go to destroy, not Delete, so they are not unregistered
        // from EnemyManager.
        if (!m_isRevive && !m_isBoss)
        {
            Delete();
        }
        else
        {
            destroy();
        }
    }

    /// <summary>
    /// 死亡アニメ終了待機
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator WallBreakDieEnd()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // Stops the animator and switches off rigidbody simulation during the 60-frame dissolve.
        // The old simulated value is put back before Delete or destroy, so a revived enemy gets
        // its physics back.
        m_anima.Controller.StopSpeed();
        bool simulated = m_rigibody != null && m_rigibody.simulated;
        if (m_rigibody != null) { m_rigibody.simulated = false; }
        m_flash.Dissolve(60);
        m_time.SetWaitFrame = 60.0f;
        while (!m_time.FrameOutCheck())
        {
            yield return wait;
        }

        yield return wait;
        m_anima.Controller.UndoSpeed();
        if (m_rigibody != null) { m_rigibody.simulated = simulated; }

        if (!m_isRevive && !m_isBoss)
        {
            Delete();
        }
        else
        {
            destroy();
        }
    }

    /// <summary>
    /// モデルの角度を初期化
    /// </summary>
    private void InitModelSlope()
    {
        // Restores the saved model angles, then replaces only the yaw with the right or left model
        // angle, chosen from the body's current facing.
        m_model_transform.eulerAngles = m_installationEulerAngles;

        Vector3 euler = m_model_transform.eulerAngles;
        euler.y = m_transform.forward.x > 0 ? m_rightModelAngle : m_leftModelAngle;
        m_model_transform.eulerAngles = euler;
    }

    /// <summary>
    /// 回転実行
    /// </summary>
    protected void SetRotateAdd(Vector3 ratateAngle, float addangle, int frame = 60)
    {
        // The target is computed from the current angles before a running rotation is stopped, so
        // a half-done turn is abandoned and the new offset is added to the partial pose.
        m_rotating = true; // 回転中です
        Vector3 addRotate = m_transform.eulerAngles + ratateAngle;
        StopRotate();
        m_rotateCoroutine = Rotate(addRotate, addangle, frame);
        StartCoroutine(m_rotateCoroutine);
    }

    protected void SetRotateX(float targetAngleX, float addangle, int frame = 60)
    {
        Vector3 targertAngle = m_transform.eulerAngles;
        targertAngle.x = targetAngleX;

        // Vector3 == compares the raw components within a tiny tolerance, so 0 and 360 count as
        // different and still start a rotation.
        if(targertAngle == m_transform.eulerAngles)
        {
            return;
        }

        m_rotating = true; // 回転中です
        StopRotate();
        m_rotateCoroutine = Rotate(targertAngle, addangle, frame);
        StartCoroutine(m_rotateCoroutine);
    }
    /// <summary>
    /// 回転実行
    /// </summary>
    protected void SetRotate(Vector3 targetAngle, float addangle, int frame = 60)
    {
        if (targetAngle == m_transform.eulerAngles)
        {
            return;
        }

        m_rotating = true; // 回転中です
        StopRotate();
        m_rotateCoroutine = Rotate(targetAngle, addangle, frame);
        StartCoroutine(m_rotateCoroutine);
    }

    /// <summary>
    /// モデルの回転実行
    /// </summary>
    protected void SetRotateAddModel(Vector3 ratateAngle, float addAngle, short frame = 60)
    {
        // The body turns by ratateAngle at once, and the model's world angles are put back so it
        // visibly stays put. RotateModel then turns the model, with only its yaw changed to the
        // new facing's model angle.
        Vector3 oldAngle = m_model_transform.eulerAngles;

        m_rotating = true;
        m_transform.eulerAngles += ratateAngle;
        m_model_transform.eulerAngles = oldAngle;

        Vector3 targetAngle = m_model_transform.eulerAngles;
        if (ratateAngle.y != 0)
        {
            targetAngle.y = m_transform.forward.x > 0 ? m_rightModelAngle : m_leftModelAngle;
        }

        StopRotateModel();
        m_rotateModelCoroutine = RotateModel(targetAngle, addAngle, frame);
        StartCoroutine(m_rotateModelCoroutine);
    }

    /// <summary>
    /// モデルの回転実行
    /// </summary>
    protected bool SetRotateModel(Vector3 targetAngle, float addAngle, short frame = 60)
    {
        // 本体の回転が目標の角度の場合は処理を抜ける。
        if (targetAngle == m_transform.eulerAngles)
        {
            // Three early exits return false: an exact euler match, x and y both within 1 degree
            // (z is not compared), or an equal quaternion. For example, body yaw 90 and target
            // 90.5 with the same x is skipped.
            return false;
        }

        // 本体と目標値の角度差が1度未満の時は処理を抜ける。
        float angleX = Math.Abs(Mathf.DeltaAngle(m_transform.eulerAngles.x, targetAngle.x));
        float angleY = Math.Abs(Mathf.DeltaAngle(m_transform.eulerAngles.y, targetAngle.y));

        if (angleX < 1.0f && angleY < 1.0f)
        {
            return false;
        }

        if (Quaternion.Euler(targetAngle) == m_transform.rotation)
        {
            return false;
        }

        m_rotating = true;
        Vector3 oldAngle = m_model_transform.eulerAngles;

        m_rotating = true;
        // The body snaps to the target while the model keeps its old world orientation, then
        // catches up through RotateModel.
        m_transform.eulerAngles = targetAngle;
        m_model_transform.eulerAngles = oldAngle;

        Vector3 modelAngle = m_model_transform.eulerAngles;
        // A target yaw within 1 degree of 180 gives model yaw 180. Otherwise the new facing picks
        // the right or left model angle, and the model's x and z follow the target.
        if (Math.Abs(Mathf.DeltaAngle(targetAngle.y, 180.0f)) <= 1.0f)
        {
            modelAngle.y = 180.0f;
        }
        else
        {
            modelAngle.y = m_transform.forward.x > 0 ? m_rightModelAngle : m_leftModelAngle;
        }
        modelAngle.x = targetAngle.x;
        modelAngle.z = targetAngle.z;
        StopRotateModel();
        m_rotateModelCoroutine = RotateModel(modelAngle, addAngle, frame);
        StartCoroutine(m_rotateModelCoroutine);

        return true;
    }

    // モデルの角度を指定したオイラー角に設定します
    protected void SetRotateModel(Vector3 targetAngle)
    {
        m_model_transform.eulerAngles = targetAngle;
    }

    /// <summary>
    /// 回転をストップする
    /// </summary>
    private void StopRotate()
    {
        // Clears the handle for the next Set call. The stopped coroutine never reaches its end, so
        // its final snap and its reset of m_rotating are left to the coroutine started next.
        if (m_rotateCoroutine == null)
        {
            return; // nullを指定しないようにする
        }

        StopCoroutine(m_rotateCoroutine);
        m_rotateCoroutine = null;
    }

    /// <summary>
    /// モデルの回転をストップする
    /// </summary>
    private void StopRotateModel()
    {
        if (m_rotateModelCoroutine == null)
        {
            return;
        }

        StopCoroutine(m_rotateModelCoroutine);
        m_rotateModelCoroutine = null;
    }

    /// <summary>
    /// 本体回転コルーチン
    /// </summary>
    private System.Collections.IEnumerator Rotate(Vector3 targetAngle, float max, int frame = 60)
    {
        // Each step turns at most max degrees and waits for the end of the frame, then the
        // coroutine snaps to the target after frame frames or when damage sets m_rotatingSkip.
        // Example: max 3 with frame 30 covers 90 degrees, so a 180 turn jumps the last 90. A skip
        // set before it starts is cleared here.
        m_rotatingSkip = false;
        int sframe = Time.frameCount;
        while (!m_rotatingSkip)
        {
            m_transform.rotation = Quaternion.RotateTowards(m_transform.rotation, Quaternion.Euler(targetAngle),max);
            if (Time.frameCount - sframe >= frame)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        m_transform.rotation = Quaternion.Euler(targetAngle);
        m_rotating = false;
    }

    private System.Collections.IEnumerator RotateModel(Vector3 targetAngle, float max, short frame = 60)
    {
        // Shares m_rotatingSkip and m_rotating with Rotate, so whichever coroutine finishes first
        // clears m_rotating for both.
        m_rotatingSkip = false;
        int sframe = Time.frameCount;
        while (!m_rotatingSkip)
        {
            Quaternion q = Quaternion.RotateTowards(m_model_transform.rotation, Quaternion.Euler(targetAngle), max);
            m_model_transform.rotation = q;
            if (Time.frameCount - sframe >= frame)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        m_model_transform.eulerAngles = targetAngle;
        m_rotating = false;
    }

    /// <summary>
    /// ストップ 停止に変更
    /// </summary>
    public override void stop()
    {
        // Petrification keeps its own stop, so pause and restart requests are ignored while
        // petrified.
        if (m_isPetrification)
        {
            return;
        }

        m_isPaused = true;

        m_anima.Controller.StopSpeed();
        if (gameObject.activeSelf)
        {
            m_flash.Stop();
        }
        base.stop();
    }

    public override void restart()
    {
        // 石化している場合は何もしない
        if (m_isPetrification)
        {
            return;
        }

        m_isPaused = false;

        m_anima.Controller.UndoSpeed();
        if (gameObject.activeSelf)
        {
            m_flash.Restart();
        }
        base.restart();
    }

    /// <summary>
    ///アクションを停止 
    /// </summary>
    /// <param name="frame"></param>
    public void ActionFreeze(int frame)
    {
        // Bosses and dead enemies ignore the freeze. The animator is stopped the same way as on
        // pause, and update counts down m_freezeTime and restores the speed when it runs out.
        if (m_isBoss)
        {
            return;
        }

        if (isDead())
        {
            return;
        }

        SingletonMonoBehaviour<EffectManager>.Instance.Create(1134, Vector3.zero, Quaternion.identity, m_transform, false, frame, true);
        m_anima.Controller.StopSpeed();
        m_freezeTime.SetWaitFrame = frame;
        m_isFreeze = true;
    }

    /// <summary>
    /// 石化状態　世界を停止する雷オーブに使用
    /// </summary>
    public void Petrification()
    {
        if (m_isBoss)
        {
            return;
        }

        // Unlike stop, this also disables the weapon and damage colliders and does not call
        // base.stop. update returns first thing while the flag is set.
        m_isPetrification = true;
        m_anima.Controller.StopSpeed();
        if (gameObject.activeSelf)
        {
            m_flash.Stop();
        }

        if (m_damagColliders != null)
        {
            m_damagColliders.DisableDamageColision();
        }

        if (m_weapon != null)
        {
            m_weapon.DisableColision();
        }
    }

    /// <summary>
    /// 石化状態を解除
    /// </summary>
    public void PetrificationCancellation()
    {
        if (m_isBoss)
        {
            return;
        }

        // Restores the animator speed, the flash and both colliders that Petrification turned off;
        // bosses are ignored here too.
        m_isPetrification = false;
        m_anima.Controller.UndoSpeed();

        if (gameObject.activeSelf)
        {
            m_flash.Restart();
        }

        if (m_damagColliders != null)
        {
            m_damagColliders.UndoDamageColision();
        }

        if (m_weapon != null)
        {
            m_weapon.UndoColision();
        }
    }

    /// <summary>
    /// アニメーションを停止
    /// </summary>
    public void AnimationStop()
    {
        m_anima.Stop();
    }

    /// <summary>
    /// 再生
    /// </summary>
    public void AnimationStart()
    {
        m_anima.Restart();
    }

    /// <summary>
    /// 召喚で生成した敵を消す
    /// </summary>
    public void SummonEnemysDeletion()
    {
        // m_summon is not assigned in this class. When it is null, both summon methods do nothing.
        if (m_summon == null)
        {
            return;
        }

        m_summon.ResetAll();
    }

    /// <summary>
    /// 召喚で生成した敵を倒す
    /// </summary>
    public void SummonEnemysToDeath()
    {
        if (m_summon == null)
        {
            return;
        }

        m_summon.KillAll();
    }

    /// <summary>
    /// 召喚したときの設定
    /// </summary>
    /// <param name="invincibleFrame"></param>
    public void SettingAtSummon(int invincibleFrame)
    {
        // 召喚時無敵になる時間
        m_summonTime.SetWaitFrame = invincibleFrame;
        // 召喚後にしてください
        m_nowStatus = EnemyStatus.SummonAfter;
        // Init undoes everything this method sets (status, alpha, exp, revive and drop flags), so
        // it must come after Init. The fade-in and the collider lockout both last invincibleFrame,
        // after which SummonAfter restores collisions.
        m_flash.SetAlpha(0.0f);
        m_flash.SetAlpha(invincibleFrame, 1.0f, null);
        // 経験値を得ないようにする
        SetComeExp = false;
        // 復活しないフラグを立てる
        m_isRevive = false;
        // ドロップしないようにする
        m_isDrop = false;
        // 出現アニメを見えないようにする
        m_anima.AppAnime(true);
        if (m_weapon != null)
        {
            m_weapon.DisableColision();
        }

        if (m_damagColliders != null)
        {
            m_damagColliders.DisableDamageColision();
        }
    }
}
