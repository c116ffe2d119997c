/*
 * End-to-end xUnit tests of the battle's screens: the pause, game over, stage select, tutorial
 * pop-up, talk window, button prompt, save window, result room, ending and epilogue. Each test
 * boots or starts a stage through the Battle helpers, then drives it with Press, Hold and
 * Program.HoldButtons and steps frames with RunUntil, WaitFor and EngineHost.Frames, where each
 * RunUntil caps the wait at a number of frames. The asserts read scene state back: loaded scenes,
 * objects found by name, private fields fetched with Get, SE and BGM ids, Time.timeScale and the
 * static SaveData records. Singletons such as PlayerController.Instance and BattleManager.Instance
 * are read again after a reload, so a reference taken earlier shows whether the stage was rebuilt.
 * Every test ends with AssertNoScriptErrors.
 */
using System.Linq;
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The pause menu is driven by index throughout: 0 DataWindow, 1 Retry, 2 Title, 3 Manual, 4 Option
/// and 5 Close.
/// </summary>
public class PauseWindowTests : BattleScreenTest
{
    /// <summary>
    /// A presence check by name; the part icons and the menu Window are tested through it rather
    /// than through their components.
    /// </summary>
    static bool Shown(string name) { return GameObject.Find(name) != null; }

    [Fact]
    public void PlusPausesTheBattleShowingThePartsAndTreasureAndBResumesIt()
    {
        Battle.Start(1);
        // An arm and the stage's treasure picked up, as DropItem records them (item 617: index 1).
        SaveData.m_playSaveData.m_importantItamFlag[1] = true;
        // Records stage 1's treasure, which the pause shows in the TreasureItem image with the
        // same sprite GetTreasureSprite(1) returns.
        SaveData.m_playSaveData.SetTreasure(1);

        Press("PLUS");
        WaitFor("PauseWindow");
        // Opening the pause plays SE 6, stops the battle and sets the time scale to 0; all three
        // are checked before anything else runs.
        Assert.True(SePlaying(6));
        Assert.True(BattleManager.isAllStop());
        Assert.Equal(0f, Time.timeScale);
        // Only flag 1 was set, so Arm is expected and Body and Leg are not.
        Assert.True(Shown("Arm"));
        Assert.False(Shown("Body"));
        Assert.False(Shown("Leg"));
        var treasure = GameObject.Find("TreasureItem").GetComponent<Image>();
        Assert.True(treasure.enabled);
        Assert.Same(BattleManager.Instance.GetTreasureSprite(1), treasure.sprite);
        // The menu Window opens only after A (see OpenMenu); PLUS alone shows just the parts and
        // treasure screen.
        Assert.False(Shown("Window"));

        Press("B");
        // B closes the pause within 10 frames, and the battle and time scale are restored as soon
        // as the scene is gone.
        RunUntil(() => !SceneLoaded("PauseWindow"), 10, "the pause to close");
        Assert.False(BattleManager.isAllStop());
        Assert.Equal(1f, Time.timeScale);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(0, "DataWindow")]
    [InlineData(3, "Manual")]
    [InlineData(4, "Option")]
    public void AMenuChoiceOpensItsScreenAfterItsBlinkAndBComesBackToTheMenu(int item, string screen)
    {
        OpenMenu();
        Choose(item);
        // Straight after the choice the pause is still the top scene, because the chosen screen
        // opens only once the choice has blinked; WaitFor covers that delay.
        Assert.Equal("PauseWindow", Top);
        WaitFor(screen);
        Assert.True(BattleManager.isAllStop());

        Press("B");
        WaitFor("PauseWindow");
        // B from the sub-screen must hand control back to the menu's selector, or the menu would
        // stay on screen without answering input.
        Assert.True(Object.FindObjectOfType<VButtonSelector>().IsActive);
        AssertNoScriptErrors();
    }

