/*
 * On Start, hands the serialized background sprites, sun colour and position, and sun and scroll
 * flags to the StageBg singleton. It then deactivates each listed scene object and drops null or
 * destroyed entries from the list. Because of ExecuteInEditMode, Start also runs in the editor.
 */
using UnityEngine;

/// <summary>
/// ステージBG変更クラス
/// </summary>
[ExecuteInEditMode]
public class StageBgSetter : SingletonMonoBehaviour<StageBgSetter>
{
  [SerializeField]
  private Sprite m_sprite = null;
  
  [SerializeField]
  private Sprite m_changeInSprite = null;

  [SerializeField]
  private Sprite m_changeOutSprite = null;

  [SerializeField]
  private bool m_useSun = false;

  [SerializeField]
  private bool m_useScroll = false;
  
  [SerializeField]
  private Color m_sunColor = Color.white;

  [SerializeField]
  private System.Collections.Generic.List<GameObject> m_objects = new System.Collections.Generic.List<GameObject>();

  [SerializeField]
  private float m_sunX = -7.4f;

  [SerializeField]
  private float m_sunY =  2.4f;

  // Start is called before the first frame update
  void Start()
  {
    // Without a StageBg instance nothing else happens, so the listed objects stay active and null
    // entries stay in the list.
    if (!StageBg.IsInstance)
    {
      return;
    }

    StageBg.Instance.BgSetUp(m_sprite, m_useSun, m_useScroll, m_changeInSprite, m_changeOutSprite, m_sunColor, new Vector2(m_sunX, m_sunY));

    // Null entries are gathered first and removed after the loop, so removal never shifts indices
    // the loop still has to visit.
    var removeList = new System.Collections.Generic.List<GameObject>();
    for (int i = 0; i < m_objects.Count; i++)
    {
      if (m_objects[i] != null)
      {
        m_objects[i].SetActive(false);
      }
      else
      {
        removeList.Add(m_objects[i]);
      }
    }

    // nullの配列削除
    for (int i = 0; i < removeList.Count; i++)
    {
      m_objects.Remove(removeList[i]);
    }
  }
}
