/*
 * Runs the scripted boss-fight cutscenes as an event action. The constructor turns the arrangement
 * type into a boss number and kind. EventStart then chooses one of four coroutines by event mode
 * and queues it on EventInvoker, and EventUpdate ends the action once that coroutine sets
 * m_exitEvent. The start sequence pans the camera to the gate, closes it, walks the player in, and
 * plays rock and glow effects on the mural before spawning the boss under a manual fade; the skip
 * variant reaches the same end state with a single fade. The exit sequence flashes and removes the
 * bosses, then either stages a last-boss fight or drops a treasure and opens the exit door. The
 * effect list, enemy list and rock flag are static, so every instance and coroutine shares them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarraLix;
using GarraLix.Audio;

/// <summary>
/// ボスイベントクラス.
/// </summary>
public class BossEvent : EventActionBase
{
    /// <summary>
    /// 殻玉をふれた際の効果音
    /// </summary>
    private readonly int BOSS_POP_SE         = 56;
    /// <summary>
    /// 卵が割れるときの効果音
    /// </summary>
    private readonly int BOSS_POP_SE2        = 77;
    /// <summary>
    /// 気の玉の効果音
    /// </summary>
    private readonly int BOSS_POP_SE3        = 33;
    /// <summary>
    /// ボス出現の効果音
    /// </summary>
    private readonly int BOSS_POP_SE4        = 37;
    /// <summary>
    /// ボス部屋に入った際の効果音
    /// </summary>
    private readonly int BOSS_CRUSHING_SE    = 59;
    /// <summary>
    /// オーブ出現の効果音
    /// </summary>
    private readonly int ORB_SE              = 57;
    /// <summary>
    /// 地震の効果音
    /// </summary>
    private int SHAKE_SE                     = 56;
    /// <summary>
    /// ドクンの効果音
    /// </summary>
    private readonly int DOKUN_SE            = 60;     

    /// <summary>
    /// Set in the constructor and read only by EventStart to pick the coroutine; modes it does not
    /// handle end the action at once.
    /// </summary>
    private Constants.EventActionType m_eventMode;
    /// <summary>
    /// 終了イベントかどうか.
    /// </summary>
    private bool m_exitEvent;
    /// <summary>
    /// ボス階の数.
    /// </summary>
    private int m_bossNumber;
    /// <summary>
    /// Passed to GimmickManager and EnemyManager to look up the gate, exit gate and boss lineup;
    /// the constructor always overwrites this default.
    /// </summary>
    private Constants.CharacterArrangementType m_arrangementType = Constants.CharacterArrangementType.Boss;
    private BossType m_bossType;
    /// <summary>
    /// 岩エフェクトフラグ
    /// </summary>
    private static bool m_endEffect_rock = false;
    /// <summary>
    /// ボスのエフェクトリスト
    /// </summary>
    private static List<Effect> m_bossEffects = new List<Effect>();

    /// <summary>
    /// ボスリストエネミー.
    /// </summary>
    private static List<EnemyBase> m_enemys = new List<EnemyBase>();

    /// <summary>
    /// Stopは強制停止のみ、完了時に終了したいときはtrueを入れておく形にしておく.
    /// </summary>
    private System.Action m_skipCallBack;

    /// <summary>
    /// ボスの種類.
    /// </summary>
    private enum BossType {
        /// <summary>
        /// Normal is the constructor's choice for the Boss arrangement, and also the default left
        /// for any arrangement type the constructor does not match.
        /// </summary>
        Normal,
        BossRush,
        LastBoss,
    }

    /// <summary>
    /// 新しいインスタンスを初期化.
    /// </summary>
    /// <param name="eventMode">イベント開始なのか終了なのか.</param>
    public BossEvent(Constants.EventActionType eventMode, Constants.CharacterArrangementType type)
    {
        // For Boss the boss number is the current stage number, so later checks against 8, 16, 24,
        // 32, 40 and so on compare stage numbers; rush entries get 1 to 4 and LastBoss gets 5.
        // Example: BossRush3 gives m_bossNumber 3 and BossRush. Any other type leaves m_bossNumber
        // at 0.
        m_eventMode = eventMode;
        m_arrangementType = type;
        if (type == Constants.CharacterArrangementType.Boss)
        {
            m_bossNumber = StageFloorDB.Instance.StageNo;
            m_bossType = BossType.Normal;
        } else if (type == Constants.CharacterArrangementType.BossRush1)
        {
            m_bossNumber = 1;
            m_bossType = BossType.BossRush;
        } else if (type == Constants.CharacterArrangementType.BossRush2)
        {
            m_bossNumber = 2;
            m_bossType = BossType.BossRush;
        }
        else if (type == Constants.CharacterArrangementType.BossRush3)
        {
            m_bossNumber = 3;
            m_bossType = BossType.BossRush;
        }
        else if (type == Constants.CharacterArrangementType.BossRush4)
        {
            m_bossNumber = 4;
            m_bossType = BossType.BossRush;
        }
        else if (type == Constants.CharacterArrangementType.LastBoss)
        {
            m_bossNumber = 5;
            m_bossType = BossType.LastBoss;
        }
    }

    /// <summary>
    /// イベント実行.
    /// </summary>
    public override void EventStart()
    {
        // Only the normal start allows skipping; the exit sequence explicitly forbids it, and the
        // skip and door-open modes leave the flag as it was.
        if (m_eventMode == Constants.EventActionType.StartBattle)
        {
            EventManager.Instance.EventSkipPossible = true;
            EventInvoker.Instance.AddCoroutineParallel(StartEvent(), null, true);
        }
        else if (m_eventMode == Constants.EventActionType.ExitBattle)
        {
            EventManager.Instance.EventSkipPossible = false;
            EventInvoker.Instance.AddCoroutineParallel(ExitEvent());
        }
        else if (m_eventMode == Constants.EventActionType.StartBattleSkip)
        {
            EventInvoker.Instance.AddCoroutineParallel(StartEventSkip());
        } else if (m_eventMode == Constants.EventActionType.BossExitOpen)
        {
            EventInvoker.Instance.AddCoroutineParallel(BossExitOpenEvent());
        } else
        {
            // EventUpdate ends the action only when a coroutine sets m_exitEvent, so without this
            // line an unhandled mode would never finish.
            IsEnd = true;
        }
    }

    /// <summary>
    /// イベントが終了しているかの確認
    /// </summary>
    public override void EventUpdate()
    {
        // Each coroutine sets m_exitEvent as its last meaningful step; this poll turns that into
        // IsEnd on the next update.
        if (m_exitEvent)
        {
            IsEnd = true;
            return;
        }
    }

    /// <summary>
    /// スキップ
    /// </summary>
    public override void EventSkip()
    {
        // The null check makes a skip with no callback a no-op, and clearing the field afterwards
        // means a repeated skip cannot run the same callback twice.
        if (m_skipCallBack != null)
        {
            m_skipCallBack();
        }
        m_skipCallBack = null;
    }

    /// <summary>
    /// ボス開始イベント.
    /// </summary>
    /// <returns>The event.</returns>
    IEnumerator StartEvent()
    {
        // The lists are static and may still hold entries from an earlier boss event or another
        // instance, so they are emptied before anything is added.
        m_enemys.Clear();
        EnemyManager.Instance.EnemyKillExceptBoss();
        AudioManager.Instance.StopBgm();
        m_bossEffects.Clear();
        // プレイヤーにある程度寄せたギミックをもってくる.
        BossGate gate = GimmickManager.Instance.GetControlBossGate(m_arrangementType);
        BossGateExit gateExit = GimmickManager.Instance.GetControlBossGateExit(m_arrangementType);
        BossMural bossMural = GimmickManager.Instance.GetBossMural();
        // カメラ位置.
        Vector3 cameraPos = CameraManager.Instance.TargetCamara.transform.position;
        Vector3 playerPos = PlayerController.Instance.transform.position;

        // Detaching the camera from player-follow lets setEventMove drive it; follow is restored
        // after the gate has closed.
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
        CameraManager.Instance.IsMoveFollowPlayerStop = true;
        float cameraWait = 1.0f;

        // カメラをドアまで引く.
        PlayerController.Instance.FullStop();
        bool wait = false;
        // The pan runs over cameraWait seconds from the current camera position to the gate, and
        // the loop below yields one frame at a time until the completion callback sets wait.
        CameraManager.Instance.setEventMove(cameraPos, new Vector2(gate.transform.position.x, gate.transform.position.y), cameraWait, () => {
            wait = true;
        });

        while (wait == false)
        {
            yield return 0;
        }

        // The coroutine polls IsClose before releasing the player, so the player stays frozen
        // until the gate reports itself fully closed.
        if (gate != null)
        {
            gate.Close(false);
        }
        if (gateExit != null)
        {
            gateExit.Close(false);
        }

        while(!gate.IsClose())
        {
            yield return 0;
        }
        yield return new WaitForSeconds(0.5f);
        PlayerController.Instance.ResumeFromFullStop();

        // The camera offset is 5 units, positive when the gate is at or left of the player's
        // starting x. Example: gate x 10, player x 12 gives +5. playerPos is the position captured
        // before the first pan.
        float cameraOffset = 5.0f * (((gate.transform.position.x <= playerPos.x) ? 1.0f : -1.0f));
        CameraManager.Instance.AddCameraOffset = new Vector2(cameraOffset, 0);
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
        CameraManager.Instance.IsMoveFollowPlayerStop = false;

        yield return new WaitForSeconds(1.0f);
        // After one second the offset shrinks to 2 units toward the mural: +2 when the mural's x
        // is at or right of the player's starting x, otherwise -2.
        cameraOffset = 2.0f * ((bossMural.transform.position.x >= playerPos.x) ? 1.0f : -1.0f);
        CameraManager.Instance.AddCameraOffset = new Vector2(cameraOffset, 0f);

        // プレイヤー歩き開始したか.
        bool exit = false;
        // EventWalk reports completion through its callback; the loop waits for it, then one more
        // second passes before the camera leaves the player.
        gate.EventWalk(() => {
            exit = true;
        });
        while (exit == false)
        {
            yield return 0;
        }
        yield return new WaitForSeconds(1.0f);

        // カメラをボス部屋に移動させる.
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
        Vector3 cameraPos2 = CameraManager.Instance.TargetCamara.transform.position;
        wait = false;
        // The pan to the gate's BossEventCameraPosition uses the same one-second duration and the
        // same callback-and-poll wait as the first pan.
        CameraManager.Instance.setEventMove(CameraManager.Instance.TargetCamara.transform.position, 
            new Vector2(gate.BossEventCameraPosition.x, gate.BossEventCameraPosition.y), 
            cameraWait, () => {
                wait = true;
            });

        while (wait == false)
        {
            yield return 0;
        }
        yield return new WaitForSeconds(1.0f);
        

        // エフェクトは触っても進み続ける.
        AudioManager.Instance.PlaySe(BOSS_POP_SE);

        // The shake is 5 seconds long. The rock flag is cleared before RockEffect starts; if a
        // skip or an earlier run had left it true, the loop would stop before its first spawn.
        CameraManager.Instance.setEventShake(5f,() => { });
        m_endEffect_rock = false;
        EventInvoker.Instance.AddCoroutineParallel(RockEffect(bossMural.transform.position));

        yield return new WaitForSeconds(1.5f);

        AudioManager.Instance.PlaySe(BOSS_POP_SE3);

        // Every effect created during the sequence goes into m_bossEffects so that the fade
        // callback can discard them all together.
        Effect loop_uzu = EffectManager.Instance.Create(1143, bossMural.transform.position, Quaternion.identity, null, true, -1, false);
        loop_uzu.SetSize(2f);
        m_bossEffects.Add(loop_uzu);

        yield return new WaitForSeconds(0.4f);

        // The default effect is 1145 at size 2, overridden for boss numbers 16, 24, 32 and 40.
        // Example: number 24 selects 1147 at size 2.2.
        int bosseffectid=1145;
        float bosseffectsize = 2f;

        if (m_bossNumber == 16)
        {
            bosseffectid = 1146;
            bosseffectsize = 1.8f;

        } else if (m_bossNumber == 24)
        {
            bosseffectid = 1147;
            bosseffectsize = 2.2f;

        }
        else if (m_bossNumber == 32)
        {
            bosseffectid = 1148;
            bosseffectsize = 2.4f;

        }
        else if(m_bossNumber == 40)
        {
            bosseffectid = 1149;
            bosseffectsize=1.9f;
        }

        Effect loop_hakkou = EffectManager.Instance.Create(bosseffectid, bossMural.transform.position, Quaternion.identity, null, false, 0, false);
        loop_hakkou.SetSize(bosseffectsize);
        m_bossEffects.Add(loop_hakkou);

        
        yield return new WaitForSeconds(1.0f);

        // Setting the flag stops RockEffect at its next check; rocks it has already spawned stay
        // in m_bossEffects until the fade discards them.
        m_endEffect_rock = true;
        yield return new WaitForSeconds(1.0f);
        AudioManager.Instance.PlaySe(BOSS_POP_SE2);

        Effect loop_bakuhatu = EffectManager.Instance.Create(1144, bossMural.transform.position, Quaternion.identity, null, false, 0, false);
        loop_bakuhatu.SetSize(3f);
        m_bossEffects.Add(loop_bakuhatu);

        yield return new WaitForSeconds(0.5f);

        // ボスを切り替える.
        float bossAuraPosY = 0f;
        float bossAuraSize = 3f;
        if (m_bossNumber == 32 || m_bossNumber == 40)
        {
            bossAuraPosY = 3f;
            bossAuraSize = 4.5f;
        }



        Effect bosseffect = null;
        wait = false;


        // The first callback does the scene swap and the second sets wait. The coroutine calls
        // Exit after one second and then polls wait. Inside the swap, the effects, shake and
        // sounds are stopped, the mural sprite is switched and the boss is spawned. Indexing
        // m_enemys[0] requires CreateBossBattle to return at least one enemy.
        Fade.Instance.PlayManual(() => {
            foreach (Effect Targeteffect in m_bossEffects)
            {
                Targeteffect.Discard();
            }
            m_bossEffects.Clear();
            
            CameraManager.Instance.endEventShake(true);
                
            AudioManager.Instance.StopSeAll();
            if (bossMural != null)
            {
                bossMural.SpriteSwitching();
            }
            m_enemys.AddRange(EnemyManager.Instance.CreateBossBattle(m_arrangementType));

            Vector3 bossAuraEffectPos = new Vector3(m_enemys[0].UpCorrectionPosition.x, m_enemys[0].UpCorrectionPosition.y + bossAuraPosY, m_enemys[0].UpCorrectionPosition.z);
            bosseffect = EffectManager.Instance.Create(1104, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
            bosseffect.SetSize(bossAuraSize);
            // Boss numbers 16 and 101 have event pedestals, which appear during the swap. The skip
            // sequence repeats the same check.
            if(m_bossNumber==16 || m_bossNumber == 101)
            {
                
                Pedestal[] pedestals = GimmickManager.Instance.GetEventPedestal();
                if (pedestals != null && pedestals.Length > 0)
                {
                    for (int i = 0; i < pedestals.Length; i++)
                    {
                        pedestals[i].Appear(0.1f);
                    }
                }
            }

            ScreenPostEffect.Instance.Play(ScreenPostEffect.Type.DifferentWorld, false, 0.1f);
        }, () => {
            wait = true;
        }, 1.0f, Color.white, false);
        

        yield return new WaitForSeconds(1.0f);
        Fade.Instance.Exit();
        while(wait == false)
        {
            yield return null;
        }

        // The camera centers on the first boss. For numbers 8, 40, 100 and 104 the target is
        // raised 1.5 units.
        Vector3 targetpos = m_enemys[0].Position;

        if(m_bossNumber == 8 || m_bossNumber == 40 || m_bossNumber == 100 || m_bossNumber == 104)
        {
            targetpos.y += 1.5f;
        }

        CameraManager.Instance.setEventMove(CameraManager.Instance.TargetCamara.transform.position, targetpos, 0.5f, () => { });

        yield return new WaitForSeconds(1.0f);
        AudioManager.Instance.PlaySe(BOSS_POP_SE4);
        // The aura is replaced by effect 1113 at the same size, but it is placed at the unoffset
        // UpCorrectionPosition. The post effect is then replayed with true and 30f in place of
        // false and 0.1f.
        bosseffect.Discard();
        Vector3 bossAuraEffectPos2 = new Vector3(m_enemys[0].UpCorrectionPosition.x, m_enemys[0].UpCorrectionPosition.y + bossAuraPosY, m_enemys[0].UpCorrectionPosition.z);
        Effect bosseffect2 = EffectManager.Instance.Create(1113, m_enemys[0].UpCorrectionPosition, Quaternion.identity, null, false, -1, true);
        bosseffect2.SetSize(bossAuraSize);
        ScreenPostEffect.Instance.Play(ScreenPostEffect.Type.DifferentWorld, true, 30f);
        yield return new WaitForSeconds(1.0f);

        // Follow is restored and the offset cleared. Setting m_exitEvent is followed by no further
        // yield, so the room flag, gimmick refresh, BGM and list clear all run in the same frame.
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
        CameraManager.Instance.AddCameraOffset = Vector2.zero;

        m_exitEvent = true;

        BattleManager.Instance.IsBossRoomAction = true;
        GimmickManager.Instance.setNeedUpdateLookBossRoom();
        AudioManager.Instance.PlayBgm(BGM_ID.BOSS);
        
        // The boss references were only needed for camera and aura placement, so the shared list
        // is emptied for the next event.
        m_enemys.Clear();
    }

    /// <summary>
    /// ボス開始イベントスキップ.
    /// </summary>
    /// <returns>The event.</returns>
    IEnumerator StartEventSkip()
    {
        // The skip performs no pans. Forcing the rock flag true stops any RockEffect left running
        // by an interrupted StartEvent, and the fade callback below discards whatever that run
        // added to m_bossEffects.
        EnemyManager.Instance.EnemyKillExceptBoss();
        AudioManager.Instance.StopBgm();
        AudioManager.Instance.StopSeAll();
        m_endEffect_rock = true;
        // プレイヤーにある程度寄せたギミックをもってくる.
        BossGate gate = GimmickManager.Instance.GetControlBossGate(m_arrangementType);
        BossGateExit gateExit = GimmickManager.Instance.GetControlBossGateExit(m_arrangementType);
        BossMural bossMural = GimmickManager.Instance.GetBossMural();
        Vector3 playerPos = PlayerController.Instance.transform.position;
        float cameraOffset = 5.0f * (((gate.transform.position.x <= playerPos.x) ? 1.0f : -1.0f));
        CameraManager.Instance.AddCameraOffset = new Vector2(cameraOffset, 0);

        yield return new WaitForSeconds(0.5f);

        bool wait = false;
        // Over a two-second black fade the gates close with true, the mural switches, and the boss
        // spawns only if m_enemys is empty. An interrupted StartEvent that already spawned the
        // boss still holds it there, so this check prevents a second spawn.
        Fade.Instance.PlayManual(() => {
            foreach (Effect Targeteffect in m_bossEffects)
            {
                Targeteffect.Discard();
            }
            m_bossEffects.Clear();



            ScreenPostEffect.Instance.Play(ScreenPostEffect.Type.DifferentWorld, true, 0.1f);
            gate.Close(true);
            if (gateExit != null)
            {
                gateExit.Close(true);
            }
            if (bossMural != null)
            {
                bossMural.SpriteSwitching();
            }
            if (m_enemys.Count == 0)
            {
                EnemyManager.Instance.CreateBossBattle(m_arrangementType);
            }
            if (m_bossNumber == 16 || m_bossNumber == 101)
            {
                Pedestal[] pedestals = GimmickManager.Instance.GetEventPedestal();
                if (pedestals != null && pedestals.Length > 0)
                {
                    for (int i = 0; i < pedestals.Length; i++)
                    {
                        pedestals[i].Appear(0.1f);
                    }
                }
            }

            CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;

            // Only the player's x is snapped to gate.BossEventPlayerPosition; y is kept. The
            // camera follows in 0.1 seconds while the screen is still faded.
            Vector3 pos = PlayerController.Instance.Player.transform.position;
            pos.x = gate.BossEventPlayerPosition.x;
            PlayerController.Instance.Player.transform.position = pos;
            CameraManager.Instance.setEventMove(CameraManager.Instance.TargetCamara.transform.position, pos, 0.1f, () => { });

        }, () => {
            wait = true;
        }, 2.0f, Color.black, true);
        yield return new WaitForSeconds(2.0f);
        Fade.Instance.Exit();
        while (wait == false)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
        CameraManager.Instance.IsMoveFollowPlayerStop = false;
        CameraManager.Instance.AddCameraOffset = Vector2.zero;

        m_exitEvent = true;

        BattleManager.Instance.IsBossRoomAction = true;
        GimmickManager.Instance.setNeedUpdateLookBossRoom();
        AudioManager.Instance.PlayBgm(BGM_ID.BOSS);

        // Resuming here releases a player left in FullStop by an interrupted StartEvent, because
        // the skip sequence never calls FullStop itself.
        PlayerController.Instance.ResumeFromFullStop();

        m_enemys.Clear();
    }

    /// <summary>
    /// ボス終了イベント.
    /// </summary>
    /// <returns>The event.</returns>
    IEnumerator ExitEvent()
    {
        bool wait = false;
        // exitDoorOpen becomes true only when this stage's treasure has already been collected; it
        // decides whether the exit door opens and whether the camera pans back.
        bool exitDoorOpen = false;

        // Battle teardown runs before the effects: boss-room action off, all bullets discarded,
        // camera reverse ended.
        EnemyManager.Instance.EnemyKillExceptBoss();
        BattleManager.Instance.IsBossRoomAction = false;
        BulletManager.Instance.DiscardAll();
        CameraManager.Instance.endEventReverse(true);
        
        // BGMの調整.
        AudioManager.Instance.StopBgm();

        bool exit = false;
        // The shake callback sets exit, which is checked once after the five flashes.
        CameraManager.Instance.setEventShake(5f, () => { 
            exit = true;
        });
        EnemyBase[] enemys = EnemyManager.Instance.GetTargetEnemyList();
        
        
        
        Color bosscolor1 = new Color(1f, 0, 0, 1);
        Color bosscolor2 = new Color(1f, 0, 0, 0);

        // Each target enemy fades from opaque red to transparent red over 5 seconds and then
        // disappears. current is copied per iteration because a C# for variable is shared across
        // iterations; capturing loopcounter would make every callback use its final value.
        for (int loopcounter = 0; loopcounter < enemys.Length; loopcounter++)
        {
            EnemyBase enemy = enemys[loopcounter];
            int current = loopcounter;
            EventInvoker.Instance.AddCoroutineParallel(enemy.m_flash.ChangeTargetColor(bosscolor1, bosscolor2, 5f, true, true),
                    () =>
                    {
                        enemys[current].Disappear();
                    });
        }


        if(m_bossNumber==16 || m_bossNumber == 101)
        {
            Pedestal[] pedestals = GimmickManager.Instance.GetEventPedestal();
            if (pedestals != null && pedestals.Length > 0)
            {
                for (int i = 0; i < pedestals.Length; i++)
                {
                    pedestals[i].ChangeColor(new Color(1f, 0, 0, 1), new Color(1f, 0, 0, 0), 5f);
                }
            }
        }


        float bossAuraPosY = 0f;
        if (m_bossNumber == 32 || m_bossNumber == 40)
        {
            bossAuraPosY = 3f;
        }
        // The burst position comes from the first target enemy, so at least one must still be
        // listed. It uses the same 3-unit raise for bosses 32 and 40 as the start sequence.
        Vector3 bossAuraEffectPos = new Vector3(enemys[0].UpCorrectionPosition.x, enemys[0].UpCorrectionPosition.y + bossAuraPosY, enemys[0].UpCorrectionPosition.z);
        

        

        // Five flashes are spaced one second apart, and each spawns effect 1144 at size 3 on the
        // boss.
        Fade.Instance.PlayFlash();
        AudioManager.Instance.PlaySe(BOSS_CRUSHING_SE);
        Effect effect = EffectManager.Instance.Create(1144, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
        effect.SetSize(3f);

        yield return new WaitForSeconds(1.0f);
        Fade.Instance.PlayFlash();
        effect = EffectManager.Instance.Create(1144, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
        effect.SetSize(3f);

        yield return new WaitForSeconds(1.0f);
        Fade.Instance.PlayFlash();
        effect = EffectManager.Instance.Create(1144, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
        effect.SetSize(3f);

        yield return new WaitForSeconds(1.0f);
        Fade.Instance.PlayFlash();
        effect = EffectManager.Instance.Create(1144, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
        effect.SetSize(3f);

        yield return new WaitForSeconds(1.0f);
        Fade.Instance.PlayFlash();
        effect = EffectManager.Instance.Create(1144, bossAuraEffectPos, Quaternion.identity, null, false, -1, true);
        effect.SetSize(3f);

        // This yields a single frame when the shake has not finished; it does not loop until exit
        // becomes true.
        if (exit == false)
        {
            yield return 0;
        }

        // Boss 40, or boss 104 under the Boss arrangement, leads into the last-boss fight. Every
        // other case takes the reward and exit-door branch.
        if (m_bossNumber == 40 ||
            (m_bossNumber == 104 &&
             m_arrangementType == Constants.CharacterArrangementType.Boss))
        {
            int effectId = 1081;
            CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
            // カメラ位置をまず取得.
            Vector3 cameraPos = CameraManager.Instance.TargetCamara.transform.position;
            // The event effect travels from one floor height above the camera down to 1 unit above
            // it over 5 seconds; the orb sound handle is stopped once that time has passed.
            Vector3 start = new Vector3(cameraPos.x, cameraPos.y + StageFloorDB.FLOOR_ONE_HEIGHT, 0);
            Vector3 end = new Vector3(cameraPos.x, cameraPos.y + 1, 0);
            float effectWait = 5f;
            Rect rect = new Rect((end), (new Vector2(2, 2)));
            EventEffect eventEffect = CreateEventEffect(effectId, null, start);

            EventInvoker.Instance.AddCoroutineParallel(eventEffect.TargetMove(start, end, effectWait));
            int orbSe = AudioManager.Instance.PlaySe(ORB_SE);
            yield return new WaitForSeconds(effectWait);
            AudioManager.Instance.StopSe(orbSe);

            // Two pulses scale from the current scale to 0.5 more on each axis in 0.1 seconds, two
            // seconds apart. A final 4-second scale runs with false instead of true.
            start = eventEffect.m_parentObject.transform.localScale;
            end = new Vector3(start.x + 0.5f, start.y + 0.5f, start.z + 0.5f);
            float scaleWait = 0.1f;
            AudioManager.Instance.PlaySe(DOKUN_SE);
            for (int i = 0; i < 2; i++)
            {
                EventInvoker.Instance.AddCoroutineParallel(eventEffect.TargetScale(start, end, scaleWait , true));
                yield return new WaitForSeconds(2f);
            }
            
            yield return new WaitForSeconds(1);

            EventInvoker.Instance.AddCoroutineParallel(eventEffect.TargetScale(start, end, 4f, false));

            wait = false;
            // During a six-second white fade the old bosses vanish, the effect is deleted and the
            // LastBoss lineup spawns. The player is placed 4 units left of the first new enemy,
            // facing 1f, and the camera offset of +4 shifts the view toward that enemy.
            Fade.Instance.PlayManual(() =>
            {
                for (int i = 0; i < enemys.Length; i++)
                {
                    enemys[i].Disappear();
                }

                eventEffect.Delete();
                eventEffect = null;

                enemys = EnemyManager.Instance.CreateBossBattle(Constants.CharacterArrangementType.LastBoss);

                
                float cameraOffset = 4.0f;
                Vector3 pPos = PlayerController.Instance.Player.transform.position;
                Vector2 pos = new Vector2(enemys[0].transform.position.x - cameraOffset, PlayerController.Instance.Player.transform.localPosition.y); 
                PlayerController.Instance.SetPositionAndDir(pos, 1f);
                CameraManager.Instance.TargetCameraPositionPlayer();
                CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
                CameraManager.Instance.AddCameraOffset = new Vector2(cameraOffset, 0);

            }, () => {
                wait = true;
            }, 6f, Color.white, false);
            AudioManager.Instance.PlaySe(BOSS_POP_SE);
            // The five-second wait is shorter than the six-second fade; after Exit the coroutine
            // still polls wait, pauses two more seconds, clears the offset and starts the
            // last-boss BGM.
            yield return new WaitForSeconds(5);

            Fade.Instance.Exit();
            while (wait == false)
            {
                yield return 0;
            }
            yield return new WaitForSeconds(2);

            CameraManager.Instance.AddCameraOffset = new Vector2(0, 0);

            // ラスボスBGMを鳴らす.
            AudioManager.Instance.PlayBgm(BGM_ID.LAST_BOSS);
        }
        else
        {
            // Event action mode is switched off and battle characters are stopped, and the
            // coroutine waits until the player is no longer jumping before any drop or camera
            // move.
            yield return new WaitForSeconds(2);
            EventManager.Instance.SetEventActionMode(false);
            BattleManager.Instance.stopBattleCharaAll();
            while (PlayerController.Instance.State.IsJump( ))
            {
                yield return 0;
            }

            

            // If the stage's treasure is not yet owned, item 900 plus the stage number drops at
            // the camera position (stage 24 gives 924). The direction is 0 when the player faces
            // +1, otherwise 1. The door then stays shut.
            if (SaveData.m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo) == false)
            {
                int itemId = 900 + StageFloorDB.Instance.StageNo;
                int dir = (PlayerController.Instance.getDirNormalize() == 1f) ? 0 : 1;
                bool[] flags = new bool[] { true, true, true, true };

                DropItemManager.Instance.dropCheck((short)itemId, CameraManager.Instance.TargetCamara.transform.position,
                    (short)dir, flags, true, false);

                int orbSe = AudioManager.Instance.PlaySe(ORB_SE);
                yield return new WaitForSeconds(2);
                AudioManager.Instance.StopSe(orbSe);
            }
            else
            {
                exitDoorOpen = true;
            }
            // Only the Boss and LastBoss arrangements open the exit door here, but the return pan
            // below runs whenever exitDoorOpen is true.
            if (m_arrangementType == Constants.CharacterArrangementType.Boss
                || m_arrangementType == Constants.CharacterArrangementType.LastBoss)
            {
                if (exitDoorOpen)
                {
                    BossGateExit gateExit = GimmickManager.Instance.GetControlBossGateExit(m_arrangementType);
                    if (gateExit != null)
                    {
                        CameraManager.Instance.IsMoveFollowPlayerStop = true;
                        CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
                        Vector3 cameraPos = CameraManager.Instance.TargetCamara.transform.position;
                        float cameraWait = 1.0f;
                        wait = false;
                        CameraManager.Instance.setEventMove(cameraPos, new Vector3(gateExit.transform.position.x, gateExit.transform.position.y, 0), cameraWait, () => {
                            wait = true;
                        });

                        while (wait == false)
                        {
                            yield return 0;
                        }
                        gateExit.Open(false);
                        while (gateExit.IsOpen() == false)
                        {
                            yield return 0;
                        }
                    }
                }
            }
            
            if (exitDoorOpen)
            {
                yield return new WaitForSeconds(1.5f);
                float cameraWait = 1.0f;
                wait = false;
                // This pan starts from the CameraManager's own transform rather than the target
                // camera, and ends on the player's center.
                CameraManager.Instance.setEventMove(CameraManager.Instance.transform.position, PlayerController.Instance.PlayerCenterPos, cameraWait, () => {
                    wait = true;
                });

                while (wait == false)
                {
                    yield return 0;
                }
            }
            
            // Stage BGM and normal camera follow return in both treasure cases, with the offset
            // cleared.
            StageConnect.PlayStageBgm(StageFloorDB.Instance.StageNo);
            CameraManager.Instance.IsMoveFollowPlayerStop = false;
            CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
            CameraManager.Instance.AddCameraOffset = new Vector2(0, 0);
        }
        // Both branches reach this line, so the last-boss branch also ends the action once its BGM
        // starts.
        m_exitEvent = true;
    }

    /// <summary>
    /// This repeats the door-opening part of the exit sequence without removing bosses or dropping
    /// treasure. When no exit gate is found, the door step is skipped but the 1.5-second wait and
    /// the pan back to the player still run.
    /// </summary>
    IEnumerator BossExitOpenEvent()
    {
        bool wait = false;
        BulletManager.Instance.DiscardAll();
        CameraManager.Instance.endEventReverse(true);
        EventManager.Instance.SetEventActionMode(false);
        BattleManager.Instance.stopBattleCharaAll();
        while (PlayerController.Instance.State.IsJump())
        {
            yield return 0;
        }

        BossGateExit gateExit = GimmickManager.Instance.GetControlBossGateExit(m_arrangementType);
        if (gateExit != null)
        {
            CameraManager.Instance.IsMoveFollowPlayerStop = true;
            CameraManager.Instance.IsMoveFollowPlayerEventDuring = false;
            Vector3 cameraPos = CameraManager.Instance.TargetCamara.transform.position;
            float cameraWait = 1.0f;
            wait = false;
            CameraManager.Instance.setEventMove(cameraPos, new Vector3(gateExit.transform.position.x, gateExit.transform.position.y, 0), cameraWait, () => {
                wait = true;
            });

            while (wait == false)
            {
                yield return 0;
            }
            gateExit.Open(false);
            while (gateExit.IsOpen() == false)
            {
                yield return 0;
            }
        }

        yield return new WaitForSeconds(1.5f);
        float cameraWait2 = 1.0f;
        wait = false;
        CameraManager.Instance.setEventMove(CameraManager.Instance.transform.position, PlayerController.Instance.PlayerCenterPos, cameraWait2, () => {
            wait = true;
        });

        while (wait == false)
        {
            yield return 0;
        }

        CameraManager.Instance.IsMoveFollowPlayerStop = false;
        CameraManager.Instance.IsMoveFollowPlayerEventDuring = true;
        CameraManager.Instance.AddCameraOffset = new Vector2(0, 0);
        m_exitEvent = true;
    }
    /// <summary>
    /// Each pass checks the shared flag, then spawns effect 1142 at a random point within 3 units
    /// of the target in x and y, records it in m_bossEffects, and waits 0.1 to 0.6 seconds. A flag
    /// set mid-wait therefore stops the loop after at most one more wait.
    /// </summary>
    public IEnumerator RockEffect(Vector3 targetPos) {
        while (true)
        {
            if(m_endEffect_rock)
            {
                break;
            }

            Vector3 yurepos = new Vector3(targetPos.x + Random.Range(-3f, 3f), targetPos.y + Random.Range(-3f, 3f), targetPos.z);
            Effect effect = EffectManager.Instance.Create(1142, yurepos, Quaternion.identity);
            m_bossEffects.Add(effect);

            yield return new WaitForSeconds(Random.Range(0.1f, 0.6f));
        }
        yield return null;
    }
}
