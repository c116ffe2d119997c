/*
 * Keeps a 2D camera on the player within the stage's grid of floor cells and dispatches the timed
 * effects. init stores the player that following and stage clamping read, places the camera, pulls
 * it into the current cell with offsetInit and clears all effect state. Each update either follows
 * the player or runs the primary effect step, then any secondary step. moveCheckOutStage projects
 * the screen's corners and edge midpoints into the world and asks StageFloorDB which stay inside
 * the stage. It then pushes the target back from any side that would leave, using the getFloor
 * cell bounds and the isInStageDispArea diagonal tests.
 */
using UnityEngine;
using GarraLix;

public partial class CameraManager : SingletonMonoBehaviour<CameraManager> {

	//----------------------------.
	//	Unity
	//----------------------------.
	public override void awake() {
		// The normal shake amplitude is vertical only; its x is always 0.
		m_eventShakeCameraMoveNormal = new Vector2( 0.0f, m_eventShakeCameraMoveNormalY );
	}

	//----------------------------.
	//	Field
	//----------------------------.
	[SerializeField]
	private Camera m_targetCamera;
	public Camera TargetCamara { get { return m_targetCamera; } }

	/// <summary>
	/// Dead-zone half size: the camera moves on an axis only while the player's offset exceeds
	/// this.
	/// </summary>
	[SerializeField]
	private Vector2 m_moveCameraDisctance;
	/// <summary>
	/// Hard limit on the player's distance from the camera on each axis; beyond it,
	/// moveFollowPlayer snaps the camera to the limit.
	/// </summary>
	[SerializeField]
	private Vector2 m_forceMoveCameraDisctance;

	/// <summary>
	/// Added to the camera position only when measuring the dead-zone distance, not for the hard
	/// limit.
	/// </summary>
	[SerializeField]
	private Vector3 m_cameraOffset;

	/// <summary>
	/// Added once to the player position when init or TargetCameraPositionPlayer places the camera.
	/// </summary>
	[SerializeField]
	private Vector3 m_cameraInitOffset;

	private PlayerController m_player;

	/// <summary>
	/// Height-to-width ratio of one floor cell, the slope used by the diagonal tests; a 20 by 10
	/// cell gives 0.5.
	/// </summary>
	private float m_floorTan;

	private Vector3 m_addCamaraOffset = Vector3.zero;
	/// <summary>
	/// Stored as Vector3 but exposed as Vector2, so a set value always has z 0. It shifts both the
	/// dead-zone target and the hard-limit target.
	/// </summary>
	public Vector2 AddCameraOffset {
		get { return m_addCamaraOffset; }
		set { m_addCamaraOffset = value; }
	}

	private Vector3 m_addCamaraOffsetWeakOnly = Vector3.zero;
	/// <summary>
	/// Shifts only the dead-zone target, not the hard limit.
	/// </summary>
	public Vector2 AddCameraOffsetWeakOnly {
		get { return m_addCamaraOffsetWeakOnly; }
		set { m_addCamaraOffsetWeakOnly = value; }
	}

	public AfterImage AfterImage {
		get { return m_afterImage; }
	}

	//----------------------------.
	//	Function
	//----------------------------.
	public void init( PlayerController player ) {

		// m_player must be set before offsetInit, which reads the player's depth.
		m_isLock = false;
		m_player = player;
		m_targetCamera.transform.position = new Vector3( player.transform.position.x, player.transform.position.y, m_targetCamera.transform.position.z ) + m_cameraInitOffset;
		offsetInit();
		// The casts make the ratio a floating-point division.
		m_floorTan = ( float )( StageFloorDB.FLOOR_ONE_HEIGHT ) / ( float )( StageFloorDB.FLOOR_ONE_WIDTH );
		m_eventIsMoveStart = false;
		m_eventState = EventState.None;
		m_eventState2 = EventState.None;
		m_eventAction = null;
		m_eventAction2 = null;
		m_isMoveFollowPlayerEventDuring = true;
		m_isMoveFollowPlayerStop = false;
	}

