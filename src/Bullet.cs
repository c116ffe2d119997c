/*
 * Drives one projectile from spawn to removal as a per-frame state machine. Init reads its
 * BulletActionData, picks a motion vector or parabola and arms the charge phase, and update then
 * steps through charge, shot, prior wait, operating motion, stop and leave. A shared sub-step
 * counter orders effect creation and waiting inside the charge, shot and leave phases, and each
 * phase resets it to 0 when it finishes. Trigger callbacks send every contact through
 * CheakTargetHit, which damages the player, enemies or other bullets according to the target flags
 * in BulletManager.Data, and can stop or break the bullet. Removal ends looping sounds, deletes
 * effects and destroys the GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    [SerializeField]
    private int m_hitId = 19;

    /// <summary>
    /// Cached in Init. Position and all movement read it, so none of them work before Init has run.
    /// </summary>
    public Transform m_transform;
    /// <summary>
    /// Tracking follows this live while it exists. It stays null when the bullet is spawned with a
    /// position instead of a Transform.
    /// </summary>
    private Transform m_target;
    private Vector3 m_targetPos;
    /// <summary>
    /// Unit direction that LineMove uses for Fall, Horizontal and MovingToDirection. It is set once
    /// in Init.
    /// </summary>
    private Vector3 m_moveVec;
    [SerializeField]
    private ColliderControl m_collider;
    private BulletManager.Data m_data;
    [SerializeField]
    private BulletActionData m_actionData;
    [SerializeField]
    private BulletEffect m_useEffect;
    [SerializeField]
    private Collider2D m_ridableCollider;
    private bool m_isHit;
    [SerializeField]
    private int m_moveId;
    /// <summary>
    /// Handle returned by GameParameter.playSe for a looping move sound, or -1 when there is
    /// nothing to stop.
    /// </summary>
    private int m_moveSEManagNum;
    [SerializeField]
    private bool m_moveSELoop;
    [SerializeField]
    private int m_chageId;
    /// <summary>
    /// Handle of the looping charge sound, or -1. StopChageSE calls stopSe only for a real handle.
    /// </summary>
    private int m_chageSEManagNum;
    [SerializeField]
    private int m_shotSeId;
    [SerializeField]
    private int m_leaveSeId;
    [SerializeField]
    private int m_breakSeId;
    [SerializeField]
    private int m_noHitSeId = 25;
    /// <summary>
    /// Accumulator for RunPrior: the shake phase for type 0, which grows by 20 per frame, or
    /// elapsed seconds for the slide of type 1. Init resets it to 0.
    /// </summary>
    private float m_count;
    private Bullet.State m_nowState;
    /// <summary>
    /// Sub-step within the current animated phase: 0 starts it, 1 waits on an effect, 2 finishes
    /// it. Each phase resets it to 0 before handing over.
    /// </summary>
    private int m_stepNum;
    /// <summary>
    /// Set only by Destroyed. It selects the break variant of the leave effect and sound.
    /// </summary>
    private bool m_isDestroyed;

    /// <summary>
    /// Enemy objects this bullet has already struck, so an enemy that stays in contact across
    /// several trigger callbacks is hit at most once.
    /// </summary>
    private List<GameObject> m_hitEnemyList;
    private ParabolaMove m_parabolaMove;
    private bool m_tutorialFlag;
    /// <summary>
    /// Camera position used instead of the CameraManager camera when the tutorial flag is set.
    /// </summary>
    private Vector3 m_tragetCameraPos = Vector3.zero;
    /// <summary>
    /// Built in Init from the data's attack value and attribute. CheakTargetHit moves its position
    /// to the bullet before each use.
    /// </summary>
    private Attak.BulletAttack m_attackInfo;

    public Vector3 Position
    {
      get
      {
        return this.m_transform.position;
      }
    }

    public bool TutorialFlag
    {
      set
      {
        this.m_tutorialFlag = value;
      }
    }

    public Vector3 TargetCameraPos
    {
      set
      {
        this.m_tragetCameraPos = value;
      }
    }

    /// <summary>
    /// Keeps the Transform so Tracking can follow it as it moves. A null target gives Vector3.zero
    /// as the target position.
    /// </summary>
    public void Init(BulletManager.Data data, Transform target)
    {
      this.m_target = target;
      this.Init(data, target == null ? Vector3.zero : target.position);
    }

    /// <summary>
    /// Must run before update, because it caches components, resets counters and flags, configures
    /// the action data and sets the state to AnimateChage. Before Init the state is None, the enum
    /// default, so update does nothing.
    /// </summary>
    public void Init(BulletManager.Data data, Vector3 targetPosition)
    {
      this.m_transform = this.transform;
      this.m_data = data;
      this.m_actionData.Init(data);
      this.m_hitEnemyList = new List<GameObject>();
      if (this.m_collider == null)
        this.m_collider = this.GetComponent<ColliderControl>();
      this.m_count = 0.0f;
      this.m_isHit = false;
      this.m_stepNum = 0;
      this.m_moveSEManagNum = -1;
      this.m_chageSEManagNum = -1;
      this.m_nowState = Bullet.State.AnimateChage;
      // The ridable collider stays off while the bullet flies, and Stop turns it on.
      this.RidableColliderActive(false);
      this.m_collider.Init();
      this.m_attackInfo = new Attak.BulletAttack(this.m_data.m_atk, this.m_actionData.AattributeType, this.m_actionData.IsPierceInvincible);
      switch (this.m_actionData.NowActionType)
      {
        case BulletActionData.ActionType.Parabola:
          this.m_parabolaMove = new ParabolaMove();
          // ParabolaMove receives the start, the target, the data's angle and the speed. The
          // rotation below tilts the bullet by ShotAngle degrees around x.
          this.m_parabolaMove.Set(this.m_transform, this.m_transform.position, targetPosition, 0.0f, data.m_angle, true, this.m_actionData.Speed);
          this.m_transform.Rotate(new Vector3(-this.m_actionData.ShotAngle, 0.0f, 0.0f));
          break;
        case BulletActionData.ActionType.Fall:
          // Fall always moves straight down, whatever the bullet's rotation.
          this.m_moveVec = Vector3.down;
          break;
        case BulletActionData.ActionType.Horizontal:
          // Horizontal copies forward once at spawn, so later rotation does not change the path.
          this.m_moveVec = this.m_transform.forward;
          break;
        case BulletActionData.ActionType.MovingToDirection:
          // ShotAngle in degrees gives a direction in the XY plane: 0 gives (1, 0, 0) and 90 gives
          // about (0, 1, 0).
          this.m_moveVec = new Vector3(Mathf.Cos(this.m_actionData.ShotAngle * Mathf.Deg2Rad), Mathf.Sin(this.m_actionData.ShotAngle * Mathf.Deg2Rad), 0.0f);
          break;
        case BulletActionData.ActionType.Tracking:
          // Tracking first aims at this point. With a target Transform, the point is refreshed
          // every frame.
          this.m_targetPos = targetPosition;
          break;
        case BulletActionData.ActionType.Stay:
          // A Stay bullet starts with its collider off. Stay turns the collider on once the damage
          // delay has passed.
          this.m_collider.ChangeCollider(false);
          break;
      }
    }

    /// <summary>
    /// The states are checked in sequence with plain ifs, not else-if, so a phase that finishes
    /// hands over within the same call. A charge that ends this frame runs ShotAction at once, and
    /// a Stop set during Operating reaches Stopping in the same frame.
    /// </summary>
    public void update()
    {
      if (this.m_nowState == Bullet.State.AnimateChage)
        this.ChageAction();
      if (this.m_nowState == Bullet.State.AnimateShot)
        this.ShotAction();
      if (this.m_nowState == Bullet.State.RunPrior)
        this.RunPrior();
      if (this.m_nowState == Bullet.State.Operating)
      {
        if (this.m_actionData.NowActionType == BulletActionData.ActionType.Parabola)
          this.UpdateParabola();
        else if (this.m_actionData.NowActionType == BulletActionData.ActionType.Fall || this.m_actionData.NowActionType == BulletActionData.ActionType.Horizontal || this.m_actionData.NowActionType == BulletActionData.ActionType.MovingToDirection)
          this.LineMove();
        else if (this.m_actionData.NowActionType == BulletActionData.ActionType.Tracking)
          this.Tracking();
        else if (this.m_actionData.NowActionType == BulletActionData.ActionType.Stay)
          this.Stay();
      }
      if (this.m_nowState == Bullet.State.Stop)
        this.Stopping();
      if (this.m_nowState != Bullet.State.AnimateLeave)
        return;
      this.LeaveAction();
    }

    /// <summary>
    /// Step 0 starts the looping charge sound and the charge effect, and goes straight to step 2
    /// when no effect was created. Step 1 waits until the charge timer ends. Step 2 stops the sound
    /// and moves to AnimateShot.
    /// </summary>
    private void ChageAction()
    {
      if (this.m_stepNum == 0)
      {
        if (this.m_chageId != 0)
          this.m_chageSEManagNum = GameParameter.playSe(this.m_chageId, true);
        if (this.m_useEffect.CreateChageEffect(this.m_actionData.ChageFrame))
          this.m_stepNum = 1;
        else
          this.m_stepNum = 2;
      }
      if (this.m_stepNum == 1)
      {
        if (this.m_actionData.Following)
          this.m_useEffect.ChageEffectShiftProtection();
        if (this.m_actionData.IsChaging())
          return;
        this.m_stepNum = 2;
        this.m_useEffect.DestroyChage();
      }
      if (this.m_stepNum != 2)
        return;
      this.m_stepNum = 0;
      this.m_nowState = Bullet.State.AnimateShot;
      this.StopChageSE();
      // For Following bullets other than Stay, reparenting under BulletManager detaches the bullet
      // from its former parent, so it no longer moves with that parent once charging ends.
      if (!this.m_actionData.Following || this.m_actionData.NowActionType == BulletActionData.ActionType.Stay)
        return;
      this.m_transform.parent = BulletManager.Instance.transform;
    }

    /// <summary>
    /// Plays the shot sound and effect. With IsShootSameTiming, or when no effect was made, it
    /// moves to RunPrior at once instead of waiting for the effect to finish.
    /// </summary>
    private void ShotAction()
    {
      if (this.m_stepNum == 0)
      {
        if (this.m_shotSeId != 0)
          GameParameter.playSe(this.m_shotSeId, false);
        bool shotEffectCreated = this.m_useEffect.CreateShotEffect();
        if (this.m_actionData.IsShootSameTiming || !shotEffectCreated)
          this.m_stepNum = 2;
        else
          this.m_stepNum = 1;
      }
      if (this.m_stepNum == 1)
      {
        if (this.m_actionData.Following)
          this.m_useEffect.ShotEffectShiftProtection();
        if (this.m_useEffect.ShotEffectPlaying())
          return;
        this.m_stepNum = 2;
      }
      if (this.m_stepNum != 2)
        return;
      this.m_stepNum = 0;
      this.m_nowState = Bullet.State.RunPrior;
    }

    /// <summary>
    /// Step 0 disables the collider, stops the move sound, creates the leave effect (variant 1 when
    /// destroyed, 0 otherwise) and plays the break or leave sound. Because step 1 is an else-if,
    /// waiting on the effect starts on the next call. Step 2 calls Disappear.
    /// </summary>
    private void LeaveAction()
    {
      if (this.m_stepNum == 0)
      {
        this.m_collider.ChangeCollider(false);
        this.StopMoveSE();
        if (this.m_useEffect.CreateLeaveEffect(this.m_isDestroyed ? 1 : 0))
          this.m_stepNum = 1;
        else
          this.m_stepNum = 2;
        if (this.m_isDestroyed)
        {
          if (this.m_breakSeId != 0)
            GameParameter.playSe(this.m_breakSeId, false);
        }
        else if (this.m_leaveSeId != 0)
          GameParameter.playSe(this.m_leaveSeId, false);
      }
      else if (this.m_stepNum == 1)
      {
        // The main effect is removed on each waiting call while the leave effect plays.
        this.m_useEffect.DestroyMain();
        if (this.m_useEffect.LeaveEffectPlaying())
          return;
        this.m_stepNum = 2;
      }
      if (this.m_stepNum != 2)
        return;
      this.m_stepNum = 0;
      this.Disappear();
    }

    /// <summary>
    /// Runs until the shot wait timer ends. During the wait, if DoPriorOperating is set, the bullet
    /// either shakes or slides from StartPosition to GoalPosition. After the wait it enters
    /// Operating and starts the move sound.
    /// </summary>
    private void RunPrior()
    {
      // Called on every RunPrior call. The argument is true when ExistenceFrame is negative.
      this.m_useEffect.CreateMainEffect(this.m_actionData.IsOnePlayEnd());
      if (this.m_actionData.IsShotWaiting())
      {
        if (!this.m_actionData.DoPriorOperating)
          return;
        if (this.m_actionData.ShakeIfPossible())
        {
          // The shake phase grows by 20 per frame, and x moves by sin(phase) times 3 units per
          // second, so the bullet jitters sideways.
          this.m_count += 20f;
          this.m_transform.position += new Vector3(Mathf.Sin(this.m_count) * 3f, 0.0f) * Time.deltaTime;
        }
        else if (this.m_actionData.PriorOperatingType == 1)
        {
          // The slide uses t = 4 * elapsed seconds, and Lerp clamps t at 1, so it reaches
          // GoalPosition at 0.25 s; at 0.1 s, for example, t is 0.4. Updates stop once elapsed
          // passes 1 s.
          if (this.m_count > 1f)
            return;
          this.m_count += Time.deltaTime;
          this.transform.position = Vector3.Lerp(this.m_actionData.StartPosition, this.m_actionData.GoalPosition, 4f * this.m_count);
        }
      }
      else
      {
        this.m_nowState = Bullet.State.Operating;
        if (this.m_moveId == 0)
          return;
        this.m_moveSEManagNum = GameParameter.playSe(this.m_moveId, this.m_moveSELoop);
        // A one-shot move sound keeps no handle, so StopMoveSE skips it.
        if (this.m_moveSELoop)
          return;
        this.m_moveSEManagNum = -1;
      }
    }

    /// <summary>
    /// Turns toward the target around the world z axis by AddAngle degrees per second, then moves
    /// along its new forward at Speed. For example, AddAngle 90 at 0.02 s per frame turns 1.8
    /// degrees.
    /// </summary>
    private void Tracking()
    {
      Vector3 forward = this.m_transform.forward;
      if (this.m_target != null)
        this.m_targetPos = this.m_target.position;
      Vector3 toTarget = this.m_targetPos - this.m_transform.position;
      float angle = Vector3.Angle(forward.normalized, toTarget.normalized);
      float turn = this.m_actionData.AddAngle * Time.deltaTime;
      Vector3 cross = Vector3.Cross(forward, toTarget);
      // The sign of the cross product's z picks counter-clockwise (+1) or clockwise (-1) turning
      // in the XY plane.
      int side = cross.z > 0.0f ? 1 : -1;
      // Below 2 degrees no turn is applied, so a bullet that is already aimed does not swing past
      // the line each frame.
      if (angle >= 2f)
        this.m_transform.Rotate(Vector3.forward * turn * side, Space.World);
      this.m_transform.position += this.m_transform.forward * this.m_actionData.Speed * Time.deltaTime;
      // Tracking has no obstacle check. It stops only when its lifetime ends or it leaves camera
      // range.
      if (!this.m_actionData.IsActTimeEnd() && !this.IsCameraOutStop())
        return;
      this.Stop(false);
    }

    /// <summary>
    /// Stops on a stage ray hit or when out of camera range. Otherwise it steps ParabolaMove along
    /// the arc set in Init.
    /// </summary>
    private void UpdateParabola()
    {
      if (this.HitToObstacle() || this.IsCameraOutStop())
      {
        this.Stop(false);
      }
      else
      {
          this.m_parabolaMove.Update();
      }
    }

    /// <summary>
    /// Moves at Speed units per second along m_moveVec. It stops on a stage hit, at the end of a
    /// positive lifetime, or outside camera range.
    /// </summary>
    private void LineMove()
    {
      if (this.HitToObstacle() || this.m_actionData.ExistenceFrame > 0 && this.m_actionData.IsActTimeEnd() || this.IsCameraOutStop())
      {
        this.Stop(false);
      }
      else
      {
        this.transform.position += this.m_moveVec * this.m_actionData.Speed * Time.deltaTime;
      }
    }

    /// <summary>
    /// Continues while a non-negative lifetime has not run out (0 never runs out), or, for a
    /// negative ExistenceFrame, while the main effect has not finished its single play. It stops
    /// after that.
    /// </summary>
    private void Stay()
    {
      if (!this.m_actionData.IsActTimeEnd() && !this.m_actionData.IsOnePlayEnd() || (!this.m_useEffect.MainEffectIsOnePlayEnd() && this.m_actionData.IsOnePlayEnd()))
      {
        if (this.m_actionData.IsDamageGive())
          this.m_collider.ChangeCollider(true);
        // Scale grows by AddScale per call, not per second: from 1 with 0.05 it reaches 1.5 after
        // 10 frames. The effect is resized to match the x scale.
        float addScale = this.m_actionData.AddScale;
        if (addScale <= 0.0f)
          return;
        Vector3 localScale = this.m_transform.localScale;
        Vector3 v = new Vector3(localScale.x + addScale, localScale.y + addScale, localScale.z + addScale);
        this.m_transform.localScale = v;
        this.m_useEffect.MainEffectChageSize(v.x);
      }
      else
        this.Stop(false);
    }

    /// <summary>
    /// Casts a 0.1-unit ray along forward against the Stage layer, and only when StageHitStop is
    /// set.
    /// </summary>
    private bool HitToObstacle()
    {
        if (!this.m_actionData.StageHitStop)
            return false;
        return ixnoRia.Collision.RayCheck(this.m_transform.position, this.m_transform.forward, 0.1f, "Stage", string.Empty);
    }

    /// <summary>
    /// Returns true when a positive lifetime has ended. Otherwise, with StopOutCamera set, leaving
    /// the one-floor range around the camera returns true. In every other case it returns true only
    /// outside the range scaled by CameraOutRangeRate, which is at least 2. The camera is the
    /// tutorial position when TutorialFlag is set.
    /// </summary>
    private bool IsCameraOutStop()
    {
        if (this.m_actionData.ExistenceFrame <= 0 || !this.m_actionData.IsActTimeEnd())
        {
            if (!this.m_actionData.StopOutCamera || (ixnoRia.Collision.CollisionX(this.m_tutorialFlag ? this.m_tragetCameraPos : CameraManager.Instance.transform.position, this.m_transform.position, StageFloorDB.FLOOR_ONE_WIDTH) && ixnoRia.Collision.CollisionY(this.m_tutorialFlag ? this.m_tragetCameraPos : CameraManager.Instance.transform.position, this.m_transform.position, StageFloorDB.FLOOR_ONE_HEIGHT)))
                return !ixnoRia.Collision.CollisionX(this.m_tutorialFlag ? this.m_tragetCameraPos : CameraManager.Instance.transform.position, this.m_transform.position, StageFloorDB.FLOOR_ONE_WIDTH * this.m_actionData.CameraOutRangeRate) || !ixnoRia.Collision.CollisionY(this.m_tutorialFlag ? this.m_tragetCameraPos : CameraManager.Instance.transform.position, this.m_transform.position, StageFloorDB.FLOOR_ONE_HEIGHT * this.m_actionData.CameraOutRangeRate);
        }
        return true;
    }

    /// <summary>
    /// While stopped, it waits for the delete timer and then hands over to AnimateLeave. An action
    /// type of None stays stopped.
    /// </summary>
    private void Stopping()
    {
      if (this.m_actionData.NowActionType == BulletActionData.ActionType.None)
        return;
      if (this.m_actionData.IsLastHoursCourse())
        this.m_nowState = Bullet.State.AnimateLeave;
    }

    /// <summary>
    /// Runs once, because IsActionStop makes later calls return early. The collider stays active
    /// only if IsHitAfterStop is set, and the ridable collider is enabled. Target hits pass true,
    /// which sets the delete timer's wait to 0 instead of DeleatFrame.
    /// </summary>
    private void Stop(bool deleatFrameNone)
    {
      if (this.m_actionData.IsActionStop)
        return;
      this.m_actionData.ActionStop();
      if (deleatFrameNone)
        this.m_actionData.DeleatFrameNone();
      this.m_nowState = Bullet.State.Stop;
      this.m_collider.ChangeCollider(this.m_actionData.IsHitAfterStop);
      this.RidableColliderActive(true);
    }

    private void StopChageSE()
    {
      if (this.m_chageSEManagNum == -1)
        return;
      GameParameter.stopSe(this.m_chageSEManagNum);
    }

    private void StopMoveSE()
    {
      if (this.m_moveSEManagNum == -1)
        return;
      GameParameter.stopSe(this.m_moveSEManagNum);
    }

    /// <summary>
    /// Replaces the one-shot callback that runs on the next hit that consumes it.
    /// </summary>
    public void SetHitAction(Action hitAction)
    {
      this.m_actionData.SetHitAction(hitAction);
    }

    /// <summary>
    /// Enter, stay and exit all run the same hit check, so a touching collider is tested on every
    /// physics step. The enemy list limits enemy damage to one hit each.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
      this.CheakTargetHit(col);
    }

    private void OnTriggerStay2D(Collider2D col)
    {
      this.CheakTargetHit(col);
    }

    private void OnTriggerExit2D(Collider2D col)
    {
      this.CheakTargetHit(col);
    }

    /// <summary>
    /// The stage and breakable checks run first, even after the bullet has stopped. Target damage
    /// is skipped once stopped unless IsHitAfterStop is set. The hit sound plays once per call if
    /// any target was hit.
    /// </summary>
    public void CheakTargetHit(Collider2D col)
    {
        m_attackInfo.ChangePosition(m_transform.position);
        if (col.gameObject.layer == LayerMask.NameToLayer("Stage") || col.gameObject.layer == LayerMask.NameToLayer("StagePhysics"))
        {
            // An attribute bullet touching a gimmick stops only if the gimmick accepts that
            // attribute. Normal bullets and other stage objects stop only when StageHitStop is
            // set.
            if (col.gameObject.tag == BattleDefineManager.Instance.GimmickTag && m_actionData.AattributeType != Constants.AttributeType.Normal)
            {
                GimmickDamage component = col.gameObject.GetComponent<GimmickDamage>();
                if (component != null && component.damageMagicGimiick(m_actionData.AattributeType))
                    Stop(false);
            }
            else if (m_actionData.StageHitStop)
                Stop(false);
        }
        // A breakable bullet touched by a player weapon's rigidbody starts its break animation.
        if (m_actionData.IsBreakable && col.attachedRigidbody != null && col.attachedRigidbody.gameObject.layer == LayerMask.NameToLayer("Weapon"))
        {
            WeaponBase component = col.attachedRigidbody.GetComponent<WeaponBase>();
            if (component != null && component.IsPlayerWeapon)
                Destroyed();
        }
        bool hitSe = false;
        if (!m_actionData.IsHitAfterStop && m_actionData.IsActionStop)
            return;
        // Player damage has no hit list, so it is attempted on every trigger callback. m_isHit and
        // the sound depend on damage returning true, while HitStop and the hit action apply on any
        // contact.
        if (m_data.HasTargetType(BulletManager.TaegetType.Player) && col.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (PlayerController.Instance.damage(m_attackInfo.AttackData))
            {
                m_isHit = true;
                hitSe = true;
            }
            if (m_actionData.HitStop)
                Stop(true);
            m_actionData.ConsumeHitAction();
        }
        if (m_data.HasTargetType(BulletManager.TaegetType.Enemy) && col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            if (col.gameObject.CompareTag(BattleDefineManager.Instance.GimmickTag))
            {
                EnemyGimmick component = col.gameObject.GetComponent<EnemyGimmick>();
                // Gimmick enemies are damaged with the player's weapon type, once each. A rejected
                // hit plays the no-hit sound.
                if (component != null && !m_hitEnemyList.Contains(component.gameObject))
                {
                    m_hitEnemyList.Add(component.gameObject);
                    if (!component.Damage(PlayerController.Instance.WeaponType, m_transform.position))
                        GameParameter.playSe(m_noHitSeId, false);
                }
            }
            if (col.gameObject.CompareTag("DamageArea"))
            {
                EnemyBase component = col.attachedRigidbody.GetComponent<EnemyBase>();
                // Returning here also skips the bullet check and the hit sound for this call.
                if (m_hitEnemyList.Contains(component.gameObject))
                    return;
                m_hitEnemyList.Add(component.gameObject);
                if (m_data.HasHitToKillType(BulletManager.TaegetType.Enemy))
                {
                    // A kill-type hit kills any enemy except the one whose UniqueID matches the
                    // bullet's owner.
                    if (component.UniqueID != m_actionData.OwnerId)
                    {
                        component.KillSelf(true);
                        m_isHit = true;
                        hitSe = true;
                        m_actionData.ConsumeHitAction();
                        if (m_actionData.HitStop)
                            Stop(true);
                    }
                }
                else
                {
                    if (component.damage(m_attackInfo.AttackData))
                    {
                        m_isHit = true;
                        hitSe = true;
                        m_actionData.ConsumeHitAction();
                    }
                    if (m_actionData.HitStop)
                        Stop(true);
                    // Ice freezes the enemy for the player weapon's FreezeFrame, even if the
                    // damage call returned false.
                    if (m_actionData.AattributeType == Constants.AttributeType.Ice)
                        component.ActionFreeze(PlayerController.Instance.Weapon.FreezeFrame);
                }
            }
        }
        if (m_data.HasTargetType(BulletManager.TaegetType.Bullet) && col.gameObject.layer == LayerMask.NameToLayer("Bullet"))
        {
            // The other bullet's component may sit on the collider or on its parent. If neither
            // has it, the check ends.
            Bullet component = col.GetComponent<Bullet>();
            if (component == null)
            {
                if (col.transform.parent == null)
                    return;
                component = col.transform.parent.GetComponent<Bullet>();
                if (component == null)
                    return;
            }
            // Bullets with the same owner never damage each other.
            if (m_actionData.OwnerId != component.m_actionData.OwnerId)
            {
                component.Damage(m_attackInfo.AttackData);
                hitSe = true;
            }
        }
        if (!hitSe)
            return;
        GameParameter.playSe(m_hitId, false);
    }

    /// <summary>
    /// Unregisters from BulletManager, then ends sounds and effects and destroys the object.
    /// </summary>
    public void Disappear()
    {
      BulletManager.Instance.Remove(this);
      this.StopChageSE();
      this.StopMoveSE();
      this.m_useEffect.Deleat();
      UnityEngine.Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// Does the same cleanup as Disappear without calling BulletManager.Instance.Remove.
    /// </summary>
    public void Discard()
    {
      this.StopChageSE();
      this.StopMoveSE();
      this.m_useEffect.Deleat();
      UnityEngine.Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// Skips any remaining motion, and the next update runs the leave animation.
    /// </summary>
    public void ToDisappearanceOperating()
    {
      this.m_nowState = Bullet.State.AnimateLeave;
    }

    /// <summary>
    /// Marks the bullet as broken so LeaveAction uses the break effect and sound.
    /// </summary>
    public void Destroyed()
    {
      this.m_isDestroyed = true;
      this.ToDisappearanceOperating();
    }

    private void RidableColliderActive(bool active)
    {
      if (!(this.m_ridableCollider != null))
        return;
      this.m_ridableCollider.gameObject.SetActive(active);
    }

    /// <summary>
    /// Returns false and does nothing when the bullet is invincible. Otherwise the bullet is
    /// removed at once through Disappear, skipping the leave animation. A Fire attack first spawns
    /// an effect at the world origin.
    /// </summary>
    public bool Damage(Attak.AttackData attackData)
    {
      if (this.m_actionData.IsInvincible)
        return false;
      if (attackData.m_attributeType == Constants.AttributeType.Fire)
        SingletonMonoBehaviour<EffectManager>.Instance.Create(1074, Vector3.zero, Quaternion.identity, null, false, 0, true).SetSize(1.5f, ParticleSystemScalingMode.Local);
      this.Disappear();
      return true;
    }

    /// <summary>
    /// Phase that update dispatches on. None is the default before Init.
    /// </summary>
    public enum State
    {
      None,
      AnimateChage,
      AnimateShot,
      AnimateLeave,
      Operating,
      RunPrior,
      Stop,
      Disappear,
    }
}
