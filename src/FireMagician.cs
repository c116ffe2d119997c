/*
 * A magician that hides in a coffin and takes no damage while hidden. Finding the player plays the
 * coming-out sequence instead of attacking at once. The inherited Magician attack then runs, and
 * afterwards the hiding sequence returns it to scouting. m_isInvincible, set at the start of each
 * coffin sequence, decides in damage whether a hit is absorbed.
 */
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 炎を扱う骸<br/>
/// 隠れている間は攻撃を受けない
/// </summary>
public class FireMagician : Magician
{
    [SerializeField]
    private GameObject[] m_coffinLid;   //棺桶の蓋

    private bool m_isInvincible;        //無敵状態

    public override void Init()
    {
        // Set before base.Init so the enemy starts out hidden and immune to hits.
        m_isInvincible = true;
        base.Init();
    }

    public override void Action()
    {
        switch ((ActionType)m_state.NowState)
        {
            case ActionType.Scouting:
                Scouting();
                break;
            case ActionType.Attack:
                Attack();
                break;
            case ActionType.Appearance:
            case ActionType.Hide:
                // One routine serves both directions; state Action3 means coming out.
                Casket(m_state.NowState == EnemyState.State.Action3);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 棺桶から出入りする
    /// </summary>
    /// <param name="appearance">出てくるかどうか</param>
    private void Casket(bool appearance)
    {
        if (m_state.m_stepNum == 0)
        {
            m_time.SetWaitFrame = 120;
            m_state.NextStep();
            // Invincibility changes at the start of the sequence. Coming out leaves the magician
            // open to hits for the whole 120-frame opening, while hiding protects it at once.
            m_isInvincible = !appearance;
            m_anima.StartAnime(appearance);

            //どっち向いてるのか指定
            m_coffinLid[0].SetActive(IsRight());
            m_coffinLid[1].SetActive(!IsRight());

            PlaySE(SE_ID.OPENING_CLOSING_COFFIN);
        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck()) return;
            
            ActionType success = appearance ? ActionType.Attack : ActionType.Scouting;
            // The cast relies on ActionType and EnemyState.State sharing the same numbering.
            m_state.SetState((EnemyState.State)success);
        }
    }

    /// <summary>
    /// 攻撃状態に移行する
    /// </summary>
    protected override void ChangeFoundAction()
    {
        m_state.SetState(EnemyState.State.Action3);
    }

    /// <summary>
    /// 魔法を飛ばす前に隠れなおす
    /// </summary>
    protected override void ChangeAttackAfterAction()
    {
        m_state.SetState(EnemyState.State.Action4);
    }

    //ダメージを受ける時
    public override bool damage(Attak.AttackData attackData)
    {
        // 無敵状態だったらエフェクトを出してダメージを受けない
        if (m_isInvincible)
        {
            PlaySE(SE_ID.SHIELD);

            Vector3 creatPos = m_transform.position;
            creatPos.y += 1f;
            EffectManager.Instance.Create
                (1101, creatPos,Quaternion.identity,null,false,0,true);
            // An absorbed hit skips the base damage handling entirely.
            return false;
        }

        return base.damage(attackData);
    }

    /// <summary>
    /// 炎を出す
    /// </summary>
    protected override void ShotMagic()
    {
        m_bullet = Shot(9010, m_shotPosition.position, m_transform.rotation);
        m_chageEffect.Discard();
    }

    protected override void dead()
    {
        // On death, lid 1 is shown and lid 0 hidden whatever the facing; base.dead then clears the
        // bullet and charge effect.
        m_coffinLid[0].SetActive(false);
        m_coffinLid[1].SetActive(true);
        base.dead();
    }
}
