/*
 * A breakable pot with one hit point. The first damage breaks it, plays sound effects, disables
 * its polygon colliders, shows a break effect and asks DropItemManager for a drop. After the
 * break, update runs a wait timer and then a destroy timer that fades every renderer in m_srs to
 * transparent and calls destroy when it ends. passRestartPoint stores whether the pot was broken,
 * and restart rebuilds it only if it was intact at that point. SetUp reads facing, colour variant
 * and per-difficulty drop flags from the placement data.
 */
using GarraLix;
using UnityEngine;

public class Pot : GimmickDamage, IGimmickArrangement
{
    /// <summary>
    /// Hit points; reset restores 1, so one damage call breaks the pot.
    /// </summary>
    int  m_hp = 1;
    [SerializeField] GameObject m_breakEffect = null;
    [SerializeField] SpriteRenderer[] m_srs = null;
    [SerializeField] Timer m_destroyWaitTimer = null;
    [SerializeField] Timer m_destroyTimer = null;

    /// <summary>
    /// ツボの上部Sprite
    /// </summary>
    [SerializeField]
    private SpriteRenderer m_topSp = null;

    /// <summary>
    /// ツボの上部Sprite配列
    /// </summary>
    [SerializeField]
    private Sprite[] m_topSprites = null;

    /// <summary>
    /// ツボ全体のSprite
    /// ※中身の絵を変更する用
    /// </summary>
    [SerializeField]
    private SpriteRenderer m_potSp = null;

    /// <summary>
    /// ツボの下部Sprite配列
    /// </summary>
    [SerializeField]
    private Sprite[] m_potSprites = null;

    /// <summary>
    /// ツボの上部PolygonCollider2D配列
    /// </summary>
    [SerializeField]
    private PolygonCollider2D[] m_topColliders = new PolygonCollider2D[2];

    /// <summary>
    /// ギミック配置データ
    /// </summary>
    [SerializeField]
    BaseData.GimmickArrangementData m_gimmickArrangementData;

    /// <summary>
    /// ドロップが最初か（最初ならpotRainを降らせる）
    /// </summary>
    private bool m_isDropFirst = false;

    /// <summary>
    /// 難易度毎のドロップベース番号
    /// tureだったらpotRainを降らせる
    /// </summary>
    bool[] m_difficultyDropFlag = new bool[4] { false, false, false, false };

    /// <summary>
    /// ツボの上部Spriteの長さ（＝色の数）
    /// </summary>
    public int TopSpritesLength
    {
        get { return m_topSprites.Length; }
    }

    /// <summary>
    /// ツボ全体のSpriteの長さ（＝色の数）
    /// </summary>
    public int PotSpritesLength
    {
        get { return m_potSprites.Length; }
    }

    public bool[] DifficultyDropFlag
    {
        get { return m_difficultyDropFlag; }
    }

    /// <summary>
    /// ギミック配置データを返す
    /// </summary>
    public BaseData.GimmickArrangementData GimmickArrangementData
    {
        get { return m_gimmickArrangementData; }
    }

    public bool IsDropFirst
    {
        get { return m_isDropFirst; }
    }

    /// リスタート時用
    bool m_isBreakCache = false;
    /// <summary>
    /// Values snapped at the last restart point and read back in restart.
    /// </summary>
    bool m_isDropFirstCache = false;
    protected override bool damageGimmickAction()
    {
        // Captured before damage is applied. The method returns true for a pot that was intact
        // when hit and false if isBreak was already set.
        bool isBreakGimmick = isBreak;

        m_hp--;

        // 割れた
        if (m_hp <= 0)
        {
            // Held at 0 so extra hits never drive the count negative.
            m_hp = 0;

            // 割れる
            breakGimmick();

            // se
            GarraLix.Audio.AudioManager.Instance.PlaySe(GarraLix.Audio.SE_ID.VASE_DESTRUCTION_2, false);
            // Every PolygonCollider2D on this object is turned off, including the top collider
            // that SetUp enabled.
            PolygonCollider2D[] pc2ds = transform.GetComponents<PolygonCollider2D>();
            for (int i = 0; i < pc2ds.Length; ++i)
            {
                pc2ds[i].enabled = false;
            }
        }

        return !isBreakGimmick;
    }

    protected override bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        damageGimmickAction();

