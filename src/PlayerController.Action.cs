/*
 * Runs the player's per-frame behaviour: ground detection, stick and button handling,
 * slope-aligned movement, sliding, ledge grabbing, the sword combo with charged magic, and pushing
 * or riding control balls. controlUpdate is the hub. It reads input, sets crouch and facing, and
 * lets ballUpdate adjust the speed. It may then hand off to the transform-floor move; otherwise it
 * applies slip or velocity and handles jump, ledge check and attacks in that order. Shared state
 * lives in m_state flags, the rigidbody velocity and the m_hit buffer, and groundCheck must run
 * first so the grounded fields describe the current frame.
 */
using UnityEngine;
using GarraLix.Audio;
using GarraLix.CommonInput;
using Collision = ixnoRia.Collision;

/// <summary>
/// プレイヤーの毎フレームの動作 : ground check, pad control, slip, ledge, sword and ball.
/// </summary>
public partial class PlayerController
{
    #region 接地
    /// <summary>
    /// Finds the highest walkable floor under the feet, and follows moving gimmicks stood on.
    /// </summary>
    private void groundCheck()
    {
        BattleDefineManager define = BattleDefineManager.Instance;
        bool isHit = false;
        Vector2 point = Vector2.zero;
        Vector2 normal = Vector2.up;
        Collider2D floor = null;
        // Side rays start at 45% of the standing half-width; with a width of 0.6 they run at x
        // −0.27, 0 and +0.27 from the feet, just inside the body edge.
        float halfWidth = m_defaultRectSize.x * 0.45f;

        // 中心と左右の端から下へ
        for (int side = -1; side <= 1; side++)
        {
            // Each ray starts GROUND_RAY_OFFSET above the feet and ends GROUND_RAY_DISTANCE below
            // them (0.5 + 0.1 = 0.6 long), so a floor slightly above the feet, as when sunk into a
            // slope, is still found.
            Vector3 origin = transform.position + new Vector3(halfWidth * side, GROUND_RAY_OFFSET, 0f);
            // num is the hit count written into the shared m_hit buffer, so hits must be read
            // before any other query reuses it.
            int num = Collision.GetRayHitObject(ref m_hit, origin, Vector3.down, GROUND_RAY_OFFSET + GROUND_RAY_DISTANCE);
            for (int i = 0; i < num; i++)
            {
                Collider2D hitCollider = m_hit[i].collider;
                // Triggers and colliders on the player's own rigidbody never count as floor.
                if (hitCollider.isTrigger || hitCollider.attachedRigidbody == m_rigidbody)
                {
                    continue;
                }
                if (!(hitCollider.CompareTag(define.StageTag) ||
                    hitCollider.CompareTag(define.GimmickTag) ||
                    hitCollider.CompareTag(define.NoMoveFollowGimmickTag) ||
                    hitCollider.CompareTag(define.ControlBallTag) ||
                    hitCollider.CompareTag(define.BigBallTag) ||
                    hitCollider.CompareTag(define.RidableObject)))
                {
                    continue;
                }
                // 登れない坂は床にしない
                if (AcceptableFloorAngle < Mathf.Abs(GameParameter.getDegBetweenUpAndVectorHaveDir(m_hit[i].normal)))
                {
                    continue;
                }
                // Across all three rays the highest point wins; on equal heights the earlier ray,
                // left before centre before right, is kept.
                if (isHit && m_hit[i].point.y <= point.y)
                {
                    continue;
                }
                isHit = true;
                point = m_hit[i].point;
                normal = m_hit[i].normal;
                floor = hitCollider;
            }
        }

        // 上昇中は着地しない(地面に沿って登っている時は除く)
        m_isGround = isHit && (m_rigidbody.velocity.y <= GROUND_VELOCITY_Y || m_isGround);
        // While airborne the collider is null and the normal is straight up, so setMoveVelocity
        // and ballUpdate only read real floor data when grounded.
        m_groundCollider = m_isGround ? floor : null;
        m_groundNormal = m_isGround ? normal : Vector2.up;
        if (m_isGround)
        {
            // Airborne frames keep the last floor height, so the foot IK and IsStep still refer to
            // it.
            m_groundPosY = point.y;
        }

        m_groundIK.ActiveFootIK = m_isGround;
        m_groundIK.GroundPosY = m_groundPosY;
        if (m_floorCheckCollider != null)
        {
            m_floorCheckCollider.enabled = m_isGround;
        }

        // 動くギミックに乗っている間はその子になって一緒に動く
        if (m_isGround && (floor.CompareTag(define.GimmickTag) || floor.CompareTag(define.RidableObject)))
        {
            // Re-parenting happens only on a change, and worldPositionStays keeps the player from
            // snapping when it is attached.
            if (transform.parent != floor.transform)
            {
                transform.SetParent(floor.transform, true);
            }
        }
        else
        {
            // Any other floor, or none, returns the player to its spawn parent.
            resetParent();
        }
    }

