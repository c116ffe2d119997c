/*
 * Loads shared effect and bullet prefabs from asset bundles and serves them by integer ID. Start
 * clears both tables and launches three coroutines through EventInvoker: one fetches a configured
 * list of effect IDs one by one, one fetches the whole effect bundle, and one fetches the bullet
 * bundle. Each coroutine sets its own done flag when it ends, whether or not its request
 * succeeded. IsLoadAsync waits on all three flags before its callback, and lookups return null for
 * any ID not yet loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using GarraLix;
using GarraLix.AB;

public class PrefabManager : SingletonMonoBehaviour<PrefabManager>
{
    /// <summary>
    /// Effect IDs that LoadPriorityCommonEffect requests one at a time, in array order, so they can
    /// be ready before the full effect bundle; an empty array marks the priority load done at once.
    /// </summary>
    [SerializeField]
    private int[] m_priorityLoadEffect;
    /// <summary>
    /// Keyed by the prefab name parsed as an int and shared by both effect loaders; whichever
    /// loader adds an ID first keeps its prefab.
    /// </summary>
    private Dictionary<int, GameObject> m_effectOriginal = new Dictionary<int, GameObject>();
    private Dictionary<int, GameObject> m_bulletOriginal = new Dictionary<int, GameObject>();
    /// <summary>
    /// The three done flags mean the load has ended, not that it succeeded: each coroutine sets its
    /// flag after a failed request too.
    /// </summary>
    private bool m_exitEffectLoad = false;
    private bool m_exitEffectPriorityLoad = false;
    private bool m_exitBulletLoad = false;
    [SerializeField]
    private int m_effectNum = 150;

    private void Start()
    {
        m_effectOriginal.Clear();
        m_bulletOriginal.Clear();
        LoadPriorityCommonEffectAsync();
        LoadCommonEffectAsync();
        LoadCommonBulletAsync();
    }

    public  bool IsPriorityLoaded()
    {
        return m_exitEffectPriorityLoad;
    }

    public bool IsLoadedEffect(int id)
    {
        return m_effectOriginal.ContainsKey(id);
    }

    public List<int> GetLoadEffectIds() {
        // A fresh list, so callers can change it without touching the effect table.
        var list = new List<int>();
        foreach (var id in m_effectOriginal.Keys) {
            list.Add(id);
        }
        return list;
    }

    public bool IsLoadEffect()
    {
        return m_exitEffectLoad;
    }


    public void IsLoadAsync(Action callback)
    {
        EventInvoker.Instance.AddCoroutineParallel(IsLoad(), callback, false);
    }

    /// <summary>
    /// Each check waits frame by frame until its flag is set, so the callback runs only after
    /// every load has ended.
    /// </summary>
    IEnumerator IsLoad()
    {
        while (!m_exitEffectPriorityLoad)
        {
            yield return null;
        }

        while (!m_exitBulletLoad)
        {
            yield return null;
        }

        while (!m_exitEffectLoad)
        {
            yield return null;
        }
    }

    void LoadCommonEffectAsync()
    {
        EventInvoker.Instance.AddCoroutineParallel(LoadCommonEffect(), null, false);
    }

    void LoadPriorityCommonEffectAsync()
    {
        EventInvoker.Instance.AddCoroutineParallel(LoadPriorityCommonEffect(), null, false);
    }

    IEnumerator LoadCommonEffect()
    {
        var requset = AssetBundleUtility.AssetBundleLoadCommonEffect();
        while (!requset.m_isDone)
        {
            yield return null;
        }
        if (requset.m_isSuccess)
        {
            for (int i = 0; i < requset.m_assets.Length; i++)
            {
                var prefab = requset.m_assets[i] as GameObject;
                // Every asset must be a GameObject whose name is an integer; a prefab named "1203"
                // is stored under ID 1203.
                var effectID = int.Parse(prefab.name);
                if (!m_effectOriginal.ContainsKey(effectID))
                {
                    var effect = prefab.GetComponent<Effect>();
                    if (effect == null)
                    {
                        // Added to the loaded prefab itself, so every instance made from it
                        // carries an Effect.
                        prefab.AddComponent<Effect>();
                    }

                    m_effectOriginal.Add(effectID, prefab);
                }
            }
        }
        m_exitEffectLoad = true;
    }

    IEnumerator LoadPriorityCommonEffect()
    {
        if (m_priorityLoadEffect.Length == 0)
        {
            m_exitEffectPriorityLoad = true;
            yield break;
        }
        for (int i = 0; i < m_priorityLoadEffect.Length; i++)
        {
            int id = m_priorityLoadEffect[i];
            // Each request is awaited before the next one starts, so the IDs load in sequence.
            var requset = AssetBundleUtility.AssetBundleLoadCommonOneEffect(id);
            while (!requset.m_isDone)
            {
                yield return null;
            }
            if (requset.m_asset != null)
            {
                if (!m_effectOriginal.ContainsKey(id))
                {
                    var prefab = requset.m_asset as GameObject;
                    var effect = prefab.GetComponent<Effect>();
                    if (effect == null)
                    {
                        prefab.AddComponent<Effect>();
                    }

                    if (!m_effectOriginal.ContainsKey(id))
                    {
                        m_effectOriginal.Add(id, prefab);
                    }
                }
            }
        }
        m_exitEffectPriorityLoad = true;
    }

    public GameObject GetEffectPrefab(int id)
    {
        if (!m_effectOriginal.ContainsKey(id))
        {
            return null;
        }
        return m_effectOriginal[id];
    }

    void LoadCommonBulletAsync()
    {
        EventInvoker.Instance.AddCoroutineParallel(LoadCommonBullet(), null, false);
    }

    IEnumerator LoadCommonBullet()
    {
        var requset = AssetBundleUtility.AssetBundleLoadCommonBullet();
        while (!requset.m_isDone)
        {
            yield return null;
        }
        if (requset.m_isSuccess)
        {
            // Cleared before filling, so a successful load replaces any earlier bullet entries;
            // duplicate names keep the first prefab.
            m_bulletOriginal.Clear();
            for (int i = 0; i < requset.m_assets.Length; ++i)
            {
                var prefab = requset.m_assets[i] as GameObject;
                var bulletId = int.Parse(prefab.name);
                if (!m_bulletOriginal.ContainsKey(bulletId))
                {
                    m_bulletOriginal.Add(bulletId, prefab);
                }
            }
        }
        m_exitBulletLoad = true;
    } 

    public GameObject GetBulletPrefab(int id)
    {
        if (!m_bulletOriginal.ContainsKey(id))
        {
            return null;
        }
        return m_bulletOriginal[id];
    }
}
