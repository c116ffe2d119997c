using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 弾管理クラス生成
/// </summary>
public class BulletManager : SingletonMonoBehaviour<BulletManager>
{
	/// <summary>
	///! 弾の動作方法の列挙
	/// </summary>
	public enum ActionType
	{
		None = 0,				//!< 設定なし	
		Parabola = 1,			//!< 放物-
		Horizontal = 2,			//!< 水平
		Fall = 3,				//!< 落下
		Tracking = 4,			//!< 追従
		MovingToDirection = 5,	//!< 方向に移動
		Stay = 6,				//!< 静置
	}

	///	<summary>
	///	ターゲット種類ビットフラグ列挙
	///	</summary>
	[Flags]
	public enum TaegetType
	{
		None   = 0,
		Player = 1<<0,	//! プレイヤー
		Enemy  = 1<<1,	//! エネミー
		Bullet = 1<<2,	//! 弾
	}

	/// <summary>
	/// 初期化情報
	/// </summary>
	public struct Data
	{
		public ActionType		m_actionType;									//!< 行動種類
		/// <summary>
		/// Bit flags: Has* checks that every bit in the argument is set, while Is* requires an
		/// exact match. For example, Player|Enemy passes HasTargetType(Player) but fails
		/// IsTargetType(Player).
		/// </summary>
		private TaegetType		m_targetType;									//!< ターゲットの種類
		private TaegetType		m_hitToKillType;								//!< ターゲットに当たった場合に消えるか
		public float			m_speed;										//!< 移動速度
		public int				m_atk;											//!< 攻撃力
		public float			m_angle;										//!< 角度
		public int				m_addShotWaitFrame;								//!< 発射待ちのフレーム数
		public Vector3			m_priorStartPosition;							//!< 優先開始位置
		public Vector3			m_priorGoalPosition;							//!< 優先目標位置
		public int				m_addPriorStartFrame;							//!< 優先開始位置に掛けるフレーム数
		public bool				m_following;									//!< 追従フラグ
		public int				m_ownerId;										//!< 所持者ID
		public Action			m_hitAction;									//!< のちのヒット処理

		public void SetTargetType( TaegetType type ){
			this.m_targetType = type;
		}

		public void AddTargetType( TaegetType type ){
			this.m_targetType |= type;
		}

		public bool HasTargetType( TaegetType type ){
			return ((this.m_targetType&type) == type);
		}

		public bool IsTargetType( TaegetType type ){
			return (this.m_targetType == type);
		}

		public void SetHitToKillType( TaegetType type ){
			this.m_hitToKillType = type;
		}

		public void AddHitToKillType( TaegetType type ){
			this.m_hitToKillType |= type;
		}

		public bool HasHitToKillType( TaegetType type ){
			return ((this.m_hitToKillType&type) == type);
		}

		public bool IsHitToKillType( TaegetType type ){
			return (this.m_hitToKillType == type);
		}
	}

	/// <summary>
	/// Set through IsStop. Update skips while either this flag or m_inPose is true, so the two
	/// pauses are independent.
	/// </summary>
	private bool			m_stop;             //!< trueなら動作が停止.

	private List<Bullet>	m_bulletList;		//!< 生成されている弾のリスト

