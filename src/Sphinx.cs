/*
 * Runs a boss with three action tables that are swapped as its HP falls, and with eyes that
 * alternate between a shielded and an open period on a timer. Action updates the eyes first, then
 * advances the current attack: hieroglyph shots at random event points, lances fired at the
 * player, a sweeping head beam, or summoning. The three lance effects are created in Init, then
 * moved by coroutines during BitAttack. While the eyes are shut, damage absorbs every hit. HP
 * checks after each hit move the state to the next phase table, and dead cleans up summons and
 * lances.
 */
using System;
using System.Linq;
using UnityEngine;
using GarraLix.Audio;

public class Sphinx : EnemyBase
{
    private enum ActionType
    {
        Attack,
        BitAttack,
        Beam,
        Summon,
    }

    [SerializeField]
    private ActionType[]            m_Test        = null;

    /// <summary>
    /// Table 0; phase 2 and phase 3 tables below take over at m_phase2HPRate and m_phase3HPRate.
    /// </summary>
    [SerializeField]
    private ActionType[]                m_actionList            = null;
    [SerializeField]
    private ActionType[]                m_actionListPhase2      = null;
    [SerializeField]
    private ActionType[]                m_actionListPhase3      = null;

   
    /// <summary>
    /// Maximum hieroglyph targets picked per Attack; fewer are used if fewer BossEffect1 events
    /// exist.
    /// </summary>
    [SerializeField]
    private int                         m_hieroGlyphNum         = 6;
    [SerializeField]
    private float                       m_hieroAttackAfetrFrame = 120;
    [SerializeField]
    private int                         m_hieroAttackInterval   = 60;


    [SerializeField]
    private float                       m_summonAfetrFrame      = 120;

    [SerializeField]
    private float                       m_lanceAttackAfetrFrame     = 120;
    [SerializeField]
    private float                       m_lanceAttackInterval       = 120;
    private int                         m_count                     = 0;
    [SerializeField]
    private int                         m_lanceShotNum              = 6;
    /// <summary>
    /// Queue of event ids still to be hit by the current hieroglyph attack, consumed from the
    /// front.
    /// </summary>
    private System.Collections.Generic.List<int>            m_point         = null;

    [SerializeField]
    private Transform[]                 m_lanceEffectPoint      = null;
    /// <summary>
    /// Raised positions the lances fly to during BitAttack; the Defo array holds their resting
    /// world positions.
    /// </summary>
    private Vector3[]                   m_lanceEffectMovePoint  = null;
    private Vector3[]                   m_lanceEffectDefoPoint  = null;
    private Effect[]                    m_lanceEffects          = null;
    private int                         m_nowLanceShotNum       = 0;
    private int                         m_nowLanceShotIndex     = 0;
    [SerializeField]
    private Eyes[]                      m_eyes                  = null;

    /// <summary>
    /// Both durations are in seconds and are turned into frames by multiplying by 60, so the
    /// defaults give 480 shielded frames and 300 open frames.
    /// </summary>
    [SerializeField]
    private float                       m_invincibleTime        = 8.0f;
    [SerializeField]
    private float                       m_attackableTime        = 5.0f;

    /// <summary>
    /// Start and end euler angles for the beam sweep, set in Init.
    /// </summary>
    private Vector3[]                   m_shotAngle             = null;

    [SerializeField]
    private float                       m_phase2HPRate          = 0.6f;
    [SerializeField]
    private float                       m_phase3HPRate          = 0.3f;
    private Bullet                      m_bullet                = null;
    private bool                        m_invincible            = false;
    private TimeElapsed                 m_invincibleTimer       = null;
    [SerializeField]
    private FlashControl                m_flashControl          = null;

    /// <summary>
    /// Beam sweep progress from 0 to 1, plus the last place a ground effect was dropped.
    /// </summary>
    private float                       m_timeCount             = 0.0f;
    private Vector3                     m_oldEffectPos          = Vector3.zero;
    private Effect                      m_ef                    = null;

