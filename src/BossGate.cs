/*
 * Drives a gate that opens and closes by animating its sprite height through SpriteScaleAnimation,
 * and watches for the player reaching a boss event area. m_mode holds the state: 0 idle, 1
 * opening, 2 closing; Open and Close with false start a timed animation and sound, while with true
 * they set the end state at once. Update finishes a running transition when the animation ends,
 * keeps the gate anchored while it resizes, and when idle raises the boss event once until restart
 * clears m_isHit. SetUp must run first, since it caches the transform, closed size and center that
 * the other methods use.
 */
using UnityEngine;

public class BossGate : GimmickBase, IGimmickArrangement
{
    /// <summary>
    /// どの方向に配置するか
    /// 0を縦向きで城門
    /// 1を横向きで天井
    /// </summary>
    short m_dic = 0;
    [SerializeField]
    SpriteRenderer m_sprite;
    [SerializeField]
    SpriteScaleAnimation m_anim;
    [SerializeField]
    BoxCollider2D m_hiddecCollider;
    [SerializeField]
    float m_openSec = 2;

    /// <summary>
    /// Full closed size of the sprite from SetUp; the open end of the animation keeps this width
    /// with zero height.
    /// </summary>
    Vector2 m_closeScale;
    byte m_mode = 0;
    bool m_isOpen = false;
    Vector3 m_centorPosition;
    /// <summary>
    /// Half the closed height, the farthest the gate center moves, reached when the height shrinks
    /// to zero.
    /// </summary>
    float m_up;
    Transform m_transform;
    /// <summary>
    /// Set once the boss event has been raised so it is not raised again until restart clears it.
    /// </summary>
    bool m_isHit;

    readonly int OPEN_SE = 55;
    readonly int CLOSE_SE = 54;

    Rect m_bossEventArea = new Rect(); // ボスイベントエリア
    Vector2 m_bossEventPlayerPosition = Vector2.zero;
    Vector2 m_bossEventCameraPosition = Vector2.zero;

    public Vector2 BossEventPlayerPosition
    {
        get { return m_bossEventPlayerPosition; }
    }
    public Vector2 BossEventCameraPosition
    {
        get { return m_bossEventCameraPosition; }
    }

	// Use this for initialization
	void Start() {
        // Update外Boss部屋や、どのゲートかの情報がとれたタイミングでupdateされてないと厳しい
        IsUpdateOutBossRoom = true;
	}

    // Update is called once per frame
    void Update() {
        if (m_mode != 0)
        {
            // Completion is handled before the repositioning below, so the final frame still
            // places the gate at its final size.
            if (m_anim.IsEnd)
            {
                if (m_mode == 1)
                {
                    m_isOpen = true;
                    setHiddenCollider(false);
                }
                else if (m_mode == 2)
                {
                    // m_isOpen is cleared before setHiddenCollider, which only shows the hidden
                    // collider for a gate that is not open.
                    m_isOpen = false;
                    setHiddenCollider(true);
                }
                m_mode = 0;
                stopSe();
            }

            // Shifts the center by m_up times the missing share of height: with a closed height of
            // 4, m_up is 2, and at a current height of 1 the ratio is 0.25 and the shift is 1.5.
            // Vertical gates shift on Y, sideways ones on X.
            float scaleRatio = m_sprite.size.y / m_closeScale.y;
            float posX = m_centorPosition.x;
            float posY = m_centorPosition.y;
            float posZ = m_centorPosition.z;
            if (m_dic == 0)
            {
                posY += m_up - (scaleRatio * m_up);
            }
            else
            {
                posX += m_up - (scaleRatio * m_up);
            }
            m_transform.position = new Vector3(posX, posY, posZ);
        }
        else
        {
            // Medium boss gates skip the area check entirely.
            if (GateType == Constants.CharacterArrangementType.MediumBoss)
            {
                return;
            }
            // The event needs the player inside m_bossEventArea, m_isHit still clear and at least
            // one weapon type held; only Boss gates then act, so other gate types pass this check
            // without effect.
            if (PlayerController.Instance.CollisionRect(m_bossEventArea) && 
                !m_isHit && 0 < PlayerController.Instance.HaveWeaponTypeNum)
            {
                // ボス戦の場合フラグを立てる
                bool isBossBonus = false;
                if (GateType == Constants.CharacterArrangementType.Boss)
                {
                    isBossBonus = true;
                }

                if (isBossBonus)
                {
                    // ボスゲートエリアに入ったらドロップアイテムを飛ばしていく
                    SingletonMonoBehaviour<DropItemManager>.Instance.ItemAllLeave();

                    // ボス部屋スイッチまで降りてくるイベントに必要な情報が返ってくる
                    SingletonMonoBehaviour<EventManager>.Instance.AddEnemyCrateEvent(
                        GateType, null);

                    m_isHit = true;
                }
            }
            return;
        }
	}

