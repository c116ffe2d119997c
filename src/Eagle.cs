/*
 * Drives a flying enemy as a frame-by-frame state machine. Init puts it in Action2 with a
 * kinematic body, and each Action() call casts m_state.NowState to ActionType and runs one
 * behaviour method. Each method counts sub-steps in m_state.m_stepNum and hands over by calling
 * SetState with another Action value. The behaviours cover scouting for the target, a start
 * animation, moving to m_jumpHigh above the target, tracking, diving, escaping and falling after
 * death. AssaultInformationPreference computes the dive parameters once and stores them in fields,
 * which Assault then consumes frame by frame.
 */
using UnityEngine;

public class Eagle : EnemyBase
{
    protected enum ActionType
    {
        StartWait,
        InScouting,
        Idle,
        UpAndDownMove,
        Attack,
        Tracking,
        Feint,
        Escape,
    }

    [SerializeField]
    protected float m_trakingSpeed = 10;

    [SerializeField]
    protected float m_jumpHigh;

    [SerializeField]
    protected short m_inAttackWaitFrame;

    [SerializeField]
    protected float m_attackSpeed;

    /// <summary>
    /// Dive state written by AssaultInformationPreference and read by Assault: m_upward_value is
    /// subtracted from x speed on each climbing frame, m_upward_value_max caps upward y speed, and
    /// m_assaultDecelerationValue is added to y speed on every dive frame.
    /// </summary>
    protected float   m_upward_value;
    protected float   m_upward_value_max;
    /// <summary>
    /// True from Init until the first UpAndDownMove finishes; it selects the fast initial rise.
    /// </summary>
    protected bool    m_firstTime;
    protected Vector3 m_assaultTargetPosition;
    protected float   m_assaultDecelerationValue;

    /// <summary>
    /// True when the eagle starts at or below its reference height; it picks the vertical direction
    /// in UpAndDownMove and the direction of Assault's return-to-height test.
    /// </summary>
    protected bool hight;

    protected override void Start()
    {
        base.Start();
        // The same removal runs again in Init, so the eagle is off the fall-area list whichever of
        // the two runs.
        SingletonMonoBehaviour<BattleManager>.Instance.removeFallAreaChara(this);
    }