	//----
	// 初期のオフセット調整
	private void offsetInit() {

		// Pushes the view inside the floor cell under the camera centre: vertically first, then
		// horizontally, with the vertical shift already applied. Screen y Screen.height is the
		// upper edge in Unity screen space, so the points named Bottom are the upper corners. Each
		// shift is clamped to one direction: floor top 10 and upper corner y 12 moves the camera
		// by -2, while a corner already below the top gives 0.
		if( StageFloorDB.Instance != null ) {

			float playerZ = m_player.Player.transform.position.z;
			float easyChallengeInvalidRange = 0.0f;
			// easyChallengeInvalidRange is 0 here, so the points are the exact screen corners,
			// with the player's z added to their depth.
			Vector3 cameraPointLeftBottom = m_targetCamera.ScreenToWorldPoint( new Vector3( 0, Screen.height, 0 ) ) + new Vector3( easyChallengeInvalidRange, -easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointLeftTop = m_targetCamera.ScreenToWorldPoint( new Vector3( 0, 0, 0 ) ) + new Vector3( easyChallengeInvalidRange, easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointRightBottom = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height, 0 ) ) + new Vector3( -easyChallengeInvalidRange, -easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointRightTop = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width, 0, 0 ) ) + new Vector3( -easyChallengeInvalidRange, easyChallengeInvalidRange, playerZ );

			Vector3 moveOffset = Vector3.zero;
			float floorCenterY = getFloorCenterY( m_targetCamera.transform );
			float floorCenterX = getFloorCenterX( m_targetCamera.transform );
			float floorTop = getFloorTop( floorCenterY );
			float floorBottom = getFloorBottom( floorCenterY );
			float floorLeft = getFloorLeft( floorCenterX );
			float floorRight = getFloorRight( floorCenterX );

			if( !StageFloorDB.Instance.InStageArea( cameraPointLeftBottom + moveOffset ) &&
				!StageFloorDB.Instance.InStageArea( cameraPointRightBottom + moveOffset ) ) {

				moveOffset += new Vector3( 0, Mathf.Clamp( floorTop - cameraPointLeftBottom.y, float.NegativeInfinity, 0.0f ), 0 );
			}
			else if( !StageFloorDB.Instance.InStageArea( cameraPointLeftTop + moveOffset ) &&
				!StageFloorDB.Instance.InStageArea( cameraPointRightTop + moveOffset ) ) {

				moveOffset += new Vector3( 0, Mathf.Clamp( floorBottom - cameraPointLeftTop.y, 0.0f, float.PositiveInfinity ), 0 );
			}

			if( !StageFloorDB.Instance.InStageArea( cameraPointLeftBottom + moveOffset ) &&
				!StageFloorDB.Instance.InStageArea( cameraPointLeftTop + moveOffset ) ) {

				moveOffset += new Vector3( Mathf.Clamp( floorLeft - cameraPointLeftBottom.x, 0.0f, float.PositiveInfinity ), 0, 0 );
			}
			else if( !StageFloorDB.Instance.InStageArea( cameraPointRightBottom + moveOffset ) &&
				!StageFloorDB.Instance.InStageArea( cameraPointRightTop + moveOffset ) ) {

				moveOffset += new Vector3( Mathf.Clamp( floorRight - cameraPointRightBottom.x, float.NegativeInfinity, 0.0f ), 0, 0 );
			}

			m_targetCamera.transform.position += moveOffset;
		}
	}

	//----------------------------.
	//	-> Getter
	//----------------------------.
	//-----.
	// クエリ座標から所属するクエリの中央座標を取得する
	private float getFloorCenterX( Transform trans ) {
		return getFloorCenterX( trans.position.x );
	}
	private float getFloorCenterX( Vector3 pos ) {
		return getFloorCenterX( pos.x );
	}
	/// <summary>
	/// Cell centre from the cell index: index 2 with width 20 gives 2*20 + 10 = 50.
	/// </summary>
	private float getFloorCenterX( float posX ) {
		return ( ( int )StageFloorDB.GetFloorIndexX( posX )*StageFloorDB.FLOOR_ONE_WIDTH ) + StageFloorDB.FLOOR_ONE_WIDTH/2;
	}
	//.....
	// クエリ座標から所属するクエリの中央座標を取得する
	private float getFloorCenterY( Transform trans ) {
		return getFloorCenterY( trans.position.y );
	}
	private float getFloorCenterY( Vector3 pos ) {
		return getFloorCenterY( pos.y );
	}
	private float getFloorCenterY( float posY ) {
		// Cells are indexed from the top of the stage downward while world y grows upward: with
		// FLOOR_HEIGHT 3 and cell height 10, index 0 is centred at 25 and index 2 at 5.
		return ( StageFloorDB.FLOOR_ONE_HEIGHT*StageFloorDB.FLOOR_HEIGHT ) - ( ( int )StageFloorDB.GetFloorIndexY( posY )*StageFloorDB.FLOOR_ONE_HEIGHT ) - StageFloorDB.FLOOR_ONE_HEIGHT/2;
	}
	//.....
	private float getFloorTop( float floorCenterY ){
		// Each cell edge lies half a cell from the centre.
		return floorCenterY + StageFloorDB.FLOOR_ONE_HEIGHT/2;
	}
	private float getFloorBottom( float floorCenterY ) {
		return floorCenterY - StageFloorDB.FLOOR_ONE_HEIGHT/2;
	}
	private float getFloorLeft( float floorCenterX ) {
		return floorCenterX - StageFloorDB.FLOOR_ONE_WIDTH/2;
	}
	private float getFloorRight( float floorCenterX ) {
		return floorCenterX + StageFloorDB.FLOOR_ONE_WIDTH/2;
	}

	//----------------------------.
	// 更新
	public void update() {

		// Without a camera nothing runs, not even the after-image update.
		if( m_targetCamera == null ) {

			return;
		}

		m_afterImage.update();

		//-----.
		// イベント処理
		if( m_eventState == EventState.None ) {

			// Following is skipped only while EventManager reports an event and
			// m_isMoveFollowPlayerEventDuring is false.
			if( !EventManager.IsInstance ||
				 !EventManager.Instance.IsEvent ||
				 m_isMoveFollowPlayerEventDuring ) {

				// プレイヤー追従
				moveFollowPlayer();
			}
		}
		else {

			// シナリオを使わない演出のシェイクはプレイヤー追従を受け付ける
			if( isEventShakeNotScrpit() ) {

				moveFollowPlayer();
				// Capturing the base again after following makes the shake swing around the moving
				// follow position instead of a fixed spot.
				m_eventShakeCameraPosBase = m_targetCamera.transform.position;
			}

			// A null primary step returns here, so the secondary step is skipped for that frame.
			if( m_eventAction == null ) {

				return;
			}

			m_eventAction();
		}
		//-----.
		// イベント2
		if( m_eventState2 != EventState.None ) {

			m_eventAction2();
		}
	}

	//----
	// シナリオを使わない演出のシェイクかどうか
	private bool isEventShakeNotScrpit() {

		return !( EventManager.IsInstance &&
					 EventManager.Instance.IsEvent ) &&
				 m_eventState == EventState.Shake;
	}

	//-----.
	// プレイヤーを追従する
	private void moveFollowPlayer() {

		// Moves in three stages. Outside the dead zone an axis closes deltaTime of its gap per
		// frame, so a gap of 5 at deltaTime 0.02 moves 0.1. The hard limit then snaps an axis to
		// exactly m_forceMoveCameraDisctance from the target, and moveCheckOutStage keeps the view
		// in the stage. A lock or a follow stop leaves the camera in place.
		if( m_player == null ) {

			return;
		}

		if( m_isMoveFollowPlayerStop || m_isLock ) {

			return;
		}

		Vector3 moveToPos = m_targetCamera.transform.position;

		// The weak-only offset and m_cameraOffset enter only this dead-zone distance.
		var distance = m_player.PlayerCenterPos + m_addCamaraOffset + m_addCamaraOffsetWeakOnly - ( m_targetCamera.transform.position + m_cameraOffset );

		//-----.
		// 水平方向移動距離超過
		if( m_moveCameraDisctance.x < distance.x  ||
			 distance.x < (-m_moveCameraDisctance.x) ) {

			moveToPos += new Vector3( distance.x * Time.deltaTime, 0, 0 );
		}

		//-----.
		// 垂直方向移動距離超過
		if( m_moveCameraDisctance.y < distance.y ||
			 distance.y < ( -m_moveCameraDisctance.y ) ) {

			moveToPos += new Vector3( 0, distance.y * Time.deltaTime, 0 );
		}

		// Measured from the already moved position, so the limit applies after this frame's
		// smoothing.
		var forceDistance = m_player.PlayerCenterPos + m_addCamaraOffset - moveToPos;

		//-----.
		// カメラオフセットが強制移動距離を超過した場合、強制移動処理
		if( m_forceMoveCameraDisctance.x < forceDistance.x ||
			 forceDistance.x < ( -m_forceMoveCameraDisctance.x ) ) {

			// Places the camera at the limit on the player's side: with limit 8 and a gap of +10,
			// camera x becomes target x minus 8.
			moveToPos.x = m_player.PlayerCenterPos.x + m_addCamaraOffset.x + ( ( 0.0f < forceDistance.x ? -1 : 1 )*m_forceMoveCameraDisctance.x );
		}

		if( m_forceMoveCameraDisctance.y < forceDistance.y ||
			 forceDistance.y < ( -m_forceMoveCameraDisctance.y ) ) {

			moveToPos.y = m_player.PlayerCenterPos.y + m_addCamaraOffset.y + ( ( 0.0f < forceDistance.y ? -1 : 1 )*m_forceMoveCameraDisctance.y );
		}

		//-----.
		// ステージ外検知カメラ位置補正処理
		moveCheckOutStage( moveToPos );
	}

	//-----.
	// カメラ移動位置のステージ外に移動を強制する
	private int moveCheckOutStage( Vector3 targetPos, bool isClampMovePower = true ) {

		// Returns which axes the clamp acted on: 0 none, 1 horizontal only, 2 vertical only, 3
		// both; moveStart reads it. Without a StageFloorDB instance the target is applied
		// unchanged with 0.
		int ret = 0;
		if( m_isMoveFollowPlayerStop ) {

			// While following is stopped, the stage bounds are ignored.
			m_targetCamera.transform.position = targetPos;
			return ret;
		}

		if( StageFloorDB.Instance != null ) {

			float playerZ = m_player.Player.transform.position.z;
			float easyChallengeInvalidRange = 0.0f;
			// Screen y Screen.height is the upper edge in Unity screen space, so the Bottom-named
			// corners are the upper ones and the Top-named corners the lower ones, while the
			// Middle names match their actual edges.
			Vector3 cameraPointLeftBottom = m_targetCamera.ScreenToWorldPoint( new Vector3( 0, Screen.height, 0 ) ) + new Vector3( easyChallengeInvalidRange, -easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointLeftTop = m_targetCamera.ScreenToWorldPoint( new Vector3( 0, 0, 0 ) ) + new Vector3( easyChallengeInvalidRange, easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointRightBottom = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height, 0 ) ) + new Vector3( -easyChallengeInvalidRange, -easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointRightTop = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width, 0, 0 ) ) + new Vector3( -easyChallengeInvalidRange, easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointMiddleTop = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width / 2f, Screen.height, 0 ) ) + new Vector3( 0, -easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointMiddleBottom = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width / 2f, 0, 0 ) ) + new Vector3( 0, easyChallengeInvalidRange, playerZ );
			Vector3 cameraPointMiddleRight = m_targetCamera.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height / 2f, 0 ) ) + new Vector3( -easyChallengeInvalidRange, 0, playerZ );
			Vector3 cameraPointMiddleLeft = m_targetCamera.ScreenToWorldPoint( new Vector3( 0, Screen.height / 2f, 0 ) ) + new Vector3( easyChallengeInvalidRange, 0, playerZ );

			//-----.
			// リバース時は処理が上下左右逆になるように調整
			if( m_eventState2 == EventState.Reverse ) {

				// Under reverse, each point is swapped with its opposite, so the per-side tests
				// below stay aimed at the same world side.
				var swapPos = cameraPointLeftBottom;
				cameraPointLeftBottom = cameraPointRightTop;
				cameraPointRightTop = swapPos;

				swapPos = cameraPointLeftTop;
				cameraPointLeftTop = cameraPointRightBottom;
				cameraPointRightBottom = swapPos;

				swapPos = cameraPointMiddleTop;
				cameraPointMiddleTop = cameraPointMiddleBottom;
				cameraPointMiddleBottom = swapPos;

				swapPos = cameraPointMiddleLeft;
				cameraPointMiddleLeft = cameraPointMiddleRight;
				cameraPointMiddleRight = swapPos;
			}

			var targetMoveDist = targetPos - m_targetCamera.transform.position;
			// Corners are tested shifted by the pending move; midpoints are tested that way and
			// also shifted as if the camera were centred on the player.
			bool inLeftBottom = StageFloorDB.Instance.InStageArea( cameraPointLeftBottom + targetMoveDist );
			bool inLeftTop = StageFloorDB.Instance.InStageArea( cameraPointLeftTop + targetMoveDist );
			bool inRightBottom = StageFloorDB.Instance.InStageArea( cameraPointRightBottom + targetMoveDist );
			bool inRightTop = StageFloorDB.Instance.InStageArea( cameraPointRightTop + targetMoveDist );
			bool inMiddleTop = StageFloorDB.Instance.InStageArea( cameraPointMiddleTop + targetMoveDist );
			bool inMiddleBottom = StageFloorDB.Instance.InStageArea( cameraPointMiddleBottom + targetMoveDist );
			bool inMiddleRight = StageFloorDB.Instance.InStageArea( cameraPointMiddleRight + targetMoveDist );
			bool inMiddleLeft = StageFloorDB.Instance.InStageArea( cameraPointMiddleLeft + targetMoveDist );
			var playerDist = m_player.PlayerCenterPos - m_targetCamera.transform.position;
			bool inPlayerMiddleTop = StageFloorDB.Instance.InStageArea( cameraPointMiddleTop + playerDist );
			bool inPlayerMiddleBottom = StageFloorDB.Instance.InStageArea( cameraPointMiddleBottom + playerDist );
			bool inPlayerMiddleRight = StageFloorDB.Instance.InStageArea( cameraPointMiddleRight + playerDist );
			bool inPlayerMiddleLeft = StageFloorDB.Instance.InStageArea( cameraPointMiddleLeft + playerDist );

			int stateTop = 0;
			int stateBottom = 0;
			int stateRight = 0;
			int stateLeft = 0;
			Vector3 floorCenterTop = Vector3.zero;
			Vector3 floorCenterBottom = Vector3.zero;
			Vector3 floorCenterRight = Vector3.zero;
			Vector3 floorCenterLeft = Vector3.zero;

			// The upper edge is blocked when both upper corners would leave the stage, or when the
			// upper midpoint is outside both after the move and when centred on the player.
			// Otherwise, if one upper corner leaves while its side midpoint stays inside, the
			// diagonal test may nudge the target along the cell's sloped boundary.
			if( ( !inLeftBottom && !inRightBottom ) || // ステージ外判定
				 ( !inMiddleTop && !inPlayerMiddleTop ) ) { // プレイヤー位置補正版判定

				stateTop = 1;
				floorCenterTop = m_targetCamera.transform.position;
			}
			else {

				Vector3 posDistance = Vector3.zero;
				if( !inRightBottom && ( inMiddleRight || inPlayerMiddleRight ) ) {

					if( !isInStageDispAreaRightTop( cameraPointRightBottom + targetMoveDist, out posDistance ) ) {

						targetPos += posDistance;
					}
				}
				else if( !inLeftBottom && ( inMiddleLeft || inPlayerMiddleLeft ) ) {

					if( !isInStageDispAreaLeftTop( cameraPointLeftBottom + targetMoveDist, out posDistance ) ) {

						targetPos += posDistance;
					}
				}
			}

			// Same test for the lower edge, using the lower corners and the lower midpoint.
			if( ( !inLeftTop && !inRightTop ) ||
				 ( !inMiddleBottom && !inPlayerMiddleBottom ) ) {

				stateBottom = 1;
				floorCenterBottom = m_targetCamera.transform.position;
			}
			else {

				Vector3 posDistance = Vector3.zero;
				if( !inRightTop && ( inMiddleRight || inPlayerMiddleRight ) ) {

					if( !isInStageDispAreaRightBottom( cameraPointRightTop + targetMoveDist, out posDistance ) ) {

						targetPos += posDistance;
					}
				}
				else if( !inLeftTop && ( inMiddleLeft || inPlayerMiddleLeft ) ) {

					if( !isInStageDispAreaLeftBottom( cameraPointLeftTop + targetMoveDist, out posDistance ) ) {

						targetPos += posDistance;
					}
				}
			}

			// A left edge out of the stage sets stateRight, which pushes the target rightward;
			// stateLeft below handles the right edge and pushes leftward.
			if( ( !inLeftBottom && !inLeftTop ) ||
				 ( !inMiddleLeft && !inPlayerMiddleLeft ) ) {

				stateRight = 1;
				floorCenterRight = m_targetCamera.transform.position;
			}

			if( ( !inRightBottom && !inRightTop )||
				 ( !inMiddleRight && !inPlayerMiddleRight ) ) {

				stateLeft = 1;
				floorCenterLeft = m_targetCamera.transform.position;
			}

			// Recomputed so diagonal nudges count toward the push-back step. The step is at least
			// deltaTime per axis: a move of 0.003 at deltaTime 0.02 uses 0.02.
			targetMoveDist = targetPos - m_targetCamera.transform.position;
			float clampDeltaTime = Time.deltaTime;
			Vector2 adjMove = new Vector2(
				clampDeltaTime < Mathf.Abs( targetMoveDist.x ) ? Mathf.Abs( targetMoveDist.x ) : clampDeltaTime,
				clampDeltaTime < Mathf.Abs( targetMoveDist.y ) ? Mathf.Abs( targetMoveDist.y ) : clampDeltaTime
			);

			// middleYDist is half the visible width and middleXDist half the visible height; the
			// clamps below stop the push-back where the view edge meets the edge of the camera's
			// current cell.
			var middleYDist = ( cameraPointMiddleRight.x - cameraPointMiddleLeft.x ) / 2 + easyChallengeInvalidRange;
			var middleXDist = ( cameraPointMiddleTop.y - cameraPointMiddleBottom.y ) / 2 + easyChallengeInvalidRange;
			if( stateTop == 1 ) {

				// Moves the target down by adjMove.y, but never below the position where the upper
				// view edge sits on the cell top: with cell top 10 and half height 3, target 7.2
				// with step 0.5 gives 7, while target 8.5 gives 8.
				targetPos = new Vector3( targetPos.x, Mathf.Clamp( targetPos.y + ( -adjMove.y ), getFloorTop( getFloorCenterY( floorCenterTop ) ) - middleXDist, float.PositiveInfinity ), targetPos.z );
			}

			if( stateBottom == 1 ) {

				targetPos = new Vector3( targetPos.x, Mathf.Clamp( targetPos.y + adjMove.y, float.NegativeInfinity, getFloorBottom( getFloorCenterY( floorCenterBottom ) ) + middleXDist ), targetPos.z );
			}

			if( stateRight == 1 ) {

				targetPos = new Vector3( Mathf.Clamp( targetPos.x + adjMove.x, getFloorLeft( getFloorCenterX( floorCenterRight ) ) + middleYDist, float.PositiveInfinity ), targetPos.y, targetPos.z );
			}

			if( stateLeft == 1 ) {

				targetPos = new Vector3( Mathf.Clamp( targetPos.x - adjMove.x, float.NegativeInfinity, getFloorRight( getFloorCenterX( floorCenterLeft ) ) - middleYDist ), targetPos.y, targetPos.z );
			}
			
			// クエリ跨ぎ時に高速度移動になるので制限を加える
			if( isClampMovePower ) { // イベント中の場合は制限しない

				// Caps the per-frame step at 20 units per second on each axis, which is 0.32 at
				// deltaTime 0.016.
				var dist = targetPos - m_targetCamera.transform.position;
				var addRange = 20.0f*Time.deltaTime;
				targetPos = m_targetCamera.transform.position + new Vector3( Mathf.Clamp( dist.x, -addRange, addRange ), Mathf.Clamp( dist.y, -addRange, addRange ), 0.0f );
			}

			bool hitOneOfYState = stateTop == 1 || stateBottom == 1;
			bool hitOneOfXState = stateRight == 1 || stateLeft == 1;
			ret = ( hitOneOfXState && hitOneOfYState ) ? 3 : ( hitOneOfYState ) ? 2 : ( hitOneOfXState ) ? 1 : 0;
		}

		m_targetCamera.transform.position = targetPos;
		return ret;
	}

	//-----.
	private bool isInStageDispAreaLeftTop( Vector2 point, out Vector3 offsetPos ) {

		// Works relative to the bottom centre of the cell holding point. x + y/m_floorTan is
		// constant along lines of slope -m_floorTan, so half of it, clamped to the cell width,
		// gives where that line through point meets the slope m_floorTan line from the origin.
		// Left of the centre or in the upper half, that axis is not corrected. Returns true when
		// point lies right of and below the crossing; otherwise offsetPos moves it onto the
		// crossing. In a 20 by 10 cell, local (2, 3) crosses at (4, 2) and returns false with
		// offset (2, -1).
		float floorCenterX = getFloorCenterX( point );
		float floorCenterY = getFloorCenterY( point );
		var moveWorldCenter = new Vector2( floorCenterX, getFloorBottom( floorCenterY ) );
		var localPosition = ( point - moveWorldCenter );
		Vector2 circleCross = new Vector2( Mathf.Clamp( getFloorDispPointX( localPosition.y ) + localPosition.x, 0, ( float )StageFloorDB.FLOOR_ONE_WIDTH ), Mathf.Clamp( localPosition.y + getFloorDispPointY( localPosition.x ), 0, ( float )StageFloorDB.FLOOR_ONE_HEIGHT ) )/2;
		circleCross = new Vector2(
			( localPosition.x <= 0 ) ? localPosition.x : circleCross.x,
			( StageFloorDB.FLOOR_ONE_HEIGHT/2f <= localPosition.y ) ? localPosition.y : circleCross.y
		);

		offsetPos = circleCross - localPosition;
		return circleCross.x <= localPosition.x && localPosition.y <= circleCross.y;
	}
	private bool isInStageDispAreaLeftBottom( Vector2 point, out Vector3 offsetPos ) {

		// Mirror of isInStageDispAreaLeftTop about the horizontal: it works from the cell's top
		// centre along the line of slope -m_floorTan and returns true when point lies right of and
		// above the crossing.
		float floorCenterX = getFloorCenterX( point );
		float floorCenterY = getFloorCenterY( point );
		var moveWorldCenter = new Vector2( floorCenterX, getFloorTop( floorCenterY ) );
		var localPosition = ( point - moveWorldCenter );
		Vector2 circleCross = new Vector2( Mathf.Clamp( -getFloorDispPointX( localPosition.y ) + localPosition.x, 0, ( float )StageFloorDB.FLOOR_ONE_WIDTH ), Mathf.Clamp( localPosition.y + -getFloorDispPointY( localPosition.x ), -( float )StageFloorDB.FLOOR_ONE_HEIGHT, 0 ) )/2;
		circleCross = new Vector2(
			( localPosition.x <= 0 ) ? localPosition.x : circleCross.x,
			( localPosition.y <= (-(StageFloorDB.FLOOR_ONE_HEIGHT/2f)) ) ? localPosition.y : circleCross.y
		);

		offsetPos = circleCross - localPosition;
		return circleCross.x <= localPosition.x && circleCross.y <= localPosition.y;
	}
	private bool isInStageDispAreaRightTop( Vector2 point, out Vector3 offsetPos ) {

		// Mirror of isInStageDispAreaLeftTop about the vertical: it works from the bottom centre
		// along the line of slope -m_floorTan going left and returns true when point lies left of
		// and below the crossing.
		float floorCenterX = getFloorCenterX( point );
		float floorCenterY = getFloorCenterY( point );
		var moveWorldCenter = new Vector2( floorCenterX, getFloorBottom( floorCenterY ) );
		var localPosition = ( point - moveWorldCenter );
		Vector2 circleCross = new Vector2( Mathf.Clamp( -getFloorDispPointX( localPosition.y ) + localPosition.x, -( float )StageFloorDB.FLOOR_ONE_WIDTH, 0 ), Mathf.Clamp( localPosition.y + -getFloorDispPointY( localPosition.x ), 0, ( float )StageFloorDB.FLOOR_ONE_HEIGHT ) )/2;
		circleCross = new Vector2(
			( 0 <= localPosition.x ) ? localPosition.x : circleCross.x,
			( StageFloorDB.FLOOR_ONE_HEIGHT/2f <= localPosition.y ) ? localPosition.y : circleCross.y
		);

		offsetPos = circleCross - localPosition;
		return localPosition.x <= circleCross.x && localPosition.y <= circleCross.y;
	}
	private bool isInStageDispAreaRightBottom( Vector2 point, out Vector3 offsetPos ) {

		// Both mirrors combined: it works from the top centre along the line of slope m_floorTan
		// going left and down and returns true when point lies left of and above the crossing.
		float floorCenterX = getFloorCenterX( point );
		float floorCenterY = getFloorCenterY( point );
		var moveWorldCenter = new Vector2( floorCenterX, getFloorTop( floorCenterY ) );
		var localPosition = ( point - moveWorldCenter );
		Vector2 circleCross = new Vector2( Mathf.Clamp( getFloorDispPointX( localPosition.y ) + localPosition.x, -( float )StageFloorDB.FLOOR_ONE_WIDTH, 0 ), Mathf.Clamp( localPosition.y + getFloorDispPointY( localPosition.x ), -( float )StageFloorDB.FLOOR_ONE_HEIGHT, 0 ) )/2;
		circleCross = new Vector2(
			( 0 <= localPosition.x ) ? localPosition.x : circleCross.x,
			( localPosition.y <= ( -( StageFloorDB.FLOOR_ONE_HEIGHT/2f ) ) ) ? localPosition.y : circleCross.y
		);

		offsetPos = circleCross - localPosition;
		return localPosition.x <= circleCross.x && circleCross.y <= localPosition.y;
	}
	//----
	private float getFloorDispPointY( float x ) {

		// Converts along the cell slope: a horizontal distance to the matching rise here, and a
		// rise back to a distance below.
		return x*m_floorTan;
	}
	private float getFloorDispPointX( float y ) {

		return y/m_floorTan;
	}
		
	//----------------------------.
	// イベント封止
	private void eventStart( EventState state, System.Action callback ) {

		// Replaces whatever the primary slot held; a previous callback is dropped without being
		// called.
		m_eventState = state;
		m_eventCallback = callback;
	}
	private void eventStart2( EventState state, System.Action callback ) {

		m_eventState2 = state;
		m_eventCallback2 = callback;
	}
	private void eventEnd() {
		
		// The state is cleared before the callback so the callback can start a new effect. The
		// stored callback is cleared only if the slot is still idle afterwards, because a new
		// start has already stored its own.
		m_eventState = EventState.None;
		if( m_eventCallback != null ) {

			m_eventCallback();
			if( m_eventState == EventState.None ) {

				m_eventCallback = null;
			}
		}
	}
	private void eventEnd2() {

		// Same ordering as eventEnd, for the secondary slot.
		m_eventState2 = EventState.None;
		if( m_eventCallback2 != null ) {

			m_eventCallback2();
			if( m_eventState2 == EventState.None ) {

				m_eventCallback2 = null;
			}
		}
	}
	//.........
	public void endEventMove( bool callCallback = true ) {

		// Ends an active move with one more moveEnd step at the timer's current progress. With
		// callCallback false the callback is dropped first, so eventEnd calls nothing.
		endEvent( EventState.Move, callCallback, () => {
			moveEnd( m_eventEndPos );
		});
	}
	public void endEventShake( bool callCallback = true ) {

		 endEvent( EventState.Shake, callCallback );
	}
	public void endEventReverse( bool callCallback = true ) {

		endEvent2( EventState.Reverse, callCallback, () => {
			reverse( false );
		});
	}
	/// <summary>
	/// Acts only when state is the one running, so ending an inactive or already replaced effect
	/// has no effect.
	/// </summary>
	private void endEvent( EventState state, bool callCallback, System.Action action = null ) {

		if( m_eventState == state ) {

			if( !callCallback ) {

				m_eventCallback = null;
			}

			if( action != null ) {

				action();
			}

			eventEnd();
		}
	}
	private void endEvent2( EventState state, bool callCallback, System.Action action ) {

		if( m_eventState2 == state ) {

			if( !callCallback ) {

				m_eventCallback2 = null;
			}

			if( action != null ) {

				action();
			}

			eventEnd2();
		}
	}
	/// <summary>
	/// Each call checks its own state, so only active effects end.
	/// </summary>
	public void endEventAll( bool callCallback = true ) {

		endEventMove( callCallback );
		endEventShake( callCallback );
		endEventReverse( callCallback );
	}
	public bool isEventReverse() {

		return m_eventState2 == EventState.Reverse;
	}

	//----------------------------.
	// 物理型
	private bool m_isLock = false;

	//----------------------------.
	// イベント型
	private EventState m_eventState = EventState.None;
	/// <summary>
	/// Secondary slot state, set by setEventReverse and tracked apart from m_eventState.
	/// </summary>
	private EventState m_eventState2 = EventState.None;
	private System.Action m_eventCallback = null;
	private System.Action m_eventCallback2 = null;
	/// <summary>
	/// Lowest distance factor in moveStart, which keeps the approach at 1 unit per second or more.
	/// </summary>
	private const float EVENT_OFFSET_POS_MIN = 1.0f;

	//-----.
	// 移動
	private bool m_eventIsMoveStart = false;
	/// <summary>
	/// Per-axis sign (+1 or -1) of the direction of travel; moveStart and moveEnd stop moving an
	/// axis once the target is no longer on that side.
	/// </summary>
	private Vector2 m_eventMovePosDir = Vector2.zero;
	private Vector2 m_eventStartPos = Vector2.zero;
	private Vector2 m_eventEndPos = Vector2.zero;
	[SerializeField]
	private AnimationCurve m_eventMoveAnimCurve;

	//-----.
	// シェイク
	private Vector3 m_eventShakeCameraPosBase = Vector3.zero;
	[SerializeField]
	private Vector2 m_eventShakeCameraMoveScript = Vector2.zero;
	[SerializeField]
	private float m_eventShakeCameraMoveNormalY = 0.0f;
	/// <summary>
	/// Built in awake from m_eventShakeCameraMoveNormalY.
	/// </summary>
	private Vector2 m_eventShakeCameraMoveNormal = Vector2.zero;
	private Vector2 m_eventShakeCameraMoveDistance = Vector2.zero;
	private bool m_eventShakeIsScaleDownCameraMoveDistance = false;

	/// <summary>
	/// Separate loop timers let the x and y waves run with their own periods.
	/// </summary>
	[SerializeField]
	private Timer m_eventShakeOneLoopXTimer;
	[SerializeField]
	private Timer m_eventShakeOneLoopYTimer;


	[SerializeField]
	private AfterImage m_afterImage;

	/// <summary>
	/// Byte-backed effect kinds; None marks an idle slot.
	/// </summary>
	private enum EventState : byte {

		None = 0,
		Move,
		Shake,
		Reverse,
	}
}
