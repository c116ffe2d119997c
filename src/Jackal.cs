/*
 * Runs a boss that cycles through attacks chosen by an EnemyState table, one step per Action call,
 * with m_state.m_stepNum marking the step and m_time frame waits gating each advance. Init
 * registers two tables built from the serialized ActionType arrays; once HP falls to half, table 1
 * replaces table 0 for the rest of the fight. Each action method ends by calling
 * m_state.NextAction, which picks the next entry. BreathAction and FlameRadiation share
 * m_nowShotCount and reset it to 0 when they finish. An aura flame effect follows the body between
 * teleports and shrinks as HP drops.
 */
using System;
using System.Linq;
using GarraLix.Audio;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// ジャッカル。ボス
/// </summary>
public class Jackal : EnemyBase
{
    // 吹き出し位置
    [SerializeField] 
    private Transform m_FlameBlessPoint = null;

    /// <summary>
    /// Start rotation of m_FlameBlessPoint, restored after each flame radiation so the next one
    /// starts from the same aim.
    /// </summary>
    private Quaternion m_defoShotrot;

    [SerializeField] 
    private Transform m_auraFlamePoint;
    /// <summary>
    /// Created by CreateFlame and sized by UpdateFlameSize. It stays null until the first
    /// CreateFlame.
    /// </summary>
    private Effect m_auraFlameEffect; // body周りから出る火

    /// <summary>移動候補ポイント</summary>
    private EnemyMovePoint m_movePoint;

    /// <summary>ジャッカルの動作種類</summary>
    private enum ActionType
    {
        FallAttack,
        Move,
        Breath,
        FlameRadiation,
        FirePost,
    }

    [SerializeField] 
    private int m_shotCount = 3;        // ブレス発射回数
    
    [SerializeField] 
    private int m_shotWaitFrame = 10;                   // ブレスを放つまでの準備フレーム
    [SerializeField] 
    private int m_shotAttackAfterWaitFrame = 10;     // ブレス打ち終わった後の待機フレーム
    [SerializeField] 
    private int m_shotInterval = 60;                        // ブレスを放つ間隔
    
    [SerializeField] 
    private int m_flameBreathFrame = 100;  // 炎放射の合計フレーム
    [SerializeField] 
    private float m_flameBreathAngle = 30f;  // 炎放射の角度
    [SerializeField] 
    private int m_flameBreathInterval = 3; // 炎放射のインターバル

    [SerializeField] 
    private int m_flameBreathWaitFrame = 10; // 炎放射の準備フレーム
    [SerializeField] 
    private ActionType[] m_actionList = null;
    [SerializeField] private ActionType[] m_testAcList = null;   // テスト用
    [SerializeField] 
    private ActionType[] m_strongActionList = null;

    [SerializeField] 
    private float[] m_shotAngle = null;     // ブレスの角度
    private int m_nowShotCount;

    [SerializeField] 
    private int m_barkFrame = 120;          // 叫び声をあげるフレーム

    [SerializeField] 
    private int m_fallFarstNum = 8;  // 落下攻撃の最初の数
    [SerializeField] 
    private int m_fallMaxNum = 20;   // 落下攻撃の最大数
    private int m_fallNowNum = 8;

    [SerializeField] 
    private int m_firePostWaitFrame = 60;   // 火柱攻撃の準備フレーム数
    [SerializeField] 
    private int m_firePostAttackFrame = 10; // 火柱攻撃の攻撃認識フレーム数

    [SerializeField] 
    private int m_moveWaitFrame = 10; // 移動の待機フレーム数

    [SerializeField]
    private float m_nextPhaseHPRate = 0.5f;     // 次の段階に行くHPの割合

    private bool m_strongAttack;

