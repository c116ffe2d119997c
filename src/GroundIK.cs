/*
 * Adjusts foot, hand and body IK targets in each IK pass so the character's limbs rest on 2D
 * ground colliders, and plays footstep sounds while the Animator is in the Dash or Wake state.
 * OnAnimatorIK runs controlIK. controlIK calls getIKPos for each foot and hand, which casts down
 * from the animated target, picks the highest acceptable hit, and shifts the target by that hit's
 * distance from m_under. isSetIK decides whether those shifted targets are applied. The body pass
 * runs getRayOffsetPos and setBody only when the feet were applied. Every cast writes the shared
 * m_hit buffer, so each caller reads its hits before the next cast.
 */
using UnityEngine;

/// <summary>
/// 地面に合わせて足・手・体のIKを調整します
/// </summary>
[RequireComponent(typeof(Animator))]
public class GroundIK : MonoBehaviour
{
    /// <summary>
    /// Read and written in every IK pass; while it is left at its default value, OnAnimatorIK does
    /// nothing.
    /// </summary>
    [SerializeField]
    private Animator m_animator;

    /// <summary>
    /// Largest absolute surface angle, as returned by
    /// GameParameter.getDegBetweenUpAndVectorHaveDir, that a hit may have and still count as
    /// ground; steeper hits are skipped in all three casts.
    /// </summary>
    [SerializeField]
    private float m_acceptableFloorAngle = 50f;

    /// <summary>
    /// Added to the adjusted foot target height in getIKPos; hand targets never get it because they
    /// are requested with useOffset false.
    /// </summary>
    [SerializeField]
    private float m_offsetGround;

    /// <summary>
    /// getIKPos and getRayOffsetPos start their casts RAY_OFFSET_IK above the point and reach
    /// RAY_DISTANCE_IK past it, plus the horizontal gap between the body and m_under.
    /// </summary>
    private const float RAY_DISTANCE_IK = 2f;
    private const float RAY_OFFSET_IK = 1f;

    /// <summary>
    /// Reach below m_under for the body cast in setBody, which itself starts 0.1 above m_under.
    /// </summary>
    private const float RAY_DISTANCE_BODY = 0.5f;

    private const float RAY_DISTANCE_STAGE_UNDER = 2f;
    private const float RAY_OFFSET_STAGE_UNDER = 1f;

    /// <summary>
    /// Shared hit buffer with eight entries; each cast overwrites it, so hits are read right after
    /// the call that filled them and before any other cast.
    /// </summary>
    private RaycastHit2D[] m_hit = new RaycastHit2D[8];

    /// <summary>
    /// Gates the foot pass in controlIK and, through flatUnable, the body pass; both flags start
    /// false, so nothing is adjusted until a caller sets the properties.
    /// </summary>
    private bool m_activeFootIK;
    private bool m_activeHandIK;

    /// <summary>
    /// -1 accepts every ground tag; any other value keeps only hits whose getTagCollider result
    /// equals it.
    /// </summary>
    private int m_tagCollider = -1;

    [SerializeField]
    private Transform m_under;

    [SerializeField]
    private Transform m_underR;

    [SerializeField]
    private Transform m_underL;

    /// <summary>
    /// Both surface angles inside ±ACEPTABLE_IK_FLAT_ANGLE count as flat, and height gaps of at
    /// least ACEPTABLE_IK_DIFFERENCE count as uneven, in isSetIK, isSetBody and isFlat.
    /// </summary>
    private const float ACEPTABLE_IK_DIFFERENCE = 0.1f;
    private const float ACEPTABLE_IK_FLAT_ANGLE = 1f;

    /// <summary>
    /// Reference ground height that isSetIK compares each hit height against; only its setter
    /// writes it.
    /// </summary>
    private float m_groundPosY;

    /// <summary>
    /// Snapshot of m_animator.bodyPosition taken after controlIK, so it includes any shift made by
    /// setBody.
    /// </summary>
    private Vector3 m_animatorBodyPosition;

