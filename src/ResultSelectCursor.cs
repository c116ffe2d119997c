/*
 * Positions the result-screen cursor and, after a frame delay, shows an A-button prompt one unit
 * below it. Set rearms the delay, and Hidden removes the prompt.
 */
using UnityEngine;
using UnityEngine.UI;

// Aボタン選択する部分のカーソルアクション
public class ResultSelectCursor : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_rect;
	private TimeElapsed m_time = new TimeElapsed();
	[SerializeField]
	private int m_frameUpToDisplay = 60;
	private Image m_image;
	private bool m_possibleShow;
	void Start()
	{
		m_time.SetWaitFrame = m_frameUpToDisplay;
		m_image = GetComponent<Image>();
	}

	void Update()
	{
		// m_possibleShow is cleared at once, so each Set call produces at most one prompt.
		if (m_time.FrameOutCheck() && m_possibleShow)
		{
			m_possibleShow = false;
			ButtonHelp.Create(ButtonHelp.CommandType.A, ButtonHelp.HelpType.NONE, 0);
			Vector3 buttonPos = transform.position;
			buttonPos.y -= 1.0f;
			ButtonHelp.m_obj.transform.position = buttonPos;
		}
	}

	// 表示部分のアクティブ
	public void Set(Vector3 pos, bool possible)
	{
		// Removes any prompt left from the previous position before the cursor moves.
		ButtonHelp.Delete();
		GameParameter.activeCheckGameObject( gameObject, true);
		m_possibleShow = possible;
		m_time.SetWaitFrame = m_frameUpToDisplay;
		m_rect.localPosition = pos;
	}

	public void Hidden()
	{
		ButtonHelp.Delete();
		GameParameter.activeCheckGameObject(gameObject, false);
	}
}
