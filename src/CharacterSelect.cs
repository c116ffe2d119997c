using GarraLix;
using GarraLix.AB;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UnityEngine;

/// <summary>
/// Character select of a new game, opened over SelectDifficulty. The stick moves over one button
/// per character and colour, A takes it and starts stage 1 (or the stage the stage select test gave)
/// once its blink ends, B goes back to the difficulty select.
/// </summary>
public class CharacterSelect : MonoBehaviour
{
    private static readonly string m_sceneName = "CharacterSelect";

    /// <summary>
    /// Blink of each button, in the order the buttons pass to Decision: character (sex) 1 in
    /// colours 1 to 3, then character 2 in colours 1 to 3.
    /// </summary>
    [SerializeField]
    private BlinkingAnimation[] m_blingAnim = null;

    private BlinkingAnimation m_targetAnim;

    [SerializeField]
    private VButtonSelector m_vButtonSelector = null;

    private bool m_exit = false;

    private readonly int CANCEL_SE = 3;

    public static void Open(bool isAsync = false)
    {
        // Loaded over the difficulty select, so B can take both scenes down again.
        if (isAsync)
            AssetBundleUtility.AssetBundleLoadSceneAsync(m_sceneName, false);
        else
            AssetBundleUtility.AssetBundleLoadScene(m_sceneName, false);
    }

    void Start()
    {
        // SelectDifficulty holds its fade until this screen is up.
        Fade.Instance.Exit();
    }

    void Update()
    {
        if (m_targetAnim != null)
        {
            if (!m_targetAnim.IsAction)
            {
                m_targetAnim = null;
                // A new save begins at stage 1, as DataWindow does for a save with no stage played,
                // unless the stage select test gave its stage.
                StageConnect.StartConnect(SelectDifficulty.m_debugStartStageNo != 0 ? SelectDifficulty.m_debugStartStageNo : 1);
            }
            return;
        }

        if (m_exit)
        {
            return;
        }

        if (InputManager.Instance.Just(ButtonType.B))
        {
            AudioManager.Instance.PlaySe(CANCEL_SE);
            m_exit = true;
            // The difficulty select below has already taken its choice, so it is opened afresh
            // once both scenes are unloaded.
            SceneManager.Instance.PopScene();
            SceneManager.Instance.PopScene(() =>
            {
                SelectDifficulty.Open(SaveData.m_playSaveData.m_isOrbitingPlay, SelectDifficulty.m_debugStartStageNo);
            }, "SelectDifficulty");
        }
    }

    /// <summary>
    /// Button event: type is (sex - 1) * 3 + (colour - 1), e.g. 4 is character 2 in colour 2.
    /// </summary>
    public void Decision(int type)
    {
        SaveData.m_playSaveData.m_sex = (byte)(type / 3 + 1);
        SaveData.m_playSaveData.m_colorType = (byte)(type % 3 + 1);

        m_targetAnim = m_blingAnim[type];
        m_targetAnim.StartAnim();
        m_vButtonSelector.SetActive(false);
        m_exit = true;
    }
}
