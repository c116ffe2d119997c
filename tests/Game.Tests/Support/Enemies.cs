// The enemy prefabs of the non-boss enemies (ids 101-112, 114-116 and the time-up enemy 213), the stand-in of their animator
// controller, and an enemy spawned in stage 1 through the game's own path:
//
//   Battle.SpawnEnemy<T>(entry, stageBoxes...)
//       PrepareEnemyStage (Register(1), counted effects, the id's prefab from EnemyKinds, the stage scene with extra
//       stage boxes: walls, ledges, ceilings; ArrangeCharas(1, entry)), then StartEnemyStage(); returns the enemy
//       (CharaArrangementDB.InstantiateFloorEnemy placed it, EnemyManager.AddInit set it up from EnemyDB): SpawnedEnemy<T>().
//   Battle.EnemyEntry(id, x, y, ...)                       an arrangement entry of a normal enemy in its room.
//   Battle.EnemyTemplate<T>(name, size, reach, extras)     the prefab template (see its summary).
//   Battle.StageSceneWith(more), ExtraStageBox(rect), ExtraStagePolygon(points)   stage 1's scene with more pieces.
//   Battle.RegisterHazardFloor()                           the DamageFloor gimmick prefab.
//   Battle.LogSe() / Battle.SePlays(id)                    the log of the SE plays.
//   Battle.ShownEffects(id), Battle.LiveBullets(id)        how many times an effect was shown, the live bullets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseData;
using GarraLix.Audio;
using UnityEngine;

/// <summary>
/// Stands in for an enemy's animator controller asset (the engine stand-in's Animator keeps the parameters but has no
/// state machine): after the scripts' update the state becomes the first of the list whose bool parameters are all
/// set, Idle when none is. A state the game plays itself (Die, Fall) stays until the animator is rebound.
/// </summary>
public class EnemyAnimatorStates : MonoBehaviour
{
    static readonly (string state, string[] when)[] s_states =
    {
        ("damage", new[] { "dama" }), ("JumpEnd", new[] { "jumpEnd" }), ("Jump", new[] { "jump" }),
        ("Attack2", new[] { "atk", "atk2" }), ("Attack", new[] { "atk" }), ("Start", new[] { "start" }),
        ("Walk", new[] { "walk" }), ("Idle", new string[0]),
    };

    string m_played = "";

    void LateUpdate()
    {
        var animator = GetComponent<Animator>();
        if (!animator.enabled) return;
        var info = animator.GetCurrentAnimatorStateInfo(0);
        if (info.fullPathHash != 0 && !info.IsName(m_played)) return;
        string next = s_states.First(s => s.when.All(animator.GetBool)).state;
        if (info.fullPathHash != 0 && info.IsName(next)) return;
        animator.Play(next);
        m_played = next;
    }
}

/// <summary>Counts the showings of an effect prefab (each creation, a pooled one's reuse included): the stand-in for
/// watching it appear.</summary>
public class EffectShowings : MonoBehaviour
{
    public static readonly Dictionary<int, int> Count = new Dictionary<int, int>();
    [SerializeField] int m_id;

    void OnEnable()
    {
        int n;
        Count.TryGetValue(m_id, out n);
        Count[m_id] = n + 1;
    }
}

