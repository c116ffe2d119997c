using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a fresh engine, fresh game statics and an empty save folder for each test. The data the game
/// ships is read from the repository's StreamingAssets.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string m_saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        EngineHost.Reset();
        EngineHost.ThrowExceptions = false;
        GameStatics.Reset();
        SteamManager.ResetForTest();
        Debug.Output = TextWriter.Null;
        EngineHost.PersistentDataPath = m_saveDir;
        UnityEngine.Random.InitState(1);
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        Debug.Output = Console.Out;
        if (Directory.Exists(m_saveDir)) Directory.Delete(m_saveDir, true);
    }

    /// <summary>Starts the game the way the engine does: the boot scene "GameMain".</summary>
    protected static void Boot()
    {
        EngineHost.StartScene("GameMain", BootScene.Build);
    }

    /// <summary>Holds the named buttons (A B X Y L R ZL ZR PLUS MINUS UP DOWN LEFT RIGHT) for the given frames.</summary>
    protected static void Hold(string buttons, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            Program.HoldButtons(buttons);
            EngineHost.Frame();
        }
        Program.HoldButtons("");
    }

    /// <summary>Presses the buttons for one frame and releases them for one.</summary>
    protected static void Press(string buttons)
    {
        Hold(buttons);
        EngineHost.Frame();
    }

    /// <summary>Runs frames until the condition holds, failing the test if it doesn't within maxFrames.</summary>
    protected static void RunUntil(Func<bool> condition, int maxFrames = 3600, string what = null)
    {
        Assert.True(EngineHost.RunUntil(condition, maxFrames), "timed out waiting for " + (what ?? "the condition"));
    }

    protected static bool SceneLoaded(string name)
    {
        return UnityEngine.SceneManagement.SceneManager.GetSceneByName(name).isLoaded;
    }

    /// <summary>No script threw during the run.</summary>
    protected static void AssertNoScriptErrors()
    {
        Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions.Select(e => e.ToString())));
    }
}
