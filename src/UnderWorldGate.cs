/*
 * Runs a gate gimmick as a three-stage state machine in update, driven by m_mode. In mode 0 it
 * waits until the living player, holding at least one weapon type, stands in the rectangle built
 * by SetUp. It then pauses battle characters, effects, bullets and the timer, and runs
 * BossOpenDoorEvent, which pans the camera, flashes and sets mode 1 to start the animator. Mode 1
 * moves to mode 2 once the animation has played through, which releases the coroutine's IsOpen
 * wait. In mode 2 the trigger callbacks set m_playerHit, and pushing up saves play data, walks the
 * player into the gate and opens the result screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarraLix.Audio;
using GarraLix;
using GarraLix.CommonInput;

public class UnderWorldGate : GimmickBase, IGimmickArrangement
{
	[SerializeField]
	private GameObject[] m_orbParent;
	[SerializeField]
	private Transform m_transform;
	[SerializeField]
	private Transform m_collisionArea;
	[SerializeField]
	private Animator m_animator;
	[SerializeField]
	private GameObject m_gateParent;

	/// <summary>
	/// Sound effect IDs handed to AudioManager.PlaySe.
	/// </summary>
	private int ORB_IN_SE = 67;
	private int GATE_IN_SE = 69;
	private int GATE_WARP_SE = 70;

	/// <summary>
	/// Keeps mode 0 from starting the opening event twice; restart clears it.
	/// </summary>
	private bool m_isEvent = false;
	private bool m_inTemple = false;
	private List<Effect> m_orbEffect = new List<Effect>();
	[SerializeField]
	private float m_adjustPlayerX = 3;
	/// <summary>
	/// Area that starts the opening event; it stays an empty Rect until SetUp runs.
	/// </summary>
	private Rect m_eventArea = new Rect();
	private short m_direction;
	/// <summary>
	/// 0 waits for the player in m_eventArea, 1 plays the opening animation, and 2 is open and can
	/// be entered.
	/// </summary>
	private int m_mode = 0;
	private Vector2 m_roomSizeMin;
	private Vector2 m_roomSizeMax;
	private bool m_exit;
	/// <summary>
	/// Records whether the button hint is shown, so Create and Delete run once per entry and exit
	/// instead of every frame.
	/// </summary>
	private bool m_inArea;
	private int m_playerLayer;
	private bool m_playerHit = false;

	private void Start()
	{
		m_playerLayer = LayerMask.NameToLayer("Player");
	}

	public override void update()
	{
		if(m_exit)
		{
			return;
		}

		if(m_mode==0)
		{
			if (PlayerController.Instance.CollisionRect(m_eventArea) == true 
				&& m_isEvent == false && !PlayerController.Instance.isDead() && PlayerController.Instance.HaveWeaponTypeNum>0)
			{
				m_isEvent = true;
				// Every flag and pause set here is undone in the completion callback once
				// BossOpenDoorEvent ends.
				SingletonMonoBehaviour<GimmickManager>.Instance.EventInvokerNowFlag = true;
				SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = true;
				SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
				SingletonMonoBehaviour<EffectManager>.Instance.Pose(true);
				SingletonMonoBehaviour<BulletManager>.Instance.Pose(true);
				SingletonMonoBehaviour<BattleManager>.Instance.CountTime(false);
				SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(BossOpenDoorEvent(), () =>
				{
					SingletonMonoBehaviour<GimmickManager>.Instance.EventInvokerNowFlag = false;
					SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = false;
					SingletonMonoBehaviour<BattleManager>.Instance.restartBattleCharaAll();
					SingletonMonoBehaviour<EffectManager>.Instance.Pose(false);
					SingletonMonoBehaviour<BulletManager>.Instance.Pose(false);
					SingletonMonoBehaviour<BattleManager>.Instance.CountTime(true);
				});
			}
		}
		else if (m_mode == 1)
		{
			// A normalizedTime of 1 or more means the current layer-0 state has played through
			// once.
			if(m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime>=1)
			{
				m_mode = 2;
			}
		}
		else if (m_mode == 2)
		{
			// プレイヤーとのあたり判定
			if (m_playerHit)
			{
				if (!m_inArea)
				{
					ButtonHelp.Create(ButtonHelp.CommandType.UP, ButtonHelp.HelpType.NONE, base.gameObject.GetInstanceID());
					m_inArea = true;
				}
				InputManager IM = SingletonMonoBehaviour<InputManager>.Instance;

				// Needs nearly full upward input (at least 0.98), and is blocked while the player
				// is dead, a wall scratch plays, another event runs or a magic animation plays.
				if ((IM.GetVerticalPow() >= 0.98f)
					&& !PlayerController.Instance.isDead()
					&& !SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllPlayCheck()
					&& !SingletonMonoBehaviour<EventManager>.Instance.IsEvent
					&& !PlayerController.Instance.IsNowMagicalAnimation())
				{
					if (SingletonMonoBehaviour<StageInfoManager>.Instance.StageEffect_Slip)
					{
						SingletonMonoBehaviour<StageInfoManager>.Instance.StageEffect_Slip = false;
						PlayerController.Instance.EndSlip();
					}

					// The clear time, stage number and treasure are written and saved to the
					// current slot before play is stopped.
					GarraLix.SaveData.m_playSaveData.m_stageClearTime = SingletonMonoBehaviour<BattleManager>.Instance.GetTime();
					GarraLix.SaveData.m_playSaveData.SetPlayStageNo(StageFloorDB.Instance.StageNo);
					GarraLix.SaveData.m_playSaveData.OverwriteTreasure();
					GarraLix.SaveData.PlaySave(GarraLix.SaveData.m_slotNumber);
					ButtonHelp.Delete(base.gameObject.GetInstanceID());
					SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = true;
					SingletonMonoBehaviour<BattleManager>.Instance.stopBattleCharaAll();
					SingletonMonoBehaviour<BattleManager>.Instance.CountTime(false);
					SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;
					PlayerController.Instance.GoalEventPreparation();
					// After the walk-in ends, the BGM stops and both gate sounds play. The goal
					// event hides the player, and the jingle's end opens the result screen.
					SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(EnterTheDoorEvent(), () =>
					{
						SingletonMonoBehaviour<AudioManager>.Instance.StopBgm();
						SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_IN_SE, false);
						SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(GATE_WARP_SE, false);
						PlayerController.Instance.GoalEvent(60, () =>
						{
							PlayerController.Instance.Player.SetActive(false);
						});
						SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SE_ID.STAGE_CLEAR_WHEN_USE_JINGLE, () =>
						{
							Result.Open(false);
						});
					});

				}
			}
			else
			{
				if (m_inArea)
				{
					m_inArea = false;
					ButtonHelp.Delete(base.gameObject.GetInstanceID());
				}
			}
		}
	}

	public void SetUp(BaseData.GimmickArrangementData data)
	{
		// The first four float parameters are the rectangle's position (0, 1) and size (2, 3).
		m_direction = data.m_sParam[0];

		m_eventArea = new Rect(new Vector2(data.m_fParam[0], data.m_fParam[1]), new Vector2(data.m_fParam[2], data.m_fParam[3]));

		StageFloorDB.Instance.GetRoomSize(m_transform.position, out m_roomSizeMin, out m_roomSizeMax);
	}

	public override void restart()
	{
		// Only the event flag is reset, so this re-arms the opening only while m_mode is still 0.
		m_isEvent = false;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Waits 1 s, then moves the camera to the gate's x over 1 s, keeping the camera's y, and locks
	/// it on arrival. After a flash and 0.2 s it sets mode 1 and polls until update reaches mode 2.
	/// It then waits 0.5 s and hands the camera back to player following.
	/// </summary>
	private IEnumerator BossOpenDoorEvent()
	{
		yield return new WaitForSeconds(1.0f);
		float cameraWait = 1.0f;
		SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = false;
		bool wait = false;
		SingletonMonoBehaviour<CameraManager>.Instance.setEventMove(SingletonMonoBehaviour<CameraManager>.Instance.TargetCamara.transform.position, new Vector2(transform.position.x, SingletonMonoBehaviour<CameraManager>.Instance.transform.position.y),
			cameraWait, () =>
			{
				wait = true;
				SingletonMonoBehaviour<CameraManager>.Instance.LockCamera(SingletonMonoBehaviour<CameraManager>.Instance.transform.position, true);
			});
		while (!wait)
		{
			yield return null;
		}

		SingletonMonoBehaviour<Fade>.Instance.PlayFlash();

		yield return new WaitForSeconds(0.2f);

		m_mode = 1;
		m_animator.enabled = true;
		while (!IsOpen())
			yield return null;

		yield return new WaitForSeconds(0.5f);
		SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = true;
		SingletonMonoBehaviour<CameraManager>.Instance.ReleaseCamera();
	}

	public bool IsOpen()
	{
		return m_mode == 2;
	}

	/// <summary>
	/// While WallMimicry is true, player contact is not recorded, so no hint shows and the gate
	/// cannot be entered.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
		{
			if (WallMimicry)
			{
				return;
			}
			m_playerHit = true;
		}
	}
	// リガットボデイとの当たり判定
	private void OnTriggerExit2D(Collider2D collision)
	{
		if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
		{
			m_playerHit=false;
		}
	}

	/// <summary>
	/// Waits 1 s, walks the player to the gate's x, polls until the walk callback fires, then
	/// pauses 0.2 s before the caller's completion callback runs.
	/// </summary>
	private IEnumerator EnterTheDoorEvent()
	{
		yield return new WaitForSeconds(1.0f);

		bool exit = false;
		PlayerController.Instance.setEventWalk(transform.position.x, () =>
		{
			exit = true;
		});

		while (!exit)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);
	}

}