    /// <summary>
    /// 復帰する
    /// </summary>
    public override void restart()
    {
        // Opening with true sets the open state at once, with no animation or sound.
        Open(true);
        m_isHit = false; // プレイヤーのボスゲートに入るエリアに入る判定を再有効化する
    }

    // IGimmickArrangement
    public Constants.CharacterArrangementType GateType { get; private set; }
    public void SetUp(BaseData.GimmickArrangementData data)
    {
        m_transform = gameObject.transform;

        // m_sParam[0] is the orientation and m_sParam[1] the gate type; m_fParam[0] and
        // m_fParam[1] give the closed width and height.
        m_dic = data.m_sParam[0];
        GateType = (Constants.CharacterArrangementType)data.m_sParam[1];

        // Dicが1の時は横向き
        if (m_dic == 1)
        {
            // Orientation 1 turns the gate 90 degrees about Z.
            m_transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        }
        m_closeScale = new Vector2(data.m_fParam[0], data.m_fParam[1]);
        // Captured after any rotation and before animation starts, so Update offsets from the
        // placed position.
        m_centorPosition = m_transform.position;
        m_up = data.m_fParam[1] / 2;
        Open(true);

        // Entries 2 to 5 give the area as x, y, width and height, and 6 and 7 the player
        // destination; with fewer than 8 entries these keep their defaults. The camera position
        // needs at least 10 entries.
        if (8 <= data.m_fParam.Length)
        {
            // ボスゲートでのプレイヤーの移動先情報
            m_bossEventArea = new Rect(
                new Vector2(data.m_fParam[2], data.m_fParam[3]),
                new Vector2(data.m_fParam[4], data.m_fParam[5]));
            m_bossEventPlayerPosition.x = data.m_fParam[6];
            m_bossEventPlayerPosition.y = data.m_fParam[7];

            // ボスゲートの説明ポイントでのカメラの配置情報
            if (10 <= data.m_fParam.Length)
            {
                m_bossEventCameraPosition.x = data.m_fParam[8];
                m_bossEventCameraPosition.y = data.m_fParam[9];
            }
        }
    }

