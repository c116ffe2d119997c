/*
 * Shows a treasure chip on the result screen and either animates it to its target or places it
 * there at once. The moving path plays an appear state, waits one second, slides the chip linearly
 * over sec seconds of unscaled time and then plays a landing state. Skip cuts the slide short and
 * snaps the chip to the end position. IsEnd turns true only when the chip is in place, and Flash
 * acts only then.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// リザルトの演出きもん
public class TreasureChipAction : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_rect;

	private bool m_isEnd;
	private bool m_skip;

	[SerializeField]
	private Animator m_animator;
	private AnimationController m_control;

	[SerializeField]
	private Image m_image;

	public bool IsEnd
	{
		get
		{
			return m_isEnd;
		}
	}

	void Awake()
	{
		// Replaces any serialized Image with this object's own Image component.
		m_image = GetComponent<Image>();
		m_control = new AnimationController(m_animator);
	}

	void Update()
	{

	}

	public void Set( Vector3 targetPosition, int number, bool move )
	{
		gameObject.SetActive(true);
		m_image.sprite = SingletonMonoBehaviour<BattleManager>.Instance.GetTreasureSprite(number);
		if (move)
		{
			m_isEnd = false;
			m_skip = false;
			// The chip moves from where it currently sits to targetPosition over 1 second.
			StartCoroutine(TargetMove( m_rect.localPosition, targetPosition, 1.0f ));
		}
		else
		{
			m_isEnd = true;
			m_skip = true;
			m_rect.localPosition = targetPosition;
			m_rect.localScale = Vector3.one;
		}
	}

	public IEnumerator TargetMove( Vector3 start, Vector3 end, float sec )
	{
		// スタート出現
		m_control.SetState("AppScale");
		yield return new WaitForSeconds(1.0f);


		// 一旦止まる
		// 移動開始

		Vector3 add = end - start;
		float moveCount = 0.0f;

		GameParameter.playSe(57, false);
		// If Skip is called during the first one-second wait, the loop is never entered and the
		// chip jumps straight to the end.
		while (moveCount <= sec && !m_skip)
		{
			moveCount += Time.unscaledDeltaTime;
			// For example, with sec 1 and 0.5 seconds elapsed, the ratio is 0.5 and the chip sits
			// halfway; the ratio is capped at 1 so the last frame does not overshoot.
			float normalizeCount = moveCount / sec;
			if (normalizeCount > 1.0f)
			{
				normalizeCount = 1.0f;
			}
			m_rect.localPosition = start + add * normalizeCount;

			yield return null;
		}

		// 終わりに出現
		if (!m_skip)
		{
			m_control.SetState("PutScale");
			GameParameter.playSe(67, false);
			yield return new WaitForSeconds(0.3f);
		}
		else
		{
			m_rect.localScale = Vector3.one;
			m_control.SetState("New State");
		}
		// Both paths finish exactly at end and set IsEnd.
		m_rect.localPosition = end;
		m_isEnd = true;			
	}

	public void Skip()
	{
		m_skip = true;
	}

	public void Flash()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (!m_isEnd)
		{
			return;
		}
		m_control.SetState("Flash");
	}

	public void Hide()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		// Deactivating the object stops a running TargetMove, which leaves IsEnd false.
		gameObject.SetActive(false);
	}
}
