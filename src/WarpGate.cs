/*
 * A two-gate warp gimmick. updateAlways polls each gate, shows an up-button hint while the player
 * touches an open gate, and starts Warp when up is held. Warp freezes the player and managers,
 * then runs a fade whose first callback moves the player to the other gate with the stored facing
 * and whose second callback unfreezes everything. SetUp reads the arrangement parameters: the
 * condition, both facings and the second gate's local position.
 */
using GarraLix.Audio;
using UnityEngine;
using GarraLix.CommonInput;
using GarraLix.Scene;

/// <summary>
/// ワープゲート
/// </summary>
public class WarpGate : GimmickBase, IGimmickArrangement {

	/// <summary>
	/// ワープ条件
	/// </summary>
	public enum Conditions : short {
		/// <summary>
		/// 双方向可
		/// </summary>
		UnConditional,
		
		/// <summary>
		/// 一方通行
		/// </summary>
		OneWay,
	}

	/// <summary>
	/// Set by SetUp from the first short parameter.
	/// </summary>
	Conditions m_conditions;
	public Conditions Conditons { get { return m_conditions; } }
	[SerializeField]
	GateAction[] m_gate;
	/// <summary>
	/// True from the start of a warp until the fade's end callback; it blocks updateAlways.
	/// </summary>
	bool m_isWarp = false;
	/// <summary>
	/// Whether the button hint is currently shown.
	/// </summary>
	bool m_inArea = false;
	private int GATE_IN_SE = 69;
	private int GATE_WARP_SE = 70;
	
    /// <summary>
    /// Facing per gate, -1 or 1, applied to the player on arrival.
    /// </summary>
    float[] m_directions = new float[2];

    // ゲーム開始と同時に実行
    void Start () {
        IsUpdateOutBossRoom = true;
	}
    // Update is called once per frame
    public override void updateAlways () {
		// Set when the player touches any gate during this call.
		bool check = false;
		if (m_isWarp == true) {
			return;
		}
		for(int i = 0; i < m_gate.Length; i++){
			var item = m_gate[i];
			// Each door is animated before its open state is read.
			item.DoorUpdate();
			var mode = item.GetOpenMode();
			if (item.Collision () == true && !m_isWarp) {
				check = true;
				if (mode == GateAction.OpenMode.Open) {
					if (m_inArea == false) {
						ButtonHelp.Create (ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, gameObject.GetInstanceID());
						m_inArea = true;
					}
					// Requires near-full up input, a living player, no wall-scratch playing, no
					// event and no magic animation.
					if (InputManager.Instance.GetVerticalPow() >= 0.98f) {
						if((!PlayerController.Instance.isDead())&&
						   !GimmickManager.Instance.WallScratchsAllPlayCheck()&&
						   !EventManager.Instance.IsEvent &&
						   !PlayerController.Instance.IsNowMagicalAnimation()){
							AudioManager.Instance.PlaySe(GATE_IN_SE);
							AudioManager.Instance.PlaySe(GATE_WARP_SE);
							Warp(i);
						}
					}
				}
			}
		}

		// The hint is removed once the player touches no gate.
		if(check == false&&m_inArea == true){
			m_inArea = false;
			ButtonHelp.Delete (gameObject.GetInstanceID());
		}
        return;
	}

	void Warp(int index){
		m_isWarp = true;
		PlayerController.Instance.stop ();
		GimmickManager.Instance.IsStop = true;
		EnemyManager.Instance.IsStop = true;
		EffectManager.Instance.IsStop = true;
		BulletManager.Instance.IsStop = true;
		bool fade = GarraLix.Fade.Instance.PlayAuto (() => {
			// The destination is the other gate: index 0 goes to 1 and any other index goes to 0.
			int warpNum = index == 0?1:0;
			m_inArea = false;
			ButtonHelp.Delete (gameObject.GetInstanceID());
			PlayerController.Instance.SetPositionAndDir(m_gate[warpNum].GetUnderPos(), m_directions[warpNum]);
			EnemyManager.Instance.PlayerWarpNotification();
			CameraManager.Instance.AfterImage.disable();
			// The camera offset is kept during an event; the weak offset is always cleared.
			if(!EventManager.IsInstance || !EventManager.Instance.IsEvent){
				CameraManager.Instance.AddCameraOffset = Vector2.zero;
			}
			CameraManager.Instance.AddCameraOffsetWeakOnly = Vector2.zero;
			CameraManager.Instance.TargetCameraPositionPlayer ();
			return ;
		}, () => {
			m_isWarp = false;
			PlayerController.Instance.restart();
			GimmickManager.Instance.IsStop = false;
			EnemyManager.Instance.IsStop = false;
			EffectManager.Instance.IsStop = false;
			BulletManager.Instance.IsStop = false;
			return;
		});
		if(fade == true){
			m_isWarp = true;
		}
	}
    public void SetUp (BaseData.GimmickArrangementData data) {
        m_conditions = (Conditions)data.m_sParam[0];
        // UnConditional opens both gates; any other value opens only gate 0, so warping is
        // possible only from gate 0 to gate 1.
        switch (m_conditions) {
			case Conditions.UnConditional:
				m_gate[0].Open (true);
				m_gate[1].Open (true);
				break;
			default:
				m_gate [0].Open (true);
				m_gate [1].Close (true);
				break;
		}
        // Parameter 0 means facing -1; any other value means 1.
        m_directions[0] = (data.m_sParam[1] == 0 ? -1 : 1);
        m_directions[1] = (data.m_sParam[2] == 0 ? -1 : 1);
        // Only the second gate is repositioned, relative to its parent, from the float parameters.
        m_gate[1].transform.localPosition = new Vector3(data.m_fParam[0], data.m_fParam[1]);
    }
    public void PlayerJumpEnable(bool flag)
    {
        if (PlayerController.Instance == null)
        {
            return;
        }
        PlayerController.Instance.EnableButtonA = flag;

    }
    public bool IsOpen(int index)
    {
        // index must be 0 or 1.
        return m_gate[index].GetOpenMode() == GateAction.OpenMode.Open;
    }
}
