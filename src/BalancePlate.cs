/*
 * Counts the baggage resting on one scale plate as its weight. A trigger enter adds a collider
 * once and raises the weight by one, and a trigger exit removes it and lowers the weight by one.
 * The per-frame update drops colliders that stopped reporting contact, so bodies that vanish
 * without an exit stop counting. The Weight setter replaces the count and clears both lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class BalancePlate : MonoBehaviour
{
    private float m_weight = 0;

    /// <summary>
    /// Set by any stay or enter report; the cleanup pass runs only after such a report unless
    /// forced.
    /// </summary>
    private bool m_checkActually = false;

    /// <summary>
    /// Rigidbodies reported by stay or enter since the last cleanup pass; each pass ends by
    /// clearing it.
    /// </summary>
    private List<Rigidbody2D> m_actuallyBaggages = new List<Rigidbody2D>();

    /// <summary>
    /// Colliders currently counted in m_weight, one unit each.
    /// </summary>
    private List<Collider2D> m_probablyBaggages = new List<Collider2D>();

    public float Weight
    {
        get { return m_weight; }
        set
        {
            // 重さを書き換えるときは当たり判定の情報をリセットする
            m_weight = value;
            m_probablyBaggages.Clear();
            m_actuallyBaggages.Clear();
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (isBaggage(collision))
        {
            m_checkActually = true;
            GameParameter.addCollectionCheck(m_actuallyBaggages, collision.attachedRigidbody);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (isBaggage(collision))
        {
            m_checkActually = true;
            GameParameter.addCollectionCheck(m_actuallyBaggages, collision.attachedRigidbody);
            if (GameParameter.addCollectionCheck(m_probablyBaggages, collision))
            {
                changeWeight(true);
            }
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (isBaggage(collision))
        {
            GameParameter.removeCollectionCheck(m_actuallyBaggages, collision.attachedRigidbody);
            if (GameParameter.removeCollectionCheck(m_probablyBaggages, collision))
            {
                changeWeight(false);
            }
        }
    }

    public void update()
    {
        removeCheckBaggagesNotExit(false);
    }

    /// <summary>
    /// 脱存在チェック
    /// </summary>
    /// <param name="force">間をすっ飛ばして強制的にチェックさせたいときはtrue</param>
	public void removeCheckBaggagesNotExit(bool force)
    {
        if ((!m_checkActually) && (!force))
        {
            return;
        }
        m_checkActually = false;
        var removeBaggages = new List<Collider2D>();
        for (int i = 0; i < m_probablyBaggages.Count; i++)
        {
            // A counted collider is dropped when its rigidbody has had no report since the last
            // pass or the collider is disabled. Removal happens in a second loop so the list is
            // not changed while being indexed.
            if ((!m_actuallyBaggages.Contains(m_probablyBaggages[i].attachedRigidbody)) || (!m_probablyBaggages[i].enabled))
            {
                removeBaggages.Add(m_probablyBaggages[i]);
            }
        }
        for (int i = 0; i < removeBaggages.Count; i++)
        {
            m_probablyBaggages.Remove(removeBaggages[i]);
            changeWeight(false);
        }
        m_actuallyBaggages.Clear();
    }

    private bool isBaggage(Collider2D collision)
    {
        // Any rigidbody-backed collider counts unless it is tagged DamageArea.
        return (collision.attachedRigidbody != null) && (collision.tag != "DamageArea");
    }

    private void changeWeight(bool isAdd)
    {
        m_weight += isAdd ? 1f : -1f;
    }


}