    [Fact]
    public void RetryAsksThenRestartsTheStageFromItsCheckpoint()
    {
        OpenMenu();
        // Taken before the retry, so the NotSame check below proves the reload made a new player.
        var player = PlayerController.Instance;
        Choose(1);
        WaitFor("CommonDialog");
        Assert.Equal("チェックポイントからやり直しますか？", GameObject.Find("Message").GetComponent<Text>().text);
        Press("A");
        // A reload is awaited in two steps, loading first and then playable, with 600 frames for
        // each.
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        Assert.NotSame(player, PlayerController.Instance);
        Assert.False(SceneLoaded("PauseWindow"));
        Assert.False(BattleManager.isAllStop());
        // A retry from the pause leaves m_retry false, unlike Continue on the game over screen,
        // which sets it.
        Assert.False(SaveData.m_playSaveData.m_retry);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TitleAsksThenLeavesTheBattleForTheTitle()
    {
        OpenMenu();
        Choose(2);
        WaitFor("CommonDialog");
        Assert.Equal("タイトルへ戻りますか？", GameObject.Find("Message").GetComponent<Text>().text);
        Press("A");
        WaitFor("Title");
        Assert.False(SceneLoaded("Battle"));
        // Leaving a paused battle for the title must put the time scale back to 1.
        Assert.Equal(1f, Time.timeScale);
        AssertNoScriptErrors();
    }

    [Fact]
    public void CloseResumesTheBattle()
    {
        OpenMenu();
        Choose(5);
        // Close gets 60 frames to take the pause down, against the 10 that B gets in the first
        // test.
        RunUntil(() => !SceneLoaded("PauseWindow"), 60, "the pause to close");
        Assert.False(BattleManager.isAllStop());
        AssertNoScriptErrors();
    }

    /// <summary>Starts stage 1, pauses with PLUS and opens the menu with A.</summary>
    static void OpenMenu()
    {
        Battle.Start(1);
        Press("PLUS");
        WaitFor("PauseWindow");
        Press("A");
        Assert.True(Shown("Window"));
    }
}

/// <summary>
/// Covers the game over screen reached by falling off stage 1, and how Continue and Exit leave it.
/// </summary>
public class GameOverTests : BattleScreenTest
{
    [Fact]
    public void DeathOpensTheGameOverAndContinueRetriesTheStage()
    {
        var player = Die();
        // The BGM source, read through AudioManager's private m_bgmObject, must have stopped on
        // death while SE 61 plays.
        Assert.False(((GameObject)AudioManager.Instance.Get("m_bgmObject")).GetComponent<AudioSource>().isPlaying);
        Assert.True(SePlaying(61));
        Assert.True(BattleManager.isAllStop());

        // A on the screen's first choice is Continue: m_retry is set at once, and the screen stays
        // on top until the reload starts.
        Press("A");
        Assert.True(SaveData.m_playSaveData.m_retry);
        Assert.Equal("GameOver", Top);
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        Assert.NotSame(player, PlayerController.Instance);
        Assert.False(PlayerController.Instance.isDead());
        Assert.False(SceneLoaded("GameOver"));
        Assert.False(BattleManager.isAllStop());
        AssertNoScriptErrors();
    }

    [Fact]
    public void ExitGoesBackToTheTitle()
    {
        Die();
        // Choice 1 on the game over screen is Exit.
        Choose(1);
        WaitFor("Title");
        Assert.False(SceneLoaded("Battle"));
        Assert.False(SceneLoaded("GameOver"));
        Assert.Equal(1f, Time.timeScale);
        AssertNoScriptErrors();
    }

    [Fact]
    public void RetryAndContinueGiveBackTheGodPartsAndWeaponHeldAtTheCheckpoint()
    {
        // Boots without starting a stage, so the tutorials can be marked seen in the play save
        // before the stage loads; nothing below presses A to close a tutorial.
        Battle.Boot();
        foreach (var seen in new[] { Constants.TutorialType.Jump, Constants.TutorialType.IceAction, Constants.TutorialType.GodEye }) SaveData.m_playSaveData.SetTutorial((byte)seen);
        Battle.Register(1);
        BattleStage.RegisterBattleSceneWithItems();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        // Item 611 should give the Foot (flag 0) and 621 the ice sword, as the wait below spells
        // out.
        PickUp(611, 621);
        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[0] && PlayerController.Instance.ActiveWeapon, 400, "the Foot and the ice sword");
        // The checkpoint is passed while holding only the Foot and the sword; this is the state
        // each reload must bring back.
        BattleManager.Instance.passRestartPoint(PlayerController.Instance.transform.position, 0);

