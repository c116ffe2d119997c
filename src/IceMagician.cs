/*
 * Ice magician that drops its spell from five units above the target and removes it when the
 * player warps.
 */
using UnityEngine;

/// <summary>
/// 氷を扱う骸
/// </summary>
public class IceMagician : Magician
{
    /// <summary>
    /// 氷を溜め込む
    /// </summary>
    protected override void ShotMagic()
    {
        Vector3 pos = m_target.position;
        pos.y += 5f;

        m_chageEffect.Discard();

        m_bullet = Shot(9008, pos, Quaternion.identity);
    }

    /// <summary>
    /// プレイヤーがワープしたときの通知を受け取る
    /// bulletを消す
    /// </summary>
    public override void PlayerWarpNotification()
    {
        // Removes any pending ice spell so it cannot land after a warp.
        if (m_bullet != null && m_bullet.gameObject != null)
        {
            m_bullet.Disappear();
        }
    }
}