	/// <summary>
	/// 動作を止めているかどうか（ポーズ用）
	/// </summary>
	public bool IsStop{
		get{
			return this.m_stop;
		}

		set{
			this.m_stop = value;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Start()
	{
		this.m_bulletList = new List<Bullet>();
		this.m_inPose = false;
	}

	/// <summary>
	/// 弾の動作更新
	/// </summary>
	private void Update()
	{
		if (m_inPose) return;

		if( this.m_stop ){
			return;
		}

		// Index-based loop: an update that adds or removes bullets does not throw as foreach
		// would. A bullet removed mid-loop can cause the next one to be skipped for that frame.
		for( int i = 0; i < this.m_bulletList.Count; i++ ){
			this.m_bulletList[i].update();
		}
	}

	/// <summary>
	/// 管理用リストに弾を追加
	/// </summary>
	/// <param name="bullet">対象の弾.</param>
	public void Add( Bullet bullet )
	{
		// Duplicates are ignored, so a bullet is updated at most once per frame.
		if( this.m_bulletList.Contains( bullet ) == false ){
			this.m_bulletList.Add( bullet );
		}
	}

	/// <summary>
	/// 管理用リストから弾を除外
	/// </summary>
	/// <param name="bullet">対象の弾.</param>
	public void Remove( Bullet bullet )
	{
		if( this.m_bulletList.Contains( bullet ) ){
			this.m_bulletList.Remove( bullet );
		}
	}

	/// <summary>
	/// 弾の生成
	/// </summary>
	/// <returns>生成した弾</returns>
	/// <param name="id">弾のID</param>
	/// <param name="data">初期化データ</param>
	/// <param name="posision">初期位置</param>
	/// <param name="quaternion">初期角度</param>
	/// <param name="target">追跡ターゲット</param>
	public Bullet Create( int id, Data data, Vector3 posision, Quaternion quaternion, Transform target = null )
	{
		Bullet bullet = this.GetBullet( id, data, posision, quaternion );
		if( bullet == null ){
			return null;
		}

		bullet.Init( data, target );

		return bullet;
	}

	/// <summary>
	/// 弾の生成
	/// </summary>
	/// <returns>生成した弾</returns>
	/// <param name="id">弾のID</param>
	/// <param name="data">初期化データ</param>
	/// <param name="posision">初期位置</param>
	/// <param name="anlge">初期角度</param>
	/// <param name="target">追跡ターゲット</param>
	public Bullet Create( int id, Data data, Vector3 posision, float anlge, Transform target )
	{
		// The float angle is applied as a rotation about the X axis only.
		Bullet bullet = this.GetBullet( id, data, posision, Quaternion.Euler(new Vector3(anlge,0.0f,0.0f)) );
		if( bullet == null ){
			return null;
		}

		bullet.Init( data, target );

		return bullet;
	}

	/// <summary>
	/// 弾の生成
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="data">Data.</param>
	/// <param name="posision">Posision.</param>
	/// <param name="anlge">Anlge.</param>
	/// <param name="targetPosition">Target position.</param>
	public Bullet Create( int id, Data data, Vector3 posision, float anlge, Vector3 targetPosition )
	{
		Bullet bullet = this.GetBullet( id, data, posision, Quaternion.Euler(new Vector3(anlge,0.0f,0.0f)) );
		if( bullet == null ){
			return null;
		}

		bullet.Init( data, targetPosition );

		return bullet;

	}

	/// <summary>
	/// 弾の生成
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="data">Data.</param>
	/// <param name="posision">Posision.</param>
	/// <param name="quaternion">Quaternion.</param>
	/// <param name="targetPosition">Target position.</param>
	public Bullet Create( int id, Data data, Vector3 posision, Quaternion quaternion, Vector3 targetPosition )
	{
		Bullet bullet = this.GetBullet( id, data, posision, quaternion );
		if( bullet == null ){
			return null;
		}

		bullet.Init( data, targetPosition );

		return bullet;

	}

	/// <summary>
	/// 弾の生成
	/// </summary>
	/// <returns>生成した弾</returns>
	/// <param name="id">弾のID</param>
	/// <param name="data">初期化データ</param>
	/// <param name="parent">親</param>
	/// <param name="target">追跡ターゲット</param>
	public Bullet Create( int id, Data data, Transform parent, Transform target )
	{
		Bullet bullet = this.GetBullet( id, data, Vector3.zero, Quaternion.identity, parent );
		if( bullet == null ){
			return null;
		}

		// Bullets created under a parent are forced to follow it, whatever m_following the caller
		// passed. data is a copy, so the caller's struct is unchanged.
		data.m_following = true;

		bullet.Init( data, target );

		return bullet;
	}

	private Bullet GetBullet( int id, Data data, Vector3 posision, Quaternion quaternion, Transform parent = null )
	{
		// Returns null, with nothing instantiated, when the prefab manager does not exist yet or
		// the id has no prefab.
		if( SingletonMonoBehaviour<PrefabManager>.IsInstance == false ){
			return null;
		}
			
		GameObject bulletPrefab = SingletonMonoBehaviour<PrefabManager>.Instance.GetBulletPrefab( id );
		if (bulletPrefab == null) {
			return null;
		}

		GameObject bulletGO;
		// With a parent, posision is a local offset and the quaternion argument is ignored.
		// Without one, the bullet is placed in world space under this manager.
		if( parent != null ){
			bulletGO = GameObject.Instantiate( bulletPrefab, parent );
			bulletGO.transform.localPosition = posision;
		}else{
			bulletGO = GameObject.Instantiate( bulletPrefab, posision, quaternion, this.transform );
		}

		// Prefabs may be stored inactive, so the instance is activated before its components are
		// used.
		bulletGO.SetActive( true );

		GarraLix.AB.AssetBundleManager.FindShader( bulletGO );
		// Assumes the prefab has a Bullet component; without one, null is added to the list and
		// Update would throw.
		Bullet bullet = bulletGO.GetComponent<Bullet>();
		this.Add( bullet );

		return bullet;
	}

	/// <summary>
	/// 生成している弾の全破棄.
	/// </summary>
	public void DiscardAll()
	{
		// Bullet.Discard must not call Remove on this list while it is being enumerated, or the
		// foreach would throw.
		foreach( Bullet bullet in this.m_bulletList ){
			bullet.Discard();
		}

		this.m_bulletList.Clear();
	}
	private bool m_inPose;

	/// <summary>
	/// 一時停止の切り替え
	/// </summary>
	/// <param name="inPose"></param>
	public void Pose( bool inPose )
	{
		m_inPose = inPose;
	}
}
