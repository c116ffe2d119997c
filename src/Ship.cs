/*
 * Moves the ship transform back and forth between a start and an end local position over one
 * looping timer, eased by an animation curve. It also keeps the player bit in the platform
 * effector's collider mask. update places the ship, and updateAlways rewinds the timer and, when
 * the player bit is missing, restores it after one second.
 */
using UnityEngine;

public class Ship : GimmickBase,IGimmickArrangement {
    //==============================================================
    //　↓ Public Input ↓
    //--------------------------------------------------------------

    //==============================================================
    //　↓ Function ↓
    //--------------------------------------------------------------
	private void Start() {
		m_oneLoopTimer.reset();
		m_playerColliderMask = LayerMask.GetMask(new []{"Player"});
	}
	public override void update() {
        transPos();
    }

    public override void updateAlways() {
        // ギミック変身中は処理を行わない
        if (WallMimicry) {
            return;
        }
        if(m_oneLoopTimer.update()) {
            m_oneLoopTimer.reset();
        }
        
        // The second count runs only while the player bit is cleared, and it restarts from 0 after
        // each restore.
        if((m_platformEffector2D.colliderMask & m_playerColliderMask) != m_playerColliderMask){
            m_second += Time.deltaTime;
            if (m_second >= 1f)
            {
                m_second = 0f;
                m_platformEffector2D.colliderMask |= m_playerColliderMask;
            }
        }
    }

    void transPos() {
        float pos = m_oneLoopTimer.getNormalizePosition();
		// The normalized loop is doubled: the first half goes from start to end and the second
		// half comes back. For example, 0.75 gives p 1.5 and curve input 0.5 on the return leg.
		float p = pos * 2;
		if(p <= 1)
		{
			float t = m_animSpeed.Evaluate(p);
			m_ship.localPosition = new Vector3(Mathf.Lerp(m_posStart.x,m_posEnd.x,t),Mathf.Lerp(m_posStart.y,m_posEnd.y,t),Mathf.Lerp(m_posStart.z,m_posEnd.z,t));
		}
		else
		{
			float t = m_animSpeed.Evaluate(p - 1);
			m_ship.localPosition =  new Vector3(Mathf.Lerp(m_posEnd.x,m_posStart.x,t),Mathf.Lerp(m_posEnd.y,m_posStart.y,t),Mathf.Lerp(m_posEnd.z,m_posStart.z,t));
		}
    }

    //--------------------------------------------------------------
    // 初期位置設定
    public void SetUp(BaseData.GimmickArrangementData param) {

        Vector3 pos = base.transform.position;
        // The end is stored as fParam[0], fParam[1] minus this object's position, so its z offset
        // is 0; fParam[2] is the loop length passed to Timer.create.
        m_posEnd = new Vector3(param.m_fParam[0], param.m_fParam[1], pos.z) - pos;
        m_oneLoopTimer = Timer.create(param.m_fParam[2], true);

    }

	//==============================================================
	//　↓ Private Variable ↓
	//--------------------------------------------------------------
    [SerializeField] private Transform m_ship;
    [SerializeField] private Vector3 m_posStart;
    [SerializeField] private Vector3 m_posEnd;
    [SerializeField] private Timer m_oneLoopTimer;
	[SerializeField] private AnimationCurve m_animSpeed;
	[SerializeField] private PlatformEffector2D m_platformEffector2D;
	private int m_playerColliderMask;
    private float m_second;
    
}
