using System.Collections.Generic;
using System.Linq;
using GarraLix;
using UnityEngine;
using Xunit;

/// <summary>
/// What the player does in a stage: stage 1 started as the game starts it, driven with the pad on the frame loop.
/// </summary>
public class PlayerTests : GameTest
{
    static PlayerController Player { get { return PlayerController.Instance; } }
    static Rigidbody2D Body { get { return Player.GetComponent<Rigidbody2D>(); } }
    static List<EnemyBase> Enemies { get { return (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList"); } }

    /// <summary>Stage 1 with no enemies, the stage scene extended by more().</summary>
    static void StartEmpty(System.Action more = null)
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1);
        if (more != null) EngineHost.RegisterScene("Stage01", () => { Battle.BuildStageScene(1); more(); });
        StageConnect.StartConnect(1);
        Assert.True(EngineHost.RunUntil(Battle.Playable, 600), "the stage to become playable");
    }

    /// <summary>The elements held, as the result room hands them over before a stage (Result: set each, then activeWeapon).</summary>
    static void Arm(params Constants.AttributeType[] types)
    {
        foreach (var t in types) Player.setWeaponAttributeType(PlayerWeaponState.WeponTypeConvert(t));
        Player.activeWeapon();
    }

    /// <summary>Points shown by an HP or MP gauge.</summary>
    static int Shown(PointOperation gauge)
    {
        return gauge.GetComponentsInChildren<PointAction>(true).Count(a => (bool)a.Get("m_isNowShow"));
    }

    static GameObject StageEdge(string name, params Vector2[] points)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Stage"), tag = "Stage" };
        go.AddComponent<EdgeCollider2D>().points = points;
        return go;
    }

    /// <summary>Runs until the player lands again and returns the highest the feet went.</summary>
    static float Peak()
    {
        float top = Player.transform.position.y;
        EngineHost.RunUntil(() => { top = Mathf.Max(top, Player.transform.position.y); return Player.State.IsJumpLanding(); }, 180);
        return top;
    }

    [Fact]
    public void StickWalksAndDashesAndAJumps()
    {
        StartEmpty();
        // Half tilt walks at 2.5 a second, full tilt (RIGHT) dashes at 5.
        Input.SetAxis("Horizontal", 0.5f);
        EngineHost.Frames(30);
        Input.ReleaseAll();
        Assert.Equal(2.5f, Body.velocity.x);
        Assert.Equal(28.2f, Player.transform.position.x, 1);
        Assert.True(Player.State.IsState(PlayerState.State.Wake));
        Hold("RIGHT", 30);
        Assert.Equal(5f, Body.velocity.x);
        Assert.True(Player.State.IsState(PlayerState.State.Dash));
        Assert.Equal(30.7f, Player.transform.position.x, 1);
        Assert.Equal(1f, Player.getDirNormalize());
        Hold("LEFT", 1);
        Assert.Equal(-1f, Player.getDirNormalize());
        EngineHost.Frames(5);

        // A jumps about 2 high and lands on the floor again; a second A in the air does nothing without the Foot.
        float x = Player.transform.position.x;
        Press("A");
        Assert.True(Player.State.IsJumpOnce());
        Hold("", 10);
        Press("A");
        Assert.False(Player.State.IsJumpTwice());
        Assert.InRange(Peak(), 12.8f, 13.2f);
        Assert.Equal(11f, Player.transform.position.y, 2);
        Assert.Equal(x, Player.transform.position.x, 1);
        AssertNoScriptErrors();
    }

