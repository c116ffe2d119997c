/*
 * Bundles one attack's power, world position, attribute, whether it pierces invincibility, and
 * which kind of source (player, enemy, bullet, gimmick or none) produced it, as a value type of
 * public fields.
 */
using UnityEngine;

namespace Attak
{
  /// <summary>
  /// 攻撃情報
  /// </summary>
  [SerializeField]
  public struct AttackData
  {
    public enum AttackPersonOwner
    {
      Player,
      Enemy,
      Bullet,
      Gimmick,
      None,
    }

    /// <summary>攻撃力</summary>
    public int m_atk;

    /// <summary>攻撃する位置</summary>
    public Vector3 m_attackPosition;

    /// <summary>属性</summary>
    public Constants.AttributeType m_attributeType;

    /// <summary>無敵を貫通するか</summary>
    public bool m_isPierceInvincible;

    /// <summary> どのキャラが付けた攻撃か </summary>
    public AttackPersonOwner m_attackPersonOwnerType;
  }
}
