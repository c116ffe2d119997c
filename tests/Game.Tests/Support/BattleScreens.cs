using System;
using System.Collections.Generic;
using System.Linq;
using GarraLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes of the screens that run with a stage (pause, game over, temple stage select, result room, tutorial,
/// epilogue) and the prefabs of the Battle bundle (ButtonHelp, EndingEvent): the objects each holds, with the game's
/// own components and their serialized fields. The menu scenes they open come from Screens.
/// </summary>
public static class BattleScreens
{
    /// <summary>Registers these scenes and prefabs, the menu scenes they open (not the Opening).</summary>
    public static void RegisterAll()
    {
        var scenes = new Dictionary<string, Action>
        {
            { "PauseWindow", PauseWindow }, { "GameOver", GameOver }, { "StageSelect", StageSelect },
            { "Tutorial", Tutorial }, { "Result", Result }, { "Epilogue", Epilogue },
            { "Title", Screens.Title }, { "DataWindow", Screens.DataWindow },
            { "Option", Screens.Option }, { "Manual", Screens.Manual }, { "CommonDialog", Screens.CommonDialog },
        };
        foreach (var kv in scenes) EngineHost.RegisterScene(kv.Key, kv.Value);
        EngineHost.RegisterAsset("Scene/Windows/Battle/Prefab/ButtonHelp", ButtonHelp());
        EngineHost.RegisterAsset("Scene/Windows/Battle/Prefab/EndingEvent", EndingEvent());
    }

    // ---- scenes ----

    /// <summary>The god parts (leg, arm, body, head), the stage treasure slot "TreasureItem", and the hidden menu window:
    /// Load, Retry, Title, Manual, Option, Close from top to bottom.</summary>
    public static void PauseWindow()
    {
        var root = Canvas("PauseWindow");
        var pause = root.AddComponent<PauseWindow>();
        var parts = SceneBuild.New("Parts", root.transform);
        var treasure = SceneBuild.New("Treasure", root.transform);
        SceneBuild.Add<Image>("TreasureItem", treasure.transform);
        var window = SceneBuild.New("Window", root.transform);
        var selector = SceneBuild.Add<VButtonSelector>("Menu", window.transform);
        var items = Screens.Column(selector.transform, "Item", 6, i => () => pause.NextScene(i));
        selector.Set("m_entryButton", items[0]);
        window.SetActive(false);
        pause.Set("m_legImage", SceneBuild.Add<Image>("Leg", parts.transform)).Set("m_armImage", SceneBuild.Add<Image>("Arm", parts.transform))
            .Set("m_bodyImage", SceneBuild.Add<Image>("Body", parts.transform)).Set("m_headImage", SceneBuild.Add<Image>("Head", parts.transform))
            .Set("m_baseObj", parts).Set("m_blingAnim", Screens.Blinks(items)).Set("m_treasureParent", treasure)
            .Set("m_windowParent", window).Set("m_vButtonSelector", selector).Set("m_curve", new AnimationCurve());
    }

    /// <summary>Continue above Exit, Continue selected.</summary>
    public static void GameOver()
    {
        var root = Canvas("GameOver");
        var screen = root.AddComponent<GameOver>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var items = Screens.Column(selector.transform, "Item", 2, i => i == 0 ? (UnityEngine.Events.UnityAction)screen.Continue : screen.Exit);
        selector.Set("m_entryButton", items[0]);
        screen.Set("m_blingAnim", Screens.Blinks(items)).Set("m_vButtonSelector", selector).Set("m_curve", new AnimationCurve());
    }

    /// <summary>The temple stage select: the buttons of stages 1 to 5 from top to bottom, stage 1 selected. Each has its
    /// lit parent "On", the "New" mark, the stage label, a scale-in animation (0.5 s), an OK blink and a looping blink.</summary>
    public static void StageSelect()
    {
        var root = Canvas("StageSelect");
        var screen = root.AddComponent<StageSelect>();
        var selector = SceneBuild.Add<VButtonSelector>("Stages", root.transform);
        var stages = new StageSelectButton[5];
        var buttons = Screens.Column(selector.transform, "Stage", 5, i => () => stages[i].NextStage());
        for (int i = 0; i < 5; i++)
        {
            var on = SceneBuild.New("On", buttons[i].transform);
            var image = SceneBuild.Add<Image>("Target", on.transform);
            var scale = image.gameObject.AddComponent<ScaleAnimation>().Set("m_timer", Timer.create(0.5f, false)).Set("m_loop", false)
                .Set("m_reverse", false).Set("m_manualMode", true).Set("m_start", new Vector3(-1f, -1f, 0f)).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var loop = SceneBuild.Add<Image>("Frame", on.transform).gameObject.AddComponent<BlinkingAnimation>().Set("m_loop", true);
            stages[i] = buttons[i].gameObject.AddComponent<StageSelectButton>().Set("m_stageNo", i + 1).Set("m_onParent", on)
                .Set("m_newObject", SceneBuild.Add<Image>("New", on.transform)).Set("m_vButton", buttons[i])
                .Set("m_stageText", SceneBuild.Add<Image>("Label", on.transform)).Set("m_targetImage", image).Set("m_scaleAnimation", scale)
                .Set("m_okAnim", buttons[i].gameObject.AddComponent<BlinkingAnimation>()).Set("m_defaultAnim", loop);
        }
        selector.Set("m_entryButton", buttons[0]);
        screen.Set("m_stageButton", stages).Set("m_vButtonSelector", selector).Set("m_effectParent", SceneBuild.New("Effect", root.transform).transform);
    }

    /// <summary>The tutorial pop-up: the window (its scale-in and scale-out animations, 0.2 s), title and two text rows,
    /// the model's render spot "ModelParent" with its camera, and the pictures (icon, full, half, the model's RawImage).</summary>
    public static void Tutorial()
    {
        var root = Canvas("Tutorial");
        var window = SceneBuild.New("Window", root.transform, typeof(RectTransform));
        Func<ScaleAnimation> scale = () => window.AddComponent<ScaleAnimation>().Set("m_timer", Timer.create(0.2f, false)).Set("m_loop", false)
            .Set("m_reverse", false).Set("m_manualMode", true).Set("m_end", new Vector3(1f, 0f, 0f)).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        var model = SceneBuild.New("ModelParent", root.transform);
        var camera = SceneBuild.New("ModelCamera", model.transform, typeof(Camera)).GetComponent<Camera>();
        camera.orthographic = true;
        Func<int, Sprite[]> sprites = n => Enumerable.Range(0, n).Select(i => Sprite()).ToArray();
        root.AddComponent<Tutorial>().Set("m_rectTransform", (RectTransform)window.transform).Set("m_modelParent", model.transform)
            .Set("m_titleText", SceneBuild.Add<Text>("Title", window.transform)).Set("m_upText", SceneBuild.Add<Text>("Up", window.transform))
            .Set("m_downText", SceneBuild.Add<Text>("Down", window.transform)).Set("m_inAnimation", scale()).Set("m_outAnimation", scale())
            .Set("m_camera", camera).Set("m_iconImage", SceneBuild.Add<Image>("Icon", window.transform))
            .Set("m_fullImage", SceneBuild.Add<Image>("Full", window.transform)).Set("m_halfImage", SceneBuild.Add<Image>("Half", window.transform))
            .Set("m_modelImage", SceneBuild.Add<RawImage>("Model", window.transform)).Set("m_icons", sprites(8))
            .Set("m_outLineColor", new[] { Color.black }).Set("m_weaponColor", Enumerable.Repeat(Color.white, 5).ToArray())
            .Set("m_armSprite", sprites(6)).Set("m_eyeSprite", sprites(6)).Set("m_catSprite", Sprite()).Set("m_breakSprite", sprites(4))
            .Set("m_repairSprite", sprites(3)).Set("m_resultSprite_man", sprites(10)).Set("m_resultSprite_woman", sprites(10))
            .Set("m_weaponSprite_man", sprites(3)).Set("m_weaponSprite_woman", sprites(3));
    }

    /// <summary>The next stage of each result panel, panel i going to stage i + 1; the last entry is the last stage.</summary>
    public static readonly int[] NextStages = Enumerable.Range(1, 40).ToArray();

    /// <summary>
    /// The result room's screen, over stage 110: the 40 stage panels, 8 to a row from the top left ("Panel0".."Panel39",
    /// each with its treasure image and flash animator), the hidden panel cursor, the number of the panel under it, the right
    /// panel, the background, the weapon chips, the treasure chip, the god's point animation ("Point"), the god panel's
    /// animator (playing its 1 s appearance from the start), the aura, the front black, the camera spot and the next stage
    /// of each panel (NextStages).
    /// </summary>
    public static void Result()
    {
        // The next stage table starts before the screen, which asks it whether the last stage was cleared.
        var next = SceneBuild.New("NextStage").AddComponent<NextStageNumber>().Set("m_productiNextStage", NextStages).Set("m_debugNextStage", NextStages);
        var root = Canvas("Result");
        var result = root.AddComponent<Result>();
        var front = SceneBuild.New("ResultFront", null, typeof(Canvas));
        var bg = SceneBuild.Add<Image>("Bg", root.transform);
        var light = SceneBuild.Add<Image>("Light", SceneBuild.New("RightPanel", root.transform).transform);
        var right = light.transform.parent.gameObject.AddComponent<RightPanel>().Set("m_lightPanel", light.gameObject.AddComponent<SpriteColorControl>())
            .Set("m_emmisionColor", new[] { Color.black, Color.gray, Color.white });
        var panels = SceneBuild.New("Panels", root.transform);
        for (int i = 0; i < 40; i++)
        {
            var panel = SceneBuild.Add<Image>("Panel" + i, panels.transform);
            panel.gameObject.AddComponent<Animator>();
            panel.rectTransform.localPosition = new Vector3(i % 8 * 100f, -(i / 8) * 100f, 0f);
            panel.gameObject.AddComponent<ResultPanel>().Set("m_treasureImage", SceneBuild.Add<Image>("Treasure", panel.transform));
        }
        var cursor = SceneBuild.Add<Image>("Cursor", root.transform);
        cursor.gameObject.SetActive(false);
        var number = SceneBuild.New("Number", root.transform);
        var weapons = SceneBuild.New("WeaponChips", root.transform);
        var chip = SceneBuild.Add<Image>("TreasureChip", root.transform);
        chip.gameObject.AddComponent<Animator>();
        var point = SceneBuild.New("ResultPoint", root.transform, typeof(Animator));
        var godPanel = SceneBuild.New("GodPanel", front.transform, typeof(Animator)).GetComponent<Animator>();
        godPanel.Play("Appear");
        var frontBlack = SceneBuild.New("FrontBlack", front.transform);
        var cameraPos = SceneBuild.New("CameraPos", root.transform);
        cameraPos.transform.position = new Vector3(27f, 16f, 0f);
        result.Set("m_bg", bg.gameObject.AddComponent<BGControl>().Set("m_image", bg).Set("m_targetAlpha", 128f)).Set("m_rightPanel", right)
            .Set("m_selectCursor", cursor.gameObject.AddComponent<ResultSelectCursor>().Set("m_rect", cursor.rectTransform))
            .Set("m_uiNumber", number.AddComponent<UINumber>().Set("m_NumSprite", Enumerable.Range(0, 10).Select(i => Sprite()).ToArray())
                .Set("m_hyphenSprite", Sprite()).Set("m_NumImage", new[] { SceneBuild.Add<Image>("One", number.transform), SceneBuild.Add<Image>("Ten", number.transform) }))
            .Set("m_canvas", root.GetComponent<Canvas>()).Set("m_canvas2", front.GetComponent<Canvas>()).Set("m_cameraPos", cameraPos.transform)
            .Set("m_resultWeaponCip", weapons.AddComponent<ResultWeaponCip>().Set("m_weaponCips", Enumerable.Range(0, 5).Select(i => SceneBuild.Add<Image>("Chip" + i, weapons.transform)).ToArray())
                .Set("m_weaponSprites", Enumerable.Range(0, 5).Select(i => Sprite()).ToArray()).Set("m_animator", SceneBuild.Add<Animator>("ChipAnimation", weapons.transform)))
            .Set("m_treasureCips", chip.gameObject.AddComponent<TreasureChipAction>().Set("m_rect", chip.rectTransform).Set("m_animator", chip.GetComponent<Animator>()).Set("m_image", chip))
            .Set("m_resultPoint", point.AddComponent<ResultPoint>().Set("m_animator", point.GetComponent<Animator>()).Set("m_point", SceneBuild.New("Point", point.transform)))
            .Set("m_nextNumber", next)
            .Set("m_animator", godPanel).Set("m_auraEffect", SceneBuild.New("Aura", root.transform).transform).Set("m_frontBlack", frontBlack);
    }

    /// <summary>The epilogue: the story player (Screens.Story).</summary>
    public static void Epilogue()
    {
        var root = Canvas("Epilogue");
        root.AddComponent<Epilogue>();
        Screens.Story(root.transform);
    }

    // ---- prefabs of the Battle bundle ----

    /// <summary>The button prompt: "Command" (the button) and "Help" (an arrow or a label) sprites, with the console and
    /// PC button sprites (A, B, X, Y, stick, arrow) and the SAVE label.</summary>
    public static GameObject ButtonHelp()
    {
        using (EngineHost.BuildAssets())
        {
            var root = new GameObject("ButtonHelp");
            SceneBuild.Add<SpriteRenderer>("Command", root.transform);
            SceneBuild.Add<SpriteRenderer>("Help", root.transform);
            var images = root.AddComponent<ButtonHelpImage>();
            images.m_commandTexs.AddRange(Enumerable.Range(0, 6).Select(i => Sprite()));
            images.m_commandTexsPC.AddRange(Enumerable.Range(0, 6).Select(i => Sprite()));
            images.m_helpTexs.Add(Sprite());
            return root;
        }
    }

    /// <summary>
    /// The ending animation (its "Default" state, 6 s): two statue parts; the clip's events shake the screen (0.12 s),
    /// light the parts (0.18 s), flash (0.3 s), close a white circle over the first part (0.6 s, 5 s long) and turn the
    /// screen black (5.7 s).
    /// </summary>
    public static GameObject EndingEvent()
    {
        using (EngineHost.BuildAssets())
        {
            var root = new GameObject("EndingEvent", typeof(Animator));
            root.GetComponent<Animator>().SetStateLength("Default", 6f);
            var parts = Enumerable.Range(0, 2).Select(i => SceneBuild.Add<SpriteRenderer>("Part" + i, root.transform)).ToArray();
            root.AddComponent<EndingEventObject>().Set("m_transform", root.transform).Set("m_partsParent", parts.Select(p => p.transform).ToArray())
                .Set("m_partsSprite", parts).Set("m_anim", root.AddComponent<SimpleAnimation>());
            root.AddComponent<ClipEvents>().Set("m_state", "Default")
                .Set("m_events", new[] { "0.02:ShakeStart", "0.03:ThrowEvent:0", "0.05:Flush", "0.1:FlushOut", "0.95:BlackOut" });
            return root;
        }
    }

    /// <summary>The ending statue gimmick: the statue whose position the ending intro reads.</summary>
    public static GameObject EndingStatue()
    {
        using (EngineHost.BuildAssets())
        {
            var root = new GameObject("EndingStatue") { layer = LayerMask.NameToLayer("Gimmick") };
            root.AddComponent<EndingStatue>().Set("m_transform", SceneBuild.Add<SpriteRenderer>("Statue", root.transform).transform);
            return root;
        }
    }

    // ---- parts ----

    static Sprite Sprite() { return Battle.Sprite(); }

    static GameObject Canvas(string name)
    {
        return SceneBuild.New(name, null, typeof(Canvas));
    }
}

/// <summary>
/// The animation events of a state's clip (clips are not part of the tests, and the stand-in's Animator fires no
/// events): each "time:Method" or "time:Method:int" is sent to the object's scripts once the Animator's playing state
/// passes that normalized time, as Unity sends a clip's events.
/// </summary>
public class ClipEvents : MonoBehaviour
{
    [SerializeField] string m_state = "Default";
    [SerializeField] string[] m_events = new string[0];
    int m_next;

    void Update()
    {
        var state = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (!state.IsName(m_state)) return;
        while (m_next < m_events.Length)
        {
            var e = m_events[m_next].Split(':');
            if (state.normalizedTime < float.Parse(e[0], System.Globalization.CultureInfo.InvariantCulture)) return;
            m_next++;
            if (e.Length > 2) SendMessage(e[1], int.Parse(e[2]));
            else SendMessage(e[1]);
        }
    }
}

public static partial class Battle
{
    /// <summary>The stage's events, for this test: StageConnect loads them through EventArrangementDB as usual.</summary>
    public static void ArrangeEvents(int stageNo, params BaseData.EventArrangementData[] events)
    {
        EngineHost.RegisterAsset(StageAsset(stageNo, "EventArrangementDB"), ScriptableObject.CreateInstance<EventArrangementDB>().Set("m_eventDB", events));
    }

    /// <summary>Registers stage stageNo laid out as stage 1 (its scene and its four arrangement DBs), for the screens
    /// that go to another stage.</summary>
    public static void RegisterLikeStageOne(int stageNo)
    {
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(stageNo), () => BuildStageScene(1));
        var dbs = new Dictionary<string, Type>
        {
            { "FloorArrangementDB", typeof(StageFloorDB) }, { "CharaArrangementDB", typeof(CharaArrangementDB) },
            { "GimmickArrangementDB", typeof(GimmickArrangementDB) }, { "EventArrangementDB", typeof(EventArrangementDB) },
        };
        foreach (var db in dbs)
            EngineHost.RegisterAsset(StageAsset(stageNo, db.Key), (UnityEngine.Object)JsonUtility.FromJson(System.IO.File.ReadAllText(StageData(1, db.Key)), db.Value));
    }
}

