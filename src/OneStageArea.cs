/*
 * Shows or hides up to seven direction and state images from a bit mask and switches between the
 * last two. Bit 0x01 drives image 0, bit 0x02 drives image 1, and so on up to 0x40 for image 6;
 * for example, type 0x25 enables images 0, 2 and 5. SetDirectionColor tints only the first five
 * images. ChangeShowGimmick then activates the GameObject of either image 5 or image 6, depending
 * on those flags and the mode.
 */
using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// 一枚の扉ギミックエリアの管理
/// </summary>
public class OneStageArea : MonoBehaviour
{
    /// <summary>
    /// 画像操作用
    /// </summary>
    [SerializeField]
    Image[] m_dic;

    /// <summary>
    /// エリア内の戦闘フラグに合わせて表示の切り替え
    /// </summary>
    public void SetDirectionImage(byte type)
    {
        // m_dic must hold at least seven images, since indices 0 through 6 are all used.
        m_dic[0].enabled = !((type & 0x01) == 0);
        m_dic[1].enabled = !((type & 0x02) == 0);
        m_dic[2].enabled = !((type & 0x04) == 0);
        m_dic[3].enabled = !((type & 0x08) == 0);

        m_dic[4].enabled = !((type & 0x10) == 0);

        m_dic[5].enabled = !((type & 0x20) == 0);
        m_dic[6].enabled = !((type & 0x40) == 0);

    }

    /// <summary>
    /// Images 5 and 6 keep their own colour, because only indices 0 to 4 are tinted.
    /// </summary>
    public void SetDirectionColor(Color c)
    {
        m_dic[0].color = c;
        m_dic[1].color = c;
        m_dic[2].color = c;
        m_dic[3].color = c;

        m_dic[4].color = c;
    }

    /// <summary>
    /// 脱獄ゲージでアイコン表示を切り替える
    /// </summary>
    public void ChangeShowGimmick(bool mode)
    {
        //テキストを表示する氷・寒風でなければ、猫のままで終了
        if (!m_dic[5].enabled ||
            !m_dic[6].enabled)
        {
            // When either image is disabled, each GameObject simply mirrors its Image's enabled
            // flag, and the mode is ignored.
            if (m_dic[5].gameObject.activeSelf != m_dic[5].enabled)
            {
                m_dic[5].gameObject.SetActive(m_dic[5].enabled);
            }
            if (m_dic[6].gameObject.activeSelf != m_dic[6].enabled)
            {
                m_dic[6].gameObject.SetActive(m_dic[6].enabled);
            }

            return;
        }
            
        // With both images enabled, a true mode shows image 5 and hides image 6, and a false mode
        // does the reverse.
        if (mode)
        {
            //猫アイコン非活性化
            if (!m_dic[5].gameObject.activeSelf)
            {
                m_dic[5].gameObject.SetActive(true);
            }
            if (m_dic[6].gameObject.activeSelf)
            {
                m_dic[6].gameObject.SetActive(false);
            }
        }
        else
        {
            //猫アイコン活性化
            if (m_dic[5].gameObject.activeSelf)
            {
                m_dic[5].gameObject.SetActive(false);
            }
            if (!m_dic[6].gameObject.activeSelf)
            {
                m_dic[6].gameObject.SetActive(true);
            }
        }
        

    }

}
