/*
 * Implements a stage block that breaks after being hit. When damageGimmickAction accepts a hit, it
 * saves the current local position and starts the shake. After that, Update calls DamageShake on
 * every frame in which the battle is not fully stopped. The block jitters for ten frames; on the
 * next frame it snaps back to the saved position, and BreakChaeck takes one point of life. With
 * the starting life of 1, the first completed shake breaks the block: the block plays a sound,
 * starts an effect, turns off its colliders and sprite, and drops its item if it has one.
 */
using UnityEngine;
using System;
using GarraLix.Audio;

public class PlayerAttackAffected : GimmickDamage
{
    /// <summary>効果音.石</summary>
    private readonly int BREAK_SE = 65;
    /// <summary>振動の試行回数</summary>
    private const int SHAKE_COUNT = 10;

    /// <summary>ドロップアイテムの決定に使用するフラグ</summary>
    [SerializeField]
    private bool[] m_difficultyDropFlag = new bool[4];

    /// <summary>ドロップアイテムID</summary>
    [SerializeField]
    private short m_dropItemId;

    /// <summary>LP</summary>
    private int m_hp = 1;

    /// <summary>初期座標の保存</summary>
    private Vector3 m_initPos = new Vector3();

    /// <summary>振動を開始する</summary>
    private bool m_isShakeStart = false;

    /// <summary>ダメージアクションのフラグ(連続でダメージアクションがかからない為)</summary>
    private bool m_isDamageFlag = false;

    /// <summary>振動した回数</summary>
    private int m_shakeCount = SHAKE_COUNT;

    Counter m_counter = null;

    /// <summary>
    /// ドロップアイテムIDのゲッター
    /// </summary>
    public short DropItemId
    {
        get
        {
            return m_dropItemId;
        }
    }

    /// <summary>
    /// 難易度
    /// </summary>
    public bool[] DifficultyDropFlag
    {
        get
        {
            return m_difficultyDropFlag;
        }
    }

    /// <summary>
    /// オブジェクトにセットアップを行う
    /// </summary>
    public void setupComponent(short dropItemId, bool[] difficultyDropFlag)
    {
        m_dropItemId = dropItemId;
        // The caller's array is stored by reference, so later changes to it affect the drop
        // decision.
        m_difficultyDropFlag = difficultyDropFlag;

        //プレイヤーの攻撃判定Object生成と同じLayer
        gameObject.layer = LayerMask.NameToLayer("PlayerAttackAffectedStage");
    }

    /// <summary>
    /// 破壊判定
    /// アイテムのドロップや消滅を行う
    /// </summary>
    private void BreakChaeck()
    {
        //中で生成したのでフラグをここで戻しておく
        m_isDamageFlag = false;

        // m_hp starts at 1, so the first completed shake brings it to 0 and breaks the block.
        m_hp--;
        if (m_hp <= 0)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(BREAK_SE, false);

            //ブロックが揺れて消えるのでエフェクトは下に
            var effectPos = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y-1f, this.gameObject.transform.localPosition.z);
            // The break effect is started with an empty completion callback.
            SingletonMonoBehaviour<GimmickManager>.Instance.EffectBreakPlayStart(effectPos, () => {

            });

            if (GetComponent<BoxCollider2D>() != null)
            {
                GetComponent<BoxCollider2D>().enabled = false;
            }

            if (GetComponent<PolygonCollider2D>() != null)
            {
                GetComponent<PolygonCollider2D>().enabled = false;
            }

            // The object must have a SpriteRenderer; only its visuals and colliders are turned
            // off, and the GameObject itself stays active.
            GetComponent<SpriteRenderer>().enabled = false;

            if (m_dropItemId != 0)
            {
                // A player direction of exactly 1 is sent as 0, and any other direction is sent as
                // 1.
                int normalizeDir = (PlayerController.Instance.getDirNormalize() == 1f) ? 0 : 1;

                SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(m_dropItemId, this.transform.position, (short)normalizeDir, m_difficultyDropFlag, true);
            }
        }
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update()
    {
        if (BattleManager.isAllStop()) return;

        // A broken block ignores everything, because life never goes back up.
        if (m_hp <= 0) return;

        if (m_isShakeStart)
        {
            if (DamageShake())
            {
                BreakChaeck();
            }
            
        }
    }
    
    /// <summary>
    /// 振動させる処理
    /// </summary>
    private bool DamageShake()
    {
        // The counter starts at 10 and counts down 9 to 0 across ten jittered frames; on the next
        // frame it reaches -1, and the block is restored and reports that the shake is done.
        m_shakeCount--;
        if (m_shakeCount < 0)
        {
            m_isShakeStart = false;
            // The counter is reset here so that a later hit would get a full shake again.
            m_shakeCount = SHAKE_COUNT;

            this.transform.localPosition = new Vector3(m_initPos.x,m_initPos.y,m_initPos.z);

            //試行回数終了
            return true;
        }

        float wkFloat = 0.00f;
        float wkHeight = 0.00f;

        // Random.Range with integers excludes the upper bound, so each offset is 0, 0.01 or 0.02
        // units.
        wkFloat = UnityEngine.Random.Range(0, 3) / 100f;
        wkHeight = UnityEngine.Random.Range(0, 3) / 100f;

        // Values 5 to 9 out of 0 to 9 flip the sign, so each axis has an even chance of moving
        // either way.
        int wkRandomDir = UnityEngine.Random.Range(0, SHAKE_COUNT);
        int wkRandomHeight = UnityEngine.Random.Range(0, SHAKE_COUNT);

        if(wkRandomDir >= ((int)SHAKE_COUNT/2))
        {
            wkFloat = -wkFloat;
        }
        if (wkRandomHeight >= ((int)SHAKE_COUNT / 2))
        {
            wkHeight = -wkHeight;
        }

        // Offsets are added to the current position rather than to m_initPos, so the block drifts
        // until the final frame restores it.
        Vector3 pos = new Vector3(this.transform.localPosition.x + wkFloat, this.transform.localPosition.y + wkHeight, this.transform.localPosition.z);

        this.transform.localPosition = pos;
        
        return false;
    }

    /// <summary>
    /// ダメージアクション
    /// </summary>
    protected override bool damageGimmickAction()
    {
        // A hit is rejected while a shake is running, after the block has broken, or while the
        // damage flag is still set from the previous hit.
        if (m_isShakeStart) return false;

        if (m_hp <= 0) return false;

        if (m_isDamageFlag) return false;

        //初期の座標を保存しておく
        m_initPos = this.transform.localPosition;

        m_isShakeStart = true;
        m_isDamageFlag = true;

        // Returning true marks the hit as accepted; BreakChaeck clears the damage flag again when
        // the shake ends.
        return true;
    }

}
