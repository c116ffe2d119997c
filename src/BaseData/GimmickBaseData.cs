using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// ギミック配置情報
  /// </summary>
  [System.Serializable]
  public struct GimmickBaseData
  {
    /// <summary>ギミックの種類</summary>
    public Constants.GimmickType m_type;

    /// <summary>当たり判定</summary>
    public short m_damage;
  }
}
