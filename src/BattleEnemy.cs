/*
 * Enemy character driven by EnemyBaseData. SetUpStatusDB copies that data into the status and
 * builds a full HP range and an EnemyAttack, which the weapon then deals to the player. Stopping
 * turns the weapon's colliders off, and restarting returns them to their recorded state. The
 * first-drop flag is cached at a restart point and restored when play resumes from that point.
 */
using UnityEngine;

public class BattleEnemy : BattleCharaBase
{
    [SerializeField]
    private BaseData.EnemyBaseData m_statusSetting;

    public BaseData.EnemyBaseData StatusBaseData
    {
        get { return m_statusSetting; }
    }

    [SerializeField]
    protected EnemyWeapon m_weapon;
    public EnemyWeapon Weapon
    {
        get { return m_weapon; }
    }

    protected Attak.EnemyAttack m_attackInfo;
    public Attak.EnemyAttack AttackInfo
    {
        get { return m_attackInfo; }
    }

    private bool m_hasComeExp;
    public bool SetComeExp
    {
        get { return m_hasComeExp; }
        set { m_hasComeExp = value; }
    }

    //ドロップアイテムを落とす権利を持っているか
    public bool EnableFirstDropItem
    {
        get { return m_enableFirstDropItem; }
        set { m_enableFirstDropItem = value; }
    }
    private bool m_enableFirstDropItem = true;
    private bool m_enableFirstDropItemCache = true;

    public override void stop()
    {
        // The isStop guard keeps a second stop from disabling the colliders again; restart
        // likewise acts only after a stop.
        if (isStop) return;
        base.stop();

        if (m_weapon != null) m_weapon.DisableColision();
    }

    public override void restart()
    {
        if (!isStop) return;
        base.restart();
        if (m_weapon != null) m_weapon.UndoColision();
    }
    public override void resetStage()
    {
        m_enableFirstDropItem = true;
    }

    public override void passRestartPoint()
    {
        m_enableFirstDropItemCache = m_enableFirstDropItem;
    }
    public override void applyRestartPoint()
    {
        m_enableFirstDropItem = m_enableFirstDropItemCache;
    }

    protected override void Start()
    {
        base.Start();
        BattleManager.Instance.addFallAreaChara(this);
        if (m_weapon != null) m_weapon.setEnemy(this);
    }
    protected override void recover()
    {
    }

    void setHP(SpriteRenderer hpImg, float normalizeHp)
    {
        if (float.IsNaN(normalizeHp)) return;
        // Shrinks the bar along x and shifts it left by half the missing fraction. For example,
        // 0.5 gives an x scale of 0.5 at position -0.25.
        hpImg.transform.localPosition = new Vector3(-(1 - normalizeHp) / 2, 0, 0);
        hpImg.transform.localScale = new Vector3(normalizeHp, 1, 1);
    }

    /// <summary>
    /// Unlike the base, this does not call destroy(). The enemy stays active with empty HP and a
    /// weapon that can no longer hit.
    /// </summary>
    protected override void dead()
    {
        m_hp.Empty();
        if (m_weapon != null) m_weapon.enableColision(false);
    }

    protected void reset()
    {
        m_hp.Full();
        recover();

        if (m_weapon != null) m_weapon.enableColision(true);
    }

    public void SetUpStatusDB(BaseData.EnemyBaseData status)
    {
        // An id of 0 leaves the current settings untouched.
        if (status.m_id != 0)
        {
            m_statusSetting = status;
            setConvertStatus();
        }
    }

    void setConvertStatus()
    {
        // Arguments follow set's order, with flame before ice. The attribute is always
        // NoAttribute, so the EnemyAttack built below carries no attribute.
        m_status.set(m_statusSetting.m_hp,
            m_statusSetting.m_attack, Constants.AttributeType.NoAttribute,
            m_statusSetting.m_normalDamageTolerance, m_statusSetting.m_flameDamageTolerance,
            m_statusSetting.m_iceDamageTolerance, m_statusSetting.m_thunderDamageTolerance, m_statusSetting.m_godDamageTolerance);

        m_hp = new ixnoRia.NumRange();
        m_hp.Set(m_status.m_hp, m_status.m_hp, 0);
        m_hp.SetNow(m_status.m_hp);

        m_attackInfo = new Attak.EnemyAttack(m_status.m_atk, m_status.m_attributeType);
    }
}
