/*
 * Defines the interface through which a gimmick placement passes its arrangement data, plus five
 * gimmick components built on GimmickDamage or GimmickBase. BreakableBlock reacts to hits by
 * shaking for a few frames and then losing one HP, which either changes its sprite or hides it
 * with an optional item drop. BurnableBlock reacts only to fire: it plays a burn animation and
 * then hides itself. CatArea finishes a cat event when the player holds a linked cat inside a
 * rectangle and presses up. DamageFloor builds a row of hazard tiles that hurt the player and some
 * enemies, and EndingStatue queues an ending event when the player comes near. SetUp fills each
 * gimmick from short and float parameter arrays, passRestartPoint stores state, and restart later
 * restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarraLix;
using GarraLix.CommonInput;
using GarraLix.Audio;

/// <summary>
/// 指定して、配置するギミックから必要な処理を行わせる
/// </summary>
public interface IGimmickArrangement
{
    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    void SetUp(BaseData.GimmickArrangementData param);
}

/// <summary>
/// ギミック設定類
/// </summary>
public class BreakableBlock : GimmickDamage, IGimmickArrangement
{
    /// <summary>
    /// Selects which sprite list and which damage override apply. SetUp casts m_sParam[1] straight
    /// to this enum, so any value other than 0 or 1 matches neither switch case, leaves the sprite
    /// unchanged, and makes both damage overrides return false.
    /// </summary>
    private enum BLOCKTYPE
    {
        Normal = 0,
        Magic = 1,
    }

    private readonly int BLOCK_BREAK_SE = 102;

    /// <summary>
    /// Frames of shaking per hit, and also the range for the random shake direction. m_shakeCount
    /// counts down from 10 and the shake ends once it goes below zero, so a hit moves the block on
    /// 10 Update calls and restores it on the 11th.
    /// </summary>
    private const int SHAKE_COUNT = 10;

    #region セット設置データ
    /// <summary>
    /// Remaining hits. It also picks the sprite, counted from the end of the list: with 3 sprites,
    /// HP 3 shows index 0 and HP 1 shows index 2.
    /// </summary>
    private int m_hp = 2;
    [SerializeField] private List<Sprite> m_tex;
    [SerializeField] private List<Sprite> m_hardBlockTex;
    /// <summary>
    /// Once set to 1, both damage overrides refuse every hit; restart sets it back to 0.
    /// </summary>
    private byte m_blockMode = 0; // 0:working worked = 1
    private BLOCKTYPE m_blockType = BLOCKTYPE.Normal;
    private short m_dropItemId;
    /// <summary>
    /// Four flags read from SetUp parameters 3 to 6 and passed unchanged to
    /// DropItemManager.dropCheck. They stay false unless the arrangement has at least seven short
    /// parameters.
    /// </summary>
    private bool[] m_difficultyDropFlag = new bool[4];
    #endregion

    private bool m_isShakeStart;
    /// <summary>
    /// Set together with m_isShakeStart when a hit lands, and cleared only in BlockBreakChaeck. No
    /// second hit is taken until the current shake finishes and its HP loss is applied.
    /// </summary>
    private bool m_isDamageFlag;
    /// <summary>
    /// Local position at the moment of the hit. Shaking moves the block by random offsets, and this
    /// value puts it back exactly when the shake ends.
    /// </summary>
    private Vector3 m_initPos = new Vector3();
    private int m_shakeCount = SHAKE_COUNT;
    [SerializeField] private SimpleAnimatorControl m_animeControlDamage = null;
    [SerializeField] private SimpleAnimatorControl m_animeControlBreak = null;

    /// <summary>
    /// HP saved by passRestartPoint; -1 means nothing is saved.
    /// </summary>
    private int m_hpCache = -1;

    #region development
    /// <summary>
    /// Clamps HP to the range 1 to the sprite count and shows the matching sprite, as SetUp does.
    /// The list for the active type must not be empty, because the clamped HP is used as Count -
    /// m_hp.
    /// </summary>
    void Start()
    {
        if (m_hp<= 0)
        {
            m_hp = 1;
        }
        // The block type is the one SetUp gave (Normal unless the arrangement says Magic).
        switch (m_blockType)
        {
        case BLOCKTYPE.Normal:
            if (m_hp > m_tex.Count)
            {
                m_hp = m_tex.Count;
            }
            GetComponent<SpriteRenderer>().sprite = m_tex[m_tex.Count - m_hp];
            break;
        case BLOCKTYPE.Magic:
            if (m_hp > m_hardBlockTex.Count)
            {
                m_hp = m_hardBlockTex.Count;
            }
            GetComponent<SpriteRenderer>().sprite = m_hardBlockTex[m_hardBlockTex.Count - m_hp];
            break;
        }
    }

    /// <summary>
    /// Advances the shake one step per frame while a hit is pending. When the shake reports it has
    /// finished, the HP loss is applied in the same frame.
    /// </summary>
    void Update()
    {
        if (m_isShakeStart)
        {
            if (BlockDamageShake())
            {
                BlockBreakChaeck();
            }
        }
    }
    #endregion

    /// <summary>
    /// Accepts a hit only for a Normal block that is still standing, has HP left and has no hit in
    /// progress. It starts the shake and the damage animation and returns true; the HP loss itself
    /// waits until the shake ends.
    /// </summary>
    protected override bool damageGimmickAction()
    {
        if (m_blockMode == 1)
        {
            return false;
        }
        if (m_blockType != BLOCKTYPE.Normal)
        {
            return false;
        }
        if (m_hp <= 0)
        {
            return false;
        }
        if (m_isDamageFlag == true)
        {
            return false;
        }
        
        { // ダメージ時のブロック震動演出
            // The position is copied before shaking begins so BlockDamageShake can restore it
            // afterwards.
            m_initPos.x = this.transform.localPosition.x;
            m_initPos.y = this.transform.localPosition.y;
            m_initPos.z = this.transform.localPosition.z;
            m_isShakeStart = true;
            m_isDamageFlag = true;
            if (m_animeControlDamage != null)
            {
                m_animeControlDamage.Play(true);
            }
        }
        return true;
    }

    /// <summary>
    /// Counterpart for magic hits. Only a Magic block reacts, the attribute type is not checked,
    /// and a hit is also refused while a shake is running.
    /// </summary>
    protected override bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        if (m_blockMode == 1)
        {
            return false;
        }
        if (m_blockType != BLOCKTYPE.Magic)
        {
            return false;
        }
        if (m_isShakeStart == true)
        {
            return false;
        }
        if (m_hp <= 0)
        {
            return false;
        }
        if (m_isDamageFlag == true)
        {
            return false;
        }

        { // ダメージ時のブロック震動演出
            m_initPos.x = this.transform.localPosition.x;
            m_initPos.y = this.transform.localPosition.y;
            m_initPos.z = this.transform.localPosition.z;
            m_isShakeStart = true;
            m_isDamageFlag = true;
            if (m_animeControlDamage != null)
            {
                m_animeControlDamage.Play(true);
            }
        }
        return true;
    }

    /// <summary>
    /// ブロックダメージ時の震動処理
    /// </summary>
    /// <returns> true = 震動終了</returns>
    private bool BlockDamageShake()
    {
        m_shakeCount--;
        if (m_shakeCount < 0) // プレイヤー震動の終了処理
        {
            m_shakeCount = SHAKE_COUNT;
            m_isShakeStart = false;
            this.transform.localPosition = new Vector3(m_initPos.x,
                                                              m_initPos.y,
                                                              m_initPos.z);
            return true;
        }

        // Each axis gets an offset of 0, 0.01 or 0.02 units, because the integer Random.Range
        // excludes its upper bound. The offset turns negative when a draw from 0..9 is 5 or more,
        // which happens about half the time.
        float shakeSpeedValX = UnityEngine.Random.Range(0, 3) / 100.0f;
        float shakeSpeedValY = UnityEngine.Random.Range(0, 3) / 100.0f;

        int shakeDirValX = UnityEngine.Random.Range(0, SHAKE_COUNT);
        int shakeDirValY = UnityEngine.Random.Range(0, SHAKE_COUNT);
        if (shakeDirValX >= SHAKE_COUNT / 2)
        {
            shakeSpeedValX = -shakeSpeedValX;
        }

        if (shakeDirValY >= SHAKE_COUNT / 2)
        {
            shakeSpeedValY = -shakeSpeedValY;
        }

        // Offsets add to the current position, not to m_initPos, so the block can drift up to
        // about 0.2 units over the 10 frames. The restore at the end of the shake removes that
        // drift.
        Vector3 gimmickPos = new Vector3(this.transform.localPosition.x + shakeSpeedValX, this.transform.localPosition.y + shakeSpeedValY, this.transform.localPosition.z);
        this.transform.localPosition = gimmickPos;
        return false;
    }

    /// <summary>
    /// Applies the single HP loss for a finished shake. At zero HP the block is marked as worked,
    /// its collider and sprite are turned off, an item drop is requested when an item id is set,
    /// and the break sound plays. breakGimmick runs only as the callback of the break animation, so
    /// without m_animeControlBreak it is not called here. Otherwise the sprite moves one step
    /// toward the end of its list.
    /// </summary>
    private void BlockBreakChaeck()
    {
        m_isDamageFlag = false;
        m_hp--;
        if (m_hp <= 0)
        {
            m_hp = 0;
            {
                m_blockMode = 1;
                GetComponent<BoxCollider2D>().enabled = false;
                GetComponent<SpriteRenderer>().enabled=false;
                if (m_dropItemId != 0)
                {
                    // The drop direction is 0 when the player's normalized direction is exactly
                    // 1.0, and 1 for any other value.
                    short direction = (short)((PlayerController.Instance.getDirNormalize() == 1.0f) ? 0 : 1);
                    DropItemManager.Instance.dropCheck(m_dropItemId, this.transform.position, direction, m_difficultyDropFlag);
                }

                AudioManager.Instance.PlaySe(BLOCK_BREAK_SE);
            }

            if (m_animeControlBreak != null)
            {
                m_animeControlBreak.Play(true, () => breakGimmick());
            }

        }
        else
        {
            switch (m_blockType)
            {
            case BLOCKTYPE.Normal:
                {
                    GetComponent<SpriteRenderer>().sprite = m_tex[m_tex.Count - m_hp];
                }
                break;
            case BLOCKTYPE.Magic:
                {
                    GetComponent<SpriteRenderer>().sprite = m_hardBlockTex[m_hardBlockTex.Count - m_hp];
                }
                break;
            }
        }
    }

    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        // m_sParam layout: [0] HP and [1] block type are read unconditionally, [2] is an optional
        // drop item id, and [3]..[6] are optional per-difficulty drop flags, each true only when
        // its value is exactly 1.
        m_hp = param.m_sParam[0];
        m_blockType = (BLOCKTYPE)param.m_sParam[1];
        // HP is clamped as in Start: 0 or less becomes 1, and a value above the sprite count
        // becomes that count. For example, HP 5 with 3 sprites becomes 3 and shows sprite 0.
        if (m_hp <= 0)
        {
            m_hp = 1;
        }
        switch (m_blockType)
        {
        case BLOCKTYPE.Normal:
            {
                if (m_hp > m_tex.Count)
                {
                    m_hp = m_tex.Count;
                }
                GetComponent<SpriteRenderer>().sprite = m_tex[m_tex.Count - m_hp];
             }
             break;
            case BLOCKTYPE.Magic:
             {
                if (m_hp > m_hardBlockTex.Count)
                {
                    m_hp = m_hardBlockTex.Count;
                }
                GetComponent<SpriteRenderer>().sprite = m_hardBlockTex[m_hardBlockTex.Count - m_hp];
             }
             break;
        }

        // ドロップ管理
        if (param.m_sParam.Length > 2)
        {
            m_dropItemId = param.m_sParam[2];
        }
        if (param.m_sParam.Length > 6)
        {
            m_difficultyDropFlag[0] = param.m_sParam[3] == 1 ? true : false;
            m_difficultyDropFlag[1] = param.m_sParam[4] == 1 ? true : false;
            m_difficultyDropFlag[2] = param.m_sParam[5] == 1 ? true : false;
            m_difficultyDropFlag[3] = param.m_sParam[6] == 1 ? true : false;
        }
    }

    /// <summary>
    /// Saves the HP at the checkpoint, including 0 when the block is already broken. restart
    /// rebuilds a broken block only when this saved value is positive.
    /// </summary>
    public override void passRestartPoint()
    {
        m_hpCache = m_hp;
    }

    /// <summary>
    /// Handles two cases. A block broken since the checkpoint (HP 0, saved HP above 0) is rebuilt
    /// with the saved HP, mode 0, collider and sprite on, and the cache cleared to -1. A standing
    /// block whose HP differs from the cache gets the saved HP back when one exists. Both cases
    /// reclamp HP and reselect the sprite, and both animators are reset either way.
    /// </summary>
    public override void restart()
    {
        if (m_hp <= 0 && m_hpCache > 0)
        {
            reset();
            m_hp = m_hpCache;
            m_hpCache = -1;
            m_blockMode = 0;
            GetComponent<BoxCollider2D>().enabled = true;
            GetComponent<SpriteRenderer>().enabled=true;
            switch (m_blockType)
            {
            case BLOCKTYPE.Normal:
                {
                    if (m_hp > m_tex.Count)
                    {
                        m_hp = m_tex.Count;
                    }
                    GetComponent<SpriteRenderer>().sprite = m_tex[m_tex.Count - m_hp];
                }
                break;
            case BLOCKTYPE.Magic:
                {
                    if (m_hp > m_hardBlockTex.Count)
                    {
                        m_hp = m_hardBlockTex.Count;
                    }
                    GetComponent<SpriteRenderer>().sprite = m_hardBlockTex[m_hardBlockTex.Count - m_hp];
                }
                break;
            }
        }
        else if(m_hp > 0 && m_hp != m_hpCache ) {
            if (m_hpCache != -1)
            {
                m_hp = m_hpCache;
            }
            switch (m_blockType)
            {
                case BLOCKTYPE.Normal:
                    {
                        if (m_hp > m_tex.Count)
                        {
                            m_hp = m_tex.Count;
                        }
                        GetComponent<SpriteRenderer>().sprite = m_tex[m_tex.Count - m_hp];
                    }
                    break;
                case BLOCKTYPE.Magic:
                    {
                        if (m_hp > m_hardBlockTex.Count)
                        {
                            m_hp = m_hardBlockTex.Count;
                        }
                        GetComponent<SpriteRenderer>().sprite = m_hardBlockTex[m_hardBlockTex.Count - m_hp];
                    }
                    break;
            }
        }
        if (m_animeControlDamage != null)
        {
            m_animeControlDamage.ReSet(true);
        }
        if (m_animeControlBreak != null)
        {
            m_animeControlBreak.ReSet(true);
        }
    }
    public override void reset()
    {
        base.reset();
    }
}

/// <summary>
/// ギミック設定類
/// </summary>
public class BurnableBlock : GimmickDamage, IGimmickArrangement
{
    private readonly int BURNABLE_SE = 53;

    #region セット設置データ
    /// <summary>
    /// Fixed at one hit. SetUp reads no parameters, so every burnable block breaks after a single
    /// burn.
    /// </summary>
    private int m_hp = 1;
    [SerializeField] private Sprite m_tex;
    [SerializeField] private SingleSpriteAnimation m_anim;

    private byte m_blockMode = 0;// 0:working worked = 1
    #endregion
    private bool m_isEffectStart;
    /// <summary>
    /// True when the block was already burned at the last checkpoint; restart leaves such a block
    /// burned.
    /// </summary>
    private bool m_isBreakCache = false;

    /// <summary>
    /// Fire particle effect created once in Start as a child of this object, and kept stopped until
    /// a fire hit.
    /// </summary>
    private Effect m_oneEffect = null;

    /// <summary>
    /// Coroutine that waits the given seconds and then runs the action. WaitForSeconds uses scaled
    /// time, so it follows Time.timeScale.
    /// </summary>
    IEnumerator DelayMethod( float waitTime, Action action ) {
        yield return new WaitForSeconds( waitTime ) ;
        action() ;
    }

    #region development
    void Start()
    {
        // The effect is created at the origin under this object, then placed at local (0,0) so it
        // sits on the block.
        m_oneEffect = EffectManager.Instance.Create(Constants.EffectID.BurnableOnefire, Vector3.zero, Quaternion.identity, gameObject.transform);
        m_oneEffect.SetLocalPosition(new Vector2(0.0f, 0.0f));
        m_oneEffect.SetSize(1.0f, ParticleSystemScalingMode.Local);
        m_oneEffect.Stop();
    }

    /// <summary>
    /// Polls the burn animation, and the block loses its HP when the animation ends. If no
    /// animation is assigned, the burn flag is dropped without breaking the block.
    /// </summary>
    void Update()
    {
        if (m_isEffectStart)
        {
            if (m_anim == null)
            {
                m_isEffectStart = false;
                return;
            }
            if (m_anim.isEnd())
            { // 終了
                m_isEffectStart = false;
                burnedBreakChaeck();
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// Takes a normal hit only when the player's current weapon attribute is Fire, the block is not
    /// burned, and no burn is running. It plays the sound, the animation and the fire effect, then
    /// returns true.
    /// </summary>
    protected override bool damageGimmickAction()
    {
        if (m_blockMode == 1)
        {
            return false;
        }
        if (m_isEffectStart == true)
        {
            return false;
        }
        if (PlayerController.Instance.WeaponType != Constants.AttributeType.Fire)
        {
            return false;
        }

        AudioManager.Instance.PlaySe(BURNABLE_SE);
        m_isEffectStart = true;
        m_anim.Play();
        m_oneEffect.Play();
        return true;
    }

    /// <summary>
    /// Checks the attribute passed in instead of the player's weapon. It starts the same burn but
    /// returns false even when the burn starts.
    /// </summary>
    protected override bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        if (m_blockMode == 1)
        {
            return false;
        }
        if (m_isEffectStart == true)
        {
            return false;
        }
        if (type != Constants.AttributeType.Fire)
        {
            return false;
        }

        AudioManager.Instance.PlaySe(BURNABLE_SE);
        m_isEffectStart = true;
        m_anim.Play();
        m_oneEffect.Play();
        return false;
    }

    /// <summary>
    /// With HP 1 the first call breaks the block. It is marked as burned, its collider and sprite
    /// turn off at once, and breakGimmick runs one second later through DelayMethod.
    /// </summary>
    private void burnedBreakChaeck()
    {
        m_hp--;
        if (m_hp <= 0)
        {
            m_hp = 0;
            m_blockMode = 1;
            GetComponent<BoxCollider2D>().enabled = false;
            GetComponent<SpriteRenderer>().enabled=false;
            StartCoroutine(DelayMethod(1f,()=> { // 絵を消す
                breakGimmick() ;
            })) ;
        }
    }
    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    public void SetUp( BaseData.GimmickArrangementData param )
    {
    }

    /// <summary>
    /// Records whether the block was already burned when the checkpoint was passed.
    /// </summary>
    public override void passRestartPoint() {
        m_isBreakCache = m_blockMode == 0 ? false : true;
    }
    
    public override void restart()
    {
        // Only a block burned after the last checkpoint is rebuilt, with its collider and sprite
        // turned back on. One already burned at the checkpoint stays burned.
        if (m_blockMode == 1 && !m_isBreakCache)
        {
            reset();
            m_hp = 1;
            m_blockMode = 0;
            m_isEffectStart = false;
            m_isBreakCache = false;
            GetComponent<BoxCollider2D>().enabled = true;
            GetComponent<SpriteRenderer>().enabled=true;
            GetComponent<SpriteRenderer>().sprite = m_tex;
            // Stops the fire effect in case it is still playing from the burn.
            m_oneEffect.Stop();
        }
    }

    public override void reset()
    {
        base.reset();
    }
}

/// <summary>
/// Event zone that completes when the player, hugging one of the linked cats with a matching area
/// id, presses up inside its rectangle. Completion can spawn a drop with a flash, ends the area for
/// good, and puts out the other linked cats.
/// </summary>
public class CatArea : GimmickBase, IGimmickArrangement
{
    private readonly int EMERGENCE_SE = 64;

    int m_playerLayer;

    /// <summary>
    /// Cats registered through SetLinkDatas. The list is cleared by SetUp and again when the event
    /// completes.
    /// </summary>
    private List<Cat> m_linkDatas = new List<Cat>();
    private bool m_playerHit;
    /// <summary>
    /// True while the up-button help is shown. It also gates completion: it is set only at the end
    /// of the frame that first qualifies, so pressing up counts from the next frame on.
    /// </summary>
    private bool m_inArea;
    private int m_catAreaId;
    private short m_dropItemId;
    private bool[] m_difficultyDropFlag = new bool[4];
    /// <summary>
    /// Trigger rectangle built from four float parameters, position first and then size. It stays a
    /// zero-size rect when fewer than four values are given.
    /// </summary>
    private Rect m_catEventArea = new Rect();

    public int CatAreaId
    {
        get { return m_catAreaId; }
        set { m_catAreaId = value; }
    }

    /// <summary>
    /// Adds a cat without checking for duplicates.
    /// </summary>
    public void SetLinkDatas(Cat liondata)
    {
        m_linkDatas.Add(liondata);
    }

    private bool m_end; // 最後
    public bool End
    {
        get { return m_end; }
        set { m_end = value; }
    }

    /// <summary>
    /// A cat qualifies only if it is one of the linked cats, compared by Unity instance id, and its
    /// CatGimmickAreaId equals this area's id. Null never qualifies.
    /// </summary>
    private bool CatCheck(Cat lion)
    {
        if (lion == null)
        {
            return false;
        }
        bool checkflag = false;

        for (int i = 0; i < m_linkDatas.Count; i++)
        {
            if (m_linkDatas[i].GetInstanceID() == lion.GetInstanceID())
            {
                checkflag = true;
                break;
            }
        }
        if (checkflag == false)
        {
            return false;
        }

        if (m_catAreaId != lion.CatGimmickAreaId)
        {
            return false;
        }

        return true;
    }

    #region development
    void Start()
    {
        m_playerLayer = LayerMask.NameToLayer("Player");
    }

    void Update()
    {

    }
    #endregion

    /// <summary>
    /// Does nothing once the event has ended. Completion needs every condition at once: the player
    /// inside the rect, in the cat-hug state with a qualifying cat, vertical input of 0.98 or more,
    /// the player alive, and the help already shown.
    /// </summary>
    public override void update()
    {
        if(m_end) { return; } // 演出終わったあとは何もしない

        if (PlayerController.Instance.CollisionRect(m_catEventArea)
            && PlayerController.Instance.State.IsCatHug()
            && CatCheck(PlayerController.Instance.GetHugCat()))
        {
            m_playerHit = true;
            if (InputManager.Instance.GetVerticalPow(0)>=0.98f
                && !PlayerController.Instance.isDead()
                && m_inArea==true)
            {
                // With no drop item id, the sound, flash and drop are skipped, but the event still
                // completes.
                if(m_dropItemId != 0)
                {
                    AudioManager.Instance.PlaySe(EMERGENCE_SE);
                    Fade.Instance.PlayFlash();
                    short direction = (short)((PlayerController.Instance.getDirNormalize() == 1.0f) ? 0 : 1);
                    DropItemManager.Instance.dropCheck(m_dropItemId, this.transform.position, direction, m_difficultyDropFlag);
                }
                m_end = true;

                // The help is deleted here while m_inArea stays true. Because m_end stops every
                // later update, the help is not created again.
                ButtonHelp.Delete(gameObject.GetInstanceID());
                PlayerController.Instance.GetHugCat().NotificationDedicatedPedestal();

                // Every linked cat still in IGNITION mode is set to NONE, and every living linked
                // cat other than the hugged one is extinguished. The hugged cat is looked up again
                // on each pass, before catHugEnd is called below.
                for (int v = 0; v < m_linkDatas.Count; v++)
                {
                    if (m_linkDatas[v].CatAreaMode
                        == Cat.CatAreaModeEnum.IGNITION)
                    {
                        m_linkDatas[v].CatAreaMode = Cat.CatAreaModeEnum.NONE;
                    }
                    if (PlayerController.Instance.GetHugCat().GetInstanceID()
                        != m_linkDatas[v].GetInstanceID()
                        && !m_linkDatas[v].IsDead)
                    {
                        m_linkDatas[v].Extinguish();
                    }
                }
                // The list is emptied before the hug ends, so any later CatCheck rejects every
                // cat.
                m_linkDatas.Clear();
                PlayerController.Instance.catHugEnd();
            }
        }
        else
        {
            m_playerHit = false;
        }

        // Shows the up-button help on the first frame the player qualifies and removes it on the
        // first frame they stop, keyed by this object's instance id.
        if (m_playerHit == true)
        {
            if (m_inArea == false)
            {
                ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID());
                m_inArea = true;
            }
        }
        else if (m_inArea == true)
        {
            m_inArea = false;
            ButtonHelp.Delete(gameObject.GetInstanceID());
        }
    }

    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    public void SetUp( BaseData.GimmickArrangementData param )
    {
        // [0] area id and [1] drop item id are read unconditionally. [2]..[5] become drop flags
        // only when the array has at least six entries, each true only for the value 1.
        m_catAreaId = param.m_sParam[0];
        m_dropItemId = param.m_sParam[1];

        if (param.m_sParam.Length > 5)
        {
            m_difficultyDropFlag[0] = param.m_sParam[2] == 1 ? true : false;
            m_difficultyDropFlag[1] = param.m_sParam[3] == 1 ? true : false;
            m_difficultyDropFlag[2] = param.m_sParam[4] == 1 ? true : false;
            m_difficultyDropFlag[3] = param.m_sParam[5] == 1 ? true : false;
        }

        if(4 <= param.m_fParam.Length)
        {
            m_catEventArea = new Rect(
                new Vector2(param.m_fParam[0], param.m_fParam[1]),
                new Vector2(param.m_fParam[2], param.m_fParam[3])
            );
        }

        m_linkDatas.Clear();
        this.GetComponent<SpriteRenderer>().enabled=false;
    }
}

/// <summary>
/// ギミック設定類
/// </summary>
public class DamageFloor : GimmickBase, IGimmickArrangement
{
    #region セット設置データ
    /// <summary>
    /// Any nonzero value takes the fire branch: sprites 2 and 3, the lava effect, and the lava
    /// check on enemies.
    /// </summary>
    private int m_type = 0; // 0 poison 1 fire
    /// <summary>
    /// Number of tiles laid side by side; SetUp raises values below 1 to 1.
    /// </summary>
    private int m_num = 0;
    private int m_playerLayer;
    private int m_enemyLayer;
    /// <summary>
    /// Damage read from the gimmick database in SetUp and passed to AttackPowerPreference.
    /// </summary>
    private int m_playerDamageValue = 1;
    /// <summary>
    /// Needs four sprites: [0] and [1] for a tile and its DamageFloorObj2 child in poison mode, and
    /// [2] and [3] for the same two in fire mode.
    /// </summary>
    [SerializeField] private List<Sprite> m_texs = new List<Sprite>();
    private int m_debugViewParam;
    private bool m_debugEnable = false;
    #endregion

    /// <summary>
    /// Parallel lists filled together in FloorSetUp. m_effectPlays[i] records whether
    /// m_loopEffects[i] is playing, so Play and Stop are called only on a change.
    /// </summary>
    private List<Effect> m_loopEffects = new List<Effect>();
    private List<bool> m_effectPlays = new List<bool>();

    public int GetDebugViewParam()
    {
        return m_debugViewParam;
    }

    #region development
    void Start()
    {
        m_playerLayer = LayerMask.NameToLayer("Player");
        m_enemyLayer = LayerMask.NameToLayer("Enemy");
    }

    /// <summary>
    /// Stops every playing tile effect while WallMimicry is set; update does the same before
    /// returning early.
    /// </summary>
    public override void updateAlways()
    {
        if (WallMimicry)
        {
            for (int i = 0; i < m_loopEffects.Count; i++)
            {
                if (m_loopEffects[i] != null && m_effectPlays[i])
                {
                    {
                        m_effectPlays[i] = false;
                        m_loopEffects[i].Stop();
                    }
                }
            }
        }
    }

    public override void update()
    {
        if (WallMimicry)
        {
            for (int i = 0; i < m_loopEffects.Count; i++)
            {
                if (m_loopEffects[i] != null && m_effectPlays[i])
                {
                    {
                        m_effectPlays[i] = false;
                        m_loopEffects[i].Stop();
                    }
                }
            }
            return;
        }
        // Outside WallMimicry, each effect stops when the camera check reports its position off
        // screen with the given margins. It reactivates and plays again when the position comes
        // back.
        for (int i = 0; i < m_loopEffects.Count; i++)
        {
            if (m_loopEffects[i] != null)
            {
                if (CameraManager.Instance.CheckScreenOutSetVersion(m_loopEffects[i].transform.position, -1f, -1f, 2f, 2f))
                {
                    if (m_effectPlays[i])
                    {
                        {
                            m_effectPlays[i] = false;
                            m_loopEffects[i].Stop();
                        }
                    }
                }
                else
                {
                    if (m_effectPlays[i] == false)
                    {
                        {
                            m_effectPlays[i] = true;
                            m_loopEffects[i].gameObject.SetActive(true);
                            m_loopEffects[i].Play();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls damage on every physics step the player's rigidbody stays inside the trigger, skipping
    /// only while the player is invincible.
    /// </summary>
    private void OnTriggerStay2D( Collider2D collision )
    {
        if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
        {
            if (PlayerController.Instance.isInvincibe()) { return; }

            PlayerController.Instance.damage(AttackInfoToPlayer.AttackData);
            return;
        }
    }

    /// <summary>
    /// Enemies are checked once, on entering. An enemy is damaged only when
    /// IsUnaffectedDamageGimmick returns true for this pool type, and nothing happens when the
    /// rigidbody has no EnemyBase.
    /// </summary>
    private void OnTriggerEnter2D( Collider2D collision )
    {
        if (collision.attachedRigidbody != null && collision.gameObject.layer == m_enemyLayer)
        {
            EnemyBase enemyBase = collision.attachedRigidbody.GetComponent<EnemyBase>();
            if (m_type == 0)
            {
                // 毒沼地
                if (enemyBase != null)
                {
                    if (!enemyBase.IsUnaffectedDamageGimmick(Constants.DamageGimmick.PoisonSwamp)) { return; }
                    enemyBase.damage(AttackInfoToEnemy.AttackData);
                }
            }
            else
            {// 溶岩
                if (enemyBase != null)
                {
                    if (!enemyBase.IsUnaffectedDamageGimmick(Constants.DamageGimmick.Lava)) { return; }
                    enemyBase.damage(AttackInfoToEnemy.AttackData);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds the tile row. It clears ParentObj's children, clones the DamageFloorObj template
    /// m_num times under ParentObj, and gives each clone its sprites and a looping pool effect. It
    /// then hides the template and stretches both colliders to cover the row.
    /// </summary>
    private void FloorSetUp()
    {
        Transform trans = gameObject.transform.Find("ParentObj");
        trans.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        // The outer loop repeats the destroy pass until ParentObj has no children left.
        while (gameObject.transform.Find("ParentObj").transform.childCount != 0)
        {
            foreach (Transform n in trans.transform)
            {
                GameObject.DestroyImmediate(n.gameObject);
            }
        }
        // The template is activated so its clones start active, and it is deactivated again after
        // the loop.
        gameObject.transform.Find("DamageFloorObj").gameObject.SetActive(true);
        m_loopEffects.Clear();
        m_effectPlays.Clear();

        // Read from the root collider before it is resized below, and used as the single-tile size
        // and offset.
        Vector2 offSet = gameObject.GetComponent<BoxCollider2D>().size;
        Vector2 offSetPos = gameObject.GetComponent<BoxCollider2D>().offset;
        for (int i = 0; i < m_num; i++)
        {
            // 配置
            GameObject block = Instantiate(gameObject.transform.Find("DamageFloorObj").gameObject, trans);
            // Tiles are spaced 0.005 less than the tile width, so neighbours overlap slightly.
            // With width 1, tile 2 sits at x = 1.99.
            block.transform.localPosition = new Vector3(i * (offSet.x - 0.005f), 0.0f, 0.0f);
            if (m_type == 0)
            {
                block.transform.GetComponent<SpriteRenderer>().sprite = m_texs[0];
                block.transform.Find("DamageFloorObj2").GetComponent<SpriteRenderer>().sprite = m_texs[1];
            }
            else
            {
                block.transform.GetComponent<SpriteRenderer>().sprite = m_texs[2];
                block.transform.Find("DamageFloorObj2").GetComponent<SpriteRenderer>().sprite = m_texs[3];
            }

            var type = m_type == 0 ? Constants.EffectID.PoisonPool : Constants.EffectID.LavaPool;
            // An effect that fails to create is skipped, so the effect lists can hold fewer
            // entries than there are tiles.
            Effect loopEffect = EffectManager.Instance.Create(type, Vector3.zero, Quaternion.identity, block.gameObject.transform, true);
            if (loopEffect != null)
            {
                loopEffect.SetLocalPosition(new Vector2(0.0f, 0.0f));
                loopEffect.SetSize(1.0f, ParticleSystemScalingMode.Local);

                loopEffect.Play();

                m_loopEffects.Add(loopEffect);
                m_effectPlays.Add(true);
            }
        }
        gameObject.transform.Find("DamageFloorObj").gameObject.SetActive(false);
        // The root collider covers all tiles and is 0.2 taller and raised by 0.1, while
        // ParentObj's collider covers them at the original height. With 3 tiles of width 1, size x
        // is 3 and offset x is (3-1)*0.5 = 1, spanning -0.5 to 2.5 around tiles at 0, 0.995 and
        // 1.99; the original x offset is dropped.
        gameObject.GetComponent<BoxCollider2D>().size = new Vector2(m_num * offSet.x, offSet.y + 0.2f);
        gameObject.GetComponent<BoxCollider2D>().offset = new Vector2((m_num - 1.0f) * (offSet.x / 2.0f), offSetPos.y + 0.1f);
        gameObject.transform.Find("ParentObj").GetComponent<BoxCollider2D>().size = new Vector2(m_num * offSet.x, offSet.y);
        gameObject.transform.Find("ParentObj").GetComponent<BoxCollider2D>().offset = new Vector2((m_num - 1.0f) * (offSet.x / 2.0f), offSetPos.y);
    }
    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    public void SetUp( BaseData.GimmickArrangementData param )
    {
        // [0] is the floor type and [2] the tile count; [1] is not read here.
        m_type = param.m_sParam[0];

        BaseData.GimmickBaseData gimmickData = GimmickDB.Instance[Constants.GimmickType.DamageFloor];
        m_playerDamageValue = gimmickData.m_damage;
        m_num = param.m_sParam[2];
        if (m_num <= 0)
        {
            m_num = 1;
        }
        FloorSetUp();

        AttackPowerPreference(m_playerDamageValue, 999);
    }

    public override void restart()
    {
        reset();
    }
    public override void reset()
    {
        base.reset();
    }

    /// <summary>
    /// デバッグ用　調整表示
    /// </summary>
    /// <param name="param"></param>
    public void SetDebugView( int param, int type, int num )
    {
        // Debug preview of the tile layout. A changed param clears m_debugEnable, then 0 deletes
        // the preview tiles and 1 creates them. Both helpers return at once when m_debugEnable is
        // already true and set it otherwise, so each param change causes at most one create or
        // delete.
        m_type = type;
        m_num = num;
        if (param != m_debugViewParam)
        {
            m_debugViewParam = param;
            m_debugEnable = false;
        }
        //当たり判定を生成する
        if (m_debugViewParam == 0)
        {
            DebugDeleteObject();
        }
        else
        if (m_debugViewParam == 1)
        {
            DebugCreateObject();
        }
    }

    /// <summary>
    /// Places sprite-only copies of the template with the same spacing as FloorSetUp. It adds no
    /// effects, changes no colliders, and does not clear existing children first.
    /// </summary>
    public void DebugCreateObject()
    {
        if (m_debugEnable == true)
        {
            return;
        }
        m_debugEnable = true;
        Transform trans = gameObject.transform.Find("ParentObj");
        trans.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        Vector2 offSet = gameObject.GetComponent<BoxCollider2D>().size;
        Vector2 offSetPos = gameObject.GetComponent<BoxCollider2D>().offset;
        for (int i = 0; i < m_num; i++)
        {
            // 配置
            GameObject block = Instantiate(gameObject.transform.Find("DamageFloorObj").gameObject, trans);
            block.transform.localPosition = new Vector3(i * (offSet.x - 0.005f), 0.0f, 0.0f);
            if (m_type == 0)
            {
                block.transform.GetComponent<SpriteRenderer>().sprite = m_texs[0];
                block.transform.Find("DamageFloorObj2").GetComponent<SpriteRenderer>().sprite = m_texs[1];
            }
            else
            {
                block.transform.GetComponent<SpriteRenderer>().sprite = m_texs[2];
                block.transform.Find("DamageFloorObj2").GetComponent<SpriteRenderer>().sprite = m_texs[3];
            }
        }
    }

    /// <summary>
    /// Removes every child of ParentObj, including the tiles made by FloorSetUp.
    /// </summary>
    public void DebugDeleteObject()
    {
        if (m_debugEnable == true)
        {
            return;
        }
        m_debugEnable = true;
        Transform trans = gameObject.transform.Find("ParentObj");
        while (gameObject.transform.Find("ParentObj").transform.childCount != 0)
        {
            foreach (Transform n in trans.transform)
            {
                GameObject.DestroyImmediate(n.gameObject);
            }
        }
    }
}

/// <summary>
/// Starts the ending introduction event once, on the first update where the player is horizontally
/// within EVENT_DISTANCE of m_transform. Vertical distance is ignored.
/// </summary>
public class EndingStatue : GimmickBase, IGimmickArrangement
{
    [SerializeField] Transform m_transform = null;
    private bool m_isEvent = false;
    [SerializeField]
    private readonly float EVENT_DISTANCE = 6f;
    public override void update()
    {
        if (!m_isEvent)
        {
            var playerPos = PlayerController.Instance.Player.transform.position;
            if (Mathf.Abs(m_transform.position.x - playerPos.x) < EVENT_DISTANCE)
            {
                EventManager.Instance.AddEndingIntroductionEvent();
                m_isEvent = true;
            }
        }
    }
    /// <summary>
    /// セットアップ関数
    /// ギミックの配置からのみ呼ぶ
    /// </summary>
    /// <param name="param"></param>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        // [0] and [1] set the x and y scale, and the two-argument Vector3 constructor makes z 0.
        // With fewer than two values the scale stays unchanged.
        if (param.m_fParam.Length > 1)
        {
            m_transform.localScale = new Vector3(param.m_fParam[0], param.m_fParam[1]);
        }
    }

    /// <summary>
    /// Returns the world position of m_transform, the same point the distance check in update
    /// measures from.
    /// </summary>
    public Vector3 GetCentorPosition()
    {
        return m_transform.position;
    }
}
