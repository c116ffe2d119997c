/*
 * Screen-wide God-attribute magic. start or tutorialStart places the object at the camera and
 * plays a sound and an effect. In battle, start also dims the screen, stops units and turns the
 * player's magic power into a bullet attack that pierces invincibility. The caller then polls
 * update, which waits for the effect to finish. It then either ends the tutorial run, or damages
 * enemies within the camera, undims the screen, resumes units and destroys the object.
 */
using UnityEngine;

public class FallSun : MonoBehaviour
{
	[SerializeField]
	Timer m_fallTimer, m_destoyTimer;
    [SerializeField]
    private TranslateAnimation m_anim;
    private int m_atk;

    private bool m_isTutorial;
    [SerializeField]
    private MagicAttackEffect m_effect;

    [SerializeField]
    Effect m_eff;
    bool m_isFall = false;
	Attak.BulletAttack m_attackInfo;

	[SerializeField]
	float m_shakeSec = 1.0f;

    int m_seIndex = -1;
    public void start()
    {
        m_anim.ManualStart();
        m_fallTimer.reset();
        m_atk = PlayerController.Instance.GetMagicAttack();
        m_attackInfo = new Attak.BulletAttack(m_atk, Constants.AttributeType.God, true);

        transform.SetParent(BattleManager.Instance.transform, false);
        // Only x and y come from the camera; z keeps the object's own depth.
        transform.position = new Vector3(
            SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara.transform.position.x,
            SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara.transform.position.y,
            transform.position.z);

        m_seIndex = GameParameter.playSe(GarraLix.Audio.SE_ID.MAGICAL_GOD, false);

        SingletonMonoBehaviour<ScreenPostEffect>.Instance.Play(ScreenPostEffect.Type.Dim, false, 30);

        BattleManager.Instance.stopUnit();
        m_eff = EffectManager.Instance.Create(Constants.EffectID.StageTutorial3Up,
            SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara.transform.position, Quaternion.identity, null, false, 0, false);
        gameObject.SetActive(true);
    }

    public void tutorialStart(Transform parent, Camera camera)
    {
        m_anim.ManualStart();
        m_fallTimer.reset();
        // The tutorial run uses power 0, builds no attack data, and neither dims the screen nor
        // stops units.
        m_atk = 0;
        transform.SetParent(parent, false);
        transform.position = new Vector3(
            camera.transform.position.x,
            camera.transform.position.y,
            transform.position.z);

        m_seIndex = GameParameter.playSe(GarraLix.Audio.SE_ID.MAGICAL_GOD, false);

        m_eff = EffectManager.Instance.Create(Constants.EffectID.StageTutorial3Up, transform.position, Quaternion.identity, null, false, 0, false);
        gameObject.SetActive(true);
        m_isTutorial = true;
    }

    public void Discard()
    {
        GameParameter.stopSe(m_seIndex);
        if (m_eff != null)
        {
            m_eff.Discard();
            m_eff = null;
        }
        Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        // m_isFall marks that update has already stopped the sound.
        if(!m_isFall)
        {
            GameParameter.stopSe(m_seIndex);
        }

        if (m_eff != null)
        {
            m_eff.Discard();
            m_eff = null;
        }
    }

    /// <summary>
    /// Needs start or tutorialStart first, because it reads the effect they create. Returns true
    /// once the effect has finished; the tutorial branch ends there without dealing damage or
    /// destroying the object.
    /// </summary>
    public bool update()
    {
        if (m_eff.PlayEnd())
        {
            if(m_isTutorial)
            {
                m_isFall = true;
                m_eff.Discard();
                GameParameter.stopSe(m_seIndex);
                return true;
            }
            BattleManager.Instance.restartUnit();
            // The hit sound plays only when this call reports that damage landed.
            bool isDamage = SingletonMonoBehaviour<EnemyManager>.Instance.DamageInCamera(m_attackInfo.AttackData);
            if (isDamage)
            {
                GameParameter.playSe(GarraLix.Audio.SE_ID.HIT_2, false);
            }

            m_isFall = true;
            GameParameter.stopSe(m_seIndex);
            SingletonMonoBehaviour<ScreenPostEffect>.Instance.Play(ScreenPostEffect.Type.Dim, true, 30.0f);
            Discard();
            return true;
        }
        return false;
    }
}
