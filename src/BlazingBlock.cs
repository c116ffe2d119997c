/*
 * Runs a fire block that hurts the player for as long as they touch it and hurts enemies when they
 * enter it, until an Ice hit puts it out. m_playerDamageMode is the shared switch: 1 means burning
 * and 0 means extinguished, and update, both trigger handlers and both damage actions check it
 * first. Start must run before the other methods, because it creates both effects and caches the
 * HitObj collider size they later reuse. Putting the fire out swaps the sprite, plays the one-shot
 * effect and stops the loop; restart undoes this only when passRestartPoint last saw the block
 * burning.
 */
using UnityEngine;

/// <summary>
/// 烈火の塊
/// </summary>
public class BlazingBlock : GimmickDamage, IGimmickArrangement
{
    /// <summary>
    /// Sprite shown once the fire is out; restart puts back the sprite cached from the
    /// SpriteRenderer in Start instead.
    /// </summary>
    [SerializeField]
    Sprite m_tex;
    int m_playerLayer;
    int m_enemyLayer;
    /// <summary>
    /// 1 while burning, 0 once extinguished; only these two values are ever assigned here.
    /// </summary>
    byte m_playerDamageMode;
    Sprite m_beforeChangeTex;
    /// <summary>
    /// True when the block was still burning at the last checkpoint; restart only relights the
    /// block while this is true.
    /// </summary>
    bool m_isBreakCache;
    readonly int EXTINCTION_SE = 66; // 鎮火SE

    [SerializeField]
    SimpleAnimatorControl m_animeControl;
    [SerializeField]
    SimpleAnimatorControl m_animeControlLoop;
    private Effect m_oneEffect;
    private Effect m_loopEffect;
    /// <summary>
    /// Remembers whether the loop effect was last played or stopped, so the per-frame checks call
    /// Play or Stop only when the state changes instead of on every frame.
    /// </summary>
    bool m_effectPlay;
    /// <summary>
    /// Full HitObj collider size, taken before Start shrinks it so both extinguishing and restart
    /// size HitObj from the same base. For a HitObj of 2 by 1, the burning size is 1.2 by 0.7.
    /// </summary>
    Vector2 m_hitObjColliderSize;

	/// <summary>
	/// A single Ice hit takes this from 1 to 0 and extinguishes the block.
	/// </summary>
	int m_hp = 1;
    int m_playerDamageValue = 1;

	/// <summary>
	/// 開始
	/// </summary>
	private void Start()
    {
        m_playerDamageMode = 1;
        m_playerLayer = LayerMask.NameToLayer("Player");
        m_enemyLayer = LayerMask.NameToLayer("Enemy");
        m_beforeChangeTex = GetComponent<SpriteRenderer>().sprite;

        // エフェクト関連
        {
            // The one-shot effect is created and stopped at once so it only plays when the fire
            // goes out; the loop effect starts playing right away.
            m_oneEffect = SingletonMonoBehaviour<EffectManager>.Instance.Create(1076, Vector3.zero, Quaternion.identity, gameObject.transform, false, 0, false);
            m_oneEffect.SetLocalPosition(new Vector2(0f, 0f));
            m_oneEffect.SetSize(1.0f, ParticleSystemScalingMode.Local);
            m_oneEffect.Stop();

            m_loopEffect = SingletonMonoBehaviour<EffectManager>.Instance.Create(1075, Vector3.zero, Quaternion.identity, gameObject.transform, true, 0, false);
            m_loopEffect.SetLocalPosition(new Vector2(0f, 0f));
            m_loopEffect.SetSize(0.9f, ParticleSystemScalingMode.Local);
            m_effectPlay = true;
            m_loopEffect.gameObject.SetActive(true);
            m_loopEffect.Play();
        }

        // HitObj関連
        // 持っているHitObjColliderのサイズを確保する
        m_hitObjColliderSize = transform.Find("HitObj").GetComponent<BoxCollider2D>().size;

        // 炎の画像に合わせてコライダーのサイズを調整する
        transform.Find("HitObj").GetComponent<BoxCollider2D>().size = new Vector2(m_hitObjColliderSize.x - 0.8f, m_hitObjColliderSize.y - 0.3f);

        // HitObjタグを乗れる足場タグに変更する
        transform.Find("HitObj").tag = SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject;
    }