    //足音 移動中 歩行時の高さ最大値
    private const float ACCEPTABLE_MOVE_SE_DIFFENCE_DASH = 0.55f;
    /// <summary>
    /// Band above or below m_under within which the chosen foot's animated IK height counts as a
    /// touchdown; Dash uses the wider 0.55 band and Wake the 0.2 band.
    /// </summary>
    private const float ACCEPTABLE_MOVE_SE_DIFFENCE_WALK = 0.2f;

    //足音を鳴らすかどうかの流れのフラグ 右足用
    private bool m_playFootSeR;
    //足音を鳴らすかどうかの流れのフラグ 左足用
    private bool m_playFootSeL;

    //右足左足どちらで鳴らすかの判定用
    private int m_animatorState;

    #region プロパティ
    /// <summary>
    /// 足元のIKが許容している、地面の最大傾斜。
    /// 度数(90～-90)でいれてください。
    /// </summary>
    public float AcceptableFloorAngle
    {
        get
        {
            return m_acceptableFloorAngle;
        }
        set
        {
            // Read on every cast, so a change takes effect from the next IK pass.
            m_acceptableFloorAngle = value;
        }
    }

    /// <summary>
    /// 体や足IKのON-OFF取得、設定
    /// </summary>
    public bool ActiveFootIK
    {
        get
        {
            return m_activeFootIK;
        }
        set
        {
            // Also enables the body pass, since controlIK moves the body only after both feet were
            // set.
            m_activeFootIK = value;
        }
    }

    /// <summary>
    /// 手IKのON-OFF取得、設定
    /// </summary>
    public bool ActiveHandIK
    {
        get
        {
            return m_activeHandIK;
        }
        set
        {
            m_activeHandIK = value;
        }
    }

    /// <summary>
    /// IKを呼ぶコライダーを絞る、絞るコライダーを指定するタグの種類
    /// BattleDefineManagerのタグに対応
    /// -1の場合すべての地面とIKする
    /// </summary>
    public int TagCollider
    {
        get
        {
            return m_tagCollider;
        }
        set
        {
            // Compared with getTagCollider results, so use 0 to 5 in that method's order, or -1
            // for all tags.
            m_tagCollider = value;
        }
    }

    /// <summary>
    /// 地面の位置設定が入っています
    /// </summary>
    public float GroundPosY
    {
        get
        {
            return m_groundPosY;
        }
        set
        {
            m_groundPosY = value;
        }
    }

    /// <summary>
    /// きちんと地面にめり込みと浮きが矯正されたBodyPosition
    /// </summary>
    public Vector3 AnimatorBodyPosition
    {
        get
        {
            return m_animatorBodyPosition;
        }
    }
    #endregion

    /// <summary>
    /// Unity calls this during the Animator's IK pass. Nothing runs unless m_animator is set and a
    /// PlayerController instance exists, because controlIK and the checks it calls read
    /// PlayerController.Instance.
    /// </summary>
    void OnAnimatorIK()
    {
        if (m_animator != default && PlayerController.IsInstance)
        {
            // IKを実行する
            controlIK();

            // Copied after controlIK so AnimatorBodyPosition holds the ground-corrected body until
            // the next IK pass.
            m_animatorBodyPosition = m_animator.bodyPosition;

            // Runs only after the body position for this pass is final.
            PlayerController.Instance.pushBallCheckIK();
        }
    }

