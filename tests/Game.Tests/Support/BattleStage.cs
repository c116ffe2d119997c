// The stage and battle jobs' own fixture pieces (BattleTests, EventTests): the time-up enemy's prefab, a stage scene
// with other StageInfoManager settings, arrangement entries (characters, pots, events) and a changed EnemyDB, the
// Battle scene with the drop items' sprites, the prefabs of the gimmicks these tests place (MoveScales, Pot, BossGate,
// BossGateExit, BossMural), and boss stage 8.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseData;
using UnityEngine;

public static class BattleStage
{
    /// <summary>The time-up enemy 213 (Medjed), which warps through its pop locations in order.</summary>
    public static GameObject RegisterMedjed()
    {
        var prefab = Battle.RegisterEnemy<Medjed>(213, new Vector2(2f, 2f));
        var popType = typeof(Medjed).GetNestedType("PopLocation", System.Reflection.BindingFlags.NonPublic);
        var order = Array.CreateInstance(popType, 2);
        order.SetValue(Enum.ToObject(popType, 2), 0);
        order.SetValue(Enum.ToObject(popType, 3), 1);
        prefab.GetComponent<Medjed>().Set("m_popLocationOrder", order).Set("m_chageEffectPoint", prefab.transform.Find("ShotPosition"));
        return prefab;
    }

    /// <summary>Registers the stage scene of stageNo as Battle.BuildStageScene builds it, with one StageInfoManager field
    /// changed (m_bgm, m_timeLimit, m_orbNum).</summary>
    public static void RegisterStageInfo(int stageNo, string field, object value)
    {
        EngineHost.RegisterScene(GameResourcesRoot.GetStageNameString(stageNo), () =>
        {
            Battle.BuildStageScene(stageNo);
            GameObject.Find("StageInfoManager").GetComponent<StageInfoManager>().Set(field, value);
        });
    }

    /// <summary>A character entry at (x, y), in the floor cell of that position.</summary>
    public static CharaArrangementData Chara(short id, float x, float y, Constants.CharacterArrangementType type = Constants.CharacterArrangementType.NormalEnemy)
    {
        return new CharaArrangementData
        {
            m_id = id, m_posX = x, m_posY = y, m_floorX = StageFloorDB.GetFloorIndexX(x), m_floorY = StageFloorDB.GetFloorIndexY(y),
            m_arrangementType = type, m_eventIds = new int[0], m_difficultyDropFlag = new[] { true, true, true, true },
        };
    }

