/*
 * Localized UI text table loaded into the static Instance; GetText finds an entry by id and picks
 * its Japanese or English string by the current language.
 */
using UnityEngine;
using System;

public class LocalizeManager : ScriptableObject {
  public static LocalizeManager Instance { get; private set; }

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
    // Language 0 returns m_jp and 1 returns m_en; any other language or an unmatched entry falls
    // through to missing.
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

  public static void Load(bool editMode = false) {
    Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadLocalizeDB(editMode);
  }
}
