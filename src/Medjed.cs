/*
 * A boss that warps around the camera view and fires beams. Move fades out, warps to the next
 * entry of m_popLocationOrder and fades in. It then flies along a parabola across the view with
 * its damage collider on, turns to the player and sets Action3. Beam aims at the player, fires,
 * and sets Action2 again. Every fourth warp shortens the flight time. A hit outside the beam's
 * active frames cancels the beam and returns to Action2. Gravity stays off until death, when the
 * body falls and dies on landing or after 120 frames.
 */
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 最後の敵（ジェドの複数いる版）
/// </summary>
public class Medjed : EnemyBase
{
    //行動タイプ
    protected enum ActionType
    {
        Scouting = 0,   //索敵
        Move = 1,       //移動
        Beam = 2,        //ビーム
        Damage = 3,      //ダメージ
    };

    [SerializeField]
    private PopLocation[] m_popLocationOrder;                                //座標関係
    [SerializeField]
    private int m_chageFrame = 50;                                            //溜めモーションの攻撃になるフレーム
    [SerializeField]
    private int m_attackFrame = 90;                                          //攻撃が始まるフレーム
    [SerializeField]
    Transform m_chageEffectPoint;                                               //ビーム出てくる場所
    private ParabolaMove m_parabolaMove;                                     //放物線のスクリプト
    /// <summary>
    /// True during the beam's active frames; while set, damage will not cancel the beam.
    /// </summary>
    bool m_isAttack;                                                         //攻撃中かどうか
    private Bullet m_bullet;                                                 //飛び道具
    private int m_index;                                                     //順番にワープさせるためのもの

    private Vector3 m_startPosition;
    private Vector3 m_goalPosition;

    float m_defaultTime = 1.5f;                                                 //最初に移動を始めてからかかるフレーム数
    /// <summary>
    /// Starts equal to m_defaultTime, and SetPopCoordinate lowers it by a tenth of m_defaultTime
    /// (0.15) on every fourth warp. It is passed to ParabolaMove.Set for each flight.
    /// </summary>
    float m_nowTime = 1.5f;                                                     //実際に設定するフレーム数

    protected override void Start()
    {
        base.Start();
        // After the base Start, the boss unregisters itself through removeFallAreaChara.
        BattleManager.Instance.removeFallAreaChara(this);
    }

    public override void Init()
    {
        base.Init();
        m_isBoss = true;
        m_parabolaMove = new ParabolaMove();
        m_notDamageMotion = false;
        m_isAttack = false;

        //HPゲージを出す
        StartStatusApplication();

        //時間
        m_time = new TimeElapsed();

        //重力は消しておく
        m_rigibody.gravityScale = 0;
        // With gravity off and a kinematic body, only code moves the boss; dead restores both
        // settings.
        m_rigibody.bodyType = RigidbodyType2D.Kinematic;

        //カメラの中央に移動させる
        Vector3 spwanPos = CameraManager.Instance.transform.position;
        // Spawn point is 1.5 floor widths left of and 1.5 floor heights above the camera, at z
        // -10, the same z used for warp points.
        spwanPos.z = -10;
        spwanPos.x -= StageFloorDB.FLOOR_ONE_WIDTH * 1.5f;
        spwanPos.y += StageFloorDB.FLOOR_ONE_HEIGHT * 1.5f;
        m_transform.position = spwanPos;

        m_moveStart  = true;

        m_isRevive = false;
        //ステートを索敵に
        m_state.SetState(EnemyState.State.Action2);
    }

    public override void Action()
    {
        switch ((ActionType)m_state.NowState)
        {
            case ActionType.Scouting:
                // Switches to Action2 once the boss is on screen.
                if (InCamera())
                {
                    m_state.SetState(EnemyState.State.Action2);
                }
                break;
            case ActionType.Move:
                Move();
                break;
            case ActionType.Beam:
                Beam();
                break;
            default:
                break;
        }
    }