    /// <summary>
    /// Runs after groundCheck: landing clears the jump states and starts a LANDING_FRAME count;
    /// stepping off a ledge without jumping counts as the first jump, so a double jump is still
    /// possible.
    /// </summary>
    private void jumpStateUpdate()
    {
        if (m_isGround)
        {
            // On the first grounded frame after a jump the counter is set to 5, so JumpLanding is
            // removed on the fifth grounded frame after that.
            if (m_state.IsState(PlayerState.State.JumpOnce) || m_state.IsState(PlayerState.State.JumpTwice))
            {
                // 着地
                m_state.RemoveJumpState();
                m_animation.Jump(false);
                m_animation.Jump2(false);
                m_landingFrame = LANDING_FRAME;
                GameParameter.playSe(SE_ID.LANDING);
            }
            else if (m_state.IsJumpLanding() && --m_landingFrame <= 0)
            {
                m_state.RemoveState(PlayerState.State.JumpLanding);
            }
        }
        else if (!m_state.IsJump() && !m_state.IsState(PlayerState.State.Hang))
        {
            // 足場から落ちた時も一段目のジャンプ中とする
            m_state.SetState(PlayerState.State.JumpOnce);
            m_animation.Jump(true);
        }
    }

    /// <summary>
    /// Sets the horizontal speed; on a slope the body moves along the floor instead.
    /// </summary>
    private void setMoveVelocity(float moveX)
    {
        Vector2 velocity = m_rigidbody.velocity;
        // On a tilted floor the floor tangent (normal.y, −normal.x) is scaled by moveX and also
        // replaces the vertical speed; e.g. normal (−0.6, 0.8) and moveX 2 give (1.6, 1.2),
        // climbing at the same speed of 2.
        if (m_isGround && FLAT_NORMAL_X < Mathf.Abs(m_groundNormal.x))
        {
            velocity = new Vector2(m_groundNormal.y * moveX, -m_groundNormal.x * moveX);
        }
        else
        {
            // In the air or on flat floor only x is set, so gravity and jump speed keep working on
            // y.
            velocity.x = moveX;
        }
        m_rigidbody.velocity = velocity;
    }
    #endregion

