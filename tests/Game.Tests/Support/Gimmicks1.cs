// Gimmick prefabs: what each prefab "Gimmick/Windows/<type>/Prefab/<type>" holds,
// with the game's own components and their serialized fields, and a stage 1 started with them placed through
// GimmickArrangementDB.
//
//   Gimmicks1.Start(gimmicks...), Gimmicks1.Start(charas, gimmicks...)
//       Prepare, then Connect: stage 1 with these gimmicks and only these characters besides the player (none
//       by default, so the stage's Mummy does not walk into the test).
//   Gimmicks1.Prepare(charas, gimmicks), Gimmicks1.Connect()
//       boots and registers the battle fixture, the prefab of each placed type (Builders) and the arrangements;
//       then starts stage 1 until playable (player at (27, 11) facing right). Between the two a test may register
//       more (a stage scene with its own objects, another prefab).
//   Gimmicks1.Mummy(x), Gimmicks1.Cat(x, areaId)   room enemies of stage 1 (row 48) for ArrangeCharas.
//   Gimmicks1.Placed<T>()          the placed gimmick of that class.
//   Gimmicks1.Items(ids)           gives DropItemManager the item data of these ids, so a drop is set up as that item.
//   Gimmicks1.Dropped()            the ids of the items DropItemManager holds.
//   Gimmicks1.GiveWeapon(type)     the weapon element picked up as DropItem does (the first one also shows the sword).
//   Gimmicks1.RegisterFallingSun() the god magic's falling sun effect (1044), which lasts instead of ending at once.
//   Gimmicks1.InvisibleStage(...), Gimmicks1.AttackAffected(...)
//       pieces of the stage scene, built inside a stage scene builder: EngineHost.RegisterScene("Stage01", () =>
//       { Battle.BuildStageScene(1); Gimmicks1.AttackAffected(28.4f, 11f, 521); }) between Prepare and Connect.
using System;
using System.Collections.Generic;
using System.Linq;
using BaseData;
using GarraLix;
using UnityEngine;
using Xunit;
using Type = Constants.GimmickType;

public static class Gimmicks1
{
    /// <summary>The prefab of each gimmick type (not changed at run time: shared by every test).</summary>
    public static readonly Dictionary<Type, Func<GameObject>> Builders = new Dictionary<Type, Func<GameObject>>
    {
        { Type.Pot, Pot }, { Type.Balance, Balance }, { Type.Ship, Ship }, { Type.MoveScales, MoveScales },
        { Type.FallScales, FallScales }, { Type.BlazingBlock, BlazingBlock }, { Type.BurnableBlock, BurnableBlock },
        { Type.BreakableBlock, BreakableBlock }, { Type.CatArea, CatArea }, { Type.DamageFloor, DamageFloor },
        { Type.EndingStatue, EndingStatue }, { Type.StageGate, StageGate }, { Type.SavePoint, SavePoint },
        { Type.TransformFloor, TransformFloor }, { Type.Orb, Orb }, { Type.RunSand, RunSand }, { Type.AntHell, AntHell },
        { Type.WarpGate, WarpGate }, { Type.UnderWorldGate, UnderWorldGate },
    };

    public static void Start(params GimmickArrangementData[] gimmicks)
    {
        Start(new CharaArrangementData[0], gimmicks);
    }

    public static void Start(CharaArrangementData[] charas, params GimmickArrangementData[] gimmicks)
    {
        Prepare(charas, gimmicks);
        Connect();
    }

    public static void Prepare(CharaArrangementData[] charas, params GimmickArrangementData[] gimmicks)
    {
        Battle.Boot();
        Battle.Register(1);
        foreach (var type in gimmicks.Select(g => g.m_type).Distinct())
            EngineHost.RegisterAsset("Gimmick/Windows/" + type + "/Prefab/" + type, Builders[type]());
        Battle.ArrangeGimmicks(1, gimmicks);
        Battle.ArrangeCharas(1, charas);
    }

    public static void Connect()
    {
        StageConnect.StartConnect(1);
        Assert.True(EngineHost.RunUntil(Battle.Playable, 600), "the stage to become playable");
    }

