/*
 * Base for battle characters. A character registers with BattleManager while it is alive and holds
 * HP as a NumRange. Its status supplies per-attribute tolerances that turn an attack's power into
 * damage. damage() is the entry point; it calls getDamage and, when the hit is lethal, dead(),
 * which by default runs destroy(). Subclasses override the stop, restart, restart-point and
 * recovery hooks.
 */
using UnityEngine;
using ixnoRia;

public abstract class BattleCharaBase : MonoBehaviour
{
    protected BattleStatusBase m_status = new BattleStatusBase();
    public BattleStatusBase Status
    {
        get { return m_status; }
    }

    protected NumRange m_hp;
    public int HPNow
    {
        get { return (int)m_hp.Now; }
    }
    bool m_isStop = false;
    protected bool isStop
    {
        get { return m_isStop; }
    }
    public virtual void stop()
    {
        m_isStop = true;
    }
    public virtual void restart()
    {
        m_isStop = false;
    }
    public virtual void resetStage()
    {

    }

    public virtual void passRestartPoint()
    {

    }
    public virtual void applyRestartPoint()
    {

    }
    protected bool m_isConvertAtk;
    protected HitStop m_hitStop;
    protected virtual void Start()
    {
        if (!BattleManager.IsInstance) return;
        BattleManager.Instance.addBattleChara(this);
    }
    protected virtual void OnDestroy()
    {
        if (BattleManager.IsInstance)
        {
            BattleManager.Instance.removeBattleChara(this);
        }
    }
    public bool isHPMax()
    {
        return m_hp.IsFull();
    }

    /// <summary>
    /// Returns true only when HP actually dropped. A tolerance of 0 gives 0 damage and returns
    /// false without touching HP. m_isConvertAtk is cleared first, so afterwards it describes only
    /// this hit.
    /// </summary>
    public virtual bool damage(Attak.AttackData attackData)
    {
        if (isDead()) return false;
        m_isConvertAtk = false;

        int damage = getDamage(attackData.m_atk, attackData.m_attributeType, m_status.m_attributeType);
        if (damage <= 0) return false;

        m_hp.AddNow(-damage);
        if (isDead())
        {
            m_hp.Empty();
            dead();
        }
        return true;
    }

    protected int getDamage(int atk, Constants.AttributeType atkType, Constants.AttributeType dmgType)
    {
        ///相性による計算
        //減衰側に有利か
        int ratio = m_status.GetDamageTolerance(atkType);
        // Any tolerance above 1 marks this hit as boosted in m_isConvertAtk.
        if (ratio > 1)
        {
            m_isConvertAtk = true;
        }
        // Damage is the power times the tolerance for the attack's attribute. For example, 10 Fire
        // against a Fire tolerance of 2 gives 20. The target's own attribute does not enter the
        // sum.
        atk = atk * m_status.GetDamageTolerance(atkType);
        return atk;
    }
    //ダメージ倍率up中か
    public bool isDamageUp(Constants.AttributeType atkType, Constants.AttributeType dmgType)
    {
        // With a power of 1 the result equals the raw tolerance, so this is true only for a
        // tolerance of exactly 4. As a side effect, the call can set m_isConvertAtk.
        return getDamage(1, atkType, dmgType) == 4;
    }

    public void recoverAll()
    {
        if (isDead()) return;
        m_hp.Full();
        recover();
    }
    public void recover(int value)
    {
        if (isDead()) return;
        m_hp.AddNow(value);
        recover();
    }
    protected virtual void recover()
    {

    }
    public float getHPNormalize()
    {
        return m_hp.Rate();
    }
    public bool isDead()
    {
        // Until an HP range is assigned, the character counts as alive.
        if (m_hp == null) return false;
        return m_hp.IsEmpty();
    }

    protected virtual void dead()
    {
        destroy();
    }
    protected virtual void destroy()
    {
        // Lets components on this object react before it is deactivated; no receiver is required.
        SendMessage("destroyMessage", SendMessageOptions.DontRequireReceiver);
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
    //死亡時の座標を返す。死亡時にふっとばされる表示に使う
    public virtual Vector3 getFallPos()
    {
        return transform.position;
    }
    //ふっとばされて死亡
    public virtual void fall()
    {
        destroy();
    }
}
