/*
 * Runs a lion enemy that stays still until the player comes near, stands with a roar and then
 * tracks or leaps at the player. Action does nothing while a turn is running or before the lion
 * enters the camera view. After that LionAction dispatches on the current state every call and
 * applies UpdatePositionForward. States are ActionType members cast to EnemyState.State. Only
 * Wait, Stand, Tracking and Attack are handled, and the leap always returns to tracking. m_effect
 * holds the trail effect between takeoff and landing and is discarded on death.
 */
using System;
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// ジャンプ攻撃してくる獅子
/// </summary>
public class Lion : EnemyBase
{
    /// <summary>獅子の動作種類</summary>
    private enum ActionType
    {
        Stand,
        Tracking,
        Attack,

        Wait,       // 初期位置で動きを止める
        Hug,        // プレイヤーに抱きつく
        Jump,       // ジャンプ
    }

    [SerializeField] 
    private Transform m_effectPoint;

    [SerializeField] 
    protected float m_moveSpeed = 2f; // 体の移動スピード

    [SerializeField] 
    protected float m_jumpPow = 5f;

    Effect m_effect;
    private Vector3 m_angle;

    public override void Init()
    {
        base.Init();

        // The walk speed is scaled by level through the ref call and used by Tracking.
        m_afterSpeed = m_moveSpeed;
        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);