    public static CharaArrangementData Mummy(float x)
    {
        return Enemy(101, x, 0);
    }

    public static CharaArrangementData Cat(float x, int areaId)
    {
        return Enemy(112, x, areaId);
    }

    static CharaArrangementData Enemy(short id, float x, int catAreaId)
    {
        return new CharaArrangementData { m_id = id, m_posX = x, m_posY = 12f, m_floorX = (int)(x / 18f), m_floorY = 48, m_eventIds = new int[0],
            m_arrangementType = Constants.CharacterArrangementType.NormalEnemy, m_difficultyDropFlag = new bool[4], m_catGimmickAreaId = catAreaId };
    }

    public static T Placed<T>() where T : GimmickBase
    {
        return UnityEngine.Object.FindObjectsOfType<T>().Single(g => g.transform.parent.name == "Gimmick");
    }

    public static void Items(params short[] ids)
    {
        DropItemManager.Instance.Set("m_itemDatas", ids.Select(id => new DropItemManager.ItemData().Set("m_id", id).Set("m_sprite", Battle.Sprite())).ToArray());
    }

    public static short[] Dropped()
    {
        return ((List<DropItem>)DropItemManager.Instance.Get("m_items")).Select(i => (short)i.Get("m_itemId")).ToArray();
    }

    public static void GiveWeapon(PlayerWeaponState.WeaponAttributeType type)
    {
        var player = PlayerController.Instance;
        if (!player.ActiveWeapon) player.activeWeapon();
        player.setWeaponAttributeType(type, true);
    }

    // ---- prefab parts ----

    static GameObject Root(string name, string layer, string tag = "Gimmick")
    {
        return new GameObject(name) { layer = LayerMask.NameToLayer(layer), tag = tag };
    }

