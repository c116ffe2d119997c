/*
 * Drives a door whose sprite shrinks to open or grows to close, paired with a tread plate that
 * sinks under load and rises when cleared. Each frame, Update lets the plate drop disabled riders
 * and then calls weigh. weigh steps a small state machine in m_buttonState (0 waiting to sink, 1
 * sinking, 2 waiting while open, 3 rising) and moves the plate through movePlate. When the plate
 * bottoms out on a closed door, or tops out on an open one, movePlate sets m_eventInvokerWaitFlag,
 * and weigh queues doorOnceOpen or doorOnceClose on the EventInvoker once it is idle. SetUp must
 * run first, because it reads the layout and fixes the closed scale, the base positions and the
 * plate limits.
 */
using System.Collections;
using System.Collections.Generic;
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// 荷重で動くドア.
/// 
/// 
/// <para>外部からはOpen､Closeどちらかを呼ぶ</para>
/// <para>それだけではちゃんと開閉せず、更に荷重を乗っけて開閉させることがある</para>
/// </summary>
public class GravitySensorDoor : GimmickBase, IGimmickArrangement
{
	#region define
	/// <summary>
	/// These are values of m_mode; 0 means no transition is running.
	/// </summary>
	private const int OPEN_MODE	= 1;
	private const int CLOSE_MODE= 2;
	
	private readonly int OPEN_SE	= (int)SE_ID.ROOM_DOOR_IS_OPEN;
	private readonly int CLOSE_SE	= (int)SE_ID.ROOM_DOOR_IS_CLOSE;
	#endregion
	#region private member
	private short				m_dic;							//!<開閉方向。0=上下、1=左右

	[SerializeField]
	private SpriteRenderer 		m_sprite			= null;		//!<描画対象スプライト
	[SerializeField]
	private SpriteScaleAnimation m_anim				= null;		//!<演出用アニメーション
	
	[SerializeField]
	private float				m_openSec			= 1f;		//!<開閉するのにかかる秒数
	private Vector2				m_closeScale		= Vector2.one;//!<閉じたときのスケール。開くと縦横Yのスケールが0になる

	private byte				m_mode;							//!<状態モード。0=停止中、1=開き中、2=閉じ中
	/// <summary>
	/// -1 means no SE handle is held.
	/// </summary>
	private int					m_playSeId			= -1;		//!<鳴らしているSE
	
	private bool				m_isOpen;						//!<開いているか

	private Vector3				m_centorPosition;				//!<ドアの根元の位置
	private Vector3				m_centorPosition2;				//!<足場の根元の位置
	private float				m_up;							//!<ドアの高さの半分
	private bool				m_isHit;						//!<当たり判定

	
	[SerializeField]
	private GameObject			m_door				= null;		//!<ドア本体
	[SerializeField]
	private GravitySensorDoorTreadpot
								m_treadpot			= null;		//!<足場

	private float				m_treadpotInitPosY;				//!<足場の初期Y座標
	/// <summary>
	/// This is the rest height the plate rises back to in state 3. After an opening it becomes the
	/// pressed height plus m_posMinY, and after a closing it returns to m_treadpotInitPosY.
	/// </summary>
	private float				m_treadpotWarkPosY;				//!<足場の元の位置
	[SerializeField]
	private float				m_acceptableWeight	= 0.1f;		//!<反応する最低の荷重
	[SerializeField]
	private float				m_posMinY;						//!<足場の動く最低高度
	[SerializeField]
	private float				m_posMaxY;						//!<足場の動く最大高度
	private float				m_posMidY;						//!<開くときの停止位置

	[SerializeField]
	private float				m_movePower			= 2f;			//!<足場が動く力
	/// <summary>
	/// The camera position saved before the first opening's pan, so the return pan knows where to
	/// go.
	/// </summary>
	private Vector3				m_initCameraPos		= Vector3.zero;	//!<戦闘カメラの初期座標

	private bool				m_justOnceCameraMove;			//!<初期ドア開閉時、カメラ移動を行う
	private bool				m_buttonMove;					//!<ボタンの動き
	private byte				m_buttonState;					//!<ボタン状態。開くのか閉じるのか