/// <summary>
/// Base of the tests of the screens that run with a stage: their scenes are registered; a test starts a stage with
/// Battle.Start and drives the screen from there.
/// </summary>
public abstract class BattleScreenTest : GameTest
{
    protected BattleScreenTest()
    {
        BattleScreens.RegisterAll();
    }

    /// <summary>The top of the game's scene stack: the scene whose menu takes input.</summary>
    protected static string Top { get { return GarraLix.Scene.SceneManager.Instance.GetCurrentSceneName(); } }

    /// <summary>Runs until the scene is on top of the stack, loaded, and no fade plays, then one frame more (Start).</summary>
    protected static void WaitFor(string scene, int maxFrames = 1200)
    {
        RunUntil(() => Top == scene && SceneLoaded(scene) && !Fade.Instance.IsPlay(), maxFrames, scene);
        EngineHost.Frame();
    }

    /// <summary>Runs until the tutorial pop-up has opened and takes A.</summary>
    protected static void WaitForTutorial(int maxFrames = 600)
    {
        RunUntil(() => UnityEngine.Object.FindObjectOfType<Tutorial>() is Tutorial t && (int)t.Get("m_mode") == 1, maxFrames, "the tutorial");
    }

    /// <summary>The sound effect with that id plays.</summary>
    protected static bool SePlaying(int id)
    {
        string name = "SE" + GameResourcesRoot.GetSeNumberString(id);
        return ((GameObject)GarraLix.Audio.AudioManager.Instance.Get("m_seObject")).GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip.name == name);
    }

    /// <summary>Moves the cursor down the given number of times and presses A.</summary>
    protected static void Choose(int down)
    {
        for (int i = 0; i < down; i++) Press("DOWN");
        Press("A");
    }
}
