/*
 * Breakable lamp gimmick. SetUp chooses a sprite set, hit points and a drop item, and update
 * cycles through the set's frames on a counter. A hit through either damage hook only starts a
 * shake and blocks further hits. When the shake ends, BreakChaeck takes one hit point; at zero it
 * disables the collider and renderer, drops the item, plays the break animation and plays the
 * sound. restart resets the break animation after the base restart runs.
 */
using UnityEngine;
using System.Collections.Generic;
using GarraLix.Audio;

public class LampLight : GimmickDamage, IGimmickArrangement {

	private const int SHAKE_COUNT = 10;	/// < ゆれカウント

	private SpriteRenderer	m_spriteRender;		/// < スプライト
	private LAMPLIGHT		m_type;				/// < タイプ
	private short 			m_dropItemId;		/// < 落とすアイテム
	private bool			m_isShakeStart;		/// < ゆれ開始
	private bool 			m_isDamageFlag;		/// < ダメージフラグ
	[SerializeField] private SimpleAnimatorControl m_animeControlBreak = null;
	private Counter		 m_counter;				/// < カウンター
	private int			 m_spriteIndex;			/// < スプライトのINDEX
	private readonly int BREAK_SE = (int)SE_ID.DESTROYED_BREAKABLE_BLOCK;

	/// < カンテラライトのスプライトリスト
	[SerializeField] private List<SpriteList> m_spriteList = new List<SpriteList>();		

	[System.Serializable]
	public class SpriteList
	{
		public List<Sprite> m_sprite = new List<Sprite>();

		public SpriteList( List<Sprite> sprite )
		{
			m_sprite = sprite;
		}
	}

	private enum LAMPLIGHT : int
	{
		Stage1	= 0,
		Stage2,
		Stage3,
		Stage4,
		Stage5,
	}

	private int 			m_hp = 1;						/// < hp
	/// <summary>
	/// One flag per difficulty, at indices 0 to 3, passed on to the drop manager.
	/// </summary>
	private bool[]			m_difficultyDropFlag = new bool[4]; /// < 難易度ごとのドロップ情報

	private Vector3			m_initPos = new Vector3();		/// < 初期位置
	private int 			m_shakeCount = SHAKE_COUNT;		/// < ゆれカウント
	/// <summary>
	/// The number of frames the counter waits between sprite changes; Animation re-arms the counter
	/// with this value after each change.
	/// </summary>
	[SerializeField] private int 			m_frame_scale = 24;		/// < フレームスケール

