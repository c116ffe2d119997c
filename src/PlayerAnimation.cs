/*
 * Drives the player's Animator and a companion cat Animator through two AnimationController
 * wrappers. Init runs from Awake: it builds both wrappers and hashes the inspector-editable
 * parameter names once, so the bool setters pass hashes rather than strings. The Play methods
 * request states by literal name through SetState, and the Is methods query states by name through
 * IsDesignatedAnimation. The cat wrapper only handles the Idle and Walk methods; everything else
 * goes to the player wrapper. Because the wrappers and hashes only exist after Init, no other
 * method should be called before it.
 */
using UnityEngine;

public class PlayerAnimation : MonoBehaviour
{
    /// <summary>
    /// Holds the hashed forms of the parameter-name fields below. Every member stays zero, and the
    /// attack array stays null, until Init fills them.
    /// </summary>
    private struct AnimaHash
    {
        public int m_animCatWalkHash;
        public int m_animWakeHash;
        public int m_animDashHash;
        public int m_animJumpHash;
        public int m_animJump2Hash;
        public int m_animFloatEndHash;
        /// <summary>
        /// Holds one hash per combo step, built in Init from the attack base name plus the suffixes
        /// 1, 2 and 3.
        /// </summary>
        public int[] m_animAttackHash;
        public int m_animChargeAttackHash;
        public int m_animDamageHash;
        public int m_animDeadHash;
        public int m_animCrouchHash;
        public int m_animHangHash;

        public int m_animSpearReadyHash;
        public int m_animSpearAttackHash;
        public int m_animBowReadyHash;
        public int m_animBowAttackHash;

        public int m_animCatHugHash;
        public int m_animCatHugStageHash;

        public int m_animPushBallHash;
        public int m_animFloatHash;

        public int m_animShakeGroundHash;
        public int m_chageAttackStateHash;

    }

    /// <summary>
    /// This is a struct held by value, so Init writes directly into this field's members.
    /// </summary>
    private AnimaHash m_hash;

    [SerializeField]
    private Animator m_animator;
    private AnimationController m_controller;
    /// <summary>
    /// Wraps m_playerCatAnimator, not m_animator. Only the cat Idle and Walk methods use it.
    /// </summary>
    private AnimationController m_catController;


    [SerializeField]
    private Animator m_playerCatAnimator;

    [SerializeField]
    private AnimatorOverrideController m_animNormalOverride;
    [SerializeField]
    private AnimatorOverrideController m_animCatHugOverride;

    //Animator Param
    [SerializeField]
    private string m_animCatWalkName = "Walk";
    [SerializeField]
    private string m_animWakeName = "Wake";
    [SerializeField]
    private string m_animDashName = "Dash";
    [SerializeField]
    private string m_animJumpName = "Jump";
    [SerializeField]
    private string m_animJump2Name = "Jump2";
    [SerializeField]
    private string m_animFloatEndName = "FloatEnd";
    [SerializeField]
    private string m_animAttackName = "Attack";
    [SerializeField]
    private string m_animChargeAttackName = "ChargeAttack";
    [SerializeField]
    private string m_animDamageName = "Damage";
    [SerializeField]
    private string m_animDeadName = "Dead";
    [SerializeField]
    private string m_animCrouchName = "Crouch";
    [SerializeField]
    private string m_animHangName = "Hang";

    [SerializeField]
    private string m_animSpearReadyName = "SpearReady";
    [SerializeField]
    private string m_animSpearAttackName = "SpearAttack";
    [SerializeField]
    private string m_animBowReadyName = "BowReady";
    [SerializeField]
    private string m_animBowAttackName = "BowAttack";

    [SerializeField]
    private string m_animCatHugName = "CatHug";
    /// <summary>
    /// The default text is the same as m_animCatHugName, so both fields hash to the same value
    /// unless the inspector changes one of them.
    /// </summary>
    [SerializeField]
    private string m_animCatHugStageName = "CatHug";

    [SerializeField]
    private string m_animPushBallName = "PushBall";
    [SerializeField]
    private string m_animFloatName = "Float";

    [SerializeField]
    private string m_animShakeGroundName = "ShakeGround";
    [SerializeField]
    private string nma = "Attack.ChargeAttack.ChargeAttack2";
    public Animator Animator
    {
        get { return m_animator; }
    }

