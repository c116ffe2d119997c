/*
 * Holds one bullet's inspector-set behaviour and the frame timers that Bullet polls each frame.
 * Awake creates the timers. Init then merges BulletManager.Data into the serialized values (frame
 * offsets, speed override, angle, prior positions, owner, hit callback) and arms each timer with
 * its frame count. Bullet reads the settings through the getters and asks the Is methods whether
 * charging, shot waiting, lifetime, delete wait and damage delay have elapsed. After Init, the
 * only state changes are ActionStop, DeleatFrameNone and the hit callback.
 */
using System;
using UnityEngine;

public class BulletActionData : MonoBehaviour
{
    [SerializeField]
    private BulletActionData.ActionType m_actionType;
    [SerializeField]
    private Constants.AttributeType m_attributeType;
    [SerializeField]
    private float m_speed;
    /// <summary>
    /// A positive value is the lifetime in frames. A negative value ends the action with the main
    /// effect's single play. With 0, this value sets no time limit.
    /// </summary>
    [SerializeField]
    private int m_existenceFrame;
    [SerializeField]
    private float m_addAngle;
    /// <summary>
    /// Not serialized. Init copies it from data.m_angle.
    /// </summary>
    private float m_shotAngle;
    [SerializeField]
    private int m_shotWaitFrame;
    /// <summary>
    /// Frames to wait after stopping before leaving. A negative value means a stopped bullet never
    /// leaves through Stopping.
    /// </summary>
    [SerializeField]
    private int m_deleatFrame;
    [SerializeField]
    private bool m_doPriorOperating;
    /// <summary>
    /// 0 shakes the bullet and 1 slides it from StartPosition to GoalPosition during the shot wait.
    /// </summary>
    [SerializeField]
    private int m_priorOperatingType;
    [SerializeField]
    private int m_priorStartTime;
    [SerializeField]
    private bool m_hitStop;
    [SerializeField]
    private bool m_stageHitStop;
    [SerializeField]
    private bool m_isHitAfterStop;
    [SerializeField]
    private int m_chageFrame;
    [SerializeField]
    private bool m_following;
    [SerializeField]
    public int m_damageDelayFrame;
    [SerializeField]
    private bool m_stopOutCamera;
    /// <summary>
    /// Init raises any value below 2 to 2.
    /// </summary>
    [SerializeField]
    private float m_cameraOutRangeRate;

    private Vector3 m_startPosition;
    private Vector3 m_goalPosition;
    private int m_ownerId;
    private TimeElapsed m_shotWaitTimeElapsed;
    private TimeElapsed m_priorStartTimeElapsed;
    private TimeElapsed m_actionTimeElapsed;
    private TimeElapsed m_chageTimeElapsed;
    private TimeElapsed m_deleatTimeElapsed;
    private TimeElapsed m_damageDelayTimeElapsed;
    /// <summary>
    /// ActionStop sets it and only Init clears it. Bullet.Stop uses it so it runs only once.
    /// </summary>
    private bool m_actionStop;
    [SerializeField]
    private bool m_isPierceInvincible;
    [SerializeField]
    private bool m_isInvincible;
    [SerializeField]
    private bool m_isBreakable;
    [SerializeField]
    private bool m_shootSameTiming;
    [SerializeField]
    private float m_addScale;

    private Action m_hitAction;

    public BulletActionData.ActionType NowActionType
    {
      get
      {
        return this.m_actionType;
      }
    }

    public Constants.AttributeType AattributeType
    {
      get
      {
        return this.m_attributeType;
      }
    }

    public float Speed
    {
      get
      {
        return this.m_speed;
      }
    }

    public int ExistenceFrame
    {
      get
      {
        return this.m_existenceFrame;
      }
    }

    public float AddAngle
    {
      get
      {
        return this.m_addAngle;
      }
    }

    public float ShotAngle
    {
      get
      {
        return this.m_shotAngle;
      }
    }

    public int ShotWaitFrame
    {
      get
      {
        return this.m_shotWaitFrame;
      }
    }

    public int DeleatFrame
    {
      get
      {
        return this.m_deleatFrame;
      }
    }

    public bool DoPriorOperating
    {
      get
      {
        return this.m_doPriorOperating;
      }
    }

    public int PriorOperatingType
    {
      get
      {
        return this.m_priorOperatingType;
      }
    }

    public int PriorStartTime
    {
      get
      {
        return this.m_priorStartTime;
      }
    }

    public bool HitStop
    {
      get
      {
        return this.m_hitStop;
      }
    }

    public bool StageHitStop
    {
      get
      {
        return this.m_stageHitStop;
      }
    }

    public bool IsHitAfterStop
    {
      get
      {
        return this.m_isHitAfterStop;
      }
    }

    public int ChageFrame
    {
      get
      {
        return this.m_chageFrame;
      }
    }

    public bool Following
    {
      get
      {
        return this.m_following;
      }
    }

    public int DamageDelayFrame
    {
      get
      {
        return this.m_damageDelayFrame;
      }
    }

    public bool StopOutCamera
    {
      get
      {
        return this.m_stopOutCamera;
      }
    }

    public float CameraOutRangeRate
    {
      get
      {
        return this.m_cameraOutRangeRate;
      }
    }

    public Vector3 StartPosition
    {
      get
      {
        return this.m_startPosition;
      }
    }

    public Vector3 GoalPosition
    {
      get
      {
        return this.m_goalPosition;
      }
    }

    public int OwnerId
    {
      get
      {
        return this.m_ownerId;
      }
    }

    public bool IsActionStop
    {
      get
      {
        return this.m_actionStop;
      }
    }

