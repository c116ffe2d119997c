/*
 * Builds the battle scene's lasting objects in code, with their serialized references filled in.
 * BuildBattleScene is the entry point. It creates the manager object with its components, the
 * orthographic main camera with its ripple, camera manager and after-image rig, and the sword-line
 * mesh. It then hands off to BuildStageBg and BuildHud. Each builder makes GameObjects through
 * SceneBuild, adds the game's components and passes every field to Set by its name as a string.
 * Because those names are strings, the compiler does not check them when a component changes.
 * Templates that the game clones or shows later are left inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Battle" scene, which stays while a retry reloads only the stage scene: the battle managers, the battle camera
/// with its after-image, "SwordLine" and the HUD canvas (HP/MP points, weapon frames, time, stage number, orbs,
/// treasure, mural pieces, character chip, minimap, screen dim), with their serialized references set as the scene
/// holds them.
/// </summary>
public static partial class Battle
{
    /// <summary>A blank sprite (art is not part of the tests).</summary>
    public static Sprite Sprite() { return UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f); }
    /// <summary>
    /// Makes n separate blank sprites rather than one shared sprite. For example, Sprites(10) gives
    /// the ten digit sprites of a UINumber.
    /// </summary>
    static Sprite[] Sprites(int n) { return Enumerable.Range(0, n).Select(_ => Sprite()).ToArray(); }
    /// <summary>
    /// A straight curve from (0,0) to (1,1), so its output equals its input. For example, 0.25
    /// gives 0.25.
    /// </summary>
    static AnimationCurve Linear() { return AnimationCurve.Linear(0f, 0f, 1f, 1f); }

    /// <summary>A UI object with an Image (RectTransform) under the parent.</summary>
    static Image Ui(string name, Transform parent) { return SceneBuild.Add<Image>(name, parent); }

    public static void BuildBattleScene()
    {
        // One object carries all battle managers, with the drop item manager as a child.
        var managers = SceneBuild.New("BattleManager");
        // The treasure sprite list has 40 entries, the same count as the 40 result panels that
        // BattleScreens.Result builds.
        managers.AddComponent<BattleManager>().Set("m_treasureSpriteList", Sprites(40).ToList());
        // The break effect is a child of the managers and starts inactive; GimmickManager holds
        // it.
        var breakEffect = SceneBuild.New("EffectBreak", managers.transform, typeof(Animator));
        breakEffect.SetActive(false);
        managers.AddComponent<GimmickManager>().Set("m_effectBreak", breakEffect);
        // An empty event array is used here rather than null.
        managers.AddComponent<EventManager>().Set("m_eventObject", new EventObject[0]);
        managers.AddComponent<EffectManager>();
        managers.AddComponent<BulletManager>();
        managers.AddComponent<SpriteAnimationManager>();
        managers.AddComponent<BattleDefineManager>();
        BuildDropItemManager(managers.transform);

        var cameraObject = SceneBuild.New("Main Camera", null, typeof(Camera));
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.GetComponent<Camera>();
        // At orthographic size 5 the camera shows 10 world units vertically. Placing it at z = -10
        // keeps the z = 0 plane in front of it.
        camera.orthographic = true;
        camera.orthographicSize = 5f;
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        // The screen ripple on the camera (Jackal's bark, SethSecond's flip; game over and retry clear it).
        cameraObject.AddComponent<RippleEffect>();
        // The camera manager points at this same camera and owns the after-image rig that is built
        // under the camera's transform.
        cameraObject.AddComponent<CameraManager>().Set("m_targetCamera", camera)
            .Set("m_moveCameraDisctance", new Vector2(1f, 1f)).Set("m_forceMoveCameraDisctance", new Vector2(6f, 3f))
            .Set("m_eventMoveAnimCurve", Linear())
            .Set("m_eventShakeOneLoopXTimer", Timer.create(0.05f, false)).Set("m_eventShakeOneLoopYTimer", Timer.create(0.05f, false))
            .Set("m_afterImage", BuildAfterImage(cameraObject.transform));

        var swordLine = SceneBuild.New("SwordLine", null, typeof(MeshFilter), typeof(MeshRenderer));
        // The renderer and CreateSwordLine each get their own Sprites/Default material instance,
        // so the two never share one.
        swordLine.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        swordLine.AddComponent<CreateSwordLine>().Set("m_mat", new Material(Shader.Find("Sprites/Default")))
            .Set("m_texs", new List<Texture> { new Texture2D(4, 4) });

        BuildStageBg();
        BuildHud();
    }

    /// <summary>Sprite renderers with their own material (the background draws with the material's render queue).</summary>
    static SpriteRenderer SpriteObject(string name, Transform parent)
    {
        var renderer = SceneBuild.Add<SpriteRenderer>(name, parent);
        renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        return renderer;
    }

    /// <summary>The background that the stage scene's StageBgSetter sets up: backdrop, scroll layer and the sun (in/out).</summary>
    static void BuildStageBg()
    {
        var bg = SceneBuild.New("StageBg");
        var parent = SceneBuild.New("Bg", bg.transform);
        // The backdrop parent starts inactive; StageBg receives it as m_parent.
        parent.SetActive(false);
        var scroll = SceneBuild.New("Scroll", parent.transform);
        var sun = SceneBuild.New("Sun", parent.transform);
        var sunIn = SpriteObject("SunIn", sun.transform);
        var sunOut = SpriteObject("SunOut", sun.transform);
        // The inner sun turns to 360 degrees about z over a 10-second timer. The outer sun scales
        // towards (0.1, 0.1, 0) over 2 seconds.
        var inAnim = sunIn.gameObject.AddComponent<RotateAnimation>().Set("m_timer", Timer.create(10f)).Set("m_end", new Vector3(0f, 0f, 360f)).Set("m_curve", Linear());
        var outAnim = sunOut.gameObject.AddComponent<ScaleAnimation>().Set("m_timer", Timer.create(2f)).Set("m_end", new Vector3(0.1f, 0.1f, 0f)).Set("m_curve", Linear());
        // The backdrop is a child of the inactive parent, so it is hidden along with the scroll
        // layer and the sun.
        bg.AddComponent<StageBg>().Set("m_sun", sun).Set("m_scroll", scroll).Set("m_bgSprite", SpriteObject("Backdrop", parent.transform))
            .Set("m_sunIn", sunIn).Set("m_sunOut", sunOut).Set("m_outAnim", outAnim).Set("m_inAnim", inAnim)
            .Set("m_defaultSunSpriteIn", Sprite()).Set("m_defaultSunSpriteOut", Sprite()).Set("m_parent", parent);
    }

    static AfterImage BuildAfterImage(Transform cameraTransform)
    {
        var root = SceneBuild.New("AfterImage", cameraTransform);
        var subCamera = SceneBuild.New("AfterImageCamera", root.transform, typeof(Camera)).GetComponent<Camera>();
        // A disabled Camera does not render by itself each frame.
        subCamera.enabled = false;
        var canvasParent = SceneBuild.New("AfterImageCanvas", root.transform);
        // Element is a non-public nested type of AfterImage, so it is reached by reflection.
        // Array.CreateInstance then builds a real Element[] of length 4 that fits the m_elements
        // field.
        var elementType = typeof(AfterImage).GetNestedType("Element", BindingFlags.NonPublic);
        var elements = Array.CreateInstance(elementType, 4);
        for (int i = 0; i < elements.Length; i++)
        {
            var canvas = SceneBuild.New("Element" + i, canvasParent.transform, typeof(Canvas));
            var element = Activator.CreateInstance(elementType);
            // Each element gets its own 256x256 render texture with no depth buffer, plus a normal
            // and an additive RawImage on its canvas.
            element.Set("m_renderTexture", new RenderTexture(256, 256, 0)).Set("m_canvas", canvas.GetComponent<Canvas>())
                .Set("m_image", SceneBuild.Add<RawImage>("Image", canvas.transform)).Set("m_addtiveImage", SceneBuild.Add<RawImage>("Addtive", canvas.transform));
            elements.SetValue(element, i);
            // Every element canvas and their shared parent start inactive.
            canvas.SetActive(false);
        }
        canvasParent.SetActive(false);
        return root.AddComponent<AfterImage>().Set("m_targetCamera", subCamera).Set("m_canvasParent", canvasParent).Set("m_elements", elements)
            .Set("m_changeCounter", Counter.create(5, false)).Set("m_flashCounter", Counter.create(10, false))
            .Set("m_alphaMax", 0.6f).Set("m_alphaMin", 0f).Set("m_imageColor", Color.white).Set("m_addtiveImageColor", Color.white);
    }

    static void BuildDropItemManager(Transform parent)
    {
        var manager = SceneBuild.New("DropItemManager", parent);
        // The manager has an empty item data list. It has two hidden bases, one for ordinary drops
        // and one for orbs.
        manager.AddComponent<DropItemManager>().Set("m_itemDatas", new DropItemManager.ItemData[0])
            .Set("m_itemBase", DropItemBase("DropItem", manager.transform)).Set("m_itemBaseOrb", DropItemBase("DropItemOrb", manager.transform));
    }

    /// <summary>A hidden item base that DropItemManager clones and DropItem.set shows: sprite, body, pick-up box and timers.</summary>
    static DropItem DropItemBase(string name, Transform parent)
    {
        var item = SceneBuild.New(name, parent, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
        // The drop base sits on the "Item" layer, together with a Rigidbody2D and a BoxCollider2D
        // for pick-up.
        item.layer = LayerMask.NameToLayer("Item");
        // The order of these names fixes the indices used below: index 0 is exp and index 4 is
        // get. Reordering this array would wire the effects to the wrong fields.
        var effects = new[] { "EffectExp", "EffectSubWeaponGold", "EffectAnkh", "EffectOrbTreasure", "EffectGet" }
            .Select(n => SceneBuild.New(n, item.transform, typeof(Animator))).ToArray();
        foreach (var e in effects) e.SetActive(false);
        item.SetActive(false);
        return item.AddComponent<DropItem>().Set("m_spriteRenderer", item.GetComponent<SpriteRenderer>()).Set("m_rigidbody", item.GetComponent<Rigidbody2D>())
            .Set("m_dropDirForcePower", new Vector2(2f, 5f)).Set("m_collisionSize", new Vector2(1f, 1f))
            .Set("m_enablePickUpTimer", Timer.create(0.3f, false)).Set("m_deleteAnounceTimer", Timer.create(5f, false))
            .Set("m_deleteWaitTimer", Timer.create(2f, false)).Set("m_flashOneLoopTimer", Timer.create(0.2f, false))
            .Set("m_fallSpeed", 2f).Set("m_falAnimCurve", Linear())
            .Set("m_effectExp", effects[0]).Set("m_effectSubWeaponGold", effects[1]).Set("m_effectAnkh", effects[2])
            .Set("m_effectOrbTreasure", effects[3]).Set("m_effectGet", effects[4]);
    }

    /// <summary>A sprite number (UINumber) with the given digit images.</summary>
    static UINumber Number(string name, Transform parent, int digits)
    {
        var number = SceneBuild.New(name, parent);
        // Creates one Image per digit, e.g. 2 for a mural count and 3 for the time. All of them
        // share the ten digit sprites and the hyphen.
        var images = Enumerable.Range(0, digits).Select(i => Ui("Num" + i, number.transform)).ToArray();
        return number.AddComponent<UINumber>().Set("m_NumSprite", Sprites(10)).Set("m_hyphenSprite", Sprite()).Set("m_NumImage", images);
    }

    /// <summary>An HP or MP gauge: one shown point (PointAction with its UIAnimation and UIShake) per possible point.</summary>
    static PointOperation Points(string name, Transform parent, int count)
    {
        var gauge = SceneBuild.New(name, parent);
        for (int i = 0; i < count; i++)
        {
            // Each point carries an Animator, UIAnimation and UIShake, and its PointAction is
            // wired to that UIShake.
            var point = Ui("Point" + i, gauge.transform).gameObject;
            point.AddComponent<Animator>();
            point.AddComponent<UIAnimation>();
            point.AddComponent<PointAction>().Set("m_shake", point.AddComponent<UIShake>());
            // Points above the base of 5 start hidden.
            point.SetActive(i < 5);
        }
        // Called with 10 for both HP and MP, so five points show and five are hidden.
        return gauge.AddComponent<PointOperation>();
    }

    static void BuildHud()
    {
        var canvas = SceneBuild.New("BattleUI", null, typeof(Canvas));
        var upper = SceneBuild.New("UpperUI", canvas.transform);

        var frames = SceneBuild.New("WeaponFrames", upper.transform);
        var weaponFrames = new WeaponFrame[5];
        for (int i = 0; i < weaponFrames.Length; i++)
        {
            var frame = Ui("WeaponFrame" + i, frames.transform).gameObject;
            // Only the first frame gets an Animator and UIAnimation, and only it starts as the
            // current frame.
            if (i == 0)
            {
                frame.AddComponent<Animator>();
                frame.AddComponent<UIAnimation>();
            }
            // Frame i unlocks at i + 1 and has order i, so frame 0 unlocks at 1 and frame 4 at 5.
            weaponFrames[i] = frame.AddComponent<WeaponFrame>().Set("m_unlockNum", i + 1).Set("m_orderNum", i).Set("m_currentWeaponFrame", i == 0);
        }
        // Small and big chip sprites, five each.
        var weaponFramesControl = frames.AddComponent<WeaponFramesControl>().Set("m_weaponFrames", weaponFrames)
            .Set("m_smallCip", Sprites(5)).Set("m_bigCip", Sprites(5));

        var orbs = new List<GameObject>();
        for (int i = 0; i < 8; i++)
        {
            var orb = SceneBuild.New("Orb" + i, upper.transform);
            // Each of the 8 orbs holds its picture in a child named "img".
            Ui("img", orb.transform);
            orbs.Add(orb);
        }
        var murals = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var mural = Ui("MuralPiece" + i, upper.transform).gameObject;
            // Each mural piece has a two-digit number as its child.
            Number("Nums", mural.transform, 2);
            murals.Add(mural);
        }

        var time = SceneBuild.New("Time", upper.transform);
        var timeUI = time.AddComponent<TimeUIControl>().Set("m_uiNumber", Number("Nums", time.transform, 3));
        var chip = Ui("CharaCip", upper.transform).gameObject;
        var charaCip = chip.AddComponent<CharaCip>().Set("m_manSprite", Sprites(3).ToList()).Set("m_wumanSprite", Sprites(3).ToList())
            .Set("m_charaChipImage", chip.GetComponent<Image>()).Set("m_shake", chip.AddComponent<UIShake>());
        // The flying orb is a root-level sprite outside the canvas and starts hidden.
        var orbFlight = SceneBuild.New("OrbDirect", null, typeof(SpriteRenderer));
        orbFlight.SetActive(false);

        // BattleUIManager is on the canvas and gathers every HUD part built above, plus the
        // 1-second pick-up timer and the linear position and scale curves.
        canvas.AddComponent<BattleUIManager>()
            .Set("m_subWeaponRemain", SceneBuild.Add<Text>("SubWeaponRemain", upper.transform))
            .Set("m_stageNo", Number("StageNo", upper.transform, 2))
            .Set("m_weaponFramesControl", weaponFramesControl)
            .Set("m_orbs", orbs).Set("m_orbNone", Sprite()).Set("m_orbHave", Sprite())
            .Set("m_muralPieces", murals)
            .Set("m_hitPointOperation", Points("HitPoint", upper.transform, 10))
            .Set("m_magicPointOperation", Points("MagicPoint", upper.transform, 10))
            .Set("m_charaCip", charaCip)
            .Set("m_timeUI", timeUI)
            .Set("m_treasureImage", Ui("Treasure", upper.transform))
            .Set("m_pickUpTimer", Timer.create(1f)).Set("m_posAnim", Linear()).Set("m_scaleAnim", Linear())
            .Set("m_orbSpriteRenderer", orbFlight.GetComponent<SpriteRenderer>())
            .Set("m_upperUI", upper);

        BuildMiniMap(canvas.transform);
        // The dim image is created after the minimap, so it is the canvas's last child and draws
        // over the rest of the HUD.
        canvas.AddComponent<ScreenPostEffect>().Set("m_image", Ui("ScreenPostEffect", canvas.transform));
    }

    static void BuildMiniMap(Transform parent)
    {
        var map = SceneBuild.New("MiniMap", parent);
        var floors = SceneBuild.New("Floors", map.transform);
        // The floor parent starts inactive.
        floors.SetActive(false);
        // The tile template: seven images for the floor, passage and gimmick bits (OneStageArea).
        var tile = SceneBuild.New("Tile", map.transform);
        var images = Enumerable.Range(0, 7).Select(i => Ui("Dic" + i, tile.transform)).ToArray();
        // OneStageArea receives the seven images in the order they were created, Dic0 to Dic6.
        tile.AddComponent<OneStageArea>().Set("m_dic", images);
        tile.SetActive(false);
        // The minimap keeps the inactive tile as its template and draws the player in red.
        map.AddComponent<MiniMap>().Set("m_floorParent", floors).Set("m_original", tile).Set("m_playerColor", Color.red);
    }
}
