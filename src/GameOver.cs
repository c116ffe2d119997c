/*
 * Runs the game-over scene. Start halts events, audio and battle and plays the death jingle.
 * Continue and Exit each store a callback, start the chosen button's blink animation and disable
 * the selector. Update runs the callback once the animation ends. Continue runs the callback
 * passed to Open, while Exit fades to the title. SceneClose pops the scene and is separate from
 * both paths.
 */
using GarraLix;
using GarraLix.Audio;
using GarraLix.Scene;
using UnityEngine;

public class GameOver : MonoBehaviour
{
    /// <summary>
    /// Static because Open stores it before the scene and its instance exist.
    /// </summary>
    private static System.Action m_continueCallback = null;

    /// <summary>
    /// Set once a choice is made; both Continue and Exit return early after that, so only the first
    /// choice counts.
    /// </summary>
    private bool m_goNext;
    private System.Action m_exitCallback;

    [SerializeField]
    BlinkingAnimation[] m_blingAnim = null;
    private BlinkingAnimation m_updateBlingAnim = null;

    [SerializeField]
    private VButtonSelector m_vButtonSelector = null;

    [SerializeField]
    private AnimationCurve m_curve = null;
    private float m_countMax = 0.4f;
    private float m_count = 0.0f;
    private Vector3 m_init_vec = new Vector3(1f, 1f, 1f);
    private Vector3 m_start = new Vector3(0f, 0f, 0f);
    private Vector3 m_end = new Vector3(0.1f, 0.1f, 0f);
    private bool m_reverse=false;
    private VButton m_vButton;


    //===============================================================

    private void Start()
    {
        this.m_goNext = false;
        // Pending events and all audio are stopped before the jingle plays.
        EventInvoker.Instance.StopAll();

        AudioManager.Instance.StopBgm();
        AudioManager.Instance.StopSeAll();
        BattleManager.Instance.CountTime(false);
        CameraManager.Instance.endEventReverse(true);
        if (BattleManager.Instance != null) BattleManager.Instance.stopAll();
        Tutorial.TutorialDataDelete();

        RippleEffect.Instance.PlayEnd();
        GameParameter.playSe(SE_ID.JINGLE_ON_DIED);
    }

    private void Update()
    {
        // 操作待ちフラグのときカーソルに合わしてコールバック実行
        if (this.m_goNext && this.m_updateBlingAnim.IsAction == false && this.m_exitCallback != null)
        {
            this.m_exitCallback();
            // Cleared so it runs only once; m_goNext stays true, so no new choice can follow.
            this.m_exitCallback = null;
        }
    }

    /// <summary>
    /// Open.
    /// </summary>
    public static void Open(System.Action continueCallback)
    {
        m_continueCallback = continueCallback;

        GarraLix.AB.AssetBundleUtility.AssetBundleLoadScene("GameOver", false, false, false);
    }

    /// <summary>
    /// Contiinue.
    /// </summary>
    public void Continue()
    {
        if (this.m_goNext) return;

        // The retry flag is set on the play data before the continue callback runs.
        SaveData.m_playSaveData.m_retry = true;
        // The static continue callback is cleared after it runs, so it fires only once per Open.
        // This path does not pop the scene.
        this.m_exitCallback = () => {
            if (m_continueCallback != null)
            {
                m_continueCallback();
                m_continueCallback = null;
            }
        };
        this.m_goNext = true;
        // Index 0 is the continue button's animation; Exit uses index 1.
        this.m_updateBlingAnim = m_blingAnim[0];
        this.m_updateBlingAnim.StartAnim();
        this.m_vButtonSelector.SetActive(false);
    }

    public static void SceneClose()
    {
        SceneManager.Instance.PopScene(null, nameof(GameOver));
    }


    /// <summary>
    /// Exit.
    /// </summary>
    public void Exit()
    {
        if (this.m_goNext) return;

        this.m_exitCallback = () => 
        {
            // Battle characters are restarted and the title opened only after the fade-out, and
            // the camera is switched back on.
            Fade.Instance.PlayManual(() => {
                BattleManager.Instance.restartAll();
                Title.Open();
                GameMain.Instance.SetCameraActive(true);
            }, null, 1f);
        };
        this.m_goNext = true;
        this.m_updateBlingAnim = m_blingAnim[1];
        this.m_updateBlingAnim.StartAnim();
        this.m_vButtonSelector.SetActive(false);
    }

    /// <summary>
    /// マウスがあった時のアニメーション
    /// </summary>
    private void SacleAnimation()
    {
        // Same pulse as DataWindow's, except it scales the button itself rather than its parent: a
        // 0.4 cycle that flips direction, with scale 1 plus up to 0.1 on x and y.
        if (this.m_vButton != null)
        {
            m_count += 0.016666668f;
            if (m_count > this.m_countMax)
            {
                if (this.m_reverse == true)
                {
                    this.m_reverse = false;
                }
                else
                {
                    this.m_reverse = true;
                }
                m_count = 0.0f;
            }

            float num = this.m_curve.Evaluate(Mathf.Clamp(m_count / this.m_countMax, 0.0f, 1.0f));
            this.m_vButton.transform.localScale = m_init_vec + new Vector3(
                Mathf.Lerp(m_reverse ? this.m_end.x : this.m_start.x, m_reverse ? this.m_start.x : this.m_end.x, num),
                Mathf.Lerp(m_reverse ? this.m_end.y : this.m_start.y, m_reverse ? this.m_start.y : this.m_end.y, num),
                Mathf.Lerp(m_reverse ? this.m_end.z : this.m_start.z, m_reverse ? this.m_start.z : this.m_end.z, num)
            );
        }
    }
}
