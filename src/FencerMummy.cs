/*
 * Drives a sword-carrying mummy that wanders until it spots the target, then keeps advancing,
 * attacking and backing off. Each frame Action does nothing while Rotating is set; otherwise it
 * lets Think pick a state and then runs the routine for the current state. Each routine is a step
 * machine on m_state.m_stepNum. It clears m_thinkingPossible at step 0 and sets it again when it
 * finishes, and Think changes state only while that flag is set, so Think leaves a routine alone
 * until it ends. Losing both the floor and the target sends it back to its starting state,
 * Action1.
 */
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 剣持って攻撃してくる人
/// </summary>
public class FencerMummy : Mummy
{
    /// <summary>
    /// Spawn point for hit effect 1001. Attack nudges it 0.1 forward at the strike and takes the
    /// nudge back in step 4, so those two steps must stay paired or the point drifts.
    /// </summary>
    [SerializeField]
    protected Transform m_attackEffectPoint;
    [SerializeField]
    protected int m_attckAfterFrame = 10;    //攻撃のあとのモーション(前/後ろ)のフレーム数
    [SerializeField]
    protected int m_turnFrame = 30;           //振り向くのにかかるフレーム数
    [SerializeField]
    protected float m_advanceSpeed = 1.0f;        //前進する速度
    [SerializeField]
    protected float m_reverseSpeed = 1.0f;        //後退する速度
    [SerializeField]
    protected int m_reverseDistance = 5;          //どれだけ下がるか