        // Thunder and Fire return false and every other attribute returns true; the damage is
        // applied either way.
        if ((type == Constants.AttributeType.Thunder ||
             type == Constants.AttributeType.Fire))
        {
            return false;
        }

        return true;
    }

    protected override void breakGimmickAction()
    {
        GameParameter.activeCheckGameObject(m_breakEffect, true);
        m_destroyWaitTimer.reset();

        SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(this);

        //se
        GameParameter.playSe(GarraLix.Audio.SE_ID.VASE_DESTRUCTION, false);
    }

    public override void update()
    {
        // Nothing runs once the destroy timer has ended.
        if (m_destroyTimer.isEnd()) return;

        if (isBreak)
        {
            // The destroy timer is reset when m_destroyWaitTimer.update() returns true, so the
            // fade starts after the wait.
            if (m_destroyWaitTimer.update())
            {
                m_destroyTimer.reset();
            }

            if (m_destroyWaitTimer.isEnd())
            {
                m_destroyTimer.update();

                if (m_destroyTimer.isEnd())
                {
                    destroy();
                }

                // Alpha falls as the destroy timer advances. Example: a normalized position of
                // 0.25 gives alpha 0.75 on every renderer in m_srs.
                float a = 1.0f - m_destroyTimer.getNormalizePosition();
                for (int i = 0; i < m_srs.Length; ++i)
                {
                    m_srs[i].color = new Color(m_srs[i].color.r, m_srs[i].color.g, m_srs[i].color.b, a);
                }
            }
        }
    }

    public override void reset()
    {
        base.reset();

        m_destroyWaitTimer.reset();
        m_destroyTimer.reset();

        m_hp = 1;
        for (int i = 0; i < m_srs.Length; ++i)
        {
            m_srs[i].color = new Color(m_srs[i].color.r, m_srs[i].color.g, m_srs[i].color.b, 1.0f);
        }
        // Hides the break effect shown by breakGimmickAction.
        GameParameter.activeCheckGameObject(m_breakEffect, false);
    }

    public override void passRestartPoint()
    {
        m_isBreakCache = isBreak;
        m_isDropFirstCache = m_isDropFirst;
    }

    public override void restart()
    {
        // A pot already broken at the restart point stays broken; otherwise its drop-first state
        // is restored and the pot is rebuilt.
        if (m_isBreakCache == false)
        {
            m_isDropFirst = m_isDropFirstCache;
            reset();
        }
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <param name="param">入力パラメータ</param>
	public void SetUp(BaseData.GimmickArrangementData param)
    {
        // ギミック配置情報の保存
        m_gimmickArrangementData = param;

        // 左向きなら
        if( param.m_sParam.Length > 6 )
        {
            // 横反転
            transform.localScale = new Vector3((param.m_sParam[6] == 0 ? 1 : -1), 1, 1);
        }

        //引数の絵を表示し、コライダーを有効にする
        if (param.m_sParam.Length > 7)
        {
            // Clamped to the top sprite range. The same index selects the pot sprite by halving
            // and the top collider by parity: 5 gives top sprite 5, pot sprite 2 and collider 1.
            int param_7 = Mathf.Clamp(param.m_sParam[7], 0, m_topSprites.Length - 1);
            m_topSp.sprite = m_topSprites[param_7];
            m_potSp.sprite = m_potSprites[param_7/2];
            m_topColliders[param_7 % 2].enabled = true;
        }
        else//指定がない場合はレアツボ
        {
            m_topSp.sprite = m_topSprites[0];
            m_potSp.sprite = m_potSprites[0];
            m_topColliders[0].enabled = true;
        }

        //RestartPointの引数から難易度に応じたドロップかどうかを取ってくる
        if( param.m_sParam.Length > 11 )
        {
            // Read only when at least 12 short parameters exist; a value of 1 sets the flag for
            // that difficulty.
            m_difficultyDropFlag[0] = (param.m_sParam[8]  == 1) ? true : false;
            m_difficultyDropFlag[1] = (param.m_sParam[9]  == 1) ? true : false;
            m_difficultyDropFlag[2] = (param.m_sParam[10] == 1) ? true : false;
            m_difficultyDropFlag[3] = (param.m_sParam[11] == 1) ? true : false;
        }
    }
}