    public override void Init()
    {
        base.Init();

        this.m_movePoint = new EnemyMovePoint();
        this.m_movePoint.InitMovePoint(this.m_caharaData.m_eventIds);
        this.m_movePoint.SetNearPoint(this.m_transform.position);

        // Both counts start at m_fallFarstNum, e.g. 8 and 8.
        this.m_fallMaxNum = this.m_fallNowNum = this.m_fallFarstNum;
        // Table 0 holds the normal actions and table 1 the strong ones. The cast works because the
        // switch in Action compares against the same ActionType values cast to EnemyState.State.
        this.m_state.AddTable(Array.ConvertAll(m_actionList, e => (EnemyState.State) e));
        this.m_state.AddTable(Array.ConvertAll(m_strongActionList, e => (EnemyState.State)e));

        this.m_isBoss     = true;
        this.m_isRevive   = false;

        this.m_nowShotCount = 0;

        this.m_defoShotrot = this.m_FlameBlessPoint.rotation;

        this.m_state.SwitchTable(0, true);

        // No aura until CreateFlame first runs; DeleatFlame and UpdateFlameSize skip it until then.
        this.m_auraFlameEffect = null;

        m_strongAttack = false;
    }

    /// <summary>
    /// The first call only shows the aura and the ceiling fire markers and returns. Attacks start
    /// on the next call.
    /// </summary>
    public override void Action()
    {
        // 動かせるかどうか
        if (!this.m_moveStart)
        {
            this.m_moveStart = true;
            CreateFlame();
            CeilingFirePop();
            return;
        }

        // The MatchesPhase(0) check makes this switch happen once. FirePostAction later calls
        // NextPhase, so the phase keeps moving afterward.
        if (this.m_hp.Rate() <= 0.5f && this.m_state.MatchesPhase(0))
        {
            this.m_state.NextPhase();
            this.m_state.SwitchTable(1, true);
        }

        switch (this.m_state.NowState)
        {
            case (EnemyState.State) ActionType.Move:
                Move();
            break;
            case (EnemyState.State) ActionType.Breath:
                BreathAction();
            break;
            
            case (EnemyState.State) ActionType.FallAttack:
                FallAttackAction();
            break;
            case (EnemyState.State) ActionType.FlameRadiation:
                FlameRadiation();
            break;
            case (EnemyState.State) ActionType.FirePost:
                FirePostAction();
            break;
        }

    }

