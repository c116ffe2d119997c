using System.Collections.Generic;
using System.Linq;
using GarraLix;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using GT = Constants.GimmickType;

/// <summary>
/// More gimmick jobs: each gimmick placed by GimmickArrangementDB from its prefab on stage 1 (floor top y 11,
/// player at x 27), driven by the player and GimmickManager as in play.
/// </summary>
public class GimmickTests2 : GameTest
{
    static PlayerController Player { get { return PlayerController.Instance; } }

    /// <summary>Arrangement parameters: the values given, then zeros up to the eight entries a stage's data has.</summary>
    static short[] S(params short[] values) { var s = new short[8]; values.CopyTo(s, 0); return s; }
    static float[] F(params float[] values) { var f = new float[Mathf.Max(8, values.Length)]; values.CopyTo(f, 0); return f; }

    /// <summary>Holds RIGHT (or LEFT) until the player's feet pass x.</summary>
    static void WalkTo(float x)
    {
        string key = Player.transform.position.x < x ? "RIGHT" : "LEFT";
        bool right = key == "RIGHT";
        for (int i = 0; i < 600 && (right ? Player.transform.position.x < x : Player.transform.position.x > x); i++) Hold(key);
        Assert.True(right ? Player.transform.position.x >= x : Player.transform.position.x <= x, "the player to reach x " + x);
    }