    private void Beam()
    {
        if (m_state.m_stepNum == 0)
        {
            m_state.NextStep();
            Vector3 pos = PlayerController.Instance.PlayerCenterPos;
            // The aim point is moved onto the boss's own z, so LookAt turns the shot point only
            // within the play plane.
            pos.z = m_transform.position.z;
            m_shotPosition.LookAt(pos);
            m_anima.AtkAnime(true);

            // エフェクト
            // 攻撃モーションのなり始め
            m_time.SetWaitFrame = m_chageFrame;

            // The beam bullet is created at the start of the charge, at z 0. A hit before step 1
            // completes removes it through damage.
            m_bullet = Shot(9003, new Vector3(m_shotPosition.position.x, m_shotPosition.position.y, 0), m_shotPosition.rotation);

        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck()) return;
            m_state.NextStep();
            // From here the beam cannot be interrupted: m_isAttack blocks the cancel in damage,
            // and m_notDamageMotion is set for the base.
            m_isAttack = true;
            m_notDamageMotion = true;
            m_time.SetWaitFrame = m_attackFrame;



        }
        else if (m_state.m_stepNum == 2)
        {
            // Ends only when the animation has finished and m_attackFrame frames have passed.
            if (!m_anima.EndAnima()) return;

            if (!m_time.FrameOutCheck()) return;
            m_anima.AtkAnime(false);
            m_state.SetState(EnemyState.State.Action2);
            m_notDamageMotion = false;
            m_isAttack = false;
        }
    }



    //ダメージを受ける
    public override bool damage(Attak.AttackData attackData)
    {
        bool ret = base.damage(attackData);
        // Cancel only when the base accepted the hit and the beam is not in its active frames.
        bool flag = ret && !m_isAttack; // フラグを使う事でコピペする必要が無くなる

        if (flag)
        {
            m_anima.AtkAnime(false);
            m_anima.WalkAnime(false);
            m_state.SetState(EnemyState.State.Action2);
            m_isAttack = false;
            m_notDamageMotion = false;

            if(m_bullet != null)
                m_bullet.Disappear();
        }

        return ret;
    }

    //死んだ
    protected override void dead()
    {
        m_rigibody.gravityScale = 1;
        // Step reset so DiedAcion starts from its first step.
        m_state.m_stepNum = 0;
        m_rigibody.bodyType = RigidbodyType2D.Dynamic;
        EnemyManager.Instance.DiedTimeUpEnemy();

        if(m_bullet != null)
            m_bullet.Disappear();

        base.dead();
    }

    //死ぬアクション
    public override void DiedAcion()
    {
        if (m_state.m_stepNum == 0)
        {
            m_state.NextStep();
            m_anima.StartFallAnima();
            m_time.SetWaitFrame = 120;
        }
        // Not else-if: step 1 is also checked in the same frame that step 0 finishes.
        if (m_state.m_stepNum == 1)
        {
            float length = GetStageDictance(Vector3.down,3);

            // Dies once the ground is within 1 unit below (probe length 3) or after 120 frames,
            // whichever comes first.
            if (length <= 1 ||
                m_time.FrameOutCheck())
            {
                ToDie();
            }
        }
    }

    /// <summary>
    /// 座標配置切り替え処理
    /// </summary>
    private void SetPopCoordinate()
    {
        // Both ends start at the camera position. Each location puts them half a floor width to
        // opposite sides, so every flight crosses the view.
        Vector3 _startPos = CameraManager.Instance.transform.position;                 //移動の始点
        Vector3 _goalPos = CameraManager.Instance.transform.position;                 //移動の終点

        switch (m_popLocationOrder[m_index])
        {
            case PopLocation.UpperLeft:
                _startPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _startPos.y += StageFloorDB.FLOOR_ONE_HEIGHT / 2;
                _goalPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.y += StageFloorDB.FLOOR_ONE_HEIGHT / 2;
                // Upper paths sit half a floor height above the camera minus 2.5, centre paths at
                // camera height, and under paths a quarter floor height below.
                _startPos.y -= 2.5f;
                _goalPos.y -= 2.5f;
                break;
            case PopLocation.UpperRight:
                _startPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _startPos.y += StageFloorDB.FLOOR_ONE_HEIGHT / 2;
                _goalPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.y += StageFloorDB.FLOOR_ONE_HEIGHT / 2;
                _startPos.y -= 2.5f;
                _goalPos.y -= 2.5f;
                break;
            case PopLocation.CenterLeft:
                _startPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                break;
            case PopLocation.CenterRight:
                _startPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                break;
            case PopLocation.UnderLeft:
                _startPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _startPos.y -= StageFloorDB.FLOOR_ONE_HEIGHT / 4;
                _goalPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.y -= StageFloorDB.FLOOR_ONE_HEIGHT / 4;
                break;
            case PopLocation.UnderRight:
                _startPos.x += StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _startPos.y -= StageFloorDB.FLOOR_ONE_HEIGHT / 4;
                _goalPos.x -= StageFloorDB.FLOOR_ONE_WIDTH / 2;
                _goalPos.y -= StageFloorDB.FLOOR_ONE_HEIGHT / 4;
                break;
            default:
                break;
        }

        m_startPosition = _startPos;
        m_goalPosition = _goalPos;

        // Warp points use z -10, like the spawn point.
        m_startPosition.z = -10;
        m_goalPosition.z = -10;
        //4回ごとに、初期値の半分になるまで移動時間を短くする
        if (m_nowTime >= m_defaultTime / 2 && m_index % 4 == 0)
        {
            // The check comes before the cut. From 1.5 the time goes to 1.35 at index 0, 1.2 at 4,
            // 1.05 at 8, 0.9 at 12 and 0.75 at 16, and may take one more step below half. Index 0
            // comes round again after each wrap, so every lap also cuts.
            m_nowTime -= m_defaultTime * 0.1f;
        }

        m_index++;
        //最後まで行ったら最初に戻してループさせる
        m_index = GameParameter.wrap(m_index, 0, m_popLocationOrder.Length - 1);
    }

    /// <summary>
    /// 骸の大群の移動
    /// </summary>
    private void Move()
    {
        if (m_state.m_stepNum == 0)
        {
            // 60-frame fade-out. App(false) also sets this wait and disables the damage collider.
            m_time.SetWaitFrame = 60;
            m_state.NextStep();
            //追尾できないように
            App(false);

            PlaySE(SE_ID.WARP_WHEN_COME_DOOR);
        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck()) return;

            //座標の設定を呼ぶ
            SetPopCoordinate();


            //初期化
            m_transform.position = m_startPosition;
            // App(true) turns the boss toward m_goalPosition, so SetPopCoordinate has to run
            // first; App also starts the 60-frame fade-in.
            App(true);            

            PlaySE(SE_ID.WARP_WHEN_COME_DOOR);

            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 2)
        {

            if (!m_time.FrameOutCheck()) return;
            m_state.NextStep();
            //スクリプト上でダメージ処理
            m_damagColliders.ChangeDamageCollider(true);
            m_parabolaMove.Set(m_transform, m_startPosition, m_goalPosition, m_nowTime, -25);
            m_anima.WalkAnime(true);

            PlaySE(SE_ID.TORNADO);
        }
        else if (m_state.m_stepNum == 3)
        {
            // ParabolaMove.Update returns true when the flight is done; a 1-frame pause follows.
            if (m_parabolaMove.Update())
            {
                m_time.SetWaitFrame = 1;
                m_state.NextStep();
                m_anima.WalkAnime(false);
            }
        }
        else if (m_state.m_stepNum == 4)
        {
            if (!m_time.FrameOutCheck()) return;

            //プレイヤーの方を向く
            LockAtTarget(20);
            // Hands over to Action3 after turning toward the player over 20 frames.
            m_state.SetState(EnemyState.State.Action3);
        }
    }

    /// <summary>
    /// 出現時のエフェクト
    /// </summary>
    void CreateAppEffect()
    {
        // 出現時
        Vector3 creatPos = m_transform.position;
        creatPos.y += 1.5f;
        var effect = EffectManager.Instance.Create(1068, creatPos, Quaternion.identity, null, true, 60, true);
        effect.SetStartSize(3.0f);
    }

    private void App(bool app)
    {
        //骸の大群の出没のする処理
        if (app)
        {
            // Alpha is set to 0 first, so the fade-in to 1 always starts from invisible.
            m_flash.SetAlpha(0, 0);
            m_flash.SetAlpha(30, 1);

            //移動終了地点にLookAtさせる
            LockAt(m_goalPosition.x);
        }
        else

        {
            m_flash.SetAlpha(30, 0);
        }
        m_time.SetWaitFrame = 60;

        CreateAppEffect();

        //消す
        m_damagColliders.ChangeDamageCollider(false);
    }


    // 座標配置切り替えののタイプ
    private enum PopLocation
    {
        UpperLeft,      //左上端
        UpperRight,     //右上端
        CenterLeft,     //左真ん中
        CenterRight,    //右真ん中
        UnderLeft,      //左下
        UnderRight,     //右下
    };
}
