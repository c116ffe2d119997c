/*
 * Runs a cat enemy as a per-frame state machine. Action first checks rotation, camera visibility
 * and area mode, then CatAction casts the shared state number to ActionType and calls one handler.
 * Each handler advances through numbered steps in m_state, using frame timers in m_time. The
 * handlers cover waiting, standing, stalking, a leaping attack, a hug that hands control to
 * PlayerController, and an escape jump that fades out and kills the cat. Inside a gimmick area the
 * cat idles until the player stands close and presses up. That freezes other battle characters,
 * gimmicks, effects and bullets until the leap lands.
 */
using ixnoRia;
using GarraLix.Audio;
using GarraLix.CommonInput;
using System;
using UnityEngine;

public class Cat : EnemyBase
{
    /// <summary>
    /// Order matters here. CatAction casts the numeric state held in m_state straight to this enum,
    /// so each member's position must match the value of the EnemyState.State entry that should run
    /// it.
    /// </summary>
    protected enum ActionType
    {
        Stand,
        Tracking,
        Attack,
        Wait,
        Escape,
        Hug
    }

    /// <summary>
    /// Cat area mode: IGNITION waits for the player to press up, AWAKE has been woken by it,
    /// Invalid leaves the cat inert.
    /// </summary>
    public enum CatAreaModeEnum : byte
    {
        NONE = 0,
        IGNITION = 1,
        AWAKE = 2,
        Invalid = 99,
    }

    [SerializeField]
    private Collider2D m_stageCollider;

    // 魔法使う変数
    private bool m_isFold;
    [SerializeField]
    private Transform m_efPointf;
    private Effect m_effect;
    /// <summary>
    /// Multiplier on the seconds in m_count for the hug-follow lerp. At 3.0 the cat reaches the
    /// target after about a third of a second.
    /// </summary>
    private float m_completionSpeed = 3.0f;

    /// <summary>
    /// Set by Wait while in a gimmick area: true when the target is within 2.0. Action reads it to
    /// show or hide the up-button prompt.
    /// </summary>
    private bool m_playerHit;
    /// <summary>
    /// True while the up-button prompt is on screen. It makes ButtonHelp.Create and Delete run once
    /// per entry and exit instead of every frame.
    /// </summary>
    private bool m_inArea;
    private CatAreaModeEnum m_catAreaMode;
    public CatAreaModeEnum CatAreaMode { get { return m_catAreaMode; } set { m_catAreaMode = value; } }
    

    [SerializeField]
    protected float m_moveSpeed = 2.0f;

    [SerializeField]
    protected float m_escapeSpeed = 2.0f;
    [SerializeField]
    protected int m_escapeFrame = 120;

    [SerializeField]
    protected float m_jumpPow = 5.0f;

    /// <summary>
    /// Target rotation rebuilt by the tracking and attack steps and passed to SetRotateModel.
    /// CatAttack changes only its y, keeping the x and z last stored.
    /// </summary>
    Vector3 m_angle;
    /// <summary>
    /// Seconds since the hug started. Hug step 0 resets it and SetPositionAndRotation advances it.
    /// </summary>
    float m_count;

    /// <summary>
    /// Resets the cat to the standby state with gravity on and auto-disappear off, and clears
    /// m_isFold and m_count so it starts outside any hug.
    /// </summary>
    public override void Init()
    {
        base.Init();

        m_state.SetState(EnemyState.State.Action4);        //  待機状態

        m_isFold = false;
        m_count = 0;

        m_rigibody.gravityScale = 1.0f;
        m_rigibody.velocity = Vector2.one;
        m_isAutoDisappear = false;

        // Cats in a gimmick area start in area mode IGNITION, waiting for the player to press up.
        if(CatGimmickAreaId != 0)
        {
            CatAreaMode = CatAreaModeEnum.IGNITION;
        }
    }

