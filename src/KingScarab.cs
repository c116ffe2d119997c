/*
 * Runs a boss scarab that pushes a growing sphere. It only takes damage while knocked down after
 * that sphere is hit. Think runs every frame: when the sphere reports damage it forces state
 * Action2, where FallDown opens damage collider 1 for m_fallDownFrame frames, the only window
 * damage accepts. After getting up it switches to Action3 for a fast charge, then returns to
 * Action1 walking, turning around every m_movingDistance units. m_rolingSeManagNum holds the
 * looping roll sound handle, with -1 meaning none, so the sound is started once and stopped on
 * fall or death.
 */
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 初期スカラベからずっと着いてくる王族スカラベ
/// </summary>
public class KingScarab : Scarab
{
    /// <summary>王様スカラベの動作種類</summary>
    private enum ActionType
    {
        Move,
        FallDown,
        AssaultAttack,
    }

    [SerializeField] 
    private float m_movingDistance = 25f;           // 歩く距離

    private float m_nowMovingDistance;

    [SerializeField] 
    private int m_fallDownFrame = 240;              // 倒れている時間

    readonly int m_rolingSeID = 120;
    int m_rolingSeManagNum;

    private const float m_escapeSpeed = 9f;     // 逃げるときの速さ
    private const float m_defoSpeed = 3f;       // 初期速度

    public override void Init()
    {
        base.Init();

        m_wallLineDistance = 1.0f;

        this.m_isBoss = true;
        this.m_isRevive = false;

        // The check distance grows with the sphere; Walk later recomputes it as 2.2 × size.
        this.m_wallLineDistance = this.m_scarabSphere.Size + 1f;
        // Damage collider 1 stays off except during the downed window in FallDown.
        this.m_damagColliders.ChangeDamageColliderOne(1, false);

        // The fight opens with the assault charge.
        this.m_state.SetState(EnemyState.State.Action3);

        // Uses deltaTime at Init time, e.g. 180 × (0.0167 / 2) ≈ 1.5 at 60 fps.
        this.m_rotatingTime = 180f * (Time.deltaTime / 2f);

        m_nowMovingDistance = 0;

        m_rolingSeManagNum = -1;
    }

    public override void Action()
    {
        // 動かせるかどうか
        if (!this.m_moveStart)
        {
            // Stays idle until InCamera is true.
            this.m_moveStart = InCamera();
            return;
        }

        Think();

        // Think runs before this return so a sphere hit is caught even mid-turn.
        if (Rotating) return;

        switch (this.m_state.NowState)
        {
            case (EnemyState.State) ActionType.Move:
                Walk();
            break;
            case (EnemyState.State) ActionType.FallDown:
                FallDown();
            break;
            case (EnemyState.State) ActionType.AssaultAttack:
                AssaultAttack();
            break;
        }
    }

    protected virtual void Walk()
    {
        base.WalK();

        float addX = m_speed.x * Time.deltaTime;
        // Distance counts only x speed per second, and the sphere grows by the same amount.
        m_nowMovingDistance += addX;

        // The turn only happens in the walk state, so AssaultAttack, which also calls Walk, never
        // turns mid-charge.
        if (m_nowMovingDistance >= m_movingDistance && m_state.NowState == (EnemyState.State) ActionType.Move)
        {
            SetRotateAddModel(new Vector3(0f, 180f, 0f), 1.5f, 120);
            m_nowMovingDistance = 0;
        }

        m_scarabSphere.ScalseUpdate(addX);
        m_wallLineDistance = m_scarabSphere.Size * 2.2f;
    }

    /// <summary>
    /// うずくまり アクション
    /// </summary>
    private void FallDown()
    {
        if (this.m_state.m_stepNum == 0)
        {
            // The upward impulse makes the fall visible. Collider 1 opens here and the loop sound
            // stops.
            this.m_rigibody.AddForce(Vector2.up * 40f, ForceMode2D.Impulse);
            this.m_state.NextStep();
            this.m_time.SetWaitFrame = m_fallDownFrame;
            this.m_anima.DownAnime(true);
            PlaySE(SE_ID.KING_SCARAB_IN_TUMBLING);
            m_damagColliders.ChangeDamageColliderOne(1, true);

            if (m_rolingSeManagNum != -1)
            {
                StopSE(m_rolingSeManagNum);
                m_rolingSeManagNum = -1;
            }
        }
        else if (this.m_state.m_stepNum == 1)
        {
            // Closes the damage window when m_fallDownFrame frames have passed.
            if (this.m_time.FrameOutCheck())
            {
                this.m_state.NextStep();
                m_damagColliders.ChangeDamageColliderOne(1, false);
            }
        }
        else if (this.m_state.m_stepNum == 2)
        {
            this.m_anima.DownAnime(false);
            this.m_state.NextStep();
        }
        else if (m_state.m_stepNum == 3)
        {
            if(!m_anima.EndAnima())return;

            this.m_state.SetState(EnemyState.State.Action3);
        }
    }