    /// <summary>Holds the button until the condition holds.</summary>
    static void HoldUntil(string key, System.Func<bool> condition, string what, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !condition(); i++) Hold(key);
        Assert.True(condition(), "timed out waiting for " + what);
    }

    /// <summary>The elements held, as a drop of each gives them (then the sword comes out).</summary>
    static void Arm(params Constants.AttributeType[] types)
    {
        foreach (var t in types) Player.setWeaponAttributeType(PlayerWeaponState.WeponTypeConvert(t), true);
        Player.activeWeapon();
    }

    /// <summary>Charges the held element's magic (B held) and casts it (B let go).</summary>
    static void Magic()
    {
        Hold("B", 80);
        Hold("");
    }

    /// <summary>Stage 1 with these gimmicks and without the Mummy; the element's sword (its tutorial seen) dropped, and
    /// taken when it has fallen and flown to the player.</summary>
    static void StartWithSword(short swordId, Constants.TutorialType tutorial, params BaseData.GimmickArrangementData[] gimmicks)
    {
        Battle.ArrangeGimmicks(1, gimmicks);
        Gimmicks2.Start(() =>
        {
            Battle.ArrangeCharas(1);
            BattleStage.RegisterBattleSceneWithItems();
            SaveData.m_playSaveData.SetTutorial((byte)tutorial);
        });
        DropItemManager.Instance.dropCheck(swordId, Player.PlayerCenterPos, 0);
        RunUntil(() => Player.ActiveWeapon, 400, "the sword taken");
    }

    static List<Bullet> Bullets { get { return (List<Bullet>)BulletManager.Instance.Get("m_bulletList"); } }

    [Fact]
    public void RestartPointRecordsTheCheckpointOncePerEntry()
    {
        Gimmicks2.Register(GT.RestartPoint, Gimmicks2.RestartPoint());
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.RestartPoint, 30f, 11f, null, S(1)));
        // Without the stage's Mummy, whose touch would hurt the player and knock it out of the rect.
        Battle.ArrangeCharas(1);
        Battle.Start(1);
        var battle = BattleManager.Instance;
        Player.setHP(3);
        Assert.False((bool)battle.Get("m_passRestartPoint"));

        WalkTo(30.5f);
        // The point's position and its direction (sParam 0), with the HP the player had there.
        Assert.True((bool)battle.Get("m_passRestartPoint"));
        Assert.Equal(new Vector2(30f, 11f), (Vector2)battle.Get("m_restartPos"));
        Assert.Equal((short)1, battle.Get("m_restartDir"));
        Assert.Equal(3, battle.Get("m_restartCacheHp"));

        // Staying inside records nothing more; leaving and coming back records again.
        Player.setHP(2);
        EngineHost.Frames(10);
        Assert.Equal(3, battle.Get("m_restartCacheHp"));
        WalkTo(28f);
        WalkTo(30.5f);
        Assert.Equal(2, battle.Get("m_restartCacheHp"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void NeedlesHurtThePlayerAfterEachInvincibilityAndTheRetractingRowCycles()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.Needle, Gimmicks2.Needle());
        // Upright rows (sParam 1 = 1): two fixed spikes at x 31, and one at x 36 that comes out and goes back in (type 1),
        // waiting 0.5 s in.
        Battle.ArrangeGimmicks(1,
            Battle.Gimmick(GT.Needle, 31f, 11f, null, S(0, 1, 0, 2)),
            Battle.Gimmick(GT.Needle, 36f, 11f, F(0.5f), S(1, 1, 0, 1)));
        Battle.Start(1);
        int hp = Player.HPNow;

        WalkTo(31f);
        // GimmickDB's Needle damage (1), which knocks the player back; nothing while invincible, then again.
        Assert.Equal(hp - 1, Player.HPNow);
        Assert.True(Player.isInvincibe());
        Hold("RIGHT", 30);
        Assert.Equal(hp - 1, Player.HPNow);
        RunUntil(() => !Player.isInvincibe(), 200, "the invincibility to end");
        WalkTo(31f);
        Assert.Equal(hp - 2, Player.HPNow);

        // The retracting row on screen: SE 25 as the spikes come out one spike height, then back in.
        var row = GameObject.Find("Gimmick").transform.GetChild(1);
        RunUntil(() => row.localPosition.y > 11.9f, 200, "the spikes to come out");
        Assert.True(Gimmicks2.Plays(se, 25) >= 1);
        RunUntil(() => Mathf.Abs(row.localPosition.y - 11f) < 0.01f, 120, "the spikes to go back in");
        AssertNoScriptErrors();
    }

    [Fact]
    public void BossGatesCloseBehindTheArmedPlayerTheMuralBreaksForTheBossAndTheExitOpensAfterTheBattle()
    {
        const short boss = (short)Constants.CharacterArrangementType.Boss;
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.BossGate, Gimmicks2.BossGate());
        Gimmicks2.Register(GT.BossGateExit, Gimmicks2.BossGateExit());
        Gimmicks2.Register(GT.BossMural, Gimmicks2.BossMural());
        // Gate 1 x 4 at x 40 with its event area x 41..44, the walk-in target x 50 and the camera point (54, 14); the
        // exit at x 70, the mural (picture 1) behind the boss (a Mummy) at x 60.
        Battle.ArrangeGimmicks(1,
            Battle.Gimmick(GT.BossGate, 40f, 13f, F(1, 4, 41, 11, 3, 4, 50, 11, 54, 14), S(0, boss)),
            Battle.Gimmick(GT.BossGateExit, 70f, 13f, F(1, 4), S(0, boss)),
            Battle.Gimmick(GT.BossMural, 60f, 14f, null, S(1)));
        Battle.ArrangeCharas(1, new BaseData.CharaArrangementData { m_id = 101, m_posX = 60f, m_posY = 11f, m_floorX = 3, m_floorY = 48,
            m_arrangementType = Constants.CharacterArrangementType.Boss, m_eventIds = new int[0], m_difficultyDropFlag = new bool[4] });
        Battle.Start(1);
        var gate = GimmickManager.Instance.GetControlBossGate(Constants.CharacterArrangementType.Boss);
        var exit = GimmickManager.Instance.GetControlBossGateExit(Constants.CharacterArrangementType.Boss);
        var mural = GimmickManager.Instance.GetBossMural();
        Assert.True(gate.IsOpen() && exit.IsOpen());

        // Unarmed, the area does nothing; with a weapon the boss event starts and both gates close (SE 54, played once
        // in that frame).
        WalkTo(42f);
        EngineHost.Frames(5);
        Assert.False(EventManager.Instance.IsEvent);
        Arm(Constants.AttributeType.Normal);
        RunUntil(() => EventManager.Instance.IsEvent, 5, "the boss event");
        RunUntil(gate.IsClose, 300, "the gate to close");
        Assert.True(exit.IsClose());
        Assert.Equal(1, Gimmicks2.Plays(se, 54));
        // Its blocking box stands on the far side from the player.
        var hidden = (BoxCollider2D)gate.Get("m_hiddecCollider");
        Assert.True(hidden.gameObject.activeInHierarchy);
        Assert.True(hidden.bounds.max.x <= 39.5f);

        // The player walks in, the boss bursts through the mural (its second picture) and the battle starts.
        RunUntil(() => !EventManager.Instance.IsEvent, 1500, "the boss intro");
        Assert.Same(((List<Sprite>)mural.Get("m_spriteAfter"))[1], mural.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(50f, Player.transform.position.x, 1);
        Assert.True(BattleManager.Instance.IsBossRoomAction);
        Hold("LEFT", 150);
        Assert.True(Player.transform.position.x > 39.5f);

        // The battle won (EnemyManager raises the dead event when its last target falls) with the stage's treasure
        // already owned: the boss fades out and the exit opens (SE 55), the entrance staying shut.
        SaveData.m_playSaveData.SetTreasure(1);
        EventManager.Instance.AddEnemyDeadEvent(Constants.CharacterArrangementType.Boss);
        RunUntil(exit.IsOpen, 900, "the exit to open");
        Assert.Equal(1, Gimmicks2.Plays(se, 55));
        Assert.True(gate.IsClose());
        Assert.False(((BoxCollider2D)exit.Get("m_hiddecCollider")).gameObject.activeInHierarchy);
        AssertNoScriptErrors();
    }

    [Fact]
    public void FireMagicLightsTheTorchAfterACameraPanItsBlockComesUntilItGoesOut()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.Torch, Gimmicks2.Torch());
        // One 2 x 1 block 3 right and 3 up with the camera point on it, that comes when lit (Hide type).
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.Torch, 31f, 11f, F(3, 3, 2, 1, 0, 0, 0, 3, 3), S(1, 1)));
        Battle.Start(1);
        var gimmicks = GimmickManager.Instance;
        var torch = Object.FindObjectOfType<Torch>();
        var torchBlock = torch.transform.Find("Block").GetComponent<BoxCollider2D>();
        Assert.False(torchBlock.enabled);

        // The fire bullet hits the torch: everything stops while the camera pans to the point, then it lights (SE 49)
        // and the block comes; a second later the camera pans back and play resumes.
        Arm(Constants.AttributeType.Fire);
        Magic();
        RunUntil(() => gimmicks.IsStop, 60, "the torch's camera pan");
        Assert.True(gimmicks.IsDoorOpenRunning);
        Assert.False(torchBlock.enabled);
        RunUntil(() => torchBlock.enabled, 90, "the torch to light");
        Assert.Equal(1, Gimmicks2.Plays(se, 49));
        Assert.Equal(new Vector2(34f, 14f), (Vector2)CameraManager.Instance.transform.position);
        RunUntil(() => !gimmicks.IsStop, 200, "the camera to come back");
        Assert.False(gimmicks.IsDoorOpenRunning);

        // It goes out after its time (60 s; 1 s for this torch), and lighting it again needs no pan.
        torch.Set("m_returnTime", 1f);
        RunUntil(() => !torchBlock.enabled, 70, "the torch to go out");
        Magic();
        RunUntil(() => torchBlock.enabled, 60, "the torch to light again");
        Assert.False(gimmicks.IsStop);
        Assert.Equal(2, Gimmicks2.Plays(se, 49));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheThunderSwordsMagicHoldsTheSpearReadyAndThrowsItToWorkTheSwitchButNotWithoutMp()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.SwitchDevice, Gimmicks2.SwitchDevice());
        // One 2 x 1 block 3 right and 3 up with the camera point on it, that goes away when worked (Show type).
        StartWithSword(623, Constants.TutorialType.ThunderAction, Battle.Gimmick(GT.SwitchDevice, 42f, 11f, F(3, 3, 2, 1, 0, 0, 0, 3, 3), S(0, 1)));
        var gimmicks = GimmickManager.Instance;
        var switchBlock = Object.FindObjectOfType<SwitchDevice>().transform.Find("Block").GetComponent<BoxCollider2D>();
        Assert.Equal(Constants.AttributeType.Thunder, Player.WeaponType);
        Assert.True(switchBlock.enabled);

        // With no MP nothing is cast.
        Player.setMP(0);
        Magic();
        Assert.Empty(Bullets);
        Assert.Equal(0, Gimmicks2.Plays(se, 17));

        // Charged, the spear is held ready in place of the sword; let go, it flies (SE 17) for 1 MP, as fire's does.
        Player.setMP(5);
        Hold("B", 80);
        Assert.True(Player.State.IsSubWeapon());
        Assert.True(Player.SubWeaponSpearWood.activeSelf);
        Assert.False(Player.MainWeaponSword.activeSelf);
        Hold("");
        Assert.Equal(4, Player.MPNow);
        Assert.StartsWith("9504", Assert.Single(Bullets).name);
        Assert.Equal(1, Gimmicks2.Plays(se, 17));
        Assert.True(Player.State.IsState(PlayerState.State.SubWeaponEnd) && Player.IsNowMagicalAnimation());
        Assert.False(Player.SubWeaponSpearWood.activeSelf);

        // It works the switch: its first camera pan, SE 48, and its block goes; the sword is back in hand.
        RunUntil(() => gimmicks.IsStop, 120, "the switch's camera pan");
        Assert.True(switchBlock.enabled);
        RunUntil(() => !switchBlock.enabled, 90, "the switch to work");
        Assert.Equal(1, Gimmicks2.Plays(se, 48));
        Assert.Equal(new Vector2(45f, 14f), (Vector2)CameraManager.Instance.transform.position);
        RunUntil(() => !gimmicks.IsStop, 200, "the camera to come back");
        Assert.False(Player.State.IsSubWeapon());
        Assert.True(Player.MainWeaponSword.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void PedestalsStartUpOrDownRiseForTheBossThenFadeOutAndDrop()
    {
        Gimmicks2.Register(GT.Pedestal, Gimmicks2.Pedestal());
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.Pedestal, 34f, 11f, null, S(1)), Battle.Gimmick(GT.Pedestal, 38f, 11f));
        Battle.Start(1);
        var pedestals = GimmickManager.Instance.GetEventPedestal();
        Assert.Equal(2, pedestals.Length);
        Transform up = pedestals[0].transform.Find("Body"), down = pedestals[1].transform.Find("Body");
        // sParam 0 = 1 stands it up; otherwise it waits one stone height (3) down.
        Assert.True(pedestals[0].IsAppear() && pedestals[1].IsHide());
        Assert.Equal(11f, up.position.y);
        Assert.Equal(8f, down.position.y);

        // As the boss event calls them: up in 0.1 s (unscaled time, so even with the game slowed)...
        Time.timeScale = 0.5f;
        foreach (var p in pedestals) p.Appear(0.1f);
        EngineHost.Frames(3);
        Assert.InRange(down.position.y, 8.1f, 10.9f);
        EngineHost.Frames(4);
        Assert.True(pedestals[1].IsAppear());
        Assert.Equal(11f, down.position.y);
        Time.timeScale = 1f;

        // ...then red fading to nothing over 5 s, when they drop out of sight.
        foreach (var p in pedestals) p.ChangeColor(new Color(1f, 0f, 0f, 1f), new Color(1f, 0f, 0f, 0f), 5f);
        EngineHost.Frames(150);
        Assert.Equal(0.5f, down.GetComponent<SpriteRenderer>().color.a, 1);
        Assert.Equal(11f, down.position.y);
        RunUntil(() => pedestals[1].IsExtinction(), 160, "the pedestals to fade out");
        Assert.True(pedestals[0].IsHide() && pedestals[1].IsHide());
        Assert.Equal(8f, down.position.y);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheBallRollsAheadOfThePushingPlayerAndCarriesItsRiderWithItsSound()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.Ball, Gimmicks2.Ball());
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.Ball, 31f, 11.75f));
        Battle.Start(1);
        var ball = Object.FindObjectOfType<Ball>();
        Assert.False(ball.m_ballHit.IsHit());

        // Walked into, it goes ahead at the walking pace with its rolling sound (SE 81) on a loop, turning by the
        // distance over its radius (0.75).
        var sphere = ball.transform.Find("Sphere");
        float startX = ball.transform.position.x, turned = 0f;
        for (int i = 0; i < 60; i++)
        {
            float z = sphere.localEulerAngles.z;
            Hold("RIGHT");
            turned += Mathf.DeltaAngle(z, sphere.localEulerAngles.z);
        }
        Assert.True(ball.IsPush);
        Assert.Equal(-(ball.transform.position.x - startX) / 0.75f * Mathf.Rad2Deg, turned, 0);
        Assert.InRange(ball.transform.position.x, 32f, 34f);
        Assert.InRange(ball.transform.position.x - Player.transform.position.x, 1.05f, 1.3f);
        Assert.Equal(1, Gimmicks2.Plays(se, 81));
        Hold("", 2);
        Assert.False(ball.IsPush);
        float x = ball.transform.position.x;
        EngineHost.Frames(10);
        Assert.Equal(x, ball.transform.position.x, 2);

        // Jumped on, it takes its rider's touch (BallHit) and rolls on under the rider's steps.
        Hold("LEFT", 20);
        Press("A");
        Hold("RIGHT", 24);
        Hold("", 30);
        Assert.True(ball.m_ballHit.IsHit());
        x = ball.transform.position.x;
        bool rode = false;
        for (int i = 0; i < 20; i++)
        {
            Hold("RIGHT");
            rode |= ball.IsRide;
        }
        Assert.True(rode);
        Assert.True(ball.transform.position.x > x + 0.4f);
        Assert.True(Player.transform.position.y > 12.4f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheBoulderRollsOffWhenThePlayerReachesItsAreaRumblingUntilItComesToRest()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.BigBall, Gimmicks2.BigBall());
        // Rolling right (sParam 1 = 1) once the player is in the area from (33, 11.5) up to the ceiling; a wall at x 60 stops it.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.BigBall, 40f, 12.5f, F(33, 11.5f), S(1, 1)));
        Gimmicks2.Start(() => Gimmicks2.StageScene(() => Gimmicks2.Block("Wall", 60f, 11f, 61f, 21f)));
        var ball = Object.FindObjectOfType<BigBall>();
        WalkTo(32.5f);
        EngineHost.Frames(10);
        Assert.Equal(40f, ball.transform.position.x, 2);
        Assert.Equal(0, Gimmicks2.Plays(se, 51));

        WalkTo(33.5f);
        EngineHost.Frames(30);
        Assert.True(ball.transform.position.x > 41f);
        Assert.Equal(1, Gimmicks2.Plays(se, 51));
        Assert.True(Gimmicks2.Playing(51));
        RunUntil(() => !Gimmicks2.Playing(51), 400, "the boulder to stop rumbling");
        Assert.Equal(58.5f, ball.transform.position.x, 1);
        // At rest against the wall (rolling, it reached it turning; the floor's friction spins that down).
        EngineHost.Frames(60);
        Assert.Equal(58.5f, ball.transform.position.x, 1);
        Assert.Equal(0f, ball.GetComponent<Rigidbody2D>().velocity.magnitude, 2);
        Assert.True(ball.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AStatueTalksOnceAndTheLastBossStatueGivesEveryWeaponOnceItsTalkIsHeard()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.EventStatue, Gimmicks2.EventStatue());
        Battle.ArrangeGimmicks(1,
            Battle.Gimmick(GT.EventStatue, 31f, 11f, F(1, 1), S((short)Constants.TalkEventType.Boss1, 0, 1)),
            Battle.Gimmick(GT.EventStatue, 38f, 11f, F(1, 1), S((short)Constants.TalkEventType.Boss5, 1, 2)));
        Battle.Start(1);
        var message = MessageWindow.Instance;

        // Walking into the statue starts its talk (Boss1); PLUS closes it and the save records it.
        HoldUntil("RIGHT", () => message.IsUpdate, "the talk");
        Assert.True(EventManager.Instance.IsEvent);
        EngineHost.Frames(20);
        Press("PLUS");
        RunUntil(() => !EventManager.Instance.IsEvent, 60, "the talk to end");
        Assert.True(SaveData.m_playSaveData.CheckTalkEvent((byte)Constants.TalkEventType.Boss1));
        // Heard once, it says nothing when the player comes back.
        WalkTo(29f);
        WalkTo(32f);
        Assert.False(EventManager.Instance.IsEvent);

        // The last boss's statue (facing left, its third look), its talk already heard: every weapon, effect 1099, SE 21.
        var last = Object.FindObjectsOfType<EventStatue>()[1];
        Assert.Equal(-1f, last.transform.localScale.x);
        Assert.Same(((List<Sprite>)last.Get("m_texs"))[2], last.GetComponentInChildren<SpriteRenderer>().sprite);
        SaveData.m_playSaveData.SetTalkEvent((byte)Constants.TalkEventType.Boss5);
        WalkTo(39f);
        Assert.False(EventManager.Instance.IsEvent);
        Assert.Equal(5, Player.GetHaveWeaponAttributeType().Count);
        Assert.Equal(1, Gimmicks2.Plays(se, 21));
        Assert.Contains(EffectManager.Instance.GetComponentsInChildren<Effect>(true).Concat(Player.GetComponentsInChildren<Effect>(true)), e => e.name.StartsWith("1099"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheLampShakesAtEachSwordHitAndBreaksAtItsLastWithItsDrop()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.LampLight, Gimmicks2.LampLight());
        // Stage look 1, two hits, item 511 dropped on every difficulty.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.LampLight, 30f, 12f, null, S(1, 2, 511, 1, 1, 1, 1)));
        Battle.Start(1);
        var lamp = Object.FindObjectOfType<LampLight>();
        var drops = (List<DropItem>)DropItemManager.Instance.Get("m_items");
        Arm(Constants.AttributeType.Normal);
        WalkTo(29f);

        // A hit shakes it in place for ten frames, then counts.
        Press("B");
        Assert.NotEqual(new Vector3(30f, 12f), lamp.transform.localPosition);
        EngineHost.Frames(12);
        Assert.Equal(new Vector3(30f, 12f), lamp.transform.localPosition);
        Assert.Equal(1, lamp.Get("m_hp"));
        Assert.True(lamp.GetComponent<SpriteRenderer>().enabled);

        // The last hit breaks it: hidden, its item dropped there, SE 65, and gone once the break has played.
        EngineHost.Frames(20);
        Press("B");
        EngineHost.Frames(12);
        Assert.False(lamp.GetComponent<SpriteRenderer>().enabled || lamp.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new Vector2(30f, 12f), (Vector2)Assert.Single(drops).transform.position);
        Assert.Equal(1, Gimmicks2.Plays(se, 65));
        RunUntil(() => lamp.isBreak, 90, "the break to play");
        Assert.False(lamp.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void WeightOnThePlateOpensTheDoorFirstWithACameraPanAndTakingItOffClosesIt()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.GravitySensorDoor, Gimmicks2.GravitySensorDoor());
        // The 1 x 4 door at x 40 and its plate 6 to the left, on the floor, without the stage's Mummy (x 33), which would
        // weigh the plate first.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.GravitySensorDoor, 40f, 11f, F(1, 4, -6, 0.25f, 1, 1, 0, 0, 0), S(0, 1)));
        Battle.ArrangeCharas(1);
        Battle.Start(1);
        var door = Object.FindObjectOfType<GravitySensorDoor>();
        var plate = door.transform.Find("Treadpot");
        var gimmicks = GimmickManager.Instance;
        Assert.True(door.IsClose());

        // Stood on, the plate sinks; the first time everything stops while the camera goes to the door, which opens
        // (SE 55), and comes back.
        WalkTo(34f);
        RunUntil(() => gimmicks.IsStop, 60, "the door's camera pan");
        Assert.True(plate.localPosition.y < 0f);
        RunUntil(door.IsOpen, 200, "the door to open");
        Assert.Equal(1, Gimmicks2.Plays(se, 55));
        RunUntil(() => !gimmicks.IsStop, 90, "the camera to come back");

        // Stepping off lets the plate up and the door closes (SE 54); stepping on again opens it with no pan.
        WalkTo(30f);
        RunUntil(door.IsClose, 150, "the door to close");
        Assert.Equal(1, Gimmicks2.Plays(se, 54));
        WalkTo(34f);
        RunUntil(door.IsOpen, 150, "the door to open again");
        Assert.Equal(2, Gimmicks2.Plays(se, 55));
        Assert.False(gimmicks.IsStop);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheTreasureIsTakenOnTouchHealsByDifficultyAndIsGoneOnceOwned()
    {
        var se = Gimmicks2.Listen();
        // SE 123 is no SE_ID and ships no clip (silent in the game): the test gives it one to hear the play.
        EngineHost.RegisterAsset("Audio/Windows/Se/SE123", AudioClip.Create("SE123", 22050, 2, 44100, false));
        Gimmicks2.Register(GT.Treasure, Gimmicks2.Treasure());
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.Treasure, 31f, 11f));
        // Without the stage's Mummy, whose touch would hurt the player.
        Battle.ArrangeCharas(1);
        Battle.Start(1);
        var treasure = Object.FindObjectOfType<Treasure>();
        var hud = (UnityEngine.UI.Image)BattleUIManager.Instance.Get("m_treasureImage");
        // The stage's picture from BattleManager's list.
        Assert.Same(BattleManager.Instance.GetTreasureSprite(1), treasure.transform.Find("treasure").GetComponent<SpriteRenderer>().sprite);
        Player.setHP(3);
        Player.setMP(1);

        // Touched: SE 123, the stage's treasure saved and shown on the HUD, +2 HP and MP on Normal, the get effect.
        WalkTo(31f);
        Assert.Equal(1, Gimmicks2.Plays(se, 123));
        Assert.True(SaveData.m_playSaveData.GeTreasure(1));
        Assert.Equal(1, SaveData.m_playSaveData.m_getTreasureStageNo);
        Assert.Same(BattleManager.Instance.GetTreasureSprite(1), hud.sprite);
        Assert.Equal(5, Player.HPNow);
        Assert.Equal(3, Player.MPNow);
        Assert.False(treasure.transform.Find("treasure").gameObject.activeSelf);
        Assert.True(treasure.transform.Find("GetEffect").gameObject.activeSelf);
        WalkTo(33f);
        WalkTo(31f);
        Assert.Equal(1, Gimmicks2.Plays(se, 123));

        // Owned, it gives nothing more, and the stage started again does not show it.
        BattleManager.Instance.restart();
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        Assert.False(GameObject.Find("Gimmick").GetComponentInChildren<Treasure>(true).gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void WithAllTheStageOrbsTheTreasureDoorTakesThemShrinksItsLionAndOpens()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.TreasureDoor, Gimmicks2.TreasureDoor());
        // The 1 x 4 door at x 40 (centre y 13) with its area x 33..37; the stage has two orbs.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.TreasureDoor, 40f, 13f, F(1, 4, 33, 11, 4, 4), S(0, 0)));
        Gimmicks2.Start(() => Gimmicks2.StageScene(() => GameObject.Find("StageInfoManager").GetComponent<StageInfoManager>().Set("m_orbNum", 2)));
        var door = Object.FindObjectOfType<TreasureDoor>();
        var lion = door.transform.Find("Lion").GetComponent<SpriteRenderer>();
        Assert.True(door.IsClose());

        // One orb of two: nothing.
        SaveData.m_playSaveData.CheckGetHaveOrb();
        WalkTo(34f);
        EngineHost.Frames(10);
        Assert.False(GimmickManager.Instance.IsStop);

        // Both: play stops while the orbs fly up (SE 57), the lion shrinks away (SE 50) and the door opens (SE 55).
        SaveData.m_playSaveData.CheckGetHaveOrb();
        RunUntil(() => GimmickManager.Instance.IsStop, 5, "the door's event");
        Assert.True(GimmickManager.Instance.EventInvokerNowFlag);
        RunUntil(() => Gimmicks2.Plays(se, 50) == 1, 400, "the lion");
        Assert.True(Gimmicks2.Plays(se, 57) >= 2);
        RunUntil(door.IsOpen, 200, "the door to open");
        Assert.Equal(0f, lion.size.x);
        Assert.Equal(1, Gimmicks2.Plays(se, 55));
        RunUntil(() => !GimmickManager.Instance.IsStop, 90, "play to resume");
        Assert.False(GimmickManager.Instance.EventInvokerNowFlag);
        AssertNoScriptErrors();
    }

    [Fact]
    public void UpOnTheTipsPlateOpensItsTips()
    {
        Gimmicks2.Register(GT.TipsStonePlate, Gimmicks2.TipsStonePlate());
        // Two tips (texts 80100 and 80101; 0 is none), at x 31.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.TipsStonePlate, 31f, 11f, F(80100, 0, 80101, 0, 1, 1), S(1)));
        Battle.Start(1);
        var message = MessageWindow.Instance;

        // Off the plate UP does nothing; on it, UP opens the tips as a talk.
        Hold("UP", 3);
        Assert.False(message.IsUpdate);
        WalkTo(31f);
        Hold("UP");
        RunUntil(() => message.IsUpdate, 3, "the tips");
        Assert.True(EventManager.Instance.IsEvent);
        var lines = (string[])message.Get("m_stackMessage");
        Assert.Equal(new[] { LocalizeManager.Instance.GetText(80100), LocalizeManager.Instance.GetText(80101) }, lines);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheIceSwordsMagicShootsTheBowsThreeArrowsThatFreezeTheFountainIntoASolidBlockForItsTimeButNotWithoutMp()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.Fountain, Gimmicks2.Fountain());
        StartWithSword(621, Constants.TutorialType.IceAction, Battle.Gimmick(GT.Fountain, 33f, 11f, F(1, 1)));
        var fountain = Object.FindObjectOfType<Fountain>();
        var sprite = fountain.GetComponent<SpriteRenderer>();
        var water = (List<Sprite>)fountain.Get("m_spriteList");
        // Flowing: the next picture every 24 frames; the player walks through.
        Assert.Contains(sprite.sprite, water);
        var before = sprite.sprite;
        EngineHost.Frames(25);
        Assert.NotSame(before, sprite.sprite);
        Assert.Contains(sprite.sprite, water);

        // With no MP nothing is cast.
        Player.setMP(0);
        Magic();
        Assert.Empty(Bullets);
        Assert.True(fountain.GetComponent<BoxCollider2D>().isTrigger);

        // Charged, the bow and arrows are held ready; let go, three ice arrows fly (SE 15) for 1 MP, the bow stays.
        Player.setMP(5);
        Hold("B", 80);
        Assert.True(Player.SubWeaponBowWood.activeSelf && Player.SubWeaponArrowWood.All(a => a.activeSelf));
        Hold("");
        Assert.Equal(4, Player.MPNow);
        Assert.Equal(new[] { "9502", "9502", "9502" }, Bullets.Select(b => b.name.Substring(0, 4)));
        Assert.Equal(1, Gimmicks2.Plays(se, 15));
        Assert.True(Player.SubWeaponBowWood.activeSelf && !Player.SubWeaponArrowWood.Any(a => a.activeSelf));

        // They freeze it (SE 66): solid, the player stops at it.
        RunUntil(() => !fountain.GetComponent<BoxCollider2D>().isTrigger, 30, "the fountain to freeze");
        Assert.Same(fountain.Get("m_frozenSprite"), sprite.sprite);
        Assert.Equal(1, Gimmicks2.Plays(se, 66));
        Hold("RIGHT", 90);
        Assert.InRange(Player.transform.position.x, 31.5f, 32.5f);

        // Thawed after its time, it flows again and lets the player through.
        RunUntil(() => fountain.GetComponent<BoxCollider2D>().isTrigger, 60, "the fountain to thaw");
        Assert.Contains(sprite.sprite, water);
        WalkTo(34f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void XRepairsAMuralWithItsColoursPiecesFreeingWhatItHeldAndBreaksItAgainForThePiecesBack()
    {
        var se = Gimmicks2.Listen();
        Gimmicks2.Register(GT.WallScratch, Gimmicks2.WallScratch());
        // A broken mural (mode 0) of colour 1, 3 x 3 around (34, 12.5), with the stage's Mummy (x 33) and a rock of the
        // stage (WallScratchAffected) in it.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(GT.WallScratch, 34f, 12.5f, F(1, 1), S(1, 0, 1)));
        Gimmicks2.Start(() => Gimmicks2.StageScene(() =>
        {
            var block = Gimmicks2.Block("Rock", 34.5f, 13f, 35.5f, 14f);
            block.AddComponent<SpriteRenderer>();
            block.AddComponent<WallScratchAffected>();
        }));
        var gimmicks = GimmickManager.Instance;
        var wall = Object.FindObjectOfType<WallScratch>();
        var sprite = wall.GetComponent<SpriteRenderer>();
        var rock = GameObject.Find("Rock");
        var shine = (SimpleAnimatorControl)wall.Get("m_spriteMaskShineControl");
        var mummy = Object.FindObjectOfType<Mummy>();
        // The player kept invincible (the Ankh): the freed Mummy beside it would hit it and be carried out of the mural.
        Player.startInvincibleAnkh(600);
        // The mural and rock tutorials already seen.
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.MuralBreak);
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.MuralRepair);
        Assert.False(wall.IsRepair);
        Assert.Same(((List<WallScratch.SpriteList>)wall.Get("m_texs"))[1].m_sprite[1], sprite.sprite);
        // The broken mural holds what is in it: the rock with no collision and greyed, the Mummy turned to stone.
        Assert.False(rock.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), rock.GetComponent<SpriteRenderer>().color);
        Assert.True((bool)mummy.Get("m_isPetrification"));

        // Without a piece of its colour, X does nothing.
        WalkTo(33f);
        Press("X");
        Assert.False(wall.IsPlay);

        // With one (as picking up piece 712 gives), X spends it: SE 66, the mural dissolves whole, lets the rock and the
        // Mummy go, and shines.
        gimmicks.AddMuralPieceNum(1, 1);
        BattleUIManager.Instance.SetMuralPiece(1, gimmicks.GetMuralPieceNum(1));
        gimmicks.WallScratchsAllReJudgment();
        EngineHost.Frame();
        Press("X");
        Assert.True(wall.IsPlay);
        Assert.Equal(0, gimmicks.GetMuralPieceNum(1));
        Assert.Equal(1, Gimmicks2.Plays(se, 66));
        RunUntil(() => wall.IsRepair, 70, "the repair");
        Assert.Same(((List<WallScratch.SpriteList>)wall.Get("m_lineTexs"))[1].m_sprite[1], sprite.sprite);
        Assert.True(rock.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(Color.white, rock.GetComponent<SpriteRenderer>().color);
        Assert.False((bool)mummy.Get("m_isPetrification"));
        Assert.True(shine.gameObject.activeSelf);
        Assert.True(gimmicks.IsWallScratchsAllRepairFlag);

        // X again breaks it, free: the Mummy in it is crushed, it holds the rock again, stops shining and gives the piece
        // back.
        EngineHost.Frames(70);
        Press("X");
        Assert.Equal(2, Gimmicks2.Plays(se, 66));
        EngineHost.Frames(2);
        Assert.True(mummy.isDead());
        RunUntil(() => !wall.IsRepair && !wall.IsPlay, 70, "the break");
        Assert.Same(((List<WallScratch.SpriteList>)wall.Get("m_texs"))[1].m_sprite[1], sprite.sprite);
        Assert.Equal(1, gimmicks.GetMuralPieceNum(1));
        Assert.False(rock.GetComponent<BoxCollider2D>().enabled);
        Assert.False(shine.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void OnASlopeTheFeetIkGoalsGoDownToTheGroundAndTheBodyWithThem()
    {
        // A 27 degree slope up from x 30 to the ledge at (38, 15).
        Gimmicks2.Start(() => Gimmicks2.StageScene(() => Gimmicks2.Edge("Slope", new Vector2(30f, 11f), new Vector2(38f, 15f), new Vector2(45f, 15f))));
        var model = Player.GetComponentInChildren<GroundIK>();
        var animator = model.GetComponent<Animator>();

        // On the flat floor the animation's own feet stand (no goal set) and the body is where the model is.
        EngineHost.Frame();
        Assert.Equal(model.transform.position, animator.GetIKPosition(AvatarIKGoal.LeftFoot));
        Assert.Equal(model.transform.position, Player.PlayerAnimatorBodyPosition);

        // Halfway up, both feet are set on the slope under them (its y at their x) and the body goes down.
        WalkTo(34f);
        Hold("", 2);
        var feet = model.transform.position;
        float ground = 11f + (feet.x - 30f) / 2f;
        Assert.True(feet.y > ground + 0.05f);
        foreach (var goal in new[] { AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot })
        {
            Assert.Equal(ground, animator.GetIKPosition(goal).y, 2);
            Assert.Equal(1f, animator.GetIKPositionWeight(goal));
        }
        Assert.True(Player.PlayerAnimatorBodyPosition.y < feet.y);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AResultTreasureChipAppearsFliesToItsPanelAndSettlesOrIsPlacedAtOnce()
    {
        var se = Gimmicks2.Listen();
        Battle.Start(1);
        var chip = Gimmicks2.TreasureChip();
        var rect = (RectTransform)chip.Get("m_rect");
        var animator = chip.GetComponent<Animator>();
        var panel = new Vector3(120f, -40f, 0f);
        EngineHost.Frame();

        // As Result sets the stage's chip on its panel: stage 3's picture, "AppScale" for 1 s, then a 1 s flight (SE 57)
        // and "PutScale" (SE 67), 0.3 s later done.
        chip.Set(panel, 3, true);
        EngineHost.Frame();
        Assert.True(chip.gameObject.activeSelf);
        Assert.Same(BattleManager.Instance.GetTreasureSprite(3), chip.GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("AppScale"));
        EngineHost.Frames(90);
        Assert.Equal(1, Gimmicks2.Plays(se, 57));
        Assert.InRange(rect.localPosition.x, 30f, 90f);
        Assert.False(chip.IsEnd);
        chip.Flash();
        Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Flash"));
        RunUntil(() => chip.IsEnd, 60, "the chip to settle");
        Assert.Equal(1, Gimmicks2.Plays(se, 67));
        Assert.Equal(panel, rect.localPosition);
        // Settled, it flashes with the others.
        chip.Flash();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Flash"));

        // Skipped (Result's skip) it lands at once without the put sound; unmoved (a skipped result), placed at once.
        chip.Set(Vector3.zero, 3, true);
        EngineHost.Frames(70);
        chip.Skip();
        EngineHost.Frame();
        Assert.True(chip.IsEnd);
        Assert.Equal(Vector3.zero, rect.localPosition);
        Assert.Equal(1, Gimmicks2.Plays(se, 67));
        chip.Set(panel, 3, false);
        Assert.True(chip.IsEnd);
        Assert.Equal(panel, rect.localPosition);
        AssertNoScriptErrors();
    }
}
