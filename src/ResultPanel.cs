/*
 * Drives a result panel that can show a treasure sprite and flash; Awake builds and stops the
 * animation controller, SetTreasure marks the panel, and StartFlash plays only once that mark is
 * set.
 */
using UnityEngine;

public class ResultPanel : MonoBehaviour
{
  private RectTransform m_rect;
  [SerializeField]
  private UnityEngine.UI.Image m_treasureImage;
  [SerializeField]
  private UnityEngine.UI.Image m_image;
  private bool m_isSetTreasure;
  protected AnimationController m_controller;

  private void Awake()
  {
    // Replaces any serialized m_image with this object's own Image.
    m_image = GetComponent<UnityEngine.UI.Image>();
    m_rect = GetComponent<RectTransform>();
    Animator animator = GetComponent<Animator>();
    m_controller = new AnimationController( animator );
    m_controller.Stop();
    m_isSetTreasure = false;
  }

  public Vector3 GetPosition()
  {
    return m_rect.localPosition;
  }

  public void Show( bool show )
  {
    gameObject.SetActive( show );
  }

  public void SetTreasure( bool show, int number, bool hasAcquiredNow )
  {
    if( (show == true) && (m_treasureImage != null) ) {
      m_isSetTreasure = true;

      // The panel is still marked as having a treasure, but its current sprite is kept.
      if( hasAcquiredNow == true ) {
        return;
      }

      m_treasureImage.sprite = SingletonMonoBehaviour<BattleManager>.Instance.GetTreasureSprite( number );
    }
  }

  public void Lock()
  {
    m_treasureImage.gameObject.SetActive( false );
  }
  public void Release()
  {
    m_treasureImage.gameObject.SetActive( true );
  }

  public bool StartFlash()
  {
    // Returns false when SetTreasure never marked the panel, such as when show was false or
    // m_treasureImage was null.
    if( m_isSetTreasure == false ) {
      return false;
    }

    m_controller.Restart();
    m_controller.SetState( "flash" );

    return true;
  }
}
