using UnityEngine;

/// <summary>
/// 球の基幹
/// </summary>
public class BallBase : GimmickBase,IGimmickArrangement
{
    /// <summary>
    /// 物理情報
    /// </summary>
    [SerializeField]
    protected Rigidbody2D m_rigidbody = null;

    /// <summary>
    /// 球コライダー
    /// </summary>
    [SerializeField]
    protected CircleCollider2D m_cicleCollider = null;

    /// <summary>
    /// 影の回転を見てトレース
    /// </summary>
    [SerializeField]
    private Transform m_shadow = null;

    /// <summary>
    /// 影の初期回転
    /// </summary>
    private Quaternion m_shadowRotInit;

    /// <summary>
    /// プレイヤーコライダー
    /// </summary>
    protected Collider2D m_playerCollider = null;
    /// <summary>
    /// This holds the previous frame's local position, which is the base for the per-frame movement
    /// and rotation deltas.
    /// </summary>
    protected Vector3 m_posBefore;

    /// <summary>
    /// 移動量
    /// </summary>
    protected Vector3 m_posDelta;

    /// <summary>
    /// 初期位置
    /// </summary>
    private Vector3 m_posInit;
    
    /// <summary>
    /// 初期角度
    /// </summary>
    private Quaternion m_rotInit;

    /// <summary>
    /// 初期の親
    /// </summary>
    private Transform m_parentInit;

    /// <summary>
    /// 自動移動フラグ
    /// </summary>
    private bool m_isAutoMove;

    /// <summary>
    /// 自動移動方向
    /// </summary>
    private float m_autoMoveDir;

    /// <summary>
    /// 自動移動長方形
    /// </summary>
    private Rect m_autoMoveRect;

    /// <summary>
    /// 自動移動長方形サイズX
    /// （デザイナー用の数値）
    /// </summary>
    [SerializeField]
    private float m_autoMoveRectSizeX = 1f;

    /// <summary>
    /// 自動移動威力
    /// </summary>
    [SerializeField]
    private float m_autoMovePower;

    /// <summary>
    /// 自動移動終了フラグ
    /// </summary>
    private bool m_endAutoMove;

    /// <summary>
    /// プレイヤーを押し出すかどうか
    /// </summary>
    private bool m_isPlayerExtrude = true;

    /// <summary>
    /// 止まる前の一時保存フラグ
    /// </summary>
    protected bool m_beforeStoppingFlag;

    /// <summary>
    /// ストップ前の速度
    /// </summary>
    protected Vector2 m_beforeStoppingVelocity = default(Vector2);

    /// <summary>
    /// ストップ前の回転速度
    /// </summary>
    protected float m_beforeStoppingAngularVelocity;

    /// <summary>
    /// 自動移動フラグ
    /// </summary>
    protected bool isAutoMove
    {
        get
        {
            return m_isAutoMove;
        }
    }

    /// <summary>
    /// 自動移動を終了したかどうか
    /// </summary>
    protected bool EndAutoMove
    {
        get
        {
            return m_endAutoMove;
        }
    }

    /// <summary>
    /// プレイヤーを押し出すかどうか
    /// </summary>
    protected bool IsPlayerExtrude
    {
        set
        {
            this.m_isPlayerExtrude = value;
        }
    }

