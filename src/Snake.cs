/*
 * Drives a boss that paces back and forth and cycles through a configured list of attacks, each
 * run as a numbered step machine advanced one step per frame by Action. Fall attacks and breaths
 * pause movement, play an attack animation, attach breath effects to two mouth points and then
 * fire bullets. Each attack ends with a charge flash and a warning effect placed at the mouth
 * point the next queued action will use. Every frame after the attack step, the boss turns around
 * once its set distance is covered. Each snakeCollider part then updates its own scale, and
 * whether its damage collider is enabled is copied from whether that part is melted.
 */
using System;
using System.Linq;
using UnityEngine;
using GarraLix.Audio;

public class Snake : EnemyBase
{
    /// <summary>
    /// The values are cast straight to EnemyState.State by their underlying integer, so the order
    /// here has to match the order the state table expects.
    /// </summary>
    private enum ActionType
    {
        FallAttack,
        Breath,
        DoubleAttack,
        WallBreak,
    }

    /// <summary>
    /// Counts the falling shots fired by the current FallAttack call and also sets each shot's
    /// start delay.
    /// </summary>
    private int     m_fallNowNum        = 5;
    [SerializeField]
    private int     m_fallMaxNum        = 5;

    /// <summary>
    /// The editor fields below are read elsewhere in this class; m_actionList becomes the only
    /// action table.
    /// </summary>
    [SerializeField]
    private ActionType[]                m_testActionList        = null;
    [SerializeField]
    private ActionType[]                m_actionList            = null;

    /// <summary>
    /// Index 0 and index 1 are the two mouth anchors; breath effects and warning effects are
    /// parented to them.
    /// </summary>
    [SerializeField]
    private Transform[]                 m_breathPosition        = null;

    private Bullet[]                    m_breathBullet          = null;
    private Effect[]                    m_breathEffect          = null;

    [SerializeField]
    private int                         m_fallAttackAfterWaitFrame  = 180;
    [SerializeField]
    private int                         m_breathAttackAfterWaitFrame  = 180;
    /// <summary>
    /// How far the boss travels before CheckHasMovedDistance reverses it.
    /// </summary>
    [SerializeField]
    private float                       m_moveDistance          = 30.0f;
    [SerializeField]
    private float                       m_nowSpeed              = 0.4f;

    /// <summary>
    /// Parts of the body that shrink when hit; see snakeCollider.
    /// </summary>
    [SerializeField]
    private snakeCollider[]             m_snakeCollider         = null;
    [SerializeField]
    private int                         m_colorType             = 0;          

    /// <summary>
    /// Registers m_actionList as table 0 and starts it, then arms the travel distance so the first
    /// turn happens after m_moveDistance.
    /// </summary>
    public override void Init()
    {
        base.Init();
        m_speed.x               = m_nowSpeed;
        m_breathBullet          = new Bullet[2];
        m_breathEffect          = new Effect[2];
        m_state.AddTable(Array.ConvertAll(m_actionList, e => (EnemyState.State)e));
        m_state.SwitchTable(0, true);
        SetDistance             = m_moveDistance;

        m_isBoss                = true;
        m_isRevive              = false;
    }

    public override void Action()
    {
        switch ( (ActionType)m_state.NowState )
        {
        case ActionType.Breath:
            BreathAction();
            break;
        case ActionType.FallAttack:
        case ActionType.DoubleAttack:
            // The flag is true only when the current state is EnemyState.State.Action3; it adds
            // the second breath effect, uses the Atk3 animation and fires a breath bullet after
            // the fall.
            FallAttackAction(m_state.NowState == EnemyState.State.Action3);
            break;
        case ActionType.WallBreak:
            WallBreak();
            break;
        }

        // Runs after the attack step, so attack steps that set m_speed.x to 0 stop the movement
        // measured here.
        CheckHasMovedDistance();

        UpdatePositionForward();

        for( int i = 0; i < m_snakeCollider.Length; i++ )
        {
            m_snakeCollider[i].update();

            // While a part is melted (IsdamagePossible true) its damage collider is turned on, so
            // the body can only be damaged through melted parts.
            m_damagColliders.ChangeDamageColliderOne(
                m_snakeCollider[i].DamageColliderManagementNumber, 
                m_snakeCollider[i].IsdamagePossible);
        }


    }

