using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using EventType = Constants.EventActionType;

public class BossTests : GameTest
{
    // The bosses' actions (their ActionType orders).
    static class JackalAct { public const int FallAttack = 0, Move = 1, Breath = 2, FlameRadiation = 3, FirePost = 4; }
    static class SnakeAct { public const int FallAttack = 0, Breath = 1, DoubleAttack = 2, WallBreak = 3; }
    static class SphinxAct { public const int Attack = 0, BitAttack = 1, Beam = 2, Summon = 3; }
    static class SethAct { public const int ShotAttack = 0, FallAttack = 1, Summon = 2, LargeBall = 3, Beam = 4; }
    static class SethSecondAct { public const int ShotAttack = 0, MultipleShotAttack = 1, Move = 2; }

    static EnemyState.State StateOf(EnemyBase boss) { return (EnemyState.State)boss.Get("m_state").Get("m_nowState"); }
    static int StepOf(EnemyBase boss) { return (byte)boss.Get("m_state").Get("m_stepNum"); }

    /// <summary>The player stands at x facing dir (1 right, -1 left) and swings the sword (its box reaches from 0.1 to
    /// 1.5 ahead of the player); the swing is over after 30 frames.</summary>
    static void SwingFrom(float x, float dir)
    {
        PlayerController.Instance.SetPositionAndDir(new Vector2(x, 11f), dir);
        Hold("B");
    }

    /// <summary>Jackal's room: move points at x 40 (faces left), 60 (right) and the centre 50; hazard points
    /// (BossEffect1) at x 30, 42 and 64 under the ceiling; fire posts (BossEffect2) at x 34 and 56.</summary>
    static readonly BaseData.EventArrangementData[] JackalRoom =
    {
        Battle.Event(1, EventType.BossPoint, 40f, 12f, 0),
        Battle.Event(2, EventType.BossPoint, 60f, 12f, 1),
        Battle.Event(3, EventType.BossPoint, 50f, 12f, 2),
        Battle.Event(4, EventType.BossEffect1, 30f, 19f, 0, 0, 5),
        Battle.Event(5, EventType.BossEffect1, 42f, 19f, 0, 0, 5),
        Battle.Event(6, EventType.BossEffect1, 64f, 19f, 0, 0, 5),
        Battle.Event(7, EventType.BossEffect2, 34f, 12f),
        Battle.Event(8, EventType.BossEffect2, 56f, 12f),
    };

    [Fact]
    public void JackalBarksDownHazardsThenTeleportsBreathesAndSweepsFlame()
    {
        var jackal = Battle.StartBoss<Jackal>(Battle.JackalPrefab(new[] { JackalAct.FallAttack, JackalAct.Move, JackalAct.Breath, JackalAct.FlameRadiation }, new[] { JackalAct.FirePost }), 40f, 11f, JackalRoom);
        var ripple = RippleEffect.Instance;

        // The bark: hazards 9104 at the ceiling points away from the boss (not the one above it at x 42), and the
        // screen ripple looping from the mouth until the bark ends, then spreading out.
        RunUntil(() => ripple.IsPlay, 10, "the bark");
        Assert.Equal(2, Battle.Fired(9104));
        Assert.Equal(RippleEffect.PlayType.Normal, ripple.Type);
        int loops = 0;
        float radius = 0f;
        RunUntil(() =>
        {
            if (ripple.Radius < radius) loops++;
            radius = ripple.Radius;
            return StateOf(jackal) == EnemyState.State.Action2;
        }, 200, "the move");
        Assert.True(loops >= 2, "the ripple loops during the bark: " + loops);
        RunUntil(() => !ripple.IsPlay, 60, "the ripple to spread out");

        // The move: faded out, it appears at the other move point, turned right.
        RunUntil(() => jackal.transform.position.x > 55f, 120, "the teleport");
        Assert.Equal(60f, jackal.transform.position.x, 1);
        RunUntil(() => jackal.IsRight(), 10, "the turn");

        // The breath: volleys of 9120, then the flame sweep 9111 at the player.
        RunUntil(() => Battle.Fired(9120) > 0, 200, "the breath");
        RunUntil(() => Battle.Fired(9111) > 0, 300, "the flame radiation");
        AssertNoScriptErrors();
    }

