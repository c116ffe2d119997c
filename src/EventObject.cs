/*
 * @ file EventObject.cs
 * ステージ上に設置するイベントオブジェクトです
 * 
 * @ note
 * ７月２２日
 * 更新系の処理をシンプルにしました
 * 
 * ４月１６日
 * 更新系を行いやすいようにするために配列に変更しました
 */
using System.Collections.Generic;
using BaseData;
using Constants;
using GarraLix.CommonInput;

public class EventObject
{
    #region 構成要素
    /// <summary>
    /// Id, trigger condition, area and object ids of the event; the getters below read from it.
    /// </summary>
    private EventArrangementData m_eventArrangementData;

    /// <summary>
    /// The action actually run; types without one leave it null, so such an event never becomes
    /// active and leaves the queue on the next Update.
    /// </summary>
    private EventActionBase m_eventAction;

    private CharacterArrangementType m_enemyType;
    #endregion

    /// <summary>
    /// Latched once CheckUseEvent fails; StateUpdate then never starts this event again.
    /// </summary>
    private bool m_exit;

    /// <summary>
    /// True for every instance, so every event that starts goes through EventManager's single-event
    /// queue.
    /// </summary>
    public bool IsSingleUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Set by EventStart; cleared when the action reports IsEnd or when EventEnd is called.
    /// </summary>
    public bool IsEvent { get; private set; }

    public int EventId
    {
        get { return m_eventArrangementData.m_eventId; }
    }

    public EventConditions EventConditions
    {
        get { return m_eventArrangementData.m_eventConditions; }
    }

    public CharacterArrangementType EnemyType
    {
        get { return m_enemyType; }
    }

    /// <summary>
    /// イベントオブジェクト生成
    /// </summary>
    public static EventObject Create(EventArrangementData data,List<int> textNos = null)
    {
        // Builds the action from the event type: Talk reads its talk type from the first object
        // id, boss types only precache their enemy data, and Effect and Point get no action. Talk
        // and boss types need at least one object id.
        EventObject obj = new EventObject();
        obj.m_eventArrangementData = data;

        // 今の所敵の戦闘前、戦闘後のみしか使用しないので
        switch (data.m_eventType)
        {
            case EventActionType.Effect:
                break;
            case EventActionType.Point:
                break;
            case EventActionType.Talk:
                obj.m_eventAction = new TalkEvent((TalkEventType)data.m_objectIds[0], textNos);
                break;
            case EventActionType.EndingIntroduction:
                obj.m_eventAction = new EndingIntroductionEvent();
                break;
            case EventActionType.BossEnemy1:
            case EventActionType.BossEnemy2:
            case EventActionType.BossEnemy3:
                CharaArrangementDB.Instance.AddEnemyCache(data.m_objectIds[0]);
                break;
            default:
                break;
        }

        return obj;
    }

    public static EventObject CreateTalkEvent(TalkEventType type)
    {
        // Generated talk events use id 0 and the default condition; they start by being queued,
        // not through StateUpdate.
        return Create(new EventArrangementData()
        {
            m_eventId = 0,
            m_eventType = EventActionType.Talk,
            m_objectIds = new int[] { (int)type },
        });
    }

    public static EventObject CreateTalkEvent(TalkEventType type, List<int> textNos)
    {
        return Create(new EventArrangementData()
        {
            m_eventId = 0,
            m_eventType = EventActionType.Talk,
            m_objectIds = new int[] { (int)type },
        }, textNos);
    }

    /// <summary>
    /// Takes no object ids, since the ending action reads none.
    /// </summary>
    public static EventObject CreateEndingIntroductionEvent()
    {
        return Create(new EventArrangementData()
        {
            m_eventId = 0,
            m_eventType = EventActionType.EndingIntroduction,
            m_objectIds = new int[0],
        });
    }

    public static EventObject CreateBossExitOpenIntroductionEvent()
    {
        // Built by hand rather than through Create, so the boss action is set directly and no
        // enemy is cached.
        EventObject eventObject = new EventObject();
        EventArrangementData m_data = new EventArrangementData();

        m_data.m_eventConditions = EventConditions.Manual;
        m_data.m_eventType = EventActionType.BossExitOpen;
        m_data.m_singleUpdate = true;// シングルアップデートのみ

        eventObject.m_eventArrangementData = m_data;
        eventObject.m_enemyType = CharacterArrangementType.Boss;

        eventObject.m_eventAction = new BossEvent(m_data.m_eventType, eventObject.m_enemyType);

        return eventObject;
    }

    /// <summary>
    /// 戦闘開始イベント
    /// </summary>
    public static EventObject CreateStartBattleEvent(CharacterArrangementType type, bool skip = false)
    {
        return CreateBattleEvent(type, skip ? EventActionType.StartBattleSkip : EventActionType.StartBattle);
    }

    /// <summary>
    /// 戦闘終了イベント
    /// </summary>
    public static EventObject CreateExitBattleEvent(CharacterArrangementType type)
    {
        return CreateBattleEvent(type, EventActionType.ExitBattle);
    }

