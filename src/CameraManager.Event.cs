/*
 * Runs timed camera effects on top of the per-frame update: a timed move from a start point to an
 * end point, a shake around a captured base position, and a 180-degree turn of the manager's own
 * transform. It also provides viewport checks and a snap to the player. Each effect starts in a
 * set method that stores its state and callback through eventStart or eventStart2 and puts its
 * per-frame step in m_eventAction or m_eventAction2, which update invokes. A step calls eventEnd
 * or eventEnd2 when its timer runs out. Move and shake share the primary slot, so starting one
 * replaces the other, while the reverse uses the secondary slot and can overlap them.
 */
using UnityEngine;
using System.Collections;
using GarraLix;

public partial class CameraManager {

	//----------------------------.
	// タイマー
	private Timer m_eventMoveTimer = new Timer();
	private Timer m_eventShakeTimer = new Timer();
	private Timer m_eventReverseTimer = new Timer();

	//----------------------------.
	// イベントフレーム
	private System.Action m_eventAction = null;
	/// <summary>
	/// Per-frame step of the secondary slot (the reverse); the primary step m_eventAction holds
	/// eventMove or eventShake.
	/// </summary>
	private System.Action m_eventAction2 = null;
	/// <summary>
	/// When true (the default, restored by init), update keeps following the player while
	/// EventManager reports an event, as long as the primary slot is idle.
	/// </summary>
	public bool IsMoveFollowPlayerEventDuring {
		get {
			return m_isMoveFollowPlayerEventDuring;
		}
		set {
			m_isMoveFollowPlayerEventDuring = value;
		}
	}
	private bool m_isMoveFollowPlayerEventDuring = true;

	//----------------------------.
	// 移動
	public Transform m_targetTransFform;
	/// <summary>
	/// sec covers only the second phase; reaching startPos first takes as long as moveStart needs.
	/// The first direction per axis is +1 when the camera sits at or before startPos, else -1:
	/// camera x 3 and start x 5 gives +1.
	/// </summary>
	public void setEventMove( Vector2 startPos, Vector2 endPos, float sec, System.Action callback = null ) { // 移動開始予約

		eventStart( EventState.Move, callback );

		m_eventIsMoveStart = true;
		m_eventStartPos = startPos;
		m_eventEndPos = endPos;

		m_eventMoveTimer.set( sec );
		m_eventMovePosDir = new Vector2( ( ( m_targetCamera.transform.position.x ) <= m_eventStartPos.x ) ? 1.0f : ( -1.0f ), ( m_targetCamera.transform.position.y <= m_eventStartPos.y ) ? 1.0f : ( -1.0f ) );

		m_eventAction = eventMove;
	}
	/// <summary>
	/// Two phases switched by m_eventIsMoveStart: first approach m_eventStartPos with moveStart,
	/// then ease toward m_eventEndPos with moveEnd until the move timer expires and eventEnd runs
	/// the callback.
	/// </summary>
	private void eventMove() {

		if( m_eventIsMoveStart ) {

			if( moveStart( m_eventStartPos ) ) { // 開始位置指定

				m_eventIsMoveStart = false;

				//-----.
				// イベント実行
				// 始まった瞬間は方向が逆転するので次のフレームで対象までの移動方向決める
				m_eventMovePosDir = new Vector2( ( m_targetCamera.transform.position.x < m_eventEndPos.x ) ? 1.0f : ( -1.0f ), ( m_targetCamera.transform.position.y < m_eventEndPos.y ) ? 1.0f : ( -1.0f ) );
			}
		}
		else {

			moveEnd( m_eventEndPos );
			if( m_eventMoveTimer.update() ) { // 時間が経過していたら抜ける

				eventEnd();
			}
		}
	}

