/*
 * Raises and lowers a platform sprite and fades its colour, interpolating each frame with unscaled
 * time. Appear, Hide and ChangeColor all use one timer and one m_updateMode, so starting any of
 * them replaces whichever change is in progress. A duration of 0 applies the result at once. SetUp
 * records the centre position and sprite height that Appear and Hide move between, so it must run
 * before either is called.
 */
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// 台座
/// </summary>
public class Pedestal : GimmickBase, IGimmickArrangement
{
    /// <summary>
    /// 変化モード
    /// </summary>
    public enum UpdateMode
    {
        No,
        Color,
        Transform,
    }
    /// <summary>
    /// 台座実行モード
    /// </summary>
    public enum TransformMode
    {
        Appear,
        Hide,
    }

    [SerializeField] private SpriteRenderer m_spriteRenderer = null;
    [SerializeField] private Transform m_transform = null;
    /// <summary>
    /// Last movement requested, kept while a colour change runs; IsAppear and IsHide combine it
    /// with m_updateMode.
    /// </summary>
    private TransformMode m_actionMode = TransformMode.Hide;

    private float m_height;
    private Vector3 m_centerPos;
    private UpdateMode m_updateMode;
    private float m_targetSec;
    private float m_nowSec;
    private Color m_startColor;
    private Color m_endColor;
    private Vector3 m_startPos;
    private Vector3 m_endPos;
    private Vector3 m_changePos;

    void Update()
    {
        if(m_updateMode != UpdateMode.No)
        {
            // Unscaled time keeps the change running while Time.timeScale is 0.
            m_nowSec += Time.unscaledDeltaTime;
            // Progress fraction from 0 to 1. Example: after 2.5 s of a 5 s change it is 0.5, so
            // the transform is halfway along m_changePos.
            float pos = Mathf.Clamp(m_nowSec / m_targetSec, 0, 1);
            if(m_updateMode == UpdateMode.Color)
            {
                float r = m_startColor.r + ((m_endColor.r - m_startColor.r) * pos);
                float g = m_startColor.g + ((m_endColor.g - m_startColor.g) * pos);
                float b = m_startColor.b + ((m_endColor.b - m_startColor.b) * pos);
                float a = m_startColor.a + ((m_endColor.a - m_startColor.a) * pos);
                Color col = new Color(r, g, b, a);
                m_spriteRenderer.color = col;
            }
            else if(m_updateMode == UpdateMode.Transform)
            {
                m_transform.position = m_startPos + (m_changePos * pos);
            }
            if(pos >= 1)
            {
                // A fully transparent pedestal is also snapped to its hidden position when a
                // change ends.
                if(m_spriteRenderer.color.a <= 0)
                {
                    Hide(0);
                }
                m_updateMode = UpdateMode.No;
            }
        }
    }

    public void SetUp(BaseData.GimmickArrangementData param)
    {
        m_height = m_spriteRenderer.size.y;
        m_centerPos = m_transform.position;
        // Hide(0) moves the transform one sprite height below centre at once; Appear(0) puts it
        // straight back when m_sParam[0] is 1.
        Hide(0);
        if( param.m_sParam.Length >= 1 && param.m_sParam[0] == 1 )
        {
            Appear(0);
        }
    }

    public override void reset()
    {
        Hide(0);
        //再接敵開始時に決められた色に戻す
        ChangeColor( Color.white, Color.white, 0 );
    }

    public void Appear(float sec = 5)
    {
        // Starts one sprite height below centre and rises to the centre recorded in SetUp.
        m_startPos = new Vector3(m_centerPos.x, m_centerPos.y - m_height, m_centerPos.z);
        m_endPos = m_centerPos;

        m_targetSec = sec;
        m_nowSec = 0;

        m_changePos = m_endPos - m_startPos;
        m_updateMode = UpdateMode.Transform;
        m_actionMode = TransformMode.Appear;
        // Zero skips interpolation, which also keeps Update from dividing by a zero m_targetSec.
        if (sec == 0)
        {
            m_transform.position = m_endPos;
            m_updateMode = UpdateMode.No;
        }
    }

    public void Hide(float sec = 5)
    {
        m_startPos = m_centerPos;
        m_endPos = new Vector3(m_startPos.x, m_startPos.y - m_height, m_startPos.z);

        m_targetSec = sec;
        m_nowSec = 0;

        m_actionMode = TransformMode.Hide;

        m_changePos = m_endPos - m_startPos;
        m_updateMode = UpdateMode.Transform;
        if (sec == 0)
        {
            m_transform.position = m_endPos;
            m_updateMode = UpdateMode.No;
        }

    }

    public void ChangeColor(Color start , Color target, float sec = 5)
    {
        m_startColor = start;
        m_endColor = target;

        m_targetSec = sec;
        m_nowSec = 0;
        
        m_updateMode = UpdateMode.Color;
        if (sec == 0)
        {
            m_spriteRenderer.color = target;
            m_updateMode = UpdateMode.No;
        }
    }

    public bool IsAppear()
    {
        // True only after an appear movement has fully finished and no colour change is still
        // running.
        return m_actionMode == TransformMode.Appear && m_updateMode == UpdateMode.No;
    }

    public bool IsHide()
    {
        return m_actionMode == TransformMode.Hide && m_updateMode == UpdateMode.No;
    }

    public bool IsExtinction()
    {
        // Both a transparent colour and no running change are required.
        return m_spriteRenderer.color.a <= 0 && m_updateMode == UpdateMode.No;
    }
}
