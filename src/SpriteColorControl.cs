/*
 * Fades this UI Image's colours over a given number of seconds. Each public method starts a
 * coroutine that adds Time.deltaTime / sec to a progress value each frame and lerps with it until
 * it reaches 1, then writes the exact end value. AdditionalToWhite takes the material's _AddColor
 * from black to white, ChangeToTransparentImage takes the Image alpha from 1 to 0, and
 * ToDesignatedLightness takes _EmissionColor toward a target. Awake must run first, because it
 * caches the Image and its material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SpriteColorControl : MonoBehaviour {
    Material m_controlMat;

    /// <summary>
    /// Shader property IDs are looked up once and shared by every instance.
    /// </summary>
    static int m_addColoId = Shader.PropertyToID("_AddColor");
    static int m_emissonColoId = Shader.PropertyToID("_EmissionColor");
    Image m_image;

    void Awake()
    {
        GarraLix.AB.AssetBundleManager.FindImageShader(this.gameObject);

        m_image = GetComponent<Image>();
        m_controlMat = m_image.material;
    }

    public void AdditionalToWhite(float sec)
    {
        StartCoroutine(ChangeTargetColor(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f), sec));
    }

    public void ChangeToTransparentImage(float sec)
    {
        StartCoroutine(ChangeTargetAlpha(1, 0, sec));

    }
    public void ToDesignatedLightness(float sec,Color targetColor)
    {
        // The starting colour is read from _AddColor, while the value being faded is
        // _EmissionColor.
        StartCoroutine(ChangeEmissionColor(m_controlMat.GetColor(m_addColoId), targetColor, sec));
    }

    private IEnumerator ChangeTargetColor(Color startColor, Color targetColor, float sec)
    {
        float nowSec = 0;
        float blinkingSec = sec;
        bool to = true;
        while (true)
        {
            if (to)
            {
                // Progress grows by Time.deltaTime / sec, so with sec = 0.5 at 60 frames per
                // second it gains about 0.033 per frame and finishes after about 30 frames.
                nowSec += Time.deltaTime * (1.0f / blinkingSec);
            }
            else
            {
                nowSec -= Time.deltaTime * (1.0f / blinkingSec);
            }

            Color col = Color.Lerp(startColor, targetColor, nowSec);
            m_controlMat.SetColor(m_addColoId, col);
            if (nowSec >= 1)
            {
                break;
            }


            yield return null;
        }
        // Writes targetColor exactly once the loop ends.
        m_controlMat.SetColor(m_addColoId, targetColor);
    }

    private IEnumerator ChangeTargetAlpha(float beginAlpha,float endAlpha,float sec)
    {
       
        float nowSec = 0;
        float blinkingSec = sec;
        bool to = true;
        Color col = m_image.color;
        while (true)
        {
            if (to)
            {
                nowSec += Time.deltaTime * (1.0f / blinkingSec);
            }
            else
            {
                nowSec -= Time.deltaTime * (1.0f / blinkingSec);
            }

        
            // Only the alpha changes; RGB stay as they were when the coroutine started.
            col.a = Mathf.Lerp(beginAlpha, endAlpha, nowSec);
            m_image.color = col;
            if (nowSec >= 1)
            {
                break;
            }


            yield return null;
        }
        m_image.color = col;
    }

    private IEnumerator ChangeEmissionColor(Color startColor, Color targetColor,float sec)
    {

        float nowSec = 0;
        float blinkingSec = sec;
        bool to = true;
        while (true)
        {
            if (to)
            {
                nowSec += Time.deltaTime * (1.0f / blinkingSec);
            }
            else
            {
                nowSec -= Time.deltaTime * (1.0f / blinkingSec);
            }


            Color col = Color.Lerp(startColor, targetColor, nowSec);
            m_controlMat.SetColor(m_emissonColoId, col);
            if (nowSec >= 1)
            {
                break;
            }


            yield return null;
        }
        m_controlMat.SetColor(m_emissonColoId, targetColor);
    }
}
