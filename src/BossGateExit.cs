/*
 * Drives an exit gate that opens and closes by animating its sprite height, with the same states
 * and positioning as BossGate but no event area. m_mode is 0 idle, 1 opening, 2 closing; Open and
 * Close with false start a timed animation and sound, and with true set the end state at once.
 * Update only works while a transition runs: it finishes it when the animation ends and keeps the
 * gate anchored as its height changes. SetUp must run first, since it caches the transform, closed
 * size and center the rest relies on.
 */
using UnityEngine;

public class BossGateExit : GimmickBase, IGimmickArrangement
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
    /// Closed size with zero Z, used as the full-size end of the animation.
    /// </summary>
    Vector3 m_closeScale;
    byte m_mode = 0;
    bool m_isOpen = false;
    Vector3 m_centorPosition;
    /// <summary>
    /// Half the closed height, the largest center shift, reached at zero height.
    /// </summary>
    float m_up;
    Transform m_transform;
    bool m_isHit;

    readonly int OPEN_SE = 55;
    readonly int CLOSE_SE = 54;

	// Use this for initialization
	void Start () {
        IsUpdateOutBossRoom = true;
	}
	
	// Update is called once per frame
	void Update () {
        if (m_mode != 0)
        {
            // Completion is handled first; m_isOpen is set before setHiddenCollider, which only
            // shows the collider for a gate that is not open.
            if (m_anim.IsEnd)
            {
                if (m_mode == 1)
                {
                    m_isOpen = true;
                    setHiddenCollider(false);
                }
                else if (m_mode == 2)
                {
                    m_isOpen = false;
                    setHiddenCollider(true);
                }
                m_mode = 0;
                stopSe();
            }

            // With a closed height of 6, m_up is 3; at height 3 the ratio is 0.5 and the center
            // moves 1.5, reaching 3 at zero height, along Y for vertical gates and X for sideways
            // ones.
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
	}

    /// <summary>
    /// 復帰する
    /// </summary>
    public override void restart()
    {
        Open(true);
        m_isHit = false; // プレイヤーのボスゲートに入るエリアに入る判定を再有効化する
    }

    // IGimmickArrangement
    public Constants.CharacterArrangementType GateType { get; private set; }
    public void SetUp(BaseData.GimmickArrangementData data)
    {
        m_transform = gameObject.transform;

        // m_sParam[0] is the orientation and m_sParam[1] the gate type.
        m_dic = data.m_sParam[0];
        GateType = (Constants.CharacterArrangementType)data.m_sParam[1];

        // Dicが1の時は横向き
        if (m_dic == 1)
        {
            m_transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        }
        // Only m_fParam[0] and m_fParam[1] are read here.
        m_closeScale = new Vector3(data.m_fParam[0], data.m_fParam[1], 0);
        m_centorPosition = m_transform.position;
        m_up = data.m_fParam[1] / 2;
        Open(true);
    }
    public void Open(bool flag = false)
    {
        if (flag)
        {
            // An instant change is skipped once the animation has started.
            if (m_anim.IsStart()) { return; }
            m_anim.SetAnimationParam(new Vector3(m_closeScale.x, 0f, 0f), m_closeScale, m_openSec);
            m_mode = 0;
            m_isOpen = true;
            setHiddenCollider(false);
        }
        else
        {
            // An animated change is ignored while another transition runs; Update completes it.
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
        // IsClose and IsOpen are both false during a transition.
        return !m_isOpen && m_mode == 0;
    }
    public bool IsOpen()
    {
        return m_isOpen && m_mode == 0;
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
            if (!m_isOpen)
            {
                m_hiddecCollider.gameObject.SetActive(true);
                // Five gate widths wide and as tall as the closed gate, placed beside it on the
                // side the comparison below picks.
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
                // With a gate width of 2 the collider is 10 wide and sits at +6 when the gate is
                // right of or above the player center, and at -6 otherwise.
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

        m_playSeId = -1;
    }
}
