/*
 * Drags the player down into a sinking pit and kills them after six seconds inside it. When a
 * Player-layer rigidbody enters the trigger, m_isInArea is set. From then on each update runs
 * these steps in order: texture scrolling, PlayerInfluence (slowdown tiers and sinking the
 * HitPlayer child box), TimeChange (timer, kill and reset) and AreaRangeCheck (leaving the
 * rectangle). The steps share m_second, m_playerAreaImpact and m_playerJump, and the kill, leaving
 * the area and restart all write the PlayerController rates back to 1. Jumping buys time: each
 * jump takes one second off the timer and lifts the box back up.
 */
using UnityEngine;
using System.Collections.Generic;

public class AntHell : GimmickBase, IGimmickArrangement
{
    [SerializeField]
    private float m_speed = 0.01f;

    [SerializeField]
    private List<Sprite> m_sprites = new List<Sprite>(); // 使用するスプライト

    private const float EndSecondTime = 6f; // 完全に沈むまで居続けたときの秒数 この時間に到達するとプレイヤを殺す

    private const float AntHellDepth = 3.5f; // 最大どれだけの深さまで含まれるかを指定  単位はゲーム内座標

    private int m_index; // 使用するスプライトの番号

    private SpriteRenderer m_renderer;

    private int m_playerLayer;

    /// <summary>
    /// Set by OnTriggerEnter2D and cleared by AreaRangeCheck or the kill in TimeChange; every
    /// per-frame effect except scrolling is gated on it.
    /// </summary>
    private bool m_isInArea = false;

    /// <summary>
    /// Box on the "HitPlayer" child whose y offset holds the current sink depth, from 0 down to
    /// -AntHellDepth.
    /// </summary>
    private BoxCollider2D m_hitPlayerCollider2D = null;

    /// <summary>
    /// Seconds spent inside, lowered by one per jump and clamped at 0; it picks the slowdown tier
    /// and triggers the kill at EndSecondTime.
    /// </summary>
    private float m_second = 0f;

    /// <summary>
    /// Becomes true once m_second reaches 1; it enables sinking and marks that the player rates
    /// need restoring.
    /// </summary>
    private bool m_playerAreaImpact = false;

    /// <summary>
    /// True from the frame a jump is seen until its landing, so one jump is credited once and
    /// sinking pauses while airborne.
    /// </summary>
    private bool m_playerJump = false;

    /// <summary>
    /// Captured once in Start; only its size is read, by AreaRangeCheck.
    /// </summary>
    private Bounds m_areaBounds;

    private BoxCollider2D m_boxColloder2d = null;

    void Start()
    {
        // Each early return below leaves the later fields unset, so the hit box and bounds depend
        // on both the renderer and the HitPlayer child existing.
        m_playerLayer = LayerMask.NameToLayer("Player");
        m_renderer = gameObject.GetComponent<SpriteRenderer>();
        if (m_renderer == null)
        {
            return;
        }

        // UVスクロールアニメーションのために"Diffuse"シェーダーを使用したマテリアルを生成し、割り当てる
        m_renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
        m_renderer.sharedMaterial.color = new Color(1, 1, 1, 1);
        m_renderer.sharedMaterial.SetTextureOffset("_MainTex", Vector2.zero);

        m_hitPlayerCollider2D = transform.Find("HitPlayer").GetComponent<BoxCollider2D>();
        if (m_hitPlayerCollider2D == null)
        {
            return;
        }

        m_areaBounds = GetComponent<BoxCollider2D>().bounds;
        m_boxColloder2d = gameObject.transform.GetComponent<BoxCollider2D>();
    }


    public override void update()
    {
        // The four steps run only while CheckScreenOutSetVersion returns false for this position,
        // and in this order: TimeChange may clear the area state and reset the box after
        // PlayerInfluence has moved it.
        if (!SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(gameObject.transform.position, -1f, -1f, 2f, 2f))
        {
            UVScroll();
            PlayerInfluence();
            TimeChange();
            AreaRangeCheck();
        }
    }

    private void UVScroll()
    {
        if (m_renderer != null)
        {
            // Repeat wraps time*speed into [0,1); with m_speed 0.01 the offset cycles once every
            // 100 seconds.
            float moveDistance = Mathf.Repeat(Time.time * m_speed, 1);
            Vector2 offset = new Vector2(0, moveDistance);

            m_renderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
        }
    }

