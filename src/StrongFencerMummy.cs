/*
 * A shielded FencerMummy. Each frame Action calls Think, then dispatches the current
 * Mummy.ActionType to wandering, walking, turning, two attacks, step jumps, tracking or a final
 * tracking run. ThinkingInAct cycles the walking and attack states and sends the mummy into a wall
 * jump on finding a low step ahead. ThinkingAfterAttack sometimes picks a telegraphed jump attack.
 * Hits from the front that do not pierce are blocked before the base damage handling.
 */
using UnityEngine;

public class StrongFencerMummy : FencerMummy {

    [SerializeField]
    Transform m_shieldPoint;


    /*
	 *  初期化
	 */
    override public void Init() { base.Init(); }

    /*
     *  行動
     */
    public override void Action() {

        // Think runs before the dispatch, so any state it sets is acted on in this same frame.
        if (Rotating) return;

        Think();

        switch ((Mummy.ActionType)m_state.NowState) {

            // 徘徊
            case Mummy.ActionType.WanderingAround:
                WanderingAround();
                break;

            // 歩行
            case Mummy.ActionType.Advance:
                Advance();
                break;

            // 反転
            case Mummy.ActionType.Reverse:
                Reverse();
                break;

            // 固有攻撃１
            case Mummy.ActionType.Attack:
                Attack();
                break;

            // 固有攻撃２:ジャンプ攻撃
            case Mummy.ActionType.Attack2:
                SecondAttack();
                break;

            // 段差ジャンプ
            case Mummy.ActionType.WallJump:
            case Mummy.ActionType.CliffJump:

                // Both step states share Jump; the flag is true only for Action5, which
                // ThinkingInAct sets on finding a low step, giving the vertical wall jump.
                Jump((EnemyState.State)m_state.NowState == EnemyState.State.Action5);
                break;

            // 追跡
            case Mummy.ActionType.Tracking:
                Tracking();
                break;

            // 最終追跡
            case Mummy.ActionType.LastTracking:
                LastTracking();
                break;


        }

    }

    /// <summary>
    /// Steps: 0 starts the jump animation and clears m_thinkingPossible, 1 applies the impulse once
    /// that animation plays, 2 waits 5 frames, 3 watches for landing, 4 waits for the landing
    /// animation to finish, 5 waits 10 frames and returns to Action2. Only wall jumps call
    /// UpdatePositionForward each frame; cliff jumps move by the impulse alone here.
    /// </summary>
    private void Jump(bool wall) {

        if (m_state.m_stepNum == 0) {

            m_anima.JumpAnime(true);
            m_state.NextStep();
            m_thinkingPossible = false;

        } else if (m_state.m_stepNum == 1) {

            // ジャンプモーションでなければ抜ける
            if (m_anima.IsJumpAnima() == false) return;

            m_state.NextStep();
            m_time.SetWaitFrame = 5;


            // 壁ジャンプ
            if (wall) {

                // 上にジャンプ
                m_rigibody.AddForce(new Vector2(0, 1) * 10, ForceMode2D.Impulse);

                // 前
                m_speed.x = 2;



            } else {


                // 段差前の距離を取る
                float tmpx = GetStageDictance(new Vector2(m_transform.forward.x, -1), 10);
                // A measured distance of 3 gives 5, so the impulse is (±2.5, 5) by facing; 7 gives
                // 9, which is capped to 8.
                float tmp = 2 + tmpx;
                tmp = tmp >= 8 ? 8 : tmp;

                // 上にジャンプ
                m_rigibody.AddForce(new Vector2(m_transform.forward.x * 0.5f, 1) * tmp, ForceMode2D.Impulse);



            }

        } else if (m_state.m_stepNum == 2) {

            if (m_time.FrameOutCheck()) m_state.NextStep();

            // 位置の代入
            SavePoition();

        } else if (m_state.m_stepNum == 3) {

            // 壁ジャンプ
            if (wall) {


                // Landing is tested only while m_savedTemporarilyPosition.y is above the current
                // y; SavePoition below runs every frame of this step.
                if (m_savedTemporarilyPosition.y > m_transform.position.y) {


                    // 下にレイを落とす
                    if (GetStageDictance(Vector3.down, 2) <= 0.2f ||
                        CheckDestinationGround(Vector3.down, 1) ||
                        CheckStage(new Vector3(m_transform.forward.x * 1, 0, 0), Vector3.down, 1, false)) {

                        m_state.NextStep();

                        // 着地用のアニメを再生する
                        m_anima.JumpEndAnime(true);
                        m_time.SetWaitFrame = m_waitFrame;

                        m_speed.x = 0;

                    }

                }

                SavePoition();


                // 段差ジャンプの場合
            } else {

                // 下の足場がなくなったら
                if (GetStageDictance(Vector3.down, 2) <= 0.3f ||
                    CheckDestinationGround(Vector3.down, 1) ||
                    CheckStage(new Vector3(m_transform.forward.x * 1, 0, 0), Vector3.down, 1, false)) {

                    // The cliff jump lands at a 0.3 distance with no height test, where the wall
                    // jump uses 0.2.
                    m_state.NextStep();

                    // 着地用のアニメを再生する
                    m_anima.JumpEndAnime(true);
                    m_time.SetWaitFrame = m_waitFrame;


                    m_speed.x = 0;

                }

            }

        } else if (m_state.m_stepNum == 4) {

            // The landing animation must be the one playing and must have finished before the jump
            // flags are reset.
            if (m_anima.IsJumpEndAnima() == false) return;

            // 終了モーション判定
            if (m_anima.EndAnima(true) == false) return;

            m_state.NextStep();
            m_time.SetWaitFrame = 10;

            // アニメーションを初期化
            m_anima.JumpAnime(false);
            m_anima.JumpEndAnime(false);


        } else if (m_state.m_stepNum == 5) {

            if (m_time.FrameOutCheck()) {

                m_state.SetState(EnemyState.State.Action2);

                // 思考を許可する
                m_thinkingPossible = true;

            }

        }
        // 段差を登る場合は壁判定
        if (wall) UpdatePositionForward();

    }

