/*
 * Wraps a Unity Animator and works only on layer 0. It queries the current state by name, hash,
 * normalized time or loop count, sets bool parameters, plays states, and pauses or changes
 * playback speed. SetBool records the state hash before the change and arms the TimeElapsed wait.
 * ExamineAnimeSwitched and iSEnd then use both to tell when the Animator has left that state.
 * ChageSpeed, StopSpeed and UndoSpeed share m_nowSpeed, so a pause can be undone back to the last
 * chosen speed.
 */
using UnityEngine;

public class AnimationController
{
    [SerializeField] Animator _animator;
    TimeElapsed m_timeElapsed;
    public int m_farstAnimaHash;
    int m_oldAnimaHash;
    bool m_swiched;
    float m_nowSpeed;
    /// <summary>
    /// Takes the animator and records its layer-0 transition hash and its current speed, which
    /// UndoSpeed returns to until ChageSpeed is called.
    /// </summary>
    public AnimationController(Animator amima)
    {
        if (_animator != null) return;
        _animator = amima;
        m_farstAnimaHash = _animator.GetAnimatorTransitionInfo(0).fullPathHash;
        m_timeElapsed = new TimeElapsed();
        m_nowSpeed = _animator.speed;
    }

    public Animator m_animator
    {
        get { return _animator; }
    }

    static int ToHash(string name)
    {
        return Animator.StringToHash(name);
    }

    public void Reset()
    {
        m_animator.gameObject.SetActive(false);
        m_animator.gameObject.SetActive(true);
    }

    /// <summary>
    /// アニメーション処理を止める
    /// </summary>
    public void Stop()
    {
        m_animator.enabled = false;
    }
    /// <summary>
    /// アニメーション処理を開始する
    /// </summary>
    public void Restart()
    {
        m_animator.enabled = true;
    }
    /// <summary>
    /// アニメーションが何ループ目か調べる
    /// </summary>
    public int LoopCount()
    {
        // Rounds normalized time up, so 0.3 gives 1, 1.0 gives 1 and 1.3 gives 2, while exactly 0
        // gives 0.
        return Mathf.CeilToInt(m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
    }
    /// <summary>
    /// アニメーションが終了しているか調べる
    /// </summary>
    /// <param name="switchingCheck">アニメーションの切り替わりも調べるか(デフォルトではtrue)</param>
    public bool iSEnd(bool switchingCheck = true)
    {
        // With the check on, this returns false until a switch away from the state recorded by
        // SetBool is seen, so the normalized time of that old state cannot count as an end.
        if (switchingCheck && !ExamineAnimeSwitched()) return false;

        return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
    }

    /// <summary>
    /// アニメーション切り替わったか調べる
    /// </summary>
    public bool ExamineAnimeSwitched()
    {
        // Returns false while the TimeElapsed wait armed by SetBool reports not done, then true
        // only once the layer-0 state hash differs from the hash SetBool recorded.
        if (!m_timeElapsed.FrameOutCheck()) return false;
        if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == m_oldAnimaHash) return false;
        return true;
    }

    /// <summary>
    /// アニメーションが指定時間を超えたか調べる
    /// </summary>
    /// <param name="time">指定する時間</param>
    public bool IsPlayTimeOrMore(float time)
    {
        return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= time;
    }

    /// <summary>
    /// アニメーションが指定時間を超えていないか調べる
    /// </summary>
    /// <param name="time">指定する時間</param>
    public bool IsPlayTimeUnder(float time)
    {
        return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= time;
    }

    /// <summary>
    /// 指定したアニメーションか調べる
    /// </summary>
    /// <param name="name">アニメーションの名前</param>
    public bool IsDesignatedAnimation(string name)
    {
        return m_animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }
    /// <summary>
    /// 指定したアニメーションか調べる
    /// </summary>
    /// <param name="Hash">アニメーションのHash</param>
    public bool IsDesignatedAnimation(int Hash)
    {
        // Logs both hashes on every call before comparing them.
        Debug.Log(m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash + " / " + Hash);
        return m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Hash;
    }
    /// <summary>
    /// Animatorのboolの値をセットする
    /// </summary>
    /// <param name="hash">bool値のhash</param>
    /// <param name="flag">セットするbool値</param>
    public void SetBool(int hash, bool flag)
    {
        // Records the state before the parameter change so ExamineAnimeSwitched has a hash to
        // compare against, then sets the wait value 15 that it checks first.
        m_oldAnimaHash = m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        m_animator.SetBool(hash, flag);
        m_timeElapsed.SetWaitFrame = 15f;
    }

    public void SetState(string stateName)
    {
        m_animator.Play(stateName);
    }

    /// <summary>
    /// 再生速度を変更する
    /// </summary>
    public void ChageSpeed(float speed)
    {
        // Remembered so UndoSpeed can restore it after StopSpeed; for example ChageSpeed(2), then
        // StopSpeed, then UndoSpeed leaves the speed at 2.
        m_nowSpeed = speed;
        m_animator.speed = speed;
    }
    /// <summary>
    /// 再生速度を0にする
    /// </summary>
    public void StopSpeed()
    { 
        m_animator.speed = 0;
    }
    /// <summary>
    /// 再生速度を再度設定した値に戻す
    /// </summary>
    public void UndoSpeed()
    {
        m_animator.speed = m_nowSpeed;
    }
    /// <summary>
    /// AnimatorOverrideControllerを変える
    /// </summary>
    /// <param name="anima">AnimatorOverrideController</param>
    public void SetRuntimeAnimatorController(AnimatorOverrideController anima)
    {
        m_animator.runtimeAnimatorController = anima;
    }

    public Vector3 GetIKPosition(AvatarIKGoal tag)
    {
        return m_animator.GetIKPosition(tag);
    }
}