        // Pause, Retry, OK; then the Eye taken after the checkpoint again, and a death and Continue.
        PickUp(616);
        // The Eye (flag 3) is taken after the checkpoint, so a reload to the checkpoint must drop
        // it again.
        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[3], 400, "the Eye");
        Press("PLUS");
        WaitFor("PauseWindow");
        Press("A");
        // A opened the menu; Choose(1) is Retry, and the A after the dialog confirms it.
        Choose(1);
        WaitFor("CommonDialog");
        Press("A");
        AssertCheckpointHeld();
        PickUp(616);
        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[3], 400, "the Eye");
        // The stage is already running, so the overload taking the current player is used instead
        // of starting stage 1 again.
        Die(PlayerController.Instance);
        Press("A");
        AssertCheckpointHeld();
        AssertNoScriptErrors();
    }

    /// <summary>
    /// Each id is dropped one unit above the player's current position.
    /// </summary>
    static void PickUp(params short[] ids)
    {
        foreach (short id in ids) DropItemManager.Instance.dropCheck(id, PlayerController.Instance.transform.position + Vector3.up, 0);
    }

    static void AssertCheckpointHeld()
    {
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var save = SaveData.m_playSaveData;
        // Only the first four flags are compared: the Foot held at the checkpoint stays, and the
        // Eye picked up later is gone.
        Assert.Equal(new[] { true, false, false, false }, save.m_importantItamFlag.Take(4));
        // Weapon type 1 is the sword held at the checkpoint, back after Retry and after Continue
        // alike.
        Assert.Equal(1, save.m_weapnType);
    }

    /// <summary>Starts stage 1 and walks off its left edge: the player falls out and dies, and after the death
    /// motion the game over screen opens.</summary>
    static PlayerController Die()
    {
        Battle.Start(1);
        return Die(PlayerController.Instance);
    }

    static PlayerController Die(PlayerController player)
    {
        // Holding LEFT walks off the stage's left edge; 300 frames are allowed for the fall, then
        // the buttons are released.
        Program.HoldButtons("LEFT");
        RunUntil(player.isDead, 300, "the fall");
        Program.HoldButtons("");
        // At the moment of death the game over scene is not loaded yet; it opens only after the
        // death motion, which WaitFor then awaits.
        Assert.False(SceneLoaded("GameOver"));
        WaitFor("GameOver");
        return player;
    }
}

public class StageSelectTests : BattleScreenTest
{
    [Fact]
    public void TheStageAfterAPlayedOneUnlocksOnceTheFadeClearsThenAChosenStageStarts()
    {
        Battle.Start(1);
        // Registers stage 2 so the choice at the end has a stage to load.
        Battle.RegisterLikeStageOne(2);
        // As the stage select gate of stage 1 does once entered: stage 1 recorded, the gate sounds, a fade, the screen.
        SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
        AudioManager.Instance.PlaySe(69);
        AudioManager.Instance.PlaySe(70);
        // The stage select opens from the fade's callback, so it comes up behind a fade that is
        // still playing.
        Fade.Instance.PlayManual(() => StageSelect.Open(70), null, 1, new Color());
        RunUntil(() => SceneLoaded("StageSelect"), 120, "the stage select");
        EngineHost.Frame();
        Assert.Equal((int)BGM_ID.TEMPLE, AudioManager.Instance.GetPlayBgmId());
        Assert.NotNull(GameObject.Find("Effect").transform.Find("1054(Clone)"));
        // Sorted by the private m_stageNo, so index 1 is stage 2 whatever order FindObjectsOfType
        // returns.
        var buttons = Object.FindObjectsOfType<StageSelectButton>().OrderBy(b => (int)b.Get("m_stageNo")).ToArray();
        var stage2 = buttons[1];
        // While the fade still plays, stage 2's "on" parent stays hidden: the unlock waits for the
        // fade to clear.
        Assert.True(Fade.Instance.IsPlay());
        Assert.False(((GameObject)stage2.Get("m_onParent")).activeSelf);

        // Once the fade has cleared, stage 2 (open: stage 1 was played) scales in with SE 72 and gets its "new" mark.
        RunUntil(() => stage2.Mode == StageSelectButton.ButtonMode.NewAnim, 200, "the unlock animation");
        Assert.False(Fade.Instance.IsPlay());
        Assert.True(((GameObject)stage2.Get("m_onParent")).activeSelf);
        Assert.True(SePlaying(72));
        // The "new" mark stays off during NewAnim and turns on only once the button is back to
        // Normal.
        Assert.False(((Image)stage2.Get("m_newObject")).enabled);
        RunUntil(() => stage2.Mode == StageSelectButton.ButtonMode.Normal, 60, "the end of the animation");
        Assert.True(((Image)stage2.Get("m_newObject")).enabled);

        // Stages 3 to 5 stay locked: the cursor stops at stage 2.
        Assert.All(buttons.Skip(2), b => Assert.True(((GarraLix.VButton)b.Get("m_vButton")).IsLock));
        EngineHost.Frame();
        // Were stage 3 open, two DOWNs would pass stage 2; with it locked the cursor rests on
        // stage 2, which A pushes into PushAnim.
        Press("DOWN");
        Press("DOWN");
        Press("A");
        Assert.Equal(StageSelectButton.ButtonMode.PushAnim, stage2.Mode);
        RunUntil(() => StageConnect.IsLoading, 200, "the stage start");
        // Stage 2 is already recorded as played by the time loading begins.
        Assert.True(SaveData.m_playSaveData.CheckPlayStageNo(2));
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        Assert.Equal(2, StageFloorDB.Instance.StageNo);
        Assert.False(SceneLoaded("StageSelect"));
        AssertNoScriptErrors();
    }
}