    public override void Action()
    {
        if (Rotating) { return; } //回転中Return

        // The cat stays idle until it first appears in camera. The frame that flips m_moveStart
        // still returns, so the state machine starts on the next frame.
        if (!m_moveStart) { m_moveStart = InCamera(); return; }

        // Invalid freezes the cat entirely: neither the state machine nor the area prompt logic
        // runs.
        if(CatAreaMode == CatAreaModeEnum.Invalid) { return; }
        CatAction();

        // This area handling runs after CatAction, so it sees m_playerHit as Wait just set it this
        // frame.
        if (m_catAreaMode == CatAreaModeEnum.IGNITION)
        {
            if (m_playerHit)
            {
                if (!m_inArea)
                {
                    ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE);
                    m_inArea = true;
                }
            }
            else
            {
                if (m_inArea)
                {
                    m_inArea = false;
                    ButtonHelp.Delete();
                }
            }

            // Waking needs the prompt on screen, vertical input of 0.98 or more, and the player
            // alive and not in a magic animation. It freezes everything else until CatAttack
            // lands, and setting AWAKE stops this block from running again.
            if (m_inArea && InputManager.Instance.GetVerticalPow() >= 0.98f && !PlayerController.Instance.isDead() && !PlayerController.Instance.IsNowMagicalAnimation())
            {
                BattleManager.Instance.stopBattleCharaAll_CatArea();
                GimmickManager.Instance.IsStop = true;
                EffectManager.Instance.IsStop = true;
                BulletManager.Instance.IsStop = true;
                ButtonHelp.Delete();
                CatAreaMode = CatAreaModeEnum.AWAKE;
                m_state.SetState(EnemyState.State.Action1);
            }
        }
    }

    // 動作
    private void CatAction()
    {
        // The cast relies on NowState's numeric value lining up with ActionType. A value matching
        // no member runs no handler but still updates the forward position.
        switch ((Cat.ActionType)m_state.NowState)
        {
            case Cat.ActionType.Wait:
                Wait();
                break;      // 待機中

            case Cat.ActionType.Stand:
                Stand();
                break;      // 立ち状態

            case Cat.ActionType.Tracking:
                CatTracking();
                break;      // 追跡状態

            case Cat.ActionType.Escape:
                Escape();
                break;      // 逃走状態

            case Cat.ActionType.Attack:
                CatAttack();
                break;       //  攻撃状態

            case Cat.ActionType.Hug:
                Hug();            // 抱き状態
                break;     
        }

        UpdatePositionForward();    //  移動先の更新
    }

    private void Wait()
    {
        // A cat outside any gimmick area wakes on its own. One inside an area only reports player
        // proximity and leaves waking to Action.
        if(CatGimmickAreaId == 0)
        {
            // Step 0 runs once to stop horizontal movement and reset the start and walk
            // animations. Step 1 then polls every frame.
            if (m_state.m_stepNum == 0)
            {
                m_speed.x = 0;
                m_anima.StartAnime(false);
                m_anima.WalkAnime(false);
                m_state.NextStep();
            }
            else if (m_state.m_stepNum == 1)
            {
                // Within 5.0 of the target the cat wakes unless WallDuringPlayer reports true.
                // ForceMoveStart wakes it at any distance.
                if (TargetRangeInWithIs(5.0f))
                {
                    if (WallDuringPlayer()) { return; }
                    m_state.SetState(EnemyState.State.Action1);
                }else if (ForceMoveStart)
                {
                    m_state.SetState(EnemyState.State.Action1);
                }
            }
        }else
        {
            // This 2.0 radius decides when the up prompt appears.
            if (TargetRangeInWithIs(2.0f))
            {
                m_playerHit = true;
            }
            else
            {
                m_playerHit = false;
            }
        }
    }

    private void Stand()
    {
        // Plays the start animation and voice once and waits for the animation to finish. It then
        // gives the target 20 frames to come into attack range before switching to Action2.
        if (m_state.m_stepNum == 0)
        {
            m_anima.StartAnime(true);
            PlaySE(SE_ID.CAT_VOICE_1);
            m_state.NextStep();
        }
        else if(m_state.m_stepNum == 1)
        {
            if (m_anima.EndAnima(true))
            {
                m_state.NextStep();
                m_time.SetWaitFrame = 20;
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            // The range check comes before the timer, so a target in front and in range triggers
            // the attack even on the frame the wait runs out.
            if (TargetRangeInWithIs(AttackRange) && IsWithForwardTarget())
            {//  攻撃範囲  
                m_speed.x = 0;
                m_state.SetState(EnemyState.State.Action3);
            }
            else if (m_time.FrameOutCheck())
            {
                m_state.SetState(EnemyState.State.Action2);
            }
        }
    }

    private void Tracking()
    {
        if (m_state.m_stepNum == 0)
        {
            m_anima.WalkAnime(true);
            m_state.NextStep();
        }
        else if(m_state.m_stepNum == 1)
        {
            m_speed.x = m_moveSpeed;

            m_angle = new Vector3(0, m_transform.eulerAngles.y, m_transform.eulerAngles.z);
            m_angle.y = Right() ? 90 : -90;

            FollowToGround(Vector3.down, 0.5f, ref m_angle);

            if (TargetRangeInWithIs(AttackRange) && IsWithForwardTarget())
            {//  攻撃範囲  
                m_speed.x = 0;
                m_state.SetState(EnemyState.State.Action3);
            }

            SetRotateModel(m_angle, 3.0f, 30);
        }
    }

    private void CatTracking()
    {
        if (m_state.m_stepNum == 0)
        {
            m_anima.WalkAnime(true);
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            m_speed.x = m_moveSpeed;

            // Yaw snaps to 90 or -90 depending on Right(), and SetRotateModel turns the model
            // toward it. With WallDuringPlayer true the cat calls TurnBackWall instead.
            m_angle = new Vector3(0, m_transform.eulerAngles.y, m_transform.eulerAngles.z);

            if (!WallDuringPlayer())
            {
                m_angle.y = Right() ? 90 : -90;

                SetRotateModel(m_angle, 3.0f, 25);
            }else
            {
                TurnBackWall(1, 5);
            }


            // The leap also needs no wall between the cat and the target and ground within 0.5
            // below (probed up to 1.0). So the attack starts only close to the ground.
            if (TargetRangeInWithIs(AttackRange) && IsWithForwardTarget() && !WallDuringPlayer() && GetStageDictance(Vector3.down, 1f) <= 0.5f)
            {//  攻撃範囲  
                m_speed.x = 0;
                m_state.SetState(EnemyState.State.Action3);
            }
        }
    }

    private void CatAttack()
    {
        if (m_state.m_stepNum == 0)
        {
            // Step 0 re-aims the yaw with larger SetRotateModel arguments (10, 60) than tracking
            // uses (3.0, 25) before the jump.
            m_angle.y = Right() ? 90 : -90;
            SetRotateModel(m_angle, 10, 60);

            m_state.NextStep();
        }
        else if(m_state.m_stepNum == 1)
        {
            // Steps 1 and 2 play the jump animation and cry, then hold for 30 frames before
            // launch.
            m_anima.JumpAnime(true);
            PlaySE(SE_ID.CRY_FLY_CAT);
            m_state.NextStep();
            m_time.SetWaitFrame = 30;
        }else if(m_state.m_stepNum == 2)
        {
            if (m_time.FrameOutCheck()) { m_state.NextStep(); }
        }
        else if(m_state.m_stepNum == 3)
        {
            m_state.NextStep();
            // The impulse is (forward.x × 1.5, 1.0) × 5. Facing right with forward.x of 1 this
            // gives (7.5, 5.0), mirrored in x when facing left.
            m_rigibody.AddForce(new Vector2(m_transform.forward.x * 1.5f, 1.0f) * 5.0f, ForceMode2D.Impulse);
            // The 5-frame wait lets the impulse move the cat before step 5 starts testing for
            // ground.
            m_time.SetWaitFrame = 5;
        }
        else if(m_state.m_stepNum == 4)
        {
            if (m_time.FrameOutCheck()) { m_state.NextStep(); }
        }
        else if(m_state.m_stepNum == 5)
        {
            // Coming within 3.2 of the target mid-flight switches to Action6 at once. That path
            // skips the restart of battle characters and managers done on landing below.
            if (TargetRangeInWithIs(3.2f))
            {
                m_state.SetState(EnemyState.State.Action6);
            }
            else if(GetStageDictance(Vector3.down, 1f) <= 0.1f || CheckDestinationGround(Vector3.down, 0.1f) ||
                CheckStage(new Vector3(m_transform.forward.x * 1.0f, 0, 0), Vector3.down, 0.1f, false)) {
                m_state.NextStep();
                m_anima.JumpEndAnime(true);
                m_time.SetWaitFrame = m_waitFrame;
                // Undoes the freeze that Action applied when the cat was woken.
                BattleManager.Instance.restartBattleCharaAll_CatArea();
                GimmickManager.Instance.IsStop = false;
                EffectManager.Instance.IsStop = false;
                BulletManager.Instance.IsStop = false;
            }
        }
        else if(m_state.m_stepNum == 6)
        {
            if (!m_anima.IsJumpEndAnima()) { return; }                                          //ジャンプ終了アニメが再生中でないならRetrun
            if (m_anima.EndAnima(true))
            {//ジャンプ終了アニメ終了
                m_state.NextStep();
                // After the jump-end animation the cat rests 60 frames, then step 7 moves to
                // Action5 and clears the jump animation.
                m_time.SetWaitFrame = 60;
                m_anima.JumpEndAnime(false);
            }
        }
        else if (m_state.m_stepNum == 7)
        {
            if (m_time.FrameOutCheck())
            {
                m_state.SetState(EnemyState.State.Action5);
                m_anima.JumpAnime(false);
            }
        }
    }

    // 抱き状態 
    private void Hug()
    {
        // Step 0 holds the cat in place by zeroing velocity and gravity. It also restarts m_count,
        // which SetPositionAndRotation uses for its lerp.
        if (m_state.m_stepNum == 0)
        {
            m_state.NextStep();
            m_anima.AtkAnime(true);
            m_count = 0;
            m_time.SetWaitFrame = 6.0f;
            m_rigibody.velocity = Vector2.zero;
            m_rigibody.gravityScale = 0.0f;
        }
        else if (m_state.m_stepNum == 1)
        {
            if (m_time.FrameOutCheck())
            {
                // m_isFold turns on before startCatHug is called, so SetPositionAndRotation
                // accepts positions from the hug's first call.
                m_isFold = true;
                m_state.NextStep();
                PlayerController.Instance.startCatHug(this);
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            // The cat stays in step 2 until EndFold clears m_isFold. Only then does it drop its
            // animations and get gravity back.
            if (!m_isFold)
            {
                m_state.NextStep();
                m_anima.AtkAnime(false);
                m_anima.JumpAnime(false);
                m_rigibody.velocity = Vector2.zero;
                m_rigibody.gravityScale = 1.0f;
            }
        }
        else if (m_state.m_stepNum == 3)
        {
            if (m_anima.EndAnima(true))
            {
                m_time.SetWaitFrame = 10.0f;
                m_state.NextStep();
                // Uses the opposite yaw from tracking, so the cat turns away from the target
                // before Action5.
                SetRotateModel(new Vector3(0, Right() ? -90 : 90, 0), 3.0f, 30);
            }
        }
        else if (m_state.m_stepNum == 4)
        {
            if (m_time.FrameOutCheck())
            {
                m_state.SetState(EnemyState.State.Action5);
            }
        }
    }

    /// <summary>
    /// Ends the hug hold: Hug step 2 sees m_isFold false on its next frame and moves on. Gravity is
    /// restored here at once as well.
    /// </summary>
    public void EndFold() { m_isFold = false;m_rigibody.gravityScale = 1; }

    /// <summary>
    /// Moves the cat toward pos only while hugging. The lerp factor is m_count × 3: 0.1 s in it
    /// covers 30% of the gap, and from about 0.33 s it sits exactly on pos. Rotation is copied
    /// directly.
    /// </summary>
    public void SetPositionAndRotation(Vector3 pos, Quaternion quaternion)
    {
        if (!m_isFold) { return; }

        m_count += Time.deltaTime;
        m_transform.position = Vector3.Lerp(m_transform.position, pos, m_count * m_completionSpeed);
        m_transform.rotation = quaternion;
    }

    private void Escape()
    {
        // Plays the jump animation and waits for IsJumpAnima, then jumps with (forward.x × 1.5,
        // 2.0) × 5, for example (7.5, 10) facing right.
        if (m_state.m_stepNum == 0)
        {
            m_anima.JumpAnime(true);
            m_state.NextStep();
        }
        else if(m_state.m_stepNum == 1)
        {
            if (!m_anima.IsJumpAnima()) { return; }

            m_state.NextStep();
            m_rigibody.AddForce(new Vector2(m_transform.forward.x * 1.5f, 2.0f) * 5.0f, ForceMode2D.Impulse);
            // SavePoition runs at launch and again every frame of step 3.
            SavePoition();
            m_time.SetWaitFrame = 20;
        }
        else if(m_state.m_stepNum == 2)
        {
            if (!m_time.FrameOutCheck()) { return; }

            m_state.NextStep();
        }
        else if(m_state.m_stepNum == 3)
        {
            // Moves on only when the state reads Action5. The fade then stops all motion and runs
            // StartSwing and SetAlpha toward 0 over 30, and KillSelf follows after the 60-frame
            // wait.
            if(m_state.NowState == EnemyState.State.Action5)
            {
                m_state.NextStep();
                m_rigibody.velocity = Vector3.zero;
                m_rigibody.gravityScale = 0;
                m_flash.StartSwing(30, 0.0f);
                m_flash.SetAlpha(30, 0.0f);
                m_time.SetWaitFrame = 60;
            }

            SavePoition();
        }
        else if(m_state.m_stepNum == 4)
        {
            if (!m_time.FrameOutCheck()) { return; }

            KillSelf();
        }
    }
    /// <summary>
    /// Starts the same fade as Escape step 3 from outside the state machine. It sets the state to
    /// Action5 at step 6 and clears m_isRevive.
    /// </summary>
    public void Extinguish()
    {
        m_rigibody.velocity = Vector3.zero;
        m_rigibody.gravityScale = 0;
        m_flash.StartSwing(30, 0.0f);
        m_flash.SetAlpha(30, 0.0f);
        m_time.SetWaitFrame = 60;

        m_state.SetState(EnemyState.State.Action5);
        m_state.m_stepNum = 6;

        m_isRevive = false;
    }

    /// <summary>
    /// Clears m_isRevive, but only when called while the cat is holding the player in a hug.
    /// </summary>
    public void NotificationDedicatedPedestal()
    {
        if (!m_isFold) { return; }

        m_isRevive = false;
    }
}
