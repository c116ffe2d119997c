using System.Collections.Generic;
using UnityEngine;
using GarraLix.Audio;
using Collision = ixnoRia.Collision;

/// <summary>
/// プレイヤー
/// Sits on the root of the player prefab (411/412) with the Rigidbody2D. It reads the pad every
/// frame, moves the body, swings the sword, and holds HP, MP, weapons and god parts for the stage.
/// </summary>
public partial class PlayerController : BattleCharaBase
{
    /// <summary>
    /// 神の部位. The save flag index is the value minus one: Foot 0, Arm 1, Body 2, Eye 3.
    /// </summary>
    public enum GodParts
    {
        None,
        Foot,   // 足 : 二段ジャンプ
        Arm,    // 腕 : 崖につかまる
        Body,   // 体
        Eye,    // 目 : 見えない足場
    }

    /// <summary>
    /// The live player, null when there is none. Only a copy woken while no player exists takes
    /// it, so the copy Tutorial clones from the same prefab leaves it alone.
    /// </summary>
    public static PlayerController Instance { get; private set; }

    public static bool IsInstance
    {
        get { return Instance != null; }
    }

    /// <summary>
    /// True once the live player has finished Start; cleared when it is destroyed.
    /// </summary>
    public static bool SetUp { get; private set; }

    #region パラメータ
    // 剣
    [SerializeField]
    private GameObject m_mainWeaponSword;
    // 木の弓
    [SerializeField]
    private GameObject m_subWeaponBowWood;
    // 木の矢
    [SerializeField]
    private GameObject[] m_subWeaponArrowWood;
    // 木の槍
    [SerializeField]
    private GameObject m_subWeaponSpearWood;

    // 歩く速さ(1秒あたり)
    [SerializeField]
    private float m_walkSpeed = 2.5f;
    // 走る速さ(1秒あたり)
    [SerializeField]
    private float m_dashSpeed = 5f;
    // ジャンプの初速
    [SerializeField]
    private float m_jumpPower = 10f;
    // 重力の倍率
    [SerializeField]
    private float m_gravityScale = 2.5f;
    // ダメージ硬直のフレーム数
    [SerializeField]
    private int m_damageFrame = 20;
    // 被弾からの無敵フレーム数
    [SerializeField]
    private int m_invincibleFrame = 90;
    // 被弾時の後ろへの吹き飛び
    [SerializeField]
    private float m_knockBackPower = 3f;
    // 被弾時の上への吹き飛び
    [SerializeField]
    private float m_knockBackJumpPower = 4f;
    // 滑り始めの速さ
    [SerializeField]
    private float m_slipPower = 3f;
    // 滑りの毎フレームの減衰率
    [SerializeField]
    private float m_slipDownRate = 0.95f;
    // 剣を一振りする秒数
    [SerializeField]
    private float m_attackSecond = 0.3f;
    // 押し続けてチャージが終わるまでの秒数
    [SerializeField]
    private float m_chargeSecond = 1f;
    // 魔法攻撃の秒数
    [SerializeField]
    private float m_chargeAttackSecond = 0.8f;
    // 死んでからゲームオーバーを開くまでのフレーム数
    [SerializeField]
    private int m_deadWaitFrame = 90;
    // 回復エフェクト
    [SerializeField]
    private int m_recoverEffectId = 1099;
    #endregion

    #region 定数
    private const float STICK_MOVE = 0.2f;      // これ未満の傾きは入力なし
    private const float STICK_DASH = 0.8f;      // これ以上の傾きで走る
    private const float STICK_CROUCH = 0.8f;    // 下にこれ以上でしゃがむ

    private const float GROUND_RAY_OFFSET = 0.5f;       // 足元のレイの開始高さ
    private const float GROUND_RAY_DISTANCE = 0.1f;     // 足元より下の許容距離
    private const float GROUND_VELOCITY_Y = 0.01f;      // これより速く上昇中は着地しない
    private const float FLAT_NORMAL_X = 0.01f;          // 法線xがこれ以下なら平らな地面
    private const float STEP_HEIGHT = 0.05f;            // 足元と地面の差がこれ以上なら段差
    private const int LANDING_FRAME = 5;                // 着地状態を残すフレーム数

