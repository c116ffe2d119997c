/*
 * Runs a floating boss that cycles through shot, stone-fall, summon, large-ball and beam actions,
 * choosing on every Action call which step to run from the enemy state's current action and step
 * number. Only attacks whose attribute matches the current entry of the reception table deal
 * damage. Each stone-fall teleport moves to the next entry and refreshes the model tint and the
 * aura bullet at its feet. HP thresholds advance the phase, and at or below half HP the strong
 * action table replaces the normal one. Init must run before Action, since it builds the tables,
 * the move points and the first aura.
 */
using GarraLix.Audio;
using ixnoRia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Seth : EnemyBase
{
    /// <summary>
    /// Init casts these values to EnemyState.State and Action casts them back, so each member's
    /// position must match the state value it stands for.
    /// </summary>
    private enum ActionType
    {
        ShotAttack,
        FallAttack,
        Summon,
        LargeBall,
        Beam,
    }
    /// <summary>
    /// EnemyState phase numbers, which start at 0 and go up by one on each NextPhase.
    /// </summary>
    private static class Phase
    {
        public const int First = 0, Second = 1, Third = 2, Fourth = 3, Fifth = 4, Sixth = 5;
    }
    /// <summary>
    /// SetReceptionElement builds one entry per m_validElement item. Each entry holds the attribute
    /// that can hurt Seth while it is current, plus the tint, grayscale flag and aura bullet id
    /// used meanwhile.
    /// </summary>
    private struct ReceptionElement
    {
        public Constants.AttributeType m_validElement;
        public Color m_color;
        public bool m_grayScale;
        public int m_useAuraBulletId;
    }

    // 石が降ってくる最大数
    [SerializeField]
    int m_fallMaxNum = 20;

    // 受付属性.
    private ReceptionElement[] m_receptionElementTable;
    // 有効属性.
    [SerializeField]
    Constants.AttributeType[] m_validElement;
    // 攻撃を飛ばす場所
    [SerializeField]
    private Transform[] m_beamShotPos;

    // 撃つ方向のリスト　一度左右セットで使用したら別のを使うように
    private Transform[] m_nowShotPos;
    // 飛ばす弾の数
    [SerializeField]
    int m_shotMaxCount = 1;
    // 飛ばす間隔
    [SerializeField]
    float m_shotIntervalFrame = (60.0f * 1.0f);
    // 撃ち終わってから行動するまでの待機時間
    [SerializeField]
    int m_shotWaitFrame = (60 * 3);      // エフェクト出すために3秒待ち

    // ビームをチャージする時間
    [SerializeField]
    int m_beamChageFrame = 60;    // 1秒

    // チャージの中心点
    [SerializeField]
    Transform m_centerTransform;

    // 色
    [SerializeField]
    Color[] m_color;
    // いろ
    int m_nowColorIndex;

    /// <summary>
    /// Passed to setEventShake at stone-fall landing; it turns off the player's ground control
    /// check, which FallAttackAction step 3 turns on just before the shake.
    /// </summary>
    private Action m_action = () =>
        {
            PlayerController.Instance.EnableGroundControlCheck = false;
        };

    // outlist
    [SerializeField]
    ActionType[] m_tList;

    // アクションリスト
    [SerializeField]
    ActionType[] m_actionList;
    // 行動
    [SerializeField]
    ActionType[] m_strongActionList;

    // 使用しているエフェクトのリスト
    List<Effect> m_effectList;
    // アンク表示用
    [SerializeField]
    Transform m_ankhEffectPoint;

    /// <summary>
    /// Teleport destinations read from the event ids. FallAttackAction takes the next point, or the
    /// center point in the Second, Fourth and Sixth phases.
    /// </summary>
    EnemyMovePoint m_movePoint;
    int m_nowShotCount;
    float m_count;

    Effect m_ankhEffect;

    /// <summary>
    /// Aura bullet returned by CreateAuraFire. It is kept so FallAttackAction can remove it before
    /// teleporting and create one for the new element after landing.
    /// </summary>
    Bullet m_footFireBullet;

    // 石が落ちる音のマネージャー番号を保存しとく
    int m_stoneFallSEManagNum;

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Init()
    {
        base.Init();

        // Summon is created only when absent, so a repeated Init keeps the existing instance.
        if (m_summon == null)
        {
            m_summon = new Summon();
            m_summon.InitFromEvent(m_caharaData.m_eventIds);
        }

        m_nowColorIndex = 0;
        m_effectList = new List<Effect>();

        // Table 0 holds the normal actions and table 1 the strong ones; CheckNextPahse switches to
        // table 1 at half HP.
        m_state.AddTable(Array.ConvertAll(m_actionList, e => (EnemyState.State)e));
        m_state.AddTable(Array.ConvertAll(m_strongActionList, e => (EnemyState.State)e));

        m_isBoss = true;
        m_isRevive = false;
        m_isAutoDisappear = false;
        m_state.SwitchTable(0, true);
        m_speed.x = 0.6f;
        m_count = 0;
        this.SetDistance = 20.0f;

        // The table must exist before ChageColor and CreateAuraFire read it. CreateAuraFire
        // indexes it without a null check, so m_validElement needs at least one entry.
        SetReceptionElement();
        ChageColor();

        m_movePoint = new EnemyMovePoint();
        m_movePoint.InitMovePoint(m_caharaData.m_eventIds);
        m_movePoint.SetNearPoint(m_transform.position);

        // 空中に浮くので落下狩りから無視する
        BattleManager.Instance.removeFallAreaChara(this);

        CreateAuraFire();
    }

    /// <summary>
    /// 行動
    /// </summary>
    public override void Action()
    {
        // Runs before the dispatch on every call, so HP thresholds are checked whatever action is
        // running.
        CheckNextPahse();

        // NowState is cast straight to ActionType; any state outside its range falls to default
        // and does nothing here.
        switch ((ActionType)m_state.NowState)
        {
            case ActionType.ShotAttack:
                ShotAction();
                break;

            case ActionType.FallAttack:
                FallAttackAction();
                break;

            case ActionType.Summon:
                // 召喚
                SummonAction();
                break;

            case ActionType.LargeBall:
                LargeBallAction();
                break;

            case ActionType.Beam:
                BeamAction();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so each HP threshold pairs with its own phase: below 70%
    /// in phase 0, below 50% in phase 2, below 25% in phase 4. The phase moves on, so each
    /// threshold fires only once. Example: a hit taking HP from 80% to 40% in phase 0 advances only
    /// to phase 1, but the strong table is chosen at once. While the state is Action2 nothing
    /// changes, and the check repeats on the next call.
    /// </summary>
    private void CheckNextPahse()
    {
        // 各フェーズの開始時に次のフェーズに進む
        if (m_hp.Rate() <= 0.7f && m_state.MatchesPhase(Phase.First) ||
            m_hp.Rate() <= 0.5f && m_state.MatchesPhase(Phase.Third) ||
            m_hp.Rate() <= 0.25f && m_state.MatchesPhase(Phase.Fifth))
        {
            if (m_state.NowState != EnemyState.State.Action2)
            {
                m_state.NextPhase();

                // From half HP on, the strong table is used.
                if (m_hp.Rate() <= 0.5f)
                {
                    m_state.SwitchTable(1, true);
                }
            }
        }
    }

    /// <summary>
    /// 召喚アクション
    /// </summary>
    private void SummonAction()
    {
        // Step order: raise the ankh, wait 150 frames, summon, wait for the animation to end, wait
        // 10 more frames, then take the next action.
        if (m_state.m_stepNum == 0)
        {
            m_anima.Atk2Anime(true);
            PlaySE(SE_ID.SETH_ANKH);
            m_state.NextStep();
            // The ankh effect is kept in a field so dead can discard it if Seth dies mid-summon.
            m_ankhEffect = EffectManager.Instance.Create(1096, Vector3.zero, Quaternion.identity, m_ankhEffectPoint, true, 120, false);
            m_ankhEffect.SetLocalPosition(Vector3.zero);
            // (60 * 2) + (60 * .5f) = 150 frames, which is 2.5 seconds at 60 frames per second.
            m_time.SetWaitFrame = (60 * 2) + (60 * .5f);
        }
        else if (m_state.m_stepNum == 1)
        {
            if (m_ankhEffect != null)
            {
                // The effect is re-zeroed on every call of the wait, so it stays on its anchor
                // point.
                m_ankhEffect.SetLocalPosition(Vector3.zero);
            }
            if (m_time.FrameOutCheck())
            {
                m_anima.Atk2Anime(false);
                m_state.NextStep();
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            // Summoning has a step of its own, so it runs exactly once before the wait on the
            // animation.
            m_summon.SummoningFromAllEventData(m_caharaData.m_eventIds);
            m_state.NextStep();
        }
        else if (m_state.m_stepNum == 3)
        {
            if (m_anima.EndAnima(true))
            {
                m_time.SetWaitFrame = 10;
                m_state.NextStep();
            }
        }
        else if (m_state.m_stepNum == 4)
        {
            if (m_time.FrameOutCheck())
            {
                m_state.NextAction();
            }
        }
    }

    /// <summary>
    /// 石を降らせるアクション
    /// </summary>
    private void FallAttackAction()
    {
        // Step order: jump and hide, teleport, land and re-arm the aura, drop stones, stop the
        // cracking sound, then choose the next state. Steps 2 and 3 start with plain if, so a step
        // that finishes can fall into the next step's check on the same call.
        if (m_state.m_stepNum == 0)
        {
            m_anima.JumpAnime(true);
            m_state.NextStep();
            // Body collision stays off through the jump and the teleport.
            m_weapon.enableColision(false);
        }
        else if (m_state.m_stepNum == 1)
        {
            // The model is hidden only once the jump animation is actually playing.
            if (!m_anima.IsJumpAnima())
            {
                return;
            }
            m_flash.ResetAlpha();
            // Alpha is set to 0 here and back to 1 in step 2. The 30-frame wait comes before the
            // move.
            m_flash.SetAlpha(20, 0f);
            m_time.SetWaitFrame = 30;
            m_state.NextStep();
            // The old aura is removed here, and step 3 creates one for the element chosen in step
            // 2.
            m_footFireBullet.Disappear();
        }

        if (m_state.m_stepNum == 2)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_flash.SetAlpha(10, 1.0f);
            EnemyMovePoint.MovePoint nextMovePoint = m_movePoint.GetNextPoint();
            // These are the odd-numbered phases that CheckNextPahse has just entered; in them Seth
            // goes to the center point instead of the next point in the cycle.
            if (m_state.MatchesPhase(Phase.Second) ||
                m_state.MatchesPhase(Phase.Fourth) ||
                m_state.MatchesPhase(Phase.Sixth))
            {
                nextMovePoint = m_movePoint.GetCenterPoint();
            }
            m_transform.position = nextMovePoint.m_point;
            Vector3 nowRot = m_transform.eulerAngles;
            nowRot.y = nextMovePoint.m_angleY;
            SetRotateModel(nowRot, 360.0f);
            m_state.NextStep();
            // Every teleport moves to the next accepted attribute, so the element that can hurt
            // Seth changes with each stone fall, for example Fire, Ice, Thunder, then Fire again.
            NextReceptionElement();
            ChageColor();
        }

        if (m_state.m_stepNum == 3)
        {
            if (!m_anima.EndAnima(true))
            {
                return;
            }
            PlaySE(SE_ID.SETH_LANDING);
            // 石が割れる音を鳴らして、番号を保存
            m_stoneFallSEManagNum = PlaySE(SE_ID.SETH_ROCK_CRACKING);
            m_weapon.enableColision(false);
            m_anima.JumpAnime(false);
            m_time.SetWaitFrame = 20;
            m_state.NextStep();
            // m_action, passed to the shake below, turns this off again.
            PlayerController.Instance.EnableGroundControlCheck = true;
            CameraManager.Instance.setEventShake(0.7f, m_action);
            // The new aura uses the bullet id of the entry chosen in step 2.
            CreateAuraFire();
        }
        else if (m_state.m_stepNum == 4)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextStep();
            // 180 frames after the stones are created, step 5 stops the cracking sound.
            m_time.SetWaitFrame = (60 * 3);
            PlaySE(SE_ID.SETH_ROCK_LANDING);
            FallAttack();

        }
        // 予告音を止める
        else if (m_state.m_stepNum == 5)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextStep();
            StopSE(m_stoneFallSEManagNum);

        }
        else if (m_state.m_stepNum == 6)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }

            // In the odd-numbered phases Seth is forced into Action4 instead of the table's next
            // action.
            if (m_state.MatchesPhase(Phase.Second) ||
                m_state.MatchesPhase(Phase.Fourth) ||
                m_state.MatchesPhase(Phase.Sixth))
            {
                m_state.SetState(EnemyState.State.Action4);
            }
            else
            {
                m_state.NextAction();
            }
        }
    }
    /// <summary>
    /// 落とす
    /// </summary>
    private void FallAttack()
    {
        // Creates one stone bullet per BossEffect1 event, in random order, up to m_fallMaxNum.
        int count = 0;
        int[] eventIds = m_caharaData.m_eventIds.ToArray();
        // Ordering by fresh Guids shuffles the ids, so when more points qualify than the cap, the
        // points that get stones change from cast to cast.
        int[] shuffleEventIds = eventIds.OrderBy(i => System.Guid.NewGuid()).ToArray();

        Vector3 rotate;
        rotate = new Vector3();
        float[] rotations = { 90, -90, 180, -180 };

        for (int i = 0; i < shuffleEventIds.Length; i++)
        {
            var data = EventManager.Instance.GetEventData(shuffleEventIds[i]);
            if (data.m_eventType != Constants.EventActionType.BossEffect1)
            {
                continue;
            }

            Vector3 setPosition = new Vector3(data.m_posX, data.m_posY);

            // Points that CollisionX reports within 3.0 of Seth's position get no stone.
            if (ixnoRia.Collision.CollisionX(m_transform.position, setPosition, 3.0f))
            {
                continue;
            }

            BulletManager.Data bulletData = new BulletManager.Data();
            bulletData.AddTargetType(BulletManager.TaegetType.Player);
            bulletData.AddTargetType(BulletManager.TaegetType.Enemy);
            bulletData.SetHitToKillType(BulletManager.TaegetType.Enemy);

            bulletData.m_atk = AttackInfo.AttackData.m_atk;
            // The speed comes from the third object id of the event data.
            bulletData.m_speed = (data.m_objectIds[2]);
            // Each stone waits 5 frames longer than the one before it (20, 25, 30 and so on), so
            // the stones fall in sequence.
            bulletData.m_addShotWaitFrame = 20 + (count * 5);
            bulletData.m_ownerId = UniqueID;

            // Random.Range with int bounds excludes the upper bound, so any of the four angles can
            // be picked.
            rotate.z = rotations[UnityEngine.Random.Range(0, rotations.Length)];
            BulletManager.Instance.Create(
                9109,
                bulletData,
                setPosition,
                Quaternion.Euler(rotate),
                m_target
            );

            count++;
            // The cap is checked after spawning, so with m_fallMaxNum at 0 or below one stone is
            // still created if any point qualifies.
            if (m_fallMaxNum <= count)
            {
                break;
            }
        }
    }

    /// <summary>
    /// 撃つ
    /// </summary>
    private void ShotAction()
    {
        // The shot counter is loaded here, and step 1 counts it down.
        if (m_state.m_stepNum == 0)
        {
            m_nowShotCount = m_shotMaxCount;
            m_anima.AtkAnime(true);
            m_state.NextStep();
        }

        else if (m_state.m_stepNum == 1)
        {
            // Fires each time the timer runs out and re-arms it with m_shotIntervalFrame. For
            // example, 3 shots at 60 frames give three bullets 60 frames apart.
            if (m_time.FrameOutCheck())
            {
                m_nowShotCount--;
                Shot(9101, m_shotPosition);
                m_time.SetWaitFrame = m_shotIntervalFrame;
            }

            // This is checked on the same call as the last shot, so the step ends as soon as the
            // counter reaches 0.
            if (m_nowShotCount <= 0)
            {
                m_state.NextStep();
                m_time.SetWaitFrame = m_shotWaitFrame;
                m_anima.AtkAnime(false);
                m_nowShotCount = m_shotMaxCount;
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            if (!m_anima.EndAnima(true))
            {
                return;
            }
            m_state.NextStep();
            // The wait is set again here, so the full m_shotWaitFrame runs from the end of the
            // animation.
            m_time.SetWaitFrame = m_shotWaitFrame;
        }
        else if (m_state.m_stepNum == 3)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextAction();
        }
    }

    /// <summary>
    /// 行動中の処理
    /// </summary>
    private void LargeBallAction()
    {
        // A 60-frame wind-up, one large ball fired from the center transform, then 240 frames (60
        // * (3 + 1)) before the phase moves on.
        if (m_state.m_stepNum == 0)
        {
            m_anima.Atk2Anime(true);
            PlaySE(SE_ID.JACKAL_VOICE);
            m_state.NextStep();
            m_time.SetWaitFrame = 60;
        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_anima.Atk2Anime(false);
            m_state.NextStep();
            Shot(9112, m_centerTransform.position, Quaternion.identity);
            m_time.SetWaitFrame = 60 * (3 + 1);
        }
        else if (m_state.m_stepNum == 2)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            // Moves to the next phase and forces Action2, during which CheckNextPahse does not
            // advance the phase.
            m_state.NextPhase();
            m_state.SetState(EnemyState.State.Action2);
        }
    }

    /// <summary>
    /// Shows charge effects at every beam position for m_beamChageFrame frames, then fires one beam
    /// from each position and waits 130 frames.
    /// </summary>
    private void BeamAction()
    {
        if (m_state.m_stepNum == 0)
        {
            m_anima.AtkAnime(true);
            PlaySE(SE_ID.JACKAL_VOICE);
            m_state.NextStep();
            m_time.SetWaitFrame = m_beamChageFrame;
            // 始点チャージビーム
            PlaySE(SE_ID.PREPARATION_BILLI);
            for (int i = 0; i < m_beamShotPos.Length; i++)
            {
                // Positions are flattened to z 0, matching the beams fired from the same points in
                // step 1.
                EffectManager.Instance.Create(
                    1106,
                    new Vector3(m_beamShotPos[i].position.x, m_beamShotPos[i].position.y, 0),
                    m_beamShotPos[i].rotation,
                    null,
                    true,
                    m_beamChageFrame,
                    false);

                Effect pierece = EffectManager.Instance.Create(
                    1108,
                    new Vector3(m_beamShotPos[i].position.x, m_beamShotPos[i].position.y, 0),
                    m_beamShotPos[i].rotation,
                    null,
                    true,
                    m_beamChageFrame,
                    false);

                // Only the second effect is stretched, and hierarchy scaling is used for it.
                pierece.SetSize(new Vector3(1.0f, 2.0f, 3.0f), ParticleSystemScalingMode.Hierarchy);
            }
        }
        else if (m_state.m_stepNum == 1)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_anima.AtkAnime(false);
            m_state.NextStep();
            m_time.SetWaitFrame = 130;
            for (int i = 0; i < m_beamShotPos.Length; i++)
            {
                Shot(9117, new Vector3(m_beamShotPos[i].position.x, m_beamShotPos[i].position.y, 0), m_beamShotPos[i].rotation);
            }
        }
        else if (m_state.m_stepNum == 2)
        {
            if (!m_time.FrameOutCheck())
            {
                return;
            }
            m_state.NextAction();
        }
    }

    /// <summary>
    /// Fires the aura bullet of the current reception entry at Seth's position; the returned bullet
    /// replaces m_footFireBullet.
    /// </summary>
    void CreateAuraFire()
    {
        m_footFireBullet = Shot(m_receptionElementTable[m_nowColorIndex].m_useAuraBulletId, m_transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Discards the ankh effect and stops the rock-cracking sound, which may still be active if
    /// Seth dies mid-action.
    /// </summary>
    protected override void dead()
    {
        if (m_ankhEffect != null)
        {
            m_ankhEffect.Discard();
        }
        StopSE(m_stoneFallSEManagNum);
        base.dead();
    }

    /// <summary>
    /// ダメージを判定
    /// </summary>
    /// <param name="attackData"></param>
    /// <returns></returns>
    public override bool damage(Attak.AttackData attackData)
    {
        // An attack whose attribute differs from the current entry returns false without reaching
        // base.damage.
        if (attackData.m_attributeType != m_receptionElementTable[m_nowColorIndex].m_validElement)
        {
            return false;
        }

        return base.damage(attackData);
    }

    void ChageColor()
    {
        // Returns early when SetReceptionElement left the table null.
        if (m_receptionElementTable == null) return;

        m_flash.SetColor(m_receptionElementTable[m_nowColorIndex].m_color);
        m_flash.SwichGrayscale(m_receptionElementTable[m_nowColorIndex].m_grayScale);
    }

    void NextReceptionElement()
    {
        // Advances with wrap-around: with 4 entries, index 3 goes back to 0.
        m_nowColorIndex++;
        if (m_receptionElementTable.Length <= m_nowColorIndex) m_nowColorIndex = 0;
    }

    void SetReceptionElement()
    {
        // With no attributes set, the table stays null.
        if (m_validElement.Length <= 0)
        {
            return;
        }

        // 受付属性.
        m_receptionElementTable = new ReceptionElement[m_validElement.Length];
        for (int i = 0; i < m_receptionElementTable.Length; i++)
        {
            m_receptionElementTable[i].m_validElement = m_validElement[i];
            // Grayscale is on only for the Count entry.
            m_receptionElementTable[i].m_grayScale = (m_validElement[i] == Constants.AttributeType.Count);
            // Thunder reads m_color[3], so m_color needs at least four colors. Attribute types
            // with no case keep default values: a zero color and aura bullet id 0.
            switch (m_validElement[i])
            {
                case Constants.AttributeType.God:
                case Constants.AttributeType.Count:
                    m_receptionElementTable[i].m_color = m_color[0];
                    m_receptionElementTable[i].m_useAuraBulletId = 9118;
                    break;
                case Constants.AttributeType.Fire:
                    m_receptionElementTable[i].m_color = m_color[1];
                    m_receptionElementTable[i].m_useAuraBulletId = 9122;
                    break;
                case Constants.AttributeType.Ice:
                    m_receptionElementTable[i].m_color = m_color[2];
                    m_receptionElementTable[i].m_useAuraBulletId = 9123;
                    break;
                case Constants.AttributeType.Thunder:
                    m_receptionElementTable[i].m_color = m_color[3];
                    m_receptionElementTable[i].m_useAuraBulletId = 9124;
                    break;
            }
        }
    }
}
