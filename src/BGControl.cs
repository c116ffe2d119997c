/*
 * Fades a UI Image's alpha toward a configured target over a given number of seconds. StartAdd
 * launches the AddAlpha coroutine, which interpolates the colour once per frame until the fade
 * completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BGControl : MonoBehaviour
{
    [SerializeField]
    private float m_targetAlpha;
    [SerializeField]
    private Image m_image;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void StartAdd(float sec)
    {
        StartCoroutine(AddAlpha(sec));
    }
    IEnumerator AddAlpha(float sec)
    {
        float nowSec = 0f;
        float blinkingSec = sec;

        Color startColor = m_image.color;
        Color targetColor = m_image.color;
        // m_targetAlpha is on a 0–255 scale, so 128 gives an alpha of about 0.5. The RGB channels
        // keep the values they had when the fade started.
        targetColor.a = m_targetAlpha / 255f;

        while (true)
        {
            // Progress is normalised to 0..1. With sec = 2 at 60 fps, each frame adds about
            // 0.0083, so the fade takes roughly 120 frames.
            nowSec += Time.deltaTime * (1f / blinkingSec);
            m_image.color = Color.Lerp(startColor, targetColor, nowSec);

            if (nowSec >= 1.0f)
            {
                break;
            }

            yield return null;
        }
    }
}