    private const float SLIP_END_SPEED = 0.01f;     // 滑りが止まる速さ
    private const int MAGIC_USE_MP = 1;             // 魔法で使うMP
    private const int HIT_STOP_FRAME = 4;           // 剣が当たった時のヒットストップ
    private const int DAMAGE_HIT_STOP_FRAME = 8;    // 被弾時のヒットストップ

    private const int CAT_HUG_START_FRAME = 30;      // 猫に抱きつかれて動けないフレーム数
    private const float CAT_HUG_OFFSET_X = 0.4f;    // 抱えた猫の前への位置

    private const float BALL_PUSH_REACH = 0.2f;     // 体の横から球を押せる距離
    private const float HANG_REACH = 0.5f;          // 体の横から崖をつかめる距離
    private const float HANG_SPACE = 0.5f;          // 崖の上に必要な空き

    private const int MOVE_NONE = 0;
    private const int MOVE_WALK = 1;
    private const int MOVE_DASH = 2;
    #endregion

    #region コンポーネント
    private Rigidbody2D m_rigidbody;
    private PlayerAnimation m_animation;
    private GroundIK m_groundIK;
    private MainWeapon m_weapon;
    // 接地センサー
    private EdgeCollider2D m_floorCheckCollider;
    // 体の当たり判定
    private Collider2D m_bodyCollider;
    // 向きを変えるモデル
    private Transform m_modelRoot;
    // 生成されたときの親(StageArea/Player)
    private Transform m_parentInit;
    // 槍と矢を撃つ位置、矢の的
    private Transform m_shotSpearTarget;
    private Transform m_shotArrowTarget;
    private Transform m_arrowTarget;
    #endregion

    #region 状態
    private PlayerState m_state = new PlayerState();
    private PlayerWeaponState m_weaponState = new PlayerWeaponState();
    private ixnoRia.NumRange m_mp;
    private Attak.PlayerAttack m_attackInfo;
    // レイの結果(共有)
    private RaycastHit2D[] m_hit = new RaycastHit2D[8];

    // 向き 右:1 左:-1
    private float m_dir = 1f;
    // 足元から体の中心まで
    private Vector3 m_centerOffset;
    // 立っている時の当たり判定(足元から)
    private Vector2 m_defaultRectOffset;
    private Vector2 m_defaultRectSize;

    // 接地
    private bool m_isGround;
    private Collider2D m_groundCollider;
    private Vector2 m_groundNormal = Vector2.up;
    private float m_groundPosY;
    private int m_landingFrame;

    // 移動
    private int m_moveAnimaType = MOVE_NONE;
    private bool m_isCrouchAnima;
    private bool m_isShakeGroundAnima;
    private bool m_isPushBallAnima;
    private float m_slipSpeed;
    // 再開したフレーム(そのフレームの入力は使わない)
    private int m_restartFrame = -1;
    private bool m_isFullStop;
    private Vector2 m_fullStopVelocity;

    // 攻撃
    private bool m_activeWeapon;
    private int m_combo;
    private bool m_isNextCombo;
    private float m_attackTimer;
    private Effect m_chargeEffect;

    // ダメージ
    private int m_damageTimer;
    private int m_invincibleTimer;
    private float m_ankhTime;
    private int m_deadTimer;

    // イベント
    private bool m_isEventWalk;
    private float m_eventWalkTargetX;
    private System.Action m_eventWalkCallback;
    private int m_goalFrame;
    private System.Action m_goalCallback;
    private bool m_isTransformFloorMove;
    private float m_transformFloorDir;

    // 猫
    private Cat m_hugCat;
    private int m_catHugFrame;

    // 球
    private Ball m_controlBall;
    private bool m_isRideBall;
    private float m_controlBallDir;

    // 崖の上(登る先)
    private Vector3 m_hangTopPos;
    #endregion

