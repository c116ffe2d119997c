/// <summary>
/// Counts a battle time limit down through a TimeElapsed object and sends the remaining whole
/// seconds to the battle UI on each Update. Init must run before SetTime or NowTime, which use
/// m_gameTime without a null check.
/// </summary>
public class BattleTimer
{
    #region 変数宣言

    TimeElapsed m_gameTime;

    bool m_counting;
    float m_initialTime;

    /// <summary>
    /// Latches true once TimeOutCheck reports a timeout; only Init or SetTime clear it.
    /// </summary>
    bool m_timeUp;

    #endregion

    #region 公開メソッド

    public BattleTimer() { }

    public void Init(float time)
    {
        m_timeUp = false;
        m_counting = true;
        m_gameTime = new TimeElapsed();
        m_gameTime.SetWaitTime = time;
        m_initialTime = time;

        SingletonMonoBehaviour<BattleUIManager>.Instance.
            TimeUI.UpdateDisplayTime((int)m_gameTime.GetNowWaitTime);
    }

    public void Update()
    {
        if (!m_counting || m_gameTime == null)
        {
            return;
        }

        if (m_gameTime.TimeOutCheck())
        {
            m_timeUp = true;
        }

        // The cast truncates, so 12.7 seconds left shows as 12.
        SingletonMonoBehaviour<BattleUIManager>.Instance.
            TimeUI.UpdateDisplayTime((int)m_gameTime.GetNowWaitTime);
    }

    public void SetTime(float time)
    {
        m_gameTime.SetWaitTime = time;

        m_timeUp = false;
    }

    public void Stop()
    {
        m_counting = false;
    }

    public void Restart()
    {
        m_counting = true;
    }

    public bool Elapsed()
    {
        return m_timeUp;
    }

    public float NowTime()
    {
        return m_gameTime.GetNowWaitTime;
    }

    public void InvalidCount()
    {
        // Hides the display only; counting continues.
        SingletonMonoBehaviour<BattleUIManager>.Instance.TimeUI.SwichShowTime(false);
    }

    #endregion
}
