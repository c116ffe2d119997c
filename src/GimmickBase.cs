/*
 * Base for gimmicks. Each instance registers with GimmickManager in Awake and unregisters in
 * OnDestroy, and subclasses override its empty virtual update, reset and restart hooks. It also
 * holds per-gimmick flags and the attack info built by AttackPowerPreference.
 */
using UnityEngine;

public class GimmickBase : MonoBehaviour
{
    #region member 

    //壁ミミックか
    bool m_wallMimicry = false;

    //ボス部屋でも更新する
    bool m_isUpdateOutBossRoom = false;

    //与ダメージ情報
    Attak.GimickAttack m_attackInfoToPlayer;
    Attak.GimickAttack m_attackInfoToEnemy;
    #endregion

    #region プロパティ

    bool m_needUpdate = true;
    public bool NeedUpdate
    {
        get { return m_needUpdate; }
        set { m_needUpdate = value; }
    }

    public bool WallMimicry
    {
        get { return m_wallMimicry; }
        set { m_wallMimicry = value; }
    }

    public bool IsUpdateOutBossRoom
    {
        get { return m_isUpdateOutBossRoom; }
        set { m_isUpdateOutBossRoom = value; }
    }

    protected Attak.GimickAttack AttackInfoToPlayer
    {
        get { return m_attackInfoToPlayer; }
    }
    protected Attak.GimickAttack AttackInfoToEnemy
    {
        get { return m_attackInfoToEnemy; }
    }

    /// <summary>
    /// Builds both attack infos from the two powers, for subclasses to set their damage.
    /// </summary>
    protected void AttackPowerPreference(int attackPowerToPlayer, int attackPowerToEnemy)
    {
        m_attackInfoToPlayer = new Attak.GimickAttack(attackPowerToPlayer);
        m_attackInfoToEnemy = new Attak.GimickAttack(attackPowerToEnemy);
    }
    #endregion


    #region method

    /// <summary>
    /// Subclasses that override Awake or OnDestroy must call the base method, or the gimmick is not
    /// registered with or removed from the manager.
    /// </summary>
    protected virtual void Awake()
    {
        SingletonMonoBehaviour<GimmickManager>.Instance.addGimmcik(this);
    }

    protected virtual void OnDestroy()
    {
        //マネージャーの寿命が先になることもあるので破棄されていたら処理を通さない
        if(SingletonMonoBehaviour<GimmickManager>.IsInstance)
        {
            SingletonMonoBehaviour<GimmickManager>.Instance.removeGimmcik(this);
        }
    }


    public virtual void updateInit() { }
    public virtual void update() { }
    public virtual void updateAlways() { }
    /// <summary>
    /// リセットだけ
    /// </summary>
    public virtual void reset() { }
    public virtual void passRestartPoint() { }
    public virtual void restart() { }
    #endregion
}