    public override void updateInit()
    {
        // While the block's position is off screen the loop effect is stopped; when it is back on
        // screen the effect is reactivated before Play.
        if (SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(gameObject.transform.position))
        {
            if (m_effectPlay)
            {
                m_effectPlay = false;
                m_loopEffect.Stop();
            }
        }
        else
        {
            if (!m_effectPlay)
            {
                m_effectPlay = true;
                m_loopEffect.gameObject.SetActive(true);
                m_loopEffect.Play();
            }
        }
    }

    /// <summary>
    /// 全行程処理しなくても良い基本的な処理
    /// </summary>
    public override void updateAlways()
    {
        // WallMimicry hides the loop effect the same way the screen check does; both write
        // m_effectPlay, so whichever check runs last decides the effect state.
        if (WallMimicry)
        {
            if (m_effectPlay)
            {
                m_effectPlay = false;
                m_loopEffect.Stop();
            }
        }
        else
        {
            if (!m_effectPlay)
            {
                m_effectPlay = true;
                m_loopEffect.gameObject.SetActive(true);
                m_loopEffect.Play();
            }
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void update()
    {
        // Once extinguished, update does no effect work at all.
        if (m_playerDamageMode == 0)
        {
            return;
        }

        if (SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(gameObject.transform.position))
        {
            if (m_effectPlay)
            {
                m_effectPlay = false;
                m_loopEffect.Stop();
            }
        }
        else
        {
            if (!m_effectPlay)
            {
                m_effectPlay = true;
                m_loopEffect.gameObject.SetActive(true);
                m_loopEffect.Play();
            }
        }
    }

    /// <summary>
    /// 当たり判定(触れている間)
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        // プレイヤーがあたっているとき
        if (collision.attachedRigidbody != null)
        {
            // Only a collider with an attached Rigidbody2D on the Player layer counts; the player
            // takes damage on every physics step spent inside unless isInvincibe reports
            // invincibility.
            if (collision.gameObject.layer == m_playerLayer)
            {
                if (m_playerDamageMode == 1)
                {
					// ダメージ処理
					if ( false == PlayerController.Instance.isInvincibe() )
					{
						PlayerController.Instance.damage( AttackInfoToPlayer.AttackData );
					}
                }
            }
        }
    }

	/// <summary>
	/// 当たり判定(触れた時)
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collision)
	{
        // 敵の当たり判定
        if (collision.attachedRigidbody != null)
        {
            // Enemies are hit only on entry, not while they stay, and only when their Rigidbody2D
            // carries an EnemyBase whose IsUnaffectedDamageGimmick returns true for BlazingBlock.
            if (collision.gameObject.layer == m_enemyLayer)
            {
                if (m_playerDamageMode == 1)
                {
                    // ダメージ処理
                    EnemyBase enemyBase = collision.attachedRigidbody.GetComponent<EnemyBase>();
                    if (enemyBase != null)
                    {
                        if (enemyBase.IsUnaffectedDamageGimmick(Constants.DamageGimmick.BlazingBlock))
                        {
                            enemyBase.damage(AttackInfoToEnemy.AttackData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// ダメージギミックアクション
    /// </summary>
    override protected bool damageGimmickAction()
    {
        // Returns false when the block is already out or the player's weapon is not Ice; every Ice
        // hit returns true, whether or not it empties m_hp.
        if (m_playerDamageMode == 0)
        {
            return false;
        }

        if (PlayerController.Instance.WeaponType != Constants.AttributeType.Ice)
        {
            return false;
        }
		
		m_hp--;
		if ( m_hp <= 0 )
		{
            SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(EXTINCTION_SE);
			// Extinguishing clears m_isNeedDamage, pins m_hp at 0, turns damage off, shows m_tex,
			// plays the one-shot effect, stops the loop and disables this object's BoxCollider2D.
			m_isNeedDamage = false;
			m_hp = 0;
            m_playerDamageMode = 0;
			GetComponent<SpriteRenderer>().sprite = m_tex;
            m_oneEffect.gameObject.SetActive(true);
            m_oneEffect.Play();

            m_loopEffect.Stop();
			gameObject.GetComponent<BoxCollider2D>().enabled = false;

            // HitObjを普通の地形タグに変更する
            transform.Find("HitObj").GetComponent<BoxCollider2D>().size = new Vector2(m_hitObjColliderSize.x, m_hitObjColliderSize.y);
            // HitObj gets its full cached size back and the gimmick tag in place of the rideable
            // tag set in Start.
            transform.Find("HitObj").tag = SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag;
		}
		return true;
	}

    /// <summary>
    /// ギミックのアクションを行います (魔法相性用)
    /// 一回処理するとそこから動きが変わってしまうものに使います
    /// </summary>
    /// <returns>true:継続 false:破棄</returns>
    override protected bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        // Same checks as damageGimmickAction, except the attribute comes from the type argument
        // instead of the player's current weapon.
        if (m_playerDamageMode == 0)
        {
            return false;
        }

        if (type != Constants.AttributeType.Ice)
        {
            return false;
        }

        m_hp--;
        if ( m_hp <= 0 )
        {
            SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(EXTINCTION_SE);
            m_isNeedDamage = false;
            m_hp = 0;
            m_playerDamageMode = 0;
            GetComponent<SpriteRenderer>().sprite = m_tex;
            m_oneEffect.gameObject.SetActive(true);
            m_oneEffect.Play();

            m_loopEffect.Stop();
            // This path restores HitObj to full size but leaves the tag that Start set.
            gameObject.GetComponent<BoxCollider2D>().enabled = false;
            transform.GetComponent<BoxCollider2D>().enabled = false;

            // HitObjのサイズを元に戻す
            transform.Find("HitObj").GetComponent<BoxCollider2D>().size = new Vector2(m_hitObjColliderSize.x, m_hitObjColliderSize.y);
        }
        return true;
	}


    #region GimmickArrangementDataによる設定

    /// <summary>
    /// IGimmickArrangement
    /// </summary>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        // param is not read; the damage comes from the BlazingBlock entry in GimmickDB and
        // overwrites m_playerDamageValue before being passed to AttackPowerPreference.
        BaseData.GimmickBaseData gimmickBase
            = GimmickDB.Instance[Constants.GimmickType.BlazingBlock];

        m_playerDamageValue = gimmickBase.m_damage;

        AttackPowerPreference(m_playerDamageValue, 999);
    }

    #endregion 

    /// <summary>
    /// m_isBreakCache ends up true when the block is burning at the checkpoint and false when it is
    /// already out, so restart only relights blocks that were burning then.
    /// </summary>
    public override void passRestartPoint()
    {
        // 復帰ポイントの時に状態を記憶しておく
        m_isBreakCache = (m_playerDamageMode == 0) ? false : true;
    }

    public override void restart()
    {
        // 壊されている時は戻す
        if (m_isBreakCache)
        {
            // Relighting reverses each extinguish step and shrinks HitObj again; clearing
            // m_isBreakCache means a second restart does nothing until passRestartPoint runs
            // again.
            m_playerDamageMode = 1;
            m_isBreakCache = false;
            m_hp = 1;
            m_isNeedDamage = true;
            gameObject.GetComponent<BoxCollider2D>().enabled = true;
            // The cached sprite is only put back if Start found one on the SpriteRenderer.
            if (m_beforeChangeTex)
            {
                GetComponent<SpriteRenderer>().sprite = m_beforeChangeTex;
            }
            m_effectPlay = true;
            m_loopEffect.gameObject.SetActive(true);
            m_loopEffect.Play();
            m_oneEffect.Stop();

            // 当たり判定関連
            transform.Find("HitObj").GetComponent<BoxCollider2D>().size = new Vector2(m_hitObjColliderSize.x - 0.8f, m_hitObjColliderSize.y - 0.3f);
            transform.Find("HitObj").tag = SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject;
        }
    }
}
