using System.Collections.Generic;
using System.Linq;
using GarraLix.Audio;
using UnityEngine;
using Xunit;

/// <summary>
/// The non-boss enemies: spawned in stage 1 by CharaArrangementDB (or as the time-up enemy), set up from EnemyDB by
/// EnemyManager, and run on the frame loop with the player present (Battle.SpawnEnemy, Support/Enemies.cs).
/// </summary>
public class EnemyTests : GameTest
{
    static PlayerController Player { get { return PlayerController.Instance; } }

    static float X(Component c) { return c.transform.position.x; }

    static float Y(Component c) { return c.transform.position.y; }

    /// <summary>The player draws the sword (as picking it up does) and swings once when the enemy is within reach.</summary>
    static void SwingAt(EnemyBase enemy)
    {
        Player.activeWeapon();
        RunUntil(() => X(enemy) <= X(Player) + 1.85f, 600, "the enemy within the sword's reach");
        Press("B");
    }

    /// <summary>The flash colour on the enemy's model (FlashControl's _WColor).</summary>
    static Color WhiteColor(EnemyBase enemy)
    {
        return enemy.GetComponentInChildren<MeshRenderer>().materials[0].GetColor("_WColor");
    }

    /// <summary>Runs frames until a bullet of this id not seen yet appears, and returns it.</summary>
    static Bullet NextShot(int id, HashSet<Bullet> seen, int maxFrames = 600)
    {
        Bullet shot = null;
        RunUntil(() => (shot = Battle.LiveBullets(id).FirstOrDefault(seen.Add)) != null, maxFrames, "bullet " + id);
        return shot;
    }

    // ---- shared jobs ----

