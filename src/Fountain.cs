/*
 * Fountain gimmick that cycles through a list of sprites until Ice magic hits it, then stays
 * frozen for a set time. While unfrozen, update drives Animation, which steps m_spriteIndex each
 * time m_counter runs out. An Ice hit swaps in m_frozenSprite and makes the BoxCollider2D solid.
 * While frozen, update adds Time.deltaTime to m_second, and once it reaches m_freezingTime the
 * fountain gets its first sprite, a fresh counter and its trigger collider back.
 */
using System.Collections.Generic;
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 噴水クラス
/// </summary>
public class Fountain : GimmickDamage, IGimmickArrangement
{
    #region SE

    /// <summary>
    /// Sound effect id passed to AudioManager.PlaySe when the fountain freezes.
    /// </summary>
    readonly int FREEZE_SE = 66;

    #endregion

    //------------------------------------------------------------------------------
    /// <summary>
    /// スプライトリスト
    /// </summary>
    //------------------------------------------------------------------------------
    [SerializeField]
    List<Sprite> m_spriteList = new List<Sprite>();

    //------------------------------------------------------------------------------
    /// <summary>
    /// 凍ったときのスプライト
    /// </summary>
    //------------------------------------------------------------------------------
    [SerializeField]
    Sprite m_frozenSprite;

    //------------------------------------------------------------------------------
    /// <summary>
    /// スプライトレンダー
    /// </summary>
    //------------------------------------------------------------------------------
    private SpriteRenderer m_spriteRender;

    //------------------------------------------------------------------------------
    /// <summary>
    /// プレイヤーのレイヤー
    /// </summary>
    //------------------------------------------------------------------------------
    private int m_playerLayer = 0;

    //------------------------------------------------------------------------------
    /// <summary>
    /// 凍ってからの経過秒数
    /// </summary>
    //------------------------------------------------------------------------------
    private float m_second = 0;

    //------------------------------------------------------------------------------
    /// <summary>
    /// 凍っている時間
    /// </summary>
    //------------------------------------------------------------------------------
    [SerializeField]
    private float m_freezingTime = 60.0f;

    //------------------------------------------------------------------------------
    /// <summary>
    /// 凍ってるか
    /// </summary>
    //------------------------------------------------------------------------------
    private bool m_freezeState = false;

    //------------------------------------------------------------------------------
    /// <summary>
    /// アニメーションのやつ
    /// </summary>
    //------------------------------------------------------------------------------
    private Counter m_counter;

    //------------------------------------------------------------------------------
    /// <summary>
    /// スプライトの配列番号
    /// </summary>
    //------------------------------------------------------------------------------
    private int m_spriteIndex = 0;

    //------------------------------------------------------------------------------
    /// <summary>
    /// 何フレームで変わるかの設定
    /// </summary>
    //------------------------------------------------------------------------------
    [SerializeField]
    private int m_frame_scale = 24; //ここでインスペから設定

    //------------------------------------------------------------------------------
    /// <summary>
    /// スタート
    /// </summary>
    //------------------------------------------------------------------------------
    void Start()
    {
        m_playerLayer = LayerMask.NameToLayer("Player");

        // SetUp does the same lookup, so whichever of the two runs first caches the renderer.
        if (m_spriteRender == null)
        {
            m_spriteRender = this.transform.GetComponent<SpriteRenderer>();
        }
        m_counter = Counter.create(m_frame_scale, true);
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// 更新
    /// </summary>
    //------------------------------------------------------------------------------
    public override void update()
    {
        //-------------------------------------------------
        //凍った判定のばあい
        //-------------------------------------------------
        if (m_freezeState)
        {
            // m_second advances only while frozen and is reset to 0 on thaw, so each freeze lasts
            // m_freezingTime seconds of scaled game time.
            m_second += Time.deltaTime;

            //凍った判定からdurationの時間になるとき
            if (m_second >= m_freezingTime)
            {
                //各種定義
                m_second = 0;
                // Thawing restarts both the sprite index and the counter, so the loop resumes from
                // the first sprite.
                m_freezeState = false;
                m_spriteIndex = 0;
                m_spriteRender.sprite = m_spriteList[m_spriteIndex];
                m_counter = Counter.create(m_frame_scale, true);

                // Back to a trigger collider, undoing the solid collider set on freezing.
                this.transform.GetComponent<BoxCollider2D>().isTrigger = true;
            }
        }
        //------------------------------------------------
        //凍ってないときの処理
        //------------------------------------------------
        else
        {
            Animation();
        }
    }

    private void Animation()
    {
        if (m_counter.update())
        {
            // wrap cycles the index; for example, with 3 sprites index 2 becomes 0. The counter is
            // then reloaded with m_frame_scale for the next step.
            m_spriteIndex = GameParameter.wrap(m_spriteIndex + 1, 0, m_spriteList.Count);
            m_counter.set(m_frame_scale);
            m_spriteRender.sprite = m_spriteList[m_spriteIndex];
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 初期化：セットアップパラメーター
    /// </summary>
    /// <param name="param">データタイプ</param>
    //------------------------------------------------------------------
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        if (m_spriteRender == null)
        {
            m_spriteRender = this.transform.GetComponent<SpriteRenderer>();
        }

        // Shows the first sprite at placement, so m_spriteList must not be empty.
        m_spriteRender.sprite = m_spriteList[0];
        // When present, the first two float parameters set the x and y scale. Otherwise the
        // existing scale stays.
        if (param.m_fParam.Length >= 2)
            gameObject.transform.localScale = new Vector3(param.m_fParam[0], param.m_fParam[1], 1f);
    }

    /// <summary>
    /// ダメージを受けた時の関数
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    protected override bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        //既に凍っていたらなにもしない
        if (m_freezeState)
        {
            // Hits are ignored while frozen, so a second Ice hit does not restart m_second.
            return false;
        }

        //凍る属性以外の場合
        if (type != Constants.AttributeType.Ice)
        {
            // Attributes other than Ice leave the fountain unchanged.
            return false;
        }

        //凍る
        m_freezeState = true;
        // The freeze sound plays once per freeze, since repeat hits return earlier.
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(FREEZE_SE);

        //アイススプライト変更
        m_spriteRender.sprite = m_frozenSprite;

        //當たり判定を空ける
        this.transform.GetComponent<BoxCollider2D>().isTrigger = false;

        // Returns false on every path, the same value the base GimmickDamage implementation
        // returns.
        return false;
    }
}
