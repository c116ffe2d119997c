using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 必殺技ポイントオペレーター
/// </summary>
public class PointOperation : MonoBehaviour
{

  /// <summary>ポイントアクション保存用リスト</summary>
  private List<PointAction> m_pointList;
  /// <summary>ポイントアクション保存用配列</summary>
  [SerializeField] private PointAction[] m_pointLists;

  /// <summary>
  /// 準備処理
  /// </summary>
  private void Start()
  {
    /*ポイントリスト初期化*/
    m_pointList = new List<PointAction>(GetComponentsInChildren<PointAction>(true));
    /*リストを配列に状態にする*/
    m_pointLists = m_pointList.ToArray();
  }

  /// <summary>
  /// 一定フレーム処理
  /// </summary>
  private void Update()
  {

  }

  /// <summary>
  /// 必殺集めたポイント数を表示処理
  /// </summary>
  /// <param name="displayCount">集めた必殺ポイント数(画像表示ポイント数)</param>
  public void DisplayUpdate(int displayCount, bool isStage)
  {
    /*ポイントリスト数分ループ*/
    for (int i = 0; i < m_pointList.Count; i++)
    {
      /*必殺ポイントの繰り返し回数が必殺力以下or等しいの場合、該当ポイントを表示、そうでないなら非表示にする*/
      bool isDispCnt = (int)i <= displayCount - 1;
      // Point i is shown only when i < displayCount, so a count of 3 shows points 0 to 2, zero or
      // less hides every point, and a count above the child count shows them all.
      m_pointList[i].DisplaySwitch(isDispCnt, isStage);
    }
  }

  /// <summary>
  /// 必殺ゲージが存在するオブジェクトをアクティブOFFにする処理
  /// </summary>
  public void Hide()
  {
    /*アクティブOFF*/
    this.gameObject.SetActive(false);
  }
}