        // Starts in Action4, the waiting state handled by Wait.
        this.m_state.SetState(EnemyState.State.Action4);

    }

    public override void Action()
    {
        // The turn check comes before the camera check, so no state work runs mid-turn.
        if (Rotating) return;

        // 動かしていいかどうか
        if (!this.m_moveStart)
        {
            this.m_moveStart = InCamera();
            return;
        }

        LionAction();
    }

    private void LionAction()
    {
        switch (this.m_state.NowState)
        {
            case (EnemyState.State) ActionType.Wait:
                Wait();
                break;
            
            case (EnemyState.State)ActionType.Stand:
                    Stand();
                    break;
            case (EnemyState.State)ActionType.Tracking:
                    Tracking();
                    break;
            case (EnemyState.State)ActionType.Attack:
                    LionAttack();
                    break;
        }
        UpdatePositionForward();
    }

    // プレイヤーが近づくまでこの状態
    private void Wait()
    {
        if (m_state.m_stepNum == 0)
        {
            m_speed.x = 0;
            m_anima.StartAnime(false);
            m_anima.WalkAnime(false);
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            // Wakes within 5 units unless WallDuringPlayer blocks. ForceMoveStart can also wake it
            // at any distance.
            if (TargetRangeInWithIs(5f))
            {
                if(WallDuringPlayer())return;

                m_state.SetState(EnemyState.State.Action1);
            }
            else if (ForceMoveStart)
            {
                m_state.SetState(EnemyState.State.Action1);
            }
        }
    }

    ///<summary>
    ///スポーンしたときのアニメーション
    ///</summary>
    private void Stand()
    {
        if (m_state.m_stepNum == 0)
        {
            m_anima.StartAnime(true);
            PlaySE(SE_ID.LION_VOICE_1);
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            if(m_anima.EndAnima())
            {
                m_state.NextStep();
                m_time.SetWaitFrame = 20f;
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            // For 20 frames after the roar, a player within AttackRange in front triggers an
            // immediate attack. Otherwise it starts tracking.
            if (TargetRangeInWithIs(AttackRange) && IsWithForwardTarget())
            {
                m_speed.x = 0f;
                m_state.SetState(EnemyState.State.Action3);
            }
            else if (m_time.FrameOutCheck())
            {
                m_state.SetState(EnemyState.State.Action2);
            }
        }
    }

    /// <summary>
    /// 追跡アクション
    /// </summary>
    private void Tracking()
    {
        if (this.m_state.m_stepNum == 0)
        {
            m_anima.WalkAnime(true);
            this.m_state.NextStep();
        }
        else if (this.m_state.m_stepNum == 1)
        {
            this.m_speed.x = m_afterSpeed;

            // 位置だけこっちに合わせて
            this.m_angle =  new Vector3(0f, m_transform.eulerAngles.y, m_transform.eulerAngles.z);
            // Faces +x or −x by Right, and FollowToGround then tilts the angle to match the ground
            // within 0.5 below.
            this.m_angle.y = Right() ? 90 : -90;
            FollowToGround(Vector3.down, 0.5f, ref this.m_angle);

            // Stops and attacks when the player is in range and in front. The model still turns
            // toward the ground angle this call.
            if (TargetRangeInWithIs(AttackRange) && this.IsWithForwardTarget())
            {
                this.m_speed.x = 0f;
                this.m_state.SetState(EnemyState.State.Action3);
            }
            SetRotateModel(this.m_angle, 3f, 30);
        }
    }

    /// <summary>
    /// 攻撃アクション
    /// </summary>
    private void LionAttack()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_angle = new Vector3(0f, m_transform.eulerAngles.y, m_transform.eulerAngles.z);
            this.m_angle.y = Right() ? 90 : -90;
            SetRotateModel(this.m_angle, 10f, 60);
            this.m_state.NextStep();
            PlaySE(SE_ID.LION_VOICE_1);
        }
        else if (this.m_state.m_stepNum == 1)
        {
            m_anima.JumpAnime(true);
            m_state.NextStep();
        }
        else if (this.m_state.m_stepNum == 2)
        {
            // Waits for the jump animation to be playing before the timer may launch the leap.
            if (!m_anima.IsJumpAnima()) return;

            if (this.m_time.FrameOutCheck())
            {
                this.m_anima.JumpAnime(false);

                // One 1035 effect is attached to m_effectPoint as a trail and another is placed
                // once at takeoff, facing by Right.
                this.m_effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(1035, Vector3.zero, Quaternion.identity, this.m_effectPoint, true, -1, true);

                SingletonMonoBehaviour<EffectManager>.Instance.Create(1035, this.m_effectPoint.position, Quaternion.Euler(0f, 0f, Right() ? -90 : 90), null, false, -1, true);

                this.m_state.NextStep();
                // 飛び出す
                this.m_rigibody.AddForce(new Vector2(this.m_transform.forward.x * 2f * m_jumpPow, 7f), ForceMode2D.Impulse);
                // Gives 10 frames of flight before step 4 starts testing for ground.
                this.m_time.SetWaitFrame = 10f;
                PlaySE(SE_ID.JUMP);
            }
        }
        else if (this.m_state.m_stepNum == 3)
        {
            if (this.m_time.FrameOutCheck())
            {
                this.m_state.NextStep();
            }
        }
        else if (this.m_state.m_stepNum == 4)
        {
            // Lands on ground below, stage below, or stage just ahead and below in the facing
            // direction.
            if (this.CheckDestinationGround(Vector3.down, 1f) || this.CheckStage(Vector3.down, 1f) ||
                this.CheckStage(new Vector3(this.m_transform.forward.x * 1f, 0f, 0f), Vector3.down, 1f))
            {
                this.m_state.NextStep();
                this.m_anima.JumpEndAnime(true);
                this.m_effect.Discard();
            }
        }
        else if (this.m_state.m_stepNum == 5)
        {
            if(!m_anima.IsJumpEndAnima())return;

            if (m_anima.EndAnima())
            {
                // Once the landing animation ends, puts dust effect 1139 at the nearest stage
                // point below and returns to tracking.
                SingletonMonoBehaviour<EffectManager>.Instance.Create(1139, this.NearStagePosition(Vector3.down, 1f), Quaternion.identity, null, false, 0, true).SetSize(1f, ParticleSystemScalingMode.Local);

                this.m_anima.JumpEndAnime(false);
                this.m_anima.JumpAnime(false);
                this.m_state.SetState(EnemyState.State.Action2);
            }
        }
    }

    protected override void dead()
    {
        if (m_effect != null)
        {
            m_effect.Discard();
        }
        base.dead();
    }
}