    /// <summary>
    /// This is null until Init has run.
    /// </summary>
    public AnimationController Controller { get { return m_controller; } }
    public AnimationController CatController { get { return m_catController; } }

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Init reads the serialized name fields at call time, so names edited afterwards take effect
    /// only if Init is called again. Calling it again also replaces both controller wrappers with
    /// new ones.
    /// </summary>
    public void Init()
    {
        m_controller = new AnimationController(m_animator);
        m_catController = new AnimationController(m_playerCatAnimator);

        //文字列変換
        m_hash.m_animCatWalkHash = Animator.StringToHash(m_animCatWalkName);
        m_hash.m_animWakeHash = Animator.StringToHash(m_animWakeName);
        m_hash.m_animDashHash = Animator.StringToHash(m_animDashName);
        m_hash.m_animJumpHash = Animator.StringToHash(m_animJumpName);
        m_hash.m_animJump2Hash = Animator.StringToHash(m_animJump2Name);
        m_hash.m_animFloatEndHash = Animator.StringToHash(m_animFloatEndName);
        // The array is sized exactly three, which bounds the combo values that Attack accepts.
        m_hash.m_animAttackHash = new int[]
        {
            Animator.StringToHash(m_animAttackName+"1"),
            Animator.StringToHash(m_animAttackName+"2"),
            Animator.StringToHash(m_animAttackName+"3"),
        };
        m_hash.m_animChargeAttackHash = Animator.StringToHash(m_animChargeAttackName);
        m_hash.m_animDamageHash = Animator.StringToHash(m_animDamageName);
        m_hash.m_animDeadHash = Animator.StringToHash(m_animDeadName);
        m_hash.m_animCrouchHash = Animator.StringToHash(m_animCrouchName);
        m_hash.m_animHangHash = Animator.StringToHash(m_animHangName);

        m_hash.m_animSpearReadyHash = Animator.StringToHash(m_animSpearReadyName);
        m_hash.m_animSpearAttackHash = Animator.StringToHash(m_animSpearAttackName);
        m_hash.m_animBowReadyHash = Animator.StringToHash(m_animBowReadyName);
        m_hash.m_animBowAttackHash = Animator.StringToHash(m_animBowAttackName);

        //猫ﾊｩ
        m_hash.m_animCatHugHash = Animator.StringToHash(m_animCatHugName);
        m_hash.m_animCatHugStageHash = Animator.StringToHash(m_animCatHugStageName);

        m_hash.m_animPushBallHash = Animator.StringToHash(m_animPushBallName);
        m_hash.m_animFloatHash = Animator.StringToHash(m_animFloatName);
        m_hash.m_animShakeGroundHash = Animator.StringToHash(m_animShakeGroundName);
        m_hash.m_chageAttackStateHash = Animator.StringToHash(nma);

    }

    #region PlayAnimation

    /// <summary>
    /// Goes to the cat wrapper, so the player animator's state is left untouched.
    /// </summary>
    public void PlayCatIdle()
    {
        m_catController.SetState("Idle");
    }

    /// <summary>
    /// 地面アニメーション
    /// </summary>
    public void PlayGround()
    {
        m_controller.SetState("Ground");
    }


    /// <summary>
    /// Passes the raw stage name rather than its hash, because SetState takes a state name.
    /// </summary>
    public void PlayCatHugStage()
    {
        m_controller.SetState(m_animCatHugStageName);
    }

    /// <summary>
    /// 浮遊化
    /// </summary>
    public void PlayFloat()
    {
        // The literal here is a state name passed to SetState. It is separate from
        // m_animFloatName, which Float(bool) hashes as a bool parameter, even though the default
        // text is the same.
        m_controller.SetState("Float");
    }
    /// <summary>
    /// 地震化
    /// </summary>
    public void PlayShakeGround()
    {
        m_controller.SetState("ShakeGround");
    }
    /// <summary>
    /// 壁掴まり化
    /// </summary>
    public void PlayHangClimd()
    {
        m_controller.SetState("HangClimb");
    }

    /// <summary>
    /// チャージアタック
    /// </summary>
    public void PlayChargeAttack()
    {
        // Enters the first step by its numbered name, "ChargeAttack1", which IsChargeAttack1
        // checks for.
        m_controller.SetState("ChargeAttack1");
    }

    #endregion

    #region BooleanParam

    /// <summary>
    /// 今は地面アニメーションか
    /// </summary>
    public bool IsGround()
    {
        return m_controller.IsDesignatedAnimation("Ground");
    }

    /// <summary>
    /// 今は壁掴まり状態か
    /// </summary>
    public bool IsHangClimd()
    {
        return m_controller.IsDesignatedAnimation("HangClimb");
    }