/// <summary>
/// Covers the basic controls tutorial shown on the first start of stage 1 and how it holds the
/// battle until closed.
/// </summary>
public class TutorialTests : BattleScreenTest
{
    static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    [Fact]
    public void TheFirstStartOfStageOneShowsTheBasicControlsPageByPageWhileTheBattleWaits()
    {
        Battle.Boot();
        // m_startEvent false marks the slot as never started, which is what makes the tutorial
        // appear; slot 0 is where it will be saved.
        SaveData.m_playSaveData.m_startEvent = false;
        SaveData.m_slotNumber = 0;
        Battle.Register(1);
        StageConnect.StartConnect(1);
        WaitForTutorial();
        Assert.True(SePlaying(75));
        // The page's title, upper and lower lines are checked together as one tuple.
        Assert.Equal(("移動", "スティックで歩く", "Aで次へ"), (Text("Title"), Text("Up"), Text("Down")));
        // The second player model demonstrates the page in the pop-up.
        var model = Tutorial.m_model.transform;
        Assert.Same(GameObject.Find("ModelParent").transform, model.parent);
        var human = model.Find("Player/player/human/humanModel").GetComponent<Animator>();
        // Each page sets its own Animator bool on the demo model: Wake on the first page, Dash on
        // the second.
        Assert.True(human.GetBool("Wake"));

        // The battle waits: the player does not walk, the timer does not run, PLUS does not pause.
        var player = PlayerController.Instance;
        float x = player.transform.position.x, time = BattleManager.Instance.GetTime();
        Hold("RIGHT", 30);
        // Thirty frames of RIGHT must not move the player (to 3 decimals) nor change the battle
        // timer.
        Assert.Equal(x, player.transform.position.x, 3);
        Assert.Equal(time, BattleManager.Instance.GetTime());
        Assert.False(player.EnableButtonPlus);

        Press("A");
        Assert.Equal("ダッシュ", Text("Title"));
        Assert.True(human.GetBool("Dash"));
        Assert.False(human.GetBool("Wake"));
        Press("A");
        Assert.Equal("ジャンプ", Text("Title"));
        // Paging alone records nothing; m_startEvent turns true only once the pop-up closes.
        Assert.False(SaveData.m_playSaveData.m_startEvent);

        // No fourth page: the pop-up closes, the battle goes on and the tutorial is recorded in the slot.
        Press("A");
        RunUntil(() => player.EnableButtonPlus, 60, "the tutorial to close");
        Assert.False(SceneLoaded("Tutorial"));
        Assert.True(SaveData.m_playSaveData.m_startEvent);
        // Reading slot 0 back shows the flag was written to the save, not only set in memory.
        Assert.True(SaveData.SlotLoad(0).m_startEvent);
        Hold("RIGHT", 30);
        Assert.True(player.transform.position.x > x + 1f);
        // The timer has dropped, so it counts down once the battle runs again.
        Assert.True(BattleManager.Instance.GetTime() < time);
        AssertNoScriptErrors();
    }
}

/// <summary>
/// Covers a talk event: typing speed, paging with A, filling with B, closing with PLUS, and being
/// recorded so it plays once per save.
/// </summary>
public class MessageWindowTests : BattleScreenTest
{
    /// <summary>
    /// The window's text area is read through its private m_textArea field.
    /// </summary>
    static Text Window { get { return (Text)MessageWindow.Instance.Get("m_textArea"); } }

