/*
 * Moves a Transform by world position, or a RectTransform by local position, along y = a·x² +
 * tan·x measured from the start point. Here tan is the launch slope and a makes the curve pass
 * through the end point. Set fixes these values, and Update is then called each frame. With sec >
 * 0 the object reaches the end after sec seconds and then reports done; otherwise x advances at
 * speed, the Transform turns to follow the curve, and it never reports done.
 */
using UnityEngine;

/// <summary>
/// 放物運動をします。
/// <para>Update()をすれば動きます。終了判定値はreturn値で返します。</para>
/// </summary>
public class ParabolaMove
{
	Transform m_transform;
	RectTransform m_rect;
	float m_targetSec;
	float m_nowSec;
	float m_speed;

	bool m_isEnd;

	public bool IsEnd{ get{ return m_isEnd; } }


#region parameter
	float m_tan;
	Vector3 m_distance;
	float m_a;
	float m_addX;
	Vector3 m_startPosition;
	Vector3 m_goalPosition;
	float m_front;
	float m_parabolaDeltaAngleDir;
	float m_parabolaAngle;
#endregion parameter

	public ParabolaMove() 
	{ 
		
	}

	/// <summary>
	/// 更新します<para>return:終了判定</para>
	/// </summary>
	public bool Update () 
	{
		if (m_targetSec > 0) 
		{
			MoveSecond ();	
		}
		else 
		{
			MoveSpeed ();
		}

		return m_isEnd;
	}

	/// <summary>
	/// 秒数で移動
	/// </summary>
	void MoveSecond() 
	{
		if (m_targetSec >= m_nowSec) 
		{
			m_nowSec += Time.deltaTime;
			float sec = m_nowSec / m_targetSec;
			// Clamped so the final frame lands exactly on the end. With sec 1 and frames of 0.4 s,
			// time goes 0.4, 0.8, then 1.2 clamped to 1, and the following Update sets m_isEnd.
			if (sec > 1) sec = 1;

			float addX = m_distance.x * sec;
			float nextY = m_a * addX * addX + m_tan * addX;

			Vector3 pos = new Vector3 (addX, nextY, 0) + m_startPosition;
			if (m_transform != null) 
			{
				m_transform.position = pos;
			}
			else if (m_rect != null) 
			{
				m_rect.localPosition = pos;
			}
		}
		else 
		{
			m_isEnd = true;
		}
	}

	/// <summary>
	/// 速度(加算値)で移動
	/// </summary>
	void MoveSpeed() 
	{
		float nextY = m_a * m_addX * m_addX + m_tan * m_addX;
		m_transform.position =new Vector3 (m_addX, nextY, 0) + m_startPosition;

		m_addX += m_speed * Time.deltaTime * m_front;
		nextY = m_a * m_addX * m_addX + m_tan * m_addX;

		Vector3 deltaVec = new Vector3 (m_addX, nextY, 0) + m_startPosition - m_transform.position;
		float angle = Mathf.Atan2 (deltaVec.y, deltaVec.x) * Mathf.Rad2Deg;
		// Turns about local X by the change in travel direction since the last frame, with the
		// sign flipped when moving left.
		m_transform.Rotate (new Vector3 (m_parabolaDeltaAngleDir * (m_parabolaAngle - angle), 0, 0));
		m_parabolaAngle = angle;
	}

	/// <summary>
	/// パラメータ決定
	/// </summary>
	public void Set(Transform targetTransform, Vector3 start, Vector3 end, float sec, float angle, bool angleChangeAlsoDo = false, float speed = 0) 
	{ 
		m_transform = targetTransform;
		m_rect = null;
		SetParameter (start, end, sec, angle, angleChangeAlsoDo, speed);
	}

	public void Set(RectTransform targetRect, Vector3 start, Vector3 end, float sec, float angle, bool angleChangeAlsoDo = false, float speed = 0) 
	{ 
		m_transform = null;
		m_rect = targetRect;
		SetParameter (start, end, sec, angle, angleChangeAlsoDo, speed);
	}

	void SetParameter(Vector3 start, Vector3 end, float sec, float angle, bool angleChangeAlsoDo = false, float speed = 0) 
	{
		m_isEnd = false;
		m_nowSec = 0;
		m_targetSec = sec;
		m_startPosition = start;
		m_addX = 0;
		m_speed = speed;
		// Moving left mirrors the angle, so 45 becomes 135 and tan changes sign, and the arc still
		// rises first.
		m_front = (start.x > end.x) ? -1 : 1;

		// 逆方向対応処理
		if (m_front <= 0) 
		{
			angle = 180 - angle;
			m_parabolaDeltaAngleDir = -1;
		}
		else 
		{
			m_parabolaDeltaAngleDir = 1;
		}
		m_parabolaAngle = angle;



		m_tan = Mathf.Tan (angle * Mathf.Deg2Rad);
		m_distance = end - start;
		// Solves y(dx) = dy. For start (0,0), end (10,0) and angle 45, tan is 1 and a = (0 - 10) /
		// 100 = -0.1, so the peak at x = 5 is 2.5.
		m_a = (m_distance.y - m_tan * m_distance.x) / (m_distance.x * m_distance.x);
	}
}
