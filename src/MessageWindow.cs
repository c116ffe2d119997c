/*
 * Shows paged text with a typewriter effect. StartUp stores the messages and plays the open
 * animation; Update then moves through Open, Message and Close, and Reset returns the window to
 * NoUse when the close animation ends. In Message mode characters appear one at a time on a timer,
 * and holding B fills the page at once. A page breaks after m_lineMax line feeds, A turns the page
 * or moves to the next message, and PLUS closes the window at any moment.
 */
using GarraLix.Audio;
using GarraLix.CommonInput;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// メッセージウィンドウ
/// </summary>
public class MessageWindow : SingletonMonoBehaviour<MessageWindow>
{
#pragma warning disable IDE0044 // 読み取り専用修飾子を追加します
#pragma warning disable CS0414 // 値が割り当てられましたが、使用されていません
    private int OK_SE = 1;
#pragma warning restore CS0414 // 値が割り当てられましたが、使用されていません
#pragma warning restore IDE0044 // 読み取り専用修飾子を追加します

    /// <summary>
    /// Turns frame counts into seconds: m_escapementFrame 3 gives 3 / 60 = 0.05 s per character.
    /// </summary>
    private readonly float TARGET_FPS = 60.0f;

    [SerializeField]
    private Text m_textArea;
    [SerializeField]
    private ScaleAnimation m_startAnimation;
    [SerializeField]
    private ScaleAnimation m_endAnimation;

    [SerializeField]
    private GameObject m_nextButton;

    [SerializeField]
    private string m_nowMessage;

    /// <summary>
    /// All messages passed to StartUp; m_nowMessageNumber indexes the one on screen.
    /// </summary>
    private string[] m_stackMessage;
    /// <summary>
    /// Index of the next character of m_nowMessage to reveal.
    /// </summary>
    private int m_wordCount;

    [SerializeField]
    private int m_lineMax = 3;
    /// <summary>
    /// Character code of a line feed.
    /// </summary>
    private readonly int NEW_LINE_NUMBER = 10;

    /// <summary>
    /// True while a full page or the end of a message is shown and the window waits for A.
    /// </summary>
    private bool m_wait;

    private UpdateMode m_mode;
    private StringBuilder m_builder;
    private float m_frameCount;

    private float m_escapementFrame = 3.0f;

    private readonly int OPEN_SE = 73;
    private readonly int CLOSE_SE = 74;

    /// <summary>
    /// Line feeds on the current page; reset when the page turns.
    /// </summary>
    private int m_newLineCount;

    private int m_nowMessageNumber;

    /// <summary>
    /// 動作中か
    /// </summary>
    public bool IsUpdate
    {
        // True from StartUp until the close animation has finished and Reset has run.
        get
        {
            return ((m_mode != UpdateMode.NoUse));
        }
    }

    /// <summary>
    /// 使用開始
    /// </summary>
    public bool StartUp(string message)
    {
        // A second call while the window is open is refused, not queued.
        if (IsUpdate)
        {
            return false;
        }
        StartUp(new string[] { message });
        return true;
    }

    /// <summary>
    /// 使用開始
    /// </summary>
    public bool StartUp(string[] messages)
    {
        // messages needs at least one entry; the caller's array is kept and read as pages turn.
        if (IsUpdate)
        {
            return false;
        }

        m_nowMessageNumber = 0;
        m_nowMessage = messages[0];
        m_stackMessage = messages;
        m_mode = UpdateMode.Open;

        m_startAnimation.ManualStart();


        //SEを鳴らす
        AudioManager.Instance.PlaySe(OPEN_SE, false);



        return true;
    }

    // Use this for initialization
    private void Start()
    {
        // The builder must exist before Reset, which empties it.
        m_builder = new StringBuilder(1024);
        Reset();
    }

