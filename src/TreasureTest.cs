/*
 * Test screen showing 40 treasure objects in a grid with switchable light effects. Start hides
 * GameMain's camera, clones m_treasureObj once per sprite slot and keeps the clones in m_objs.
 * Update toggles six named child effects on every clone, and Close restores the camera before
 * opening the title.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TreasureTest : MonoBehaviour {
  [SerializeField]
  private List<Sprite> m_treasureSpriteList = new List<Sprite>();

  [SerializeField]
  private GameObject m_treasureObj = null;

  private readonly int DECISION_SE = 2;
  private readonly int CANCEL_SE = 3;

  private bool m_effectOff = false;

  List<GameObject> m_objs = new List<GameObject>();

  public static void Open() {
    GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("TreasureTest", true, false, false);
  }

  void Start() {
    SingletonMonoBehaviour<GameMain>.Instance.SetCameraActive(false);

    m_effectOff = false;
    m_objs.Clear();

    // Uses sprites 0 to 39 of m_treasureSpriteList, so the list needs at least 40 entries.
    for (int i = 0; i < 40; ++i) {
      GameObject obj = Instantiate(m_treasureObj);

      obj.transform.SetParent(transform);
      // Lays out 8 columns and 5 rows 2 units apart: x runs from -7 to 7 and y from 5.3 down to
      // -2.7; i = 10 gives column 2 and row 1, so (-3, 3.3).
      obj.transform.localPosition = new Vector3(-7.0f + (float)((int)(i % 8.0f) * 2), 5.3f - (float)((int)(i / 8.0f) * 2), 0);
      obj.transform.localScale = Vector3.one;

      obj.transform.Find("treasure").GetComponent<SpriteRenderer>().sprite = m_treasureSpriteList[i];

      obj.SetActive(true);

      m_objs.Add(obj);
    }
  }

  private void Update() {
    // Skips the frame while no InputManager instance exists.
    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance == null) {
      return;
    }
    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.PLUS) ||
      SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.A) ||
      SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.Y) ||
      SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.X)) {

      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(DECISION_SE);
      // Each press of PLUS, A, Y or X flips the flag; the effects are shown while it is false.
      m_effectOff = m_effectOff ? false : true;

      for (int i = 0; (i < m_objs.Count); ++i) {
        m_objs[i].transform.Find("treasure/orb_light00").gameObject.SetActive(m_effectOff ? false : true);
        m_objs[i].transform.Find("treasure/orb_light01").gameObject.SetActive(m_effectOff ? false : true);
        m_objs[i].transform.Find("treasure/light_spark00").gameObject.SetActive(m_effectOff ? false : true);
        m_objs[i].transform.Find("treasure/light_spark01").gameObject.SetActive(m_effectOff ? false : true);
        m_objs[i].transform.Find("treasure/light_spark02").gameObject.SetActive(m_effectOff ? false : true);
        m_objs[i].transform.Find("treasure/light_spark03").gameObject.SetActive(m_effectOff ? false : true);
      }
    } else if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.B)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(CANCEL_SE);
      Close();
    }
  }

  public void Close() {
    // The callback re-enables the camera that Start turned off before the title opens.
    SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.PopScene(() => {
      SingletonMonoBehaviour<GameMain>.Instance.SetCameraActive(true);
      Title.Open(false);
    });
  }
}
