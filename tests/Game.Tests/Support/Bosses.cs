// The boss fixture: the boss prefabs (301 Jackal, 302 KingScarab, 303 Snake, 304 Sphinx, 305 Seth, 306 SethSecond)
// built on EnemyPrefab with the parts each class reads, a boss room on stage 1 (walls at the ends of the shipped
// room, the boss placed as the stage's Boss with its events), and the boss spawned as the boss event does it.
//
//   Battle.StartBoss<T>(prefab, x, y, events...)
//       Boot(), Register(1), the walled room, the bosses' own bullets (RegisterBossBullets), the prefab, the boss
//       entry (arrangement type Boss, its event ids) and the events (EventArrangementDB), StageConnect.StartConnect(1),
//       frames until Playable(); then EnemyManager.CreateBossBattle(Boss) as BossEvent does under its fade, and
//       restartBattleCharaAll as EventManager does when the intro's queue empties. The player (27, 11) holds the sword
//       (activeWeapon, as the sword item gives it) and is invincible (the ankh) for ten minutes, so the boss's shots
//       don't end the test.
//   Battle.Event(id, type, x, y, objectIds...)
//       a Manual event entry (2 x 2) of the boss's EventArrangementDB.
//   Battle.Fired(id)
//       how many bullets of that id are alive under BulletManager.
//   BossAnimator
//       the state changes a boss model's animator controller makes from the enemy's bool parameters.
using System;
using System.Linq;
using BaseData;
using UnityEngine;
using Xunit;

public static partial class Battle
{
    /// <summary>Boss rooms on stage 1: the shipped room (x 18..72, floor top 11) with walls at both ends.</summary>
    static void BuildBossRoom()
    {
        BuildStageScene(1);
        var view = GameObject.Find("StageView").transform;
        foreach (float x in new[] { 17.5f, 72.5f })
        {
            var wall = Child("Wall_" + x, view, "Stage");
            wall.tag = "Stage";
            var box = wall.AddComponent<BoxCollider2D>();
            box.offset = new Vector2(x, 15f);
            box.size = new Vector2(1f, 10f);
        }
    }

    /// <summary>A Manual event (2 x 2) at (x, y); object ids are padded to four.</summary>
    public static EventArrangementData Event(int id, Constants.EventActionType type, float x, float y, params int[] objectIds)
    {
        var ids = new int[Math.Max(4, objectIds.Length)];
        objectIds.CopyTo(ids, 0);
        return new EventArrangementData { m_eventId = id, m_eventType = type, m_eventConditions = Constants.EventConditions.Manual, m_objectIds = ids, m_posX = x, m_posY = y, m_width = 2f, m_height = 2f };
    }

