/*
 * Tracks one hit stop at a time and reports from each Update whether it is still active.
 * HitReceived pushes the body and freezes the animation at once for a frame count. Hit instead
 * waits until playback reaches a given time, then freezes and continues as a received stop.
 * TimeElapsed counts the frames, while StopSpeed and UndoSpeed freeze and restore playback.
 */
using UnityEngine;

/// <summary>	
/// ヒットストップ管理クラス	
/// </summary>	
public class HitStop
{
    AnimationController m_anima;
    Rigidbody2D m_rigidbody;

    TimeElapsed m_time;

    /// <summary>
    /// Holds a Constants.HitStopType value; it starts at 0, and controlIK-style callers get false
    /// from Update until a hit is registered.
    /// </summary>
    byte m_hitStopType;
    float m_stopTiming;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="anima">アニメーションコントローラー</param>
    /// <param name="rigidbody">リジッドボディ2D</param>
    public HitStop(AnimationController anima, Rigidbody2D rigidbody)
    {
        m_anima = anima;
        m_rigidbody = rigidbody;
        m_hitStopType = 0;
        m_time = new TimeElapsed();
    }

    /// <summary>	
    /// 更新	
    /// </summary>	
    public bool Update()
    {
        return HitStopUpdate();
    }



    /// <summary>	
    /// 引数にフレーム数をいれてください。	
    /// </summary>	
    public void HitReceived(int dir, int stopFrame, float pow)
    {
        // Without a rigidbody, the whole call is ignored: no push, no freeze and no frame count.
        if (m_rigidbody != default)
        {
            if (dir != 0)
            {
                // The impulse points against dir: dir 1 with pow 3 pushes by (-3, 0), and dir 0
                // freezes without any push.
                m_rigidbody.AddForce(new Vector2(dir > 0 ? -pow : pow, 0), ForceMode2D.Impulse);

            }
            m_time.SetWaitFrame = stopFrame;
            m_anima.StopSpeed();
            m_hitStopType = (byte)Constants.HitStopType.RECIEVED;

        }
    }

    /// <summary>	
    /// タイミング指定	
    /// </summary>	
    public void Hit(int stopFrame, float timing)
    {
        // Playback continues after this call; the freeze starts in HitStopUpdate once the timing
        // is reached.
        m_time.SetWaitFrame = stopFrame;
        m_stopTiming = timing;
        m_hitStopType = (byte)Constants.HitStopType.EFFECT;
    }

    /// <summary>	
    /// 更新処理	
    /// </summary>	
    bool HitStopUpdate()
    {
        switch (m_hitStopType)
        {
            case (byte)Constants.HitStopType.NOT:

                return false;

            case (byte)Constants.HitStopType.RECIEVED:
                // Playback is restored when the frame count runs out, and false tells the caller
                // the stop is over.
                if (m_time.FrameOutCheck())
                {
                    m_anima.UndoSpeed();
                    return false;
                }
                break;

            case (byte)Constants.HitStopType.EFFECT:
                // Switching to RECIEVED lets later Updates count down the frames set in Hit.
                if (m_anima.IsPlayTimeOrMore(m_stopTiming))
                {
                    m_anima.StopSpeed();
                    m_hitStopType = (byte)Constants.HitStopType.RECIEVED;
                    return true;
                }

                break;
        }

        return true;

    }
}
