using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// イベント配置情報
  /// </summary>
  [System.Serializable]
  public struct EventArrangementData
  {
    /// <summary>ID</summary>
    public int m_eventId;

    /// <summary>イベントの種類</summary>
    public Constants.EventActionType m_eventType;

    /// <summary>発動条件</summary>
    public Constants.EventConditions m_eventConditions;

    /// <summary>呼び出し対象ID</summary>
    public int[] m_objectIds;

    /// <summary>X座標</summary>
    public float m_posX;

    /// <summary>Y座標</summary>
    public float m_posY;

    /// <summary>横幅</summary>
    public float m_width;

    /// <summary>縦幅</summary>
    public float m_height;

    /// <summary>一度だけ呼び出すか</summary>
    public bool m_singleUpdate;

    /// <summary>次の発火可能までの時間</summary>
    public short m_coolTime;
  }
}