    private void PlayerInfluence()
    {
        if (m_isInArea)
        {
            if (m_hitPlayerCollider2D != null)
            {
                if (m_playerAreaImpact && !m_playerJump)
                {
                    //1秒あたり0.5833333沈めるような速度
                    float yOffset = 0.5833333f / (1f / Time.deltaTime);
                    BoxCollider2D collider2D = m_hitPlayerCollider2D;

                    // Six steps of 0.5833333, one for each second up to EndSecondTime.
                    if (collider2D.offset.y <= -AntHellDepth)
                    {
                        return;
                    }

                    Vector2 offset = new Vector2(collider2D.offset.x, collider2D.offset.y - yOffset);
                    m_hitPlayerCollider2D.offset = offset;
                }
            }

            // Tiers are tested from the top so only the highest reached applies; for example
            // m_second 2.5 gives attack and move rates 0.6 and jump 0.01. Below 1 second no branch
            // runs, so the last rates written stay in force.
            if (m_second >= 4f)
            {
                m_playerAreaImpact = true;
                PlayerController.Instance.AtkSpeed = 0.2f;
                PlayerController.Instance.MovePosPowerRate = 0.2f;
                PlayerController.Instance.JumpPowerRate = 0.01f;
                PlayerController.Instance.EnableJumpTwice = false;
            }
            else if (m_second >= 3f)
            {
                m_playerAreaImpact = true;
                PlayerController.Instance.AtkSpeed = 0.4f;
                PlayerController.Instance.MovePosPowerRate = 0.4f;
                PlayerController.Instance.JumpPowerRate = 0.01f;
                PlayerController.Instance.EnableJumpTwice = false;
            }
            else if (m_second >= 2f)
            {
                m_playerAreaImpact = true;
                PlayerController.Instance.AtkSpeed = 0.6f;
                PlayerController.Instance.MovePosPowerRate = 0.6f;
                PlayerController.Instance.JumpPowerRate = 0.01f;
                PlayerController.Instance.EnableJumpTwice = false;
            }
            else if (m_second >= 1f)
            {
                m_playerAreaImpact = true;
                PlayerController.Instance.AtkSpeed = 0.8f;
                PlayerController.Instance.MovePosPowerRate = 0.8f;
                PlayerController.Instance.JumpPowerRate = 0.1f;
                PlayerController.Instance.EnableJumpTwice = false;
            }

            // A jump is credited only on its first detected frame; m_playerJump then blocks more
            // credit until IsJumpLanding.
            if (!m_playerJump)
            {
                var p = PlayerController.Instance;

                if (p.State.IsJump())
                {
                    m_playerJump = true;
                    // Removing a full second can drop the player to a milder tier, for example 3.2
                    // to 2.2 moves the rates from 0.4 to 0.6.
                    m_second--;
                    if (m_second < 0f)
                    {
                        m_second = 0f;
                    }
                    //ジャンプ1回で0.5833333戻す
                    float yOffset = 0.5833333f;
                    BoxCollider2D collider2D = m_hitPlayerCollider2D;
                    Vector2 offset = new Vector2(collider2D.offset.x,collider2D.offset.y + yOffset);
                    // If raising would go above the surface, the box is raised only up to the
                    // surface.
                    if (offset.y > 0f)
                    {
                        offset.y = 0f;
                    }
                    m_hitPlayerCollider2D.offset = offset;
                }
            }

            if (m_playerJump)
            {
                if (PlayerController.Instance.State.IsJumpLanding())
                {
                    m_playerJump = false;
                }
            }


        }
    }

