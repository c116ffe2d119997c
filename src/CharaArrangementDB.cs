/*
 * Loads one stage's character placement table as a singleton and spawns the player, floor-bound
 * enemies and boss or condition enemies from it. Load replaces Instance. The player is spawned
 * from entry 0 by a coroutine. LoadEnemy walks entries 1 onward: it groups NormalEnemy and Player
 * entries by floor cell index, and caches the prefab of every other arrangement type by id.
 * InstantiateFloorEnemy later spawns the groups in the 3x3 block of cells around a given cell and
 * removes them, so each group spawns once per load. The boss and condition methods instantiate
 * only from the cache, so LoadEnemy or AddEnemyCache must have filled it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// ステージで配置したアイテムと位置情報を管理するデータ
/// </summary>
public class CharaArrangementDB : ScriptableObject
{
    /// <summary>
    /// シングルトンアクセス
    /// </summary>
    public static CharaArrangementDB Instance { get; private set; }

    /// <summary>
    /// リソースから取得したインスタンスか
    /// </summary>
    private bool m_isCopy;

    /// <summary> エネミー親 </summary>
    private Transform m_enemyParent;


    /// <summary>
    /// 配置情報
    /// </summary>
    [SerializeField]
    private BaseData.CharaArrangementData[] m_charaDB = new BaseData.CharaArrangementData[0];

    /// <summary>
    /// インスタンスキャッシュ
    /// </summary>
    private Dictionary<int, GameObject> m_assetCache = new Dictionary<int, GameObject>();

    /// <summary>
    /// フロア配置していた敵のインデックス
    /// </summary>
    private Dictionary<int, List<int>> m_floorEnemyIndex = new Dictionary<int, List<int>>();
    
    /// <summary>
    /// 部屋の繋がりを表すベクトル
    /// </summary>
    private Vector2[] m_roomAdjust = new Vector2[9]
    {
        new Vector2(-1f,-1f),
        new Vector2(0f,-1f),
        new Vector2(1f,-1f),
        new Vector2(-1f,0f),
        new Vector2(0f,0f),
        new Vector2(1f,0f),
        new Vector2(-1f,1f), 
        new Vector2(0f,1f),
        new Vector2(1f,1f),
    };

    /// <summary>
    /// 部屋の繋がりの敵インデックス
    /// </summary>
    private List<int> m_roomLinkList = new List<int>();
    
    /// <summary>
    /// 敵アイテムのインスタンスIDリスト
    /// </summary>
    private List<int> m_enemyInstanceIds = new List<int>();

    /// <summary>
    /// 敵アイテムのインスタンスIDリストをクリアする
    /// </summary>
    public void EnemyInstanceIdsClear()
    {
        // The same list is also cleared at the start of every InstantiateFloorEnemy call, so it
        // only ever holds the ids from the most recent room spawn.
        m_enemyInstanceIds.Clear();
    }

    /// <summary>
    /// スクリプタブルファイルをロードする
    /// </summary>
    public static void Load(int stageNo)
    {
        // The previous instance is released before the new one is assigned, so only one table is
        // live at a time.
        Clear();
        Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadStageCharactorDB(stageNo, true);

        if (Instance != null)
        {

            // Marking the loaded asset as not a copy means Clear only drops the reference instead
            // of destroying the asset.
            Instance.m_isCopy = false;
        }
    }

    /// <summary>
    /// インスタンスをクリアする
    /// </summary>
    public static void Clear()
    {
        if (Instance == null) return;

        // Only instances flagged as copies are destroyed; for the asset loaded by Load, the
        // reference is simply set to null.
        if (Instance.m_isCopy) DestroyImmediate(Instance);

        Instance = null;
    }

    /// <summary>
    /// プレイヤー生成
    /// </summary>
    public void InstantiatePlayerAcync(Action callback)
    {
        // The coroutine and the callback are handed to EventInvoker together; this method itself
        // returns immediately.
        EventInvoker.Instance.AddCoroutineParallel(LoadPlayer(), callback);
    }

    /// <summary>
    /// プレイヤーのロード
    /// </summary>
    private IEnumerator LoadPlayer()
    {

        // The scene must contain an object at StageArea/Player, otherwise reading transform from
        // the null result throws.
        var parent = GameObject.Find("StageArea/Player").transform;
        // Entry 0 is reserved for the player, so the table needs at least one element; an id of 0
        // there means no player is placed and nothing is spawned.
        var db = m_charaDB[0];

        if(db.m_id == 0f)
        {
            yield break;
        }

        string stageAssetLabel = GarraLix.AB.AssetBundleManager.Instance.m_assetLabelName;
        // The manager's label is switched to the player label for this load and set back to the
        // stage label after the player is instantiated.
        GarraLix.AB.AssetBundleManager.Instance.m_assetLabelName = "PlayerAsset";



        byte sex = GarraLix.SaveData.m_playSaveData.m_sex;
        byte color = GarraLix.SaveData.m_playSaveData.m_colorType;

        // Any saved colour outside 1..3, including 0, falls back to 1; for example a saved 4
        // becomes 1.
        if (color <= 0 || color > 3)
        {
            color = 1;
        }

        GarraLix.AB.AssetLoaderRequest rq = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPlayerAsync(sex, color);
        // The request is polled once per frame until it reports completion.
        while (!rq.m_isDone)
        {
            yield return null;
        }
        if (rq != null)
        {
            GameObject asset = rq.m_asset as GameObject;

            // The position takes x and y from the entry with z = 0, and the object is parented
            // under StageArea/Player.
            GameObject obj = Instantiate(asset, new Vector3(db.m_posX, db.m_posY), Quaternion.identity, parent);
            GarraLix.AB.AssetBundleManager.FindShader(obj);

            GarraLix.AB.AssetBundleManager.Instance.m_assetLabelName = stageAssetLabel;
            GarraLix.AB.AssetBundleUtility.AdaptationColorTex(obj, sex, color);
        }
    }
    /// <summary>
    /// プレイヤーデータ
    /// </summary>
    public BaseData.CharaArrangementData GetPlayerData()
    {
        return m_charaDB[0];
    }

    /// <summary>
    /// エネミー、アイテム系生成
    /// </summary>
    public void InstantiateEnemyAllAcync(Action callback)
    {
        EventInvoker.Instance.AddCoroutineParallel(LoadEnemy(), callback);
    }


    /// <summary>
    /// 敵の一括ロード
    /// </summary>
    private IEnumerator LoadEnemy()
    {

        m_enemyParent = GameObject.Find("Enemy").transform;

        //リストの初期化
        m_roomLinkList.Clear();
        m_roomLinkList.Capacity = 256;
        m_floorEnemyIndex.Clear();


        //1からスタート。0はプレイヤーの為
        for (int i = 1; i < m_charaDB.Length; i++)
        {
            var db = m_charaDB[i];

            if (db.m_id == 0)
            {
                continue;
            }

            string prefabName = db.m_id.ToString();
            // The directory is the id rounded down to a multiple of ten by integer division; id
            // 1234 loads prefab "1234" from directory "1230".
            string directoryName = ((db.m_id / 10) * 10).ToString();

            GarraLix.AB.AssetLoaderRequest rq = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPrefabAsync(GarraLix.AB.AssetBundleType.Chara, directoryName, prefabName);
            // Requests are issued one at a time, and each one finishes before the next entry is
            // examined.
            while (!rq.m_isDone)
            {
                yield return null;
            }

            //ロードしたアセットを確認
            if (rq.m_asset != null)
            {
                //配置の管理方法を判断
                var managementType = db.m_arrangementType;
                var asset = rq.m_asset as GameObject;
                bool floor = false;

                // Only NormalEnemy and Player entries are held back for spawning per room; every
                // other arrangement type falls to the cache branch.
                switch (managementType)
                {
                    case Constants.CharacterArrangementType.NormalEnemy:
                    case Constants.CharacterArrangementType.Player:
                        floor = true;
                        break;
                    default:
                        //フロア別置き手段はNG
                        break;
                }

                if(floor == false)
                {
                    //フロア置き手段してはいけないようなものは
                    //ここでキャッシュする

                    if (!m_assetCache.ContainsKey(db.m_id))
                    {
                        m_assetCache.Add(db.m_id, asset);
                    }

                    continue;
                }


                int floorX = db.m_floorX;
                int floorY = db.m_floorY;
                // Cells are numbered row-major; if FLOOR_WIDTH were 10, floor (3, 2) would give
                // index 23.
                int stageIndex = (floorY * StageFloorDB.FLOOR_WIDTH) + floorX;
                
                // The list stores the entry's position i in m_charaDB, not its id, so
                // InstantiateFloorEnemy can read the full entry back.
                if (!m_floorEnemyIndex.ContainsKey(stageIndex))
                {
                    //リストの新規作成
                    List<int> list = new List<int>();
                    list.Add(i);

                    m_floorEnemyIndex.Add(stageIndex, list);
                }
                else
                {
                    m_floorEnemyIndex[stageIndex].Add(i);
                }
            }
            
        }
        
    }
    

    /// <summary>
    /// 部屋周辺の繋がっている敵を生成する
    /// </summary>
    public void InstantiateFloorEnemy(int indexX, int indexY)
    {
        
        //繋がっている敵の一覧を作成
        m_roomLinkList.Clear();

        // The nine offsets cover the given cell and its eight neighbours, so enemies in adjacent
        // cells are spawned together with the current room.
        for (int i = 0; i < m_roomAdjust.Length; i++)
        {
            // This is the same row-major formula with the offset applied; for example, cell (3, 2)
            // with offset (-1, -1) gives 1 * FLOOR_WIDTH + 2.
            int stageIndex = (int)(((indexY + m_roomAdjust[i].y) * StageFloorDB.FLOOR_WIDTH) + indexX + m_roomAdjust[i].x);

            if (m_floorEnemyIndex.ContainsKey(stageIndex))
            {
                m_roomLinkList.AddRange(m_floorEnemyIndex[stageIndex]);
                // Removing the group means re-entering the area spawns nothing new until LoadEnemy
                // rebuilds the dictionary.
                m_floorEnemyIndex.Remove(stageIndex);   //1回作ったら2回は作られないのでここで削除
            }
        }

        m_enemyInstanceIds.Clear();
        
        for (int i = 0; i < m_roomLinkList.Count; i++)
        {
            // Each value in the list is an index into m_charaDB that was recorded by LoadEnemy.
            var db = m_charaDB[m_roomLinkList[i]];

            if (db.m_id == 0)
            {
                continue;
            }

            string prefabName = db.m_id.ToString();
            string directoryName = ((db.m_id / 10) * 10).ToString();

            // This is a synchronous load, so all enemies of the area are created within this
            // single call.
            GameObject asset = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPrefab(GarraLix.AB.AssetBundleType.Chara, directoryName, prefabName);

            //配置の管理方法を判断
            var managementType = db.m_arrangementType;

            GameObject obj = Instantiate(asset, new Vector3(db.m_posX, db.m_posY), Quaternion.identity, m_enemyParent);
            // Every enemy spawned here gets a fixed -90 degree Y rotation, which overrides the
            // identity rotation passed to Instantiate.
            obj.transform.eulerAngles = new Vector3(0f, -90f, 0f);
            
            //座標の設定
            var script = obj.GetComponent<EnemyBase>();
            if (script != null)
            {
                // The enemy receives its own table entry; a prefab without EnemyBase gets no data
                // and no EnemyManager registration.
                script.SetUpArrangementDB(db);
            }

            GarraLix.AB.AssetBundleManager.FindShader(obj);
            if (script != null) EnemyManager.Instance.AddInit(script);


            //猫がギミックエリア内にいるかチェック
            if (GimmickManager.Instance != null)
            {
                var cat = obj.GetComponent<Cat>();

                if (cat != null)
                {
                    GimmickManager.Instance.CheckCatAreaLink(cat);
                }
            }

            // The recorded value is the instance ID of the EnemyBase component, not of the
            // GameObject.
            if (script != null) m_enemyInstanceIds.Add(script.GetInstanceID());


        }


        //壁引っ掻き傷に使用するスクリプトを登録
        if (GimmickManager.Instance != null && m_enemyInstanceIds.Count > 0)
        {
            GimmickManager.Instance.WallScratchsOverlapCheck(m_enemyInstanceIds);
        }

    }



    /// <summary>
    /// フロア配置を使用しないボスバトル用
    /// </summary>
    public EnemyBase[] InstantiateBossBattle(Transform parent, Constants.CharacterArrangementType type)
    {
        // Every entry of the requested type whose id is in the cache is spawned under the given
        // parent, ignoring floor grouping.
        var list = new List<EnemyBase>();


        for (int i = 0; i < m_charaDB.Length; i++)
        {
            if(m_charaDB[i].m_arrangementType != type)
            {
                continue;
            }

            var db = m_charaDB[i];

            // Entries without a cached prefab are skipped; NormalEnemy and Player entries are
            // never put in the cache by LoadEnemy.
            if (!m_assetCache.ContainsKey(db.m_id))
            {
                continue;
            }

            var asset = m_assetCache[db.m_id];

            GameObject obj = Instantiate(asset, new Vector3(db.m_posX, db.m_posY), Quaternion.identity, parent);
            obj.transform.eulerAngles = new Vector3(0f, -90f, 0f);
            
            //座標の設定
            var script = obj.GetComponent<EnemyBase>();
            // An object without EnemyBase is still instantiated, but it is left out of the result
            // and does not go through FindShader.
            if (script != null)
            {
                script.SetUpArrangementDB(db);

                GarraLix.AB.AssetBundleManager.FindShader(obj);

                list.Add(script);
            }

        }


        return list.ToArray();
    }




    /// <summary>
    /// 中ボスバトル用
    /// </summary>
    public EnemyBase[] InstantiateMediumBossBattle(Transform parent,int startIndex,int num)
    {
        var list = new List<EnemyBase>();
        // no counts the MediumBoss entries passed over, and instantiateCount counts the spawns;
        // with startIndex 2 and num 1, the first two MediumBoss entries are skipped and the third
        // is spawned.
        var no = 0;
        var instantiateCount = 0;

        for (int i = 0; i < m_charaDB.Length; i++)
        {
            if (m_charaDB[i].m_arrangementType != Constants.CharacterArrangementType.MediumBoss)
            {
                continue;
            }

            if (no >= startIndex)
            {
                var db = m_charaDB[i];

                if (!m_assetCache.ContainsKey(db.m_id))
                {
                    continue;
                }

                var asset = m_assetCache[db.m_id];

                GameObject obj = Instantiate(asset, new Vector3(db.m_posX, db.m_posY), Quaternion.identity, parent);
                obj.transform.eulerAngles = new Vector3(0f, -90f, 0f);

                //座標の設定
                var script = obj.GetComponent<EnemyBase>();
                if (script != null)
                {
                    script.SetUpArrangementDB(db);

                    GarraLix.AB.AssetBundleManager.FindShader(obj);

                    list.Add(script);

                    instantiateCount++;
                    
                    // The check runs only after a spawn, so a num of 0 or less still spawns one
                    // enemy before breaking.
                    if (instantiateCount >= num) break;
                }
            }
            no++;
        }


        return list.ToArray();
    }
    
    /// <summary>
    /// ボスの生成座標のリストを返す
    /// </summary>
    public Vector2[] GetBossPosition(Constants.CharacterArrangementType type, bool all = false)
    {
        var list = new List<Vector2>();

        //敵非敵チェック
        Constants.CharacterType charaType = Constants.CharacterType.Non;
        // The arrangement type is mapped to a character type; any type not listed leaves charaType
        // as Non.
        if (type == Constants.CharacterArrangementType.MediumBoss)
        {
            charaType = Constants.CharacterType.MediumBoss;
        }
        else if (type == Constants.CharacterArrangementType.Boss ||
                type == Constants.CharacterArrangementType.BossRush1 ||
                type == Constants.CharacterArrangementType.BossRush2 ||
                type == Constants.CharacterArrangementType.BossRush3 ||
                type == Constants.CharacterArrangementType.BossRush4 ||
                type == Constants.CharacterArrangementType.LastBoss)
            {
            charaType = Constants.CharacterType.Boss;
        }
        bool mediumBossFlag = false;

        for (int i = 0; i < m_charaDB.Length; i++)
        {
            var db = m_charaDB[i];

            // With all false, only entries of the given type are considered; with all true, every
            // entry is checked whatever its type.
            if (db.m_arrangementType != type &&
                !all)
            {
                continue;
            }

            //中ボス
            var gameCharaType = GameResourcesRoot.GetCharacterType(db.m_id);
            bool addPositionFlag = false;
            
            // In all mode, the result holds every Boss-type character's position plus only the
            // first MediumBoss position found.
            if (all)
            {
                if(gameCharaType == Constants.CharacterType.Boss)
                {
                    addPositionFlag = true;
                }
                else if (gameCharaType == Constants.CharacterType.MediumBoss &&
                    !mediumBossFlag)
                {
                    addPositionFlag = true;
                    mediumBossFlag = true;
                }
            }
            else
            {
                // Otherwise, a position is kept only when the id's character type equals the
                // mapped type, so an unmapped arrangement type matches only ids typed Non.
                addPositionFlag = (gameCharaType == charaType);
            }
            
            if(addPositionFlag == true)
            {
                list.Add(new Vector2(db.m_posX, db.m_posY));
            }
        }

        return list.ToArray();
    }


    /// <summary>
    /// 条件キャラ発生用
    /// </summary>
    public EnemyBase InstantiateConditionsEnemy(int id, Vector3 position,Transform parent)
    {
        var list = new List<EnemyBase>();

        // Ids that are not cached return null; the id must have been cached by LoadEnemy or
        // AddEnemyCache first.
        if (!m_assetCache.ContainsKey(id))
        {
            return null;
        }

        var asset = m_assetCache[id];

        GameObject obj = Instantiate(asset, position, Quaternion.identity, parent);
        obj.transform.eulerAngles = new Vector3(0f, -90f, 0f);

        //座標の設定
        var script = obj.GetComponent<EnemyBase>();
        if (script != null)
        {
            // Condition enemies get a freshly constructed, default arrangement entry instead of a
            // row from the table.
            script.SetUpArrangementDB(new BaseData.CharaArrangementData());

            GarraLix.AB.AssetBundleManager.FindShader(obj);

            list.Add(script);
        }
        
        // The result is null when the prefab has no EnemyBase, even though the object was still
        // instantiated.
        return script;
    }

    
    /// <summary>
    /// 条件発生敵のキャッシュ用
    /// </summary>
    /// <param name="id"></param>
    public void AddEnemyCache(int id)
    {
        // Ids of 0 or below are ignored, and an id that is already cached is not loaded a second
        // time.
        if (id <= 0) return;

        if (m_assetCache.ContainsKey(id)) return;

        string prefabName = id.ToString();
        string directoryName = ((id / 10) * 10).ToString();

        // This load is synchronous and uses the same id-to-directory rule as the other loads, e.g.
        // 57 loads prefab "57" from directory "50".
        var asset = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPrefab(GarraLix.AB.AssetBundleType.Chara, directoryName, prefabName);

        m_assetCache.Add(id, asset);
    }
    
}