public static partial class Battle
{
    /// <summary>The registration of each enemy id's prefab for the enemy tests (sizes: body width and height).</summary>
    public static readonly Dictionary<int, Action> EnemyKinds = new Dictionary<int, Action>
    {
        { 101, () => RegisterEnemyTemplate<Mummy>(101, new Vector2(0.8f, 1.8f), 0.8f) },
        { 102, () => RegisterEnemyTemplate<LanceMummy>(102, new Vector2(0.8f, 1.8f), 0f, (e, t) => e.Set("m_maxAngleOfFire", 60f).Set("m_waitFrame", 60f)) },
        { 103, () => RegisterEnemyTemplate<FencerMummy>(103, new Vector2(0.8f, 1.8f), 1.2f, (e, t) => e.Set("m_attackEffectPoint", EnemyMarker("AttackEffectPoint", t, 1f, 1f))) },
        { 104, () => RegisterEnemyTemplate<StrongFencerMummy>(104, new Vector2(0.8f, 1.8f), 1.2f,
            (e, t) => e.Set("m_attackEffectPoint", EnemyMarker("AttackEffectPoint", t, 1f, 1f)).Set("m_shieldPoint", EnemyMarker("ShieldPoint", t, 0.5f, 1f))) },
        { 105, () => RegisterEnemyTemplate<Eagle>(105, new Vector2(1f, 0.8f), 0f, EagleSettings) },
        { 106, () => RegisterEnemyTemplate<StrongEagle>(106, new Vector2(1.2f, 1f), 0f, EagleSettings) },
        { 107, () => RegisterEnemyTemplate<Scarab>(107, new Vector2(0.8f, 0.6f), 0f, ScarabBallParts) },
        { 108, () => RegisterEnemyTemplate<Scarab>(108, new Vector2(0.8f, 0.6f), 0f, ScarabBallParts) },
        { 109, () => RegisterEnemyTemplate<Scarab>(109, new Vector2(0.8f, 0.6f), 0f, ScarabBallParts) },
        { 110, () => RegisterEnemyTemplate<Scorpion>(110, new Vector2(1f, 0.6f), 0.6f) },
        { 111, () => RegisterEnemyTemplate<Lion>(111, new Vector2(1.6f, 1.4f), 0.4f, (e, t) => e.Set("m_effectPoint", EnemyMarker("EffectPoint", t, 0.8f, 0.7f))) },
        { 112, () => RegisterEnemyTemplate<Cat>(112, new Vector2(0.8f, 0.6f), 0f, withWeapon: false) },    // clings unarmed
        { 114, () => RegisterEnemyTemplate<FireMagician>(114, new Vector2(0.8f, 1.8f), 0f,
            (e, t) => MagicianCharge(e.Set("m_coffinLid", new[] { EnemyMarker("LidRight", t, 0f, 0f).gameObject, EnemyMarker("LidLeft", t, 0f, 0f).gameObject }), t)) },
        { 115, () => RegisterEnemyTemplate<IceMagician>(115, new Vector2(0.8f, 1.8f), 0f, MagicianCharge) },
        { 116, () => RegisterEnemyTemplate<DarkMagician>(116, new Vector2(0.8f, 1.8f), 0f, MagicianCharge) },
        { 213, () => RegisterEnemyTemplate<Medjed>(213, new Vector2(1.2f, 2f), 0f, MedjedPops) },
    };

    /// <summary>A child object lying in the XY plane whichever way the enemy faces: the enemy turns its root ±90° about
    /// Y, so the child turns back by 90° and its 2D colliders keep their width (local -x is ahead of the enemy).</summary>
    static GameObject EnemyFlatChild(string name, Transform parent, string layer)
    {
        var go = Child(name, parent, layer);
        go.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        return go;
    }

    /// <summary>A marker child at (ahead, up) of the enemy's feet.</summary>
    static Transform EnemyMarker(string name, Transform parent, float ahead, float up)
    {
        var go = Child(name, EnemyFlatChild(name + "Base", parent, "Enemy").transform, "Enemy");
        go.transform.localPosition = new Vector3(-ahead, up, 0f);
        return go.transform;
    }