    [Fact]
    public void WithTheFootASecondAJumpsAgainInTheAirUnlessJumpTwiceIsDisabled()
    {
        StartEmpty();
        SaveData.m_playSaveData.m_importantItamFlag[0] = true;
        Press("A");
        Hold("", 12);
        Press("A");
        Assert.True(Player.State.IsJumpTwice());
        // No third jump.
        Hold("", 30);
        Press("A");
        Assert.True(Body.velocity.y < 0f);
        Assert.True(Peak() > 13.5f);

        // The ant pit takes the second jump away.
        Player.EnableJumpTwice = false;
        Press("A");
        Hold("", 12);
        Press("A");
        Assert.False(Player.State.IsJumpTwice());
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheFeetFollowAWalkableSlopeAndASteepOneBlocks()
    {
        StartEmpty(() =>
        {
            StageEdge("Slope", new Vector2(30f, 11f), new Vector2(38f, 15f), new Vector2(45f, 15f));
            StageEdge("Steep", new Vector2(24f, 15f), new Vector2(22f, 11f));
        });
        Hold("RIGHT", 70);
        // Up the 27 degree slope along its surface, on the ground all the way.
        var pos = Player.transform.position;
        Assert.InRange(pos.x, 32f, 33f);
        Assert.InRange(pos.y - (11f + (pos.x - 30f) / 2f), 0f, 0.2f);
        Assert.True(Player.GetFloorCheckCollider().enabled);
        Assert.False(Player.State.IsJump());
        // Standing still on it: no sliding down.
        Hold("", 2);
        pos = Player.transform.position;
        Hold("", 20);
        Assert.Equal(pos.x, Player.transform.position.x, 2);

        // Back down and into the 63 degree slope, which is too steep to walk up.
        Hold("LEFT", 160);
        Assert.InRange(Player.transform.position.x, 22.5f, 23.5f);
        Assert.Equal(11f, Player.transform.position.y, 1);

        // The floor sensor is off in the air.
        Press("A");
        Hold("", 5);
        Assert.False(Player.GetFloorCheckCollider().enabled);
        AssertNoScriptErrors();
    }

    [Fact]
    public void OnAnIcyStageThePlayerSlidesOnAfterLettingGo()
    {
        StartEmpty(() => Object.FindObjectOfType<StageInfoManager>().Set("m_stageEffect_slip", true));
        Assert.True(Player.enableSlip());
        Hold("RIGHT", 20);
        float x = Player.transform.position.x;
        Hold("", 1);
        Assert.True(Player.State.IsState(PlayerState.State.Slip));
        RunUntil(() => !Player.State.IsState(PlayerState.State.Slip), 300);
        // Slip power 3, times 0.95 a frame, until under 0.01: about 3 / 0.05 / 60 = 1 unit further.
        Assert.InRange(Player.transform.position.x - x, 0.8f, 1.1f);
        AssertNoScriptErrors();
    }

    /// <summary>The stage 1 Mummy (HP 3, tolerances: normal 1, ice 1, fire 2, thunder 1, god 2).</summary>
    static Mummy StageMummy()
    {
        return Assert.IsType<Mummy>(Assert.Single(Enemies));
    }

    /// <summary>Holds the buttons with RIGHT until the Mummy is within the sword's reach.</summary>
    static void WalkUpTo(Mummy mummy, string buttons = "")
    {
        Assert.True(HoldUntil("RIGHT " + buttons, () => mummy.transform.position.x - Player.transform.position.x < 1.6f), "the Mummy in reach");
    }

    /// <summary>Holds the buttons without a break until the condition holds (at most 200 frames).</summary>
    static bool HoldUntil(string buttons, System.Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) Hold(buttons);
        return condition();
    }

