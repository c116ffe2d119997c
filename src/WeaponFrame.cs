/*
 * A weapon slot in the UI that stays locked until the player holds enough weapons, then shows the
 * weapon sprite its controller gives it. Init relocks it, and on the frame flagged as the current
 * weapon it also sets up a UIAnimation. Release unlocks the frame and shows it once the count is
 * high enough. Set swaps the sprite and plays the scale animation if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponFrame : MonoBehaviour
{
  private Image m_image;

  [SerializeField]
  private int m_unlockNum; //解放武器数

  [SerializeField]
  private int m_orderNum; //並び順

  private Vector3 m_position; //位置

  private bool m_isLock; //ロック状態

  [SerializeField]
  private bool m_currentWeaponFrame; //現在武器のフレーム

  private UIAnimation m_anima;
  private Constants.AttributeType m_currentAttributeType;


  public int UnlockNum { get { return m_unlockNum; } }
  public int OrderNum { get { return m_orderNum; } }
  public bool IsLock { get { return m_isLock; } }
  public bool CurrentWeaponFrame { get { return m_currentWeaponFrame; } }

  void Start()
  {
    Init();
  }

  public void Init()
  {
    m_isLock = true;

    // Only the current-weapon frame gets an animation, and only once, because m_anima is kept
    // across later Init calls.
    if(m_anima == null && m_currentWeaponFrame)
    {
      m_anima = GetComponent<UIAnimation>();
      m_anima.Init();
    }
  }

  public void Release(int releaseNum)
  {
    if(!m_isLock)
    {
      Active(true);
      return;
    }

    // With m_unlockNum 3, a releaseNum of 2 returns here, so the frame stays locked and its active
    // state is not changed.
    if(releaseNum < m_unlockNum)
      return;

    m_isLock = false;
    Active(true);
  }

  public void Set(Constants.AttributeType type, Sprite sprite)
  {
    m_currentAttributeType = type;

    if (m_image == null)
    {
      m_image = this.GetComponent<Image>();
    }

    m_image.sprite = sprite;

    if(m_anima != null)
    {
      m_anima.ScaleAnima();
    }
  }

  public void Active(bool active)
  {
    this.gameObject.SetActive(active);
  }
}