    [Fact]
    public void ATalkEventTypesItsLinesPagedByAFilledByBAndClosedByPlusOncePerSave()
    {
        // The start talk, placed where the player starts (a 10 x 10 contact box around (27, 12)).
        Battle.Boot();
        Battle.Register(1);
        // A contact talk carrying the StartGame talk id, placed over the player's start so it
        // fires as the stage loads.
        Battle.ArrangeEvents(1, new BaseData.EventArrangementData
        {
            m_eventId = 1, m_eventType = Constants.EventActionType.Talk, m_eventConditions = Constants.EventConditions.Contact,
            m_objectIds = new[] { (int)Constants.TalkEventType.StartGame }, m_posX = 27f, m_posY = 12f, m_width = 10f, m_height = 10f,
        });
        StageConnect.StartConnect(1);
        RunUntil(() => MessageWindow.Instance.IsUpdate, 600, "the talk");
        // SE 73 plays as the talk opens, and the event manager reports an event in progress.
        Assert.True(SePlaying(73));
        Assert.True(EventManager.Instance.IsEvent);

        // One character every 0.05 s once the window has opened (0.2 s).
        RunUntil(() => Window.text.Length > 0, 30, "the first character");
        Assert.Equal("目", Window.text);
        EngineHost.Frames(6);
        // Six frames add two characters, from "目" to "目覚め", so each character here takes three
        // frames.
        Assert.Equal("目覚め", Window.text);
        // The next button shows only once the whole line has been typed.
        RunUntil(() => ((GameObject)MessageWindow.Instance.Get("m_nextButton")).activeSelf, 60, "the end of the line");
        Assert.Equal("目覚めよ、勇者よ。", Window.text);

        // Buttons answer once the stage's fade has cleared.
        RunUntil(Battle.Playable, 60, "the end of the fade");
        Press("A");
        // A moves to the next page, which starts empty and types again.
        Assert.Equal("", Window.text);
        Hold("B");
        Assert.Equal("神殿は闇に包まれた。", Window.text);
        // Reaching the last page is not enough: the talk is recorded only when it closes.
        Assert.False(SaveData.m_playSaveData.CheckTalkEvent((byte)Constants.TalkEventType.StartGame));

        Press("PLUS");
        Assert.True(SePlaying(74));
        RunUntil(() => !EventManager.Instance.IsEvent, 60, "the end of the talk");
        Assert.False(MessageWindow.Instance.IsUpdate);
        Assert.True(SaveData.m_playSaveData.CheckTalkEvent((byte)Constants.TalkEventType.StartGame));
        // PLUS closes the talk with SE 74 and must not also open the pause.
        Assert.False(SceneLoaded("PauseWindow"));

        // Recorded: the stage started again does not talk again.
        BattleManager.Instance.restart();
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        EngineHost.Frames(30);
        // After the restart and 30 more frames the talk has not opened again, since it was
        // recorded.
        Assert.False(MessageWindow.Instance.IsUpdate);
        AssertNoScriptErrors();
    }
}

/// <summary>
/// Covers the button prompt shown over the player and the owner id that decides who may remove it.
/// </summary>
public class ButtonHelpTests : BattleScreenTest
{
    static SpriteRenderer Part(string name) { return ButtonHelp.m_obj.transform.Find(name).GetComponent<SpriteRenderer>(); }

    [Fact]
    public void APromptShowsOverThePlayerWithThePcSpritesAndOnlyItsOwnerRemovesIt()
    {
        Battle.Start(1);
        // As a save point does while the player stands on it: A with the SAVE label.
        ButtonHelp.Create(ButtonHelp.CommandType.A, ButtonHelp.HelpType.SAVE, 7);
        var prompt = ButtonHelp.m_obj;
        var images = prompt.GetComponent<ButtonHelpImage>();
        Assert.Same(PlayerController.Instance.transform, prompt.transform.parent);
        // The prompt is a child of the player, set 2.75 units above it.
        Assert.Equal(2.75f, prompt.transform.localPosition.y, 3);
        Assert.Same(images.m_commandTexsPC[0], Part("Command").sprite);
        Assert.True(Part("Help").enabled);
        Assert.Same(images.m_helpTexs[0], Part("Help").sprite);
        // A second Create with the same owner (7) keeps the same object and position instead of
        // making a new one.
        ButtonHelp.Create(ButtonHelp.CommandType.A, ButtonHelp.HelpType.SAVE, 7);
        Assert.Same(prompt, ButtonHelp.m_obj);
        Assert.Equal(2.75f, prompt.transform.localPosition.y, 3);

        // Another owner (a gate's UP) takes it over: the stick with an upward arrow; the first owner can no longer remove it.
        ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, 9);
        // UP takes PC command sprite 4, and the help part shows sprite 5 (the arrow) 0.43 units
        // up.
        Assert.Same(images.m_commandTexsPC[4], Part("Command").sprite);
        Assert.Same(images.m_commandTexsPC[5], Part("Help").sprite);
        Assert.Equal(0.43f, Part("Help").transform.localPosition.y, 3);
        // Owner 7 no longer owns the prompt, so its Delete is ignored; the frame gives any destroy
        // time to happen.
        ButtonHelp.Delete(7);
        EngineHost.Frame();
        Assert.True(prompt != null);

