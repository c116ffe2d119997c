/*
 * Exposes three serialized indexes for other code to read and registers itself with the sprite
 * animation manager on Start. setSprite changes the renderer's sprite and does nothing when no
 * renderer is assigned.
 */
using UnityEngine;

using GarraLix;

public class SpriteAnimation : MonoBehaviour
{
  [SerializeField]
  SpriteRenderer m_spriteRenderer;

  [SerializeField]
  int m_settingsIndex;

  [SerializeField]
  int m_animIndex;

  [SerializeField]
  int m_arrayIndex;

  public int SettingsIndex
  {
    get
    {
      return m_settingsIndex;
    }
  }

  public int AnimIndex
  {
    get
    {
      return m_animIndex;
    }
  }

  public int ArrayIndex
  {
    get
    {
      return m_arrayIndex;
    }
  }


  public void setSprite(Sprite sprite)
  {
    if (m_spriteRenderer != null)
    {
      m_spriteRenderer.sprite = sprite;
    }
  }


	void Start ()
  {
    SingletonMonoBehaviour<SpriteAnimationManager>.Instance.addAnim(this);
	}
}