    private void Move()
    {
        // Step 0 spawns a moving fire post, waits m_moveWaitFrame and checks whether the next
        // queued action is Action5. If it is, the teleport goes to the centre point and the aura
        // is not recreated.
        if (this.m_state.m_stepNum == 0)
        {
            // ライフの括りから炎出す
            CreateFirePost(this.m_auraFlamePoint.position, true);

            this.m_time.SetWaitFrame = m_moveWaitFrame;
            this.m_state.NextStep();
            this.m_flash.ResetAlpha();

            if (m_state.GetNextAction() == EnemyState.State.Action5)
                m_strongAttack = true;

        }
        else
        {
            // After the wait, fades out over 10 frames. It also turns off weapon collision so the
            // hidden body cannot hit, and removes the aura.
            if (this.m_state.m_stepNum == 1)
            {
                if (this.m_time.FrameOutCheck())
                {
                    this.m_state.NextStep();
                    this.m_time.SetWaitFrame = 10f;
                    this.m_flash.SetAlpha(10, 0f);
                    this.m_weapon.enableColision(false);
                    DeleatFlame();
                }
            }
            else
            {
                if (this.m_state.m_stepNum == 2)
                {
                    if (this.m_time.FrameOutCheck())
                    {
                        this.m_state.NextStep();
                    }
                }
                else if (this.m_state.m_stepNum == 3)
                {
                    // Teleports to the next move point, or to the centre for a strong attack. It
                    // then turns to the point's stored Y angle and fades back in over 10 frames.
                    if (this.m_time.FrameOutCheck())
                    {
                        this.m_state.NextStep();
                        EnemyMovePoint.MovePoint pos = this.m_movePoint.GetNextPoint();
                        if (m_strongAttack)
                        {
                            pos = this.m_movePoint.GetCenterPoint();
                        }
                        this.m_transform.position = pos.m_point;
                        Vector3 angle = this.m_transform.eulerAngles;
                        angle.y = pos.m_angleY;
                        SetRotate(angle, 360f);        // 向きを変える
                        if (!m_strongAttack)
                        {
                            CreateFlame();
                        }
                        this.m_time.SetWaitFrame = 10f;
                        this.m_flash.SetAlpha(0f);
                        this.m_flash.SetAlpha(10, 1f);
                    }

                }
                else
                {
                    // Once visible again, collision returns and another fire post marks the
                    // arrival before the action ends in step 5.
                    if (this.m_state.m_stepNum == 4)
                    {
                        if (this.m_time.FrameOutCheck())
                        {
                            this.m_state.NextStep();
                            this.m_weapon.enableColision(true);
                            CreateFirePost(this.m_auraFlamePoint.position, true);
                            this.m_time.SetWaitFrame = m_moveWaitFrame;
                        }
                    }
                    else if(this.m_state.m_stepNum == 5)
                    {
                        if (m_time.FrameOutCheck())
                        {
                            m_state.NextAction();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// ジャッカルの落下攻撃アクション
    /// </summary>
    private void FallAttackAction()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_fallNowNum = this.m_fallNowNum < this.m_fallMaxNum ? this.m_fallNowNum + 1 : this.m_fallMaxNum;
            this.m_state.NextStep();
            this.m_time.SetWaitFrame = m_barkFrame;
            // FallAttack resets m_fallNowNum to 0 and counts it up again while it places the
            // falling objects.
            FallAttack();
            PlaySE(SE_ID.JACKAL_VOICE);
            this.m_anima.Atk2Anime(true);

            // A looping ripple at the mouth lasts through the bark; step 1 stops it when
            // m_barkFrame frames have passed.
            SingletonMonoBehaviour<RippleEffect>.Instance.PlayLoop(RippleEffect.PlayType.Normal, m_shotPosition.position, Color.black, 0.3f, 0.05f, 0.6f, 5f);
        }
        else
        {
            if (this.m_state.m_stepNum == 1)
            {
                if (this.m_time.FrameOutCheck())
                {
                    SingletonMonoBehaviour<RippleEffect>.Instance.PlayLoopEnd();
                    this.m_state.NextAction();
                    this.m_anima.Atk2Anime(false);
                }
            }
        }
    }

    /// <summary>
    /// ブレス溜めアクション
    /// </summary>
    private void BreathAction()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_time.SetWaitFrame = m_shotWaitFrame;
            this.m_state.NextStep();
            this.m_anima.ChageAnime(true);
            PlaySE(SE_ID.JACKAL_BREATH);
        }
        else
        {
            if (this.m_state.m_stepNum == 1)
            {
                // Waits until the charge animation is actually playing before it attaches the
                // charge effect 1109 to the shot point for m_shotWaitFrame frames.
                if (!this.m_anima.IsChageAnima()) return;

                SingletonMonoBehaviour<EffectManager>.Instance.Create(1109, Vector3.zero, Quaternion.identity,
                    this.m_shotPosition, true, m_shotWaitFrame, true);
                this.m_state.NextStep();
            }
            else if (m_state.m_stepNum == 2)
            {
                if (!m_time.FrameOutCheck()) return;

                this.m_anima.AtkAnime(true);
                this.m_anima.ChageAnime(false);
                this.m_state.NextStep();
            }
            else if (this.m_state.m_stepNum == 3)
            {
                if (this.m_time.FrameOutCheck())
                {
                    // Fires one volley each time the interval elapses. With m_shotCount 3, volleys
                    // go out at counts 1, 2, 3 and 4. The fourth uses indices 12–15, and indices
                    // past the array end are skipped.
                    this.m_nowShotCount++;
                    Breath(this.m_nowShotCount);
                    this.m_time.SetWaitFrame = m_shotInterval;

                    if (this.m_nowShotCount < this.m_shotCount)
                    {
                        // インスタンス化し続けないように、最後のブレスではエフェクトインスタンス化しない
                        SingletonMonoBehaviour<EffectManager>.Instance.Create(1109, Vector3.zero, Quaternion.identity,
                            this.m_shotPosition, true, m_shotInterval, true);
                    }
                }

                // The exit test comes after the increment, so the step ends on the call that fired
                // the volley numbered m_shotCount + 1.
                if (this.m_nowShotCount > this.m_shotCount)
                {
                    this.m_time.SetWaitFrame = m_shotAttackAfterWaitFrame;
                    this.m_state.NextStep();
                    this.m_anima.AtkAnime(false);
                    this.m_nowShotCount = 0;
                }
            }
            else if (this.m_state.m_stepNum == 4)
            {
                if (this.m_time.FrameOutCheck())
                {
                    this.m_state.NextAction();
                }
            }
        }
    }

    /// <summary>
    /// 炎放射 アクション
    /// </summary>
    private void FlameRadiation()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_time.SetWaitFrame = m_flameBreathWaitFrame;
            this.m_state.NextStep();
            this.m_anima.ChageAnime(true);
            PlaySE(SE_ID.FLAME_RESERVOIR);
        }
        else
        {
            if (this.m_state.m_stepNum == 1)
            {
                if(!m_anima.IsChageAnima())return;

                SingletonMonoBehaviour<EffectManager>.Instance.Create(1109, Vector3.zero, Quaternion.identity,
                    this.m_shotPosition, true, m_flameBreathWaitFrame, true);
                this.m_state.NextStep();
            }
            else if (this.m_state.m_stepNum == 2)
            {
                if (this.m_time.FrameOutCheck())
                {
                    this.m_state.NextStep();
                    // 開始角度代入
                    Vector3 targetPos = this.m_target.position;
                    targetPos.z = 0f;
                    // Aims at the target with z flattened so the sweep stays in the 2D plane.
                    this.m_FlameBlessPoint.LookAt(targetPos);        // 開始時ターゲットを見る

                    this.m_anima.AtkAnime(true);
                }
            }
            else if (this.m_state.m_stepNum == 3)
            {
                if (this.m_time.FrameOutCheck())
                {
                    // forwardの角度の差分でasinを出すと外積が出るので >を <にすると逆回転できる
                    Vector3 rotBef = this.m_FlameBlessPoint.forward;
                    Vector3 sub = PlayerController.Instance.PlayerCenterPos - this.m_FlameBlessPoint.position;
                    // Vector3.Angle is unsigned, so the z sign of the cross product below picks
                    // the turn direction: positive turns one way, negative the other.
                    float angle = Vector3.Angle(rotBef.normalized, sub.normalized);     // angleの向きだと右回転しかできないので、回転方向と乗算する


                    // Degrees turned per shot, scaled by deltaTime. For example 30 × 0.0167 ≈ 0.5°
                    // per shot at 60 fps.
                    float rotAngle = m_flameBreathAngle * Time.deltaTime;
                    var cross = Vector3.Cross(rotBef, sub);
                    int rota = cross.z > 0 ? 1 : -1;

                    // Turning stops inside 2° so the sweep does not jitter around the player.
                    if (angle >= 2f)    // 狙いの角度に合わせるためにある程度タイミングをずらす
                    {
                        this.m_FlameBlessPoint.Rotate(Vector3.forward * rotAngle * rota, Space.World);
                    }

                    this.m_nowShotCount++;
                    this.m_time.SetWaitFrame = m_flameBreathInterval;
                    Shot(9111, this.m_FlameBlessPoint.position, this.m_FlameBlessPoint.rotation);
                }

                // With m_flameBreathFrame 100 and an interval of 3 frames, 101 flame bullets go
                // out over about 300 frames. Then the aim resets and a 60-frame rest follows.
                if (this.m_nowShotCount > this.m_flameBreathFrame)
                {
                    this.m_time.SetWaitFrame = 1f * 60f;
                    this.m_state.NextStep();
                    this.m_anima.AtkAnime(false);
                    this.m_anima.ChageAnime(false);
                    this.m_nowShotCount = 0;
                    this.m_FlameBlessPoint.rotation = m_defoShotrot;
                }
            }
            else if (this.m_state.m_stepNum == 4)
            {
                if(!this.m_time.FrameOutCheck()) return;

               this.m_state.NextAction();
            }
        }
    }