    #region 操作
    private void controlUpdate(bool isHitStop)
    {
        InputManager input = InputManager.Instance;

        // ポーズ
        if (m_enableButtonPlus && input.Just(ButtonType.PLUS))
        {
            PauseWindow.Open();
            // The pause skips the rest of this frame's control.
            return;
        }

        if (m_state.IsState(PlayerState.State.Hang))
        {
            // While hanging, only climbing or letting go is read.
            hangUpdate(input);
            return;
        }

        float horizontal = input.GetHorizontalPow();
        // Tilt under STICK_MOVE (0.2) is no input; above it only the sign is kept, so 0.5 and 1.0
        // both give 1.
        float inputDir = Mathf.Abs(horizontal) < STICK_MOVE ? 0f : Mathf.Sign(horizontal);

        // Crouching needs the ground and a downward tilt of at least 0.8; when airborne the crouch
        // is cleared.
        setCrouch(m_isGround && input.GetVerticalPow() <= -STICK_CROUCH);

        // 振っている間は向きを変えない
        if (inputDir != 0f && !m_state.IsState(PlayerState.State.Attacking))
        {
            setDir(inputDir);
        }

        // A crouch stops movement but still lets the player turn. With a tilt of 0.5 the move type
        // is walk, and 0.9 gives dash.
        float moveDir = m_state.IsCrouch() ? 0f : inputDir;
        int moveType = moveDir == 0f ? MOVE_NONE : (Mathf.Abs(horizontal) < STICK_DASH ? MOVE_WALK : MOVE_DASH);
        float speed = (moveType == MOVE_DASH ? m_dashSpeed : m_walkSpeed) * m_movePosPowerRate;
        // ballUpdate may replace the speed with walk speed, or 0 when a pushed ball is blocked.
        speed = ballUpdate(moveDir, speed);

        // 遷移床のスタート地点から進むと向こうまで運ばれる
        if (m_isGround && moveDir != 0f && BattleManager.Instance.inStartPointCheck(transform.position) &&
            BattleManager.Instance.getTransformFloorMoveDir() == moveDir)
        {
            // Entering the start point in the floor's direction ends attacks and hands later
            // frames to transformFloorUpdate; this frame's velocity is left as it was.
            endAttackAll();
            m_isTransformFloorMove = true;
            m_transformFloorDir = moveDir;
            return;
        }

        float moveX = moveDir * speed;
        // With no direction on a slippery stage the slide supplies the speed; any direction, or
        // leaving the ground, ends the slide.
        if (moveDir == 0f && m_isGround && enableSlip())
        {
            moveX = slipUpdate();
        }
        else if (m_state.IsState(PlayerState.State.Slip))
        {
            EndSlip();
        }
        setMoveVelocity(moveX);
        setMoveAnima(moveType);

        // ジャンプ
        if (m_enableButtonA && input.Just(ButtonType.A))
        {
            if (m_isGround)
            {
                // A ground jump needs no other state; the second jump needs JumpOnce,
                // EnableJumpTwice and the Foot part.
                jump(false);
            }
            else if (m_state.IsJumpOnce() && m_enableJumpTwice && hasGodParts(GodParts.Foot))
            {
                jump(true);
            }
        }

        // Runs after the velocity is set, so hangCheck sees this frame's fall speed.
        hangCheck(inputDir);

        // canAttack only gates starting a new swing; a swing or charge already running keeps
        // updating while holding a cat or a ball.
        attackUpdate(input, isHitStop, m_activeWeapon && m_hugCat == null && m_controlBall == null);
    }

    private void noControlUpdate()
    {
        endAttackAll();
        releaseBall();
        setCrouch(false);
        setMoveAnima(MOVE_NONE);
        // 被弾の吹き飛びと崖つかまりはそのまま
        if (!m_state.IsDuringDamage() && !m_state.IsState(PlayerState.State.Hang))
        {
            // Horizontal speed is zeroed except during the damage knock-back or a ledge hang,
            // which keep their own motion.
            setMoveVelocity(0f);
        }
    }

    private void jump(bool isTwice)
    {
        // The jump sets only the vertical speed (10 × JumpPowerRate by default) and keeps the
        // horizontal speed.
        m_rigidbody.velocity = new Vector2(m_rigidbody.velocity.x, m_jumpPower * m_jumpPowerRate);
        // groundCheck only accepts a rising body if it was already grounded, so clearing the flag
        // here stops the next check from holding the player on the floor.
        m_isGround = false;
        setCrouch(false);
        m_state.RemoveState(PlayerState.State.JumpLanding);
        if (isTwice)
        {
            m_state.SetState(PlayerState.State.JumpTwice);
            m_animation.Jump2(true);
        }
        else
        {
            m_state.SetState(PlayerState.State.JumpOnce);
            m_animation.Jump(true);
        }
        GameParameter.playSe(SE_ID.JUMP);
        // Jumping leaves any gimmick the player was riding.
        resetParent();
    }

