/*
 * Gathers SpriteAnimation objects and settings without duplicates. Each frame, unless
 * BattleManager.isAllStop() is true, it links animations to settings and then updates every
 * setting. refresh empties all three lists.
 */
using System.Collections.Generic;

using UnityEngine;

public class SpriteAnimationManager : SingletonMonoBehaviour<SpriteAnimationManager>
{

  List<SpriteAnimation> m_anims = new List<SpriteAnimation>();
  List<SpriteAnimation> m_linkAnims = new List<SpriteAnimation>();
  List<SpriteAnimationSettings> m_settings = new List<SpriteAnimationSettings>();

	public void addAnim(SpriteAnimation anim)
  {
    GameParameter.addCollectionCheck(m_anims, anim);
  }


  public void addSettings(SpriteAnimationSettings settings)
  {
    GameParameter.addCollectionCheck(m_settings, settings);
  }


  /// <summary>
  /// 条件を一掃
  /// </summary>
  public void refresh()
  {
    m_anims.Clear();
    m_linkAnims.Clear();
    m_settings.Clear();
  }


  /// <summary>
  /// リンク
  /// </summary>
  void checkLinkAnim()
  {
    // Skips linking when nothing is registered or when every registered animation is already
    // linked. Each setting's addAnimCheck is given both lists, and its result is appended to the
    // linked list.
    if (m_anims.Count == 0 || m_anims.Count == m_linkAnims.Count || m_settings.Count == 0)
    {
      return;
    }

    for (int i = 0; i < m_settings.Count; i++)
    {
      var linkAnims = m_settings[i].addAnimCheck(m_linkAnims, m_anims);
      m_linkAnims.AddRange(linkAnims);
    }
  }

  // Update is called once per frame
  void Update ()
  {
    if (BattleManager.isAllStop())
    {
      return;
    }

    checkLinkAnim();

    for(int i = 0; i < m_settings.Count; i++)
    {
      m_settings[i].update();
    }
  }
}
