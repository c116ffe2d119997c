/*
 * Places a collectible orb, either visible and taken on touch or hidden until the player meets a
 * condition inside an event area. SetUp picks the condition and area; for any condition other than
 * None it hides the "orb" child and moves and resizes the box collider onto the area. Each frame,
 * Update checks the condition, and OrbEmergence then drops the orb item through DropItemManager
 * and switches the condition to End, so it fires once. Start deactivates the whole object when a
 * treasure for stage 1–40 is already recorded in save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// オーブ
/// </summary>
public class Orb : GimmickBase, IGimmickArrangement
{
	/// <summary>
	/// Numeric values match m_sParam[0] of the placement data, cast directly in SetUp.
	/// </summary>
	enum ConditionType
    {
        None,
        PlaceWait,
        PlaceJump,
        PlaceAttack,
        MultiEnemyKill,
        End
    };

    readonly int EMERGENCE_SE = 64;

    /// <summary>
    /// End is set only by OrbEmergence and stops all later Update checks.
    /// </summary>
    ConditionType m_conditionType;
    /// <summary>
    /// Area the player must overlap, built from m_fParam[0..3] as position then size.
    /// </summary>
    Rect m_eventArea = new Rect();
    /// <summary>
    /// Filled from the integer m_sParam[1], so the PlaceWait delay is a whole number of seconds.
    /// </summary>
    float m_specifiedTime;
    int m_specifiedEnemyNum;
    [SerializeField] private GameObject m_getEffect = null;
    [SerializeField] private BoxCollider2D m_boxCollider2d = null;

    int m_playerLayer;

    /// <summary>
    /// プレイヤーフラグ
    /// </summary>
    bool m_playerHit;

    bool m_eventAreaIn;

    float m_second;

	void Start()
	{
        m_playerLayer = LayerMask.NameToLayer("Player");
        if( StageFloorDB.Instance.StageNo > 0 && StageFloorDB.Instance.StageNo <= 40 )
        {
            if (GarraLix.SaveData.m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo) == true)
            {
                GameParameter.activeCheckGameObject(gameObject, false);
            }
        }
    }

	void Update()
	{
        if (PlayerController.Instance.isDead())
		{
			return;
		}
        if (m_conditionType == ConditionType.End)
        {
            return;
        }
        if (m_conditionType == ConditionType.None)
        {
            //各条件が無しの場合は処理無し
            return;
        }
        if (PlayerController.Instance.CollisionRect(m_eventArea) == true)
        {
            m_eventAreaIn = true;
        }
        else
        {
            m_eventAreaIn = false;
        }
        switch (m_conditionType)
        {
            case ConditionType.PlaceWait:
                // The timer accumulates only while the player is in the area, inactive and not on
                // WallMimicry. Any frame that breaks one of these resets it, so the wait must be
                // continuous.
                if (m_eventAreaIn == true && PlayerController.Instance.State.IsNoActivity() == true && WallMimicry == false)
                {
                    m_second += Time.deltaTime;
                    if (m_second >= m_specifiedTime)
                    {
                        OrbEmergence();
                    }
                }
                else
                {
                    m_second = 0;
                }
                break;
            case ConditionType.PlaceJump:
                if (m_eventAreaIn == true && WallMimicry == false && PlayerController.Instance.State.IsJump() == true)
                {
                    OrbEmergence();
                }
                break;
            case ConditionType.PlaceAttack:
                if (m_eventAreaIn == true && WallMimicry == false && PlayerController.Instance.isAttack() == true)
                {
                    OrbEmergence();
                }
                break;
            case ConditionType.MultiEnemyKill:
                if (m_eventAreaIn == true)
                {
                    // Counts dead enemies among those GetCameraInEnemys returns. Returning early
                    // on a null or empty list skips the CameraInEnemysClear calls below.
                    List<EnemyBase> data = SingletonMonoBehaviour<EnemyManager>.Instance.GetCameraInEnemys();
                    if (data == null) { return; }
                    if (data.Count <= 0) { return; }
                    int deadCount = 0;
                    for (int i = 0; i < data.Count; ++i) {
                        if (data[i].isDead() == true) {
                            deadCount++;
                        }
                    }
                    if (deadCount >= m_specifiedEnemyNum)
                    {
                        OrbEmergence(true);
                    }
                    // The list is cleared after every check, and also while the player is outside
                    // the area.
                    SingletonMonoBehaviour<EnemyManager>.Instance.CameraInEnemysClear();
                }
                else
                {
                    SingletonMonoBehaviour<EnemyManager>.Instance.CameraInEnemysClear();
                }
                break;
        }
    }

    /// <summary>
    /// オーブを召喚する
    /// </summary>
    void OrbEmergence( bool playerPos = false)
    {
        m_conditionType = ConditionType.End;
        SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe(EMERGENCE_SE, false);
        SingletonMonoBehaviour<GarraLix.Fade>.Instance.PlayFlash(null);
        // Facing of 1.0 maps to direction 0; any other value maps to 1.
        int playerDir = PlayerController.Instance.getDirNormalize() == 1.0f ? 0 : 1;
        bool[] initialPosition = new bool[] { true, true, true, true };
        Vector3 pos = transform.position;
        if( playerPos == true )
        {
            // MultiEnemyKill drops the orb 3 units above the player rather than at the gimmick.
            pos = new Vector3(PlayerController.Instance.Player.transform.position.x, PlayerController.Instance.Player.transform.position.y + 3, PlayerController.Instance.Player.transform.position.z);

        }
        SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(
            (short)811, // オーブ
            pos,
            (short)playerDir,
            initialPosition,	// ドロップ時の初期化位置
            true,
            false);
    }

    public void SetUp(BaseData.GimmickArrangementData param)
    {
        m_conditionType = (ConditionType)param.m_sParam[0];
        m_eventArea = new Rect(new Vector2(param.m_fParam[0], param.m_fParam[1]), new Vector2(param.m_fParam[2], param.m_fParam[3]));
        m_specifiedTime = param.m_sParam[1];
        m_specifiedEnemyNum = param.m_sParam[2];
        // Only conditional orbs hide their visible "orb" child and repurpose the collider as the
        // event area; a None orb keeps both as placed.
        if (m_conditionType != ConditionType.None)
        {
            GameParameter.activeCheckGameObject(transform.Find("orb").gameObject, false);
            m_boxCollider2d.transform.position = new Vector3(param.m_fParam[0], param.m_fParam[1], 0);
            m_boxCollider2d.size = new Vector2(param.m_fParam[2], param.m_fParam[3]);
        }
    }

    //プレイヤー衝突判定
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
        {
            //ブロックを走っている場合は無効
            if (WallMimicry == true)
            {
                return;
            }
            //ブロック条件がある場合は無効
            if (m_conditionType != ConditionType.None)
            {
                return;
            }
            //プレイヤー被衝突判定フラグチェック
            if (m_playerHit == false)
            {
                m_playerHit = true;

                // The whole object is deactivated only when BattleUIManager invokes this callback
                // at the end of its sequence.
                System.Action onFinishGetSequence = () =>
                {
                    GameParameter.activeCheckGameObject(gameObject, false);
                };
                SingletonMonoBehaviour<BattleUIManager>.Instance.SetOrbDirect(transform.position, transform.localScale, onFinishGetSequence);

                Transform orbTransform = transform.Find("orb");
                if (orbTransform != null)
                {
                    orbTransform.gameObject.SetActive(false);
                }

                m_getEffect.SetActive(true);
            }
        }
    }
}
