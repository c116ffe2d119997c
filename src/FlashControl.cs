/*
 * Drives per-material shader effects on a set of renderers: alpha fades and blinks, white or red
 * hit flashes on _WColor, additive color blinks on _AddColor, main and outline color fades, a
 * swing effect and a dissolve threshold. Awake gathers the materials of the assigned renderers, or
 * of all child renderers when none are assigned, into one list, records each one's _WColor as the
 * baseline, and resets alpha, swing and dissolve. Most effects run as coroutines whose handles are
 * kept in fields, so a new request stops the old one and Stop and Restart can pause and resume
 * them. During DamageFlash the shared m_wahiteEnd flag holds the alpha blink back until the white
 * or red flash finishes.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlashControl : MonoBehaviour
{
    /// <summary>
    /// Left empty in the Inspector, Awake fills this from child renderers; most helpers below do
    /// nothing while it is null or empty.
    /// </summary>
    [SerializeField]
    private Renderer[] m_render;
    /// <summary>
    /// Flat list of material instances from all renderers; its order fixes the indexes used by
    /// m_saveWColor.
    /// </summary>
    private List<Material> m_materialList;
    /// <summary>
    /// Baseline _WColor per material, at the same index as m_materialList, filled by SaveColor;
    /// flashes clamp against it and RevertColor writes it back.
    /// </summary>
    private Color[] m_saveWColor;

    /// <summary>
    /// Handles: m_flash alpha blink, m_wFlash white or red flash, m_change _AddColor blink, m_swing
    /// swing, m_change_w _WColor fade.
    /// </summary>
    private IEnumerator m_flash = null;
    private IEnumerator m_wFlash = null;
    private IEnumerator m_change = null;
    private IEnumerator m_swing = null;
    private IEnumerator m_change_w = null;

    /// <summary>
    /// Alpha the object is heading to; FitAlpha computes its step from this value, not from the
    /// materials' actual alpha.
    /// </summary>
    private float m_nowAlpha;
    /// <summary>
    /// False while a damage hit flash runs; FlashingAlpha waits on it, and the hit flash sets it
    /// back to true when done.
    /// </summary>
    private bool m_wahiteEnd = false;

    [SerializeField]
    private float min = 0.2f, max = 1.0f;

    [SerializeField]
    private int m_whiteFrame = 5;
    [SerializeField]
    private float m_damageInterval = 0.060f;

    // shaderId
    private static int m_wColorId = Shader.PropertyToID("_WColor");
    private static int m_colorId = Shader.PropertyToID("_Color");
    private static int m_thresholdId = Shader.PropertyToID("_Threshold");
    private static int m_oColorId = Shader.PropertyToID("_OColor");

    private void Awake()
    {
        if (m_materialList == null)
        {
            m_materialList = new List<Material>();
        }

        if (m_render.Length <= 0)
        {
            m_render = GetComponentsInChildren<Renderer>();
        }

        for (int i = 0; i < m_render.Length; i++)
        {
            for (int j = 0; j < m_render[i].materials.Length; j++)
            {
                // Renderer.materials returns per-renderer instances, so changes made here affect
                // only this object, not the shared material asset.
                m_materialList.Add(m_render[i].materials[j]);
            }
        }
        // Sized here, before SaveColor, so each material has a baseline slot.
        m_saveWColor = new Color[m_materialList.Count];

        // Start fully opaque, with swing off and dissolve threshold 0.
        ResetAlpha();

        SaveColor();

        SwichSwing(false);
        DissolveValue(0);
    }

    /// <summary>
    /// アルファを戻す
    /// </summary>
    public void ResetAlpha()
    {

        m_nowAlpha = 1f;

        // Only the alpha blink is cancelled; other running effects continue.
        if (m_flash != null)
        {
            StopCoroutine(m_flash);
        }

        Alpha(m_nowAlpha);

    }


    /// <summary>
    /// コルーチン停止
    /// </summary>
    public void Stop()
    {
        // Pauses the four stored effects; m_change_w is not covered and is stopped only by
        // DamageFlash, WColorChange and ResetWColor.
        if (m_flash != null)
        {
            StopCoroutine(m_flash);
        }

        if (m_wFlash != null)
        {
            StopCoroutine(m_wFlash);
        }

        if (m_change != null)
        {
            StopCoroutine(m_change);
        }

        if (m_swing != null)
        {
            StopCoroutine(m_swing);
        }

    }

    /// <summary>
    /// コルーチン再開
    /// </summary>
    public void Restart()
    {

        // Passing the same IEnumerator back to StartCoroutine resumes it from its last yield
        // rather than starting over; only m_flash is set to null when its coroutine finishes.
        if (m_flash != null)
        {
            StartCoroutine(m_flash);
        }

        if (m_wFlash != null)
        {
            StartCoroutine(m_wFlash);
        }

        if (m_change != null)
        {
            StartCoroutine(m_change);
        }

        if (m_swing != null)
        {
            StartCoroutine(m_swing);
        }

    }

    /// <summary>
    /// 目標のAlphaを設定
    /// </summary>
    /// <param name="flame"></param>
    /// <param name="targetAlpha"></param>
    public void SetAlpha(int flame, float targetAlpha, Action callBack = null)
    {
        // The fade is not kept in a field, so Stop cannot pause it and ResetAlpha cannot cancel
        // it.
        StartCoroutine(FitAlpha(flame, targetAlpha, callBack));
    }

    /// <summary>
    /// 目標のAlphaを設定
    /// </summary>
    /// <param name="targetAlpha"></param>
    public void SetAlpha(float targetAlpha)
    {
        // Sets the value at once and records it so a later FitAlpha steps from here.
        m_nowAlpha = targetAlpha;
        Alpha(targetAlpha);
    }

    /// <summary>
    /// Alphaをパカパカさせます
    /// </summary>
    public void FlashAlpha(int flame, float interval)
    {
        // Setting m_wahiteEnd first lets FlashingAlpha begin at once instead of waiting for a hit
        // flash; this blink is not stored in m_flash.
        m_wahiteEnd = true;
        StartCoroutine(FlashingAlpha(flame, interval));
    }

    /// <summary>
    /// Whiteをパカパカさせます
    /// </summary>
    public void FlashWahite(float flame, float interval)
    {
        StartCoroutine(FlashingWahite(flame, interval));
    }


    /// <summary>
    /// damage時にWhiteをパカパカさせてからalphaをパカパカさせます
    /// </summary>
    public void DamageFlash(int flame, bool criticalDamage = false, bool alphaFlash = true)
    {
        // Cleared first so the alpha blink started below waits for the hit flash to end.
        m_wahiteEnd = false;


        if (m_flash != null)
        {
            StopCoroutine(m_flash);
        }

        if (m_wFlash != null)
        {
            StopCoroutine(m_wFlash);
        }
        if (m_change_w != null)
        {
            StopCoroutine(m_change_w);
        }

        // The white flash is replaced by the red one on a critical hit; either one lasts
        // m_whiteFrame frames at m_damageInterval.
        m_wFlash = FlashingWahite(m_whiteFrame, m_damageInterval);
        if (criticalDamage)
        {
            m_wFlash = FlashingRed(m_whiteFrame, m_damageInterval);
        }

        StartCoroutine(m_wFlash);

        if (alphaFlash == true)
        {
            // The alpha blink covers what is left of flame: for flame 60 and m_whiteFrame 5 it
            // blinks 55 frames after the hit flash. A flame below m_whiteFrame gives a negative
            // count, which FlashingAlpha runs without end until stopped.
            m_flash = FlashingAlpha(flame - m_whiteFrame, m_damageInterval);
            StartCoroutine(m_flash);
        }
    }


    /// <summary>
    /// 白の点滅終了後、flame分Rendererの表示/非表示を一定間隔で切り替える
    /// </summary>
    /// <param name="flame"></param>
    private IEnumerator Flashi(int flame)
    {

        while (m_wahiteEnd == false)
        {
            yield return new WaitForEndOfFrame();
        }

        bool actve = false;

        WaitForSeconds sec = new WaitForSeconds(0.032f);

        int frame = Time.frameCount;

        Alpha(0.7f);

        while (true)
        {
            Enable(actve);

            if (actve == false)
            {
                actve = true;

            }
            else
            {
                actve = false;
            }

            if (flame <= Time.frameCount - frame)
            {
                break;
            }
            yield return sec;
        }

        Alpha(1);
        Enable(true);

        yield return null;

    }

    /// <summary>
    /// frameかけてtargetAlphaへ変更
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="targetAlpha"></param>
    /// <returns></returns>
    private IEnumerator FitAlpha(int frame, float targetAlpha, Action callBack = null)
    {

        // The step per frame is the gap divided by the frame count: from 1 to 0 over 10 frames it
        // subtracts 0.1 each frame.
        float difference = targetAlpha - m_nowAlpha;

        float decrease = difference / frame;


        // m_nowAlpha jumps to the target at the start, so a second FitAlpha started mid-fade
        // computes its step from this target, not from the alpha on screen.
        m_nowAlpha = targetAlpha;

        int remainingFrame = Time.frameCount;

        while (true)
        {

            // The step is added to each material's own alpha, so materials that started at
            // different alphas stay offset until the snap below.
            SubAddAlpha(decrease);

            if (frame <= Time.frameCount - remainingFrame)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        // Snapping clears float drift; with frame 0 the step is infinite or NaN, but the loop
        // exits on its first pass and this line restores a valid alpha.
        Alpha(targetAlpha);

        if (callBack != null)
        {
            // The callback runs only after the final alpha is written.
            callBack();
        }

        yield return null;
    }

    /// <summary>
    /// Alphaの点滅
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="interval"></param>
    /// <returns></returns>
    private IEnumerator FlashingAlpha(int frame, float interval)
    {
        while (m_wahiteEnd == false)
        {
            yield return new WaitForEndOfFrame();
        }

        float t = 0f;

        int tmpframe = Time.frameCount;


        while (true)
        {
            // t grows by deltaTime / interval and |cos t| repeats every π, so with interval 0.06
            // one bright-dim-bright cycle takes about 0.19 seconds.
            t += Time.deltaTime / interval;

            Alpha(Mathf.Clamp(
                  Mathf.Abs(Mathf.Cos(t)), min, max));

            // The frame >= 0 test is what makes a negative count run until stopped.
            if (frame <= Time.frameCount - tmpframe && frame >= 0)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        Alpha(1);

        // Clearing the handle tells Restart there is nothing to resume.
        m_flash = null;
        yield return null;
    }

    /// <summary>
    /// 白く点滅
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="interval"></param>
    /// <returns></returns>
    private IEnumerator FlashingWahite(float frame, float interval)
    {
        float t = 0;

        int tmpFrame = Time.frameCount;


        while (true)
        {
            t += Time.deltaTime / interval;

            // |sin t| starts at 0 and WhiteColor clamps each channel between the saved _WColor and
            // 1, so the flash only brightens above the baseline.
            WhiteColor(Mathf.Abs(Mathf.Sin(t)));
            if (frame <= Time.frameCount - tmpFrame)
            {
                break;
            }

            yield return null;
        }
        // Restore the baseline, then release any alpha blink waiting on m_wahiteEnd.
        RevertColor();

        m_wahiteEnd = true;

        yield return null;
    }

    /// <summary>
    /// 赤く点滅
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="interval"></param>
    /// <returns></returns>
    private IEnumerator FlashingRed(float frame, float interval)
    {
        float t = 0;

        int tmpFrame = Time.frameCount;


        while (true)
        {
            t += Time.deltaTime / interval;

            // Only red is raised; green and blue keep their saved values, giving a red tint.
            RedColor(Mathf.Abs(Mathf.Sin(t)));
            if (frame <= Time.frameCount - tmpFrame)
            {
                break;
            }

            yield return null;
        }
        RevertColor();

        m_wahiteEnd = true;

        yield return null;
    }

    /// <summary>
    /// Rendererの有効化
    /// </summary>
    /// <param name="active"></param>
    private void Enable(bool active)
    {

        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_render.Length; i++)
            {
                m_render[i].enabled = active;
            }
        }
    }

    /// <summary>
    /// Alpha値をセット
    /// </summary>
    /// <param name="alpha"></param>
    private void Alpha(float alpha)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                // Color is a struct, so alpha is changed on a copy and written back to the
                // material's main color.
                Color col = m_materialList[i].color;
                col.a = alpha;
                m_materialList[i].color = col;
            }
        }
    }

    /// <summary>
    /// Alpha値を加算減算する
    /// </summary>
    /// <param name="alpha"></param>
    private void SubAddAlpha(float alpha)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                Color col = m_materialList[i].color;
                col.a += alpha;
                m_materialList[i].color = col;
            }
        }
    }

    /// <summary>
    /// WhiteColor値をセット
    /// </summary>
    /// <param name="waite"></param>
    private void WhiteColor(float waite)
    {
        // Passing 0 returns each material to its saved _WColor, because the clamp raises every
        // channel to its baseline; ResetWColor relies on this.
        Color col = new Color(waite, waite, waite);
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                col.r = Mathf.Clamp(waite, m_saveWColor[i].r, 1);
                col.g = Mathf.Clamp(waite, m_saveWColor[i].g, 1);
                col.b = Mathf.Clamp(waite, m_saveWColor[i].b, 1);

                m_materialList[i].SetColor(m_wColorId, col);
            }
        }
    }

    private void RedColor(float red)
    {
        Color col = new Color(red, red, red);
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                col.r = Mathf.Clamp(red, m_saveWColor[i].r, 1);
                col.g = m_saveWColor[i].g;
                col.b = m_saveWColor[i].b;
                               
                m_materialList[i].SetColor(m_wColorId, col);
            }
        }
    }

    /// <summary>
    /// 現在のウィートカラーを保存します
    /// </summary>
    public void SaveColor()
    {
        // Call again after changing _WColor outside these effects if that color should become the
        // new baseline.
        if (m_render != null && m_render.Length > 0)
        {
            if (m_render != null && m_render.Length > 0)
            {
                for (int i = 0; i < m_materialList.Count; i++)
                {
                    m_saveWColor[i] = m_materialList[i].GetColor(m_wColorId);
                }
            }
        }
    }

    /// <summary>
    /// ウィートカラーを元に戻します
    /// </summary>
    public void RevertColor()
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                m_materialList[i].SetColor(m_wColorId, m_saveWColor[i]);
            }
        }
    }

    private void WhiteColor(Color col)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                m_materialList[i].SetColor(m_wColorId, col);
            }
        }
    }

    /// <summary>
    /// メインカラーとアウトラインカラーをsec秒かけて目標の色に変える
    /// </summary>
    public IEnumerator ChangeTargetColor(Color startColor, Color targetColor, float sec, bool mainColor = true, bool outLineColor = true)
    {
        // Unlike most helpers it checks the renderers before starting, so with none the coroutine
        // ends at once.
        if(m_render == null || m_render.Length == 0)
        {
            yield break;
        }

        float nowSec = 0;
        float normarizeSec = 0;
        while(normarizeSec < 1)
        {
            nowSec += Time.deltaTime;
            // Clamping makes the last frame land exactly on targetColor; a sec of 0 divides to
            // infinity, which clamps to 1 and finishes in one frame.
            normarizeSec = Mathf.Clamp(nowSec / sec, 0f, 1f);

            float r = startColor.r + (targetColor.r - startColor.r) * normarizeSec;
            float g = startColor.g + (targetColor.g - startColor.g) * normarizeSec;
            float b = startColor.b + (targetColor.b - startColor.b) * normarizeSec;
            float a = startColor.a + (targetColor.a - startColor.a) * normarizeSec;
            Color newColor = new Color(r, g, b, a);
            
            for (int i = 0; i < m_materialList.Count; i++)
            {
                // mainColor writes _Color and outLineColor writes _OColor; with both false the
                // loop still runs for sec seconds but changes nothing.
                if (mainColor)
                {
                    m_materialList[i].SetColor(m_colorId, newColor);
                }

                if (outLineColor)
                {
                    m_materialList[i].SetColor(m_oColorId, newColor);
                }
            }

            yield return null;
        }
    }


    public void StartSwing(int frame, float swingWidth = 0.05f, int type = -1)
    {
        // _On and the width are set before the coroutine starts so the effect shows on the first
        // frame; a running Swing is replaced.
        SwichSwing(true);

        SetSwingWidth(swingWidth);

        if (m_swing != null)
        {
            StopCoroutine(m_swing);
        }

        m_swing = Swing(frame, swingWidth, type);
        StartCoroutine(m_swing);

    }

    private void SwichSwing(bool on)
    {
        int flag = on ? 1 :0;
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                m_materialList[i].SetFloat("_On", flag);
            }
        }
    }


    private void SetSwingWidth(float swingWidth)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                float current = m_materialList[i].GetFloat("_SwingWidth");


                m_materialList[i].SetFloat("_SwingWidth",swingWidth);
            }
        }
    }

    private void SubSwingWidth(float swingWidth)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                float current = m_materialList[i].GetFloat("_SwingWidth");

                current -= swingWidth;
                // Width is floored at 0, so shrinking past zero leaves it at rest.
                if (current <= 0)
                {
                    current = 0;
                }

                m_materialList[i].SetFloat("_SwingWidth", current);
            }
        }
    }
    private void AddSwingWidth(float swingWidth)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                float current = m_materialList[i].GetFloat("_SwingWidth");

                current += swingWidth;
                if (current <= 0)
                {
                    current = 0;
                }

                m_materialList[i].SetFloat("_SwingWidth", current);
            }
        }
    }

    public IEnumerator Swing(int frame, float swingWidth = 0.05f, int type = -1)
    {
        int tmpFrame = Time.frameCount;

        while (true)
        {
            // type > 0 widens by 0.1/frame each frame whatever swingWidth is; type < 0 shrinks by
            // swingWidth/frame, so width 0.05 over 10 frames drops 0.005 per frame to 0; type 0
            // holds the width.
            if (type > 0)
            {
                AddSwingWidth(0.1f / frame);
            }
            else if (type < 0)
            {
                SubSwingWidth(swingWidth / frame);
            }

            if(frame <= Time.frameCount - tmpFrame)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        // The effect is switched off at the end whatever width was reached.
        SwichSwing(false);
        yield return null;

    }

    public void SwichGrayscale(bool on)
    {
        int flag = on ? 1 : 0;
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                m_materialList[i].SetFloat("_Grayscale", flag);
            }
        }
    }

    public void SetColor(Color color)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                // Writes _AddColor on every material; ColorsChangeFlashing drives its blink
                // through this.
                m_materialList[i].SetColor("_AddColor", color);
            }
        }
    }


    public void Dissolve(int frame)
    {
        StartCoroutine(Dissolving(frame));
    }

    public IEnumerator Dissolving(int frame)
    {
        int tmpFrame = Time.frameCount;

        // The threshold climbs by 1/frame from 0, adding 0.05 per frame for 20 frames, and the
        // final call pins it at 1.
        float val = 1.0f / frame;

        float nowVal = 0;

        while (true)
        {
            nowVal += val;
            DissolveValue(nowVal);

            if (frame <= Time.frameCount - tmpFrame)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }


        DissolveValue(1);

        yield return null;
    }

    public void DissolveValue(float value)
    {
        if (m_render != null && m_render.Length > 0)
        {
            for (int i = 0; i < m_materialList.Count; i++)
            {
                m_materialList[i].SetFloat(m_thresholdId, value);
            }
        }
    }

    public void ColorsChangeFlash(Color startColor, Color targetColor, float sec, int count)
    {
        if (m_change != null)
        {
            StopCoroutine(m_change);
        }

        // Replaces any running blink so two never write _AddColor at once.
        m_change = ColorsChangeFlashing(startColor, targetColor, sec, count);
        StartCoroutine(m_change);
    }

    public void WColorChange(Color startColor, Color targetColor, float sec)
    {
        if(m_change_w != null)
        {
            StopCoroutine(m_change_w);
        }

        // With three arguments C# picks the private overload that has no optional parameters, so
        // this fades _WColor rather than _Color and _OColor.
        m_change_w = ChangeTargetColor(startColor, targetColor, sec);
        StartCoroutine(m_change_w);
    }

    public void ResetWColor()
    {
        if (m_change_w != null)
        {
            StopCoroutine(m_change_w);
        }

        // WhiteColor(0) resolves to the float overload, which clamps each channel up to its saved
        // value and so restores the baseline.
        WhiteColor(0);
    }

    private IEnumerator ColorsChangeFlashing(Color startColor, Color targetColor, float sec,int count)
    {
        float nowSec = 0;
        int nowCount = 0;

        // Each half blink lasts sec/(count*2), and the loop ends on the count-th arrival at
        // targetColor: sec 1 and count 2 give 0.25 s halves and end after 0.75 s (up, down, up).
        // Count 0 ends after the first frame.
        float blinkingSec = sec / (count * 2);
        bool to = true;
        
        while(true)
        {
            if(to)
            {
                nowSec += Time.deltaTime * (1 / blinkingSec);
            }
            else
            {
                nowSec -= Time.deltaTime * (1 / blinkingSec);
            }

            // Color.Lerp clamps its t to 0–1, so a frame that steps past either end does not
            // overshoot the colors.
            Color col = Color.Lerp(startColor,targetColor,nowSec);

            SetColor(col);

            // Each arrival at the target is counted and reverses direction; arriving back at the
            // start turns it forward again.
            if (nowSec >= 1)
            {
                nowCount++;
                to = false;

            }
            else if(nowSec <= 0)
            {
                to = true;
            }

            if(nowCount >= count)
            {
                break;
            }

            yield return null;
        }

        // The blink always finishes on targetColor, not on startColor.
        SetColor(targetColor);

    }

    private IEnumerator ChangeTargetColor(Color startColor,Color targetColor,float sec)
    {
        float nowSec = 0;

        float blinkingSec = sec;
        bool to = true;

        while (true)
        {
            if (to)
            {
                nowSec += Time.deltaTime * (1 / blinkingSec);
            }
            else
            {
                nowSec -= Time.deltaTime * (1 / blinkingSec);
            }

            // The fade runs forward only until nowSec reaches 1, and the write after the loop sets
            // the exact target.
            Color col = Color.Lerp(startColor, targetColor, nowSec);

            WhiteColor(col);

            if (nowSec >= 1)
            {
                break;
            }      

            yield return null;
        }

        WhiteColor(targetColor);

    }
}
