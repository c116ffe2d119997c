/*
 * Extends Eagle so that its dives alternate between a feint and a real attack. AssaultInit picks
 * the branch and sets the next state, then reuses Eagle's AssaultInformationPreference to set up
 * the dive speeds. Action repeats the base dispatch with a Feint case added. The real attack holds
 * still for one frame at the bottom of its dive, plays the tornado sound and calls Shot(9009)
 * before climbing back, while the feint only dives and climbs.
 */
using UnityEngine;

public class StrongEagle : Eagle
{
	/// <summary>
	/// True right after a feint has been chosen, false after a real dive.
	/// </summary>
	private bool m_doFeint;

    public override void Init()
    {
        base.Init();
        m_doFeint = false;
    }

    protected override void AssaultInit()
    {
        // m_doFeint toggles on every dive (Init resets it), so the first dive after Init is a
        // feint and the dives then alternate.
        bool nextStep = !m_doFeint;
        Vector3 nContactPoint = PlayerController.Instance.PlayerCenterPos;
        // Unlike Eagle's AssaultInit, neither branch calls StopSE(28).
        if (nextStep)
        {
            m_state.SetState(EnemyState.State.Action7);
            m_doFeint = true;
            // Lerping a point with itself yields m_target.position, so the feint aims at the
            // target's own position rather than below the player centre.
            nContactPoint = Vector3.Lerp(m_target.position, m_target.position, 0.5f);
        }
        else
        {
            m_state.SetState(EnemyState.State.Action5);
            m_doFeint = false;
            nContactPoint.y -= 3;
            // Only the real dive raises atk2; the shot step in Assault lowers it again.
            m_anima.Atk2Anime(true);
        }
        AssaultInformationPreference(nContactPoint);
    }

    public override void Action()
    {
        // Same dispatch as Eagle.Action plus the Feint case, so any change to the base switch has
        // to be repeated here.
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
            case ActionType.Feint:
                Feint();
                break;
            case ActionType.Tracking:
                TrackingMove();
                break;
            case ActionType.Escape:
                Escape();
                break;
        }
    }

    protected override void Assault()
    {
        if (m_state.m_stepNum == 0)
        {
            m_speed.y += m_assaultDecelerationValue;

            if (m_speed.y >= m_upward_value_max)
            {
                m_speed.y = m_upward_value_max;
            }

            // On contact, or once y speed stops being negative, x speed is halved and the step
            // counter advances twice, landing on the shot step.
            if (ixnoRia.Collision.CircleCollisionXY(m_transform.position, m_assaultTargetPosition, 2) || m_speed.y >= 0)
            {
                m_state.NextStep();

                m_speed.x /= 2;
                m_state.NextStep();
            }

            UpdatePosition();
            return;
        }

        if(m_state.m_stepNum == 1)
        {
            m_state.NextStep();
            m_time.SetWaitFrame = 10;
            return;
        }

        if(m_state.m_stepNum == 2)
        {
            // Runs for a single frame without moving the eagle: the tornado sound, the shot, the
            // attack timer and atk2 off, then on to the climb.
            PlaySE(GarraLix.Audio.SE_ID.TORNADO);
            base.Shot(9009);
            m_time.SetWaitFrame = m_inAttackWaitFrame;
            m_state.NextStep();
            m_anima.Atk2Anime(false);
            return;
        }

        if (m_state.m_stepNum == 3)
        {
            // Same climb back to the saved height as step 1 of Eagle's Assault.
            m_speed.y += m_assaultDecelerationValue;

            if (m_speed.y >= m_upward_value_max)
            {
                m_speed.y = m_upward_value_max;
            }

            m_speed.x -= m_upward_value;

            if (m_upward_value > 0 && m_speed.x < 0)
            {
                m_speed.x = 0;
            }
            else if (m_upward_value < 0 && m_speed.x > 0)
            {
                m_speed.x = 0;
            }

            if ((!hight && m_savedTemporarilyPosition.y <= m_transform.position.y) ||
                 (hight && m_savedTemporarilyPosition.y >= m_transform.position.y))
            {
                m_transform.position = new Vector3(m_transform.position.x, m_savedTemporarilyPosition.y, m_transform.position.z);
                m_speed = Vector3.zero;
                m_state.SetState(EnemyState.State.Action3);
                m_anima.AtkAnime(false);
            }

            UpdatePosition();
            return;
        }
    }

    private void Feint()
    {
        // The upward increment and its cap are applied on every frame before the step checks, and
        // the eagle moves on every frame.
        m_speed.y += m_assaultDecelerationValue;

        if (m_speed.y >= m_upward_value_max)
        {
            m_speed.y = m_upward_value_max;
        }

		if (m_state.m_stepNum == 0)
        {
            // Uses a contact size of 3.5 rather than the real dive's 2; on contact, x speed is
            // halved and the climb begins.
            if (ixnoRia.Collision.CircleCollisionXY(m_transform.position, m_assaultTargetPosition, 3.5f) || m_speed.y >= 0)
            {
                m_state.NextStep();
                m_speed.x /= 2;
            }
        }
        else if (m_state.m_stepNum == 1)
        {
			// Climbs back as in Assault but without stopping or shooting, ending in Action3 at the
			// saved height.
			m_speed.x -= m_upward_value;

            if (m_upward_value > 0 && m_speed.x < 0)
            {
                m_speed.x = 0;
            }
            else if (m_upward_value < 0 && m_speed.x > 0)
            {
                m_speed.x = 0;
            }

            if ((!hight && m_savedTemporarilyPosition.y <= m_transform.position.y) ||
                 (hight && m_savedTemporarilyPosition.y >= m_transform.position.y))
            {
                m_transform.position = new Vector3(m_transform.position.x, m_savedTemporarilyPosition.y, m_transform.position.z);
                m_speed = Vector3.zero;
                m_state.SetState(EnemyState.State.Action3);
                m_anima.AtkAnime(false);
            }

            
        }

        UpdatePosition();
    }
}