    /// <summary>
    /// 火柱 アクション
    /// </summary>
    private void FirePostAction()
    {
        if (this.m_state.m_stepNum == 0)
        {
            this.m_anima.Atk2Anime(true);
            PlaySE(SE_ID.JACKAL_VOICE);
            this.m_time.SetWaitFrame = m_firePostWaitFrame;
            this.m_state.NextStep();
        }
        else
        {
            if (this.m_state.m_stepNum == 1)
            {
                // Moves on when the roar animation ends or m_firePostWaitFrame runs out, whichever
                // comes first.
                if (this.m_anima.EndAnima() || this.m_time.FrameOutCheck())
                {
                    this.m_anima.Atk2Anime(false);
                    this.m_state.NextStep();
                }

            }
            else if (m_state.m_stepNum == 2)
            {
                FirePost();
                this.m_state.NextStep();
                this.m_time.SetWaitFrame = m_firePostAttackFrame;
            }
            else if (m_state.m_stepNum == 3)
            {
                if (!m_time.FrameOutCheck()) return;

                // Ends the strong sequence. m_strongAttack is cleared so later moves use normal
                // points and bring the aura back.
                m_state.NextPhase();
                m_state.NextAction();
                m_strongAttack = false;
            }
        }
    }

    /// <summary>
    /// ブレス
    /// </summary>
    private void Breath(int count)
    {
        // Base angle is 0 when facing +x and 180 otherwise, so the angle table mirrors with
        // facing.
        float angle = this.m_transform.forward.x > 0f ? 0f : 180f;

        this.m_bulletData.m_actionType = BulletManager.ActionType.Horizontal;

        // Volley 1 reads indices 0–3, volley 2 reads 4–7, and so on.
        for (int i = (count - 1) * 4; i < (count * 4); i++)
        {
            if (i >= m_shotAngle.Length) continue;

            this.Shot(9120, 0f, this.m_shotAngle[i] + angle, 0, 0, 0, false);
        }
    }

