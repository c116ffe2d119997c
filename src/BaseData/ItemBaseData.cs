using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// アイテムのステータスに関するクラス
  /// </summary>
  [System.Serializable]
  public struct ItemBaseData
  {
    /// <summary>ID</summary>
    public short m_id;

    /// <summary>名前</summary>
    public string m_name;

    /// <summary>種別</summary>
    public byte m_type;

    /// <summary>数値</summary>
    public short m_value;
  }
}
