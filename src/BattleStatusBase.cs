/*
 * Serializable battle stats: HP, attack, an attribute and one damage multiplier per attribute. set
 * fills them all in one call, and GetDamageTolerance reads a multiplier by attribute.
 */
using UnityEngine;

[System.Serializable]
public class BattleStatusBase
{
    public short m_hp;
    public short m_atk;

    public Constants.AttributeType m_attributeType;

    private byte m_normalDamageTolerance;
    private byte m_iceDamageTolerance;
    private byte m_flameDamageTolerance;
    private byte m_thunderDamageTolerance;
    private byte m_godDamageTolerance;

    /// <summary>
    /// Tolerances are passed in the order normal, flame, ice, thunder, god, which differs from the
    /// field order.
    /// </summary>
    public void set(short hp, short atk, Constants.AttributeType type, byte normalDamageTolerance, byte flameDamageTolerance, byte iceDamageTolerance, byte thunderDamageTolerance, byte godDamageTolerance)
    {
        m_hp = hp;
        m_atk = atk;
        m_attributeType = type;
        m_normalDamageTolerance = normalDamageTolerance;
        m_flameDamageTolerance = flameDamageTolerance;
        m_iceDamageTolerance = iceDamageTolerance;
        m_thunderDamageTolerance = thunderDamageTolerance;
        m_godDamageTolerance = godDamageTolerance;
    }

    public byte GetDamageTolerance(Constants.AttributeType type)
    {
        switch (type)
        {
            case Constants.AttributeType.Normal: return m_normalDamageTolerance;
            case Constants.AttributeType.Fire: return m_flameDamageTolerance;
            case Constants.AttributeType.Ice: return m_iceDamageTolerance;
            case Constants.AttributeType.Thunder: return m_thunderDamageTolerance;
            case Constants.AttributeType.God: return m_godDamageTolerance;
            // NoAttribute attacks always get a multiplier of 1. An unlisted attribute gets 0,
            // which the damage code turns into no damage.
            case Constants.AttributeType.NoAttribute: return 1;
            default: return 0;
        }
    }
}
