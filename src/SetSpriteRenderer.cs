/*
 * Assigns one sprite from a fixed list to one of several renderers, both chosen by index.
 */
using UnityEngine;

public class SetSpriteRenderer : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer[] m_spirteRenderers = null;

    [SerializeField]
    Sprite[] m_sprites = null;

    /// <summary>
    /// 指定のスプライトをセットする
    /// </summary>
    /// <param name="spriteIndex">セットしたいスプライトのインデックス</param>
    /// <param name="spriteRendererIndex">セット先のスプライトレンダラーのインデックス</param>
    /// <returns>選択したスプライトレンダラー 引数が不正なものだったときはnull</returns>
    public SpriteRenderer set(int spriteIndex, int spriteRendererIndex = 0)
    {
        // Either index outside its array returns null and changes no renderer; with three sprites,
        // index 3 fails.
        if (spriteIndex < 0 || m_sprites.Length <= spriteIndex)
        {
            return null;
        }
        if (spriteRendererIndex < 0 || m_spirteRenderers.Length <= spriteRendererIndex)
        {
            return null;
        }

        m_spirteRenderers[spriteRendererIndex].sprite = m_sprites[spriteIndex];

        return m_spirteRenderers[spriteRendererIndex];

    }
}
