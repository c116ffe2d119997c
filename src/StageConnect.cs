/*
 * Switches to or reloads a stage behind a manual fade. The first fade action locks input and
 * starts the loading animation, then either loads the Battle scene afresh or pops back to the
 * stage scene. StageRestart then loads the stage bundle and its floor, character, gimmick and
 * event data, and spawns through a chain of async callbacks: player, gimmicks, enemies, effects,
 * then wall scratches. Only the innermost callback clears IsLoading, calls Fade.Exit, ends the
 * loading animation and runs the cover callback. The second fade action runs the exit callback,
 * notifies BattleManager and unlocks input.
 */
using System;
using GarraLix;
using GarraLix.AB;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UnityEngine;

/// <summary>
/// ステージ切り替え + ステージ再接続時間調整クラス
/// </summary>
public class StageConnect
{
  private static Action ow;

  /// <summary>
  /// ローディング状態の取得
  /// </summary>
  public static bool IsLoading { get; private set; }

  /// <summary>
  /// 再接続開始
  /// </summary>
  public static void StartConnect(int stageNo, Action coverCallback = null, Action exitCallback = null)
  {
    // Always rebuilds the Battle scene; the wrapper runs the caller's exit callback first and
    // GimmickManager.updateInit after it.
    Connect(stageNo, coverCallback, () =>
    {
      exitCallback?.Invoke();
      GimmickManager.Instance.updateInit();
    }, true);
  }

  /// <summary>
  /// Reloads without a fresh Battle scene: Connect pops back to the stage's scene instead, and no
  /// GimmickManager.updateInit is added after the exit callback.
  /// </summary>
  public static void ReStartConnect(int stageNo, Action coverCallback = null, Action exitCallback = null)
  {
    Connect(stageNo, coverCallback, exitCallback, false);
  }

  /// <summary>
  /// セーブポイントからの再接続開始
  /// </summary>
  public static void SavePointConnect(Action coverCallback = null, Action exitCallback = null)
  {
    // The stage number comes from the play save, not from a parameter.
    var stageNo = SaveData.m_playSaveData.m_saveStage;

    Connect(stageNo, () =>
    {
      // プレイヤーの復帰地点設定
      var gimmick = GameObject.Find("Gimmick");
      if (gimmick == null)
      {
        // Without a Gimmick object, setInit is skipped entirely.
        return;
      }

      // This cover callback runs at the end of StageRestart, after gimmicks are spawned, so
      // SavePoint components can be found here.
      var savePoints = gimmick.GetComponentsInChildren<SavePoint>();
      for (int i = 0; i < savePoints.Length; i++)
      {
        // Direction 0 yields -1.0f; any other value yields 1.0f.
        var setDirection = savePoints[i].Direction == 0 ? -1.0f : 1.0f;

        // setInit runs once per save point, so if several exist, the last one in hierarchy order
        // sets the player's position and direction value.
        PlayerController.Instance.setInit(savePoints[i].GetSavePointUnderPos(), setDirection);
      }
    }, () =>
    {
      exitCallback?.Invoke();
      GimmickManager.Instance.updateInit();
    }, true);
  }

  private static void Connect(int stageNo, Action coverCallback = null, Action exitCallback = null, bool newBattleScene = true)
  {
    // ゲームフロー
    // 0 : ローディング開始合図
    // 2 : ローディング開始
    // 3 : GameMainを復帰準備
    // シーン復帰は「非」同期なので、Updateで抜く
    // 3-1 : Pauseを閉じる
    // 3-2 : シーン復帰（キャラ、マップ描画アセットのリフレッシュ）
    // 4 : ローディング終了

    Fade.Instance.PlayManual(() =>
    {
      // Pose窓が開いている場合は先に閉じる
      if (SceneManager.Instance.IsOpenScene("PauseWindow") && BattleManager.Instance != null)
      {
        // restartAll is called only when the pause window is open and a BattleManager exists.
        BattleManager.Instance.restartAll(); // オフセットとかをなおすため　ポーズ面から閉じた時は解除しない
      }

      // 入力の無効化 ローディング中に入力を受け付けない
      InputManager.Instance.SetLoackMode(true);

      Loading.Instance.StartAnim();

      // サブカメラ起動
      GameMain.Instance.SetCameraActive(true);

      // true loads the Battle scene and unloads every bundle under the StageAB label before
      // reloading; false keeps the scene and pops back to the stage scene by name.
      if (newBattleScene)
      {
        AssetBundleUtility.AssetBundleLoadSceneAsync("Battle", true, () =>
        {
          AssetBundleManager.Instance.AllUnloadAssetBundle("StageAB", true);
          // The label stays set while StageRestart loads the stage and is cleared to empty in its
          // final callback.
          AssetBundleManager.Instance.m_assetLabelName = "StageAB";
          StageRestart(stageNo, coverCallback);
        }, false, false);
      }
      else
      {
        // StageConnectは2種類準備 new/old battle scene
        var stageNameString = GameResourcesRoot.GetStageNameString(stageNo);

        SceneManager.Instance.PopScene(() =>
        {
          StageRestart(stageNo, coverCallback);
        }, stageNameString);
      }
    }, () =>
    {
      // The caller's exit callback and BattleManager's exit action both run while input is still
      // locked.
      exitCallback?.Invoke();

      if (BattleManager.IsInstance) BattleManager.Instance.exitStageAction();

      // 再接続終了合図後からプレイヤーの操作を有効
      InputManager.Instance.SetLoackMode(false);
      
      ////////////////////////////////////////////////////////////////////////
      // チュートリアル解説
      ////////////////////////////////////////////////////////////////////////
      if (stageNo == 1 && !SaveData.m_playSaveData.m_startEvent)
      {
        // Stage 1 on a save whose m_startEvent is false opens the BasicAction1 tutorial; its
        // callback sets the flag and saves to the current slot, so the tutorial shows once per
        // save.
        Tutorial.Open(Constants.TutorialType.BasicAction1,  () =>
        {
          SaveData.m_playSaveData.m_startEvent = true;
          SaveData.PlaySave(SaveData.m_slotNumber);
        }, true);
      }
    }, 1f, default(Color), true);
  }

