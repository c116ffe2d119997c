using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraLix;
using UnityEngine;
using Xunit;
using Type = Constants.GimmickType;
using Weapon = PlayerWeaponState.WeaponAttributeType;

/// <summary>
/// Gimmicks placed by GimmickArrangementDB on stage 1 (player at (27, 11) facing right, floor top y 11, camera over
/// x 18..36) and driven by the player, the gimmicks reached from their callers, and GimmickManager's own jobs.
/// </summary>
public class GimmickTests1 : GameTest
{
    readonly StringWriter m_log = new StringWriter();

    public GimmickTests1()
    {
        Debug.Output = m_log;
    }

    /// <summary>How often the SE was played (its clip started on an SE source).</summary>
    int Played(int se)
    {
        string line = "Audio: play SE" + GameResourcesRoot.GetSeNumberString(se) + " on";
        return m_log.ToString().Split('\n').Count(l => l.Contains(line));
    }

    static PlayerController Player { get { return PlayerController.Instance; } }

    /// <summary>Walks (full tilt) until the player's x passes the given x in the direction held.</summary>
    static void WalkTo(float x)
    {
        string dir = x > Player.transform.position.x ? "RIGHT" : "LEFT";
        RunUntilHeld(dir, () => dir == "RIGHT" ? Player.transform.position.x >= x : Player.transform.position.x <= x);
    }

