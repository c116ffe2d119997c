/*
 * Manages one pooled visual effect made of child particle systems and an optional Animator. Init
 * captures each particle's default start sizes in index-aligned lists. The scaling methods then
 * modify sizes relative to those defaults, and Reset and OnEnable put the defaults back. A
 * per-frame update discards the effect either when its frame limit runs out or when playback
 * finishes. Discard resets state and hands the effect to EffectManager.Remove.
 */
using UnityEngine;
using System.Collections.Generic;

public class Effect : MonoBehaviour
{
    [SerializeField]
    private List<ParticleSystem> m_particleList;

    private TimeElapsed m_time;
    private EffectManager.EffectDate m_data;
    private AnimationController m_controler;
    /// <summary>
    /// Filled by Init in the same order as m_particleList, so index i of both lists refers to the
    /// same particle system.
    /// </summary>
    private List<ParticleSystem.MinMaxCurve> m_defoSize;//デフォルトのサイズ
    private List<ParticleSystem.MinMaxCurve> m_defoZSize;//デフォルトのサイズ
    private bool m_isPause;

    private void OnEnable()
    {
        //設計ミス対応　プーリング関連の処理がシーン予め配置で管理してたので
        //メンバ変数宣言は後でしてレすぽーんした後で初期化してるのでnullだったから
        //初期化後はnullにならないのでそこ分岐させて対応
        if(m_defoSize == null) return;
        // Restores the start sizes captured by Init, so an effect re-enabled after scaling starts
        // at its default size.
        if (m_particleList != null)
        {
            for (int i = 0; i < m_particleList.Count; i++)
            {
                ParticleSystem.MainModule main = m_particleList[i].main;
                ParticleSystem.MainModule module = m_particleList[i].main;
                module.startSize = m_defoSize[i];
                module.startSizeZ = m_defoZSize[i];
            }
        }
    }

    public void Init(EffectManager.EffectDate data)
    {
        m_data = data;
        // The lists are rebuilt on every Init, so they hold whatever start sizes the particles
        // have at that moment. Discard restores the defaults through Reset before the effect is
        // passed to Remove.
        m_defoSize = new List<ParticleSystem.MinMaxCurve>();
        m_defoZSize = new List<ParticleSystem.MinMaxCurve>();
        m_time = new TimeElapsed();

        m_time.SetWaitFrame = data.m_exsitFrame;
        Vector3 pos = transform.position;
        pos.z = -12;
        transform.position = pos;
        m_isPause = false;

        //初期化時に子要素のパーティクルを取得
        if (m_particleList == null || m_particleList.Count <= 0)
            m_particleList = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>(true));

        // Loop is set before each system is played, and sizes are recorded before any SetStartSize
        // call can change them.
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.loop = data.m_loop;
            ParticleSystem.MainModule module = m_particleList[i].main;
            m_defoSize.Add(module.startSize);
            m_defoZSize.Add(module.startSizeZ);