	// Use this for initialization
	void Start () 
	{
		if(m_spriteRender == null) {
			m_spriteRender = transform.GetComponent<SpriteRenderer>();
		}

		m_counter = Counter.create( m_frame_scale, true);
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	private void LampLightSetUp()
	{
		if(m_spriteRender == null) {
			m_spriteRender = transform.GetComponent<SpriteRenderer>();
		}
		m_spriteRender.sprite = m_spriteList[(int)m_type].m_sprite[0];
	}

	/// <summary>
	/// アップデート
	/// </summary>
	public override void update()
	{
		if(m_isShakeStart) {
			if(DamageShake()) {
				BreakChaeck();
			}
		}
		Animation();
	}

	/// <summary>
	/// アニメーション
	/// </summary>
	private void Animation()
	{
		if( m_counter.update() == true )
		{
			// The index wraps within the current type's sprite list.
			m_spriteIndex = GameParameter.wrap(m_spriteIndex + 1, 0, m_spriteList[(int)m_type].m_sprite.Count);

			m_counter.set( m_frame_scale );
		
			m_spriteRender.sprite = m_spriteList[(int)m_type].m_sprite[m_spriteIndex];
		}
	}

	/// <summary>
	/// 破壊チェック
	/// </summary>
	private void BreakChaeck()
	{
		// Clearing the flag here lets the next hit land only after the shake has finished, so each
		// accepted hit costs one hit point.
		m_isDamageFlag = false;
		m_hp--;
		if(m_hp <= 0) {
			m_hp = 0;
			GetComponent<BoxCollider2D>().enabled = false;
			GetComponent<SpriteRenderer>().enabled = false;
			if(m_dropItemId != 0) {	
				// The drop direction is 0 when the player's normalized direction is exactly 1, and
				// 1 otherwise.
				int rot = PlayerController.Instance.getDirNormalize() == 1.0f ? 0 : 1;
				SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(m_dropItemId, this.transform.position, (short)rot, m_difficultyDropFlag, true, false);
			}
			if(m_animeControlBreak != null) {
				m_animeControlBreak.Play(true, breakGimmick);
			}
			AudioManager.Instance.PlaySe(BREAK_SE);
		}
	}

	/// <summary>
	/// ギミックダメージ処理
	/// </summary>
	/// <returns></returns>
	protected override bool damageGimmickAction() {
		// A hit is rejected once the lamp is broken, or while an earlier hit is still shaking.
		if(m_hp <= 0) {
			return false;
		}
		if(m_isDamageFlag) {
			return false;
		}
		m_initPos = this.transform.localPosition;
		m_isShakeStart = true;
		m_isDamageFlag = true;
		return true;
	}

	/// <summary>
	/// ギミックダメージ処理
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	protected override bool damageMagicGimmickAction(Constants.AttributeType type) {
		if(m_hp <= 0) {
			return false;
		}
		if(m_isDamageFlag) {
			return false;
		}
		m_initPos = this.transform.localPosition;
		m_isShakeStart = true;
		m_isDamageFlag = true;
		// The shake still starts for Thunder and Fire; only the returned value differs.
		if(type == Constants.AttributeType.Thunder || type == Constants.AttributeType.Fire) {
			return false;
		} else {
			return true;
		}
	}

		/// <summary>
	/// セットアップ
	/// </summary>
	/// <param name="param"></param>
	public void SetUp( BaseData.GimmickArrangementData param )
	{
		m_type = (LAMPLIGHT)param.m_sParam[0];
		m_hp = (int)param.m_sParam[1];
		m_dropItemId = param.m_sParam[2];
		// Difficulty flags are read only when there are at least seven short parameters; a value
		// of 1 sets the flag.
		if(param.m_sParam.Length > 6) {
			m_difficultyDropFlag[0] = param.m_sParam[3] == 1 ? true : false;
			m_difficultyDropFlag[1] = param.m_sParam[4] == 1 ? true : false;
			m_difficultyDropFlag[2] = param.m_sParam[5] == 1 ? true : false;
			m_difficultyDropFlag[3] = param.m_sParam[6] == 1 ? true : false;
		}
		// A zero or negative hit count becomes 1, so the lamp never starts out already broken.
		if(m_hp <= 0) {
			m_hp = 1;
		}
		LampLightSetUp();
	}

	/// <summary>
	/// 通過ポイント通過時処理
	/// </summary>
	public override void passRestartPoint()
	{
	}

	/// <summary>
	/// セーブデータからのレストア処理
	/// </summary>
	public override void restart()
	{
		base.restart();
		if(m_animeControlBreak != null) {
			m_animeControlBreak.ReSet(true);
		}
	}

	/// <summary>
	/// リスタート処理
	/// </summary>
	public override void reset()
	{
		base.reset();
	}

	/// <summary>
	/// ダメージ時ゆれ
	/// </summary>
	/// <returns></returns>
	private bool DamageShake()
	{
		// Counts down from 10. The first ten calls jitter the lamp, and the eleventh restores
		// m_initPos, resets the count and reports that the shake is done.
		m_shakeCount--;
		
		if(m_shakeCount < 0) {
			m_shakeCount = SHAKE_COUNT;
			m_isShakeStart = false;
			transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, m_initPos.z);
			return true;
		}
		
		// Each axis moves by 0, 0.01 or 0.02, and the offset is flipped negative when its second
		// roll is 5 or more. Offsets build up on the current position until the lamp is restored.
		float posX = UnityEngine.Random.Range(0, 3) / 100f;
		float posY = UnityEngine.Random.Range(0, 3) / 100f;
		
		int randomX = UnityEngine.Random.Range(0, SHAKE_COUNT);
		int randomY = UnityEngine.Random.Range(0, SHAKE_COUNT);
		if(randomX >= SHAKE_COUNT / 2) {
			posX = -posX;
		}
		if(randomY >= SHAKE_COUNT / 2) {
			posY = -posY;
		}
		Vector3 pos = new Vector3(transform.localPosition.x + posX, transform.localPosition.y + posY, transform.localPosition.z);
		transform.localPosition = pos;
		return false;
	}
}