    /// <summary>
    /// Requires at least three lance points, since indexes 0 to 2 are read directly. Lance 0 rises
    /// 15, lances 1 and 2 rise 20 and spread 7 outward. The eye timer starts on the open period
    /// with m_invincible false.
    /// </summary>
    public override void Init()
    {
        base.Init();

        if( m_summon == null )
        {
            m_summon = new Summon();
            m_summon.InitFromEvent( m_caharaData.m_eventIds );
        }

        m_point = new System.Collections.Generic.List<int>();
        m_state.AddTable(Array.ConvertAll(m_actionList, e => (EnemyState.State)e));
        m_state.AddTable(Array.ConvertAll(m_actionListPhase2, e => (EnemyState.State)e));
        m_state.AddTable(Array.ConvertAll(m_actionListPhase3, e => (EnemyState.State)e));
        m_state.SwitchTable(0, true);

        m_isBoss                = true;
        m_isRevive              = false;

        CreateLance();

        m_lanceEffectDefoPoint = new Vector3[m_lanceEffectPoint.Length];
        for( int i = 0; i < m_lanceEffectDefoPoint.Length; i++ )
        {
            m_lanceEffectDefoPoint[i]       = m_lanceEffectPoint[i].position;
        }
        m_lanceEffectMovePoint = new Vector3[m_lanceEffectPoint.Length];

        Vector3 pos = m_lanceEffectPoint[0].position;
        pos.y += 15;
        m_lanceEffectMovePoint[0] = pos;

        pos = m_lanceEffectPoint[1].position;
        pos.x += 7;
        pos.y += 20;
        m_lanceEffectMovePoint[1] = pos;

        pos = m_lanceEffectPoint[2].position;
        pos.x -= 7;
        pos.y += 20;
        m_lanceEffectMovePoint[2] = pos;

        m_shotAngle = new Vector3[2];
        m_shotAngle[0] = new Vector3( 25, 90, 0 );
        m_shotAngle[1] = new Vector3( 155, 90, 0 );

        m_invincible = false;
        m_invincibleTimer = new TimeElapsed();
        m_invincibleTimer.SetWaitFrame = m_attackableTime * 60.0f;
    }

    /// <summary>
    /// The boss counts as on screen if any eye or the main transform is inside the camera.
    /// </summary>
    protected override void UpdateInCamera()
    {
        m_inCamera = false;

        for( int i = 0; i < m_eyes.Length; i++ )
        {
            if( SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOut( m_eyes[i].transform.position ) )
                continue;

            m_inCamera = true;
            break;
        }

        if( SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOut( m_transform.position ) == false )
            m_inCamera = true;
    }

    public override void Action()
    {

        EyesUpdate();
     
        switch ( (ActionType)m_state.NowState )
        {
        case ActionType.Attack:
            Attack();
            break;
        case ActionType.BitAttack:
            BitAttack();
            break;
        case ActionType.Beam:
            Beam();
            break;
        case ActionType.Summon:
            SummonAction();
            break;
        }
    }

    /// <summary>
    /// When the timer runs out the shield flag flips and the timer is rearmed for the new period,
    /// so it cycles 300 open, 480 shut, 300 open frames with the defaults. Eyes are told to close
    /// while shielded and are updated every frame.
    /// </summary>
    private void EyesUpdate()
    {
        if( m_invincibleTimer.FrameOutCheck() == true )
        {
            m_invincible = m_invincible ? false : true;
            m_invincibleTimer.SetWaitFrame = 
                m_invincible ? 
                    m_invincibleTime  * 60.0f: 
                    m_attackableTime * 60.0f;

            for( int i = 0; i < m_eyes.Length; i++ )
                m_eyes[i].Close = m_invincible;
        }

        for( int i = 0; i < m_eyes.Length; i++ )
        {
            m_eyes[i].update();
        }

    }

