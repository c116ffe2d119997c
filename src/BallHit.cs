using UnityEngine;

/// <summary>
/// 球当たり判定
/// </summary>
public class BallHit : MonoBehaviour
{
    /// <summary>
    /// 当たっているか
    /// </summary>
    private bool m_hit = false;

    /// <summary>
    /// 当たっているかどうか
    /// </summary>
    public bool IsHit()
    {
        // This is true from the moment a Player-layer object enters the collision until it leaves.
        return this.m_hit;
    }

    /// <summary>
    /// 当たった時
    /// </summary>
    /// <param name="collision">当たった対象</param>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only objects on the Player layer set the hit flag.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            this.m_hit = true;
        }
    }

    /// <summary>
    /// 離れた時
    /// </summary>
    /// <param name="collision">離れた対象</param>
    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // A single Player exit clears the flag, even if another Player-layer collider is still
            // touching.
            this.m_hit = false;
        }
    }
}
