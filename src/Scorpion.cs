/*
 * Init flips the body, turns gravity off and sets its speeds; each frame Action dispatches on the
 * current state and then calls UpdatePositionForward, unless a rotation is running or InCamera has
 * not yet reported true. Scouting turns at walls and edges until the player is sensed, then
 * switches to Action2 at fall speed; Fall waits for ground, restores gravity and returns to
 * Action1. With m_isFind set, scouting aligns to the ground and enters Action4, whose tracking
 * either climbs a wall via Action3 or halts near the player in Action6. Climbing and Attack step
 * through m_state with TimeElapsed frame waits.
 */
using GarraLix.Audio;
using UnityEngine;

public class Scorpion : EnemyBase
{

    /*
     * 行動状態
     */
    enum ActionType
    {
        InScouting,
        Fall,
        Climbing,
        Tracking,
        DiversionMove,
        Attack,
    }

    // プレイヤーを感知した
    bool m_climb;

    // プレイヤー未発見時の移動スピード
    [SerializeField]
    float m_moveSpeed = 2;

    // 捜索モードの移動スピード
    [SerializeField]
    float m_scoutingMoveSpeed = 3;

    // 落下時の移動スピード
    [SerializeField]
    float m_fallMoveSpeed = 13;

    // プレイヤー発見したかどうか
    bool m_isFind;

    // スピードのランダム補正
    float m_tmpSpeed;

    // 天井に登ったか
    bool m_ceiling;

    // ゴキブリ移動時の前判定保存変数
    Vector3 m_old_vec;

    // 追跡時の処理用カウント
    float m_trakingCount;

    public override void Init()
    {
        // 基底クラスの初期化
        base.Init();

        // 歩行アニメに切り替える
        m_anima.WalkAnime(true);

        m_time = new TimeElapsed();


        m_weapon.enableColision(false, 0);

        m_state.SetState(EnemyState.State.Action1);

        // 発見検出
        m_isFind = false;

        // 捜索状態では重力を無くしておく
        m_rigibody.gravityScale = 0;

        // Starts flipped 180 degrees about X with gravity off; Fit is then called along
        // Vector3.up.
        Vector3 tmp = m_transform.eulerAngles;
        tmp.z = 0;
        tmp.x = 180;
        m_transform.eulerAngles = tmp;

        // 移動スピード調整
        m_afterSpeed = m_moveSpeed;

        // レベル調整
        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);


        Fit(Vector3.up, 5);