    /// <summary>
    /// Step 0 picks the targets and shows the first warning. Step 1 fires at the front target every
    /// interval and warns at the next one. For example, 6 targets at interval 60 fire at 60, 120
    /// and on up to 360 frames. When the queue is empty the cooldown runs, then NextAction.
    /// </summary>
    private void Attack()
    {
        if( m_state.m_stepNum == 0 )
        {
            SingletonMonoBehaviour<EffectManager>.Instance.Create
                ( 1096, new Vector3( m_shotPosition.position.x, m_shotPosition.position.y, 0 ), Quaternion.identity );

            m_time.SetWaitFrame = m_hieroAttackInterval;
            m_state.NextStep();
            
            PlaySE( SE_ID.SPHINX_EYE_LIGHT, false);

            SetShotPoint( Constants.EventActionType.BossEffect1, m_hieroGlyphNum );
            PreHieroglyph();
        }
        else if( m_state.m_stepNum == 1 )
        {
            if(m_time.FrameOutCheck())
            {
                m_time.SetWaitFrame = m_hieroAttackInterval;
                Hieroglyph();
                PreHieroglyph();
            }

            // Checked every frame, so the step ends on the frame after the last shot empties the
            // queue.
            if( m_point.Count <= 0)
                m_state.NextStep();
        }
        else if( m_state.m_stepNum == 2 )
        {
            m_time.SetWaitFrame = m_hieroAttackAfetrFrame;
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 3 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }

    private void SummonAction()
    {
        if( m_state.m_stepNum == 0 )
        {
            m_anima.AtkAnime(true);
            PlaySE( SE_ID.SPHINX_INDIGNATION, false);
            m_time.SetWaitFrame = 30;
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 1 )
        {
            // Spawns from every event of this character; the summons are removed again in dead.
            m_summon.SummoningFromAllEventData(m_caharaData.m_eventIds );
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 2 )
        {
            m_time.SetWaitFrame = m_summonAfetrFrame;
            m_state.NextStep();
        }
        else if( m_state.m_stepNum == 3 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
                m_anima.AtkAnime(false);
            }
        }
    }

