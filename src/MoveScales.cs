using UnityEngine;

/// <summary>
/// 体重計ギミック
/// 条件を満たすと動く仕組み
/// </summary>
public class MoveScales : GimmickBase, IGimmickArrangement
{
	/// <summary>
	/// 体重計の状態
	/// 上と下があり、体重器の動きで状態が変わる
	/// </summary>
	private enum Dir : sbyte //!<体重計の状態
	{
		Up		= 1,	//!<上に行っているよ
		Down	= -1	//!<下に行っているよ
	}

	[SerializeField] private Dir	m_dir;				//!<体重計の状態
	[SerializeField] private float	m_movePower;		//!<移動パワー
	[SerializeField] private float	m_moveDistance;		//!<移動距離
	
	private Vector3					m_initPos;			//!<初期位置
	private Vector3					m_targetMovePos;	//!<移動目標位置
	
	// Use this for initialization
	void Start ()
	{
		// 初期位置を設定するだけ
		m_initPos	= transform.position;
		m_targetMovePos	= m_initPos;
	}
	
	/// <summary>
	/// 動かす
	/// </summary>
	public override void update()
	{
		move ();
		transform.position	= m_targetMovePos;
	}
	
	/// <summary>
	/// 体重計の移動を制御する
	/// </summary>
	private void move()
	{
		// 現在体重計の状態から判断してムーブ処理を進めるだけ
		m_targetMovePos	+= Vector3.up * ( (float)m_dir * m_movePower * Time.deltaTime );
		// Past the distance limit the scale jumps back to its start and the player is taken off it
		// first, so they are not carried along by the jump.
		if( m_moveDistance < Mathf.Abs( m_targetMovePos.y - m_initPos.y ) )
		{
			PlayerController.Instance.offGimmickCheck( transform );
			m_targetMovePos	= m_initPos;
		}
	}

	public void SetUp( BaseData.GimmickArrangementData param )
	{
		m_moveDistance	= Mathf.Abs( param.m_fParam[0] );
		m_movePower		= param.m_fParam[1];
		// The sign of fParam[0] sets the direction and its size the distance, e.g. -2 moves down
		// by 2.
		m_dir			= param.m_fParam[0] > 0 ? Dir.Up : Dir.Down;
	}
}
