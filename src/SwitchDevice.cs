/*
 * Runs a switch gimmick: a thunder-magic hit toggles a set of generated blocks between solid and
 * passable, and the blocks revert after a timer. SetUp reads block placement, drop-item settings
 * and a camera point from arrangement data, then calls GimmickSetUp, which builds the blocks once
 * and applies the state that m_isUse selects. The first qualifying hit queues the ToLight
 * coroutine, which freezes play, pans the camera to the marker, activates the blocks when the
 * camera arrives and pans back; later hits activate at once. update counts the active time, and
 * passRestartPoint and restart save and roll back m_isUse.
 */
using System.Collections.Generic;
using UnityEngine;
using GarraLix;
using GarraLix.Audio;
using System.Collections;

/// <summary> ギミック ボタン </summary>
public class SwitchDevice : GimmickDamage, IGimmickArrangement
{
    //安地
    private class HiddenBlock
    {
        /// <summary>
        /// Null until GimmickSetUp first binds it, and that null check is what keeps each block
        /// from being built more than once.
        /// </summary>
        public GameObject m_block;
        public SimpleAnimatorControl m_animeControl;

        /// <summary>
        /// SetUp gives every block the same type, taken from m_sParam[0]; the constructor
        /// overwrites this default.
        /// </summary>
        public HiddenBlockType m_type = HiddenBlockType.Hide;
        /// <summary>
        /// Local position, scale and Euler rotation come from seven floats per block; SetUp fixes
        /// position z at 0 and scale z at 1.
        /// </summary>
        public Vector3 m_pos = new Vector3();
        public Vector3 m_scale = new Vector3();
        public Vector3 m_rot = new Vector3();

        public HiddenBlock(HiddenBlockType type, Vector3 pos, Vector3 scale, Vector3 rot)
        {
            m_type = type;
            m_pos = pos;
            m_scale = scale;
            m_rot = rot;
            m_animeControl = null;
        }
    };

    /// <summary>
    /// Sound effect id passed to PlaySe for an immediate activation and again when the first camera
    /// pan arrives.
    /// </summary>
    private readonly int SWITCH_SE = 48;
    /// <summary>
    /// Cast directly from m_sParam[0]: 0 means the blocks are solid while the switch is unused
    /// (Show), and 1 means they are passable while unused (Hide).
    /// </summary>
    private enum HiddenBlockType
    {
        Show = 0,
        Hide = 1,
    };

    /// <summary>
    /// True while the switch is activated; GimmickSetUp reads it to choose each block's state, and
    /// update runs the return timer only while it is set.
    /// </summary>
    private bool m_isUse = false;
    /// <summary>
    /// Copy of m_isUse taken at the last restart point, so restart rolls back only when the switch
    /// was active at that point.
    /// </summary>
    private bool m_isUseCache = false;
    /// <summary>
    /// Seconds added up from Time.deltaTime while active and compared with m_returnTime.
    /// </summary>
    private float m_second = 0f;
    [SerializeField]
    private List<Sprite> m_sprites = new List<Sprite>();
    private List<HiddenBlock> m_hiddenBlocks = new List<HiddenBlock>();
    /// <summary>
    /// Zero means no item is dropped; any other value goes to dropCheck when the chosen block turns
    /// passable.
    /// </summary>
    private short m_dropItemId = 0;
    /// <summary>
    /// Index into m_hiddenBlocks of the block whose animation callback drops the item.
    /// </summary>
    private int m_dropItemBlockNo;
    /// <summary>
    /// One flag per entry, filled from m_sParam[3] to m_sParam[6] and handed to dropCheck as is.
    /// </summary>
    private bool[] m_difficultyDropFlag = new bool[4];
    /// <summary>
    /// Set by the first drop and not cleared by any method here, so the item drops at most once per
    /// object, even across reversions and restarts.
    /// </summary>
    private bool m_itemDropFlag = false;

    /// <summary>
    /// Active time in seconds before update reverts the blocks; at 60 fps this is about 3600
    /// frames.
    /// </summary>
    private float m_returnTime = 60f;

    /// <summary>
    /// True from the hit that queues ToLight until the first camera pan arrives; it refuses further
    /// magic hits in the meantime.
    /// </summary>
    private bool m_isCameraMove = false;
    /// <summary>
    /// Set on the first activation and cleared by no method here, so the camera cutscene plays once
    /// and later activations skip it.
    /// </summary>
    private bool m_justOnceCameraMove = false;

