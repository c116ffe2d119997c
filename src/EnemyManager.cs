/*
 * A singleton that tracks the enemies in play and drives them. Start copies the inspector array
 * into the alive list, prepares each enemy and points it at the player. Update then steps every
 * alive enemy each frame unless IsStop is set. Boss and medium-boss battles spawn enemies through
 * CharaArrangementDB under the "Enemy" object and store them as the target list.
 * CheckTargetEnemyAllDead reports the battle as won, records the clear time and raises an event
 * once every target is dead. Other methods deal damage limited to the camera, kill enemies, and
 * scale speeds and wait frames by the saved difficulty.
 */
using UnityEngine;
using System.Collections.Generic;
using Attak;
using GarraLix;

public class EnemyManager : SingletonMonoBehaviour<EnemyManager>
{
    /// <summary>
    /// Refilled by DamageInCamera only with enemies hit by a God-attribute attack. It is cleared at
    /// the start of each DamageInCamera call.
    /// </summary>
    private List<EnemyBase> m_cameraInEnemyList = new List<EnemyBase>();
    public List<EnemyBase> GetCameraInEnemys()
    {
        return m_cameraInEnemyList;
    }

    public void CameraInEnemysClear()
    {
        m_cameraInEnemyList.Clear();
    }

    bool m_stop = false;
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

    [SerializeField]
    private EnemyBase[] m_enemys;//シーン上にあるエネミー
    [SerializeField]
    private List<EnemyBase> m_aliveEnemyList;//生きている敵リスト
    /// <summary>
    /// Enemies of the current boss or medium-boss battle. CheckTargetEnemyAllDead tests only these,
    /// not the whole alive list.
    /// </summary>
    private List<EnemyBase> m_targetEnemyList;

    private Transform m_enemyParent;

    /// <summary>
    /// Set by the last Create*BossBattle call. It decides which win rule CheckTargetEnemyAllDead
    /// applies.
    /// </summary>
    private Constants.CharacterArrangementType m_targetEnemyType;

    [SerializeField]
    public bool m_bossConfirmation;

    /// <summary>
    /// Number of medium bosses spawned so far in this battle. AddMediumBoss uses it as the start
    /// index for the next spawn.
    /// </summary>
    private int m_mediumBossCount;
    // Use this for initialization
    void Awake()
    {
    }

