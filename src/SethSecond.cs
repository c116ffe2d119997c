/*
 * Runs a floating second-form boss that drifts sideways while bobbing on a sine wave, and
 * alternates between a single shot and a volley of shots. Action moves the body on every call
 * before dispatching on the current state, so movement continues during attacks. A looping
 * floating sound starts in Init; dead stops it along with any charge sound still playing.
 */
using GarraLix.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SethSecond : EnemyBase
{
    /// <summary>
    /// These values are cast to and from EnemyState.State, so the order must match the state
    /// values.
    /// </summary>
    private enum ActionType
    {
        ShotAttack,
        MultipleShotAttack,
        Move,
    }

    [SerializeField]
    float m_tentacleWaitFrame = (30);
    [SerializeField]
    int m_shotWaitFrame = (60 * 3);      // エフェクト出すために3秒待ち


    // 攻撃を飛ばす右側の場所
    [SerializeField]
    Transform[] m_rigtShotPos;
    // 攻撃を飛ばす左側の場所
    [SerializeField]
    Transform[] m_leftShotPos;
    // 攻撃を飛ばす中心の場所
    [SerializeField]
    Transform[] m_centerShotPos;
    // 撃つ方向のリスト　一度左右セットで使用したら別のを使うように
    private Transform[] m_nowShotPos;

    // outlist
    [SerializeField]
    ActionType[] m_tList;

    // アクションリスト
    [SerializeField]
    ActionType[] m_actionList;

    // 使用しているエフェクトのリスト
    List<Effect> m_effectList;

    int m_shotCount;
    float m_count;
    bool m_shotRight;

    int m_plsyedChageSENum;
    int m_plsyedMoveENum;
    Effect m_effect;


    // 初期化
    protected override void Start()
    {
        base.Start();

        // 空中に浮くので落下狩りから無視する
        BattleManager.Instance.removeFallAreaChara(this);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Init()
    {
        base.Init();

        m_effectList = new List<Effect>();
        m_state.AddTable(Array.ConvertAll(m_actionList, e => (EnemyState.State)e));

        m_isBoss = true;
        m_isRevive = false;
        m_isAutoDisappear = false;
        m_state.SwitchTable(0, true);
        m_speed.x = 0.6f;
        m_count = 0;
        this.SetDistance = 20.0f;
        // The index is kept so dead can stop the loop.
        m_plsyedMoveENum = PlaySE(SE_ID.SETH_FLOATING, true);
    }

    /// <summary>
    /// 行動
    /// </summary>
    public override void Action()
    {
        Move();

        switch ((ActionType)m_state.NowState)
        {
            case ActionType.ShotAttack:
                Shot();
                break;

            case ActionType.MultipleShotAttack:
                MultipleShot();
                break;

            default:

                break;
        }
    }

    /// <summary>
    /// m_count rises by 0.7 per call. The vertical speed sin(pi/60 * m_count) completes a cycle
    /// every 120 units, about 171 calls. Once m_count passes 480, after about 686 calls, the
    /// horizontal speed flips sign and the wave restarts from 0.
    /// </summary>
    private void Move()
    {
        m_count += 0.7f;
        m_speed.y = Mathf.Sin((((float)Math.PI / 60.0f) * m_count)) * 1.0f;
        if (m_count > 60 * 8)
        {
            m_speed.x *= -1;
            m_count = 0;
        }
        UpdatePosition();
    }

    private void MultipleShot()
    {
        // Picks the right or left position set from Right(), or the center set when the target is
        // within 5.0. Then fires one bullet from each position and waits 65 frames, then for the
        // animation end, then m_tentacleWaitFrame.
        if (m_state.m_stepNum == 0)
        {
            m_shotRight = !Right();
            m_anima.Atk2Anime(!m_shotRight);
            m_anima.Atk3Anime(m_shotRight);
            m_effectList.Clear();

            var nextShotPos = m_shotRight ? m_rigtShotPos : m_leftShotPos;
            if (IsNearTarget(5.0f))
            {
                nextShotPos = m_centerShotPos;
            }

            // Ordering by fresh Guids gives a shuffled copy of the chosen set.
            m_nowShotPos = nextShotPos.OrderBy(i => System.Guid.NewGuid()).ToArray();

            m_time.SetWaitFrame = (60) + 5;
            // Looping sound; step 1 stops it through the stored index.
            m_plsyedChageSENum = PlaySE(SE_ID.BULLET_FROM_SETH_HAND,true);
            // シール前から出てる
            for (int i = 0; i < m_nowShotPos.Length; i++)
            {
                Shot(9102, m_nowShotPos[i]);
            }
            m_shotRight = m_shotRight ? false : true;
            m_state.NextStep();
        }
        // Plain if, so step 1 is also checked on the call where step 0 finishes.
        if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            StopSE(m_plsyedChageSENum);
            m_shotRight = m_shotRight ? false : true;
            m_state.NextStep();
            m_anima.Atk2Anime(false);
            m_anima.Atk3Anime(false);
        }
        else if (m_state.m_stepNum == 2)
        {
            if (!m_anima.EndAnima(true))
            {
                return;
            }
            m_state.NextStep();
            m_time.SetWaitFrame = m_tentacleWaitFrame;
        }
        else if (m_state.m_stepNum == 3)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextAction();
        }
    }

    private void Shot()
    {
        // Fires one bullet turned sideways by yaw: -90 when Right() is true, 90 otherwise.
        if (m_state.m_stepNum == 0)
        {
            Action action = null;
            m_plsyedChageSENum = PlaySE(SE_ID.SETH_GUIDANCE_CHARGE, true);
            Vector3 shotAngle = m_shotPosition.eulerAngles;
            shotAngle.y = Right() ? -90 : 90;
            m_shotPosition.eulerAngles = shotAngle;
            Bullet bullet = Shot(9116, m_shotPosition);
            // On hit, reverses the camera for 10 and plays a flip ripple at the bullet. This
            // happens only when no reverse is already running, so a second hit does not restart
            // it.
            action = () =>
            {
                if (!CameraManager.Instance.isEventReverse())
                {
                    CameraManager.Instance.setEventReverse(10.0f);
                    RippleEffect.Instance.Play(RippleEffect.PlayType.Flip, bullet.m_transform.position, Color.white, 1.0f, 0.5f, 2.0f);
                }
            };
            bullet.SetHitAction(action);
            // 90 frames.
            m_time.SetWaitFrame = (60 * 1.5f); // シール前から出てる 
            m_anima.AtkAnime(true);
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            StopSE(m_plsyedChageSENum);

            m_state.NextStep();

            // The wait starts here, before step 2 waits on the animation, so step 3 waits only for
            // whatever remains of it.
            m_time.SetWaitFrame = m_shotWaitFrame;
            m_anima.AtkAnime(false);
        }
        else if (m_state.m_stepNum == 2)
        {
            if (!m_anima.EndAnima(true))
            {
                return;
            }
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 3)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextAction();
        }
    }

    /// <summary>
    /// 死亡処理
    /// </summary>
    protected override void dead()
    {
        // Stops both stored looping sounds before the base cleanup.
        StopSE(m_plsyedMoveENum);
        StopSE(m_plsyedChageSENum);
        if (m_effect != null)
        {
            m_effect.Discard();
        }
        base.dead();
    }
}