        ButtonHelp.Delete(9);
        EngineHost.Frame();
        // Compared with == so that Unity's destroyed-object check applies; Assert.Null below
        // checks that the static field itself was cleared.
        Assert.True(prompt == null);
        Assert.Null(ButtonHelp.m_obj);
        AssertNoScriptErrors();
    }
}

/// <summary>
/// Checks that the save window writes a play record of exactly 128 bytes and that the slot reads
/// back.
/// </summary>
public class SaveFileTests : BattleScreenTest
{
    [Fact]
    public void TheSaveWindowWritesOnlyThe128BytesOfThePlayRecord()
    {
        Battle.Start(1);
        // As a save point opens it on A: the battle stops until the window closes.
        Assert.True(DataWindow.SaveOpen(1, () => BattleManager.Instance.restartAll()));
        BattleManager.Instance.stopAll();
        WaitFor("DataWindow");
        Press("A");
        var file = new System.IO.FileInfo(System.IO.Path.Combine(m_saveDir, "SaveData", "save00.dat"));
        // A in the window writes slot 0 to save00.dat under the test's save directory.
        Assert.Equal(128, file.Length);
        Assert.Equal(1, SaveData.SlotLoad(0).m_difficultyType);
        AssertNoScriptErrors();
    }
}

public class ResultTests : BattleScreenTest
{
    /// <summary>
    /// The result screen and its cursor index, read through the private m_nowCursorIndex.
    /// </summary>
    static Result Screen { get { return Object.FindObjectOfType<Result>(); } }
    static int Cursor { get { return (int)Screen.Get("m_nowCursorIndex"); } }
    static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    /// <summary>Starts the stage (the stages before it played) and leaves it as its exit gate does: the stage
    /// recorded, then the result room.</summary>
    static void Clear(int stageNo, System.Action<PlayerController> atTheGate)
    {
        // Stage 110 is the result room that Result.Open moves to, as the test below checks from
        // StageNo.
        Battle.Register(1);
        Battle.RegisterLikeStageOne(stageNo);
        Battle.Register(110);
        Battle.Start(stageNo, false);
        // Marks every stage up to stageNo as played, which sets where the result cursor starts and
        // stops.
        for (int stage = 1; stage <= stageNo; stage++) SaveData.m_playSaveData.SetPlayStageNo(stage);
        if (atTheGate != null) atTheGate(PlayerController.Instance);
        Result.Open();
        RunUntil(() => SceneLoaded("Result"), 600, "the result room");
        EngineHost.Frame();
    }

