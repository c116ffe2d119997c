/*
 * Runs a wall mural gimmick that switches between a scratch mode (0) and a line mode (1). Stage
 * pieces, gimmicks and enemies that overlap its trigger during a detection window of about one
 * second are frozen and recorded as WallScratchHitObj entries, and the same IDs are shared with
 * GimmickManager so other walls skip them. When the player touches the wall and presses X,
 * repairExe starts a repair; Update then runs a 60-frame dissolve and calls modeExe, which flips
 * the mode, swaps sprites, adjusts the mural piece count and notifies GimmickManager. SetUp reads
 * the arrangement data and picks sprites, Start caches layers and materials, and Update drives the
 * detection state, the glow effects and the dissolve every frame.
 */
using UnityEngine;
using System.Collections.Generic;

using GarraLix.Scene;
using GarraLix.Audio;
using GarraLix.CommonInput;

/// <summary>
/// GimmickManager holds a capture registry that all instances share, so an object already captured
/// by one wall is skipped by every other wall.
/// </summary>
public class WallScratch : GimmickDamage, IGimmickArrangement {
	public enum ColorType : int {
		Type1 = 0,
		Type2 = 1,
		Type3 = 2,
		All = 3
	}

	public enum ModeType : int {
		Scratch = 0,
		Line	= 1
	}

	[System.Serializable]
	public class SpriteList {
		/// <summary>
		/// Indexed by m_texType; the SpriteList itself is chosen by m_colorType in m_texs,
		/// m_lineTexs and m_edgeTexs, so all three lists need an entry for each colour and texture
		/// index used.
		/// </summary>
		public List<Sprite> m_sprite = new List<Sprite>();

		public SpriteList( List<Sprite> sprite ) {
			m_sprite = sprite;
		}
	}

	/// <summary>
	/// Index into the three sprite lists, and the key for the mural piece counters in
	/// GimmickManager and BattleUIManager.
	/// </summary>
	private int m_colorType;
	// 0:スクラッチ 1:ライン
	private int m_modeType;

	// 0~
	private int m_texType;
	/// <summary>
	/// Pieces spent when a scratch wall is repaired, and given back when a line wall reverts to
	/// scratch.
	/// </summary>
	private byte m_needPieceNum = 1;

	[SerializeField]
	private List<SpriteList> m_texs = new List<SpriteList>();
	[SerializeField]
	private List<SpriteList> m_lineTexs = new List<SpriteList>();
	[SerializeField]
	private List<SpriteList> m_edgeTexs = new List<SpriteList>();

	/// <summary>
	/// True from repairExe until modeExe ends the dissolve; while it is set, X input, ReJudgment
	/// and the contact glow are blocked.
	/// </summary>
	private bool m_repairStart;
	/// <summary>
	/// Tracks line mode: Start sets it from the mode, and modeExe sets it true on 0→1 and false on
	/// 1→0.
	/// </summary>
	private bool m_repair;

	private int m_playerLayer;
	private int m_EnemyLayer;

	/// <summary>
	/// Cycle length for the pulse and the glow, counted in fixed 1/60 steps, so 1.0 means 60 frames
	/// per cycle.
	/// </summary>
	private float m_countMax = 1.0f;

	[SerializeField]
	private AnimationCurve m_curve;
	[SerializeField]
	private GameObject m_subImageObj;
	private SpriteRenderer m_subImageSpriteRender;
	[SerializeField]
	private GameObject m_subImageObj2;
	/// <summary>
	/// Flips at the end of each contact-glow cycle, so the curve plays forward and then backward
	/// and the glow rises and falls.
	/// </summary>
	private bool m_reverseFlag;

	/// <summary>
	/// Shared by the select pulse and the contact glow; if both are active in the same frame, both
	/// add to it.
	/// </summary>
	private float m_count;

	private Vector3 m_init_vec;
	/// <summary>
	/// Offsets added to m_init_vec by the select pulse; at a full curve value the sub image is 0.25
	/// larger on each axis.
	/// </summary>
	private Vector3 m_start = new Vector3( 0f, 0f, 0f );
	private Vector3 m_end = new Vector3( 0.25f, 0.25f, 0.25f );

	private bool m_scaleAnimStart;

	// 0:停止 1:開始(１秒後にスイッチングする) 2:１秒間カウント 3:スイッチング完了
	private byte m_detectionStart;
	/// <summary>
	/// Objects captured by this wall; the switch from scratch to line in modeExe Resets each one
	/// and removes its ID from GimmickManager.
	/// </summary>
	private List<WallScratchHitObj> m_hitObjs = new List<WallScratchHitObj>();
	/// <summary>
	/// While set, an enemy entering the trigger gets BreakDamage instead of being captured; a line
	/// repair sets it, and closing the detection window clears it.
	/// </summary>
	private bool m_emenyDamageFlag;
	/// <summary>
	/// Makes OnTriggerEnter2D ignore new enemies, and stops a line repair from enabling damage;
	/// closing the detection window clears it.
	/// </summary>
	private bool m_enemyInfluenceDisabled;
	// 0:敵判定無し 1:敵判定有り
	private byte m_enemyDetectionStart;
	/// <summary>
	/// Seconds spent in detection state 2, summed from Time.deltaTime; reaching 1 moves the state
	/// to 3.
	/// </summary>
	private float m_second = 0f;
	private bool m_isVisible;

	/// <summary>
	/// Keeps repeated SetRepairSelectMode(true) calls from restarting the pulse.
	/// </summary>
	private bool m_repairSelectFlag;

	private SpriteRenderer	m_sr = null;
	private Material[]		m_srMats = null;
	private SpriteRenderer	m_bsr = null;
	private Material[]		m_bsrMats = null;
	/// <summary>
	/// Shader threshold for the dissolve; a scratch repair runs it from 0 to 1 and a line repair
	/// from 1 to 0, one step of 1/60 per frame.
	/// </summary>
	private float			m_dissolveValue = 0.0f;
	private float			m_blurValue		= 0.0f;
	private bool			m_dissolveEnd;

	private Color			m_addColorValue = new Color( 0f, 0f, 0f, 0f );

	/// <summary>
	/// Invoked at the end of modeExe when it is set; repairExe clears it before each repair.
	/// </summary>
	private System.Action	m_callback;

	/// <summary>
	/// Item passed to DropItemManager during a line repair; 0 means no drop. m_itemDropFlag is set
	/// once and no method here clears it, so the drop happens at most once.
	/// </summary>
	private short			m_dropItemId = 0;
	private bool			m_itemDropFlag = false;
	private bool[]			m_difficultyDropFlag = new bool[ 4 ];

	/// <summary>
	/// Set while the player is inside the trigger and allowed to act; in scratch mode this also
	/// needs enough pieces at the moment of entry.
	/// </summary>
	private bool			m_muralProcessable;
	private bool			m_playerContact;

	/// <summary>
	/// repairExe clears it and the first dissolve frame of a line repair sets it; while it is
	/// false, a line wall ignores every trigger except the player.
	/// </summary>
	private bool			m_detectionReFlag;

	[SerializeField]
	private GameObject m_shineSpriteRender;
	[SerializeField]
	private SimpleAnimatorControl m_spriteMaskShineControl;
	[SerializeField]
	private Texture m_edgeTextrue;

	/// <summary>
	/// Sound effect ID passed to AudioManager.PlaySe when a repair starts.
	/// </summary>
	private readonly int	EXTINCTION_SE	= 66;

