/*
 * Door that opens and closes by squashing its door transform vertically, driven by an OpenMode
 * state machine. Open and Close either jump straight to the end state, or reset m_openDoorTimer
 * and enter NextOpen or NextClose. In the timed case DoorUpdate must then be called each frame to
 * advance the timer, animate the door and settle into Open or Close. Collision and the size and
 * bottom-position getters all work from m_enableArea's position and local scale.
 */
using GarraLix.Audio;
using UnityEngine;

public class GateAction : MonoBehaviour
{
    //ドア開閉モード
    public enum OpenMode
    {
        NextOpen = 0,
        NextClose,
        Open,
        Close,
    }

    #region static

    #endregion

    #region member

    OpenMode m_openMode = OpenMode.Close;

    [SerializeField]
    Transform m_enableArea = null;

    //ドア開閉
    [SerializeField]
    Transform m_door = null;
    [SerializeField]
    Vector3 m_openDoorVec = Vector3.zero;//開くドアベクトル
    [SerializeField]
    Timer m_openDoorTimer = null;

    /// <summary>
    /// Handle of the opening sound, or -1 when none is playing. It is kept so the sound can be
    /// stopped when the door finishes or is opened again.
    /// </summary>
    int m_openSe = -1;
    #endregion
    #region method
    #region interface

    public void Open(bool isImmendiately = false)
    {
        if (!isImmendiately)
        {
            m_openDoorTimer.reset();
            DoorAnimation(0f);
            m_openMode = OpenMode.NextOpen;
            // Stops a sound left from an earlier opening before starting a new one, so only one
            // handle is tracked.
            if (m_openSe != -1)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.StopSe(m_openSe);
            }
            m_openSe = SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SE_ID.ROOM_DOOR_IS_OPEN);
        }
        else
        {
            DoorAnimation(1f);
            m_openMode = OpenMode.Open;
        }
    }

    public void Close(bool isImmendiately = false)
    {
        if (!isImmendiately)
        {
            //閉じる
            m_openDoorTimer.reset();
            DoorAnimation(1f);
            m_openMode = OpenMode.NextClose;
        }
        else
        {
            DoorAnimation(0f);
            m_openMode = OpenMode.Close;
        }
    }


    /// <summary>
    /// ドア更新
    /// </summary>
    public void DoorUpdate()
    {
        //開く・閉じるならタイマーは更新しない
        if (m_openMode == OpenMode.Close || m_openMode == OpenMode.Open)
        {
            return;
        }
        if (m_openDoorTimer.isEnd())
        {
            return;
        }
        m_openDoorTimer.update();

        var normTime = m_openDoorTimer.getNormalizePosition();
        if (m_openMode == OpenMode.NextClose)
        {
            // Closing runs the same timer backwards, so DoorAnimation goes from 1 (open) to 0
            // (closed).
            normTime = 1.0f - normTime;
        }

        DoorAnimation(normTime);

        if (m_openDoorTimer.isEnd())
        {
            if (m_openMode == OpenMode.NextClose)
            {
                m_openMode = OpenMode.Close;
            }
            else if (m_openMode == OpenMode.NextOpen)
            {
                if(m_openSe!=-1)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.StopSe(m_openSe);
                    m_openSe = -1;
                }
                m_openMode = OpenMode.Open;
            }
        }

    }

    //ドア通過の判定用に現在の状態を教える
    public OpenMode GetOpenMode()
    {
        return m_openMode;
    }
    #endregion


    void DoorAnimation(float t)
    {
        //アニメーション
        m_door.localScale = new Vector3(1.0f, Mathf.Lerp(1.0f, 0.0f, t), 1.0f);
        // At t 0 the door is full height at y 0, and at t 1 it has zero height at y 1. For
        // example, t 0.5 gives scale 0.5 and y 0.5, since the door is raised by the height it
        // loses.
        m_door.localPosition = new Vector3(0.0f, 1.0f - m_door.localScale.y, 0.0f);
    }

    /// <summary>
    /// プレイヤーとの衝突判定
    /// </summary>
    /// <returns></returns>
    public bool Collision()
    {
        if (PlayerController.Instance == null)
        {
            return false;
        }
        // m_enableArea's world position is the rectangle's minimum corner, and its local scale is
        // the size.
        var thisRect = new Rect(m_enableArea.position, m_enableArea.localScale);
        if (PlayerController.Instance.CollisionRect(thisRect))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 扉の下端の座標取得
    /// </summary>
    /// <returns></returns>
    public Vector3 GetUnderPos()
    {
        var pos = gameObject.transform.position;
        // The point is half the area height below the gate's position, plus 0.05. For example,
        // height 2 at y 5 gives 4.05.
        return new Vector3(pos.x,pos.y-m_enableArea.localScale.y/2+0.05f,pos.z);
    }



    /// <summary>
    /// 扉の大きさの取得
    /// </summary>
    /// <returns></returns>
    public Vector3 GetGateSize()
    {
        return m_enableArea.localScale;
    }
    #endregion

}