    #region プロパティ
    public GameObject MainWeaponSword
    {
        get { return m_mainWeaponSword; }
    }
    public GameObject SubWeaponBowWood
    {
        get { return m_subWeaponBowWood; }
    }
    public GameObject[] SubWeaponArrowWood
    {
        get { return m_subWeaponArrowWood; }
    }
    public GameObject SubWeaponSpearWood
    {
        get { return m_subWeaponSpearWood; }
    }

    /// <summary>
    /// The object callers move, hide and parent to: the root, which carries the Rigidbody2D.
    /// </summary>
    public GameObject Player
    {
        get { return gameObject; }
    }

    /// <summary>
    /// World centre of the body; transform.position is the feet.
    /// </summary>
    public Vector3 PlayerCenterPos
    {
        get { return transform.position + m_centerOffset; }
    }

    public Vector3 PlayerAnimatorBodyPosition
    {
        get { return m_groundIK.AnimatorBodyPosition; }
    }

    public Vector3 MainWeaponTipPos
    {
        get { return m_weapon.SwordTipPos; }
    }

    /// <summary>
    /// Shared ray buffer; its size is the most hits a query returns.
    /// </summary>
    public RaycastHit2D[] Hit
    {
        get { return m_hit; }
    }

    public float AcceptableFloorAngle
    {
        get { return m_groundIK.AcceptableFloorAngle; }
    }

    /// <summary>
    /// True while the feet stand off the floor found under the body, as on the edge of a step.
    /// </summary>
    public bool IsStep
    {
        get { return m_isGround && STEP_HEIGHT <= Mathf.Abs(m_groundPosY - transform.position.y); }
    }

    private float m_movePosPowerRate = 1f;
    public float MovePosPowerRate
    {
        get { return m_movePosPowerRate; }
        set { m_movePosPowerRate = value; }
    }

    private float m_jumpPowerRate = 1f;
    public float JumpPowerRate
    {
        get { return m_jumpPowerRate; }
        set { m_jumpPowerRate = value; }
    }

    private float m_atkSpeed = 1f;
    public float AtkSpeed
    {
        get { return m_atkSpeed; }
        set { m_atkSpeed = value; }
    }

    private bool m_enableJumpTwice = true;
    public bool EnableJumpTwice
    {
        get { return m_enableJumpTwice; }
        set { m_enableJumpTwice = value; }
    }

    // 地震中(着地していると動けない)
    private bool m_enableGroundControlCheck;
    public bool EnableGroundControlCheck
    {
        get { return m_enableGroundControlCheck; }
        set { m_enableGroundControlCheck = value; }
    }

    // A:ジャンプ
    private bool m_enableButtonA = true;
    public bool EnableButtonA
    {
        get { return m_enableButtonA; }
        set { m_enableButtonA = value; }
    }

    // L/R:武器切り替え
    private bool m_enableButtonL = true;
    public bool EnableButtonL
    {
        get { return m_enableButtonL; }
    }
    private bool m_enableButtonR = true;
    public bool EnableButtonR
    {
        get { return m_enableButtonR; }
    }

    // PLUS:ポーズ
    private bool m_enableButtonPlus = true;
    public bool EnableButtonPlus
    {
        get { return m_enableButtonPlus; }
        set { m_enableButtonPlus = value; }
    }

    // 演出中(操作できない)
    private bool m_eventScene;
    public bool EventScene
    {
        get { return m_eventScene; }
        set { m_eventScene = value; }
    }

    public PlayerState State
    {
        get { return m_state; }
    }

    public short MPNow
    {
        get { return (short)m_mp.Now; }
    }

    public MainWeapon Weapon
    {
        get { return m_weapon; }
    }

    public Attak.PlayerAttack AttackInfo
    {
        get { return m_attackInfo; }
    }

    /// <summary>
    /// The sword's element. Setting the same value again changes nothing, so the sword effects are
    /// only rebuilt on a real change.
    /// </summary>
    public Constants.AttributeType WeaponType
    {
        get { return m_weaponState.WeaponType; }
        set
        {
            if (m_weaponState.WeaponType == value) return;
            m_weaponState.WeaponType = value;
            m_weapon.setType(value);
            m_attackInfo.ChangeAttribute(value);
        }
    }