    [SerializeField]
    private SimpleAnimatorControl m_animeControlLoop;
    /// <summary>
    /// Marker whose world position is the camera pan target; SetUp may move it, and Start hides its
    /// sprite.
    /// </summary>
    [SerializeField]
    private GameObject m_cameraPosition = null;
    /// <summary>
    /// Camera position saved when ToLight starts, used as the destination of the return pan.
    /// </summary>
    private Vector3 m_initCameraPos = Vector3.zero;
    // Use this for initialization
    void Start()
    {
        //カメラのポイント非表示
        if (m_cameraPosition != null)
        {
            // The marker only supplies a position, so its sprite is hidden at runtime.
            m_cameraPosition.GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// ギミック更新処理
    /// </summary>
    public override void update()
    {
        if (m_isUse)
        {
            m_second += Time.deltaTime;

            // When m_second reaches m_returnTime, the timer restarts at zero, both use flags
            // clear, the loop animation is reset and GimmickSetUp puts every block back in its
            // unused state.
            if (m_second >= m_returnTime)
            {
                m_second = 0f;
                m_isUse = false;
                m_isUseCache = false;

                //ループアニメーション再生
                if (m_animeControlLoop != null)
                {
                    m_animeControlLoop.ReSet(true);
                }

                GimmickSetUp();
            }
        }
    }

    //外部からの処理を受けない
    protected override bool damageGimmickAction()
    {
        // Ordinary damage never activates the switch; only the magic path below can.
        return false;
    }

    /// <summary>
    /// Acts only on thunder, and only when no camera pan, door-open sequence, wall-scratch playback
    /// or EventInvoker coroutine is running. The first activation queues ToLight and leaves the
    /// state change to it. Later ones play the sound, clear m_isNeedDamage, set m_isUse and reapply
    /// the blocks at once. Every path returns false, and a hit while the switch is already active
    /// does nothing.
    /// </summary>
    protected override bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        //雷属性
        if (type != Constants.AttributeType.Thunder)
        { return false; }

        //既にギミック発動中。
        if (m_isCameraMove) { return false; }

        // ToLight sets this same flag, so hits during its cutscene are refused here as well as by
        // the m_isCameraMove check.
        if (SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning) { return false; }

        if (SingletonMonoBehaviour<GimmickManager>.Instance.WallScratchsAllPlayCheck()) { return false; }

        if (SingletonMonoBehaviour<EventInvoker>.Instance.IsActiveCoroutin()) { return false; }

        if (!m_isUse)
        {
            if (m_justOnceCameraMove == false)
            {
                //ギミック発動が获る前にカメラがとぶ
                m_isCameraMove = true;
                m_justOnceCameraMove = true;
                // m_isCameraMove is set before queuing, so a second hit that lands before the pan
                // finishes is refused.
                SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineSerial(ToLight());
            }
            else
            {
                //サウンド再生
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SWITCH_SE);

                //ギミックを解除する
                m_isNeedDamage = false;
                m_isUse = true;
                // Must come after the m_isUse assignment, because GimmickSetUp chooses each
                // block's state from it.
                GimmickSetUp();

                //ループアニメーション再生
                if (m_animeControlLoop != null)
                {
                    m_animeControlLoop.Play(false);
                }
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the blocks on the first call, and on every call sets each block's collider, sprite
    /// and animation from its type and m_isUse. Show blocks are solid while unused and passable
    /// while active; Hide blocks are the reverse. With no blocks it only deactivates the Block
    /// child, the template the blocks are made from.
    /// </summary>
    public void GimmickSetUp()
    {
        //初期化処理だから処理しない
        if (m_hiddenBlocks.Count == 0)
        {
            //プレハブの非表示
            transform.Find("Block").gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < m_hiddenBlocks.Count; ++i)
        {
            // The first block takes over the Block child itself, and the rest are copies parented
            // to this object; with three blocks that is one reuse and two Instantiate calls.
            if (m_hiddenBlocks[i].m_block == null)
            {
                //1個目の時だけプレハブを使用する
                if (i == 0)
                {
                    m_hiddenBlocks[i].m_block = transform.Find("Block").gameObject;
                }
                else
                {
                    m_hiddenBlocks[i].m_block = Instantiate(transform.Find("Block").gameObject, transform);
                }

                m_hiddenBlocks[i].m_block.transform.localPosition = m_hiddenBlocks[i].m_pos;
                m_hiddenBlocks[i].m_block.transform.localScale = m_hiddenBlocks[i].m_scale;
                m_hiddenBlocks[i].m_block.transform.localRotation = Quaternion.Euler(m_hiddenBlocks[i].m_rot);
                // Each block needs a child named OneAnime with a SimpleAnimatorControl, whose
                // animation plays on every state change below.
                m_hiddenBlocks[i].m_animeControl = m_hiddenBlocks[i].m_block.transform.Find("OneAnime").GetComponent<SimpleAnimatorControl>();
            }

            switch (m_hiddenBlocks[i].m_type)
            {
                case HiddenBlockType.Show:
                    if (!m_isUse)
                    {
                        m_hiddenBlocks[i].m_animeControl.ReSet(true);
                        int index = i;
                        // Solid state: collider on, sprite 0, and an animation with an empty
                        // callback.
                        m_hiddenBlocks[i].m_block.GetComponent<BoxCollider2D>().enabled = true;
                        m_hiddenBlocks[i].m_block.GetComponent<SpriteRenderer>().sprite = m_sprites[0];
                        m_hiddenBlocks[index].m_animeControl.Play(true, () =>
                        {
                        });
                    }
                    else
                    {
                        m_hiddenBlocks[i].m_animeControl.ReSet(false);
                        // i is copied because a for-loop variable is shared by every closure
                        // created in the loop, so without the copy the callback would see the
                        // final value.
                        int index = i;
                        // Passable state: collider off and sprite 1. When the animation finishes,
                        // its callback drops the configured item if this block is
                        // m_dropItemBlockNo and nothing has dropped yet.
                        m_hiddenBlocks[i].m_block.GetComponent<BoxCollider2D>().enabled = false;
                        m_hiddenBlocks[i].m_block.GetComponent<SpriteRenderer>().sprite = m_sprites[1];
                        m_hiddenBlocks[index].m_animeControl.Play(true, () =>
                        {
                            if (m_dropItemId != 0 &&
                                m_dropItemBlockNo == index && !m_itemDropFlag)
                            {
                                m_itemDropFlag = true;
                                // Direction code is 0 when the player's normalized facing equals
                                // 1f, otherwise 1.
                                int dropDir = PlayerController.Instance.getDirNormalize() == 1f ? 0 : 1;
                                SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(m_dropItemId,
                                    m_hiddenBlocks[index].m_block.transform.position, (short)dropDir,
                                    m_difficultyDropFlag, true);
                            }
                        });
                    }
                    break;

                // Mirror of the Show case: unused means passable, with the possible item drop, and
                // active means solid.
                case HiddenBlockType.Hide:
                    if (!m_isUse)
                    {
                        m_hiddenBlocks[i].m_animeControl.ReSet(false);
                        int index = i;
                        m_hiddenBlocks[i].m_block.GetComponent<BoxCollider2D>().enabled = false;
                        m_hiddenBlocks[i].m_block.GetComponent<SpriteRenderer>().sprite = m_sprites[1];
                        m_hiddenBlocks[index].m_animeControl.Play(true, () =>
                        {
                            if (m_dropItemId != 0 &&
                                m_dropItemBlockNo == index && !m_itemDropFlag)
                            {
                                m_itemDropFlag = true;
                                int dropDir = PlayerController.Instance.getDirNormalize() == 1f ? 0 : 1;
                                SingletonMonoBehaviour<DropItemManager>.Instance.dropCheck(m_dropItemId,
                                    m_hiddenBlocks[index].m_block.transform.position, (short)dropDir,
                                    m_difficultyDropFlag, true);
                            }
                        });
                    }
                    else
                    {
                        m_hiddenBlocks[i].m_animeControl.ReSet(true);
                        int index = i;
                        m_hiddenBlocks[i].m_block.GetComponent<BoxCollider2D>().enabled = true;
                        m_hiddenBlocks[i].m_block.GetComponent<SpriteRenderer>().sprite = m_sprites[0];
                        m_hiddenBlocks[index].m_animeControl.Play(true, () =>
                        {
                        });
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// m_sParam holds type, count, drop item id, four difficulty flags and the drop block index.
    /// m_fParam holds seven floats per block (x, y, scale x, scale y, rotation x, y, z), followed
    /// by the marker's x and y. With two blocks, block 0 uses m_fParam[0..6], block 1 uses
    /// m_fParam[7..13], and the marker uses m_fParam[14] and [15].
    /// </summary>
    public void SetUp(BaseData.GimmickArrangementData param)
    {
        // Clearing first means a repeat call replaces the block list instead of adding to it.
        m_hiddenBlocks.Clear();

        HiddenBlockType setType = (HiddenBlockType)param.m_sParam[0];

        int num = param.m_sParam[1];

        for (int i = 0; i < num; ++i)
        {
            // Block i starts at i * 7; block 3, for example, reads m_fParam[21] to m_fParam[27].
            int srtPos = i * 7;

            Vector3 pos = new Vector3(param.m_fParam[srtPos], param.m_fParam[srtPos + 1], 0);
            Vector3 scale = new Vector3(param.m_fParam[srtPos + 2], param.m_fParam[srtPos + 3], 1);
            Vector3 rot = new Vector3(param.m_fParam[srtPos + 4], param.m_fParam[srtPos + 5], param.m_fParam[srtPos + 6]);
            HiddenBlock hiddenBlock = new HiddenBlock(setType, pos, scale, rot);
            m_hiddenBlocks.Add(hiddenBlock);
        }
        // The difficulty flags at indices 3 to 6 are read only when all four exist.
        if (param.m_sParam.Length > 2)
        {
            m_dropItemId = param.m_sParam[2];
        }
        if (param.m_sParam.Length > 6)
        {
            m_difficultyDropFlag[0] = (param.m_sParam[3] == 1) ? true : false;
            m_difficultyDropFlag[1] = (param.m_sParam[4] == 1) ? true : false;
            m_difficultyDropFlag[2] = (param.m_sParam[5] == 1) ? true : false;
            m_difficultyDropFlag[3] = (param.m_sParam[6] == 1) ? true : false;
        }
        if (param.m_sParam.Length > 7)
        {
            m_dropItemBlockNo = param.m_sParam[7];
        }

        // Floats beyond the block data give the marker's position in its parent's local space.
        if (param.m_fParam.Length > num * 7)
        {
            int posIndex = num * 7;
            m_cameraPosition.transform.localPosition = new Vector3(param.m_fParam[posIndex],param.m_fParam[posIndex + 1],0f);
        }

        GimmickSetUp();
    }

    public override void passRestartPoint()
    {
        // Saves the active state at the checkpoint for restart to check.
        m_isUseCache = m_isUse;
    }

    public override void restart()
    {
        // Rolls back only if the switch was active at the last checkpoint: base reset, both flags
        // cleared, loop animation reset and blocks reapplied in the unused state.
        if (m_isUseCache)
        {
            reset();
            m_isUse = false;
            m_isUseCache = false;
            //ループアニメーション再生
            if (m_animeControlLoop != null)
            {
                m_animeControlLoop.ReSet(true);
            }

            GimmickSetUp();
        }
    }

    public override void reset()
    {
        base.reset();
    }
    /// <summary>
    /// スイッチギミックで灯が付くまでの流れ
    /// </summary>
    /// <returns></returns>
    IEnumerator ToLight()
    {
        //他の動作に影響しないように止める
        SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = true;
        // Freezes the player, gimmicks, enemies, effects, bullets, camera following and the battle
        // timer. The closing callback below undoes exactly this set, so anything added here needs
        // a matching undo there.
        PlayerController.Instance.stop();
        SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = true;
        SingletonMonoBehaviour<EnemyManager>.Instance.IsStop = true;
        SingletonMonoBehaviour<EffectManager>.Instance.IsStop = true;
        SingletonMonoBehaviour<BulletManager>.Instance.IsStop = true;
        SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = false;
        SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop = true;
        SingletonMonoBehaviour<BattleManager>.Instance.CountTime(false);
        bool exit = false;
        m_initCameraPos = SingletonMonoBehaviour<CameraManager>.Instance.transform.position;
        // The target keeps the camera's own z, so only x and y move toward the marker.
        Vector3 targetPos = new Vector3(m_cameraPosition.transform.position.x,m_cameraPosition.transform.position.y, m_initCameraPos.z);
        // Runs when the first pan arrives: the activation happens here, and exit releases the wait
        // loop below.
        SingletonMonoBehaviour<CameraManager>.Instance.setEventMove(m_initCameraPos, targetPos, 1f, () =>
        {
                m_isCameraMove = false;

                //サウンド再生
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SWITCH_SE);

                //ギミックを解除する
                m_isNeedDamage = false;
                m_isUse = true;
                GimmickSetUp();

                //ループアニメーション再生
                if (m_animeControlLoop != null)
                {
                    m_animeControlLoop.Play(false);
                }
                exit = true;
        });
        // Waits frame by frame for the pan callback, then holds for 1 second of scaled time on the
        // changed blocks before panning back.
        while (!exit)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        // The return pan starts from wherever the camera ended, not from targetPos.
        Vector3 cameraInitPos = SingletonMonoBehaviour<CameraManager>.Instance.transform.position;
        SingletonMonoBehaviour<CameraManager>.Instance.setEventMove(cameraInitPos, m_initCameraPos, 1f, () =>
        {
                // Clearing IsDoorOpenRunning here lets damageMagicGimmickAction accept hits again
                // in gimmicks that check the flag.
                SingletonMonoBehaviour<GimmickManager>.Instance.IsDoorOpenRunning = false;
                PlayerController.Instance.restart();
                SingletonMonoBehaviour<GimmickManager>.Instance.IsStop = false;
                SingletonMonoBehaviour<EnemyManager>.Instance.IsStop = false;
                SingletonMonoBehaviour<EffectManager>.Instance.IsStop = false;
                SingletonMonoBehaviour<BulletManager>.Instance.IsStop = false;
                SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = true;
                SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerStop = false;
                SingletonMonoBehaviour<BattleManager>.Instance.CountTime(true);
        });

    }
}
