/*
 * Story sentence table for the opening or one epilogue, loaded into the static Instance; GetText
 * chooses the Japanese or English string by the current language, returning missing otherwise.
 */
using UnityEngine;
using System;

public class SentenceManager : ScriptableObject {
  public static SentenceManager Instance { get; private set; }

  [System.Serializable]
  public struct TextData {
    [SerializeField] public int m_id;
    [SerializeField] public string m_jp;
    [SerializeField] public string m_en;

    public TextData(int id, string jp, string en) {
      m_id = id;
      m_jp = jp;
      m_en = en;
    }
  }

  [SerializeField]
  private TextData[] m_textDB = new TextData[0];

  // POD で言語特定なので int, enum に依存しない引数にしておく
  public string GetText(int id, string missing = "") {
    var data = Array.Find(m_textDB, (c) => c.m_id == id);
    if (data.m_id == id) {
      byte l = LanguageManager.GetLanguage();
      if (l == 0) {
        return data.m_jp;
      } else if (l == 1) {
        return data.m_en;
      }
    }

    return missing;
  }

  // スペリング注意
  public static void Load(byte type, byte endType) {
    // Type 0 loads the opening table and ignores endType; otherwise endType 0, 1 or 2 selects the
    // Bad, Normal or Happy epilogue, and any other value passes an empty name.
    if (type == 0) {
      Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadOpeningDB();
    } else {
      string str = string.Empty;
      switch (endType) {
      case 0:
        str = "EpilogueDB_Bad";
        break;
      case 1:
        str = "EpilogueDB_Normal";
        break;
      case 2:
        str = "EpilogueDB_Happy";
        break;
      default:
        break;
      }
      Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadEpilogueDB(str);
    }
  }
}
