// The shared battle fixture: what the "Battle" scene, a stage scene and the character prefabs hold, and a stage
// started the way the game starts it.
//
//   Battle.Start(stageNo, register = true)
//       Boot(), Register(stageNo) (pass false when the test registered the scenes and prefabs itself), then
//       StageConnect.StartConnect(stageNo) and frames until Playable(). The usual start of a battle test.
//   Battle.Boot()
//       boots the game as BootTests do (Steam initialized, boot scene "GameMain", until the Opening loads) and sets a new
//       save: Normal, character 1, colour 1, BasicAction1 tutorial seen (so none opens at the fade end). To start
//       otherwise, call Boot(), change SaveData.m_playSaveData, Register(n), StageConnect.StartConnect(n) yourself.
//   Battle.Playable()
//       loading done, the player set up, the fade over and input unlocked.
//   Battle.Register(stageNo)
//       registers the "Battle" scene (BuildBattleScene, BattleScene.cs), the stage scene "StageNN" (BuildStageScene), the
//       player prefabs 411/412, the common effects and bullets (BattleCommon.cs), and the prefab of
//       each enemy id the stage's CharaArrangementDB places that has an entry in EnemyBuilders (101: Mummy). A test's
//       own prefab registered after this replaces the fixture's (EngineHost.RegisterAsset, same path).
//   Battle.BuildStageScene(stageNo)
//       "StageArea/Player", "Enemy", "Gimmick" and EnemyManager (a retry reloads only this scene, so they are placed
//       afresh), StageInfoManager (StageInfos), StageBgSetter (sets up the Battle scene's StageBg), and "StageView" with
//       a floor box (BoxCollider2D, layer and tag "Stage", 1 unit thick: top = cell bottom + 1) under each horizontal
//       run of used cells of FloorArrangementDB_NN. Stage 1: y 10..11 under x 18..72, so the player lands at y 11.
//   Battle.PlayerPrefab(name), Battle.EnemyPrefab<T>(name, size), Battle.RegisterEnemy<T>(id, size)
//       the prefab templates (BattlePrefabs.cs). Add an enemy id with its class to EnemyBuilders to have Register
//       place it; RegisterEnemy<T> registers one directly.
//   Battle.Sprite()
//       the blank placeholder sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GarraLix;
using UnityEngine;
using Xunit;

public static partial class Battle
{
    /// <summary>StageInfoManager settings by stage number (fixed data, shared by every test): BGM id, time limit (s), orb count; other stages get none (0, 0, 0).</summary>
    public static readonly Dictionary<int, (int bgm, float timeLimit, int orbNum)> StageInfos = new Dictionary<int, (int, float, int)>
    {
        { 1, (3, 300f, 0) },
        { 110, (2, 0f, 0) },
    };

    /// <summary>The registration of each enemy id's prefab; Register(stageNo) runs those of the ids the stage places. Add
    /// ids here (not at run time: the table is shared by every test).</summary>
    public static readonly Dictionary<int, Action> EnemyBuilders = new Dictionary<int, Action>
    {
        { 101, () => RegisterEnemy<Mummy>(101, new Vector2(0.8f, 1.8f)) },
    };

    static string StageData(int stageNo, string db)
    {
        string no = GameResourcesRoot.GetStageNumberString(stageNo);
        return Path.Combine(Application.streamingAssetsPath, "Stage", "Stage" + no, "Data", db + "_" + no + ".json");
    }