    /// <summary>
    /// バトルイベント生成
    /// </summary>
    /// <param name="enemyType">Ex.ボスやミドルボス</param>
    private static EventObject CreateBattleEvent(CharacterArrangementType enemyType, EventActionType eventType)
    {
        // Returns null for type 0 and for normal enemies.
        if (enemyType == 0 || enemyType == CharacterArrangementType.NormalEnemy)
        {
            return null;
        }

        EventObject eventObject = new EventObject();
        EventArrangementData m_data = new EventArrangementData();

        m_data.m_eventConditions = EventConditions.Manual;
        m_data.m_eventType = eventType;
        m_data.m_singleUpdate = true;// シングルアップデートのみ

        eventObject.m_eventArrangementData = m_data;
        eventObject.m_enemyType = enemyType;


        // Types outside these cases get no action.
        switch (enemyType)
        {
            case CharacterArrangementType.MediumBoss:
                // ミドルボスでしかない
                eventObject.m_eventAction = new MediumBossEvent(eventType);
                break;
            case CharacterArrangementType.Boss:
            case CharacterArrangementType.BossRush1:
            case CharacterArrangementType.BossRush2:
            case CharacterArrangementType.BossRush3:
            case CharacterArrangementType.BossRush4:
            case CharacterArrangementType.LastBoss:// ボスイベントはイベント側で分ける
                // The same BossEvent class covers all boss kinds and receives the type to tell
                // them apart.
                eventObject.m_eventAction = new BossEvent(eventType, enemyType);
                break;
        }

        return eventObject;
    }

    /// <summary>
    /// イベントデータ取得
    /// </summary>
    public EventArrangementData GetEventArrangementData()
    {
        return m_eventArrangementData;
    }

    /// <summary>
    /// イベント開始
    /// </summary>
    public void EventStart()
    {
        // Without an action the event never becomes active.
        if (m_eventAction == null)
        {
            return;
        }
        m_eventAction.EventStart();
        IsEvent = true;
    }

    /// <summary>
    /// イベントアップデート
    /// </summary>
    public void EventUpdate()
    {
        if (m_eventAction == null)
        {
            return;
        }

        m_eventAction.EventUpdate();

        // Reset clears IsEnd so the same action starts fresh next time.
        if (m_eventAction.IsEnd)
        {
            m_eventAction.Reset();
            IsEvent = false;
        }
    }

    public void EventSkip()
    {
        if (m_eventAction == null)
        {
            return;
        }
        m_eventAction.EventSkip();
    }

    /// <summary>
    /// Ends the event at once without waiting for the action.
    /// </summary>
    public void EventEnd()
    {
        if (m_eventAction == null)
        {
            return;
        }
        m_eventAction.Reset();
        IsEvent = false;
    }

    /// <summary>
    /// イベントを行うか判定
    /// </summary>
    public bool StateUpdate()
    {
        // Returns true only on a frame when the start condition is met; a running event or a
        // failed precondition gives false.
        if (m_exit)
        {
            return false;
        }

        bool isStart = false;
        if (IsEvent)
        {
            // 一回しか使わないイベントでない場合
            if (!IsSingleUpdate)
            {
                EventUpdate();
            }
            return isStart;
        }

        if (m_eventAction != null)
        {
            // A failed CheckUseEvent retires the event for good, while a failed CheckPreCondition
            // only postpones it to a later frame.
            if (!m_eventAction.CheckUseEvent())
            {
                m_exit = true;
                return isStart;
            }
            if (!m_eventAction.CheckPreCondition())
            {
                return isStart;
            }
        }

        switch (EventConditions)
        {
            // Contact starts as soon as the player is inside the area; Input also needs A pressed
            // this frame; Manual never starts here, only through ManualEventStart.
            case EventConditions.Contact:
                if (PlayerColision())
                {
                    isStart = true;
                }
                break;
            case EventConditions.Input:
                if (PlayerColision()
                    && InputManager.Instance.Just(ButtonType.A))
                {
                    isStart = true;
                }
                break;
            case EventConditions.Manual:
                break;
        }
        return isStart;
    }

    private bool PlayerColision()
    {
        if (!PlayerController.IsInstance)
        {
            return false;
        }
        EventArrangementData data = m_eventArrangementData;
        // The area is a rectangle centered on the stored position, with its edges included; for
        // example, posX 10 and width 4 accept x from 8 to 12.
        float halfWidth = data.m_width / 2.0f;
        float halfHeight = data.m_height / 2.0f;

        float ymax = (data.m_posY + halfHeight);
        float ymin = (data.m_posY - halfHeight);
        float xmax = data.m_posX + halfWidth;
        float xmin = data.m_posX - halfWidth;

        // Uses the controller's own transform position.
        float px = PlayerController.Instance.transform.position.x;
        float py = PlayerController.Instance.transform.position.y;

        if (px <= xmax
            && px >= xmin
            && py <= ymax
            && py >= ymin)
        {
            return true;
        }

        return false;
    }
}
