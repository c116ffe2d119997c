/*
 * Holds the effects attached to a bullet in four slots: main, charge, shot, and leave/break. Each
 * effect is created through EffectManager as a child of this object at its origin, sized, and
 * played. An ID of 0 means the effect is not configured. A slot that is already filled refuses a
 * new create. The ...Playing checks discard a finished shot or leave effect and clear its slot, so
 * it can be created again. The main effect is removed either through the frame-delayed DestroyMain
 * or at once through Deleat.
 */
using UnityEngine;

/// <summary>
/// 弾に付与させるエフェクトを生成し、動作を管理する
/// </summary>
public class BulletEffect : MonoBehaviour
{
	/// <summary>
	/// Delays the removal of the main effect; DestroyMain does nothing until this reports that the
	/// time is up.
	/// </summary>
	private TimeElapsed			m_mainDestroyDelayTimeElapsed;

	private Effect				m_effect;
	private Effect				m_shotEffect;		//!< ショットエフェクト
	private Effect				m_chageEffect;		//!< チャージエフェクト
	private Effect				m_leaveEffect;		//!< 消滅エフェクト

	[SerializeField] 
	private int					m_effectId;			//!< エフェクトのID
	[SerializeField] 
	private int					m_chageEffectId;	//!< チャージエフェクトのID
	[SerializeField] 
	private int					m_shotEffectId;		//!< ショットエフェクトのID
	[SerializeField] 
	private int					m_leaveEffectId;	//!< 消滅エフェクトのID
	[SerializeField] 
	private int					m_breakEffectId;	//!< 破壊エフェクトのID
	[SerializeField] 
	private int					m_HitEffectId;	//!< ヒットエフェクトのID

	[SerializeField] 
	private int					m_mainEffectDestroyDelayFrame;		//!< メインエフェクト破棄遅延のフレーム数

	[SerializeField] 
	private float				m_mainEffectSize = 1.0f;			//!< メインエフェクトをサイズ
	[SerializeField] 
	private Vector3				m_mainScale = Vector3.zero;
	[SerializeField] 
	private ParticleSystemScalingMode	m_effectScaleMode = ParticleSystemScalingMode.Local;			//!< エフェクトのスケーリングモード

	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake()
	{
		this.m_mainDestroyDelayTimeElapsed = new TimeElapsed();
		// Reads the inspector value here in Awake, so changing m_mainEffectDestroyDelayFrame
		// afterwards does not affect the delay.
		this.m_mainDestroyDelayTimeElapsed.SetWaitFrame = this.m_mainEffectDestroyDelayFrame;
		this.m_effect			= null;
		this.m_shotEffect		= null;
		this.m_leaveEffect		= null;
		this.m_chageEffect		= null;
	}

	/// <summary>
	/// メインフェクト生成
	/// </summary>
	public bool CreateMainEffect( bool onePlay )
	{
		if( this.m_effect != null || this.m_effectId == 0 ){
			return false;
		}

		// onePlay false makes the effect loop. An existence frame of -1 is passed for the main
		// effect only. A positive m_mainScale.x selects per-axis scaling with m_mainScale instead
		// of the uniform m_mainEffectSize.
		this.m_effect = this.CreateEffect( this.m_effectId, !onePlay, -1, (this.m_mainScale.x > 0.0f) );

		return (this.m_effect != null);
	}

	/// <summary>
	/// チャージェフェクト生成
	/// </summary>
	public bool CreateChageEffect( int chageFrame )
	{
		if( this.m_chageEffect != null || this.m_chageEffectId == 0 ){
			return false;
		}

		// The charge effect loops, with chageFrame passed as its existence frame.
		this.m_chageEffect = this.CreateEffect( this.m_chageEffectId, true, chageFrame, false );

		return (this.m_chageEffect != null);
	}

	/// <summary>
	/// ショットエフェクト生成
	/// </summary>
	public bool CreateShotEffect()
	{
		if( this.m_shotEffect != null || this.m_shotEffectId == 0 ){
			return false;
		}

		this.m_shotEffect = this.CreateEffect( this.m_shotEffectId, false, 0 );

		return (this.m_shotEffect != null);
	}