    /// <summary>
    /// 落下攻撃 (攻撃できる場所登録)
    /// </summary>
    private void FallAttack()
    {
        this.m_fallNowNum = 0;

        int[] eventId = this.m_caharaData.m_eventIds;
        // Sorting by fresh Guids gives a random order of the event ids each time.
        var ids = eventId.OrderBy(i => System.Guid.NewGuid()).ToArray();

        for (int i = 0; i < ids.Length; i++)
        {
            // あそばすもの 根をデータとして持っている
            BaseData.EventArrangementData eventData =
                SingletonMonoBehaviour<EventManager>.Instance.GetEventData(ids[i]);

            // Only BossEffect1 events get a falling object, placed 1 unit below the event
            // position. Points that CollisionX reports within 3 of the jackal are skipped.
            if (eventData.m_eventType == Constants.EventActionType.BossEffect1)
            {
                Vector3 pos = new Vector3(eventData.m_posX, eventData.m_posY - 1.0f);
                if (ixnoRia.Collision.CollisionX(this.m_transform.position, pos, 3f)) continue;

                // The last two arguments grow with m_fallNowNum. For example the third id gives 40
                // and 20, so the values differ per shuffled position.
                Shot(9104, pos, Quaternion.identity, eventData.m_objectIds[2],
                    0.0f, 0, m_fallNowNum * 20, m_fallNowNum * 10, null);
            }

            // The counter rises for every id, including skipped and non-BossEffect1 ones, and
            // stops the loop at m_fallMaxNum.
            this.m_fallNowNum++;

            if (this.m_fallNowNum >= this.m_fallMaxNum) break;
        }
    }

