/*
 * Runs the ending cutscene object: it holds the scene animation, spawns effects under each part,
 * shakes the camera with a sound and fades the screen. Each public method does one step, and only
 * BlackOut's fade completion sets the flag that IsEnd reports, which the ending event polls each
 * frame. Spawned effects are tracked in one list and discarded together, either by the circle-fade
 * callback or when the object is destroyed.
 */
using UnityEngine;
public class EndingEventObject : MonoBehaviour
{
    [SerializeField]
    private Transform m_transform;

    [SerializeField]
    private Transform[] m_partsParent;

    [SerializeField]
    private SpriteRenderer[] m_partsSprite;

    [SerializeField]
    private SimpleAnimation m_anim;

#pragma warning disable IDE0044 // 読み取り専用修飾子を追加します
#pragma warning disable CS0414 // 値が割り当てられましたが、使用されていません
    private int SHAKE_SE = 56;
#pragma warning restore CS0414 // 値が割り当てられましたが、使用されていません
#pragma warning restore IDE0044 // 読み取り専用修飾子を追加します

    /// <summary>
    /// Holds every effect spawned by CreateEffect so they can be discarded as a group.
    /// </summary>
    private System.Collections.Generic.List<Effect> m_effects = new System.Collections.Generic.List<Effect>();

    /// <summary>
    /// Handle of the shake sound, or -1 while none is held.
    /// </summary>
    int m_shakeSe = -1;

    private bool m_exit;

    private void Start()
    {
        // Stopped at start so the animation waits for Play or AnimChange.
        m_anim.Stop();
    }

    private void Update()
    {

    }

    void CreateEffect(int effectId, Transform parent)
    {
        // Each effect sits at the origin of its parent, so it follows that part.
        Effect effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(effectId, Vector3.zero, Quaternion.identity, parent, true, 0, false);
        m_effects.Add(effect);
    }

    private void OnDestroy()
    {
        DeleteEffect();
    }

    /// <summary>
    /// Discards every effect that still exists and empties the list; a second call finds the list
    /// empty and returns at once.
    /// </summary>
    void DeleteEffect()
    {
        if (m_effects.Count == 0)
        {
            return;
        }
        for (int i = 0; i < m_effects.Count; i++)
        {
            if (m_effects[i] != null)
            {
                m_effects[i].Discard();
            }
            m_effects[i] = null;
        }
        m_effects.Clear();
    }

    public void ThrowEvent(int keyId)
    {
        // Only key 0 does anything: one effect per part parent, so three parts give three effects.
        if (keyId == 0)
        {
            for (int i = 0; i < m_partsParent.Length; i++)
            {
                CreateEffect(1083, m_partsParent[i]);
            }
        }
    }

    public void AnimChange(string animHash)
    {
        m_anim.Play(animHash);
    }

    public void Play()
    {
        m_anim.Play();
    }

    public void Flush()
    {
        SingletonMonoBehaviour<GarraLix.Fade>.Instance.PlayFlash();
    }

    public void ShakeStart()
    {
        SingletonMonoBehaviour<CameraManager>.Instance.setEventShake(999);//怖い
        // The sound's handle is kept so ShakeStop can stop it.
        m_shakeSe = SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(SHAKE_SE, true);
    }

    public void ShakeStop()
    {
        SingletonMonoBehaviour<CameraManager>.Instance.setEventShake(0);
        if (m_shakeSe != -1)
        {
            SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.StopSe(m_shakeSe);
        }
        // Reset to -1 so a repeated ShakeStop does not stop the same handle again.
        m_shakeSe = -1;
    }

    public void FlushOut()
    {
        // Needs at least one part parent: the circle fade is centered on the first part's screen
        // position as seen by the target camera.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(
            SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara,
            m_partsParent[0].position
            );

        // When the fade completes, the shake and all spawned effects end together.
        SingletonMonoBehaviour<GarraLix.Fade>.Instance.PlayCircleFade(pos, () =>
        {
            ShakeStop();
            DeleteEffect();
        }, 5, Color.white);
    }

    public void BlackOut()
    {
        SingletonMonoBehaviour<GarraLix.Fade>.Instance.ChangeColor(Color.black , () =>
        {
            // Only this callback ends the cutscene; IsEnd stays false until the fade to black
            // finishes.
            m_exit = true;
        },1);
    }

    public bool IsEnd()
    {
        return m_exit;
    }
}