	/// <summary>
	/// 1 asks weigh to queue a closing, 10 asks it to queue an opening, and 0 means nothing is
	/// pending.
	/// </summary>
	private int					m_eventInvokerWaitFlag;			//!<初期ドア開閉時、ドア開閉処理をイベントインボーカーで回すためのフラグ
	#endregion

	#region public member property
	#endregion

	#region private function
	// Use this for initialization
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
		// Weighing pauses while gimmicks are stopped, but the completion check below sits outside
		// this gate, so IsOpen can still turn true while doorOnceOpen has the stage frozen.
		if( SingletonMonoBehaviour<GimmickManager>.Instance.IsStop == false )
		{
			m_treadpot.update();
			weigh();
		}
		// With no transition running nothing below executes, so the door and plate are only
		// repositioned during a transition.
		if( m_mode == 0 )
		{
			return;
		}
		if( m_anim.IsEnd == true )
		{
			// When an opening finishes the plate sits at its pressed height, so the rest height
			// becomes that height plus m_posMinY.
			if( m_mode == OPEN_MODE )
			{
				m_isOpen			= true;
				m_treadpotWarkPosY	= m_treadpot.transform.localPosition.y + m_posMinY;
			}
			else if( m_mode == CLOSE_MODE )
			{
				// When a closing finishes the plate snaps back to its height from SetUp, and that
				// height becomes the rest height again.
				m_isOpen			= false;
				m_treadpot.transform.localPosition	= new Vector3( m_treadpot.transform.localPosition.x, m_treadpotInitPosY, m_treadpot.transform.localPosition.z );
				m_treadpotWarkPosY	= m_treadpot.transform.localPosition.y;
			}
			// The rest of the method still runs on this frame, using the final sprite size.
			m_mode				= 0;
			StopSe();
		}
		// val is the current sprite height as a fraction of the closed height: 1 when shut and 0
		// when fully open; a zero or negative height is forced to 0.
		float	val	= m_sprite.size.y / m_closeScale.y;

		if( m_sprite.size.y <= 0f )
		{
			val	= 0f;
		}
		float	x	= m_centorPosition.x;
		float	y	= m_centorPosition.y;
		float	z	= m_centorPosition.z;
		// The door shifts by half of the height it has lost. For a closed height of 4, m_up is 2;
		// at height 1, val is 0.25, so the shift is 2 - 0.5 = 1.5.
		if( m_dic == 0 )
		{
			y	+= m_up - m_up * val;
		}
		else
		{
			x	+= m_up - m_up * val;
		}
		m_door.transform.position = new Vector3( x, y, z );

