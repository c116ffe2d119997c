/*
 * Keeps the player's owned weapon attribute types in a rotating list whose first entry is the
 * current main weapon, and shows that list on the unlocked frames. setMainWeapnTypeNum rebuilds
 * the list from the player, puts the player's current type first, unlocks frames by owned count
 * and fills them. changeMainWeaponCheck turns an L or R press into a one-step rotation through
 * setMainWeapon. That rotation writes the new first type back to the player and redraws the
 * frames. Frames are filled in array order, skipping locked ones, so unlocked frames take list
 * entries 0, 1, 2 and so on.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponFramesControl : MonoBehaviour
{
  [SerializeField]
  private Constants.AttributeType[] m_mainWeaponTypes = new Constants.AttributeType[5];
  [SerializeField]
  private WeaponFrame[] m_weaponFrames;

  private List<Constants.AttributeType> m_haveWeaponTypes;
  private List<Constants.AttributeType> m_forSort;

  [SerializeField]
  private Sprite[] m_smallCip, m_bigCip;

  /// <summary>
  /// 初期化処理
  /// </summary>
  void Start()
  {
    m_forSort = new List<Constants.AttributeType>();
  }

  // Update is called once per frame
  void Update()
  {

  }

  public void InfoReset()
  {
    for(int i = 0; i < m_weaponFrames.Length; i++)
    {
      m_weaponFrames[i].Init();
    }
  }

  /// <summary>
  /// メイン武器変更確認処理
  /// </summary>
  public void changeMainWeaponCheck()
  {
    if(!PlayerController.IsInstance
        || PlayerController.Instance.isNoChangeMainWeapon())
    { return; }

    if (!PlayerController.Instance.ActiveWeapon)
    {
      return;
    }

    int addDirRight = 0;
    // L is checked first, so if L and R are both pressed in the same frame, the weapon steps left.
    if (PlayerController.Instance.EnableButtonL && GarraLix.CommonInput.InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.L))
    {
      addDirRight = -1;
    }
    else if (PlayerController.Instance.EnableButtonR && GarraLix.CommonInput.InputManager.Instance.Just(GarraLix.CommonInput.ButtonType.R))
    {
      addDirRight = 1;
    }

    if (addDirRight != 0)
    {
      setMainWeapon(addDirRight);
      // The sound plays whenever a step was requested, even if setMainWeapon returns early on an
      // empty list.
      GameParameter.playSe(5, false);
    }
  }

  /// <summary>
  /// メイン武器変更処理
  /// </summary>
  /// <param name="addDirRight">変更させたい回数と方向</param>
  public void setMainWeapon(int addDirRight)
  {
    // There is nothing to rotate until setMainWeapnTypeNum has filled the list, or when the player
    // owns no weapons.
    if(m_haveWeaponTypes == null || m_haveWeaponTypes.Count <= 0)
    {
      return;
    }

    // With [Ice, Fire, Thunder], +1 gives [Fire, Thunder, Ice] and -1 gives [Thunder, Ice, Fire].
    // Any other value, such as 0, keeps the order and only reapplies it.
    if(addDirRight == 1)
    {
      m_haveWeaponTypes.Add(m_haveWeaponTypes[0]);
      m_haveWeaponTypes.RemoveAt(0);
    }
    else if(addDirRight == -1)
    {
      int endNum = m_haveWeaponTypes.Count - 1;
      m_haveWeaponTypes.Insert(0, m_haveWeaponTypes[endNum]);
      m_haveWeaponTypes.RemoveAt(endNum + 1);
    }

    PlayerController.Instance.WeaponType = m_haveWeaponTypes[0];

    // _k counts only unlocked frames, so the list entries land on unlocked frames in array order.
    int _k = 0;
    for(int i = 0; i < m_weaponFrames.Length; i++)
    {
      if (m_weaponFrames[i].IsLock)
        continue;

      m_weaponFrames[i].Set(m_haveWeaponTypes[_k], GetSprite(m_haveWeaponTypes[_k], m_weaponFrames[i].CurrentWeaponFrame));
      _k++;
    }
  }

  /// <summary>
  /// メイン武器変更種類数設置
  /// </summary>
  public void setMainWeapnTypeNum(bool force = false)
  {
    // force lets activeMainWeapon rebuild even while the weapon is inactive.
    if(!force
        && !PlayerController.Instance.ActiveWeapon)
    {
      return;
    }

    m_haveWeaponTypes = new List<Constants.AttributeType>(PlayerController.Instance.GetHaveWeaponAttributeType());
    // m_forSort starts as a copy, so it can be reordered while m_haveWeaponTypes is walked
    // unchanged.
    m_forSort = new List<Constants.AttributeType>(m_haveWeaponTypes);

    if (m_haveWeaponTypes.Count <= 0)
    {
      return;
    }


    // Each entry before the current type is moved to the end. With [Normal, Ice, Fire] and current
    // Fire, this gives [Fire, Normal, Ice]. If the current type is absent, every entry moves and
    // the order ends up as it was.
    for(int i = 0; i < m_haveWeaponTypes.Count; i++)
    {
      if(PlayerController.Instance.WeaponType != m_haveWeaponTypes[i])
      {
        m_forSort.Remove(m_haveWeaponTypes[i]);
        m_forSort.Add(m_haveWeaponTypes[i]);
      }
      else { break; }
    }

    m_haveWeaponTypes = m_forSort;

    int _k = 0;
    for (int i = 0; i < m_weaponFrames.Length; i++)
    {
      //必殺アイテム取得数に応じて、ロックを解放
      m_weaponFrames[i].Release(PlayerController.Instance.HaveWeaponTypeNum);

      if (m_weaponFrames[i].IsLock)
        continue;

      m_weaponFrames[i].Set(m_haveWeaponTypes[_k], GetSprite(m_haveWeaponTypes[_k], m_weaponFrames[i].CurrentWeaponFrame));
      _k++;
    }

    // A step of 0 keeps the order but writes the first type back to the player and redraws the
    // frames.
    setMainWeapon(0);
  }

  /// <summary>
  /// アタリビューの画像を取得する処理
  /// </summary>
  /// <param name="type">Attributetype</param>
  private Sprite GetSprite(Constants.AttributeType type, bool big)
  {
    //Attributetypeを静的な値に置き換え
    switch (type)
    {
      /// <summary>ノーマル</summary>
      case Constants.AttributeType.Normal:
        return big ? m_bigCip[0] : m_smallCip[0];
      /// <summary>氷</summary>
      case Constants.AttributeType.Ice:
        return big ? m_bigCip[1] : m_smallCip[1];
      /// <summary>火炎</summary>
      case Constants.AttributeType.Fire:
        return big ? m_bigCip[2] : m_smallCip[2];
      /// <summary>雷</summary>
      case Constants.AttributeType.Thunder:
        return big ? m_bigCip[3] : m_smallCip[3];
      /// <summary>☆</summary>
      case Constants.AttributeType.God:
        return big ? m_bigCip[4] : m_smallCip[4];
      
      default:
        return m_bigCip[0];
    }
  }

  public void activeMainWeapon(bool active)
  {
    // Turning on rebuilds only while the weapon is inactive. Turning off hides every frame but
    // leaves this object active.
    if(active)
    {
      if(!PlayerController.Instance.ActiveWeapon)
      {
        setMainWeapnTypeNum(true);
      }
    }
    else
    {
      for(int i = 0; i < m_weaponFrames.Length; i++)
      {
        m_weaponFrames[i].Active(false);
      }
    }
  }

  /// <summary>
  /// メイン武器ゲージが存在するオブジェクトをアクティブOFFにする処理
  /// </summary>
  public void Hide()
  {
    //アクティブOFF
    this.gameObject.SetActive(false);
  }
}
