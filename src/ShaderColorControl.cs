/*
 * Finds every child-renderer material that has the color property named by m_colorStr, remembers
 * each one's starting color, and then sets, fades, flashes or restores that property. Subclasses
 * pick the property by overriding setColorStr, which initCheck calls before gathering materials.
 * Only one color coroutine runs at a time: each public starter stops the one held in m_coroutine
 * first. m_material and m_colorInit stay index-aligned because a color is saved exactly when its
 * material is kept.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// マテリアルのShader内の任意の名称でColorを制御する
public class ShaderColorControl : MonoBehaviour {

    /// <summary>
    /// Matching materials and their saved colors, at the same indexes.
    /// </summary>
    Material[] m_material;
    Color[] m_colorInit;
    /// <summary>
    /// Set by the subclass override of setColorStr.
    /// </summary>
    protected string m_colorStr = string.Empty;

    Coroutine m_coroutine;

    // Use this for initialization
    void Start () {
        initCheck();
    }

    // 初期化チェック
    bool initCheck()
    {
        // Setup is skipped once materials were found; if none had the property the array stays
        // empty and the search repeats on every call.
        if (m_material != null && m_material.Length > 0)
        {
            return true;
        }

        setColorStr();
        m_coroutine = null;

        var findRenderer = GetComponentsInChildren<Renderer>();
        if (findRenderer != null && findRenderer.Length > 0)
        {
            List<Material> findMatList = new List<Material>();
            List<Color> findColorList = new List<Color>();

            for (int i = 0; i < findRenderer.Length; ++i)
            {
                for (int j = 0; j < findRenderer[i].materials.Length; j++)
                {
                    if (findRenderer[i].materials[j].HasProperty(m_colorStr))
                    {
                        findMatList.Add(findRenderer[i].materials[j]);
                        findColorList.Add(findRenderer[i].materials[j].GetColor(m_colorStr));
                    }
                }
            }
            m_material = findMatList.ToArray();
            m_colorInit = findColorList.ToArray();

            // Returns true whenever child renderers exist, even when none of their materials
            // matched and the arrays are empty.
            return true;
        }

        return false;
    }

    // 色を保存する
    public void saveColor()
    {
        // Takes the current colors as the new baseline that resetColor and the fades return to.
        if (initCheck())
        {
            List<Color> findColorList = new List<Color>();

            for (int j = 0; j < m_material.Length; j++)
            {
                if (m_material[j].HasProperty(m_colorStr))
                {
                    findColorList.Add(m_material[j].GetColor(m_colorStr));
                }
            }

            m_colorInit = findColorList.ToArray();
        }
    }

    virtual protected void setColorStr()
    {

    }

    // 色を戻す
    public void resetColor()
    {
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        // No initCheck here, so before setup has run there is nothing to restore.
        if (m_material != null && m_material.Length > 0)
        {
            for (int i = 0; i < m_material.Length; ++i)
            {
                m_material[i].SetColor(m_colorStr, m_colorInit[i]);
            }
        }
    }

    // 色を徐々に戻す
    public void resetColor(int frame)
    {
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        if (m_material != null && m_material.Length > 0)
        {
            m_coroutine = StartCoroutine(resettingColor(frame));
        }
    }

    IEnumerator resettingColor(int frame)
    {
        float t = 0;

        int frameTmp = Time.frameCount;

        // Snapshot of the current colors, taken once, so the fade goes from them to the saved
        // ones.
        Color[] colorTmp = new Color[m_material.Length];
        for (int i = 0; i < m_material.Length; ++i)
        {
            colorTmp[i] = m_material[i].GetColor(m_colorStr);
        }

        while (true)
        {
            // t grows by deltaTime times targetFrameRate/frame: at 60 fps and frame 30 it reaches
            // 1 after 0.5 seconds; the loop also ends after frame frames and resetColor snaps to
            // the saved colors.
            t = Mathf.Clamp(t + Time.deltaTime * ((float)Application.targetFrameRate / (float)frame), 0f, 1f);

            for (int i = 0; i < m_material.Length; ++i)
            {
                m_material[i].SetColor(m_colorStr,
                    new Color(Mathf.Lerp(colorTmp[i].r, m_colorInit[i].r, t),
                    Mathf.Lerp(colorTmp[i].g, m_colorInit[i].g, t),
                    Mathf.Lerp(colorTmp[i].b, m_colorInit[i].b, t),
                    Mathf.Lerp(colorTmp[i].a, m_colorInit[i].a, t)));
            }

            if (frame <= Time.frameCount - frameTmp)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        resetColor();
        m_coroutine = null;
        yield return null;
    }

    public void flashColor(int frame, float interval, Color color)
    {
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        m_coroutine = StartCoroutine(flashingColor(frame, interval, color));
    }

    IEnumerator flashingColor(int frame, float interval, Color color)
    {
        float t = 0f;

        // A frame of -1 flashes until another call stops m_coroutine.
        if(frame == -1)
        {
            while (true)
            {
                // t is passed through GameParameter.wrap with bounds 0 and π; Sin over 0 to π
                // rises from 0 to 1 and back, and Lerp shows the flash color at 0 and the saved
                // color at 1, so each flash starts at the flash color.
                t = GameParameter.wrap(t + Time.deltaTime / interval, 0, Mathf.PI);
                var val = Mathf.Sin(t);

                for (int i = 0; i < m_material.Length; ++i)
                {
                    m_material[i].SetColor(m_colorStr,
                        new Color(Mathf.Lerp(color.r, m_colorInit[i].r, val),
                        Mathf.Lerp(color.g, m_colorInit[i].g, val),
                        Mathf.Lerp(color.b, m_colorInit[i].b, val),
                        Mathf.Lerp(color.a, m_colorInit[i].a, val)));
                }

                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            int frameTmp = Time.frameCount;

            while (true)
            {
                t = GameParameter.wrap(t + Time.deltaTime / interval, 0, Mathf.PI);
                var val = Mathf.Sin(t);

                for (int i = 0; i < m_material.Length; ++i)
                {
                    m_material[i].SetColor(m_colorStr,
                        new Color(Mathf.Lerp(color.r, m_colorInit[i].r, val),
                        Mathf.Lerp(color.g, m_colorInit[i].g, val),
                        Mathf.Lerp(color.b, m_colorInit[i].b, val),
                        Mathf.Lerp(color.a, m_colorInit[i].a, val)));
                }

                if (frame <= Time.frameCount - frameTmp)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            // A timed flash ends by restoring the saved colors.
            resetColor();
            m_coroutine = null;

        }
        yield return null;
    }


    public void setColor(int frame, Color color)
    {
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        m_coroutine = StartCoroutine(settingColor(frame, color));
    }

    public void setColor(Color color)
    {
        // Runs initCheck, so it works even before Start has run.
        if (initCheck())
        {
            for (int i = 0; i < m_material.Length; ++i)
            {
                m_material[i].SetColor(m_colorStr, color);
            }
        }
    }

    IEnumerator settingColor(int frame, Color color)
    {
        float t = 0;

        int frameTmp = Time.frameCount;

        while (true)
        {
            t = Mathf.Clamp(t + Time.deltaTime * ((float)Application.targetFrameRate / (float)frame), 0f, 1f);

            // color * t scales every channel, alpha included, so the property grows from black and
            // transparent to the full color.
            setColor(color * t);

            if (frame <= Time.frameCount - frameTmp)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

       setColor(color);
        m_coroutine = null;
        yield return null;
    }

    void setAddColor(Color color)
    {
        if (initCheck())
        {
            for (int i = 0; i < m_material.Length; ++i)
            {
                var c = m_material[i].GetColor(m_colorStr);

                c += color;

                m_material[i].SetColor(m_colorStr, c);

            }
        }
    }
}
