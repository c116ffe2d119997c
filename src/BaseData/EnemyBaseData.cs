using UnityEngine;

namespace BaseData
{
  /// <summary>
  /// 敵のステータスに関するクラス
  /// </summary>
  [System.Serializable]
  public struct EnemyBaseData
  {
    /// <summary>ID</summary>
    public short m_id;

    /// <summary>名前 日本語</summary>
    public string m_name_jp;

    /// <summary>名前 英語</summary>
    public string m_name_en;

    /// <summary>HP</summary>
    public byte m_hp;

    /// <summary>属性</summary>
    public Constants.AttributeType m_attribute;

    /// <summary>攻撃力</summary>
    public byte m_attack;

    /// <summary>感知範囲</summary>
    public byte m_sensingRange;

    /// <summary>追跡を辞める範囲</summary>
    public byte m_trackingDistance;

    /// <summary>攻撃開始の範囲</summary>
    public byte m_attackStartRange;

    /// <summary>とりあえず画面外でも更新(キャラ)</summary>
    public byte m_outCameraUpdate;

    /// <summary>ダメージを受けない足場</summary>
    public int m_unaffectedDamageGimmick;

    // 敵の攻撃補正数
    public byte m_attackCorrectionNum;

    /// <summary>攻撃パラメータ</summary>
    public short[] m_attackCorrection;

    /// <summary>通常ダメージ補正</summary>
    public byte m_normalDamageTolerance;

    /// <summary>寒冷ダメージ補正</summary>
    public byte m_iceDamageTolerance;

    /// <summary>火炎ダメージ補正</summary>
    public byte m_flameDamageTolerance;

    /// <summary>雷撃ダメージ補正</summary>
    public byte m_thunderDamageTolerance;

    /// <summary>神聖ダメージ補正</summary>
    public byte m_godDamageTolerance;

    /// <summary>復活時間</summary>
    public short m_revivalTime;
  }
}
