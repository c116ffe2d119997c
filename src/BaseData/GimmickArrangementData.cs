using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// ギミック配置情報
  /// </summary>
  [System.Serializable]
  public struct GimmickArrangementData
  {
    /// <summary>ギミックの種類</summary>
    public Constants.GimmickType m_type;

    /// <summary>X座標</summary>
    public float m_posX;

    /// <summary>Y座標</summary>
    public float m_posY;

    /// <summary>拡張用実数パラメータ</summary>
    public float[] m_fParam;

    /// <summary>拡張用整数パラメータ</summary>
    public short[] m_sParam;
  }
}
