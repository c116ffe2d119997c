/*
 * Builds a row of needle sprites and keeps its colliders sized to that row; for type 1 it also
 * slides the needles in and out on a timed loop. SetUp reads the placement parameters and calls
 * NeedleSetUp, which clones the "NeedleObj" template m_num times under "ParentObj" and widens both
 * box colliders. NeedleSetUp also configures the two TranslateAnimation objects and caches
 * m_boxCollider2d, so SetUp must run before update reaches NeedleAnim. The trigger callbacks
 * compare layers against indices cached in Start: a player staying inside takes damage unless
 * invincible, and an entering enemy is damaged when IsUnaffectedDamageGimmick returns true.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 針
/// </summary>
public class Needle : GimmickBase, IGimmickArrangement
{
    /// <summary>
    /// Seconds the needles stay extended (state 2) before the retract animation starts.
    /// </summary>
    const float WaitSecondTimeInterval = 1.0f;

    int m_type;
    int m_dir;
    int m_num;
    int m_playerDamageValue = 1;
    int m_texType;

    int m_playerLayer;
    int m_enemyLayer;

    [SerializeField] private TranslateAnimation m_animIn = null;
    [SerializeField] private TranslateAnimation m_animOut = null;
    [SerializeField] private List<Sprite> m_texs = new List<Sprite>();
    /// <summary>
    /// Current step of the NeedleAnim state machine: 0 start in, 1 wait in, 2 hold, 10 start out,
    /// 11 wait out, 12 reset, 20 wait before repeating.
    /// </summary>
    int m_animWork;

    /// <summary>
    /// Elapsed-time accumulator shared by states 2 and 20; each state zeroes it on exit, so each
    /// wait starts from zero.
    /// </summary>
    float m_second;

    /// <summary>
    /// 当たり判定
    /// </summary>
    BoxCollider2D m_boxCollider2d;

    /// <summary>
    /// Pause in state 20 before the cycle restarts; SetUp replaces it with m_fParam[0] when that
    /// value is given.
    /// </summary>
    float m_waitSecondTimeStart = 2;

    int m_debugViewParam;
	bool m_debugEnable;

	// デバッグ用
	public int GetDebugViewParam(){
		return m_debugViewParam;
	}

    /// <summary>
    /// 開始処理
    /// </summary>
    void Start()
    {
        m_playerLayer = LayerMask.NameToLayer("Player");
        m_enemyLayer = LayerMask.NameToLayer("Enemy");
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    override public void update()
	{
        NeedleAnim();
	}

    void NeedleAnim()
    {
        // Only type 1 animates; any other type leaves the needles static, and the check also skips
        // the loop when either animation is unassigned.
        if (m_type == 1 && m_animIn != null && m_animOut != null)
        {
            switch (m_animWork)
            {
                case 0:
                    m_animIn.ManualStart();
                    m_animWork = 1;
                    Vector3 pos = gameObject.transform.position;
                    // Half the scaled collider width, used to test both ends of the row. Example:
                    // size.x 3 with localScale.x 2 gives x = 3, so the ends tested are pos.x - 3
                    // and pos.x + 3.
                    float x = (m_boxCollider2d.size.x * gameObject.transform.localScale.x) / 2;
                    pos = new Vector3(pos.x - x, pos.y, pos.z);
                    Vector3 pos2 = gameObject.transform.position;
                    pos2 = new Vector3(pos2.x + x, pos2.y, pos2.z);
                    // Sound effect 25 plays only when CheckScreenOutSetVersion returns false for
                    // at least one of the two end points.
                    if (SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(pos) == false ||
                        SingletonMonoBehaviour<CameraManager>.Instance.CheckScreenOutSetVersion(pos2) == false)
                    {
                        SingletonMonoBehaviour<GarraLix.Audio.AudioManager>.Instance.PlaySe( 25, false );
                    }
                    break;
                case 1:
                    if (m_animIn.IsEnd)
                    {
                        m_animWork = 2;
                    }
                    break;
                case 2:
                    m_second += Time.deltaTime;
                    if (m_second >= WaitSecondTimeInterval)
                    {
                        m_second = 0;
                        m_animWork = 10;
                    }
                    break;
                case 10:
                    m_animOut.ManualStart();
                    m_animWork = 11;
                    break;
                case 11:
                    if (m_animOut.IsEnd)
                    {
                        m_animWork = 12;
                    }
                    break;
                case 12:
                    // Both animations are reset before the pause, so the next pass through state 0
                    // starts from their initial state.
                    m_animIn.ManualReset();
                    m_animOut.ManualReset();
                    m_animWork = 20;
                    break;
                case 20:
                    m_second += Time.deltaTime;
                    if (m_second >= m_waitSecondTimeStart)
                    {
                        m_second = 0;
                        m_animWork = 0;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// 衝突判定
    /// </summary>
    /// <param name="collision">衝突情報</param>
    private void OnTriggerStay2D(Collider2D collision)
    {
        // Both the attached Rigidbody and the "Player" layer are required. Damage is applied on
        // every physics step the player stays inside, with invincibility as the only gate.
        if (collision.attachedRigidbody != null && collision.gameObject.layer == m_playerLayer)
        {
            //無敵状態かどうか
            if (PlayerController.Instance.isInvincibe() == false)
            {
                PlayerController.Instance.damage(AttackInfoToPlayer.AttackData);
            }
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.attachedRigidbody != null && collision.gameObject.layer == m_enemyLayer)
        {
            EnemyBase data = collision.attachedRigidbody.GetComponent<EnemyBase>();
            if (data != null)
            {
                // The enemy is damaged only when IsUnaffectedDamageGimmick returns true for
                // Needle.
                if( data.IsUnaffectedDamageGimmick( Constants.DamageGimmick.Needle ) == true ) data.damage(AttackInfoToEnemy.AttackData);
            }
        }
    }
    void NeedleSetUp()
    {
        //トゲ生成
        Vector3 temp = gameObject.transform.localPosition;
        Transform par = gameObject.transform.Find("ParentObj");
        par.transform.localPosition = new Vector3(0, 0, 0);
        // Children are destroyed while the transform is being enumerated. The while loop re-checks
        // childCount and repeats the pass until none remain.
        while (true)
        {
            if (gameObject.transform.Find("ParentObj").transform.childCount == 0)
            {
                break;
            }
            else
            {
                foreach (Transform child in par.transform)
                {
                    Object.DestroyImmediate(child.gameObject);
                }
            }
        }
        // The template is activated so clones start active, then deactivated at the end so only
        // the clones stay visible.
        gameObject.transform.Find("NeedleObj").gameObject.SetActive(true);
        // Read before the collider is resized below, so spacing and all new sizes use the collider
        // as it was on entry.
        Vector2 boxSize = gameObject.GetComponent<BoxCollider2D>().size;
        Vector2 boxSize_Offset = gameObject.GetComponent<BoxCollider2D>().offset;
        for (int i = 0; i < m_num; i++)
        {
            GameObject obj = Object.Instantiate(
                gameObject.transform.Find("NeedleObj").gameObject,
                par);
            // Clones are spaced one collider width apart from local x 0, so with width 1 and m_num
            // 4 they sit at 0, 1, 2 and 3.
            obj.transform.localPosition = new Vector3(i * boxSize.x, 0, 0);
            if (m_dir == 0)
            {
                // Direction 0 turns each needle upside down.
                obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            }
            obj.gameObject.GetComponent<SpriteRenderer>().sprite = m_texs[m_texType];
        }
        gameObject.transform.Find("NeedleObj").gameObject.SetActive(false);
        if (m_dir == 0)
        {
            gameObject.GetComponent<BoxCollider2D>().size =
                new Vector2(m_num * boxSize.x, boxSize.y-0.5f);
            gameObject.GetComponent<BoxCollider2D>().offset =
                new Vector2((m_num - 1) * (boxSize.x / 2), boxSize_Offset.y - 0.2f);
            Vector2 boxSize_P2d = transform.Find("ParentObj").GetComponent<BoxCollider2D>().size;
            Vector2 boxSize_Offset_P2d = transform.Find("ParentObj").GetComponent<BoxCollider2D>().offset;
            transform.Find("ParentObj").GetComponent<BoxCollider2D>().size = 
                new Vector2(m_num * boxSize_P2d.x, boxSize_P2d.y - 0.3f);
            transform.Find("ParentObj").GetComponent<BoxCollider2D>().offset =
                new Vector2((m_num - 1) * (boxSize_P2d.x / 2), boxSize_Offset_P2d.y + 0.15f);
        }
        else
        {
            gameObject.GetComponent<BoxCollider2D>().size =
                new Vector2(m_num * boxSize.x, boxSize.y - 0.5f);
            gameObject.GetComponent<BoxCollider2D>().offset =
                new Vector2((m_num - 1) * (boxSize.x / 2), boxSize_Offset.y);
            Vector2 boxSize_P2d = transform.Find("ParentObj").GetComponent<BoxCollider2D>().size;
            Vector2 boxSize_Offset_P2d = transform.Find("ParentObj").GetComponent<BoxCollider2D>().offset;
            transform.Find("ParentObj").GetComponent<BoxCollider2D>().size =
                new Vector2(m_num * boxSize_P2d.x, boxSize_P2d.y - 0.3f);
            transform.Find("ParentObj").GetComponent<BoxCollider2D>().offset =
                new Vector2((m_num - 1) * (boxSize_P2d.x / 2), boxSize_Offset_P2d.y - 0.15f);
        }

        // Travel distance of the slide: the original collider height in world units.
        float height = gameObject.transform.localScale.y * boxSize.y;
        // Both animations start from the local position captured on entry. They move -height in
        // 0.25 s and +height in 0.5 s; for direction 1 both are flipped on Y below.
        m_animIn.SetAnimationParam(
            temp,
            new Vector3(0, 0, 0),
            new Vector3(0, -height, 0),
            0.25f
            );
        m_animOut.SetAnimationParam(
            temp,
            new Vector3(0, 0, 0),
            new Vector3(0, height, 0),
            0.5f
            );
        if (m_dir == 1)
        {
            m_animIn.FlipDirectionY();
            m_animOut.FlipDirectionY();
        }
        // Cached last, after the resize, so NeedleAnim's edge check uses the full row width.
        m_boxCollider2d = gameObject.GetComponent<BoxCollider2D>();
    }

	public void SetUp( BaseData.GimmickArrangementData param )
	{
        m_type = param.m_sParam[0];
        m_dir = param.m_sParam[1];
        BaseData.GimmickBaseData gimmickData = GimmickDB.Instance[Constants.GimmickType.Needle];
        m_playerDamageValue = gimmickData.m_damage;
        // Needle count comes from m_sParam[3]; m_sParam[2] is not read here.
        m_num = param.m_sParam[3];
        if( param.m_fParam.Length > 0 )
        {
            m_waitSecondTimeStart = param.m_fParam[0];
        }
        if( param.m_sParam.Length > 4 )
        {
            m_texType = param.m_sParam[4];
        }
        // A zero or negative count is raised to 1, so at least one needle is always built.
        if (m_num <= 0)
        {
            m_num = 1;
        }
        NeedleSetUp();

        //プレイヤー攻撃力強弱
        AttackPowerPreference(m_playerDamageValue, 999);
    }

    public override void restart()
    {
        reset();
    }

    public override void reset()
    {
        base.reset();
    }

	//  デバッグ用のリザルト表示
	public void SetDebugView( int param, int num )
	{
        // m_num is overwritten even when the param is unchanged, and is used by the next
        // DebugCreateObject.
        m_num = num;
		// A new param clears m_debugEnable, letting the next create or delete run once. 0 deletes,
		// 1 creates, and other values do nothing.
		if( param != m_debugViewParam ){
			m_debugViewParam = param;
			m_debugEnable = false;
		}
		if( m_debugViewParam == 0 ){
			DebugDeleteObject();
		}
		else if( m_debugViewParam == 1 ) {
			DebugCreateObject();
		}
	}

	public void DebugCreateObject()
	{
        // With m_debugEnable set, repeated calls for the same param add the clones only once.
        if (m_debugEnable)
        {
            return;
        }
        m_debugEnable = true;

        //トゲ生成
        Vector3 temp = gameObject.transform.localPosition;
        Transform par = gameObject.transform.Find("ParentObj");
        par.transform.localPosition = new Vector3(0, 0, 0);
        Vector2 boxSize    = gameObject.GetComponent<BoxCollider2D>().size;
        Vector2 boxSize_Offset = gameObject.GetComponent<BoxCollider2D>().offset;
        // Unlike NeedleSetUp, these clones keep the template's rotation, sprite and active state.
        for (int i = 0; i < m_num; i++)
        {
            GameObject obj = Object.Instantiate(
                gameObject.transform.Find("NeedleObj").gameObject,
                par);
            obj.transform.localPosition = new Vector3(i * boxSize.x, 0, 0);
        }
    }

	public void DebugDeleteObject()
	{
        // Shares the m_debugEnable guard with DebugCreateObject, so after either has run, neither
        // runs again until SetDebugView gets a different param.
        if (m_debugEnable)
        {
            return;
        }
        m_debugEnable = true;

        Transform par = gameObject.transform.Find("ParentObj");
        while (true)
        {
            if (gameObject.transform.Find("ParentObj").transform.childCount == 0)
            {
                break;
            }
            else
            {
                foreach (Transform child in par.transform)
                {
                    Object.DestroyImmediate(child.gameObject);
                }
            }
        }
    }
}
