/*
 * Drives the player's sword. attackNormal, attackCharge and endAttack bracket each swing,
 * switching colliders and spawning slash effects, charged bullets or FallSun objects. During a
 * swing, WeaponCollider passes contacts to checkCollision, which sorts them by tag and layer into
 * enemies, enemy gimmicks, gimmicks and stage. Each target is recorded in a per-swing list so it
 * is handled once, and no damage is dealt when Stage lies between the player and the target. The
 * hit result picks the sound and effect, while setType recolours the sword and swaps its attribute
 * effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarraLix.Audio;
using GarraLix.CommonInput;

public class MainWeapon : WeaponBase
{
    private PlayerController m_player;

    //-------------------------------------------------------------------------
    //  剣
    //-------------------------------------------------------------------------

    // 当たり判定コントローラ
    [SerializeField]
    private ColliderControl m_colliderControl;
    //エフェクトスラッシュ
    [SerializeField]
    private GameObject m_slash;
    //エフェクトスラッシュのアニメーション
    [SerializeField]
    private TranslateAnimation m_slashColliderAnim;

    /// <summary>
    /// Distance ahead of the slash, in the facing direction, where the slash effect spawns.
    /// </summary>
    private const float SLASH_EFFECT_CREATE_OFFSET_X = 1.0f;
    /// <summary>
    /// True from an attack start until endAttack. checkCollision ignores every contact while it is
    /// false.
    /// </summary>
    private bool m_isAttack = false;
    /// <summary>
    /// Collider index chosen by ActiveCollider and re-enabled by attackNormal.
    /// </summary>
    private int m_useCliderIndex = 0;

    private Effect m_typeCoverEffect;
    private Effect m_typeChangeEffect;
    [SerializeField]
    private WhiteColorControl m_swordWhiteControl;
    [SerializeField]
    private Color[] m_typeColors = new Color[4];

    /// <summary>
    /// setType indexes these by attribute value minus one, pairing them entry for entry with
    /// m_typeColors.
    /// </summary>
    private int[] m_typeCoverEffectIDs = new int[] { 1120, 1118, 1122, 1124 }; //20-23
    private int[] m_typeChangeEffectIDs = new int[] { 1121, 1119, 1123, 1125 };   //24-27

    /// <summary>
    /// Combo number of the current swing, read by playHitSe. It is -1 outside an attack and 4 for
    /// an Ice charge.
    /// </summary>
    private int m_seComboType = -1;

    //-------------------------------------------------------------------------
    //  魔法
    //-------------------------------------------------------------------------
    // 攻撃中の敵
    List<Rigidbody2D> m_collision2DEnemys = new List<Rigidbody2D>();
    /// <summary>
    /// Per-swing records of gimmick and enemy-gimmick colliders already handled. Enemies are
    /// recorded by rigidbody instead, so several colliders on one enemy count as one hit.
    /// </summary>
    List<Collider2D> m_collision2DGimmicks = new List<Collider2D>();
    List<Collider2D> m_collisionEnemyGimmicks = new List<Collider2D>();
	private const int FREEZE_FRAME = 150;
    [SerializeField]
    private Transform m_swordCenter;

	public Vector3 SwordCenterPos {
		get { return m_swordCenter.position;}
	}

    public Quaternion SwordCenterRotation
    {
        get { return m_swordCenter.rotation; }
    }

    [SerializeField]
    private Transform m_swordTip;

    [SerializeField]
    private Transform[] m_hitEffectTargets;

    public Vector3 SwordTipPos {
		get { return m_swordTip.position;}
	}

    [SerializeField]
    private FallSun m_fallSun;

    /// <summary>
    /// FallSun instances spawned by the God charge. magicUpdate drops destroyed ones and updates
    /// the rest each frame.
    /// </summary>
    private List<FallSun> m_fallSuns = new List<FallSun>();
    private BulletManager.Data m_bulletData;

    /// <summary>
    /// First plain Stage collider touched this swing. While it is set, further stage contacts
    /// produce no effect or sound.
    /// </summary>
    private Collider2D m_hitStageCollision;

    public bool IsAttack
    {
        get { return m_isAttack; }
    }

    public int FreezeFrame
    {
        get { return FREEZE_FRAME; }
    }

    /// <summary>
    /// Marks this as a player weapon for IsPlayerWeapon and prepares the collider controller before
    /// any attack uses it.
    /// </summary>
    void Awake()
    {
        m_isPlayerWeapon = true;
		m_colliderControl.Init ();
    }

	// Use this for initialization
	void Start () {
        // Caches the player for the facing used in setSlash and the attack data used in
        // damgeEnemy.
        m_player = PlayerController.Instance;
        refreshCollision();
	}

    public void setType(Constants.AttributeType type)
    {
        // Old attribute effects are discarded first, so switching type never leaves two sets on
        // the sword.
        if(m_typeChangeEffect != null)
        {
            m_typeChangeEffect.Discard();
        }
        if(m_typeCoverEffect != null)
        {
            m_typeCoverEffect.Discard();
        }

        if(type == Constants.AttributeType.Normal)
        {
            m_swordWhiteControl.resetColor();
            m_typeChangeEffect = null;
            m_typeCoverEffect = null;
        }else
        {
            // Non-Normal types map to index type − 1, which must fall in 0–3 for the four-entry
            // arrays. For example, a type whose value is 2 uses index 1.
            int index = (int)type - 1;
            m_swordWhiteControl.setColor(m_typeColors[index]);
            m_typeChangeEffect = EffectManager.Instance.Create(m_typeChangeEffectIDs[index], Vector3.zero, Quaternion.identity, m_swordCenter, false, 0, false);
            m_typeChangeEffect.SetSize(2.0f, ParticleSystemScalingMode.Local);
            m_typeChangeEffect.SetLocalPosition(Vector3.zero);
            m_typeCoverEffect = EffectManager.Instance.Create(m_typeCoverEffectIDs[index], Vector3.zero, Quaternion.identity, m_swordCenter, true, 0, false);
            m_typeCoverEffect.SetSize(new Vector3(2, 2, 1), ParticleSystemScalingMode.Local);
            m_typeCoverEffect.SetLocalPosition(Vector3.zero);
        }
    }

    // Update is called once per frame
    void Update () {
        // While the battle is globally stopped, neither FallSuns nor the slash facing update.
        if (BattleManager.isAllStop())
        {
            return;
        }

        magicUpdate();
        slashUpdate();
    }

    // Slash生成
    void setSlash(int combo = 0)
    {
        // The slash sits at the player body's x and y but keeps its own z.
        m_slash.transform.position = new Vector3(PlayerController.Instance.PlayerAnimatorBodyPosition.x,
                                                 PlayerController.Instance.PlayerAnimatorBodyPosition.y,
                                                 m_slash.transform.position.z);
		// Yaw 180 mirrors the slash when the player's direction is negative; otherwise it is 0.
		m_slash.transform.localRotation = Quaternion.Euler (0.0f, (PlayerController.Instance.getDirNormalize () < 0.0f) ? 180.0f : 0.0f, 0.0f);

        // スラッシュ移動位置の再計算
        m_slashColliderAnim.transform.localPosition = Vector3.zero;
        m_slashColliderAnim.ManualReset();
        m_slashColliderAnim.ManualStart();

        //Effect
        int id = combo - 1;
        // The effect offset is combo − 1, plus 3 on a first jump, 4 on a second jump, 5 when
        // crouching, else 0. The jump checks take precedence over crouch.
        id += PlayerController.Instance.State.IsJumpOnce() ? 3 : (PlayerController.Instance.State.IsJumpTwice() ? 4 : (PlayerController.Instance.State.IsCrouch() ? 5 : 0));

        Constants.AttributeType type = PlayerController.Instance.WeaponType;
        // Attribute offset is Normal 0, Fire 6, Ice 13, Thunder 20, any other 27. Combo 2 on the
        // ground with Fire gives 1001 + 1 + 6 = 1008, and the Ice charge's combo 0 gives 1001 − 1
        // + 13 = 1013.
        int effIdOffset = type == Constants.AttributeType.Normal ? 0 : (type == Constants.AttributeType.Fire ? 6 : (type == Constants.AttributeType.Ice ? 13 : (type == Constants.AttributeType.Thunder ? 20 : 27)));

        Transform t = m_slash.transform;
        Vector3 pos = new Vector3(t.position.x + SLASH_EFFECT_CREATE_OFFSET_X * m_player.getDirNormalize(), t.position.y, 0.0f);
        Quaternion rot = t.rotation;
        Effect eff = EffectManager.Instance.Create(1001 + id + effIdOffset, pos, rot);
        // The created effect keeps its own z, while x, y and rotation are forced to the slash
        // values.
        pos.z = eff.transform.position.z;
        eff.transform.position = pos;
        eff.transform.rotation = rot;
    }

    // 指定のコライダーを有効化し、他は無効化
    public void ActiveCollider(int attackType)
    {
        m_useCliderIndex = attackType;
		m_colliderControl.ActiveColliderOne (attackType);
    }

    //-------------------------------------------------------------------------
    //  魔法関係
    //-------------------------------------------------------------------------

    void magicUpdate()
    {
        // Destroyed FallSuns compare equal to null under Unity's object equality, so they are
        // pruned before update is called.
        m_fallSuns.RemoveAll((a) => { return a == null; });
        for (int i = 0; i < m_fallSuns.Count; i++)
        {
            m_fallSuns[i].update();
        }
    }

    void slashUpdate()
    {
        // Keeps an active slash flipped to the player's current facing each frame.
        if(m_slash.activeSelf)
        {
            // スラッシュ移動位置の再計算
            if (PlayerController.Instance == null || !PlayerController.IsInstance)
            {
                return;
            }
            
			m_slash.transform.localRotation = Quaternion.Euler (0.0f, (PlayerController.Instance.getDirNormalize () < 0.0f) ? 180.0f : 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Shows or hides both attribute effects; either may be null after a Normal setType.
    /// </summary>
    public void activeCoverEffect(bool active)
    {
        if(m_typeCoverEffect != null)
        {
            GameParameter.activeCheckGameObject(m_typeCoverEffect.gameObject, active);
        }
        if(m_typeChangeEffect!= null)
        {
            GameParameter.activeCheckGameObject(m_typeChangeEffect.gameObject, active);
        }
    }

    /// <summary>
    /// Emptying these lists lets the same targets be hit again. This happens at Start, at each
    /// attack start and at endAttack.
    /// </summary>
    void refreshCollision()
    {
        m_collision2DEnemys.Clear();
        m_collision2DGimmicks.Clear();
        m_collisionEnemyGimmicks.Clear();
    }

    /// <summary>
    /// Starts a normal swing. It re-enables the collider chosen by ActiveCollider, spawns this
    /// combo's slash, records the combo for hit sounds, and clears the per-swing hit records and
    /// stage hit.
    /// </summary>
    public virtual void attackNormal(int combo)
    {
        // 指定のコライダーを有効化
		m_colliderControl.ChangeColliderOne (m_useCliderIndex, true);
        m_isAttack = true;
        setSlash(combo);
        m_seComboType = combo;

        refreshCollision();

        m_hitStageCollision = null;
        GameParameter.playSe(SE_ID.PLAYER_ATTACK);
    }

    /// <summary>
    /// Sets m_isAttack without enabling a collider here. Ice also spawns a slash with combo 0, Fire
    /// fires bullet 9505 at enemies and bullets from the player's position, God adds a FallSun, and
    /// other types add nothing.
    /// </summary>
    public virtual void attackCharge()
    {
        m_isAttack = true;
        if(PlayerController.Instance.WeaponType == Constants.AttributeType.Ice)
        {
            m_seComboType = 4;
            setSlash();
        }
        refreshCollision();
        switch (PlayerController.Instance.WeaponType)
        {
            case Constants.AttributeType.Fire:
                {
                    BulletManager.Data bulletData = new BulletManager.Data();
                    bulletData.SetTargetType(BulletManager.TaegetType.Enemy);
                    bulletData.AddTargetType(BulletManager.TaegetType.Bullet);
                    bulletData.m_ownerId = PlayerController.Instance.gameObject.GetInstanceID();
                    bulletData.m_atk = PlayerController.Instance.GetMagicAttack();
                    // The bullet faces yaw 90 or -90, following the player's direction.
                    Quaternion rot = Quaternion.Euler(0, PlayerController.Instance.getDirNormalize() > 0 ? 90 : -90, 0);
                    BulletManager.Instance.Create(9505, bulletData, PlayerController.Instance.transform.position, rot);
                    GameParameter.playSe(SE_ID.MAGICAL_FIRE);
                }
                break;
            case Constants.AttributeType.God:
                FallSun sun = Instantiate(m_fallSun);
                sun.start();
                m_fallSuns.Add(sun);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Disables colliders and resets all per-swing state, so later contacts are ignored.
    /// </summary>
    public virtual void endAttack()
    {
        // 攻撃終了
        m_colliderControl.ChangeCollider(false);

        m_hitStageCollision = null;
        m_isAttack = false;
        m_seComboType = -1;
        refreshCollision();
    }

    public override void checkCollision(Collider2D collision)
    {
        if(m_isAttack == false)
        {
            return;
        }

        // Order decides the category: breakable-gimmick tag, then gimmick tag split by Enemy
        // layer, then Enemy-layer damage areas, then player-affected stage, and last plain Stage.
        if (collision.gameObject.CompareTag(BattleDefineManager.Instance.EnableBreakGimmickTag))
        {
            addCollisionGimmick(collision);
        }
        else if (collision.gameObject.CompareTag(BattleDefineManager.Instance.GimmickTag))
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                addCollisionEnemyGimmick(collision);
            }
            else
            {
                addCollisionGimmick(collision);
            }
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy")
              && collision.CompareTag(BattleDefineManager.Instance.DamageAreaTag))
        {
            // Enemies are keyed by attachedRigidbody, not by the collider that touched.
            addCollisionEnemy(collision.attachedRigidbody, collision);
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("PlayerAttackAffectedStage")
              && collision.gameObject.CompareTag(BattleDefineManager.Instance.StageTag))
        {
            addCollisionGimmick(collision);
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Stage"))
        {
            // Only the first plain stage contact in a swing shows an effect and plays the miss
            // sound.
            if (m_hitStageCollision != null)
            {
                return;
            }

            m_hitStageCollision = collision;

            createStageHitEffect(collision.transform.position);
            playHitSe(false);
        }
    }

    void addCollisionEnemy(Rigidbody2D rigidbody, Collider2D collider)
    {
        // The enemy is recorded before the line-of-sight test, so one blocked by Stage is not
        // retried for the rest of the swing.
        if (!(m_collision2DEnemys.Contains(rigidbody)))
        {
            m_collision2DEnemys.Add(rigidbody);
            EnemyBase enemy = rigidbody.GetComponent<EnemyBase>();
            if(enemy != null)
            {
                Vector3 playerPos = PlayerController.Instance.PlayerCenterPos;
                Vector3 characterPos = enemy.UpCorrectionPosition;
                // Tests for Stage between the player's center and the enemy's
                // UpCorrectionPosition.
                bool isAlreadyExistStageBetween = ixnoRia.Collision.DuringExists(playerPos, characterPos, "Stage", "Stage");
                if (isAlreadyExistStageBetween) { return; }

                damgeEnemy(enemy, collider);
            }
        }
    }

    void damgeEnemy(EnemyBase enemy, Collider2D collider)
    {
        // damage reports whether the hit landed, and that result drives the effect, the sound and
        // the hit stop.
        bool hit = enemy.damage(m_player.AttackInfo.AttackData);

        //被弾時、特殊エフェクト
        createHitEffect(enemy.isDamageUp(PlayerController.Instance.WeaponType, enemy.StatusBaseData.m_attribute), collider.transform.position, hit);

        //被弾時、SE
        playHitSe(hit);
        if(hit)
        {
            PlayerController.Instance.DoHitStop();
        }
    }

    void addCollisionGimmick(Collider2D collider)
    {
        if (m_collision2DGimmicks.Contains(collider) == false)
        {
            m_collision2DGimmicks.Add(collider);
            // Colliders without GimmickDamage, or with isNeedDamage false, are still recorded but
            // get no effect or sound.
            GimmickDamage gimmick = collider.GetComponent<GimmickDamage>();
            if(gimmick == null)
            {
                return;
            }

            if (gimmick.isNeedDamage)
            {
                bool hit = false;

                Vector3 playerPos = PlayerController.Instance.PlayerCenterPos;
                // Line of sight is checked to a point 0.2 above the gimmick's origin. A miss from
                // damageGimiick plays nothing.
                Vector3 groundPointPos = gimmick.transform.position + new Vector3(0, 0.2f, 0);
                bool isAlreadyExistStageBetween = ixnoRia.Collision.DuringExists(playerPos, groundPointPos, "Stage", "Stage");
                if (isAlreadyExistStageBetween) { return; }

                hit = gimmick.damageGimiick();

                //当たったら
                if (hit)
                {
                    //SE
                    playHitSe();

                    //エフェクト
                    createHitEffect(false, collider.transform.position, hit);
                }
            }
        }
    }

    void addCollisionEnemyGimmick(Collider2D collider)
    {
        if (!m_collisionEnemyGimmicks.Contains(collider))
        {
            m_collisionEnemyGimmicks.Add(collider);
            EnemyGimmick gimmick = collider.GetComponent<EnemyGimmick>();
            if(gimmick != null)
            {
                // Unlike normal gimmicks, enemy gimmicks get a sound and effect on a miss too,
                // using the miss variants.
                bool hit = gimmick.Damage(PlayerController.Instance.WeaponType, m_swordTip.position);

                //被弾時、SE
                playHitSe(hit);
                //エフェクト
                createHitEffect(false, collider.transform.position, hit);
            }
        }
    }

    /// <summary>
    /// 現在攻撃している剣のSE
    /// </summary>
    public void playHitSe(bool hit = true)
    {
        // A miss always plays 25. A hit plays 8 + (combo − 1) % 2: combo 1 gives 8, 2 gives 9, 3
        // gives 8, and the Ice charge's 4 gives 9. A combo of 0 or below plays nothing.
        if (hit == false)
        {
            GameParameter.playSe(25);
            return;
        }

        if (0 < m_seComboType)
        {
            GameParameter.playSe(8 + (m_seComboType - 1) % 2);
        }
    }

    void createHitEffect(bool isDamageUp, Vector3 pos, bool hit = true)
    {
        Vector3 hitPos = GetSwordNearPosition(pos);
        // isDamageUp selects 1112 over 1111, and any miss overrides both with 1101.
        int effID = isDamageUp ? 1112 : 1111;

        if (hit == false)
        {
            effID = 1101;
        }
        Effect eff = EffectManager.Instance.Create(effID, hitPos, Quaternion.Euler(Vector3.zero));
        eff = null;
    }

    void createStageHitEffect(Vector3 pos)
    {
        Vector3 playerPos = PlayerController.Instance.PlayerCenterPos;
        // Casts up to 10.0 from the player's center toward the stage object's origin, on the Stage
        // layer.
        Vector3 hitpos = ixnoRia.Collision.GetRayHitPos(playerPos, pos - playerPos, 10.0f, "Stage", string.Empty);

        Vector3 hitPos = GetSwordNearPosition(hitpos);
        // Takes the ray point's height when it is at most 2.0 above the sword target, or below it,
        // and not exactly 0. Ray y 3.5 with target y 2.0 gives 1.5, so y becomes 3.5; ray y 5.0
        // leaves 2.0.
        float dis = hitpos.y - hitPos.y;
        if (dis <= 2.0f && hitpos.y != 0)
        {
            hitPos.y = hitpos.y;
        }
        Effect eff = EffectManager.Instance.Create(1097, hitPos, Quaternion.identity);
    }

    /// <summary>
    /// Takes the midpoint of the sword center and pos, then returns the nearest m_hitEffectTargets
    /// position, the earlier entry winning ties; at least one entry is needed. Center (0,0,0) with
    /// pos (2,0,0) gives midpoint (1,0,0).
    /// </summary>
    Vector3 GetSwordNearPosition(Vector3 pos)
    {
        Vector3 thisPos = m_swordCenter.transform.position + (pos - m_swordCenter.transform.position) / 2.0f;
        Vector3 center = m_hitEffectTargets[0].position;

        for (int i = 1; i < m_hitEffectTargets.Length; i++)
        {
            if ((m_hitEffectTargets[i].position - thisPos).magnitude < (center - thisPos).magnitude)
            {
                center = m_hitEffectTargets[i].position;
            }
        }
        return center;
    }
}