    /// <summary>
    /// 地面に合わせて足の位置を調整
    /// </summary>
    void controlIK()
    {
        // オフセット適用されたIKの位置、足裏AreaからRayを飛ばして、角度の検出
        bool flatUnable = false;
        // The foot targets are declared outside the foot block because the body pass later casts
        // at their x positions.
        Vector3 movedIKPosL = Vector3.zero;
        Vector3 movedIKPosR = Vector3.zero;
        if (m_activeFootIK)
        {
            // 足元のIK設定用
            float angleL = 0;
            float angleR = 0;
            Vector2 hitPointL = Vector2.zero;
            Vector2 hitPointR = Vector2.zero;
            // 足裏からRayを飛ばして、コライダーから角度を検出する
            getIKPos(AvatarIKGoal.LeftFoot, true, ref angleL, ref hitPointL, ref movedIKPosL);
            getIKPos(AvatarIKGoal.RightFoot, true, ref angleR, ref hitPointR, ref movedIKPosR);

            //走っているか立っているか
            AnimatorStateInfo animatorInfo = m_animator.GetCurrentAnimatorStateInfo(0);
            // Reads the layer 0 state name: 1 for Dash, 2 for Wake, and 0 for any other state.
            int animatoeState = animatorInfo.IsName("Dash") ? 1 : animatorInfo.IsName("Wake") ? 2 : 0; // 移動していないと仮定していれています

            //走る移動中と、走り始めと、走り終わりに足音を入れる
            if (animatoeState != 0 && m_animatorState == animatoeState)
            {
                // Footsteps are checked only on the second and later passes of the same moving
                // state. With dir below zero, the foot with the larger adjusted x is tested;
                // otherwise the foot with the smaller x. For example, dir -1 with left x 0.2 and
                // right x 0.5 picks the right foot.
                float dir = PlayerController.Instance.getDirNormalize();
                AvatarIKGoal footIk = ((dir < 0) ?
                    (movedIKPosL.x < movedIKPosR.x ? AvatarIKGoal.RightFoot : AvatarIKGoal.LeftFoot) :
                    (movedIKPosL.x < movedIKPosR.x ? AvatarIKGoal.LeftFoot : AvatarIKGoal.RightFoot));

                // Height is read from the animated target, not the adjusted one, and compared with
                // m_under. In Dash, a gap of -0.3 is inside ±0.55 and counts as contact; in Wake,
                // it is outside ±0.2.
                Vector3 movePos = m_animator.GetIKPosition(footIk);
                float diffence = (animatoeState == 1) ?
                    ACCEPTABLE_MOVE_SE_DIFFENCE_DASH :
                    ACCEPTABLE_MOVE_SE_DIFFENCE_WALK;

                if (GameParameter.checkInRange(movePos.y - m_under.transform.position.y, -diffence, diffence))
                {
                    // The flags alternate: a right contact plays sound 11 only if the right flag
                    // was armed, then arms the left flag, and the reverse for the left foot.
                    // Repeated contacts of one foot therefore play at most once.
                    if (footIk == AvatarIKGoal.RightFoot)
                    {
                        if (m_playFootSeR)
                        {
                            GameParameter.playSe(11);
                            m_playFootSeR = false;
                        }
                        m_playFootSeL = true;
                    }
                    else
                    {
                        if (m_playFootSeL)
                        {
                            GameParameter.playSe(11);
                            m_playFootSeL = false;
                        }
                        m_playFootSeR = true;
                    }
                }
            }
            //走り始めなら左右の足でフラグをたてる
            else if (animatoeState == 1)
            {
                // Entering Dash arms both feet so the first contact after the change plays.
                // Entering Wake falls to the else branch and leaves both flags cleared, so its
                // first contact only arms the other foot.
                m_playFootSeR = true;
                m_playFootSeL = true;
            }
            //立ち始めや立ち終わりも、それ以外も
            else
            {
                // Also reached on every pass spent in neither state.
                m_playFootSeR = false;
                m_playFootSeL = false;
            }
            // Stored after the check so the next pass can tell a continuing state from a new one.
            m_animatorState = animatoeState;
            // ステップ中ではないとき、傾きがあるか? 差があるか？
            if (isSetIK(angleL, angleR, hitPointL.y, hitPointR.y))
            {
                // Both feet are set together or not at all, and flatUnable records that the body
                // pass may follow.
                setIK(AvatarIKGoal.LeftFoot, movedIKPosL);
                setIK(AvatarIKGoal.RightFoot, movedIKPosR);
                flatUnable = true;
            }
        }
        if (m_activeHandIK)
        {
            // 手のIK設定用
            float angleL = 0;
            float angleR = 0;
            Vector2 hitPointL = Vector2.zero;
            Vector2 hitPointR = Vector2.zero;
            // オフセット適用されたIKの位置、足裏AreaからRayを飛ばして、角度の検出
            Vector3 handIKPosL = Vector3.zero;
            Vector3 handIKPosR = Vector3.zero;
            // Hands pass useOffset false, so m_offsetGround is not added to their targets.
            getIKPos(AvatarIKGoal.LeftHand, false, ref angleL, ref hitPointL, ref handIKPosL);
            getIKPos(AvatarIKGoal.RightHand, false, ref angleR, ref hitPointR, ref handIKPosR);
            // ステップ中でないとき、傾きがあるか? 差があるか?
            if (isSetIK(angleL, angleR, hitPointL.y, hitPointR.y))
            {
                setIK(AvatarIKGoal.LeftHand, handIKPosL);
                setIK(AvatarIKGoal.RightHand, handIKPosR);
            }
        }
        // 体のIK設定用
        if (m_activeFootIK || m_activeHandIK)
        {
            // The body is moved only when the feet were applied in this pass, so with hand IK
            // alone the body stays as animated.
            if (flatUnable)
            {
                float angleR = 0;
                float angleL = 0;
                // FootIKの地面位置の差を考慮、足の高さの差の平均で調整
                float posYR = getRayOffsetPos(m_underR, movedIKPosR, ref angleR);
                float posYL = getRayOffsetPos(m_underL, movedIKPosL, ref angleL);

                if (isSetBody(angleR, angleL, posYR, posYL))
                {
                    // On flat ground, setBody gets no extra offset. Otherwise the mean of the two
                    // column heights is added to its drop; for example, 0.3 and 0.1 add 0.2.
                    setBody(isFlat(angleR, angleL) ? 0f : (posYR + posYL) / 2);
                }
            }
        }
    }

