/*
 * Schedules stage events. Once SetUp has loaded the stage's event list, each frame either advances
 * the head of a queue of single events or, when that queue is empty, polls every stage event and
 * queues those whose start condition is met. Starting a queued event pauses the battle, and for
 * non-boss events also the player, effects and bullets; emptying the queue undoes all of this.
 * Scripts add battle, talk and ending events through the Add methods, and EventSkip drops the
 * running one.
 */
using System;
using System.Collections.Generic;
using BaseData;
using Constants;
using UnityEngine;

public class EventManager : SingletonMonoBehaviour<EventManager>
{
    private bool m_isSetUp;

    private bool m_eventActionMode;
    private bool m_eventSkipNotPush;

    public bool EventSkipPossible
    {
        set
        {
            m_eventSkipPossible = value;
        }
        get
        {
            return m_eventSkipPossible;
        }
    }
    private bool m_eventSkipPossible;

    /// <summary>
    /// True while any single event is queued, unless action mode is on.
    /// </summary>
    public bool IsEvent
    {
        get
        {
            if (m_singleUpdateStack.Count > 0)
            {
                if (m_eventActionMode)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A skip is offered only while an event runs, skipping is allowed, and no skip has been done
    /// since the queue last emptied.
    /// </summary>
    public bool IsEventSkip
    {
        get
        {
            if (IsEvent && m_eventSkipPossible && !m_eventSkipNotPush)
            {
                return true;
            }
            return false;
        }
    }

    #region EventObject用

    /// <summary>
    /// 単独で処理をさせるイベント用のスタック
    /// </summary>
    private List<EventObject> m_singleUpdateStack = new List<EventObject>();

    /// <summary>
    /// このステージのイベント一覧
    /// </summary>
    [SerializeField]
    private EventObject[] m_eventObject;

    #endregion

    public EventObject[] GetEventObject
    {
        get { return m_eventObject; }
    }

    /// <summary>
    /// Nothing runs until this succeeds: if the arrangement database is missing, m_isSetUp stays
    /// false and Update returns at once.
    /// </summary>
    public void SetUp(int stageNo)
    {
        if (EventArrangementDB.Instance != null)
        {
            m_eventObject = EventArrangementDB.Instance.CreateEventObject();
            m_isSetUp = true;
        }
    }

    #region Update系
    private void Update()
    {
        if (!m_isSetUp)
        {
            return;
        }

        // While the queue holds events, only its head is updated and stage events are not polled.
        if (m_singleUpdateStack.Count > 0)
        {
            // シングルアップデートチェック
            EventObject eventObject = m_singleUpdateStack[0];
            eventObject.EventUpdate();
            if (!eventObject.IsEvent)
            {
                // The finished head is removed; the next one is started unless it is already
                // running, as is the case for an event that an interrupt pushed back to second
                // place.
                m_singleUpdateStack.RemoveAt(0);
                // 重複したクエリがあったら、処理する
                if (m_singleUpdateStack.Count > 0)
                {
                    if (!m_singleUpdateStack[0].IsEvent)
                        m_singleUpdateStack[0].EventStart();
                }
                else
                {
                    // Queue empty: undo every pause StartSingleEvent applied and clear action mode
                    // and the skip lock.
                    SingletonMonoBehaviour<BattleManager>.Instance.restartBattleCharaAll();

                    //special action残留不具合対応？
                    PlayerController.Instance.ResumeFromFullStop();
                    m_eventActionMode = false;
                    m_eventSkipNotPush = false;
                    SingletonMonoBehaviour<EffectManager>.Instance.Pose(false);
                    SingletonMonoBehaviour<BulletManager>.Instance.Pose(false);
                    SingletonMonoBehaviour<BattleManager>.Instance.CountTime(true);
                    SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = false;
                }
            }
            return;
        }

        // Each registered event decides through StateUpdate whether its condition fired this
        // frame.
        for (int i = 0; i < m_eventObject.Length; i++)
        {
            EventObject eventObject = m_eventObject[i];
            // 各イベント物が起動しているかで制御

            bool isStartEvent = eventObject.StateUpdate();

            if (isStartEvent)
            {
                if (eventObject.IsSingleUpdate)
                {
                    StartSingleEvent(eventObject);
                }
                else
                {
                    eventObject.EventStart();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// シングルイベントを開始します
    /// </summary>
    private void StartSingleEvent(EventObject eventObject, bool isInterrupt = false)
    {
        // The size before adding decides whether the new event starts now.
        int size = m_singleUpdateStack.Count;
        bool start = false;

        // 割り込み
        if (isInterrupt && size > 0)
        {
            // An interrupt goes to the front and starts at once; the event it displaces stays
            // running and resumes as head when the interrupt ends.
            m_singleUpdateStack.Insert(0, eventObject);
            start = true;
        }
        else
        {
            // Otherwise it waits at the back and starts now only when the queue was empty; an
            // interrupt request on an empty queue also lands here.
            m_singleUpdateStack.Add(eventObject);
            if (size == 0)
            {
                start = true;//特殊処理
            }
        }

        // The pauses last until Update finds the queue empty, so events that Update starts later
        // run under the pause set here.
        if (start)
        {
            eventObject.EventStart();
            // ボスとラスボス以外は停止
            if (eventObject.EnemyType != CharacterArrangementType.Boss
            && eventObject.EnemyType != CharacterArrangementType.LastBoss)
            {
                // Boss and last-boss events leave the player, effects and bullets running.
                PlayerController.Instance.FullStop();
                SingletonMonoBehaviour<EffectManager>.Instance.Pose(true);
                SingletonMonoBehaviour<BulletManager>.Instance.Pose(true);
            }
            // バトル中のギミックも停止（射撃の止めなど）
            SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
            SingletonMonoBehaviour<BattleManager>.Instance.CountTime(false);
            SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;
        }
    }


    /// <summary>
    /// スクリプトからの起動
    /// </summary>
    public void ManualEventStart(int eventId)
    {
        // Only events registered with the Manual condition can be started this way; an unknown id
        // is ignored.
        EventObject eventObject = Array.Find(m_eventObject, e => e.EventId == eventId);
        if (eventObject == null || eventObject.EventId != eventId)
        {
            return;
        }
        if (eventObject.EventConditions != EventConditions.Manual)
        {
            return;
        }
        if (eventObject.IsSingleUpdate)
        {
            StartSingleEvent(eventObject);
        }
        else
        {
            eventObject.EventStart();
        }
    }

    /// <summary>
    /// イベントデータを取得します
    /// </summary>
    public EventArrangementData GetEventData(int eventId)
    {
        // An id with no match returns a fresh default data object instead of null.
        EventArrangementData data = new EventArrangementData();
        EventObject eventObject = Array.Find(m_eventObject, e => e.EventId == eventId);
        if (eventObject != null && eventObject.EventId == eventId)
        {
            data = eventObject.GetEventArrangementData();
        }
        return data;
    }


    /// <summary>
    /// Queues an exit-battle event for the given enemy type; it waits its turn behind any running
    /// event.
    /// </summary>
    public void AddEnemyDeadEvent(CharacterArrangementType type)
    {
        /*
         * 死亡時から、スコアキャラが出てくるとき
         * レーザー収拾
         * 残火霧散
         * バトル解除
         */
        StartSingleEvent(EventObject.CreateExitBattleEvent(type));
    }

    /// <summary>
    /// skip selects the StartBattleSkip form of the start-battle event instead of StartBattle.
    /// </summary>
    public void AddEnemyCrateEvent(CharacterArrangementType type, object[] obj = null, bool skip = false)
    {
        /*
         * 中ボス・ラスボス演出最中、キャラクターの動きが制御されるイベントが起動していた場合
         * 後追いでするふうに
         * 
         * victory中 とか
         */

        StartSingleEvent(EventObject.CreateStartBattleEvent(type, skip));
    }

    /// <summary>
    /// With isInterrupt and a non-empty queue, the talk starts at once in front of the running
    /// event.
    /// </summary>
    public void AddTalkEvent(TalkEventType type, bool isInterrupt = false)
    {
        StartSingleEvent(EventObject.CreateTalkEvent(type), isInterrupt);
    }

    public void AddTalkEventTips(Constants.TalkEventType type, List<int> textNos, bool isInterrupt = false)
    {
        StartSingleEvent(EventObject.CreateTalkEvent(type, textNos), isInterrupt);
    }

    public void AddEndingIntroductionEvent()
    {
        StartSingleEvent(EventObject.CreateEndingIntroductionEvent());
    }

    public void AddBossExitOpenIntroductionEvent()
    {
        StartSingleEvent(EventObject.CreateBossExitOpenIntroductionEvent());
    }


    /// <summary>
    /// Action mode hides IsEvent even while events are queued.
    /// </summary>
    public void SetEventActionMode(bool mode)
    {
        m_eventActionMode = mode;
    }

    public int GetEventStackCount()
    {
        return m_singleUpdateStack.Count;
    }

    /// <summary>
    /// Expects a queued event: the head is ended and removed without waiting for it, the invoker's
    /// coroutines are forced to end, and a boss start-battle event in its skip form is queued.
    /// m_eventSkipNotPush stays set until the queue empties in Update, while m_eventSkipPossible
    /// stays false until set again through EventSkipPossible.
    /// </summary>
    public void EventSkip()
    {
        EventObject obj = m_singleUpdateStack[0];
        obj.EventEnd();
        m_singleUpdateStack.RemoveAt(0);
        SingletonMonoBehaviour<EventInvoker>.Instance.ForcedEnd();

        //演出中にゲームオーバーになった場合の保険
        SingletonMonoBehaviour<EventManager>.Instance.AddEnemyCrateEvent(CharacterArrangementType.Boss, null, true);

        m_eventSkipNotPush = true;
        m_eventSkipPossible = false;
    }
}
