using System;
using System.Collections.Generic;
using System.Linq;
using GarraLix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The menu screens' scenes (scenes are not written): one builder per scene, holding the objects the scene holds,
/// with the game's own components and their serialized fields; a button's click event calls the screen's method.
/// </summary>
public static class Screens
{
    /// <summary>Registers every menu scene built here.</summary>
    public static void RegisterAll()
    {
        var scenes = new Dictionary<string, Action>
        {
            { "Opening", Opening }, { "Title", Title }, { "SelectDifficulty", SelectDifficulty },
            { "CharacterSelect", CharacterSelect }, { "DataWindow", DataWindow }, { "Option", Option },
            { "Manual", Manual }, { "Copyright", Copyright }, { "CommonDialog", CommonDialog },
            { "SoundTest", SoundTest }, { "StageSelectTest", StageSelectTest }, { "EndingTest", EndingTest },
            { "TreasureTest", TreasureTest }, { "EffectTest", EffectTest },
        };
        foreach (var kv in scenes) EngineHost.RegisterScene(kv.Key, kv.Value);
    }

    // ---- scenes ----

    public static void Opening()
    {
        var root = Canvas("Opening");
        root.AddComponent<Opening>();
        Story(root.transform);
    }

    /// <summary>The story player of the Opening and the Epilogue: two background images and a page whose "Text" row
    /// is cloned for every line.</summary>
    public static SentenceScriptManager Story(Transform parent)
    {
        var images = new List<Image>();
        for (int i = 0; i < 2; i++)
        {
            var image = SceneBuild.Add<Image>("Bg" + i, parent);
            image.gameObject.AddComponent<SingleAlphaImage>();
            images.Add(image);
        }
        var page = SceneBuild.New("Page", parent, typeof(RectTransform));
        SceneBuild.Add<Text>("Text", page.transform);
        return parent.gameObject.AddComponent<SentenceScriptManager>().Set("m_parentObj", page).Set("m_imageObjs", images)
            .Set("m_texs", new List<Sprite>());
    }

    /// <summary>Two cursor sets (console, PC) of New game, Load (label: text 40002), Options, Credits, Quit.</summary>
    public static void Title()
    {
        var root = Canvas("Title");
        var title = root.AddComponent<Title>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var push = new UnityAction[] { title.PushNewGame, title.PushLoad, title.PushOption, title.PushCopyright, title.PushExit };
        var cursors = new List<GameObject>();
        var entries = new List<VButton>();
        for (int set = 0; set < 2; set++)
        {
            var cursor = SceneBuild.New("Cursor" + set, selector.transform, typeof(RectTransform));
            var items = Column(cursor.transform, "Item", 5, i => push[i]);
            Blinks(items);
            var label = SceneBuild.Add<Text>("Label", items[1].transform);
            label.gameObject.AddComponent<TextSelector>().Set("m_text", label).Set("m_textId", 40002);
            cursors.Add(cursor);
            entries.Add(items[0]);
        }
        var logo = SceneBuild.Add<Animator>("Logo", root.transform);
        title.Set("m_vButtonSelector", selector).Set("m_vButtonSelectorStart", entries).Set("m_debugButtons", new VButton[0])
            .Set("m_debugText", SceneBuild.Add<Text>("DebugText", root.transform)).Set("m_logoAnime", logo)
            .Set("m_logoAnimeController", new List<RuntimeAnimatorController> { new AnimatorOverrideController() })
            .Set("m_logoJP", Objects("LogoJP", logo.transform, 2)).Set("m_logoEN", Objects("LogoEN", logo.transform, 2))
            .Set("m_leftImage", Images("Left", root.transform, 2)).Set("m_rightImage", Images("Right", root.transform, 2))
            .Set("m_cursorObjects", cursors);
    }

    /// <summary>Casual, Normal, Pharaoh from top to bottom, Casual first.</summary>
    public static void SelectDifficulty()
    {
        var root = Canvas("SelectDifficulty");
        var screen = root.AddComponent<SelectDifficulty>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var buttons = Column(selector.transform, "Difficulty", 3, i => () => screen.Decision(i));
        selector.Set("m_entryButton", buttons[0]);
        screen.Set("m_casualButton", buttons[0]).Set("m_normalButton", buttons[1]).Set("m_pharaohButton", buttons[2])
            .Set("m_descriptionText", SceneBuild.Add<Text>("Description", root.transform)).Set("m_blingAnim", Blinks(buttons))
            .Set("m_vButtonSelector", selector);
        var lockImage = SceneBuild.Add<Image>("Lock", buttons[2].transform);
        lockImage.gameObject.SetActive(false);
        buttons[2].Set("m_lockImg", lockImage);
    }

