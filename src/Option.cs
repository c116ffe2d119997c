/*
 * Runs the volume settings screen. Volumes start from the option save, and holding the stick past
 * 0.7 on the active row changes BGM or SE volume by 1 per frame within 0 to 100. Each change is
 * applied live to AudioManager, and the bar markers are positioned from the values every frame. B,
 * or Close, writes both volumes back to the option save, saves, runs the close callback and pops
 * the scene.
 */
using GarraLix;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UnityEngine;
using UnityEngine.UI;

public class Option : MonoBehaviour
{
    [SerializeField]
    private VButton m_bgmMode;
    [SerializeField]
    private VButton m_seMode;
    [SerializeField]
    private float SE_WAIT = 0.5f;

    [SerializeField]
    private int m_seVolume;
    [SerializeField]
    private int m_bgmVolume;
    /// <summary>
    /// Bar marker x position at volume 100.
    /// </summary>
    private readonly int AUDIO_BAR_MAX = 380;
    /// <summary>
    /// Stick deflection needed, in either direction, before a volume changes.
    /// </summary>
    private readonly float SUCCES_LEVER = 0.7f;

    private readonly int DECISION_SE = 2; // スライドSE（仮）
    private readonly int CANCEL_SE = 3; // キャンセルSE

    private static System.Action m_closeCallBack = null;

    private Transform m_bgmTransform;
    private Transform m_seTransform;

    private float m_seWait;
    private bool m_seWaitMode;


    //===============================================================

    public static void Open(System.Action closeCallBack = null)
    {
        m_closeCallBack = closeCallBack;
        GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("Option", false, false, false);
    }

    private void Start()
    {
        // Both sliders start from the saved option values.
        var data = GarraLix.SaveData.m_optionSaveData;
        m_bgmVolume = data.m_bgmVolume;
        m_seVolume = data.m_seVolume;

        this.m_bgmTransform = this.m_bgmMode.transform;
        this.m_seTransform = this.m_seMode.transform;
    }

    private void Update()
    {
        float x = InputManager.Instance.GetHorizontalPow();

        if (Mathf.Abs(x) >= SUCCES_LEVER)
        {
            // One step each frame the stick stays past the threshold, so the rate follows the
            // frame rate.
            int plus = x > 0.0f ? 1 : -1;

            if (this.m_bgmMode.IsActive)
            {
                m_bgmVolume = ChangeVolume(this.m_bgmVolume, plus);
                AudioManager.Instance.SetBgmVol(m_bgmVolume);
            }
            else if (this.m_seMode.IsActive)
            {
                int before = this.m_seVolume;
                m_seVolume = ChangeVolume(this.m_seVolume, plus);
                AudioManager.Instance.SetSeVol(m_seVolume);

                // The preview sound plays on a change only when no wait is running. Example: with
                // SE_WAIT 0.5, the next preview can play after 0.5 seconds of held input. The
                // timer advances only while the stick stays held on the SE row.
                if (before != this.m_seVolume && !m_seWaitMode)
                {
                    AudioManager.Instance.PlaySe(this.DECISION_SE);
                    m_seWaitMode = true;
                }

                if (this.m_seWaitMode)
                {
                    m_seWait += Time.deltaTime;
                    if (m_seWait >= SE_WAIT)
                    {
                        m_seWait = 0.0f;
                        m_seWaitMode = false;
                    }
                }
            }
            else {}
        }

        this.UpdateBarPosition();

        // B入力
        if (InputManager.Instance.Just(ButtonType.B))
        {
            AudioManager.Instance.PlaySe(this.CANCEL_SE);
            this.Close();
        }
    }

    private int ChangeVolume(int v, int pow)
    {
        // Example: 100 plus 1 stays 100, and 0 minus 1 stays 0.
        return Mathf.Clamp(v + pow, 0, 100);
    }

    public void Close()
    {
        // The byte casts are lossless because ChangeVolume keeps values in 0 to 100.
        GarraLix.SaveData.m_optionSaveData.m_bgmVolume = (byte)m_bgmVolume;
        GarraLix.SaveData.m_optionSaveData.m_seVolume = (byte)m_seVolume;
        GarraLix.SaveData.OptionSave();

        if (m_closeCallBack != null) m_closeCallBack();
        m_closeCallBack = null;
        SceneManager.Instance.PopScene();
    }

    private void UpdateBarPosition()
    {
        Vector3 sourceBgm = this.m_bgmTransform.localPosition;
        // x scales linearly with volume: 50 gives 380 × 0.5 = 190. y and z keep their current
        // values.
        this.m_bgmTransform.localPosition = new Vector3(AUDIO_BAR_MAX * (this.m_bgmVolume / 100f), sourceBgm.y, sourceBgm.z);

        Vector3 sourceSe = this.m_seTransform.localPosition;
        this.m_seTransform.localPosition = new Vector3(AUDIO_BAR_MAX * (this.m_seVolume / 100f), sourceSe.y, sourceSe.z);
    }
}
