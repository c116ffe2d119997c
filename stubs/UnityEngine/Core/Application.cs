// Stand-in for the Unity engine: Application. Quit ends the host's loop; the data paths default to folders in the
// repository (StreamingAssets/ and SaveData/) and a host may point them elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_streamingAssetsPath = Path.Combine(RepositoryRoot(), "StreamingAssets");
        internal static string s_persistentDataPath = Path.Combine(RepositoryRoot(), "SaveData");

        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying { get { return true; } }
        public static string streamingAssetsPath { get { return s_streamingAssetsPath; } }
        public static string persistentDataPath { get { return s_persistentDataPath; } }
        public static event Action quitting;

        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
            quitting?.Invoke();
        }

        static string RepositoryRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
            return Directory.GetCurrentDirectory();
        }
    }
}
