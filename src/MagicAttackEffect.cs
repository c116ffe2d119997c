/*
 * When create is called, spawns the configured effect at a parent transform, parented to it, and
 * discards that effect when this object is destroyed.
 */
using UnityEngine;

public class MagicAttackEffect : MonoBehaviour
{

    [SerializeField]
    int m_effectId;
    [SerializeField]
    Transform m_effectParent;

    Effect m_effect;

    public virtual void create()
    { 
        m_effect = EffectManager.Instance.Create(m_effectId, m_effectParent.position, m_effectParent.rotation, m_effectParent, false, 0, false);
    }

    void OnDestroy()
    {
        if (m_effect != null) m_effect.Discard();
    }
}