    /// <summary>
    /// An enemy prefab with the enemy class T on the root (Rigidbody2D with linear drag 2, which shortens leaps and
    /// knock-backs; layer "Enemy"): "Body" (the body box of the given size, feet at the pivot), "Model" (Animator with
    /// EnemyAnimatorStates, MeshRenderer with a material, EnemyAnimation, FlashControl), "DamageCollider"
    /// (EnemyDamageCollider: the body-sized trigger tagged "DamageArea" that the sword hits), "Weapon" (EnemyWeapon with
    /// WeaponCollider, layer "EnemyWeapon": a trigger over the body reaching `reach` further ahead, which hits the
    /// player's "DamageArea"; left out when withWeapon is false) and "ShotPosition" at the body's centre; extras sets
    /// the class's own fields and children.
    /// </summary>
    public static GameObject EnemyTemplate<T>(string name, Vector2 size, float reach, Action<T, Transform> extras = null, bool withWeapon = true) where T : EnemyBase
    {
        using (EngineHost.BuildAssets())
        {
            var root = Child(name, null, "Enemy", typeof(Rigidbody2D));
            root.GetComponent<Rigidbody2D>().freezeRotation = true;
            root.GetComponent<Rigidbody2D>().drag = 2f;
            var center = new Vector2(0f, size.y / 2f);
            var body = EnemyFlatChild("Body", root.transform, "Enemy").AddComponent<BoxCollider2D>();
            body.offset = center;
            body.size = size;

            var model = Child("Model", root.transform, "Enemy", typeof(Animator), typeof(EnemyAnimatorStates));
            model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            var anima = model.AddComponent<EnemyAnimation>().Set("m_animator", model.GetComponent<Animator>());
            var flash = model.AddComponent<FlashControl>().Set("m_render", new Renderer[0]);
            var damage = EnemyFlatChild("DamageCollider", root.transform, "Enemy");
            damage.tag = "DamageArea";
            var damageCollider = damage.AddComponent<EnemyDamageCollider>().Set("m_damageCollider", new Collider2D[] { Trigger(damage, center, size) });
            EnemyWeapon weapon = null;
            if (withWeapon)
            {
                var weaponObject = EnemyFlatChild("Weapon", root.transform, "EnemyWeapon");
                weapon = weaponObject.AddComponent<EnemyWeapon>()
                    .Set("m_colliderTrrigers", new Collider2D[] { Trigger(weaponObject, new Vector2(-reach / 2f, center.y), new Vector2(size.x + reach, size.y)) });
                weaponObject.AddComponent<WeaponCollider>().Set("m_weapon", weapon);
            }
            var shot = Child("ShotPosition", root.transform, "Enemy");
            shot.transform.localPosition = center;

            var enemy = root.AddComponent<T>().Set("m_model_transform", model.transform).Set("m_damagColliders", damageCollider)
                .Set("m_rigibody", root.GetComponent<Rigidbody2D>()).Set("m_flash", flash).Set("m_anima", anima)
                .Set("m_weapon", weapon).Set("m_shotPosition", shot.transform);
            if (extras != null) extras(enemy, root.transform);
            return root;
        }
    }

    /// <summary>Registers the prefab of enemy id (as CharaArrangementDB loads it), built by EnemyTemplate.</summary>
    public static GameObject RegisterEnemyTemplate<T>(int id, Vector2 size, float reach, Action<T, Transform> extras = null, bool withWeapon = true) where T : EnemyBase
    {
        var prefab = EnemyTemplate(id.ToString(), size, reach, extras, withWeapon);
        EngineHost.RegisterAsset("Chara/Windows/" + (id / 10 * 10) + "/Prefab/" + id, prefab);
        return prefab;
    }

    /// <summary>Eagle and StrongEagle: rise 3, dive at 12, 30 frames' rest between moves.</summary>
    static void EagleSettings(Eagle eagle, Transform root)
    {
        eagle.Set("m_jumpHigh", 3f).Set("m_attackSpeed", 12f).Set("m_inAttackWaitFrame", (short)10).Set("m_waitFrame", 30f);
    }

    /// <summary>Scarab: walks at 2 pushing "Sphere" (ScarabSphere with its trigger, tag "Gimmick" on layer "Enemy", which
    /// the sword hits as an enemy gimmick) one unit ahead; "Sphere/Ball" rolls (ScarabBallColor); "EffectPoint".</summary>
    static void ScarabBallParts(Scarab scarab, Transform root)
    {
        var sphere = EnemyMarker("Sphere", root, 1f, 0.5f);
        sphere.gameObject.tag = "Gimmick";
        var circle = sphere.gameObject.AddComponent<CircleCollider2D>();
        circle.isTrigger = true;
        var ball = Child("Ball", sphere, "Enemy", typeof(MeshRenderer));
        var color = ball.AddComponent<ScarabBallColor>().Set("m_color", new[] { Color.red, Color.blue }).Set("m_val", new[] { 1f, 0f });
        var gimmick = sphere.gameObject.AddComponent<ScarabSphere>().Set("m_colider", circle).Set("m_transform", sphere)
            .Set("m_rolingTransform", ball.transform).Set("m_ballColor", color)
            .Set("m_upwardRate", 0.1f).Set("m_maxUpwardRate", 2f).Set("m_decreaseRate", 0.3f);
        scarab.Set("m_moveSpeed", 2f).Set("m_scarabSphere", gimmick).Set("m_effectPoint", EnemyMarker("EffectPoint", root, 0f, 0.6f));
    }

