/*
 * Queues the result-screen events in the order they run and reports the event at the front, so the
 * player can be moved to its position. InitSetUp must run first, because it creates the list and
 * reads the event objects from EventManager; until then, NowEventType and every other member that
 * reads the list fail on a null list. NextEvent drops the front item, and the two Set*Event
 * methods remove events that can be skipped. That lets the queue jump ahead, and the End entry at
 * the tail stays last.
 */
using System.Collections.Generic;
using UnityEngine;
// リザルト中に発生するイベントのステート管理
public class ResultEventState
{
	/// <summary>
	/// Values start at 1 so that the value minus 1 is the index into m_event: Seth is 0,
	/// SelectStage is 1, God is 2 and StageTransition is 3.
	/// </summary>
	public enum EventType
	{
		Seth = 1,                // セト
		SelectStage,             // ステージ選択
		God,                     // 移動できるようになる
		StageTransition,         // 移動
		End,                     // 終了
	};
	private List<EventType> m_eventList;
	private EventObject[] m_event;      // イベントの配置情報
	private bool m_setUp;               // イベントの配置情報のセットバップ

	public ResultEventState()
	{
	}

	// 現在のイベントを取得する
	public EventType NowEventType
	{
		// An emptied list also reports End, so removing the End entry itself still reads as End.
		get
		{
			// 終了なら最後を返す
			if (m_eventList.Count <= 0)
			{
				return EventType.End;
			}
			return m_eventList[0];
		}
	}

	// セットアップ確認
	public bool SetUp
	{
		get
		{
			return m_setUp;
		}
	}

	// 引数のbool値でイベントのスキップ
	public void InitSetUp(bool isEnding, bool doSethEvent, bool doGodEvent)
	{
		// イベントマネージャーSetUp
		SingletonMonoBehaviour<EventManager>.Instance.SetUp(110);
		m_event = SingletonMonoBehaviour<EventManager>.Instance.GetEventObject;
		m_eventList = new List<EventType>();

		//StaffRoll関係
		if (doSethEvent && !isEnding)
		{
			// For example, doSethEvent true, doGodEvent false and isEnding false give the queue
			// Seth, SelectStage, StageTransition, End; when isEnding is true, both optional events
			// are left out.
			m_eventList.Add(EventType.Seth);
		}
		m_eventList.Add(EventType.SelectStage);
		//2週以上クリア状態で最後の石板の評価してないもの(神のランク)がアンロック状態にある必要がある
		if (doGodEvent && !isEnding)
		{
			m_eventList.Add(EventType.God);
		}
		m_eventList.Add(EventType.StageTransition);
		m_eventList.Add(EventType.End);

		// Nothing here sets this back to false.
		m_setUp = true;
	}
	// 現在のイベントの位置 -> プレイヤー移動用
	public Vector3 GetTargetPos()
	{
		// End has no slot in m_event, so it returns the origin instead of an index of 4.
		if (NowEventType == EventType.End)
		{
			return Vector3.zero;
		}

		BaseData.EventArrangementData eData = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(m_event[(int)NowEventType - 1].EventId);
		return new Vector3(eData.m_posX, eData.m_posY, 0.0f);
	}
	//セトステージ選択石板の位置 -> PlayerScope用
	public Vector3 GetCenterPos()
	{
		// Index 1 is the SelectStage slot, whatever event is currently at the front.
		BaseData.EventArrangementData eData = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(m_event[1].EventId);
		return new Vector3(eData.m_posX, eData.m_posY, 0.0f);
	}
	// 次のイベントに進める
	public void NextEvent()
	{
		// Throws if the list is already empty.
		m_eventList.RemoveAt(0);
	}

	// イベントが一つ終了した隙にセトの影が立っていたら削除
	public void SetStageSelectEvent()
	{
		if (m_eventList.Contains(EventType.Seth))
		{
			m_eventList.Remove(EventType.Seth);
		}
	}

	// イベントが一つ終了した隙にセトの影, 神の影が立っていたら削除
	public void SetStageTransitionEvent()
	{
		if (m_eventList.Contains(EventType.SelectStage))
		{
			m_eventList.Remove(EventType.SelectStage);
		}
		if (m_eventList.Contains(EventType.God))
		{
			m_eventList.Remove(EventType.God);
		}
	}
}
