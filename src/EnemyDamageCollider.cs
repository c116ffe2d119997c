/*
 * Keeps a set of inspector-assigned 2D damage colliders together with a parallel array that
 * records each collider's intended enabled state. Init fills that array. The Change and Active
 * methods set a collider and its record together. DisableDamageColision turns colliders off
 * without touching the record, so UndoDamageColision can later restore the recorded states.
 */
using UnityEngine;
using System.Linq;

public class EnemyDamageCollider : MonoBehaviour
{
    [SerializeField]
    private Collider2D[] m_damageCollider;

    /// <summary>
    /// One recorded state per collider, in the same index order. It stays null until Init runs with
    /// a non-empty collider array, so Init must be called before any method that writes to it or
    /// reads from it.
    /// </summary>
    private bool[] m_enableCollistions;

    public int GetDamageColliderNum { get { return m_damageCollider.Length; } }

    /// <summary>
    /// Init
    /// </summary>
    public void Init()
    {
        if (m_damageCollider != null && m_damageCollider.Length > 0)
        {
            // Every collider starts recorded as enabled, whatever its actual enabled flag is at
            // this point.
            m_enableCollistions = Enumerable.Repeat(true, m_damageCollider.Length).ToArray();
        }
    }


    public void ChangeDamageCollider(bool active)
    {
        if (m_damageCollider.Length <= 0)
        {
            return;
        }
        for (int i = 0; i < m_damageCollider.Length; i++)
        {
            m_damageCollider[i].enabled = active;
            m_enableCollistions[i] = active;
        }
    }

    public void ActiveDamageColliderOne(int num)
    {
        if (m_damageCollider.Length <= 0)
        {
            return;
        }
        bool active = false;
        for (int i = 0; i < m_damageCollider.Length; i++)
        {
            // Exactly one collider ends up enabled. For example, num 1 with three colliders gives
            // false, true, false. A num outside 0 to Length-1 disables them all.
            active = num == i;
            m_enableCollistions[i] = active;
            m_damageCollider[i].enabled = active;
        }
    }

    public void ChangeDamageColliderOne(int num, bool active)
    {
        if (m_damageCollider.Length <= 0)
        {
            return;
        }
        if (num<0 || num >= m_damageCollider.Length)
        {
            return;
        }
        m_enableCollistions[num] = active;
        m_damageCollider[num].enabled = active;
    }


    public void DisableDamageColision()
    {
        if (m_damageCollider.Length <= 0)
        {
            return;
        }
        for (int i = 0; i < m_damageCollider.Length; i++)
        {
            if (!m_damageCollider[i].enabled)
            {
                continue;
            }
            // Only the collider is switched off. The recorded state is kept so UndoDamageColision
            // can bring it back.
            m_damageCollider[i].enabled = false;
        }
    }

    public void UndoDamageColision()
    {
        if (m_damageCollider.Length <= 0)
        {
            return;
        }
        for (int i = 0; i < m_damageCollider.Length; i++)
        {
            // Restores whatever state the Change or Active methods last set, or true if only Init
            // has run.
            m_damageCollider[i].enabled = m_enableCollistions[i];
        }
    }

}
