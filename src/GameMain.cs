/*
 * Bootstraps the game as a singleton that requires the scene, input, asset bundle and event
 * components on the same object. Start sets the frame rate, loads options, the parameter databases
 * and localization, initialises audio, then opens the opening scene. Other scenes toggle the
 * shared camera through SetCameraActive.
 */
using GarraLix;
using GarraLix.AB;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UnityEngine;

[RequireComponent(typeof(SceneManager))]
[RequireComponent(typeof(InputManager))]
[RequireComponent(typeof(AssetBundleManager))]
[RequireComponent(typeof(EventInvoker))]
public class GameMain : SingletonMonoBehaviour<GameMain>
{
    /// <summary>
    /// Scene camera toggled through SetCameraActive and released in OnDestroy.
    /// </summary>
    [SerializeField] GameObject m_camera = null;
    [SerializeField] private int m_targetFrameRate = 60;
    public bool m_useOutResources;
    public bool m_useLocalModel;


    public bool m_startLoadBoss;
    public byte m_debugPlayerType;
    public byte m_debugPlayerColor;
    public int m_debugStartStageNo = 99;
    [SerializeField] string m_debugVersion;


    public string DebugVersion { get { return m_debugVersion; } }

    private int m_platformNumber;

    public int PlatformNumber
    {
        get { return m_platformNumber; }
    }

    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        Application.targetFrameRate = m_targetFrameRate;
        LanguageManager.Init();
        // Starts from black; the opening scene fades in from here.
        Fade.Instance.PlayBlackOutManual(1.0f);
        SaveData.OptionLoad(); //option読み込み
        PlayerDB.Load(); // 主人公パラメータの読み込み
        EnemyDB.Load(); // 敵パラメータの読み込み
        ItemDB.Load();
        GimmickDB.Load();
        LocalizeManager.Load(false); // ローカライズの読み込み

        AudioManager.Instance.Init();

        Opening.Open();
        // Set after the opening scene is requested; PlatformNumber stays 0 until then.
        m_platformNumber = 1;
    }

    private void Update() { }

    private void OnDestroy()
    {
        this.m_camera = null;
    }

    public void SetCameraActive(bool active)
    {
        // Does nothing if no camera was assigned or it was already released in OnDestroy.
        if (m_camera == null) return;

        m_camera.SetActive(active);
    }
}