  /// <summary>
  /// Sets IsLoading, switches back to the main camera and loads the stage bundle. The data loads
  /// that follow depend on their order: CharaArrangementDB must be loaded before its boss positions
  /// feed StageFloorDB's boss rooms. All arrangement data is in place before the player, gimmicks
  /// and enemies are spawned, in that order.
  /// </summary>
  private static void StageRestart(int stageNo, Action coverCallback)
  {
    IsLoading = true;

    // サブカメラ終了 MainCamera起動
    GameMain.Instance.SetCameraActive(false);

    // アセットバンドルのロード
    AssetBundleUtility.AssetBundleLoadStageAsync(GameResourcesRoot.GetStageNameString(stageNo), false, () =>
    {
      // シェーダーの探しなおし
      var stageView = GameObject.Find("StageView");
      if (stageView != null)
      {
        AssetBundleManager.FindShader(stageView);
      }

      // ステージレイアウトデータ読込
      StageFloorDB.Load(stageNo);

      // キャラクター配置データ読込
      CharaArrangementDB.Load(stageNo);

      // Bossの部屋座標を設定
      StageFloorDB.Instance.SetBossRoomPosition(CharaArrangementDB.Instance.GetBossPosition(Constants.CharacterArrangementType.Boss, true));

      // オブジェクト配置データ読込
      GimmickArrangementDB.Load(stageNo);

      // イベント配置データ読込
      EventArrangementDB.Load(stageNo);

      // イベントマネージャ
      EventManager.Instance.SetUp(stageNo);

      // プレイヤーの生成
      CharaArrangementDB.Instance.InstantiatePlayerAcync(() =>
      {
        // オブジェクトの生成
        GimmickArrangementDB.Instance.InstantiateAcync(() =>
        {
          // オブジェクトの生成が終わったら、敵を生成
          CharaArrangementDB.Instance.InstantiateEnemyAllAcync(() =>
          {
            // 敵のリストの初期化 原因は敵初期化でバトルに登録されているのに、敵リストに入っていない問題の解消
            EnemyManager.Instance.Init();
            
            // エフェクト読込
            PrefabManager.Instance.IsLoadAsync(() =>
            {
              // 前回のステージ進行でセーブされている場合
              if (SaveData.m_playSaveData.m_retry)
              {
                // 初めの戦闘フェーズ開始
                BattleManager.Instance.restartAll();

                // ギミックマネージャーの状態を初期化
                if (GimmickManager.Instance.IsStop) { GimmickManager.Instance.IsStop = false; }
                // On a retry save, the battle restarts and GimmickManager's stop and door-opening
                // flags are cleared, so they do not carry over into the reloaded stage.
                if (GimmickManager.Instance.IsDoorOpenRunning) { GimmickManager.Instance.IsDoorOpenRunning = false; }
              }
 
              // 壁の生成開始
              GimmickManager.Instance.WallScratchsAllDetectionStart();
              // This is the last link of the chain, reached once
              // WallScratchsAllPreparationDoneAcync calls back, so IsLoading stays true until
              // here.
              GimmickManager.Instance.WallScratchsAllPreparationDoneAcync(() =>
              {
                // チュートリアルデータ初期化
                Tutorial.TutorialDataLoad();
                
                // 持ち越す必要のないセーブの初期化
                SaveData.NotCarryOverDataInitialize();

                MiniMap.Instance.RecordStart(stageNo);

                // 再接続終了
                IsLoading = false;

                // フェードアウト(真っ黒部分)用
                Fade.Instance.Exit();

                // 使用するアセットタグ名の初期化
                AssetBundleManager.Instance.m_assetLabelName = string.Empty;

                // SEを全て停止
                AudioManager.Instance.StopSeAll();

                // ローディング終了合図(画面を表示)
                Loading.Instance.ExitAnim();

                // カバー暗転終了通知
                coverCallback?.Invoke();

                // createStageAction runs after the cover callback, and only if a BattleManager
                // exists.
                if (BattleManager.IsInstance) BattleManager.Instance.createStageAction();
              });
            });
          });
        });
      });
    }, false);
  }

  /// <summary>
  /// ステージbgm再生
  /// </summary>
  public static void PlayStageBgm(int stageNo)
  {
    AudioManager.Instance.StopBgm();

    // Stages map to BGM in blocks of eight: 1–8 plays STAGE_1, 9–16 plays STAGE_2, and so on up to
    // 33–40 for STAGE_5. For example, stage 17 plays STAGE_3. Outside 1–40 the BGM is stopped and
    // nothing new plays.
    if (stageNo >= 1 && stageNo <= 8)
    {
      AudioManager.Instance.PlayBgm(BGM_ID.STAGE_1);
    }
    else if (stageNo >= 9 && stageNo <= 16)
    {
      AudioManager.Instance.PlayBgm(BGM_ID.STAGE_2);
    }
    else if (stageNo >= 17 && stageNo <= 24)
    {
      AudioManager.Instance.PlayBgm(BGM_ID.STAGE_3);
    }
    else if (stageNo >= 25 && stageNo <= 32)
    {
      AudioManager.Instance.PlayBgm(BGM_ID.STAGE_4);
    }
    else if (stageNo >= 33 && stageNo <= 40)
    {
      AudioManager.Instance.PlayBgm(BGM_ID.STAGE_5);
    }
  }
}
