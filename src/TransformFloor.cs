/*
 * Builds a walkway between two end points and reports whether a position lies in the box above
 * either end. SetUp places point1 at this object and point2 from the arrangement data, spaces the
 * passage object and its copies between them, and gathers the child Animators. inStartPointCheck
 * picks the start and end points and the travel direction, which inEndPointCheck then relies on.
 * Each update turns the Animators off while the player is far from both points. The floor
 * registers with BattleManager in Awake and unregisters on destroy.
 */
using UnityEngine;

public class TransformFloor : GimmickBase, IGimmickArrangement
{

	[SerializeField]//entryパラメータ
	private Transform m_point1;
	[SerializeField]
	private Transform m_point2;
	private Transform m_startPoint;
	private Transform m_endPoint;

	private float m_dir;

	[SerializeField]//entryパラメータ
	private float m_passageFloorWigth;
	[SerializeField]//entryパラメータ
	private float m_passageWigth;
	[SerializeField]//entryパラメータ
	private GameObject m_passage;



	[SerializeField]
	private float m_areaHeight = 1.28f;
	[SerializeField]
	private float m_areaWidthHalf = 0.64f;
	[SerializeField]
	private float m_endOffsetX = -0.64f;//endポジションの左右に0.64の横幅が+-で加算されているので、-0.64を乗算することで内部側の判定箇所になる


	[SerializeField]//entryパラメータ
	private float m_enableAnimatorPlayerDistance;

	private Animator[] m_animators;
	private bool m_enableAnimator = true;

	protected override void Awake()
	{
		base.Awake();
		BattleManager.Instance.addTransformFloor(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (BattleManager.IsInstance)
		{
			BattleManager.Instance.removeTransformFloor(this);
		}
	}

	public override void update()
	{
		enableAnimatorCheck();
	}


	/// <summary>
	/// Distances are measured in the XY plane only. The Animators switch off only when the player
	/// is beyond m_enableAnimatorPlayerDistance from both points. The m_enableAnimator flag makes
	/// each switch touch the Animators once, not every frame. Relies on SetUp having filled
	/// m_animators.
	/// </summary>
	private void enableAnimatorCheck()
	{
		if (PlayerController.IsInstance)
		{
			var distance = PlayerController.Instance.PlayerCenterPos - m_point1.transform.position;
			if (m_enableAnimatorPlayerDistance < new Vector2(distance.x, distance.y).magnitude)
			{
				distance = PlayerController.Instance.PlayerCenterPos - m_point2.transform.position;
				if (m_enableAnimatorPlayerDistance < new Vector2(distance.x, distance.y).magnitude)
				{
					if (m_enableAnimator)
					{
						m_enableAnimator = false;
						for (int i = 0; i < m_animators.Length; i++)
						{
							m_animators[i].enabled = false;
						}

					}
					return;
				}
			}

			if (!m_enableAnimator)
			{
				m_enableAnimator = true;
				for (int i = 0; i < m_animators.Length; i++)
				{
					m_animators[i].enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns 1 or -1 from the last successful inStartPointCheck, and 0 before any.
	/// </summary>
	public float getMoveDir()
	{
		return m_dir;
	}

	private float getMoveDirCalc()
	{
		return m_startPoint.position.x < m_endPoint.position.x ? 1f : -1f;
	}

	public bool inStartPointCheck(Vector3 pos)
	{
		// When pos lies in both boxes, point1 is tested first and becomes the start. When it lies
		// in neither, both points become null, m_dir keeps its old value and the check returns
		// false.
		m_endPoint = inPointCheck(m_point1, pos) ? m_point2 :
					inPointCheck(m_point2, pos) ? m_point1 : null;

		m_startPoint = m_endPoint == null ? null :
						m_endPoint == m_point1 ? m_startPoint = m_point2 : m_startPoint = m_point1;

		if (m_endPoint != null)
		{
			m_dir = getMoveDirCalc();
		}

		return m_endPoint != null;
	}

	/// <summary>
	/// With m_dir 1 and the default offset, pos.x - 0.64 must fall within end.x ± 0.64. So pos.x
	/// must lie between end.x and end.x + 1.28, at or past the end point in the travel direction.
	/// </summary>
	public bool inEndPointCheck(Vector3 pos)
	{
		return inPointCheck(m_endPoint, pos, m_endOffsetX * m_dir);
	}


	/// <summary>
	/// The box spans point.x ± m_areaWidthHalf and point.y up to point.y + m_areaHeight, so it sits
	/// on top of the point.
	/// </summary>
	private bool inPointCheck(Transform point, Vector3 pos, float offset = 0)
	{
		return GameParameter.checkInRange(pos.x + offset, point.position.x - m_areaWidthHalf, point.position.x + m_areaWidthHalf) &&
			GameParameter.checkInRange(pos.y, point.position.y, point.position.y + m_areaHeight);
	}

	public void SetUp(BaseData.GimmickArrangementData param)
	{
		float distance;
		int passageNum;
		float jump;
		float passageStartPosX;
		GameObject passageObj;

		m_point1.transform.position =
			new Vector3(transform.position.x, transform.position.y, m_point1.position.z);

		m_point2.transform.position =
			new Vector3(param.m_fParam[0], param.m_fParam[1], m_point2.position.z);

		distance = Mathf.Abs(m_point1.transform.position.x - m_point2.transform.position.x) - m_passageFloorWigth; //左右に0.5ずつ作りが足りないので引く

		// Example: point1.x 0, point2.x 5, floor width 1 and passage width 1.2 give distance 4,
		// passageNum 4, jump 1 and a start x of 0. The existing passage goes to x 1, and the
		// copies go to 2, 3 and 4.
		passageNum = ((int)(distance / m_passageWigth)) + 1;

		jump = distance / passageNum;
		passageStartPosX = ((m_point1.transform.position.x < m_point2.transform.position.x ? m_point1.transform.position.x : m_point2.transform.position.x) + (m_passageFloorWigth / 2)) - (jump / 2);

		setPassagePos(m_passage, passageStartPosX + jump);//初期状態で作ってあるのでそれようの川の足場を位置設定、

		for (int i = 1; i < passageNum; i++)
		{
			passageObj = Instantiate(m_passage, m_passage.transform.position, transform.rotation, transform);
			setPassagePos(passageObj, passageStartPosX + (jump * (i + 1)));
		}

		m_animators = GetComponentsInChildren<Animator>();
	}

	private void setPassagePos(GameObject passageObj, float posX)
	{
		passageObj.transform.position =
			new Vector3(posX, passageObj.transform.position.y, passageObj.transform.position.z);//yはスタートポジションを引き継ぎ
	}
}