    /// <summary>Character 1 in colours 1 to 3 on the top row, character 2 below; the top left first.</summary>
    public static void CharacterSelect()
    {
        var root = Canvas("CharacterSelect");
        var screen = root.AddComponent<CharacterSelect>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var buttons = Enumerable.Range(0, 6).Select(i => Button("Chara" + i, selector.transform, () => screen.Decision(i))).ToArray();
        for (int i = 0; i < 6; i++)
        {
            if (i % 3 < 2) Link(buttons[i], "m_nextRight", buttons[i + 1], "m_nextLeft");
            if (i < 3) Link(buttons[i], "m_nextDown", buttons[i + 3], "m_nextUp");
        }
        selector.Set("m_entryButton", buttons[0]);
        screen.Set("m_blingAnim", Blinks(buttons)).Set("m_vButtonSelector", selector);
    }

    /// <summary>Three save slots from top to bottom, the first one selected.</summary>
    public static void DataWindow()
    {
        var root = Canvas("DataWindow");
        var window = root.AddComponent<DataWindow>();
        var selector = SceneBuild.Add<VButtonSelector>("Slots", root.transform);
        var slots = Column(selector.transform, "Slot", 3, i => () => window.ClickSlot(i));
        selector.Set("m_entryButton", slots[0]);
        var views = slots.Select(slot =>
        {
            var data = SceneBuild.New("UseData", slot.transform, typeof(RectTransform));
            var clear = SceneBuild.New("Clear", data.transform);
            clear.SetActive(false);
            return slot.gameObject.AddComponent<DataView>().Set("m_fileNumber", SceneBuild.Add<Text>("FileNumber", slot.transform))
                .Set("m_baseImage", SceneBuild.Add<Image>("Base", slot.transform)).Set("m_useDataParent", data)
                .Set("m_saveTime", SceneBuild.Add<Text>("SaveTime", data.transform)).Set("m_lastClearStageNo", SceneBuild.Add<Text>("Stage", data.transform))
                .Set("m_treasureNum", SceneBuild.Add<Text>("Treasure", data.transform)).Set("m_clearFlag", clear)
                .Set("m_difficultyIcons", Objects("Difficulty", data.transform, 3).ToArray()).Set("m_charactorIcons", Objects("Chara", data.transform, 6).ToArray())
                .Set("m_useSlotOffImg", NewSprite()).Set("m_noUseSlotOffImg", NewSprite());
        }).ToArray();
        window.Set("m_title", SceneBuild.Add<Text>("Heading", root.transform)).Set("m_dataView", views).Set("m_vButtonSelector", selector)
            .Set("m_blingAnim", Blinks(slots)).Set("m_curve", new AnimationCurve());
    }

    /// <summary>The BGM knob above the SE knob, BGM selected.</summary>
    public static void Option()
    {
        var root = Canvas("Option");
        var selector = SceneBuild.Add<VButtonSelector>("Knobs", root.transform);
        var knobs = Column(selector.transform, "Knob", 2, i => null);
        selector.Set("m_entryButton", knobs[0]);
        root.AddComponent<Option>().Set("m_bgmMode", knobs[0]).Set("m_seMode", knobs[1]);
    }

    public static void Manual()
    {
        var root = Canvas("Manual");
        root.AddComponent<Manual>().Set("m_manualObjs", Objects("Page", root.transform, 2))
            .Set("m_switchTextObjs", Texts("Switch", root.transform, 9)).Set("m_steamTextObjs", Texts("Steam", root.transform, 16))
            .Set("m_exit", SceneBuild.Add<Text>("Exit", root.transform));
    }

    public static void Copyright()
    {
        var root = Canvas("Copyright");
        var credits = SceneBuild.New("Credits", root.transform, typeof(RectTransform));
        root.AddComponent<Copyright>().Set("m_scrollObject", (RectTransform)credits.transform).Set("m_scrollValue", 8f);
    }

