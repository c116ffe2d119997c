/*
 * Tracks the player's current attribute (WeaponType) separately from the set of attribute types
 * owned, which is stored as WeaponAttributeType flags. Adding types ORs flags in, and the owned
 * count is recomputed only on request, by setHaveWeaponAttributeTypeNum, which also tells the
 * battle UI's weapon frames to refresh. GetHaveWeaponAttributeType and WeponTypeConvert translate
 * between the flag set and Constants.AttributeType values. GetAuraEffectId maps the current
 * attribute to an effect id.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerWeaponState {
    // プレイヤーの武器
    private Constants.AttributeType m_weaponType;
    // プレイヤーの武器種別
    private WeaponAttributeType m_haveWeaponType=PlayerWeaponState.WeaponAttributeType.None;

    /// <summary>
    /// Count of owned types from 0 to 5; it goes stale after setWeaponAttributeType with isSetNum
    /// false until setHaveWeaponAttributeTypeNum runs.
    /// </summary>
    private byte m_haveWeaponTypeNum = 0;
    public PlayerWeaponState() {
        m_haveWeaponType = WeaponAttributeType.None;
    }

    public Constants.AttributeType WeaponType {
        get {
            return m_weaponType;
        }
        set {
            m_weaponType = value;
        }
    }

    public byte HaveWeaponTypeNum {
        get {
            return m_haveWeaponTypeNum;
        }
    }

    /// <summary>
    /// 現在持てる武器を追加
    /// </summary>
    /// <param name="type">State.</param>
    public void setWeaponAttributeType(WeaponAttributeType type,bool isSetNum=false) {
        // OR makes repeated adds harmless; several types can be added in one call by combining
        // flags.
        m_haveWeaponType |=type;
        if (isSetNum)
        {
            setHaveWeaponAttributeTypeNum();
        }
    }

    /// <summary>
    /// 現在の状態を削除
    /// </summary>
    /// <param name="state">State.</param>
    private void removeWeaponAttributeType(WeaponAttributeType type) {
        // Subtracting only when the flag is present keeps an absent type from disturbing other
        // bits.
        if (haveWeaponAttributeType(type)){
            m_haveWeaponType -= type;
        }
    }
    /// <summary>
    /// 現在の状態が含まれているか
    /// </summary>
    /// <returns><c>true</c>, if state was ised, <c>false</c> otherwise.</returns>
    /// <param name="state">State.</param>
    public bool haveWeaponAttributeType(WeaponAttributeType type){
        // None always returns true, since x & 0 == 0.
        return (m_haveWeaponType & type) == type;
    }
    /// <summary>
    /// プレイヤーの所持しているサブウエポンの種類数を算出
    /// </summary>
    public void setHaveWeaponAttributeTypeNum()
    {
        // Counted from scratch, so the result is the number of the five flags set, e.g.
        // Normal|Fire (1|4) gives 2.
        m_haveWeaponTypeNum = 0;
        if (haveWeaponAttributeType(WeaponAttributeType.Normal))
        {
            ++m_haveWeaponTypeNum;
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Ice))
        {
            ++m_haveWeaponTypeNum;
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Fire))
        {
            ++m_haveWeaponTypeNum;
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Thunder))
        {
            ++m_haveWeaponTypeNum;
        }
        if (haveWeaponAttributeType(WeaponAttributeType.God))
        {
            ++m_haveWeaponTypeNum;
        }

        // Recomputing the count requires the BattleUIManager singleton to exist, since its weapon
        // frame control is called every time.
        SingletonMonoBehaviour<BattleUIManager>.Instance.WeaponFramesControl.setMainWeapnTypeNum(false);

    }
    /// <summary>
    /// 持てる武器特質のリストを取得
    /// </summary>
    /// <returns></returns>
    public List<Constants.AttributeType> GetHaveWeaponAttributeType()
    {
        // The list order is fixed as Normal, Ice, Fire, Thunder, God, whatever order the types
        // were added in.
        List<Constants.AttributeType> list = new List<Constants.AttributeType>();
        if (haveWeaponAttributeType(WeaponAttributeType.Normal))
        {
            list.Add(Constants.AttributeType.Normal);
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Ice))
        {
            list.Add(Constants.AttributeType.Ice);
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Fire))
        {
            list.Add(Constants.AttributeType.Fire);
        }
        if (haveWeaponAttributeType(WeaponAttributeType.Thunder))
        {
            list.Add(Constants.AttributeType.Thunder);
        }
        if (haveWeaponAttributeType(WeaponAttributeType.God))
        {
            list.Add(Constants.AttributeType.God);
        }
        return list;
    }

    public void SetAllWeapon()
    {
        // Adding without recounting and then recounting once at the end calls the UI update only
        // once.
        setWeaponAttributeType(WeaponAttributeType.Normal,false);
        setWeaponAttributeType(WeaponAttributeType.Ice, false);
        setWeaponAttributeType(WeaponAttributeType.Fire, false);
        setWeaponAttributeType(WeaponAttributeType.Thunder, false);
        setWeaponAttributeType(WeaponAttributeType.God, false);
        setHaveWeaponAttributeTypeNum();
    }
    public void AllRemoveWeapon()
    {
        removeWeaponAttributeType(WeaponAttributeType.Normal);
        removeWeaponAttributeType(WeaponAttributeType.Ice);
        removeWeaponAttributeType(WeaponAttributeType.Fire);
        removeWeaponAttributeType(WeaponAttributeType.Thunder);
        removeWeaponAttributeType(WeaponAttributeType.God);
        setHaveWeaponAttributeTypeNum();

    }

    /// <summary>
    /// 自分の武器に合わせたオーラのエフェクトIDを返す
    /// </summary>
    /// <returns></returns>
    public int GetAuraEffectId()
    {
        // Fire, Ice, Thunder and God each return a fixed id; Normal and any other value return 0.
        switch (m_weaponType)
        {
            case Constants.AttributeType.Fire:
                return 1129;
            case Constants.AttributeType.Ice:
                return 1130;
            case Constants.AttributeType.Thunder:
                return 1131;
            case Constants.AttributeType.God:
                return 1132;
        }
        return 0;
    }

    public static WeaponAttributeType WeponTypeConvert(Constants.AttributeType type)
    {
        switch (type)
        {
            case Constants.AttributeType.Normal:
                return WeaponAttributeType.Normal;
            case Constants.AttributeType.Fire:
                return WeaponAttributeType.Fire;
            case Constants.AttributeType.Ice:
                return WeaponAttributeType.Ice;
            case Constants.AttributeType.Thunder:
                return WeaponAttributeType.Thunder;
            case Constants.AttributeType.God:
                return WeaponAttributeType.God;
        }
        // Any attribute outside the five weapon types maps to None.
        return WeaponAttributeType.None;
    }

    [System.FlagsAttribute]
    public enum WeaponAttributeType
    {
        None = 0,
        Normal=1<<0,
        Ice = 1 << 1,
        Fire =1 << 2,
        Thunder =1 << 3,
        God =1 << 4,
    }

}
