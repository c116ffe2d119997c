/*
 * Passes every contact the damage collider reports on to the weapon assigned in m_weapon.
 */
using UnityEngine;

public class WeaponCollider : DamageCollider
{
    [SerializeField]
    private WeaponBase m_weapon;

    //-------------------------------------------------------------------------
    protected override void checkCollision(Collider2D collision)
    {                           
        m_weapon.checkCollision(collision);
    }
}