    public bool IsPierceInvincible
    {
      get
      {
        return this.m_isPierceInvincible;
      }
    }

    public bool IsInvincible
    {
      get
      {
        return this.m_isInvincible;
      }
    }

    public bool IsBreakable
    {
      get
      {
        return this.m_isBreakable;
      }
    }

    public bool IsShootSameTiming
    {
      get
      {
        return this.m_shootSameTiming;
      }
    }

    public float AddScale
    {
      get
      {
        return this.m_addScale;
      }
    }

    /// <summary>
    /// The timers must exist before Init sets their wait frames, so Awake has to run first.
    /// </summary>
    private void Awake()
    {
      this.m_shotWaitTimeElapsed = new TimeElapsed();
      this.m_priorStartTimeElapsed = new TimeElapsed();
      this.m_actionTimeElapsed = new TimeElapsed();
      this.m_chageTimeElapsed = new TimeElapsed();
      this.m_damageDelayTimeElapsed = new TimeElapsed();
      this.m_deleatTimeElapsed = new TimeElapsed();
      this.m_shotWaitTimeElapsed = new TimeElapsed();
    }

    /// <summary>
    /// Offsets are added to the serialized values, so calling Init again on the same instance adds
    /// them again. Speed keeps the inspector value when data.m_speed is 0, while Following always
    /// comes from data.
    /// </summary>
    public void Init(BulletManager.Data data)
    {
      // For example, 1.5 becomes 2 and 3 stays 3.
      this.m_cameraOutRangeRate = this.m_cameraOutRangeRate < 2f ? 2f : this.m_cameraOutRangeRate;
      this.m_priorStartTime += data.m_addPriorStartFrame;
      this.m_shotWaitFrame += data.m_addShotWaitFrame;
      this.m_speed = data.m_speed != 0.0f ? data.m_speed : this.m_speed;
      this.m_following = data.m_following;
      this.m_shotAngle = data.m_angle;
      this.m_startPosition = data.m_priorStartPosition;
      this.m_goalPosition = data.m_priorGoalPosition;
      this.m_shotWaitTimeElapsed.SetWaitFrame = this.m_shotWaitFrame;
      this.m_priorStartTimeElapsed.SetWaitFrame = this.m_priorStartTime;
      // The delete timer waits DeleatFrame frames here. DeleatFrameNone later sets it to 0.
      this.m_deleatTimeElapsed.SetWaitFrame = this.m_deleatFrame;
      this.m_actionTimeElapsed.SetWaitFrame = this.m_existenceFrame;
      this.m_chageTimeElapsed.SetWaitFrame = this.ChageFrame;
      this.m_damageDelayTimeElapsed.SetWaitFrame = this.DamageDelayFrame;
      this.m_actionStop = false;
      this.m_hitAction = data.m_hitAction;
      this.m_ownerId = data.m_ownerId;
    }

    /// <summary>
    /// True for a negative ExistenceFrame.
    /// </summary>
    public bool IsOnePlayEnd()
    {
      return this.m_existenceFrame < 0;
    }

    /// <summary>
    /// A ChageFrame of 0 or less means no charge wait, whatever the timer reports.
    /// </summary>
    public bool IsChaging()
    {
      return !this.m_chageTimeElapsed.FrameOutCheck() && this.ChageFrame > 0;
    }

    public bool IsShotWaiting()
    {
      return !this.m_shotWaitTimeElapsed.FrameOutCheck();
    }

    /// <summary>
    /// Always false when ExistenceFrame is 0 or negative, so such bullets need another stop
    /// condition.
    /// </summary>
    public bool IsActTimeEnd()
    {
      return this.m_existenceFrame > 0 && this.m_actionTimeElapsed.FrameOutCheck();
    }

    /// <summary>
    /// Never true for a negative DeleatFrame.
    /// </summary>
    public bool IsLastHoursCourse()
    {
      return this.m_deleatTimeElapsed.FrameOutCheck() && this.DeleatFrame >= 0;
    }

    public void DeleatFrameNone()
    {
      this.m_deleatTimeElapsed.SetWaitFrame = 0.0f;
    }

    /// <summary>
    /// Shaking starts only after PriorStartTime frames, which is the inspector value plus the data
    /// offset.
    /// </summary>
    public bool ShakeIfPossible()
    {
      return this.PriorOperatingType == 0 && this.m_priorStartTimeElapsed.FrameOutCheck();
    }

    public bool IsDamageGive()
    {
      return this.m_damageDelayTimeElapsed.FrameOutCheck();
    }

    public void ActionStop()
    {
      this.m_actionStop = true;
    }

    /// <summary>
    /// Runs the callback at most once, then clears it. SetHitAction can arm it again.
    /// </summary>
    public void ConsumeHitAction()
    {
      if (this.m_hitAction == null)
        return;
      this.m_hitAction();
      this.m_hitAction = null;
    }

    public void SetHitAction(Action hitAction)
    {
      this.m_hitAction = hitAction;
    }

    /// <summary>
    /// Selects the movement routine Bullet runs in Operating. None has no movement, and Stopping
    /// never moves it on to leave.
    /// </summary>
    public enum ActionType
    {
      None,
      Parabola,
      Horizontal,
      Fall,
      Tracking,
      MovingToDirection,
      Stay,
    }

    /// <summary>
    /// Values combine as flags: for example, 3 means Player and Enemy, and 7 means all three.
    /// </summary>
    [Flags]
    public enum TaegetType
    {
      None = 0,
      Player = 1,
      Enemy = 2,
      Bullet = 4,
    }
}