            m_particleList[i].Play();
        }

        if (m_controler == null)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                m_controler = new AnimationController(animator);
            }
        }
    }

    public void update()
    {
        // Only looping effects with a positive frame count time out, so a looping effect with
        // m_exsitFrame of 0 is never discarded here. Non-looping effects are discarded only when
        // m_autoDiscard is set and PlayEnd reports completion.
        if (m_data.m_exsitFrame > 0 && m_data.m_loop && m_time.FrameOutCheck())//時間切れ処理
        {
            Discard();
        }
        else if (m_data.m_autoDiscard && !m_data.m_loop && PlayEnd())//自動破棄
        {
            Discard();
        }
    }

    //z座標を強制変更
    public void ChangeZCoordinate(float z)
    {
        Vector3 pos = transform.position;
        pos.z = z;
        // Skips the transform write when z is already the requested value.
        if (transform.position == pos) return;
        transform.position = pos;
    }

    public bool PlayEnd()
    {
        bool ret = true;
        for (int i = 0; i < m_particleList.Count; i++)
        {
            if (m_particleList[i].isPlaying)
                ret = false;
        }
        // When an animation controller exists, its result replaces the particle check, so the
        // animation alone decides completion.
        if(m_controler != null)
            ret = m_controler.iSEnd(true);

        return ret;
    }

    public void Play()
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            m_particleList[i].Play();
        }
    }

    public void Stop()
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            if(m_particleList[i] == null) continue;
            // Clear removes particles already emitted, so nothing lingers after Stop.
            m_particleList[i].Clear();
            m_particleList[i].Stop();
        }
        if (m_controler != null)
            m_controler.Stop();
        // Deactivating the object means the next OnEnable restores the default start sizes.
        gameObject.SetActive(false);
    }

    public void Pause()
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            if (m_particleList[i] == null) continue;
            m_particleList[i].Pause();
        }
        if (m_controler != null)
            m_controler.StopSpeed();
        m_isPause = true;
    }

    public void Restart()
    {
        // Acts only after Pause, so calling it on a running effect does not restart the particles.
        if (!m_isPause) return;
        for (int i = 0; i < m_particleList.Count; i++)
        {
            if (m_particleList[i] == null) continue;
            m_particleList[i].Play();
        }
        if (m_controler != null)
            m_controler.UndoSpeed();

        m_isPause = false;
    }

    //終了処理
    public void Discard()
    {
        // Defaults are restored before removal so that a reused instance starts unscaled. Removal
        // is skipped when no EffectManager instance exists.
        Reset();
        if (SingletonMonoBehaviour<EffectManager>.IsInstance)
        {
            SingletonMonoBehaviour<EffectManager>.Instance.Remove(this);
        }
    }

    public void SetSize(float size,ParticleSystemScalingMode mode = ParticleSystemScalingMode.Local)
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.scalingMode = mode;
            // Local mode scales each particle transform. Hierarchy mode scales only the root once,
            // after the loop. Any other mode only changes scalingMode, with no scale change.
            if (mode == ParticleSystemScalingMode.Local)
            {
                m_particleList[i].transform.localScale = new Vector3(size, size, size);
            }
        }

        if (mode == ParticleSystemScalingMode.Hierarchy)
        {
            transform.localScale = new Vector3(size, size, size);
        }
    }

    public void SetSize(Vector3 size, ParticleSystemScalingMode mode = ParticleSystemScalingMode.Local)
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.scalingMode = mode;
            if (mode == ParticleSystemScalingMode.Local)
            {
                m_particleList[i].transform.localScale = size;
            }
        }

        if (mode == ParticleSystemScalingMode.Hierarchy)
        {
            transform.localScale = size;
        }
    }

    /// <summary>
    ///    <para>スタートスケールを指定の倍率をデフォルトのサイズにかける</para>
    /// </summary>
    /// <param name="magnification">倍率</param>
    public void SetStartSize(float magnification)
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;
            // MinMaxCurve is a struct, so this copy can be scaled without altering the stored
            // default. Calls multiply the default rather than the current size: SetStartSize(2)
            // then SetStartSize(3) gives 3 times the default, not 6. Only the constant bounds are
            // multiplied.
            ParticleSystem.MinMaxCurve now = m_defoSize[i];
            now.constantMax *= magnification;
            now.constantMin *= magnification;
            main.startSize = now;
            m_particleList[i].Play();
        }
    }

    /// <summary>
    ///    <para>スタートスケールを指定の倍率をデフォルトのサイズにかける</para>
    /// </summary>
    /// <param name="magnification">倍率</param>
    public void SetStartScale(float magnification)
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;

            // Same scheme as SetStartSize, but applied to startSizeZ using the saved Z defaults.
            ParticleSystem.MinMaxCurve now = m_defoZSize[i];
            now.constantMax *= magnification;
            now.constantMin *= magnification;
            main.startSizeZ = now;
            m_particleList[i].Play();
        }
    }

    //サイズ初期化
    public void ResetSetSize()
    {
        // Resets only the scaling mode and the child transforms. The root scale and the start
        // sizes are left as they are, and Reset handles those.
        for (int i = 0; i < m_particleList.Count; i++)
        {
            m_particleList[i].Play();
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.scalingMode = ParticleSystemScalingMode.Local;
            m_particleList[i].transform.localScale = new Vector3(1,1,1);
        }
    }

    public void SetLocalPosition(Vector2 vec)
    {
        // Keeps the current z, such as the -12 set in Init, and replaces only x and y.
        Vector3 pos = transform.localPosition;
        pos.x = vec.x;
        pos.y = vec.y;
        transform.localPosition = pos;
    }
    public void SetLocalPosition(Vector3 vec)
    {
        transform.localPosition = vec;
    }


    public void SetLoop(bool loop)
    {
        for (int i = 0; i < m_particleList.Count; i++)
        {
            // Each system is replayed after its loop flag changes.
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.loop = loop;
            m_particleList[i].Play();
        }
    }

    //初期化
    private void Reset()
    {
        // Restores the default start sizes and unit child scale and clears live particles. It does
        // not stop playback or move the effect.
        for (int i = 0; i < m_particleList.Count; i++)
        {
            ParticleSystem.MainModule main = m_particleList[i].main;
            main.startSize = m_defoSize[i];
            main.startSizeZ = m_defoZSize[i];
            m_particleList[i].transform.localScale = Vector3.one;
            m_particleList[i].Clear();
        }

        // Root scale and rotation go back to identity here because SetSize in Hierarchy mode
        // changes only the root transform.
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;
        if (m_controler != null)
            m_controler.Reset();
    }

}