    public byte HaveWeaponTypeNum
    {
        get { return m_weaponState.HaveWeaponTypeNum; }
    }

    public bool ActiveWeapon
    {
        get { return m_activeWeapon; }
    }

    public float SlipPower
    {
        get { return m_slipPower; }
    }

    public float SlipDownRate
    {
        get { return m_slipDownRate; }
    }
    #endregion

    #region Unity
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            SetUp = false;
        }

        m_rigidbody = GetComponent<Rigidbody2D>();
        m_rigidbody.gravityScale = m_gravityScale;
        m_animation = GetComponentInChildren<PlayerAnimation>(true);
        m_groundIK = GetComponentInChildren<GroundIK>(true);
        m_weapon = GetComponentInChildren<MainWeapon>(true);
        m_floorCheckCollider = GetComponentInChildren<EdgeCollider2D>(true);
        m_modelRoot = transform.Find("Player");
        m_parentInit = transform.parent;
        m_shotSpearTarget = transform.Find("Player/ShotSpearTarget");
        m_shotArrowTarget = transform.Find("Player/ShotArrowTarget");
        m_arrowTarget = transform.Find("ArrowTarget");

        // 体の当たり判定は接地センサー以外の最初の実体コライダー
        Collider2D[] colliders = GetComponents<Collider2D>();
        for (int i = 0; i < colliders.Length; i++)
        {
            if (!colliders[i].isTrigger && !(colliders[i] is EdgeCollider2D))
            {
                m_bodyCollider = colliders[i];
                break;
            }
        }

        // HP/MPは基本値から始まり、最大値まで増やせる
        PlayerDB db = PlayerDB.Instance;
        m_status.set(db.BaseHp, db.BaseAtk, Constants.AttributeType.NoAttribute, 1, 1, 1, 1, 1);
        m_hp = new ixnoRia.NumRange();
        m_hp.Set(db.BaseHp, db.MaxHp, 0);
        m_mp = new ixnoRia.NumRange();
        m_mp.Set(db.BaseMp, db.MaxMp, 0);

        m_attackInfo = new Attak.PlayerAttack(db);
        m_attackInfo.ChangeAttribute(m_weaponState.WeaponType);
    }

    protected override void Start()
    {
        base.Start();
        BattleManager.Instance.addFallAreaChara(this);
        m_hitStop = new HitStop(m_animation.Controller, m_rigidbody);

        // 立っている時の当たり判定を足元からの位置で覚える
        Bounds bounds = m_bodyCollider.bounds;
        m_centerOffset = bounds.center - transform.position;
        m_defaultRectOffset = bounds.min - transform.position;
        m_defaultRectSize = bounds.size;

        setDir(m_dir);
        m_mainWeaponSword.SetActive(m_activeWeapon);

        CameraManager.Instance.init(this);
        BattleUIManager.Instance.init();
        BattleUIManager.Instance.WeaponFramesControl.activeMainWeapon(false);
        displayHP(false);
        displayMP(false);

        if (hasGodParts(GodParts.Eye))
        {
            BattleManager.Instance.setInvisibleStage(true);
        }
        BattleManager.Instance.updatePlayerStageFloorIndex(this);

        SetUp = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
        {
            Instance = null;
            SetUp = false;
        }
    }

    void Update()
    {
        // ポーズ中と完全停止中は何もしない
        if (m_isFullStop || BattleManager.isAllStop())
        {
            return;
        }

        bool isHitStop = m_hitStop.Update();
        groundCheck();
        m_attackInfo.ChangePosition(PlayerCenterPos);

        if (isDead())
        {
            deadUpdate();
            return;
        }

        timerUpdate();
        jumpStateUpdate();
        setShakeGroundAnima(m_enableGroundControlCheck && m_isGround);

        // 演出の移動は止められていても続ける
        if (0 < m_goalFrame)
        {
            goalUpdate();
        }
        else if (m_isEventWalk)
        {
            eventWalkUpdate();
        }
        else if (m_isTransformFloorMove && !isStop)
        {
            transformFloorUpdate();
        }
        else if (isControl())
        {
            controlUpdate(isHitStop);
        }
        else
        {
            noControlUpdate();
        }

        catHugUpdate();
        BattleManager.Instance.updatePlayerStageFloorIndex(this);
    }
    #endregion

    #region 停止と再開
    /// <summary>
    /// A light stop: no control and attacks end, while physics and scripted moves go on.
    /// </summary>
    public override void stop()
    {
        base.stop();
        endAttackAll();
        releaseBall();
    }

    public override void restart()
    {
        base.restart();
        m_restartFrame = Time.frameCount;
    }

    /// <summary>
    /// Freezes physics, animation and input until ResumeFromFullStop.
    /// </summary>
    public void FullStop()
    {
        if (m_isFullStop) return;
        m_isFullStop = true;
        m_fullStopVelocity = m_rigidbody.velocity;
        m_rigidbody.velocity = Vector2.zero;
        m_rigidbody.isKinematic = true;
        m_animation.Controller.Stop();
    }

    /// <summary>
    /// Undoes FullStop; does nothing when not fully stopped.
    /// </summary>
    public void ResumeFromFullStop()
    {
        if (!m_isFullStop) return;
        m_isFullStop = false;
        m_rigidbody.isKinematic = false;
        m_rigidbody.velocity = m_fullStopVelocity;
        m_animation.Controller.Restart();
        m_restartFrame = Time.frameCount;
    }

    private bool isControl()
    {
        return !isStop && !m_eventScene && Time.frameCount != m_restartFrame &&
            !m_state.IsDuringDamage() &&
            !m_state.IsState(PlayerState.State.GoalEvent) &&
            !m_state.IsState(PlayerState.State.CatHugStart) &&
            !(m_enableGroundControlCheck && m_isGround);
    }
    #endregion

    #region 位置
    public float getDirNormalize()
    {
        return m_dir;
    }

    /// <summary>
    /// Places the feet at pos facing dir (±1) and drops any move, attack or scripted walk.
    /// </summary>
    public void setInit(Vector3 pos, float dir)
    {
        SetPositionAndDir(pos, dir);
        endAttackAll();
        releaseBall();
        endHang();
        EndSlip();
        m_isEventWalk = false;
        m_eventWalkCallback = null;
        m_isTransformFloorMove = false;
        setMoveAnima(MOVE_NONE);
        setCrouch(false);

        CameraManager.Instance.init(this);
        BattleManager.Instance.updatePlayerStageFloorIndex(this);
    }

    /// <summary>
    /// Moves the feet to pos, keeping the player's depth, and faces dir (±1).
    /// </summary>
    public void SetPositionAndDir(Vector3 pos, float dir)
    {
        resetParent();
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        m_rigidbody.velocity = Vector2.zero;
        setDir(dir);
    }

    public void SetPositionX(float x)
    {
        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }

    public EdgeCollider2D GetFloorCheckCollider()
    {
        return m_floorCheckCollider;
    }

    /// <summary>
    /// World distance from pos along dir to the first stage collider, at most maxDistance.
    /// </summary>
    public float getCollisionNoMoveStageDistance(Vector3 pos, Vector3 dir, float maxDistance)
    {
        // GetRayHitDistance returns the world distance to the hit, or 9999 when nothing is hit.
        float distance = Collision.GetRayHitDistance(pos, dir, maxDistance, "Stage", BattleDefineManager.Instance.StageTag);
        return Mathf.Min(distance, maxDistance);
    }

    /// <summary>
    /// 今の当たり判定と重なっているか
    /// </summary>
    public bool CollisionRect(Rect other)
    {
        Bounds bounds = m_bodyCollider.bounds;
        return new Rect(bounds.min, bounds.size).Overlaps(other);
    }

    /// <summary>
    /// 立っている時の当たり判定と重なっているか
    /// </summary>
    public bool DefaultCollisionRect(Rect other)
    {
        Vector2 pos = transform.position;
        return new Rect(pos + m_defaultRectOffset, m_defaultRectSize).Overlaps(other);
    }

    /// <summary>
    /// Detaches the player before the moving gimmick it rides jumps back.
    /// </summary>
    public void offGimmickCheck(Transform gimmick)
    {
        if (transform.IsChildOf(gimmick))
        {
            resetParent();
        }
    }

    /// <summary>
    /// 乗っていたギミックから元の親に戻す
    /// </summary>
    public void resetParent()
    {
        if (transform.parent != m_parentInit)
        {
            transform.SetParent(m_parentInit, true);
        }
    }

    public bool IgnoreFall()
    {
        return isDead() || isStop || m_isFullStop || m_state.IsState(PlayerState.State.GoalEvent);
    }

    /// <summary>
    /// ステージ外に落ちて死ぬ
    /// </summary>
    public override void fall()
    {
        kill();
    }

    /// <summary>
    /// 蟻地獄に沈んで死ぬ
    /// </summary>
    public void fall2()
    {
        kill();
    }

    private void setDir(float dir)
    {
        m_dir = dir < 0f ? -1f : 1f;
        m_modelRoot.localRotation = Quaternion.Euler(0f, m_dir < 0f ? 180f : 0f, 0f);
    }
    #endregion

    #region 武器
    public List<Constants.AttributeType> GetHaveWeaponAttributeType()
    {
        return m_weaponState.GetHaveWeaponAttributeType();
    }

    public void setWeaponAttributeType(PlayerWeaponState.WeaponAttributeType type, bool isSetNum = false)
    {
        m_weaponState.setWeaponAttributeType(type, isSetNum);
    }

    public void SetAllWeapon()
    {
        m_weaponState.SetAllWeapon();
    }

    public void AllRemoveWeapon()
    {
        m_weaponState.AllRemoveWeapon();
    }

    /// <summary>
    /// Shows the sword and the weapon frames. The frames are rebuilt only while ActiveWeapon is
    /// still false, so the count is refreshed and the frames built before the flag is set.
    /// </summary>
    public void activeWeapon()
    {
        m_weaponState.setHaveWeaponAttributeTypeNum();
        BattleUIManager.Instance.WeaponFramesControl.activeMainWeapon(true);
        m_activeWeapon = true;
        m_mainWeaponSword.SetActive(true);
    }
    #endregion

    #region HPとMP
    /// <summary>
    /// Damage is refused (false) while invincible or dead; a hit stuns, knocks back and starts the
    /// invincibility frames.
    /// </summary>
    public override bool damage(Attak.AttackData attackData)
    {
        if (isInvincibe()) return false;
        if (!base.damage(attackData)) return false;

        displayHP(true);
        if (isDead()) return true;

        endAttackAll();
        releaseBall();
        endHang();
        EndSlip();
        setMoveAnima(MOVE_NONE);
        m_state.SetState(PlayerState.State.Damage);
        m_animation.Damage(true);
        m_damageTimer = m_damageFrame;
        m_invincibleTimer = m_invincibleFrame;
        // 向きと逆へ吹き飛ぶ
        m_rigidbody.velocity = new Vector2(0f, m_knockBackJumpPower);
        m_isGround = false;
        m_hitStop.HitReceived((int)m_dir, DAMAGE_HIT_STOP_FRAME, m_knockBackPower);
        GameParameter.playSe(SE_ID.DAMAGE);
        return true;
    }

    public bool isInvincibe()
    {
        return m_state.IsInvincible() || 0f < m_ankhTime;
    }

    /// <summary>
    /// アンクの無敵、valueは秒数
    /// </summary>
    public void startInvincibleAnkh(short value)
    {
        m_ankhTime = value;
    }

    protected override void recover()
    {
        displayHP(true);
    }

    public void recoverMP(int value)
    {
        if (isDead()) return;
        m_mp.AddNow(value);
        displayMP(true);
    }

    public void setHP(int hp, bool isStage = true)
    {
        m_hp.SetNow(hp);
        displayHP(isStage);
    }

    public void setMP(short mp, bool isStage = true)
    {
        m_mp.SetNow(mp);
        displayMP(isStage);
    }

    /// <summary>
    /// HPかMPが基本値より少ないか
    /// </summary>
    public bool IsUnderDefaulPoint()
    {
        return HPNow < PlayerDB.Instance.BaseHp || MPNow < PlayerDB.Instance.BaseMp;
    }

    /// <summary>
    /// HPかMPが基本値より多いか
    /// </summary>
    public bool IsOverDefaulPoint()
    {
        return PlayerDB.Instance.BaseHp < HPNow || PlayerDB.Instance.BaseMp < MPNow;
    }

    /// <summary>
    /// 基本値より少ないHPとMPを基本値まで上げる
    /// </summary>
    public void DefaulPoint()
    {
        if (HPNow < PlayerDB.Instance.BaseHp)
        {
            setHP(PlayerDB.Instance.BaseHp);
        }
        if (MPNow < PlayerDB.Instance.BaseMp)
        {
            setMP(PlayerDB.Instance.BaseMp);
        }
    }

    /// <summary>
    /// 基本値より多いHPとMPを基本値まで下げる
    /// </summary>
    public void RestoreMaxPoint()
    {
        if (PlayerDB.Instance.BaseHp < HPNow)
        {
            setHP(PlayerDB.Instance.BaseHp);
        }
        if (PlayerDB.Instance.BaseMp < MPNow)
        {
            setMP(PlayerDB.Instance.BaseMp);
        }
    }

    public void PlayRecoverEffect()
    {
        EffectManager.Instance.Create(m_recoverEffectId, PlayerCenterPos, Quaternion.identity, transform, false, 0, true);
    }

    public void playItemGetEffect(int effectId)
    {
        EffectManager.Instance.Create(effectId, PlayerCenterPos, Quaternion.identity, transform, false, 0, true);
    }

    private void displayHP(bool isStage)
    {
        BattleUIManager.Instance.HitPointOperation.DisplayUpdate(HPNow, isStage);
    }

    private void displayMP(bool isStage)
    {
        BattleUIManager.Instance.MagicPointOperation.DisplayUpdate(MPNow, isStage);
    }
    #endregion

    #region 死亡
    /// <summary>
    /// The player stays active: it plays the death motion and opens GameOver after a wait.
    /// </summary>
    protected override void dead()
    {
        endAttackAll();
        releaseBall();
        endHang();
        EndSlip();
        if (m_state.IsCatHug())
        {
            catHugEnd();
        }
        m_isEventWalk = false;
        m_isTransformFloorMove = false;
        setMoveAnima(MOVE_NONE);
        setMoveVelocity(0f);
        m_state.SetState(PlayerState.State.Dead);
        m_animation.Dead(true);
        m_deadTimer = m_deadWaitFrame;
    }

    private void kill()
    {
        if (isDead()) return;
        m_hp.Empty();
        displayHP(true);
        dead();
    }

    private void deadUpdate()
    {
        if (m_deadTimer <= 0) return;
        if (--m_deadTimer == 0)
        {
            GameOver.Open(() => BattleManager.Instance.restart());
        }
    }
    #endregion

    #region 神の部位
    /// <summary>
    /// Foot and Arm are read from the save flag DropItem has set; Eye shows the invisible floors
    /// at once.
    /// </summary>
    public void setGodParts(GodParts part)
    {
        if (part == GodParts.Eye)
        {
            BattleManager.Instance.setInvisibleStage(true);
        }
    }

    private bool hasGodParts(GodParts part)
    {
        return GarraLix.SaveData.m_playSaveData.m_importantItamFlag[(int)part - 1];
    }
    #endregion

    #region イベント
    /// <summary>
    /// Walks to world x, then runs callback; it also runs while the player is stopped.
    /// </summary>
    public void setEventWalk(float targetX, System.Action callback = null)
    {
        endAttackAll();
        releaseBall();
        EndSlip();
        m_isEventWalk = true;
        m_eventWalkTargetX = targetX;
        m_eventWalkCallback = callback;
    }

    private void eventWalkUpdate()
    {
        float distance = m_eventWalkTargetX - transform.position.x;
        if (Mathf.Abs(distance) <= m_walkSpeed * Time.deltaTime)
        {
            transform.position = new Vector3(m_eventWalkTargetX, transform.position.y, transform.position.z);
            setMoveVelocity(0f);
            setMoveAnima(MOVE_NONE);
            m_isEventWalk = false;
            // The callback may start the next walk, so it is cleared first.
            System.Action callback = m_eventWalkCallback;
            m_eventWalkCallback = null;
            callback?.Invoke();
            return;
        }
        setDir(distance);
        setMoveVelocity(m_dir * m_walkSpeed);
        setMoveAnima(MOVE_WALK);
    }

    private void transformFloorUpdate()
    {
        setMoveVelocity(m_transformFloorDir * m_walkSpeed);
        setMoveAnima(MOVE_WALK);
        if (BattleManager.Instance.inEndPointCheck(transform.position))
        {
            m_isTransformFloorMove = false;
            setMoveVelocity(0f);
            setMoveAnima(MOVE_NONE);
        }
    }

    /// <summary>
    /// 出口に入る準備 : control locks and the player turns invincible.
    /// </summary>
    public void GoalEventPreparation()
    {
        endAttackAll();
        releaseBall();
        endHang();
        EndSlip();
        m_isTransformFloorMove = false;
        m_state.SetState(PlayerState.State.GoalEvent);
    }

    /// <summary>
    /// Holds still for frames, then runs callback.
    /// </summary>
    public void GoalEvent(int frames, System.Action callback)
    {
        m_goalFrame = frames;
        m_goalCallback = callback;
    }

    private void goalUpdate()
    {
        noControlUpdate();
        if (--m_goalFrame == 0)
        {
            System.Action callback = m_goalCallback;
            m_goalCallback = null;
            callback?.Invoke();
        }
    }
    #endregion

    #region 猫
    /// <summary>
    /// A cat clings to the player. A cat area froze everything when the cat stood up and only
    /// frees it when the pounce misses, so a catch frees it here.
    /// </summary>
    public void startCatHug(Cat cat)
    {
        m_hugCat = cat;
        m_catHugFrame = CAT_HUG_START_FRAME;
        endAttackAll();
        releaseBall();
        m_state.SetState(PlayerState.State.CatHugStart);
        m_animation.ChageCatHugAnimator();
        m_animation.CatHag(true);

        if (isStop)
        {
            BattleManager.Instance.restartBattleCharaAll_CatArea();
            GimmickManager.Instance.IsStop = false;
            EffectManager.Instance.IsStop = false;
            BulletManager.Instance.IsStop = false;
        }
    }

    public Cat GetHugCat()
    {
        return m_hugCat;
    }

    /// <summary>
    /// 猫を放す
    /// </summary>
    public void catHugEnd()
    {
        if (m_hugCat != null)
        {
            m_hugCat.EndFold();
        }
        m_hugCat = null;
        m_state.RemoveState(PlayerState.State.CatHugStart);
        m_state.RemoveState(PlayerState.State.CatHugNow);
        m_animation.CatHag(false);
        m_animation.ChageNormalAnimator();
    }

    private void catHugUpdate()
    {
        if (m_state.IsState(PlayerState.State.CatHugStart) && --m_catHugFrame <= 0)
        {
            m_state.RemoveState(PlayerState.State.CatHugStart);
            m_state.SetState(PlayerState.State.CatHugNow);
        }
        if (m_hugCat != null)
        {
            // 胸の前に抱える
            m_hugCat.SetPositionAndRotation(PlayerCenterPos + Vector3.right * (m_dir * CAT_HUG_OFFSET_X), Quaternion.Euler(0f, m_dir * 90f, 0f));
        }
    }
    #endregion
}
