/*
 * Lets the player open tips by pushing up while standing on a plate. The trigger callbacks set
 * m_playerHit for the player's collider on the BallGimmickPhysics layer. update turns changes in
 * that flag into m_inArea and creates or deletes an up-button hint keyed by this object's instance
 * id. While in the area and no event is running, a near-full up input queues a tips talk event
 * with the numbers read in SetUp; SetUp also picks the plate sprite and an optional scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using GarraLix;
using GarraLix.Audio;
using GarraLix.CommonInput;

/// <summary> Tem 当たり判定 その上に乗るとTIPSが開放される </summary>
public class TipsStonePlate : GimmickBase, IGimmickArrangement
{
    private int m_playerLayer;
    /// <summary>
    /// Raw contact state written by the trigger callbacks; update copies it into m_inArea.
    /// </summary>
    private bool m_playerHit = false;
    private bool m_inArea = false;
    [SerializeField]
    List<Sprite> m_texs = new List<Sprite>();
    /// <summary>
    /// Index into m_texs, read from m_sParam[0].
    /// </summary>
    private int m_colorType = 0;
    /// <summary>
    /// Tip numbers passed to AddTalkEventTips; SetUp appends four of them.
    /// </summary>
    private List<int> m_tipsNos = new List<int>();
    // Use this for initialization
    void Start()
    {
        m_playerLayer = LayerMask.NameToLayer("Player");
    }


    /// <summary>
    /// ギミック更新処理
    /// </summary>
    public override void update()
    {
        // Input is checked before the hint update, so on the update where contact begins m_inArea
        // is still false, and input counts from the next update on.
        if (m_inArea)
        {
            //ローディングはスルー
            if (SingletonMonoBehaviour<EventManager>.Instance.IsEvent)
            {
                return;
            }

            //TIPSイベントの起動をスルーする
            if (SingletonMonoBehaviour<GimmickManager>.Instance.EventInvokerNowFlag)
            {
                return;
            }

            //上
            if (SingletonMonoBehaviour<InputManager>.Instance.GetVerticalPow() >= 0.98f &&
                !PlayerController.Instance.isDead() && !PlayerController.Instance.IsNowMagicalAnimation()
                && m_tipsNos.Count > 0)
            {
                SingletonMonoBehaviour<EventManager>.Instance.AddTalkEventTips(
                    Constants.TalkEventType.Tips, m_tipsNos, true);
            }
        }

        if (m_playerHit)
        {
            if (!m_inArea)
            {
                // The hint is created once on entry and deleted once on exit, both keyed by the
                // same instance id so the pair matches.
                ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID());
                m_inArea = true;
            }
        }
        else
        {
            if (m_inArea)
            {
                m_inArea = false;
                ButtonHelp.Delete(gameObject.GetInstanceID());
            }
        }
    }

    public void SetUp(BaseData.GimmickArrangementData param)
    {
        m_colorType = param.m_sParam[0];
        // Each float is truncated to int, so 12.0 gives tip 12.
        m_tipsNos.Add((int)param.m_fParam[0]);
        m_tipsNos.Add((int)param.m_fParam[1]);
        m_tipsNos.Add((int)param.m_fParam[2]);
        m_tipsNos.Add((int)param.m_fParam[3]);

        // The scale is applied only when both m_fParam[4] and [5] exist.
        if (param.m_fParam.Length >= 6)
        {
            gameObject.transform.localScale = new Vector3(param.m_fParam[4], param.m_fParam[5], 1.0f);
        }

        Transform parent = gameObject.transform;
        parent.transform.GetComponent<SpriteRenderer>().sprite = m_texs[(int)m_colorType];
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.attachedRigidbody != null)
        {
            // Counts only the player's collider on the BallGimmickPhysics layer, and only when it
            // has a Rigidbody2D attached.
            if (collision.gameObject.tag == "Player" && collision.gameObject.layer == LayerMask.NameToLayer("BallGimmickPhysics"))
            {
                // Entry while WallMimicry is set is ignored; exit has no such check, so leaving
                // always clears contact.
                if (WallMimicry)
                {
                    return;
                }
                m_playerHit = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.attachedRigidbody != null)
        {
            if (collision.gameObject.tag == "Player" && collision.gameObject.layer == LayerMask.NameToLayer("BallGimmickPhysics"))
            {
                m_playerHit = false;
            }
        }
    }
}