    public static void CommonDialog()
    {
        var root = Canvas("CommonDialog");
        var okCancel = SceneBuild.New("OkCancel", root.transform);
        var ok = SceneBuild.New("Ok", root.transform);
        var unlock = SceneBuild.New("UnlockIcon", root.transform);
        foreach (var go in new[] { okCancel, ok, unlock }) go.SetActive(false);
        var buttons = new List<Image> { SceneBuild.Add<Image>("Ok", ok.transform), SceneBuild.Add<Image>("Ok", okCancel.transform), SceneBuild.Add<Image>("Cancel", okCancel.transform) };
        root.AddComponent<CommonDialog>().Set("m_mainMessage", SceneBuild.Add<Text>("Message", root.transform))
            .Set("m_unlockIcon", unlock).Set("m_okChancelParent", okCancel).Set("m_okParent", ok)
            .Set("m_buttonSprites", new List<Sprite> { NewSprite(), NewSprite() }).Set("m_buttonImageObject", buttons);
    }

    /// <summary>Debug: BGM 1, 4, 7 on the upper row (selected), SE 1, 2, 61 below.</summary>
    public static void SoundTest()
    {
        var root = Canvas("SoundTest");
        var screen = root.AddComponent<SoundTest>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var rows = Column(selector.transform, "Row", 2, i => () => screen.Click(i));
        selector.Set("m_entryButton", rows[0]);
        screen.Set("m_effectualBgmId", new List<int> { 1, 4, 7 }).Set("m_effectualSeId", new List<int> { 1, 2, 61 })
            .Set("m_bgmButton", rows[0]).Set("m_seButton", rows[1])
            .Set("m_bgmText", SceneBuild.Add<Text>("Bgm", rows[0].transform)).Set("m_bgmArrow", Texts("BgmArrow", rows[0].transform, 2).ToArray())
            .Set("m_seText", SceneBuild.Add<Text>("Se", rows[1].transform)).Set("m_seArrow", Texts("SeArrow", rows[1].transform, 2).ToArray());
    }

    public static void StageSelectTest()
    {
        var root = Canvas("StageSelectTest");
        root.AddComponent<StageSelectTest>().Set("m_nowLoadingObj", SceneBuild.New("NowLoading", root.transform))
            .Set("m_stageText", SceneBuild.Add<Text>("Stage", root.transform));
    }

    public static void EndingTest()
    {
        var root = Canvas("EndingTest");
        var screen = root.AddComponent<EndingTest>();
        var selector = SceneBuild.Add<VButtonSelector>("Menu", root.transform);
        var type = Button("Type", selector.transform, screen.Click);
        selector.Set("m_entryButton", type);
        screen.Set("m_typeButton", type).Set("m_typeText", SceneBuild.Add<Text>("TypeText", type.transform))
            .Set("m_typeArrow", Texts("Arrow", type.transform, 2).ToArray());
    }

    /// <summary>Debug: an inactive treasure template (a sprite with light effects) and 40 treasure sprites.</summary>
    public static void TreasureTest()
    {
        var root = SceneBuild.New("TreasureTest");
        var template = SceneBuild.New("TreasureObj", root.transform);
        var treasure = SceneBuild.Add<SpriteRenderer>("treasure", template.transform);
        foreach (var light in new[] { "orb_light00", "orb_light01", "light_spark00", "light_spark01", "light_spark02", "light_spark03" })
            SceneBuild.New(light, treasure.transform);
        template.SetActive(false);
        root.AddComponent<TreasureTest>().Set("m_treasureObj", template)
            .Set("m_treasureSpriteList", Enumerable.Range(0, 40).Select(i => NewSprite()).ToList());
    }

    /// <summary>Debug: the screen, its camera that the chosen effect is spawned under, and the EffectManager that spawns it.</summary>
    public static void EffectTest()
    {
        var root = Canvas("EffectTest");
        SceneBuild.Add<EffectManager>("EffectManager");
        root.AddComponent<EffectTest>().Set("m_effectText", SceneBuild.Add<Text>("Effect", root.transform))
            .Set("m_effectArrow", Texts("Arrow", root.transform, 2).ToArray()).Set("m_nowLoadingObj", SceneBuild.New("NowLoading", root.transform))
            .Set("m_cameraObj", SceneBuild.New("EffectCamera", root.transform, typeof(Camera))).Set("m_cameraZoomText", SceneBuild.Add<Text>("Zoom", root.transform));
    }