    /// <summary>
    /// Steps: 0 starts the animation and a 10-frame timer and stops walking; 1 waits for the attack
    /// frame and spawns breath effects; 2 drops the falling shots when the timer ends; 3 holds 60
    /// frames and stops the effects; 4 optionally breathes and resumes walking; 5 to 7 run the
    /// cooldown, flash and warning before NextAction.
    /// </summary>
    private void FallAttackAction( bool doBreath )
    {
        if( m_state.m_stepNum == 0 )
        {
            PlaySE( SE_ID.COBRA_BREATH, false);

            if( doBreath )
                m_anima.Atk3Anime(true);
            else
                m_anima.AtkAnime(true);

            m_time.SetWaitFrame = 10;
            m_state.NextStep();

            m_speed.x = 0;
        }
        else if( m_state.m_stepNum == 1 )
        {
            // With doBreath false only attack pose 0 is accepted; with doBreath true either pose 3
            // or pose 0 lets the step advance.
            if( ( doBreath && m_anima.IsAttackAnima( 3 ) ) ||
                m_anima.IsAttackAnima( 0 ) )
            {
                if( doBreath == true )
                    CreateBreathEffet( 1 );

                CreateBreathEffet( 0 );

                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 2 )
        {
            if(m_time.FrameOutCheck()==false)
                return;


            FallAttack();

            m_time.SetWaitFrame = 60;
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 3 )
        {
            if(m_time.FrameOutCheck())
            {
                StopBreath();

                if( doBreath )
                    m_anima.Atk3Anime(false);
                else
                    m_anima.AtkAnime(false);

                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 4 )
        {
            m_state.NextStep();

            if( doBreath == true )
                Breath();

            m_speed.x = m_nowSpeed;
        }
        else if( m_state.m_stepNum == 5 )
        {
            m_time.SetWaitFrame = m_fallAttackAfterWaitFrame;
            // The flash lasts exactly as long as the cooldown wait, converted from frames to time.
            ChagePowStaging( m_fallAttackAfterWaitFrame );
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 6 )
        {
            // The 60 passed here is the same value given as the warning effect's last Create
            // argument in CreatePriorEffect.
            if(m_time.FrameOutCheck(60))
            {
                CreatePriorEffect();

                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 7 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }

    /// <summary>
    /// Effects are parented to the chosen mouth anchor with zero offset, and the reference is kept
    /// so StopBreath can discard it.
    /// </summary>
    private void CreateBreathEffet( int index )
    {
        m_breathEffect[index] = SingletonMonoBehaviour<EffectManager>.Instance.Create
            ( 1056, Vector3.zero, Quaternion.identity, m_breathPosition[index], true );


    }

    /// <summary>
    /// Slots may be null when only one breath was created, so empty ones are skipped; clearing them
    /// lets the next attack start clean.
    /// </summary>
    private void StopBreath()
    {
        for( int i = 0; i < m_breathEffect.Length; i++ )
        {
            if(m_breathEffect[i]==null)
                continue;

            m_breathEffect[i].Discard();
            m_breathEffect[i] = null;
        }
    }

    /// <summary>
    /// Same layout as FallAttackAction without the fall: anim and 90-frame timer, breath effect at
    /// mouth 1 on the attack frame, stop the effect when the timer ends, fire Breath and resume
    /// walking, then cooldown, flash, warning and NextAction.
    /// </summary>
    private void BreathAction()
    {
        if( m_state.m_stepNum == 0 )
        {
            m_anima.Atk2Anime(true);
            PlaySE( SE_ID.COBRA_BREATH, false);
            m_time.SetWaitFrame = 90;
            m_state.NextStep();

            m_speed.x = 0;
        }
        else if( m_state.m_stepNum == 1 )
        {
            if( m_anima.IsAttackAnima( 2 ) )
            {
                CreateBreathEffet(1);

                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 2 )
        {
            if(m_time.FrameOutCheck())
            {
                StopBreath();

                m_anima.Atk2Anime(false);
                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 3 )
        {
            Breath();

            m_state.NextStep();

            m_speed.x = m_nowSpeed;
        }
        else if( m_state.m_stepNum == 4 )
        {
            m_time.SetWaitFrame = m_breathAttackAfterWaitFrame;
            ChagePowStaging( m_breathAttackAfterWaitFrame  );
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 5 )
        {
            if(m_time.FrameOutCheck(60))
            {
                CreatePriorEffect();

                m_state.NextStep();
            }
        }
        else if( m_state.m_stepNum == 6 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }

    /// <summary>
    /// Example with m_nowSpeed 0.4: once the distance is covered the speed becomes -0.4, the
    /// distance is re-armed, and the next turn sets it back to 0.4.
    /// </summary>
    private void CheckHasMovedDistance()
    {
        if( HasMovedDistance( m_speed.x ) == false )
            return;

        SetDistance = m_moveDistance;

        m_nowSpeed *= -1;

        m_speed.x = m_nowSpeed;
    }

    private void ChagePowStaging( int frame )
    {
        m_flash.ColorsChangeFlash( Color.black, new Color(84f,84f,84f,1f), GameParameter.FrameToTime( frame ), 1);
    }

    /// <summary>
    /// Looks ahead at the next queued action: Breath and DoubleAttack warn at mouth 1, FallAttack
    /// at mouth 0, and WallBreak gets no warning.
    /// </summary>
    private void CreatePriorEffect()
    {
        Effect prior = null;

        ActionType action = (ActionType)m_state.GetNextAction();

        if( action == ActionType.Breath || action == ActionType.DoubleAttack )
        {
            prior = SingletonMonoBehaviour<EffectManager>.Instance.Create( 1037, Vector3.zero, Quaternion.identity, m_breathPosition[1], true, 60 );
            prior.SetSize(2, ParticleSystemScalingMode.Local);
            prior.SetLocalPosition( Vector3.zero );
        }

        if( action == ActionType.FallAttack  )
        {
            prior = SingletonMonoBehaviour<EffectManager>.Instance.Create( 1037, Vector3.zero, Quaternion.identity, m_breathPosition[0], true, 60 );
            prior.SetSize(2, ParticleSystemScalingMode.Local);
            prior.SetLocalPosition( Vector3.zero );
        }
    }

    private void Breath()
    {
        base.Shot(9108, 0, 0, 0, 0, 0 );
    }

    /// <summary>
    /// Shuffles the event ids by sorting on fresh Guids, then fires at up to m_fallMaxNum
    /// BossEffect1 events whose x is not to the right of the boss. The delay grows by 15 frames per
    /// shot, so with a maximum of 5 the shots start at 0, 15, 30, 45 and 60 frames.
    /// </summary>
    private void FallAttack()
    {
        m_fallNowNum = 0;
        int[] eventIds = m_caharaData.m_eventIds;
        int[] iDs      = eventIds.OrderBy( i=> Guid.NewGuid() ).ToArray();

        for( int i = 0; i < iDs.Length; i++ )
        {
            BaseData.EventArrangementData eData 
                = SingletonMonoBehaviour<EventManager>.Instance.GetEventData( iDs[i] );
            if( eData.m_eventType != Constants.EventActionType.BossEffect1 )
                continue;

            if (transform.position.x < eData.m_posX)
                continue;

            int id = 9107;

            int shot = id;
            Vector3 pos   = new Vector3( eData.m_posX, eData.m_posY );
            Quaternion qu = Quaternion.identity;
            // Slots 2 and 3 of the event's object ids are passed unchanged as the shot's two float
            // arguments.
            float a = eData.m_objectIds[2];
            float b = eData.m_objectIds[3];
            int frame     = m_fallNowNum * 15;
            base.Shot(shot, pos, qu, a, b, 0, frame,0);

            m_fallNowNum++;

            if( m_fallNowNum >= m_fallMaxNum )
                break;
        }
        
        
    }

    /// <summary>
    /// The wall breaking runs inside the callback handed to the fade flash; the 120-frame wait then
    /// holds the boss before the next action.
    /// </summary>
    private void WallBreak()
    {
        if( m_state.m_stepNum == 0 )
        {
            SingletonMonoBehaviour<GarraLix.Fade>.Instance.PlayFlash( () =>
            {
                SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllBreak( m_colorType );
            });

            m_time.SetWaitFrame = 120;
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 1 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }
}

/// <summary>
/// A body part that shrinks with each hit and melts at a small enough scale. Snake.Action calls
/// update every frame, and that is the only place the melted state can end.
/// </summary>
public class snakeCollider : EnemyGimmick
{
    [SerializeField]
    private UnityEngine.Transform m_transform;
    /// <summary>
    /// Target scale that the transform eases toward; only its x component is checked against the
    /// melt threshold.
    /// </summary>
    private Vector3 m_targtSclase;

    [SerializeField]
    private int m_damageColliderManagementNumber;
    /// <summary>
    /// True while melted; in this state Damage ignores hits and Snake enables this part's damage
    /// collider.
    /// </summary>
    private bool m_damagePossible;
    private TimeElapsed m_time;

    [SerializeField]
    private float   m_decreaseRate      = 0.2f;

    [SerializeField]
    private int     m_meltingFrame      = 180;

    public int DamageColliderManagementNumber
    {
        get{ return m_damageColliderManagementNumber; }
    }

    public bool IsdamagePossible
    {
        get{ return m_damagePossible; }
    }

    private void Start()
    {
        m_damagePossible    = false;
        m_time              = new TimeElapsed();
        m_targtSclase       = Vector3.one;
    }

    /// <summary>
    /// Scale moves toward the target at one unit per second. After the melt timer runs out, the
    /// target goes back to full size and the part becomes hittable again.
    /// </summary>
    public void update()
    {
        if( m_transform != null )
        {
            m_transform.localScale = Vector3.MoveTowards( m_transform.localScale, m_targtSclase, Time.deltaTime );
        }

        if( m_damagePossible == false )
            return;

        if( m_time.FrameOutCheck() == false )
            return;

        m_damagePossible = false;
        m_targtSclase    = Vector3.one;
    }

    /// <summary>
    /// With rate 0.2 the target goes 1, 0.8, 0.6, 0.4 over three hits; the 0.45 threshold catches
    /// the third hit despite float error. A Fire hit drops the target to 0.1 at once, so it melts
    /// in one hit. Melting fixes the target at 0.1, starts m_meltingFrame and plays a sound. Hits
    /// taken while already melted are refused before any change.
    /// </summary>
    public override bool Damage( Constants.AttributeType attributeType, Vector3 hitPos )
    {
        if( m_damagePossible == true )
            return false;

        m_targtSclase -= new Vector3( m_decreaseRate, m_decreaseRate, m_decreaseRate );


        if( attributeType == Constants.AttributeType.Fire )
        {
            m_targtSclase = new Vector3( 0.1f, 0.1f, 0.1f );
        }

        if( m_targtSclase.x <= 0.45 )
        {
            m_targtSclase = new Vector3( 0.1f, 0.1f, 0.1f );
            m_time.SetWaitFrame = m_meltingFrame;
            m_damagePossible = true;

            GameParameter.playSe( 113, false );
        }

        Effect effect = SingletonMonoBehaviour<EffectManager>.Instance.Create
            ( 1103, transform.position, Quaternion.identity, null, false, 0 );
            
        return base.Damage( attributeType, hitPos );
    }
}
