/*
 * Holds per-stage settings set in the Inspector or through its properties: BGM number, time limit,
 * orb count, treasure time and a slip flag. FindTimeLimit rescales the time limit for the saved
 * difficulty.
 */
using UnityEngine;

public class StageInfoManager : SingletonMonoBehaviour<StageInfoManager>
{
    [SerializeField]
    private int m_bgm = 0;
    [SerializeField]
    private float m_timeLimit = 0.0f;
    [SerializeField]
    private int m_orbNum = 0;
    [SerializeField]
    private float m_treasureTime = 0;
    [SerializeField]
    private bool m_stageEffect_slip = false;

    public int BGM
    {
        get { return m_bgm; }
        set { m_bgm = value; }
    }

    public float TimeLimit
    {
        get { return m_timeLimit; }
        set { m_timeLimit = value; }
    }

    public int OrbNum
    {
        get { return m_orbNum; }
        set { m_orbNum = value; }
    }

    public float TreasureTime
    {
        get { return m_treasureTime; }
        set { m_treasureTime = value; }
    }

    public bool StageEffect_Slip
    {
        get { return m_stageEffect_slip; }
        set { m_stageEffect_slip = value; }
    }


    public void FindTimeLimit()
    {
        // A limit of 0 or less is left as is.
        if(m_timeLimit <= 0)
        {
            return;
        }

        // Difficulty 0 multiplies by 1.5, 1 leaves the limit, 2 multiplies by 0.8, and other
        // values change nothing. The stored value is scaled in place, so calling twice compounds:
        // 100 becomes 150, then 225, on difficulty 0.
        switch((int)GarraLix.SaveData.m_playSaveData.m_difficultyType)
        {
            case 0:
                m_timeLimit *= 1.5f;
                break;

            case 1:
                m_timeLimit *= 1.0f;
                break;

            case 2:
                m_timeLimit *= 0.8f;
                break;
        }

    }

}
