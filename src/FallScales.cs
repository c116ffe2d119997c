/*
 * Platform that shakes, drops and can regrow after the player touches it. A player trigger arms
 * m_shakeWaitTimer. When that timer finishes, updateAlways starts m_shakeTimer and rocks the
 * object, and then fallInit frees only vertical movement and starts m_fallTimer. When the fall
 * ends, the object is either deactivated or, with m_recreate set, snapped back to its Start pose
 * at zero scale and grown back along m_recreateAnimSpeed before physics resumes. Update separately
 * freezes the body while events or the gimmick manager pause play, and restores its constraints
 * afterwards.
 */
using UnityEngine;

public class FallScales : GimmickBase, IGimmickArrangement {
	[SerializeField]
	private Rigidbody2D m_rigidbody = null;	//剛体

	[SerializeField]
	private Timer m_shakeWaitTimer = null;		//ゆれ待ち
	[SerializeField]
	private Timer m_shakeTimer = null;		//ゆれ
	/// <summary>
	/// Peak rotation in degrees reached on each side during one shake loop.
	/// </summary>
	[SerializeField]
	private float m_shakeAngle;		// 1ルーにつき振れる角度
	/// <summary>
	/// Number of full swing loops spread over the shake timer. shakeUpdate divides by it, so it
	/// must not be zero.
	/// </summary>
	[SerializeField]
	private int m_shakeLoopNum;		// ルーブ数

	[SerializeField]
	private Timer m_fallTimer = null;		//落下

	[SerializeField]
	private bool m_recreate = false;		//生成

	[SerializeField]
	private Timer m_recreateTimer = null;		//生成

	[SerializeField]
	private AnimationCurve m_recreateAnimSpeed = null;		//生成

	/// <summary>
	/// Captured in Start and used by recreateInit to put the piece back. m_initRot also anchors
	/// every shake angle.
	/// </summary>
	private Vector3 m_initPos;				//シーンのはじめの座標
	private Vector3 m_initScale;			//シーンのはじめの拡大縮小
	private Quaternion m_initRot;			//シーンのはじめの回転

	private int m_playerLayer = 0;
	/// <summary>
	/// Constraints saved while play is paused. RigidbodyConstraints2D.None doubles as the marker
	/// for nothing saved.
	/// </summary>
	private RigidbodyConstraints2D m_wRigConstraints2D;

	private void Start()
	{
		m_playerLayer = LayerMask.NameToLayer("Player");
		m_initPos = transform.position;
		m_initScale = transform.localScale;
		m_initRot = transform.rotation;
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		// A sequence starts only for the player's trigger collider that has a rigidbody and is not
		// tagged DamageArea. It also starts only while no phase timer is Enable, so touching the
		// platform mid-sequence does not restart it.
		if (collision.attachedRigidbody != null &&
			collision.tag != "DamageArea" &&
			collision.isTrigger &&
			collision.gameObject.layer == m_playerLayer &&
			!m_shakeWaitTimer.Enable &&
			!m_shakeTimer.Enable &&
			!m_fallTimer.Enable &&
			!m_recreateTimer.Enable)
		{
			m_shakeWaitTimer.reset();
		}
	}

	private void Update()
	{
		//イベント中ならリジッドボディを停止する(isKinimaticでやると次の座標にたどる用になるため、剛体の物理演算をとめる)
		if (SingletonMonoBehaviour<EventManager>.Instance.IsEvent ||
			SingletonMonoBehaviour<GimmickManager>.Instance.IsStop)
		{
			if (m_wRigConstraints2D == RigidbodyConstraints2D.None)
			{
				m_wRigConstraints2D = m_rigidbody.constraints;
				// Only the falling setup (X and rotation frozen) is switched to FreezeAll. Any
				// other constraint set is saved and later written back unchanged.
				if (m_rigidbody.constraints == (RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation))
				{
					m_rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
				}
			}
		}
		else
		{
			if (m_wRigConstraints2D != RigidbodyConstraints2D.None)
			{
				m_rigidbody.constraints = m_wRigConstraints2D;
				m_wRigConstraints2D = RigidbodyConstraints2D.None;
			}
		}
	}

