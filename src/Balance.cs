/*
 * Runs a two-plate scale that tilts toward whichever plate carries more weight. Each frame, update
 * first lets both BalancePlate objects refresh their weights. weigh then picks target heights, and
 * movePlate moves the plates at m_movePower per second, rotates the pole to match and slides the
 * plates so the arm keeps its length. A sound plays while a plate is moving and is stopped when
 * motion ends or WallMimicry is set. SetUp places the optional block on one plate and gives that
 * plate weight 1.
 */
using UnityEngine;
using GarraLix.Audio;

public class Balance : GimmickBase, IGimmickArrangement
{
    [SerializeField]
    private Transform m_pole = null;

    [SerializeField]
    private BalancePlate m_plateR = null;

    [SerializeField]
    private BalancePlate m_plateL = null;

    [SerializeField]
    private float m_posMinY = 0;

    [SerializeField]
    private float m_posMaxY = 0;

    private float m_posMidY = 0;

    private float m_posAbsParallelX = 0;

    [SerializeField]
    private GameObject m_block = null;

    [SerializeField]
    private float m_blockOffsetY = 0;

    [SerializeField]
    private float m_acceptableWeight = 0.1f;

    [SerializeField]
    private float m_movePower = 2f;

    private int m_playSeDataId = -1;

    protected override void Awake()
    {
        base.Awake();

        // Both plates return to this height when balanced; for example min -1 and max 1 give 0.
        // The left plate's starting |x| is taken as the horizontal arm length when level.
        m_posMidY = m_posMinY + (m_posMaxY - m_posMinY) / 2;
        m_posAbsParallelX = Mathf.Abs(m_plateL.transform.localPosition.x);
    }

    void Update()
    {
        if (WallMimicry)
        {
            if (m_playSeDataId != -1)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.StopSe(m_playSeDataId);
                m_playSeDataId = -1;
            }
        }
    }

    //毎フレーム呼ばれる
    public override void update()
    {
        // Plates refresh first so weigh sees weights with departed colliders already removed.
        m_plateR.update();
        m_plateL.update();

        weigh();
    }

    /// <summary>
    /// バランスを計算する
    /// </summary>
    private void weigh()
    {
        float weightAbs = Mathf.Abs(m_plateR.Weight - m_plateL.Weight);
        // Within m_acceptableWeight both plates move toward m_posMidY: the lower plate is passed
        // as the one to raise and the higher as the one to lower. Nothing moves once their heights
        // match.
        if (weightAbs <= m_acceptableWeight)
        {
            float yAbs = Mathf.Abs(m_plateR.transform.localPosition.y - m_plateL.transform.localPosition.y);
            if (yAbs <= Mathf.Epsilon) { return; }
            Transform plateUp;
            Transform plateDown;
            if (m_plateL.transform.localPosition.y < m_plateR.transform.localPosition.y)
            {
                plateUp = m_plateL.transform;
                plateDown = m_plateR.transform;
            }
            else
            {
                plateUp = m_plateR.transform;
                plateDown = m_plateL.transform;
            }
            movePlate(plateUp, plateDown, m_posMidY, m_posMidY);
        }
        else
        {
            Transform plateUp;
            Transform plateDown;
            // Example: right weight 1, left 0, tolerance 0.1. The difference 1 exceeds 0.1,
            // plateUp is the heavier right plate, and movePlate raises the left toward m_posMaxY
            // while the right sinks toward m_posMinY.
            if (m_plateR.Weight < m_plateL.Weight)
            {
                plateUp = m_plateL.transform;
                plateDown = m_plateR.transform;
            }
            else
            {
                plateUp = m_plateR.transform;
                plateDown = m_plateL.transform;
            }
            movePlate(plateDown, plateUp, m_posMaxY, m_posMinY);
        }
    }

    private void movePlate(Transform plateUp, Transform plateDown, float posMax, float posMin)
    {
        bool tmp = false;
        // Each plate moves only while short of its limit by more than Epsilon and is clamped on
        // overshoot. The flag ends true only if the last plate adjusted is still travelling.
        if (plateUp.localPosition.y < posMax - Mathf.Epsilon)
        {
            tmp = true;
            plateUp.localPosition += new Vector3(0, m_movePower * Time.deltaTime, 0);
            if (posMax < plateUp.localPosition.y)
            {
                tmp = false;
                plateUp.localPosition = new Vector3(plateUp.localPosition.x, posMax, plateUp.localPosition.z);
            }
        }
        if (posMin + Mathf.Epsilon < plateDown.localPosition.y)
        {
            tmp = true;
            plateDown.localPosition -= new Vector3(0, m_movePower * Time.deltaTime, 0);
            if (plateDown.localPosition.y < posMin)
            {
                tmp = false;
                plateDown.localPosition = new Vector3(plateDown.localPosition.x, posMin, plateDown.localPosition.z);
            }
        }

        if (tmp)
        {
            // 支点の回転
            float theta = Mathf.Atan2(m_plateR.transform.position.y - m_plateL.transform.position.y, m_plateR.transform.position.x - m_plateL.transform.position.x);
            m_pole.localRotation = Quaternion.Euler(0, 0, theta * Mathf.Rad2Deg);

            // プレートの横移動
            float x = m_posAbsParallelX * Mathf.Cos(theta);
            m_plateR.transform.localPosition = new Vector3(x, m_plateR.transform.localPosition.y, m_plateR.transform.localPosition.z);
            m_plateL.transform.localPosition = new Vector3(-x, m_plateL.transform.localPosition.y, m_plateL.transform.localPosition.z);

            if (m_playSeDataId == -1)
            {
                m_playSeDataId = SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SE_ID.SLOPE_SCALE);
            }
        }
        else
        {
            if (m_playSeDataId != -1)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.StopSe(m_playSeDataId);
                m_playSeDataId = -1;
            }
        }
    }
    /// <summary>
    /// m_sParam[0] of 0 passes false to activeCheckGameObject for the block. A value of 1 parents
    /// the block to the right plate and 2 to the left, giving that plate weight 1 while the other
    /// keeps its weight. Any other value zeroes both weights.
    /// </summary>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        // ブロック
        short block = param.m_sParam[0];

        GameParameter.activeCheckGameObject(m_block, block != 0 ? true : false);
        if (block == 1 || block == 2)
        {
            BalancePlate plate = block == 1 ? m_plateR : m_plateL;
            m_block.transform.SetParent(plate.transform,false);
            m_block.transform.localPosition = new Vector3(0, m_blockOffsetY, 0);
            m_block.transform.localScale = Vector3.one;

            plate.Weight = 1;
        }
        else
        {
            m_plateL.Weight = 0;
            m_plateR.Weight = 0;
        }

    }
}