    private void setMoveAnima(int type)
    {
        // The early return makes per-frame calls cheap; the animator and state change only when
        // the type changes.
        if (m_moveAnimaType == type) return;
        m_moveAnimaType = type;
        m_animation.Walk(type == MOVE_WALK);
        m_animation.Dash(type == MOVE_DASH);
        if (type == MOVE_WALK)
        {
            m_state.SetState(PlayerState.State.Wake);
        }
        else if (type == MOVE_DASH)
        {
            m_state.SetState(PlayerState.State.Dash);
        }
        else
        {
            m_state.RemoveState(PlayerState.State.Wake);
            m_state.RemoveState(PlayerState.State.Dash);
        }
    }

    private void setCrouch(bool isCrouch)
    {
        // As with setMoveAnima, only a change reaches the animator and the state.
        if (m_isCrouchAnima == isCrouch) return;
        m_isCrouchAnima = isCrouch;
        m_animation.Crouch(isCrouch);
        if (isCrouch)
        {
            m_state.SetState(PlayerState.State.Crouch);
        }
        else
        {
            m_state.RemoveState(PlayerState.State.Crouch);
        }
    }

    private void setShakeGroundAnima(bool isShake)
    {
        if (m_isShakeGroundAnima == isShake) return;
        m_isShakeGroundAnima = isShake;
        m_animation.ShakeGround(isShake);
    }

    private void timerUpdate()
    {
        // Timers count Update frames; with the defaults of 20 and 90, the stun ends at frame 20
        // and Invincible covers the remaining 70 frames.
        if (m_state.IsDuringDamage() && --m_damageTimer <= 0)
        {
            m_state.RemoveState(PlayerState.State.Damage);
            m_animation.Damage(false);
            if (0 < m_invincibleTimer)
            {
                m_state.SetState(PlayerState.State.Invincible);
            }
        }
        // Invincibility ends only on the frame the counter reaches exactly zero; enemy weapon
        // colliders are refreshed so they can hit again.
        if (0 < m_invincibleTimer && --m_invincibleTimer == 0)
        {
            m_state.RemoveState(PlayerState.State.Invincible);
            // 当てた敵の武器がまた当たるようにする
            BattleManager.Instance.refreshWeaponCollider();
        }
        if (0f < m_ankhTime)
        {
            // The ankh timer counts seconds and may go below zero; isInvincibe only tests whether
            // it is above zero.
            m_ankhTime -= Time.deltaTime;
        }
    }
    #endregion

    #region 滑り
    /// <summary>
    /// 滑る床か
    /// </summary>
    public bool enableSlip()
    {
        // False when no StageInfoManager exists.
        return StageInfoManager.IsInstance && StageInfoManager.Instance.StageEffect_Slip;
    }

    /// <summary>
    /// Stops sliding at once.
    /// </summary>
    public void EndSlip()
    {
        // Returning when not sliding means the many callers do not zero the horizontal speed.
        if (!m_state.IsState(PlayerState.State.Slip)) return;
        m_state.RemoveState(PlayerState.State.Slip);
        m_slipSpeed = 0f;
        m_rigidbody.velocity = new Vector2(0f, m_rigidbody.velocity.y);
    }

    /// <summary>
    /// Letting go of the stick while moving starts a slide that decays each frame.
    /// </summary>
    private float slipUpdate()
    {
        if (!m_state.IsState(PlayerState.State.Slip))
        {
            // m_moveAnimaType still holds last frame's type, because setMoveAnima runs after this,
            // so a slide starts only if the player was walking or dashing.
            if (m_moveAnimaType == MOVE_NONE) return 0f;
            m_state.SetState(PlayerState.State.Slip);
            m_slipSpeed = m_slipPower * m_dir;
        }
        float moveX = m_slipSpeed * m_movePosPowerRate;
        // Speed decays geometrically: 3, 2.85, 2.71… With rate 0.95 it drops below 0.01 after
        // about 111 frames.
        m_slipSpeed *= m_slipDownRate;
        if (Mathf.Abs(m_slipSpeed) < SLIP_END_SPEED)
        {
            EndSlip();
        }
        // The speed before decay is returned, so the frame that ends the slide still moves.
        return moveX;
    }
    #endregion

