/*
 * Enemy base data table that Load places in the static Instance, looked up by enemy id.
 */
using UnityEngine;
using System;

public class EnemyDB : ScriptableObject {
  public static EnemyDB Instance { get; private set; }

  [SerializeField]
  private BaseData.EnemyBaseData[] m_enemyDB = new BaseData.EnemyBaseData[0];

  public BaseData.EnemyBaseData this[short id] {
    get {
      var ret = Array.Find(m_enemyDB, e => e.m_id == id);

      return ret.m_id == id ? ret : default(BaseData.EnemyBaseData);
    }
  }

  public static void Load() {
    Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadEnemyDB();
  }


  public static bool IsUnaffectedDamageGimmick(int unaffectedStage, Constants.DamageGimmick type) {
    // Returns false when the gimmick's bit is set: type 2 gives bit 4, and mask 5 (binary 101) has
    // it set, so the result is false.
    int bit = 1 << (int)type;
    if ((unaffectedStage & bit) != 0) {
      return false;
    }
    return true;
  }
}