    public static void Register(int stageNo)
    {
        EngineHost.RegisterScene("Battle", BuildBattleScene);
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(stageNo), () => BuildStageScene(stageNo));
        EngineHost.RegisterAsset("Chara/Windows/410/Prefab/411", PlayerPrefab("411"));
        EngineHost.RegisterAsset("Chara/Windows/410/Prefab/412", PlayerPrefab("412"));
        RegisterCommonEffects();
        RegisterCommonBullets();
        using (var chara = JsonDocument.Parse(File.ReadAllText(StageData(stageNo, "CharaArrangementDB"))))
            foreach (int id in chara.RootElement.GetProperty("m_charaDB").EnumerateArray().Skip(1).Select(e => e.GetProperty("m_id").GetInt32()).Distinct())
                if (EnemyBuilders.ContainsKey(id)) EnemyBuilders[id]();
    }

    public static void BuildStageScene(int stageNo)
    {
        var info = StageInfos.ContainsKey(stageNo) ? StageInfos[stageNo] : (0, 0f, 0);
        SceneBuild.Add<StageInfoManager>("StageInfoManager").Set("m_bgm", info.Item1).Set("m_timeLimit", info.Item2).Set("m_orbNum", info.Item3);
        SceneBuild.Add<StageBgSetter>("StageBgSetter").Set("m_sprite", Sprite()).Set("m_useSun", true);
        // What a retry (ReStartConnect) unloads and loads again with the stage: the parents the player, the enemies and
        // the gimmicks are placed under, and the EnemyManager that holds "Enemy" (BattleManager drops its time-up
        // subscription with it).
        SceneBuild.New("Player", SceneBuild.New("StageArea").transform);
        SceneBuild.New("Enemy");
        SceneBuild.New("Gimmick");
        SceneBuild.Add<EnemyManager>("EnemyManager").Set("m_enemys", new EnemyBase[0]).Set("m_aliveEnemyList", new List<EnemyBase>());
        var view = SceneBuild.New("StageView");
        byte[] floor;
        using (var json = JsonDocument.Parse(File.ReadAllText(StageData(stageNo, "FloorArrangementDB"))))
            floor = json.RootElement.GetProperty("m_data").GetProperty("m_floor").EnumerateArray().Select(e => (byte)e.GetInt32()).ToArray();
        for (int row = 0; row < StageFloorDB.FLOOR_HEIGHT; row++)
        {
            for (int col = 0; col < StageFloorDB.FLOOR_WIDTH; col++)
            {
                if (floor[row * StageFloorDB.FLOOR_WIDTH + col] == 0) continue;
                int end = col;
                while (end + 1 < StageFloorDB.FLOOR_WIDTH && floor[row * StageFloorDB.FLOOR_WIDTH + end + 1] != 0) end++;
                float bottom = (StageFloorDB.FLOOR_HEIGHT - 1 - row) * StageFloorDB.FLOOR_ONE_HEIGHT;
                var ground = Child("Floor_" + row + "_" + col, view.transform, "Stage");
                ground.tag = "Stage";
                var box = ground.AddComponent<BoxCollider2D>();
                box.offset = new Vector2((col + end + 1) * StageFloorDB.FLOOR_ONE_WIDTH / 2f, bottom + 0.5f);
                box.size = new Vector2((end + 1 - col) * StageFloorDB.FLOOR_ONE_WIDTH, 1f);
                col = end;
            }
        }
    }

    /// <summary>The stage is playable: loaded, the fade over, input unlocked.</summary>
    public static bool Playable()
    {
        return !StageConnect.IsLoading && PlayerController.SetUp && !Fade.Instance.IsPlay() && !(bool)GarraLix.CommonInput.InputManager.Instance.Get("m_lock");
    }

    /// <summary>Boots the game up to the Opening and sets a new save (Normal, character 1 colour 1, BasicAction1 seen).</summary>
    public static void Boot()
    {
        SteamManager.SetInitializedForTest("japanese");
        EngineHost.StartScene("GameMain", BootScene.Build);
        Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName("Opening").isLoaded, 10), "the Opening scene");
        SaveData.CreateNewSaveData();
        SaveData.m_playSaveData.m_difficultyType = (byte)Constants.DifficultyType.Normal;
        SaveData.m_playSaveData.m_sex = 1;
        SaveData.m_playSaveData.m_colorType = 1;
        SaveData.m_playSaveData.m_startEvent = true;
    }

    public static void Start(int stageNo, bool register = true)
    {
        Boot();
        if (register) Register(stageNo);
        StageConnect.StartConnect(stageNo);
        Assert.True(EngineHost.RunUntil(Playable, 600), "the stage to become playable");
    }
}
