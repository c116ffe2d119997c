// Start program: the objects of the boot scene "GameMain", with the game's own components and their serialized
// references set as the scene holds them.
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class BootScene
{
    public static void Build()
    {
        var camera = SceneBuild.New("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.GetComponent<Camera>().orthographic = true;

        var manager = SceneBuild.New("Manager");
        SceneBuild.Add<GameMain>("GameMain", manager.transform).Set("m_camera", camera);

        var canvas = SceneBuild.New("Canvas", manager.transform, typeof(Canvas));
        var cover = SceneBuild.Add<Image>("Fade", canvas.transform);
        cover.enabled = false;
        var circle = SceneBuild.Add<Image>("Circle", canvas.transform);
        circle.enabled = false;
        cover.gameObject.AddComponent<Fade>().Set("m_image", cover).Set("m_circle", circle);

        var audio = SceneBuild.New("AudioManager", manager.transform);
        var bgm = SceneBuild.New("BGM", audio.transform, typeof(AudioSource));
        bgm.GetComponent<AudioSource>().loop = true;
        var se = SceneBuild.New("SE", audio.transform);
        for (int i = 0; i < 8; i++) se.AddComponent<AudioSource>();
        audio.AddComponent<AudioManager>().Set("m_bgmObject", bgm).Set("m_seObject", se)
            .Set("m_mixer", new AudioMixer());

        var loading = SceneBuild.New("Loading", canvas.transform);
        var icon = SceneBuild.Add<Image>("Icon", loading.transform);
        var label = SceneBuild.Add<Image>("Label", loading.transform);
        var dots = new Image[3];
        for (int i = 0; i < dots.Length; i++) dots[i] = SceneBuild.Add<Image>("Dot" + i, loading.transform);
        var blink = label.gameObject.AddComponent<BlinkingAnimation>().Set("m_loop", true);
        loading.AddComponent<Loading>().Set("m_icon", icon).Set("m_loading", label).Set("m_dots", dots)
            .Set("m_sprites", new[] { Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.one * 0.5f) }).Set("m_blingAnim", blink);
        label.gameObject.SetActive(false);

        SceneBuild.Add<PrefabManager>("PrefabManager", manager.transform).Set("m_priorityLoadEffect", new int[0]);

        var window = SceneBuild.New("MessageWindow", canvas.transform);
        var text = SceneBuild.Add<Text>("Text", window.transform);
        var next = SceneBuild.New("Next", window.transform);
        next.SetActive(false);
        window.AddComponent<MessageWindow>().Set("m_textArea", text).Set("m_nextButton", next)
            .Set("m_startAnimation", window.AddComponent<ScaleAnimation>().Set("m_loop", false).Set("m_manualMode", true).Set("m_timer", Timer.create(0.2f, false)).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f)))
            .Set("m_endAnimation", window.AddComponent<ScaleAnimation>().Set("m_loop", false).Set("m_manualMode", true).Set("m_timer", Timer.create(0.2f, false)).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f)));

        SceneBuild.Add<SteamScript>("SteamScript", manager.transform);
    }
}
