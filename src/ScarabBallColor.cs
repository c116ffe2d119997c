/*
 * Tints every material on this object's renderer by writing the _Tint colour and _Val float,
 * either at once or as a timed blend run by a coroutine. m_color and m_val need at least two
 * entries each: the Red methods use index 0 and the Blue methods index 1. Every public call first
 * stops the running blend, so only one runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScarabBallColor : MonoBehaviour {

    /// <summary>
    /// Resolved once for all instances and reused by every SetColor call.
    /// </summary>
    static int m_colorId = Shader.PropertyToID("_Tint");

    static int m_valId = Shader.PropertyToID("_Val");

    [SerializeField]
    Color[] m_color;

    [SerializeField]
    float[] m_val;

    [SerializeField]
    List<Material> m_matList;

    IEnumerator m_flash;

    void Awake() {
        m_matList = new List<Material>();
        // Renderer.materials hands back per-renderer instances, so tinting affects only this
        // renderer; with no Renderer the list stays empty and SetColor does nothing.
        var tmp = GetComponent<Renderer>();
        if (tmp != null) {
            for (int i = 0; i < tmp.materials.Length; i++) {
                m_matList.Add(tmp.materials[i]);
            }
        }
    }

    public void ChangeBlueColorFlash(float sec) {
        if (m_flash != null) StopCoroutine(m_flash);
        m_flash = ChangeTargetColor(m_color[0], m_color[1], m_val[0], m_val[1], sec);
        StartCoroutine(m_flash);
    }
    public void ChangeRedColorFlash(float sec) {
        if (m_flash != null) StopCoroutine(m_flash);
        m_flash = ChangeTargetColor(m_color[1], m_color[0], m_val[1], m_val[0], sec);
        StartCoroutine(m_flash);
    }

    public void ChangeBlueColor() {
        if (m_flash != null) StopCoroutine(m_flash);
        SetColor(m_color[1], m_val[1]);
    }
    public void ChangeRedColor() {
        if (m_flash != null) StopCoroutine(m_flash);
        SetColor(m_color[0], m_val[0]);
    }

    IEnumerator ChangeTargetColor(Color startColor, Color targetColor, float startVal, float tagVal, float sec) {

        // 線形補間用時間
        float nowSec = 0;

        // 点滅時間
        float blinkingSec = sec;

        // 点滅の初期状態
        bool to = true;

        // 色被り用カラー
        Color col;


        while (true) {

            // 上げ下げ
            if (to) {

                // nowSec climbs by deltaTime/sec each frame: with sec 0.5 at 60 fps it adds about
                // 0.033 and reaches 1 after about 30 frames.
                nowSec += Time.deltaTime * (1 / blinkingSec);

            } else {

                nowSec -= Time.deltaTime * (1 / blinkingSec);

            }


            // 線形補完結果カラー
            col = Color.Lerp(startColor, targetColor, nowSec);

            // 線形補間結果数値
            float val = Mathf.Lerp(startVal, tagVal, nowSec);

            SetColor(col, val);

            // 終了
            if (nowSec >= 1) {

                break;

            }


            yield return null;

        }

        // Lerp clamps past 1; this call sets the exact target values once the loop ends.
        SetColor(targetColor, tagVal);

    }

    public void SetColor(Color color,float val) {
        for (int i = 0; i < m_matList.Count; i++) {
            m_matList[i].SetColor(m_colorId, color);
            m_matList[i].SetFloat(m_valId, val);
        }
    }
}
