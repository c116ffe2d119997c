/*
 * Loads one stage's gimmick placement table as a singleton and instantiates every gimmick in it.
 * Load also remembers the stage number, because each per-entry asset request needs it. LoadGimmick
 * runs as a coroutine through EventInvoker and handles the entries one at a time: it waits for the
 * asset, places the instance at the entry's x and y with the prefab's own depth, and passes the
 * entry to any IGimmickArrangement component on it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// ステージで配置したギミックと位置情報を管理するデータ
/// </summary>
public class GimmickArrangementDB : ScriptableObject
{
    /// <summary>
    /// シングルトンアクセス
    /// </summary>
    public static GimmickArrangementDB Instance { get; private set; }
    
    /// <summary>
    /// リソースから取得したインスタンスか
    /// </summary>
    private bool m_isCopy;

    /// <summary> ステージ番号 </summary>
    private int m_stageNo;

    /// <summary>
    /// 配置情報
    /// </summary>
    [SerializeField]
    private BaseData.GimmickArrangementData[] m_gimmickDB = new BaseData.GimmickArrangementData[0];
    

    /// <summary>
    /// スクリプタブルファイルをロードする
    /// </summary>
    public static void Load(int stageNo)
    {
        Clear();
        Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadStageGimmickDB(stageNo, true);

        if (Instance != null)
        {
            // The stage number is kept on the instance so that LoadGimmick can pass it with every
            // asset request.
            Instance.m_stageNo = stageNo;
            Instance.m_isCopy = false;
        }
    }

    /// <summary>
    /// インスタンスをクリアする
    /// </summary>
    public static void Clear()
    {
        if (Instance == null) return;

        if (Instance.m_isCopy) DestroyImmediate(Instance);

        Instance = null;
    }



    /// <summary>
    /// インスタンスを一括作成する
    /// </summary>
    public void InstantiateAcync(Action callback)
    {
        EventInvoker.Instance.AddCoroutineParallel(LoadGimmick(), callback);
    }

    /// <summary>
    /// ギミックのロード
    /// </summary>
    private IEnumerator LoadGimmick()
    {

        // The scene must contain a root object named Gimmick; every gimmick instance is parented
        // under it.
        var parent = GameObject.Find("Gimmick").transform;

        for (int i = 0; i < m_gimmickDB.Length; i++)
        {
            var db = m_gimmickDB[i];

            //ロード
            //全ステージで使っているアイテムでも同関数名で呼べるようにひとまずはステージNoも渡す
            //ロード済みのアセットを使用する場合、フレームをまたいでしまうとnullになってしまう為、
            //AssetBundleLoadAsset内でキャッシュしている
            GarraLix.AB.AssetLoaderRequest rq = GarraLix.AB.AssetBundleUtility.AssetBundleLoadGimmicAsync(db.m_type, m_stageNo);
            // Each request is polled once per frame, so the gimmicks load strictly one after
            // another.
            while (!rq.m_isDone)
            {
                yield return null;
            }

            // An entry whose asset is null is skipped without any further handling.
            if (rq.m_asset != null)
            {
                GameObject asset = rq.m_asset as GameObject;

                GameObject obj = Instantiate(asset, new Vector3(db.m_posX, db.m_posY), Quaternion.identity, parent);

                // The local position is rewritten with the entry's x and y and the prefab's own
                // local z, so the depth comes from the prefab instead of the 0 used at
                // instantiation.
                obj.transform.localPosition = new Vector3(db.m_posX, db.m_posY, asset.transform.localPosition.z);

                GarraLix.AB.AssetBundleManager.FindShader(obj);
                // A prefab without an IGimmickArrangement component is placed but receives no
                // entry data.
                IGimmickArrangement script = obj.GetComponent<IGimmickArrangement>();

                if (script != null)
                {
                    script.SetUp(db);
                }
            }
        }
    }
}
