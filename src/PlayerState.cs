/*
 * Keeps the player's state as a bit set of State flags so that several states can hold at once,
 * such as dashing while attacking. SetState first clears flags that cannot coexist with the new
 * one and then ORs it in. RemoveState clears a flag only if it is set. The Is… helpers test single
 * flags or groups, and the Remove… helpers clear related groups.
 */
using UnityEngine;

/// <summary>
/// プレイヤーの現在のステート
/// </summary>
public class PlayerState {

    // 状態
    [SerializeField]
    private State m_state = State.None;

    public PlayerState() {
        m_state = State.None;
    }
    /// <summary>
    /// 現在の状態を追加
    /// </summary>
    /// <param name="state">State.</param>
    public void SetState(State state) {
        // Mutually exclusive pairs are resolved here, e.g. state Wake|AttackNormal (1|64 = 65)
        // plus Dash: Wake is removed giving 64, then OR 2 gives 66.
        switch (state) {
        case State.Wake:
            RemoveState (State.Dash);
            break;
        case State.Dash:
            RemoveState (State.Wake);
            break;
        case State.JumpOnce:
        case State.JumpTwice:
            RemoveState (State.JumpWait);
            break;
        case State.AttackNormal:
            RemoveState (State.AttackCharge);
            break;
        case State.AttackCharge:
            RemoveState (State.AttackNormal);
            break;
        }
        m_state |= state;
    }
    /// <summary>
    /// 現在の状態を削除
    /// </summary>
    /// <param name="state">State.</param>
    public void RemoveState(State state) {
        if (IsState(state)){
            // For a single-bit flag known to be present, subtraction equals clearing the bit;
            // checking IsState first keeps a missing flag from corrupting other bits.
            m_state -= state;
        }
    }
    /// <summary>
    /// 現在の状態が含まれているか
    /// </summary>
    /// <returns><c>true</c>, if state was ised, <c>false</c> otherwise.</returns>
    /// <param name="state">State.</param>
    public bool IsState(State state){
        // Passing None always returns true, since anything & 0 equals 0; a multi-bit value returns
        // true only if every bit is set.
        return (m_state & state) == state;
    }
    /// <summary>
    /// 現在の状態のみか
    /// </summary>
    /// <returns><c>true</c>, if state only was ised, <c>false</c> otherwise.</returns>
    /// <param name="state">State.</param>
	public bool IsStateOnry(State state){
		// Exact match, so any extra flag alongside state makes this false.
		return m_state == state;
	}
    public bool IsNoActivity()
    {
        return IsStateOnry(State.None);
    }

    public bool IsCat()
    {
        return IsState(State.CatStart) || IsState(State.CatNow) ||
            IsState(State.CatEnd);
    }
    public bool IsCatHug()
    {
        return IsState(State.CatHugStart) || IsState(State.CatHugNow);
    }
    public bool IsJump()
    {
        // Damage counts as airborne here as well as the two jump flags.
        return IsState(State.JumpOnce) ||
            IsState(State.JumpTwice) || IsState(State.Damage);
    }
    public bool IsJumpOnce()
    {  //JumpTwiceの時は二回目のジャンプボタンで再ジャンプできるようにする
        return IsState(State.JumpOnce) && !IsState(State.JumpTwice);
    }
    public bool IsJumpTwice()
    {
        return IsState(State.JumpTwice);
    }
    public bool IsSubWeapon()
    {
        return IsState(State.SubWeapon) || IsState(State.SubWeaponEnd);
    }
    public bool IsJumpLanding()
    {
        return IsState(State.JumpLanding);
    }
    public bool IsCrouch()
    {//横移動を完全に無くす
        return IsState(State.Crouch);
    }
    public void RemoveNormalAttackState()
    {
        RemoveState(State.AttackWait);
        RemoveState(State.Attacking);
        RemoveState(State.AttackNormal);
        RemoveState(State.AttackCharge);
        RemoveState(State.Charging);
        RemoveState(State.ChargeCheck);
    }
    public void RemoveSublAttackState()
    {
        RemoveState(State.SubWeapon);
        RemoveState(State.SubWeaponEnd);
    }
    public void RemoveJumpState()
    {
        RemoveState(State.JumpEnd);
        RemoveState(State.JumpOnce);
        RemoveState(State.JumpTwice);
        // Clearing the jump flags always leaves the player in the landed state.
        SetState(PlayerState.State.JumpLanding);
    }
    public bool IsInvincible()
    {
        // Any one of these flags makes the player invincible; the Cat group counts through IsCat.
        return IsCat() || IsState(State.Damage) 
            || IsState(State.Invincible) || IsState(State.Hang)
            || IsState(State.GoalEvent);
    }
    public bool IsDuringDamage()
    {
        return IsState(State.Damage);
    }
    public bool IsNowMagcalActionState()
    {//攻撃、射撃中
        return IsSubWeapon() || IsState(State.AttackCharge);
    }

    [System.FlagsAttribute]
    public enum State
    {
        None = 0,
        Wake = 1<<0,
        Dash = 1<<1,
        JumpWait = 1 << 2,  //　地面についてから次のジャンプ入力が来るまでは待機入力となる。
        JumpOnce = 1 << 3,  //入力後に1度だけジャンプ
        JumpTwice = 1 << 4, //入力後に2度ジャンプ
        JumpEnd = 1 << 5,   //ジャンプ終了
        AttackNormal = 1 << 6,
		AttackCharge = 1 << 7,
        Charging = 1<<8,
		AttackWait = 1 << 9,    //次の攻撃入力待機
		Attacking = 1 << 10,
        Float = 1 << 11,
		SubWeapon = 1 << 12,
        Damage = 1<<13,
        GoalEvent=1<<14,
        Invincible = 1 << 15,
        Dead = 1 << 16,
        JumpLanding = 1 << 17,  //着地している

        Crouch = 1 << 18,  //しゃがみ中
        Hang = 1<<19,  //掴まっている
        CatStart = 1 << 20,// 一切動けなくなったとき
        CatNow = 1 << 21,  // 一切動けなくなったとき また、地面に着いても動けなくなる判定に奪う
        CatEnd = 1<< 22,  //　解除されて少しは動けなくなった状態,自分では解除されない
        Recover = 1<<23,
        ConsemeMPBar = 1<<24,
        RecoverMP= 1<<25, //MP回復,行動できる
        SubWeaponEnd = 1<<26, //　ショットの終了状態
        CatHugStart = 1 << 27,// 動けなくなったとき、弾かれていない　かつダッシュ
        CatHugNow = 1 << 28,  // 動けなくなったとき 
        Slip = 1 << 29, //滑っている
		GetOffGimmick = 1<<30,	//ギミックから下ろされているか
		/// <summary>
		/// 1 &lt;&lt; 31 is the sign bit of the int underlying the enum, so this value is negative;
		/// the bitwise tests and SetState still treat it as an ordinary flag.
		/// </summary>
		ChargeCheck = 1 << 31,
    }
}
