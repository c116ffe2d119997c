/*
 * Test screen for auditioning sounds from two inspector-set id lists. m_seId and m_bgmId are
 * indices into those lists; horizontal input moves the index of whichever button is active,
 * checking the SE button first, and NameUpdate shows the chosen id. Start records the BGM playing
 * on entry so Close can restart it before popping the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SoundTest : MonoBehaviour {
  public enum SoundMode {
    BGM,
    SE,
  }

  [SerializeField]
  private List<int> m_effectualBgmId = new List<int>();

  [SerializeField]
  private List<int> m_effectualSeId = new List<int>();

  private int m_bgmId = 0;
  private int m_seId = 0;

  [SerializeField]
  private GarraLix.VButton m_seButton = null;
  [SerializeField]
  private GarraLix.VButton m_bgmButton = null;

  [SerializeField]
  private Text m_seText = null;

  [SerializeField]
  private Text[] m_seArrow = null;

  [SerializeField]
  private Text m_bgmText = null;

  [SerializeField]
  private Text[] m_bgmArrow = null;

  private readonly int CANCEL_SE = 3;

  private int m_openBgmId = 0;

  public static void Open() {
    GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("SoundTest", false);
  }


  void Start() {
    m_seId = 0;
    m_bgmId = 0;
    NameUpdate(SoundMode.SE);
    NameUpdate(SoundMode.BGM);
    m_openBgmId = SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.GetPlayBgmId();
  }

  private void Update() {
    float f = SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.HorizontalAxisJust(0);
    if (f != 0.0f) {
      int sign = f > 0 ? 1 : -1;

      if (m_seButton.IsActive) {
        // Wraps both ways: with 3 ids, 2 + 1 becomes 0 by the modulo and 0 - 1 is set to 2.
        m_seId += sign;
        if (m_seId < 0) {
          m_seId = m_effectualSeId.Count - 1;
        }

        m_seId %= m_effectualSeId.Count;

        NameUpdate(SoundMode.SE);
      } else if (m_bgmButton.IsActive) {
        m_bgmId += sign;
        if (m_bgmId < 0) {
          m_bgmId = m_effectualBgmId.Count - 1;
        }

        m_bgmId %= m_effectualBgmId.Count;

        NameUpdate(SoundMode.BGM);
      }
    }

    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.B)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(CANCEL_SE);
      Close();
    }
  }

  public void Click(int mode) {
    // Mode 0 plays the selected BGM; mode 1 stops every playing SE first so only the selected one
    // is heard.
    if (mode == 0) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlayBgm(m_effectualBgmId[m_bgmId]);
    } else if (mode == 1) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.StopSeAll();
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(m_effectualSeId[m_seId]);
    }
  }

  public void NameUpdate(SoundMode mode) {
    if (mode == SoundMode.BGM) {
      // Zero-pads BGM ids to three digits and SE ids to two, so 7 shows as BGM007 or SE07.
      m_bgmText.text = "BGM" + m_effectualBgmId[m_bgmId].ToString("D3");
    } else if (mode == SoundMode.SE) {
      m_seText.text = "SE" + m_effectualSeId[m_seId].ToString("D2");
    }
  }

  public void Close() {
    SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlayBgm(m_openBgmId);
    SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.PopScene();
  }
}