    // ---- parts ----

    static GameObject Canvas(string name)
    {
        return SceneBuild.New(name, null, typeof(Canvas));
    }

    /// <summary>A VButton whose click event calls the action.</summary>
    public static VButton Button(string name, Transform parent, UnityAction click)
    {
        var button = SceneBuild.New(name, parent, typeof(Image)).AddComponent<VButton>();
        var onClick = new UnityEvent();
        if (click != null) onClick.AddListener(click);
        return button.Set("m_on", NewSprite()).Set("m_off", NewSprite()).Set("m_event", onClick);
    }

    /// <summary>Buttons from top to bottom, linked up and down; click(i) is the i-th button's action.</summary>
    public static VButton[] Column(Transform parent, string name, int count, Func<int, UnityAction> click)
    {
        var buttons = Enumerable.Range(0, count).Select(i => Button(name + i, parent, click(i))).ToArray();
        for (int i = 0; i + 1 < count; i++) Link(buttons[i], "m_nextDown", buttons[i + 1], "m_nextUp");
        return buttons;
    }

    static void Link(VButton a, string toB, VButton b, string toA)
    {
        a.Set(toB, b);
        b.Set(toA, a);
    }

    /// <summary>The cursor blink of each button (on its Image).</summary>
    public static BlinkingAnimation[] Blinks(VButton[] buttons)
    {
        return buttons.Select(b => b.gameObject.AddComponent<BlinkingAnimation>()).ToArray();
    }

    static List<GameObject> Objects(string name, Transform parent, int count)
    {
        return Enumerable.Range(0, count).Select(i => SceneBuild.New(name + i, parent)).ToList();
    }

    static List<Image> Images(string name, Transform parent, int count)
    {
        return Enumerable.Range(0, count).Select(i => SceneBuild.Add<Image>(name + i, parent)).ToList();
    }

    static List<Text> Texts(string name, Transform parent, int count)
    {
        return Enumerable.Range(0, count).Select(i => SceneBuild.Add<Text>(name + i, parent)).ToList();
    }

    static Sprite NewSprite()
    {
        return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
    }
}

/// <summary>
/// Base of the screen tests: the menu scenes are registered, and the game is driven from its boot.
/// </summary>
public abstract class ScreenTest : GameTest
{
    protected ScreenTest()
    {
        Screens.RegisterAll();
    }

    /// <summary>The top of the game's scene stack: the scene whose menu takes input.</summary>
    protected static string Top { get { return GarraLix.Scene.SceneManager.Instance.GetCurrentSceneName(); } }

    /// <summary>Runs until the scene is on top of the stack, loaded, and no fade plays, then one frame more (Start).</summary>
    protected static void WaitFor(string scene, int maxFrames = 1200)
    {
        RunUntil(() => Top == scene && SceneLoaded(scene) && !Fade.Instance.IsPlay(), maxFrames, scene);
        EngineHost.Frame();
    }

    /// <summary>Boots the game with the Steam stand-in in the language, waits for the Opening's fade-in.</summary>
    protected static void BootToOpening(string language = "japanese")
    {
        SteamManager.SetInitializedForTest(language);
        Boot();
        WaitFor("Opening");
    }

    /// <summary>Boots, skips the Opening with A and waits for the Title's menu.</summary>
    protected static void BootToTitle(string language = "japanese")
    {
        BootToOpening(language);
        Press("A");
        WaitFor("Title");
    }

    /// <summary>Moves the cursor down the given number of times and presses A.</summary>
    protected static void Choose(int down)
    {
        for (int i = 0; i < down; i++) Press("DOWN");
        Press("A");
    }

    /// <summary>Runs until the stage's scene is requested, as StageConnect does once the Battle scene is up.</summary>
    protected static void WaitForStage(int stageNo)
    {
        RunUntil(() => GarraLix.Scene.SceneManager.Instance.IsOpenScene(GameResourcesRoot.GetStageNameString(stageNo)), 600, "stage " + stageNo);
    }
}
