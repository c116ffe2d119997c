/*
 * Selection point on the result screen: hidden at Start, then shown and animated by ActionStart,
 * with End polling whether that animation has finished.
 */
using UnityEngine;

// リザルト中の選択ポイント
public class ResultPoint : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator; // モニター数字点滅アニメーション
	[SerializeField]
	private GameObject m_point; // ポイントのオンオフ設定するよ~
	private AnimationController m_controller;

	public AnimationController AnimaController
	{
		get
		{
			return m_controller;
		}
	}

	void Start()
	{
		if (m_controller == null)
		{
			m_controller = new AnimationController(m_animator);
		}
		m_point.SetActive(false);
	}

	/// <summary>
	/// Relies on Start having created m_controller; calling it earlier would dereference null.
	/// </summary>
	public void ActionStart()
	{
		m_point.SetActive(true);
		m_controller.SetState("HoMpAnmation");
	}

	public bool End()
	{
		return m_controller.iSEnd(false);
	}
}
