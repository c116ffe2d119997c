/*
 * Keeps, per boss-type event id, the enemies summoned from that event and caps how many stay
 * tracked. InitFromEvent must run first to build the map. SummoningFromAllEventData then prunes
 * dead enemies for each boss event and creates one more when below the event's limit. ResetAll and
 * KillAll remove tracked enemies, by Delete or by KillSelf, and empty the lists. GetPoint reads
 * the same events for spawn positions without using the map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Summon
{
    /// <summary>
    /// Null until InitFromEvent runs, so every other instance method needs that call first.
    /// </summary>
    private Dictionary<int, List<EnemyBase>> m_summonEnemyList;

    private static readonly int m_summonSENumber = 70;

    public Summon()
    {

    }

    public void InitFromEvent(int[] data)
    {
        // Replaces any earlier map and drops track of enemies already summoned; Dictionary.Add
        // throws if two boss events share an event id.
        m_summonEnemyList = new Dictionary<int, List<EnemyBase>>();
        for (int i = 0; i < data.Length; i++)
        {
            var edata = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(data[i]);
            if (edata.m_eventType == Constants.EventActionType.BossEnemy1 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy2 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy3)
            {
                var list = new List<EnemyBase>();
                m_summonEnemyList.Add(edata.m_eventId, list);
            }
        }
    }

    public void SummoningFromAllEventData(int[] data)
    {
        // Sound 70 plays once per call, even when nothing is summoned.
        GameParameter.playSe(m_summonSENumber);
        for (int i = 0; i < data.Length; i++)
        {
            var edata = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(data[i]);
            if (edata.m_eventType == Constants.EventActionType.BossEnemy1 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy2 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy3)
            {
                // Dead enemies are removed before the cap check so they free their slots.
                CountUpdate(edata.m_eventId);
                SummoningForEventData(edata.m_eventId, edata);
            }
        }
    }

    private void SummoningForEventData(int key, BaseData.EventArrangementData data)
    {
        // Event ids that are not in the map are ignored.
        if (m_summonEnemyList.ContainsKey(key))
        {
            var list = m_summonEnemyList[key];
            // m_objectIds[1] is the cap, and each call adds at most one enemy per event, so a cap
            // of 3 needs three calls to fill.
            if (list.Count < data.m_objectIds[1])
            {
                SingletonMonoBehaviour<EffectManager>.Instance.Create(1102,
                    new Vector3(data.m_posX, data.m_posY), Quaternion.identity).SetSize(3f, ParticleSystemScalingMode.Local);
                list.Add(SingletonMonoBehaviour<EnemyManager>.Instance.CreateEnemyFromEventData(data));
            }
        }
    }

    private void CountUpdate(int keys)
    {
        if (m_summonEnemyList.ContainsKey(keys))
        {
            m_summonEnemyList[keys].RemoveAll(a => a.IsDead);
        }
    }

    public void ResetAll()
    {
        var keys = m_summonEnemyList.Keys.ToArray();

        for (int i = 0; i < keys.Length; i++)
        {
            Reset(keys[i]);
        }
    }

    private void Reset(int keys)
    {
        if (m_summonEnemyList.ContainsKey(keys))
        {
            var list = m_summonEnemyList[keys];
            for (int i = 0; i < list.Count; i++)
            {
                // Each tracked enemy is deleted, then the list is emptied; the key stays, so later
                // summons reuse it.
                list[i].Delete();
            }
            list.Clear();
        }
    }

    public void KillAll()
    {
        var keys = m_summonEnemyList.Keys.ToArray();

        for (int i = 0; i < keys.Length; i++)
        {
            Kill(keys[i]);
        }
    }

    private void Kill(int keys)
    {
        if (m_summonEnemyList.ContainsKey(keys))
        {
            var list = m_summonEnemyList[keys];
            for (int i = 0; i < list.Count; i++)
            {
                // KillSelf(true) is called on every tracked enemy, including any that died since
                // the last prune, before the list is emptied.
                list[i].KillSelf(true);
            }
            list.Clear();
        }
    }

    public static Vector3[] GetPoint(int[] data)
    {
        var pos = new List<Vector3>();

        for (int i = 0; i < data.Length; i++)
        {
            var edata = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(data[i]);
            if (edata.m_eventType == Constants.EventActionType.BossEnemy1 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy2 ||
                edata.m_eventType == Constants.EventActionType.BossEnemy3)
            {
                // Positions are lowered by the event's m_height, and z stays 0; for example, posY
                // 5 with height 1 gives y 4.
                pos.Add(new Vector3(edata.m_posX, edata.m_posY - edata.m_height));
            }
        }
        return pos.ToArray();
    }
}