    static GameObject Child(string name, Transform parent, string layer = "Gimmick")
    {
        var go = SceneBuild.New(name, parent);
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    static SpriteRenderer Renderer(GameObject go)
    {
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = Battle.Sprite();
        return renderer;
    }

    static Sprite[] Sprites(int n) { return Enumerable.Range(0, n).Select(_ => Battle.Sprite()).ToArray(); }

    /// <summary>A blank sprite of w x h units whose pivot is its bottom left corner.</summary>
    static Sprite Sprite(int w, int h)
    {
        return UnityEngine.Sprite.Create(new Texture2D(w * 4, h * 4), new Rect(0, 0, w * 4, h * 4), Vector2.zero, 4f);
    }

    /// <summary>
    /// A gate (GateAction) whose pivot is the centre of its 1 x 2 area: "EnableArea" at the area's bottom left corner,
    /// scaled to its size, and the "Door" that shrinks upward over 0.5 s to open.
    /// </summary>
    static GateAction Gate(string name, Transform parent, Vector3 localPosition)
    {
        var gate = Child(name, parent);
        gate.transform.localPosition = localPosition;
        var area = Child("EnableArea", gate.transform);
        area.transform.localPosition = new Vector3(-0.5f, -1f, 0f);
        area.transform.localScale = new Vector3(1f, 2f, 1f);
        var door = Child("Door", gate.transform);
        Renderer(door);
        return gate.AddComponent<GateAction>().Set("m_enableArea", area.transform).Set("m_door", door.transform).Set("m_openDoorTimer", Timer.create(0.5f));
    }

    /// <summary>A one-shot animation (SimpleAnimatorControl over one Animator, 0.2 s), hidden until played.</summary>
    static SimpleAnimatorControl Animation(string name, Transform parent)
    {
        var go = Child(name, parent);
        go.AddComponent<Animator>().SetStateLength("", 0.2f);
        return go.AddComponent<SimpleAnimatorControl>();
    }

    /// <summary>A width x height box polygon standing on the pivot.</summary>
    static PolygonCollider2D Polygon(GameObject go, float width, float height)
    {
        var polygon = go.AddComponent<PolygonCollider2D>();
        polygon.points = new[] { new Vector2(-width / 2, 0f), new Vector2(width / 2, 0f), new Vector2(width / 2, height), new Vector2(-width / 2, height) };
        return polygon;
    }

    // ---- prefabs ----

    /// <summary>
    /// Pot: the pot sprite and its lid sprite, two lid shapes (PolygonCollider2D, off until SetUp picks one) on the root
    /// with the body shape, the hidden break effect, and the wait (0.2 s) and fade (0.3 s) timers.
    /// </summary>
    public static GameObject Pot()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("Pot", "Gimmick");
            Polygon(root, 0.8f, 0.8f);
            var lids = new[] { Polygon(root, 0.6f, 1f), Polygon(root, 0.4f, 1f) };
            foreach (var lid in lids) lid.enabled = false;
            var pot = Renderer(Child("Pot", root.transform));
            var top = Renderer(Child("Top", root.transform));
            var effect = Child("BreakEffect", root.transform);
            effect.SetActive(false);
            root.AddComponent<Pot>().Set("m_breakEffect", effect).Set("m_srs", new[] { pot, top })
                .Set("m_destroyWaitTimer", Timer.create(0.2f)).Set("m_destroyTimer", Timer.create(0.3f))
                .Set("m_topSp", top).Set("m_topSprites", Sprites(4)).Set("m_potSp", pot).Set("m_potSprites", Sprites(2))
                .Set("m_topColliders", lids);
            return root;
        }
    }

    /// <summary>
    /// Balance: the pole and two plates 1.5 left and right of it, each a BalancePlate with a 1.2 x 1 trigger above its
    /// 0.1 thick floor; plates travel between local y -0.5 and 0.5 at 2 u/s; the block SetUp may put on a plate.
    /// </summary>
    public static GameObject Balance()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("Balance", "Gimmick");
            var pole = Child("Pole", root.transform);
            BalancePlate Plate(string name, float x)
            {
                var plate = Child(name, root.transform);
                plate.transform.localPosition = new Vector3(x, 0f, 0f);
                Battle.Box(plate, new Vector2(0f, 0.5f), new Vector2(1.2f, 1f), true);
                var floor = Child("Floor", plate.transform);
                floor.tag = "Gimmick";
                Battle.Box(floor, new Vector2(0f, -0.05f), new Vector2(1.2f, 0.1f));
                return plate.AddComponent<BalancePlate>();
            }
            var left = Plate("PlateL", -1.5f);
            var right = Plate("PlateR", 1.5f);
            var block = Child("Block", root.transform);
            Renderer(block);
            root.AddComponent<Balance>().Set("m_pole", pole.transform).Set("m_plateR", right).Set("m_plateL", left)
                .Set("m_posMinY", -0.5f).Set("m_posMaxY", 0.5f).Set("m_block", block).Set("m_blockOffsetY", 0.3f);
            return root;
        }
    }

    /// <summary>
    /// Ship: the 2 x 0.5 deck (top at the pivot), a one-way platform (PlatformEffector2D) moving along a linear curve.
    /// </summary>
    public static GameObject Ship()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("Ship", "Gimmick");
            var deck = Child("Deck", root.transform);
            deck.tag = "Gimmick";
            Battle.Box(deck, new Vector2(0f, -0.25f), new Vector2(2f, 0.5f)).usedByEffector = true;
            var effector = deck.AddComponent<PlatformEffector2D>();
            root.AddComponent<Ship>().Set("m_ship", deck.transform).Set("m_animSpeed", AnimationCurve.Linear(0f, 0f, 1f, 1f))
                .Set("m_platformEffector2D", effector);
            return root;
        }
    }

    /// <summary>MoveScales: a 2 x 0.5 platform whose top is at the pivot.</summary>
    public static GameObject MoveScales()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("MoveScales", "Gimmick");
            Battle.Box(root, new Vector2(0f, -0.25f), new Vector2(2f, 0.5f));
            root.AddComponent<MoveScales>();
            return root;
        }
    }

    /// <summary>
    /// FallScales: a 2 x 0.4 platform above the pivot on a dynamic body frozen in place, which the player stands on
    /// without following it (NoMoveFollowGimmick); waits 0.3 s after the player's foot sensor touches it, shakes
    /// (2 swings of 5 degrees), falls for 0.5 s, then regrows in place over 0.5 s.
    /// </summary>
    public static GameObject FallScales()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("FallScales", "Gimmick", "NoMoveFollowGimmick");
            var body = root.AddComponent<Rigidbody2D>();
            body.constraints = RigidbodyConstraints2D.FreezeAll;
            Battle.Box(root, new Vector2(0f, 0.2f), new Vector2(2f, 0.4f));
            root.AddComponent<FallScales>().Set("m_rigidbody", body).Set("m_shakeWaitTimer", Timer.create(0.3f))
                .Set("m_shakeAngle", 5f).Set("m_shakeLoopNum", 2).Set("m_fallTimer", Timer.create(0.5f)).Set("m_recreate", true)
                .Set("m_recreateTimer", Timer.create(0.5f)).Set("m_recreateAnimSpeed", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            return root;
        }
    }

    /// <summary>
    /// BlazingBlock: the burning sprite with its 1.6 x 1.2 fire trigger on the root, and "HitObj", the 1.8 x 1.2 block
    /// the fire wraps (Start shrinks it to the flame); m_tex is the put-out sprite.
    /// </summary>
    public static GameObject BlazingBlock()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("BlazingBlock", "Gimmick");
            Renderer(root);
            Battle.Box(root, new Vector2(0f, 0.6f), new Vector2(1.6f, 1.2f), true);
            var hit = Child("HitObj", root.transform);
            hit.tag = "Gimmick";
            Battle.Box(hit, new Vector2(0f, 0.6f), new Vector2(1.8f, 1.2f));
            root.AddComponent<BlazingBlock>().Set("m_tex", Battle.Sprite());
            return root;
        }
    }

    /// <summary>BurnableBlock: a 1 x 1.2 block with its sprite; "Burn", a three-frame burn animation (0.1 s a frame).</summary>
    public static GameObject BurnableBlock()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("BurnableBlock", "Gimmick");
            Renderer(root);
            Battle.Box(root, new Vector2(0f, 0.6f), new Vector2(1f, 1.2f));
            var burn = Child("Burn", root.transform);
            Renderer(burn);
            var anim = burn.AddComponent<SingleSpriteAnimation>().Set("m_frames", Sprites(3)).Set("m_time", 0.1f);
            root.AddComponent<BurnableBlock>().Set("m_tex", Battle.Sprite()).Set("m_anim", anim);
            return root;
        }
    }

    /// <summary>BreakableBlock: a 1 x 1.2 block on the Stage layer (bullets reach gimmicks there), three crack sprites of each kind,
    /// the damage and break animations.</summary>
    public static GameObject BreakableBlock()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("BreakableBlock", "Stage");
            Renderer(root);
            Battle.Box(root, new Vector2(0f, 0.6f), new Vector2(1f, 1.2f));
            root.AddComponent<BreakableBlock>().Set("m_tex", Sprites(3).ToList()).Set("m_hardBlockTex", Sprites(3).ToList())
                .Set("m_animeControlDamage", Animation("Damage", root.transform)).Set("m_animeControlBreak", Animation("Break", root.transform));
            return root;
        }
    }

    /// <summary>CatArea: the area marker sprite (hidden in play).</summary>
    public static GameObject CatArea()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("CatArea", "Gimmick");
            Renderer(root);
            root.AddComponent<CatArea>();
            return root;
        }
    }

    /// <summary>
    /// DamageFloor: a 1 x 0.5 tile box (top at the pivot) that SetUp stretches over the tiles, "ParentObj" holding the
    /// tiles with the floor's solid box, and the tile template "DamageFloorObj" (surface and "DamageFloorObj2").
    /// </summary>
    public static GameObject DamageFloor()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("DamageFloor", "Gimmick");
            Battle.Box(root, new Vector2(0f, -0.25f), new Vector2(1f, 0.5f), true);
            var parent = Child("ParentObj", root.transform);
            parent.tag = "Stage";
            Battle.Box(parent, Vector2.zero, Vector2.one);
            var tile = Child("DamageFloorObj", root.transform);
            Renderer(tile);
            Renderer(Child("DamageFloorObj2", tile.transform));
            root.AddComponent<DamageFloor>().Set("m_texs", Sprites(4).ToList());
            return root;
        }
    }

    /// <summary>EndingStatue: the statue ("Statue", scaled by SetUp).</summary>
    public static GameObject EndingStatue()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("EndingStatue", "Gimmick");
            var statue = Child("Statue", root.transform);
            Renderer(statue);
            root.AddComponent<EndingStatue>().Set("m_transform", statue.transform);
            return root;
        }
    }

    /// <summary>StageGate: a 1 x 2 trigger above the pivot and the gate (GateAction) filling it.</summary>
    public static GameObject StageGate()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("StageGate", "Gimmick");
            Battle.Box(root, new Vector2(0f, 1f), new Vector2(1f, 2f), true);
            root.AddComponent<StageGate>().Set("m_gate", Gate("Gate", root.transform, new Vector3(0f, 1f, 0f)));
            return root;
        }
    }

    /// <summary>SavePoint: its 2 x 2 sprite from the pivot up and right, and the animation shown while the player stands on it.</summary>
    public static GameObject SavePoint()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("SavePoint", "Gimmick");
            var sprite = Child("Sprite", root.transform).AddComponent<SpriteRenderer>();
            sprite.sprite = Sprite(2, 2);
            var anim = Child("Anim", root.transform);
            anim.SetActive(false);
            root.AddComponent<SavePoint>().Set("m_transform", root.transform).Set("m_sprite", sprite).Set("m_animParent", new[] { anim });
            return root;
        }
    }

    /// <summary>
    /// TransformFloor: point 1 (the pivot) and point 2 (placed by SetUp), and one passage tile (with an Animator) that
    /// SetUp copies every 2 units between them; the floor ends are 1 wide; animators pause beyond 3 units of both points.
    /// </summary>
    public static GameObject TransformFloor()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("TransformFloor", "Gimmick");
            var point1 = Child("Point1", root.transform);
            var point2 = Child("Point2", root.transform);
            var passage = Child("Passage", root.transform);
            passage.AddComponent<Animator>();
            Renderer(passage);
            root.AddComponent<TransformFloor>().Set("m_point1", point1.transform).Set("m_point2", point2.transform)
                .Set("m_passageFloorWigth", 1f).Set("m_passageWigth", 2f).Set("m_passage", passage).Set("m_enableAnimatorPlayerDistance", 3f);
            return root;
        }
    }

    /// <summary>Orb: the 1 x 1 trigger above the pivot, the orb sprite "orb" and the hidden get effect.</summary>
    public static GameObject Orb()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("Orb", "Gimmick");
            var box = Battle.Box(root, new Vector2(0f, 0.5f), Vector2.one, true);
            Renderer(Child("orb", root.transform));
            var effect = Child("GetEffect", root.transform);
            effect.SetActive(false);
            root.AddComponent<Orb>().Set("m_getEffect", effect).Set("m_boxCollider2d", box);
            return root;
        }
    }

    /// <summary>RunSand: the sand sprite with a 1 x 1 trigger above the pivot (SetUp scales it), two sand sprites.</summary>
    public static GameObject RunSand()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("RunSand", "Gimmick");
            Renderer(root);
            Battle.Box(root, new Vector2(0f, 0.5f), Vector2.one, true);
            root.AddComponent<RunSand>().Set("m_sprites", Sprites(2).ToList());
            return root;
        }
    }

    /// <summary>
    /// AntHell: the sand sprite with the 4 x 2 pit trigger centred on the pivot, and "HitPlayer", the 4 x 0.2 sand floor
    /// just under the pivot that sinks while the player stays.
    /// </summary>
    public static GameObject AntHell()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("AntHell", "AntHell");
            Renderer(root);
            Battle.Box(root, Vector2.zero, new Vector2(4f, 2f), true);
            var floor = Child("HitPlayer", root.transform, "AntHell");
            // At rest its offset is zero, as AntHell resets it.
            floor.transform.localPosition = new Vector3(0f, -0.1f, 0f);
            Battle.Box(floor, Vector2.zero, new Vector2(4f, 0.2f));
            root.AddComponent<AntHell>().Set("m_sprites", Sprites(2).ToList());
            return root;
        }
    }

    /// <summary>WarpGate: gate 0 on the pivot and gate 1 (SetUp places it), each a 1 x 2 gate whose bottom is the pivot's y.</summary>
    public static GameObject WarpGate()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("WarpGate", "Gimmick");
            var gates = new[] { Gate("Gate0", root.transform, new Vector3(0f, 1f, 0f)), Gate("Gate1", root.transform, new Vector3(0f, 1f, 0f)) };
            root.AddComponent<WarpGate>().Set("m_gate", gates);
            return root;
        }
    }

    /// <summary>UnderWorldGate: a 1.5 x 2 trigger above the pivot, the gate with its opening animation (off until the event).</summary>
    public static GameObject UnderWorldGate()
    {
        using (EngineHost.BuildAssets())
        {
            var root = Root("UnderWorldGate", "Gimmick");
            Battle.Box(root, new Vector2(0f, 1f), new Vector2(1.5f, 2f), true);
            var gate = Child("Gate", root.transform);
            var animator = gate.AddComponent<Animator>();
            animator.enabled = false;
            Renderer(gate);
            root.AddComponent<UnderWorldGate>().Set("m_orbParent", new GameObject[0]).Set("m_transform", root.transform)
                .Set("m_collisionArea", gate.transform).Set("m_animator", animator).Set("m_gateParent", gate);
            return root;
        }
    }

    /// <summary>The falling sun of the god magic (common effect 1044): particles for 0.5 s, each living 0.2 s.</summary>
    public static void RegisterFallingSun()
    {
        GameObject prefab;
        using (EngineHost.BuildAssets())
        {
            prefab = new GameObject("1044");
            var particles = prefab.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.loop = false;
            main.duration = 0.5f;
            main.startLifetime = 0.2f;
        }
        EngineHost.RegisterAsset("Effect/Windows/Common/Prefab/1044", prefab);
    }

    // ---- stage scene pieces ----

    /// <summary>
    /// An InvisibleStage piece of the stage scene: w x h box from (x, y) up and right, with its sprite and the
    /// PlatformEffector2D set up as its editor tool leaves it (Enemy mask, not one-way, off).
    /// </summary>
    public static InvisibleStage InvisibleStage(float x, float y, float w, float h)
    {
        var go = SceneBuild.New("InvisibleStage");
        go.layer = LayerMask.NameToLayer("Stage");
        go.transform.position = new Vector3(x, y, 0f);
        var renderer = Renderer(go);
        var box = Battle.Box(go, new Vector2(w / 2f, h / 2f), new Vector2(w, h));
        var effector = go.AddComponent<PlatformEffector2D>();
        effector.colliderMask = LayerMask.GetMask("Enemy");
        effector.useOneWay = false;
        effector.enabled = false;
        return go.AddComponent<InvisibleStage>().Set("m_spriteRenderer", renderer).Set("m_collider", box).Set("m_effector", effector);
    }

    /// <summary>A PlayerAttackAffected wall piece of the stage scene: 1 x 1 above (x, y), dropping the item on every difficulty.</summary>
    public static PlayerAttackAffected AttackAffected(float x, float y, short dropItemId)
    {
        var go = SceneBuild.New("AttackAffected");
        go.layer = LayerMask.NameToLayer("PlayerAttackAffectedStage");
        go.tag = "Stage";
        go.transform.position = new Vector3(x, y, 0f);
        Renderer(go);
        Battle.Box(go, new Vector2(0f, 0.5f), Vector2.one);
        return go.AddComponent<PlayerAttackAffected>().Set("m_dropItemId", dropItemId).Set("m_difficultyDropFlag", new[] { true, true, true, true });
    }
}