    public void Open(bool flag = false)
    {
        if (flag)
        {
            // An instant open is skipped once the animation has started.
            if (m_anim.IsStart()) { return; }
            m_anim.SetAnimationParam(new Vector3(m_closeScale.x, 0f, 0f), m_closeScale, m_openSec);
            m_mode = 0;
            m_isOpen = true;
            setHiddenCollider(false);
        }
        else
        {
            // An animated open is ignored while another transition runs; Update completes it when
            // the animation reports its end.
            if (m_mode != 0) { return; }
            m_anim.SetAnimationParam(m_closeScale, new Vector3(m_closeScale.x, 0f, 0f), m_openSec);
            m_sprite.size = new Vector2(0f, 0f);
            m_anim.ManualStart();
            m_mode = 1;
            m_isOpen = false;

            playSe(OPEN_SE);
        }
        m_anim.ManualUpdate();
    }
    public void Close(bool flag = false)
    {
        if (flag)
        {
            if (m_anim.IsStart()) { return; }
            m_anim.SetAnimationParam(m_closeScale, new Vector3(m_closeScale.x, 0f, 0f), m_openSec);
            m_mode = 0;
            m_isOpen = false;
            setHiddenCollider(true);
        }
        else
        {
            if (m_mode != 0) { return; }
            m_anim.SetAnimationParam(new Vector3(m_closeScale.x, 0f, 0f), m_closeScale, m_openSec);
            m_sprite.size = new Vector2(0f, 0f);
            m_anim.ManualStart();
            m_mode = 2;
            m_isOpen = false;

            playSe(CLOSE_SE);
        }
        m_anim.ManualUpdate();
    }
    public bool IsClose()
    {
        // IsClose and IsOpen are both false while a transition runs, since each requires m_mode 0.
        return !m_isOpen && m_mode == 0;
    }
    public bool IsOpen()
    {
        return m_isOpen && m_mode == 0;
    }
    /// <summary>
    /// プレイヤー歩き移動状態にする
    /// </summary>
    /// <param name="callback">プレイヤー移動完了時に発行するコールバックポインタ</param>
    public void EventWalk(System.Action callback)
    {
        // Only the X of the stored destination is used; callback is passed on unchanged.
        PlayerController.Instance.setEventWalk(m_bossEventPlayerPosition.x, callback);
    }

	/// <summary>
	/// ゲートを移動させる前に入る当たり判定を切り替えます
	/// </summary>
	/// <param name="flag">trueで当たり判定をONに、falseでOFFに設定します</param>
	private void setHiddenCollider(bool flag)
    {
        // 開いている時は奥に封印されているとプレイヤーが判定してしまうので閉まってる時のみ有効
        if (flag)
        {
            // Only a gate that is not open gets the collider, so callers clear m_isOpen before
            // asking for it.
            if (!m_isOpen)
            {
                m_hiddecCollider.gameObject.SetActive(true);
                // Five gate widths wide and as tall as the closed gate.
                m_hiddecCollider.size = new Vector2(m_closeScale.x * 5, m_closeScale.y);

                Vector3 playerPos = PlayerController.Instance.PlayerCenterPos;
                bool isLeft = false;
                if (m_dic == 0)
                {
                    // 縦向き設置
                    if (m_transform.position.x > playerPos.x)
                    {
                        isLeft = false;
                    }
                    else
                    {
                        isLeft = true;
                    }
                }
                else
                {
                    // 横向き設置
                    if (m_transform.position.y > playerPos.y)
                    {
                        isLeft = false;
                    }
                    else
                    {
                        isLeft = true;
                    }
                }
                // Offset by half its width plus half the gate width, with the sign picked by
                // comparing gate and player center (X for vertical gates, Y for sideways ones).
                // With a gate width of 1 the collider is 5 wide and sits at +3 when the gate is
                // right of or above the player, and at -3 otherwise.
                float posX = ((m_hiddecCollider.size.x / 2) + (m_closeScale.x / 2)) * 
                    (isLeft ? -1 : 1);
                Vector3 pos = m_hiddecCollider.transform.localPosition;
                m_hiddecCollider.transform.localPosition = new Vector3(
                    posX,
                    pos.y,
                    pos.z);
            }
        }
        else
        {
            m_hiddecCollider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ID of the gate sound in progress, -1 when none is tracked.
    /// </summary>
    int m_playSeId = -1;

    /// <summary>
    /// SEの再生
    /// </summary>
    /// <param name="seId"></param>
    private void playSe(int seId)
    {
        // Any earlier gate sound is stopped first, so at most one is tracked.
        stopSe();

        m_playSeId = SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.
          Instance.PlaySe(seId);
    }
    /// <summary>
    /// SEの停止
    /// </summary>
    private void stopSe()
    {
        if (m_playSeId != -1)
        {
            SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.
                Instance.StopSe(m_playSeId);
        }

        // Reset even when nothing was playing, so a second stop does nothing.
        m_playSeId = -1;
    }
}