    [Fact]
    public void ARoomEnemyIsPlacedFromItsArrangementWithItsEnemyDbStatus()
    {
        var magician = Battle.SpawnEnemy<IceMagician>(Battle.EnemyEntry(115, 40f, right: true));

        Assert.Equal("Enemy", magician.transform.parent.name);
        Assert.Equal(40f, X(magician), 2);
        Assert.Equal(11f, magician.transform.position.y, 1);
        Assert.True(magician.IsRight());
        // EnemyDB 115: HP 4, attack 1, ice x0, fire x2.
        Assert.Equal(4, magician.HPNow);
        Assert.Equal(1, magician.AttackInfo.AttackData.m_atk);
        Assert.Equal(0, magician.Status.GetDamageTolerance(Constants.AttributeType.Ice));
        Assert.Equal(2, magician.Status.GetDamageTolerance(Constants.AttributeType.Fire));
        Assert.Same(Player.transform, magician.Get("m_target"));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheSwordHurtsAnEnemyWhichFlashesAndIsKnockedBackInAHitStop()
    {
        var mummy = Battle.SpawnEnemy<Mummy>(Battle.EnemyEntry(101, 31f));
        SwingAt(mummy);

        Assert.Equal(2, mummy.HPNow);
        Assert.NotEqual(0f, WhiteColor(mummy).r);
        Assert.Equal(1, Battle.ShownEffects(1111));
        var animator = mummy.GetComponentInChildren<Animator>();
        Assert.Equal(0f, animator.speed);
        float x = X(mummy);
        EngineHost.Frames(10);
        Assert.Equal(1f, animator.speed);
        Assert.True(X(mummy) > x + 0.2f, "knocked back away from the player");
        Assert.Equal(0f, WhiteColor(mummy).r);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnEnemyWhoseFlashNamesItsRendererFlashesWhenHurt()
    {
        Battle.PrepareEnemyStage(Battle.EnemyEntry(101, 31f));
        // The model's renderer named on its FlashControl, instead of left for it to find.
        Battle.RegisterEnemyTemplate<Mummy>(101, new Vector2(0.8f, 1.8f), 0.8f,
            (e, t) => t.GetComponentInChildren<FlashControl>().Set("m_render", new Renderer[] { t.GetComponentInChildren<MeshRenderer>() }));
        Battle.StartEnemyStage();
        var mummy = Battle.SpawnedEnemy<Mummy>();
        SwingAt(mummy);

        Assert.Equal(2, mummy.HPNow);
        Assert.NotEqual(0f, WhiteColor(mummy).r);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(101, 31f, Constants.AttributeType.Fire, 1)]    // Mummy: fire x2
    [InlineData(115, 28.6f, Constants.AttributeType.Ice, 4)]   // Ice Magician: ice x0, immune
    public void TheDamageIsTheAttackTimesTheEnemysToleranceOfItsElement(short id, float x, Constants.AttributeType element, int hpLeft)
    {
        var enemy = Battle.SpawnEnemy<EnemyBase>(Battle.EnemyEntry(id, x));
        Player.WeaponType = element;
        SwingAt(enemy);

        Assert.Equal(hpLeft, enemy.HPNow);
        // No damage: the sword's no-damage spark (effect 1101) and no flash.
        bool immune = hpLeft == enemy.StatusBaseData.m_hp;
        Assert.Equal(immune ? 1 : 0, Battle.ShownEffects(1101));
        Assert.Equal(immune, WhiteColor(enemy).r == 0f);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnEnemyTouchingThePlayerHurtsItThroughItsWeaponAgainOnlyAfterTheInvincibility()
    {
        var mummy = Battle.SpawnEnemy<Mummy>(Battle.EnemyEntry(101, 31f));
        RunUntil(() => Player.HPNow < 5, 600, "the contact");

        Assert.Equal(4, Player.HPNow);
        Assert.Equal(1, Battle.ShownEffects(Constants.EffectID.Damage));
        EngineHost.Frames(30);
        Assert.Equal(4, Player.HPNow);
        RunUntil(() => Player.HPNow < 4, 600, "the next contact");
        Assert.Equal(3, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AKilledEnemyDropsItsItemDissolvesAndRevivesWhereItWasPlacedAfterItsRevivalTime()
    {
        Battle.LogSe();
        var mummy = Battle.SpawnEnemy<Mummy>(Battle.EnemyEntry(101, 31f, firstDrop: 521));
        Player.WeaponType = Constants.AttributeType.Fire;
        SwingAt(mummy);
        EngineHost.Frames(30);
        SwingAt(mummy);

        Assert.Equal(0, mummy.HPNow);
        int death = Time.frameCount;
        Assert.Equal(1, Battle.SePlays(SE_ID.ENEMY_DIED));
        Assert.Single((List<DropItem>)DropItemManager.Instance.Get("m_items"));
        Assert.False(mummy.Weapon.GetComponent<Collider2D>().enabled);
        var material = mummy.GetComponentInChildren<MeshRenderer>().materials[0];
        RunUntil(() => material.GetFloat("_Threshold") > 0f, 300, "the dissolve");
        Assert.True(mummy.IsDead);
        Assert.True(mummy.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Die"));
        RunUntil(() => !mummy.gameObject.activeSelf, 300, "the enemy hidden");
        Assert.Contains(mummy, (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList"));

        // EnemyDB 101: revival time 30 s from the death.
        RunUntil(() => mummy.gameObject.activeSelf, 2000, "the revival");
        Assert.InRange(Time.frameCount - death, 1800, 1802);
        Assert.Equal(3, mummy.HPNow);
        Assert.Equal(31f, X(mummy), 1);
        Assert.Equal(1, Battle.ShownEffects(1102));
        Assert.True(material.color.a < 0.1f, "fading in");
        EngineHost.Frames(30);
        Assert.Equal(1f, material.color.a, 2);
        Assert.Equal(1, Battle.SePlays(SE_ID.ENEMY_DIED));
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(101, 0, true)]     // Mummy on poison
    [InlineData(108, 1, false)]    // Fire Scarab on lava: EnemyDB marks it unaffected
    [InlineData(104, 0, true)]     // Strong Fencer Mummy: a gimmick's attack pierces its shield
    public void ADamageFloorUnderAnEnemyKillsItUnlessItsEnemyDbMarksItUnaffected(short id, short lava, bool killed)
    {
        Battle.PrepareEnemyStage(Battle.EnemyEntry(id, 40f));
        Battle.RegisterHazardFloor();
        Battle.ArrangeGimmicks(1, Battle.Gimmick(Constants.GimmickType.DamageFloor, 38.5f, 10.5f, sParam: new short[] { lava, 0, 4, 0, 0, 0, 0, 0 }));
        Battle.StartEnemyStage();
        var enemy = Battle.SpawnedEnemy<EnemyBase>();

        Assert.Equal(killed, enemy.isDead());
        Assert.Equal(killed ? 0 : enemy.StatusBaseData.m_hp, enemy.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheWaitBetweenThrowsOnCasualIsTheSameAfterTwoRevivals()
    {
        Battle.PrepareEnemyStage(Battle.EnemyEntry(102, 31f));
        Battle.Boot();
        GarraLix.SaveData.m_playSaveData.m_difficultyType = (byte)Constants.DifficultyType.Casual;
        StageConnect.StartConnect(1);
        var lances = new HashSet<Bullet>();
        NextShot(9004, lances);
        int first = Time.frameCount;
        NextShot(9004, lances);
        int second = Time.frameCount;
        var lance = Battle.SpawnedEnemy<LanceMummy>();
        // Two falls out of the stage (BattleManager's fall-out check calls fall()): each revives it on its next update.
        for (int i = 0; i < 2; i++)
        {
            lance.fall();
            RunUntil(() => lance.gameObject.activeSelf && !lance.IsDead, 10, "the revival");
        }

        NextShot(9004, lances);
        int third = Time.frameCount;
        NextShot(9004, lances);
        int fourth = Time.frameCount;
        Assert.Equal(second - first, fourth - third);
        AssertNoScriptErrors();
    }

    [Fact]
    public void PetrifyingAnEnemyWithoutAWeaponFreezesItUntilReleased()
    {
        Battle.PrepareEnemyStage(Battle.EnemyEntry(116, 33f));
        Battle.RegisterEnemyTemplate<DarkMagician>(116, new Vector2(0.8f, 1.8f), 0f, (e, t) => e.Set("m_chageEffectPoint", t).Set("m_chageEffectID", 1030), withWeapon: false);
        Battle.StartEnemyStage();
        var magician = Battle.SpawnedEnemy<DarkMagician>();
        var animator = magician.GetComponentInChildren<Animator>();
        RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Attack"), 300, "the charge");

        // As WallScratch does when its mural is repaired over the enemy, and when it is broken again.
        magician.Petrification();
        EngineHost.Frames(60);
        Assert.Empty(Battle.LiveBullets(9011));
        Assert.Equal(0f, animator.speed);
        Assert.False(magician.GetComponentInChildren<EnemyDamageCollider>().GetComponent<Collider2D>().enabled);

        magician.PetrificationCancellation();
        RunUntil(() => Battle.LiveBullets(9011).Count == 1, 40, "the shot after the release");
        Assert.True(magician.GetComponentInChildren<EnemyDamageCollider>().GetComponent<Collider2D>().enabled);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AWallBreakKillsAnEnemyWithoutARigidbodyAndHidesIt()
    {
        Battle.PrepareEnemyStage(Battle.EnemyEntry(101, 33f));
        // No rigidbody named on the enemy, as HitStop and the death's knockback allow.
        Battle.RegisterEnemyTemplate<Mummy>(101, new Vector2(0.8f, 1.8f), 0.8f, (e, t) => e.Set("m_rigibody", null));
        Battle.StartEnemyStage();
        var mummy = Battle.SpawnedEnemy<Mummy>();

        // As WallScratch does when its mural breaks over the enemy: it dissolves (60 frames) and is hidden to revive.
        mummy.BreakDamage();
        Assert.True(mummy.isDead());
        RunUntil(() => !mummy.gameObject.activeSelf, 90, "the enemy hidden");
        AssertNoScriptErrors();
    }

    // ---- behaviours ----

    [Fact]
    public void AMummyOutOfRangePatrolsTurningBackAtTheLedgeAndAtAWall()
    {
        // The floor ends at x 18; a wall stands at x 21.5; the player (x 27) is out of its sensing range 6.
        var mummy = Battle.SpawnEnemy<Mummy>(Battle.EnemyEntry(101, 19.5f), new Rect(21.5f, 11f, 1f, 4f));
        float minX = X(mummy), maxX = X(mummy), minY = mummy.transform.position.y;
        int turns = 0;
        bool right = mummy.IsRight();
        for (int i = 0; i < 480; i++)
        {
            EngineHost.Frame();
            minX = Mathf.Min(minX, X(mummy));
            maxX = Mathf.Max(maxX, X(mummy));
            minY = Mathf.Min(minY, mummy.transform.position.y);
            if (mummy.IsRight() != right) { turns++; right = !right; }
        }

        Assert.True(turns >= 2, "turned at both ends");
        Assert.InRange(minX, 17.9f, 18.3f);
        Assert.InRange(maxX, 20.2f, 20.6f);
        Assert.Equal(11f, minY, 1);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AMummyInRangeTurnsToThePlayerAndStopsAtTheLedgeBetweenThem()
    {
        // A ledge 2 high from x 29 to 35; the mummy placed on it facing away from the player below (x 27).
        var mummy = Battle.SpawnEnemy<Mummy>(Battle.EnemyEntry(101, 31.5f, 14f, right: true), new Rect(29f, 11f, 6f, 2f));
        EngineHost.Frames(300);

        Assert.False(mummy.IsRight());
        Assert.InRange(X(mummy), 28.9f, 29.3f);
        Assert.Equal(13f, mummy.transform.position.y, 1);
        Assert.Equal(5, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ALanceMummyThrowsLance9004WhichHurtsThePlayer()
    {
        var lance = Battle.SpawnEnemy<LanceMummy>(Battle.EnemyEntry(102, 31f));
        var lances = new HashSet<Bullet>(Battle.LiveBullets(9004));
        var bullet = NextShot(9004, lances);
        int hp = Player.HPNow;

        Assert.True(X(bullet) < X(lance), "thrown ahead");
        RunUntil(() => Player.HPNow < hp, 120, "the lance hitting the player");
        Assert.Equal(hp - 1, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AFencerMummySwingsBacksOffAndAdvancesToSwingAgainItsWeaponOnlyActiveInTheSwing()
    {
        Battle.LogSe();
        var fencer = Battle.SpawnEnemy<FencerMummy>(Battle.EnemyEntry(103, 33f));
        var animator = fencer.GetComponentInChildren<Animator>();
        var weapon = fencer.Weapon.GetComponent<Collider2D>();
        var swings = new List<(int start, int frames, float gap)>();
        float farthest = 0f;
        for (int i = 0; i < 1100 && (swings.Count < 2 || weapon.enabled); i++)
        {
            EngineHost.Frame();
            if (weapon.enabled)
            {
                Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Attack"));
                if (swings.Count == 0 || swings[swings.Count - 1].start + swings[swings.Count - 1].frames != Time.frameCount) swings.Add((Time.frameCount, 0, X(fencer) - X(Player)));
                var last = swings[swings.Count - 1];
                swings[swings.Count - 1] = (last.start, last.frames + 1, last.gap);
            }
            if (swings.Count == 1) farthest = Mathf.Max(farthest, X(fencer) - X(Player));
        }

        Assert.Equal(2, swings.Count);
        Assert.All(swings, s => Assert.Equal(5, s.frames));
        // It backs off 5 after the swing, then comes back within 2 of the player to swing again.
        Assert.InRange(farthest - swings[0].gap, 4.9f, 5.1f);
        Assert.InRange(swings[1].gap, 1.5f, 2f);
        Assert.Equal(2, Battle.ShownEffects(1001));
        Assert.Equal(2, Battle.SePlays(SE_ID.PLAYER_ATTACK));
        Assert.Equal(4, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(false, 8)]    // facing the player: the shield blocks the swing
    [InlineData(true, 7)]     // walking away: the player catches up and strikes its back
    public void AStrongFencerMummysShieldBlocksTheSwordFromTheFrontOnly(bool walkingAway, int hpLeft)
    {
        Battle.LogSe();
        // Facing the player, a wall behind it keeps it close.
        var fencer = Battle.SpawnEnemy<StrongFencerMummy>(Battle.EnemyEntry(104, 30f, right: walkingAway), walkingAway ? new Rect[0] : new[] { new Rect(31f, 11f, 1f, 4f) });
        int shields = Battle.ShownEffects(1101);
        Player.activeWeapon();
        while (walkingAway && X(fencer) > X(Player) + 1.8f) Hold("RIGHT");
        SwingAt(fencer);

        Assert.Equal(hpLeft, fencer.HPNow);
        // Blocked: the shield's sound and spark (effect 1101), and the sword's no-damage spark.
        bool blocked = !walkingAway;
        Assert.Equal(blocked ? 1 : 0, Battle.SePlays(SE_ID.SHIELD));
        Assert.Equal(shields + (blocked ? 2 : 0), Battle.ShownEffects(1101));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AStrongFencerMummyWarnsInRedThenStrikesOverheadItsWeaponOnlyActiveInTheStrike()
    {
        Battle.LogSe();
        // A wall behind it cuts its backing off short.
        var fencer = Battle.SpawnEnemy<StrongFencerMummy>(Battle.EnemyEntry(104, 30f), new Rect(31f, 11f, 1f, 4f));
        var animator = fencer.GetComponentInChildren<Animator>();
        var weapon = fencer.Weapon.GetComponent<Collider2D>();
        float red = 0f;
        RunUntil(() =>
        {
            red = Mathf.Max(red, WhiteColor(fencer).r);
            return animator.GetCurrentAnimatorStateInfo(0).IsName("Attack2");
        }, 900, "the overhead strike");
        int effects = Battle.ShownEffects(1003), sounds = Battle.SePlays(SE_ID.PLAYER_ATTACK), active = 0;
        Assert.InRange(red, 0.95f, 1f);
        Assert.Equal(0f, WhiteColor(fencer).r);
        while (animator.GetCurrentAnimatorStateInfo(0).IsName("Attack2"))
        {
            EngineHost.Frame();
            if (weapon.enabled) active++;
        }

        Assert.Equal(7, active);
        Assert.False(weapon.enabled);
        Assert.Equal(effects + 1, Battle.ShownEffects(1003));
        Assert.Equal(sounds + 1, Battle.SePlays(SE_ID.PLAYER_ATTACK));
        AssertNoScriptErrors();
    }

    [Fact]
    public void ALionRoarsTracksThePlayerLeaningWithTheGroundAndPounces()
    {
        Battle.LogSe();
        Battle.PrepareEnemyStage(Battle.EnemyEntry(111, 33f));
        // A bump 1 high between x 28 and 32.
        Battle.StageSceneWith(() => Battle.ExtraStagePolygon(new Vector2(28f, 11f), new Vector2(32f, 11f), new Vector2(30f, 12f)));
        Battle.StartEnemyStage();
        var lion = Battle.SpawnedEnemy<Lion>();
        var animator = lion.GetComponentInChildren<Animator>();

        // The player comes within 5: it stands up roaring.
        while (X(lion) - X(Player) > 4.5f) Hold("RIGHT");
        EngineHost.Frame();
        Assert.Equal(1, Battle.SePlays(SE_ID.LION_VOICE_1));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Start"));

        // The player runs off: it follows, nose up on the way up the bump and down on the way down (26.6°). At the
        // sharp top, where leaning lifts it out of reach of its 0.5 ground ray, it rocks a while.
        Hold("LEFT", 80);
        var pitches = new HashSet<int>();
        RunUntil(() =>
        {
            pitches.Add(Mathf.RoundToInt(lion.transform.eulerAngles.x));
            return Battle.SePlays(SE_ID.JUMP) == 1;
        }, 900, "the pounce");
        Assert.Equal(new HashSet<int> { 0, 333, 27 }, pitches);
        Assert.True(X(Player) + 5f > X(lion), "within its attack range 5");

        // The pounce: a leap with effect 1035, the landing with effect 1139.
        Assert.Equal(2, Battle.ShownEffects(1035));
        Assert.Equal(2, Battle.SePlays(SE_ID.LION_VOICE_1));
        float start = X(lion), top = 0f;
        RunUntil(() =>
        {
            top = Mathf.Max(top, lion.transform.position.y);
            return Battle.ShownEffects(1139) == 1;
        }, 120, "the landing");
        Assert.True(top > 12f, "in the air");
        Assert.True(X(lion) < start - 2f, "leapt at the player");
        Assert.Equal(11f, lion.transform.position.y, 1);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ACatIsNeverHurtAndPouncesOnThePlayerToClingToIt()
    {
        Battle.LogSe();
        var cat = Battle.SpawnEnemy<Cat>(Battle.EnemyEntry(112, 33f));
        while (X(cat) - X(Player) > 4.5f) Hold("RIGHT");
        RunUntil(() => Battle.SePlays(SE_ID.CAT_VOICE_1) == 1, 5, "the cat standing up");

        // The player walks up to it while it stands up, and strikes.
        Player.activeWeapon();
        while (X(cat) - X(Player) > 1.8f) Hold("RIGHT");
        Press("B");
        Assert.Equal(1, cat.HPNow);
        Assert.Equal(0f, WhiteColor(cat).r);
        Assert.Equal(1, Battle.ShownEffects(1101));

        RunUntil(() => Player.GetHugCat() == cat, 300, "the cat clinging");
        Assert.Equal(1, Battle.SePlays(SE_ID.CRY_FLY_CAT));
        Hold("LEFT", 30);
        EngineHost.Frame();
        Assert.Equal(Player.PlayerCenterPos.y, cat.transform.position.y, 1);
        Assert.InRange(Mathf.Abs(X(cat) - X(Player)), 0.2f, 0.6f);
        Assert.Equal(5, Player.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnAreaCatWokenByUpFreezesTheWorldUntilItClingsToThePlayer()
    {
        var cat = Battle.SpawnEnemy<Cat>(Battle.EnemyEntry(112, 28f, catArea: 1));
        EngineHost.Frames(30);
        Assert.Equal(Cat.CatAreaModeEnum.IGNITION, cat.CatAreaMode);

        Hold("UP");
        Assert.Equal(Cat.CatAreaModeEnum.AWAKE, cat.CatAreaMode);
        Assert.True(BulletManager.Instance.IsStop && EffectManager.Instance.IsStop && GimmickManager.Instance.IsStop);
        RunUntil(() => Player.GetHugCat() == cat, 300, "the cat clinging");
        Assert.False(BulletManager.Instance.IsStop || EffectManager.Instance.IsStop || GimmickManager.Instance.IsStop);
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnEagleRisesWhenItSensesThePlayerThenDivesOntoItAndClimbsBack()
    {
        Battle.LogSe();
        var eagle = Battle.SpawnEnemy<Eagle>(Battle.EnemyEntry(105, 35f, 14f));
        Assert.Equal(0, Battle.SePlays(SE_ID.FLAP));
        // The player comes within its sensing range 8: it takes off and rises 3.
        Hold("RIGHT", 10);
        RunUntil(() => Y(eagle) >= 16.9f, 120, "the rise");
        Assert.Equal(1, Battle.SePlays(SE_ID.FLAP));
        Assert.Equal(1, Battle.ShownEffects(Constants.EffectID.AttackEffectEagle));

        float low = Y(eagle);
        RunUntil(() => { low = Mathf.Min(low, Y(eagle)); return Player.HPNow < 5; }, 300, "the dive hitting the player");
        Assert.Equal(4, Player.HPNow);
        Assert.True(low < 12.5f, "dived down to the player");
        Assert.Equal(1, Battle.SePlays(SE_ID.EAGLE_ATTACK_CRY));
        RunUntil(() => Y(eagle) > 13.9f, 120, "the climb back");
        AssertNoScriptErrors();
    }

    [Fact]
    public void AStrongEagleFeintsFirstThenDivesFiringBullet9009()
    {
        Battle.LogSe();
        var eagle = Battle.SpawnEnemy<StrongEagle>(Battle.EnemyEntry(106, 35f, 14f));
        Hold("RIGHT", 10);
        RunUntil(() => Battle.SePlays(SE_ID.EAGLE_ATTACK_CRY) == 1, 300, "the first dive");
        RunUntil(() => Battle.SePlays(SE_ID.EAGLE_ATTACK_CRY) == 2, 300, "the second dive");
        Assert.Equal(0, Battle.SePlays(SE_ID.TORNADO));

        RunUntil(() => Battle.LiveBullets(9009).Count == 1, 120, "the shot");
        Assert.Equal(1, Battle.SePlays(SE_ID.TORNADO));
        Assert.True(Y(eagle) < 12f, "fired at the bottom of the dive");
        AssertNoScriptErrors();
    }

    [Fact]
    public void AScarabsBallTakesTheSwordForIt()
    {
        var scarab = Battle.SpawnEnemy<Scarab>(Battle.EnemyEntry(107, 33f));
        var ball = scarab.GetComponentInChildren<ScarabSphere>();
        Player.activeWeapon();
        // The ball rolls one unit ahead of it: strike when the ball is within reach and the beetle is not.
        RunUntil(() => X(scarab) <= X(Player) + 2.8f, 600, "the ball within reach");
        Press("B");

        Assert.Equal(3, scarab.HPNow);
        Assert.True(ball.isDamage);
        Assert.Equal(1, Battle.ShownEffects(1094));
        Assert.Equal(1f, ball.Size);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(107, 0, true)]       // plain: walks off the end of the floor (and falls out of the stage)
    [InlineData(108, 1036, false)]   // EnemyDB attribute fire: burning, turns back at the end
    [InlineData(109, 1037, false)]   // EnemyDB attribute ice: freezing, turns back at the end
    public void AScarabsTypeFollowsItsEnemyDbAttribute(short id, int effect, bool walksOff)
    {
        var scarab = Battle.SpawnEnemy<Scarab>(Battle.EnemyEntry(id, 20f));
        bool fellOut = false;
        for (int i = 0; i < 120; i++)
        {
            float x = X(scarab);
            EngineHost.Frame();
            // Out of the stage it falls, and comes back where it was placed.
            fellOut |= X(scarab) > x + 1f;
        }

        Assert.Equal(walksOff, fellOut);
        Assert.Equal(!walksOff, scarab.IsRight());
        // The burning or freezing effect rides on it.
        Assert.Equal(effect == 0 ? new string[0] : new[] { effect.ToString() }, scarab.GetComponentsInChildren<Effect>().Select(e => e.name));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AScorpionCrawlsTheCeilingDropsOnThePlayerBelowTracksAndStings()
    {
        Battle.LogSe();
        // A ceiling 4 above the floor.
        var scorpion = Battle.SpawnEnemy<Scorpion>(Battle.EnemyEntry(110, 33f, 14.5f), new Rect(18f, 15f, 18f, 1f));
        var sting = scorpion.Weapon.GetComponent<Collider2D>();
        Assert.Equal(15f, Y(scorpion), 2);
        Assert.True(scorpion.transform.up.y < 0f, "upside down");

        // It crawls along the ceiling until right above the player, who jumps (clear of the floor below it).
        RunUntil(() => Mathf.Abs(X(scorpion) - X(Player)) < 1.5f, 600, "the scorpion above the player");
        Assert.Equal(15f, Y(scorpion), 2);
        Press("A");
        RunUntil(() => Battle.SePlays(SE_ID.SCORPION_LANDING) == 1, 60, "the drop");
        RunUntil(() => Battle.ShownEffects(1139) == 1, 60, "the landing");
        RunUntil(() => Y(scorpion) < 11.05f && scorpion.transform.up.y > 0.99f, 60, "on its feet on the floor");

        // On the floor it goes after the player and stings.
        Assert.False(sting.enabled);
        RunUntil(() => Battle.SePlays(SE_ID.SCORPION_ATTACK) == 1, 600, "the sting");
        Assert.True(sting.enabled);
        RunUntil(() => Player.HPNow < 5, 60, "the sting hitting the player");
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(114, 9010)]    // Fire Magician (out of its coffin first)
    [InlineData(115, 9008)]    // Ice Magician: the ice is made above the player
    [InlineData(116, 9011)]    // Dark Magician
    public void AMagicianChargesThenCastsItsBullet(short id, int bulletId)
    {
        var magician = Battle.SpawnEnemy<Magician>(Battle.EnemyEntry(id, 36f));
        var animator = magician.GetComponentInChildren<Animator>();
        // The player comes within its sensing range 8.
        int charge = 0;
        for (int i = 0; i < 300 && charge == 0; i++)
        {
            if (i < 20) Hold("RIGHT"); else EngineHost.Frame();
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Attack")) charge = Time.frameCount;
        }
        Assert.Equal(1, Battle.ShownEffects(1030));
        Assert.Empty(Battle.LiveBullets(bulletId));

        RunUntil(() => Battle.LiveBullets(bulletId).Count == 1, 60, "the cast");
        Assert.InRange(Time.frameCount - charge, 29, 31);
        var bullet = Battle.LiveBullets(bulletId)[0];
        if (id == 115) Assert.Equal(Y(Player) + 5f, Y(bullet), 1);
        else Assert.Equal(X(magician), X(bullet), 0);
        AssertNoScriptErrors();
    }

    [Theory]
    [InlineData(true, 4)]     // looking away: hidden in its coffin, the sword glances off
    [InlineData(false, 3)]    // it has seen the player and come out
    public void AFireMagicianCannotBeHurtInItsCoffin(bool lookingAway, int hpLeft)
    {
        Battle.LogSe();
        var magician = Battle.SpawnEnemy<FireMagician>(Battle.EnemyEntry(114, 31f, right: lookingAway));
        Assert.Equal(lookingAway ? 0 : 1, Battle.SePlays(SE_ID.OPENING_CLOSING_COFFIN));
        Player.activeWeapon();
        while (X(magician) - X(Player) > 1.8f) Hold("RIGHT");
        Press("B");

        Assert.Equal(hpLeft, magician.HPNow);
        Assert.Equal(lookingAway ? 1 : 0, Battle.SePlays(SE_ID.SHIELD));
        AssertNoScriptErrors();
    }

    [Fact]
    public void TheTimeUpMedjedWarpsInFliesAcrossFiresBeam9003AndItsDeathIsReported()
    {
        Battle.LogSe();
        Battle.Register(1);
        Battle.RegisterCountedEffects();
        Battle.EnemyKinds[213]();
        Battle.StartEnemyStage();
        // What BattleManager does when the timer runs out.
        EnemyManager.Instance.TimeUpEnemy();
        var medjed = Battle.SpawnedEnemy<Medjed>();
        var camera = CameraManager.Instance.transform.position;
        Assert.True(EnemyManager.Instance.IsTimeoutEnemyAlive);
        Assert.False(medjed.InCamera());

        // It fades out, warps to the upper left of the screen and fades in (effect 1068 and the warp sound each time).
        RunUntil(() => Battle.SePlays(SE_ID.WARP_WHEN_COME_DOOR) == 2, 120, "the warp");
        Assert.Equal(camera.x - 9f, X(medjed), 2);
        Assert.Equal(camera.y + 2.5f, Y(medjed), 2);
        Assert.Equal(2, Battle.ShownEffects(1068));

        // Then it flies across to the upper right and fires its beam at the player.
        RunUntil(() => Battle.LiveBullets(9003).Count == 1, 300, "the beam");
        Assert.Equal(1, Battle.SePlays(SE_ID.TORNADO));
        Assert.Equal(camera.x + 9f, X(medjed), 2);
        Assert.False(medjed.IsRight());

        // A screen-wide God strike (as the falling sun's) finishes it: the time-up enemy is reported dead.
        EnemyManager.Instance.DamageInCamera(new Attak.BulletAttack(15, Constants.AttributeType.God, true).AttackData);
        Assert.Equal(0, medjed.HPNow);
        Assert.False(EnemyManager.Instance.IsTimeoutEnemyAlive);
        EngineHost.Frame();
        Assert.Empty(Battle.LiveBullets(9003));
        AssertNoScriptErrors();
    }

    [Fact]
    public void AnEventEnemyFadesInUnhurtThenOnceKilledIsGoneForGood()
    {
        // The stage with the mummy's prefab (the one arranged two rooms away is not spawned).
        Battle.PrepareEnemyStage(Battle.EnemyEntry(101, 60f));
        Battle.StartEnemyStage();
        // As a summon does: the event caches the prefab, EnemyManager makes the enemy from the event's data.
        var data = new BaseData.EventArrangementData { m_eventType = Constants.EventActionType.BossEnemy1, m_posX = 31f, m_posY = 12f, m_objectIds = new[] { 101, 0, 0 } };
        EventObject.Create(data);
        var mummy = (Mummy)EnemyManager.Instance.CreateEnemyFromEventData(data);
        var material = mummy.GetComponentInChildren<MeshRenderer>().materials[0];
        var hurt = mummy.GetComponentInChildren<EnemyDamageCollider>().GetComponent<Collider2D>();
        EngineHost.Frame();
        Assert.True(material.color.a < 0.1f, "fading in");
        Assert.False(hurt.enabled);
        EngineHost.Frames(120);
        Assert.Equal(1f, material.color.a, 2);
        Assert.True(hurt.enabled);

        Player.WeaponType = Constants.AttributeType.Fire;
        SwingAt(mummy);
        EngineHost.Frames(30);
        SwingAt(mummy);
        Assert.True(mummy.isDead());
        RunUntil(() => mummy == null, 400, "the enemy destroyed");
        Assert.DoesNotContain(mummy, (List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList"));
        AssertNoScriptErrors();
    }
}
