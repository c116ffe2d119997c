/*
 * Spawns and tracks item pickups dropped by enemies, pots or direct requests, keyed by short item
 * IDs looked up in the serialized ItemData table. Each dropCheck overload first rejects the drop
 * when a difficulty flag array of at least four entries is false at the current save's difficulty
 * index, then calls drop. drop clones one of two prefabs, parents it under this object, registers
 * it in m_items and configures it with the matching sprite. Update ticks every tracked item each
 * frame unless BattleManager reports an all-stop, refresh deletes them all, and remove takes one
 * out of the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class DropItemManager : SingletonMonoBehaviour<DropItemManager>
{
    /// <summary>
    /// Sprite table searched by ID with Array.Find, so if two entries share an ID the first one
    /// wins.
    /// </summary>
    [SerializeField]
    private ItemData[] m_itemDatas = null;
    [SerializeField]
    private DropItem m_itemBase = null;
    [SerializeField]
    private DropItem m_itemBaseOrb = null;
    /// <summary>
    /// Live drops ticked by Update; entries are added in drop and taken out through remove or
    /// refresh.
    /// </summary>
    private List<DropItem> m_items = new List<DropItem>();


    [Serializable]
    public class ItemData
    {
        [SerializeField]
        private short m_id = 0;
        [SerializeField]
        private Sprite m_sprite = null;

        public short ID { get { return m_id; } }
        public Sprite Sprite { get { return m_sprite; } }
    }


    /// <summary>
    /// 初期化
    /// </summary>
    public override void awake()
    {
        for (int i = 0; i < m_itemDatas.Length; ++i)
        {
            ItemData itemData = m_itemDatas[i];
            ItemData[] items = Array.FindAll(m_itemDatas, (t) => t.ID == itemData.ID);
        }
    }


    private void Update()
    {
        // While everything is stopped no item is ticked, so drops freeze in place.
        if (BattleManager.isAllStop() == true)
        {
            return;
        }

        for (int i = 0; i < m_items.Count; ++i)
        {
            m_items[i].update();
        }
    }


    /// <summary>
    /// 敵はすでに死んでいるので、DropItemBaseを参照してはいけない
    /// </summary>
    public void dropCheck(EnemyBase enemy, short dir, bool leaveNonEventItem = false)
    {
        // A null flag array, or one shorter than four entries, never blocks a drop; otherwise the
        // entry at the current difficulty index decides.
        bool[] difficultyDropFlag = enemy.DifficultyDropFlag;
        if(difficultyDropFlag != null && difficultyDropFlag.Length >= 4 && !difficultyDropFlag[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType])
        {
            return;
        }

        short firstItemNo = enemy.FirstDropItemID;
        bool firstItemFlag = enemy.EnableFirstDropItem;
        // The first-drop item is given only once per enemy: clearing EnableFirstDropItem sends
        // later checks on the same enemy to the random drop.
        if (firstItemNo != 0 && firstItemFlag == true)
        {
            drop(firstItemNo, enemy.transform.position + Vector3.up * 0.8f, dir, leaveNonEventItem);
            enemy.EnableFirstDropItem = false;
        }
        else
        {
            if (isDrop(enemy.DropItemProbility) == true)
            {
                // The random drop is offset along the enemy's own up axis, while the first drop
                // above uses world up.
                drop(enemy.DropItemID, enemy.transform.position + enemy.transform.up * 0.8f, dir, leaveNonEventItem);
            }
        }
    }


    public void dropCheck(Pot pot)
    {
        BaseData.GimmickArrangementData data = pot.GimmickArrangementData;
        // m_sParam holds the first-drop item at 0, then item and chance pairs at 1/2 and 3/4;
        // fewer than nine entries means no drop.
        if (data.m_sParam.Length < 9)
        {
            return;
        }

        bool[] difficultyDropFlag = pot.DifficultyDropFlag;
        if (difficultyDropFlag != null && difficultyDropFlag.Length >= 4 && !difficultyDropFlag[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType])
        {
            return;
        }

        Vector3 pos = pot.transform.position + Vector3.up * 0.5f;
        // The pot's guaranteed item drops while IsDropFirst is false; this method does not change
        // that flag.
        if (data.m_sParam[0] != 0 && pot.IsDropFirst == false)
        {
            drop(data.m_sParam[0], pos, 1);
        }
        else
        {
            // The second pair is rolled only when the first roll fails, so two 50 chances give the
            // second item about a quarter of the time.
            if (isDrop(data.m_sParam[2]) == true)
            {
                drop(data.m_sParam[1], pos, 1);
            }
            else if (isDrop(data.m_sParam[4]) == true)
            {
                drop(data.m_sParam[3], pos, 1);
            }
        }
    }


    public void dropCheck(short itemId, Vector3 pos, short dir, bool[] difficultyDropFlag = null, bool leaveNonEventItem = false, bool NotMove = false)
    {
        if (difficultyDropFlag != null && difficultyDropFlag.Length >= 4 && !difficultyDropFlag[(int)GarraLix.SaveData.m_playSaveData.m_difficultyType])
        {
            return;
        }

        drop(itemId, pos, dir, leaveNonEventItem, 0, NotMove);
    }


    private bool isDrop(short probability)
    {
        // 100 and 0 skip the roll so those chances are exact.
        if(probability == 100)
        {
            return true;
        }
        else if(probability == 0)
        {
            return false;
        }
        else
        {
            // The int overload of Random.Range excludes its maximum, so the roll is 1 to 99; with
            // probability 30 any roll from 1 to 30 drops.
            return (Random.Range(1, 100) <= probability);
        }
    }


    public void drop(short itemId, Vector3 pos, short dir, bool leaveNonEventItem = false, int forceSubWeaponNum = 0, bool NotMove = false)
    {
        // 透の珠特殊処理
        if (itemId == 811 && StageFloorDB.Instance.StageNo > 0 && StageFloorDB.Instance.StageNo <= 40 && GarraLix.SaveData.m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo) == true)
        {
            return;
        }

        // Item IDs in this list use the orb prefab; every other ID uses m_itemBase.
        int[] ids = new int[] { 811, 908, 916, 924, 932, 940 };
        int indexOf = Array.IndexOf(ids, (int)itemId);

        DropItem itemClone = Instantiate(indexOf == -1 ? m_itemBase : m_itemBaseOrb) as DropItem;
        itemClone.transform.SetParent(transform);
        // Only x and y come from the request; z is copied from the chosen prefab so clones share
        // its depth.
        itemClone.transform.position = new Vector3(pos.x, pos.y, (indexOf == -1 ? m_itemBase : m_itemBaseOrb).transform.position.z);
        GameParameter.addCollectionCheck<DropItem>(m_items, itemClone);

        // Array.Find returns the first table entry whose ID matches.
        ItemData itemData = Array.Find(m_itemDatas, (t) => t.ID == itemId);
        if (itemData == null)
        {
        }
        else
        {
            itemClone.set(itemId, itemData.Sprite, dir, leaveNonEventItem, forceSubWeaponNum, NotMove);
        }
    }


    public void refresh()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            // The list is cleared after the loop, not inside it, so indexes stay valid while each
            // item is deleted.
            m_items[i].delete(true);
        }
        m_items.Clear();
    }


    public void remove(DropItem item)
    {
        // Takes one item out of the update list.
        GameParameter.removeCollectionCheck<DropItem>(m_items, item);
    }


    public void ItemAllLeave()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            // Items stay in m_items here; only refresh or remove take them out.
            m_items[i].Extinguish(0.1f);
        }
    }
}
