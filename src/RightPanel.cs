/*
 * Steps the emission colour of the right-hand result panel through m_emmisionColor. The index
 * starts at 0 and moves one step per call, clamped to the array bounds, and each step transitions
 * over 0.2 seconds.
 */
using UnityEngine;

// リザルト中の右側のパネル
public class RightPanel : MonoBehaviour
{
	[SerializeField]
	private SpriteColorControl m_lightPanel;
	[SerializeField, ColorUsageAttribute(true, true)]
	private Color[] m_emmisionColor;
	private int m_nowStageInBrightness;
	void Start()
	{
		// Sets colour 0 with no transition, matching the index's starting value of 0.
		m_lightPanel.ToDesignatedLightness(0.0f, m_emmisionColor[0]);
	}

	public void HideAndTransparent(float sec)
	{
		m_lightPanel.ChangeToTransparentImage(sec);
	}

	public void UpLightnessOneStage()
	{
		m_nowStageInBrightness++;
		if (m_nowStageInBrightness >= m_emmisionColor.Length)
		{
			// For example, with 3 colours and the index at 2, another step up gives 3, which is
			// clamped back to 2.
			m_nowStageInBrightness = m_emmisionColor.Length - 1;
		}
		m_lightPanel.ToDesignatedLightness(0.2f, m_emmisionColor[m_nowStageInBrightness]);
	}

	public void DownLightnessOneStage()
	{
		m_nowStageInBrightness--;
		if (m_nowStageInBrightness < 0)
		{
			m_nowStageInBrightness = 0;
		}
		m_lightPanel.ToDesignatedLightness(0.2f, m_emmisionColor[m_nowStageInBrightness]);
	}
}
