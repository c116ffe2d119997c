/*
 * Displays a non-negative integer with digit sprites. m_NumImage[0] is the ones place and higher
 * indices hold higher places, up to four. Leading zeros are hidden, and ShowHyphen can replace the
 * digits and later restore them from m_nowNumber.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スプライトを用いたナンバー。
/// </summary>
public class UINumber : MonoBehaviour
{
	//数字のスプライト。
	[SerializeField] private Sprite[] m_NumSprite;
	//ハイフンのスプライト。
	[SerializeField] private Sprite m_hyphenSprite;
	//するスプライトに使用するイメージ配列。
	[SerializeField] private Image[] m_NumImage;
	//現在の番号。
	private int m_nowNumber;

	//数字を更新する。
	public void UpdateDisplayNumber(int num)
	{
		if(num < 0)
		{
			//数字が0よりも低ければ早期リターン。
			return;
		}

		//現在の番号を保存する。
		m_nowNumber = num;

		//それぞれの位を取得する。
		int num4 = num / 1000;
		// For 305 this gives num4 = 0, num3 = 3, num2 = 0 and num1 = 5. The tens image stays
		// visible because num3 > 0, so the display reads 305 rather than 35.
		int num3 = (num % 1000) / 100;
		int num2 = (num % 100) / 10;
		int num1 = (num % 10);

		//まだ生成されていない数字だったら。
		num4 = num4 >= m_NumSprite.Length ? 0 : num4;
		// A digit with no matching sprite is shown as 0. For 12345, num4 is 12, so with ten
		// sprites the thousands place shows 0.
		num3 = num3 >= m_NumSprite.Length ? 0 : num3;
		num2 = num2 >= m_NumSprite.Length ? 0 : num2;
		num1 = num1 >= m_NumSprite.Length ? 0 : num1;

		//一の位を配置する。
		m_NumImage[0].sprite = m_NumSprite[num1];

		//使用するのであれば。
		if(m_NumImage.Length >= 2)
		{
			//もし、十の位が0であり、なおかつ、百の位と、千の位も0なら表示を消す。
			GameParameter.activeCheckGameObject(m_NumImage[1].gameObject, (num2 > 0 || num3 > 0 || num4 > 0));
			//二の位を配置する。
			m_NumImage[1].sprite = m_NumSprite[num2];
		}

		//使用するのであれば。
		if(m_NumImage.Length >= 3)
		{
			//もし、百の位が0であり、なおかつ、千の位も0なら表示を消す。
			GameParameter.activeCheckGameObject(m_NumImage[2].gameObject, (num3 > 0 || num4 > 0));
			//三の位を配置する。
			m_NumImage[2].sprite = m_NumSprite[num3];
		}

		//使用するのであれば。
		if(m_NumImage.Length >= 4)
		{
			//もし、千の位が0であれば消す。
			GameParameter.activeCheckGameObject(m_NumImage[3].gameObject, (num4 > 0));
			//四の位を配置する。
			m_NumImage[3].sprite = m_NumSprite[num4];
		}
	}

	/// <summary>
	/// ハイフンを表示するかどうか。
	/// </summary>
	/// <param name="show">表示するかどうか。</param>
	public void ShowHyphen(bool show)
	{
		if(show)
		{
			//一の位にハイフンを表示する。
			m_NumImage[0].sprite = m_hyphenSprite;

			//使用するのであれば。
			if(m_NumImage.Length >= 2)
			{
				//十の位にハイフンを表示する。
				GameParameter.activeCheckGameObject(m_NumImage[1].gameObject, true);
				// Only the first three images get hyphens. A fourth image keeps the digit and
				// visibility it already had.
				m_NumImage[1].sprite = m_hyphenSprite;
			}

			//使用するのであれば。
			if(m_NumImage.Length >= 3)
			{
				//百の位にハイフンを表示する。
				GameParameter.activeCheckGameObject(m_NumImage[2].gameObject, true);
				m_NumImage[2].sprite = m_hyphenSprite;
			}
		}
		else
		{
			//現在の番号を元に表示を更新する。
			UpdateDisplayNumber(m_nowNumber);
		}

	}
}