    /// <summary>
    /// Random.Range(0, 100) gives 0 to 99; values 51 to 99, 49 of the 100, choose Action9, and the
    /// rest run normalOperation.
    /// </summary>
    override protected void ThinkingAfterAttack(System.Action normalOperation) {

        // 50%の確率で攻撃２に行く
        if (UnityEngine.Random.Range(0, 100) % 100 > 50) {

            m_state.SetState(EnemyState.State.Action9);

        } else {

            normalOperation();

        }

    }

    /// <summary>
    /// Steps: a 60-frame black-to-red warning, then the Atk2 animation, a 5-frame delay once it
    /// plays, a 7-frame window with the weapon collider on, the end of the animation, and
    /// m_attckAfterFrame frames before thinking is allowed again. The state itself is left to
    /// ThinkingInAct, which moves Action9 on to Action4.
    /// </summary>
    private void SecondAttack() {

        if (m_state.m_stepNum == 0) {

            // ディレイ時間
            m_time.SetWaitFrame = 60;

            // 思考不許可
            m_thinkingPossible = false;

            // 色を付ける
            m_flash.WColorChange(Color.black, Color.red, 1);

            m_state.NextStep();

        } else if (m_state.m_stepNum == 1) {

            if (m_time.FrameOutCheck() == false) return;

            // アニメをつける
            m_anima.Atk2Anime(true);


            m_state.NextStep();

            // 色を解除
            m_flash.ResetWColor();

            // ディレイ時間
            m_time.SetWaitFrame = 5;


        } else if (m_state.m_stepNum == 2) {

            // 振り降ろしモーションでなければ抜ける
            if (m_anima.IsAttackAnima(2) == false) return;

            if (m_time.FrameOutCheck() == false) return;

            // 武器判定を付ける
            m_weapon.enableColision(true, 0);

            m_time.SetWaitFrame = 7;

            m_state.NextStep();

            // 攻撃座標を調整する
            m_attackEffectPoint.position -= m_attackEffectPoint.forward * 0.1f;

            // SEセット
            PlaySE(GarraLix.Audio.SE_ID.PLAYER_ATTACK);

            // The slash effect gets a yaw of 0 or 180 degrees by IsRight.
            SingletonMonoBehaviour<EffectManager>.Instance.Create(1003, m_attackEffectPoint.position, Quaternion.Euler(0, IsRight() ? 0 : 180, 0));


        } else if (m_state.m_stepNum == 3) {

            if (m_time.FrameOutCheck() == false) return;

            m_state.NextStep();

            // 武器判定を外す
            m_weapon.enableColision(false, 0);

            // モーションを切り替える
            m_anima.AtkAnime(false);



        } else if (m_state.m_stepNum == 4) {

            // 終了モーション判定
            if (m_anima.EndAnima() == false) return;

            m_anima.Atk2Anime(false);

            // 攻撃後の待ち時間セット
            m_time.SetWaitFrame = m_attckAfterFrame;

            m_state.NextStep();

        } else if (m_state.m_stepNum == 5) {

            if (m_time.FrameOutCheck() == false) return;

            // 思考を許可する
            m_thinkingPossible = true;

        }

    }

