/*
 * Turns an eye transform toward the player within set limits and animates it closing and opening.
 * Each external update call either blends from the default angle to the closed angle while Close
 * is true, or blends back to the default angle over about one second. Following the player resumes
 * only after reopening finishes.
 */
using GarraLix;
using UnityEngine;
using Attak;

public class Eyes : MonoBehaviour
{
    Transform m_transform;

    [SerializeField]
    Transform m_lockTarget;

    /// <summary>
    /// デフォ 目の位置
    /// </summary>
    [SerializeField]
    Vector3 m_defo;
    [SerializeField]
    Vector3 m_defoAngle;

    Vector3 m_closeAngle;
    [SerializeField]
    Vector3 m_closeAngleX;

    /// <summary>
    ///  右の視界の距離　左の視界の距離
    /// </summary>
    [SerializeField]
    float[] m_dis;

    bool m_isClose;
    /// <summary>
    /// Setting Close restarts the one-second blend in the chosen direction.
    /// </summary>
    public bool Close { set { m_isClose = value; m_coutTime = 0; } }
    bool m_isChase;
    float m_coutTime;


	// Use this for initialization
	void Start () 
	{
        m_transform = transform;
        // The inspector values for m_defo and m_defoAngle are overwritten by the transform's local
        // angles at Start.
        m_defoAngle = m_defo=transform.localEulerAngles;
        // Starting at 1 means no blend runs until Close is set.
        m_coutTime = 1f;
        m_closeAngle = m_defoAngle = m_defo;
        // The closed angle is the default angle offset by m_closeAngleX.
        m_closeAngle += m_closeAngleX;

        m_isChase =true;
        m_isClose = false;
	}

	// Update is called once per frame
	 public void update () 
	{
        if (m_transform == null)
        {
            // Until Start has run, m_transform is null and update does nothing.
            return;
        }
        
       
        if (m_isClose)
        {
            CloseUpdate();
            
           
        }
        else
        {
            OpenUpdate();
        }

        // Following the player is skipped while closing, and while reopening is still under way.
        if (!m_isChase || m_isClose)
        {
            return;
        }
        if (PlayerController.Instance == null)
        {
            return;
        }
        Vector3 pos =  PlayerController.Instance.PlayerCenterPos;

        
        //自分との距離
        pos.x = Mathf.Clamp(pos.x, m_transform.position.x - m_dis[0], m_transform.position.x + m_dis[1]);
                      
        //自分との距離
        pos.y = Mathf.Clamp(pos.y, m_transform.position.y - 1f, m_transform.position.y +1f );
        // The look point sits 9 units toward -z from the eye.
        pos.z = m_transform.position.z - 9.0f;
        m_transform.LookAt(pos);
     

        Vector3 angle = m_transform.localEulerAngles;
        // Maps angles into the range -180 to 180 so clamping around the default works. For
        // example, 350 becomes -10.
        angle.x = angle.x > 180? angle.x -360 : angle.x;
        angle.y = angle.y > 180 ? angle.y - 360 : angle.y;
        angle.z = angle.z > 180 ? angle.z - 360 : angle.z;


        float defoX = m_defo.x > 180 ? m_defo.x - 360 : m_defo.x;
        float defoZ = m_defo.z > 180 ? m_defo.z - 360 : m_defo.z;
        // Keeps x and z within 20 degrees of the default, while y is left free. With a default of
        // 0, an x of 300 becomes -60 and is clamped to -20.
        angle.x = Mathf.Clamp(angle.x, defoX - 20.0f, defoX + 20.0f);
        angle.z = Mathf.Clamp(angle.z, defoZ - 20.0f, defoZ + 20.0f);
        
        // Converts back to the range 0 to 360 before assigning.
        angle.x = angle.x < 0 ? angle.x + 360: angle.x;
        angle.y = angle.y < 0 ? angle.y + 360 : angle.y;
        angle.z = angle.z < 0 ? angle.z + 360 : angle.z;

        m_transform.localEulerAngles = angle;

    }

    /// <summary>
    /// 閉じる
    /// </summary>
    void CloseUpdate()
    {
        m_isChase = false;
        if (m_coutTime < 1f)
        {
            m_coutTime += Time.deltaTime;
            // The elapsed seconds act as the blend factor, and Lerp clamps it at 1.
            m_transform.localEulerAngles = Vector3.Lerp(m_defo, m_closeAngle, m_coutTime);
        }
    }
    /// <summary>
    /// 開く
    /// </summary>
    void OpenUpdate()
    {
        if (m_coutTime < 1f)
        {
            m_coutTime += Time.deltaTime;
            m_transform.localEulerAngles = Vector3.Lerp(m_closeAngle, m_defo, m_coutTime);
        }else{

            // 追いかける
            m_isChase = true;
        }
    }
}