    /// <summary>
    /// Step 0 starts the lance spin-and-rise coroutine and waits 120 frames. Step 1 fires one lance
    /// per interval, cycling through the lance points. Steps 2 and 3 wait, then send the lances
    /// home and move on.
    /// </summary>
    private void BitAttack()
    {
        if( m_state.m_stepNum == 0 )
        {
            m_state.NextStep();
            StartCoroutine( MoveLance() );
            m_time.SetWaitFrame = 120;
            m_nowLanceShotNum = 0;
            m_nowLanceShotIndex = 0;
        }
        else if( m_state.m_stepNum == 1 )
        {
            if( m_time.FrameOutCheck())
            {
                BulletManager.Data data;
                data = new BulletManager.Data();
                data.SetTargetType( BulletManager.TaegetType.Player );
                data.m_atk = AttackInfo.AttackData.m_atk;

                // Each lance starts two floor heights above the player and aims at a point 0.75
                // floor above the player's center. Lances 1 and 2 start one floor width to the
                // side and aim half a width (±2) off center. Their pitch is reduced by 20.
                Vector3 pos2 = PlayerController.Instance.PlayerCenterPos;
                Vector3 pos1 = PlayerController.Instance.PlayerCenterPos;
                Vector3 rot  = m_lanceEffectPoint[m_nowLanceShotIndex].eulerAngles;

                pos2.y += StageFloorDB.FLOOR_ONE_HEIGHT * 0.75f;

                if( m_nowLanceShotIndex == 0 )
                {
                    pos1.y   += StageFloorDB.FLOOR_ONE_HEIGHT * 2;
                }
                else if( m_nowLanceShotIndex == 1 )
                {
                    pos1.x += StageFloorDB.FLOOR_ONE_WIDTH;
                    pos1.y   += StageFloorDB.FLOOR_ONE_HEIGHT * 2;
                    pos2.x   += StageFloorDB.FLOOR_ONE_WIDTH / 2 - 2;
                    rot.x    -= 20;
                }
                else if( m_nowLanceShotIndex == 2 )
                {
                    pos1.x -= StageFloorDB.FLOOR_ONE_WIDTH;
                    pos1.y   += StageFloorDB.FLOOR_ONE_HEIGHT * 2;
                    pos2.x   -= StageFloorDB.FLOOR_ONE_WIDTH / 2 + 2;
                    rot.x    -= 20;
                }

                data.m_priorStartPosition = pos1;
                data.m_priorGoalPosition  = pos2;

                SingletonMonoBehaviour<BulletManager>.Instance.Create
                    ( 9113, data, data.m_priorStartPosition, 
                      Quaternion.Euler( rot ), m_target );

                m_nowLanceShotNum++;
                m_nowLanceShotIndex++;

                // With 3 points and 6 shots the order is 0, 1, 2, 0, 1, 2.
                if( m_nowLanceShotIndex >= m_lanceEffectPoint.Length )
                {
                    m_nowLanceShotIndex = 0;
                }

                m_time.SetWaitFrame = m_lanceAttackInterval;
            }
            else
            {
                // Only tested on frames where no shot fires, so the step ends one frame after the
                // last shot.
                if( m_nowLanceShotNum >= m_lanceShotNum )
                {
                    m_state.NextStep();
                }
            }
        }
        else if( m_state.m_stepNum == 2 )
        {
            m_state.NextStep();
            m_time.SetWaitFrame = m_lanceAttackAfetrFrame;
        }
        else if( m_state.m_stepNum == 3 )
        {
            if( m_time.FrameOutCheck())
            {
                StartCoroutine( ComeBackMoveLance() );

                // The return coroutine keeps running after the action ends.
                m_state.NextAction();
            }
        }
    }

