// More gimmick prefabs, built as the prefab "Gimmick/Windows/<Type>/Prefab/<Type>" holds
// them (the game's components, their serialized fields and the children their SetUp finds by name), and what their
// tests add to stage 1.
//
//   Gimmicks2.Register(type, prefab)   registers the prefab at "Gimmick/Windows/<type>/Prefab/<type>" (before the start).
//   Gimmicks2.<Type>()                 the prefab template of each gimmick (and the result screen's TreasureChip()).
//   Gimmicks2.Start(setUp)             Battle.Start(1) with setUp run after the fixture's registrations, to replace a
//                                      prefab or the stage scene (StageScene: Block, Edge added to it).
//   Gimmicks2.Listen()                 returns the log of the plays from now on; Plays(log, id) counts
//                                      them, Playing(id) tells whether one plays now.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public static class Gimmicks2
{
    /// <summary>Starts stage 1 as Battle.Start does, running setUp after the fixture's registrations (to replace a scene or
    /// a prefab).</summary>
    public static void Start(Action setUp)
    {
        Battle.Boot();
        Battle.Register(1);
        setUp();
        StageConnect.StartConnect(1);
        Assert.True(EngineHost.RunUntil(Battle.Playable, 600), "the stage to become playable");
    }

    /// <summary>Stage 1's scene with more objects in it.</summary>
    public static void StageScene(Action more)
    {
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(1), () => { Battle.BuildStageScene(1); more(); });
    }

    public static void Register(Constants.GimmickType type, GameObject prefab)
    {
        EngineHost.RegisterAsset("Gimmick/Windows/" + type + "/Prefab/" + type, prefab);
    }

    /// <summary>The log of the sounds played from now on.</summary>
    public static StringWriter Listen()
    {
        var log = new StringWriter();
        Debug.Output = log;
        return log;
    }

    /// <summary>How many times the SE played in the log.</summary>
    public static int Plays(StringWriter log, int seId)
    {
        string line = "Audio: play SE" + GameResourcesRoot.GetSeNumberString(seId) + " ";
        return log.ToString().Split('\n').Count(l => l.StartsWith(line));
    }

    /// <summary>Whether a source of AudioManager is playing the SE now.</summary>
    public static bool Playing(int seId)
    {
        string name = "SE" + GameResourcesRoot.GetSeNumberString(seId);
        return ((AudioSource[])GarraLix.Audio.AudioManager.Instance.Get("m_se")).Any(s => s.isPlaying && s.clip != null && s.clip.name == name);
    }

    /// <summary>A stage block (layer and tag Stage) with its box from (x0, y0) to (x1, y1), in the stage scene.</summary>
    public static GameObject Block(string name, float x0, float y0, float x1, float y1)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Stage"), tag = "Stage" };
        Battle.Box(go, new Vector2((x0 + x1) / 2f, (y0 + y1) / 2f), new Vector2(x1 - x0, y1 - y0), false);
        return go;
    }

    /// <summary>A stage edge (layer and tag Stage) through the points, in the stage scene.</summary>
    public static GameObject Edge(string name, params Vector2[] points)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Stage"), tag = "Stage" };
        go.AddComponent<EdgeCollider2D>().points = points;
        return go;
    }

    static AnimationCurve Linear() { return AnimationCurve.Linear(0f, 0f, 1f, 1f); }

    /// <summary>A blank square sprite of that size in world units, its pivot at its bottom left (or at its centre).</summary>
    public static Sprite Sprite(float size, bool centre = false)
    {
        return UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), centre ? Vector2.one * 0.5f : Vector2.zero, 4f / size);
    }

    static List<Sprite> Sprites(int n) { return Enumerable.Range(0, n).Select(_ => Battle.Sprite()).ToList(); }

    /// <summary>The prefab root: the gimmick class T on an object of that layer and tag, with the given components.</summary>
    static T Root<T>(Constants.GimmickType type, string layer, string tag, params Type[] components) where T : Component
    {
        var go = SceneBuild.New(type.ToString(), null, components);
        go.layer = LayerMask.NameToLayer(layer);
        go.tag = tag;
        return go.AddComponent<T>();
    }

    /// <summary>A one-shot translation driven by the gimmick (manual mode, no loop).</summary>
    static TranslateAnimation Translate(GameObject go)
    {
        return go.AddComponent<TranslateAnimation>().Set("m_timer", Timer.create(1f)).Set("m_loop", false).Set("m_reverse", false)
            .Set("m_manualMode", true).Set("m_curve", Linear());
    }

    // ---- prefabs ----

    /// <summary>RestartPoint: the rect (2 x 4) starts at the "Point" marker, the gimmick's own position.</summary>
    public static GameObject RestartPoint()
    {
        using (EngineHost.BuildAssets())
        {
            var point = Root<RestartPoint>(Constants.GimmickType.RestartPoint, "Gimmick", "Untagged");
            point.Set("m_restartPoint", SceneBuild.New("Point", point.transform).transform).Set("m_collisionSize", new Vector2(2f, 4f));
            return point.gameObject;
        }
    }

    /// <summary>Needle: a 1 x 1 trigger (the spikes' hit area) and the two translations that retract and extend the row
    /// on the root, "ParentObj" (the row, with its own box) and the hidden spike template "NeedleObj".</summary>
    public static GameObject Needle()
    {
        using (EngineHost.BuildAssets())
        {
            var needle = Root<Needle>(Constants.GimmickType.Needle, "Stage", "Untagged");
            Battle.Box(needle.gameObject, new Vector2(0f, 0.5f), Vector2.one, true);
            Battle.Box(SceneBuild.New("ParentObj", needle.transform), new Vector2(0f, 0.5f), Vector2.one, true);
            SceneBuild.New("NeedleObj", needle.transform, typeof(SpriteRenderer)).SetActive(false);
            needle.Set("m_animIn", Translate(needle.gameObject)).Set("m_animOut", Translate(needle.gameObject)).Set("m_texs", Sprites(2));
            return needle.gameObject;
        }
    }

    /// <summary>A sliding gate (BossGate / BossGateExit): the sprite whose height the SpriteScaleAnimation opens and
    /// closes, and the blocking box "Hidden" (Stage) beside it.</summary>
    static GameObject Gate<T>(Constants.GimmickType type) where T : GimmickBase
    {
        using (EngineHost.BuildAssets())
        {
            var gate = Root<T>(type, "Stage", "Untagged", typeof(SpriteRenderer));
            var sprite = gate.GetComponent<SpriteRenderer>();
            sprite.drawMode = SpriteDrawMode.Sliced;
            var anim = SpriteScale(sprite);
            var hidden = SceneBuild.New("Hidden", gate.transform);
            hidden.layer = LayerMask.NameToLayer("Stage");
            hidden.tag = "Stage";
            gate.Set("m_sprite", sprite).Set("m_anim", anim).Set("m_hiddecCollider", Battle.Box(hidden, Vector2.zero, Vector2.one, false));
            return gate.gameObject;
        }
    }

    static SpriteScaleAnimation SpriteScale(SpriteRenderer sprite)
    {
        return sprite.gameObject.AddComponent<SpriteScaleAnimation>().Set("m_sprite", sprite).Set("m_timer", Timer.create(1f))
            .Set("m_loop", false).Set("m_reverse", false).Set("m_manualMode", true).Set("m_curve", Linear());
    }

    public static GameObject BossGate() { return Gate<BossGate>(Constants.GimmickType.BossGate); }
    public static GameObject BossGateExit() { return Gate<BossGateExit>(Constants.GimmickType.BossGateExit); }

    /// <summary>BossMural: a sprite with two pictures before and after the boss bursts through.</summary>
    public static GameObject BossMural()
    {
        using (EngineHost.BuildAssets())
        {
            return Root<BossMural>(Constants.GimmickType.BossMural, "Stage", "Untagged", typeof(SpriteRenderer))
                .Set("m_sprite", Sprites(2)).Set("m_spriteAfter", Sprites(2)).gameObject;
        }
    }

    /// <summary>A one-shot animation part ("OneAnime" and the like): SimpleAnimatorControl over an Animator (1 s states).</summary>
    static SimpleAnimatorControl Anime(string name, Transform parent)
    {
        return SceneBuild.New(name, parent, typeof(Animator)).AddComponent<SimpleAnimatorControl>();
    }

    /// <summary>Torch / SwitchDevice: the 1 x 2 trigger that magic hits (Stage, tag Gimmick), the looping flame "Fire", the
    /// camera point the first activation pans to, and the hidden-block template "Block" (a solid box with its sprite and
    /// the one-shot "OneAnime").</summary>
    static GameObject Device<T>(Constants.GimmickType type) where T : GimmickDamage
    {
        using (EngineHost.BuildAssets())
        {
            var device = Root<T>(type, "Stage", "Gimmick");
            Battle.Box(device.gameObject, new Vector2(0f, 1f), new Vector2(1f, 2f), true);
            var block = SceneBuild.New("Block", device.transform, typeof(SpriteRenderer));
            block.layer = LayerMask.NameToLayer("Stage");
            block.tag = "Stage";
            Battle.Box(block, Vector2.zero, Vector2.one, false);
            Anime("OneAnime", block.transform);
            device.Set("m_sprites", Sprites(2)).Set("m_animeControlLoop", Anime("Fire", device.transform))
                .Set("m_cameraPosition", SceneBuild.New("CameraPoint", device.transform, typeof(SpriteRenderer)));
            return device.gameObject;
        }
    }

    public static GameObject Torch() { return Device<Torch>(Constants.GimmickType.Torch); }
    public static GameObject SwitchDevice() { return Device<SwitchDevice>(Constants.GimmickType.SwitchDevice); }

    /// <summary>Pedestal: the 2 x 3 stone "Body" (a sliced sprite) that slides and fades.</summary>
    public static GameObject Pedestal()
    {
        using (EngineHost.BuildAssets())
        {
            var pedestal = Root<Pedestal>(Constants.GimmickType.Pedestal, "Stage", "Untagged");
            var body = SceneBuild.Add<SpriteRenderer>("Body", pedestal.transform);
            body.drawMode = SpriteDrawMode.Sliced;
            body.size = new Vector2(2f, 3f);
            return pedestal.Set("m_spriteRenderer", body).Set("m_transform", body.transform).gameObject;
        }
    }

    /// <summary>A ball (Ball / BigBall): a dynamic body whose "Sphere" child holds the rolling circle (radius r, tagged
    /// tag: the player's feet stand on it and its pushing ray finds it) with a trigger circle a little wider (the rider),
    /// BallHit on it (the player's touch), and the "Shadow" that keeps its turn.</summary>
    static T BallPrefab<T>(Constants.GimmickType type, string tag, float radius) where T : BallBase
    {
        var ball = Root<T>(type, "Stage", "Untagged", typeof(Rigidbody2D));
        var sphere = SceneBuild.New("Sphere", ball.transform);
        sphere.layer = LayerMask.NameToLayer("Stage");
        sphere.tag = tag;
        var circle = sphere.AddComponent<CircleCollider2D>();
        circle.radius = radius;
        var rider = sphere.AddComponent<CircleCollider2D>();
        rider.radius = radius + 0.1f;
        rider.isTrigger = true;
        ball.Set("m_rigidbody", ball.GetComponent<Rigidbody2D>()).Set("m_cicleCollider", circle)
            .Set("m_shadow", SceneBuild.New("Shadow", ball.transform).transform);
        return ball;
    }

    /// <summary>Ball: radius 0.75, BallHit on the sphere.</summary>
    public static GameObject Ball()
    {
        using (EngineHost.BuildAssets())
        {
            var ball = BallPrefab<Ball>(Constants.GimmickType.Ball, "ControlBall", 0.75f);
            ball.m_ballHit = ball.transform.Find("Sphere").gameObject.AddComponent<BallHit>();
            return ball.gameObject;
        }
    }

    /// <summary>BigBall: the boulder, radius 1.5, mass 2, its trigger area 2 wide and an impulse of 10.</summary>
    public static GameObject BigBall()
    {
        using (EngineHost.BuildAssets())
        {
            var ball = BallPrefab<BigBall>(Constants.GimmickType.BigBall, "BigBall", 1.5f).Set("m_autoMoveRectSizeX", 2f).Set("m_autoMovePower", 10f);
            ball.GetComponent<Rigidbody2D>().mass = 2f;
            return ball.gameObject;
        }
    }

    /// <summary>EventStatue: the statue's sprite (three looks, 2 x 2) on the "Statue" child, whose rect the player walks
    /// into.</summary>
    public static GameObject EventStatue()
    {
        using (EngineHost.BuildAssets())
        {
            var statue = Root<EventStatue>(Constants.GimmickType.EventStatue, "Stage", "Untagged");
            var body = SceneBuild.Add<SpriteRenderer>("Statue", statue.transform);
            var looks = new List<Sprite> { Sprite(2f), Sprite(2f), Sprite(2f) };
            body.sprite = looks[0];
            return statue.Set("m_transform", body.transform).Set("m_sprite", body).Set("m_texs", looks).gameObject;
        }
    }

    /// <summary>LampLight: the lamp's sprite (two frames for each of the five stage looks) on a 1 x 1 trigger the sword
    /// hits (Stage, tag Gimmick), and the one-shot "Break" animation.</summary>
    public static GameObject LampLight()
    {
        using (EngineHost.BuildAssets())
        {
            var lamp = Root<LampLight>(Constants.GimmickType.LampLight, "Stage", "Gimmick", typeof(SpriteRenderer));
            Battle.Box(lamp.gameObject, Vector2.zero, Vector2.one, true);
            var looks = Enumerable.Range(0, 5).Select(_ => new LampLight.SpriteList(Sprites(2))).ToList();
            return lamp.Set("m_spriteList", looks).Set("m_animeControlBreak", Anime("Break", lamp.transform)).gameObject;
        }
    }

    /// <summary>GravitySensorDoor: the door "Door" (a sliced sprite opened and closed by its SpriteScaleAnimation) and the
    /// plate "Treadpot" (a 2 x 0.5 trigger weighing what stands on it).</summary>
    public static GameObject GravitySensorDoor()
    {
        using (EngineHost.BuildAssets())
        {
            var door = Root<GravitySensorDoor>(Constants.GimmickType.GravitySensorDoor, "Stage", "Untagged");
            var body = SceneBuild.Add<SpriteRenderer>("Door", door.transform);
            body.drawMode = SpriteDrawMode.Sliced;
            body.transform.localPosition = new Vector3(0f, 2f, 0f);
            var plate = SceneBuild.New("Treadpot", door.transform);
            Battle.Box(plate, Vector2.zero, new Vector2(2f, 0.5f), true);
            return door.Set("m_door", body.gameObject).Set("m_sprite", body).Set("m_anim", SpriteScale(body))
                .Set("m_treadpot", plate.AddComponent<GravitySensorDoorTreadpot>()).gameObject;
        }
    }

    /// <summary>Treasure: a 1 x 1 trigger, the treasure's sprite "treasure" and the hidden get effect (one Animator).</summary>
    public static GameObject Treasure()
    {
        using (EngineHost.BuildAssets())
        {
            var treasure = Root<Treasure>(Constants.GimmickType.Treasure, "Gimmick", "Untagged");
            Battle.Box(treasure.gameObject, new Vector2(0f, 0.5f), Vector2.one, true);
            var effect = SceneBuild.New("GetEffect", treasure.transform, typeof(Animator));
            effect.SetActive(false);
            return treasure.Set("m_treasureSpriteRenderer", SceneBuild.Add<SpriteRenderer>("treasure", treasure.transform))
                .Set("m_getEffect", effect).Set("m_pickUpTimer", Timer.create(1f)).Set("m_posAnim", Linear()).Set("m_scaleAnim", Linear())
                .Set("m_collisionSize", Vector2.one).gameObject;
        }
    }

    /// <summary>TreasureDoor: the door (a sliced sprite with its SpriteScaleAnimation) on the root, the hidden orb "Orb"
    /// that is copied to fly, and the 2 x 2 lion statue "Lion" (sliced sprite and its own animation).</summary>
    public static GameObject TreasureDoor()
    {
        using (EngineHost.BuildAssets())
        {
            var door = Root<TreasureDoor>(Constants.GimmickType.TreasureDoor, "Stage", "Untagged", typeof(SpriteRenderer));
            var sprite = door.GetComponent<SpriteRenderer>();
            sprite.drawMode = SpriteDrawMode.Sliced;
            var lion = SceneBuild.Add<SpriteRenderer>("Lion", door.transform);
            lion.drawMode = SpriteDrawMode.Sliced;
            lion.size = new Vector2(2f, 2f);
            lion.transform.localPosition = new Vector3(-2f, 1f, 0f);
            return door.Set("m_sprite", sprite).Set("m_anim", SpriteScale(sprite))
                .Set("m_orb", SceneBuild.New("Orb", door.transform, typeof(SpriteRenderer)))
                .Set("m_lion", lion.gameObject).Set("m_sprite_lion", lion).Set("m_anim_lion", SpriteScale(lion)).gameObject;
        }
    }

    /// <summary>TipsStonePlate: the plate's sprite (two colours) on a 2 x 1 trigger the player's gimmick sensor enters.</summary>
    public static GameObject TipsStonePlate()
    {
        using (EngineHost.BuildAssets())
        {
            var plate = Root<TipsStonePlate>(Constants.GimmickType.TipsStonePlate, "Stage", "Untagged", typeof(SpriteRenderer));
            Battle.Box(plate.gameObject, new Vector2(0f, 0.5f), new Vector2(2f, 1f), true);
            return plate.Set("m_texs", Sprites(2)).gameObject;
        }
    }

    /// <summary>Fountain: the water's sprite (three frames, a new one every 24 frames) on a 1 x 3 trigger (Stage, tag
    /// Gimmick) that ice turns solid for 2 s.</summary>
    public static GameObject Fountain()
    {
        using (EngineHost.BuildAssets())
        {
            var fountain = Root<Fountain>(Constants.GimmickType.Fountain, "Stage", "Gimmick", typeof(SpriteRenderer));
            Battle.Box(fountain.gameObject, new Vector2(0f, 1.5f), new Vector2(1f, 3f), true);
            return fountain.Set("m_spriteList", Sprites(3)).Set("m_frozenSprite", Battle.Sprite()).Set("m_freezingTime", 2f).gameObject;
        }
    }

    /// <summary>Three colours of two 3 x 3 pictures each (centred), as WallScratch lists them.</summary>
    static List<WallScratch.SpriteList> Murals()
    {
        return Enumerable.Range(0, 3).Select(_ => new WallScratch.SpriteList(new List<Sprite> { Sprite(3f, true), Sprite(3f, true) })).ToList();
    }

    /// <summary>WallScratch: the mural's sprite on a kinematic body with a trigger box (sized to the picture), its
    /// broken, whole and edge pictures, the two sub images, and the shine (a sprite "ShineSprite" and its one animation
    /// "Shine").</summary>
    public static GameObject WallScratch()
    {
        using (EngineHost.BuildAssets())
        {
            var wall = Root<WallScratch>(Constants.GimmickType.WallScratch, "Stage", "Untagged", typeof(SpriteRenderer), typeof(Rigidbody2D));
            wall.GetComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            Battle.Box(wall.gameObject, Vector2.zero, Vector2.one, true);
            var shine = SceneBuild.Add<SpriteRenderer>("ShineSprite", wall.transform);
            shine.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            return wall.Set("m_texs", Murals()).Set("m_lineTexs", Murals()).Set("m_edgeTexs", Murals()).Set("m_curve", Linear())
                .Set("m_subImageObj", SceneBuild.New("SubImage", wall.transform, typeof(SpriteRenderer)))
                .Set("m_subImageObj2", SceneBuild.New("SubImage2", wall.transform, typeof(SpriteRenderer)))
                .Set("m_shineSpriteRender", shine.gameObject).Set("m_spriteMaskShineControl", Anime("Shine", wall.transform))
                .Set("m_edgeTextrue", new Texture2D(4, 4)).gameObject;
        }
    }

    /// <summary>A treasure chip of the result screen (TreasureChipAction on a UI image with its Animator), under a canvas.</summary>
    public static TreasureChipAction TreasureChip()
    {
        var canvas = SceneBuild.New("ResultCanvas", null, typeof(Canvas));
        var chip = SceneBuild.Add<Image>("TreasureCip", canvas.transform).gameObject;
        // Hidden until Result sets it.
        chip.SetActive(false);
        chip.AddComponent<Animator>();
        return chip.AddComponent<TreasureChipAction>().Set("m_rect", chip.GetComponent<RectTransform>())
            .Set("m_animator", chip.GetComponent<Animator>()).Set("m_image", chip.GetComponent<Image>());
    }
}
