/*
 * Configures the stage background: the main sprite, the scroll layer and an optional sun with
 * inner and outer sprites. Because of ExecuteInEditMode, BgSetUp also works outside play mode, but
 * it activates the parent object only while playing. The render queue is written to the shared
 * materials, so every renderer that uses the same material is affected as well.
 */
using UnityEngine;

/// <summary>
/// 背景
/// </summary>
[ExecuteInEditMode]
public class StageBg : SingletonMonoBehaviour<StageBg>
{
    [SerializeField]
    private GameObject m_sun;

    [SerializeField]
    private GameObject m_scroll;

    [SerializeField]
    private SpriteRenderer m_bgSprite;

    [SerializeField]
    private SpriteRenderer m_sunIn;

    [SerializeField]
    private SpriteRenderer m_sunOut;

    [SerializeField]
    private ScaleAnimation m_outAnim;

    [SerializeField]
    private RotateAnimation m_inAnim;

    [SerializeField]
    private Sprite m_defaultSunSpriteIn;

    [SerializeField]
    private Sprite m_defaultSunSpriteOut;
       

    [SerializeField]
    private GameObject m_parent;
    
    [SerializeField]
    private int m_bgRenderQueue = 2000;

    private void Start()
    {
        
    }
    
    /// <summary>
    /// 背景セットアップ
    /// </summary>
    public void BgSetUp(
        Sprite sprite,
        bool useSun,
        bool useScroll,
        Sprite inSprite,
        Sprite outSprite,
        Color sunColor,
        Vector2 position
    )
    {
        if (Application.isPlaying)
        {
            m_parent.SetActive(true);
        }
        

        //アセットバンドルから取得した背景をセット
        m_bgSprite.sprite = sprite;
        // Setting the queue on sharedMaterial changes the material asset that all renderers using
        // it share, not a per-object copy.
        m_bgSprite.sharedMaterial.renderQueue = m_bgRenderQueue;

        m_scroll.SetActive(useScroll);

        m_sun.SetActive(useSun);
        // The sun's x and y are set even when the sun is hidden, while its own z is kept.
        m_sun.transform.localPosition = new Vector3(position.x, position.y, m_sun.transform.localPosition.z);

        if (useSun)
        {
            m_sunIn.color = sunColor;
            m_sunOut.color = sunColor;

            // outSprite is used only when inSprite is given; with custom sprites the rotation
            // stops and the outer scale animation keeps whatever state it had.
            if (inSprite != null)
            {
                //太陽画像上書き
                m_sunIn.sprite = inSprite;
                m_inAnim.enabled = false;

                m_sunOut.sprite = outSprite;
            }
            else
            {
                //使わない場合はデフォルトのを使用
                m_sunIn.sprite = m_defaultSunSpriteIn;
                // Only the default sun sprites get the background render queue; custom sprites
                // leave their materials' queue as it was.
                m_sunIn.sharedMaterial.renderQueue = m_bgRenderQueue;
                m_sunOut.sprite = m_defaultSunSpriteOut;
                m_sunOut.sharedMaterial.renderQueue = m_bgRenderQueue;
                m_inAnim.enabled = true;
                m_outAnim.enabled = true;
            }
        }

    }

}
