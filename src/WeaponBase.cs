/*
 * Base for weapons: checkCollision receives contacts and does nothing unless overridden.
 */
using UnityEngine;

public abstract class WeaponBase : MonoBehaviour
{
    protected bool m_isPlayerWeapon;

    public bool IsPlayerWeapon { get { return m_isPlayerWeapon; } }

    public virtual void checkCollision(Collider2D collision)
    {

    }
}
