/*
 * Runs the event system through whole stage runs: talk events started by input, by script and by
 * contact, the hold that a medium boss's start and end put on the stage, summons capped per event,
 * and the boss stage's gate intro, its skip, and the defeat that drops the treasure opening the
 * exit. Most tests boot the game, arrange events or a boss stage, start it through StageConnect
 * and wait until it is playable; the medium-boss test uses Battle.Start instead. Frames are
 * stepped by hand, so each RunUntil budget bounds how long a phase may last.
 */
using System.Collections.Generic;
using System.Linq;
using BaseData;
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using Xunit;

public class EventTests : GameTest
{
    /// <summary>Boss stage 8 started (BattleStage.RegisterBossStage; bullet 9502 never ends by itself), the player with a
    /// sword, as a pick-up gives it.</summary>
    static Sprite[] StartBossStage()
    {
        Battle.Boot();
        Battle.Register(1);
        // RegisterBossStage hands back the murals' sprites, and the intro test expects index 1 on
        // the boss mural once the fight starts.
        var murals = BattleStage.RegisterBossStage();
        var bullet = Battle.BulletPrefab(9502);
        // With an existence frame of 0 the bullet stays alive until something clears it, so the
        // defeat test can tell that the boss's death removed it rather than a timeout.
        bullet.GetComponent<BulletActionData>().Set("m_existenceFrame", 0);
        // Registered under its prefab path after the change, so a load of that path gets the
        // altered copy.
        EngineHost.RegisterAsset("Bullet/Windows/Common/Prefab/9502", bullet);
        BattleStage.RegisterBattleSceneWithItems();
        StageConnect.StartConnect(8);
        // A stage that is not playable within 600 frames fails with the named wait.
        Assert.True(EngineHost.RunUntil(Battle.Playable, 600), "the stage to become playable");
        PlayerController.Instance.activeWeapon();
        PlayerController.Instance.setWeaponAttributeType(PlayerWeaponState.WeaponAttributeType.Normal, true);
        return murals;
    }

    /// <summary>
    /// Both look up the gimmicks registered for the Boss arrangement type; the boss-stage tests
    /// read their open and closed states through them.
    /// </summary>
    static BossGate Gate() { return GimmickManager.Instance.GetControlBossGate(Constants.CharacterArrangementType.Boss); }
    static BossGateExit Exit() { return GimmickManager.Instance.GetControlBossGateExit(Constants.CharacterArrangementType.Boss); }

    /// <summary>
    /// Builds a Talk event whose only parameter is the talk type, with a 4 by 4 box at (x, 12).
    /// </summary>
    static EventArrangementData Talk(int id, Constants.TalkEventType type, Constants.EventConditions conditions, float x = 0f)
    {
        return BattleStage.Event(id, Constants.EventActionType.Talk, conditions, new[] { (int)type }, x, 12f, 4f, 4f);
    }

    static string[] Message()
    {
        // Reads the window's private message stack; its first entry is compared with the localized
        // text expected for each talk.
        return (string[])MessageWindow.Instance.Get("m_stackMessage");
    }