    /// <summary>
    /// 何かが当たった
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        // The player counts by the layer of the attached rigidbody, not the collider's own object.
        // Child colliders of the player therefore trigger this too.
        if (this.isPlayerTriggerLayer(collider))
        {
            this.m_playerCollider = collider;
            this.onTriggerPlayerInAction();
        }
    }

    /// <summary>
    /// 何かが当たっている間
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerStay2D(Collider2D collider)
    {
        if (this.isPlayerTriggerLayer(collider))
        {
            this.m_playerCollider = collider;
            this.onTriggerPlayerInAction();
        }
    }

    /// <summary>
    /// 何かが離れた時
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerExit2D(Collider2D collider)
    {
        if (this.isPlayerTriggerLayer(collider))
        {
            // Clearing the collider stops the ball from carrying the player once the player leaves
            // the trigger.
            this.m_playerCollider = null;
        }
    }

    /// <summary>
    /// 当たったのがプレイヤーレイヤーか
    /// </summary>
    /// <param name="collider">当たったもの</param>
    /// <returns></returns>
    private bool isPlayerTriggerLayer(Collider2D collider)
    {
        // A collider with no attached rigidbody never counts as the player.
        return collider.attachedRigidbody != null && collider.attachedRigidbody.gameObject.layer == LayerMask.NameToLayer("Player");
    }

    /// <summary>
    /// プレイヤーが触れた時の判定
    /// </summary>
    protected virtual void onTriggerPlayerInAction()
    {
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    protected virtual void Start()
    {
        //影の回転記録
        this.m_shadowRotInit = this.m_shadow.rotation;

        //位置記録
        this.m_posBefore = this.transform.position;
        // The initial position and rotation are what restart returns to. SetUp overwrites the
        // position with the placed position.
        this.m_posInit = this.transform.position;
        this.m_rotInit = this.transform.rotation;

        //親を記録
        this.m_parentInit = this.transform.parent;
    }

    /// <summary>
    /// 再チャレンジ
    /// </summary>
    public override void restart()
    {
        //位置調整
        this.transform.position = m_posInit;
        // Restart reactivates the ball, so a ball deactivated by fallCheck comes back.
        this.transform.rotation = m_rotInit;

        //移動量計算用
        this.m_posBefore = this.transform.localPosition;

        //速度リセット
        this.m_rigidbody.velocity = Vector2.zero;
        this.m_rigidbody.angularVelocity = 0f;

        //自動移動終了したかどうか
        this.m_endAutoMove = false;

        //アクティブ
        GameParameter.activeCheckGameObject(this.gameObject, true);
    }

    /// <summary>
    /// 通常更新処理
    /// </summary>
    public override void update()
    {
        //プレイヤー押し出し更新
        this.extrudeCheck();

        //回転更新
        this.angleCheck();

        //自動移動更新
        this.autoMoveCheck();

        //落下更新
        this.fallCheck();
    }

    /// <summary>
    /// プレイヤーを押し出していいかチェック
    /// </summary>
    private void extrudeCheck()
    {
        //プレイヤーを押し出していい場合＆プレイヤーが上に乗っている場合
        if (this.m_isPlayerExtrude && this.m_playerCollider != null)
        {
            //操作物の移動量をそのままプレイヤーに移動量にする
            Vector2 move = this.transform.localPosition - this.m_posBefore;

            //移動量が動く方向に移動させる
            PlayerController.Instance.Player.transform.Translate(move, Space.World);
        }
    }

    /// <summary>
    /// 角度チェック
    /// </summary>
    private void angleCheck()
    {
        //ウマの角度を見て影を調整。
        if (this.m_rigidbody.constraints == RigidbodyConstraints2D.None)
        {
            //影は回転なし
            this.m_shadow.rotation = this.m_shadowRotInit;
        }

        //移動量取得
        this.m_posDelta = this.transform.localPosition - this.m_posBefore;
        // Only horizontal movement decides whether the ball rotates. A purely vertical fall leaves
        // the ball's rotation unchanged.
        float posX = this.m_posDelta.x;

        //移動量がある状態での回転更新
        if (Mathf.Epsilon < Mathf.Abs(posX))
        {
            //積分して円形の回転量=直線での回転を求める
            float integral = Vector3.Distance(this.transform.localPosition, this.m_posBefore);
            // This is half the circumference. Moving this far turns the ball by 180 degrees.
            float loopPower = this.m_cicleCollider.radius * Mathf.PI;

            // The rotation step is distance / (radius * PI) * 180 degrees. For example,
            // radius 0.5 and a move of 0.5 gives 0.5 / 1.571 * 180 ≈ 57.3 degrees. The sign is
            // negative when moving right, so the ball turns clockwise.
            this.m_cicleCollider.transform.Rotate(new Vector3(0f, 0f, (0f < posX ? -1f : 1f) * integral / loopPower * 180f));
        }

        //影の回転計算用
        this.m_posBefore = this.transform.localPosition;
    }

    /// <summary>
    /// 自動移動チェック
    /// </summary>
    private void autoMoveCheck()
    {
        //自動移動の地形に居るかどうか
        if (!this.m_isAutoMove || this.m_endAutoMove)
        {
            //してない
            return;
        }

        //自動移動する場所に居るかどうか
        if (PlayerController.Instance.CollisionRect(this.m_autoMoveRect))
        {
            //自動移動終了
            this.m_endAutoMove = true;

            //方向に威力をかけたFORCEを与えて動かす
            this.m_rigidbody.AddForce(Vector2.right * this.m_autoMoveDir * this.m_autoMovePower, ForceMode2D.Impulse);

            //開始動作
            this.autoMoveStartAction();
        }
    }

    /// <summary>
    /// 親と自分の距離が離れている場合，親から自分を引きはがす処理
    /// </summary>
    public void resetParent()
    {
        //親が変わっていたら戻す
        if (this.transform.parent != this.m_parentInit)
        {
            this.transform.SetParent(this.m_parentInit);
            // m_posBefore is reset so the next movement delta is not measured against coordinates
            // in the previous parent's space.
            this.m_posBefore = this.m_parentInit.localPosition;
        }
    }

    /// <summary>
    /// 自動移動座標に触れたかどうか
    /// </summary>
    protected virtual void autoMoveStartAction()
    {
    }

    /// <summary>
    /// 落下チェック
    /// </summary>
    private void fallCheck()
    {
        //ステージフロアを越えていないかチェック
        //球体の上にステージ座標があるかどうか
        if (!StageFloorDB.Instance.InStageArea(this.transform.position + Vector3.up * this.m_cicleCollider.radius * this.transform.lossyScale.y))
        {
            //球体の下にステージ座標があるかどうか
            if (!StageFloorDB.Instance.InStageArea(this.transform.position - Vector3.up * this.m_cicleCollider.radius * this.transform.lossyScale.y))
            {
                //もういいやってことでね
                GameParameter.activeCheckGameObject(this.gameObject, false);
            }
        }
    }

    /// <summary>
    /// ギミック設置用セットアップ
    /// </summary>
    /// <param name="param">ギミック設置用パラメータ</param>
	public void SetUp(BaseData.GimmickArrangementData param)
	{
		//位置記録
		this.m_posInit = this.transform.position;
		// m_posBefore is reset along with the start position so the first delta after placement is
		// zero and does not spin the ball.
		this.m_posBefore = this.transform.position;

		//自動移動あるかどうか
		this.m_isAutoMove = param.m_sParam[(int)GimmickArrange.Parameter.ShortID.MOVING_WHETHER] == 1;

        //自動移動あるなら
        if (this.m_isAutoMove)
        {
            //自動移動設定
            Vector2 autoMovePos = new Vector2(param.m_fParam[(int)GimmickArrange.Parameter.FloatID.MOVING_X], param.m_fParam[(int)GimmickArrange.Parameter.FloatID.MOVING_Y]);

            // Only the value 1 means right. Any other stored value rolls the ball left.
            this.m_autoMoveDir = param.m_sParam[(int)GimmickArrange.Parameter.ShortID.MOVING_DIRECTION] == 1 ? 1f : -1f;
            this.m_endAutoMove = false;

            //自動移動範囲設定
            this.m_autoMoveRect = new Rect(autoMovePos, new Vector2(this.m_autoMoveRectSizeX, PlayerController.Instance.getCollisionNoMoveStageDistance(autoMovePos, Vector3.up, StageFloorDB.FLOOR_ONE_HEIGHT)));
        }

        //アクティブ
        GameParameter.activeCheckGameObject(this.gameObject, true);
    }
}
