using UnityEngine;

/// <summary>
/// 時間UIのコントロール。
/// </summary>
public class TimeUIControl : MonoBehaviour
{
	[SerializeField] private UINumber m_uiNumber;

	/// <summary>
	/// 時間表示。
	/// </summary>
	/// <param name="show"></param>
	public void SwichShowTime(bool show)
	{
		GameParameter.activeCheckGameObject(gameObject, show);
	}

	/// <summary>
	/// 表示を更新する。
	/// </summary>
	/// <param name="time"></param>
	public void UpdateDisplayTime(int time)
	{
		// Negative times are ignored, so the previous readout stays.
		if(time < 0)
		{
			return;
		}
		m_uiNumber.UpdateDisplayNumber(time);
	}
}
