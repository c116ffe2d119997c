using UnityEngine;

/// <summary>
/// ポイントに関する挙動。
/// </summary>
public class PointAction : MonoBehaviour
{
	//アニメーション。
	private UIAnimation m_anima;
	//今、表示中かどうか。
	private bool m_isNowShow;
	//震え。
	[SerializeField] private UIShake m_shake;
	
	private void Start()
	{
		if (m_anima == null)
		{
			m_anima = GetComponent<UIAnimation>();
			m_anima.Init();
		}

		if (m_shake == null)
		{
			m_shake = GetComponent<UIShake>();
		}
	}

	/// <summary>
	/// 表示非表示。
	/// </summary>
	/// <param name="show">表示するかどうか。</param>
	/// <param name="isStage">ステージ上での入手かどうか。</param>
	public void DisplaySwitch(bool show, bool isStage = true)
	{
		if (show)
		{
			// Stopping first cancels a pending shake-out, so its deactivate callback cannot hide
			// the item after it is shown again. A hidden item has none.
			if (gameObject.activeSelf)
			{
				m_shake.ShakeStop();
			}

			//もし、今表示中だったら当機。
			if (m_isNowShow)
			{
				return;
			}

			gameObject.SetActive(show);

			//Startがまだ呼ばれていない場合に備えて初期化する。
			if (m_anima == null)
			{
				m_anima = GetComponent<UIAnimation>();
				m_anima.Init();
			}

			//ステージ上での入手だったら。
			if (isStage)
			{
				//増殖アニメーションをする。
				m_anima.ScaleAnima();
			}
		}
		else
		{
			//もし、非表示だったら当機。
			if (false == gameObject.activeSelf)
			{
				return;
			}

			//ステージ上で入手したのなら。
			//これはステージの入手物は最後まだ遊ばずに消してるから行っています。
			if (isStage)
			{
				//震えて終わる。
				m_shake.ShakeStart(10,
					() =>
					{
						gameObject.SetActive(false);
					});
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		//表示状態を変更する。
		m_isNowShow = show;
	}
}