    /// <summary>
    /// IK用設定(地面に合わせてIKを調節)
    /// </summary>
    /// <param name="goal">調整する部位</param>
    /// <param name="useOffset">IKの位置の調整につかいます</param>
    /// <param name="resultAngle">IKを行った地面の角度</param>
    /// <param name="resultHitPoint">IKを行った地面の座標</param>
    /// <param name="resultIKPos">調整されたIKの座標</param>
    void getIKPos(AvatarIKGoal goal, bool useOffset, ref float resultAngle, ref Vector2 resultHitPoint, ref Vector3 resultIKPos)
    {
        //--------------------------------------------------------------------
        // 通常アニメーション
        //-------------------------------------------------------------------- 
        Vector3 pos = m_animator.GetIKPosition(goal);
        // The cast starts RAY_OFFSET_IK above the animated target, and its length grows with the
        // horizontal gap between body and m_under; for example, a gap of 0.25 gives 1 + 2 + 0.25 =
        // 3.25.
        int num = ixnoRia.Collision.GetRayHitObject(ref m_hit, pos + Vector3.up * RAY_OFFSET_IK, Vector3.down, RAY_DISTANCE_IK + RAY_OFFSET_IK + Mathf.Abs(m_animator.bodyPosition.x - m_under.position.x));
        Vector2 hitPoint = Vector2.zero;
        Vector2 hitNormal = Vector2.zero;
        float nomalAngle = 0;
        bool floorHit = false;
        if (num > 0)
        {
            for (int i = 0; i < num; i++)
            {
                // Candidates are colliders carrying one of six BattleDefineManager tags that are
                // not used by an effector.
                if (m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.StageTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.NoMoveFollowGimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.ControlBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.BigBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject))
                {
                    if (!m_hit[i].collider.usedByEffector)
                    {
                        // 指定したコライダー以外を走査するとき
                        if (m_tagCollider != -1 && m_tagCollider != getTagCollider(m_hit[i].collider))
                        {
                            continue;
                        }
                        // 角度を取得
                        float nAngle = GameParameter.getDegBetweenUpAndVectorHaveDir(m_hit[i].normal);
                        // 登れる角度
                        if (m_acceptableFloorAngle < Mathf.Abs(nAngle))
                        {
                            continue;
                        }
                        // Among the accepted hits, the highest point wins, so a target above two
                        // stacked surfaces follows the upper one.
                        if (!floorHit)
                        {
                            floorHit = true;
                            hitPoint = m_hit[i].point;
                            hitNormal = m_hit[i].normal;
                            nomalAngle = nAngle;
                        }
                        else if (hitPoint.y < m_hit[i].point.y)
                        {
                            hitPoint = m_hit[i].point;
                            hitNormal = m_hit[i].normal;
                            nomalAngle = nAngle;
                        }
                    }
                }
            }
        }
        if (floorHit)
        {
            // IKの位置調整
            Vector3 newPos = new Vector3(pos.x, pos.y - (m_under.position.y - hitPoint.y) + (useOffset ? m_offsetGround : 0), pos.z);
            resultAngle = nomalAngle;
            resultHitPoint = hitPoint;
            resultIKPos = newPos;
        }
        else
        {
            // With no ground, the animated position is returned unchanged and resultHitPoint keeps
            // the caller's value.
            resultAngle = 0;
            resultIKPos = pos;
        }
    }

    /// <summary>
    /// IKを行うかどうか
    /// </summary>
    private bool isSetIK(float angle1, float angle2, float posY1, float posY2)
    {
        // && binds tighter than ||. This is true when stepping, when either angle leaves ±1, or
        // when some gap among the two hits and m_groundPosY is at least 0.1 while none reaches
        // 0.48000002. For example, hits 0.2 and 0 with ground 0 give gaps of 0.2, 0.2 and 0, so IK
        // applies; a first hit of 0.5 on flat ground without a step leaves the animation
        // untouched.
        return
            PlayerController.Instance.IsStep ||
            !GameParameter.checkInRange(angle1, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE) ||
            !GameParameter.checkInRange(angle2, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE) ||
            (ACEPTABLE_IK_DIFFERENCE <= Mathf.Abs(posY1 - posY2) ||
                ACEPTABLE_IK_DIFFERENCE <= Mathf.Abs(posY1 - m_groundPosY) ||
                ACEPTABLE_IK_DIFFERENCE <= Mathf.Abs(posY2 - m_groundPosY)
                ) &&
            !(0.48000002f <= Mathf.Abs(posY1 - posY2) ||
                0.48000002f <= Mathf.Abs(posY1 - m_groundPosY) ||
                0.48000002f <= Mathf.Abs(posY2 - m_groundPosY)
                );
    }

    /// <summary>
    /// 体IK用を行うかどうか
    /// </summary>
    private bool isSetBody(float angle1, float angle2, float posY1, float posY2)
    {
        // Uses the same grouping as isSetIK, but only the gap between the two column heights
        // counts. For example, 0.3 and 0.1 differ by 0.2 and move the body; 0.6 and 0 differ by
        // 0.6 and do not, unless stepping or on a slope.
        return
            PlayerController.Instance.IsStep ||
            !GameParameter.checkInRange(angle1, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE) ||
            !GameParameter.checkInRange(angle2, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE) ||
            ACEPTABLE_IK_DIFFERENCE <= Mathf.Abs(posY1 - posY2) &&
            !(0.48000002f <= Mathf.Abs(posY1 - posY2));
    }

    /// <summary>
    /// 平らな地面に立っているかどうか
    /// </summary>
    private bool isFlat(float angle1, float angle2)
    {
        // True only when not stepping and both angles are within ±1; controlIK then passes a zero
        // offset to setBody.
        return !PlayerController.Instance.IsStep &&
            GameParameter.checkInRange(angle1, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE) &&
            GameParameter.checkInRange(angle2, -ACEPTABLE_IK_FLAT_ANGLE, ACEPTABLE_IK_FLAT_ANGLE);
    }

    private void setIK(AvatarIKGoal goal, Vector3 pos)
    {
        // Weight 1 lets the target fully override the animated position for this pass.
        m_animator.SetIKPosition(goal, pos);
        m_animator.SetIKPositionWeight(goal, 1);
    }

    private float getRayOffsetPos(Transform trans, Vector3 footPos, ref float resultAngle)
    {
        // The cast starts at the transform's world height minus its local y, at the foot's x.
        Vector3 pos = trans.position - new Vector3(0, trans.localPosition.y, 0);
        pos.x = footPos.x;

        // The length also adds how far that start lies above the foot, so a lowered foot stays
        // within reach.
        int num = ixnoRia.Collision.GetRayHitObject(ref m_hit, pos + Vector3.up * RAY_OFFSET_IK, Vector3.down, RAY_DISTANCE_IK + RAY_OFFSET_IK + Mathf.Abs(m_animator.bodyPosition.x - m_under.position.x) + (pos.y - footPos.y));
        

        Vector2 hitPoint = Vector2.zero;
        Vector2 hitNormal = Vector2.zero;
        float nomalAngle = 0;
        bool floorHit = false;
        if (num > 0)
        {

            for (int i = 0; i < num; i++)
            {
                if (m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.StageTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.NoMoveFollowGimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.ControlBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.BigBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject))

                {
                    if (!m_hit[i].collider.usedByEffector)
                    {

                        // 指定したコライダー以外を走査するとき
                        if (m_tagCollider != -1 && m_tagCollider != getTagCollider(m_hit[i].collider))
                        {
                            continue;
                        }
                        // 角度を取得
                        float nAngle = GameParameter.getDegBetweenUpAndVectorHaveDir(m_hit[i].normal);
                        // 登れる角度
                        if (m_acceptableFloorAngle < Mathf.Abs(nAngle))
                        {
                            continue;
                        }
                        if (!floorHit)
                        {
                            floorHit = true;
                            hitPoint = m_hit[i].point;
                            nomalAngle = nAngle;
                        }
                        else if (hitPoint.y < m_hit[i].point.y)
                        {
                            hitPoint = m_hit[i].point;
                            nomalAngle = nAngle;
                        }
                    }
                }
            }
        }

        // Returns the start's height above the highest accepted hit; with no hit, it returns 0 and
        // leaves resultAngle as the caller set it.
        if (floorHit)
        {
            resultAngle = nomalAngle;
            return pos.y - hitPoint.y;
        }
        else
        {
            return 0;
        }
    }

    private void setBody(float offsetY)
    {
        Vector3 pos = m_animator.bodyPosition;
        // Casts from just above m_under and moves bodyPosition down by m_under plus offsetY minus
        // the highest accepted hit. For example, m_under y 1.0, hit 0.8 and offset 0.2 lower the
        // body by 0.4. A negative value raises it, and with no hit the body is left as animated.
        int num = ixnoRia.Collision.GetRayHitObject(ref m_hit, m_under.transform.position + Vector3.up * 0.1f, Vector3.down, RAY_DISTANCE_BODY + 0.1f + Mathf.Abs(m_animator.bodyPosition.x - m_under.position.x));
        Vector2 hitPoint = Vector2.zero;
        bool floorHit = false;
        if (num > 0)
        {
            for (int i = 0; i < num; i++)
            {
                if (m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.StageTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.NoMoveFollowGimmickTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.ControlBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.BigBallTag) ||
                    m_hit[i].collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject))
                {
                    if (!m_hit[i].collider.usedByEffector)
                    {
                        if (m_tagCollider != -1 && m_tagCollider != getTagCollider(m_hit[i].collider))
                        {
                            continue;
                        }
                        float nAngle = GameParameter.getDegBetweenUpAndVectorHaveDir(m_hit[i].normal);
                        if (m_acceptableFloorAngle < Mathf.Abs(nAngle))
                        {
                            continue;
                        }
                        if (!floorHit)
                        {
                            floorHit = true;
                            hitPoint = m_hit[i].point;
                        }
                        else if (hitPoint.y < m_hit[i].point.y)
                        {
                            hitPoint = m_hit[i].point;

                        }

                    }
                }
            }
        }
        if (floorHit)
        {
            Vector3 newColliderPos = pos - new Vector3(0, m_under.position.y + offsetY - hitPoint.y);
            m_animator.bodyPosition = newColliderPos;
        }
    }

    /// <summary>
    /// 当たったコライダーのタグを数字で返す
    /// </summary>
    /// <param name="collider">当たった物</param>
    /// <returns>0～5 Stage/Gimmick/NoMoveFollowGimmick/RidableObject/ControlBall/BigBall</returns>
    public static int getTagCollider(Collider2D collider)
    {
        // The index order differs from the filter order in the casts, with RidableObject at 3.
        // Checks stop at the first matching tag, and no match gives -1.
        return (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.StageTag)) ? 0 :
            (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag)) ? 1 :
            (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.NoMoveFollowGimmickTag)) ? 2 :
            (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.RidableObject)) ? 3 :
            (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.ControlBallTag)) ? 4 :
            (collider.CompareTag(SingletonMonoBehaviour<BattleDefineManager>.Instance.BigBallTag)) ? 5 :
            -1;
    }
}