    static void RunUntilHeld(string buttons, System.Func<bool> condition, int maxFrames = 300)
    {
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < maxFrames, "timed out holding " + buttons);
            Hold(buttons);
        }
    }

    /// <summary>Picks up the element and selects it with R, as the weapon frames do.</summary>
    static void Equip(Weapon weapon)
    {
        Gimmicks1.GiveWeapon(weapon);
        Press("R");
    }

    // ---- placed by GimmickArrangementDB ----

    [Fact]
    public void ASwordHitBreaksThePotWhichDropsItsFirstItemAndFadesOut()
    {
        // sParam: first drop 521, two chance drops (none), facing, lid 1, drop on every difficulty.
        Gimmicks1.Start(Battle.Gimmick(Type.Pot, 28.4f, 11f, null, new short[] { 521, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1 }));
        Gimmicks1.Items(521);
        var pot = Gimmicks1.Placed<Pot>();
        Assert.True(pot.GetComponents<PolygonCollider2D>()[2].enabled);
        Equip(Weapon.Normal);

        Press("B");
        EngineHost.Frames(2);
        Assert.True(pot.isBreak);
        Assert.Equal(new short[] { 521 }, Gimmicks1.Dropped());
        Assert.Equal(1, Played(101));
        Assert.Equal(1, Played(50));
        Assert.All(pot.GetComponents<PolygonCollider2D>(), c => Assert.False(c.enabled));

        EngineHost.Frames(40);
        Assert.False(pot.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheHeavierPlateOfABalanceGoesDownAndEqualPlatesLevelOut()
    {
        // One balance with no block, where the player steps, and one with the block on its right plate.
        Gimmicks1.Start(Battle.Gimmick(Type.Balance, 31f, 11f, null, new short[] { 0 }), Battle.Gimmick(Type.Balance, 45f, 11f, null, new short[] { 1 }));
        var balances = Object.FindObjectsOfType<Balance>().OrderBy(b => b.transform.position.x).ToArray();
        float Y(Balance balance, string plate) { return balance.transform.Find(plate).localPosition.y; }
        Assert.Equal(-0.5f, Y(balances[1], "PlateR"));
        Assert.Equal(0.5f, Y(balances[1], "PlateL"));
        Assert.Equal(0f, Y(balances[0], "PlateL"));

        WalkTo(29.5f);
        EngineHost.Frames(40);
        Assert.Equal(-0.5f, Y(balances[0], "PlateL"));
        Assert.Equal(0.5f, Y(balances[0], "PlateR"));
        Assert.True(balances[0].transform.Find("Pole").localRotation.eulerAngles.z > 1f);
        Assert.True(Played(94) >= 1);

        WalkTo(27f);
        EngineHost.Frames(40);
        Assert.Equal(0f, Y(balances[0], "PlateL"), 2);
        Assert.Equal(0f, Y(balances[0], "PlateR"), 2);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AShipGoesToItsEndAndBackInOneLoop()
    {
        // To (35, 11) and back in 4 s.
        Gimmicks1.Start(Battle.Gimmick(Type.Ship, 31f, 11f, new[] { 35f, 11f, 4f }));
        var deck = Gimmicks1.Placed<Ship>().transform.Find("Deck");
        // Over a loop (240 frames) the deck reaches both ends, half a loop apart.
        var xs = new List<float>();
        for (int i = 0; i < 240; i++)
        {
            EngineHost.Frame();
            xs.Add(deck.localPosition.x);
        }
        Assert.Equal(4f, xs.Max(), 0.05f);
        Assert.Equal(0f, xs.Min(), 0.05f);
        Assert.InRange(System.Math.Abs(xs.IndexOf(xs.Max()) - xs.IndexOf(xs.Min())), 117, 123);
        Assert.Equal(11f, deck.position.y, 3);
        AssertNoScriptErrors();
    }

    [Fact]
    public void MoveScalesCarryThePlayerUpThenLetHimOffAndSnapBack()
    {
        // Up 2 at 1 u/s: one under the player, one low down (within its travel of y 0).
        Gimmicks1.Start(Battle.Gimmick(Type.MoveScales, 27f, 11f, new[] { 2f, 1f }), Battle.Gimmick(Type.MoveScales, 40f, 1f, new[] { 2f, 1f }));
        var low = Object.FindObjectsOfType<MoveScales>().Single(m => m.transform.position.x != 27f);
        var scales = Object.FindObjectsOfType<MoveScales>().Single(m => m != low);
        // Each rises from where it was placed.
        Assert.Equal(40f, low.transform.position.x);
        Assert.InRange(low.transform.position.y, 1f, 3f);
        RunUntil(() => Player.transform.position.y > 12.5f, 200, "the player carried up");
        Assert.Same(scales.transform, Player.transform.parent);

        // Past 2 units the scales jump back; the player was taken off first and is left up there, falling.
        RunUntil(() => scales.transform.position.y < 11.5f, 200, "the snap back");
        Assert.Equal(11f, scales.transform.position.y, 1);
        Assert.NotSame(scales.transform, Player.transform.parent);
        Assert.True(Player.transform.position.y > 12.9f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void FallScalesShakeFallAndRegrowOnlyOnceThePlayerStandsOnThem()
    {
        // Shaking 0.5 s; one under the player (who lands on it), one far from him.
        Gimmicks1.Start(Battle.Gimmick(Type.FallScales, 27f, 11.5f, new[] { 0.5f }), Battle.Gimmick(Type.FallScales, 40f, 11.5f, new[] { 0.5f }));
        var scales = Object.FindObjectsOfType<FallScales>().OrderBy(s => s.transform.position.x).ToArray();
        var placed = new Vector3(27f, 11.5f, 0f);
        var body = scales[0].GetComponent<Rigidbody2D>();
        bool shook = false, fell = false, regrown = false;
        for (int i = 0; i < 240 && !regrown; i++)
        {
            EngineHost.Frame();
            shook |= scales[0].transform.rotation != Quaternion.identity;
            fell |= shook && scales[0].transform.position.y < 11.4f;
            regrown = fell && scales[0].transform.position == placed && scales[0].transform.localScale == Vector3.one && body.simulated;
            // The one the player never touched stays as placed.
            Assert.Equal(Quaternion.identity, scales[1].transform.rotation);
            Assert.Equal(new Vector3(40f, 11.5f, 0f), scales[1].transform.position);
            Assert.Equal(Vector3.one, scales[1].transform.localScale);
        }
        Assert.True(regrown);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ABlazingBlockBurnsThePlayerUntilAnIceSwordPutsItOut()
    {
        Gimmicks1.Start(Battle.Gimmick(Type.BlazingBlock, 29f, 11f));
        var block = Gimmicks1.Placed<BlazingBlock>();
        Equip(Weapon.Normal);
        Assert.Equal(5, Player.HPNow);

        // A plain sword does nothing to it; touching it costs GimmickDB's 1 HP.
        Press("B");
        EngineHost.Frames(30);
        Assert.True(block.GetComponent<BoxCollider2D>().enabled);
        WalkTo(28f);
        RunUntil(() => Player.HPNow < 5, 60, "the burn");
        Assert.Equal(4, Player.HPNow);

        RunUntil(() => !Player.isInvincibe(), 200, "the end of invincibility");
        Equip(Weapon.Ice);
        WalkTo(27.6f);
        Press("B");
        EngineHost.Frame();
        Assert.Equal(1, Played(66));
        Assert.False(block.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal("Gimmick", block.transform.Find("HitObj").tag);
        Assert.Equal(new Vector2(1.8f, 1.2f), block.transform.Find("HitObj").GetComponent<BoxCollider2D>().size);

        // Put out, it is only a block in the way.
        EngineHost.Frames(20);
        Hold("RIGHT", 40);
        Assert.Equal(4, Player.HPNow);
        Assert.InRange(Player.transform.position.x, 27.6f, 27.85f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void OnlyAFireSwordBurnsABurnableBlockAway()
    {
        Gimmicks1.Start(Battle.Gimmick(Type.BurnableBlock, 28.8f, 11f));
        var block = Gimmicks1.Placed<BurnableBlock>();
        Equip(Weapon.Normal);
        Press("B");
        EngineHost.Frames(30);
        Assert.Equal(0, Played(53));

        Equip(Weapon.Fire);
        Press("B");
        Assert.Equal(1, Played(53));
        // Gone once its burn plays out (0.3 s), then a second later the block is removed.
        RunUntil(() => !block.GetComponent<BoxCollider2D>().enabled, 60, "the block burnt");
        Assert.False(block.GetComponent<SpriteRenderer>().enabled);
        EngineHost.Frames(62);
        Assert.True(block.isBreak);
        Assert.False(block.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ABreakableBlockCracksAtTheFirstHitAndBreaksAtTheSecondDroppingItsItem()
    {
        // HP 2, normal type, drops 521 on every difficulty.
        Gimmicks1.Start(Battle.Gimmick(Type.BreakableBlock, 28.8f, 11f, null, new short[] { 2, 0, 521, 1, 1, 1, 1 }));
        Gimmicks1.Items(521);
        var block = Gimmicks1.Placed<BreakableBlock>();
        var cracks = (List<Sprite>)block.Get("m_tex");
        Assert.Same(cracks[1], block.GetComponent<SpriteRenderer>().sprite);
        Equip(Weapon.Normal);

        Press("B");
        EngineHost.Frames(30);
        Assert.Same(cracks[2], block.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(new Vector3(28.8f, 11f, 0f), block.transform.position);
        Assert.True(block.GetComponent<BoxCollider2D>().enabled);

        Press("B");
        EngineHost.Frames(12);
        Assert.False(block.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new short[] { 521 }, Gimmicks1.Dropped());
        Assert.Equal(1, Played(102));
        // The break animation (0.2 s) ends the gimmick.
        EngineHost.Frames(15);
        Assert.True(block.isBreak);
        Assert.False(block.gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AMagicBreakableBlockShowsItsHardSpritesIgnoresTheSwordAndBreaksToMagic()
    {
        // HP 1, magic type.
        Gimmicks1.Start(Battle.Gimmick(Type.BreakableBlock, 28.8f, 11f, null, new short[] { 1, 1 }));
        var block = Gimmicks1.Placed<BreakableBlock>();
        var hard = (List<Sprite>)block.Get("m_hardBlockTex");
        Assert.Same(hard[2], block.GetComponent<SpriteRenderer>().sprite);
        Equip(Weapon.Normal);
        Press("B");
        EngineHost.Frames(30);
        Assert.True(block.GetComponent<BoxCollider2D>().enabled);

        Equip(Weapon.Fire);
        Hold("B", 80);
        Hold("");
        RunUntil(() => !block.GetComponent<BoxCollider2D>().enabled, 60, "the block broken");
        Assert.Equal(1, Played(102));
        AssertNoScriptErrors();
    }

    [Fact]
    public void APlayerCarryingItsLinkedCatPressesUpInTheCatAreaToDeliverItForTheDrop()
    {
        // Area 1 over x 32..35 dropping 521; two of its cats behind the player.
        Gimmicks1.Prepare(new[] { Gimmicks1.Cat(20f, 1), Gimmicks1.Cat(23f, 1) },
            Battle.Gimmick(Type.CatArea, 33f, 11f, new[] { 32f, 10f, 3f, 4f }, new short[] { 1, 521, 1, 1, 1, 1 }));
        Battle.RegisterEnemy<Cat>(112, new Vector2(0.8f, 0.6f));
        Gimmicks1.Connect();
        Gimmicks1.Items(521);
        var area = Gimmicks1.Placed<CatArea>();
        var cats = Object.FindObjectsOfType<Cat>().OrderBy(c => c.transform.position.x).ToArray();
        Assert.False(area.GetComponent<SpriteRenderer>().enabled);
        // Each cat was linked to the area of its id as it was spawned, waiting for the player.
        Assert.Equal(cats, ((List<Cat>)area.Get("m_linkDatas")).OrderBy(c => c.transform.position.x));
        Assert.All(cats, c => Assert.Equal(Cat.CatAreaModeEnum.IGNITION, c.CatAreaMode));
        WalkTo(33f);
        Hold("UP", 5);
        Assert.False(area.End);

        // The end of a cat's pounce: it clings to the player (its own jump needs the animator's state machine).
        Player.startCatHug(cats[1]);
        RunUntil(() => Player.State.IsState(PlayerState.State.CatHugNow), 60, "the hug");
        Hold("UP", 5);
        Assert.True(area.End);
        Assert.Equal(1, Played(64));
        Assert.Equal(new short[] { 521 }, Gimmicks1.Dropped());
        Assert.Null(Player.GetHugCat());
        Assert.False(Player.State.IsCatHug());
        // The other cat is put out.
        Assert.Equal(Cat.CatAreaModeEnum.NONE, cats[0].CatAreaMode);
        Assert.Equal(EnemyState.State.Action5, ((EnemyState)cats[0].Get("m_state")).NowState);
        Assert.Empty((List<Cat>)area.Get("m_linkDatas"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void ADropWalkedIntoIsPickedUpAndAnAreaCatWaitsWhereItIsPlacedUntilWokenThenIsDelivered()
    {
        // No physics setting of the test's own. An area cat at 33 linked to area 1 over x 35..38 (dropping 521), whose
        // pounce plays on its animator; a 521 dropped ahead of the player at (27, 11).
        Gimmicks1.Prepare(new[] { Gimmicks1.Cat(33f, 1) },
            Battle.Gimmick(Type.CatArea, 36f, 11f, new[] { 35f, 10f, 3f, 4f }, new short[] { 1, 521, 1, 1, 1, 1 }));
        Battle.EnemyKinds[112]();
        Gimmicks1.Connect();
        Gimmicks1.Items(521);
        var cat = Object.FindObjectOfType<Cat>();
        Player.setHP(3);
        DropItemManager.Instance.dropCheck(521, new Vector3(28f, 11.5f, 0f), 0);

        // Both come to rest on the floor (Cat.Init sets the cat moving at (1, 1)) and stay there.
        EngineHost.Frames(90);
        var item = ((List<DropItem>)DropItemManager.Instance.Get("m_items")).Single();
        float catX = cat.transform.position.x, itemX = item.transform.position.x;
        Assert.InRange(catX, 33f, 33.5f);
        EngineHost.Frames(60);
        Assert.Equal(catX, cat.transform.position.x);
        Assert.Equal(itemX, item.transform.position.x);

        // Walked into from behind, the item is picked up where it lies: its body does not stop the player.
        RunUntilHeld("RIGHT", () => Player.HPNow == 4);
        Assert.InRange(Player.transform.position.x, itemX - 1f, itemX + 1f);

        // The cat waits beside the player until woken with UP, then pounces and clings; held on the player, its body
        // does not shove the player.
        RunUntilHeld("RIGHT", () => cat.transform.position.x - Player.transform.position.x < 1.8f);
        EngineHost.Frames(10);
        Assert.Equal(catX, cat.transform.position.x);
        Hold("UP");
        RunUntil(() => Player.GetHugCat() == cat, 300, "the cat clinging");
        float x = Player.transform.position.x;
        EngineHost.Frames(30);
        Assert.Equal(x, Player.transform.position.x, 2);

        // Carried into its area and delivered with UP, for the area's drop.
        WalkTo(36f);
        Hold("UP", 5);
        Assert.True(Gimmicks1.Placed<CatArea>().End);
        Assert.Null(Player.GetHugCat());
        Assert.Equal(new short[] { 521 }, Gimmicks1.Dropped());
        AssertNoScriptErrors();
    }

    [Fact]
    public void ADamageFloorHurtsThePlayerOnContactAndKillsAnEnemyThatEntersIt()
    {
        // Four poison tiles from x 31, under the Mummy standing at 33.
        Gimmicks1.Start(new[] { Gimmicks1.Mummy(33f) }, Battle.Gimmick(Type.DamageFloor, 31f, 11f, null, new short[] { 0, 0, 4 }));
        var floor = Gimmicks1.Placed<DamageFloor>();
        Assert.Equal(4, floor.transform.Find("ParentObj").childCount);
        Assert.False(floor.transform.Find("DamageFloorObj").gameObject.activeSelf);
        var mummy = Object.FindObjectOfType<Mummy>();
        RunUntil(() => mummy.isDead(), 60, "the Mummy killed");

        WalkTo(30.2f);
        RunUntil(() => Player.HPNow < 5, 30, "the poison");
        Assert.Equal(4, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheEndingStatueStartsTheEndingEventOnceThePlayerComesWithinSix()
    {
        Gimmicks1.Start(Battle.Gimmick(Type.EndingStatue, 40f, 11f, new[] { 2f, 3f }));
        Assert.Equal(new Vector3(2f, 3f, 0f), Gimmicks1.Placed<EndingStatue>().transform.Find("Statue").localScale);
        WalkTo(33.6f);
        EngineHost.Frames(2);
        Assert.InRange(Player.transform.position.x, 33.6f, 33.95f);
        Assert.False(EventManager.Instance.IsEvent);

        RunUntilHeld("RIGHT", () => EventManager.Instance.IsEvent, 10);
        Assert.True(Player.transform.position.x > 34f);
        EngineHost.Frames(30);
        Assert.Equal(1, EventManager.Instance.GetEventStackCount());
        AssertNoScriptErrors();
    }

    [Fact]
    public void UpAtTheOpenStageSelectGateSavesTheClearAndOpensTheStageSelect()
    {
        // A stage select gate (open from the start) and a next-stage gate (closed).
        Gimmicks1.Start(Battle.Gimmick(Type.StageGate, 30f, 11f, null, new short[] { 0, 0 }), Battle.Gimmick(Type.StageGate, 34f, 11f, null, new short[] { 4, 0 }));
        var gates = Object.FindObjectsOfType<StageGate>().OrderBy(g => g.transform.position.x).ToArray();
        Assert.True(gates[0].IsOpen());
        Assert.False(gates[1].IsOpen());
        Hold("UP", 5);
        Assert.False(Fade.Instance.IsPlay());

        WalkTo(29.6f);
        Hold("UP");
        Assert.Equal(1, Played(69));
        Assert.Equal(1, Played(70));
        Assert.True(SaveData.m_playSaveData.m_playStageNo[0]);
        Assert.True(Fade.Instance.IsPlay());
        RunUntil(() => SceneLoaded("StageSelect"), 120, "the stage select");
        AssertNoScriptErrors();
    }

    [Fact]
    public void ASavePointSetsTheRestartPointHealsAndOpensTheSaveWindowOnA()
    {
        EngineHost.RegisterScene("DataWindow", Screens.DataWindow);
        // Id 3, facing 0 (the player restarts facing left).
        Gimmicks1.Start(Battle.Gimmick(Type.SavePoint, 30f, 11f, null, new short[] { 3, 0, 0 }));
        var point = Gimmicks1.Placed<SavePoint>();
        WalkTo(29.8f);
        EngineHost.Frame();
        Assert.Equal(10, Player.HPNow);
        Assert.Equal(1, Played(62));
        Assert.False(Player.EnableButtonA);
        Assert.True(point.transform.Find("Anim").gameObject.activeSelf);
        Assert.True((bool)BattleManager.Instance.Get("m_passRestartPoint"));
        Assert.Equal(new Vector2(30f, 10.05f), (Vector2)BattleManager.Instance.Get("m_restartPos"));
        Assert.Equal((short)1, BattleManager.Instance.Get("m_restartDir"));

        Press("A");
        Assert.Equal(1, Played(2));
        Assert.True(BattleManager.isAllStop());
        RunUntil(() => SceneLoaded("DataWindow"), 60, "the save window");
        EngineHost.Frames(30);
        Press("B");
        RunUntil(() => !BattleManager.isAllStop(), 60, "the battle resumed");

        WalkTo(27f);
        Assert.True(Player.EnableButtonA);
        Assert.False(point.transform.Find("Anim").gameObject.activeSelf);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ATransformFloorCarriesThePlayerFromOnePointToTheOther()
    {
        // From the player's spot to x 35: 8 apart, 7 to fill with 2-wide passages, so 4 of them.
        Gimmicks1.Start(Battle.Gimmick(Type.TransformFloor, 27f, 11f, new[] { 35f, 11f }));
        var floor = Gimmicks1.Placed<TransformFloor>();
        var passages = floor.GetComponentsInChildren<Animator>();
        Assert.Equal(4, passages.Length);

        Hold("RIGHT");
        RunUntil(() => Player.transform.position.x > 31f, 120, "the player carried");
        Assert.All(passages, a => Assert.False(a.enabled));
        // Walked (2.5 u/s) to point 2, where it stops.
        RunUntil(() => Player.transform.position.x >= 35f, 120, "point 2");
        EngineHost.Frames(10);
        Assert.InRange(Player.transform.position.x, 35f, 35.1f);
        Assert.All(passages, a => Assert.True(a.enabled));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AJumpInItsAreaCallsTheOrbAndTouchingAPlacedOrbFliesItToTheHud()
    {
        // One orb that appears for a jump in the 3 x 3 area from (29, 11), one placed at x 34.
        Gimmicks1.Start(Battle.Gimmick(Type.Orb, 30f, 11f, new[] { 29f, 11f, 3f, 3f }, new short[] { 2, 0, 0 }),
            Battle.Gimmick(Type.Orb, 34f, 11f, new float[4], new short[] { 0, 0, 0 }));
        Gimmicks1.Items(811);
        var orbs = Object.FindObjectsOfType<Orb>().OrderBy(o => o.transform.position.x).ToArray();
        Assert.False(orbs[0].transform.Find("orb").gameObject.activeSelf);
        // A jump outside the area, then standing inside it, call nothing.
        Press("A");
        EngineHost.Frames(60);
        WalkTo(29.5f);
        EngineHost.Frames(5);
        Assert.Empty(Gimmicks1.Dropped());

        Press("A");
        Assert.Equal(new short[] { 811 }, Gimmicks1.Dropped());
        Assert.Equal(1, Played(64));
        EngineHost.Frames(60);

        WalkTo(33.4f);
        EngineHost.Frame();
        Assert.False(orbs[1].transform.Find("orb").gameObject.activeSelf);
        Assert.True(orbs[1].transform.Find("GetEffect").gameObject.activeSelf);
        Assert.True(BattleUIManager.Instance.OrbDirectFlag);
        RunUntil(() => !orbs[1].gameObject.activeSelf, 120, "the orb gone to the HUD");
        AssertNoScriptErrors();
    }

    [Fact]
    public void RunSandPushesThePlayerStandingOnItAndScrollsItsSand()
    {
        // 4 wide from x 29 to 33, running right.
        Gimmicks1.Start(Battle.Gimmick(Type.RunSand, 31f, 11f, new[] { 4f, 1f }, new short[] { 1, 1 }));
        var sand = Gimmicks1.Placed<RunSand>();
        Assert.Same(((List<Sprite>)sand.Get("m_sprites"))[1], sand.GetComponent<SpriteRenderer>().sprite);
        WalkTo(29.5f);
        EngineHost.Frames(2);
        float x = Player.transform.position.x;
        // A fortieth of a unit a frame, until he is off its right end.
        EngineHost.Frames(40);
        Assert.Equal(x + 1f, Player.transform.position.x, 0.01f);
        Assert.NotEqual(Vector2.zero, sand.GetComponent<SpriteRenderer>().sharedMaterial.GetTextureOffset("_MainTex"));
        RunUntil(() => Player.transform.position.x > 33.2f, 120, "the right end");
        EngineHost.Frames(20);
        Assert.InRange(Player.transform.position.x, 33.29f, 33.34f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnAntHellSlowsThePlayerAndSwallowsHimAfterSixSecondsLessEachJump()
    {
        // Under the player, who drops into it as the stage starts; a second, empty pit on screen doesn't undo the slowdown.
        Gimmicks1.Start(Battle.Gimmick(Type.AntHell, 27f, 11f, new[] { 1f, 1f }, new short[] { 0 }),
            Battle.Gimmick(Type.AntHell, 33f, 11f, new[] { 1f, 1f }, new short[] { 0 }));
        RunUntil(() => Player.MovePosPowerRate < 1f, 120, "the first second in the pit");
        float entered = Time.time - 1f;
        Assert.Equal(0.8f, Player.MovePosPowerRate);
        RunUntil(() => Player.MovePosPowerRate < 0.8f, 120, "the second second");
        Assert.Equal(2f, Time.time - entered, 0.02f);
        Assert.Equal(0.6f, Player.MovePosPowerRate);
        Assert.Equal(0.01f, Player.JumpPowerRate);
        Assert.False(Player.EnableJumpTwice);

        // A jump (hardly off the sand) gives back a second.
        Press("A");
        EngineHost.Frame();
        Assert.Equal(0.8f, Player.MovePosPowerRate);
        RunUntil(() => Player.isDead(), 400, "the player swallowed");
        Assert.Equal(7f, Time.time - entered, 0.1f);
        Assert.Equal(1f, Player.MovePosPowerRate);
        Assert.True(Player.EnableJumpTwice);
        AssertNoScriptErrors();
    }

    [Fact]
    public void UpAtAWarpGateTakesThePlayerToTheOtherGateButNotBackThroughAOneWayGate()
    {
        // One way; gate 1 at (40, 11), arriving facing left.
        Gimmicks1.Start(Battle.Gimmick(Type.WarpGate, 30f, 11f, new[] { 10f, 1f }, new short[] { 1, 1, 0 }));
        var warp = Gimmicks1.Placed<WarpGate>();
        Assert.True(warp.IsOpen(0));
        Assert.False(warp.IsOpen(1));
        WalkTo(29.4f);
        Hold("UP");
        Assert.Equal(1, Played(69));
        Assert.True(GimmickManager.Instance.IsStop);
        RunUntil(() => !Fade.Instance.IsPlay(), 180, "the fade");
        // Placed just above the bottom of gate 1, and landed.
        Assert.Equal(40f, Player.transform.position.x);
        Assert.Equal(11f, Player.transform.position.y, 2);
        Assert.Equal(-1f, Player.getDirNormalize());
        Assert.False(GimmickManager.Instance.IsStop);

        EngineHost.Frames(30);
        Hold("UP", 30);
        Assert.False(Fade.Instance.IsPlay());
        Assert.Equal(40f, Player.transform.position.x, 1);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheUnderWorldGateOpensForAnArmedPlayerAndUpInsideLeadsToTheResultRoom()
    {
        // Event area 8 x 4 from (28, 10); the gate at x 33.
        Gimmicks1.Start(Battle.Gimmick(Type.UnderWorldGate, 33f, 11f, new[] { 28f, 10f, 8f, 4f }, new short[] { 0 }));
        var gate = Gimmicks1.Placed<UnderWorldGate>();
        WalkTo(28f);
        EngineHost.Frames(10);
        Assert.False(GimmickManager.Instance.IsDoorOpenRunning);

        Equip(Weapon.Normal);
        Assert.True(GimmickManager.Instance.IsDoorOpenRunning);
        RunUntil(() => gate.IsOpen(), 300, "the gate open");
        // The camera panned to the gate and is held there while it opens, away from the player.
        Assert.Equal(33f, CameraManager.Instance.TargetCamara.transform.position.x, 2);
        RunUntil(() => !GimmickManager.Instance.IsDoorOpenRunning, 60, "the end of the event");

        WalkTo(32.8f);
        Hold("UP");
        Assert.True(SaveData.m_playSaveData.m_playStageNo[0]);
        // The player walks in, the gate sounds and the jingle play, then the result room loads.
        RunUntil(() => Played(69) == 1, 240, "the walk in");
        Assert.Equal(33f, Player.transform.position.x, 2);
        Assert.Equal(1, Played(78));
        RunUntil(() => StageConnect.IsLoading, 150, "the result room loading");
        AssertNoScriptErrors();
    }

    // ---- reached from their callers ----

    [Fact]
    public void PickingUpTheGodEyeLetsThePlayerThroughTheInvisibleStageWhichSoundsOnceAtTheFirstTouch()
    {
        Gimmicks1.Prepare(new BaseData.CharaArrangementData[0]);
        InvisibleStage stage = null;
        // A ledge of the stage scene (x 25..29, top y 11.1) that the player stands on.
        EngineHost.RegisterScene("Stage01", () => { Battle.BuildStageScene(1); stage = Gimmicks1.InvisibleStage(25f, 10.9f, 4f, 0.2f); });
        Gimmicks1.Connect();
        var renderer = stage.GetComponent<SpriteRenderer>();
        Assert.Equal(SpriteMaskInteraction.None, renderer.maskInteraction);
        Assert.False(stage.GetComponent<Collider2D>().usedByEffector);
        Assert.Equal(11.1f, Player.transform.position.y, 2);
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.GodEye);
        Gimmicks1.Items(616);
        DropItemManager.Instance.dropCheck(616, Player.transform.position, 0);

        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[3], 600, "the god eye picked up");
        Assert.Equal(SpriteMaskInteraction.VisibleOutsideMask, renderer.maskInteraction);
        Assert.True(stage.GetComponent<Collider2D>().usedByEffector);
        Assert.True(stage.GetComponent<PlatformEffector2D>().enabled);
        // Now only enemies stand on it: the player drops through onto the floor.
        EngineHost.Frames(30);
        Assert.Equal(11f, Player.transform.position.y, 2);
        Assert.Equal(1, Played((int)GarraLix.Audio.SE_ID.APPEARANCE));
        AssertNoScriptErrors();
    }

    [Fact]
    public void ASwordHitShakesAWallPieceThenBreaksItWithItsDrop()
    {
        Gimmicks1.Prepare(new BaseData.CharaArrangementData[0]);
        PlayerAttackAffected piece = null;
        EngineHost.RegisterScene("Stage01", () => { Battle.BuildStageScene(1); piece = Gimmicks1.AttackAffected(28.4f, 11f, 521); });
        Gimmicks1.Connect();
        Gimmicks1.Items(521);
        Equip(Weapon.Normal);

        Press("B");
        EngineHost.Frames(3);
        Assert.NotEqual(new Vector3(28.4f, 11f, 0f), piece.transform.position);
        Assert.Equal(0, Played(65));
        // Ten frames of shaking, then it breaks in place.
        EngineHost.Frames(10);
        Assert.Equal(new Vector3(28.4f, 11f, 0f), piece.transform.position);
        Assert.Equal(1, Played(65));
        Assert.False(piece.GetComponent<BoxCollider2D>().enabled);
        Assert.False(piece.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(new short[] { 521 }, Gimmicks1.Dropped());
        // The break effect plays under GimmickManager until its animation ends.
        var effects = GimmickManager.Instance.transform;
        Assert.Equal(new Vector3(28.4f, 10f, 0f), effects.Find("EffectBreak(Clone)").localPosition);
        EngineHost.Frames(70);
        Assert.Null(effects.Find("EffectBreak(Clone)"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void GodMagicDimsTheScreenThenStrikesTheEnemiesAndBreakableGimmicksOnScreen()
    {
        // A Mummy and a pot on screen, a pot off screen; the Mummy stands beyond its sensing range.
        Gimmicks1.Prepare(new[] { Gimmicks1.Mummy(34f) },
            Battle.Gimmick(Type.Pot, 31f, 11f, null, new short[0]), Battle.Gimmick(Type.Pot, 60f, 11f, null, new short[0]));
        Gimmicks1.RegisterFallingSun();
        Gimmicks1.Connect();
        var pots = Object.FindObjectsOfType<Pot>().OrderBy(p => p.transform.position.x).ToArray();
        var mummy = Object.FindObjectOfType<Mummy>();
        Equip(Weapon.God);
        Assert.Equal(Constants.AttributeType.God, Player.WeaponType);

        // B held through the swing and a second of charge, then let go.
        Hold("B", 85);
        Assert.True(Player.State.IsState(PlayerState.State.ChargeCheck));
        Assert.True(mummy.InCamera());
        Hold("");
        Assert.Equal(4, Player.MPNow);
        Assert.Equal(1, Played(18));
        // While the sun falls the screen dims and the battle is held.
        EngineHost.Frames(15);
        Assert.True(ScreenPostEffect.Instance.Weight > 0f);
        Assert.True(GimmickManager.Instance.IsStop);
        Assert.False(mummy.isDead());
        RunUntil(() => mummy.isDead(), 60, "the Mummy struck");
        Assert.Equal(1, Played(9));
        Assert.True(pots[0].isBreak);
        Assert.False(pots[1].isBreak);
        Assert.False(GimmickManager.Instance.IsStop);
        RunUntil(() => ScreenPostEffect.Instance.Weight == 0f, 60, "the screen undimmed");
        AssertNoScriptErrors();
    }

    // ---- GimmickManager ----

    [Fact]
    public void WhenAllMuralsAreRepairedTheNextStageGateOpensAndLeadsToTheResultRoom()
    {
        Gimmicks1.Start(Battle.Gimmick(Type.StageGate, 31f, 11f, null, new short[] { 4, 0 }));
        var gate = Gimmicks1.Placed<StageGate>();
        var camera = CameraManager.Instance.transform;
        float cameraX = camera.position.x;

        // What a mural reports once repaired: with none left broken, the gate event starts and freezes the battle.
        Assert.True(GimmickManager.Instance.WallScratchsAllRepairCheck());
        Assert.True(GimmickManager.Instance.IsWallScratchsAllRepairFlag);
        Assert.True(GimmickManager.Instance.IsStop);
        // The camera pans to the gate, which opens (SE 27), and back.
        RunUntil(() => Played(27) == 1, 90, "the gate sound");
        Assert.Equal(31f, camera.position.x, 1);
        RunUntil(() => GimmickManager.Instance.DoorOnceOpenFlag, 150, "the end of the gate event");
        Assert.True(gate.IsOpen());
        Assert.Equal(cameraX, camera.position.x, 1);
        Assert.False(GimmickManager.Instance.IsStop);

        WalkTo(30.7f);
        Hold("UP");
        Assert.True(SaveData.m_playSaveData.m_playStageNo[0]);
        Assert.True(GimmickManager.Instance.IsStop);
        RunUntil(() => Played(69) == 1, 240, "the walk in");
        Assert.Equal(31f, Player.transform.position.x, 2);
        Assert.Equal(1, Played(78));
        RunUntil(() => StageConnect.IsLoading, 150, "the result room loading");
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheManagerFindsThePlacedGatesAndTheEndingStatue()
    {
        Gimmicks1.Start(Battle.Gimmick(Type.StageGate, 30f, 11f, null, new short[] { 4, 0 }),
            Battle.Gimmick(Type.StageGate, 32f, 11f, null, new short[] { 1, 5 }),
            Battle.Gimmick(Type.WarpGate, 34f, 11f, new[] { 2f, 0f }, new short[] { 1, 1, 1 }),
            Battle.Gimmick(Type.UnderWorldGate, 40f, 11f, new[] { 0f, 0f, 1f, 1f }, new short[] { 0 }),
            Battle.Gimmick(Type.EndingStatue, 44f, 11f, new[] { 1f, 1f }));
        var manager = GimmickManager.Instance;
        var gates = Object.FindObjectsOfType<StageGate>().OrderBy(g => g.transform.position.x).ToArray();
        Assert.Equal(new[] { gates[0] }, manager.GetStageGate(StageGate.GateType.NextStage));
        Assert.Empty(manager.GetStageGate(StageGate.GateType.BossGate));
        Assert.Same(gates[1], manager.GetEndingGate());
        Assert.Equal(new[] { Gimmicks1.Placed<WarpGate>() }, manager.GetWarpGate(WarpGate.Conditions.OneWay));
        Assert.Empty(manager.GetWarpGate(WarpGate.Conditions.UnConditional));
        Assert.Same(Gimmicks1.Placed<UnderWorldGate>(), manager.GetUnderWorldGate());
        Assert.Same(Gimmicks1.Placed<EndingStatue>(), manager.GetEndingStatue());
        Assert.Null(manager.GetBossMural());
        Assert.Empty(manager.GetEventPedestal());
        Assert.Null(manager.GetControlBossGate(Constants.CharacterArrangementType.Boss));
        AssertNoScriptErrors();
    }
}
