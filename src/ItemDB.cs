/*
 * Item base data table that Load places in the static Instance; the indexer returns the first
 * entry with the given id, or the default value when the found entry's id differs.
 */
using UnityEngine;
using System;

public class ItemDB : ScriptableObject {
  public static ItemDB Instance { get; private set; }
  [SerializeField]
  private BaseData.ItemBaseData[] m_itemDB = new BaseData.ItemBaseData[0];

  public BaseData.ItemBaseData this[short id] {
    get {
      var ret = Array.Find(m_itemDB, e => e.m_id == id);

      return ret.m_id == id ? ret : default(BaseData.ItemBaseData);
    }
  }

  /// <summary>
  /// ロードして登録
  /// </summary>
  public static void Load() {
    Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadItemDB();
  }
}