    public static T StartBoss<T>(GameObject prefab, float x, float y, params EventArrangementData[] events) where T : EnemyBase
    {
        Boot();
        Register(1);
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(1), BuildBossRoom);
        RegisterBossBullets();
        int id = int.Parse(prefab.name);
        EngineHost.RegisterAsset("Chara/Windows/" + (id / 10 * 10) + "/Prefab/" + id, prefab);
        ArrangeCharas(1, new CharaArrangementData
        {
            m_id = (short)id, m_posX = x, m_posY = y, m_floorX = (int)(x / 18f), m_floorY = 49 - (int)(y / 10f),
            m_eventIds = events.Select(e => e.m_eventId).ToArray(), m_arrangementType = Constants.CharacterArrangementType.Boss,
            m_difficultyDropFlag = new bool[4],
        });
        ArrangeEvents(1, events);
        StageConnect.StartConnect(1);
        Assert.True(EngineHost.RunUntil(Playable, 600), "the stage to become playable");
        var boss = Assert.IsType<T>(Assert.Single(EnemyManager.Instance.CreateBossBattle(Constants.CharacterArrangementType.Boss)));
        EngineHost.Frame();
        BattleManager.Instance.restartBattleCharaAll();
        PlayerController.Instance.activeWeapon();
        PlayerController.Instance.startInvincibleAnkh(600);
        return boss;
    }

    /// <summary>
    /// Bullets that work otherwise than the common straight ones: Seth's foot auras (9118, 9122-9124) stay until it
    /// takes them away; SethSecond's shot 9116 homes in (360 degrees a second, radius 0.3) with no time limit.
    /// </summary>
    static void RegisterBossBullets()
    {
        foreach (int aura in new[] { 9118, 9122, 9123, 9124 })
        {
            var bullet = BulletPrefab(aura, BulletActionData.ActionType.Stay);
            bullet.GetComponent<BulletActionData>().Set("m_existenceFrame", 0);
            EngineHost.RegisterAsset("Bullet/Windows/Common/Prefab/" + aura, bullet);
        }
        var homing = BulletPrefab(9116, BulletActionData.ActionType.Tracking);
        homing.GetComponent<BulletActionData>().Set("m_addAngle", 360f).Set("m_existenceFrame", 0);
        homing.GetComponentInChildren<CircleCollider2D>().radius = 0.3f;
        EngineHost.RegisterAsset("Bullet/Windows/Common/Prefab/9116", homing);
    }

    /// <summary>Live bullets of the id (BulletManager names them "id(Clone)").</summary>
    public static int Fired(int id)
    {
        return BulletManager.Instance.GetComponentsInChildren<Bullet>().Count(b => b.name.StartsWith(id + "("));
    }

    /// <summary>Sets a serialized array of a class's private action enum from its values.</summary>
    public static T SetActions<T>(this T target, string field, params int[] actions) where T : Component
    {
        var type = Field(target.GetType(), field).FieldType.GetElementType();
        var array = Array.CreateInstance(type, actions.Length);
        for (int i = 0; i < actions.Length; i++) array.SetValue(Enum.ToObject(type, actions[i]), i);
        return target.Set(field, array);
    }

    static System.Reflection.FieldInfo Field(Type type, string field)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, field);
    }

    /// <summary>
    /// A boss prefab: EnemyPrefab with a material on the model (FlashControl's fades show on its colour) and the
    /// model's animator transitions (BossAnimator).
    /// </summary>
    static T BossPrefab<T>(string name, Vector2 size) where T : EnemyBase
    {
        var root = EnemyPrefab<T>(name, size);
        var model = root.transform.Find("Model").gameObject;
        model.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        model.AddComponent<BossAnimator>();
        return root.GetComponent<T>();
    }

    /// <summary>Jackal (301): the flame point at the mouth, the aura point, the action tables and four breath angles.</summary>
    public static GameObject JackalPrefab(int[] actions, int[] strongActions)
    {
        using (EngineHost.BuildAssets())
        {
            var jackal = BossPrefab<Jackal>("301", new Vector2(2f, 2f));
            var mouth = Child("FlameBlessPoint", jackal.transform, "Enemy");
            mouth.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            var aura = Child("AuraFlamePoint", jackal.transform, "Enemy");
            aura.transform.localPosition = new Vector3(0f, 1f, 0f);
            jackal.Set("m_FlameBlessPoint", mouth.transform).Set("m_auraFlamePoint", aura.transform)
                .Set("m_shotAngle", new[] { 0f, 10f, -10f, 20f }).Set("m_shotCount", 1).Set("m_shotInterval", 10)
                .Set("m_flameBreathFrame", 5)
                .SetActions("m_actionList", actions).SetActions("m_strongActionList", strongActions);
            return jackal.gameObject;
        }
    }

    /// <summary>
    /// KingScarab (302): the ball rolling ahead of it ("Sphere": ScarabSphere with its trigger circle, tag "Gimmick" on
    /// the Enemy layer, which the sword hits, and ScarabBallColor), and a second damage box, the weak spot that opens
    /// while it is down; mass 10 (the hop when downed).
    /// </summary>
    public static GameObject KingScarabPrefab()
    {
        using (EngineHost.BuildAssets())
        {
            var scarab = BossPrefab<KingScarab>("302", new Vector2(1.6f, 1.2f));
            scarab.GetComponent<Rigidbody2D>().mass = 10f;
            var ball = Child("Sphere", scarab.transform, "Enemy");
            ball.tag = "Gimmick";
            ball.transform.localPosition = new Vector3(0f, 0.6f, 1.4f);
            var circle = ball.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            circle.radius = 0.4f;
            var colour = ball.AddComponent<ScarabBallColor>().Set("m_color", new[] { Color.red, Color.blue }).Set("m_val", new[] { 1f, 0f });
            var sphere = ball.AddComponent<ScarabSphere>().Set("m_colider", circle).Set("m_transform", ball.transform)
                .Set("m_rolingTransform", Child("Ball", ball.transform, "Enemy").transform).Set("m_ballColor", colour)
                .Set("m_upwardRate", 0.1f).Set("m_maxUpwardRate", 2f).Set("m_decreaseRate", 0.2f);
            var damage = scarab.transform.Find("DamageCollider").gameObject;
            var weakSpot = Trigger(damage, new Vector2(0f, 0.6f), new Vector2(1f, 1.2f));
            damage.GetComponent<EnemyDamageCollider>().Set("m_damageCollider", new Collider2D[] { damage.GetComponent<BoxCollider2D>(), weakSpot });
            scarab.Set("m_scarabSphere", sphere).Set("m_effectPoint", ball.transform).Set("m_moveSpeed", 3f);
            return scarab.gameObject;
        }
    }

    /// <summary>
    /// Snake (303): two breath points and two weak spots, one ahead of it and one behind ("WeakSpot0/1": snakeCollider
    /// with a trigger circle, tag "Gimmick" on the Enemy layer, which the sword hits), each with its damage box under
    /// "DamageCollider" (its only damage boxes, which the snake opens while the spot is melted); wall colour 1.
    /// </summary>
    public static GameObject SnakePrefab(params int[] actions)
    {
        using (EngineHost.BuildAssets())
        {
            var snake = BossPrefab<Snake>("303", new Vector2(3f, 2f));
            var damage = snake.transform.Find("DamageCollider");
            var spots = new snakeCollider[2];
            var boxes = new Collider2D[2];
            var breath = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                var at = new Vector3(0f, 1.2f, i == 0 ? 1.2f : -1.2f);
                var spot = Child("WeakSpot" + i, snake.transform, "Enemy");
                spot.tag = "Gimmick";
                spot.transform.localPosition = at;
                var circle = spot.AddComponent<CircleCollider2D>();
                circle.isTrigger = true;
                circle.radius = 0.3f;
                spots[i] = spot.AddComponent<snakeCollider>().Set("m_transform", spot.transform).Set("m_damageColliderManagementNumber", i);
                var box = Child("WeakSpotDamage" + i, damage, "Enemy");
                box.tag = "DamageArea";
                box.transform.position = spot.transform.position;
                boxes[i] = Trigger(box, Vector2.zero, new Vector2(0.6f, 0.6f));
                breath[i] = Child("Breath" + i, snake.transform, "Enemy").transform;
                breath[i].localPosition = new Vector3(0f, 1.5f, 1.5f);
            }
            UnityEngine.Object.DestroyImmediate(damage.GetComponent<BoxCollider2D>());
            damage.GetComponent<EnemyDamageCollider>().Set("m_damageCollider", boxes);
            snake.Set("m_snakeCollider", spots).Set("m_breathPosition", breath).Set("m_colorType", 1)
                .Set("m_fallAttackAfterWaitFrame", 30).Set("m_breathAttackAfterWaitFrame", 30).SetActions("m_actionList", actions);
            return snake.gameObject;
        }
    }

    /// <summary>
    /// Sphinx (304): the three phase tables, three lance points above it, two eyes (Eyes) on its head, its own
    /// FlashControl for the death; short volleys (two hieroglyphs, three lances, 10-frame waits); eyes open for
    /// attackableTime s and shut for 8 s.
    /// </summary>
    public static GameObject SphinxPrefab(int[] phase1, int[] phase2, int[] phase3, float attackableTime = 5f)
    {
        using (EngineHost.BuildAssets())
        {
            var sphinx = BossPrefab<Sphinx>("304", new Vector2(4f, 4f));
            var lances = new Transform[3];
            for (int i = 0; i < 3; i++)
            {
                lances[i] = Child("Lance" + i, sphinx.transform, "Enemy").transform;
                lances[i].localPosition = new Vector3(0f, 5f, i - 1f);
            }
            var eyes = new Eyes[2];
            for (int i = 0; i < 2; i++)
            {
                var eye = Child("Eye" + i, sphinx.transform, "Enemy");
                eye.transform.localPosition = new Vector3(i - 0.5f, 3.5f, 1f);
                eyes[i] = eye.AddComponent<Eyes>().Set("m_dis", new[] { 3f, 3f }).Set("m_closeAngleX", new Vector3(60f, 0f, 0f));
            }
            sphinx.Set("m_lanceEffectPoint", lances).Set("m_eyes", eyes).Set("m_flashControl", sphinx.m_flash)
                .Set("m_hieroGlyphNum", 2).Set("m_hieroAttackInterval", 10).Set("m_hieroAttackAfetrFrame", 10f)
                .Set("m_summonAfetrFrame", 10f).Set("m_lanceShotNum", 3).Set("m_lanceAttackInterval", 10f).Set("m_lanceAttackAfetrFrame", 10f)
                .Set("m_attackableTime", attackableTime)
                .SetActions("m_actionList", phase1).SetActions("m_actionListPhase2", phase2).SetActions("m_actionListPhase3", phase3);
            return sphinx.gameObject;
        }
    }

    /// <summary>
    /// Seth (305): the elements that hurt it in turn, the four element tints, two beam points, the large ball's centre
    /// and the ankh point; the two action tables; one shot a volley, 30-frame waits.
    /// </summary>
    public static GameObject SethPrefab(Constants.AttributeType[] elements, int[] actions, int[] strongActions)
    {
        using (EngineHost.BuildAssets())
        {
            var seth = BossPrefab<Seth>("305", new Vector2(1.4f, 3f));
            var beams = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                beams[i] = Child("Beam" + i, seth.transform, "Enemy").transform;
                beams[i].localPosition = new Vector3(0f, 2f, i == 0 ? 1f : -1f);
            }
            var centre = Child("Centre", seth.transform, "Enemy").transform;
            centre.localPosition = new Vector3(0f, 4f, 0f);
            seth.Set("m_validElement", elements).Set("m_color", new[] { Color.white, Color.red, Color.cyan, Color.yellow })
                .Set("m_beamShotPos", beams).Set("m_centerTransform", centre).Set("m_ankhEffectPoint", centre)
                .Set("m_shotIntervalFrame", 10f).Set("m_shotWaitFrame", 30).Set("m_beamChageFrame", 30)
                .SetActions("m_actionList", actions).SetActions("m_strongActionList", strongActions);
            return seth.gameObject;
        }
    }

    /// <summary>
    /// SethSecond (306): a floating body (kinematic), two shot points at each hand and at its centre; its action table.
    /// </summary>
    public static GameObject SethSecondPrefab(params int[] actions)
    {
        using (EngineHost.BuildAssets())
        {
            var seth = BossPrefab<SethSecond>("306", new Vector2(2f, 4f));
            seth.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Func<string, float, Transform[]> hand = (name, z) => new[] { 2.5f, 3.5f }.Select(y =>
            {
                var point = Child(name, seth.transform, "Enemy").transform;
                point.localPosition = new Vector3(0f, y, z);
                return point;
            }).ToArray();
            seth.Set("m_rigtShotPos", hand("RightHand", -1.5f)).Set("m_leftShotPos", hand("LeftHand", 1.5f)).Set("m_centerShotPos", hand("Centre", 0f))
                .Set("m_shotWaitFrame", 30).Set("m_tentacleWaitFrame", 10f).SetActions("m_actionList", actions);
            return seth.gameObject;
        }
    }
}

/// <summary>
/// What a boss model's animator controller does on the stand-in's Animator, which has no state machine: the state
/// follows the bool parameters the enemy sets (atk3, atk2, atk, chage, jump, down, dama, walk, in that order of
/// precedence; "Idle" when none is on). States played by name (Die, Fall) are left alone.
/// </summary>
public class BossAnimator : MonoBehaviour
{
    static readonly string[] s_parameters = { "atk3", "atk2", "atk", "chage", "jump", "down", "dama", "walk" };
    static readonly string[] s_states = { "Attack3", "Attack2", "Attack", "Chage", "Jump", "Down", "damage", "Walk" };

    void LateUpdate()
    {
        var animator = GetComponent<Animator>();
        var info = animator.GetCurrentAnimatorStateInfo(0);
        if (info.fullPathHash != 0 && !info.IsName("Idle") && !s_states.Any(info.IsName)) return;
        string next = "Idle";
        for (int i = 0; i < s_parameters.Length; i++)
        {
            if (animator.GetBool(s_parameters[i])) { next = s_states[i]; break; }
        }
        if (!info.IsName(next)) animator.Play(next);
    }
}