    [Fact]
    public void TheRoomTakesTheSurplusThenTheChosenPanelsStageStartsAfterTheGodRestoresHpAndMp()
    {
        // Stage 5 is registered so the panel chosen at the end has a stage to load.
        Battle.RegisterLikeStageOne(5);
        // Cleared with 2 HP, 7 MP (Normal: 5 and 5 by default) and the fire sword.
        Clear(4, player =>
        {
            player.setHP(2);
            player.setMP(7);
            player.setWeaponAttributeType(PlayerWeaponState.WeaponAttributeType.Fire);
        });
        Assert.Equal(110, StageFloorDB.Instance.StageNo);
        Assert.False(((GameObject)Screen.Get("m_frontBlack")).activeSelf);
        Assert.Equal((int)BGM_ID.RESULT, AudioManager.Instance.GetPlayBgmId());
        var player = PlayerController.Instance;
        // On arrival HP and MP are unchanged and one weapon is held; the room takes them only
        // later.
        Assert.Equal((2, 7), (player.HPNow, player.MPNow));
        Assert.Equal(1, player.HaveWeaponTypeNum);

        // The first visit explains the room once the fade has cleared.
        WaitForTutorial(200);
        Assert.Equal("休息の間", Text("Title"));
        Press("A");
        // Two presses of A turn from the first page to the "回復" page; the third A closes the
        // tutorial.
        Press("A");
        Assert.Equal("回復", Text("Title"));
        Press("A");
        RunUntil(() => SaveData.m_playSaveData.CheckTutorial((byte)Constants.TutorialType.Result), 60, "the tutorial to close");
        Assert.False(SceneLoaded("Tutorial"));

        // Seth takes the weapon and the MP above the default.
        RunUntil(() => player.HaveWeaponTypeNum == 0, 300, "Seth");
        Assert.Equal(29f, player.transform.position.x, 2);
        // MP drops from 7 to the default 5, while HP stays at 2 until the god later in the room.
        Assert.Equal(5, player.MPNow);
        Assert.Equal(2, player.HPNow);

        // At the panels the cursor starts on the panel after the last stage played (stage 5).
        RunUntil(() => Cursor == 4, 600, "the stage choice");
        Assert.Equal(31f, player.transform.position.x, 2);
        // Held, the stick moves the cursor once every 10 frames; it stops at the panel after the last stage played.
        Hold("RIGHT", 5);
        Assert.Equal(4, Cursor);
        // Twelve frames of LEFT give two moves, 4 to 2; five frames of RIGHT at the limit gave
        // none.
        Hold("LEFT", 12);
        Assert.Equal(2, Cursor);
        Hold("RIGHT", 12);
        Assert.Equal(4, Cursor);
        // After a second at rest the A prompt shows under the cursor.
        Assert.True(ButtonHelp.m_obj == null);
        EngineHost.Frames(60);
        Assert.NotNull(ButtonHelp.m_obj);
        Press("A");
        WaitFor("CommonDialog");
        Assert.Equal("ステージ5へ向かいますか？", GameObject.Find("Message").GetComponent<Text>().text);
        Press("A");

        // The god restores HP (the second tutorial explains it), then the chosen stage starts.
        WaitForTutorial(300);
        Assert.InRange(player.transform.position.x, 32.5f, 33f);
        Press("A");
        RunUntil(() => SaveData.m_playSaveData.CheckTutorial((byte)Constants.TutorialType.Result2), 60, "the tutorial to close");
        Assert.False(SceneLoaded("Tutorial"));
        // HP is raised to the default 5, and MP stays at 5.
        RunUntil(() => player.HPNow == 5, 300, "the god");
        Assert.Equal(5, player.MPNow);
        RunUntil(() => StageConnect.IsLoading, 300, "the next stage");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        Assert.Equal(5, StageFloorDB.Instance.StageNo);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AfterTheLastStageEveryTreasurePanelFlashesThenTheEpilogueOpens()
    {
        // Treasures are set for stages 3, 17 and 40, and both result tutorials are marked seen so
        // no pop-up interrupts.
        Clear(40, player =>
        {
            foreach (int stage in new[] { 3, 17, 40 }) SaveData.m_playSaveData.m_stageGetTreasure[stage - 1] = true;
            SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.Result);
            SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.Result2);
        });
        Assert.False(((UINumber)Screen.Get("m_uiNumber")).gameObject.activeSelf);
        Assert.True(GameObject.Find("RightPanel").activeSelf);
        var panels = GameObject.Find("Panels").GetComponentsInChildren<Animator>();
        // Panel index 39 is stage 40, the last of the flashing panels.
        RunUntil(() => panels[39].GetCurrentAnimatorStateInfo(0).IsName("flash"), 600, "the panels to flash");
        // Exactly the stages whose treasure was set flash, panel n - 1 standing for stage n.
        Assert.Equal(new[] { 3, 17, 40 }, Enumerable.Range(1, 40).Where(n => panels[n - 1].GetCurrentAnimatorStateInfo(0).IsName("flash")));
        Assert.True(SePlaying(100));
        Assert.False(((ResultSelectCursor)Screen.Get("m_selectCursor")).gameObject.activeSelf);

        RunUntil(() => Fade.Instance.IsPlay(), 300, "the white fade");
        // A white fade, then the front black, then the epilogue; each wait allows up to 600
        // frames.
        RunUntil(() => ((GameObject)Screen.Get("m_frontBlack")).activeSelf, 600, "the last white fade");
        RunUntil(() => SceneLoaded("Epilogue"), 600, "the epilogue");
        Assert.Equal("Epilogue", Top);
        // With only three treasures the end type is 0, the same as with 39 in the epilogue theory
        // below.
        Assert.Equal(0, Epilogue.m_endType);
        AssertNoScriptErrors();
    }
}

public class EndingTests : BattleScreenTest
{
    /// <summary>
    /// A line counts as shown only once its Text is visible with alpha above 0, so a line still
    /// faded out does not match.
    /// </summary>
    static bool Shows(string line) { return Object.FindObjectsOfType<Text>().Any(t => t.text == line && t.color.a > 0f); }

