// Replacement for the Steamworks.NET sample script SteamManager: this machine has no Steam client, so Steam is
// never initialized; only a test's own call can make it answer as initialized.
public static class SteamManager
{
    internal static bool s_initialized;
    internal static string s_language = "";

    public static bool Initialized { get { return s_initialized; } }

    /// <summary>For tests only: answer as an initialized Steam whose game language is the given one.</summary>
    public static void SetInitializedForTest(string language)
    {
        s_initialized = true;
        s_language = language;
    }

    /// <summary>For tests only: back to the machine without the Steam client.</summary>
    public static void ResetForTest()
    {
        s_initialized = false;
        s_language = "";
    }
}