    #region 崖
    /// <summary>
    /// With the Arm god part, grabs a ledge whose edge is at hand height while falling toward it.
    /// </summary>
    private void hangCheck(float inputDir)
    {
        // The check runs only while airborne, not rising, pressing toward a wall, and with the Arm
        // part.
        if (m_isGround || inputDir == 0f || 0f < m_rigidbody.velocity.y || !hasGodParts(GodParts.Arm))
        {
            return;
        }
        // The hand sits at the top of the standing rectangle: feet + rect offset y + rect height.
        Vector3 hand = transform.position + new Vector3(0f, m_defaultRectOffset.y + m_defaultRectSize.y, 0f);
        Vector3 dir = Vector3.right * inputDir;
        float reach = m_defaultRectSize.x / 2f + HANG_REACH;
        // 手の高さに壁があり、その上は空いている
        if (!Collision.RayCheck(hand, dir, reach, "Stage") ||
            Collision.RayCheck(hand + Vector3.up * HANG_SPACE, dir, reach, "Stage"))
        {
            return;
        }
        // The top is found by a downward ray from above the wall at full reach, HANG_SPACE long,
        // so it lands on the ledge surface.
        m_hangTopPos = Collision.GetRayHitPos(hand + Vector3.up * HANG_SPACE + dir * reach, Vector3.down, HANG_SPACE, "Stage");
        // zero means the ray found no top
        if (m_hangTopPos == Vector3.zero)
        {
            return;
        }
        endAttackAll();
        m_state.SetState(PlayerState.State.Hang);
        m_animation.Hang(true);
        // Zero gravity and velocity hold the player in place; endHang restores m_gravityScale.
        m_rigidbody.gravityScale = 0f;
        m_rigidbody.velocity = Vector2.zero;
    }

    /// <summary>
    /// A climbs onto the ledge, down lets go.
    /// </summary>
    private void hangUpdate(InputManager input)
    {
        if (m_enableButtonA && input.Just(ButtonType.A))
        {
            endHang();
            m_animation.PlayHangClimd();
            // The feet are moved onto the ledge top at once, keeping depth.
            transform.position = new Vector3(m_hangTopPos.x, m_hangTopPos.y, transform.position.z);
        }
        else if (input.GetVerticalPow() <= -STICK_CROUCH)
        {
            // Letting go uses the crouch threshold, a downward tilt of 0.8.
            endHang();
        }
    }

    private void endHang()
    {
        if (!m_state.IsState(PlayerState.State.Hang)) return;
        m_state.RemoveState(PlayerState.State.Hang);
        m_animation.Hang(false);
        m_rigidbody.gravityScale = m_gravityScale;
    }
    #endregion

