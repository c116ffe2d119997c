// The shared battle fixture: the common Effect and Bullet bundles (blank effect prefabs named by id, and bullet
// prefabs holding Bullet, BulletActionData, BulletEffect and ColliderControl), registered by Battle.Register; and a
// stage's arrangement data replaced for one test (the registered asset wins over the shipped file).
using System.IO;
using System.Linq;
using BaseData;
using UnityEngine;

public static partial class Battle
{
    /// <summary>Bullet ids the game fires.</summary>
    public static readonly int[] BulletIds = { 9003, 9004, 9008, 9009, 9010, 9011, 9101, 9102, 9103, 9104, 9107, 9108, 9109, 9110, 9111, 9112, 9113, 9114, 9116, 9117, 9118, 9120, 9122, 9123, 9124, 9125, 9501, 9502, 9503, 9504, 9505 };

    /// <summary>Effect ids 1001-1149 (the game's literals and Constants.EffectID) as blank effect prefabs (an Effect and nothing to play).</summary>
    public static void RegisterCommonEffects()
    {
        for (int id = 1001; id <= 1149; id++)
        {
            GameObject prefab;
            using (EngineHost.BuildAssets()) prefab = new GameObject(id.ToString(), typeof(Effect));
            EngineHost.RegisterAsset("Effect/Windows/Common/Prefab/" + id, prefab);
        }
    }

    /// <summary>The common bullets; the player's magic holds its element: 9502 the bow's ice arrow (flying in an arc), 9504
    /// the spear's thunder, 9505 fire.</summary>
    public static void RegisterCommonBullets()
    {
        foreach (int id in BulletIds)
        {
            var bullet = BulletPrefab(id, id == 9502 ? BulletActionData.ActionType.Parabola : BulletActionData.ActionType.Horizontal);
            bullet.GetComponent<BulletActionData>().Set("m_attributeType", id == 9502 ? Constants.AttributeType.Ice :
                id == 9504 ? Constants.AttributeType.Thunder : id == 9505 ? Constants.AttributeType.Fire : Constants.AttributeType.Normal);
            EngineHost.RegisterAsset("Bullet/Windows/Common/Prefab/" + id, bullet);
        }
    }

    /// <summary>A bullet moving straight ahead at speed 8 for two seconds, with a 0.5 trigger circle.</summary>
    public static GameObject BulletPrefab(int id, BulletActionData.ActionType action = BulletActionData.ActionType.Horizontal)
    {
        using (EngineHost.BuildAssets())
        {
            var go = new GameObject(id.ToString()) { layer = LayerMask.NameToLayer("Bullet") };
            var body = go.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            var hit = SceneBuild.New("Collider", go.transform);
            hit.layer = go.layer;
            var circle = hit.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            circle.radius = 0.5f;
            var colliders = go.AddComponent<ColliderControl>().Set("m_Collider", new Collider2D[] { circle });
            var data = go.AddComponent<BulletActionData>().Set("m_actionType", action).Set("m_speed", 8f).Set("m_existenceFrame", 120);
            var effect = go.AddComponent<BulletEffect>();
            go.AddComponent<Bullet>().Set("m_collider", colliders).Set("m_actionData", data).Set("m_useEffect", effect);
            return go;
        }
    }

    /// <summary>The stage's gimmicks, for this test: StageConnect loads them through GimmickArrangementDB as usual.</summary>
    public static void ArrangeGimmicks(int stageNo, params GimmickArrangementData[] gimmicks)
    {
        var db = ScriptableObject.CreateInstance<GimmickArrangementDB>().Set("m_gimmickDB", gimmicks);
        EngineHost.RegisterAsset(StageAsset(stageNo, "GimmickArrangementDB"), db);
    }

    /// <summary>The stage's characters, for this test: the shipped player entry 0 followed by these.</summary>
    public static void ArrangeCharas(int stageNo, params CharaArrangementData[] charas)
    {
        var shipped = JsonUtility.FromJson<CharaArrangementDB>(File.ReadAllText(StageData(stageNo, "CharaArrangementDB")));
        var player = ((CharaArrangementData[])shipped.Get("m_charaDB"))[0];
        var db = ScriptableObject.CreateInstance<CharaArrangementDB>().Set("m_charaDB", new[] { player }.Concat(charas).ToArray());
        EngineHost.RegisterAsset(StageAsset(stageNo, "CharaArrangementDB"), db);
    }

    /// <summary>A gimmick entry at (x, y) with its parameters.</summary>
    public static GimmickArrangementData Gimmick(Constants.GimmickType type, float x, float y, float[] fParam = null, short[] sParam = null)
    {
        return new GimmickArrangementData { m_type = type, m_posX = x, m_posY = y, m_fParam = fParam ?? new float[8], m_sParam = sParam ?? new short[8] };
    }

    static string StageAsset(int stageNo, string db)
    {
        string no = GameResourcesRoot.GetStageNumberString(stageNo);
        return "Stage/Windows/Stage" + no + "/Data/" + db + "_" + no;
    }
}