    /// <summary>
    /// Checks against m_animCatHugName, while PlayCatHugStage and PlayCatHug play
    /// m_animCatHugStageName. With the defaults both names are "CatHug".
    /// </summary>
    public bool IsCatHagStage()
    {
        return m_controller.IsDesignatedAnimation(m_animCatHugName);
    }
    public bool IsSpearAttack()
    {
        return m_controller.IsDesignatedAnimation("SpearAttack");
    }

    public bool IsBowAttack()
    {
        return m_controller.IsDesignatedAnimation("BowAttack");
    }

    public bool IsSpearWait()
    {
        return m_controller.IsDesignatedAnimation("SpearWait");
    }

    public bool IsBowWait()
    {
        return m_controller.IsDesignatedAnimation("BowWait");
    }

    public bool IsFloatEnd()
    {
        return m_controller.IsDesignatedAnimation("FloatEnd");
    }

    /// <summary>
    /// Builds the state name by appending the number, so combo 2 checks "JumpAttack2". No range
    /// check is applied, so any int just forms a name.
    /// </summary>
    public bool IsJumpAttack(int combo)
    {
        return m_controller.IsDesignatedAnimation("JumpAttack" + combo);
        
    }

    /// <summary>
    /// Uses the same suffix scheme as IsJumpAttack, but with the "Jump1Attack" prefix.
    /// </summary>
    public bool IsJump1Attack(int combo)
    {
        return m_controller.IsDesignatedAnimation("Jump1Attack" + combo);
    }

    /// <summary>
    /// Uses the same suffix scheme, so combo 1 checks "CrouchAttack1".
    /// </summary>
    public bool IsCrouchAttack(int combo)
    {
        return m_controller.IsDesignatedAnimation("CrouchAttack" + combo);
    }

    /// <summary>
    /// Only the first step is checked; there is no combo parameter.
    /// </summary>
    public bool IsFloatAttack()
    {
        return m_controller.IsDesignatedAnimation("FloatAttack1");
    }

    /// <summary>
    /// Appends the combo to the literal "Attack", not to the serialized m_animAttackName, so the
    /// states checked here don't follow inspector edits to that field.
    /// </summary>
    public bool IsAttack(int combo)
    {
        return m_controller.IsDesignatedAnimation("Attack" + combo);
    }

    public bool IsRunAttack(int combo)
    {
        return m_controller.IsDesignatedAnimation("RunAttack" + combo);
    }
    public bool IsChargeAttack1()
    {
        return m_controller.IsDesignatedAnimation("ChargeAttack1");
    }

    public bool IsChargeAttackEnd()
    {
        // Passes false to the wrapper's iSEnd and returns its answer unchanged.
        return m_controller.iSEnd(false);
    }



    public bool IsCatWalk()
    {
        return m_catController.IsDesignatedAnimation("Walk");
    }
    public bool IsCatIdle()
    {
        return m_catController.IsDesignatedAnimation("Idle");
    }

    /// <summary>
    /// Plays the same stage name as PlayCatHugStage.
    /// </summary>
    public void PlayCatHug()
    {
        m_controller.SetState(m_animCatHugStageName);
    }

    #endregion


    private void ResetBool()
    {

    }

    #region SettingBoleanParament
    public void CatWalk(bool flag)
    {
        // Sets the bool on the cat animator, unlike the other setters in this region.
        m_catController.SetBool(m_hash.m_animCatWalkHash, flag);
    }
    public void Walk(bool flag)
    {
        // Sets the parameter hashed from m_animWakeName, which is "Wake" by default.
        m_controller.SetBool(m_hash.m_animWakeHash, flag);
    }

    public void Dash(bool flag)
    {
        m_controller.SetBool(m_hash.m_animDashHash, flag);
    }

    public void Jump(bool flag)
    {
        m_controller.SetBool(m_hash.m_animJumpHash, flag);
    }

    public void Jump2(bool flag)
    {
        m_controller.SetBool(m_hash.m_animJump2Hash, flag);
    }

    public void FloatEnd(bool flag)
    {
        m_controller.SetBool(m_hash.m_animFloatEndHash, flag);
    }

    /// <summary>
    /// 攻撃
    /// </summary>
    /// <param name="combo">何段階攻撃か</param>
    /// <param name="flag">攻撃のフラグがオンオフ</param>
    public void Attack(int combo, bool flag)
    {
        // Converts the one-based combo to an array index: combo 3 gives index 2, the "Attack3"
        // hash.
        var index = combo - 1;
        // Out-of-range combos are ignored rather than thrown. For example, combo 0 gives index -1
        // and combo 4 gives index 3, and both return here. Before Init the array is null, so the
        // Length read would throw.
        if (index < 0 || m_hash.m_animAttackHash.Length <= index)
        {
            return;
        }
        m_controller.SetBool(m_hash.m_animAttackHash[index], flag);
    }

