// Replacement for Steamworks.NET (the members SteamScript calls): no Steam client, so no callback is ever dispatched.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() { return ""; }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return SteamManager.s_language; }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        /// <summary>
        /// Ignores func, which Steamworks.NET registers for SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(); }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct NumberOfCurrentPlayers_t
    {
        public byte m_bSuccess;
    }
}
