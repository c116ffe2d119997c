/*
 * Scrolls this sprite's texture sideways and pushes the player and enemy bodies inside its trigger
 * along the same axis. Start gives any SpriteRenderer its own material and caches the collider,
 * and SetUp sets direction, sprite and size from arrangement data. Each update skips everything
 * when both horizontal ends are off screen; otherwise it scrolls the texture, then moves the
 * player and the tracked enemies. The trigger callbacks keep the shared state those moves read: a
 * player-inside flag and a list of enemy rigidbodies.
 */
using UnityEngine;
using System.Collections.Generic;

public class RunSand : GimmickBase ,IGimmickArrangement
{
	//==============================================================
	//　↓ Public Input ↓
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	//　↓ Functions ↓
	//--------------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		m_playerLayer = LayerMask.NameToLayer("Player");
		m_enemyLayer = LayerMask.NameToLayer("Enemy");

		m_renderer = gameObject.GetComponent<SpriteRenderer>();
		if ( m_renderer != null )
		{
			// A fresh material lets the offset written each frame act on this renderer without
			// touching an asset material.
			m_renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
			m_renderer.sharedMaterial.color = new Color(1, 1, 1);
			m_renderer.sharedMaterial.SetTextureOffset("_MainTex", Vector2.zero);
		}
		m_boxCollider2d = gameObject.GetComponent<BoxCollider2D>();
	}
    //--------------------------------------------------------------
    public override void update()
	{
		Vector3 start = gameObject.transform.position;
		// Half the world width is collider width times x scale over two: width 1 at scale 8 gives
		// 4, so the checked points are x-4 and x+4.
		float omega = m_boxCollider2d.size.x * gameObject.transform.localScale.x / 2;
		start = new Vector3(start.x - omega, start.y, start.z);
		Vector3 end = gameObject.transform.position;
		end = new Vector3(end.x + omega, end.y, end.z);

		// Both ends must be off screen to skip, so a wide strip keeps running while either end is
		// visible.
		if (SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(start, -2f, -1f, 3f, 1f)
            && SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(end, -2f, -1f, 3f, 1f))
		{
			return;
		}

		UVScroll();
		PlayerMove();
		EnemyMove();

	}
	//--------------------------------------------------------------
	private void UVScroll()
	{
		if ( m_renderer != null )
		{
			// Repeat wraps the value into 0 to 1: time 5 at speed 0.25 gives 1.25, wrapped to
			// 0.25. A negative speed wraps into the same range and scrolls the other way.
			float offset = Mathf.Repeat( Time.time * m_speed, 1 );

			Vector2 offsetVector = new Vector2(offset, 0);
			m_renderer.sharedMaterial.SetTextureOffset("_MainTex", offsetVector);
		}
	}
	//--------------------------------------------------------------
	private void PlayerMove()
	{
		if ( m_isInArea )
		{
			// The step is a tenth of the speed, 0.025 at the default; subtracting it moves the
			// player toward -x, or toward +x after SetUp negates the speed.
			float moveVector = m_speed / 10.0f;
			Vector3 pos = new Vector3(PlayerController.Instance.Player.transform.localPosition.x - moveVector, PlayerController.Instance.Player.transform.localPosition.y, PlayerController.Instance.Player.transform.localPosition.z);
			PlayerController.Instance.Player.transform.localPosition = pos;

			EdgeCollider2D collider = PlayerController.Instance.GetFloorCheckCollider();
			// A disabled floor-check collider ends the push without waiting for OnTriggerExit2D.
			if (collider != null && !collider.enabled)
			{
				m_isInArea = false;
			}
		}
	}
	//--------------------------------------------------------------
	private void EnemyMove()
	{
		if ( m_collision2DEnemys.Count > 0 )
		{
			float moveVector = m_speed / 20.0f;
			for(int i = 0; i < m_collision2DEnemys.Count; i++)
			{
				EnemyBase enemyBase = m_collision2DEnemys[i].GetComponent<EnemyBase>();
				if ( enemyBase != null )
				{
					Vector3 pos = new Vector3(enemyBase.transform.localPosition.x - moveVector, enemyBase.transform.localPosition.y, enemyBase.transform.localPosition.z);
					enemyBase.transform.localPosition = pos;
				}
			}

			// Resetting i to -1 restarts the scan after each RemoveAt, since later items shift
			// down, so every inactive enemy is dropped.
			for(int i = 0; i < m_collision2DEnemys.Count; i++)
			{
				if ( !m_collision2DEnemys[i].transform.gameObject.activeSelf )
				{
					m_collision2DEnemys.RemoveAt(i);
					i = -1;
				}
			}
		}
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		if ( collision.attachedRigidbody != null )
		{
			if ( collision.gameObject.layer == m_playerLayer )
			{
				m_isInArea = true;
			}

			// Contains prevents duplicates, because this callback repeats every physics step while
			// a body stays inside.
			if (collision.attachedRigidbody != null && collision.gameObject.layer == m_enemyLayer && !m_collision2DEnemys.Contains(collision.attachedRigidbody)) {
				m_collision2DEnemys.Add (collision.attachedRigidbody);
			}
		}
	}
	//--------------------------------------------------------------
	private void OnTriggerExit2D(Collider2D collision)
	{
		if ( collision.gameObject.layer == m_playerLayer )
		{
			m_isInArea = false;
		}

		EnemyBase enemyBase = collision.attachedRigidbody.GetComponent<EnemyBase>();
		if (collision.gameObject.layer == m_enemyLayer || enemyBase != null)
		{
			if ( m_collision2DEnemys.Contains( collision.attachedRigidbody ))
			{
				m_collision2DEnemys.Remove(collision.attachedRigidbody);
			}
		}
	}
	//--------------------------------------------------------------
	public void SetUp( BaseData.GimmickArrangementData param )
	{
		// RIGHT negates the speed, reversing both the scroll and the push; the optional sParam[1]
		// indexes m_sprites.
		m_directionType = (DIRECTIONTYPE)param.m_sParam[0];
		if ( m_directionType == DIRECTIONTYPE.RIGHT )
		{
			m_speed = -m_speed;
		}

		if ( param.m_sParam.Length >= 2 )
		{
			m_index = param.m_sParam[1];

			m_renderer = gameObject.GetComponent<SpriteRenderer>();
			m_renderer.sprite = m_sprites[m_index];
		}

		Vector3 size = new Vector3(param.m_fParam[0], param.m_fParam[1],gameObject.transform.localScale.z);
		gameObject.transform.localScale = size;
	}

	//==============================================================
	//　↓ Private Variable ↓
	//--------------------------------------------------------------
	enum DIRECTIONTYPE
	{
		LEFT = 0,   //　左
		RIGHT,      //　右
	};
	private DIRECTIONTYPE m_directionType;
	private int m_index;
	private float m_speed = 0.25f;
	private SpriteRenderer m_renderer;
	[SerializeField]
	private List<Sprite> m_sprites = new List<Sprite>();
	private int m_playerLayer;
	private int m_enemyLayer;
	private bool m_isInArea;
	private BoxCollider2D m_boxCollider2d;
	private List<Rigidbody2D> m_collision2DEnemys = new List<Rigidbody2D>();
	//==============================================================
	//　↓ Private Function Word ↓
	//--------------------------------------------------------------
}
