/*
 * Sets up Steam hooks and picks the game's language from Steam as a Unity component. When Steam is
 * initialized, OnEnable registers handlers for overlay activation and for a current-player-count
 * call result, and Start selects Japanese or English from Steam's current game language. If Steam
 * isn't initialized, Start quits the application.
 */
using UnityEngine;

using Steamworks;

public class SteamScript : MonoBehaviour {
  //Callbacks
  protected Callback<GameOverlayActivated_t> m_gameOverlayActivated;

  //SteamAPICall_t
  private CallResult<NumberOfCurrentPlayers_t> m_numberOfCurrentPlayers;

  private void OnEnable()
  {
    // Registration is skipped when Steam isn't initialized, so both fields stay null in that case.
    if (SteamManager.Initialized) {

      m_gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
      m_numberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
    }
  }

  private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
  {
    if(pCallback.m_bActive != 0) {}
  }

  private void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
  {
    if (pCallback.m_bSuccess != 1 || bIOFailure) {}
  }

  // Use this for initialization
  void Start () {
    if (SteamManager.Initialized) {
      var name = SteamFriends.GetPersonaName();

      // Both "japanese" and "ja" select Japanese; every other language string falls back to
      // English.
      switch (SteamApps.GetCurrentGameLanguage())
      {
        case "japanese":
        case "ja":
        LanguageManager.SelectLanguage(LanguageManager.LanguageName.jp);
        break;
        default:
        LanguageManager.SelectLanguage(LanguageManager.LanguageName.en);
        break;
      }
    } else {
      Application.Quit();
    }
  }
}