	/// <summary>
	/// Instance IDs of enemies already given BreakDamage in the current line repair, so each enemy
	/// is hit only once; cleared whenever damage is enabled.
	/// </summary>
	private List<int> m_muralBreakDameEnemyInstanceIds = new List<int> {};

	public int IsColorType {
		get { return m_colorType; }
	}

	public int IsModeType {
		get { return m_modeType; }
	}

	public byte IsNeedPieceNum {
		get { return m_needPieceNum; }
	} 

	/// <summary>
	/// True only while a repair animation runs, not after it has finished.
	/// </summary>
	public bool IsPlay {
		get { return m_repairStart; }
	}

	public bool IsRepair {
		get { return m_repair; }
	}

	public byte DetectionStart {
		get { return m_detectionStart; }
	}

	public bool EnemyInfluenceDisabled {
		set { m_enemyInfluenceDisabled = value; }
	}

	/// <summary>
	/// Opens a detection window in which only enemies accepted by
	/// GimmickManager.EnemyInstanceISCheck are handled and non-enemy objects are ignored; Update
	/// lifts both limits when the state reaches 3.
	/// </summary>
	public void EnemyDetectionStart() {
		m_detectionStart = 1;
		m_enemyDetectionStart = 1;
	}

	public bool IsVisible {
		get { return m_isVisible; }
	}

	/// <summary>
	/// Turning it on restarts the sub-image pulse from zero; turning it off restores the sub
	/// image's scale and clears the shared counter, but leaves the sub image active.
	/// </summary>
	public void SetRepairSelectMode( bool set ) {
		if ( set ) {
			if ( !m_repairSelectFlag ) {
				m_repairSelectFlag = true;
				m_count = 0f;

				m_subImageObj.SetActive( true );
			}
		} else {
			m_repairSelectFlag = false;
			m_subImageObj.transform.localScale = m_init_vec;
			m_count = 0f;
		}	
	}

	/// <summary>
	/// Does nothing when this object has no SortingGroup.
	/// </summary>
	public void SetSortingGroup( int sortingOrderNo ) {
		UnityEngine.Rendering.SortingGroup sortingGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
		if ( sortingGroup != null ) {
			sortingGroup.sortingOrder = sortingOrderNo;
		} 
	}

