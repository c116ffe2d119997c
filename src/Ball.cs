/*
 * Runs a rollable ball gimmick that the player can ride or push, moving it with Translate along
 * the sloped ground instead of by physics while it is controlled. Collision callbacks keep a
 * reusable 8-slot contact array and a contact count for each non-player collider it touches.
 * angleUpdate reads these to pick the contact at the leading edge of travel, sets m_groundRotation
 * and m_movableGround, refines them with short raycasts and decides whether to freeze the body.
 * The public update runs angleUpdate, then moveCheck, then BallBase.update, so the position delta
 * BallBase uses for rolling and for carrying the player already includes this frame's move.
 * Unity's Update pins the ball at its start position until gimmick preparation ends, and it saves
 * and restores velocity around GimmickManager stops.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 球
/// </summary>
public class Ball : BallBase
{
    /// <summary>
    /// 乗っているか
    /// </summary>
    private bool m_isRide;

    /// <summary>
    /// 押しているか
    /// </summary>
    private bool m_isPush;

    /// <summary>
    /// 操作方向
    /// </summary>
    private float m_dir;

    /// <summary>
    /// 操作力
    /// </summary>
    private float m_movePower;

    /// <summary>
    /// 現在の滑り力
    /// </summary>
    private float m_slipPowerNow;

    /// <summary>
    /// 滑り方向
    /// </summary>
    private float m_slipDir;

    /// <summary>
    /// 移動制限角度
    /// </summary>
    private const float MOVABLE_GROUND_ANGLE = 15f;

    /// <summary>
    /// 接点
    /// </summary>
    private Vector3 m_contactPoint;

    /// <summary>
    /// 球当たり判定
    /// </summary>
    public BallHit m_ballHit;

    /// <summary>
    /// リジッドボディ
    /// </summary>
    private Rigidbody2D m_rigidbody2D;

    /// <summary>
    /// 初期位置
    /// </summary>
    private Vector3 m_initPositon;

    /// <summary>
    /// 移動開始済みフラグ
    /// </summary>
    private bool m_notMoveFlag;

    /// <summary>
    /// 触れている地形リスト
    /// </summary>
    private List<Collider2D> m_colliders = new List<Collider2D>();

    /// <summary>
    /// 地形毎の接触箇所
    /// </summary>
    private Dictionary<Collider2D, ContactPoint2D[]> m_contacts = new Dictionary<Collider2D, ContactPoint2D[]>();

    /// <summary>
    /// 地面分の角度
    /// </summary>
    private Quaternion m_groundRotation = Quaternion.Euler(0f, 0f, 0f);

    /// <summary>
    /// 地形毎の接触箇所数
    /// </summary>
    private Dictionary<Collider2D, int> m_contactNums = new Dictionary<Collider2D, int>();

    /// <summary>
    /// 移動制限角度内にあるか
    /// </summary>
    private bool m_movableGround = true;

    /// <summary>
    /// 移動音の番号
    /// </summary>
    private int m_seIndex = -1;

    /// <summary>
    /// 乗ってるかどうか
    /// </summary>
    public bool IsRide
    {
        // Set only by rideOn, which refuses while pushing, and cleared by rideOff, so it is never
        // true at the same time as IsPush.
        get
        {
            return this.m_isRide;
        }
    }

    /// <summary>
    /// 押しているかどうか
    /// </summary>
    public bool IsPush
    {
        // Set only by push, which refuses while riding, and cleared by release and restart.
        get
        {
            return this.m_isPush;
        }
    }

    /// <summary>
    /// 地形に乗ってるかどうか
    /// </summary>
    public bool MovableGround
    {
        // angleUpdate rewrites this each frame it finds a contact or runs its control checks, and
        // isControlGround also writes it; moveCheck translates the ball only while it is true.
        get
        {
            return this.m_movableGround;
        }
    }

    /// <summary>
    /// 当たった時
    /// </summary>
    /// <param name="collision">当たった対象</param>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Enter and stay both overwrite this collider's contact count on each callback. Entries in
        // its 8-slot array past that count are stale and are never read.
        this.setGroundCollision(collision);
    }

    /// <summary>
    /// 当たっている間
    /// </summary>
    /// <param name="collision">当たった対象</param>
    private void OnCollisionStay2D(Collision2D collision)
    {
        this.setGroundCollision(collision);
    }

    /// <summary>
    /// 離れた時
    /// </summary>
    /// <param name="collision">当たった対象</param>
    private void OnCollisionExit2D(Collision2D collision)
    {
        //プレイヤー以外かどうか
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            //地形リストに登録されているかどうか
            if (GameParameter.removeCollectionCheck(this.m_colliders, collision.collider))
            {
                //コンタクト辞書から削除
                this.m_contacts.Remove(collision.collider);
                //可変除去
                this.m_contactNums.Remove(collision.collider);
            }
        }
    }

    /// <summary>
    /// 地形との当たり判定をチェック
    /// </summary>
    /// <param name="collision">当たった対象</param>
    private void setGroundCollision(Collision2D collision)
    {
        //プレイヤー以外かどうか
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            //地形リストに登録していなかったら
            if (GameParameter.addCollectionCheck(this.m_colliders, collision.collider))
            {
                //コンタクト辞書に新規登録
                this.m_contacts.Add(collision.collider, new ContactPoint2D[8]);
            }
            //可変登録
            this.m_contactNums[collision.collider] = collision.GetContacts(this.m_contacts[collision.collider]);
        }
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    protected override void Start()
	{
        //基幹処理
        base.Start();

        //乗りOFF
        this.rideOff();

        //押しOFF
        this.m_isPush = false;

        //リジッドボディ取得
        this.m_rigidbody2D = this.transform.GetComponent<Rigidbody2D>();

        //速度/回転速度停止
        this.m_rigidbody2D.velocity = Vector3.zero;
        // The local position captured next is the spot Update snaps the ball back to every frame
        // until GimmickManager reports WallScratchsAllPreparationEnd.
        this.m_rigidbody2D.angularVelocity = 0f;

        //初期位置取得
        this.m_initPositon = this.m_rigidbody2D.transform.localPosition;
    }

    /// <summary>
    /// 再チャレンジ
    /// </summary>
    public override void restart()
    {
        //基幹処理
        base.restart();

        //親を戻す
        this.resetParent();

        //地形に触れているか
        this.m_colliders.Clear();
        // All three collections must be cleared together. angleUpdate and isControlGround look up
        // m_contactNums and m_contacts for every collider in m_colliders, so a listed collider
        // without dictionary entries would throw KeyNotFoundException.
        this.m_contacts.Clear();
        this.m_contactNums.Clear();

        //乗りOFF
        this.rideOff();

        //押しOFF
        this.m_isPush = false;
    }
    
    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update()
    {
        //移動する以降が来てないなら
        if (!this.m_notMoveFlag && !SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllPreparationEnd)
        {
            //初期位置に戻す
            this.m_rigidbody2D.transform.localPosition = this.m_initPositon;
            //速度/回転速度停止
            this.m_rigidbody2D.velocity = Vector3.zero;
            // Neither Start nor restart clears m_notMoveFlag. Once preparation has ended on any
            // frame, the else branch sets the flag and this pinning never runs again for the
            // object.
            this.m_rigidbody2D.angularVelocity = 0f;
        }
        //すでに移動する以降が来てるならもう何もしない
        else
        {
            //移動以降
            this.m_notMoveFlag = true;
        }

        //ストップしているかどうか
        if (SingletonMonoBehaviour<GimmickManager>.Instance.IsStop)
        {
            //ストップ前更新をしてないならストップ前処理
            if (!this.m_beforeStoppingFlag)
            {
                //記録開始
                this.m_beforeStoppingFlag = true;

                //各速度保存
                this.m_beforeStoppingVelocity = this.m_rigidbody2D.velocity;
                // Saved only on the first stopped frame because m_beforeStoppingFlag guards this
                // block. Without the guard, later frames would overwrite the saved values with the
                // zeros set just below.
                this.m_beforeStoppingAngularVelocity = this.m_rigidbody2D.angularVelocity;

                //速度/回転速度停止
                this.m_rigidbody2D.velocity = Vector3.zero;
                this.m_rigidbody2D.angularVelocity = 0f;

                //物理がオブジェクトをコントロールしないようにする
                this.m_rigidbody2D.isKinematic = true;
            }
        }
        //ストップ前処理記録中なら記録終了
        else if (this.m_beforeStoppingFlag)
        {
            //記録終了
            this.m_beforeStoppingFlag = false;

            //各速度を戻す
            this.m_rigidbody2D.velocity = this.m_beforeStoppingVelocity;
            // On the first frame after the stop ends, the saved velocities are put back before
            // isKinematic is turned off. The flag is then clear, so this branch does not run again
            // until the next stop.
            this.m_rigidbody2D.angularVelocity = this.m_beforeStoppingAngularVelocity;

            //物理でオブジェクトをコントロールできるようにする
            this.m_rigidbody2D.isKinematic = false;
        }
    }

    /// <summary>
    /// 操作処理
    /// </summary>
    public override void update()
	{
        //プレイヤーが当たっているかどうか
        if (this.m_ballHit.IsHit() && this.m_rigidbody2D != null)
        {
            //プレイヤーが当たっていて且つ速度が一定の間なら回転を止める
            if (this.m_rigidbody2D.velocity.x <= 0.1f)
            {
                //速度が一定の間か
                if (this.m_rigidbody2D.velocity.x >= -0.1f)
                {
                    //回転速度0
                    this.m_rigidbody2D.angularVelocity = 0f;
                }
            }
        }

        //回転特に処理
        this.angleUpdate();

        //移動処理
        this.moveCheck();

		//基幹処理
		base.update();
    }

    /// <summary>
    /// 角度の変動チェック
    /// </summary>
    private void angleUpdate()
    {
        //地形との当たり判定がない
        if (this.m_colliders.Count == 0)
        {
            //地面分の角度に戻す
            if (this.m_groundRotation.eulerAngles.z < -Mathf.Epsilon || Mathf.Epsilon < this.m_groundRotation.eulerAngles.z)
            {
                // eulerAngles.z is reported in the range 0 to 360, so in practice only the upper
                // test can pass. Any nonzero tilt, including one read as 359.9, is reset to flat.
                this.m_groundRotation = Quaternion.Euler(0f, 0f, 0f);
            }

            //フリーズなし
            this.m_rigidbody.constraints = RigidbodyConstraints2D.None;
            // With no touching colliders the method returns here, so the ride and push ray checks
            // and the FreezeAll choice below are skipped this frame. m_movableGround keeps
            // whatever value it had last frame.
            return;
        }
        //地形との当たり判定ある
        else
        {
            //地面保険用
            ContactPoint2D safeGround = new ContactPoint2D();

            //思いっきり落ちたときのえっちらおっちらの防止用
            float safeDegree = 0f;
            // safeActive marks that a first ground contact has been taken. Later contacts replace
            // it only if they lie further along m_dir, so the chosen contact is the leading edge
            // of travel.
            bool safeActive = false;

            //操作地形に乗ったか
            bool ground = false;

            //地形毎
            for (int i = 0; i < this.m_colliders.Count; i++)
            {
                //接触箇所
				for (int j = 0; j < this.m_contactNums[this.m_colliders[i]]; j++)
				{
                    //接触箇所取得
                    ContactPoint2D contacts = this.m_contacts[this.m_colliders[i]][j];

                    //地面系ならチェック
                    if (contacts.collider.CompareTag(BattleDefineManager.Instance.StageTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.ControlBallTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.RidableObject))
                    {
                        //角度を求める
                        float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(contacts.normal);

                        //保険未設定なら
                        if (!safeActive)
                        {
                            //保険設定
                            safeGround = contacts;
                            // ground records whether the chosen contact's collider carries
                            // ControlBallTag, and it is refreshed whenever the chosen contact
                            // changes. Such a contact later leaves m_groundRotation alone and
                            // forces m_movableGround false.
                            safeDegree = deg;

                            //操作地形に乗ったかどうか
                            ground = contacts.collider.CompareTag(BattleDefineManager.Instance.ControlBallTag);

                            safeActive = true;
                        }
                        //保険設定済みなら
                        else
                        {
                            //方向に応じて保険の持つエッジのレベル変更するか
                            //右方向
                            if (0f < this.m_dir)
                            {
                                //エッジ更新確認処理
                                if (safeGround.point.x < contacts.point.x)
                                {
                                    //保険設定
                                    safeGround = contacts;
                                    // Example: moving right with contacts at x 2.0 and then 2.3,
                                    // the one at 2.3 wins. Because the test is strict, a tie keeps
                                    // the earlier contact.
                                    safeDegree = deg;

                                    //操作地形に乗ったかどうか
                                    ground = contacts.collider.CompareTag(BattleDefineManager.Instance.ControlBallTag);
                                }
                            }
                            //左方向か
                            else if (this.m_dir < 0f)
                            {
                                //エッジ更新確認処理
                                if (contacts.point.x < safeGround.point.x)
                                {
                                    //保険設定
                                    safeGround = contacts;
                                    // Moving left, the smallest x wins. With m_dir exactly 0
                                    // neither branch runs, and the first ground contact in list
                                    // order is kept.
                                    safeDegree = deg;

                                    //操作地形に乗ったかどうか
                                    ground = contacts.collider.CompareTag(BattleDefineManager.Instance.ControlBallTag);
                                }
                            }
                        }
                    }
                }
            }

            //地形に当たったか
            if (safeActive && this.isControl())
            {
                //操作地形に乗ったかどうか
                //操作物じゃないなら
                if (!ground)
                {
                    //地面分の角度を記録
                    float groundDegree = this.m_groundRotation.eulerAngles.z;

                    //前回と値が違ったら
                    if (!(safeDegree - Mathf.Epsilon <= groundDegree && groundDegree <= safeDegree + Mathf.Epsilon))
                    {
                        //地面分の角度の変更
                        this.m_groundRotation = Quaternion.Euler(0f, 0f, safeDegree);
                    }
                }

                //自動位置調整ブロック=false,移動制限角度<enable
                this.m_movableGround = ground ? false : Mathf.Abs(safeDegree) <= MOVABLE_GROUND_ANGLE;

                //接点記録
                this.m_contactPoint = new Vector3(safeGround.point.x, safeGround.point.y, this.transform.position.z);
            }
        }

        //操作可能状態か
        if (this.isControl())
		{
            //乗っている
            if (this.m_isRide)
            {
                //移動制限角度にあるか
                if (this.m_movableGround)
                {
                    //移動方向の半径が球に含まれる位置で検査
                    Vector3 contactPoint = this.transform.position + Vector3.right * this.m_dir * 0.5f;

                    //線を伸ばす距離
                    const float rayDistance = 1f;

                    //レイ補正先ヒットオブジェクト最大数を設定
                    RaycastHit2D[] hit = PlayerController.Instance.Hit;

                    //レイを超えたオブジェクトだけ取得
                    int hitNum = ixnoRia.Collision.GetRayHitObject(ref hit, contactPoint, Vector3.down, rayDistance);

                    //地形ランドしていないとする
                    this.m_movableGround = false;

                    //ヒットオブジェクトがあるかどうか
                    if (0 < hitNum)
                    {
                        //ヒットオブジェクト毎取得
                        for (int i = 0; i < hitNum; i++)
                        {
                            //ウマの頭のからヒットオブジェクトが地面だった場合の対処だけど
                            //地上、ギミック、乗れる移動しないタグだったら
                            if (hit[i].collider.CompareTag(BattleDefineManager.Instance.StageTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.RidableObject))
							{
                                //通過できない地形かどうか
                                if (hit[i].collider.isTrigger == false)
                                {
                                    //接点から+0.2mの高さにヒットオブジェクトの接触位置があるかどうか
                                    //あったら空中ブロック
                                    if (this.m_contactPoint.y + 0.2f < hit[i].point.y)
                                    {
                                        //地形ランドしていないことを確定して調べるのを終了
                                        this.m_movableGround = false;
                                        // Only the first solid ground hit from the ray cast 0.5
                                        // ahead is examined. For example, with the contact at y
                                        // 1.0, a hit at y 1.3 lies above 1.2 and blocks the move.
                                        break;
                                    }
                                    else
                                    {
                                        //地面角度確認
                                        float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(hit[i].normal);
                                        // Otherwise the hit surface's angle decides. A result
                                        // within MOVABLE_GROUND_ANGLE (15) allows movement, so 10
                                        // passes and 20 does not.
                                        this.m_movableGround = Mathf.Abs(deg) <= MOVABLE_GROUND_ANGLE;
                                        // If no hit passes the tag and trigger filters,
                                        // m_movableGround stays false from before the loop. In
                                        // that case a 1-unit downward ray 0.5 ahead has found no
                                        // solid ground, and moveCheck will not translate.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                //何かしらの地面に当たっているかどうか
                else
                {
                    //右方向
                    if (0f < this.m_dir)
                    {
                        //今触っている地面より右に出ているかどうか
                        if (this.m_contactPoint.x < this.transform.position.x)
                        {
                            //地形ランドしていることにする
                            this.m_movableGround = true;
                        }
                    }
                    //左方向
                    else if (this.m_dir < 0f)
                    {
                        //今触っている地面より左に出ているかどうか
                        if (this.transform.position.x < this.m_contactPoint.x)
                        {
                            //地形ランドしていることにする
                            this.m_movableGround = true;
                        }
                    }
                }
            }

            //押している
            if (this.m_isPush)
            {
                //移動制限角度にないかどうか
                if (!this.m_movableGround)
                {
                    //今触っている地面より進行方向に出ているかどうか
                    if ((0f < this.m_dir && this.m_contactPoint.x < this.transform.position.x) || (this.m_dir < 0f && this.transform.position.x < this.m_contactPoint.x))
                    {
                        //地形ランドしていることにする
                        this.m_movableGround = true;
                    }
                    else
                    {
                        //移動方向の半径が球に含まれる位置で検査
						Vector3 contactPoint = this.transform.position + Vector3.right * this.m_dir * 0.5f;

						//線を伸ばす距離
						const float rayDistance = 1f;

						//レイ補正先ヒットオブジェクト最大数を設定
						RaycastHit2D[] hit = PlayerController.Instance.Hit;

						//レイを超えたオブジェクトだけ取得
						int hitNum = ixnoRia.Collision.GetRayHitObject(ref hit, contactPoint, Vector3.down, rayDistance);

						//地形ランドしているとする
						this.m_movableGround = true;

						//上
						if (0 < hitNum)
						{
							//ヒットオブジェクト毎取得
							for (int i = 0; i < hitNum; i++)
							{
								//ウマの頭のからヒットオブジェクトが地面だった場合の対処だけど
								bool isOtherBall = hit[i].collider.CompareTag(BattleDefineManager.Instance.ControlBallTag) && hit[i].collider.attachedRigidbody != this.m_rigidbody;

								//地上、ギミック、乗れる移動しないタグだったら
								if (hit[i].collider.CompareTag(BattleDefineManager.Instance.StageTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.RidableObject) || isOtherBall)
								{
									//通過できない地形かどうか
									if (hit[i].collider.isTrigger == false)
									{
										//接点より高い位置にヒットオブジェクトの接触位置があるかどうか
										//あったら空中ブロック
										if (this.m_contactPoint.y < hit[i].point.y)
										{
											//地形ランドしていないことを確定して調べるのを終了
											this.m_movableGround = false;
										}
										// The push check starts from true and stops at the first
										// solid hit whether or not that hit blocks. Here another
										// ball also counts, and any hit point above
										// m_contactPoint.y blocks, with no 0.2 margin unlike the
										// ride check.
										break;
									}
								}
							}
						}

                        //自動調整できるか
                        if (this.m_movableGround)
                        {
                            //触れない地面があるか
                            Vector3 dirVec = Vector3.right * this.m_dir;
                            // A second ray, 1 unit long from the centre along the travel
                            // direction, looks for something in the way. The first ray's results
                            // are not read after this, so the shared PlayerController.Instance.Hit
                            // buffer can be refilled.
                            Vector3 pos = this.transform.position;

							//線を伸ばす距離
							const float shortDistance = 1f;

							//レイ補正先ヒットオブジェクト最大数を設定
							hit = PlayerController.Instance.Hit;

							//レイを超えたオブジェクトだけ取得
							hitNum = ixnoRia.Collision.GetRayHitObject(ref hit, pos, dirVec, shortDistance);

							//上
							if (0 < hitNum)
							{
								//ヒットオブジェクト毎取得
								for (int i = 0; i < hitNum; i++)
								{
									//ウマの頭のからヒットオブジェクトが球だった場合の対処だけど
									bool isOtherBall = hit[i].collider.CompareTag(BattleDefineManager.Instance.ControlBallTag) && hit[i].collider.attachedRigidbody != this.m_rigidbody;

									//地上、ギミック、乗れる動くタグだったら
									if (hit[i].collider.CompareTag(BattleDefineManager.Instance.StageTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || hit[i].collider.CompareTag(BattleDefineManager.Instance.RidableObject) || isOtherBall)
									{
										//通過できない地形かどうか
										if (hit[i].collider.isTrigger == false)
										{
                                            //球だった場合
                                            if (isOtherBall)
                                            {
                                                //地形ランドしないようにする
                                                this.m_movableGround = false;
                                                // Another ball ahead always blocks, before any angle
                                                // test is made.
                                                break;
                                            }

                                            //床角度を求める
                                            float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(hit[i].normal);

                                            //落下しない床角度かどうか
                                            if (PlayerController.Instance.AcceptableFloorAngle <= Mathf.Abs(deg))
                                            {
                                                //地形ランドしていないことを確定して調べるのを終了
                                                this.m_movableGround = false;
                                                // A surface ahead blocks when its angle is at least
                                                // AcceptableFloorAngle. Gentler hits do not break,
                                                // so every hit up to hitNum is checked.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                //下にあるなら自動調整
                //線を伸ばす距離
                const float groundRayDistance = 1f;

                //レイ補正先ヒットオブジェクト最大数を設定
                RaycastHit2D[] groundHit = PlayerController.Instance.Hit;

                //レイを超えたオブジェクトだけ取得
                int groundHitNum = ixnoRia.Collision.GetRayHitObject(ref groundHit, this.transform.position, Vector3.down, groundRayDistance);

                //調整するかどうか
                bool fix = false;

                //地形ランドしているかどうか
                if (0 < groundHitNum)
                {
                    //ヒットオブジェクト毎取得
                    for (int i = 0; i < groundHitNum; i++)
                    {
                        //ウマの頭のからヒットオブジェクトが地面だった場合の対処だけど
                        bool isOtherBall = groundHit[i].collider.CompareTag(BattleDefineManager.Instance.ControlBallTag) && groundHit[i].collider.attachedRigidbody != this.m_rigidbody;

                        //地上、ギミック、乗れる動くタグだったら
                        if (groundHit[i].collider.CompareTag(BattleDefineManager.Instance.StageTag) || groundHit[i].collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || groundHit[i].collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || groundHit[i].collider.CompareTag(BattleDefineManager.Instance.RidableObject) || isOtherBall)
                        {
                            //通過できない地形かどうか
                            if (groundHit[i].collider.isTrigger == false)
                            {
                                //コライダーまたがってたら調整しない
                                float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(groundHit[i].normal);
                                // This downward check runs whenever the ball is controlled,
                                // whether ridden or pushed. Each qualifying hit overwrites fix and
                                // m_groundRotation, so the last such hit in buffer order decides
                                // whether FreezeAll is applied.
                                if (PlayerController.Instance.AcceptableFloorAngle <= Mathf.Abs(deg))
                                {
                                    // Faces at or above AcceptableFloorAngle are skipped and do
                                    // not decide fix. A hit flatter than that but steeper than 15
                                    // updates m_groundRotation and leaves fix false.
                                    continue;
                                }

                                //地形ランドしている
                                fix = Mathf.Abs(deg) <= MOVABLE_GROUND_ANGLE;

                                //現在の角度を求める
                                float groundDegree = this.m_groundRotation.eulerAngles.z;

                                //前回と値が違ったら
                                if (!(deg - Mathf.Epsilon <= groundDegree && groundDegree <= deg + Mathf.Epsilon))
                                {
                                    //傾き変更
                                    this.m_groundRotation = Quaternion.Euler(0f, 0f, deg);
                                }
                            }
                        }
                    }
                }

                //回転を止めるかどうか
                this.m_rigidbody.constraints = fix ? RigidbodyConstraints2D.FreezeAll : RigidbodyConstraints2D.None;
            }
        }
    }

    /// <summary>
    /// 操作地形の上に乗っているかチェック
    /// </summary>
    /// <param name="dir">方向</param>
    /// <returns>乗っているかどうか</returns>
    public bool isControlGround(float dir)
    {
        //自動移動中なら触れない
        if (this.isAutoMove && !this.EndAutoMove)
        {
            // While auto move is set up and autoMoveCheck has not yet fired its impulse, the ball
            // never reports control ground, and m_movableGround is left as it was.
            return false;
        }

        //地面保険用
        ContactPoint2D safeGround = new ContactPoint2D();

        //思いっきり落ちたときのえっちらおっちらの防止用
        float safeDegree = 0f;
        // This uses the same leading-edge selection as angleUpdate, but it is driven by the dir
        // argument instead of m_dir. It ignores ControlBallTag contacts, so resting on another
        // ball never counts here.
        bool safeActive = false;

        //地形毎
        for (int i = 0; i < this.m_colliders.Count; i++)
        {
            //接触箇所
            for (int j = 0; j < this.m_contactNums[this.m_colliders[i]]; j++)
            {
                //接触箇所取得
                ContactPoint2D contacts = this.m_contacts[this.m_colliders[i]][j];

                //地面系ならチェック
                if (contacts.collider.CompareTag(BattleDefineManager.Instance.StageTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.GimmickTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.NoMoveFollowGimmickTag) || contacts.collider.CompareTag(BattleDefineManager.Instance.RidableObject))
                {
                    //角度を求める
                    float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(contacts.normal);

                    //保険未設定なら
                    if (!safeActive)
                    {
                        //保険設定
                        safeGround = contacts;
                        safeDegree = deg;

                        safeActive = true;
                    }
                    //保険設定済みなら
                    else
                    {
                        //方向に応じて保険の持つエッジのレベル変更するか
                        //右方向
                        if (0f < dir)
                        {
                            //エッジ更新確認処理
                            if (safeGround.point.x < contacts.point.x)
                            {
                                //保険設定
                                safeGround = contacts;
                                safeDegree = deg;
                            }
                        }
                        //左方向か
                        else if (dir < 0f)
                        {
                            //エッジ更新確認処理
                            if (contacts.point.x < safeGround.point.x)
                            {
                                //保険設定
                                safeGround = contacts;
                                safeDegree = deg;
                            }
                        }
                    }
                }
            }
        }

        //地形に当たったか
        if (safeActive)
        {
            //自動位置調整ブロック=false,移動制限角度<enable
            return this.m_movableGround = Mathf.Abs(safeDegree) <= MOVABLE_GROUND_ANGLE;
        }

        // With no ground-tagged contact the result is false, and unlike the branch above,
        // m_movableGround is not written. When a contact is found, the returned value is also
        // stored there and changes what moveCheck does next.
        return false;
    }

    /// <summary>
    /// 移動チェック
    /// </summary>
    private void moveCheck()
    {
        //操作できるか
        if(this.isControl())
        {
            //移動制限角度内にあるかどうか
            if (this.m_movableGround)
            {
                //移動量計算
                this.transform.Translate(this.m_groundRotation * (Vector3.right * this.m_movePower * PlayerController.Instance.MovePosPowerRate * this.m_dir) * Time.deltaTime, Space.World);
            }
        }
        //押されていて且つ移動制限角度内にあるかどうか
        else if (PlayerController.Instance.enableSlip() && this.m_movableGround && 0.01f <= this.m_slipPowerNow)
        {
            //移動量計算
            this.transform.Translate(this.m_groundRotation * (Vector3.right * this.m_slipPowerNow * PlayerController.Instance.MovePosPowerRate * this.m_slipDir) * Time.deltaTime, Space.World);

            //次回値計算
            this.m_slipPowerNow *= PlayerController.Instance.SlipDownRate;
        }
        else
        {
            //もう滑る予定のない値にしておく
            this.m_slipPowerNow = 0f;
        }

        //プレイヤーが押し出す権利を得ているかどうかを決める
        this.IsPlayerExtrude = !isControl();
    }

    /// <summary>
    /// 乗った時の処理
    /// </summary>
    /// <param name="dir">移動方向</param>
    /// <param name="movePower">移動力</param>
    public void rideOn(float dir,float movePower)
    {
        //押されてるなら乗っても意味がない
        if(this.m_isPush)
        {
            // Ride and push exclude each other, so isControl has only one source at a time. The
            // camera offset below lowers the view by the ball's scaled diameter; for example,
            // radius 0.5 at scale 1 gives an offset of -1.
            return;
        }

        //乗っていることに
        this.m_isRide = true;

        //操作開始
        this.startControl(dir, movePower);

        //カメラの追加オフセットを変更して乗っている感を出す
        SingletonMonoBehaviour<CameraManager>.Instance.AddCameraOffset = new Vector2(0f, -this.m_cicleCollider.radius * 2f * this.transform.lossyScale.y);

		//ウマ移動音再生
		this.m_seIndex = GameParameter.playSe(GarraLix.Audio.SE_ID.ROLL_BALL_SMALL, true);
	}

    /// <summary>
    /// 降りた時の処理
    /// </summary>
    public void rideOff()
    {
        //乗っていないことを
        this.m_isRide = false;

        //操作終了
        this.endControl();

        //カメラの追加オフセットを削除する
        SingletonMonoBehaviour<CameraManager>.Instance.AddCameraOffset = Vector3.zero;

		//移動音を止める
		GameParameter.stopSe(m_seIndex);
	}

    /// <summary>
    /// 触った時の処理
    /// </summary>
    /// <param name="dir">触った方向</param>
    /// <param name="movePower">動かす力</param>
    public void push(float dir, float movePower)
    {
        //乗っているか
        if (this.m_isRide)
        {
            //乗っているなら処理しない
            return;
        }

        //押していることに
        this.m_isPush = true;

        //操作開始
        this.startControl(dir, movePower);

        //ウマ移動音再生
        this.m_seIndex = GameParameter.playSe(GarraLix.Audio.SE_ID.ROLL_BALL_SMALL, true);
    }

    /// <summary>
    /// 操作をやめた時の処理
    /// </summary>
    public void release()
    {
        //押されていないことに
        this.m_isPush = false;

        //操作終了
        this.endControl();

		//移動音を止める
		GameParameter.stopSe(m_seIndex);
	}

    /// <summary>
    /// 操作開始処理
    /// </summary>
    /// <param name="dir">操作方向</param>
    /// <param name="movePower">操作力</param>
    private void startControl(float dir, float movePower)
    {
        //値記録
        this.m_dir = dir;
        // endControl later checks m_movePower to decide whether a slide follows. FreezeAll hands
        // the motion to the Translate calls in moveCheck.
        this.m_movePower = movePower;

        //物理フリーズ
        this.m_rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
    }

    /// <summary>
    /// 操作終了処理
    /// </summary>
    private void endControl()
    {
        //移動値かつ、スリップしても良いなら
        if (Mathf.Epsilon < this.m_movePower && PlayerController.IsInstance && PlayerController.Instance.enableSlip())
        {
            //移動速度継続処理
            this.m_slipDir = this.m_dir;
            // The slide keeps the last direction and starts at SlipPower. moveCheck multiplies it
            // by SlipDownRate each frame and stops once it falls below 0.01; for example, power 1
            // with rate 0.5 moves for 7 frames (1 down to 0.0156).
            this.m_slipPowerNow = PlayerController.Instance.SlipPower;
        }

        //値消去
        this.m_dir = 0f;
        // Clearing m_movePower means a second endControl without a new startControl will not
        // restart the slide, since the Epsilon test then fails. A zero m_dir also makes contact
        // selection keep the first contact found.
        this.m_movePower = 0f;

        //物理の可動ロック消す
        this.m_rigidbody.constraints = RigidbodyConstraints2D.None;
    }

    /// <summary>
    /// 操作可能かチェック
    /// </summary>
    /// <returns>操作できるかどうか</returns>
    private bool isControl()
    {
        // moveCheck sets IsPlayerExtrude to the negation of this every frame. As a result,
        // BallBase carries a touching player along only while the ball is neither ridden nor
        // pushed.
        return this.m_isRide || this.m_isPush;
    }
}