    private void Tracking() {

        // 思考を許可する
        m_thinkingPossible = true;

        // 移動量を加算
        m_speed.x = m_moveSpeed;

        // 歩行モーションに切り替える
        m_anima.WalkAnime(true);

        // Within 1 of the target it stands still; otherwise it turns toward the target only when
        // no wall lies between.
        if (IsNearTarget(1)) {

            m_speed.x = 0;

        } else {

            if (WallDuringPlayer() == false) LockAtTarget(10);

        }


        // 前判定を加える
        UpdatePositionForward();

    }

    private void LastTracking() {
        if (m_state.m_stepNum == 0) {

            // 思考不可にする
            m_thinkingPossible = false;

            // Faces the side with the greater stage distance within 20, e.g. right 12 and left 5
            // gives 90.
            Vector3 tmp = m_transform.eulerAngles;

            // 反転先の距離を測る
            tmp.y = GetStageDictance(Vector3.right, 20) > GetStageDictance(Vector3.left, 20) ? 90 : -90;

            SetRotateModel(tmp, 10, 60);

            m_state.NextStep();

        } else if (m_state.m_stepNum == 1) {

            // Walks at 2 until ground below is gone, then in step 2 until ground appears again,
            // and returns to Action2 with thinking allowed.
            m_speed.x = 2;

            // 段差から出たら
            if (CheckStage(Vector3.down, 1, false) == false) {

                m_state.NextStep();

            }

        } else if (m_state.m_stepNum == 2) {

            // 下に足場があれば
            if (CheckStage(Vector3.down, 1, false)) {

                // 思考可能にする
                m_thinkingPossible = true;

                m_state.SetState(EnemyState.State.Action2);

            }

        }

        // 前壁判定を加える
        UpdatePositionForward();
    }

    /// <summary>
    /// The else-if chain makes one transition per call: Action3 to Action8, Action8 or Action9 to
    /// Action4, Action4 to Action3.
    /// </summary>
    protected override void ThinkingInAct() {

        // "動き始め"から"移動"への移行
        if (m_state.NowState == EnemyState.State.Action3) {

            m_state.SetState(EnemyState.State.Action8);

        }
        // 壁の後ろに回った場合"移動"から"攻撃"の行動に移る
        else if (m_state.NowState == EnemyState.State.Action8 || m_state.NowState == EnemyState.State.Action9) {

            m_state.SetState(EnemyState.State.Action4);

        } else if (m_state.NowState == EnemyState.State.Action4) {

            m_state.SetState(EnemyState.State.Action3);

        }


        // 歩いている"状態"で段差を見つけた場合"ジャンプ前の溜め行動"に移る
        if (m_state.NowState == EnemyState.State.Action2 ||
            m_state.NowState == EnemyState.State.Action3) {

            // Runs after that transition, so an Action4 just turned into Action3 is tested too: a
            // surface ahead at height offset 1 with none at offset 6 counts as a low step and sets
            // Action5.
            if (CheckStage(new Vector3(0, 1, 0), m_transform.forward, 1) &&
                CheckStage(new Vector3(0, 6, 0), m_transform.forward, 0.5f) == false) {

                m_state.SetState(EnemyState.State.Action5);

            }

        }

    }


    /*
     * ダメージ
     */
    public override bool damage(Attak.AttackData attackData) {

        // 前方からの攻撃且つ攻撃が貫通攻撃でなかったらシールドに弾かれる
        bool shielded = IsWithForwardTarget(attackData.m_attackPosition) && attackData.m_isPierceInvincible == false;

        // A blocked hit plays the shield sound and effect, pushes the mummy back with half the
        // usual extrusion power in the direction from Right(), and returns false without calling
        // base.damage.
        if (shielded) {

            PlaySE(GarraLix.Audio.SE_ID.SHIELD);

            SingletonMonoBehaviour<EffectManager>.Instance.Create(1101, m_shieldPoint.position, Quaternion.identity);
            
            m_hitStop.HitReceived(Right() ? 1 : -1, 5, m_hitExtrusionPow * 0.5f);
            
            return false;
        }

        return base.damage(attackData);

    }

}
