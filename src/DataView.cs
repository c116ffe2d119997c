/*
 * Fills one save-slot entry from a PlaySaveData record, or marks the slot as empty. SetUp shows
 * the used-data group and formats the file label, save time, furthest played stage, treasure
 * count, clear mark, difficulty icon and character icon, then records SlotNumber and sets IsSave
 * to true. SetUpNoData hides that group, swaps the base sprite, records the slot and sets IsSave
 * to false. IsClear reads the clear mark's active state, not the save data.
 */
using static GarraLix.SaveData;
using UnityEngine;
using UnityEngine.UI;

public class DataView : MonoBehaviour
{
    [SerializeField]
    private Text m_fileNumber;
    [SerializeField]
    private Text m_saveTime;

    [SerializeField]
    private GameObject m_useDataParent;

    [SerializeField]
    private GameObject[] m_difficultyIcons;
    [SerializeField]
    private GameObject[] m_charactorIcons;

    [SerializeField]
    private Text m_lastClearStageNo;

    [SerializeField]
    private Text m_treasureNum;

    [SerializeField]
    private GameObject m_clearFlag;

    [SerializeField]
    private Sprite m_useSlotOffImg;
    [SerializeField]
    private Sprite m_noUseSlotOffImg;

    [SerializeField]
    private Image m_baseImage;

    public bool IsSave { get; private set; }
    public int SlotNumber { get; private set; }
    /// <summary>
    /// Reflects whatever SetUp last applied to the clear mark; SetUpNoData does not change it.
    /// </summary>
    public bool IsClear { get { return m_clearFlag.activeSelf; } }

    public void SetUp(PlaySaveData playData, int slotNumber)
    {
        //使用データ用
        m_useDataParent.SetActive(true);
        m_baseImage.sprite = m_useSlotOffImg;

        //ファイル番号
        m_fileNumber.text = LocalizeManager.Instance.GetText(40003) + (slotNumber + 1).ToString();

        //セーブデータ
        string year = playData.m_saveYear.ToString("D4");
        string month = playData.m_saveMonth.ToString("D2");
        string day = playData.m_saveDay.ToString("D2");
        string hour = playData.m_saveHour.ToString("D2");
        string minute = playData.m_saveMinute.ToString("D2");
        // Each field is zero-padded, so hour 9 and minute 5 become "09:05", and a two-space gap
        // separates the date from the time.
        m_saveTime.text = year + "." + month + "." + day + "  " + hour + ":" + minute;

        //最高到達ステージ(お宝獲得のステージと最高到達ステージは別なので確認し直して最大数でよい)
        int lastClearStageNo = 0;
        // Scans from the last stage back to the first and stops at the first played one, so {true,
        // true, false, true, false} gives index 3 and stage number 4, shown as "Stage 04".
        for (int i = playData.m_playStageNo.Length - 1 ; i >= 0; --i)
        {
            if (playData.m_playStageNo[i])
            {
                lastClearStageNo = i + 1;
                break;
            }                
        }

        //プレイしたことがあるかどうか
        if (lastClearStageNo > 0)
        {
            m_lastClearStageNo.gameObject.SetActive(true);
            m_lastClearStageNo.text =  "Stage " + lastClearStageNo.ToString("D2");
        }
        else
        {
            m_lastClearStageNo.gameObject.SetActive(false);
        }
        

        //獲得したお宝数
        int getTreasureNum = 0;
        for (int i = 0; i < playData.m_stageGetTreasure.Length; i++)
        {
            if(playData.m_stageGetTreasure[i])
                ++getTreasureNum;
        }
        // Counts every true flag regardless of position, so seven collected treasures show as "×
        // 07".
        m_treasureNum.text = "× " + getTreasureNum.ToString("D2");
        m_clearFlag.SetActive(playData.m_clearFlag);

        //ゲーム難易度
        for (int i = 0; i < m_difficultyIcons.Length; i++)
        {
            m_difficultyIcons[i].SetActive(false);            
        }
        // The difficulty enum value is used directly as the icon index. All icons are switched off
        // first, so exactly one is visible, and the enum must stay within the array length.
        m_difficultyIcons[(int)playData.m_difficultyType].SetActive(true);

        //キャラ
        for (int i = 0; i < m_charactorIcons.Length; i++)
        {
            m_charactorIcons[i].SetActive(false);
        }

        // Stays 0 when m_colorType is not 1, 2 or 3, so any other value shows the first icon.
        var charactorIconNumber = 0;

        // The icons are laid out as three female variants at 0 to 2 followed by three male
        // variants at 3 to 5 in the same colour order, so blue (2) with m_sex 1 selects icon 4.
        switch (playData.m_colorType)
        {
            //green
            case 1:
                //male
                if (playData.m_sex == 1)
                {
                    charactorIconNumber = 3;
                }
                //female
                else
                {
                    charactorIconNumber = 0;
                }             
                break;
            //blue
            case 2:
                //male
                if (playData.m_sex == 1)
                {
                    charactorIconNumber = 4;
                }
                //female
                else
                {
                    charactorIconNumber = 1;
                }
                break;
            //yellow
            case 3:
                //male
                if (playData.m_sex == 1)
                {
                    charactorIconNumber = 5;
                }
                //female
                else
                {
                    charactorIconNumber = 2;
                }
                break;
        }
        m_charactorIcons[charactorIconNumber].SetActive(true);


        //データ情報
        SlotNumber = slotNumber;
        // Recorded last, so SlotNumber and IsSave change only after every field above has been
        // filled without error.
        IsSave = true;

    }

    public void SetUpNoData(int slotNumber)
    {
        m_useDataParent.SetActive(false);
        m_baseImage.sprite = m_noUseSlotOffImg;

        // As in SetUp, SlotNumber holds the zero-based slot; the label shows the one-based
        // number.
        SlotNumber = slotNumber;
        m_fileNumber.text = LocalizeManager.Instance.GetText(40003) + (slotNumber + 1).ToString();
        IsSave = false;
    }
}