	/// <summary>
	/// 消滅エフェクト生成
	/// </summary>
	public bool CreateLeaveEffect( int type )
	{
		// Type 0 selects the leave effect and any other value selects the break effect; both share
		// m_leaveEffect, so only one of them can exist at a time.
		int id = (type == 0) ? this.m_leaveEffectId : this.m_breakEffectId;

		if( id == 0 || this.m_leaveEffect != null ){
			return false;
		}

		this.m_leaveEffect = this.CreateEffect( id, false, 0 );
	
		return (this.m_leaveEffect != null);
	}

	/// <summary>
	/// ショットエフェクトの再生状態をチェック
	/// </summary>
	public bool ShotEffectPlaying()
	{
		if( this.m_shotEffect == null ){
			return false;
		}

		// A finished shot effect is discarded and its slot cleared here, which is what lets
		// CreateShotEffect succeed again.
		bool isPlaying = this.ChackPlaying( this.m_shotEffect );
		if( isPlaying == false ){
			this.m_shotEffect.Discard();
			this.m_shotEffect = null;
		}

		return isPlaying;
	}

	/// <summary>
	/// 消滅エフェクトの再生状態をチェック
	/// </summary>
	public bool LeaveEffectPlaying()
	{
		if( this.m_leaveEffect == null ){
			return false;
		}

		bool isPlaying =  this.ChackPlaying( this.m_leaveEffect );
		if( isPlaying == false ){
			this.m_leaveEffect.Discard();
			this.m_leaveEffect = null;
		}
	
		return isPlaying;
	}

	/// <summary>
	/// メインエフェクトの再生終了チェック
	/// </summary>
	public bool MainEffectIsOnePlayEnd()
	{
		// With no main effect this counts as ended, so callers waiting for the end are not
		// blocked.
		if( this.m_effect == null ){
			return true;
		}

		return this.m_effect.PlayEnd();
	}

	/// <summary>
	/// チャージエフェクト位置修正
	/// </summary>
	public void ChageEffectShiftProtection()
	{
		// Puts the charge effect back at this object's origin.
		this.m_chageEffect.SetLocalPosition(new Vector3(0.0f,0.0f,0.0f));
	}

	/// <summary>
	/// ショットエフェクト位置修正
	/// </summary>
	public void ShotEffectShiftProtection()
	{
		this.m_shotEffect.SetLocalPosition(new Vector3(0.0f,0.0f,0.0f));
	}

	/// <summary>
	/// メインエフェクトのサイズ変更
	/// </summary>
	/// <param name="newSize">New size.</param>
	public void MainEffectChageSize( float newSize )
	{
		if( this.m_effect == null ){
			return;
		}

		this.m_effect.SetSize( newSize, m_effectScaleMode );
		// Each resize also calls ChangeZCoordinate with -1.
		this.m_effect.ChangeZCoordinate( -1.0f );
	}

	/// <summary>
	/// メインエフェクトの破棄
	/// </summary>
	public void DestroyMain()
	{
		// Returns without discarding while the delay is still running, so this must be called
		// repeatedly until the main effect is gone.
		if( this.m_mainDestroyDelayTimeElapsed.FrameOutCheck() == false ){
			return;
		}

		if( this.m_effect != null ){
			this.m_effect.Discard();
			this.m_effect = null;
		}
	}

	/// <summary>
	/// チャージエフェクトの破棄
	/// </summary>
	public void DestroyChage()
	{
		if( this.m_chageEffect != null ){
			this.m_chageEffect.Discard();
			this.m_chageEffect = null;
		}
	}

	private bool ChackPlaying( Effect ef )
	{
		return (ef != null) && (ef.PlayEnd() == false);
	}
		
	private Effect CreateEffect( int id, bool loop, int existenceFrame, bool isChangingWithScale = false )
	{
		// The effect is parented to this transform at zero position with identity rotation; a null
		// from Create returns null and skips sizing and playback.
		Effect ef = SingletonMonoBehaviour<EffectManager>.Instance.Create( id, Vector3.zero, Quaternion.identity, this.transform, loop, existenceFrame, false );
		if( ef != null ){
			if( isChangingWithScale ){
				ef.SetSize( this.m_mainScale, m_effectScaleMode );
			}else{
				ef.SetSize( this.m_mainEffectSize, m_effectScaleMode );
			}
			ef.Play();
		}

		return ef;
	}

	/// <summary>
	/// 自身のエフェクトの破棄
	/// </summary>
	public void Deleat()
	{
		if( this.m_effect != null ){
			this.m_effect.Discard();
			this.m_effect = null;
		}
	}
}
