/*
 * Test screen for picking a stage to start. Start runs a coroutine that records which stage
 * numbers from 0 to 199 have a bundle manifest on disk, and the callback passed with it ends
 * loading and preselects GameMain's debug start stage if it was found, else the first found stage.
 * Update then steps through the found stages, repeating while the stick is held, and Click hands
 * m_stageNo to the difficulty selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class StageSelectTest : MonoBehaviour {
  [SerializeField]
  private UnityEngine.GameObject m_nowLoadingObj;

  [SerializeField]
  private Text m_stageText = null;

  private readonly int DECISION_SE = 2;
  private readonly int CANCEL_SE = 3;
  System.Collections.Generic.List<int> m_stageIdData = new System.Collections.Generic.List<int>();
  private bool m_nowLoading = true;
  /// <summary>
  /// Index into m_stageIdData; m_stageNo holds the stage number at that index.
  /// </summary>
  private int m_stageIdDataNo = 0;
  private int m_stageNo = 0;
  private float m_second = 0.0f;
  private bool m_longPressFlag = false;

  public static void Open() {
    GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("StageSelectTest", false);
  }

  void Start() {
    SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(
      SatgeCheckEvent(),
      () => {
        m_nowLoading = false;
        m_nowLoadingObj.SetActive(false);

        if (m_stageIdData.Count > 0) {
          // Looks for the debug start stage among the found ones; -1 means it has no manifest, so
          // the first found stage is used.
          int a =m_stageIdData.IndexOf(SingletonMonoBehaviour<GameMain>.Instance.m_debugStartStageNo);
          if (a != -1) {
            m_stageText.text = SingletonMonoBehaviour<GameMain>.Instance.m_debugStartStageNo.ToString("D2");
            m_stageNo = SingletonMonoBehaviour<GameMain>.Instance.m_debugStartStageNo;
            m_stageIdDataNo = a;
          }
          else {
            m_stageText.text = m_stageIdData[0].ToString("D2");
            m_stageNo = m_stageIdData[0];
            m_stageIdDataNo = 0;
          }
        }
        else {
          m_stageText.text = "00";
          m_stageNo = 0;
        }
      },
      false
    );
  }

  private IEnumerator SatgeCheckEvent() {
    // All 200 checks run before the coroutine's only yield, so they happen within a single step.
    for (int i = 0; i < 200; ++i) {
      // 重めなのでとりあえず簡易チェック
      var path = GarraLix.AB.AssetBundleUtility.GetAssetBundleManifestPath(
        "Stage", GameResourcesRoot.GetStageNameString( i ));
      if (System.IO.File.Exists(path)) {
        m_stageIdData.Add(i);
      }
    }

    yield return null;
  }

  private void Update() {
    if (m_nowLoading) {
      return;
    }
    // Ignores input whenever another scene is the current one.
    if (SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.GetCurrentSceneName() != "StageSelectTest") {
        return;
    }

    float f = SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.GetHorizontalPow(0);
    if (f != 0.0f) {
      // The first frame of a tilt steps once and returns, skipping the button checks that frame;
      // while still held, m_second accumulates and steps again every 0.15 s, so holding about 0.3
      // s gives three steps.
      if (!m_longPressFlag) {
        m_second = 0.0f;
        m_longPressFlag = true;
        int sign = f > 0 ? 1 : -1;
        m_stageIdDataNo += sign;
        if (m_stageIdDataNo < 0) {
          m_stageIdDataNo = m_stageIdData.Count - 1;
        }

        m_stageIdDataNo %= m_stageIdData.Count;

        NameUpdate();
        return;
      } else {
        m_second += Time.deltaTime;
        if (m_second >= 0.15f) {
          m_second = 0.0f;
          int sign = f > 0 ? 1 : -1;
          m_stageIdDataNo += sign;
          if (m_stageIdDataNo < 0) {
            m_stageIdDataNo = m_stageIdData.Count - 1;
          }

          m_stageIdDataNo %= m_stageIdData.Count;

          NameUpdate();
        }
      }

    } else {
      // Releasing the stick resets the hold timer so the next tilt steps immediately.
      m_longPressFlag = false;
      m_second = 0.0f;
    }

    if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.A)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(DECISION_SE);
      Click();
    } else if (SingletonMonoBehaviour<GarraLix.CommonInput.InputManager>.Instance.Just(GarraLix.CommonInput.ButtonType.B)) {
      SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(CANCEL_SE);
      Close();
    }
  }

  public void Click() {
    SelectDifficulty.Open(false, m_stageNo);
  }

  public void Close() {
    SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.PopScene();
  }

  public void NameUpdate() {
    // Keeps the label and m_stageNo in step; stage 3 shows as 03.
    m_stageText.text = m_stageIdData[m_stageIdDataNo].ToString("D2");
    m_stageNo = m_stageIdData[m_stageIdDataNo];
  }

}
