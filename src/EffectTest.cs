/*
 * Lets a tester browse the effect ids that PrefabManager reports as loaded, spawn the chosen one
 * in front of a camera and change that camera's orthographic size. Update polls PrefabManager
 * every frame until loading ends, copies the id list once, and only then reads input. m_effectId
 * is shared by Update, Click and NameUpdate, and Zoom writes m_cameraZoom both to its label and to
 * the Camera on m_cameraObj.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EffectTest : MonoBehaviour {
  /// <summary>
  /// Index into m_effectIdData, not an effect id itself.
  /// </summary>
  private int m_effectId = 0;

  [SerializeField]
  private Text m_effectText = null;

  [SerializeField]
  private Text[] m_effectArrow;

  [SerializeField]
  private UnityEngine.GameObject m_nowLoadingObj;

  [SerializeField]
  private UnityEngine.GameObject m_cameraObj;

  private readonly int DECISION_SE = 2;
  private readonly int CANCEL_SE = 3;
  System.Collections.Generic.List<int> m_effectIdData = new System.Collections.Generic.List<int>();
  /// <summary>
  /// Stays true until the id list has been fetched; while true, Update handles no input.
  /// </summary>
  private bool m_nowLoading = true;

  private float m_cameraZoom = cameraZoomDefault;
  private const float cameraZoomDefault = 5.0f;
  /// <summary>
  /// Lower bound for the orthographic size; cameraZoomDefault is the upper bound.
  /// </summary>
  private const float cameraZoomMax = 2.0f;
  [SerializeField]
  private Text m_cameraZoomText = null;

  public static void Open() {
    GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("EffectTest", true, false, false);
  }

  void Start() {
    m_effectId = 0;
    m_cameraZoomText.GetComponent<Text>().text = m_cameraZoom.ToString();
    SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.StopBgm();
  }

  private void Update() {
    if (m_nowLoading) {
      if (SingletonMonoBehaviour<PrefabManager>.Instance.IsLoadEffect()) {
        m_effectIdData = SingletonMonoBehaviour<PrefabManager>.Instance.GetLoadEffectIds();
        NameUpdate();
        m_nowLoading = false;
        m_nowLoadingObj.SetActive(false);
      }

      return;
    }

    float v = SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.HorizontalAxisJust(0);
    if (v != 0) {
      int sign = v > 0 ? 1 : -1;
      // Steps once per axis press and wraps both ways: with 5 ids, 4 + 1 = 5 becomes 0 through the
      // modulo, and 0 - 1 = -1 is set to 4 first.
      m_effectId += sign;
      if (m_effectId < 0) {
        m_effectId = m_effectIdData.Count - 1;
      }

      m_effectId %= m_effectIdData.Count;

      NameUpdate();
    }

    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.A)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(DECISION_SE);
      Click();
    } else if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.B)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(CANCEL_SE);
      Close();
    }

    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Keep(GarraLix.CommonInput.ButtonType.L)) {
      Zoom(1);
    } else if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Keep(GarraLix.CommonInput.ButtonType.R)) {
      Zoom(0);
    } else if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.PLUS)) {
      Zoom(2);
    }
  }

  public void Click() {
    // Removes any effect spawned earlier so only the new one is shown.
    foreach (Transform t in m_cameraObj.transform) {
      GameObject.Destroy(t.gameObject);
    }

    Effect eff = SingletonMonoBehaviour<EffectManager>.Instance.Create(m_effectIdData[m_effectId],
      Vector3.zero, m_cameraObj.transform.localRotation,
      m_cameraObj.transform, false, 0, false);

    // Pushes the effect cameraZoomDefault (5) units along local z so it sits in front of the
    // camera.
    eff.transform.localPosition = new Vector3(eff.transform.localPosition.x,
      eff.transform.localPosition.y, eff.transform.localPosition.z + cameraZoomDefault);
  }

  public void Close() {
    SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.PopScene(() => { Title.Open(false); });
  }

  /// <summary>
  /// Mode 0 shrinks the size by 0.01 per call down to cameraZoomMax, mode 1 grows it up to
  /// cameraZoomDefault, and any other value resets it; Update calls 0 or 1 on every frame a
  /// shoulder button is held, so 2.005 - 0.01 = 1.995 is clamped to 2.0.
  /// </summary>
  public void Zoom(byte mode) {
    if (mode == 0) {
      m_cameraZoom -= 0.01f;
      if (m_cameraZoom < cameraZoomMax) {
        m_cameraZoom = cameraZoomMax;
      }
    } else if (mode == 1) {
      m_cameraZoom += 0.01f;
      if (m_cameraZoom > cameraZoomDefault) {
        m_cameraZoom = cameraZoomDefault;
      }
    } else {
      m_cameraZoom = cameraZoomDefault;
    }
    m_cameraZoomText.GetComponent<Text>().text = m_cameraZoom.ToString();

    m_cameraObj.GetComponent<Camera>().orthographicSize = m_cameraZoom;
  }

  public void NameUpdate() {
    // Pads to four digits, so id 12 shows as ID0012.
    m_effectText.text = "ID" + m_effectIdData[m_effectId].ToString("D4");
  }
}
