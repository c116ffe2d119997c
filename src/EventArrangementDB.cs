/*
 * Loads one stage's event placement table as a singleton and turns it into event objects. Load and
 * Clear follow the same pattern as the other arrangement tables: clear the old instance, load the
 * new one, and flag it as not a copy so that Clear only drops the reference. CreateEventObject
 * builds one EventObject per entry, in table order.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// ステージで配置したイベントと位置情報を管理するデータ
/// </summary>
public class EventArrangementDB : ScriptableObject
{
    /// <summary>
    /// シングルトンアクセス
    /// </summary>
    public static EventArrangementDB Instance { get; private set; }

    /// <summary>
    /// リソースから取得したインスタンスか
    /// </summary>
    private bool m_isCopy;

    /// <summary>
    /// 配置情報
    /// </summary>
    [SerializeField]
    private BaseData.EventArrangementData[] m_eventDB = new BaseData.EventArrangementData[0];

    /// <summary>
    /// スクリプタブルファイルをロードする
    /// </summary>
    public static void Load(int stageNo)
    {
        Clear();
        Instance = GarraLix.AB.AssetBundleUtility.AssetBundleLoadStageEventDB(stageNo, true);

        // Because the bundle asset is marked as not a copy, Clear nulls the reference without
        // destroying the asset.
        if (Instance != null) Instance.m_isCopy = false;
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
    /// イベントのインスタンスを作る
    /// </summary>
    public EventObject[] CreateEventObject()
    {
        var list = new List<EventObject>();

        for (int i = 0; i < m_eventDB.Length; i++)
        {
            // Each entry is passed to Create with a null second argument; an empty table yields an
            // empty array.
            list.Add(EventObject.Create(m_eventDB[i], null));
        }

        return list.ToArray();
    }

}
