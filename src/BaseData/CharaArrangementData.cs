using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// キャラクター配置情報
  /// </summary>
  [System.Serializable]
  public struct CharaArrangementData
  {
    /// <summary>ID</summary>
    public short m_id;
    /// <summary>X座標</summary>
    public float m_posX;
    /// <summary>Y座標</summary>
    public float m_posY;
    /// <summary>左右反転状態か</summary>
    public bool m_invertedLR;
    /// <summary>上下反転状態か</summary>
    public bool m_invertedUD;
    /// <summary>初回ドロップアイテム</summary>
    public short m_firstDropItemID;
    /// <summary>通常ドロップアイテム</summary>
    public short m_dropItemId;
    /// <summary>通常ドロップアイテム確率</summary>
    public byte m_dropItemProbility;
    /// <summary>X軸の領域ID</summary>
    public int m_floorX;
    /// <summary>Y軸の領域ID</summary>
    public int m_floorY;

    /// <summary> イベント </summary>
    public int[] m_eventIds;

    /// <summary>キャラクター種別</summary>
    public Constants.CharacterArrangementType m_arrangementType;

    /// <summary> ドロップフラグ </summary>
    public bool[] m_difficultyDropFlag;

    /// <summary> 傷付け壁に使用するエリアID </summary>
    public int m_catGimmickAreaId;
  }
}