    public override void Init()
    {
        base.Init();
        // Mummy.Init turned the weapon collider on; the sword stays harmless until the strike step
        // of Attack.
        m_weapon.enableColision(false);
        m_afterSpeed = m_reverseSpeed;
        m_afterSpeed2 = m_advanceSpeed;

        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);
        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed2);

        m_state.SetState(EnemyState.State.Action1);
    }

    public override void Action()
    {
        if (Rotating) return;

        // Think runs before the switch, so a state it sets is dispatched in the same frame.
        Think();

        switch ((ActionType)m_state.NowState)
        {
            case ActionType.WanderingAround:
                WanderingAround();
                break;
            case ActionType.Advance:
                Advance();
                break;
            case ActionType.Reverse:
                Reverse();
                break;
            case ActionType.Attack:
                Attack();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 前進する
    /// </summary>
    protected void Advance()
    {

        if (m_state.m_stepNum == 0)
        {
            m_speed.x = m_afterSpeed2;
            m_thinkingPossible = false;
            m_anima.AtkAnime(false);
            m_anima.WalkAnime(true);
            //近くまできたら終了
            SetDistance = Mathf.Abs(m_target.position.x - m_transform.position.x) - 1.0f;
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            //近くまできたら、または終了距離を超えたら終了
            if (HasMovedDistance(m_speed.x) ||
                TargetRangeInWithIs(2))
            {
                // Either condition ends the advance. The flag lets the next Think move on, and
                // until then the routine idles in step 1.
                m_thinkingPossible = true;
                m_anima.WalkAnime(false);
            }
            else
            {
                UpdatePositionForward();
            }
        }
    }

    /// <summary>
    /// 後退する
    /// </summary>
    protected void Reverse()
    {
        if (m_state.m_stepNum == 0)
        {
            m_speed.x = m_afterSpeed;
            // Turns toward the target over 10 frames as the retreat begins.
            LockAtTarget(10);
            m_thinkingPossible = false;
            m_anima.BackAnime(true);
            m_anima.WalkAnime(true);
            //一定の距離移動したら終了
            SetDistance = m_reverseDistance;
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            //壁もしくは床がなくなったら、終了
            if (!CheckStage(Vector3.down, 1) ||
                CheckStage(new Vector3(0, 1, 0), -m_transform.forward, 1) ||
                HasMovedDistance(m_speed.x))
            {
                m_thinkingPossible = true;
                m_anima.BackAnime(false);
                m_anima.WalkAnime(false);
            }
            else
            {
                UpdatePositionBack();
            }
        }
    }

    /// <summary>
    /// 攻撃する
    /// </summary>
    protected void Attack()
    {
        if (m_state.m_stepNum == 0)
        {
            m_anima.AtkAnime(true);
            m_anima.WalkAnime(false);
            m_state.NextStep();
            // Two-frame delay before the strike. Step 1 also waits until the attack animation is
            // actually playing.
            m_time.SetWaitFrame = 2;
            m_thinkingPossible = false;
        }
        //攻撃始めの処理
        else if (m_state.m_stepNum == 1)
        {
            //攻撃アニメ以外は返す
            if (!m_anima.IsAttackAnima()) return;
            if (!m_time.FrameOutCheck()) return;

            // The hit window opens here and closes in step 2, after the 5-frame wait set just
            // below.
            m_weapon.enableColision(true);

            PlaySE(SE_ID.PLAYER_ATTACK);
            // Effect yaw is 0 when facing right and 180 otherwise, so the effect faces the swing.
            EffectManager.Instance.Create(1001, m_attackEffectPoint.position, Quaternion.Euler(0, (IsRight() ? 0 : 180), 0), null);

            m_time.SetWaitFrame = 5;
            m_attackEffectPoint.position += m_attackEffectPoint.forward * 0.1f;
            m_state.NextStep();
        }
        //攻撃持続の処理
        else if (m_state.m_stepNum == 2)
        {
            if (!m_time.FrameOutCheck()) return;
            m_state.NextStep();
            m_weapon.enableColision(false);
        }
        //攻撃終了の処理
        else if (m_state.m_stepNum == 3)
        {
            if (!m_anima.EndAnima()) return;

            // Step 4 is reached only through this callback. An override may run something else and
            // advance later, or never.
            ThinkingAfterAttack(() => {
                m_state.NextStep();
            });
        }
        else if (m_state.m_stepNum == 4)
        {
            if (!m_time.FrameOutCheck()) return;
            m_state.NextStep();
            m_anima.AtkAnime(false);
            // Takes back the 0.1 nudge from step 1.
            m_attackEffectPoint.position -= m_attackEffectPoint.forward * 0.1f;
            m_time.SetWaitFrame = m_attckAfterFrame;
        }
        else if (m_state.m_stepNum == 5)
        {
            if (!m_anima.EndAnima()) return;
            m_anima.Atk2Anime(false);
            m_time.SetWaitFrame = m_attckAfterFrame;
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 6)
        {

            if (!m_time.FrameOutCheck()) return;
            // Only here does Think get control back, after both recovery waits of
            // m_attckAfterFrame frames.
            m_thinkingPossible = true;
        }
    }
    /// <summary>
    /// 攻撃の後に何する処理
    /// </summary>
    protected virtual void ThinkingAfterAttack(System.Action normalOperation)
    {
        // Default follow-up: go straight on to the next attack step.
        normalOperation();
    }

    /// <summary>
    /// 追いかけてる時の思考
    /// </summary>
    protected virtual void ThinkingInAct()
    {
        // 足場も標的もなくなったら
        if (!CheckStage(Vector3.down, 0.2f) &&
            !TargetRangeInWithIs(2 * 2))
        {

            // No floor within 0.2 below and the target outside range 2 * 2: the alert is dropped,
            // so Think must spot the target again, and the state falls back to Action1.
            m_moveStart = false;
            m_state.SetState(EnemyState.State.Action1);
        }
        else if (m_state.NowState == EnemyState.State.Action3)
        {
            // Otherwise the state moves Action3 → Action8 → Action4 → Action3, one step each time
            // a routine finishes and thinking is allowed.
            m_state.SetState(EnemyState.State.Action8);
        }
        else if (m_state.NowState == EnemyState.State.Action8)
        {
            m_state.SetState(EnemyState.State.Action4);
        }
        else if (m_state.NowState == EnemyState.State.Action4)
        {
            m_state.SetState(EnemyState.State.Action3);
        }
    }

    /// <summary>
    /// 思考の全体
    /// この敵専用
    /// </summary>
    protected void Think()
    {
        //アクションの変わり目
        if (!m_thinkingPossible) return;

        if (!m_moveStart)
        {
            // First sighting needs all four checks: on screen, within SensedRange, no wall in
            // between, target in front. Then m_moveStart latches and Action8 starts.
            if (InCamera() &&
                IsNearTarget(SensedRange) &&
                !WallDuringPlayer() && 
                IsWithForwardTarget())
            {
                m_moveStart = true;
                m_state.SetState(EnemyState.State.Action8);
            }
        }
        //動く行動をしている場合
        else
        {
            // 攻撃できる範囲で追いかけてたとき
            // 一歩前に床がなくなっている場合、攻撃する
            if (m_state.NowState == EnemyState.State.Action2 &&
                TargetRangeInWithIs(4) && 
                CheckStage(-m_transform.up, 0.5f))
            {
                // In Action2, with the target within 4 and stage found 0.5 along -up, the state
                // becomes Action4. ThinkingInAct still runs afterwards in this call and moves
                // Action4 on to Action3.
                m_state.SetState(EnemyState.State.Action4);
            }

            ThinkingInAct();
        }
    }

    //ダメージを受ける時
    public override bool damage(Attak.AttackData attackData)
    {
        // まだ見つかってないならターゲットに向かって振り向く
        if (!m_moveStart)
        {
            // Only while not yet alerted: the mummy turns toward the target over m_turnFrame
            // frames and walks while the turn runs. The hit is still passed to the base.
            bool rot = LockAtTarget(m_turnFrame);
            if (rot) m_anima.WalkAnime(true);
        }
        return base.damage(attackData);
    }
}