    [Fact]
    public void BSwingsTheSwordOnceAPressAndAPressDuringASwingQueuesTheNextStepOnTheSideThePlayerFaces()
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1, Chara(101, 21f), Chara(101, 33f));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        var mummies = Enemies.OrderBy(e => e.transform.position.x).Cast<Mummy>().ToArray();
        Mummy behind = mummies[0], mummy = mummies[1];
        Press("B");
        Assert.False(Player.isAttack());
        Arm(Constants.AttributeType.Normal);
        WalkUpTo(mummy);
        var animator = Player.GetComponentInChildren<Animator>();

        // The first step hits: atk 1 x normal tolerance 1, then a 4-frame hit stop freezes the model.
        Hold("B");
        Assert.True(Player.isAttacking());
        EngineHost.Frame();
        Assert.Equal(2, mummy.HPNow);
        Assert.Equal(0f, animator.speed);
        EngineHost.Frames(4);
        Assert.Equal(1f, animator.speed);
        // One hit per swing while the sword stays in the body.
        Assert.Equal(2, mummy.HPNow);

        // B during the swing queues step 2, which starts when step 1 ends; with a normal sword there is no step 3.
        Press("B");
        RunUntil(() => (int)Player.Get("m_combo") == 2, 60, "step 2");
        Assert.True(Player.isAttacking());
        Press("B");
        RunUntil(() => !Player.isAttack(), 60, "the end of the swings");
        Assert.Equal(2, (int)Player.Get("m_combo"));

        // Turned to the left, the sword strikes the Mummy behind.
        Assert.True(HoldUntil("LEFT", () => Player.transform.position.x - behind.transform.position.x < 1.6f), "the other Mummy in reach");
        Assert.Equal(3, behind.HPNow);
        Hold("B");
        EngineHost.Frame();
        Assert.Equal(2, behind.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void HoldingBAfterTheSwingWithTheIceSwordChargesAndTheReleaseCutsWithACostOfOneMp()
    {
        Battle.Start(1);
        var mummy = StageMummy();
        Arm(Constants.AttributeType.Ice);
        Assert.Equal(5, Player.MPNow);
        Hold("B", 80);
        Assert.True(Player.State.IsState(PlayerState.State.ChargeCheck));
        // Charged: the element's aura follows the player (1130 for ice).
        Assert.Equal("1130", ((Effect)Player.Get("m_chargeEffect")).name);
        WalkUpTo(mummy, "B");
        Hold("");
        EngineHost.Frame();
        Assert.True(Player.State.IsState(PlayerState.State.AttackCharge));
        Assert.Equal(4, Player.MPNow);
        Assert.Equal(4, Shown(BattleUIManager.Instance.MagicPointOperation));
        // Atk 1 x ice tolerance 1.
        Assert.Equal(2, mummy.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void FireMagicShootsBullet9505ThatBurnsTheMummyByMagicAttackTimesTolerance()
    {
        Battle.Start(1);
        var mummy = StageMummy();
        Arm(Constants.AttributeType.Fire);
        Hold("B", 80);
        Hold("");
        EngineHost.Frame();
        Assert.Equal(4, Player.MPNow);
        var bullet = Assert.Single((List<Bullet>)BulletManager.Instance.Get("m_bulletList"));
        Assert.StartsWith("9505", bullet.name);
        // Magic attack 1 x 3 (fire), x fire tolerance 2 = 6 > HP 3.
        RunUntil(() => mummy.isDead(), 60, "the Mummy burnt");
        AssertNoScriptErrors();
    }

    [Fact]
    public void GodMagicDropsTheSunOnEveryEnemyOnScreen()
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1, Chara(101, 31f), Chara(101, 36f), Chara(101, 50f));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        Arm(Constants.AttributeType.God);
        var mummies = Enemies.OrderBy(e => e.transform.position.x).ToArray();
        Assert.Equal(3, mummies.Length);
        Hold("B", 80);
        Hold("");
        Assert.Equal(4, Player.MPNow);
        // Magic attack 1 x 2 (god), x god tolerance 2 = 4 > HP 3, on the two Mummies the camera shows.
        RunUntil(() => mummies[0].isDead() && mummies[1].isDead(), 10, "the Mummies on screen hit");
        Assert.Equal(3, mummies[2].HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void MagicNeedsAnElementAndMp()
    {
        StartEmpty();
        Arm(Constants.AttributeType.Normal, Constants.AttributeType.Thunder);
        // The normal sword does not charge.
        Hold("B", 80);
        Assert.False(Player.State.IsState(PlayerState.State.Charging));
        Hold("", 5);
        Press("R");
        Assert.Equal(Constants.AttributeType.Thunder, Player.WeaponType);
        // Thunder charges and casts for 1 MP.
        Hold("B", 80);
        Hold("", 2);
        Assert.True(Player.State.IsState(PlayerState.State.AttackCharge));
        Assert.Equal(4, Player.MPNow);
        // A release before the charge is complete casts nothing; with no MP there is no charge.
        RunUntil(() => !Player.isAttack(), 120);
        Hold("B", 40);
        Hold("", 2);
        Assert.False(Player.isAttack());
        Assert.Equal(4, Player.MPNow);
        Player.setMP(0);
        Hold("B", 80);
        Assert.False(Player.State.IsState(PlayerState.State.Charging));
        AssertNoScriptErrors();
    }

    [Fact]
    public void LAndRTurnTheElementsHeldAndTheHudFramesFollow()
    {
        Battle.Start(1);
        var mummy = StageMummy();
        Arm(Constants.AttributeType.Normal, Constants.AttributeType.Ice, Constants.AttributeType.Fire);
        var control = BattleUIManager.Instance.WeaponFramesControl;
        var frames = (WeaponFrame[])control.Get("m_weaponFrames");
        var big = (Sprite[])control.Get("m_bigCip");
        var small = (Sprite[])control.Get("m_smallCip");
        System.Func<int, Sprite> icon = i => frames[i].GetComponent<UnityEngine.UI.Image>().sprite;
        // Three elements unlock three frames; the current one (frame 0) shows the big chip.
        Assert.Equal(3, Player.HaveWeaponTypeNum);
        Assert.Equal(new[] { true, true, true, false, false }, frames.Select(f => f.gameObject.activeSelf));
        Assert.Equal(Constants.AttributeType.Normal, Player.WeaponType);
        Assert.Same(big[0], icon(0));

        Press("R");
        Assert.Equal(Constants.AttributeType.Ice, Player.WeaponType);
        Assert.Equal(new[] { big[1], small[2], small[0] }, Enumerable.Range(0, 3).Select(icon));
        Press("L");
        Press("L");
        Assert.Equal(Constants.AttributeType.Fire, Player.WeaponType);
        Assert.Equal(new[] { big[2], small[0], small[1] }, Enumerable.Range(0, 3).Select(icon));
        Assert.Equal(Constants.AttributeType.Fire, Player.AttackInfo.AttackData.m_attributeType);

        // The sword cuts with the element: atk 1 x fire tolerance 2. No switch during a swing.
        WalkUpTo(mummy);
        Hold("B");
        Press("R");
        Assert.Equal(Constants.AttributeType.Fire, Player.WeaponType);
        Assert.Equal(1, mummy.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnEnemyHitTakesHpThenTheInvincibilityEndsAndReArmsTheEnemyWeapons()
    {
        Battle.Start(1);
        var mummy = StageMummy();
        var hits = (System.Collections.IList)BattleManager.Instance.Get("m_enemyWeapons");
        Assert.True(HoldUntil("RIGHT", () => Player.HPNow < 5), "the Mummy's touch");
        // Atk 1 x the player's tolerance 1; stunned and knocked back, then invincible.
        Assert.Equal(4, Player.HPNow);
        Assert.Equal(4, Shown(BattleUIManager.Instance.HitPointOperation));
        Assert.True(Player.State.IsDuringDamage());
        Assert.Equal(1, hits.Count);
        // Walking on through the Mummy (enemy bodies pass through the player) does nothing while invincible (90 frames).
        int frames = 0;
        HoldUntil("RIGHT", () => { frames++; return !Player.isInvincibe(); });
        Assert.InRange(frames, 89, 91);
        Assert.Equal(4, Player.HPNow);

        // The end of the invincibility clears the hits the enemy weapons remember, so the Mummy hurts again.
        Assert.Equal(0, hits.Count);
        Assert.True(HoldUntil("LEFT", () => Player.HPNow < 4), "the second touch");
        Assert.Equal(3, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AtZeroHpThePlayerDiesAndGameOverOpensAndContinueRetries()
    {
        Battle.Boot();
        Battle.Register(1);
        PlayerStage.RegisterScenes();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        var dead = Player;
        dead.setHP(1);
        Assert.True(HoldUntil("RIGHT", () => dead.isDead()), "the Mummy's touch");
        Assert.Equal(0, Shown(BattleUIManager.Instance.HitPointOperation));
        // The body lies there a while, input does nothing, then GameOver opens and stops the battle.
        Hold("LEFT A B", 30);
        Assert.False(SceneLoaded("GameOver"));
        RunUntil(() => SceneLoaded("GameOver"), 120, "GameOver");
        EngineHost.Frames(2);
        Assert.True(BattleManager.isAllStop());

        Press("A");
        RunUntil(() => PlayerController.Instance != dead && Battle.Playable(), 600, "the retry");
        Assert.False(SceneLoaded("GameOver"));
        Assert.Equal(5, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void PlusPausesTheBattleAndPlusAgainResumesIt()
    {
        Battle.Boot();
        Battle.Register(1);
        PlayerStage.RegisterScenes();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        Player.EnableButtonPlus = false;
        Press("PLUS");
        Assert.False(SceneLoaded("PauseWindow"));
        Player.EnableButtonPlus = true;
        Press("PLUS");
        Assert.True(SceneLoaded("PauseWindow"));
        EngineHost.Frame();
        Assert.True(BattleManager.isAllStop());
        float time = BattleManager.Instance.GetTime();
        Hold("RIGHT", 30);
        Assert.Equal(27f, Player.transform.position.x, 2);
        Assert.Equal(time, BattleManager.Instance.GetTime());

        Press("PLUS");
        RunUntil(() => !SceneLoaded("PauseWindow"), 60, "the pause to close");
        Assert.False(BattleManager.isAllStop());
        Hold("RIGHT", 30);
        Assert.True(Player.transform.position.x > 28f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void RecoveryRaisesHpAndMpUpToTheMaxAndTheHudFollows()
    {
        StartEmpty();
        var hp = BattleUIManager.Instance.HitPointOperation;
        var mp = BattleUIManager.Instance.MagicPointOperation;
        // Normal: base 5 / 5, max 10 / 10.
        Assert.Equal(5, Shown(hp));
        Player.recover(3);
        Player.recoverMP(7);
        Assert.Equal(8, Player.HPNow);
        Assert.Equal(10, Player.MPNow);
        Assert.Equal(8, Shown(hp));
        Assert.Equal(10, Shown(mp));
        Assert.True(Player.IsOverDefaulPoint());
        // The result room takes the surplus back to the base, and the god raises what is under it.
        Player.RestoreMaxPoint();
        Assert.Equal(5, Player.HPNow);
        Assert.Equal(5, Player.MPNow);
        Assert.Equal(5, Shown(mp));
        Player.setHP(2);
        Player.setMP(1);
        Assert.True(Player.IsUnderDefaulPoint());
        Player.DefaulPoint();
        Assert.Equal(5, Player.HPNow);
        Assert.Equal(5, Player.MPNow);
        Assert.False(Player.IsUnderDefaulPoint());
        Assert.Equal(5, Shown(hp));
        AssertNoScriptErrors();
    }

    /// <summary>Drops the items at the player's feet through DropItemManager, with an entry for each in its item table.</summary>
    static void Drop(params short[] ids)
    {
        var items = ids.Select(id => (DropItemManager.ItemData)new DropItemManager.ItemData().Set("m_id", id).Set("m_sprite", Battle.Sprite())).ToArray();
        DropItemManager.Instance.Set("m_itemDatas", items);
        foreach (short id in ids) DropItemManager.Instance.drop(id, Player.transform.position, 0, false, 0, true);
    }

    [Fact]
    public void PickedUpItemsHealGiveTheAnkhAndTheGodParts()
    {
        InvisibleStage hidden = null;
        StartEmpty(() =>
        {
            var piece = SceneBuild.New("Invisible", null, typeof(SpriteRenderer), typeof(BoxCollider2D));
            hidden = piece.AddComponent<InvisibleStage>();
            hidden.setupComponent();
            piece.transform.position = new Vector3(40f, 14f, 0f);
        });
        // The god-part tutorials were seen before.
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.Jump);
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.GodEye);
        Drop(521, 531, 541);
        RunUntil(() => Player.HPNow == 6, 60, "the pick-up");
        Assert.Equal(6, Player.MPNow);
        Assert.Equal(6, Shown(BattleUIManager.Instance.HitPointOperation));
        Assert.Equal(6, Shown(BattleUIManager.Instance.MagicPointOperation));
        // The Ankh (value 10): invincible for 10 seconds.
        Assert.True(Player.isInvincibe());
        EngineHost.Frames(590);
        Assert.True(Player.isInvincibe());
        EngineHost.Frames(15);
        Assert.False(Player.isInvincibe());

        // The Foot (611) gives the double jump, the Eye (616) shows the invisible floors.
        Assert.Equal(SpriteMaskInteraction.None, hidden.GetComponent<SpriteRenderer>().maskInteraction);
        Drop(611, 616);
        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[3], 600, "the god parts");
        Assert.True(SaveData.m_playSaveData.m_importantItamFlag[0]);
        Assert.Equal(SpriteMaskInteraction.VisibleOutsideMask, hidden.GetComponent<SpriteRenderer>().maskInteraction);
        Assert.True(hidden.GetComponent<BoxCollider2D>().usedByEffector);
        Press("A");
        Hold("", 12);
        Press("A");
        Assert.True(Player.State.IsJumpTwice());
        AssertNoScriptErrors();
    }

    [Fact]
    public void WithTheArmAJumpTowardALedgeHangsOnItsEdgeAndAClimbsOnTop()
    {
        // A ledge to the right: its face at x 32, its top 3 above the floor.
        StartEmpty(() =>
        {
            var ledge = new GameObject("Ledge") { layer = LayerMask.NameToLayer("Stage"), tag = "Stage" };
            ledge.AddComponent<BoxCollider2D>().size = new Vector2(4f, 3f);
            ledge.transform.position = new Vector3(34f, 12.5f, 0f);
        });
        SaveData.m_playSaveData.SetTutorial((byte)Constants.TutorialType.Cliff);
        // Without the Arm, A toward the face while holding toward it leaves the player at its foot.
        Hold("RIGHT", 60);
        Hold("RIGHT A");
        Assert.False(HoldUntil("RIGHT", () => Player.State.IsState(PlayerState.State.Hang)));
        Assert.Equal(11f, Player.transform.position.y, 2);

        Drop(617);
        RunUntil(() => SaveData.m_playSaveData.m_importantItamFlag[1], 600, "the Arm");
        Hold("RIGHT A");
        Assert.True(HoldUntil("RIGHT", () => Player.State.IsState(PlayerState.State.Hang)), "the hang");
        // Hanging, the player stays at the edge; A climbs onto the top.
        float y = Player.transform.position.y;
        EngineHost.Frames(30);
        Assert.Equal(y, Player.transform.position.y, 2);
        Press("A");
        Assert.False(Player.State.IsState(PlayerState.State.Hang));
        EngineHost.Frames(30);
        Assert.Equal(14f, Player.transform.position.y, 1);
        Assert.True(Player.transform.position.x > 32f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheTutorialsCopyOfThePlayerLeavesTheLivePlayerInCharge()
    {
        Battle.Start(1);
        // The stage load made the Tutorial's demonstration copy of the prefab after the player, and took its controller off.
        var copy = Tutorial.m_model;
        Assert.NotNull(copy);
        Assert.Null(copy.GetComponent<PlayerController>());
        var live = Player;
        Assert.Equal("Player", live.transform.parent.name);
        Assert.True(PlayerController.SetUp);

        // Another copy while the player lives, and its removal, leave the statics to the live player.
        Tutorial.TutorialDataLoad();
        EngineHost.Frame();
        Tutorial.TutorialDataDelete();
        EngineHost.Frame();
        Assert.Same(live, PlayerController.Instance);
        Assert.True(PlayerController.SetUp);
        Hold("RIGHT", 20);
        Assert.True(live.transform.position.x > 28f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void WalkingOffTheStageFallsToDeath()
    {
        Battle.Boot();
        Battle.Register(1);
        PlayerStage.RegisterScenes();
        Battle.ArrangeCharas(1);
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        // Stage 1's floor ends at x 18: beyond it there is no stage cell.
        Assert.True(HoldUntil("LEFT", () => Player.isDead()), "the fall");
        Assert.True(Player.transform.position.x < 18f);
        Assert.Equal(0, Player.HPNow);
        RunUntil(() => SceneLoaded("GameOver"), 120, "GameOver");
        AssertNoScriptErrors();
    }

    [Fact]
    public void UpAtAnOpenGoalGateWalksThePlayerInAndResultReadsItsHpAndMp()
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1);
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.StageGate, 30f, 11f, null, new short[] { (short)StageGate.GateType.NextStage, 2, 0, 0, 0, 0, 0, 0 }));
        PlayerStage.RegisterStageGate();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        var gate = Object.FindObjectOfType<StageGate>();
        gate.Open();
        RunUntil(gate.IsOpen, 60, "the door open");
        Player.setHP(3);
        Player.setMP(2);
        Hold("RIGHT", 28);
        Assert.InRange(Player.transform.position.x, 29f, 30f);

        // UP in the door: control is taken, the player is invincible, walks to the door's x and stands in it.
        Hold("UP");
        Assert.True(Player.State.IsState(PlayerState.State.GoalEvent));
        Assert.True(Player.isInvincibe());
        Hold("LEFT", 30);
        Assert.True(Player.transform.position.x > 29f);
        RunUntil(() => Player.transform.position.x == 30f, 120, "the walk to the door");
        RunUntil(() => !Player.gameObject.activeSelf, 120, "the player to go through");
        // Result opens when the door sound ends and keeps the HP and MP the player came with.
        var result = typeof(Result);
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        RunUntil(() => (int)result.GetField("m_stageClearHP", flags).GetValue(null) == 3, 120, "Result.Open");
        Assert.Equal(2, (int)result.GetField("m_stageClearMP", flags).GetValue(null));
        AssertNoScriptErrors();
    }

    static BaseData.CharaArrangementData Chara(short id, float x)
    {
        return new BaseData.CharaArrangementData { m_id = id, m_posX = x, m_posY = 12f, m_floorX = (int)(x / 18), m_floorY = 48, m_arrangementType = (Constants.CharacterArrangementType)1, m_eventIds = new int[0], m_difficultyDropFlag = new bool[4] };
    }

    [Fact]
    public void ACatClingingToThePlayerIsCarriedUntilItIsHandedOver()
    {
        Battle.Boot();
        Battle.Register(1);
        PlayerStage.RegisterCat();
        Battle.ArrangeCharas(1, Chara(112, 31f));
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        var cat = Assert.IsType<Cat>(Assert.Single(Enemies));
        // The pounce caught the player (CatAttack: within 3.2 in the jump): the cat turns to its clinging state.
        ((EnemyState)cat.Get("m_state")).SetState(EnemyState.State.Action6);
        RunUntil(() => Player.State.IsCatHug(), 30, "the cat to cling");
        Assert.Same(cat, Player.GetHugCat());
        // Held still a moment, then carried in front of the chest wherever the player goes.
        Hold("RIGHT", 10);
        Assert.Equal(27f, Player.transform.position.x, 1);
        Hold("RIGHT", 40);
        Assert.True(Player.transform.position.x > 28f);
        Assert.Equal(Player.PlayerCenterPos.x + 0.4f, cat.transform.position.x, 1);
        Assert.Equal(Player.PlayerCenterPos.y, cat.transform.position.y, 1);

        // The cat area takes it on delivery: the cat lets go, the player is free again.
        Player.catHugEnd();
        Assert.Null(Player.GetHugCat());
        Assert.False(Player.State.IsCatHug());
        Assert.False((bool)cat.Get("m_isFold"));
        Hold("LEFT", 20);
        Assert.True(cat.transform.position.x - Player.transform.position.x > 1f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void WalkingOnFromATransformFloorsStartPointCarriesThePlayerToItsEnd()
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1);
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.TransformFloor, 30f, 11f, new float[] { 36f, 11f, 0, 0, 0, 0, 0, 0 }));
        PlayerStage.RegisterTransformFloor();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        Hold("RIGHT", 30);
        // On point 1 (x 29.4 to 30.6) moving toward point 2: carried at walking speed, whatever the stick says.
        Assert.True((bool)Player.Get("m_isTransformFloorMove"));
        Hold("LEFT", 30);
        Assert.True(Player.transform.position.x > 30.5f);
        Assert.Equal(2.5f, Body.velocity.x);
        RunUntil(() => !(bool)Player.Get("m_isTransformFloorMove"), 300, "the end point");
        // Set down inside point 2's area (x 35.4 to 36.6, checked 0.64 behind the feet).
        Assert.InRange(Player.transform.position.x, 36f, 36.2f);
        Hold("LEFT", 10);
        Assert.True(Player.transform.position.x < 36f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void StandingInAnAntPitSlowsThePlayerAndSixSecondsInItKill()
    {
        Battle.Boot();
        Battle.Register(1);
        PlayerStage.RegisterScenes();
        Battle.ArrangeCharas(1);
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.AntHell, 32f, 10.5f, new float[] { 4f, 2f, 0, 0, 0, 0, 0, 0 }, new short[8]));
        PlayerStage.RegisterAntHell();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        // Jumped into the pit (x 30 to 34, its sand at y 10.5 to 11.5) from above.
        Hold("RIGHT", 18);
        Hold("RIGHT A");
        Hold("RIGHT", 40);
        // After a second in it the player walks at 0.8, the jump is weak and the double jump gone.
        Hold("", 70);
        Assert.InRange(Player.transform.position.x, 30.5f, 33.5f);
        Assert.Equal(0.8f, Player.MovePosPowerRate);
        Assert.Equal(0.1f, Player.JumpPowerRate);
        Assert.False(Player.EnableJumpTwice);
        Hold("RIGHT", 2);
        Assert.Equal(4f, Body.velocity.x, 2);
        Assert.False(Player.isDead());
        // Then sinks to death by the sixth second (AntHell: fall2), and GameOver follows.
        RunUntil(() => Player.isDead(), 300, "the pit");
        Assert.Equal(0, Player.HPNow);
        Assert.Equal(1f, Player.MovePosPowerRate);
        RunUntil(() => SceneLoaded("GameOver"), 120, "GameOver");
        AssertNoScriptErrors();
    }

    [Fact]
    public void ThePlayerRidesTheBallItStandsOnAndPushesTheOneAhead()
    {
        Battle.Boot();
        Battle.Register(1);
        Battle.ArrangeCharas(1);
        // One ball under the player's start (27, 12), one further on.
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.Ball, 27f, 11.5f), Battle.Gimmick(Constants.GimmickType.Ball, 35f, 11.5f));
        PlayerStage.RegisterBall();
        StageConnect.StartConnect(1);
        RunUntil(Battle.Playable, 600);
        var balls = Object.FindObjectsOfType<Ball>().OrderBy(b => b.transform.position.x).ToArray();

        // Moving on top rolls the ball at walking speed, the player on it.
        Hold("RIGHT", 30);
        Assert.True(balls[0].IsRide);
        Assert.InRange(balls[0].transform.position.x, 28.2f, 28.3f);
        Assert.Equal(balls[0].transform.position.x, Player.transform.position.x, 1);
        Assert.Equal(12f, Player.transform.position.y, 1);
        Hold("", 2);
        Assert.False(balls[0].IsRide);

        // Off it and into the next one: pushed ahead at walking speed.
        Hold("RIGHT A");
        Assert.True(HoldUntil("RIGHT", () => balls[1].IsPush), "the push");
        float x = balls[1].transform.position.x;
        Hold("RIGHT", 30);
        Assert.True(balls[1].IsPush);
        Assert.InRange(balls[1].transform.position.x - x, 1.2f, 1.3f);
        Assert.Equal(2.5f, Body.velocity.x);
        Hold("", 2);
        Assert.False(balls[1].IsPush);
        AssertNoScriptErrors();
    }
}