    /// <summary>
    /// 特攻アクション
    /// </summary>
    private void AssaultAttack()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_speed.x = m_escapeSpeed;
            // Animation speed is the integer ratio 9 / 3 = 3.
            this.m_anima.Controller.ChageSpeed((int)(m_escapeSpeed / m_defoSpeed));
            this.m_state.NextStep();
            // The sphere collider is off during the charge and back on when it ends.
            this.m_scarabSphere.ActiveColider(false);
            this.m_time.SetWaitFrame = 1f * 60f;
            this.m_scarabSphere.ChangeFlashDangerousColor(1f);
            PlaySE(SE_ID.KING_SCARB_SPEED_ROTATION);
            if (m_rolingSeManagNum == -1)
            {
                m_rolingSeManagNum = PlaySE(m_rolingSeID, true);
            }
        }
        else if (this.m_state.m_stepNum == 1)
        {
            // The sphere spins at three times the move speed, 27 during the charge.
            this.m_scarabSphere.RolingUpdate(this.m_speed.x * 3f);

            if (this.m_time.FrameOutCheck())
            {
                this.m_state.NextStep();
                this.m_effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(1035, this.m_scarabSphere.GetCenterPos,
                    Quaternion.Euler(0f, 0f, Right() ? -90 : 90), null, false, -1, true);
                this.m_effect.SetSize(this.m_scarabSphere.Size, ParticleSystemScalingMode.Local);
            }
        }
        else if (this.m_state.m_stepNum == 2)
        {
            // The charge ends on ground or wall within m_wallLineDistance ahead, or once the
            // weapon has dealt damage. Until then it keeps walking at charge speed.
            if (this.CheckDestinationGround(this.m_transform.forward, this.m_wallLineDistance) || this.m_weapon.IsCauseDamage)
            {
                this.m_state.NextStep();
                this.m_scarabSphere.ChangeSafeColorColor();
                SingletonMonoBehaviour<CameraManager>.Instance.setEventShake(0.6f, new Vector2(1.0f, 0.0f), true);
                PlaySE(SE_ID.STONE_LANDING);
                this.m_scarabSphere.ActiveColider(true);
                this.m_speed.x = m_defoSpeed;
                this.m_nowMovingDistance = 0;
                this.m_anima.Controller.ChageSpeed(1);
                this.m_speed.x = m_defoSpeed;
            }
            else
            {
                this.Walk();
            }
        }
        else if (this.m_state.m_stepNum == 3)
        {
            this.m_state.SetState(EnemyState.State.Action1);
        }
    }

    /// <summary>
    /// 思考
    /// </summary>
    private void Think()
    {
        // A sphere hit clears both damage flags, skips any turn in progress and enters the downed
        // state once.
        if (this.m_scarabSphere.isDamage)
        {
            this.IsDamage = false;
            this.m_scarabSphere.isDamage = false;
            this.m_rotatingSkip = true;
            if (this.m_state.NowState != EnemyState.State.Action2)
            {
                this.m_state.SetState(EnemyState.State.Action2);
            }
        }
    }

    /// <summary>
    /// ダメージ処理
    /// </summary>
    public override bool damage(Attak.AttackData attackData)
    {
        // Hits count only in Action2 step 1, the same frames in which FallDown has collider 1 on.
        if (this.m_state.NowState == EnemyState.State.Action2 && this.m_state.m_stepNum == 1)
        {
            return base.damage(attackData);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 死んだ時
    /// </summary>
    protected override void dead()
    {
        if (m_rolingSeManagNum != -1)
        {
            StopSE(m_rolingSeManagNum);
            m_rolingSeManagNum = -1;
        }
        base.dead();
    }
}