    [Fact]
    public void InputManualAndContactEventsRunOneAtATimeWhileTheStageWaits()
    {
        Battle.Boot();
        Battle.Register(1);
        // Event 1 is an Input event at x 27, in the player's starting box, event 2 only starts
        // from script, and event 3 is a Contact event at x 45.
        BattleStage.ArrangeEvents(1, Talk(1, Constants.TalkEventType.MuralBreak, Constants.EventConditions.Input, 27f),
            Talk(2, Constants.TalkEventType.MuralRestore, Constants.EventConditions.Manual),
            Talk(3, Constants.TalkEventType.Treasure, Constants.EventConditions.Contact, 45f));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var player = PlayerController.Instance;
        // Single() also requires that the room holds exactly one enemy; its animator speed shows
        // whether the event pauses it.
        var mummy = ((List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList")).Single();
        var events = EventManager.Instance;

        // The player stands in event 1's box: it starts on A.
        EngineHost.Frames(5);
        // Standing in an Input event's box does not start it; only the A press does.
        Assert.False(events.IsEvent);
        Press("A");
        Assert.True(events.IsEvent);
        Assert.Equal(LocalizeManager.Instance.GetText(80200), Message()[0]);
        // The battle timer must not move during the 20 event frames; after the events it has
        // counted down, which shows the pause was lifted.
        float time = BattleManager.Instance.GetTime();
        EngineHost.Frames(20);
        Assert.Equal(time, BattleManager.Instance.GetTime());
        Assert.Equal(0f, mummy.transform.Find("Model").GetComponent<Animator>().speed);
        Assert.True(GimmickManager.Instance.IsStop);
        Assert.True(player.GetComponent<Rigidbody2D>().isKinematic);

        // Event 2, started by the script meanwhile, waits behind it.
        events.ManualEventStart(2);
        // ManualEventStart queues behind the running event instead of replacing it, so the stack
        // holds 2.
        Assert.Equal(2, events.GetEventStackCount());
        // PLUS closes event 1's message; event 2 then comes up with the stack at 1 and the window
        // updating.
        Press("PLUS");
        RunUntil(() => events.GetEventStackCount() == 1 && MessageWindow.Instance.IsUpdate, 60, "event 2");
        Assert.Equal(LocalizeManager.Instance.GetText(80300), Message()[0]);
        EngineHost.Frames(20);
        Press("PLUS");
        RunUntil(() => !events.IsEvent, 60, "the events' end");

        // Everything goes on; each talk is saved, so event 1 does not start again.
        EngineHost.Frames(10);
        Assert.True(BattleManager.Instance.GetTime() < time);
        Assert.Equal(1f, mummy.transform.Find("Model").GetComponent<Animator>().speed);
        Assert.False(GimmickManager.Instance.IsStop);
        Assert.False(player.GetComponent<Rigidbody2D>().isKinematic);
        // The saved talk flags are what keep event 1 from starting again on the next A press.
        Assert.True(SaveData.m_playSaveData.CheckTalkEvent((byte)Constants.TalkEventType.MuralBreak));
        Assert.True(SaveData.m_playSaveData.CheckTalkEvent((byte)Constants.TalkEventType.MuralRestore));
        Press("A");
        Assert.False(events.IsEvent);

        // Event 3 starts when the player enters its box.
        player.SetPositionAndDir(new Vector3(45f, 11f, 0f), 1f);
        EngineHost.Frame();
        Assert.True(events.IsEvent);
        Assert.Equal(LocalizeManager.Instance.GetText(0), Message()[0]);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AMediumBossFightsStartHoldsTheStageForASecondAndItsEndForAFrame()
    {
        Battle.Start(1);
        var events = EventManager.Instance;
        var player = PlayerController.Instance;

        // The start event makes the player kinematic and lasts about a second: still running after
        // 55 frames and over within the next 10.
        events.AddEnemyCrateEvent(Constants.CharacterArrangementType.MediumBoss);
        Assert.True(events.IsEvent);
        Assert.True(player.GetComponent<Rigidbody2D>().isKinematic);
        EngineHost.Frames(55);
        Assert.True(events.IsEvent);
        RunUntil(() => !events.IsEvent, 10, "the start's end");
        Assert.False(player.GetComponent<Rigidbody2D>().isKinematic);

        // The dead event is over within 3 frames.
        events.AddEnemyDeadEvent(Constants.CharacterArrangementType.MediumBoss);
        Assert.True(events.IsEvent);
        RunUntil(() => !events.IsEvent, 3, "the end's end");
        AssertNoScriptErrors();
    }

    [Fact]
    public void ABossSummonsTheEnemiesOfItsEventsUpToEachOnesCap()
    {
        // Event 5 summons Mummies (101) at (40, 12) facing right, at most 2 alive; event 6 is not a summon.
        Battle.Boot();
        Battle.Register(1);
        BattleStage.ArrangeEvents(1, BattleStage.Event(5, Constants.EventActionType.BossEnemy1, Constants.EventConditions.Manual, new[] { 101, 2, 1 }, 40f, 12f),
            Talk(6, Constants.TalkEventType.MuralBreak, Constants.EventConditions.Manual));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var alive = (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList");
        var placed = alive.Single();

        // As Sphinx and Seth use it, with their arrangement's event ids.
        var summon = new Summon();
        var ids = new[] { 5, 6 };
        // Three summon calls stop at the cap of 2, and event 6, a talk, adds nothing.
        summon.InitFromEvent(ids);
        for (int i = 0; i < 3; i++) summon.SummoningFromAllEventData(ids);
        // The placed room Mummy is left out by reference, so only summoned ones are counted.
        var summoned = alive.Where(e => e != placed).ToArray();
        Assert.Equal(2, summoned.Length);
        Assert.All(summoned, e => Assert.Equal(new Vector3(40f, 12f, 0f), e.transform.position));
        Assert.All(summoned, e => Assert.True(e.IsRight()));

        // A dead one frees a place.
        summoned[0].KillSelf();
        // The dead Mummy stays in the alive list, so after one more summon there are 3 summoned
        // entries: the dead one and two living.
        RunUntil(() => summoned[0].IsDead, 5, "the summoned Mummy to die");
        summon.SummoningFromAllEventData(ids);
        Assert.Equal(3, alive.Count(e => e != placed));

        // KillAll only reaches what this summon made; the placed Mummy lives.
        summon.KillAll();
        EngineHost.Frames(2);
        Assert.All(alive.Where(e => e != placed), e => Assert.True(e.IsDead));
        Assert.False(placed.IsDead);
        AssertNoScriptErrors();
    }

    [Fact]
    public void EnteringTheBossGateWithASwordPlaysTheIntroAndStartsTheBossFight()
    {
        var murals = StartBossStage();
        var player = PlayerController.Instance;
        Assert.True(Gate().IsOpen());

        // At x 42 the player enters the gate; one frame later the intro event runs, skippable,
        // with the BGM stopped.
        player.SetPositionAndDir(new Vector3(42f, 11f, 0f), 1f);
        EngineHost.Frame();
        Assert.True(EventManager.Instance.IsEvent);
        Assert.True(EventManager.Instance.EventSkipPossible);
        Assert.False(AudioManager.Instance.IsPlayBgm());
        RunUntil(() => Gate().IsClose(), 300, "the gate to close");
        Assert.True(Exit().IsClose());
        // The intro walks the player to exactly x 46 before the boss appears.
        RunUntil(() => player.transform.position.x == 46f, 300, "the player to walk in");

        RunUntil(() => !EventManager.Instance.IsEvent, 1200, "the intro's end");
        var boss = Assert.Single(EnemyManager.Instance.GetTargetEnemyList());
        Assert.IsType<Medjed>(boss);
        Assert.True(boss.IsBoss);
        // After the intro the boss mural shows the second sprite from RegisterBossStage.
        Assert.Same(murals[1], GimmickManager.Instance.GetBossMural().GetComponent<SpriteRenderer>().sprite);
        Assert.True(BattleManager.Instance.IsBossRoomAction);
        Assert.Equal((int)BGM_ID.BOSS, AudioManager.Instance.GetPlayBgmId());
        Assert.Equal(ScreenPostEffect.Type.DifferentWorld, ScreenPostEffect.Instance.CurrentType);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ASkippedIntroStartsTheFightAtOnceAndTheBossDefeatDropsTheTreasureThatOpensTheExit()
    {
        StartBossStage();
        var player = PlayerController.Instance;
        player.SetPositionAndDir(new Vector3(42f, 11f, 0f), 1f);
        EngineHost.Frames(30);

        // Skipped during the first pan: behind a black fade the gates shut, the boss comes and the player is put at x 46.
        EventManager.Instance.EventSkip();
        Assert.False(EventManager.Instance.EventSkipPossible);
        RunUntil(() => Fade.Instance.IsPlay(), 60, "the black fade");
        RunUntil(() => !EventManager.Instance.IsEvent, 400, "the skipped intro's end");
        Assert.True(Gate().IsClose());
        Assert.True(Exit().IsClose());
        Assert.Equal(46f, player.transform.position.x, 1);
        var boss = Assert.Single(EnemyManager.Instance.GetTargetEnemyList());
        Assert.Equal((int)BGM_ID.BOSS, AudioManager.Instance.GetPlayBgmId());
        // The camera, put on the player, follows it again.
        var camera = CameraManager.Instance.TargetCamara.transform;
        Assert.Equal(46f, camera.position.x, 1);
        // Moving the player 8 to the right and waiting 30 frames checks that the camera left x 46
        // to follow it.
        player.SetPositionAndDir(new Vector3(54f, 11f, 0f), 1f);
        EngineHost.Frames(30);
        Assert.True(camera.position.x > 47f);

        // The boss's defeat: the clear time is saved, bullets (here one without an end) go, the BGM stops and, since the
        // stage's treasure is not owned, it falls.
        var shot = BulletManager.Instance.Create(9502, new BulletManager.Data(), new Vector3(30f, 15f, 0f), Quaternion.identity);
        // A single gimmick attack brings the boss down and starts the outro.
        boss.damage(new Attak.GimickAttack(99).AttackData);
        RunUntil(() => EventManager.Instance.IsEvent, 200, "the outro");
        Assert.True(shot == null);
        // The saved clear time must fall between 290 and 300.
        Assert.InRange(SaveData.m_playSaveData.m_stageClearTime, 290f, 300f);
        Assert.False(AudioManager.Instance.IsPlayBgm());
        Assert.False(BattleManager.Instance.IsBossRoomAction);
        RunUntil(() => !EventManager.Instance.IsEvent, 900, "the outro's end");
        Assert.Equal((int)BGM_ID.STAGE_1, AudioManager.Instance.GetPlayBgmId());
        // The defeat drops exactly one item, and it has id 908.
        var treasure = ((List<DropItem>)DropItemManager.Instance.Get("m_items")).Single();
        Assert.Equal((short)908, treasure.Get("m_itemId"));

        // Taking it on a boss stage pans to the exit gate and opens it.
        RunUntil(() => !((Timer)treasure.Get("m_fallTimer")).Enable, 300, "the treasure to fall");
        player.SetPositionAndDir(treasure.transform.position + Vector3.down, 1f);
        RunUntil(() => EventManager.Instance.IsEvent, 30, "the exit's event");
        // The pickup is recorded for stage 8 as the exit's event starts, before the exit gate
        // opens.
        Assert.True(SaveData.m_playSaveData.GeTreasure(8));
        RunUntil(() => Exit().IsOpen(), 300, "the exit gate to open");
        RunUntil(() => !EventManager.Instance.IsEvent, 300, "the exit's event to end");
        AssertNoScriptErrors();
    }
}