    private void TimeChange()
    {
        if (m_isInArea)
        {
            // At 60 fps the kill check passes after about 360 frames inside.
            m_second += Time.deltaTime;
            if (m_second >= EndSecondTime)
            {
                // Nothing fires here while the player is dead; the timer keeps growing until it is
                // zeroed.
                if (!PlayerController.Instance.isDead())
                {
                    // The EndSecondTime written here is replaced by 0 a few lines later. The
                    // effective reset puts every player rate back to 1 and the hit box back to
                    // offset zero.
                    m_second = EndSecondTime; //殺す
                    PlayerController.Instance.fall2();
                    m_isInArea = false;
                    m_playerJump = false;
                    m_second = 0f;
                    m_playerAreaImpact = false;
                    PlayerController.Instance.AtkSpeed = 1f;
                    PlayerController.Instance.MovePosPowerRate = 1f;
                    PlayerController.Instance.JumpPowerRate = 1f;
                    PlayerController.Instance.EnableJumpTwice = true;
                    m_hitPlayerCollider2D.offset = new Vector2(0f, 0f);
                }

            }
        }
        else
        {
            // Outside the area the timer and jump flag are zeroed every frame. The rates are
            // written back only once, on the frame m_playerAreaImpact is still set.
            m_second = 0f;
            m_playerJump = false;
            if (m_playerAreaImpact)
            {
                m_playerAreaImpact = false;
                PlayerController.Instance.AtkSpeed = 1f;
                PlayerController.Instance.MovePosPowerRate = 1f;
                PlayerController.Instance.JumpPowerRate = 1f;
                PlayerController.Instance.EnableJumpTwice = true;
            }
        }


    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The effect starts only for a Player-layer collider with a rigidbody while the player is
        // alive; entering again while inside changes nothing.
        if (collision.attachedRigidbody != null)
        {
            if (collision.gameObject.layer == m_playerLayer)
            {
                if (!PlayerController.Instance.isDead())
                {
                    if (!m_isInArea)
                    {
                        m_isInArea = true;
                    }
                }

            }
        }
    }

    private void AreaRangeCheck()
    {
        if (m_isInArea)
        {
            Vector3 posPlayers = PlayerController.Instance.transform.localPosition;
            // The rectangle is centred on the collider's local position and uses the bounds size;
            // centre (10, 2) with size (4, 2) gives x in [8, 12] and y in [1, 3].
            Vector3 upLeft = new Vector3(m_boxColloder2d.transform.localPosition.x - m_areaBounds.size.x / 2,
                                        m_boxColloder2d.transform.localPosition.y + m_areaBounds.size.y / 2, 0f);
            Vector3 downRight = new Vector3(m_boxColloder2d.transform.localPosition.x + m_areaBounds.size.x / 2,
                                        m_boxColloder2d.transform.localPosition.y + -m_areaBounds.size.y / 2, 0f);

            // The player's local y is lowered by 0.5 before the test, so in that example the
            // player counts as inside for local y from 1.5 to 3.5. Both sides are local positions
            // compared directly.
            if (posPlayers.x >= upLeft.x && posPlayers.x <= downRight.x &&
                posPlayers.y - 0.5f <= upLeft.y && posPlayers.y - 0.5f >= downRight.y)
            {

            }
            else
            {
                // A dead player is not released here. Leaving clears m_isInArea and the sink
                // offset, and TimeChange restores the rates on the next frame.
                if (!PlayerController.Instance.isDead())
                {
                    if (m_isInArea)
                    {
                        m_isInArea = false;
                        //めり込みをもとに戻す
                        m_hitPlayerCollider2D.offset = new Vector2(0f, 0f);
                    }
                }


            }
        }


    }

    /// <summary>
    /// When present, m_sParam[0] indexes m_sprites. m_fParam[0] and [1] become the x and y scale,
    /// so m_fParam needs at least two entries; z position is forced to 0.
    /// </summary>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        if (param.m_sParam.Length >= 1)
        {
            m_index = param.m_sParam[0];
            m_renderer = gameObject.GetComponent<SpriteRenderer>();
            m_renderer.sprite = m_sprites[m_index];

        }

        Vector3 tmpScale = new Vector3(param.m_fParam[0], param.m_fParam[1], this.gameObject.transform.localScale.z);
        this.gameObject.transform.localScale = tmpScale;

        this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, 0f);



    }

    /// <summary>
    /// Clears the timer, flags, player rates and sink offset, but leaves m_isInArea as it is.
    /// </summary>
    public override void restart()
    {
        m_second = 0f;
        m_playerAreaImpact = false;
        m_playerJump = false;
        PlayerController.Instance.AtkSpeed = 1f;
        PlayerController.Instance.MovePosPowerRate = 1f;
        PlayerController.Instance.JumpPowerRate = 1f;
        PlayerController.Instance.EnableJumpTwice = true;
        m_hitPlayerCollider2D.offset = new Vector2(0f, 0f);
    }

}
