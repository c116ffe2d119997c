/*
 * Creates, ticks, pauses and recycles effect objects through a single manager. Create gets an
 * object from GetObject, which first asks the EffectPoolManager for a pooled instance of that id
 * and otherwise instantiates the PrefabManager prefab named after the id. It then initialises the
 * Effect component and registers it in m_effectList. Update drives each registered effect's
 * update() unless the manager is paused or stopped. Remove hands an effect back to the pool under
 * this transform, where a later Create with the same id can reuse it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class EffectManager : SingletonMonoBehaviour<EffectManager> {

    /// <summary>
    /// Per-effect settings passed to Effect.Init; the first Create overload leaves m_reuse at its
    /// default of false.
    /// </summary>
    public struct EffectDate
    {
        public bool m_loop;//ループするか
        public int m_exsitFrame; //消えフレーム　ループの場合は無視される
        public bool m_autoDiscard;//エフェクトの生存期間をアニメーションに依存する
        public bool m_reuse;//効果の再利用を行う
    };

    private bool m_stop =false;
    private List<Effect> m_effectList;
    private EffectPoolManager m_poolManager;
    private bool m_inPose = false;//ポーズ中か

    public bool IsStop
    {
        get
        {
            return m_stop;
        }
        set
        {
            m_stop = value;
        }
    }
    /// <summary>
    /// The list and pool are created in Start, so Create, Add and Remove must not run before this
    /// component has started.
    /// </summary>
    void Start () {
        m_effectList = new List<Effect>();
        m_poolManager = new EffectPoolManager();
        m_inPose = false;
    }
	void Update () {
        if (m_inPose){
            return;
        }
        if (m_stop){
            return;
        }
        // Destroyed Unity objects compare equal to null, so effects destroyed elsewhere are
        // dropped before their update is called.
        m_effectList.RemoveAll(x => x == null);
        for (int i = 0;i< m_effectList.Count;++i){
            m_effectList[i].update();
        }

    }

    public Effect Create(int effect_id,Vector3 position,Quaternion quaternion,Transform parent= null,bool loop=false,int exsitTime=0,bool autoDiscard = false)
	{
		if (!SingletonMonoBehaviour <PrefabManager>.IsInstance){
			return null;
		}
        GameObject effectObj = GetObject(effect_id, position, quaternion,parent);
		if (effectObj == null){
			return null;
		} 
		Effect effect_comp = effectObj.GetComponent<Effect>();
        EffectDate effectDate = new EffectDate();
        effectDate.m_exsitFrame = exsitTime;
        effectDate.m_loop = loop;
        effectDate.m_autoDiscard = autoDiscard;
        // The object was already taken from the pool or instantiated before this check; a prefab
        // without an Effect yields null but leaves that object in the scene.
        if (effect_comp == null)
        {
            return null;
        }
        effect_comp.Init(effectDate);
		Add (effect_comp);
        return effect_comp;
    }
    public Effect Create(int effect_id,EffectDate data,Vector3 position, Quaternion quaternion, Transform parent = null)
    {
        if (!SingletonMonoBehaviour<PrefabManager>.IsInstance){
            return null;
        }
        GameObject effectObj = GetObject(effect_id, position, quaternion, parent);
        if (effectObj == null){
            return null;
        }
        Effect effect_comp = effectObj.GetComponent<Effect>();
        if (effect_comp == null){
            return null;
        }
        effect_comp.Init(data);
        Add(effect_comp);
        return effect_comp;
    }
    public void Add(Effect effect){
		// Duplicates are ignored, so an effect is ticked at most once per frame.
		if (!m_effectList.Contains (effect)) {
			m_effectList.Add (effect);
		}
	}

	/// <summary>
	/// Only registered effects are pooled; an effect not in the list is left alone.
	/// </summary>
	public void Remove(Effect effect){
        if (m_effectList.Contains (effect)) {
			m_effectList.Remove (effect);
            m_poolManager.PoolAdd(effect.gameObject);
            // Reparenting under the manager keeps pooled objects out of the hierarchy of whatever
            // they were attached to.
            if (effect.transform.parent != transform)
            {
                effect.transform.parent = (this.transform);
            }

        }
	}

    public void DiscardAll()
    {
        for (int i=0;i< m_effectList.Count;++i)
        {
            if(m_effectList[i] != null)
            {
                if( m_effectList[i].gameObject!=null)
                {
                    Effect effect = m_effectList[i];
                    // The component is captured first because destroying the GameObject also
                    // queues its components; the list is then cleared without touching the pool.
                    Destroy(m_effectList[i].gameObject);
                    Destroy(effect);
                }
            }
        }
        m_effectList.Clear();

    }


    /// <summary>
    /// ポーズ状態のON/OFF
    /// </summary>
    /// <param name="inPose">if set to <c>true</c> in pose.</param>
    public void Pose(bool inPose)
    {
        // Update checks this flag too, so effects stay frozen until Pose(false) calls Restart on
        // each.
        m_inPose = inPose;
        if (inPose)
        {
            for(int i=0;i< m_effectList.Count; ++i)
            {
                m_effectList[i].Pause();
            }
        }
        else
        {
            for (int i = 0; i < m_effectList.Count; ++i)
            {
                m_effectList[i].Restart();
            }
        }
    }
    GameObject GetObject(int effect_id, Vector3 position, Quaternion quaternion, Transform parent)
    {
        if (!SingletonMonoBehaviour<PrefabManager>.IsInstance)
        {
            return null;
        }
        GameObject effectObj = null,createObj=null;
        createObj = m_poolManager.GetPoolObject(effect_id);
        if (createObj != null)
        {
            // Without a parent the position is in world space; with a parent, position and
            // rotation are applied as local values.
            if (parent == null)
            {
                createObj.transform.SetParent(this.transform);
                createObj.transform.SetPositionAndRotation(position, quaternion);
            }
            else
            {
                createObj.transform.SetParent(parent);
                createObj.transform.localPosition=position;
                createObj.transform.localRotation=quaternion;
            }
            return createObj;
        }
        //プーリング管理になかったなら普通に作成する
        createObj = SingletonMonoBehaviour<PrefabManager>.Instance.GetEffectPrefab(effect_id);
        if (createObj == null)
        {
            return null;
        }
        if (parent!=null)
            effectObj = (GameObject)Instantiate(createObj, parent);
        else
            effectObj = (GameObject)Instantiate(createObj, position, quaternion, this.transform);
        // The name must be the numeric id because EffectPoolManager.PoolAdd parses it back with
        // int.TryParse to pick the pool list.
        effectObj.name = effect_id.ToString();
        GarraLix.AB.AssetBundleManager.FindParticleShader(effectObj);
        GarraLix.AB.AssetBundleManager.FindShader(effectObj);
        return effectObj;
    }

}