        // The int overload of Random.Range excludes the maximum, so this is 1 or 2; it divides the
        // tracking clock, so a 2 sways half as fast.
        m_tmpSpeed = Random.Range(1, 3);


    }

    /*
	 *  行動処理
	 */
    public override void Action()
    {
        // 回転アクション中は処理しない
        if (Rotating) return;

        // 領域に入っていない場合
        if (!m_moveStart)
        {

            m_moveStart = InCamera();

            return;
        }

        // NowState is cast by its numeric value, so each EnemyState.State set in this class
        // selects the ActionType case with the same number; a value with no case still reaches
        // UpdatePositionForward below.
        switch ((ActionType)m_state.NowState)
        {
            // 捜索モード
            case ActionType.InScouting:
                InScouting();
                break;

            // 地上（直下落下時）
            case ActionType.Fall:
                Fall();
                break;

            // プレイヤー追跡トラッキングアクション(速度固定)
            case ActionType.Tracking:
                Tracking();
                break;

            // 攻撃
            case ActionType.Attack:
                Attack();
                break;

            // 壁を登る
            case ActionType.Climbing:
                Climed();
                break;
        }


        // 位置を更新する
        UpdatePositionForward();
    }

    /// <summary>
    /// TurnBackOutsideStage looks up while m_isFind is false and down once it is set.
    /// </summary>
    void InScouting()
    {
        // 移動スピード計算
        m_speed.x = m_scoutingMoveSpeed;


        // 発見前は壁検出を有効、発見後は密着度を優先する
        bool tmp = TurnBackOutsideStage(m_isFind ? Vector3.down : Vector3.up, 0.6f, 10);

        // 密着優先の場合は段差を検出する
        if (!tmp && GroundAngle(m_transform.forward, 0.6f) == 90)
        {
            TurnBackWall(1, 10);
        }




        // 未発見時は
        if (!m_isFind)
        {

            TurnBackWall(1, 10, false);

            // プレイヤーを発見したら
            if (IsNearTarget(SensedRange) && WallDuringPlayer() == false)
            {

                // Sensing needs the player within SensedRange with no wall between; the new speed
                // is kept until scouting runs again and overwrites it.
                SetRotateX(90, 30, 2);

                m_state.SetState(EnemyState.State.Action2);

                m_isFind = true;

                m_speed.x = m_fallMoveSpeed;

                PlaySE(SE_ID.SCORPION_LANDING);
            }


        }
        else
        {

            // Reached after Fall returns to Action1 with m_isFind still set: the body aligns to
            // the ground and goes to Action4 in the same frame.
            Vector3 tmp2 = m_transform.eulerAngles;

            // 地面に合せる
            FollowToGround(Vector3.down, 0.5f, ref tmp2);

            SetRotateModel(tmp2, 10, 0);

            // Once the player is found and the scorpion has landed, it starts tracking.
            m_state.SetState(EnemyState.State.Action4);
        }
    }

    void Fall()
    {
        // 下に足場が出来たら
        if (CheckStage(Vector3.down, 0.6f, true) ||
            CheckStage(new Vector3(-0.4f, 0, 0), Vector3.down, 0.6f, true) ||
            CheckStage(new Vector3(0.4f, 0, 0), Vector3.down, 0.6f, true))
        {

            // The check above casts three downward rays, at the centre and 0.4 to each side, so
            // landing registers even when only one edge is over ground; gravity is turned back on
            // only here.
            SetRotateX(0, 30, 2);

            m_state.SetState(EnemyState.State.Action1);

            // 重力を戻す
            m_rigibody.gravityScale = 1;


            // エフェクトを生成
            Effect e = SingletonMonoBehaviour<EffectManager>.Instance.Create(1139, NearStagePosition(Vector3.down, 1), Quaternion.identity);

            e.SetSize(0.5f, ParticleSystemScalingMode.Hierarchy);

        }

    }

    /*
     *   プレイヤー追跡 
     */
    void Tracking()
    {

        // With m_tmpSpeed 2 the clock reaches pi/2 after about 3.1 s, giving full m_afterSpeed,
        // and passes pi after about 6.3 s, after which the sine and m_speed.x turn negative.
        m_trakingCount += Time.deltaTime / m_tmpSpeed;


        // 移動量を変更
        m_speed.x = m_afterSpeed * Mathf.Sin(m_trakingCount);

        Vector3 tmp = m_transform.eulerAngles;

        // 方向を変更
        tmp.y = Right() ? 90 : -90;

        m_anima.WalkAnime(true);

        // 地面に合せる
        FollowToGround(Vector3.down, 1, ref tmp);

        // 壁を見つけたら登りに移行
        if (GroundAngle(m_transform.forward, 0.7f) == 90 && CheckStage(new Vector3(0, 1, 0), m_transform.forward, 1))
        {

            m_state.SetState(EnemyState.State.Action3);

            // Resetting the clock restarts the sine at 0 on the next tracking pass, so speed ramps
            // up from zero again.
            m_trakingCount = 0;

            return;
        }
        else if (IsNearTarget(0.7f))
        {

            m_trakingCount = 0;

            // 静止する
            m_anima.WalkAnime(false);
            m_speed.x = 0;


            m_state.SetState(EnemyState.State.Action6);

            return;
        }

        // Reached only when neither branch changed state, so the facing chosen from Right()
        // applies only while tracking continues.
        SetRotateModel(tmp, 10, 0);


    }

    void Climed()
    {
        m_speed.x = m_afterSpeed;

        if (m_state.m_stepNum == 0)
        {
            // 天井判定を初期化する
            m_ceiling = false;

            // 前情報を保存しておく 
            m_old_vec = m_transform.forward;

            // 重力を無効化
            m_rigibody.gravityScale = 0;


            // 前判定を合せる
            Fit(m_old_vec, 1);


            SetRotateX(-90, 10, 10);

            m_state.NextStep();

        }
        else if (m_state.m_stepNum == 1)
        {
            m_notDamageMotion = true;

            // Stay in this step while the original forward still meets a 90-degree surface and the
            // new forward has not met a 180-degree one.
            bool tmp = GroundAngle(m_old_vec, 1) == 90 && CheckStage(m_old_vec, 1, false);
            bool tmp3 = GroundAngle(m_transform.forward, 1) == 180;



            if (tmp && tmp3 == false) return;

            // A 180-degree surface ahead means the wall meets a ceiling: the body fits to it,
            // pitches to -180 and sets m_ceiling; otherwise it levels out on top.
            if (GroundAngle(m_transform.forward, 1) != 180)
            {
                SetRotateX(0, 10, 10);
            }
            else
            {

                Fit(m_transform.forward, 1);

                SetRotateX(-180, 10, 10);


                m_ceiling = true;

            }

            m_time.SetWaitFrame = 5;
            m_state.NextStep();

        }
        else if (m_state.m_stepNum == 2)
        {
            // Five frames pass before contact is tested, then it waits for ground below, or above
            // when m_ceiling is set.
            if (m_time.FrameOutCheck() == false) return;


            // 地面合せ
            if (!m_ceiling)
            {
                // 地面に接続したら
                if (CheckStage(Vector3.down, 1, false) == false) return;
            }
            else
            {
                // 天井に接続したら
                if (CheckStage(Vector3.up, 1, false) == false) return;
            }


            m_state.NextStep();

        }
        else if (m_state.m_stepNum == 3)
        {

            // Gravity stays off on a ceiling; either way m_isFind is cleared, so scouting resumes
            // with the upward edge ray.
            if (!m_ceiling) m_rigibody.gravityScale = 1;

            if (!m_ceiling)
            {
                m_state.SetState(EnemyState.State.Action1);

                m_isFind = false;

            }
            else
            {



                m_state.SetState(EnemyState.State.Action1);

                m_isFind = false;
            }

        }

    }

    /*
     *  攻撃
     */
    void Attack()
    {
        // The weapon collider stays on from here until the attack animation has ended and 60
        // frames have passed; after 60 more frames the state returns to Action4.
        if (m_state.m_stepNum == 0)
        {
            PlaySE(SE_ID.SCORPION_ATTACK);

            m_anima.AtkAnime(true);

            m_weapon.enableColision(true, 0);

            m_state.NextStep();

            m_time.SetWaitFrame = 60;

        }
        else if (m_state.m_stepNum == 1)
        {
            if (m_anima.EndAnima() && m_time.FrameOutCheck())
            {
                m_state.NextStep();

                m_anima.AtkAnime(false);

                m_weapon.enableColision(false, 0);

                m_time.SetWaitFrame = 60;
            }


        }
        else if (m_state.m_stepNum == 2)
        {
            if (m_time.FrameOutCheck())
            {
                m_state.SetState(EnemyState.State.Action4);


            }
        }

    }

    /*
     * 死後処理
     */
    override protected void dead()
    {
        // Forces Action1 and restores gravity so the body drops, while turning it upright with
        // only its yaw kept.
        m_state.SetState(EnemyState.State.Action1);

        m_rigibody.gravityScale = 1;


        SetRotate(new Vector3(0, m_transform.eulerAngles.y, 0), 30, 60);

        base.dead();
    }

    public override void PlayerWarpNotification()
    {
        // Only a scorpion that has started moving and is still alive removes itself when the
        // player warps.
        if (m_moveStart && !isDead()) KillSelf(false);
    }
}
