/*
 * Wraps the enemy's Animator in an AnimationController and gives enemy scripts one setter per bool
 * parameter plus queries on state names. Init must run before anything else: it creates the
 * controller and the string builder, fills the parameter hashes and resets the controller. Setters
 * use the cached hashes, while the Is...Anima queries and the Start...Anima calls pass capitalised
 * state names as strings.
 */
using UnityEngine;
using System.Text;

public class EnemyAnimation : MonoBehaviour
{
    /// <summary>
    /// Hashes of the lowercase Animator bool parameter names, filled once by Init.
    /// </summary>
    private struct EnemyAnimaHash
    {
        public int m_walk;
        public int m_die;
        public int m_atk;
        public int m_atk2;
        public int m_atk3;
        public int m_chage;
        public int m_dama;
        public int m_down;

        public int m_run;
        public int m_jump;
        public int m_jumpEnd;

		public int m_start;
		public int m_back;

        public int m_app;
    }

    [SerializeField]
    private Animator            m_animator;

    private AnimationController m_animaController;

    [SerializeField]
    private EnemyAnimaHash m_animaHash;

    /// <summary>
    /// IsAttackAnima reuses this builder to form state names instead of creating a new one on each
    /// call.
    /// </summary>
    private StringBuilder m_string;

    public AnimationController Controller { get { return m_animaController; } }

    public void Init()
    {
        m_string = new StringBuilder();
        // The controller is created only once; later Init calls reuse it and only reset it.
        if (m_animaController == null)
        {
            m_animaController = new AnimationController(m_animator);
        }

        // A nonzero m_walk is taken to mean the whole struct is already filled, so hashing is
        // skipped on later Init calls.
        if (m_animaHash.m_walk == 0)
        {
            m_animaHash.m_walk      = Animator.StringToHash("walk");
            m_animaHash.m_atk       = Animator.StringToHash("atk");
            m_animaHash.m_atk2      = Animator.StringToHash("atk2");
            m_animaHash.m_atk3      = Animator.StringToHash("atk3");
            m_animaHash.m_die       = Animator.StringToHash("die");
            m_animaHash.m_dama      = Animator.StringToHash("dama");
            m_animaHash.m_run       = Animator.StringToHash("run");

            

            m_animaHash.m_jump      = Animator.StringToHash("jump");
            m_animaHash.m_jumpEnd   = Animator.StringToHash("jumpEnd");

			m_animaHash.m_start		= Animator.StringToHash("start");
			m_animaHash.m_back		= Animator.StringToHash("back");
			m_animaHash.m_down      = Animator.StringToHash("down");
			m_animaHash.m_chage	    = Animator.StringToHash("chage");

            m_animaHash.m_app       = Animator.StringToHash("app");
        }
        m_animaController.Reset();
    }

    public bool IsDieAnima()
    {
        // State names here are separate from the lowercase parameter names hashed in Init.
        return m_animaController.IsDesignatedAnimation("Die");
    }

    public bool IsChageAnima()
    {
        return m_animaController.IsDesignatedAnimation("Chage");
    }

    public bool IsJumpAnima()
    {
        return m_animaController.IsDesignatedAnimation("Jump");
    }

    public bool IsJumpEndAnima()
    {
        return m_animaController.IsDesignatedAnimation("JumpEnd");
    }

    public bool IsAttackAnima(int num = 0)
    {
        // Setting Length to zero reuses the builder. A num of 0 or less checks "Attack", and num 2
        // checks "Attack2".
        m_string.Length = 0;
        m_string.Append("Attack");

        if (num > 0)
        {
            m_string.Append(num);
        }

        return m_animaController.IsDesignatedAnimation(m_string.ToString());
    }

    public void Stop()
    {
        m_animaController.Stop();
    }
    
    public void Restart()
    {
        m_animaController.Restart();
    }

    public void WalkAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_walk, flag);
    }

    public void BackAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_back, flag);
    }

    public void DieAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_die, flag);
    }

    public void AtkAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_atk, flag);
    }

    public void Atk2Anime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_atk2, flag);
    }

    public void Atk3Anime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_atk3, flag);
    }
    
    public void DamaAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_dama, flag);
    }

	public void StartAnime(bool flag)
	{
		m_animaController.SetBool(m_animaHash.m_start, flag);
	}

    public void JumpAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_jump, flag);
    }

    public void JumpEndAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_jumpEnd, flag);
    }
    
    public void DownAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_down, flag);
    }

    public void ChageAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_chage, flag);
    }

    public void AppAnime(bool flag)
    {
        m_animaController.SetBool(m_animaHash.m_app, flag);
    }

    /// <summary>
    /// Jumps straight to a named state instead of setting a bool parameter; Eagle's DiedAcion uses
    /// the fall variant below.
    /// </summary>
    public void StartDieAnima()
    {
        m_animaController.SetState("Die");
    }

    public void StartFallAnima()
    {
        m_animaController.SetState("Fall");
    }
    
    public void AllReset()
    {
        // Clears ten bools; atk2, atk3 and down are not touched, so they keep whatever values
        // callers last gave them.
        DamaAnime(false);
        AtkAnime(false);
        WalkAnime(false);
        DieAnime(false);
        StartAnime(false);
		BackAnime(false);
        JumpAnime(false);
        JumpEndAnime(false);

        ChageAnime(false);
        AppAnime(false);
    }

    public bool EndAnima(bool switchingCheck = true)
    {
        // switchingCheck is passed through unchanged; Eagle's StartWait relies on the default
        // true.
        return m_animaController.iSEnd(switchingCheck);
    }
}