    #region 攻撃
    /// <summary>
    /// B swings (a press during a swing queues the next step); held on after the swings with an
    /// element and MP, it charges, and letting go once charged casts the magic.
    /// </summary>
    private void attackUpdate(InputManager input, bool isHitStop, bool canAttack)
    {
        if (m_state.IsState(PlayerState.State.Attacking))
        {
            // A B press during a swing is queued for the next step.
            if (input.Just(ButtonType.B))
            {
                m_isNextCombo = true;
            }
            // During hit stop the timer freezes, but presses are still queued.
            if (isHitStop) return;
            // AtkSpeed scales the timer: a 0.3 s swing lasts 0.15 s at speed 2.
            m_attackTimer -= Time.deltaTime * m_atkSpeed;
            if (0f < m_attackTimer) return;

            bool isCharge = m_state.IsState(PlayerState.State.AttackCharge);
            endAttackAll();
            // A finished magic attack never chains.
            if (isCharge) return;
            // 三段目は神威の剣だけ
            int maxCombo = WeaponType == Constants.AttributeType.God ? 3 : 2;
            if (m_isNextCombo && m_combo < maxCombo)
            {
                startAttack(m_combo + 1);
            }
            else if (enableCharge() && input.Keep(ButtonType.B))
            {
                // If no chain follows and B is still held, charging starts when the element is not
                // Normal and MP is at least 1.
                m_state.SetState(PlayerState.State.Charging);
            }
            return;
        }

        if (m_state.IsState(PlayerState.State.Charging))
        {
            // Releasing B casts only once the charge is complete; otherwise the charge is
            // cancelled.
            if (!input.Keep(ButtonType.B))
            {
                if (m_state.IsState(PlayerState.State.ChargeCheck))
                {
                    startMagic();
                }
                else
                {
                    endAttackAll();
                }
            }
            else if (!m_state.IsState(PlayerState.State.ChargeCheck) && input.Keep(ButtonType.B, m_chargeSecond))
            {
                // チャージ完了
                m_state.SetState(PlayerState.State.ChargeCheck);
                GameParameter.playSe(SE_ID.PLAYER_CHAGE);
                // The aura is parented to the player and kept until endAttackAll discards it.
                m_chargeEffect = EffectManager.Instance.Create(m_weaponState.GetAuraEffectId(), PlayerCenterPos, Quaternion.identity, transform, true);
                // 氷は弓、雷は槍を構える
                if (isSubWeaponMagic())
                {
                    bool isBow = WeaponType == Constants.AttributeType.Ice;
                    m_state.SetState(PlayerState.State.SubWeapon);
                    // The sword is hidden; ice shows the bow with arrows, and thunder shows the
                    // spear.
                    setWeaponActive(false, isBow, isBow, !isBow);
                    m_animation.BowReady(isBow);
                    m_animation.SpearReady(!isBow);
                }
            }
            return;
        }

        if (canAttack && input.Just(ButtonType.B))
        {
            startAttack(1);
        }
    }

    private void startAttack(int combo)
    {
        m_combo = combo;
        // Clearing the queue flag means each combo step needs its own press.
        m_isNextCombo = false;
        m_attackTimer = m_attackSecond;
        m_state.SetState(PlayerState.State.AttackNormal);
        m_state.SetState(PlayerState.State.Attacking);
        m_animation.Controller.ChageSpeed(m_atkSpeed);
        m_animation.Attack(combo, true);
        m_weapon.attackNormal(combo);
    }

    private bool enableCharge()
    {
        // A Normal element cannot charge, and MP must cover MAGIC_USE_MP (1).
        return WeaponType != Constants.AttributeType.Normal && MAGIC_USE_MP <= MPNow;
    }

    private void startMagic()
    {
        // Charging is still set here, so the full teardown runs: the aura is discarded and the
        // weapons are reset before the magic begins.
        endAttackAll();
        // One MP is spent, e.g. 3 becomes 2.
        setMP((short)(MPNow - MAGIC_USE_MP));
        // The magic lasts 0.8 s by default, counted down in attackUpdate with AtkSpeed.
        m_attackTimer = m_chargeAttackSecond;
        m_state.SetState(PlayerState.State.AttackCharge);
        m_state.SetState(PlayerState.State.Attacking);
        m_animation.Controller.ChageSpeed(m_atkSpeed);
        m_weapon.attackCharge();
        if (isSubWeaponMagic())
        {
            shotSubWeapon();
        }
        else
        {
            m_animation.ChargeAttack(true);
        }
        // 氷の溜め斬りは剣の当たり判定で斬る
        if (WeaponType == Constants.AttributeType.Ice)
        {
            m_weapon.ActiveCollider(0);
        }
        // 神の魔法は画面内の壊せるギミックにも当たる
        if (WeaponType == Constants.AttributeType.God)
        {
            GimmickManager.Instance.damageGodMagicInCamera();
        }
    }

