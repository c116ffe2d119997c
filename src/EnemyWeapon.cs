/*
 * Enemy weapon that hurts the player on trigger contact. checkCollision passes colliders tagged as
 * damage areas to addCollision. addCollision damages the player with the owning enemy's attack and
 * registers the weapon with BattleManager. A list of colliders already hit blocks repeated damage
 * until refreshCollision clears it. The trigger colliders can be enabled per index with their
 * state recorded, or disabled for a pause and later restored to that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class EnemyWeapon : WeaponBase
{
    private BattleEnemy m_enemy;

    BattleManager m_battleManager;

    bool m_isCauseDamage;
    public bool IsCauseDamage { get { return m_isCauseDamage; } }

    bool[] m_enableCollistions;
    [SerializeField]
    Collider2D[] m_colliderTrrigers = new Collider2D[1];
    List<Collider2D> m_collisions2D = new List<Collider2D>();

    void Awake()
    {
        if (m_colliderTrrigers.Length > 0 && m_colliderTrrigers[0] != null)
        {
            // The recorded states start as all true, and are created only if the first trigger
            // slot is filled.
            m_enableCollistions = Enumerable.Repeat(true, m_colliderTrrigers.Length).ToArray();
        }
    }
    // Use this for initialization
    void Start()
    {
        refreshCollision();
        // Each time the flag turns true it is reset at once, so IsCauseDamage reports a hit only
        // briefly.
        this.ObserveEveryValueChanged(_ => m_isCauseDamage).Where(_ => m_isCauseDamage).Subscribe(m_battleManager =>
        {
            m_isCauseDamage = false;
        }).AddTo(this.gameObject);
    }

    public void setEnemy(BattleEnemy enemy)
    {
        m_enemy = enemy;
    }

    public void enableColision(bool enable)
    {
        for (int i = 0; i < m_colliderTrrigers.Length; i++)
        {
            if (m_colliderTrrigers[i].enabled == enable) continue;
            m_colliderTrrigers[i].enabled = enable;
            m_enableCollistions[i] = m_colliderTrrigers[i].enabled;
        }
    }
    public void enableColision(bool enable, int index)
    {
        // Only the slot equal to index changes; an index outside the array changes nothing.
        for (int i = 0; i < m_colliderTrrigers.Length; i++)
        {
            if (index == i)
            {
                if (m_colliderTrrigers[i].enabled == enable) continue;
                m_colliderTrrigers[i].enabled = enable;
                m_enableCollistions[i] = m_colliderTrrigers[i].enabled;
            }
        }
    }


    public void DisableColision()
    {
        // Leaves the recorded states alone, so UndoColision brings back whatever enableColision
        // last set.
        for (int i = 0; i < m_colliderTrrigers.Length; i++)
        {
            if (!m_colliderTrrigers[i].enabled) continue;
            m_colliderTrrigers[i].enabled = false;
        }
    }

    public void UndoColision()
    {
        for (int i = 0; i < m_colliderTrrigers.Length; i++)
        {
            m_colliderTrrigers[i].enabled = m_enableCollistions[i];
        }
    }

    /// <summary>
    /// 重複を防ぐ
    /// </summary>
    public void refreshCollision()
    {
        m_collisions2D.Clear();
    }

    public override void checkCollision(Collider2D collision)
    {
        if (collision.CompareTag(BattleDefineManager.Instance.DamageAreaTag))
        {
            addCollision(collision);
        }
    }

    void addCollision(Collider2D collider)
    {
        // Skips a collider with no attached rigidbody or one already hit. During an event, no
        // damage is dealt.
        if (!m_collisions2D.Contains(collider) && collider.attachedRigidbody != null)
        {
            if (EventManager.IsInstance && EventManager.Instance.IsEvent) return;
            PlayerController player = PlayerController.Instance;

            // The collider is recorded only when the player actually took damage.
            if (player != null && player.damage(m_enemy.AttackInfo.AttackData))
            {
                EffectManager.Instance.Create(
                    Constants.EffectID.Damage, PlayerController.Instance.PlayerCenterPos, Quaternion.identity, null, false, 0, true);
                m_collisions2D.Add(collider);
                m_isCauseDamage = true;
            }

            // Registration happens after any contact that passed the checks, whether or not damage
            // landed.
            addWeaponCheck();
        }
    }

    void addWeaponCheck()
    {
        if (m_battleManager == null)
        {
            m_battleManager = BattleManager.Instance;
            if (m_battleManager == null) return;
        }
        m_battleManager.addEnemyWeapon(this);
    }
}