    /// <summary>The magicians: "ChageEffectPoint" and charge effect 1030.</summary>
    static void MagicianCharge(Magician magician, Transform root)
    {
        magician.Set("m_chageEffectPoint", EnemyMarker("ChageEffectPoint", root, 0.5f, 1.2f)).Set("m_chageEffectID", 1030);
    }

    /// <summary>Medjed: pops from the upper left, then the centre right, then the lower left.</summary>
    static void MedjedPops(Medjed medjed, Transform root)
    {
        var type = typeof(Medjed).GetNestedType("PopLocation", System.Reflection.BindingFlags.NonPublic);
        var order = Array.CreateInstance(type, 3);
        for (int i = 0; i < 3; i++) order.SetValue(Enum.ToObject(type, new[] { 0, 3, 4 }[i]), i);
        medjed.Set("m_popLocationOrder", order).Set("m_chageEffectPoint", EnemyMarker("ChageEffectPoint", root, 0.5f, 1f));
    }

    /// <summary>A normal enemy of stage 1 at (x, y) in its room, facing left (right: facing right).</summary>
    public static CharaArrangementData EnemyEntry(short id, float x, float y = 12f, bool right = false, short firstDrop = 0, int catArea = 0)
    {
        return new CharaArrangementData
        {
            m_id = id, m_posX = x, m_posY = y, m_invertedLR = right, m_firstDropItemID = firstDrop,
            m_floorX = StageFloorDB.GetFloorIndexX(x), m_floorY = StageFloorDB.GetFloorIndexY(y), m_eventIds = new int[0],
            m_arrangementType = Constants.CharacterArrangementType.NormalEnemy, m_difficultyDropFlag = new[] { true, true, true, true },
            m_catGimmickAreaId = catArea,
        };
    }

    /// <summary>Starts stage 1 with this enemy (its prefab from EnemyKinds) and extra stage boxes (x, y: lower left
    /// corner); returns the enemy that EnemyManager holds.</summary>
    public static T SpawnEnemy<T>(CharaArrangementData chara, params Rect[] stageBoxes) where T : EnemyBase
    {
        PrepareEnemyStage(chara, stageBoxes);
        StartEnemyStage();
        return SpawnedEnemy<T>();
    }

    /// <summary>Start(1, false), then the effect count starts afresh (the stage load shows some effects ahead).</summary>
    public static void StartEnemyStage()
    {
        Start(1, false);
        EffectShowings.Count.Clear();
    }

    /// <summary>Registers stage 1 (Register), the counted effects (RegisterCountedEffects), the enemy's prefab, the stage scene
    /// with the extra boxes and the arrangement: what SpawnEnemy does before the start. A prefab registered afterwards
    /// replaces the enemy's.</summary>
    public static void PrepareEnemyStage(CharaArrangementData chara, params Rect[] stageBoxes)
    {
        Register(1);
        RegisterCountedEffects();
        EnemyKinds[chara.m_id]();
        StageSceneWith(() => { foreach (var r in stageBoxes) ExtraStageBox(r); });
        ArrangeCharas(1, chara);
    }

