/*
 * Fills the required Text with the localized string for m_textId each time the component is
 * enabled; UpdateText can be called again to refresh it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Text))]
public class TextSelector : UIBehaviour {
  [SerializeField]
  private Text m_text = default;
  [SerializeField]
  private int m_textId;

  protected override void OnEnable() {
    UpdateText();
  }

  public void UpdateText() {
    if (!m_text) {
      return;
    }

    if (LocalizeManager.Instance != null) {
      m_text.text = LocalizeManager.Instance.GetText(m_textId, string.Empty);
    }
  }
}
