/*
 * A mummy that stays in place, turns toward the player and throws a lance whenever the line of
 * fire and the distance allow. AttackLancerThrow is a four-step loop: aim and check, start the
 * animation, release at m_animaTiming of the clip, then wait for the clip to end and rearm the
 * m_waitFrame cooldown.
 */
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 槍持って攻撃してくる人
/// </summary>
public class LanceMummy : Mummy
{
    [SerializeField]
    private float m_maxAngleOfFire;  //射撃可能な最大射線角度
    [SerializeField]
    private float m_animaTiming = 0.35f;

    float m_shotAngle;               //射撃時の射線角度
    Vector3 m_shotTargetPosition;    //射撃時のターゲットの位置


    public override void Action()
    {
        if (Rotating) return;

        AttackLancerThrow();
    }

    /// <summary>
    /// 投げ槍
    /// </summary>
    private void AttackLancerThrow()
    {
        // プレイヤーに向かって振り向いて待機
        if (m_state.m_stepNum == 0)
        {
            if (LockAtTarget(30))
            {
                m_anima.WalkAnime(true);
            }
            else
            {
                m_anima.WalkAnime(false);
            }

            // 攻撃する
            // プレイヤーとの間に壁があるときは攻撃しない
            if (WallDuringPlayer()) return;

            if (!m_time.FrameOutCheck()) return;
            if (IsNearTarget(2.5f)) return;
            // 射線角度が射撃可能な角度より大きい時はリターン
            m_shotAngle = GetAngleToPlayer();
            // Angles at or beyond ±m_maxAngleOfFire are rejected, and the rest are clamped to at
            // least 10. With a maximum of 45, -20 becomes 10, 30 stays 30, and 50 never fires.
            if (m_shotAngle >= m_maxAngleOfFire || m_shotAngle <= -m_maxAngleOfFire) return;
            // 射線角度(m_shotAngle)を 10~射撃可能な最大射線角度(m_maxAngleOfFire)に丸める
            m_shotAngle = Mathf.Clamp(m_shotAngle, 10, m_maxAngleOfFire);
            if (!TargetRangeInWithIs(SensedRange)) return;

            // 計算通りに弾を飛ばすために射撃時のターゲット位置を保持
            m_moveStart = true;
            // The target position is captured now, so the lance flies toward where the target
            // stood when the throw was decided.
            m_shotTargetPosition = m_target.position;

            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 1)
        {
            m_anima.AtkAnime(true);
            m_state.NextStep();
            m_time.SetWaitFrame = 10;
        }
        // 投げるタイミングまで待つ
        else if (m_state.m_stepNum == 2)
        {
            if (!m_anima.IsAttackAnima()) return;

            if (m_anima.Controller.IsPlayTimeOrMore(m_animaTiming))
            {
                BulletManager.Data bData = new BulletManager.Data();

                bData.m_atk = m_attackInfo.AttackData.m_atk;
                bData.SetTargetType(BulletManager.TaegetType.Player);
                bData.m_angle = m_shotAngle;

                Vector3 pos = m_shotPosition.position;
                // Shifts the release point 0.8 toward the facing side: +0.8 when facing right,
                // -0.8 otherwise.
                pos.x -= (IsRight() ? -0.8f : 0.8f);

                BulletManager.Instance.Create(9004, bData, pos, m_transform.rotation, m_shotTargetPosition);

                m_anima.AtkAnime(false);
                m_state.NextStep();
            }
        }
        else if (m_state.m_stepNum == 3)
        {
            if (!m_anima.EndAnima()) return;

            m_time.SetWaitFrame = m_waitFrame;
            // Back to step 0, whose FrameOutCheck enforces the cooldown before the next throw.
            m_state.m_stepNum = 0;

            m_anima.AtkAnime(false);
        }
    }
}