    /// <summary>The shipped EnemyDB with one record changed, registered so the boot loads it (call before Battle.Boot).</summary>
    public static void RegisterEnemyDB(short id, Func<EnemyBaseData, EnemyBaseData> change)
    {
        var db = JsonUtility.FromJson<EnemyDB>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "DB", "Enemy", "EnemyDB.json")));
        var records = (EnemyBaseData[])db.Get("m_enemyDB");
        int i = Array.FindIndex(records, r => r.m_id == id);
        records[i] = change(records[i]);
        EngineHost.RegisterAsset("DB/Windows/Enemy/EnemyDB", db);
    }

    /// <summary>Registers a gimmick prefab holding only the gimmick class T (e.g. MoveScales, which rises while it updates).</summary>
    public static void RegisterGimmick<T>(Constants.GimmickType type) where T : GimmickBase
    {
        GameObject prefab;
        using (EngineHost.BuildAssets()) prefab = new GameObject(type.ToString(), typeof(T));
        EngineHost.RegisterAsset("Gimmick/Windows/" + type + "/Prefab/" + type, prefab);
    }

    /// <summary>The item ids whose sprites the scene's DropItemManager holds (it shows only these).</summary>
    public static readonly short[] DropItemIds = { 521, 531, 541, 611, 616, 621, 623, 711, 811, 908 };

    /// <summary>Registers the "Battle" scene as Battle.BuildBattleScene builds it, with the DropItemManager's item sprites
    /// and the orb base's "orb" sprite.</summary>
    public static void RegisterBattleSceneWithItems()
    {
        EngineHost.RegisterScene("Battle", () =>
        {
            Battle.BuildBattleScene();
            var items = DropItemIds.Select(id => new DropItemManager.ItemData().Set("m_id", id).Set("m_sprite", Battle.Sprite())).ToArray();
            var manager = GameObject.Find("DropItemManager").GetComponent<DropItemManager>().Set("m_itemDatas", items);
            // The orb base (orb 811 and the treasures) shows the orb sprite with its light.
            var orb = SceneBuild.Add<SpriteRenderer>("orb", ((DropItem)manager.Get("m_itemBaseOrb")).transform);
            SceneBuild.Add<SpriteRenderer>("orb_light02", orb.transform);
        });
    }

    /// <summary>A pot: its sprites and top colliders, the break effect and the fade-out timers.</summary>
    public static void RegisterPot()
    {
        using (EngineHost.BuildAssets())
        {
            var pot = new GameObject("Pot");
            pot.layer = LayerMask.NameToLayer("Stage");
            var top = SceneBuild.Add<SpriteRenderer>("Top", pot.transform);
            var body = SceneBuild.Add<SpriteRenderer>("Pot", pot.transform);
            var colliders = new[] { pot.AddComponent<PolygonCollider2D>(), pot.AddComponent<PolygonCollider2D>() };
            foreach (var c in colliders) c.enabled = false;
            var breakEffect = SceneBuild.New("Break", pot.transform);
            breakEffect.SetActive(false);
            pot.AddComponent<Pot>().Set("m_topSp", top).Set("m_potSp", body).Set("m_topSprites", new[] { Battle.Sprite(), Battle.Sprite() })
                .Set("m_potSprites", new[] { Battle.Sprite() }).Set("m_topColliders", colliders).Set("m_breakEffect", breakEffect)
                .Set("m_srs", new[] { top, body }).Set("m_destroyWaitTimer", Timer.create(0.5f, false)).Set("m_destroyTimer", Timer.create(0.5f, false));
            EngineHost.RegisterAsset("Gimmick/Windows/Pot/Prefab/Pot", pot);
        }
    }

    /// <summary>A pot entry at (x, y): first-drop item, then an item and its chance, and the four difficulty flags (1 drops).</summary>
    public static GimmickArrangementData Pot(float x, float y, short first, short item, short chance, short[] difficulty)
    {
        return Battle.Gimmick(Constants.GimmickType.Pot, x, y, null, new short[] { first, item, chance, 0, 0, 0, 0, 0 }.Concat(difficulty).ToArray());
    }

    /// <summary>
    /// A boss gate (BossGate) or its exit (BossGateExit): the gate sprite that SpriteScaleAnimation opens and closes in
    /// 0.5 s, and the hidden blocker.
    /// </summary>
    static void RegisterGate<T>(Constants.GimmickType type) where T : GimmickBase
    {
        using (EngineHost.BuildAssets())
        {
            var gate = new GameObject(type.ToString());
            var sprite = gate.AddComponent<SpriteRenderer>();
            sprite.drawMode = SpriteDrawMode.Sliced;
            var anim = gate.AddComponent<SpriteScaleAnimation>().Set("m_sprite", sprite).Set("m_loop", false).Set("m_reverse", false)
                .Set("m_manualMode", true).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var hidden = SceneBuild.New("Hidden", gate.transform).AddComponent<BoxCollider2D>();
            hidden.gameObject.layer = LayerMask.NameToLayer("Stage");
            gate.AddComponent<T>().Set("m_sprite", sprite).Set("m_anim", anim).Set("m_hiddecCollider", hidden).Set("m_openSec", 0.5f);
            EngineHost.RegisterAsset("Gimmick/Windows/" + type + "/Prefab/" + type, gate);
        }
    }

    /// <summary>The boss mural: its picture before and after the boss bursts out of it.</summary>
    static Sprite[] RegisterBossMural()
    {
        var sprites = new[] { Battle.Sprite(), Battle.Sprite() };
        using (EngineHost.BuildAssets())
        {
            var mural = new GameObject("BossMural", typeof(SpriteRenderer));
            mural.AddComponent<BossMural>().Set("m_sprite", new List<Sprite> { sprites[0] })
                .Set("m_spriteAfter", new List<Sprite> { sprites[1] });
            EngineHost.RegisterAsset("Gimmick/Windows/BossMural/Prefab/BossMural", mural);
        }
        return sprites;
    }

    static string StageDataFile(int stageNo, string db)
    {
        string no = GameResourcesRoot.GetStageNumberString(stageNo);
        return Path.Combine(Application.streamingAssetsPath, "Stage", "Stage" + no, "Data", db + "_" + no + ".json");
    }

    static void RegisterStageDB(int stageNo, string db, ScriptableObject asset)
    {
        string no = GameResourcesRoot.GetStageNumberString(stageNo);
        EngineHost.RegisterAsset("Stage/Windows/Stage" + no + "/Data/" + db + "_" + no, asset);
    }

    /// <summary>
    /// Boss stage 8, on stage 1's room (row 48, x 18..72, player start 27), after Battle.Register(1): its scene and floor
    /// are stage 1's; the boss gate at x 40 (closed 1 x 8; entering x 41..43 starts the fight; the player walks in to
    /// x 46, the camera looks at (58, 15)), the mural at (63, 15), the exit gate at x 70, the boss (a Medjed, id 213)
    /// at (60, 12), and no stage events. BGM 10 (boss) plays. Returns the mural's pictures (before, after).
    /// </summary>
    public static Sprite[] RegisterBossStage()
    {
        EngineHost.RegisterScene("Stage08", () => Battle.BuildStageScene(1));
        RegisterStageDB(8, "FloorArrangementDB", JsonUtility.FromJson<StageFloorDB>(File.ReadAllText(StageDataFile(1, "FloorArrangementDB"))));
        var shipped = JsonUtility.FromJson<CharaArrangementDB>(File.ReadAllText(StageDataFile(1, "CharaArrangementDB")));
        var player = ((CharaArrangementData[])shipped.Get("m_charaDB"))[0];
        RegisterStageDB(8, "CharaArrangementDB", ScriptableObject.CreateInstance<CharaArrangementDB>()
            .Set("m_charaDB", new[] { player, Chara(213, 60f, 12f, Constants.CharacterArrangementType.Boss) }));
        Battle.ArrangeGimmicks(8,
            Battle.Gimmick(Constants.GimmickType.BossGate, 40f, 15f, new[] { 1f, 8f, 41f, 10f, 2f, 4f, 46f, 11f, 58f, 15f }, new short[] { 0, 3 }),
            Battle.Gimmick(Constants.GimmickType.BossMural, 63f, 15f),
            Battle.Gimmick(Constants.GimmickType.BossGateExit, 70f, 15f, new[] { 1f, 8f }, new short[] { 0, 3 }));
        ArrangeEvents(8);
        RegisterGate<BossGate>(Constants.GimmickType.BossGate);
        RegisterGate<BossGateExit>(Constants.GimmickType.BossGateExit);
        RegisterMedjed();
        return RegisterBossMural();
    }

    /// <summary>The stage's events, for this test: EventManager sets them up from this EventArrangementDB as usual.</summary>
    public static void ArrangeEvents(int stageNo, params EventArrangementData[] events)
    {
        RegisterStageDB(stageNo, "EventArrangementDB", ScriptableObject.CreateInstance<EventArrangementDB>().Set("m_eventDB", events));
    }

    /// <summary>An event entry: its type, how it starts, its object ids and its box (centre and size).</summary>
    public static EventArrangementData Event(int id, Constants.EventActionType type, Constants.EventConditions conditions, int[] objectIds,
        float x = 0f, float y = 0f, float width = 0f, float height = 0f)
    {
        return new EventArrangementData
        {
            m_eventId = id, m_eventType = type, m_eventConditions = conditions, m_objectIds = objectIds,
            m_posX = x, m_posY = y, m_width = width, m_height = height, m_singleUpdate = true,
        };
    }
}
