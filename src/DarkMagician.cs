/// <summary>
/// 魔法を撃つ敵 時間経過で撃ってくる
/// </summary>
public class DarkMagician : Magician
{
    // ---------------------------------------------------------
    // 機能関数
    // ---------------------------------------------------------
    /// <summary>攻撃判定の状態</summary>
    protected bool             m_nextAttackPossible;

    /// <summary>
    /// Fires bullet 9011 and marks the attack as in progress. If the bullet hits, AttackEnd(false)
    /// runs, which leaves the bullet alone.
    /// </summary>
    protected override void ShotMagic()
    {
        m_bullet = Shot( 9011, m_shotPosition.position, this.m_transform.rotation);
        m_bullet.SetHitAction( ()=>
                {
                    AttackEnd(false);
                });
        this.m_nextAttackPossible = false;
    }
    protected override void CreateChageEffect()
    {
        base.CreateChageEffect();
        // 魔法じんの大きさ変更
        m_chageEffect.SetSize( 0.8f, UnityEngine.ParticleSystemScalingMode.Local);
    }

    /// <summary>
    /// Reports true only after AttackEnd has run for the current shot, because ShotMagic clears the
    /// flag.
    /// </summary>
    protected override bool IsAttackEnd()
    {
        return this.m_nextAttackPossible;
    }
    /// <summary>
    /// On damage or warp (receveDamage true) the bullet is removed and its reference cleared. On a
    /// bullet hit only the charge effect is discarded. Either way the next attack is allowed.
    /// </summary>
    private void AttackEnd(bool receveDamage)
    {
        if( m_bullet != null)
        {
            if( receveDamage)
            {
                m_bullet.Disappear();
                m_bullet = null;
            }
        }
        if( m_chageEffect != null)
        {
            m_chageEffect.Discard();
            m_chageEffect = null;
        }
        this.m_nextAttackPossible = true;
    }

    /// <summary>
    /// ダメージを受けたとき
    /// </summary>
    public override bool damage( Attak.AttackData attackData )
    {
        bool ret = base.damage( attackData );
        // Cancels the attack only when the base class accepted the hit and an attack is under way.
        bool isAtacking = ret && m_isAttackNow;
        if( isAtacking)
        {
            AttackEnd(true);
        }
        return ret;
    }
    /// <summary>
    /// プレイヤーがワープしてくるときに呼ばれるものだよー
    /// </summary>
    public override void PlayerWarpNotification()
    {
        AttackEnd(true);
    }
}
