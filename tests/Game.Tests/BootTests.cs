/*
 * Tests the game's boot path. Steam is marked as initialized, Boot() runs, and frames advance
 * until the Opening scene loads. The tests then check the frame rate, the audio volumes taken from
 * the saved options, the databases and the running fade. Without the Steam setup, a single frame
 * is enough to request a quit.
 */
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootLoadsTheSavedOptionsTheDatabasesAndTheOpening()
    {
        SaveData.m_optionSaveData.m_bgmVolume = 30;
        SaveData.m_optionSaveData.m_seVolume = 70;
        SaveData.OptionSave();
        // The reset comes after saving, so the 30 and 70 asserted later are expected to come back
        // from the saved options.
        SaveData.ResetOptionSaveData();
        SteamManager.SetInitializedForTest("japanese");

        Boot();
        RunUntil(() => SceneLoaded("Opening"), 10, "the Opening scene");

        Assert.Equal(60, Application.targetFrameRate);
        var audio = (GameObject)AudioManager.Instance.Get("m_bgmObject");
        // Saved volumes run from 0 to 100, so 30 becomes 0.3 (compared to 3 decimals).
        Assert.Equal(0.3f, audio.GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.7f, ((GameObject)AudioManager.Instance.Get("m_seObject")).GetComponent<AudioSource>().volume, 3);
        Assert.NotNull(EnemyDB.Instance);
        Assert.NotNull(ItemDB.Instance);
        Assert.NotNull(GimmickDB.Instance);
        Assert.NotNull(LocalizeManager.Instance);
        // Set after boot; the Pharaoh difficulty is expected to give a base HP of 3.
        SaveData.m_playSaveData.m_difficultyType = (byte)Constants.DifficultyType.Pharaoh;
        Assert.Equal(3, PlayerDB.Instance.BaseHp);
        Assert.False(EngineHost.QuitRequested);
        Assert.True(Fade.Instance.IsPlay());
        AssertNoScriptErrors();
    }

    [Fact]
    public void BootWithoutAnOptionFileUsesTheDefaultVolumes()
    {
        SteamManager.SetInitializedForTest("japanese");
        Boot();
        RunUntil(() => SceneLoaded("Opening"), 10, "the Opening scene");
        var bgm = ((GameObject)AudioManager.Instance.Get("m_bgmObject")).GetComponent<AudioSource>();
        Assert.Equal(AudioManager.DEFAULT_BGM_VOLUME / 100f, bgm.volume, 3);
    }

    [Fact]
    public void WithoutSteamTheGameQuits()
    {
        Boot();
        EngineHost.Frame();
        Assert.True(EngineHost.QuitRequested);
    }
}
