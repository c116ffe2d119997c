/*
 * Door that opens once the player stands in its event area holding every orb of the stage. Update
 * works as a state machine on m_mode: 10 drives the lion's grow animation, 1 and 2 run the door's
 * open or close animation and settle m_isOpen when it ends, and 0 polls the event area. A trigger
 * freezes battle characters, player, effects, bullets, timer and gimmicks, then runs OpenDoorEvent
 * through EventInvoker, whose completion callback undoes each freeze. The event flies orbs up from
 * the player, carries an effect to the lion, grows the lion and then opens the door. SetUp must
 * run first, since it sets orientation, sizes, anchor positions and the event area and starts the
 * door closed.
 */
using GarraLix;
using GarraLix.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class TreasureDoor : GimmickBase, IGimmickArrangement
{
	private readonly int OPEN_SE = 55;
	private readonly int CLOSE_SE = 54;
	private readonly int ORB_SE = 57;
	private readonly int LION_SE = 50;

	[SerializeField]
	private float m_openSec = 2.0f;
    /// <summary>
    /// Orientation from the arrangement data: 1 rotates the door 90 degrees.
    /// </summary>
    private short m_dic = 0;
    /// <summary>
    /// Mirror flag: 0 keeps the normal facing, and any other value flips the object on x.
    /// </summary>
    private short m_dir = 0;

	private Rect m_eventArea = new Rect();

	//Sprite
	[SerializeField]
	private SpriteRenderer m_sprite;
	//SpriteAnimationScale
	[SerializeField]
	private SpriteScaleAnimation m_anim;
	//閉じた時の大きさ
	private Vector2 m_closeScale;

	//0 Stay 1 OpenAnim 2 CloseAnim
	private byte m_mode = 0;
	private bool m_isOpen = false;

	//上、下取り出し用
	private Vector3 m_centorPosition;
	/// <summary>
	/// Half the closed height, used to keep one edge of the door fixed while its sprite resizes.
	/// </summary>
	private float m_up;


	private Transform m_transform;

	//playSE
	private int m_playSeId = -1;

	private bool m_isHit = false;

	[SerializeField]
	private GameObject m_orb;

	[SerializeField]
	private GameObject m_lion;
	[SerializeField]
	private SpriteRenderer m_sprite_lion;
	[SerializeField]
	private SpriteScaleAnimation m_anim_lion;
	private Vector2 m_lionScale;

	private Vector3 m_centorPosition_lion;
	private float m_up_lion;

	private void Start()
	{
		m_orb.SetActive( false );
	}

	void Update()
	{
		if( m_mode == 10 ) //lion
		{
			m_anim_lion.ManualUpdate();

			// Fraction of full width the lion currently has. Shifting the anchor by m_up_lion*(1 -
			// scaleY), which is half the missing width, keeps one edge fixed. Example: a full
			// width of 2 gives m_up_lion 1, so at half width the lion moves 0.5.
			float scaleY = m_sprite_lion.size.x / m_lionScale.x;
			float x = m_centorPosition_lion.x;
			float y = m_centorPosition_lion.y;
			float z = m_centorPosition_lion.z;

			// With m_dic 0 the shift runs along x, otherwise along y. m_dir picks the sign so the
			// fixed edge follows the mirroring.
			if( m_dic == 0 )
			{
				if( m_dir == 0 )
				{
					x += (m_up_lion - m_up_lion * scaleY);
				}
				else
				{
					x -=  (m_up_lion - m_up_lion * scaleY);
				}
			}
			else
			{
				if( m_dir == 0 )
				{
					y += (m_up_lion - m_up_lion * scaleY);
				}
				else
				{
					y -=  (m_up_lion - m_up_lion * scaleY);
				}
			}
			m_lion.transform.position = new Vector3(x, y, z);

		}
		else if( m_mode != 0 )
		{
			//中心軸をいれて伸び縮みさせたい
			//アニメ
			if( m_anim.IsEnd )
			{
				// Once the animation ends, the open or closed state is committed and the sound
				// stops. Position is still updated below this frame with the final size.
				if( m_mode == 1 )
				{
					m_isOpen = true;
				}
				else if( m_mode == 2 )
				{
					m_isOpen = false;
				}

				m_mode = 0;
				StopSe();
			}

			// m_up - m_up*scaleY equals (closed height - current height) / 2, so the centre shifts
			// and one edge stays put. Example: closed height 3 gives m_up 1.5, so at height 1 the
			// shift is 1.0.
			float scaleY = m_sprite.size.y / m_closeScale.y;
			float x = m_centorPosition.x;
			float y = m_centorPosition.y;
			float z = m_centorPosition.z;

			//0の時上下左右斜め
			if( m_dic == 0 )
			{
				// Unrotated doors shift along y. A door rotated 90 degrees in SetUp shifts along x
				// instead.
				y += (m_up - m_up * scaleY);
			}//1の時左右

			else
			{
				x += (m_up - m_up * scaleY);
			}
			m_transform.position = new Vector3(x, y, z);
		}
		else if( PlayerController.Instance.CollisionRect( m_eventArea ) && !m_isHit && !PlayerController.Instance.isDead() )
		{
			// A stage with no orbs marks the door as hit at once, so the opening event never runs.
			if( StageInfoManager.Instance.OrbNum == 0 )
			{
				m_isHit = true;
				return;
			}

			// m_isHit is left false here, so the area is checked again each frame until the player
			// holds all orbs.
			if( !SaveData.m_playSaveData.CheckAllHaveOrb( StageInfoManager.Instance.OrbNum ) )
			{
				return;
			}

			m_isHit = true;

			//止める
			BattleManager.Instance.stopBattleCharaAll();
			PlayerController.Instance.FullStop();
			EffectManager.Instance.Pose( true );
			BulletManager.Instance.Pose( true );
			BattleManager.Instance.CountTime( false );
			GimmickManager.Instance.IsStop = true;
			GimmickManager.Instance.EventInvokerNowFlag = true;

			// The completion callback reverses every stop above, so the scene resumes only after
			// the whole event coroutine has finished.
			EventInvoker.Instance.AddCoroutineParallel( OpenDoorEvent(), () =>
			{
				BattleManager.Instance.restartBattleCharaAll();
				PlayerController.Instance.ResumeFromFullStop();
				EffectManager.Instance.Pose( false );
				BulletManager.Instance.Pose( false );
				BattleManager.Instance.CountTime( true );
				GimmickManager.Instance.IsStop = false;
				GimmickManager.Instance.EventInvokerNowFlag = false;
			}, false );
		}
	}

	/// <summary>
	/// Moves obj along x = a*y*y + tan*y, a curve that starts at angle degrees off vertical. a is
	/// chosen so that at y = target.y, x lands on target.x. Example: target (0, 4) and angle 20
	/// give tan ≈ 0.364 and a ≈ -0.091, so x bulges to about 0.36 at y 2 and returns to 0 at y 4.
	/// Unscaled time keeps it moving while time is scaled.
	/// </summary>
	public IEnumerator TargetMove( GameObject obj, Vector3 start, Vector3 end, float sec, float angle, bool alphaSkip = false )
	{
		float tan = Mathf.Tan( angle * Mathf.PI / 180 );
		Vector3 target = end - start;
		float a = (target.x - tan * target.y) / (target.y * target.y);
		float moveCount = 0.0f;
		while( moveCount <= sec )
		{
			if( obj.transform == null )
			{
				yield break;
			}
			moveCount += Time.unscaledDeltaTime;
			float normalizeCount = (moveCount / sec);
			// Clamping makes the last frame land exactly on end, with alpha at 0.
			if( normalizeCount > 1.0f )
			{
				normalizeCount = 1.0f;
			}
			float y = target.y * normalizeCount;
			float x = a * y * y + tan * y;

			obj.transform.position = new Vector3(x, y, 0) + start;

			if( !alphaSkip )
			{
				float alpha = 1f - normalizeCount;
				var ss = obj.GetComponents<SpriteRenderer>();
				for( int si = 0; si < ss.Length; ++si )
				{
					ss[si].color = new Color( ss[si].color.r, ss[si].color.g, ss[si].color.b, alpha );
				}
			}

			yield return null;
		}
	}




	IEnumerator OpenDoorEvent()
	{
		yield return new WaitForSeconds( 1f );

		Vector3 p = PlayerController.Instance.PlayerCenterPos;
		Vector3 start = new Vector3( p.x, p.y, 0 );
		Vector3 end = new Vector3( p.x, p.y + 4, 0 );

		int se = AudioManager.Instance.PlaySe( ORB_SE, false );

		//オーブのオブジェクト
		List<GameObject> objs = new List<GameObject>();

		// One orb per stage orb, hidden at zero scale until its turn.
		for( int i = 0; i < StageInfoManager.Instance.OrbNum; i++ )
		{
			GameObject g;
			g = UnityEngine.Object.Instantiate( m_orb );
			g.SetActive( true );
			g.transform.SetParent( transform );
			g.transform.localPosition = start;
			g.transform.localScale = Vector3.zero;
			objs.Add( g );

		}
		// Stops the camera following the player so it can be moved for the event.
		CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
		CameraManager.Instance.IsMoveFollowPlayerStop = true;

		EventEffect effect = null;
		for( int i = 0; i < objs.Count; i++ )
		{
			objs[i].SetActive( true );
			objs[i].transform.localScale = Vector3.one;
			int index = i;
			// Even-indexed orbs curve to positive angles of 10 to 30 and odd ones to negative
			// angles, so the orbs fan out on both sides.
			float angle = (i % 2 == 0) ? UnityEngine.Random.Range( 10f, 30f ) : UnityEngine.Random.Range( -10f, -30f );

			// The first orb skips the fade. Each orb hides itself on arrival, and the first
			// arrival alone flashes the screen and creates the shared effect at the top point,
			// because effect is captured by every callback.
			EventInvoker.Instance.AddCoroutineParallel( TargetMove( objs[i], start, end, 0.6f, angle, index == 0 ),
							() =>
							{
								if( effect == null )
								{
									Fade.Instance.PlayFlash( null );
									
									// orb 出現エフェクト
									effect = CreateEventEffect( 1082, null, end );
								}
								objs[index].SetActive( false );
							}, false );
			AudioManager.Instance.PlaySe( ORB_SE, false );
			yield return new WaitForSeconds( 0.5f );
		}

		// The effect is used next, so it must already exist. That holds because Update only starts
		// the event with at least one orb, and the first orb arrives after 0.6 seconds.
		yield return new WaitForSeconds( 1f );


		//pos管理
		Vector3 nowPosition = new Vector3( effect.m_parentObject.transform.position.x, effect.m_parentObject.transform.position.y, 0 );

		float popWait = 0.8f;

		Vector3 pos = m_lion.transform.position;

		// The arc bends one way or the other depending on which side of the effect the lion is.
		int angle2 = nowPosition.x < pos.x ? 20 : -20;
		EventInvoker.Instance.AddCoroutineParallel( effect.ParabolaMove( nowPosition, new Vector3(pos.x, pos.y, nowPosition.z), popWait, angle2 ), null, false );
		// Shrinks the effect from scale 1 towards 0 over 120 seconds, while it is deleted a few
		// seconds later.
		EventInvoker.Instance.AddCoroutineParallel( effect.TargetScale( new Vector3( 1, 1, 1 ), new Vector3(), 120, false ), null, false );



		//カメラを動かす
		CameraManager.Instance.setEventMove
		(
			CameraManager.Instance.TargetCamara.transform.position,
			new Vector3(pos.x, pos.y, CameraManager.Instance.TargetCamara.transform.position.z),
			popWait,
			() => { }
		);


		AudioManager.Instance.PlaySe( ORB_SE, false );
		yield return new WaitForSeconds( 2f );

		//finaly
		//オーブの削除
		for( int i = 0; i < objs.Count; i++ )
		{
			UnityEngine.Object.Destroy( objs[i] );
		}
		objs.Clear();
		effect.Delete();
		effect = null;

		//フラッシュ
		Fade.Instance.PlayFlash( null );
		yield return new WaitForSeconds( 0.2f );


		//ライオン召喚  + SE
		m_lionScale = m_lion.GetComponent<SpriteRenderer>().size;
		// Half the lion's width, used by Update's mode 10 to keep one lion edge fixed.
		m_up_lion = m_lionScale.x / 2;

		m_anim_lion.SetAnimationParam( m_lionScale, new Vector3( 0, m_lionScale.y, 0 ), 1.0f );
		m_sprite_lion.size = new Vector2( 0, 0 );
		// Mode 10 hands the per-frame lion animation and positioning over to Update.
		m_mode = 10;
		m_anim_lion.ManualStart();
		m_anim_lion.ManualUpdate();
		PlaySe( LION_SE );


		while( !m_anim_lion.IsEnd )
		{
			yield return null;
		}



		yield return new WaitForSeconds( 0.2f );

		//いったん終了
		m_mode = 0;

		Open();
		// Update sets m_isOpen when the mode 1 animation ends, which ends this wait.
		while( !IsOpen() )
		{
			yield return null;
		}




		// Gives the camera back to player following once the door is open.
		CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
		CameraManager.Instance.IsMoveFollowPlayerStop = false;
		yield return new WaitForSeconds( 1.0f );

	}

	/// <summary>
	/// Creates an empty parent at pos with the effect as a child at local z -1. Returns the parent,
	/// effect and any TranslateAnimation on the parent together, so EventEffect can move them as
	/// one.
	/// </summary>
	protected EventEffect CreateEventEffect( int effectId, Transform parent, Vector3 pos )
	{
		GameObject parentObject = new GameObject();
		Effect effect = EffectManager.Instance.Create( effectId, Vector3.zero, Quaternion.identity, parentObject.transform, true, -1, false );
		effect.transform.localPosition = new Vector3( 0, 0, -1 );
		TranslateAnimation anim = parentObject.GetComponent<TranslateAnimation>();
		parentObject.transform.position = pos;
		return new EventEffect( parentObject, effect, anim );
	}




	/// <summary>
	/// Shows the door open with no animation and clears m_isHit, so the event area can trigger
	/// again.
	/// </summary>
	public override void restart()
	{
		Open( true );
		m_isHit = false;
	}

	//=========================================================
	// IGimmickArrangement

	/// <summary>
	/// セットアップ処理
	/// </summary>
	/// <param name="data">生成データ</param>
	public void SetUp( BaseData.GimmickArrangementData data )
	{
		m_transform = this.gameObject.transform;

		m_dic = data.m_sParam[0];

		if( m_dic == 1 )
		{
			m_transform.localEulerAngles = new Vector3( 0, 0, 90 );
		}

		// The second short value is optional and decides mirroring through both m_dir and the x
		// scale.
		if( data.m_sParam.Length >= 2 )
		{
			m_dir = data.m_sParam[1];
			m_transform.localScale = new Vector3( data.m_sParam[1] == 0 ? 1 : -1, 1, 1 );
		}

		//init
		m_closeScale = new Vector2( data.m_fParam[0], data.m_fParam[1] );
		// Anchors are captured after the rotation and mirroring above, and Update offsets from
		// them each frame.
		m_centorPosition = m_transform.position;
		m_centorPosition_lion = m_lion.transform.position;

		m_up = data.m_fParam[1] / 2;



		//イベント実行する範囲
		if( data.m_fParam.Length >= 6 )
		{
			m_eventArea = new Rect( new Vector2( data.m_fParam[2], data.m_fParam[3] ), new Vector2( data.m_fParam[4], data.m_fParam[5] ) );
		}


		// Starts closed at full size with no sound.
		Close( true );
	}


	/// <summary>
	/// 開く　.また引数でアニメを止める
	/// </summary>
	public void Open( bool flag = false )
	{
		// With flag true the door jumps to open with no animation and no sound. Otherwise the call
		// is ignored during an animation, or it starts the open animation in mode 1, plays the
		// open sound and leaves m_isOpen false until Update commits it. ManualUpdate applies the
		// first frame in both cases.
		if( flag )
		{
			m_anim.SetAnimationParam( new Vector3( m_closeScale.x, 0, 0 ), m_closeScale, m_openSec );
			m_mode = 0;
			m_isOpen = true;
		}
		else
		{
			if( m_mode != 0 )
			{
				return;
			}
			m_anim.SetAnimationParam( m_closeScale, new Vector3( m_closeScale.x, 0, 0 ), m_openSec );
			m_sprite.size = new Vector2( 0, 0 );

			m_anim.ManualStart();
			m_mode = 1;
			m_isOpen = false;
			PlaySe( OPEN_SE );
		}

		m_anim.ManualUpdate();
	}

	/// <summary>
	/// 閉じる　.また引数でアニメを止める
	/// </summary>
	public void Close( bool flag = false )
	{
		// Mirrors Open: flag true jumps to closed, otherwise the close animation starts in mode 2
		// and Update commits the state.
		if( flag )
		{
			m_anim.SetAnimationParam( m_closeScale, new Vector3( m_closeScale.x, 0, 0 ), m_openSec );
			m_mode = 0;
			m_isOpen = false;
		}
		else
		{
			if( m_mode != 0 )
				return;
			m_anim.SetAnimationParam( new Vector3( m_closeScale.x, 0, 0 ), m_closeScale, m_openSec );
			m_sprite.size = new Vector2( 0, 0 );

			m_anim.ManualStart();
			m_mode = 2;
			m_isOpen = false;
			PlaySe( CLOSE_SE );
		}

		m_anim.ManualUpdate();
	}

	/// <summary>
	/// 閉じているか
	/// </summary>
	/// <returns></returns>
	public bool IsClose()
	{
		// True only when the door is closed and not animating, so a door that is mid-open or
		// mid-close reads as neither open nor closed.
		return (!m_isOpen) && (m_mode == 0);
	}

	/// <summary>
	/// 開いているか
	/// </summary>
	/// <returns></returns>
	public bool IsOpen()
	{
		return m_isOpen && !(m_mode != 0);
	}

	//再生
	private void PlaySe( int seId )
	{
		// The previous tracked sound is stopped first, so the door has at most one tracked sound,
		// and Update stops it when the animation ends.
		StopSe();
		m_playSeId = AudioManager.Instance.PlaySe( seId, false );
	}
	//停止
	private void StopSe()
	{
		if( m_playSeId != -1 )
			AudioManager.Instance.StopSe( m_playSeId );

		m_playSeId = -1;

	}



	// イベントエフェクト形式 ---------------------------------------------------------------------

	protected class EventEffect
	{

		public GameObject m_parentObject = null;
		public Effect m_effect = null;
		public TranslateAnimation m_anim = null;

		public EventEffect( GameObject parentObject, Effect effect, TranslateAnimation anim )
		{
			m_parentObject = parentObject;
			m_effect = effect;
			m_anim = anim;
		}

		/// <summary>
		/// Fields are nulled after release, so a second call does nothing.
		/// </summary>
		public void Delete()
		{
			if( m_effect != null )
			{
				m_effect.Discard();
				m_effect = null;
			}

			if( m_parentObject != null )
			{
				UnityEngine.Object.Destroy( m_parentObject );
				m_parentObject = null;
			}
		}


		/// <summary>
		/// Linear move in unscaled time that stops early once the parent object has been deleted.
		/// </summary>
		public IEnumerator TargetMove( Vector3 start, Vector3 end, float sec )
		{
			Vector3 add = end - start;

			float moveCount = 0.0f;
			while( moveCount <= sec )
			{
				if( m_parentObject == null )
				{
					yield break;
				}
				moveCount += Time.unscaledDeltaTime;
				float normalizeCount = (moveCount / sec);
				if( normalizeCount > 1.0f )
				{
					normalizeCount = 1.0f;
				}

				m_parentObject.transform.position = start + add * normalizeCount;

				yield return null;
			}
		}

		public IEnumerator TargetScale( Vector3 start, Vector3 end, float sec, bool loop )
		{
			Vector3 add = end - start;

			float scaleCount = 0.0f;

			while( scaleCount <= sec )
			{
				if( m_parentObject == null )
				{
					yield break;
				}
				scaleCount += Time.unscaledDeltaTime;

				float normalizeCount = Mathf.Clamp( (scaleCount / sec), 0.0f, 1.0f );

				m_parentObject.transform.localScale = start + add * normalizeCount;

				// With loop set, the start and end swap once when the first pass ends and loop is
				// cleared, so the scale makes one round trip.
				if( loop && normalizeCount >= 1.0f )
				{
					Vector3 temp = end;
					end = start;
					start = temp;
					add = end - start;

					scaleCount = 0f;
					loop = false;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Moves along y = a*x*x + tan*x, a curve that starts at angle degrees off horizontal and
		/// reaches end at x = target.x. Example: target (3, 1) and angle 20 give tan ≈ 0.364 and a
		/// ≈ -0.0102, so at x 3 the height is -0.092 + 1.092 = 1.
		/// </summary>
		public IEnumerator ParabolaMove( Vector3 start, Vector3 end, float sec, float angle )
		{

			float tan = Mathf.Tan( angle * Mathf.PI / 180 );
			Vector3 target = end - start;
			float a = (target.y - tan * target.x) / (target.x * target.x);
			float moveCount = 0f;
			while( moveCount <= sec )
			{
				if( m_parentObject == null )
				{
					yield break;
				}
				moveCount += Time.unscaledDeltaTime;
				float normalizeCount = (moveCount / sec);
				if( normalizeCount > 1.0f )
				{
					normalizeCount = 1.0f;
				}
				float x = target.x * normalizeCount;
				float y = a * x * x + tan * x;
				m_parentObject.transform.position = new Vector3(x, y, 0) + start;
				yield return null;
			}
		}
	}
}
