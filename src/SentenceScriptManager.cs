/*
 * Plays a scripted sequence of sentences over two background images, filling up to twelve Text
 * rows per page. Init loads the script through SentenceManager, builds the rows and calls SetUp,
 * which reads entries from m_startId onward, applies performance and background switches and fills
 * rows until the page is full or the script ends. TextPerformance must then run once per frame:
 * BackGroundFade advances image fades and releases the text, then TextFade fades each page in,
 * holds, fades out and asks SetUp for the next page, or TextScroll moves rows upward and loads
 * more as the last row rises.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GarraLix;

public class SentenceScriptManager : SingletonMonoBehaviour<SentenceScriptManager>
{
    private const float TextShowWaitTime = 5.0f;			//テキストを表示しっぱなしにしておく時間
    private const float TextHideWaitTime = 1.0f;			//次の文字が切り替わる前に、文字を消してからの時間
    private const int TextLineMaxNum = 12;					//テキストの最大行数（文字が大きい場合は行数が減ります）
    /// <summary>
    /// Vertical spacing between rows: after Init, row i sits at y = -60 * i.
    /// </summary>
    private const int TextLengthWidth = 60;

    [SerializeField]
    private GameObject m_parentObj;
    [SerializeField]
    private List<Image> m_imageObjs;
    [SerializeField]
    private List<Sprite> m_texs;

    /// <summary>
    /// One Text object per row; Init fills it with the template child named "Text" plus eleven
    /// clones, and later scroll pages append more.
    /// </summary>
    List<GameObject> m_textObjs = new List<GameObject>();

    private int m_mode;

    /// <summary>
    /// Rows filled on the current page, which is also the index of the next row to write; reaching
    /// TextLineMaxNum completes the page.
    /// </summary>
    private int m_loadCount = 0;
    /// <summary>
    /// ID of the first entry of the next page; the value 9999 is the end marker that makes SetUp
    /// set m_end and return.
    /// </summary>
    private int m_startId = 1;
    /// <summary>
    /// Pages loaded so far; zero tells scroll mode to reuse the rows built in Init instead of
    /// cloning new ones.
    /// </summary>
    private int m_pageCount = 0;

    /// <summary>
    /// Each image's fade step: 1 starts it, 2 waits for it to finish, 3 is done; BackGroundFade
    /// does nothing for 0 or 3.
    /// </summary>
    private byte m_firstImageShowMode;
    private byte m_secondImageShowMode;
    /// <summary>
    /// Text fade step read by TextFade: 1 fades, 2 holds, 3 chooses fade-out or next page, and 0
    /// waits until SetUp or BackGroundFade sets 1.
    /// </summary>
    private byte m_textShowMode;

    [SerializeField]
    private float m_duration = 0;
    [SerializeField]
    private float m_startDelay;
    private  float m_durationTimer = 0;
    private float m_delayTimer = 0;

    [SerializeField]
    private float m_startAlpha = 0;
    private Color m_tempColor = Color.white;
    [SerializeField]
    private float m_endAlpha = 1;

    private bool m_end = false;
    
    enum TextPerformanceType
    {
        Fade,
        Scroll,
    }

    /// <summary>
    /// Current performance; a "pt#0" entry selects Fade and "pt#1" selects Scroll, and the choice
    /// carries over into later pages.
    /// </summary>
    TextPerformanceType m_tpt = TextPerformanceType.Fade;

    public bool isEnd()
    {
        return m_end;
    }


    /// <summary>
    /// Must run before TextPerformance, and the rows must exist before SetUp because SetUp writes
    /// into m_textObjs. Both images start fully transparent and every row starts empty and
    /// transparent.
    /// </summary>
    public void Init(byte loadBDType, byte endType)
    {
        SentenceManager.Load(loadBDType, endType);
        for (int i = 0; i < m_imageObjs.Count; ++i)
        {
            m_imageObjs[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        m_textObjs.Clear();
        for (int i = 0; i < TextLineMaxNum; i++)
        {
            if (i == 0)
            {
                var text = m_parentObj.transform.Find("Text").gameObject;
                text.GetComponent<Text>().text = string.Empty;
                text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                text.transform.localPosition = new Vector3(3.0f, 0, 0);
                m_textObjs.Add(text);
            }
            else
            {
                // Clones of the template row, parented under m_parentObj and stacked
                // TextLengthWidth apart; row 3, for example, sits at y = -180.
                var textObj = GameObject.Instantiate<Transform>(m_parentObj.transform.Find("Text"), m_parentObj.transform).gameObject;
                textObj.GetComponent<Text>().text = string.Empty;
                textObj.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                textObj.transform.localPosition = new Vector3(3.0f, -(TextLengthWidth * i), 0);
                m_textObjs.Add(textObj);
            }
        }

        SetUp();
        m_mode = 1;
    }

    private void SetUp()
    {
        // The end marker was stored by the previous page, so this call only reports the end.
        if(m_startId == 9999)
        {
            m_end = true;
            return;
        }
        // Which images this page changes: 0 none, 1 image 0 only, 2 image 1 only, 3 both.
        // idExCount walks entry IDs from m_startId.
        byte backGroundMode = 0;
        int idExCount = m_startId;
        if (SentenceManager.Instance != null)
        {
            while (true)
            {
                //指定の行数分の文章を取得
                if (m_loadCount >= TextLineMaxNum)
                {
                    // Page complete: save where the next page starts and prepare a one-second fade
                    // from alpha 0 to 1 for TextFade.
                    m_loadCount = 0;
                    m_startId = idExCount;
                    m_startAlpha = 0;
                    m_endAlpha = 1;
                    m_duration = 1;
                    m_durationTimer = m_duration;
                    m_tempColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    // The page is shown only after its backgrounds: text starts right away with no
                    // image change, or once the changed images finish fading.
                    if (backGroundMode == 0)
                    {
                        m_textShowMode = 1;
                    }
                    else if (backGroundMode == 1)
                    {
                        m_firstImageShowMode = 1;
                    }
                    else if (backGroundMode == 2)
                    {
                        m_secondImageShowMode = 1;
                    }
                    else if(backGroundMode == 3)
                    {
                        m_firstImageShowMode = m_secondImageShowMode = 1;
                    }
                    break;
                }
                //次の文章を取得
                string text = SentenceManager.Instance.GetText(idExCount, "end");
                if (text == "end")
                {
                    // A returned "end" marks the end of the script. In Fade mode a partial page is
                    // still shown: unused rows are cleared, the cursor is set to the 9999 marker
                    // and the row count is forced to full. The next pass then finishes the page,
                    // and the following SetUp ends the script. An empty page, or Scroll mode, ends
                    // at once.
                    if (m_tpt == TextPerformanceType.Fade && m_loadCount > 0)
                    {
                        for (int i = m_loadCount; i < m_textObjs.Count; i++)
                        {
                            m_textObjs[i].GetComponent<Text>().text = string.Empty;
                        }
                        idExCount = 9999;
                        m_loadCount = TextLineMaxNum;
                        continue;
                    }
                    m_startId = 9999;
                    m_end = true;
                    break;
                }

                // Entries are '#'-separated: the first field selects a control command or, for
                // text rows, the alignment.
                var str = text.Split('#');

                ///パフォーマンスを切り替える
                if (str[0] == "pt")
                {
                    if (str[1] == "0")
                    {
                        m_tpt = TextPerformanceType.Fade;
                    }
                    else if (str[1] == "1")
                    {
                        m_tpt = TextPerformanceType.Scroll;
                    }
                    idExCount++;
                    continue;
                }

                // A "bg#<name>#<slot>" entry fades a matching sprite into image 0 when the slot is
                // "0" and into image 1 otherwise. It also fades out the other image if that image
                // still holds a sprite.
                if (str[0] == "bg")
                {
                    for (int i = 0; i < m_texs.Count; i++)
                    {
                        string result = string.Empty;
                        // A nonzero last digit selects a variant: the first three characters plus
                        // "2" when m_sex is 1, else "1", then "_" and the colour type. For
                        // example, "img3" with m_sex 1 and colour type 0 becomes "img2_0". A last
                        // digit of 0 uses the name as given.
                        if (int.Parse(str[1].Substring(str[1].Length - 1)) > 0)
                        {
                            if (SaveData.m_playSaveData.m_sex == 1)
                            {
                                result = str[1].Substring(0, 3) + "2";
                            }
                            else
                            {
                                result = str[1].Substring(0, 3) + "1";
                            }

                            result += "_" + SaveData.m_playSaveData.m_colorType;
                        }
                        else
                        {
                            result = str[1].ToString();
                        }


                        if (m_texs[i].name == result)
                        {
                            ///i = 0が前面
                            if (str[2] == "0")
                            {
                                m_imageObjs[0].sprite = m_texs[i];
                                m_imageObjs[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                                m_imageObjs[0].GetComponent<SingleAlphaImage>().SetParam(0.0f, 1.0f, 2.0f, 0.0f);
                                backGroundMode = 1;
                                // A remaining sprite means BackGroundFade has not cleared that
                                // image after a fade to transparent, so it is faded out while the
                                // new one fades in.
                                if (m_imageObjs[1].sprite != null)
                                {
                                    m_imageObjs[1].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                                    m_imageObjs[1].GetComponent<SingleAlphaImage>().SetParam(1.0f, 0.0f, 2.0f, 0.0f);
                                    backGroundMode = 3;
                                }
                            }
                            else
                            {
                                m_imageObjs[1].sprite = m_texs[i];
                                m_imageObjs[1].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                                m_imageObjs[1].GetComponent<SingleAlphaImage>().SetParam(0.0f, 1.0f, 2.0f, 0.0f);

                                backGroundMode = 2;
                                if (m_imageObjs[0].sprite != null)
                                {
                                    m_imageObjs[0].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                                    m_imageObjs[0].GetComponent<SingleAlphaImage>().SetParam(1.0f, 0.0f, 2.0f, 0.0f);
                                    backGroundMode = 3;
                                }
                            }

                            // Only the first sprite with a matching name is used; with no match
                            // the backgrounds stay unchanged.
                            break;
                        }
                    }

                }
                else
                {
                    if (m_tpt == TextPerformanceType.Fade)
                    {
                        // When the text before the first '%' is "sc", the field after it must be a
                        // number n that sets both the row height and the maximum font size;
                        // "sc%40" gives 40. Other rows get height 60 and maximum size 50.
                        if (text.Split('%')[0] == "sc")
                        {
                            var sizeDelta = m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta;
                            m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, float.Parse(text.Split('%')[1]));
                            m_textObjs[m_loadCount].GetComponent<Text>().resizeTextMaxSize = int.Parse(text.Split('%')[1]);
                        }
                        else
                        {
                            var sizeDelta = m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta;
                            m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, 60);
                            m_textObjs[m_loadCount].GetComponent<Text>().resizeTextMaxSize = 50;
                        }

                        // When the first field contains "ce", only the second '#' field is shown,
                        // centred; otherwise the whole entry is shown left-aligned.
                        if (str[0].Contains("ce"))
                        {
                            m_textObjs[m_loadCount].GetComponent<Text>().text = str[1];
                            m_textObjs[m_loadCount].GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                        }
                        else
                        {
                            m_textObjs[m_loadCount].GetComponent<Text>().text = text;
                            m_textObjs[m_loadCount].GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                        }
                    }
                    else if (m_tpt == TextPerformanceType.Scroll)
                    {
                        // The first scroll page reuses the Init rows, made opaque and moved down:
                        // row i starts at y = -(720 + 60 * i).
                        if (m_pageCount == 0)
                        {
                            if (text.Split('%')[0] == "sc")
                            {
                                var sizeDelta = m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta;
                                m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, float.Parse(text.Split('%')[1]));
                                m_textObjs[m_loadCount].GetComponent<Text>().resizeTextMaxSize = int.Parse(text.Split('%')[1]);
                            }
                            else
                            {
                                var sizeDelta = m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta;
                                m_textObjs[m_loadCount].GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, 60);
                                m_textObjs[m_loadCount].GetComponent<Text>().resizeTextMaxSize = 50;
                            }

                            if (str[0].Contains("ce"))
                            {
                                m_textObjs[m_loadCount].GetComponent<Text>().text = str[1];
                                m_textObjs[m_loadCount].GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                            }
                            else
                            {
                                m_textObjs[m_loadCount].GetComponent<Text>().text = text;
                                m_textObjs[m_loadCount].GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                            }

                            m_textObjs[m_loadCount].GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                            m_textObjs[m_loadCount].GetComponent<Text>().transform.localPosition = new Vector3(3.0f,  -((720+ (TextLengthWidth * m_loadCount))), 0);
                        }
                        else
                        {
                            // Later scroll pages clone the template instead, since the earlier
                            // rows stay in the list and keep scrolling. The first new row starts
                            // at y = -720, one row spacing below the -660 where the previous last
                            // row stood when TextScroll called SetUp.
                            var obj = GameObject.Instantiate<Transform>(m_parentObj.transform.Find("Text"), m_parentObj.transform).gameObject;

                            if (text.Split('%')[0] == "sc")
                            {
                                var sizeDelta = obj.GetComponent<Text>().rectTransform.sizeDelta;
                                obj.GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, float.Parse(text.Split('%')[1]));
                                obj.GetComponent<Text>().resizeTextMaxSize = int.Parse(text.Split('%')[1]);
                            }
                            else
                            {
                                var sizeDelta = obj.GetComponent<Text>().rectTransform.sizeDelta;
                                obj.GetComponent<Text>().rectTransform.sizeDelta = new Vector2(sizeDelta.x, 60);
                                obj.GetComponent<Text>().resizeTextMaxSize = 50;
                            }

                            if (str[0].Contains("ce"))
                            {
                                obj.GetComponent<Text>().text = str[1];
                                obj.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                            }
                            else
                            {
                                obj.GetComponent<Text>().text = text;
                                obj.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                            }
                            obj.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

                            obj.transform.localPosition = new Vector3(3.0f, -(720  + TextLengthWidth * m_loadCount), 0);
                                
                            m_textObjs.Add(obj);
                        }

                    }
                    // Only text rows use up a row; "bg" entries fall through to the cursor step,
                    // and "pt" entries advance the cursor themselves.
                    m_loadCount++;

                }
                idExCount++;
            }
            // Counted after every call that had a SentenceManager, including one that ended the
            // script.
            m_pageCount++;
        }
        else
        {
            // Without a loaded SentenceManager there is nothing to show, so the sequence is
            // reported as finished.
            m_end = true;
        }
    }

    /// <summary>
    /// Background fades advance first, so a step that releases the text lets TextFade start in the
    /// same frame.
    /// </summary>
    public void TextPerformance()
    {
        SingletonMonoBehaviour<SentenceScriptManager>.Instance.BackGroundFade();
        switch (m_tpt)
        {
            case TextPerformanceType.Fade:
                TextFade();
                break;
            case TextPerformanceType.Scroll:
                TextScroll();
                break;

        }

    }

    private void BackGroundFade()
    {
        if (m_firstImageShowMode == 1)
        {
            m_imageObjs[0].GetComponent<SingleAlphaImage>().Play();

            m_firstImageShowMode = 2;
        }
        else if (m_firstImageShowMode == 2)
        {
            // When its fade ends, the image is stopped and the text is released. If the image
            // ended transparent, its sprite is dropped so SetUp will not fade it out again.
            if (m_imageObjs[0].GetComponent<SingleAlphaImage>().isEnd())
            {
                m_firstImageShowMode = 3;
                m_imageObjs[0].GetComponent<SingleAlphaImage>().Stop();
                if (m_imageObjs[0].color.a <= 0)
                {
                    m_imageObjs[0].sprite = null;
                }
                m_textShowMode = 1;

            }
        }

        if (m_secondImageShowMode == 1)
        {
            m_imageObjs[1].GetComponent<SingleAlphaImage>().Play();
            m_secondImageShowMode = 2;
        }
        else if (m_secondImageShowMode == 2)
        {
            if (m_imageObjs[1].GetComponent<SingleAlphaImage>().isEnd())
            {
                m_secondImageShowMode = 3;
                m_imageObjs[1].GetComponent<SingleAlphaImage>().Stop();
                // Image 1 releases the text only when image 0 is not still fading, so when both
                // change the text waits for image 0; image 0 is checked first within a frame.
                if (m_firstImageShowMode != 2)
                {
                    m_textShowMode = 1;
                }

                if (m_imageObjs[1].color.a <= 0)
                {
                    m_imageObjs[1].sprite = null;
                }
            }
        }
    }


    /// <summary>
    /// 文字のフェード
    /// </summary>
    private void TextFade()
    {
        if (m_textShowMode == 1)
        {
            if(m_delayTimer>0)
            {
                m_delayTimer -= Time.deltaTime;
                return;
            }

            m_durationTimer -= Time.deltaTime;
            // Mathf.Lerp clamps the rate to 0..1, so once the timer passes zero the alpha lands
            // exactly on m_endAlpha and the equality below holds. On a one-second fade-in, 0.25 s
            // in gives rate 0.25 and alpha 0.25.
            float rate = 1 - (m_durationTimer / m_duration);
            m_tempColor.a = Mathf.Lerp(m_startAlpha, m_endAlpha, rate);
            for (int i = 0; i < m_textObjs.Count; ++i)
            {
                m_textObjs[i].GetComponent<Text>().color = m_tempColor;
            }

            var endAlpha = m_endAlpha;
            if (m_tempColor.a == endAlpha)
            {
                m_textShowMode = 2;
                // A page that faded in is held for TextShowWaitTime; after a fade-out the pause is
                // TextHideWaitTime before the next page.
                m_delayTimer = m_tempColor.a >= 1.0f ? TextShowWaitTime : TextHideWaitTime;
            }
        }
        else if (m_textShowMode == 2)
        {
            if (m_delayTimer>0)
            {
                m_delayTimer -= Time.deltaTime;
                return;
            }
            m_textShowMode = 3;
        }
        else if (m_textShowMode == 3)
        {
            // Zero parks the text until SetUp or BackGroundFade sets 1 again, so a page that swaps
            // backgrounds waits for the images.
            m_textShowMode = 0;

            // A visible page is faded out next, over one second from alpha 1 to 0; a hidden one
            // has finished, so the next page is loaded.
            if (m_tempColor.a >= 1.0f)
            {
                m_textShowMode = 1;
                m_startAlpha = 1.0f;
                m_endAlpha = 0.0f;
                m_duration = 1;
                m_durationTimer = m_duration;
            }
            else
            {
                SetUp();
            }
        }
    }

    /// <summary>
    /// 文章のスクロール
    /// </summary>
    private void TextScroll()
    {
        if (m_textObjs == null)
        {
            return;
        }
        if (m_textObjs.Count == 0)
        {
            return;
        }

        if (m_delayTimer > 0)
        {
            m_delayTimer -= Time.deltaTime;
            return;
        }

            // Moves every row up one unit per call, so the speed follows the frame rate rather
            // than Time.deltaTime.
            for (int i = 0; i < m_textObjs.Count; ++i)
            {
                m_textObjs[i].transform.localPosition = new Vector3(m_textObjs[i].transform.localPosition.x, m_textObjs[i].transform.localPosition.y + 1, m_textObjs[i].transform.localPosition.z);
            }

            // Loads the next page once the last row reaches y = -660. The last row of a full first
            // page starts at -1380 and gets there after 720 calls. After the script ends, SetUp
            // only reports the end again.
            if (m_textObjs[m_textObjs.Count-1].transform.localPosition.y >= -660f)
            {
                SetUp();
            }
    }

    /// <summary>
    /// Disables both images and deactivates the parent that holds all rows.
    /// </summary>
    public void Hide()
    {
        m_imageObjs[0].enabled = false;
        m_imageObjs[1].enabled = false;
        m_parentObj.SetActive(false);
    }
}
