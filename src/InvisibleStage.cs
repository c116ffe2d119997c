/*
 * Stage block that can be passed through until setVisible turns it into a platform. setVisible
 * switches sprite masking, the collider's effector use and a PlatformEffector2D together. The
 * first time the block acts as a platform while the player is inside its area, update plays an
 * appearance sound. Awake registers the block with the BattleManager and OnDestroy unregisters it.
 */
using UnityEngine;

public class InvisibleStage : GimmickBase {

	[SerializeField] private SpriteRenderer m_spriteRenderer;
	[SerializeField] private Collider2D m_collider;
	[SerializeField] private PlatformEffector2D m_effector;

	private bool m_firstTimeSEPlay;
	private Rect m_rect;

	public void setupComponent(){
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_collider = GetComponent<Collider2D>();
		m_effector = gameObject.AddComponent<PlatformEffector2D>();

		// The effector acts only on colliders in the Enemy layer.
		m_effector.colliderMask = LayerMask.GetMask("Enemy");

		//最初のボタンによってプラットフォーム化される仕掛けなので、最初は通過できるようにしておく
		m_effector.useOneWay = false;
	}

	/// <summary>
	/// 指定透明化ステージのスプライトオブジェクトを走査して保持する処理
	/// </summary>
	protected override void Awake()
	{
		//SpriteにPlatformEffectorを追加してから元色に色復元するのはスプライトマスクしてる都合で色が変化してしまうので。。
		Color originalColor = m_spriteRenderer.color;

		base.Awake();
		
		// Alpha is forced to 1 while the saved RGB values are kept.
		m_spriteRenderer.color = new Color( originalColor.r, originalColor.g, originalColor.b, 1);
		
		SingletonMonoBehaviour<BattleManager>.Instance.addInvisibleStage(this);
		
		gameObject.tag = SingletonMonoBehaviour<BattleDefineManager>.Instance.GimmickTag;

		m_firstTimeSEPlay = false;
		// Rect treats the given point as its minimum corner, so this area runs from the object's
		// position out by the collider's bounds size; update tests the player against it.
		m_rect = new Rect(new Vector2( transform.position.x, transform.position.y ), new Vector2(m_collider.bounds.size.x, m_collider.bounds.size.y));
	}

	/// <summary>
	/// 定透明化ステージのスプライトオブジェクトをリストから削除する処理
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();	
		// Removal is skipped when no BattleManager instance exists.
		if( SingletonMonoBehaviour<BattleManager>.IsInstance == true )
		{
			SingletonMonoBehaviour<BattleManager>.Instance.removeInvisibleStage(this);
		}
	}

	/// <summary>
	/// 透明化ステージの表示制御処理
	/// </summary>
	/// <param name="visible">true:表示状態,false:非表示状態</param>
	public void setVisible(bool visible)
	{
		if (visible == true)
		{
			//SpriteMaskInteraction.VisibleOutsideMaskに設定
			m_spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;

			//ColliderのusedByEffectorをtrueにしてplatform化
			m_collider.usedByEffector = true;

			//PlatformEffectorも有効に
			m_effector.enabled = true;
		}
		else
		{
			//SpriteMaskInteraction.Noneに設定
			m_spriteRenderer.maskInteraction = SpriteMaskInteraction.None;

			//ColliderのusedByEffectorをfalseにしてplatform解除
			m_collider.usedByEffector = false;

			//PlatformEffectorも無効に
			m_effector.enabled = false;
		}
	}

	/// <summary>
	/// プラットフォーム化した最初の時だけ、プレイヤーが接触していればSEを鳴らす
	/// </summary>
	public override void update()
	{
		//プラットフォーム状態（プラットフォームエフェクト起動）で最初の時だけプレイヤー有無チェック
		//プラットフォームになったときに最初だけプレイヤーと接触してるなら、SEを鳴らす
		if( ( m_collider.usedByEffector == true ) && (m_firstTimeSEPlay == false) )
		{
			// m_firstTimeSEPlay is set only here and reset only in Awake, so the sound plays at
			// most once per object.
			if(PlayerController.Instance.CollisionRect(m_rect) == true)
			{
				m_firstTimeSEPlay = true;
				GameParameter.playSe( GarraLix.Audio.SE_ID.APPEARANCE, false );
			}
		}
	}
}
