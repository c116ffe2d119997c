namespace BaseData
{
  /// <summary>
  /// プレイヤーのステータスに関するクラス
  /// </summary>
  [System.Serializable]
  public struct PlayerBaseData
  {
    /// <summary>ID</summary>
    public short m_id;

    /// <summary>基礎HP</summary>
    public short m_baseHp;

    /// <summary>基礎MP</summary>
    public short m_baseMp;

    /// <summary>最大HP</summary>
    public short m_maxHp;

    /// <summary>最大MP</summary>
    public short m_maxMp;

    /// <summary>攻撃力</summary>
    public short m_baseAtk;

    /// <summary>寒冷魔法攻撃補正</summary>
    public short m_iceMagicMagnification;

    /// <summary>火炎魔法攻撃補正</summary>
    public short m_flameMagicMagnification;

    /// <summary>雷撃魔法攻撃補正</summary>
    public short m_thunderMagicMagnification;

    /// <summary>神威魔法攻撃補正</summary>
    public short m_godMagicMagnification;
  }
}
