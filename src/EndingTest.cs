/*
 * Test screen that picks one of three ending types, shows its name and opens the epilogue for it.
 * Horizontal input cycles m_playType through 0 to 2 only while m_typeButton is active, Click
 * passes the current type to Epilogue.Open, and B plays the cancel sound and pops the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndingTest : MonoBehaviour {
  private int m_playType = 0;

  [SerializeField]
  private GarraLix.VButton m_typeButton = null;

  [SerializeField]
  private Text m_typeText = null;

  [SerializeField]
  private Text[] m_typeArrow;

  private readonly int CANCEL_SE = 3;

  public static void Open() {
    GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("EndingTest", false);
  }

  void Start() {
    m_playType = 0;
    NameUpdate();
  }

  private void Update() {
    float f = SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.HorizontalAxisJust(0);
    if (f != 0.0f) {
      int sign = f > 0 ? 1 : -1;

      if (m_typeButton.IsActive) {
        // Wraps at both ends: 2 + 1 goes to 0 and 0 - 1 goes to 2.
        m_playType += sign;
        if (m_playType < 0) {
          m_playType = 2;
        } else if (m_playType > 2) {
          m_playType = 0;
        }
        NameUpdate();
      }
    }

    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.B)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(CANCEL_SE);
      Close();
    }
  }

  public void Click() {
    switch (m_playType) {
    case 0:
      Epilogue.Open(0, false);
      break;
    case 1:
      Epilogue.Open(1, false);
      break;
    case 2:
      Epilogue.Open(2, false);
      break;
    default:
      break;
    }
  }

  public void NameUpdate() {
    // Types 0, 1 and 2 show Bad, Normal and Happy; any other value leaves the label empty.
    string str = string.Empty;
    switch (m_playType) {
    case 0:
      str = "Bad";
      break;
    case 1:
      str = "Normal";
      break;
    case 2:
      str = "Happy";
      break;
    default:
      break;
    }
    m_typeText.text = str;
  }

  public void Close() {
    SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.PopScene();
  }
}
