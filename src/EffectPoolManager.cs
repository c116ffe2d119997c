/*
 * Holds inactive effect GameObjects in lists keyed by effect id, where the id is read from each
 * object's name. PoolAdd deactivates and stores an object, and GetPoolObject reactivates and
 * removes the first stored object for an id. A name that is not an integer, such as
 * "Spark(Clone)", makes PoolAdd and PoolRemove do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

///エフェクトで使用したPrefabが格納される
public class EffectPoolManager
{
    //エフェクトを入れるキー　
    Dictionary<int, List<GameObject>> m_effectPoolList;

    public EffectPoolManager()
    {
        m_effectPoolList = new Dictionary<int, List<GameObject>>();
    }

    public GameObject GetPoolObject(int effect_id)
    {
        if (m_effectPoolList.ContainsKey(effect_id))
        {
            if (m_effectPoolList[effect_id].Count > 0)
            {
                // Only the first entry is checked; an empty list or a missing key returns null so
                // the caller builds a new object.
                GameObject obj = m_effectPoolList[effect_id][0];
                if (obj != null)
                {
                    // An entry that is already active is treated as in use: it is dropped from the
                    // pool and null is returned.
                    if (obj.activeSelf)
                    {
                        PoolRemove(obj);
                        return null;
                    }
                    obj.SetActive(true);
                    PoolRemove(obj);
                    return obj;

                }
            }
        }
        return null;
    }

    public void PoolAdd(GameObject obj)
    {
        int effectId = 0;
        if (!int.TryParse(obj.name, out effectId))
        {
            return;
        }
        // Deactivation happens only after the name parses, so an unparsable object stays active
        // and unpooled.
        obj.SetActive(false);
        if (!m_effectPoolList.ContainsKey(effectId))
        {
            List<GameObject> list = new List<GameObject>();
            list.Add(obj);
            m_effectPoolList.Add(effectId, list);
        }
        else
        {
            // Adding the same object twice leaves one entry.
            if (!m_effectPoolList[effectId].Contains(obj))
            {
                m_effectPoolList[effectId].Add(obj);
            }
        }
    }

    public void PoolRemove(GameObject obj)
    {
        int effectId = 0;
        if (!int.TryParse(obj.name, out effectId))
        {
            return;
        }
        if (!m_effectPoolList.ContainsKey(effectId))
        {
            return;
        }
        if (m_effectPoolList[effectId].Contains(obj))
        {
            m_effectPoolList[effectId].Remove(obj);
        }
    }

    public void AllDestroy(GameObject obj)
    {
        // Keys are copied first so the dictionary can be cleared once every listed object is
        // destroyed.
        int[] keyArray = m_effectPoolList.Keys.ToArray();
        for (int key=0;key< keyArray.Length; ++key)
        {
            for (int i = 0;i< m_effectPoolList[keyArray[key]].Count; ++i)
            {
                if (m_effectPoolList[keyArray[key]][i] != null)
                {
                    GameObject.Destroy(m_effectPoolList[keyArray[key]][i].gameObject);
                }
            }
        }
        m_effectPoolList.Clear();
    }
}
