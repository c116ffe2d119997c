/*
 * Maps a selection index to a next-stage number from a serialized table, and reports whether a
 * stage number is the last entry of that table.
 */
using UnityEngine;

public class NextStageNumber : MonoBehaviour
{
    [SerializeField]
    private int[] m_productiNextStage;

    [SerializeField]
    private int[] m_debugNextStage;

    private int[] m_nextStage;

    // Use this for initialization
    void Start()
    {
        m_nextStage = m_productiNextStage;
    }

    public int GetNextStage(int selectNum)
    {
        // Out-of-range indexes are clamped. With four entries, -1 reads entry 0 and 9 reads entry
        // 3.
        selectNum = Mathf.Clamp(selectNum, 0, m_nextStage.Length - 1);
        return m_nextStage[selectNum];
    }

    public bool MacthLastStageNum(int stageNum)
    {
        if(m_nextStage == null)
        {
            return false;
        }

        return m_nextStage[m_nextStage.Length - 1] == stageNum;
    }
}