    /// <summary>Registers stage 1's scene (BuildStageScene) with what `more` adds to it.</summary>
    public static void StageSceneWith(Action more)
    {
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(1), () =>
        {
            BuildStageScene(1);
            more();
        });
    }

    /// <summary>The first enemy of type T that EnemyManager holds.</summary>
    public static T SpawnedEnemy<T>() where T : EnemyBase
    {
        return ((List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList")).OfType<T>().First();
    }

    /// <summary>
    /// The DamageFloor gimmick prefab as the enemy tests need it: the trigger box on the root (layer "Gimmick", one tile
    /// 1 x 1 above the pivot, which SetUp widens to the tile count), "ParentObj" (the tiles' parent and its box),
    /// "DamageFloorObj" (the tile template: SpriteRenderer with "DamageFloorObj2") and the four tile sprites.
    /// </summary>
    public static void RegisterHazardFloor()
    {
        GameObject root;
        using (EngineHost.BuildAssets())
        {
            root = Child("DamageFloor", null, "Gimmick");
            Trigger(root, new Vector2(0f, 0.5f), Vector2.one);
            Trigger(Child("ParentObj", root.transform, "Gimmick"), new Vector2(0f, 0.5f), Vector2.one);
            var tile = Child("DamageFloorObj", root.transform, "Gimmick", typeof(SpriteRenderer));
            Child("DamageFloorObj2", tile.transform, "Gimmick", typeof(SpriteRenderer));
            root.AddComponent<DamageFloor>().Set("m_texs", Enumerable.Range(0, 4).Select(i => Sprite()).ToList());
        }
        EngineHost.RegisterAsset("Gimmick/Windows/DamageFloor/Prefab/DamageFloor", root);
    }

    /// <summary>A stage box (layer and tag "Stage") over the rectangle, in the loaded scene.</summary>
    public static void ExtraStageBox(Rect r)
    {
        var box = ExtraStagePiece().AddComponent<BoxCollider2D>();
        box.offset = r.center;
        box.size = r.size;
    }

    /// <summary>A stage polygon (layer and tag "Stage": a slope or a bump), in the loaded scene.</summary>
    public static void ExtraStagePolygon(params Vector2[] points)
    {
        ExtraStagePiece().AddComponent<PolygonCollider2D>().points = points;
    }

    static GameObject ExtraStagePiece()
    {
        var go = Child("ExtraStagePiece", null, "Stage");
        go.tag = "Stage";
        return go;
    }

    static readonly List<string> s_enemySeLog = new List<string>();

    /// <summary>Logs the SE plays from now on (Debug.Output is written to the log).</summary>
    public static void LogSe()
    {
        s_enemySeLog.Clear();
        Debug.Output = new SeLogWriter();
    }

    public static int SePlays(SE_ID id)
    {
        string line = "Audio: play SE" + GameResourcesRoot.GetSeNumberString((int)id) + " ";
        return s_enemySeLog.Count(l => l.StartsWith(line));
    }

    sealed class SeLogWriter : TextWriter
    {
        public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
        public override void WriteLine(string value) { s_enemySeLog.Add(value); }
    }

    /// <summary>The common effects 1001-1149 as blank effect prefabs that count their showings (EffectShowings).</summary>
    public static void RegisterCountedEffects()
    {
        EffectShowings.Count.Clear();
        for (int id = 1001; id <= 1149; id++)
        {
            GameObject prefab;
            using (EngineHost.BuildAssets())
            {
                prefab = new GameObject(id.ToString(), typeof(Effect));
                prefab.AddComponent<EffectShowings>().Set("m_id", id);
            }
            EngineHost.RegisterAsset("Effect/Windows/Common/Prefab/" + id, prefab);
        }
    }

    /// <summary>How many times effect id was shown since the stage became playable (StartEnemyStage).</summary>
    public static int ShownEffects(int id)
    {
        int n;
        return EffectShowings.Count.TryGetValue(id, out n) ? n : 0;
    }

    /// <summary>The live bullets of this id (none before the Battle scene is up).</summary>
    public static List<Bullet> LiveBullets(int id)
    {
        var list = BulletManager.IsInstance ? (List<Bullet>)BulletManager.Instance.Get("m_bulletList") : null;
        return (list ?? new List<Bullet>()).Where(b => b != null && b.name.StartsWith(id.ToString())).ToList();
    }
}