	//----
	private bool moveStart( Vector2 targetPos ) { // 指定位置へ到達

		Vector3 distance = new Vector3( targetPos.x, targetPos.y, m_targetCamera.transform.position.z ) - m_targetCamera.transform.position;
		Vector3 movePos = m_targetCamera.transform.position;

		if( ( 0.0f < distance.x && 0.0f < m_eventMovePosDir.x ) ||
			( distance.x < 0.0f && m_eventMovePosDir.x < 0.0f ) ) { // 移動方向と目的の対象の位置が正しい状態

			movePos += new Vector3( ( ( Mathf.Abs( distance.x ) < EVENT_OFFSET_POS_MIN ) ? ( ( 0.0f < distance.x ) ? EVENT_OFFSET_POS_MIN : ( -EVENT_OFFSET_POS_MIN ) ) : distance.x )*Time.deltaTime, 0, 0 );
		}

		if( ( 0.0f < distance.y && 0.0f < m_eventMovePosDir.y ) ||
			( distance.y < 0.0f && m_eventMovePosDir.y < 0.0f ) ) { // 移動方向と目的の対象の位置が正しい状態

			movePos += new Vector3( 0, ( ( Mathf.Abs( distance.y ) < EVENT_OFFSET_POS_MIN ) ? ( ( 0.0f < distance.y ) ? EVENT_OFFSET_POS_MIN : ( -EVENT_OFFSET_POS_MIN ) ) : distance.y )*Time.deltaTime, 0 );
		}

		// The result tells which axes the stage clamp blocked, and a blocked axis counts as
		// arrived: 3 ends the approach at once, 1 (horizontal blocked) checks only y, and 2
		// (vertical blocked) checks only x.
		var ret = moveCheckOutStage( movePos );
		if( ret == 3 ) {

			return true;
		}

		if( ret == 0 ) {
			// Arrival means the camera has reached or passed the target along the recorded
			// direction on both axes.
			return ( ( 0.0f < m_eventMovePosDir.x ) ? ( targetPos.x <= m_targetCamera.transform.position.x ) : ( m_targetCamera.transform.position.x <= targetPos.x ) ) &&
					( ( 0.0f < m_eventMovePosDir.y ) ? ( targetPos.y <= m_targetCamera.transform.position.y ) : ( m_targetCamera.transform.position.y <= targetPos.y ) );
		}
		else if( ret == 1 ) {

			return ( 0.0f < m_eventMovePosDir.y ? ( targetPos.y <= m_targetCamera.transform.position.y ) : ( m_targetCamera.transform.position.y <= targetPos.y ) );
		}
		else if( ret == 2 ) {

			return ( 0.0f < m_eventMovePosDir.x ) ? ( targetPos.x <= m_targetCamera.transform.position.x ) : ( m_targetCamera.transform.position.x <= targetPos.x );
		}

		return true;
	}
	/// <summary>
	/// Places the camera by curve-shaped interpolation from m_eventStartPos to m_eventEndPos, using
	/// the move timer's normalized progress. An axis already at or past the end in its direction is
	/// left as is. Mathf.Lerp clamps its parameter, so curve values outside 0..1 stop at the
	/// endpoints.
	/// </summary>
	private void moveEnd( Vector2 targetPos ) { // 目的地まで移動

		Vector3 distance = new Vector3( targetPos.x, targetPos.y, m_targetCamera.transform.position.z ) - m_targetCamera.transform.position;
		Vector3 movePos = m_targetCamera.transform.position;
		float evalTime = m_eventMoveAnimCurve.Evaluate( m_eventMoveTimer.getNormalizePosition() );

		if( ( 0.0f < distance.x && 0.0f < m_eventMovePosDir.x ) ||
			( distance.x < 0.0f && m_eventMovePosDir.x < 0.0f ) ) { // 移動方向と目的の対象の位置が正しい状態

			movePos.x = Mathf.Lerp( m_eventStartPos.x, m_eventEndPos.x, evalTime );
		}

		if( ( 0.0f < distance.y && 0.0f < m_eventMovePosDir.y ) ||
			( distance.y < 0.0f && m_eventMovePosDir.y < 0.0f ) ) { // 移動方向と目的の対象の位置が正しい状態

			movePos.y = Mathf.Lerp( m_eventStartPos.y, m_eventEndPos.y, evalTime );
		}


		// false turns off the per-frame speed cap in moveCheckOutStage so the timed move keeps its
		// pace; the stage bounds still apply.
		moveCheckOutStage( movePos, false );
	}

