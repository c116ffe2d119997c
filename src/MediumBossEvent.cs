/*
 * Runs the middle-boss battle action: EventStart hands a short coroutine to the event invoker, one
 * second for a start and one frame for an exit. The invoker's completion callback sets the flag
 * that EventUpdate reports as IsEnd. Any other mode, including the skip form of the start, ends
 * the action immediately.
 */
using UnityEngine;

public class MediumBossEvent : EventActionBase
{
    private Constants.EventActionType m_eventMode;

    private bool m_exitEvent;

#pragma warning disable IDE0051 // 使用されていないプライベート メンバーを削除
#pragma warning disable CS0414 // 値が割り当てられましたが、使用されていません
    private readonly int ORB_SE = 57;

    private readonly int ORB_POP_SE = 71;

    private readonly int SHAKE_SE = 56;

#pragma warning restore CS0414 // 値が割り当てられましたが、使用されていません
#pragma warning restore IDE0051 // 使用されていないプライベート メンバーを削除


    public MediumBossEvent(Constants.EventActionType eventMode)
    {
        m_eventMode = eventMode;
    }

    public override void EventStart()
    {
        if (m_eventMode == Constants.EventActionType.StartBattle)
        {
            // バトル開始
            SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(StartEvent(), () =>
            {
                m_exitEvent = true;
            });
        }
        else if (m_eventMode == Constants.EventActionType.ExitBattle)
        {
            // バトル終了
            SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(ExitEvent(), () =>
            {
                m_exitEvent = true;
            });
        }
        else
        {
            // Ends without a coroutine, so the queue drops the event on its next update.
            IsEnd = true;
        }
    }

    public override void EventUpdate()
    {
        if (m_exitEvent)
        {
            IsEnd = true;
            return;
        }
    }

    public override void EventSkip()
    {
    }

    private System.Collections.IEnumerator StartEvent()
    {
        yield return new WaitForSeconds(1.0f);
    }

    private System.Collections.IEnumerator ExitEvent()
    {
        yield return null;
    }
}
