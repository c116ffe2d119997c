/*
 * Holds the current language as static state. A choice made with SelectLanguage is kept, and Init
 * resets to jp only when no choice has been made.
 */
using UnityEngine;

/// <summary>
/// 言語ファイルを管理する
/// </summary>
public class LanguageManager
{
    static bool m_selectSteamLanguage = false;
    static LanguageManager.LanguageName m_selectLanguage = LanguageManager.LanguageName.jp;
    public enum LanguageName : byte
    {
        jp,
        en,
    }
    public static void Init()
    {
        if (m_selectSteamLanguage)
        {
            return;
        }
        m_selectLanguage = LanguageManager.LanguageName.jp;
    }

    /// <summary>
    /// Returns the enum's underlying value: jp is 0 and en is 1.
    /// </summary>
    public static byte GetLanguage()
    {
        return (byte)m_selectLanguage;
    }

    public static void SelectLanguage(LanguageManager.LanguageName name)
    {
        m_selectLanguage = name;
        m_selectSteamLanguage = true;
    }
}