	//----------------------------.
	public void LockCamera( Vector3 position, bool locking ) {

		m_isLock = locking;

		if( locking ) {

			position.z = m_targetCamera.transform.position.z;
			// Keeps rotation and camera depth; the camera stops following the player until
			// ReleaseCamera.
			m_targetCamera.transform.SetPositionAndRotation( position, m_targetCamera.transform.rotation );
		}
	}
	public void ReleaseCamera() {

		m_isLock = false;
	}

	//----------------------------.
	// シェイク
	public void setEventShake( float sec, System.Action callback = null ) {

		eventStart( EventState.Shake, callback );

		m_eventShakeTimer.set( sec );

		m_eventShakeOneLoopXTimer.reset();
		m_eventShakeOneLoopYTimer.reset();

		m_eventShakeCameraPosBase = m_targetCamera.transform.position;

		//-----.
		// シェイク用の設定値を調整
		if( EventManager.IsInstance &&
			EventManager.Instance.IsEvent ) { // イベント中の場合は縮小しない

			m_eventShakeCameraMoveDistance = m_eventShakeCameraMoveScript;
			m_eventShakeIsScaleDownCameraMoveDistance = false;
		}
		else { // 通常時は縮小する

			m_eventShakeCameraMoveDistance = m_eventShakeCameraMoveNormal;
			m_eventShakeIsScaleDownCameraMoveDistance = true;
		}

		m_eventAction = eventShake;
	}
	public void setEventShake( float sec, Vector2 moveDistance, bool isScaleDown = true, System.Action callback = null, bool doUpdate = true ) {

		eventStart( EventState.Shake, callback );

		m_eventShakeTimer.set( sec );

		m_eventShakeOneLoopXTimer.reset();
		m_eventShakeOneLoopYTimer.reset();

		m_eventShakeCameraPosBase = m_targetCamera.transform.position;
		m_eventShakeCameraMoveDistance = moveDistance;
		m_eventShakeIsScaleDownCameraMoveDistance = isScaleDown;

		// The empty action keeps m_eventAction non-null, so update does not return before running
		// the secondary slot.
		m_eventAction = doUpdate ? (System.Action)eventShake : () => {};
		if ( !doUpdate ) {

			// When doUpdate is false, a coroutine drives the shake once per frame at end of frame
			// and restores the base position when any event ends. The update loop only runs an
			// empty action while m_eventState is Shake.
			StartCoroutine( UpdateShake() );
		}
	}
	/// <summary>
	/// Loops until the primary slot is idle, which eventShakeEndCheck brings about when the shake
	/// timer expires, then puts the camera back at the base position.
	/// </summary>
	private IEnumerator UpdateShake() {

		while( m_eventState != EventState.None) {

			eventShake();
			yield return new WaitForEndOfFrame();
		}

		m_targetCamera.transform.position = m_eventShakeCameraPosBase;
	}
	private void eventShake() {

		// With scale-down, the shake timer's normalized progress is halved before GameParameter
		// turns it into the fade factor; without it the amplitude stays at full strength.
		float shakeRate = m_eventShakeIsScaleDownCameraMoveDistance ? ( 1.0f - GameParameter.getCosPositiveNormalizeOffsetZeroRate( m_eventShakeTimer.getNormalizePosition()/2 ) ) : 1.0f;

		float offsetX = shakeRate*getEventShakeOffsetPos( m_eventShakeOneLoopXTimer, m_eventShakeCameraMoveDistance.x );
		float offsetY = shakeRate*getEventShakeOffsetPos( m_eventShakeOneLoopYTimer, m_eventShakeCameraMoveDistance.y );

		// Offsets go onto the stored base, not the current position, so depth and centre stay
		// fixed.
		m_targetCamera.transform.position = m_eventShakeCameraPosBase + new Vector3( offsetX, offsetY, 0 );

		eventShakeEndCheck();
	}
	private void eventShakeEndCheck() {

		if( m_eventShakeTimer.update() ) { // 時間が経過していたら抜ける

			eventEnd();
		}
	}

