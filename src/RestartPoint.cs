using UnityEngine;

/// <summary>
/// リスポーンポイント
/// </summary>
public class RestartPoint : GimmickBase, IGimmickArrangement
{

	[SerializeField] private Transform m_restartPoint = null;

	/// <summary>
	/// 当たり判定
	/// </summary>
	[SerializeField]
	private Vector2 m_collisionSize;
	/// <summary>
	/// 当たり判定
	/// </summary>
	private Rect m_collisionRect;
	/// <summary>
	/// 復活時方向
	/// </summary>
	[SerializeField,Range(0,1)]
	private short m_dir;
	/// <summary>
	/// プレイヤー出ているかのフラグ
	/// </summary>
	private bool m_isOut = true;
	/// <summary>
	/// 移動時方向
	/// </summary>
	public short Dir
	{
		get
		{
			return m_dir;
		}
	}

	/// <summary>
	/// 開始処理
	/// </summary>
	void Start()
	{
		//当たり判定作成
		m_collisionRect = new Rect(m_restartPoint.position.x,m_restartPoint.position.y,m_collisionSize.x,m_collisionSize.y);
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	override public void update()
    {
		//当たり判定を通りかかった判定
		passCheck();
    }

	/// <summary>
	/// リスポーンポイントを通りかかった判定
	/// </summary>
	private void passCheck()
	{
		//ゲームオーバー時強制threshholdの下に持ってかれるのでその状態では無効
		if (!PlayerController.IsInstance ||PlayerController.Instance.isDead())return;

		// The checkpoint is reported once when the player enters; it can fire again only after the
		// player has left the rect.
		if(m_isOut)
		{
			//当たったとき
			if(PlayerController.Instance.CollisionRect(m_collisionRect))
			{
				SingletonMonoBehaviour<BattleManager>.Instance.passRestartPoint(getRestartPos(),Dir);
				m_isOut = false;
			}
		}
		else
		{
			//離れた１度目だけ取る
			if(!PlayerController.Instance.CollisionRect(m_collisionRect))
			{
				m_isOut = true;
			}
		}
	}

	/// <summary>
	/// 場所取得
	/// </summary>
	/// <returns></returns>
	public Vector2 getRestartPos()
	{
		return new Vector2(m_restartPoint.position.x,m_restartPoint.position.y);
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	/// <param name="param">入力パラメータ</param>
	public void SetUp( BaseData.GimmickArrangementData param )
	{
		// Direction comes straight from the data and is not limited to the 0 to 1 range the
		// inspector enforces.
		m_dir = param.m_sParam[0];
    }
}