    [Fact]
    public void NearTheStatueTheEndingPlaysBesideItThenTheEpilogueOpens()
    {
        Battle.Boot();
        Battle.Register(1);
        EngineHost.RegisterAsset("Gimmick/Windows/EndingStatue/Prefab/EndingStatue", BattleScreens.EndingStatue());
        // The statue stands at (50, 11) on stage 1.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.EndingStatue, 50f, 11f));
        Battle.ArrangeCharas(1);
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var player = PlayerController.Instance;
        EngineHost.Frames(30);
        // Thirty frames at the start bring no event, so the player begins outside the statue's
        // range.
        Assert.False(EventManager.Instance.IsEvent);

        // Within 6 of the statue the ending starts: its object comes under the player.
        Program.HoldButtons("RIGHT");
        RunUntil(() => EventManager.Instance.IsEvent, 300, "the ending");
        Program.HoldButtons("");
        // The event fires within 6 units of the statue at x 50, so the player stops between 44 and
        // 45.
        Assert.InRange(player.transform.position.x, 44f, 45f);
        var ending = Object.FindObjectOfType<EndingEventObject>();
        Assert.Same(player.transform, ending.transform.parent);

        // Under a fade the player is set 8 left of the statue and the camera 8 right of the player.
        RunUntil(() => CameraManager.Instance.AddCameraOffset == new Vector2(8f, 0f), 200, "the move beside the statue");
        // 50 - 8 puts the player at 42, and the camera offset becomes (8, 0).
        Assert.Equal(42f, player.transform.position.x, 2);
        RunUntil(() => SePlaying(56), 200, "the shake");
        // The black-out ends the animation: the epilogue (no treasure: the bad ending) replaces the battle.
        RunUntil(() => GarraLix.Scene.SceneManager.Instance.IsOpenScene("Epilogue"), 900, "the epilogue");
        // Once the epilogue opens the camera offset is back to zero.
        Assert.Equal(Vector2.zero, CameraManager.Instance.AddCameraOffset);
        Assert.Equal(0, Epilogue.m_endType);
        RunUntil(() => SceneLoaded("Epilogue") && !SceneLoaded("Battle"), 60, "the epilogue");
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(39, 2, 0, "セトは倒れた。")]
    [InlineData(40, 1, 1, "セトは倒れ、神は蘇った。")]
    [InlineData(40, 2, 2, "ファラオの試練を越えた勇者よ。")]
    public void TheEpilogueIsChosenByTheTreasuresAndTheDifficulty(int treasures, byte difficulty, int endType, string firstLine)
    {
        Battle.Boot();
        // Marks the treasures of the first treasures stages.
        for (int i = 0; i < treasures; i++) SaveData.m_playSaveData.m_stageGetTreasure[i] = true;
        SaveData.m_playSaveData.m_difficultyType = difficulty;
        Epilogue.Open();
        Assert.Equal(endType, Epilogue.m_endType);
        RunUntil(() => Shows(firstLine), 300, "the first line");
        // Every ending plays BGM 7.
        Assert.Equal(7, AudioManager.Instance.GetPlayBgmId());
        AssertNoScriptErrors();
    }

    [Fact]
    public void AfterTheStoryPharaohIsUnlockedTheClearedGameSavedAndTheTitleOpens()
    {
        Battle.Boot();
        Epilogue.Open();
        RunUntil(() => SentenceScriptManager.IsInstance && SentenceScriptManager.Instance.isEnd(), 900, "the end of the story");
        WaitFor("CommonDialog");
        Assert.Equal("難易度「ファラオ」が解放されました", GameObject.Find("Message").GetComponent<Text>().text);
        // Options are reset in memory and loaded again from disk, so the true below proves the
        // unlock was written.
        SaveData.ResetOptionSaveData();
        SaveData.OptionLoad();
        Assert.True(SaveData.m_optionSaveData.m_unlockPharaoh);
        // The option file is 3 bytes long.
        Assert.Equal(3, new System.IO.FileInfo(System.IO.Path.Combine(m_saveDir, "SaveData", "option.dat")).Length);

        Press("A");
        WaitFor("DataWindow");
        // The clear flag is set before the save window writes, and slot 0 carries it after A.
        Assert.True(SaveData.m_playSaveData.m_clearFlag);
        Press("A");
        Assert.True(SaveData.SlotLoad(0).m_clearFlag);
        EngineHost.Frames(60);
        Press("B");
        WaitFor("CommonDialog");
        Assert.Equal("タイトルへ戻りますか？", GameObject.Find("Message").GetComponent<Text>().text);
        Press("A");
        WaitFor("Title");
        Assert.False(SceneLoaded("Epilogue"));
        Assert.False(SceneLoaded("DataWindow"));
        AssertNoScriptErrors();
    }
}
