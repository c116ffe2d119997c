using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 大玉
/// A boulder: it carries the player and, when placed with auto-move, rolls off once the player
/// reaches its trigger area, rumbling until it comes to rest or drops out of the stage.
/// </summary>
public class BigBall : BallBase
{
    /// <summary>
    /// Squared speed under which the ball counts as at rest.
    /// </summary>
    private const float REST_SPEED = 0.01f;

    /// <summary>
    /// Channel of the rolling sound, -1 when silent.
    /// </summary>
    private int m_rollSe = -1;

    /// <summary>
    /// Set once the rolling ball has picked up speed, so the rest check ignores the still start.
    /// </summary>
    private bool m_isRolling;

    /// <summary>
    /// 通常更新処理
    /// </summary>
    public override void update()
    {
        base.update();

        if (m_rollSe == -1)
        {
            return;
        }

        float speed = m_rigidbody.velocity.sqrMagnitude;
        m_isRolling |= REST_SPEED < speed;
        if (!gameObject.activeSelf || (m_isRolling && speed <= REST_SPEED))
        {
            stopRollSe();
        }
    }

    /// <summary>
    /// 再チャレンジ
    /// </summary>
    public override void restart()
    {
        stopRollSe();
        base.restart();
        resetParent();
    }

    /// <summary>
    /// 自動移動開始
    /// </summary>
    protected override void autoMoveStartAction()
    {
        m_isRolling = false;
        m_rollSe = AudioManager.Instance.PlaySe(SE_ID.ROLL_OVER_BALL, true);
    }

    private void stopRollSe()
    {
        if (m_rollSe != -1)
        {
            AudioManager.Instance.StopSe(m_rollSe);
            m_rollSe = -1;
        }
    }
}
