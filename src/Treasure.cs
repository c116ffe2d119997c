/*
 * Collectible treasure that hides itself in Start when the save data already holds the treasure
 * for the current stage. On the first player contact it records the stage in the save data, plays
 * a sound, hides its "treasure" child, shows the get effect and restores health and mirror
 * according to difficulty. update then waits for the effect Animators to finish before
 * deactivating the object. SetUp picks the sprite by stage number.
 */
using GarraLix;
using UnityEngine;


public class Treasure : GimmickBase, IGimmickArrangement
{
	[SerializeField]
	private Vector2 m_collisionSize;

	private Rect m_collisionRect;

	[SerializeField]
	private Timer m_pickUpTimer;

	[SerializeField]
	private AnimationCurve m_posAnim;

	[SerializeField]
	private AnimationCurve m_scaleAnim;

	[SerializeField]
	private GameObject m_getEffect;

	[SerializeField]
	private SpriteRenderer m_treasureSpriteRenderer;

	private Vector3 m_posInit;

	private Vector3 m_scaleInit;

	private int m_playerLayer;

	private bool m_playerHit;

	private readonly int GET_SE = 123;

	//プレイヤー取得エフェクトアニメ
	private Animator[] m_effectGetAnims;
	private bool m_getEffectFlag;

	//Start
	//生成直後に呼ばれる

	private void Start()
	{
		m_posInit = m_treasureSpriteRenderer.transform.position;
		m_scaleInit = m_treasureSpriteRenderer.transform.localScale;

		m_playerLayer = LayerMask.NameToLayer( "Player" );
		m_effectGetAnims = m_getEffect.GetComponentsInChildren<Animator>();

		// Save data is read and written only for stage numbers 1 to 40, so on other stages the
		// treasure is always shown.
		if( StageFloorDB.Instance.StageNo > 0 && StageFloorDB.Instance.StageNo <= 40 )
		{
			if( SaveData.m_playSaveData.GeTreasure( StageFloorDB.Instance.StageNo ) )
			{
				GameParameter.activeCheckGameObject( gameObject, false );
			}
		}

	}

	//UpDate
	//生成してから２Fめの更新で呼ばれる
	public override void update()
	{
		if( m_getEffectFlag )
		{
			GetAnimEndCheck();
			return;
		}

	}

	public void SetUp( BaseData.GimmickArrangementData param )
	{
		//宝物画像
		if( BattleManager.Instance != null )
		{
			m_treasureSpriteRenderer.sprite = BattleManager.Instance.GetTreasureSprite( StageFloorDB.Instance.StageNo );
		}
		else
		{

		}

	}

	//フレームコリジョン
	//コリジョンがEnterした時
	void OnTriggerEnter2D( Collider2D collision )
	{
		// Only colliders that have an attached Rigidbody and sit on the Player layer count.
		if( collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer )
		{

			if( WallMimicry )
			{
				return;
			}

			// m_playerHit makes collection, sound and healing happen once, even if the player
			// re-enters.
			if( !m_playerHit )
			{
				m_playerHit = true;
				GameParameter.playSe(GET_SE, false);

				//プレイヤーがアイテムを取得したフラグ
				if( StageFloorDB.Instance.StageNo > 0 && StageFloorDB.Instance.StageNo <= 40 )
				{
					SaveData.m_playSaveData.m_getTreasureFlag = true;
					SaveData.m_playSaveData.m_getTreasureStageNo = StageFloorDB.Instance.StageNo;
					SaveData.m_playSaveData.SetTreasure( SaveData.m_playSaveData.m_getTreasureStageNo );
					BattleUIManager.Instance.TreasureImageSet();
				}
				else
				{

				}

				Transform obj;
				obj = transform.Find( "treasure" );
				if( obj != null )
				{
					obj.gameObject.SetActive( false );
				}

				//取得エフェクト再生
				m_getEffect.SetActive( true );

				m_getEffectFlag = true;
				// Difficulty 0 restores 3 health and 3 mirror, 1 restores 2 of each, and 2 or any
				// other value restores nothing.
				switch( SaveData.m_playSaveData.m_difficultyType )
				{
					case 0:
						PlayerController.Instance.recover( 3 );//体力回復
						PlayerController.Instance.recoverMP( 3 );//ミラー回復
						break;
					case 1:
						PlayerController.Instance.recover( 2 );//体力回復
						PlayerController.Instance.recoverMP( 2 );//ミラー回復
						break;
					case 2:
						break;
				}
			}

		}
	}

	private void GetAnimEndCheck()
	{
		// The effect counts as finished only when every Animator's layer 0 normalizedTime has
		// reached 1. If no Animators were found, the object stays active and the flag stays set.
		if( m_effectGetAnims != null && 0 < m_effectGetAnims.Length )
		{
			bool animEnd = true;

			for( int i = 0; i < m_effectGetAnims.Length; i++ )
			{
				if( m_effectGetAnims[i].GetCurrentAnimatorStateInfo( 0 ).normalizedTime < 1.0f )
				{
					animEnd = false;
					break;
				}
			}

			if( animEnd )
			{
				GameParameter.activeCheckGameObject( gameObject, false );
				// Clearing the array and the flag stops update from checking again.
				m_effectGetAnims = null;
				m_getEffectFlag = false;
			}
		}

	}
}