    /// <summary>
    /// ｷﾞｭｷﾞｭ攻撃
    /// </summary>
    /// <param name="flag"></param>
    public void ChargeAttack(bool flag)
    {
        m_controller.SetBool(m_hash.m_animChargeAttackHash, flag);
    }

    /// <summary>
    /// ﾀﾞﾒｰｼﾞ
    /// </summary>
    /// <param name="flag"></param>
    public void Damage(bool flag)
    {
        m_controller.SetBool(m_hash.m_animDamageHash, flag);
    }

    /// <summary>
    /// 死亡ﾓｰｼｮﾝ
    /// </summary>
    /// <param name="flag"></param>
    public void Dead(bool flag)
    {
        m_controller.SetBool(m_hash.m_animDeadHash, flag);
    }
    
    /// <summary>
    /// しゃがみ
    /// </summary>
    /// <param name="flag"></param>
    public void Crouch(bool flag)
    {
        m_controller.SetBool(m_hash.m_animCrouchHash, flag);
    }

    /// <summary>
    /// 壁つかみ
    /// </summary>
    /// <param name="flag"></param>
    public void Hang(bool flag)
    {
        m_controller.SetBool(m_hash.m_animHangHash, flag);
    }
    /// <summary>
    /// 武器攻撃①より
    /// </summary>
    /// <param name="flag"></param>
    public void SpearReady(bool flag)
    {
        m_controller.SetBool(m_hash.m_animSpearReadyHash, flag);
    }

    public void SpearAttack(bool flag)
    {
        m_controller.SetBool(m_hash.m_animSpearAttackHash, flag);
    }
    public void BowReady(bool flag)
    {
        m_controller.SetBool(m_hash.m_animBowReadyHash, flag);
    }
    public void BowAttack(bool flag)
    {
        m_controller.SetBool(m_hash.m_animBowAttackHash, flag);
    }

    public void CatHag(bool flag)
    {
        m_controller.SetBool(m_hash.m_animCatHugHash, flag);
    }

    public void CatHugStage(bool flag)
    {
        m_controller.SetBool(m_hash.m_animCatHugStageHash, flag);
    }

    public void PushBall(bool flag)
    {
        m_controller.SetBool(m_hash.m_animPushBallHash, flag);
    }

    public void Float(bool flag)
    {
        m_controller.SetBool(m_hash.m_animFloatHash, flag);
    }

    public void ShakeGround(bool flag)
    {
        m_controller.SetBool(m_hash.m_animShakeGroundHash, flag);
    }

    /// <summary>
    /// Swaps the player wrapper to the cat-hug override controller. The cat animator is not
    /// changed.
    /// </summary>
    public void ChageCatHugAnimator()
    {
        m_controller.SetRuntimeAnimatorController(m_animCatHugOverride);
    }

    /// <summary>
    /// Swaps back to the normal override controller. Call this to undo ChageCatHugAnimator.
    /// </summary>
    public void ChageNormalAnimator()
    {
        m_controller.SetRuntimeAnimatorController(m_animNormalOverride);
        
    }

    /// <summary>
    /// Clears all four weapon bools, for spear and bow, ready and attack, in one call.
    /// </summary>
    public void SubAttackAnimaDown()
    {
        SpearReady(false);
        SpearAttack(false);
        BowReady(false);
        BowAttack(false);
    }
    /// <summary>
    /// Routes each step through Attack, so combos 1 to 3 stay within the range check and clear
    /// every entry of the hash array.
    /// </summary>
    public void NormalAttackAnimaDown()
    {
        Attack(1, false);
        Attack(2, false);
        Attack(3, false);
    }

    /// <summary>
    /// Clears only the ChargeAttack bool. The charge states themselves are left to the Animator's
    /// own transitions.
    /// </summary>
    public void ChageAttackAnimaDown()
    {
        ChargeAttack(false);

    }
    #endregion
    /// <summary>
    /// Returns true as soon as the player is in any one of five states: ChargeAttack1, SpearWait,
    /// SpearAttack, BowWait or BowAttack. The || operator stops at the first match.
    /// </summary>
    public bool IsNowMagicalAnimation()
    {
        bool isMagical = false;
        if (IsChargeAttack1()||
            IsSpearWait()||
            IsSpearAttack()||
            IsBowWait()||
            IsBowAttack())
        {
            isMagical = true;
        }
        return isMagical;
    }

}