    /// <summary>
    /// 氷の魔法は弓、雷の魔法は槍で撃つ
    /// </summary>
    private bool isSubWeaponMagic()
    {
        return WeaponType == Constants.AttributeType.Ice || WeaponType == Constants.AttributeType.Thunder;
    }

    /// <summary>
    /// Lets fly what was held ready (Tutorial.ShotSubWeapon): the bow's three ice arrows at the target ahead and 2 to
    /// either side of it, or the spear's thunder straight ahead.
    /// </summary>
    private void shotSubWeapon()
    {
        bool isBow = WeaponType == Constants.AttributeType.Ice;
        m_state.SetState(PlayerState.State.SubWeaponEnd);
        m_animation.BowAttack(isBow);
        m_animation.SpearAttack(!isBow);
        setWeaponActive(false, isBow, false, false);

        BulletManager.Data data = new BulletManager.Data();
        data.SetTargetType(BulletManager.TaegetType.Enemy);
        data.m_ownerId = gameObject.GetInstanceID();
        data.m_atk = GetMagicAttack();
        // The rotation is +90° about y facing right and −90° facing left.
        Quaternion rot = Quaternion.Euler(0f, 90f * m_dir, 0f);
        if (isBow)
        {
            data.m_actionType = BulletManager.ActionType.Parabola;
            data.m_angle = 45f;
            data.m_speed = 10f;
            // The target is placed 10 units ahead of the player.
            m_arrowTarget.localPosition = new Vector3(10f * m_dir, 0f, 0f);
            // Three arrows aim at the target shifted −2, 0 and +2 in x, each on a 45° arc at speed
            // 10.
            for (int i = -1; i <= 1; i++)
            {
                BulletManager.Instance.Create(9502, data, m_shotArrowTarget.position, rot, m_arrowTarget.position + Vector3.right * (2f * i));
            }
            GameParameter.playSe(SE_ID.MAGICAL_ICE);
        }
        else
        {
            data.m_actionType = BulletManager.ActionType.Horizontal;
            data.m_speed = 20f;
            // The spear bolt flies straight at speed 20.
            BulletManager.Instance.Create(9504, data, m_shotSpearTarget.position, rot);
            GameParameter.playSe(SE_ID.MAGICAL_THUNDER);
        }
    }

    /// <summary>
    /// The sword is put away while the bow or the spear is out (Tutorial.SetWeaponActive).
    /// </summary>
    private void setWeaponActive(bool isSword, bool isBow, bool isArrow, bool isSpear)
    {
        m_mainWeaponSword.SetActive(isSword);
        m_subWeaponBowWood.SetActive(isBow);
        for (int i = 0; i < m_subWeaponArrowWood.Length; i++)
        {
            m_subWeaponArrowWood[i].SetActive(isArrow);
        }
        m_subWeaponSpearWood.SetActive(isSpear);
    }

    /// <summary>
    /// Ends any swing, magic or charge; nothing happens when none is running.
    /// </summary>
    private void endAttackAll()
    {
        // Returning when nothing runs makes it cheap to call from every teardown path.
        if (!isAttack() && !m_state.IsState(PlayerState.State.Charging)) return;
        m_weapon.endAttack();
        m_animation.NormalAttackAnimaDown();
        m_animation.ChageAttackAnimaDown();
        m_animation.SubAttackAnimaDown();
        // startAttack scaled the animator by AtkSpeed, so the speed is put back to 1.
        m_animation.Controller.ChageSpeed(1f);
        m_state.RemoveNormalAttackState();
        m_state.RemoveSublAttackState();
        // The sword reappears only once the weapon is active.
        setWeaponActive(m_activeWeapon, false, false, false);
        if (m_chargeEffect != null)
        {
            m_chargeEffect.Discard();
            m_chargeEffect = null;
        }
    }

    public bool isAttack()
    {
        return m_state.IsState(PlayerState.State.AttackNormal) || m_state.IsState(PlayerState.State.AttackCharge);
    }

    /// <summary>
    /// True while the sword's hit window is open.
    /// </summary>
    public bool isAttacking()
    {
        return m_weapon.IsAttack;
    }

