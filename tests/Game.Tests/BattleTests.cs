/*
 * Plays stage 1 of the battle frame by frame and checks the game's rules: the timer scaled by
 * difficulty and the time-up enemy, the stops, damage and falls, gimmicks and enemies woken by
 * distance, the camera, the minimap, drops and pick-ups, the HUD, effects and bullets. Most tests
 * boot the game and register stage data (charas, gimmicks, prefabs, stage info) before
 * StartConnect loads the stage. They then wait for Battle.Playable and drive frames with
 * EngineHost and input with Hold; the rest start with Battle.Start(1). Private state is read by
 * field name, and most tests end by asserting that no script errors occurred.
 */
using System.Collections.Generic;
using System.Linq;
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>
    /// Reads the EnemyManager's private m_aliveEnemyList by name; the tests use it to count enemies
    /// and find them by type after spawns, deaths and reloads.
    /// </summary>
    static List<EnemyBase> AliveEnemies()
    {
        return (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList");
    }

    /// <summary>Boots, sets the difficulty, registers stage 1 with this time limit and the time-up enemy, and starts it.</summary>
    static void StartWithTimeLimit(Constants.DifficultyType difficulty, float timeLimit = 2f)
    {
        Battle.Boot();
        // The difficulty goes into the save before the stage starts, so the time read right after
        // Playable is already scaled (see the theory below).
        SaveData.m_playSaveData.m_difficultyType = (byte)difficulty;
        Battle.Register(1);
        BattleStage.RegisterStageInfo(1, "m_timeLimit", timeLimit);
        BattleStage.RegisterMedjed();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
    }

    /// <summary>
    /// Casual turns a 2 s limit into 3 (x1.5) and Pharaoh into 1.6 (x0.8); a limit of 0 leaves the
    /// timer at 0, hides the time UI and brings no Medjed.
    /// </summary>
    [Theory]
    [InlineData(Constants.DifficultyType.Casual, 2f, 3f)]
    [InlineData(Constants.DifficultyType.Pharaoh, 2f, 1.6f)]
    [InlineData(Constants.DifficultyType.Normal, 0f, 0f)]
    public void TheTimeLimitIsScaledByTheDifficultyAndHiddenWithoutOne(Constants.DifficultyType difficulty, float timeLimit, float time)
    {
        StartWithTimeLimit(difficulty, timeLimit);
        // Precision 1 compares to one decimal place.
        Assert.Equal(time, BattleManager.Instance.GetTime(), 1);
        Assert.Equal(timeLimit > 0f, BattleUIManager.Instance.TimeUI.gameObject.activeSelf);
        // 30 frames take the expected time down by 0.5, so a frame here is 1/60 s of game time;
        // with no limit the timer stays at 0.
        EngineHost.Frames(30);
        Assert.Equal(timeLimit > 0f ? time - 0.5f : 0f, BattleManager.Instance.GetTime(), 1);
        // A timer that reads 0 from the start must not count as a time-up that spawns Medjed.
        Assert.DoesNotContain(AliveEnemies(), e => e is Medjed);
    }

    [Fact]
    public void AtTimeUpMedjedComesWithItsBgmAndItsDeathGivesSixtySecondsAndTheStageBgm()
    {
        StartWithTimeLimit(Constants.DifficultyType.Normal);
        Assert.DoesNotContain(AliveEnemies(), e => e is Medjed);

        // Time-up is the timer reaching exactly 0; one more frame passes before Medjed is expected
        // among the alive enemies.
        RunUntil(() => BattleManager.Instance.GetTime() == 0f, 180, "the time-up");
        EngineHost.Frame();
        var medjed = Assert.Single(AliveEnemies().OfType<Medjed>());
        Assert.True(EnemyManager.Instance.IsTimeoutEnemyAlive);
        // 12 is the BGM id expected while Medjed is alive; the stage's own BGM is expected back
        // after its death.
        Assert.Equal(12, AudioManager.Instance.GetPlayBgmId());

        // A gimmick attack of 15 kills Medjed in one hit (damage returns true); one frame later
        // the timeout enemy no longer counts as alive and the timer reads 60.
        Assert.True(medjed.damage(new Attak.GimickAttack(15).AttackData));
        EngineHost.Frame();
        Assert.False(EnemyManager.Instance.IsTimeoutEnemyAlive);
        // Precision 0 compares whole seconds only.
        Assert.Equal(60f, BattleManager.Instance.GetTime(), 0);
        Assert.Equal((int)BGM_ID.STAGE_1, AudioManager.Instance.GetPlayBgmId());
        AssertNoScriptErrors();
    }

    [Fact]
    public void AfterARetryTheTimeUpWatchersSpawnOneMedjedAndStillSeeItsDeath()
    {
        // BattleManager stays over a retry, while the stage scene (and its EnemyManager) is loaded again and
        // createStageAction watches the timer and the time-up enemy once more.
        StartWithTimeLimit(Constants.DifficultyType.Normal);
        // restart keeps BattleManager but loads the stage again; waiting for IsLoading first makes
        // the following Playable wait see the reloaded stage, not the one still running.
        BattleManager.Instance.restart();
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");

        RunUntil(() => BattleManager.Instance.GetTime() == 0f, 180, "the time-up");
        EngineHost.Frame();
        // Single fails if watchers left over from the first load spawn a second Medjed.
        var medjed = Assert.Single(AliveEnemies().OfType<Medjed>());
        medjed.damage(new Attak.GimickAttack(15).AttackData);
        EngineHost.Frame();
        Assert.Equal(60f, BattleManager.Instance.GetTime(), 0);
        Assert.Equal((int)BGM_ID.STAGE_1, AudioManager.Instance.GetPlayBgmId());
        AssertNoScriptErrors();
    }

    /// <summary>A horizontal bullet 9503 (no element, atk 1) at pos flying right (forward = +x), at the prefab's speed unless given.</summary>
    static Bullet FireRight(Vector3 pos, BulletManager.TaegetType target = BulletManager.TaegetType.Player, float speed = 0f)
    {
        // atk 1 makes any hit cost exactly 1 point, which the HP checks below rely on.
        var data = new BulletManager.Data { m_atk = 1, m_speed = speed };
        data.SetTargetType(target);
        // Euler(0, 90, 0) turns the forward axis (+z) onto +x, so the bullet flies right.
        return BulletManager.Instance.Create(9503, data, pos, Quaternion.Euler(0f, 90f, 0f));
    }

    static float ModelSpeed(EnemyBase enemy)
    {
        // The Animator on the child named Model: the tests read its speed as the freeze state, 0
        // while the chara is held and 1 while it moves.
        return enemy.transform.Find("Model").GetComponent<Animator>().speed;
    }

    [Fact]
    public void StopAllFreezesTimeCharasBulletsAndEffectsAndStopUnitAlsoTheGimmicksButNotTime()
    {
        // Stage 1 as Battle.Start sets it has one alive enemy, the Mummy that Single relies on.
        Battle.Start(1);
        var mummy = AliveEnemies().Single();
        var bullet = FireRight(new Vector3(20f, 20f, 0f));
        // Effect 1054 with a life of 10 frames; two frames pass before the stop, so it has 8 left.
        var effect = EffectManager.Instance.Create(1054, new Vector3(30f, 15f, 0f), Quaternion.identity, null, true, 10);
        EngineHost.Frames(2);

        // stopAll sets the time scale to 0: over 20 frames the timer, the Mummy's model and the
        // bullet hold still, and the effect's life does not run out.
        BattleManager.Instance.stopAll();
        Assert.True(BattleManager.isAllStop());
        Assert.Equal(0f, Time.timeScale);
        float time = BattleManager.Instance.GetTime(), x = bullet.transform.position.x;
        EngineHost.Frames(20);
        Assert.Equal(time, BattleManager.Instance.GetTime());
        Assert.Equal(0f, ModelSpeed(mummy));
        Assert.Equal(x, bullet.transform.position.x);
        Assert.True(effect.gameObject.activeSelf);

        BattleManager.Instance.restartAll();
        Assert.False(BattleManager.isAllStop());
        Assert.Equal(1f, Time.timeScale);
        EngineHost.Frames(10);
        // After restartAll the timer counts down again; 10 more frames make 12 lived of the
        // effect's 10, so it is gone.
        Assert.True(BattleManager.Instance.GetTime() < time);
        Assert.Equal(1f, ModelSpeed(mummy));
        Assert.True(bullet.transform.position.x > x);
        Assert.False(effect.gameObject.activeSelf);

        // stopUnit leaves the time scale and the timer running, but stops the gimmicks too.
        BattleManager.Instance.stopUnit();
        Assert.False(BattleManager.isAllStop());
        Assert.True(GimmickManager.Instance.IsStop);
        // New baselines: the timer must keep falling while the Mummy and the bullet stay put.
        time = BattleManager.Instance.GetTime();
        x = bullet.transform.position.x;
        EngineHost.Frames(10);
        Assert.True(BattleManager.Instance.GetTime() < time);
        Assert.Equal(0f, ModelSpeed(mummy));
        Assert.Equal(x, bullet.transform.position.x);

        // restartUnit undoes stopUnit; two frames bring the model speed back to 1 and move the
        // bullet on.
        BattleManager.Instance.restartUnit();
        Assert.False(GimmickManager.Instance.IsStop);
        EngineHost.Frames(2);
        Assert.Equal(1f, ModelSpeed(mummy));
        Assert.True(bullet.transform.position.x > x);
        AssertNoScriptErrors();
    }

    /// <summary>
    /// Wraps an enemy attack of the given strength and attribute as the AttackData that damage()
    /// takes.
    /// </summary>
    static Attak.AttackData Attack(int atk, Constants.AttributeType type)
    {
        return new Attak.EnemyAttack(atk, type).AttackData;
    }

    [Fact]
    public void DamageIsTheAttackTimesTheToleranceOfItsAttributeAndEmptyHpKills()
    {
        // The Ice Scarab's record (HP 3; ice 0, fire 2) with thunder x4, on a Mummy placed in the start room.
        BattleStage.RegisterEnemyDB(109, r => { r.m_thunderDamageTolerance = 4; return r; });
        Battle.Boot();
        Battle.ArrangeCharas(1, BattleStage.Chara(109, 33f, 12f));
        Battle.Register(1);
        Battle.RegisterEnemy<Mummy>(109, new Vector2(0.8f, 1.8f));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var enemy = AliveEnemies().Single();

        // Ice tolerance 0: 3 x 0 = 0 damage, so damage() returns false and HP stays 3.
        Assert.False(enemy.damage(Attack(3, Constants.AttributeType.Ice)));
        Assert.Equal(3, enemy.HPNow);
        // No attribute: 1 damage, HP 3 -> 2.
        Assert.True(enemy.damage(Attack(1, Constants.AttributeType.NoAttribute)));
        Assert.Equal(2, enemy.HPNow);
        Assert.False((bool)enemy.Get("m_isConvertAtk"));
        // isDamageUp is expected true for thunder (tolerance 4) and false for fire.
        Assert.True(enemy.isDamageUp(Constants.AttributeType.Thunder, Constants.AttributeType.NoAttribute));
        Assert.False(enemy.isDamageUp(Constants.AttributeType.Fire, Constants.AttributeType.NoAttribute));
        // Fire tolerance 2: 1 x 2 = 2 damage takes HP 2 to 0, sets m_isConvertAtk and kills; a
        // dead enemy then refuses further damage.
        Assert.True(enemy.damage(Attack(1, Constants.AttributeType.Fire)));
        Assert.True((bool)enemy.Get("m_isConvertAtk"));
        Assert.Equal(0, enemy.HPNow);
        Assert.True(enemy.isDead());
        Assert.False(enemy.damage(Attack(1, Constants.AttributeType.NoAttribute)));

        // The player (Normal: HP 5 of at most 10) is invincible for a while after a hit, and dies at 0.
        var player = PlayerController.Instance;
        // 2 damage: 5 -> 3; the second hit lands during the invincibility and is refused.
        Assert.True(player.damage(Attack(2, Constants.AttributeType.NoAttribute)));
        Assert.Equal(3, player.HPNow);
        Assert.False(player.damage(Attack(2, Constants.AttributeType.NoAttribute)));
        // recover(20) from 3 stops at the maximum of 10.
        player.recover(20);
        Assert.Equal(10, player.HPNow);
        RunUntil(() => !player.isInvincibe(), 200, "the invincibility to end");
        // 12 fire damage exceeds the 10 HP; HP stops at 0 and the player's state becomes Dead.
        Assert.True(player.damage(Attack(12, Constants.AttributeType.Fire)));
        Assert.Equal(0, player.HPNow);
        Assert.True(player.isDead());
        Assert.True(player.State.IsState(PlayerState.State.Dead));
        AssertNoScriptErrors();
    }

    [Fact]
    public void ACharaOutsideEveryFloorCellFallsButNotThePlayerWhileItIgnoresFalls()
    {
        Battle.Start(1);
        var mummy = AliveEnemies().Single();
        // Stage 1's cells are row 48, columns 1-3 (x 18..72): x 80 is outside.
        mummy.transform.position = new Vector3(80f, 11f, 0f);
        // A single frame is enough for the fall to be found and the revive to happen.
        EngineHost.Frame();
        // It fell, and a fallen enemy revives at once where it was placed (33, 12).
        Assert.Equal(33f, mummy.transform.position.x, 1);
        Assert.Equal(12f, mummy.transform.position.y, 1);

        var player = PlayerController.Instance;
        // While FullStop is in force IgnoreFall is true, so five frames outside every cell leave
        // the player alive; after ResumeFromFullStop the next frame's fall kills with HP 0.
        player.FullStop();
        Assert.True(player.IgnoreFall());
        player.SetPositionAndDir(new Vector3(80f, 11f, 0f), 1f);
        EngineHost.Frames(5);
        Assert.False(player.isDead());

        player.ResumeFromFullStop();
        EngineHost.Frame();
        Assert.True(player.isDead());
        Assert.Equal(0, player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void OnlyGimmicksWithinThreeCellsOfThePlayerUpdate()
    {
        // Two scales that rise 1 unit/s while they update: one in column 2, one in column 5.
        Battle.Boot();
        Battle.Register(1);
        // At 18 units per column from x 18, x 40 falls in column 2 and x 95 in column 5.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.MoveScales, 40f, 15f, new[] { 3f, 1f }),
            Battle.Gimmick(Constants.GimmickType.MoveScales, 95f, 15f, new[] { 3f, 1f }));
        BattleStage.RegisterGimmick<MoveScales>(Constants.GimmickType.MoveScales);
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        // Sorted by x, so index 0 is the near scale and index 1 the far one.
        var scales = GameObject.Find("Gimmick").GetComponentsInChildren<MoveScales>().OrderBy(s => s.transform.position.x).ToArray();

        // The player in column 1: column 5 is 4 cells away.
        EngineHost.Frames(30);
        // 30 frames at 1 unit/s lift a scale by 0.5; more than 0.3 shows the near one updated,
        // while the far one stays at exactly 15.
        Assert.True(scales[0].transform.position.y > 15.3f);
        Assert.Equal(15f, scales[1].transform.position.y);

        // In column 2 it is 3 cells away.
        PlayerController.Instance.SetPositionAndDir(new Vector3(45f, 11f, 0f), 1f);
        // From column 2, column 5 is 3 cells away, within reach, so the far scale starts rising.
        EngineHost.Frames(30);
        Assert.True(scales[1].transform.position.y > 15.3f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheCameraFollowsThePlayerOutsideItsDeadZoneAndKeepsItsViewOnTheFloorCells()
    {
        Battle.Start(1);
        var camera = CameraManager.Instance.TargetCamara.transform;
        var player = PlayerController.Instance;
        // Centred on the player (27, 11.8) but raised so the 10-unit-high view stays in row 48 (y 10..20).
        Assert.Equal(new Vector3(27f, 15f, -10f), camera.position);

        // Half a unit of movement stays inside the dead zone, so the camera's x stays 27.
        player.SetPositionAndDir(new Vector3(27.5f, 11f, 0f), 1f);
        EngineHost.Frames(30);
        Assert.Equal(27f, camera.position.x);

        // After 60 frames of running right the camera has moved but still trails the player by
        // more than 1 unit.
        Hold("RIGHT", 60);
        Assert.True(camera.position.x > 28f && camera.position.x < player.transform.position.x - 1f);
        // Near the floor's right end (x 72) the view (8.9 units each side of the camera) stops at x 72.
        float halfWidth = 5f * 16f / 9f;
        // halfWidth is the orthographic size 5 times the 1920/1080 aspect, about 8.89, so the
        // camera must stop near x 63.1, where the view's right edge is 72.
        player.SetPositionAndDir(new Vector3(66f, 11f, 0f), 1f);
        RunUntil(() => camera.position.x + halfWidth > 71.8f, 300, "the camera to reach the end");
        // Runs right for at most 300 frames or until x 70, so the clamp is checked with the player
        // near the floor's end.
        for (int i = 0; i < 300 && player.transform.position.x < 70f; i++) Hold("RIGHT");
        Assert.Equal(72f, camera.position.x + halfWidth, 1);
        // y stays 15: the 10-unit view height (size 5 x 2) spans 10..20, exactly row 48.
        Assert.Equal(15f, camera.position.y);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ScriptedCameraMovesShakePanFlipAndLock()
    {
        Battle.Start(1);
        var camera = CameraManager.Instance.TargetCamara.transform;

        // A decaying sideways shake of 0.1 from the camera's place (27, 15), for 0.6 s.
        bool shaken = false;
        // 0.6 s is 36 frames; the 30 samples compare the first ten offsets with the last ten to
        // see the decay, and the callback must come within 10 more frames.
        CameraManager.Instance.setEventShake(0.6f, new Vector2(0.1f, 0f), true, () => shaken = true);
        var offsets = new List<float>();
        for (int i = 0; i < 30; i++) { EngineHost.Frame(); offsets.Add(camera.position.x - 27f); }
        Assert.True(offsets.Max() > 0.05f);
        Assert.True(offsets.Take(10).Max() > offsets.Skip(20).Max());
        RunUntil(() => shaken, 10, "the shake's end");

        // A pan from the camera's place to (50, 15) over 1 s, with a callback at the end.
        Vector3 atCallback = Vector3.zero;
        // After 30 of about 60 frames the camera is mid-pan (30..47); Vector3.zero marks a
        // callback not yet run, and the callback is expected to see the exact end point at z -10.
        CameraManager.Instance.setEventMove(new Vector2(27f, 15f), new Vector2(50f, 15f), 1f, () => atCallback = camera.position);
        EngineHost.Frames(30);
        Assert.InRange(camera.position.x, 30f, 47f);
        RunUntil(() => atCallback != Vector3.zero, 60, "the pan's callback");
        Assert.Equal(new Vector3(50f, 15f, -10f), atCallback);

        // LockCamera moves the camera within the same call, keeping z at -10; ReleaseCamera frees
        // it before the flip.
        CameraManager.Instance.LockCamera(new Vector3(40f, 15f, 0f), true);
        Assert.Equal(new Vector3(40f, 15f, -10f), camera.position);
        CameraManager.Instance.ReleaseCamera();

        // The screen turned upside down for 0.5 s.
        CameraManager.Instance.setEventReverse(0.5f);
        // The flip turns the CameraManager's transform 180 degrees about z; 40 frames leave margin
        // over the 30 frames of 0.5 s, and the angle is expected back at 0.
        Assert.True(CameraManager.Instance.isEventReverse());
        Assert.Equal(180f, CameraManager.Instance.transform.eulerAngles.z, 1);
        RunUntil(() => !CameraManager.Instance.isEventReverse(), 40, "the flip's end");
        Assert.Equal(0f, CameraManager.Instance.transform.eulerAngles.z, 1);
        AssertNoScriptErrors();
    }

    /// <summary>
    /// Reads stage 1's minimap byte for column x of row 48; 0x01 means entered, and passage bits
    /// are added per side.
    /// </summary>
    static byte Visited(int x)
    {
        return SaveData.m_playSaveData.GetDisruptSituationStage(x, 48);
    }

    [Fact]
    public void TheMiniMapRecordsTheCellsEnteredAndThePassagesWalkedThrough()
    {
        Battle.Start(1);
        var player = PlayerController.Instance;
        // The start cell, column 1, is marked entered as soon as the stage plays.
        Assert.Equal(0x01, Visited(1));

        // Put two cells further (column 3): entered, but no passage recorded.
        player.SetPositionAndDir(new Vector3(63f, 11f, 0f), -1f);
        // Placing the player skips column 2, so column 2 stays 0 and no passage bits are set.
        EngineHost.Frames(2);
        Assert.Equal(0x01, Visited(3));
        Assert.Equal(0x00, Visited(2));

        // Walked left into column 2: the passage is recorded on both sides (RootLeft 8, RootRight 16).
        for (int i = 0; i < 300 && player.PlayerCenterPos.x >= 54f; i++) Hold("LEFT");
        // Column 2 ends at x 54, so walking stops once the player's centre crosses into it:
        // 0x01|0x08 = 0x09 on column 3, 0x01|0x10 = 0x11 on column 2, column 1 unchanged.
        EngineHost.Frame();
        Assert.Equal(0x01 | 0x08, Visited(3));
        Assert.Equal(0x01 | 0x10, Visited(2));
        Assert.Equal(0x01, Visited(1));
        AssertNoScriptErrors();
    }

    [Fact]
    public void EnemiesOfTheRoomsAroundANewCellAppearOncePerLoad()
    {
        Battle.Start(1);
        var player = PlayerController.Instance;
        var first = AliveEnemies().Single();

        // Column 2's 3 x 3 rooms reach column 3, where the second Mummy (63, 12) is placed.
        player.SetPositionAndDir(new Vector3(40f, 11f, 0f), 1f);
        // One frame in column 2 spawns column 3's Mummy under the Enemy parent, with the player's
        // transform as its m_target.
        EngineHost.Frame();
        var second = Assert.Single(AliveEnemies(), e => e != first);
        Assert.Equal(new Vector3(63f, 12f, 0f), second.transform.position);
        Assert.Equal("Enemy", second.transform.parent.name);
        Assert.Same(player.transform, second.Get("m_target"));

        // Leaving and coming back must not spawn it again: still two alive and two children under
        // Enemy.
        player.SetPositionAndDir(new Vector3(27f, 11f, 0f), 1f);
        EngineHost.Frame();
        player.SetPositionAndDir(new Vector3(40f, 11f, 0f), 1f);
        EngineHost.Frame();
        Assert.Equal(2, AliveEnemies().Count);
        Assert.Equal(2, GameObject.Find("Enemy").transform.childCount);
        AssertNoScriptErrors();
    }

    static List<short> Drops()
    {
        // Item ids of the DropItemManager's live items in list order, read through private fields.
        return ((List<DropItem>)DropItemManager.Instance.Get("m_items")).Select(i => (short)i.Get("m_itemId")).ToList();
    }

    /// <summary>A Mummy at x with its first-drop item, its item and chance (%), dropping on Normal unless told not to.</summary>
    static BaseData.CharaArrangementData DroppingMummy(float x, short first, short item, byte chance, bool normalDrops = true)
    {
        // Chara 101 at y 12; the flags are indexed by difficulty, index 1 being Normal, the
        // difficulty these tests play on.
        var data = BattleStage.Chara(101, x, 12f);
        data.m_firstDropItemID = first;
        data.m_dropItemId = item;
        data.m_dropItemProbility = chance;
        data.m_difficultyDropFlag = new[] { true, normalDrops, true, true };
        return data;
    }

    [Fact]
    public void EnemiesPotsAndDirectRequestsDropTheirItemsAsTheDifficultyAllows()
    {
        Battle.Boot();
        // Mummy at 30 has first drop 521; at 33 it drops nothing on Normal; at 45 it has 541 at
        // 100%.
        Battle.ArrangeCharas(1, DroppingMummy(30f, 521, 531, 100), DroppingMummy(33f, 0, 531, 100, false), DroppingMummy(45f, 0, 541, 100));
        // The pot at 50 holds 541 with every flag on; the pot at 55 holds 531 at 100% but with its
        // Normal flag 0.
        Battle.ArrangeGimmicks(1, BattleStage.Pot(50f, 11f, 541, 0, 0, new short[] { 1, 1, 1, 1 }),
            BattleStage.Pot(55f, 11f, 0, 531, 100, new short[] { 1, 0, 1, 1 }));
        Battle.Register(1);
        BattleStage.RegisterBattleSceneWithItems();
        BattleStage.RegisterPot();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var mummies = AliveEnemies().OrderBy(e => e.transform.position.x).ToArray();
        var pots = GameObject.Find("Gimmick").GetComponentsInChildren<Pot>().OrderBy(p => p.transform.position.x).ToArray();

        // The first-drop item once, then the item by its chance; nothing where the Normal flag is off.
        foreach (var mummy in mummies.Take(2)) mummy.damage(Attack(9, Constants.AttributeType.NoAttribute));
        // Only 521: the first Mummy's first-drop item falls without its 100% item, and the second
        // gives nothing on Normal.
        Assert.Equal(new short[] { 521 }, Drops());
        Assert.False(mummies[0].EnableFirstDropItem);
        // The third Mummy has no first-drop item, so its 100% item 541 falls.
        mummies[2].damage(Attack(9, Constants.AttributeType.NoAttribute));
        Assert.Equal(new short[] { 521, 541 }, Drops());

        // damageGimiick returns true for both pots, yet only the pot allowed on Normal adds a 541.
        foreach (var pot in pots) Assert.True(pot.damageGimiick());
        Assert.Equal(new short[] { 521, 541, 541 }, Drops());

        // The orb is not dropped once the stage's treasure is owned.
        DropItemManager.Instance.dropCheck(811, new Vector3(30f, 12f, 0f), 0, new[] { true, true, true, true });
        // 811 falls while the stage's treasure is not owned.
        Assert.Equal(811, Drops().Last());
        SaveData.m_playSaveData.SetTreasure(1);
        DropItemManager.Instance.dropCheck(811, new Vector3(30f, 12f, 0f), 0, new[] { true, true, true, true });
        DropItemManager.Instance.dropCheck(531, new Vector3(30f, 12f, 0f), 0, new[] { true, false, true, true });
        // The count stays 4 (521, 541, 541, 811): the owned treasure blocks 811, and the Normal
        // flag off blocks 531.
        Assert.Equal(4, Drops().Count);
        AssertNoScriptErrors();
    }

    /// <summary>Drops the item where it stays, overlapping the standing player at (27, 11).</summary>
    static void DropOnPlayer(short id)
    {
        DropItemManager.Instance.dropCheck(id, new Vector3(26.5f, 11.2f, 0f), 0, null, false, true);
    }

    [Fact]
    public void TouchingRecoveryItemsRestoresHpAndMpAndTheAnkhMakesThePlayerInvincible()
    {
        Battle.Boot();
        Battle.Register(1);
        BattleStage.RegisterBattleSceneWithItems();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var player = PlayerController.Instance;
        // HP 3 and MP 2 leave room for the two pick-ups to bring them to the 4 and 3 awaited
        // below.
        player.setHP(3);
        player.setMP(2);

        DropOnPlayer(521);
        DropOnPlayer(531);
        RunUntil(() => player.HPNow == 4 && player.MPNow == 3, 60, "the pick-ups");

        DropOnPlayer(541);
        RunUntil(() => player.isInvincibe(), 60, "the Ankh");
        // With the Ankh's invincibility on, a 1-damage hit is refused and HP stays 4; every item
        // must then be gone within 120 frames.
        Assert.False(player.damage(Attack(1, Constants.AttributeType.NoAttribute)));
        Assert.Equal(4, player.HPNow);
        RunUntil(() => Drops().Count == 0, 120, "the items to go");
        AssertNoScriptErrors();
    }

    [Fact]
    public void TouchingEventItemsGrantsGodPartsWeaponsMuralPiecesOrbsAndTheTreasure()
    {
        Battle.Boot();
        foreach (var seen in new[] { Constants.TutorialType.Jump, Constants.TutorialType.IceAction }) SaveData.m_playSaveData.SetTutorial((byte)seen);
        Battle.Register(1);
        BattleStage.RegisterBattleSceneWithItems();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var player = PlayerController.Instance;
        var save = SaveData.m_playSaveData;
        var at = new Vector3(30f, 12f, 0f);

        // The god's foot, the ice sword and the treasure fall from the top of the screen; the god's foot, the sword, the
        // mural piece and the orb then fly to the player.
        player.setHP(1);
        player.setMP(1);
        foreach (short id in new short[] { 611, 621, 711, 811, 908 }) DropItemManager.Instance.dropCheck(id, at, 0);
        RunUntil(() => save.m_importantItamFlag[0] && player.ActiveWeapon && GimmickManager.Instance.GetMuralPieceNum(0) == 1 && save.m_haveOrbFlag[0], 400, "the pick-ups");
        // The sword picked up is ice: one weapon type owned, and the save records weapon type 1.
        Assert.Equal(Constants.AttributeType.Ice, player.WeaponType);
        Assert.Equal(1, player.HaveWeaponTypeNum);
        Assert.Equal(1, save.m_weapnType);

        // The treasure stays where it fell, 4 units above the player, until the player reaches it.
        var treasure = ((List<DropItem>)DropItemManager.Instance.Get("m_items")).Single(i => (short)i.Get("m_itemId") == 908);
        // The treasure rests at y 15, 4 above the player; moving the player to one unit below it
        // is what collects it.
        Assert.Equal(15f, treasure.transform.position.y, 1);
        Assert.False(save.m_getTreasureFlag);
        player.SetPositionAndDir(treasure.transform.position + Vector3.down, 1f);
        RunUntil(() => save.m_getTreasureFlag, 30, "the treasure");
        // Stage 1's treasure is now reported as owned; HP and MP have gone from 1 to 3 over these
        // pick-ups.
        Assert.True(save.GeTreasure(1));
        Assert.Equal(3, player.HPNow);
        Assert.Equal(3, player.MPNow);
        AssertNoScriptErrors();
    }

    /// <summary>The digits a UINumber shows, lowest first ('-' for a hidden digit).</summary>
    static string Digits(UINumber number)
    {
        // Maps each digit image's sprite back to its index in m_NumSprite; with the lowest digit
        // first, 299 reads "992".
        var sprites = (Sprite[])number.Get("m_NumSprite");
        return string.Concat(((UnityEngine.UI.Image[])number.Get("m_NumImage")).Select(i => i.gameObject.activeSelf ? System.Array.IndexOf(sprites, i.sprite).ToString() : "-"));
    }

    static int PointsShown(PointOperation points)
    {
        // One PointAction child per HP or MP point shown.
        return points.GetComponentsInChildren<PointAction>().Length;
    }

    [Fact]
    public void TheHudShowsTheStageTimePointsOrbsTreasureAndWeapons()
    {
        // A stage with two orbs.
        Battle.Boot();
        Battle.Register(1);
        // Two orbs make the first two of the 8 orb slots visible.
        BattleStage.RegisterStageInfo(1, "m_orbNum", 2);
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var hud = BattleUIManager.Instance;
        var player = PlayerController.Instance;

        // Stage 1 shows "1-": units digit 1, tens digit hidden.
        Assert.Equal("1-", Digits((UINumber)hud.Get("m_stageNo")));
        // 299.9 s left shows 299.
        Assert.Equal("992", Digits((UINumber)hud.TimeUI.Get("m_uiNumber")));
        // 61 frames are just over 1 s (61/60), taking 299.9 to about 298.88, shown as 298 ("892").
        EngineHost.Frames(61);
        Assert.Equal("892", Digits((UINumber)hud.TimeUI.Get("m_uiNumber")));
        Assert.Equal(5, PointsShown(hud.HitPointOperation));
        Assert.Equal(5, PointsShown(hud.MagicPointOperation));
        var orbs = (List<GameObject>)hud.Get("m_orbs");
        Assert.Equal(new[] { true, true, false, false, false, false, false, false }, orbs.Select(o => o.activeSelf));
        var orbImages = orbs.Select(o => o.transform.Find("img").GetComponent<UnityEngine.UI.Image>()).ToArray();
        Assert.All(orbImages.Take(2), i => Assert.Same(hud.Get("m_orbNone"), i.sprite));
        Assert.False(((UnityEngine.UI.Image)hud.Get("m_treasureImage")).gameObject.activeSelf);
        var frames = (WeaponFrame[])hud.WeaponFramesControl.Get("m_weaponFrames");
        Assert.All(frames, f => Assert.False(f.gameObject.activeSelf));

        // 1 damage takes the HP points from 5 to 4 and recoverMP(2) takes the MP points from 5 to
        // 7, both shown within 30 frames.
        player.damage(Attack(1, Constants.AttributeType.NoAttribute));
        player.recoverMP(2);
        EngineHost.Frames(30);
        Assert.Equal(4, PointsShown(hud.HitPointOperation));
        Assert.Equal(7, PointsShown(hud.MagicPointOperation));

        // The first sword (ice, as a pick-up gives it) fills the current-weapon frame.
        player.activeWeapon();
        player.setWeaponAttributeType(PlayerWeaponState.WeaponAttributeType.Ice, true);
        // Only the first of the 5 frames shows, with m_bigCip[1] as the ice sprite.
        Assert.Equal(new[] { true, false, false, false, false }, frames.Select(f => f.gameObject.activeSelf));
        Assert.Same(((Sprite[])hud.WeaponFramesControl.Get("m_bigCip"))[1], frames[0].GetComponent<UnityEngine.UI.Image>().sprite);

        // A picked-up orb flies to the first free slot, which then shows it.
        hud.SetOrbDirect(player.PlayerCenterPos, Vector3.one);
        // While the orb flies, slot 0 still shows m_orbNone; it switches to m_orbHave once
        // OrbDirectFlag clears, and slot 1 is untouched.
        Assert.Same(hud.Get("m_orbNone"), orbImages[0].sprite);
        RunUntil(() => !hud.OrbDirectFlag, 90, "the orb's flight");
        Assert.Same(hud.Get("m_orbHave"), orbImages[0].sprite);
        Assert.Same(hud.Get("m_orbNone"), orbImages[1].sprite);

        // A treasure taken replaces the orb slots.
        SaveData.m_playSaveData.m_getTreasureFlag = true;
        // TreasureImageSet reads m_getTreasureFlag, so the flag is set first; the treasure image
        // then shows and every orb image is disabled.
        hud.TreasureImageSet();
        Assert.True(((UnityEngine.UI.Image)hud.Get("m_treasureImage")).gameObject.activeSelf);
        Assert.All(orbImages, i => Assert.False(i.enabled));
        AssertNoScriptErrors();
    }

    [Fact]
    public void EffectsComeFromThePoolLiveTheirFramesPauseAndAreDiscarded()
    {
        Battle.Start(1);
        var effects = EffectManager.Instance;
        // An unknown effect id gives null.
        Assert.Null(effects.Create(999, Vector3.zero, Quaternion.identity));

        // A one-shot auto-discarded effect goes back to the pool when it has played, and the next one reuses it.
        var once = effects.Create(1054, new Vector3(30f, 12f, 0f), Quaternion.identity, null, false, 0, true);
        // z becomes -12 although 0 was passed.
        Assert.Equal(-12f, once.transform.position.z);
        EngineHost.Frame();
        Assert.False(once.gameObject.activeSelf);
        // The pooled instance comes back: Create returns the same object, active again at the new
        // position.
        Assert.Same(once, effects.Create(1054, new Vector3(40f, 12f, 0f), Quaternion.identity, null, true, 10));
        Assert.True(once.gameObject.activeSelf);
        Assert.Equal(40f, once.transform.position.x);

        // A looping effect lives its frames, not counting those it is paused.
        effects.Pose(true);
        // Pose(true) pauses effects: 20 paused frames don't use the 10-frame life, and 11 frames
        // after unpausing end it.
        EngineHost.Frames(20);
        Assert.True(once.gameObject.activeSelf);
        effects.Pose(false);
        EngineHost.Frames(11);
        Assert.False(once.gameObject.activeSelf);

        // A life of -1 keeps the effect active (still there after 30 frames) until DiscardAll;
        // kept == null is how the destroyed object then reads.
        var kept = effects.Create(1055, new Vector3(30f, 12f, 0f), Quaternion.identity, null, true, -1);
        EngineHost.Frames(30);
        Assert.True(kept.gameObject.activeSelf);
        effects.DiscardAll();
        EngineHost.Frame();
        Assert.True(kept == null);
        AssertNoScriptErrors();
    }

    [Fact]
    public void BulletsChargeFlyHitTheirTargetsAndLeaveAtTheEndOfTheirLife()
    {
        // A bullet that charges for 10 frames with effect 1054 and leaves with effect 1055; the Mummy out of reach (x 40).
        Battle.Boot();
        Battle.ArrangeCharas(1, BattleStage.Chara(101, 40f, 12f));
        Battle.Register(1);
        var prefab = Battle.BulletPrefab(9501);
        // The charge of 10 frames and the life of 90 are set on the prefab before it is registered
        // under its asset path, so bullets made from 9501 use them.
        prefab.GetComponent<BulletActionData>().Set("m_chageFrame", 10).Set("m_existenceFrame", 90);
        prefab.GetComponent<BulletEffect>().Set("m_chageEffectId", 1054).Set("m_leaveEffectId", 1055);
        EngineHost.RegisterAsset("Bullet/Windows/Common/Prefab/9501", prefab);
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600, "the stage to become playable");
        var player = PlayerController.Instance;
        var mummy = AliveEnemies().Single();

        // Aimed at enemies: it flies through the player and hits the Mummy.
        var toEnemies = FireRight(new Vector3(20f, 12f, 0f), BulletManager.TaegetType.Enemy, 20f);
        // At speed 20 it passes x 41 beyond the Mummy at 40, or goes on hitting; it crosses the
        // player at 27 unharmed because it targets enemies, and the Mummy loses 1 (3 -> 2).
        RunUntil(() => toEnemies == null || toEnemies.transform.position.x > 41f, 100, "the bullet to pass the Mummy");
        Assert.Equal(5, player.HPNow);
        Assert.Equal(2, mummy.HPNow);

        var data = new BulletManager.Data { m_atk = 1, m_speed = 16f };
        data.SetTargetType(BulletManager.TaegetType.Player);
        var toPlayer = BulletManager.Instance.Create(9501, data, new Vector3(20f, 12f, 0f), Quaternion.Euler(0f, 90f, 0f));
        EngineHost.Frame();
        var charge = (Effect)toPlayer.GetComponent<BulletEffect>().Get("m_chageEffect");
        // One frame after creation the charge effect is showing.
        Assert.True(charge.gameObject.activeSelf);
        EngineHost.Frames(8);
        // 1 + 8 = 9 frames: still charging at x 20; 3 more (12 in all) and it has moved, past the
        // 10-frame charge.
        Assert.Equal(20f, toPlayer.transform.position.x);
        EngineHost.Frames(3);
        Assert.True(toPlayer.transform.position.x > 20f);
        // Aimed at the player it hits for 1 (5 -> 4); then the leave effect appears, and the
        // bullet is destroyed and gone from m_bulletList.
        RunUntil(() => player.HPNow == 4, 120, "the bullet to hit the player");
        RunUntil(() => toPlayer.GetComponent<BulletEffect>().Get("m_leaveEffect") != null, 120, "the bullet's end");
        RunUntil(() => toPlayer == null, 60, "the bullet to go");
        Assert.Empty((List<Bullet>)BulletManager.Instance.Get("m_bulletList"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AHitEnemyIsPushedBackAndFrozenAndASwordHitHoldsThePlayersSwing()
    {
        Battle.Start(1);
        var mummy = AliveEnemies().Single();
        var player = PlayerController.Instance;
        var body = mummy.GetComponent<Rigidbody2D>();

        // The player's sword (a pick-up gives it) swung right at the Mummy from beside it, the player kept invincible
        // (the Ankh) so the Mummy's touch doesn't break the swing.
        player.activeWeapon();
        player.setWeaponAttributeType(PlayerWeaponState.WeaponAttributeType.Normal, true);
        // x 31.8 facing right puts the player just left of the Mummy at 33, within the sword's
        // reach.
        player.SetPositionAndDir(new Vector3(31.8f, 11f, 0f), 1f);
        player.startInvincibleAnkh(600);
        EngineHost.Frame();
        var animator = (Animator)player.GetComponentInChildren<PlayerAnimation>().Get("m_animator");
        // Presses B for at most 30 frames until the Mummy loses a point; the loop ends on the
        // hit's frame.
        for (int i = 0; i < 30 && mummy.HPNow == 3; i++) Hold("B");

        // Received (the Mummy): pushed away from the player and frozen for 10 frames (counting the hit's). Effect (the
        // player): the swing freezes once its animation reaches the given point (its start), for 4 frames.
        Assert.Equal(2, mummy.HPNow);
        // Positive x velocity: the Mummy is knocked away from the player on its left.
        Assert.True(body.velocity.x > 0f);
        Assert.Equal(0f, ModelSpeed(mummy));
        Assert.Equal(0f, animator.speed);
        // The swing stays held for the hit's frame plus 3 more; the next frame restores speed 1, 4
        // frames in all.
        EngineHost.Frames(3);
        Assert.Equal(0f, animator.speed);
        EngineHost.Frame();
        Assert.Equal(1f, animator.speed);
        // The Mummy is held for the hit's frame + 3 + 1 + 4 = 9 frames, and the next restores
        // speed 1, 10 frames counting the hit's.
        EngineHost.Frames(4);
        Assert.Equal(0f, ModelSpeed(mummy));
        EngineHost.Frame();
        Assert.Equal(1f, ModelSpeed(mummy));
        AssertNoScriptErrors();
    }
}
