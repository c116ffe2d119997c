/*
 * Basic mummy enemy and shared base for the other mummies. It stays still until it first appears
 * on camera, then walks forward every frame and turns at ledges and walls. When the target is
 * within SensedRange it faces the target's side instead, and it holds still at a ledge, when
 * TurnBackWall reports true, or when close. Speed is m_moveSpeed scaled by enemy level.
 */
using UnityEngine;

/// <summary>
/// 包帯グルグル人　近くの床と敵がいるかいないかしか判定してない 単純
/// </summary>
public class Mummy : EnemyBase
{
    /// <summary>
    /// Subclasses cast EnemyState.State to this enum, so the numbers matter.
    /// </summary>
    protected enum ActionType
    {
        WanderingAround = 0,   //0.うろつく
        Tracking = 1,          //1.追いかける
        Advance = 2,           //2.前進
        Reverse = 3,           //3.後退
        WallJump = 4,          //4.壁ジャンプ
        CliffJump = 5,         //5.崖出る
        LastTracking = 6,      //6.ロスト後追いかける
        Attack = 7,            //7.攻撃
        Attack2 = 8,           //8.攻撃後  
    }

    [SerializeField]
    protected float m_moveSpeed = 1.0f; //最初に決めた移動スピード

    /// <summary>
    /// Shared with subclasses; their Think changes state only while this is set.
    /// </summary>
    protected bool m_thinkingPossible;  //思考できるかどうか

    
    public override void Init()
    {
        base.Init();

        m_afterSpeed = m_moveSpeed;
        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);

        m_weapon.enableColision(true);
    }

    public override void Action()
    {
        if (Rotating) return;
        Normal();
    }

    /// <summary>
    /// 通常
    /// </summary>
    private void Normal()
    {

        if(!m_moveStart)
        {
            // Latches once the enemy is in camera; until then it does not move.
            m_moveStart = InCamera();
            return;
        }

        m_speed.x = m_afterSpeed;

        m_anima.WalkAnime(true);

        // turnBack 用思考のうち両方活性化
        if (TargetRangeInWithIs(SensedRange))
        {
            Vector3 targetRot = m_transform.eulerAngles;
            // Yaw is 90 when Right() holds and -90 otherwise, reached through SetRotateModel.
            targetRot.y = Right() ? 90 : -90;
            SetRotateModel(targetRot, 3, 30);

            // In chase range the mummy skips moving when there is no ground ahead, when
            // TurnBackWall reports true, or within 1 unit of the target.
            if (!CheckDestinationGround(Vector3.down, 1f)) return;

            if (CheckDestinationGround(Vector3.down, 1f) && TurnBackWall(1, 5)) return;
            if (IsNearTarget(1)) return;
        }
        else
        {
            TurnBackOutsideStage(Vector3.down, 1, 5);
            if (CheckDestinationGround(Vector3.down, 1f))
                TurnBackWall(1, 5, true);
        }
        UpdatePositionForward();
    }

    /// <summary>
    /// うろつく
    /// </summary>
    protected void WanderingAround()
    {
        if (m_state.m_stepNum == 0)
        {
            m_speed.x = m_afterSpeed;
            m_anima.WalkAnime(true);
            m_state.NextStep();
            // Thinking stays allowed for the whole wander, so Think may replace it on any frame.
            m_thinkingPossible = true;
        }

        //前進して
        else if (m_state.m_stepNum == 1)
        {
            UpdatePositionForward();
            TurnBackOutsideStage(Vector3.down, 1, 5);
            if (CheckDestinationGround(Vector3.down, 1f))
                TurnBackWall(1, 5, true);
        }
    }

    //念の為今は何もしない
    public override bool damage(Attak.AttackData attackData)
    {
        return base.damage(attackData);
    }
}