    public bool isNoChangeMainWeapon()
    {
        // Changing the main weapon is refused during charging as well as during attacks.
        return !isControl() || isDead() || m_isEventWalk || isAttack() || m_state.IsState(PlayerState.State.Charging);
    }

    /// <summary>
    /// True during a charged attack and while the bow or spear is held or shot.
    /// </summary>
    public bool IsNowMagicalAnimation()
    {
        return m_animation.IsNowMagicalAnimation() || m_state.IsNowMagcalActionState();
    }

    public void DoHitStop()
    {
        m_hitStop.Hit(HIT_STOP_FRAME, 0f);
    }

    public int GetMagicAttack()
    {
        return m_attackInfo.GetMagicAttack(WeaponType);
    }
    #endregion

    #region 球
    /// <summary>
    /// Pushes the control ball ahead or rides the one stood on while moving, and returns the
    /// player's own speed, which follows the ball.
    /// </summary>
    private float ballUpdate(float moveDir, float speed)
    {
        Ball ball = null;
        bool isRide = false;
        // A ball is taken only while grounded and moving: the one stood on is ridden, otherwise a
        // ray looks for one ahead.
        if (m_isGround && moveDir != 0f)
        {
            isRide = m_groundCollider.CompareTag(BattleDefineManager.Instance.ControlBallTag);
            ball = isRide ? m_groundCollider.GetComponentInParent<Ball>() : getFrontBall(moveDir);
        }
        if (ball == null)
        {
            releaseBall();
            return speed;
        }

        // A different ball, direction or ride mode releases the old ball and starts again.
        if (ball != m_controlBall || moveDir != m_controlBallDir || isRide != m_isRideBall)
        {
            releaseBall();
            // A ball that cannot move that way is not taken, and the normal speed is returned.
            if (!ball.isControlGround(moveDir))
            {
                return speed;
            }
            // While a ball is controlled the player moves at walk speed even if dashing, or stops
            // when the ball cannot move.
            m_controlBall = ball;
            m_controlBallDir = moveDir;
            m_isRideBall = isRide;
            if (isRide)
            {
                ball.rideOn(moveDir, m_walkSpeed);
            }
            else
            {
                ball.push(moveDir, m_walkSpeed);
            }
        }
        // 球が進めない時は一緒に止まる
        return ball.MovableGround ? m_walkSpeed * m_movePosPowerRate : 0f;
    }

    private Ball getFrontBall(float dir)
    {
        // The ray runs from the body centre, half the width plus 0.2 long, and overwrites the
        // groundCheck hits in m_hit.
        int num = Collision.GetRayHitObject(ref m_hit, PlayerCenterPos, Vector3.right * dir, m_defaultRectSize.x / 2f + BALL_PUSH_REACH);
        for (int i = 0; i < num; i++)
        {
            if (!m_hit[i].collider.isTrigger && m_hit[i].collider.CompareTag(BattleDefineManager.Instance.ControlBallTag))
            {
                // The first solid collider tagged as a control ball wins.
                return m_hit[i].collider.GetComponentInParent<Ball>();
            }
        }
        return null;
    }

    private void releaseBall()
    {
        if (m_controlBall == null) return;
        // The ball is released the same way it was taken, ridden or pushed.
        if (m_isRideBall)
        {
            m_controlBall.rideOff();
        }
        else
        {
            m_controlBall.release();
        }
        m_controlBall = null;
    }

    /// <summary>
    /// Called from OnAnimatorIK: hands reach out and the push motion plays while pushing a ball.
    /// </summary>
    public void pushBallCheckIK()
    {
        // Hand IK follows the push every call; the animation changes only on a change.
        bool isPush = m_controlBall != null && !m_isRideBall;
        m_groundIK.ActiveHandIK = isPush;
        if (m_isPushBallAnima == isPush) return;
        m_isPushBallAnima = isPush;
        m_animation.PushBall(isPush);
    }
    #endregion
}