    void Start()
    {
        // Needs a scene object named "Enemy". Spawned enemies are parented under it, and Init
        // rescans its children, so Init and the spawn methods depend on Start having run first.
        m_enemyParent = GameObject.Find("Enemy").transform;
        m_aliveEnemyList = new List<EnemyBase>(m_enemys);
        m_targetEnemyList = new List<EnemyBase>();

        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            // Every setup path in this class calls StartStatusSave, then Init, then assigns
            // Target. New setup code should keep the same sequence.
            m_aliveEnemyList[i].StartStatusSave();
            m_aliveEnemyList[i].Init();
            m_aliveEnemyList[i].Target = PlayerController.Instance.transform;
        }
    }



    // Update is called once per frame
    void Update()
    {
        if (m_stop)
        {
            return;
        }
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            m_aliveEnemyList[i].update();
        }
    }

    public void Remove(EnemyBase enemy)
    {
        if (m_aliveEnemyList.Contains(enemy))
        {
            // Together with the Contains check in Add, this keeps each enemy in the list at most
            // once.
            m_aliveEnemyList.Remove(enemy);
        }
    }

    public void Add(EnemyBase enemy)
    {
        if (!m_aliveEnemyList.Contains(enemy))
        {
            m_aliveEnemyList.Add(enemy);
        }
    }

    public void Reset()
    {
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            m_aliveEnemyList[i].Init();
        }
    }

    public void Init()
    {
        EnemyBase[] enemys = m_enemyParent.GetComponentsInChildren<EnemyBase>();
        m_enemys = enemys;
        // Replaces the inspector array and the alive list with the enemies currently found under
        // the "Enemy" object.
        m_aliveEnemyList = new List<EnemyBase>(m_enemys);

        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            m_aliveEnemyList[i].StartStatusSave();
            m_aliveEnemyList[i].Init();
            m_aliveEnemyList[i].Target = PlayerController.Instance.transform;
        }
        m_targetEnemyList.Clear();
    }

    public void AddInit(EnemyBase enemy)
    {
        enemy.StartStatusSave();
        enemy.Init();
        enemy.Target = PlayerController.Instance.transform;
        // Unlike Add, there is no duplicate check here.
        m_aliveEnemyList.Add(enemy);
    }

    public EnemyBase[] CreateBossBattle(Constants.CharacterArrangementType type)
    {
        var enemys = CharaArrangementDB.Instance.InstantiateBossBattle(m_enemyParent, type);
        m_targetEnemyList.Clear();

        for (int i = 0; i < enemys.Length; i++)
        {
            var enemy = enemys[i];
            enemy.StartStatusSave();
            enemy.Init();
            enemy.Target = PlayerController.Instance.transform;
            // Battle enemies are stopped first and then have their animation started. The target
            // list is rebuilt from scratch for each battle.
            enemy.stop();
            enemy.AnimationStart();
            m_targetEnemyList.Add(enemy);
            Add(enemy);
        }
        m_targetEnemyType = type;
        return m_targetEnemyList.ToArray();
    }

    public EnemyBase[] CreateMediumBossBattle(int limit)
    {
        var TYPE = Constants.CharacterArrangementType.MediumBoss;

        // Spawns up to limit medium bosses starting at index 0. The count actually returned
        // becomes the running total.
        var enemys = CharaArrangementDB.Instance.InstantiateMediumBossBattle(m_enemyParent, 0, limit);
        m_mediumBossCount = enemys.Length;
        m_targetEnemyList.Clear();

        for (int i = 0; i < enemys.Length; i++)
        {
            var enemy = enemys[i];
            enemy.StartStatusSave();
            enemy.Init();
            enemy.Target = PlayerController.Instance.transform;
            enemy.stop();
            enemy.AnimationStart();
            m_targetEnemyList.Add(enemy);
            Add(enemy);
        }
        m_targetEnemyType = TYPE;
        return m_targetEnemyList.ToArray();
    }

    public int AddMediumBoss()

    {
        // Requests one more medium boss at the index after those already spawned. For example,
        // with 2 spawned it asks for index 2, count 1.
        var enemys = CharaArrangementDB.Instance.InstantiateMediumBossBattle(m_enemyParent, m_mediumBossCount, 1);
        if (enemys == null || enemys.Length == 0)
        {
            return 0;
        }

        for (int i = 0; i < enemys.Length; i++)
        {
            var enemy = enemys[i];
            enemy.StartStatusSave();
            enemy.Init();
            enemy.Target = PlayerController.Instance.transform;
           
            enemy.AnimationStart();
            m_targetEnemyList.Add(enemy);
            // Unlike the first wave, a medium boss added here is not stopped, and it gets
            // SettingAtSummon(120).
            enemy.SettingAtSummon(120);
            Add(enemy);
        }

        m_mediumBossCount += enemys.Length;

        return enemys.Length;
    }

    public void TimeUpEnemy()
    {
        // Spawns conditions enemy 213 at the origin facing right and flags it alive.
        // DiedTimeUpEnemy clears the flag.
        var enemy = CreateConditionsEnemy(213, Vector3.zero, true);
        m_isTimeoutEnemyAlive = true;
    }

    public void DiedTimeUpEnemy()
    {
        m_isTimeoutEnemyAlive = false;
    }

    private bool m_isTimeoutEnemyAlive = false;
    public bool IsTimeoutEnemyAlive
    {
        get { return m_isTimeoutEnemyAlive; }
    }

    public EnemyBase[] GetTargetEnemyList()
    {
        return m_targetEnemyList.ToArray();
    }

    public EnemyBase CreateConditionsEnemy(int id, Vector3 position, bool right)
    {
        var enemy = CharaArrangementDB.Instance.InstantiateConditionsEnemy(id, position, m_enemyParent);
        if (enemy == null)
        {
            return null;
        }
        // Faces +90 degrees about Y when right is true, and -90 otherwise.
        enemy.transform.eulerAngles = new Vector3(0f, right ? 90 : -90, 0f);
        enemy.StartStatusSave();
        enemy.SetDataBase((short)id);
        enemy.Init();
        enemy.Target = PlayerController.Instance.transform;
        Add(enemy);

        return enemy;
    }

    public bool CheckTargetEnemyAllDead()
    {
        if (m_targetEnemyList.Count == 0)
        {
            // An empty target list never counts as a win, so this returns false when no battle was
            // created.
            return false;
        }

        // 中ボスバトルの場合はBOSSを倒せば終了とする
        if (m_targetEnemyType == Constants.CharacterArrangementType.MediumBoss)
        {
            // 次の中ボスが登場するなら終了しない
            if (AddMediumBoss() == 0)
            {
                // 全滅
                for (int i = 0; i < m_targetEnemyList.Count; i++)
                {
                    var enemy = m_targetEnemyList[i];
                    if (!enemy.IsDead)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }
        else if(m_targetEnemyType != Constants.CharacterArrangementType.MediumBoss)
        {
            // 全滅
            for (int i = 0; i < m_targetEnemyList.Count; i++)
            {
                var enemy = m_targetEnemyList[i];
                if (!enemy.IsDead)
                {
                    return false;
                }
            }
        }
        //クリアタイム記録

        float bossTIme = BattleManager.Instance.GetTime();
        // Only a non-negative battle time is stored as the stage clear time.
        if (bossTIme >= 0)
        {
            GarraLix.SaveData.m_playSaveData.m_stageClearTime = BattleManager.Instance.GetTime();
        }

        // The event carries the battle type that was just cleared.
        SingletonMonoBehaviour<EventManager>.Instance.AddEnemyDeadEvent(m_targetEnemyType);
        return true;
    }

    /// <summary>
    /// Returns true if at least one enemy inside the camera accepted the damage. Enemies outside
    /// the camera, and those whose damage call returns false, are logged and skipped.
    /// </summary>
    public bool DamageInCamera(AttackData attackData)
    {
        m_cameraInEnemyList.Clear();
        bool ret = false;
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            if (!m_aliveEnemyList[i].InCamera())
            {
                Debug.Log("カメラ外" + m_aliveEnemyList[i].name);
                continue;
            }

            if (!m_aliveEnemyList[i].damage(attackData))
            {
                Debug.Log("ダメージ与えれない" + m_aliveEnemyList[i].name);
                continue;
            }
            ret = true;
            // Only God-attribute hits collect the enemy into the camera list and call GodBless on
            // it.
            if (attackData.m_attributeType == Constants.AttributeType.God)
            {
                m_cameraInEnemyList.Add(m_aliveEnemyList[i]);
                m_aliveEnemyList[i].GodBless();
            }

        }

        return ret;
    }

    public void PlayerWarpNotification()
    {
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            m_aliveEnemyList[i].PlayerWarpNotification();
        }
    }

    public EnemyBase CreateEnemyFromEventData(BaseData.EventArrangementData data)
    {
        // objectIds[0] is passed as the enemy id, and objectIds[2] equal to 1 selects facing
        // right.
        var enemy = CreateConditionsEnemy(data.m_objectIds[0],new Vector3(data.m_posX,data.m_posY,0), data.m_objectIds[2] == 1);
        enemy.SettingAtSummon(120);
        return enemy;
    }

    public void EnemyKillExceptBoss()
    {
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            // Enemies flagged IsBoss survive. Every other alive enemy is killed.
            if (m_aliveEnemyList[i].IsBoss)
            {
                continue;
            }
            //生き返らないようにする
            m_aliveEnemyList[i].KillSelf(false);
        }
    }

    public void EnemyKill()
    {
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            //生き返らないようにする
            m_aliveEnemyList[i].KillSelf(false);
        }
    }

    /// <summary>
    /// 敵の難易度の変動
    /// </summary>
    public static void ConvertSpeedByLevel(ref float nowSpeed)
    {
        // Difficulty 0 scales a speed by 0.8 (10 becomes 8), 2 scales it by 1.2 (10 becomes 12),
        // and 1 or any other value leaves it unchanged.
        switch (SaveData.m_playSaveData.m_difficultyType)
        {
            case 0:
                nowSpeed *= 0.8f;
                break;
            case 1://ノーマル
                nowSpeed *= 1f;
                break;
            case 2://ナイトメア
                nowSpeed *= 1.2f;
                break;
        }
    }

    public static void ConvertWaitFrameByLevel(ref float nowFrame)
    {
        // Wait frames scale the opposite way to speed. With 60 frames, difficulty 0 gives 90 and 2
        // gives 48. Other values leave it unchanged.
        switch (SaveData.m_playSaveData.m_difficultyType)
        {
            case 0:
                nowFrame *= 1.5f;
                break;
            case 1://ノーマル
                nowFrame *= 1;
                break;
            case 2://ナイトメア
                nowFrame *= 0.8f;
                break;
        }
    }

    public void Debug_SetEnemyReviveTime(float time)
    {
        for (int i = 0; i < m_aliveEnemyList.Count; i++)
        {
            if (m_aliveEnemyList[i].IsBoss)
            {
                continue;
            }
            // Only non-boss enemies get the new revive time.
            m_aliveEnemyList[i].ReviveTime = time;
        }
    }

}
