/*
 * Plays every Animator on this object's active children as a group and hides the object until Play
 * shows it. In once mode, Update watches layer 0 of each Animator and disables each one that is
 * past 90% of its state. When all have passed, it rewinds them, hides the object, marks the run
 * ended and calls the callback. ReSet and End rewind the Animators the same way but make no
 * callback; End always hides the object, while ReSet hides it only when asked.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleAnimatorControl : MonoBehaviour
{
    List<Animator> m_animes = new List<Animator>();

    bool m_playOnceFlag = false;
    bool m_end = false;
    System.Action m_callback = null;

    void Awake()
    {
        // The list is gathered once in Awake and inactive children are skipped, so Animators added
        // or activated later are not controlled.
        Transform[] binder = GetComponentsInChildren<Transform>(false);
        foreach (var data in binder)
        {
            var anime = data.GetComponent<Animator>();
            if (anime != null)
            {
                m_animes.Add(anime);
            }
        }

        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (m_playOnceFlag)
        {
            int endCount = 0;
            for (int i = 0; i < m_animes.Count; ++i)
            {
                // Disabling an Animator once it passes 0.9 holds it there while the others finish.
                // A looping state whose normalizedTime has grown past 1 also counts as finished.
                if (m_animes[i].GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
                {
                    m_animes[i].enabled = false;
                    endCount++;
                }
            }

            // With no Animators, both counts are 0, so the first once-mode frame ends the run.
            if (endCount == m_animes.Count)
            {
                m_playOnceFlag = false;
                for (int i = 0; i < m_animes.Count; ++i)
                {
                    // 終了  ヤッタゼ!!
                    m_animes[i].enabled = true;
                    var info = m_animes[i].GetCurrentAnimatorStateInfo(0);
                    m_animes[i].Play(info.fullPathHash, 0, 0);
                }

                gameObject.SetActive(false);
                m_end = true;
                if (m_callback != null) { m_callback(); }
            }
        }
    }


    /// <summary>
    /// Without Once, nothing sets the ended flag, so isEnd stays false for this run.
    /// </summary>
    public void Play(bool Once = false, System.Action callback = null)
    {
        m_end = false;
        m_playOnceFlag = Once;
        m_callback = callback;
        gameObject.SetActive(true);
    }


    public bool isEnd()
    {
        return m_end;
    }


    public void ReSet(bool stop = false)
    {
        for (int i = 0; i < m_animes.Count; ++i)
        {
            // 終了  ヤッタゼ!!
            m_animes[i].enabled = true;
            var info = m_animes[i].GetCurrentAnimatorStateInfo(0);
            m_animes[i].Play(info.fullPathHash, 0, 0);
        }

        gameObject.SetActive(!stop);
    }


    public void End()
    {
        for (int i = 0; i < m_animes.Count; ++i)
        {
            // 終了  ヤッタゼ!!
            m_animes[i].enabled = true;
            var info = m_animes[i].GetCurrentAnimatorStateInfo(0);
            m_animes[i].Play(info.fullPathHash, 0, 0);
        }

        gameObject.SetActive(false);
    }
}
