/*
 * Base for the magician enemies. It scouts until the player is in front, in range, not behind a
 * wall and not too close, then runs a fixed attack sequence. Attack charges for 30 frames with an
 * effect pinned under m_chageEffectPoint, calls ShotMagic, waits for IsAttackEnd, rests 120
 * frames, then asks ChangeAttackAfterAction what comes next. Subclasses supply the spell and may
 * override the found and after-attack transitions. On death, any live bullet and charge effect are
 * removed.
 */
using UnityEngine;

/// <summary>
/// 魔術師の骸の親
/// </summary>
public class Magician : EnemyBase
{
    //行動タイプ
    protected enum ActionType
    {
        Scouting = 0,   //索敵
        Attack = 1,     //攻撃
        Appearance = 2, //出てくる
        Hide = 3,       //隠れる
    };

    [SerializeField]
    private Transform m_chageEffectPoint;
    [SerializeField]
    protected int m_chageEffectID;//ためてる時のエフェクトのID

    /// <summary>
    /// Last spell created by ShotMagic, kept so dead can remove it.
    /// </summary>
    protected Bullet m_bullet;
    protected Effect m_chageEffect;

    protected bool m_isAttackNow;



    public override void Init()
    {
        base.Init();

        m_state.SetState(EnemyState.State.Action1);
        m_deadFlyPow = 0f;

        m_isAttackNow = false;
    }


    public override void Action()
    {
        switch ((ActionType)m_state.NowState)
        {
            case ActionType.Scouting: Scouting(); break;
            case ActionType.Attack: Attack(); break;
            default: break;
        }
    }

    /// <summary>
    /// 索敵する
    /// 見つかったら次の行動へ移る
    /// </summary>
    protected void Scouting()
    {
        //プレイヤーが前方にいるかどうか
        if (!IsWithForwardTarget()) return;

        //プレイヤーが索敵範囲に入っているかどうか
        if (!TargetRangeInWithIs(SensedRange)) return;

        //プレイヤーと自分の間に壁オブジェクトがあるかどうか
        if (WallDuringPlayer()) return;

        //プレイヤーが近くにいるかどうか
        if (IsNearTarget(1)) return;

        //見つかったら次の行動へ
        ChangeFoundAction();
    }

    /// <summary>
    /// 攻撃する
    /// </summary>
    protected void Attack()
    {
        if (m_state.m_stepNum == 0)
        {
            m_time.SetWaitFrame = 30;
            m_state.NextStep();
            m_anima.AtkAnime(true);

            //ためエフェクトの生成
            CreateChageEffect();
        }
        else if (m_state.m_stepNum == 1)
        {
            //エフェクトの場所を参照
            if (m_chageEffect != null)
                m_chageEffect.SetLocalPosition(Vector3.zero);

            // The charge effect is re-pinned every frame of the 30-frame charge; the spell goes
            // out when the wait ends.
            if (!m_time.FrameOutCheck()) return;

            //魔法を飛ばす
            ShotMagic();

            m_state.NextStep();
            m_anima.Atk2Anime(true);
            m_isAttackNow = true;
        }
        else if (m_state.m_stepNum == 2)
        {
            // While the release animation plays, the effect keeps being re-pinned. When it ends,
            // both attack animations and m_isAttackNow are cleared and a 120-frame rest begins.
            if (IsAttackEnd())
            {
                m_anima.Atk2Anime(false);
                m_anima.AtkAnime(false);

                m_isAttackNow = false;
                m_time.SetWaitFrame = 120;
                m_state.NextStep();
            }
            else if (m_chageEffect != null)
                m_chageEffect.SetLocalPosition(Vector3.zero);
        }
        else  if (m_state.m_stepNum == 3)
        {
            if (!m_time.FrameOutCheck()) return;

            // The base sends the magician back to Action1; FireMagician hides instead.
            ChangeAttackAfterAction();
        }
    }

    /// <summary>
    /// 魔法を撃つ
    /// </summary>
    protected virtual void ShotMagic() { }

    /// <summary>
    /// ためエフェクトの生成
    /// </summary>
    protected virtual void CreateChageEffect()
    {
        m_chageEffect = EffectManager.Instance.Create
            (m_chageEffectID, Vector3.zero, Quaternion.identity, m_chageEffectPoint, true, 0, false);
        // Spawned at local zero under m_chageEffectPoint, with its z flattened to 0.
        m_chageEffect.ChangeZCoordinate(0);
    }


    /// <summary>
    /// 攻撃が終わったかどうか
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsAttackEnd()
    {
        return m_anima.EndAnima();
    }

    /// <summary>
    /// 攻撃の後に何の行動をするか
    /// </summary>
    protected virtual void ChangeAttackAfterAction()
    {
        m_state.SetState(EnemyState.State.Action1);
    }

    /// <summary>
    /// 見つけた時に何の行動をするか
    /// </summary>
    protected virtual void ChangeFoundAction()
    {
        m_state.SetState(EnemyState.State.Action2);
    }


    protected override void dead()
    {
        // Both leftovers are removed so a spell or charge glow does not outlive the magician.
        if(m_bullet != null)
            m_bullet.Disappear();

        if(m_chageEffect != null)
            m_chageEffect.Discard();

        base.dead();
    }
}