    [Fact]
    public void KingScarabIsDownedByAHitOnItsBallAndOnlyThenTakesDamage()
    {
        var scarab = Battle.StartBoss<KingScarab>(Battle.KingScarabPrefab(), 36f, 11f);
        var ball = scarab.transform.Find("Sphere");
        // It opens with an assault to the left wall, then walks back to the right pushing its ball.
        RunUntil(() => StateOf(scarab) == EnemyState.State.Action1 && !(bool)scarab.Get("m_rotating") && ball.position.x > scarab.transform.position.x, 400, "the walk back");

        // A swing at its body (from behind, out of the ball's reach) does nothing.
        SwingFrom(scarab.transform.position.x - 1.2f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(20, scarab.HPNow);
        Assert.Equal(EnemyState.State.Action1, StateOf(scarab));

        // A swing at the ball (from the front, out of the body's reach) downs it.
        SwingFrom(ball.position.x + 1f, -1f);
        RunUntil(() => StateOf(scarab) == EnemyState.State.Action2 && StepOf(scarab) == 1, 10, "the scarab to go down");
        int downAt = Time.frameCount;
        Assert.Equal(20, scarab.HPNow);

        // Down, its body takes the sword.
        EngineHost.Frames(30);
        SwingFrom(scarab.transform.position.x - 1.2f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(19, scarab.HPNow);

        // For 240 frames; then up again (and into a new assault), and the sword does nothing.
        RunUntil(() => StepOf(scarab) != 1, 300, "the scarab to get up");
        Assert.Equal(240, Time.frameCount - downAt);
        RunUntil(() => StateOf(scarab) == EnemyState.State.Action3, 200, "the next assault");
        SwingFrom(scarab.transform.position.x - 1.2f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(19, scarab.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void JackalAtHalfHpSwitchesToItsStrongTable()
    {
        var jackal = Battle.StartBoss<Jackal>(Battle.JackalPrefab(new[] { JackalAct.Breath }, new[] { JackalAct.Move, JackalAct.FirePost }), 40f, 11f, JackalRoom);

        // 16 of 30: it keeps breathing where it stands.
        jackal.DamageNoAttribute(14);
        EngineHost.Frames(200);
        Assert.Equal(40f, jackal.transform.position.x, 1);
        Assert.Equal(0, Battle.Fired(9110));

        // 15 of 30: after the breath, the strong table: a move to the centre point (a fire post follows), then the
        // fire posts 9110 at the BossEffect2 points.
        jackal.DamageNoAttribute(1);
        RunUntil(() => Battle.Fired(9110) > 0, 300, "the fire posts");
        Assert.Equal(50f, jackal.transform.position.x, 1);
        var posts = BulletManager.Instance.GetComponentsInChildren<Bullet>().Where(b => b.name.StartsWith("9110(")).Select(b => b.transform.position.x).OrderBy(x => x);
        Assert.Equal(new[] { 34f, 56f }, posts);
        AssertNoScriptErrors();
    }

    /// <summary>Snake's room: drop points (BossEffect1) at x 30 and 34 (left of the snake) and 50 (right of it).</summary>
    static readonly BaseData.EventArrangementData[] SnakeRoom =
    {
        Battle.Event(1, EventType.BossEffect1, 30f, 19f, 0, 0, 5, 0),
        Battle.Event(2, EventType.BossEffect1, 34f, 19f, 0, 0, 5, 0),
        Battle.Event(3, EventType.BossEffect1, 50f, 19f, 0, 0, 5, 0),
    };

    [Fact]
    public void SnakeWeakSpotShrinksAStepPerHitMeltsOnTheThirdAndOnlyThenLetsDamageThrough()
    {
        var snake = Battle.StartBoss<Snake>(Battle.SnakePrefab(SnakeAct.Breath), 40f, 11f, SnakeRoom);
        var spot = snake.transform.Find("WeakSpot0").GetComponent<snakeCollider>();
        System.Func<float> target = () => ((Vector3)spot.Get("m_targtSclase")).x;

        // The spot ahead of it (to the left); swings from its left.
        SwingFrom(spot.transform.position.x - 1f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(0.8f, target(), 3);
        Assert.False(spot.IsdamagePossible);
        SwingFrom(spot.transform.position.x - 1f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(0.6f, target(), 3);
        Assert.Equal(30, snake.HPNow);

        // The third melts it: open, its damage box lets the same swing through, and the next one.
        SwingFrom(spot.transform.position.x - 1f, 1f);
        EngineHost.Frames(30);
        Assert.True(spot.IsdamagePossible);
        Assert.Equal(0.1f, target(), 3);
        Assert.Equal(29, snake.HPNow);
        SwingFrom(spot.transform.position.x - 1f, 1f);
        EngineHost.Frames(30);
        Assert.Equal(28, snake.HPNow);

        // 180 frames after melting it closes and grows back.
        RunUntil(() => !spot.IsdamagePossible, 130, "the spot to close");
        Assert.Equal(1f, target(), 3);
        AssertNoScriptErrors();
    }

    [Fact]
    public void SnakeDropsRocksBreathesAndBreaksTheWallsUnderAFlash()
    {
        var snake = Battle.StartBoss<Snake>(Battle.SnakePrefab(SnakeAct.FallAttack, SnakeAct.Breath, SnakeAct.WallBreak), 40f, 11f, SnakeRoom);

        // Drops 9107 at the points on its left only.
        RunUntil(() => Battle.Fired(9107) > 0, 120, "the drops");
        var drops = BulletManager.Instance.GetComponentsInChildren<Bullet>().Where(b => b.name.StartsWith("9107(")).Select(b => b.transform.position.x).OrderBy(x => x);
        Assert.Equal(new[] { 30f, 34f }, drops);
        RunUntil(() => Battle.Fired(9108) > 0, 400, "the breath");

        // The wall break: a white flash, and at its peak the scratch walls break (none is left standing).
        RunUntil(() => GarraLix.Fade.Instance.IsPlay(), 200, "the flash");
        Assert.False(GimmickManager.Instance.IsWallScratchsAllBreakFlag);
        RunUntil(() => GimmickManager.Instance.IsWallScratchsAllBreakFlag, 60, "the walls to break");
        Assert.True(GarraLix.Fade.Instance.IsPlay());
        AssertNoScriptErrors();
    }

    /// <summary>Sphinx's room: hieroglyph points (BossEffect1) at x 30 and 36, a summon point (BossEnemy1) at x 38
    /// for one Mummy (101) at a time.</summary>
    static readonly BaseData.EventArrangementData[] SphinxRoom =
    {
        Battle.Event(1, EventType.BossEffect1, 30f, 13f),
        Battle.Event(2, EventType.BossEffect1, 36f, 13f),
        Battle.Event(3, EventType.BossEnemy1, 38f, 12f, 101, 1, 0),
    };

    [Fact]
    public void SphinxFiresHieroglyphsAndSummonsThenLancesAndTheBeamAsItsHpFalls()
    {
        var sphinx = Battle.StartBoss<Sphinx>(Battle.SphinxPrefab(new[] { SphinxAct.Attack, SphinxAct.Summon }, new[] { SphinxAct.BitAttack }, new[] { SphinxAct.Beam }, 60f), 45f, 11f, SphinxRoom);
        var enemies = (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList");

        // Phase 1: hieroglyph shots 9103 at the points, the first one too warned of (effect 1126) before it flies, and
        // the summon: a Mummy at the summon point (effect 1102), one at a time however often it calls.
        RunUntil(() => EffectManager.Instance.GetComponentsInChildren<Effect>().Any(e => e.name == "1126"), 60, "the first warning");
        Assert.Equal(0, Battle.Fired(9103));
        RunUntil(() => Battle.Fired(9103) > 0, 60, "the hieroglyphs");
        RunUntil(() => enemies.OfType<Mummy>().Any(), 100, "the summon");
        var mummy = enemies.OfType<Mummy>().Single();
        Assert.Equal(38f, mummy.transform.position.x, 1);
        Assert.Contains(EffectManager.Instance.GetComponentsInChildren<Effect>(), e => e.name == "1102" && e.transform.position.x == 38f);
        RunUntil(() => StateOf(sphinx) == EnemyState.State.Action4 && StepOf(sphinx) == 3, 200, "the second summon");
        Assert.Same(mummy, enemies.OfType<Mummy>().Single());

        // 24 of 40 HP (60 %): the lances 9113; 12 (30 %): the beam 9114.
        sphinx.DamageNoAttribute(16);
        RunUntil(() => Battle.Fired(9113) == 3, 300, "the lances");
        sphinx.DamageNoAttribute(12);
        RunUntil(() => Battle.Fired(9114) > 0, 300, "the beam");
        Assert.Equal(0, Battle.Fired(9103));
        AssertNoScriptErrors();
    }

    [Fact]
    public void SphinxEyesLetDamageThroughForFiveSecondsThenShutForEight()
    {
        var sphinx = Battle.StartBoss<Sphinx>(Battle.SphinxPrefab(new[] { SphinxAct.Attack }, new[] { SphinxAct.Attack }, new[] { SphinxAct.Attack }), 45f, 11f, SphinxRoom);
        var eye = sphinx.transform.Find("Eye0").GetComponent<Eyes>();

        sphinx.DamageNoAttribute(1);
        Assert.Equal(39, sphinx.HPNow);
        int openedAt = Time.frameCount;
        RunUntil(() => (bool)eye.Get("m_isClose"), 320, "the eyes to shut");
        Assert.Equal(300, Time.frameCount - openedAt);
        sphinx.DamageNoAttribute(1);
        Assert.Equal(39, sphinx.HPNow);

        int shutAt = Time.frameCount;
        RunUntil(() => !(bool)eye.Get("m_isClose"), 500, "the eyes to open");
        Assert.Equal(480, Time.frameCount - shutAt);
        sphinx.DamageNoAttribute(1);
        Assert.Equal(38, sphinx.HPNow);
        AssertNoScriptErrors();
    }

    /// <summary>Seth's room: move points at x 40 (faces left), 56 (right) and the centre 48; stone points (BossEffect1)
    /// at x 30 and 54 under the ceiling.</summary>
    static readonly BaseData.EventArrangementData[] SethRoom =
    {
        Battle.Event(1, EventType.BossPoint, 40f, 12f, 0),
        Battle.Event(2, EventType.BossPoint, 56f, 12f, 1),
        Battle.Event(3, EventType.BossPoint, 48f, 12f, 2),
        Battle.Event(4, EventType.BossEffect1, 30f, 19f, 0, 0, 5),
        Battle.Event(5, EventType.BossEffect1, 54f, 19f, 0, 0, 5),
    };

    static Attak.AttackData Magic(Constants.AttributeType element, int atk = 2) { return new Attak.BulletAttack(atk, element, false).AttackData; }
    static Constants.AttributeType[] FireThenIce = { Constants.AttributeType.Fire, Constants.AttributeType.Ice };

    [Fact]
    public void SethTakesDamageOnlyFromTheCurrentElementWhichChangesWithEachJump()
    {
        var seth = Battle.StartBoss<Seth>(Battle.SethPrefab(FireThenIce, new[] { SethAct.FallAttack }, new[] { SethAct.FallAttack }), 40f, 11f, SethRoom);

        // Fire first, with the fire aura 9122 at its feet: ice does nothing, fire hurts.
        EngineHost.Frame();
        Assert.Equal(1, Battle.Fired(9122));
        Assert.False(seth.damage(Magic(Constants.AttributeType.Ice)));
        Assert.True(seth.damage(Magic(Constants.AttributeType.Fire)));
        Assert.Equal(38, seth.HPNow);

        // The jump lands it at the next move point with the next element and its aura (ice, 9123).
        RunUntil(() => Battle.Fired(9123) == 1, 200, "the landing");
        Assert.Equal(56f, seth.transform.position.x, 1);
        Assert.Equal(0, Battle.Fired(9122));
        Assert.False(seth.damage(Magic(Constants.AttributeType.Fire)));
        Assert.True(seth.damage(Magic(Constants.AttributeType.Ice)));
        Assert.Equal(36, seth.HPNow);

        // Then its stones 9109 fall at the points away from it (not at x 54).
        RunUntil(() => Battle.Fired(9109) > 0, 60, "the stones");
        Assert.Equal(30f, BulletManager.Instance.GetComponentsInChildren<Bullet>().Single(b => b.name.StartsWith("9109(")).transform.position.x);
        AssertNoScriptErrors();
    }

    [Fact]
    public void SethFadesOutOverTwentyFramesWhenItJumps()
    {
        var seth = Battle.StartBoss<Seth>(Battle.SethPrefab(FireThenIce, new[] { SethAct.FallAttack }, new[] { SethAct.FallAttack }), 40f, 11f, SethRoom);
        var material = ((List<Material>)seth.m_flash.Get("m_materialList"))[0];

        // Once its jump is under way it fades from 1 to 0 in 0.05 steps, then waits unseen.
        RunUntil(() => StepOf(seth) == 2, 30, "the jump");
        var alphas = new List<float>();
        for (int i = 0; i < 21; i++) { alphas.Add(material.color.a); EngineHost.Frame(); }
        Assert.InRange(alphas[0], 0.9f, 1f);
        Assert.InRange(alphas[10], 0.35f, 0.6f);
        Assert.Equal(0f, alphas[20]);
        Assert.All(alphas, a => Assert.InRange(a, -0.1f, 1f));
        // Faded in again at the next point.
        RunUntil(() => material.color.a == 1f, 60, "the fade-in");
        Assert.Equal(56f, seth.transform.position.x, 1);
        AssertNoScriptErrors();
    }

    [Fact]
    public void SethEntersItsPhasesAtSeventyAndFiftyPercentAndItsStrongTableOnlyAtHalf()
    {
        var seth = Battle.StartBoss<Seth>(Battle.SethPrefab(new[] { Constants.AttributeType.Fire }, new[] { SethAct.ShotAttack, SethAct.FallAttack }, new[] { SethAct.Beam }), 40f, 11f, SethRoom);

        // 28 of 40 (70 %): the second phase on the normal table: its shot 9101, then the jump lands at the centre and
        // the large ball 9112 follows; no beam.
        Assert.True(seth.damage(Magic(Constants.AttributeType.Fire, 12)));
        bool shot = false, beam = false;
        RunUntil(() =>
        {
            shot |= Battle.Fired(9101) > 0;
            beam |= Battle.Fired(9117) > 0;
            return Battle.Fired(9112) > 0;
        }, 600, "the large ball");
        Assert.True(shot);
        Assert.False(beam);
        Assert.Equal(48f, seth.transform.position.x, 1);

        // 20 (50 %): after the large ball the third phase, and at half HP the strong table: the beam 9117.
        Assert.True(seth.damage(Magic(Constants.AttributeType.Fire, 8)));
        RunUntil(() => Battle.Fired(9117) > 0, 900, "the beam");
        AssertNoScriptErrors();
    }

    [Fact]
    public void SethsBodyStaysWhenItDiesAndTheBossBattleIsCleared()
    {
        var seth = Battle.StartBoss<Seth>(Battle.SethPrefab(new[] { Constants.AttributeType.Fire }, new[] { SethAct.ShotAttack }, new[] { SethAct.ShotAttack }), 40f, 11f, SethRoom);
        EngineHost.Frames(5);

        Assert.True(seth.damage(Magic(Constants.AttributeType.Fire, 40)));
        EngineHost.Frames(120);
        Assert.True(seth.IsDead);
        Assert.True(seth.gameObject.activeSelf);
        Assert.Equal(40f, seth.transform.position.x, 1);
        // The clear: the time saved and the battle's exit event queued.
        Assert.Equal(BattleManager.Instance.GetTime(), GarraLix.SaveData.m_playSaveData.m_stageClearTime);
        Assert.Equal(1, EventManager.Instance.GetEventStackCount());
        AssertNoScriptErrors();
    }

    [Fact]
    public void SethSecondFloatsFiresAHomingShotThatFlipsTheScreenAndVolleysFromItsHands()
    {
        var seth = Battle.StartBoss<SethSecond>(Battle.SethSecondPrefab(SethSecondAct.ShotAttack, SethSecondAct.MultipleShotAttack), 34f, 13f);
        var ripple = RippleEffect.Instance;

        // It floats, bobbing up (and down again) as it drifts, while its homing shot 9116 closes on the player; the
        // hit flips the screen and plays the flip ripple there.
        float highest = 13f;
        RunUntil(() =>
        {
            highest = Mathf.Max(highest, seth.transform.position.y);
            return ripple.IsPlay;
        }, 200, "the homing shot to hit");
        Assert.True(highest > 13.5f, "it rises: " + highest);
        Assert.True(CameraManager.Instance.isEventReverse());
        Assert.Equal(RippleEffect.PlayType.Flip, ripple.Type);
        Assert.InRange(ripple.Center.x, 26.5f, 28f);
        RunUntil(() => CameraManager.Instance.transform.eulerAngles.z == 180f, 60, "the screen to turn over");
        RunUntil(() => seth.transform.position.y < highest - 0.5f, 120, "it sinks");

        // Its volley 9102: one shot from each point of the hand away from the player (the right one).
        RunUntil(() => Battle.Fired(9102) > 0, 200, "the volley");
        float handX = seth.transform.Find("RightHand").position.x;
        var shots = BulletManager.Instance.GetComponentsInChildren<Bullet>().Where(b => b.name.StartsWith("9102(")).ToArray();
        Assert.Equal(2, shots.Length);
        Assert.All(shots, b => Assert.InRange(b.transform.position.x, handX - 0.5f, handX + 0.5f));
        AssertNoScriptErrors();
    }
}
