/*
 * Holds an enemy's current action State along with step and phase counters, and cycles through
 * registered State tables. AddTable registers tables and SwitchTable selects one, deferring the
 * switch while a step is in progress. NextAction moves to the next entry of the active table,
 * wrapping to 0, and then applies any deferred switch. SetState always resets the step counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyState
{
    public enum State
    {
        Action1=0,
        Action2,
        Action3,
        Action4,
        Action5,
        Action6,
        Action7,
        Action8,
        Action9,
        Action10,
        Action11,
        Action12,
        Action13,
        Action14,
        Action15,
    }
	protected State m_nowState;

    [SerializeField]
    private List<State[]> m_stateTableList;
    /// <summary>
    /// Null until a SwitchTable call succeeds. NextAction and GetNextAction read it, so a table
    /// must be selected first.
    /// </summary>
    private State[] m_nowTable;
    private int m_nowActionIndex;

    /// <summary>
    /// A value of -1 means no switch is pending.
    /// </summary>
    private int m_reservationNewTableNum = -1;   // テーブル切り替え予約
    private bool m_reservationActionSet;

    public State NowState
    {
        get
        {
            return m_nowState;
        }
    }
    //状態管理
    [SerializeField]
	public byte m_stepNum;

    public void NextStep()
    {
        m_stepNum++;
    }

    private int m_phase;
    public void NextPhase()
    {
        m_phase++;
    }

    public bool MatchesPhase(int phase)
    {
        return m_phase == phase;
    }

    public int NowPhase
    {
        get
        {
            return m_phase;
        }
    }

    public void Init()
    {
		// Only the counters are reset. The active table and action index are kept.
		m_phase = 0;
		m_stepNum = 0;
    }
    public void SetState(State newState)
	{
		m_nowState = newState;
		m_stepNum = 0;
    }

    public void AddTable(State[] table)
    {
        if (m_stateTableList == null)
        {
            m_stateTableList = new List<State[]>();
        }

        // Contains compares array references. The same array is added once, but a different array
        // with equal contents is added again.
        if (m_stateTableList.Contains(table))
        {
            return;
        }
        m_stateTableList.Add(table);
    }

    /// <summary>
    /// 次のテーブルの行動　ループ
    /// </summary>
    public void NextAction()
    {
        m_nowActionIndex++;
        // Wraps to the start. For example, with a table of length 3, index 2 becomes 3 and then 0.
        if (m_nowActionIndex >= m_nowTable.Length || m_nowActionIndex < 0)
        {
            m_nowActionIndex = 0;
        }

        if (m_nowTable.Length == 0)
        {
            return;
        }

        // 状態の設定
        SetState(m_nowTable[m_nowActionIndex]);

        // テーブル変更の予約が入っているならを変更
        if (m_reservationNewTableNum >= 0)
        {
            // SetState has just zeroed the step, so the deferred switch goes through now. If it
            // was reserved with actionSet true, it replaces the state just set with the new
            // table's first entry.
            SwitchTable(m_reservationNewTableNum, m_reservationActionSet);
        }
    }

    /// <summary>
    /// 次のテーブルアクション取得
    /// </summary>
    public State GetNextAction()
    {

        // 次の番号　ループ
        int nextIndex = GameParameter.wrap(m_nowActionIndex + 1, 0, m_nowTable.Length);

        return m_nowTable[nextIndex];
    }

    public void SwitchTable(int newTableNum,bool actionSet = true)
    {
        // テーブル数越えてる
        if (m_stateTableList.Count <= newTableNum)
        {
            return;
        }
        if (newTableNum < 0)
        {
            return;
        }

        State[] newTable = m_stateTableList[newTableNum];
        // Reference comparison, so re-selecting the active table changes nothing.
        if (m_nowTable == newTable)
        {
            return;
        }


        // すでにステップが進んでいる場合
        if (m_stepNum != 0)
        {
            // 切り替えたいテーブルの番号を予約しておく
            m_reservationNewTableNum = newTableNum;
            // A non-zero step means an action is mid-way, so the switch is stored and applied by
            // the next NextAction.
            m_reservationActionSet = actionSet;
            return;
        }
        
        // アクションのインデックはリセット
        m_nowTable = newTable;
        m_nowActionIndex = 0;

        // テーブル切り替え予約は消す
        m_reservationNewTableNum = -1;

        // With actionSet false the current state is kept. The next NextAction then moves to index
        // 1, so entry 0 of the new table is not applied.
        if (actionSet)
        {
            //状態の切り替え
            SetState(m_nowTable[m_nowActionIndex]);
        }

    }
}