	void Start () {
		// The layer IDs are looked up once here because OnTriggerEnter2D compares against
		// m_EnemyLayer on every contact.
		m_playerLayer = LayerMask.NameToLayer( "Player" );
		m_EnemyLayer = LayerMask.NameToLayer( "Enemy" );

		// 地面判定を消す
		gameObject.transform.GetComponent<Rigidbody2D>().isKinematic = true;

		// Opens the first detection window, so objects that already overlap the wall at scene
		// start can be captured.
		m_detectionStart = 1;

		m_repairStart = false;

		// Both branches pick the same sorting layer; only m_repair depends on the mode.
		if ( m_modeType == 0 ) {
			m_repair = false;
			gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
			gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );
		} else {
			m_repair = true;
			gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
			gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );
		}
		m_subImageObj.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
		m_subImageObj.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

		// The authored scale of the sub image is the base that the select pulse grows from and
		// returns to.
		m_init_vec = m_subImageObj.transform.localScale;
		m_subImageObj.SetActive( true );

		m_sr = transform.GetComponent<SpriteRenderer>();
		// Reading SpriteRenderer.materials yields per-renderer material instances, so the shader
		// values set later affect only this wall.
		m_srMats = new Material[m_sr.materials.Length];
		m_srMats = m_sr.materials;
		DissolveValue( m_dissolveValue );

		// The blur is set on the sub image's materials, apart from the dissolve and the added
		// colour on the main renderer.
		m_bsr = m_subImageObj.transform.GetComponent<SpriteRenderer>();
		m_bsrMats = new Material[m_bsr.materials.Length];
		m_bsrMats = m_bsr.materials;
		BlurValue( m_blurValue );

		m_subImageSpriteRender = m_subImageObj.GetComponent<SpriteRenderer>();

		m_muralBreakDameEnemyInstanceIds.Clear();
	}

	override public void updateInit() { }

	/// <summary>
	/// Turning the rigidbody and collider off and on again makes Unity report current overlaps to
	/// OnTriggerEnter2D again; with the state set to 1, objects already inside the wall can be
	/// recaptured.
	/// </summary>
	public void DetectionReStart() {
		// 物理挙動を変える際は一度、無効
		gameObject.transform.GetComponent<Rigidbody2D>().simulated = false;
		gameObject.transform.GetComponent<BoxCollider2D>().enabled = false;

		// 敵に判定を無くす
		m_detectionStart = 1;

		// 無効にした判定等を回復する処理中なので判定を通す用に設定し、終了したら戻す
		gameObject.transform.GetComponent<Rigidbody2D>().simulated = true;

		if ( gameObject.transform.GetComponent<Rigidbody2D>().IsSleeping() ) {
			gameObject.transform.GetComponent<Rigidbody2D>().WakeUp();
		}

		gameObject.transform.GetComponent<BoxCollider2D>().enabled = true;
	}

	private void Update() {
		// Everything below, including the dissolve and input, pauses while BattleManager reports
		// that all is stopped.
		if ( SingletonMonoBehaviour<BattleManager>.Instance ) {
			if ( BattleManager.isAllStop() ) {
				return;
			}
		}

		//==========================================
		if ( m_detectionStart == 1 && SingletonMonoBehaviour<BattleManager>.Instance && !BattleManager.isAllStop() ) {
			// State 1 moves to 2 only when BattleManager exists and is running; without it the
			// window stays open.
			m_detectionStart = 2;
		} else if ( m_detectionStart == 2 ) {
			// Example: at 60 fps deltaTime is about 0.0167, so about 60 frames pass before the
			// window closes.
			m_second += Time.deltaTime;
			if ( m_second >= 1f ) {
				m_second = 0f;
				// State 3 closes the window; from then on OnTriggerEnter2D acts only on the
				// player.
				m_detectionStart = 3;

				if ( m_enemyDetectionStart == 1 ) {
					m_enemyDetectionStart = 0;
				}

				if ( m_emenyDamageFlag ) {
					m_emenyDamageFlag = false;
				}

				if ( m_enemyInfluenceDisabled ) {
					m_enemyInfluenceDisabled = false;
				}

				// The shine effect runs only in line mode.
				if ( m_modeType == 0 ) {
					gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
					gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

					m_spriteMaskShineControl.End();
					m_shineSpriteRender.SetActive( false );
				} else {
					gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
					gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

					m_shineSpriteRender.SetActive( true );
					m_spriteMaskShineControl.Play();
				}
			}
		}

		//==========================================

		if ( m_repairSelectFlag ) {
			// The step is a fixed 1/60 per frame rather than deltaTime, so a cycle lasts 60 frames
			// whatever the frame rate.
			m_count += 1f / 60f;
			if ( m_count > m_countMax ) {
				m_count = 0f;
				m_subImageObj.transform.localScale = m_init_vec;
				m_subImageSpriteRender.color = new Color( 1f, 1f, 1f, 1f );
			}

			// Example: for a curve output of 0.4 the scale becomes m_init_vec plus 0.1 on each
			// axis and the alpha 0.6, so the image grows as it fades.
			float curveRate = m_curve.Evaluate( Mathf.Clamp( m_count / m_countMax, 0f, 1f ) );
			m_subImageObj.transform.localScale = m_init_vec + new Vector3( Mathf.Lerp( m_start.x, m_end.x, curveRate ), Mathf.Lerp( m_start.y, m_end.y, curveRate ), Mathf.Lerp( m_start.z, m_end.z, curveRate ) );

			float a = 1f - m_curve.Evaluate( Mathf.Clamp( m_count / m_countMax, 0f, 1f ) );
			m_subImageSpriteRender.color = new Color( 1f, 1f, 1f, a );
		}

		// The glow runs only while the player touches the wall and no repair is running; otherwise
		// the else branch clears the glow every frame.
		if ( !m_repairStart && m_playerContact ) {
			//プレイヤーがリペア可能範囲にいる場合、リペア時の光とボカシを4次関数で補間
			if ( m_modeType == 1 ) {
				m_count += 1f / 60f;
				if ( m_count > m_countMax ) {
					m_reverseFlag = !m_reverseFlag;
					m_count = 0f;
				}

				// The forward pass reads the curve at t and the reverse pass at 1 − t; for
				// example, t = 0.25 in reverse reads the curve at 0.75.
				float curveRate = m_curve.Evaluate( m_reverseFlag ? 1f - Mathf.Clamp( m_count / m_countMax, 0f, 1f ) : Mathf.Clamp( m_count / m_countMax, 0f, 1f ) );
				m_blurValue = Mathf.Lerp( 0f, 1f, curveRate );
				BlurValue( m_blurValue );
			} else {
				m_count += 1f / 60f;
				if ( m_count > m_countMax ) {
					m_reverseFlag = !m_reverseFlag;
					m_count = 0f;
				}
				float curveRate = m_curve.Evaluate( m_reverseFlag ? 1f - Mathf.Clamp( m_count / m_countMax, 0f, 1f ) : Mathf.Clamp( m_count / m_countMax, 0f, 1f ) );
				// Scratch walls brighten instead, adding up to 0.25 to each RGB channel and
				// nothing to alpha.
				m_addColorValue = new Color( Mathf.Lerp( 0f, 0.25f, curveRate ), Mathf.Lerp( 0f, 0.25f, curveRate ), Mathf.Lerp( 0f, 0.25f, curveRate ), 0f );
				AddColorValue( m_addColorValue );
			}
		} else {
			m_count = 0f;
			m_blurValue = 0f;
			BlurValue( m_blurValue );

			m_addColorValue = new Color( 0f, 0f, 0f, 0f );
			AddColorValue( m_addColorValue );
		}

		if ( m_repairStart ) {
			if ( !m_dissolveEnd ) {
				if ( m_modeType == 0 ) {
					// Starting from 0, the value reaches 1 after 60 frames; it is then put back to
					// 0 before modeExe swaps in the line sprites.
					m_dissolveValue += 1f / 60f;
					if ( m_dissolveValue > 1.0f ) {
						m_dissolveValue = 1.0f;
					}

					DissolveValue( m_dissolveValue );

					if ( m_dissolveValue >= 1.0f ) {
						m_dissolveEnd = true;
						m_dissolveValue = 0.0f;
						DissolveValue( m_dissolveValue );

						// 終了しているのでモード変更
						modeExe();
					}
				} else {
					// A line repair runs the dissolve down from the 1 set in repairExe to 0, again
					// over 60 frames.
					m_dissolveValue -= 1f / 60f;
					if ( m_dissolveValue < 0.0f ) {
						m_dissolveValue = 0.0f;
					}

					DissolveValue( m_dissolveValue );

					if ( m_dissolveValue <= 0.0f ) {
						m_dissolveEnd = true;
						m_dissolveValue = 0.0f;
						DissolveValue( m_dissolveValue );

						// 終了しているのでモード変更
						modeExe();
					}

					// アイテムドロップ
					if ( m_dropItemId != 0 && !m_itemDropFlag ) {
						// The flag is set before dropCheck is called, so the drop happens once
						// even though this block is reached on every frame of the repair.
						m_itemDropFlag = true;
						SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck( m_dropItemId, transform.position, 0, m_difficultyDropFlag, true );
					}

					// 判定を復活させる
					if ( !m_detectionReFlag ) {
						// Runs once per line repair: on the first dissolve frame, the steps below
						// reopen the detection window.
						m_detectionReFlag = true;

						// スケールアップ中に復活させるとめり込むので拡大終了後にスイッチングする
						gameObject.transform.GetComponent<Rigidbody2D>().simulated = false;
						gameObject.transform.GetComponent<BoxCollider2D>().enabled = false;

						// 敵に判定を無くす
						m_detectionStart = 1;

						// 無効にした判定等を回復する処理中なので判定を通す用に設定し、終了したら戻す
						gameObject.transform.GetComponent<Rigidbody2D>().simulated = true;

						if ( gameObject.transform.GetComponent<Rigidbody2D>().IsSleeping() ) {
							gameObject.transform.GetComponent<Rigidbody2D>().WakeUp();
						}

						gameObject.transform.GetComponent<BoxCollider2D>().enabled = true;

						// Unless enemy influence is disabled, the reopened window damages enemies
						// instead of capturing them, and the per-enemy damage list starts empty.
						if ( !m_enemyInfluenceDisabled ) {
							m_emenyDamageFlag = true;
							m_muralBreakDameEnemyInstanceIds.Clear();
						}
					}

					m_spriteMaskShineControl.End();
					m_shineSpriteRender.SetActive( false );
				}
			}
		}

		// X acts only after the detection window has closed (state 3), while the player is in
		// range and no repair runs; the checks below can still cancel it.
		if ( m_muralProcessable && m_detectionStart == 3 && !m_repairStart && SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.X) ) {
			// プレイヤーが死亡している場合は何もしない
			if ( PlayerController.Instance.isDead() ) {
				return;
			}

			// イベント中は何もしない
			if ( SingletonMonoBehaviour<EventManager>.Instance.IsEvent ) {
				return;
			}

			// チュートリアルモード中は何もしない
			if ( SingletonMonoBehaviour<SceneManager>.Instance.IsOpenScene( "Tutorial" ) ) {
				return;
			}

			// ギミック停止中は何もしない
			if ( SingletonMonoBehaviour<GimmickManager>.Instance.IsStop ) {
				return;
			}

			// 花ギミック作動中は何もしない
			if ( SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning ) {
				return;
			}

			// プレイヤー演出中何もしない
			if ( PlayerController.Instance.IsNowMagicalAnimation() ) {
				return;
			}

			// リペア済みの場合何もしない
			if ( SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllPlayCheck() ) {
				return;
			}

			// A scratch wall costs m_needPieceNum pieces of its colour, which are deducted and
			// shown in the UI before repairExe; a line wall costs nothing.
			if ( IsModeType == 0 ) {
				// 修復であり、ピース数が足りている
				if ( SingletonMonoBehaviour<GimmickManager>.Instance.GetMuralPieceNum( m_colorType ) >= IsNeedPieceNum ) {
					SingletonMonoBehaviour<GimmickManager>.Instance.AddMuralPieceNum( m_colorType, -m_needPieceNum );
					SingletonMonoBehaviour<BattleUIManager>.Instance.SetMuralPiece( m_colorType, SingletonMonoBehaviour<GimmickManager>.Instance.GetMuralPieceNum( m_colorType ) );
					repairExe();
				}
			} else {
				repairExe();
			}
		}
	}

	/// <summary>
	/// Called by Update when the dissolve ends. It flips the mode and everything tied to it, then
	/// clears m_repairStart so that input works again.
	/// </summary>
	public void modeExe() {
		if ( m_modeType == 0 ) {
			// Releases every captured object and removes its ID from GimmickManager's shared
			// registry, so that another wall can capture it later.
			for ( int i = 0; i < m_hitObjs.Count; i++ ) {
				m_hitObjs[i].Reset();
				SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchInstanceIdDelete( m_hitObjs[i].m_instanceId );
			}

			m_hitObjs.Clear();

			m_modeType = 1;

			// The same colour and texture indices select the line sprite, so m_lineTexs must cover
			// every index that m_texs uses.
			gameObject.transform.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
			m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];

			m_repair = true;
			// m_repair is updated before these calls, so GimmickManager's checks see this wall's
			// new state.
			SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllRepairCheck();
			SingletonMonoBehaviour<GimmickManager>.Instance.RepairOrBreakCheck( 0 );

			gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
			gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

			m_shineSpriteRender.SetActive( true );
			m_spriteMaskShineControl.Play();
		} else {
			// Objects captured during a line repair are not released here; only the switch from
			// scratch to line releases them.
			m_modeType = 0;

			gameObject.transform.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];
			m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];

			gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
			gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

			// Returns the pieces spent on the earlier scratch repair; with the default of 1, one
			// piece of this colour comes back.
			SingletonMonoBehaviour<GimmickManager>.Instance.AddMuralPieceNum( m_colorType, m_needPieceNum );
			SingletonMonoBehaviour<BattleUIManager>.Instance.SetMuralPiece( m_colorType, SingletonMonoBehaviour<GimmickManager>.Instance.GetMuralPieceNum( m_colorType ) );

			m_repair = false;
			SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllBreakCheck();
			SingletonMonoBehaviour<GimmickManager>.Instance.RepairOrBreakCheck( 1 );
			SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllReJudgment();
		}

		if ( m_callback != null ) {
			m_callback();
		}

		// These are cleared last, so the next repair starts fresh; m_subImageObj2 showed the line
		// sprite during the dissolve.
		m_repairStart = false;
		m_dissolveEnd = false;
		m_subImageObj2.SetActive( false );
	}

	/// <summary>
	/// A negative texture index falls back to sprite 0. The collider is sized to the sprite's own
	/// bounds, so the transform's scale applies to it once.
	/// </summary>
	private void WallScratchSetUp() {
		// Sprites come from m_texs in scratch mode and from m_lineTexs in line mode, and go to the
		// main renderer and both sub images so all three match.
		Transform trans = gameObject.transform;
		if ( m_texType >= 0 ) {
			if ( m_modeType == 0 ) {
				trans.transform.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];
				m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];
				m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];
			} else {
				trans.transform.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
				m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
				m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
			}
			// The shine sprite uses the same colour and texture indices from m_edgeTexs, and its
			// material gets m_edgeTextrue as the emission map.
			m_shineSpriteRender.GetComponent<SpriteRenderer>().sprite = m_edgeTexs[m_colorType].m_sprite[m_texType];
			m_shineSpriteRender.GetComponent<SpriteRenderer>().material.SetTexture( "_EmissionMap", m_edgeTextrue );
		} else {
			if ( m_modeType == 0 ) {
				trans.transform.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[0];
				m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[0];
				m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[0];
			} else {
				trans.transform.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[0];
				m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[0];
				m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[0];
			}
			m_shineSpriteRender.GetComponent<SpriteRenderer>().sprite = m_edgeTexs[m_colorType].m_sprite[0];
			m_shineSpriteRender.GetComponent<SpriteRenderer>().material.SetTexture( "_EmissionMap", m_edgeTextrue );
		}

		// Example: sprite bounds of 4 by 2 units give a 4 by 2 collider, and a localScale of (2,
		// 1) from SetUp makes it 8 by 2 in the world.
		Vector3 size = trans.transform.GetComponent<SpriteRenderer>().sprite.bounds.size;
		trans.transform.GetComponent<BoxCollider2D>().size = new Vector2( size.x, size.y );

		if ( m_modeType == 1 ) {
			gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseFar3";
			gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseFar3" );

			m_shineSpriteRender.SetActive( true );
			m_spriteMaskShineControl.Play();
		}

		// Opening the window here lets the wall capture whatever overlaps it at its placed
		// position.
		m_detectionStart = 1;
	}

	/// <summary>
	/// Makes the same off-and-on toggle as DetectionReStart but does not reopen the window, so
	/// replayed overlaps still reach the player branch and reach capture only while the state is
	/// below 3.
	/// </summary>
	public void ReJudgment() {
		// 修復処理中は何もしない
		if ( m_repairStart ) {
			return;
		}

		// 物理挙動を変える際は一度、無効
		gameObject.transform.GetComponent<Rigidbody2D>().simulated = false;
		gameObject.transform.GetComponent<BoxCollider2D>().enabled = false;

		// 無効にした判定等を回復する処理中なので判定を通す用に設定し、終了したら戻す
		gameObject.transform.GetComponent<Rigidbody2D>().simulated = true;
		if ( gameObject.transform.GetComponent<Rigidbody2D>().IsSleeping() ) {
			gameObject.transform.GetComponent<Rigidbody2D>().WakeUp();
		}
		gameObject.transform.GetComponent<BoxCollider2D>().enabled = true;
	}

	/// <summary>
	/// Handles the player first and returns. Other colliders are handled only while a detection
	/// window is open; they are sorted into enemies, stage pieces carrying WallScratchAffected, and
	/// gimmicks, and each object is captured at most once across all walls.
	/// </summary>
	private void OnTriggerEnter2D( Collider2D collision ) {
		if ( collision.attachedRigidbody != null ) {
			// The player is recognised by tag together with the BallGimmickPhysics layer; the
			// prompt is keyed by this wall's instance ID, so OnTriggerExit2D removes the right
			// one.
			if ( collision.gameObject.tag == "Player" && collision.gameObject.layer == LayerMask.NameToLayer( "BallGimmickPhysics" ) ) {
				m_playerContact = true;
				
				// The piece count is read only on entry, so pieces gained while standing inside do
				// not make the wall usable until the player enters again.
				if ( IsModeType == 0 ) {
					// 必要数もらったアイテムを持っている
					if ( SingletonMonoBehaviour<GimmickManager>.Instance.GetMuralPieceNum( m_colorType ) >= IsNeedPieceNum ) {
						ButtonHelp.Create( ButtonHelp.CommandType.X, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID() );
						m_muralProcessable = true;

						// チュートリアル
						if ( !GarraLix.SaveData.m_playSaveData.CheckTutorial( 13 ) ) {
							// The tutorial opens only while its flag is unsaved, and its callback
							// saves the flag to the current slot, so it appears once.
							Constants.TutorialType tutorialType = Constants.TutorialType.MuralRepair;
							Tutorial.Open( tutorialType, () => {
								GarraLix.SaveData.m_playSaveData.SetTutorial( 13 );
								GarraLix.SaveData.PlaySave( GarraLix.SaveData.m_slotNumber );
							}, true );
						}
					}
				} else {
					ButtonHelp.Create( ButtonHelp.CommandType.X, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID() );
					m_muralProcessable = true;

					// チュートリアル
					if ( !GarraLix.SaveData.m_playSaveData.CheckTutorial( 12 ) ) {
						Constants.TutorialType tutorialType = Constants.TutorialType.MuralBreak;
						Tutorial.Open( tutorialType, () => {
							GarraLix.SaveData.m_playSaveData.SetTutorial( 12 );
							GarraLix.SaveData.PlaySave( GarraLix.SaveData.m_slotNumber );
						}, true );
					}
				}			

				return;
			}
		} 

		// Outside a detection window, no object other than the player is handled.
		if ( m_detectionStart == 3 ) {
			return;
		}

		// 修復タイプなら時間差切り替えが完了するまで何もしない
		if ( m_modeType == 1 ) {
			if ( !m_detectionReFlag ) {
				return;
			}
		}

		if ( collision.gameObject.layer == LayerMask.NameToLayer( "Weapon" ) ) {
			return;
		}

		if ( collision.attachedRigidbody != null && collision.gameObject.layer == m_EnemyLayer ) {
			// Example: a collider on Hitbox under Body under Enemy(Clone) starts at Body, which is
			// not a clone, then steps up to Enemy(Clone) and stops. The walk stops at the root or
			// after five steps, and an enemy is handled wherever the walk ends.
			GameObject _object = collision.transform.parent != null ? collision.transform.parent.gameObject : collision.gameObject;

			// 親要素がない場合は子供を親にする
			if ( collision.gameObject.name.Contains( "(Clone)" ) ) {
				_object = collision.gameObject;
			} else {
				for ( int i = 0; i < 5; ++i ) {
					if ( _object.name.Contains( "(Clone)" ) ) {
						break;
					}

					if ( _object.transform.parent == null ) {
						break;
					}

					_object = _object.transform.parent.gameObject;
				}
			}

			// The first EnemyBase found in the hierarchy, root included, marks the object as an
			// enemy; if none is found, the collider is ignored.
			Transform[] trans = _object.GetComponentsInChildren<Transform>();
			EnemyBase enemyBase = null;
			foreach ( Transform tran in trans ) {
				enemyBase = tran.GetComponent<EnemyBase>();
				if ( enemyBase != null ) {
					break;
				}
			} 

			if ( enemyBase != null ) {
				bool flag = false;

				// 判定不可な敵である
				if ( m_enemyDetectionStart == 1 && !SingletonMonoBehaviour<GimmickManager>.Instance.EnemyInstanceISCheck( enemyBase.GetInstanceID() ) ) {
					return;	
				}

				// 同一対象にさらに判定させない処理 start
				WallScratchHitObj hitObj = new WallScratchHitObj( _object, WallScratchHitObj.ObjType.Enemmy, _object.transform.localPosition );
				// Duplicates are found by the root's instance ID, checked against both the shared
				// registry and this wall's own list.
				if ( SingletonMonoBehaviour<GimmickManager>.Instance.IsWallScratchInstanceIdSameChaeck( hitObj.m_instanceId ) ) {
					flag = true;
				}

				for ( int i = 0; i < m_hitObjs.Count; ++i ) {
					if ( m_hitObjs[i].m_instanceId == hitObj.m_instanceId ) {
						flag = true;
					}
				}
				// 同一対象にさらに判定させない処理 end

				if ( !flag ) {
					// 猫だったら終了
					if ( enemyBase.isCat() ) {
						return;
					}

					// 敵判定無視フラグが立っていたら終了（すでに同一の敵に対し判定している場合、外周のスプライトを再度変更するため判定を入れている）
					if ( m_enemyInfluenceDisabled ) {
						return;
					}

					// Damage takes priority over capture: a damaged enemy is never captured, and
					// this return also skips enemies that are dead or already damaged.
					if ( m_emenyDamageFlag ) {
						if ( enemyBase != null ) {
							if ( !enemyBase.isDead() ) {
								if ( !m_muralBreakDameEnemyInstanceIds.Contains( enemyBase.GetInstanceID() ) ) {
									enemyBase.BreakDamage();
									m_muralBreakDameEnemyInstanceIds.Add( enemyBase.GetInstanceID() );
								}
							}
						}

						return;
					}

					// SetUp freezes the object before it is recorded, and the ID is registered
					// globally so that other walls skip it.
					hitObj.SetUp();
					m_hitObjs.Add( hitObj );

					SingletonMonoBehaviour<GimmickManager>.Instance.AddWallScratchInstanceId( hitObj.m_instanceId );
				}
			}
		} else {
			// ギミック処理でも判定回数を減らすためこの為に敵を無視する判定を入れてある
			if ( m_enemyDetectionStart == 1 ) {
				return;
			}

			GameObject _object = collision.gameObject;

			// A stage piece is recognised by a WallScratchAffected anywhere under the collider's
			// own object, and that object is captured as it is, without a climb to a clone root.
			Transform[] trans = _object.GetComponentsInChildren<Transform>();
			WallScratchAffected wallScratchAffected = null;
			foreach ( Transform tran in trans ) {
				wallScratchAffected = tran.GetComponent<WallScratchAffected>();
				if ( wallScratchAffected != null ) {
					break;
				}
			} 

			// 感知ステージだったら
			if ( wallScratchAffected != null ) {
				// 同一対象にさらに判定させない処理 start
				WallScratchHitObj hitObj = new WallScratchHitObj( _object, WallScratchHitObj.ObjType.Stage, _object.transform.localPosition );
				bool flag = false;
				if ( SingletonMonoBehaviour<GimmickManager>.Instance.IsWallScratchInstanceIdSameChaeck( hitObj.m_instanceId ) ) {
					flag = true;
				}

				for ( int i = 0; i < m_hitObjs.Count; ++i ) {
					if ( m_hitObjs[i].m_instanceId == hitObj.m_instanceId ) {
						flag = true;
					}
				}
				// 同一対象にさらに判定させない処理 end

				if ( !flag ) {
					hitObj.SetUp();
					m_hitObjs.Add( hitObj );

					SingletonMonoBehaviour<GimmickManager>.Instance.AddWallScratchInstanceId( hitObj.m_instanceId );
				}
			} else {
				bool castableFlag = false;

				// Unlike enemies, gimmicks are accepted only when a "(Clone)" object turns up on
				// the same upward walk; otherwise the collider is ignored.
				_object = collision.transform.parent != null ? collision.transform.parent.gameObject : collision.gameObject;

				// 親要素がない場合は子供を親にする
				if ( collision.gameObject.name.Contains( "(Clone)" ) ) {
					_object = collision.gameObject;
					castableFlag = true;
				} else {
					for ( int i = 0; i < 5; ++i ) {
						if ( _object.name.Contains( "(Clone)" ) ) {
							castableFlag = true;
							break;
						}

						if ( _object.transform.parent == null ) {
							break;
						}

						_object = _object.transform.parent.gameObject;
					}
				}

				if ( !castableFlag ) {
					return;
				}

				trans = _object.GetComponentsInChildren<Transform>();
				GimmickBase gimmickBase = null;
				foreach ( Transform tran in trans ) {
					gimmickBase = tran.GetComponent<GimmickBase>();
					if ( gimmickBase != null ) {
						break;
					}
				}

				if ( gimmickBase != null ) {
					// 同一対象にさらに判定させない処理 start
					WallScratchHitObj hitObj = new WallScratchHitObj( _object, WallScratchHitObj.ObjType.Gimmick, _object.transform.localPosition );
					bool flag = false;
					if ( SingletonMonoBehaviour<GimmickManager>.Instance.IsWallScratchInstanceIdSameChaeck( hitObj.m_instanceId ) ) {
						flag = true;
					}

					for ( int i = 0; i < m_hitObjs.Count; ++i ) {
						if ( m_hitObjs[i].m_instanceId == hitObj.m_instanceId ) {
							flag = true;
						}
					}
					// 同一対象にさらに判定させない処理 end

					if ( !flag ) {
						hitObj.SetUp();
						m_hitObjs.Add( hitObj );

						SingletonMonoBehaviour<GimmickManager>.Instance.AddWallScratchInstanceId( hitObj.m_instanceId );
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the player's exit matters; leaving removes the prompt and clears both flags, which also
	/// stops the contact glow on the next Update.
	/// </summary>
	void OnTriggerExit2D( Collider2D collision ) {
		if ( collision.attachedRigidbody != null ) {
			if ( collision.gameObject.tag == "Player" && collision.gameObject.layer == LayerMask.NameToLayer( "BallGimmickPhysics" ) ) {
				ButtonHelp.Delete( gameObject.GetInstanceID() );
				m_muralProcessable = false;

				m_playerContact = false;

				return;
			}
		}
   	}

	/// <summary>
	/// Starts a repair; Update then runs the dissolve and calls modeExe when it ends.
	/// </summary>
	public void repairExe() {
		// Stops the select pulse and restores the sub image's scale before the repair visuals
		// begin.
		SetRepairSelectMode( false );

		m_repairStart = true;

		m_callback = null;

		// A scratch repair starts the dissolve at 0 on the scratch sprite, with the line sprite on
		// m_subImageObj2. A line repair puts the scratch sprite on the main renderer at dissolve
		// 1, while m_subImageObj2 holds the line sprite.
		if ( m_modeType == 0 ) {
			m_dissolveValue = 0f;

			m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
			m_subImageObj2.SetActive( true );
		} else {
			gameObject.transform.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];
			m_subImageObj.GetComponent<SpriteRenderer>().sprite = m_texs[m_colorType].m_sprite[m_texType];

			m_dissolveValue = 1f;
			DissolveValue( m_dissolveValue );

			m_subImageObj2.GetComponent<SpriteRenderer>().sprite = m_lineTexs[m_colorType].m_sprite[m_texType];
			m_subImageObj2.SetActive( true );
		}

		// Clears the contact glow so that it does not persist through the dissolve.
		m_count = 0f;
		m_blurValue = 0f;
		BlurValue( m_blurValue );

		m_addColorValue = new Color( 0f, 0f, 0f, 0f );
		AddColorValue( m_addColorValue );

		// Makes the line-repair branch in Update reopen detection on its first frame.
		m_detectionReFlag = false;

		SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( EXTINCTION_SE, false );

		// The wall draws on CloseNear4 during the repair, and modeExe moves it back to CloseFar3.
		gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CloseNear4";
		gameObject.GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID( "CloseNear4" );

		// 修復タイプかつすべてリペア済みかつ花ギミックがオープンしていない場合は花が開くためのメッセージを送る
		if ( m_modeType == 0 && SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsRepairLastOneCheck() && !SingletonMonoBehaviour<GimmickManager>.Instance.DoorOnceOpenFlag ) {
			// Stops characters, the player, gimmicks, enemies, effects, bullets and the battle
			// timer; no method in this class sets these flags back.
			SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = true;

			SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
			PlayerController.Instance.FullStop();

			SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;
			SingletonMonoBehaviour<EnemyManager>.Instance.IsStop = true;
			SingletonMonoBehaviour<EffectManager>.Instance.IsStop = true;
			SingletonMonoBehaviour<BulletManager>.Instance.IsStop = true;
			SingletonMonoBehaviour<BattleManager>.Instance.CountTime( false );
		}
	}

	/// <summary>
	/// m_sParam: [0] colour, [1] mode, [2] texture index, [3] drop item id, [4..7] per-difficulty
	/// drop flags. Fewer than 3 entries reset colour, mode and texture to 0. Indices 4 to 7 are
	/// read only when all four exist. m_fParam [0],[1] set the x and y scale.
	/// </summary>
	public void SetUp( BaseData.GimmickArrangementData param ) {
		// Index 0 is read without a length check, so m_sParam needs at least one entry.
		m_colorType = param.m_sParam[0];

		if ( param.m_sParam.Length > 1 ) {
			m_modeType = param.m_sParam[1];
		}

		if ( param.m_sParam.Length > 2 ) {
			m_texType = param.m_sParam[2];
		} else {
			// 通常転生はダミースプライトが入る為、それ対策
			m_colorType = 0;
			m_modeType = 0;
			m_texType = 0;
		}

		// With fewer than two float entries, the scale is left as it is.
		if ( param.m_fParam.Length >= 2 ) {
			gameObject.transform.localScale = new Vector3( param.m_fParam[0], param.m_fParam[1], 1f ); 
		}

		if ( param.m_sParam.Length > 3 ) {
			m_dropItemId = param.m_sParam[3];
		}

		if ( param.m_sParam.Length > 7 ) {
			m_difficultyDropFlag[0] = param.m_sParam[4] == 1 ? true : false;
			m_difficultyDropFlag[1] = param.m_sParam[5] == 1 ? true : false;
			m_difficultyDropFlag[2] = param.m_sParam[6] == 1 ? true : false;
			m_difficultyDropFlag[3] = param.m_sParam[7] == 1 ? true : false;
		}

		// Moves the wall to z = 20, the same depth that WallScratchHitObj gives to captured
		// objects.
		gameObject.transform.localPosition = new Vector3( gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 20f );

		// Sprites and the collider are chosen only after all the indices are known.
		WallScratchSetUp();
	}

	public override void restart() {
		reset();
	}

	/// <summary>
	/// Both restart and reset only run the base reset; the mode, the captured objects and the piece
	/// counts stay as they are.
	/// </summary>
	public override void reset() {
		base.reset();
	}

	/// <summary>
	/// Tracks camera visibility for IsVisible; Unity calls these for the renderers on this object.
	/// </summary>
	void OnBecameVisible() {
		m_isVisible = true;
	}

	void OnBecameInvisible() {
		m_isVisible = false;
	}

	/// <summary>
	/// Calls made before Start do nothing, because the renderer and its materials are cached there.
	/// </summary>
	public void DissolveValue( float value ) {
		if ( m_sr != null ) {
			for ( int i = 0; i < m_srMats.Length; ++i ) {
				m_srMats[i].SetFloat( "_Threshold", value );
			}
		}
	}

	public void AddColorValue( Color value ) {
		if ( m_sr != null ) {
			for ( int i = 0; i < m_srMats.Length; ++i ) {
				m_srMats[i].SetColor( "_Color", value );
			}
		}
	}

	/// <summary>
	/// Sets "_Alpha" on the sub image's materials; like DissolveValue, it needs Start to have run
	/// first.
	/// </summary>
	public void BlurValue( float value ) {
		if ( m_bsr != null ) {
			for ( int i = 0; i < m_bsrMats.Length; ++i ) {
				m_bsrMats[i].SetFloat( "_Alpha", value );
			}
		}
	}

	/// <summary>
	/// Records one captured object: its root, its category, its starting position, and the original
	/// sprite, collider and rigidbody state of its hierarchy, so that Reset can restore them.
	/// </summary>
	public class WallScratchHitObj {
		public class HitObjData {
			public enum HitObjDataType {
				Sprite,
				Collider,
				Rigidbody
			}

			/// <summary>
			/// One entry per component instance ID; m_activeType holds a collider's enabled state
			/// as 1 or 0, and the sorting and rigidbody fields are filled only for their own type.
			/// </summary>
			public HitObjDataType m_type;
			public int m_instanceId;
			public byte m_activeType;
			public string m_sortingLayerName;
			public int m_sortingLayerId;
			public bool m_rigidbodyIsKinematic;
			public bool m_rigidbodySimulated;
		}

		public enum ObjType {
			Stage,
			Enemmy,
			Gimmick
		}

		public GameObject m_parent;
		public ObjType m_type;
		public Vector3 m_initPos;
		public int m_instanceId;
		public List<HitObjData> m_hitObjDatas = new List<HitObjData>();

		public WallScratchHitObj( GameObject parent, ObjType type, Vector3 pos ) {
			m_parent = parent;
			m_type = type;
			m_initPos = pos;
			// The root's instance ID is the key for duplicate checks in both the wall's list and
			// GimmickManager.
			m_instanceId = m_parent.GetInstanceID();

			// 船の演出物だったら高さ調整
			if ( m_parent.name == "Ship(Clone)" ) {
				m_initPos.z = 20f;
			}

			// Stage and gimmick roots are moved to z = 20 right away, even when the caller then
			// finds a duplicate and never calls SetUp.
			if ( type != ObjType.Enemmy ) {
				m_parent.transform.localPosition = new Vector3( m_parent.transform.localPosition.x, m_parent.transform.localPosition.y, 20f );
			}
		}

		/// <summary>
		/// Captures the object. It makes passes over every transform under the root, skipping the
		/// Player and Weapon layers, and records each component's original state before changing
		/// it.
		/// </summary>
		public void SetUp() {
			m_parent.transform.localPosition = new Vector3( m_parent.transform.localPosition.x, m_parent.transform.localPosition.y, 20f );

			Transform[] transes = m_parent.GetComponentsInChildren<Transform>();
			foreach ( Transform tran in transes ) {
				if ( tran.gameObject.layer == LayerMask.NameToLayer( "Player" ) || tran.gameObject.layer == LayerMask.NameToLayer( "Weapon" ) ) {
					continue;
				}

				SpriteRenderer[] spriteRenderers = tran.GetComponents<SpriteRenderer>();
				for ( int i = 0; i < spriteRenderers.Length; ++i ) {
					if ( spriteRenderers[i] != null && !ExclusionTarget( spriteRenderers[i].gameObject.name ) ) {
						HitObjData hitObjData = new HitObjData();
						hitObjData.m_type = HitObjData.HitObjDataType.Sprite;
						hitObjData.m_instanceId = spriteRenderers[i].GetInstanceID();
						hitObjData.m_sortingLayerName = spriteRenderers[i].sortingLayerName;
						hitObjData.m_sortingLayerId = spriteRenderers[i].sortingLayerID;

						// A component already recorded keeps its first snapshot, so a repeated
						// SetUp cannot replace the original values with the greyed or disabled
						// ones.
						bool flag = false;
						for ( int j = 0; j < m_hitObjDatas.Count; ++j ) {
							if ( m_hitObjDatas[j].m_instanceId == hitObjData.m_instanceId ) {
								flag = true;
							}
						}

						if ( !flag ) {
							m_hitObjDatas.Add( hitObjData );
						}

						spriteRenderers[i].sortingLayerName = "CloseFar2";
						spriteRenderers[i].sortingLayerID = SortingLayer.NameToID( "CloseFar2" );
						// The sprite is dimmed to 70% brightness and moved to CloseFar2.
						spriteRenderers[i].color = new Color( 0.7f, 0.7f, 0.7f, 1f );
					}
				}
			}

			foreach ( Transform tran in transes ) {
				if ( tran.gameObject.layer == LayerMask.NameToLayer( "Player" ) || tran.gameObject.layer == LayerMask.NameToLayer( "Weapon" ) ) {
					continue;
				}

				BoxCollider2D[] colliders = tran.GetComponents<BoxCollider2D>();
				for ( int i = 0; i < colliders.Length; ++i ) {
					if ( colliders[i] != null && !ExclusionTarget( colliders[i].gameObject.name ) ) {
						HitObjData hitObjData = new HitObjData();
						hitObjData.m_type = HitObjData.HitObjDataType.Collider;
						hitObjData.m_instanceId = colliders[i].GetInstanceID();
						hitObjData.m_activeType = ( byte )( colliders[i].enabled ? 1 : 0 );

						bool flag = false;
						for ( int j = 0; j < m_hitObjDatas.Count; ++j ) {
							if ( m_hitObjDatas[j].m_instanceId == hitObjData.m_instanceId ) {
								flag = true;
							}
						}

						if ( !flag ) {
							m_hitObjDatas.Add( hitObjData );
						}

						// Each collider is disabled whatever its prior state; Reset restores the
						// recorded enabled state.
						colliders[i].enabled = false;
					}
				}

				PolygonCollider2D[] pccolliders = tran.GetComponents<PolygonCollider2D>();
				for ( int i = 0; i < pccolliders.Length; ++i ) {
					if ( pccolliders[i] != null && !ExclusionTarget( pccolliders[i].gameObject.name ) ) {
						HitObjData hitObjData = new HitObjData();
						hitObjData.m_type = HitObjData.HitObjDataType.Collider;
						hitObjData.m_instanceId = pccolliders[i].GetInstanceID();
						hitObjData.m_activeType = (byte)(pccolliders[i].enabled ? 1 : 0);

						bool flag = false;
						for ( int j = 0; j < m_hitObjDatas.Count; ++j ) {
							if ( m_hitObjDatas[j].m_instanceId == hitObjData.m_instanceId ) {
								flag = true;
							}
						}

						if ( !flag ) {
							m_hitObjDatas.Add( hitObjData );
						}

						pccolliders[i].enabled = false;
					}
				}

				CircleCollider2D[] cccolliders = tran.GetComponents<CircleCollider2D>();
				for ( int i = 0; i < cccolliders.Length; ++i ) {
					if ( cccolliders[i] != null && !ExclusionTarget( cccolliders[i].gameObject.name ) ) {
						HitObjData hitObjData = new HitObjData();
						hitObjData.m_type = HitObjData.HitObjDataType.Collider;
						hitObjData.m_instanceId = cccolliders[i].GetInstanceID();
						hitObjData.m_activeType = ( byte )( cccolliders[i].enabled ? 1 : 0 );

						bool flag = false;
						for ( int j = 0; j < m_hitObjDatas.Count; ++j ) {
							if ( m_hitObjDatas[j].m_instanceId == hitObjData.m_instanceId ) {
								flag = true;
							}
						}

						if ( !flag ) {
							m_hitObjDatas.Add( hitObjData );
						}

						cccolliders[i].enabled = false;
					}
				}

				Rigidbody2D rigid = tran.GetComponent<Rigidbody2D>();
				if ( rigid != null && !ExclusionTarget( rigid.gameObject.name ) ) {
					HitObjData hitObjData = new HitObjData();
					hitObjData.m_type = HitObjData.HitObjDataType.Rigidbody;
					hitObjData.m_instanceId = rigid.GetInstanceID();
					hitObjData.m_activeType = 1;
					hitObjData.m_rigidbodyIsKinematic = rigid.isKinematic;
					hitObjData.m_rigidbodySimulated = rigid.simulated;

					bool flag = false;
					for ( int j = 0; j < m_hitObjDatas.Count; ++j ) {
						if ( m_hitObjDatas[j].m_instanceId == hitObjData.m_instanceId ) {
							flag = true;
						}
					}

					if ( !flag ) {
						m_hitObjDatas.Add( hitObjData );
					}

					// Rigidbodies are frozen by making them kinematic and unsimulated, and their
					// earlier values are kept for Reset.
					rigid.isKinematic = true;
					rigid.simulated = false;
				}
			}

			// Enemies are petrified and gimmicks flagged as WallMimicry; the root is checked
			// first, then the first match in its hierarchy.
			if ( m_type == ObjType.Enemmy ) {
				EnemyBase enemyBase = m_parent.GetComponent<EnemyBase>();
				if ( enemyBase != null ) {
					enemyBase.GetComponent<EnemyBase>().Petrification();
				} else {
					Transform[] trans = m_parent.GetComponentsInChildren<Transform>();
					foreach ( Transform tran in trans ) {
						enemyBase = tran.GetComponent<EnemyBase>();
						if ( enemyBase != null ) {
							enemyBase.GetComponent<EnemyBase>().Petrification();
							break;
						}
					}
				}
			} else if ( m_type == ObjType.Gimmick ) {
				GimmickBase gimmickBase = m_parent.GetComponent<GimmickBase>();
				if ( gimmickBase != null ) {
					gimmickBase.GetComponent<GimmickBase>().WallMimicry = true;
				} else {
					Transform[] trans = m_parent.GetComponentsInChildren<Transform>();
					foreach ( Transform tran in trans ) {
						gimmickBase = tran.GetComponent<GimmickBase>();
						if ( gimmickBase != null ) {
							gimmickBase.GetComponent<GimmickBase>().WallMimicry = true;
							break;
						}
					}
				} 
			}
		}

		/// <summary>
		/// Undoes SetUp record by record. Each pass puts the root back at its start position, lifts
		/// the petrification or WallMimicry flag, and restores the components whose ID matches.
		/// With no records, nothing is restored, not even the position.
		/// </summary>
		public void Reset() {
			for ( int i = 0; i < m_hitObjDatas.Count; ++i ) {
				// 地面判定を回復させない場合は受けた判定回数分だけ位置補正をする為、初期位置を先に入れる
				m_parent.transform.localPosition = m_initPos;

				if ( m_type == ObjType.Enemmy ) {
					EnemyBase enemyBase = m_parent.GetComponent<EnemyBase>();
					if ( enemyBase != null ) {
						enemyBase.GetComponent<EnemyBase>().PetrificationCancellation();
					} else {
						Transform[] trans = m_parent.GetComponentsInChildren<Transform>();
						foreach ( Transform tran in trans ) {
							enemyBase = tran.GetComponent<EnemyBase>();
							if ( enemyBase != null ) {
								enemyBase.GetComponent<EnemyBase>().PetrificationCancellation();
								break;
							}
						}
					}
				} else if ( m_type == ObjType.Gimmick ) {
					GimmickBase gimmickBase = m_parent.GetComponent<GimmickBase>();
					if ( gimmickBase != null  ) {
						gimmickBase.GetComponent<GimmickBase>().WallMimicry = false;
					} else {
						Transform[] trans = m_parent.GetComponentsInChildren<Transform>();
						foreach ( Transform tran in trans ) {
							gimmickBase = tran.GetComponent<GimmickBase>();
							if ( gimmickBase != null ) {
								gimmickBase.GetComponent<GimmickBase>().WallMimicry = false;
								break;
							}
						}
					} 
				}

				// スプライト復旧
				Transform[] transes = m_parent.GetComponentsInChildren<Transform>();
				foreach ( Transform tran in transes ) {
					SpriteRenderer[] spriteRenderers = tran.GetComponents<SpriteRenderer>();
					for ( int j = 0; j < spriteRenderers.Length; ++j ) {
						if ( spriteRenderers[j] != null && spriteRenderers[j].GetInstanceID() == m_hitObjDatas[i].m_instanceId ) {
							spriteRenderers[j].sortingLayerName = m_hitObjDatas[i].m_sortingLayerName;
							spriteRenderers[j].sortingLayerID = m_hitObjDatas[i].m_sortingLayerId;
							// Sprites return to their recorded sorting layer but to opaque white,
							// not to a recorded colour.
							spriteRenderers[j].color = new Color( 1f, 1f, 1f, 1f );
						}
					}
				}

				// コライダー復活
				foreach ( Transform tran in transes ) {
					BoxCollider2D[] colliders = tran.GetComponents<BoxCollider2D>();
					for ( int j = 0; j < colliders.Length; ++j ) {
						if ( colliders[j] != null && colliders[j].GetInstanceID() == m_hitObjDatas[i].m_instanceId ) {
							colliders[j].enabled = m_hitObjDatas[i].m_activeType == 1 ? true : false;
						}
					}

					PolygonCollider2D[] pccolliders = tran.GetComponents<PolygonCollider2D>();
					for ( int j = 0; j < pccolliders.Length; ++j ) {
						if ( pccolliders[j] != null && pccolliders[j].GetInstanceID() == m_hitObjDatas[i].m_instanceId ) {
							pccolliders[j].enabled = m_hitObjDatas[i].m_activeType == 1 ? true : false;
						}
					}

					CircleCollider2D[] cccolliders = tran.GetComponents<CircleCollider2D>();
					for ( int j = 0; j < cccolliders.Length; ++j ) {
						if ( cccolliders[j] != null && cccolliders[j].GetInstanceID() == m_hitObjDatas[i].m_instanceId ) {
							cccolliders[j].enabled = m_hitObjDatas[i].m_activeType == 1 ? true : false;
						}
					}
				}

				// 剛体復活
				foreach ( Transform tran in transes ) {
					Rigidbody2D rigid = tran.GetComponent<Rigidbody2D>();
					if ( rigid != null && rigid != null && rigid.GetInstanceID() == m_hitObjDatas[i].m_instanceId ) {
						rigid.isKinematic = m_hitObjDatas[i].m_rigidbodyIsKinematic;
						rigid.simulated = m_hitObjDatas[i].m_rigidbodySimulated;
					}
				}
			}

			// Clearing the records lets the same object be captured again later.
			m_hitObjDatas.Clear();
		}

		/// <summary>
		/// Example: for a gimmick root named Torch(Clone), a child whose name contains "Block"
		/// keeps its sprite, colliders and rigidbody untouched; for a StageGate root, the same
		/// holds for names containing "Key". Stage and enemy roots exclude nothing.
		/// </summary>
		private bool ExclusionTarget( string tragetName ) {
			if ( m_type == ObjType.Gimmick && m_parent != null ) {
				if ( m_parent.name.Contains( "Torch" ) || m_parent.name.Contains("SwitchDevice") ) {
					if ( tragetName.Contains( "Block" ) ) {
						return true;
					}
				} else if ( m_parent.name.Contains( "StageGate" ) ) {
					if ( tragetName.Contains( "Key" ) ) {
						return true;
					}
				}
			}

			return false;
		}
	}
}
