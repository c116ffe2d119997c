/*
 * Player base stats per difficulty, loaded into the static Instance. Each property indexes
 * m_playerDB with the difficulty stored in the play save data, so the values follow that setting
 * as it changes. They read through Instance rather than the object they are called on, so Load
 * must have run before any of them is used.
 */
using UnityEngine;

public class PlayerDB : ScriptableObject {
  public static PlayerDB Instance { get; private set; }
  [SerializeField]
  private BaseData.PlayerBaseData[] m_playerDB = new BaseData.PlayerBaseData[4];

  public short BaseHp { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_baseHp; } }
  public short BaseMp { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_baseMp; } }
  public short MaxHp { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_maxHp; } }
  public short MaxMp { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_maxMp; } }
  public short BaseAtk { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_baseAtk; } }
  public short IceMagicMagnification { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_iceMagicMagnification; } }
  public short FlameMagicMagnification { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_flameMagicMagnification; } }
  public short ThunderMagicMagnification { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_thunderMagicMagnification; } }
  public short GodMagicMagnification { get { return Instance.m_playerDB[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType].m_godMagicMagnification; } }

  public static void Load() {
    Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPlayerDB();
  }
}