	public override void updateAlways()
	{
		if (WallMimicry)
		{
			return;
		}

		// Order matters here. A phase that ends in one check starts the next phase, and the
		// following check advances that phase in the same frame.
		shakeCheck();

		fallCheck();

		recreateCheck();


	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// ゆれ
	/// </summary>
	//------------------------------------------------------------------------------
	private void shakeCheck()
	{
		if (m_shakeWaitTimer.Enable &&
			m_shakeWaitTimer.update())
		{
			m_shakeTimer.reset();
		}
		//時間切れでない
		if (m_shakeTimer.Enable)
		{

			if (m_shakeTimer.update())
			{
				fallInit();
			}
			shakeUpdate(m_shakeTimer.getNormalizePositionCheckZero());
		}
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 揺れ中
	/// </summary>
	/// <param name="normalizeTime">正規化時間</param>
	//------------------------------------------------------------------------------
	private void shakeUpdate(float normalizeTime)
	{
		// At the end of the shake the rotation snaps back to the start pose, so the piece falls
		// upright.
		if (normalizeTime >= 1.0f - Mathf.Epsilon)
		{
			transform.rotation = m_initRot;
			return;
		}

		// Folds the overall time into one loop of length 1/m_shakeLoopNum and rescales it to 0..1.
		// For example, with 4 loops a time of 0.3 wraps to 0.05, and times 4 gives 0.2.
		float time_1ru = GameParameter.wrap(normalizeTime, 0.0f, 1.0f / m_shakeLoopNum) * m_shakeLoopNum;

		float angle = 0.0f;
		float t = 0.0f;
		// One loop is one swing: the first quarter goes from 0 to +m_shakeAngle, the middle half
		// from +m_shakeAngle to -m_shakeAngle, and the last quarter back to 0. At time_1ru 0.5, t
		// is 0.5 and the angle is 0.
		if (time_1ru < 0.25f)
		{
			t = time_1ru * 4f;
			angle = Mathf.Lerp(0f, m_shakeAngle, t);
		}
		else if (time_1ru < 0.75)
		{
			t = (time_1ru - 0.25f) * 2f;
			angle = Mathf.Lerp(m_shakeAngle, -m_shakeAngle, t);
		}
		else
		{
			t = (time_1ru - 0.75f) * 4f; ;
			angle = Mathf.Lerp(-m_shakeAngle, 0f, t);
		}

		transform.rotation = Quaternion.Euler(m_initRot.eulerAngles.x, m_initRot.eulerAngles.y, m_initRot.eulerAngles.z + angle);
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 落ちる監視
	/// </summary>
	//------------------------------------------------------------------------------
	private void fallCheck()
	{
		//時間切れか
		if (m_fallTimer.Enable &&
			m_fallTimer.update())
		{
			fallEnd();
		}
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 落ちる
	/// </summary>
	//------------------------------------------------------------------------------
	private void fallInit()
	{
		// Freezing X and rotation leaves only vertical movement free, so the body drops straight
		// down.
		m_rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
		m_fallTimer.reset();
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 落ちた後
	/// </summary>
	//------------------------------------------------------------------------------
	private void fallEnd()
	{
		//生成するか
		if (m_recreate)
		{
			//作成開始
			recreateInit();
		}
		else
		{
			//オフにする
			gameObject.SetActive(false);
		}
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 作成中
	/// </summary>
	//------------------------------------------------------------------------------
	private void recreateCheck()
	{
		//生成するか
		if (m_recreate &&
			m_recreateTimer.Enable)
		{
			//時間切れか
			if (m_recreateTimer.update())
			{
				recreateEnd();
			}
			// Also applied on the finishing frame, so the final scale is m_initScale times the
			// curve value at the timer's last position.
			recreateUpdate(m_recreateTimer.getNormalizePosition());
		}
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 作成開始
	/// </summary>
	//------------------------------------------------------------------------------
	private void recreateInit()
	{
		transform.position = m_initPos;
		// Zero scale and simulated set to false keep the regrowing piece hidden and out of physics
		// until recreateEnd.
		transform.localScale = Vector3.zero;
		transform.rotation = m_initRot;
		m_rigidbody.simulated = false;
		m_rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
		m_recreateTimer.reset();
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 作成中
	/// </summary>
	//------------------------------------------------------------------------------
	private void recreateUpdate(float normarizeTime)
	{
		transform.localScale = m_initScale * m_recreateAnimSpeed.Evaluate(normarizeTime);
	}

	//------------------------------------------------------------------------------
	/// <summary>
	/// 作成終わり
	/// </summary>
	//------------------------------------------------------------------------------
	private void recreateEnd()
	{
		// Constraints stay at FreezeAll from recreateInit, so the regrown piece holds still until
		// the next touch reaches fallInit.
		m_rigidbody.simulated = true;
	}

	//------------------------------------------------------------------
	/// <summary>
	/// 初期化：セットアップパラメーター
	/// </summary>
	/// <param name="param">データタイプ</param>
	//------------------------------------------------------------------
	public void SetUp(BaseData.GimmickArrangementData param)
	{
		// Replaces the inspector shake timer with one whose length is the first float parameter,
		// so m_fParam must hold at least one value.
		m_shakeTimer = Timer.create(param.m_fParam[0], false);
	}
}