	//----
	private float getEventShakeOffsetPos( Timer timer, float movePower, bool isEvent = true ) {

		if( timer.update() ) { // 1回分終了

			timer.reset();
		}
		
		//-----.
		float spendTime = timer.getNormalizePosition();
		float movePosX = 0;
		float movePosY = 0;
		float rate = 0f;
		//-----.
		if( spendTime <= 0.25f ) { // 上

			movePosY = movePower;
			rate = spendTime*4;
		}
		else if( spendTime <= 0.75f ) { // 下

			movePosX = movePower;
			movePosY = -movePower;
			rate = ( spendTime - 0.25f )*2;
		}
		else { // 上

			movePosX = -movePower;
			rate = ( spendTime - 0.75f )*4;
		}

		return ( Mathf.Lerp( movePosX, movePosY, rate ) );
	}

	//----------------------------.
	// リバース演出
	public void setEventReverse( float sec, System.Action callback = null ) {

		eventStart2( EventState.Reverse, callback );

		m_eventReverseTimer.set( sec );

		m_eventAction2 = eventReverse;

		reverse( true );
	}
	private void eventReverse() {

		if( m_eventReverseTimer.update() ) { // 時間が経過したら終了

			// The flash plays only when a Fade instance exists; the rotation is undone either way.
			if( Fade.IsInstance ) {

				reverse( false );
				Fade.Instance.PlayFlash( null );
			}
			else {

				reverse( false );
			}
			
			eventEnd2();
		}
	}
	private void reverse( bool isReverse ) {

		// Sets this component's own transform, not m_targetCamera's, to an absolute 180 or 0
		// degrees about z, so repeated calls do not stack.
		transform.rotation = Quaternion.Euler( 0, 0, ( isReverse ) ? 180 : 0 );
	}

	//--------.
	// Deltaタイムで移動しないオブジェクトのスクリーン判定用

	public bool CheckScreenOut(Vector3 position)//position=移動予定座標
	{
		// Viewport coordinates run from 0 to 1 across the visible area, so any x or y outside that
		// range is off screen; depth is not checked.
		var pos = m_targetCamera.WorldToViewportPoint(position);

		if (pos.x < 0 - 0f || 1f < pos.x
			|| pos.y < 0 - 0f || 1f < pos.y)
		{
			//画面外
			return true;
		}

		return false;
	}

	public bool CheckScreenOutSetVersion(Vector3 position,
		float minX = 0f, float minY = 0f, float maxX = 1f, float maxY = 1f)
	{
		// Uses the singleton's camera with caller-given viewport bounds: minX -0.1 accepts points
		// up to a tenth of the screen width past the left edge.
		var pos = CameraManager.Instance.TargetCamara.WorldToViewportPoint(position);

		if (pos.x < minX || maxX < pos.x
			|| pos.y < minY || maxY < pos.y)
		{
			//画面外
			return true;
		}

		return false;
	}

	//----------------------------.
	// プレイヤー追従を止める（パワー充電中はプレイヤーを見失いがちなので）
	public bool IsMoveFollowPlayerStop {
		get {
			return m_isMoveFollowPlayerStop;
		}
		set {
			m_isMoveFollowPlayerStop = value;
		}
	}
	/// <summary>
	/// When true, moveFollowPlayer does nothing and moveCheckOutStage places the camera at the
	/// requested point without stage clamping; init resets it to false.
	/// </summary>
	private bool m_isMoveFollowPlayerStop = false;

	public void TargetCameraPositionPlayer() {
		// Snaps to the player plus the initial offset at the current depth, then offsetInit pulls
		// the view back inside the current floor cell.
		m_targetCamera.transform.position = new Vector3( m_player.transform.position.x, m_player.transform.position.y, m_targetCamera.transform.position.z ) + m_cameraInitOffset;
		offsetInit();
	}
}