    /// <summary>
    /// Step 0 shows the charge effect and resets the sweep. Step 1 points the head at the start
    /// angle and fires the beam bullet. Step 2 sweeps the head to the end angle over about three
    /// seconds. Along the way it drops a ground effect wherever the ray hits Stage, if that point
    /// is at least one unit from the last one. Step 3 waits before NextAction.
    /// </summary>
    private void Beam()
    {
        
        if( m_state.m_stepNum == 0 )
        {
            m_state.NextStep();
            Effect ef = SingletonMonoBehaviour<EffectManager>.Instance.Create
                ( 1115, new Vector3( m_shotPosition.position.x, m_shotPosition.position.y, 0 ), m_shotPosition.rotation, null, true, 230, false );
            ef.SetSize(2, ParticleSystemScalingMode.Local);
            m_time.SetWaitFrame = 50;
            PlaySE( SE_ID.SPHINX_HEAD_LASER_RESERVOIR, false);
            m_timeCount  = 0;
            m_oldEffectPos  = Vector3.zero;
        }
        else if( m_state.m_stepNum == 1 )
        {
            if( m_time.FrameOutCheck())
            {
                m_state.NextStep();
                m_shotPosition.eulerAngles = m_shotAngle[0];
                Shot( 9114, m_shotPosition );

                m_time.SetWaitFrame = 90;
                m_time.SetWaitFrame = 10;

                Vector3 pos = ixnoRia.Collision.GetRayHitPos
                    ( m_shotPosition.position, m_shotAngle[0].normalized, 50, "Stage" );
            }
        }
        else if( m_state.m_stepNum == 2 )
        {
            if( m_time.FrameOutCheck())
            {
                // Dividing deltaTime by 3 makes m_timeCount reach 1.0 after three seconds, which
                // also ends the step.
                m_timeCount             += Time.deltaTime / 3.0f;
                m_shotPosition.eulerAngles 
                    = Vector3.Lerp( m_shotAngle[0], m_shotAngle[1], m_timeCount );
               
                Vector3 forward = m_shotPosition.forward;
                // The forward vector is flattened to the XY plane so the ray stays on the 2D
                // stage.
                forward.z = 0;
                Vector3 pos = ixnoRia.Collision.GetRayHitPos
                    ( m_shotPosition.position, forward, 50, "Stage" );
                
                if( Vector2.Distance( m_oldEffectPos, pos ) >= 1.0f )
                {
                    SingletonMonoBehaviour<EffectManager>.Instance.Create
                        ( 1117, pos, Quaternion.identity );
                    m_oldEffectPos = pos;
                }

                if( m_timeCount >= 1.0f )
                {
                    m_state.NextStep();
                }
            }
        }
        else if( m_state.m_stepNum == 3 )
        {
            if(m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }

    

    /// <summary>
    /// Shuffles the character's event ids by sorting on new Guids and keeps the first num whose
    /// type matches. If fewer match, every match is kept.
    /// </summary>
    private void SetShotPoint( Constants.EventActionType type, int num )
    {
        m_point.Clear();

        int[] eventIds = m_caharaData.m_eventIds;
        int[] iDs      = eventIds.OrderBy( i=> Guid.NewGuid() ).ToArray();
        for( int i = 0; i < iDs.Length; i++  )
        {
            BaseData.EventArrangementData eData 
                = SingletonMonoBehaviour<EventManager>.Instance.GetEventData( iDs[i] );
            if( type == eData.m_eventType )
            {
                m_point.Add( iDs[i] );
            }

            if( m_point.Count == num )
                break;
        }
    }

    /// <summary>
    /// Fires at the front target and always removes it, even when its type is not BossEffect1.
    /// </summary>
    private void Hieroglyph()
    {
        BaseData.EventArrangementData eData 
            = SingletonMonoBehaviour<EventManager>.Instance.GetEventData( m_point[0] );

        if( eData.m_eventType == Constants.EventActionType.BossEffect1 )
        {
            Shot( 9103, new Vector3( eData.m_posX, eData.m_posY ), Quaternion.identity, 0, 0,0);
        }

        m_point.RemoveAt( 0 );
    }

    /// <summary>
    /// The warning effect is given m_hieroAttackInterval as its last argument, the same gap Attack
    /// waits before firing there.
    /// </summary>
    private void PreHieroglyph()
    {
        if( m_point.Count <= 0 )
            return;

         BaseData.EventArrangementData eData 
            = SingletonMonoBehaviour<EventManager>.Instance.GetEventData( m_point[0] );

        if( eData.m_eventType == Constants.EventActionType.BossEffect1 )
        {
            Effect ef = SingletonMonoBehaviour<EffectManager>.Instance.Create( 1126, new Vector3( eData.m_posX, eData.m_posY ), Quaternion.identity, null, true, m_hieroAttackInterval );
            ef.SetSize( 1.5f, ParticleSystemScalingMode.Hierarchy);
        }

    }

    /// <summary>
    /// While shielded, hits are refused with a shield sound and an effect at the player's weapon
    /// tip. Otherwise damage applies and phases are checked in order. A single hit dropping HP from
    /// above 0.6 to below 0.3 only reaches phase 1; the next damaging hit moves it to phase 2.
    /// </summary>
    public override bool damage( Attak.AttackData attackData )
    {
        if( m_invincible == true )
        {
            PlaySE( SE_ID.SHIELD, false);
            SingletonMonoBehaviour<EffectManager>.Instance.Create
                    ( 1101, PlayerController.Instance.MainWeaponTipPos, Quaternion.identity );

            return false;
        }

        bool ret = base.damage( attackData );

        if( m_hp.Rate() <= m_phase2HPRate && m_state.MatchesPhase(0) )
        {
            m_state.NextPhase();
            m_state.SwitchTable( 1, false);
        }
        else if( m_hp.Rate() <= m_phase3HPRate && m_state.MatchesPhase(1))
        {
            m_state.NextPhase();
            m_state.SwitchTable( 2, false);
        }

        return ret;
    }

    /// <summary>
    /// Swaps in m_flashControl as the flash used by base.dead, after removing summons and any lance
    /// effects still alive.
    /// </summary>
    protected override void dead()
    {
        m_summon.KillAll();
        m_flash = m_flashControl;
        for( int i = 0; i < m_lanceEffects.Length; i++ )
        {
            if( m_lanceEffects[i] != null )
                m_lanceEffects[i].Discard();
        }

        base.dead();
    }

    /// <summary>
    /// The array is only allocated the first time; each lance is placed at its point's world
    /// position and z, and scaled to 0.3.
    /// </summary>
    private void CreateLance()
    {
        if( m_lanceEffects == null )
            m_lanceEffects = new Effect[m_lanceEffectPoint.Length];

        for( int i = 0; i < m_lanceEffectPoint.Length; i++ )
        {
            Effect lance 
            = SingletonMonoBehaviour<EffectManager>.Instance.Create(
                1095, 
                m_lanceEffectPoint[i].position, 
                m_lanceEffectPoint[i].rotation,
                null,
                true,
                0,
                false
                );

            lance.ChangeZCoordinate( m_lanceEffectPoint[i].position.z );
            lance.SetLocalPosition( m_lanceEffectPoint[i].position );
            lance.SetSize( 0.3f, ParticleSystemScalingMode.Hierarchy );
            m_lanceEffects[i] = lance;
        }
    }

    private void DeleteLance()
    {
        for( int i = 0; i < m_lanceEffects.Length; i++ )
        {
            m_lanceEffects[i].Discard();
        }
    }

    /// <summary>
    /// Lerp clamps its factor to 1, so with 4 × time each lance finishes two full turns after 0.25
    /// seconds. The loop still runs a full second before the rise starts, and the rise likewise
    /// reaches its target at 0.25 seconds.
    /// </summary>
    private System.Collections.IEnumerator MoveLance()
    {
        float time = 0.0f;
       
        while(true)
        {
            time += Time.deltaTime;
            for( int i = 0; i < m_lanceEffects.Length; i++ )
            {
                Vector3 begin  = m_lanceEffectPoint[i].eulerAngles;
                Vector3 after = begin;
                after.z += 720.0f;
                m_lanceEffects[i].transform.eulerAngles = Vector3.Lerp( begin, after, 4.0f * time );
            }

            if( time >= 1.0f )
                break;

            yield return new WaitForEndOfFrame();
        }

        time = 0.0f;
        PlaySE( SE_ID.WARP_WHEN_COME_DOOR, false);
        while(true)
        {
            time += Time.deltaTime;
            for( int i = 0; i < m_lanceEffects.Length; i++ )
            {
                m_lanceEffects[i].SetLocalPosition( 
                    Vector3.Lerp( m_lanceEffectDefoPoint[i], m_lanceEffectMovePoint[i], 4.0f * time ) );
            }

            if( time >= 1.0f )
                break;

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Mirror of the rise in MoveLance: lerps from the raised points back to the resting points,
    /// arriving at 0.25 seconds and ending after one second.
    /// </summary>
    private System.Collections.IEnumerator ComeBackMoveLance()
    {
        float time = 0.0f;
        while(true)
        {
            time += Time.deltaTime;
            
            for( int i = 0; i < m_lanceEffects.Length; i++ )
            {
                m_lanceEffects[i].SetLocalPosition( 
                    Vector3.Lerp( m_lanceEffectMovePoint[i], m_lanceEffectDefoPoint[i], 4.0f * time ) );
            }

            if( time >= 1.0f )
                break;

            yield return new WaitForEndOfFrame();
        }
    }
}