    /// <summary>
    /// 火柱
    /// </summary>
    private void FirePost()
    {
        int[] eventId = this.m_caharaData.m_eventIds;

        for (int i = 0; i < eventId.Length; i++)
        {
            // あそばすもの 根をデータとして持っている
            BaseData.EventArrangementData eventData =
                SingletonMonoBehaviour<EventManager>.Instance.GetEventData(eventId[i]);

            if (eventData.m_eventType == Constants.EventActionType.BossEffect2)
            {
                // Fire posts go at each BossEffect2 event's Y minus half its height.
                Vector3 pos = new Vector3(eventData.m_posX, eventData.m_posY - (eventData.m_height / 2f) );
                CreateFirePost(pos);
            }
        }
    }

    /// <summary>
    /// ファイヤー系統
    /// </summary>
    private void CreateFirePost(Vector3 pos, bool move = false)
    {
        // Bullet 9125 is the version used around Move teleports; 9110 is used for the arena fire
        // posts.
        int bulletId = move ? 9125 : 9110;
        Shot(bulletId, pos, Quaternion.identity);
    }

    public override bool damage(Attak.AttackData attackData)
    {
        bool ret = base.damage(attackData);

        // Resizes the aura after every hit, whether or not base.damage accepted it.
        UpdateFlameSize();

        return ret;
    }

    /// <summary>
    /// 死んだとき
    /// </summary>
    protected override void dead()
    {
        // Clears all bullets, the aura and the ripple loop before base death handling, so nothing
        // from an attack in progress remains.
        SingletonMonoBehaviour<BulletManager>.Instance.DiscardAll();
        DeleatFlame();
        SingletonMonoBehaviour<RippleEffect>.Instance.PlayLoopEnd();
        base.dead();
    }

    /// <summary>
    /// オーラ的な感じで、ジャッカルの体に火生成
    /// </summary>
    private void CreateFlame()
    {
        // The aura is created unparented at m_auraFlamePoint, so a teleport needs DeleatFlame and
        // a new CreateFlame.
        this.m_auraFlameEffect = EffectManager.Instance.Create(1054, this.m_auraFlamePoint.position, this.m_auraFlamePoint.rotation, null, true, -1, false);
        UpdateFlameSize();
    }

    private void DeleatFlame()
    {
        if (this.m_auraFlameEffect == null) return;
        this.m_auraFlameEffect.Discard();
    }

    private void UpdateFlameSize()
    {
        // Size follows the HP rate but never goes below 0.4. For example 0.7 stays 0.7, while 0.25
        // becomes 0.4.
        float scale = m_hp.Rate();

        if (scale <= 0.4f) scale = 0.4f;

        if (m_auraFlameEffect == null) return;
        m_auraFlameEffect.SetStartSize(scale);
    }

    private void CeilingFirePop()
    {
        for (int i = 0; i < m_caharaData.m_eventIds.Length; i++)
        {
            BaseData.EventArrangementData eventData = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(m_caharaData.m_eventIds[i]);

            // Places effect 1050 at each BossEffect1 event point, 1 unit above where FallAttack
            // later spawns.
            if (eventData.m_eventType == Constants.EventActionType.BossEffect1)
            {
                Vector3 pos = new Vector3(eventData.m_posX, eventData.m_posY);
                SingletonMonoBehaviour<EffectManager>.Instance.Create(1050, pos, Quaternion.identity, null, true, -1, false);
            }

        }
    }
}
