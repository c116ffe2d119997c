/*
 * Drives the game's menu and debug screens with scripted input and checks the scenes, save data,
 * audio and UI text each step leaves behind. Every test class derives from ScreenTest and follows
 * one pattern: boot to the Opening or Title, feed buttons with Press, Hold or Choose, advance time
 * with EngineHost.Frames or RunUntil, then assert on the top scene, on static state such as
 * SaveData and AudioManager, and on UI objects found by name. Private fields are reached through
 * Get and cast to their types. Several tests first write save or option files and reset the
 * in-memory copies, so the screen under test has to read them back.
 */
using System.Linq;
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OpeningTests : ScreenTest
{
    [Fact]
    public void TheStoryPlaysWithItsBgmAndFadesToTheTitleAtItsEnd()
    {
        BootToOpening();
        // BGM id 4 is the story's track; the Title test later expects id 1, so this check tells
        // the two screens apart.
        Assert.Equal(4, AudioManager.Instance.GetPlayBgmId());
        RunUntil(() => Shows("遥か昔、砂の国に神がいた。"), 60, "the first page");
        RunUntil(() => Shows("神殿の奥で、ひとりの勇者が目を覚ます。"), 600, "the second page");
        // The first line must be gone once the second shows, so the pages replace each other
        // rather than stacking.
        Assert.False(Shows("遥か昔、砂の国に神がいた。"));

        // Top is still "Opening" right after the script ends, so the switch to the Title happens
        // after a fade and not on the same frame.
        RunUntil(() => SentenceScriptManager.Instance.isEnd(), 600, "the end of the script");
        Assert.Equal("Opening", Top);
        WaitFor("Title", 300);
        Assert.False(SceneLoaded("Opening"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void ASkipsTheStoryToTheTitle()
    {
        BootToOpening();
        // Checking that the script has not ended proves that the A press skips the story and is
        // not just waiting for it to finish.
        Assert.False(SentenceScriptManager.Instance.isEnd());
        Press("A");
        RunUntil(() => SceneLoaded("Title"), 130, "the Title");
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, and the alpha test also treats a faded-out
    /// but active Text as not shown.
    /// </summary>
    static bool Shows(string line)
    {
        return Object.FindObjectsOfType<Text>().Any(t => t.text == line && t.color.a > 0f);
    }
}

public class TitleTests : ScreenTest
{
    [Fact]
    public void EnteringResetsThePlayDataAndPlaysItsBgm()
    {
        // Non-default values are set before boot so the reset to slot -1 and difficulty 0 is
        // observable.
        SaveData.m_slotNumber = 2;
        SaveData.m_playSaveData.m_difficultyType = 2;
        BootToTitle();
        Assert.Equal(-1, SaveData.m_slotNumber);
        Assert.Equal(0, SaveData.m_playSaveData.m_difficultyType);
        Assert.Equal(1, AudioManager.Instance.GetPlayBgmId());
        Assert.False(SceneLoaded("Opening"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheShippedBlankSoundsPlayAndAnIdWithoutAFileStaysSilent()
    {
        var log = new System.IO.StringWriter();
        Debug.Output = log;
        BootToOpening();
        Assert.Equal(4, AudioManager.Instance.GetPlayBgmId());
        Press("A");
        WaitFor("Title");
        Assert.Equal(1, AudioManager.Instance.GetPlayBgmId());
        Press("DOWN");
        Assert.Contains("Audio: play SE001 on SE", log.ToString());
        // The treasure's SE 123 is no SE_ID: no file ships for it.
        Assert.Equal(-1, AudioManager.Instance.PlaySe(123));
        Assert.DoesNotContain("SE123", log.ToString());
    }

    [Theory]
    [InlineData(0, "SelectDifficulty")]
    [InlineData(1, "DataWindow")]
    [InlineData(2, "Option")]
    [InlineData(3, "Copyright")]
    [InlineData(4, null)]
    public void EachChoiceOpensItsScreenAfterItsBlink(int item, string screen)
    {
        BootToTitle();
        Choose(item);
        // This relies on the child order of Cursor1's BlinkingAnimation components matching the
        // item index passed to Choose.
        var blink = GameObject.Find("Cursor1").GetComponentsInChildren<BlinkingAnimation>()[item];
        Assert.True(blink.IsAction);
        Assert.Equal("Title", Top);
        // While the blink runs, the Title stays on top and no quit is requested, even for item 4.
        Assert.False(EngineHost.QuitRequested);

        RunUntil(() => !blink.IsAction, 60, "the blink");
        // Two extra frames after the blink ends let the screen act on it. For item 4 (screen null)
        // the result is a quit request rather than a scene.
        EngineHost.Frames(2);
        if (screen == null) Assert.True(EngineHost.QuitRequested);
        else WaitFor(screen);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AfterAMinuteIdleTheDemoRuns()
    {
        BootToTitle();
        // 59 * 60 = 3540 frames must leave the Title on top, and the Opening must load within the
        // next 240, which brackets the idle threshold.
        EngineHost.Frames(59 * 60);
        Assert.Equal("Title", Top);
        RunUntil(() => SceneLoaded("Opening"), 4 * 60, "the Opening");
        Assert.False(SceneLoaded("Title"));
    }
}

public class NewGameTests : ScreenTest
{
    static Text Description { get { return GameObject.Find("Description").GetComponent<Text>(); } }
    /// <summary>
    /// Reads the SelectDifficulty screen's private m_pharaohButton so the test can check its lock
    /// state.
    /// </summary>
    static VButton Pharaoh { get { return (VButton)Object.FindObjectOfType<SelectDifficulty>().Get("m_pharaohButton"); } }

    [Fact]
    public void TheDifficultyChoiceCreatesNewSaveDataThenCharacterSelectOpens()
    {
        BootToTitle();
        Choose(0);
        WaitFor("SelectDifficulty");
        Assert.Equal("カジュアル：アクションが初めての人に", Description.text);
        // The clear flag is set here so the check after A proves that choosing a difficulty
        // replaces the play data.
        SaveData.m_playSaveData.m_clearFlag = true;

        Press("DOWN");
        Assert.Equal("ノーマル：ほどよい手ごたえ", Description.text);
        // Pharaoh is locked by default, so the second DOWN leaves the cursor and description on
        // Normal, and A picks difficulty 1.
        Assert.True(Pharaoh.IsLock);
        Press("DOWN");
        Assert.Equal("ノーマル：ほどよい手ごたえ", Description.text);
        Press("A");
        Assert.Equal(1, SaveData.m_playSaveData.m_difficultyType);
        Assert.False(SaveData.m_playSaveData.m_clearFlag);
        WaitFor("CharacterSelect");
        AssertNoScriptErrors();
    }

    [Fact]
    public void PharaohCanBeChosenOnceUnlocked()
    {
        // Saving the unlock and then resetting the in-memory option data means the unlocked
        // Pharaoh button has to come from the option file.
        SaveData.m_optionSaveData.m_unlockPharaoh = true;
        SaveData.OptionSave();
        SaveData.ResetOptionSaveData();
        BootToTitle();
        Choose(0);
        WaitFor("SelectDifficulty");
        Assert.False(Pharaoh.IsLock);
        // With Pharaoh unlocked, two DOWN presses reach the third entry, and A stores difficulty
        // 2.
        Press("DOWN");
        Press("DOWN");
        Assert.Equal("ファラオ：真の挑戦者のために", Description.text);
        Press("A");
        WaitFor("CharacterSelect");
        Assert.Equal(2, SaveData.m_playSaveData.m_difficultyType);
    }

    [Fact]
    public void BCancelsTheDifficultySelect()
    {
        BootToTitle();
        Choose(0);
        WaitFor("SelectDifficulty");
        Press("B");
        WaitFor("Title");
        Assert.False(SceneLoaded("SelectDifficulty"));
    }

    [Fact]
    public void TheCharacterChoiceSetsTheModelAndColourAndStartsStageOne()
    {
        ToCharacterSelect();
        // RIGHT, RIGHT, DOWN picks the entry that yields m_sex 2 and m_colorType 3.
        Press("RIGHT");
        Press("RIGHT");
        Press("DOWN");
        Press("A");
        Assert.Equal(2, SaveData.m_playSaveData.m_sex);
        Assert.Equal(3, SaveData.m_playSaveData.m_colorType);
        // IsLoading is false right after the choice and true once stage 1 is up, so it reports the
        // stage load and not the menu transition.
        Assert.False(StageConnect.IsLoading);

        RunUntil(() => GarraLix.Scene.SceneManager.Instance.IsOpenScene("Battle"), 200, "the Battle scene");
        // The loading icon must already be enabled when the Battle scene opens, before the stage
        // itself is ready.
        Assert.True(Loading.Instance.Get("m_icon") is Image icon && icon.enabled);
        AssertNoScriptErrors();
        WaitForStage(1);
        Assert.True(StageConnect.IsLoading);
        Assert.False(SceneLoaded("CharacterSelect"));
    }

    [Fact]
    public void BGoesBackToAFreshDifficultySelect()
    {
        ToCharacterSelect();
        var old = Object.FindObjectOfType<SelectDifficulty>();
        Press("B");
        // The test waits for a different SelectDifficulty instance, so B must build a new screen
        // and not reuse the old one. DOWN then showing Normal proves the cursor starts again at
        // the first entry.
        RunUntil(() => Object.FindObjectOfType<SelectDifficulty>() is SelectDifficulty now && now != old, 60, "a new difficulty select");
        WaitFor("SelectDifficulty");
        Assert.False(SceneLoaded("CharacterSelect"));
        Press("DOWN");
        Assert.Equal("ノーマル：ほどよい手ごたえ", Description.text);
        AssertNoScriptErrors();
    }

    static void ToCharacterSelect()
    {
        BootToTitle();
        Choose(0);
        WaitFor("SelectDifficulty");
        Press("A");
        WaitFor("CharacterSelect");
    }
}

public class DataWindowTests : ScreenTest
{
    /// <summary>
    /// Indexes the DataWindow's private m_dataView array, one view per save slot.
    /// </summary>
    static DataView View(int slot) { return ((DataView[])Object.FindObjectOfType<DataWindow>().Get("m_dataView"))[slot]; }
    static string Text(Component c, string field) { return ((Text)c.Get(field)).text; }

    /// <summary>
    /// Resets, lets the caller fill the play data, writes it to the slot, then resets again. The
    /// later boot therefore starts from clean memory, and the slot exists only on disk.
    /// </summary>
    static void WriteSlot(int slot, System.Action<SaveData.PlaySaveData> setup)
    {
        SaveData.ResetPlaySaveData();
        setup(SaveData.m_playSaveData);
        SaveData.PlaySave(slot);
        SaveData.ResetPlaySaveData();
    }

    [Fact]
    public void SaveWritesTheSlotAndShowsItsSummary()
    {
        BootToTitle();
        var data = SaveData.m_playSaveData;
        data.m_difficultyType = 2;
        data.m_sex = 2;
        data.m_colorType = 2;
        data.SetPlayStageNo(3);
        data.m_stageGetTreasure[0] = data.m_stageGetTreasure[4] = true;
        // SaveOpen must report success; the argument 5 is passed as the tests use it.
        Assert.True(DataWindow.SaveOpen(5));
        WaitFor("DataWindow");
        Assert.Equal("セーブ", Text(Object.FindObjectOfType<DataWindow>(), "m_title"));
        Assert.False(View(0).IsSave);
        Assert.Equal("ファイル1", Text(View(0), "m_fileNumber"));

        Press("A");
        // Slot 0 is written as SaveData/save00.dat under the test's save directory, and the
        // current slot number becomes 0.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(m_saveDir, "SaveData", "save00.dat")));
        Assert.Equal(2, SaveData.SlotLoad(0).m_difficultyType);
        Assert.Equal(0, SaveData.m_slotNumber);
        Assert.True(View(0).IsSave);
        // SetPlayStageNo(3) is shown as "Stage 03". Treasures 0 and 4 set count as two, shown as
        // "× 02".
        Assert.Equal("Stage 03", Text(View(0), "m_lastClearStageNo"));
        Assert.Equal("× 02", Text(View(0), "m_treasureNum"));
        // Difficulty 2 lights difficulty icon 2, while m_sex 2 lights character icon 1, so the
        // character icons are indexed one lower than m_sex.
        Assert.True(((GameObject[])View(0).Get("m_difficultyIcons"))[2].activeSelf);
        Assert.True(((GameObject[])View(0).Get("m_charactorIcons"))[1].activeSelf);

        EngineHost.Frames(60);
        Press("B");
        WaitFor("Title");
        Assert.False(DataWindow.IsOpen);
        AssertNoScriptErrors();
    }

    [Fact]
    public void SaveAsksBeforeItOverwrites()
    {
        // Slot 0 holds difficulty 0 on disk while memory holds 1, so the file's value shows
        // whether an overwrite happened.
        WriteSlot(0, d => d.m_difficultyType = 0);
        BootToTitle();
        SaveData.m_playSaveData.m_difficultyType = 1;
        DataWindow.SaveOpen(5);
        WaitFor("DataWindow");
        Assert.True(View(0).IsSave);

        Press("A");
        WaitFor("CommonDialog");
        Assert.Equal("ファイル1に上書きしますか？", GameObject.Find("Message").GetComponent<Text>().text);
        // B on the confirm dialog returns to the DataWindow and leaves the file at difficulty 0.
        // Only A followed by A writes 1.
        Press("B");
        WaitFor("DataWindow");
        Assert.Equal(0, SaveData.SlotLoad(0).m_difficultyType);

        Press("A");
        WaitFor("CommonDialog");
        Press("A");
        Assert.Equal(1, SaveData.SlotLoad(0).m_difficultyType);
        WaitFor("DataWindow");
        AssertNoScriptErrors();
    }

    [Fact]
    public void LoadSkipsAnEmptySlotThenReadsASavedOneAndGoesToTheResultRoom()
    {
        // Slot 1 records stages 1 and 3, and the load is expected to lead to stage 110, which the
        // test name calls the result room.
        WriteSlot(1, d => { d.m_difficultyType = 1; d.SetPlayStageNo(1); d.SetPlayStageNo(3); });
        BootToTitle();
        Choose(1);
        WaitFor("DataWindow");
        Assert.Equal("ロード", Text(Object.FindObjectOfType<DataWindow>(), "m_title"));
        // Slot 0 is empty: after A and 60 frames the DataWindow is still on top and no slot number
        // is set.
        Press("A");
        EngineHost.Frames(60);
        Assert.Equal("DataWindow", Top);
        Assert.Equal(-1, SaveData.m_slotNumber);

        Press("DOWN");
        Press("A");
        Assert.Equal(1, SaveData.m_slotNumber);
        Assert.Equal(1, SaveData.m_playSaveData.m_difficultyType);
        WaitForStage(110);
    }

    [Fact]
    public void LoadOfASaveWithNoStagePlayedStartsStageOne()
    {
        // No SetPlayStageNo call, so loading this save starts stage 1.
        WriteSlot(0, d => d.m_difficultyType = 2);
        BootToTitle();
        Choose(1);
        WaitFor("DataWindow");
        Press("A");
        WaitForStage(1);
        Assert.Equal(2, SaveData.m_playSaveData.m_difficultyType);
    }

    [Fact]
    public void LoadOfAClearedSaveOpensTheDifficultySelectForTheNextRoundAndBBacksOutToAWorkingLoadWindow()
    {
        // A cleared save leads to the difficulty select instead of a stage, and the slot number
        // stays -1.
        WriteSlot(0, d => { d.m_clearFlag = true; d.SetPlayStageNo(1); });
        BootToTitle();
        Choose(1);
        WaitFor("DataWindow");
        Press("A");
        WaitFor("SelectDifficulty");
        Assert.Equal(-1, SaveData.m_slotNumber);

        // B goes back to the load window, which answers the stick, A and B; B closes it and the Title answers again.
        Press("B");
        WaitFor("DataWindow");
        // The selector is read before and after DOWN to prove the returned load window still takes
        // stick input.
        var selector = (GarraLix.VButtonSelector)Object.FindObjectOfType<DataWindow>().Get("m_vButtonSelector");
        var first = selector.GetSelectVButton();
        Press("DOWN");
        Assert.NotSame(first, selector.GetSelectVButton());
        Press("UP");
        Press("A");
        WaitFor("SelectDifficulty");
        Press("B");
        WaitFor("DataWindow");
        Press("B");
        WaitFor("Title");
        Assert.False(DataWindow.IsOpen);
        // A on the Title reopens the DataWindow, so the Title cursor is still on the Load item
        // after the window closes.
        Press("A");
        WaitFor("DataWindow");
        Press("A");
        WaitFor("SelectDifficulty");
        Press("A");
        WaitFor("CharacterSelect");
        // Starting a new round from the cleared save sets m_isOrbitingPlay.
        Assert.True(SaveData.m_playSaveData.m_isOrbitingPlay);
        AssertNoScriptErrors();
    }
}

public class OptionTests : ScreenTest
{
    [Fact]
    public void TheStickSetsTheVolumesAndBSavesThemToTheOptionFile()
    {
        BootToTitle();
        Choose(2);
        WaitFor("Option");
        // Reads the AudioManager's private BGM and SE objects so the test can inspect the live
        // AudioSource volumes.
        var bgm = ((GameObject)AudioManager.Instance.Get("m_bgmObject")).GetComponent<AudioSource>();
        var se = ((GameObject)AudioManager.Instance.Get("m_seObject")).GetComponents<AudioSource>();

        // Holding LEFT for 30 steps brings BGM to 0.5 and moves Knob0 to x 190. Holding RIGHT on
        // the SE row brings every SE source to 1.
        Hold("LEFT", 30);
        Assert.Equal(0.5f, bgm.volume, 3);
        Assert.Equal(190f, GameObject.Find("Knob0").transform.localPosition.x, 3);
        Press("DOWN");
        Hold("RIGHT", 30);
        Assert.All(se, s => Assert.Equal(1f, s.volume, 3));
        // Changing the SE volume plays SE002 as a preview.
        Assert.Contains(se, s => s.isPlaying && s.clip.name == "SE002");
        // No option file exists yet, so volume changes are only written when the screen is left.
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(m_saveDir, "SaveData", "option.dat")));

        Press("B");
        WaitFor("Title");
        // After the in-memory reset and reload, the file holds whole percentages: volume 0.5 is
        // stored as 50 and 1.0 as 100.
        SaveData.ResetOptionSaveData();
        SaveData.OptionLoad();
        Assert.Equal(50, SaveData.m_optionSaveData.m_bgmVolume);
        Assert.Equal(100, SaveData.m_optionSaveData.m_seVolume);
        AssertNoScriptErrors();
    }
}

public class InfoScreenTests : ScreenTest
{
    [Fact]
    public void TheManualShowsTheControlsAndBClosesIt()
    {
        BootToTitle();
        bool closed = false;
        // The flag is true right after B, before the Title is waited for, so the close callback
        // runs on the press itself.
        Manual.Open(() => closed = true);
        WaitFor("Manual");
        Assert.Equal("キーボード操作", GameObject.Find("Steam0").GetComponent<Text>().text);
        Assert.Equal("下に降りる", GameObject.Find("Steam15").GetComponent<Text>().text);
        Assert.Equal("戻る", GameObject.Find("Exit").GetComponent<Text>().text);
        Assert.True(GameObject.Find("Page1").activeSelf);
        // GameObject.Find skips inactive objects, so this holds whether Page0 is inactive or
        // absent.
        Assert.Null(GameObject.Find("Page0"));

        Press("B");
        Assert.True(closed);
        WaitFor("Title");
        Assert.False(SceneLoaded("Manual"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheCreditsScrollWithTheStickAndBClosesThem()
    {
        BootToTitle();
        Choose(3);
        WaitFor("Copyright");
        var credits = GameObject.Find("Credits").transform;
        // 10 held steps of UP give y 80 and 4 of DOWN take it to 48, which fits 8 units per step
        // starting from 0.
        Hold("UP", 10);
        Assert.Equal(80f, credits.localPosition.y, 3);
        Hold("DOWN", 4);
        Assert.Equal(48f, credits.localPosition.y, 3);

        Press("B");
        WaitFor("Title");
        Assert.False(SceneLoaded("Copyright"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnOkDialogRunsItsCallbackOnAAndIgnoresBAndASecondOpen()
    {
        BootToTitle();
        int ok = 0, second = 0;
        CommonDialog.OpenOk("一つ目", () => ok++);
        WaitFor("CommonDialog");
        Assert.True(GameObject.Find("Ok").activeSelf);
        // The second OpenOk arrives while a dialog is open. The message stays "一つ目" and its
        // callback never runs, so the second open is ignored.
        CommonDialog.OpenOk("二つ目", () => second++);
        // B does not close an OK dialog; the dialog is still on top five frames later.
        Press("B");
        EngineHost.Frames(5);
        Assert.Equal("CommonDialog", Top);
        Assert.Equal("一つ目", GameObject.Find("Message").GetComponent<Text>().text);

        Press("A");
        Assert.Equal(1, ok);
        Assert.Equal(0, second);
        WaitFor("Title");
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheUnlockDialogShowsItsIconAndAConfirmsIt()
    {
        BootToTitle();
        bool ok = false;
        // Text id 40008 is the Pharaoh unlock message, as the next assert shows.
        CommonDialog.OpenUnlock(LocalizeManager.Instance.GetText(40008), () => ok = true);
        WaitFor("CommonDialog");
        Assert.True(GameObject.Find("UnlockIcon").activeSelf);
        Assert.Equal("難易度「ファラオ」が解放されました", GameObject.Find("Message").GetComponent<Text>().text);
        Press("A");
        Assert.True(ok);
        WaitFor("Title");
    }
}

public class SystemScreenTests : ScreenTest
{
    [Fact]
    public void TheLoadingIndicatorAddsADotEverySecondUntilItExits()
    {
        BootToTitle();
        var loading = Loading.Instance;
        var dots = (Image[])loading.Get("m_dots");
        var label = (BlinkingAnimation)loading.Get("m_blingAnim");
        // StartAnim shows the icon and blinking label with all three dots off.
        loading.StartAnim();
        Assert.True(((Image)loading.Get("m_icon")).enabled);
        Assert.True(label.gameObject.activeSelf && label.IsAction);
        Assert.All(dots, d => Assert.False(d.enabled));

        // After 61 frames one dot is lit and after 122 more all three are lit; 61 more frames
        // clear them. The indicator thus cycles through four states, one per 61-frame step.
        EngineHost.Frames(61);
        Assert.Equal(new[] { true, false, false }, dots.Select(d => d.enabled));
        EngineHost.Frames(122);
        Assert.Equal(new[] { true, true, true }, dots.Select(d => d.enabled));
        EngineHost.Frames(61);
        Assert.All(dots, d => Assert.False(d.enabled));

        // ExitAnim hides both the icon and the label.
        loading.ExitAnim();
        Assert.False(((Image)loading.Get("m_icon")).enabled);
        Assert.False(label.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData("japanese", 0, "ロード")]
    [InlineData("english", 1, "Load")]
    public void SteamsLanguageChoosesTheTextsLanguage(string steamLanguage, int language, string loadLabel)
    {
        // The Steam language string picks the language index and the Title's Load label text;
        // neither value requests a quit.
        BootToTitle(steamLanguage);
        Assert.Equal(language, LanguageManager.GetLanguage());
        Assert.Equal(loadLabel, GameObject.Find("Cursor1").transform.Find("Item1/Label").GetComponent<Text>().text);
        Assert.False(EngineHost.QuitRequested);
    }
}

public class DebugScreenTests : ScreenTest
{
    [Fact]
    public void TheSoundTestPlaysTheChosenBgmAndSeAndRestoresTheTitleBgm()
    {
        BootToTitle();
        SoundTest.Open();
        WaitFor("SoundTest");
        Assert.Equal("BGM001", GameObject.Find("Bgm").GetComponent<Text>().text);
        // RIGHT moves from BGM001 straight to BGM004, so the list steps over ids 2 and 3.
        Press("RIGHT");
        Assert.Equal("BGM004", GameObject.Find("Bgm").GetComponent<Text>().text);
        Press("A");
        Assert.Equal(4, AudioManager.Instance.GetPlayBgmId());

        Press("DOWN");
        // LEFT on the SE row wraps to SE61. Its label drops the leading zero, while the played
        // clip is named SE061.
        Press("LEFT");
        Assert.Equal("SE61", GameObject.Find("Se").GetComponent<Text>().text);
        Press("A");
        Assert.Contains(((GameObject)AudioManager.Instance.Get("m_seObject")).GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "SE061");

        // Leaving the sound test restores BGM 1 before the Title is back.
        Press("B");
        Assert.Equal(1, AudioManager.Instance.GetPlayBgmId());
        WaitFor("Title");
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheStageSelectTestListsTheShippedStagesAndStartsTheChosenOne()
    {
        BootToTitle();
        StageSelectTest.Open();
        WaitFor("StageSelectTest");
        // The stage list must finish scanning within 5 frames, once NowLoading is gone.
        RunUntil(() => GameObject.Find("NowLoading") == null, 5, "the scan");
        Assert.Equal("01", GameObject.Find("Stage").GetComponent<Text>().text);
        // Two RIGHT presses go 01 → 110 → 01, so two stages are listed and the list wraps. LEFT
        // then goes back to 110.
        Press("RIGHT");
        Assert.Equal("110", GameObject.Find("Stage").GetComponent<Text>().text);
        Press("RIGHT");
        Assert.Equal("01", GameObject.Find("Stage").GetComponent<Text>().text);
        Press("LEFT");
        Press("A");
        WaitFor("SelectDifficulty");
        Press("A");
        WaitFor("CharacterSelect");
        Press("A");
        WaitForStage(110);
        // Stage01 must not be open, so the chosen stage replaces the normal first stage.
        Assert.False(GarraLix.Scene.SceneManager.Instance.IsOpenScene("Stage01"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheEndingTestOpensTheChosenEnding()
    {
        BootToTitle();
        EndingTest.Open();
        WaitFor("EndingTest");
        Assert.Equal("Bad", GameObject.Find("TypeText").GetComponent<Text>().text);
        // LEFT moves from Bad to Happy, and A stores end type 2.
        Press("LEFT");
        Assert.Equal("Happy", GameObject.Find("TypeText").GetComponent<Text>().text);
        Press("A");
        Assert.Equal(2, Epilogue.m_endType);
        RunUntil(() => SceneLoaded("Epilogue"), 60, "the Epilogue");
        Assert.False(SceneLoaded("Title"));
    }

    [Fact]
    public void TheTreasureTestLaysOutFortyTreasuresAndTogglesTheirLights()
    {
        BootToTitle();
        TreasureTest.Open();
        WaitFor("TreasureTest");
        // Counts only the active children of the TreasureTest object, which should be forty.
        var treasures = GameObject.Find("TreasureTest").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        Assert.Equal(40, treasures.Count);
        // Unity's Vector3 == compares approximately, so the float 3.3 matches.
        Assert.True(treasures[9].localPosition == new Vector3(-5f, 3.3f, 0f));
        Assert.False(SceneLoaded("Title"));

        Press("A");
        Assert.All(treasures, t => Assert.False(t.Find("treasure/orb_light00").gameObject.activeSelf));
        Press("B");
        WaitFor("Title");
        // Leaving the treasure test turns GameMain's camera back on.
        Assert.True(GameMain.Instance.Get("m_camera") is GameObject camera && camera.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheEffectTestListsTheLoadedEffectsSpawnsTheChosenOneAndZoomsItsCamera()
    {
        // Common effects are registered before boot so the effect test has ids to list.
        Battle.RegisterCommonEffects();
        BootToTitle();
        EffectTest.Open();
        WaitFor("EffectTest");
        var id = GameObject.Find("Effect").GetComponent<Text>();
        Assert.Equal("ID1001", id.text);
        // LEFT wraps to the last id, RIGHT steps back to the first and on; A spawns the shown one under the camera.
        Press("LEFT");
        Assert.Equal("ID1149", id.text);
        Press("RIGHT");
        Press("RIGHT");
        Assert.Equal("ID1002", id.text);
        Press("A");
        var effect = Assert.Single(GameObject.Find("EffectCamera").GetComponentsInChildren<Effect>());
        // The spawned effect is named by its id without the "ID" prefix.
        Assert.Equal("1002", effect.name);
        // Holding R for 100 steps zooms the camera to orthographic size 4 (checked to two places).
        // PLUS then sets it to 5.
        Hold("R", 100);
        Assert.Equal(4f, GameObject.Find("EffectCamera").GetComponent<Camera>().orthographicSize, 2);
        Press("PLUS");
        Assert.Equal(5f, GameObject.Find("EffectCamera").GetComponent<Camera>().orthographicSize, 3);
        Press("B");
        WaitFor("Title");
        AssertNoScriptErrors();
    }
}
