/*
 * Shows a mural sprite picked at setup and can swap it for its counterpart. SetUp uses m_sParam[0]
 * as an index into m_sprite, and SpriteSwitching reuses that index in m_spriteAfter, so both lists
 * need an entry there.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossMural : GimmickBase, IGimmickArrangement
{

    [SerializeField]
    List<Sprite> m_sprite;

    [SerializeField]
    List<Sprite> m_spriteAfter;

    private int m_index = 0;

    /// <summary>
    /// スプライトの切り替え
    /// </summary>
    public void SpriteSwitching()
    {
        GetComponent<SpriteRenderer>().sprite = m_spriteAfter[m_index];
    }

    #region GimmickArrangementDataによる設定

    /// <summary>
    /// IGimmickArrangement
    /// </summary>
    public void SetUp(BaseData.GimmickArrangementData data)
    {
        m_index = data.m_sParam[0];
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = m_sprite[m_index];
    }

    #endregion
}
