/*
 * Base for components that move one Vector3 property along a curve. A Timer supplies the 0..1
 * position; getVectorNow maps it through m_curve, then lerps between m_start and m_end and adds
 * that to m_init_vec, which a subclass captures in awake and writes back in update. Start begins
 * playback unless manual mode is set, in which case ManualStart begins it. Looping restarts the
 * timer at the end, and with m_reverse set every second cycle plays backwards.
 */
using UnityEngine;

public abstract class TransformAnimationBase : MonoBehaviour
{
    [SerializeField]
    private Timer m_timer;

    /// <summary>
    /// Toggled at each loop restart when m_reverse is set, making the cycles alternate between
    /// forward and backward.
    /// </summary>
    private bool m_reverseFlag;

    [SerializeField]
    private bool m_loop = true;
    [SerializeField]
    private bool m_reverse = true;

    /// <summary>
    /// When set, Start resets the timer but does not start playback or call awake; ManualStart has
    /// to do both.
    /// </summary>
    [SerializeField]
    private bool m_manualMode;
    private bool m_isStart;

    [SerializeField]
    private Vector3 m_start;
    [SerializeField]
    private Vector3 m_end;

    [SerializeField]
    private AnimationCurve m_curve;

    /// <summary>
    /// Base value captured by awake or passed to the four-argument SetAnimationParam; m_start and
    /// m_end are offsets from it.
    /// </summary>
    protected Vector3 m_init_vec;

    protected abstract void awake();
    protected abstract void update();

    public bool IsStart()
    {
        return m_isStart;
    }

    public bool IsEnd
    {
        get
        {
            // False for any looping animation, because its timer restarts before it can stay at
            // the end.
            return !m_loop && m_timer.isEnd();
        }
    }

    public float NormalizeTime
    {
        get
        {
            return m_timer.getNormalizePosition();
        }
    }

    public float CountSec
    {
        get
        {
            return m_timer.getCountSec();
        }
    }

    void Start()
    {
        if (m_timer == null)
        {
            return;
        }

        // Zeroes and enables the serialized timer, so playback starts from the beginning whatever
        // count it held.
        m_timer.reset();

        if (!m_manualMode)
        {
            m_isStart = true;
            awake();
        }
    }

    //管理用
    public void ManualStart()
    {
        if (!m_manualMode)
        {
            return;
        }
        m_isStart = true;
        // awake captures m_init_vec again, so a base passed to the four-argument SetAnimationParam
        // is replaced if ManualStart runs after it.
        awake();
    }

    public void ManualReset()
    {
        m_isStart = false;
        m_reverseFlag = false;
        m_timer.reset();
    }

    void Update()
    {
        if (!m_isStart)
        {
            return;
        }

        if (m_timer == null)
        {
            return;
        }

        // A one-shot animation stops here once finished. It never reaches timer.update's true
        // result, and the last frame that crossed the end already drew the clamped end pose.
        if (!m_loop && m_timer.isEnd())
        {
            return;
        }

        //次のアニメーションへ
        if (m_timer.update() && m_loop)
        {
            // After the reset the subclass update draws position 0 of the next cycle, or position
            // 1 if that cycle is reversed.
            m_timer.reset();
            if (m_reverse)
            {
                m_reverseFlag = !m_reverseFlag;
            }
        }
        //今回用の処理
        update();
    }

    //実際に使用する値
    protected Vector3 getVectorNow()
    {
        // Mathf.Lerp clamps its parameter, so curve values outside 0..1 hold at m_start or m_end.
        // Example: a 2-second timer at 0.5 s evaluates the curve at 0.25 going forward and at 0.75
        // when reversed.
        float curveValue = m_curve.Evaluate(m_reverseFlag ? 1f - m_timer.getNormalizePosition() : m_timer.getNormalizePosition());
        return m_init_vec + new Vector3(
                 Mathf.Lerp(m_start.x, m_end.x, curveValue),
                 Mathf.Lerp(m_start.y, m_end.y, curveValue),
                 Mathf.Lerp(m_start.z, m_end.z, curveValue)
                 );
    }

    //上下の向き反転
    public void FlipDirectionY()
    {
        // Negates only the y offsets, mirroring the vertical motion about m_init_vec.
        m_start.y = -m_start.y;
        m_end.y = -m_end.y;
    }

    public void SetAnimationParam(Vector3 start, Vector3 end, float sec)
    {
        // Replaces the timer; ManualReset then clears the started and reversed states, so playback
        // waits for a ManualStart.
        m_timer = Timer.create(sec);
        m_start = start;
        m_end = end;

        ManualReset();

        // Applies the start pose at once, through the subclass update, using the base it already
        // holds.
        update();
    }

    public void SetAnimationParam(Vector3 init_vec, Vector3 start, Vector3 end, float sec)
    {
        // Unlike the three-argument overload, this one also sets the base value that the offsets
        // are added to.
        m_init_vec = init_vec;
        m_timer = Timer.create(sec);
        m_start = start;
        m_end = end;

        ManualReset();

        update();
    }



}