		// 足場の位置更新
		x	= m_centorPosition2.x;
		// During a transition the plate is pinned to m_centorPosition2, which movePlate stores or
		// raises when it triggers the door.
		y	= m_centorPosition2.y;
		z	= m_centorPosition2.z;
		m_treadpot.transform.localPosition = new Vector3( x, y, z );
	}

	/// <summary>
	/// 荷重を見て､ドアの開閉処理を行うか判定
	/// </summary>
	private void weigh()
	{
		// Weight counts riders rather than mass, so a single rider is enough to start the plate
		// sinking.
		float	weight	= m_treadpot.Weight;
		if( m_buttonMove == false )
		{
			// IsOpen is also false during a transition, so state 0 can start sinking while the
			// door is still animating.
			if( m_buttonState == 0 && IsOpen() == false )
			{
				if( weight > 0.0f )
				{
					m_buttonMove	= true;
					m_buttonState	= 1;
				}
			}
			else if( m_buttonState == 2 && IsOpen() == true )
			{
				// An open door waits in state 2 until the plate is empty, and only then does the
				// plate start rising.
				if( weight <= 0.0f )
				{
					m_buttonMove	= true;
					m_buttonState	= 3;
				}
			}
		}
		else
		{
			// In state 1 the plate is passed as the lower plate, and it sinks to
			// m_treadpotWarkPosY - m_posMinY.
			if( m_buttonState == 1 )
			{
				Transform	trans1 = m_treadpot.transform;
				Transform	trans2 = null;

				movePlate( trans2, trans1, m_posMaxY, m_treadpotWarkPosY - m_posMinY );
			}
			else if( m_buttonState == 3 )
			{
				// In state 3 the plate is passed as the upper plate, and it rises back to
				// m_treadpotWarkPosY.
				Transform	trans1 = null;
				Transform	trans2 = m_treadpot.transform;

				movePlate( trans2, trans1, m_treadpotWarkPosY, m_posMidY );
			}
		}

		// Door actions wait until the EventInvoker has no running coroutine. The flag is cleared
		// before queuing, so each request is queued once.
		if( m_eventInvokerWaitFlag == 1 )
		{
			if( SingletonMonoBehaviour<EventInvoker>.Instance.IsActiveCoroutin() == false )
			{
				m_eventInvokerWaitFlag	= 0;
				SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineSerial( doorOnceClose() );
			}
		}
		else if( m_eventInvokerWaitFlag == 10 )
		{
			if( SingletonMonoBehaviour<EventInvoker>.Instance.IsActiveCoroutin() == false )
			{
				m_eventInvokerWaitFlag	= 0;
				// Only the first opening gets the camera event; later openings skip it.
				if( m_justOnceCameraMove == false )
				{
					m_justOnceCameraMove	= true;
					SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineSerial( doorOnceOpen( true ) );
				}
				else
				{
					SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineSerial( doorOnceOpen( false ) );
				}
			}
		}
	}

	/// <summary>
	/// Moves plateUp toward posMax and plateDown toward posMin at m_movePower units per second; a
	/// null transform skips that direction. On passing its limit the plate is clamped, m_buttonMove
	/// is cleared and the next state is set.
	/// </summary>
	private void movePlate( Transform plateUp, Transform plateDown, float posMax, float posMin )
	{
		if( plateUp != null )
		{
			// The rise is held while the door is fully closed.
			if( plateUp.localPosition.y < posMax - Mathf.Epsilon )
			{
				if( IsClose() == true )
				{
					return;
				}
				plateUp.localPosition	+= new Vector3( 0f, m_movePower * Time.deltaTime, 0f );
				if( posMax < plateUp.localPosition.y )
				{
					m_buttonMove			= false;
					m_buttonState			= 0;
					plateUp.localPosition	= new Vector3( plateUp.localPosition.x, posMax, plateUp.localPosition.z );
					// Only an already open door triggers a closing: the pinned plate height is
					// raised by m_posMinY, and flag 1 queues doorOnceClose.
					if( IsOpen() == true )
					{
						m_centorPosition2.y	+= m_posMinY;
						m_eventInvokerWaitFlag	= 1;
					}
				}
			}
		}
		if( plateDown != null )
		{
			// The sink is held while the door is fully open.
			if( posMin + Mathf.Epsilon < plateDown.localPosition.y )
			{
				if( IsOpen() == true )
				{
					return;
				}
				plateDown.localPosition	-= new Vector3( 0f, m_movePower * Time.deltaTime, 0f );
				if( plateDown.localPosition.y < posMin )
				{
					m_buttonMove			= false;
					m_buttonState			= 2;
					plateDown.localPosition	= new Vector3( plateDown.localPosition.x, posMin, plateDown.localPosition.z );
					// Only a fully closed door triggers an opening: the pressed position becomes
					// the pin used during the transition, and flag 10 queues doorOnceOpen.
					if( IsClose() == true )
					{
						m_centorPosition2		= m_treadpot.transform.localPosition;
						m_eventInvokerWaitFlag	= 10;
					}
				}
			}
		}
	}
	#endregion

	#region public function
	/// <summary>
	/// リスタート初期化
	/// </summary>
	public override void restart()
	{
		// Forces the open state at once, with no transition or sound.
		Open( true );
		m_isHit	= false;
	}

	public void	SetUp( BaseData.GimmickArrangementData data )
	{
		// sParam[0] chooses the axis; the value 1 turns the door 90 degrees, so Update shifts it
		// along x.
		m_dic		= data.m_sParam[0];

		if( m_dic == 1 )
		{
			m_door.transform.localEulerAngles	= new Vector3( 0f, 0f, 90f );
		}

		// fParam[0] and fParam[1] are the closed sprite width and height.
		m_closeScale	= new Vector2( data.m_fParam[0], data.m_fParam[1] );

		// There are sParam[1] entries of seven floats starting at fParam[2]: position x and y,
		// scale x and y, then Euler x, y and z. For i = 1 they are fParam[9..15]. Every entry is
		// written to the same plate, so the last entry is the one that stays.
		short	num	= data.m_sParam[1];
		for( int i = 0; i < num; ++i )
		{
			int	offset	= 2 + i * 7;
			Vector3	pos = new Vector3( data.m_fParam[offset + 0], data.m_fParam[offset + 1], 0f );
			Vector3	scale = new Vector3( data.m_fParam[offset + 2], data.m_fParam[offset + 3], 1f );
			Vector3	rot = new Vector3( data.m_fParam[offset + 4], data.m_fParam[offset + 5], data.m_fParam[offset + 6] );
			m_treadpot.transform.localPosition	= pos;
			m_treadpot.transform.localScale		= scale;
			m_treadpot.transform.localRotation	= Quaternion.Euler( rot );
		}

		// These are the bases that Update offsets from, so they must be captured after the layout
		// above has been applied.
		m_centorPosition	= m_door.transform.position;
		m_centorPosition2	= m_treadpot.transform.localPosition;

		m_treadpotInitPosY	= m_treadpot.transform.localPosition.y;
		m_treadpotWarkPosY	= m_treadpot.transform.localPosition.y;
		m_posMinY			= m_treadpot.GetComponent<BoxCollider2D>().size.y - 0.1f;
		m_posMaxY			= m_posMinY;
		m_up				= data.m_fParam[1] / 2f;

		// The door starts shut, with no transition or sound.
		Close( true );
	}

	/// <summary>
	/// 開いた状態にする
	/// </summary>
	/// <param name="flag">true:スケールを無視して強制的に開いた状態にする、false:過程付き</param>
	public void Open( bool flag = false )
	{
		if( m_anim == null )
		{
			return;
		}

		// The forced path sets m_mode to 0 and m_isOpen to true straight away, so Update has
		// nothing to complete.
		if( flag == true )
		{
			m_anim.SetAnimationParam( new Vector3( m_closeScale.x, 0f, 0f ), m_closeScale, m_openSec );
			m_mode = 0;
			m_isOpen = true;
		}
		else
		{
			// A request made during a running transition is ignored, so Close cannot interrupt an
			// opening and Open cannot interrupt a closing.
			if( m_mode != 0 )
			{
				return;
			}

			m_anim.SetAnimationParam( m_closeScale, new Vector3( m_closeScale.x, 0f, 0f ), m_openSec );
			m_sprite.size	= new Vector2( 0f, 0f );
			m_anim.ManualStart();
			m_mode		= OPEN_MODE;
			// m_isOpen stays false until Update sees the animation end, so IsOpen reports false
			// for the whole opening.
			m_isOpen	= false;
			PlaySe( OPEN_SE );
		}
			m_anim.ManualUpdate();
	}

	/// <summary>
	/// 閉じた状態にする
	/// </summary>
	/// <param name="flag">true:スケールを無視して強制的に閉じた状態にする、false:過程付き</param>
	public void Close( bool flag = false )
	{
		if( m_anim == null )
		{
			return;
		}
		// The forced path snaps to the closed state, with no sound.
		if( flag == true )
		{
			m_anim.SetAnimationParam( m_closeScale, new Vector3( m_closeScale.x, 0f, 0f ), m_openSec );
			m_mode		= 0;
			m_isOpen	= false;
		}
		else
		{
			if( m_mode != 0 )
			{
				return;
			}

			// Works like Open, except the scale grows from zero height back to the closed scale.
			m_anim.SetAnimationParam( new Vector3( m_closeScale.x, 0f, 0f ), m_closeScale, m_openSec );
			m_sprite.size	= new Vector2( 0f, 0f );
			m_anim.ManualStart();
			m_mode		= CLOSE_MODE;
			m_isOpen	= false;
			PlaySe( CLOSE_SE );
		}
			m_anim.ManualUpdate();
	}

	/// <summary>
	/// 閉じている状態かどうか
	/// </summary>
	/// <returns></returns>
	public bool IsClose()
	{
		// Both queries are false while m_mode is non-zero, so a door in mid-transition counts as
		// neither open nor closed.
		return m_isOpen == false && m_mode == 0;
	}

	/// <summary>
	/// 空いている状態かどうか
	/// </summary>
	/// <returns></returns>
	public bool IsOpen()
	{
		return m_isOpen == true && m_mode == 0;
	}

	/// <summary>
	/// SEの再生
	/// </summary>
	/// <param name="seId"></param>
	private void PlaySe( int seId )
	{
		// Stopping first means at most one SE handle from this door is held at a time.
		StopSe();
		m_playSeId = AudioManager.Instance.PlaySe( seId );
	}

	/// <summary>
	/// SEを止める
	/// </summary>
	private void StopSe()
	{
		if( m_playSeId != -1 )
		{
			AudioManager.Instance.StopSe( m_playSeId );
		}
		m_playSeId = -1;
	}

	/// <summary>
	/// ドアオープン処理
	/// </summary>
	/// <param name="firstTime">true:初回時はカメラまで移動</param>
	/// <returns></returns>
	private IEnumerator doorOnceOpen( bool firstTime )
	{
		yield return new WaitForSeconds( 0.2f );
		if( firstTime == true )
		{
			// On the first opening this freezes the player, gimmicks, enemies, effects, bullets,
			// camera follow and the battle timer. It then pans the camera to the door and opens
			// the door when the pan arrives.
			SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning	= true;
			PlayerController.Instance.FullStop();
			// ステージ、カメラを止める
			SingletonMonoBehaviour<GimmickManager>.Instance.IsStop	= true;
			SingletonMonoBehaviour<EnemyManager>.Instance.IsStop	= true;
			SingletonMonoBehaviour<EffectManager>.Instance.IsStop	= true;
			SingletonMonoBehaviour<BulletManager>.Instance.IsStop	= true;
			SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring	= false;
			SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop			= true;
			SingletonMonoBehaviour<BattleManager>.Instance.CountTime( false );
			m_initCameraPos		= SingletonMonoBehaviour<CameraManager>.Instance.transform.position;
			SingletonMonoBehaviour<CameraManager>.Instance.setEventMove( m_initCameraPos, m_door.transform.position, 1f, ()=>
			{
					Open( false );
				}
			);
			// ドアが開くまで待つ
			while( IsOpen() == false )
			{
				yield return null;
			}
			// Once the door is open, the camera pans back to its saved position and the callback
			// undoes every freeze made above.
			Vector3	cameraInitPos	= SingletonMonoBehaviour<CameraManager>.Instance.transform.position;
			SingletonMonoBehaviour<CameraManager>.Instance.setEventMove( cameraInitPos, m_initCameraPos, 1f, ()=>
			{
				SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = false;
				PlayerController.Instance.ResumeFromFullStop();
				// ステージも再始動
				SingletonMonoBehaviour<GimmickManager>.Instance.IsStop	= false;
				SingletonMonoBehaviour<EnemyManager>.Instance.IsStop	= false;
				SingletonMonoBehaviour<EffectManager>.Instance.IsStop	= false;
				SingletonMonoBehaviour<BulletManager>.Instance.IsStop	= false;
				SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = true;
				SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop			= false;
				SingletonMonoBehaviour<BattleManager>.Instance.CountTime( true );
				}
			);
		}
		else
		{
			// Later openings just open the door after the 0.2-second delay.
			Open( false );
		}
	}

	private IEnumerator doorOnceClose()
	{
		// Closing never has a camera event; it runs 0.2 seconds after being queued.
		yield return new WaitForSeconds( 0.2f );
		Close( false );
	}
	#endregion
}