    // Update is called once per frame
    private void Update()
    {
        switch (m_mode)
        {
            case UpdateMode.NoUse:
                break;
            case UpdateMode.Open:
                // Text only starts once the open animation is done.
                if (m_startAnimation.IsEnd)
                {
                    m_mode = UpdateMode.Message;
                }
                break;
            case UpdateMode.Message:
                // メッセージ送りキャンセル処理
                if (InputManager.Instance.Just(ButtonType.PLUS))
                {
                    m_endAnimation.ManualStart();
                    m_mode = UpdateMode.Close;

                    //SEを鳴らす
                    AudioManager.Instance.PlaySe(CLOSE_SE, false);
                    break;
                }

                // Not waiting: reveal text, either all at once while B is held or one character
                // per tick.
                if (!m_wait)
                {
                    if (InputManager.Instance.Keep(ButtonType.B))
                    {
                        bool wait = false;
                        bool exit = false;

                        // Appends up to the line feed that completes the page, which is skipped
                        // rather than shown, or up to the end of the message, then shows the page
                        // and waits. With m_lineMax 3, a page holds three lines.
                        for (int i = m_wordCount; i < m_nowMessage.Length; i++)
                        {
                            int wordLogCacheId = m_nowMessage[m_wordCount];
                            if (wordLogCacheId == NEW_LINE_NUMBER)//改行
                            {
                                m_newLineCount++;
                                if (m_newLineCount >= m_lineMax)
                                {
                                    wait = true;
                                    exit = true;
                                }
                            }
                            if (!exit)
                            {
                                m_builder.Append(m_nowMessage[m_wordCount]);
                            }

                            m_wordCount++;
                            if (m_wordCount >= m_nowMessage.Length)
                            {
                                wait = true;
                            }
                            if (wait)
                            {
                                if (!m_nextButton.activeSelf)
                                {
                                    m_nextButton.SetActive(true);
                                }
                                m_textArea.text = m_builder.ToString();
                                m_wait = true;
                                m_frameCount = 0.0f;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // At most one character per frame, so at low frame rates the reveal runs
                        // slower than the timer.
                        m_frameCount += Time.deltaTime;
                        float waitFrame = m_escapementFrame;
                        if (m_frameCount >= waitFrame / TARGET_FPS)
                        {
                            bool exit = false;

                            //0は\0なので
                            //改行コードは10なので、
                            if (m_wordCount < m_nowMessage.Length)
                            {
                                // The character is appended before the line-feed check, so a
                                // page-ending line feed goes into the builder; the builder is
                                // emptied when the page turns.
                                int wordLogCacheId = m_nowMessage[m_wordCount];
                                m_builder.Append(m_nowMessage[m_wordCount]);
                                m_wordCount++;
                                if (wordLogCacheId == NEW_LINE_NUMBER)//改行
                                {
                                    m_newLineCount++;
                                    if (m_newLineCount >= m_lineMax)
                                    {
                                        if (!m_nextButton.activeSelf)
                                        {
                                            m_nextButton.SetActive(true);
                                        }
                                        exit = true;
                                    }
                                }
                            }
                            else
                            {
                                // Past the end of the message there is nothing left to show, so
                                // the window waits.
                                exit = true;
                            }

                            if (exit)
                            {
                                if (!m_nextButton.activeSelf)
                                {
                                    m_nextButton.SetActive(true);
                                }
                                m_wait = true;
                            }
                            else
                            {
                                m_textArea.text = m_builder.ToString();
                            }
                            // The timer restarts after every tick, whether or not a character was
                            // shown.
                            m_frameCount = 0.0f;
                        }
                    }
                }
                else
                {
                    // AabtnWaitPush
                    if (InputManager.Instance.Just(ButtonType.A))
                    {
                        // A turns the page: a message not yet at its end goes on from where the
                        // page stopped; at its end, past the last message the window closes, else
                        // the next message starts from its first character.
                        bool messageEnd = m_wordCount >= m_nowMessage.Length;
                        if (messageEnd)
                        {
                            m_nowMessageNumber++;
                        }
                        // 続きの文面が存在しない場合終了
                        if (m_nowMessageNumber >= m_stackMessage.Length)
                        {
                            m_endAnimation.ManualStart();
                            m_mode = UpdateMode.Close;

                            //SEを鳴らす
                            AudioManager.Instance.PlaySe(CLOSE_SE, false);
                        }
                        // 存在する場合
                        else
                        {
                            // Turning to a new page or message plays the confirm sound; closing
                            // plays the close sound instead.
                            AudioManager.Instance.PlaySe(OK_SE, false);
                            if (messageEnd)
                            {
                                m_nowMessage = m_stackMessage[m_nowMessageNumber];

                                m_wordCount = 0;
                            }
                        }
                        // Each page starts empty, so no text is carried over from the previous
                        // page.
                        m_nextButton.SetActive(false);
                        m_builder.Length = 0;
                        m_textArea.text = string.Empty;
                        m_wait = false;
                        m_newLineCount = 0;
                    }

                }
                break;
            case UpdateMode.Close:
                if (m_endAnimation.IsEnd)
                {
                    // Reset sets NoUse, so IsUpdate turns false and StartUp is accepted again.
                    Reset();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Besides clearing text and counters, it resets both scale animations and hides the next
    /// button before the next StartUp.
    /// </summary>
    private void Reset()
    {
        m_nowMessage = string.Empty;
        m_textArea.text = string.Empty;
        m_builder.Length = 0;
        m_mode = UpdateMode.NoUse;

        m_wordCount = 0;
        m_frameCount = 0.0f;
        m_wait = false;
        m_newLineCount = 0;

        m_startAnimation.ManualReset();
        m_endAnimation.ManualReset();

        m_nextButton.SetActive(false);
    }

    private enum UpdateMode
    {
        NoUse, Open, Message, Close,
    }
}
