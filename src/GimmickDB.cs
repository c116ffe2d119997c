/*
 * Gimmick base data table that Load places in the static Instance; the indexer returns the first
 * entry whose m_type matches, or the default value when the found entry's type differs.
 */
using UnityEngine;
using System;

public class GimmickDB : ScriptableObject {
  public static GimmickDB Instance { get; private set; }
  [SerializeField]
  private BaseData.GimmickBaseData[] m_gimmickDB = new BaseData.GimmickBaseData[0];

  public BaseData.GimmickBaseData this[Constants.GimmickType type] {
    get {
      var ret = Array.Find(m_gimmickDB, g => g.m_type == type);

      return ret.m_type == type ? ret : default(BaseData.GimmickBaseData);
    }
  }

  public static void Load() {
    Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadGimmickDB();
  }
}