    public override void Init()
    {
        base.Init();
        StartStatusApplication();

        m_state.SetState(EnemyState.State.Action2);
        SingletonMonoBehaviour<BattleManager>.Instance.removeFallAreaChara(this);

        m_firstTime              = true;
        // A kinematic body ignores gravity and forces, so only the code's own position updates
        // move it until dead() makes it Dynamic.
        m_rigibody.bodyType      = RigidbodyType2D.Kinematic;


        Vector3 transPos    = this.m_transform.position;
        transPos.z          = -10.0f;
        m_transform.position= transPos;
        m_afterSpeed        = m_trakingSpeed;

        // Scales the copied tracking speed in place through the ref parameter.
        EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);
    }

    public override void Action()
    {
        // Feint has no case here, so a plain Eagle does nothing in that state; StrongEagle's
        // override adds it.
        switch ((ActionType)m_state.NowState)
        {
            case ActionType.InScouting:
                InScouting();
                break;
            case ActionType.StartWait:
                StartWait();
                break;
            case ActionType.Idle:
                Idling();
                break;
            case ActionType.UpAndDownMove:
                UpAndDownMove();
                break;
            case ActionType.Attack:
                Assault();
                break;
            case ActionType.Tracking:
                TrackingMove();
                break;
            case ActionType.Escape:
                Escape();
                break;
        }
    }

    protected void InScouting()
    {
        // Starts only when the target is within SensedRange and WallDuringPlayer returns false,
        // unless ForceMoveStart is set.
        bool b = (TargetRangeInWithIs(SensedRange) && !WallDuringPlayer());
        if (b || ForceMoveStart)
        {
            m_speed = Vector3.zero;
            // PlayerWarpNotification only removes eagles that have this flag set.
            m_moveStart = true;
            m_state.SetState(EnemyState.State.Action1);
        }
    }

    protected void StartWait()
    {
        // Step 0 runs once for the flap sound and the start animation, then step 1 polls EndAnima
        // every frame until the clip ends.
        if (m_state.m_stepNum == 0)
        {
            PlaySE(GarraLix.Audio.SE_ID.FLAP);
            m_anima.StartAnime(true);
            m_state.NextStep();
            return;
        }

        if(m_state.m_stepNum == 1)
        {
            if(m_anima.EndAnima())
            {
                m_state.SetState(EnemyState.State.Action4);
            }
        }
    }

    protected void Idling()
    {
        // Three steps: arm the timer with m_waitFrame, count it down, then zero the speed and
        // choose the next state by distance.
        if (m_state.m_stepNum == 0)
        {
            m_state.NextStep();
            m_time.SetWaitFrame = m_waitFrame;
            return;
        }

        if (m_state.m_stepNum == 1)
        {
            if (m_time.FrameOutCheck()) m_state.NextStep();
            return;
        }

        if (m_state.m_stepNum == 2)
        {
            m_speed = Vector3.zero;

            // Within AttackRange the eagle hands over to Action4, otherwise to Action6.
            if(IsNearTarget(AttackRange))
            {
                m_state.SetState(EnemyState.State.Action4);
            }
            else
            {
                m_state.SetState(EnemyState.State.Action6);
            }

            return;
        }
    }

    protected void TrackingMove()
    {
        if (m_state.m_stepNum == 0)
        {
            PlaySE(GarraLix.Audio.SE_ID.FLAP);
            // Only x speed is set, from the level-scaled m_afterSpeed computed in Init.
            m_speed.x = m_afterSpeed;
            LockAtTarget();
            SavePoition();
            m_state.NextStep();
            return;
        }
        if(m_state.m_stepNum == 1)
        {
            this.UpdatePositionForward();

            // Leaving the act range takes priority over reaching AttackRange; between the two, the
            // eagle keeps moving forward.
            if (!InActRange())
            {
                m_state.SetState(EnemyState.State.Action8);
            }
            else if(IsNearTarget(AttackRange))
            {
                m_speed = Vector3.zero;
                m_state.SetState(EnemyState.State.Action4);
            }

            return;
        }
    }

    protected void UpAndDownMove()
    {
        if (m_state.m_stepNum == 0)
        {
            // Example: the eagle at y 2, the target at y 0 and m_jumpHigh 5 give tagetY 5, hight
            // true, speed.y 3 and a distance of 3.
            float      tagetY = m_target.position.y + m_jumpHigh;
            hight               = m_transform.position.y <= tagetY;

            // The first rise always climbs at 10 for m_jumpHigh, wherever the target is; later
            // moves go at 3 up or down toward tagetY.
            if (m_firstTime) m_speed.y = 10;
            else if(hight) m_speed.y = 3;
            else           m_speed.y = -3;

            m_state.NextStep();

            if (m_firstTime)
            {
                SetDistance = m_jumpHigh;
                m_anima.StartAnime(true);
                SingletonMonoBehaviour<EffectManager>.Instance.Create(Constants.EffectID.AttackEffectEagle, m_transform.position, Quaternion.identity, null, false, -1, true);
            }
            else
            {
                float a = Mathf.Abs( m_transform.position.y - tagetY );
                // Gaps under one unit become a distance of 0.
                if(a < 1)
                {
                    SetDistance = 0;
                }
                else
                {
                    a = Mathf.Abs(tagetY - m_transform.position.y);

                    if (a < 1) SetDistance = 0;
                    else SetDistance = a;
                }
            }

            return;
        }
        
        if(m_state.m_stepNum == 1)
        {
            UpdatePosition();

            // Once the distance is covered, the first rise hands over to Action6 and later moves
            // start a dive; m_firstTime is cleared in both cases.
            if (HasMovedDistance(m_speed.y))
            {
                if (m_firstTime) m_state.SetState(EnemyState.State.Action6);
                else AssaultInit();

                m_firstTime = false;
            }
            return;
        }
    }

    protected virtual void AssaultInit()
    {

        StopSE(28);

        // The dive aims 3 units below the player centre.
        Vector3 nContactPoint = PlayerController.Instance.PlayerCenterPos;
                m_state.SetState(EnemyState.State.Action5);
                nContactPoint.y -= 3;
                AssaultInformationPreference(nContactPoint);
    }

    protected void AssaultInformationPreference(Vector3 targetPostion)
    {
        // Angle from the eagle to the target point; the velocity is m_attackSpeed along it.
        float rad = Mathf.Atan2(targetPostion.y - m_transform.position.y,
                                      targetPostion.x - m_transform.position.x);

        SavePoition();
        hight               = m_transform.position.y <= targetPostion.y;

        m_speed.x           = Mathf.Cos(rad) * m_attackSpeed;
        m_speed.y           = Mathf.Sin(rad) * m_attackSpeed;

        float moveValueOfOneFrame           = m_speed.magnitude * Time.deltaTime;
        // This first value is the number of frames the straight-line trip takes. Example:
        // m_attackSpeed 20 and deltaTime 0.02 give 0.4 per frame, so a distance of 8 takes 20
        // frames.
        m_assaultDecelerationValue          = Vector2.Distance(m_transform.position, targetPostion) / moveValueOfOneFrame;

        // The dive always starts downward, even toward a point above the eagle.
        if (m_speed.y > 0)
        {
            m_speed.y *= -1;
        }

        m_assaultTargetPosition = targetPostion;

        // During the climb, x speed drains by one hundredth of its starting value per frame, and
        // upward y speed is capped at the initial dive speed.
        m_upward_value          = m_speed.x / 100;
        m_upward_value_max      = m_speed.y * -1;

        // Turns the frame count into a per-frame increment that brings y speed from its dive value
        // to zero over that many frames. Continuing the example with direction (0.8, -0.6): speed
        // is (16, -12), the increment is 12 / 20 = 0.6, the cap is 12 and m_upward_value is 0.16.
        m_assaultDecelerationValue = ((m_speed.y / m_assaultDecelerationValue) * -1);

        // The extra unit is taken off only after the frame count was computed, so the contact
        // point sits one unit below the point used for timing.
        m_assaultTargetPosition.y -= 1;

        LockAtTarget();
        m_anima.AtkAnime(true);
        PlaySE(GarraLix.Audio.SE_ID.EAGLE_ATTACK_CRY);

        // The dive effect is rotated by the negated angle in degrees, plus 180 when Right() is
        // true.
        float angle = -rad * Mathf.Rad2Deg;
        if (Right()) angle += 180;

        SingletonMonoBehaviour<EffectManager>.Instance.
            Create(Constants.EffectID.AttackEffectEagle, m_transform.position, Quaternion.Euler(0, 0, angle), null);
    }

    protected virtual void Assault()
    {
        // Step 0 is the dive: y speed rises by the increment each frame, and the climb begins on
        // contact with the assault target at size 2 or once y speed is no longer negative.
        if (m_state.m_stepNum == 0)
        {
            m_speed.y += m_assaultDecelerationValue;

            if (m_speed.y >= m_upward_value_max)
            {
                m_speed.y = m_upward_value_max;
            }

            if (ixnoRia.Collision.CircleCollisionXY(m_transform.position, m_assaultTargetPosition, 2) || m_speed.y >= 0)
            {
                m_state.NextStep();
            }

            UpdatePosition();
            return;
        }

        if (m_state.m_stepNum == 1)
        {
            m_speed.y += m_assaultDecelerationValue;

            if (m_speed.y >= m_upward_value_max)
            {
                m_speed.y = m_upward_value_max;
            }

            // Step 1 climbs back: x speed drains toward zero and is clamped there instead of
            // changing sign.
            m_speed.x -= m_upward_value;

            if (m_upward_value > 0 && m_speed.x < 0)
            {
                m_speed.x = 0;
            }
            else if (m_upward_value < 0 && m_speed.x > 0)
            {
                m_speed.x = 0;
            }

            // The climb ends when the eagle is back at or past its saved height, compared in the
            // direction hight selects; the position then snaps to that height and the speed is
            // zeroed.
            if ( (!hight && m_savedTemporarilyPosition.y <= m_transform.position.y) ||
                 (hight && m_savedTemporarilyPosition.y >= m_transform.position.y))
            {
                m_transform.position    = new Vector3(m_transform.position.x, m_savedTemporarilyPosition.y, m_transform.position.z);
                m_speed                 = Vector3.zero;
                m_state.SetState(EnemyState.State.Action3);
                m_anima.AtkAnime(false);
            }

            UpdatePosition();
            return;
        }
    }

    protected void Escape()
    {
        // Y speed grows by 0.2 on every frame of both steps.
        m_speed.y += 0.2f;

        if (m_state.m_stepNum == 0)
        {
            // There is no return after step 0, so step 1's distance check also runs on the first
            // frame.
            m_state.NextStep();
            SavePoition();
            SetDistance = 10;
        }

        if (m_state.m_stepNum == 1)
        {
            if (HasMovedDistance(m_speed.y) )
            {
                // The eagle removes itself once HasMovedDistance reports the 10-unit distance
                // covered.
                KillSelf(false);    
            }
        }
        UpdatePosition();
    }

    protected override void dead()
    {
        // Resets the step so DiedAcion starts at step 0, and switches to a dynamic body with
        // gravity so that physics makes it fall.
        m_state.m_stepNum        = 0;
        m_rigibody.gravityScale = 1;
        m_rigibody.bodyType     = RigidbodyType2D.Dynamic;
        base.dead();
    }

    public override void DiedAcion()
    {
        // Step 0 falls straight into step 1 on the same frame.
        if (m_state.m_stepNum == 0)
        {
            m_state.NextStep();
            m_anima.StartFallAnima();
            // 120 frames is the longest the fall lasts before ToDie runs anyway.
            m_time.SetWaitFrame = 120;
        }

        if (m_state.m_stepNum == 1)
        {
            // Any of the three stage distances (straight down and both lower diagonals) at 0.3 or
            // less, or a hit from the downward Stage ray check, ends the fall; otherwise the timer
            // ends it.
            float yMin = GetStageDictance(Vector3.down,             3);
            float xMin = GetStageDictance(new Vector3(1, -1, 0),    3);
            float xMin2= GetStageDictance(new Vector3(-1, -1, 0),   3);

            bool b  = ixnoRia.Collision.RayCheck(m_transform.position, Vector3.down, 3, "Stage");

            bool isEnd = yMin <= 0.3f || xMin <= 0.3f || xMin2 <= 0.3f || b;

            if (isEnd || m_time.FrameOutCheck())
            {
                ToDie();
            }
        }
    }

    public override void PlayerWarpNotification()
    {
        // Only eagles that have started moving and are alive are removed when the player warps;
        // eagles still scouting stay.
        if(m_moveStart && !isDead())
        {
            KillSelf(false);
        }
    }
}
