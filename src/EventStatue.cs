/*
 * Statue gimmick that queues a talk event when the player first overlaps its sprite rectangle.
 * SetUp reads the event type, facing, optional sprite variant and optional scale from arrangement
 * data. While battle and events are not stopped, update polls Collision, and m_hitCheck makes each
 * entry into the rectangle count once instead of on every overlapping frame. CheckExitEvent checks
 * the save data before anything is queued and handles the Boss5 weapon grant.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventStatue : GimmickBase, IGimmickArrangement
{
    #region static

    #endregion


    #region member 

    [SerializeField]
    private Transform m_transform = null;

    [SerializeField]
    private SpriteRenderer m_sprite = null;

    [SerializeField]
    private Constants.TalkEventType m_talkEventType = Constants.TalkEventType.End;


    //見た目の種類
    private int m_texType = 0;
    /// <summary>
    /// Sprite variants, picked by the third short parameter in SetUp.
    /// </summary>
    [SerializeField]
    List<Sprite> m_texs = new List<Sprite>();

    //当たり判定
    bool m_hitCheck = false;

    private bool m_playerWeaponGrantFlag = false;

    #endregion

    #region method


    public override void update()
    {
        if (BattleManager.isAllStop())
        {
            return;
        }
        if (SingletonMonoBehaviour<EventManager>.Instance.IsEvent)
        {
            return;
        }
        if (Collision())
        {
            // Only the frame the overlap begins counts. Leaving the rectangle clears the flag, so
            // a later re-entry can fire again.
            if (!m_hitCheck)
            {
                m_hitCheck = true;
                if (CheckExitEvent())
                {
                    SingletonMonoBehaviour<EventManager>.Instance.AddTalkEvent(m_talkEventType);

                }
            }
        }
        else
        {
            m_hitCheck = false;
        }

    }

    #region load

    public void SetUp(BaseData.GimmickArrangementData param)
    {
        m_talkEventType = (Constants.TalkEventType)param.m_sParam[0];
        // The second short parameter picks the facing: 0 keeps scale x at 1, and any other value
        // mirrors it to -1.
        gameObject.transform.localScale = new Vector3(param.m_sParam[1] == 0 ? 1 : -1, 1f, 1f);
        
        if (param.m_sParam.Length >= 3)
        {
            m_texType = param.m_sParam[2];
            var render = gameObject.GetComponentInChildren<SpriteRenderer>();
            render.sprite = m_texs[m_texType];
        }
        if (param.m_fParam.Length >= 2)
        {
            m_transform.localScale = new Vector3(param.m_fParam[0], param.m_fParam[1]);
        }
    }

    #endregion

    bool Collision()
    {
        if (PlayerController.Instance == null)
        {
            return false;
        }
        // Rect takes the transform position as its minimum corner and the sprite's world bounds as
        // its size.
        var thisRect = new Rect((Vector2)m_transform.position, m_sprite.bounds.size);
        if (PlayerController.Instance.CollisionRect(thisRect))
        {
            return true;
        }
        return false;
    }
    bool CheckExitEvent()
    {
        // When the save data check passes, no talk event is queued. For Boss5 the player instead
        // gets all weapons, at most once per statue instance.
        if (GarraLix.SaveData.m_playSaveData.CheckTalkEvent((byte)m_talkEventType))
        {
            if (m_talkEventType == Constants.TalkEventType.Boss5)
            {
                if (!m_playerWeaponGrantFlag)
                {
                    m_playerWeaponGrantFlag = true;
                    PlayerController.Instance.SetAllWeapon();
                    PlayerController.Instance.playItemGetEffect(1099);
                    GameParameter.playSe(21);
                }
            }
            return false;
        }
        // The event is about to be queued, so the flag is set now to keep the grant branch above
        // from also running for this instance.
        if (m_talkEventType == Constants.TalkEventType.Boss5)
        {
            m_playerWeaponGrantFlag = true;
        }
        return true;
    }





    #endregion

}
