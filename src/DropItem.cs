/*
 * A dropped pickup item that an outside caller must first configure with set and then drive by
 * calling update each frame. Event items appear above the screen and slide down to a point above
 * the player. Other items are pushed out with an impulse, or held still. After a pickup delay,
 * overlap with the player runs pickUpItemCheck, which applies the item's effect by type, spawns a
 * get effect and hides the visuals. update then waits for the get animators to finish before
 * delete destroys the object and unregisters it from DropItemManager. Items that are not kept
 * blink through deleteCheck and then delete themselves.
 */
using UnityEngine;

public class DropItem : MonoBehaviour {

    /// <summary>
    /// Category derived from the item id by getItemType. It selects the idle effect in set and the
    /// effect applied in pickUpItemCheck; any id not in that table becomes Unknown.
    /// </summary>
    private enum ItemType
    {
        Unknown,
        Exp,
        RecoveHP,
        RecoverMP,
        Ankh,
        SubWeapon,
        GodParts,
        AttributeWeapon,
        MuralPiece,
        Orb,
        Treasure
    }
    [SerializeField]
    private SpriteRenderer m_spriteRenderer;
	/// <summary>
	/// Renderers of the digit object created in set. This stays null unless that object is created.
	/// When filled, these renderers are tinted along with the main sprite while blinking and hidden
	/// on pickup.
	/// </summary>
	private SpriteRenderer[] m_spriteRenderers;
    /// <summary>
    /// Instance of the type's idle effect created in set, kept so pickUpItemCheck can hide it.
    /// </summary>
    private GameObject m_effectProper;
    [SerializeField]
    private Rigidbody2D m_rigidbody;
    [SerializeField]
    private Vector2 m_dropDirForcePower;
    [SerializeField]
    private Vector2 m_collisionSize;
    [SerializeField]
    private Timer m_enablePickUpTimer;
    [SerializeField]
    private Timer m_deleteAnounceTimer;
    [SerializeField]
    private Timer m_deleteWaitTimer;
    [SerializeField]
    private Timer m_flashOneLoopTimer;
    [SerializeField]
    [Range(0f, 1f)]
    private float m_flashAlphaMinNormalize;

    [SerializeField]
    private float m_fallSpeed;
    [SerializeField]
    private AnimationCurve m_falAnimCurve;
    [SerializeField]
    private float m_fallPosOffsetY;

    /// <summary>
    /// Enabled while an event item is falling. During that time pickUpCheck runs fallUpdate instead
    /// of allowing pickup, and holds the pickup delay.
    /// </summary>
    private Timer m_fallTimer = new Timer();

    private Vector2 m_fallPosInit;
    private Vector2 m_fallPosEnd;

    /// <summary>
    /// Reused buffer for ray hits, holding up to 8 results.
    /// </summary>
    private RaycastHit2D[] m_hit = new RaycastHit2D[8];

    private short m_itemId;
    private ItemType m_itemType = ItemType.Unknown;

    /// <summary>
    /// True from set until pickup or delete. While false, update only waits for the get animation
    /// to end.
    /// </summary>
    private bool m_isPickUpCheck;

    [SerializeField]
    private GameObject m_effectExp;
    [SerializeField]
    private GameObject m_effectSubWeaponGold;
    [SerializeField]
    private GameObject m_effectAnkh;
    [SerializeField]
    private GameObject m_effectOrbTreasure;
    [SerializeField]
    private SetSpriteRenderer m_subWeaponNum;

    [SerializeField]
    private GameObject m_effectGet;
    /// <summary>
    /// Animators of the spawned get effect, polled by deleteGetAnimEndCheck.
    /// </summary>
    private Animator[] m_effectGetAnims = null;


    /// <summary>
    /// True keeps the item until it is picked up; false sends it through the blink-and-delete path.
    /// Every item leaves set with this true, and only Extinguish clears it.
    /// </summary>
    private bool m_isLeave;

    private Vector3 m_playerPos = Vector3.zero;

    private int m_itemSubWeaponNum;

    /// <summary>
    /// Homing toward the player is on. It is set once in pickUpCheck and cleared on pickup.
    /// </summary>
    private bool m_parabolaMoveFlag=false;
    /// <summary>
    /// Distance moved toward the player per update. It grows by 0.05 per update while below 1, so
    /// it levels off at about 1.
    /// </summary>
    private float m_followSpeed=0f;


    /// <summary>
    /// アイテム情報を登録.既存のEnemyDB参照.
    /// </summary>
    public void set(short id, Sprite sprite, short dir, bool leaveNonEventItem, int forceSubWeaponNum, bool NotMove = false)
    {
        m_itemId = id;
        // The type is fixed from the id table, so an unlisted id gets no idle effect and no pickup
        // effect.
        m_itemType = getItemType(id);
        if (sprite != null)
        {
            //orbなら見えていたら表示をOFF
            if (id == 811)
            {
                // For the orb id, the renderer is turned off and the passed sprite is never
                // assigned.
                m_spriteRenderer.enabled = false;
            }
            else
            {

            m_spriteRenderer.sprite = sprite;
            }
        }
        else
        {

        }

        gameObject.SetActive(true);
        // These steps turn pickup processing on and restart the delay, so the next update begins
        // checking.
        m_isPickUpCheck = true;
        m_enablePickUpTimer.reset();
        // The starting value comes from being an event item or from the caller's flag; the
        // non-event branch below overrides it to true.
        m_isLeave = isEventItem() || leaveNonEventItem;

        if (isEventItem())
        {
            // 画面上に出現しその後一定の速度で下に落ちた後接触判定
            // 物理の影響をやめる
            m_rigidbody.simulated = false;

            // Start point is the top-center of the screen in world space, raised 1 unit so the
            // item enters from above the view, keeping the item's own z.
            Vector3 initPos = CameraManager.Instance.TargetCamara.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height, 0));
            initPos.y += 1;
            initPos.z = transform.position.z;

            m_fallPosInit = initPos;
            transform.position = initPos;

            // The end point shares the start x and sits 4 units above the player. For example, a
            // start y of 10 and a player y of 0 give an end y of 4 and a distance of 6, which at
            // fall speed 3 sets the timer to 2.
            Vector3 endPos = new Vector3(initPos.x, PlayerController.Instance.Player.transform.position.y + 4f,0);
            
            m_fallPosEnd = endPos;
            m_fallTimer.set(Vector2.Distance(m_fallPosInit, m_fallPosEnd) / m_fallSpeed);



            // scale1でないデメリットを潰す                  
            if (m_itemId == 908 ||
                m_itemId == 916 ||
                m_itemId == 924 ||
                m_itemId == 932 ||
                m_itemId == 940)
            {
                // For the treasure ids, the child "orb" sprite and its "orb_light02" child are
                // hidden. These prefabs must contain both children, because Find's result is used
                // without a null check.
                gameObject.transform.Find("orb").
                    GetComponent<SpriteRenderer>().enabled = false;
                
                gameObject.transform.Find("orb/orb_light02").
                    gameObject.SetActive(false);
            }
        }
        else
        {
            // Only non-event items start the countdown toward blinking here.
            m_deleteAnounceTimer.reset();
            if(NotMove == true)
            {
                // With NotMove, physics is switched off so the item stays where it was placed.
                m_rigidbody.simulated = false;
            }
            else
            {
                // dir 0 pushes toward +x and any other value mirrors x; for example, power (2,5)
                // with dir 1 gives an impulse of (-2,5).
                m_rigidbody.AddForce(new Vector2(m_dropDirForcePower.x * (dir == 0 ? 1 : -1), m_dropDirForcePower.y), ForceMode2D.Impulse);
            }

            GameObject effect = null;
            SetSpriteRenderer setSpriteRenderer = null;


            // Every non-event item is kept until pickup or until Extinguish clears this.
            m_isLeave = true;
            int num = 0;
            switch (m_itemType)
            {
            case ItemType.Exp:
            case ItemType.RecoveHP:
            case ItemType.RecoverMP:
                effect = m_effectExp;
                break;
            case ItemType.SubWeapon:
                effect = m_effectSubWeaponGold;
                break;
            case ItemType.Ankh:
                effect = m_effectAnkh;
                break;
            case ItemType.MuralPiece:
                effect = m_effectSubWeaponGold;
                break;
            case ItemType.GodParts:
                effect = m_effectSubWeaponGold;
                break;
            case ItemType.AttributeWeapon:
                effect = m_effectSubWeaponGold;
                break;

            case ItemType.Orb:
            case ItemType.Treasure:

                effect = m_effectOrbTreasure;
                break;
            
                default:
                    break;
            }
            // エフェクト処理
            if (effect != null)
            {
                // The effect is parented at the local origin with unit scale, so it follows the
                // item and is destroyed with it.
                GameObject itemEffect = GameObject.Instantiate(effect);
                itemEffect.transform.SetParent(transform);
                itemEffect.transform.localPosition = Vector3.zero;
                itemEffect.transform.localScale = Vector3.one; 
                itemEffect.SetActive(true);
                m_effectProper = itemEffect;
                
            }

            if (setSpriteRenderer != null)
            {
                SetSpriteRenderer numObject = GameObject.Instantiate(setSpriteRenderer);
                numObject.transform.SetParent(transform);
                numObject.transform.localPosition = Vector3.zero;
                numObject.transform.localScale = Vector3.one;
                numObject.gameObject.SetActive(true);

                // Splits the number into tens and units; for example, 23 gives 2 and 3, and 7
                // gives 0 and 7.
                int upperDigitNum = num / 10;  // 上の位置
                SpriteRenderer rendererU = numObject.set(num % 10, 0);   // 1桁目
                SpriteRenderer rendererD = numObject.set(upperDigitNum, 1); // 2桁目

                if (rendererU == null || rendererD == null)
                {
                }
                else
                {
                    if (upperDigitNum == 0)
                    {
                        // For a single digit, the units digit moves halfway toward the tens slot
                        // to center it, and the tens digit is hidden.
                        rendererU.transform.position -= (rendererU.transform.position - rendererD.transform.position) / 2f;

                        GameParameter.activeCheckGameObject(rendererD.gameObject, false);
                    }
                }
                // Collected so that blinking and pickup also affect every digit renderer.
                m_spriteRenderers = numObject.GetComponentsInChildren<SpriteRenderer>();
            }
        }
        
    }

    private bool isEventItem()
    {
        // Reads the item record on each call; a record m_type of 5 counts as an event item.
        return (ItemDB.Instance[m_itemId].m_type == 5);
    }

    /// <summary>
    /// EventItemの落下位置を割り出す@
    /// </summary>
    /// <returns></returns>
    private Vector2 getEventItemDropPos()
    {
        // Casts straight down 20 units from the camera position and takes the first hit, in the
        // helper's order, that is stage-tagged, solid and not used by an effector. That point is
        // raised by m_fallPosOffsetY plus 0.5. With no such hit, the camera position is returned
        // and its z is dropped.
        float checkRange = 20;
        Vector3 CurrentCameraPos = CameraManager.Instance.TargetCamara.transform.position;

        int hitNum = ixnoRia.Collision.GetRayHitObject(ref m_hit, CurrentCameraPos, Vector3.down, checkRange);
        if (hitNum > 0)
        {
            for (int i = 0; i < hitNum; i++)
            {
                if (m_hit[i].collider.CompareTag(BattleDefineManager.Instance.StageTag) &&
                    !m_hit[i].collider.isTrigger &&
                    !m_hit[i].collider.usedByEffector)
                {
                    // 地形発見
                    Vector2 hitPos = m_hit[i].point + new Vector2(0, m_fallPosOffsetY);
                    hitPos.y += 0.5f;
                    return hitPos;
                }
            }
        }

        return CurrentCameraPos;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void update()
    {
		// After pickup, only the get animation is watched until it finishes and deletes the item.
		if (m_isPickUpCheck == false) {
			deleteGetAnimEndCheck ();
			return;
		}
		pickUpCheck ();

        // Homing runs only when an EventManager exists, no event is active, the "Tutorial" scene
        // is not open and the homing flag is set.
        if((EventManager.Instance != null && 
			!EventManager.Instance.IsEvent && 
			!GarraLix.Scene.SceneManager.Instance.IsOpenScene("Tutorial") &&
            m_parabolaMoveFlag == true))
        {
			//プレイヤー追尾処理
            Vector3 dir = PlayerController.Instance.PlayerCenterPos - this.transform.position;
            dir.Normalize();
            // Step size is per call, not scaled by frame time.
            this.transform.localPosition += dir * m_followSpeed;
            if (m_followSpeed < 1.0f)
            {
                m_followSpeed += 0.05f;
            }
        }
    }

    private void pickUpCheck()
    {
        // 拾えるようになっている間は判定
        if (m_enablePickUpTimer.isEnd() && m_fallTimer.Enable == false && PlayerController.Instance != null)
        {
            if (PlayerController.Instance.CollisionRect(new Rect(transform.position.x, transform.position.y, m_collisionSize.x, m_collisionSize.y))||
                PlayerController.Instance.DefaultCollisionRect(new Rect(transform.position.x, transform.position.y, m_collisionSize.x, m_collisionSize.y)))
            {
                // pickUpItemCheck returns false only for a dead player; in that case, a non-kept
                // item keeps counting toward deletion.
                if (!pickUpItemCheck() && !m_isLeave)
                {
                    deleteCheck();
                }
            }
            
        }
        //プレイヤー追尾処理
		if(m_enablePickUpTimer.isEnd() && m_fallTimer.Enable == false &&
            m_isLeave==true){
            
			// Kept items other than HP, MP and treasure switch to homing once: the collider
			// becomes solid, physics stops and the flag is set.
			if(m_parabolaMoveFlag == false && m_itemType != ItemType.RecoveHP 
                && m_itemType != ItemType.RecoverMP && m_itemType != ItemType.Treasure
            )
            {
				GetComponent<BoxCollider2D> ().isTrigger = false;
				m_rigidbody.simulated = false;
				m_parabolaMoveFlag = true;
			}	
        }else if(!m_isLeave){
            // Non-kept items advance their blink-and-delete countdown on every update.
            deleteCheck();
        }else if (m_fallTimer.Enable == true)
        {
            // Runs only while the event item's fall timer is enabled.
            fallUpdate();
        }


        if (m_fallTimer.Enable == false)
        {
            // The pickup delay counts only once the fall timer is not enabled, so an event item
            // becomes collectible only after its fall plus the delay.
            m_enablePickUpTimer.update();
        }
        
    }

    public void delete( bool force = false)
    {
        // Processing stops first. Unity's Destroy takes effect at the end of the frame, so the
        // manager removal below still sees a live object. Passing force as true skips
        // unregistering from DropItemManager.
        m_isPickUpCheck = false;
        Destroy(gameObject);
        if (force == false)
        {
            DropItemManager.Instance.remove(this);
        }
    }

    ///	<summary>
    ///	アイテム取得チェック.
    ///	</summary>	
    private bool pickUpItemCheck()
    {
        // A dead player collects nothing; the item stays and the method returns false.
        if(PlayerController.Instance.isDead())
        {
            return false;
        }

        switch (m_itemType)
        {
        // Exp has no effect beyond the shared get handling below.
        case ItemType.Exp:
            break;
        case ItemType.RecoveHP:
            // HP is restored by the item record's m_value.
            BaseData.ItemBaseData item = ItemDB.Instance[m_itemId];
                short value = item.m_value;
                PlayerController.Instance.recover(value);

            break;
        case ItemType.RecoverMP:
            BaseData.ItemBaseData item2 = ItemDB.Instance[m_itemId];
            short value2 = item2.m_value;
            PlayerController.Instance.recoverMP(value2);
            break;
        case ItemType.Ankh:
            // Invincibility is started with the item record's m_value.
            PlayerController.Instance.startInvincibleAnkh(ItemDB.Instance[m_itemId].m_value);
            break;
        case ItemType.SubWeapon:
            {
            }
            break;
        case ItemType.GodParts:
            {
                    // Only ids 611, 617, 613 and 616 map to a part. The other GodParts ids (612,
                    // 614, 615) hit None and break, skipping the save flag and the tutorial but
                    // still getting the get effect.
                    PlayerController.GodParts part = 
                        m_itemId == 611 ? PlayerController.GodParts.Foot :
						m_itemId == 617 ? PlayerController.GodParts.Arm :
						m_itemId == 613 ? PlayerController.GodParts.Body :
						m_itemId == 616 ? PlayerController.GodParts.Eye :
                        PlayerController.GodParts.None;
                    if (part == PlayerController.GodParts.None)
                    {
                        break;
                    }
                    // Index into the important-item flags: Foot 0, Arm 1, Body 2, Eye 3.
                    int partNo =
                        part == PlayerController.GodParts.Foot ? 0 :
						part == PlayerController.GodParts.Arm ? 1 :
						part == PlayerController.GodParts.Body ? 2 :
						part == PlayerController.GodParts.Eye ? 3 :
                        4;
                    GarraLix.SaveData.m_playSaveData.m_importantItamFlag[partNo] = true;
                    PlayerController.Instance.setGodParts(part);
                    Constants.TutorialType type = Constants.TutorialType.End;
                    switch (part)
                    {
                    case PlayerController.GodParts.Foot:
                            type = Constants.TutorialType.Jump;
                            break;
						case PlayerController.GodParts.Arm:
                            type = Constants.TutorialType.Cliff;
                            break;
						case PlayerController.GodParts.Body:
                            type = Constants.TutorialType.Cat;
                            break;
						case PlayerController.GodParts.Eye:
                            type = Constants.TutorialType.GodEye;
                            break;
                    }
                    // The part's tutorial opens only if it is unseen and the player is alive. It
                    // is marked and saved inside the close callback.
                    if (GarraLix.SaveData.m_playSaveData.CheckTutorial((byte)type) == false)
                    {
                            if (!PlayerController.Instance.isDead())
                            {
                                Tutorial.Open(type, () => {
                                    GarraLix.SaveData.m_playSaveData.SetTutorial((byte)type);
                                    GarraLix.SaveData.PlaySave(GarraLix.SaveData.m_slotNumber);
                                }, true);
                            }
                    }
            }
            break;
        case ItemType.AttributeWeapon:
            {
                    // Ids 621 to 625 map to attributes; anything else becomes 0, which breaks out
                    // of the case.
                    PlayerWeaponState.WeaponAttributeType type =
                        m_itemId == 621 ? PlayerWeaponState.WeaponAttributeType.Ice :
                        m_itemId == 622 ? PlayerWeaponState.WeaponAttributeType.Fire :
                        m_itemId == 623 ? PlayerWeaponState.WeaponAttributeType.Thunder :
                        m_itemId == 624 ? PlayerWeaponState.WeaponAttributeType.God :
                        m_itemId == 625 ? PlayerWeaponState.WeaponAttributeType.Normal :
                        0;
                    if (type == 0)
                    {
                        break;
                    }
                    // Save index per attribute: Normal 0, Ice 1, Fire 2, Thunder 3, God 4.
                    int weaponNum =
                        type == PlayerWeaponState.WeaponAttributeType.Normal ? 0 :
                    type == PlayerWeaponState.WeaponAttributeType.Ice ? 1 :
                    type == PlayerWeaponState.WeaponAttributeType.Fire ? 2 :
                    type == PlayerWeaponState.WeaponAttributeType.Thunder ? 3 :
                    type == PlayerWeaponState.WeaponAttributeType.God ? 4 : 0;

                    // The first weapon pickup also stores its index as the saved weapon type and
                    // activates the weapon before the attribute is set.
                    if (!PlayerController.Instance.ActiveWeapon)
                    {
                        GarraLix.SaveData.m_playSaveData.m_weapnType = (byte)weaponNum;
                        PlayerController.Instance.activeWeapon();
                    }
                    PlayerController.Instance.setWeaponAttributeType(type, true);
                    Constants.TutorialType tutorialType = Constants.TutorialType.End;
                    switch (type)
                    {
                        case PlayerWeaponState.WeaponAttributeType.Normal:
                            tutorialType = Constants.TutorialType.BasicAction2;
                            break;
                        case PlayerWeaponState.WeaponAttributeType.Ice:
                            tutorialType = Constants.TutorialType.IceAction;
                            break;
                        case PlayerWeaponState.WeaponAttributeType.Fire:
                            tutorialType = Constants.TutorialType.FireAction;
                            break;
                        case PlayerWeaponState.WeaponAttributeType.Thunder:
                            tutorialType = Constants.TutorialType.ThunderAction;
                            break;
                        case PlayerWeaponState.WeaponAttributeType.God:
                            tutorialType = Constants.TutorialType.GodAction;
                            break;
                    }
                    bool basicAction3 = false;
                    // Tutorial id 3 is queued once the player owns at least two weapon types and
                    // has not yet seen it.
                    if (PlayerController.Instance.HaveWeaponTypeNum >= 2)
                    {
                        if (GarraLix.SaveData.m_playSaveData.CheckTutorial(3) == false)
                        {
                            basicAction3 = true;
                        }
                    }
                
                    if (GarraLix.SaveData.m_playSaveData.CheckTutorial((byte)tutorialType) == false)
                    {
                        if (!PlayerController.Instance.isDead())
                        {
                            // This tutorial is marked and saved before opening; BasicAction3, if
                            // queued, opens from its close callback.
                            GarraLix.SaveData.m_playSaveData.SetTutorial((byte)tutorialType);
                            GarraLix.SaveData.PlaySave(GarraLix.SaveData.m_slotNumber);
                            Tutorial.Open(tutorialType, () => {
                                if (basicAction3)
                                {
                                    GarraLix.SaveData.m_playSaveData.SetTutorial(3);
                                    GarraLix.SaveData.PlaySave(GarraLix.SaveData.m_slotNumber);
                                    Tutorial.Open(Constants.TutorialType.BasicAction3, null, true);
                                }
                            }, true);
                        }
                    }else if (basicAction3)
                    {
                        // When the attribute tutorial was already seen, BasicAction3 opens
                        // directly.
                        if (!PlayerController.Instance.isDead())
                        {
                            GarraLix.SaveData.m_playSaveData.SetTutorial(3);
                            GarraLix.SaveData.PlaySave(GarraLix.SaveData.m_slotNumber);
                            Tutorial.Open(Constants.TutorialType.BasicAction3, null, true);
                        }

                    }
                }
            break;
        case ItemType.MuralPiece:
            {

                // Ids 711, 712 and 713 each add one to slot 0, 1 or 2, then refresh the UI with
                // the new count.
                if (m_itemId == 711)
                {
                    GimmickManager.Instance.AddMuralPieceNum(0, 1);
                    BattleUIManager.Instance.SetMuralPiece(0, GimmickManager.Instance.GetMuralPieceNum(0));
                }
                else if (m_itemId == 712)
                {
                    GimmickManager.Instance.AddMuralPieceNum(1, 1);
                    BattleUIManager.Instance.SetMuralPiece(1, GimmickManager.Instance.GetMuralPieceNum(1));
                }
                else if (m_itemId == 713)
                {
               
                        GimmickManager.Instance.AddMuralPieceNum(2, 1);
                    BattleUIManager.Instance.SetMuralPiece(2, GimmickManager.Instance.GetMuralPieceNum(2));
                }
                //カウント増やしたら判定再開
                GimmickManager.Instance.WallScratchsAllReJudgment();
            }
            break;
        case ItemType.Orb:
            {
                    // The orb is handed to the UI by world position and scale, and the child "orb"
                    // is hidden if present.
                    BattleUIManager.Instance.SetOrbDirect(transform.position, transform.localScale);
                    Transform oldTr = transform.Find("orb");
                    if (oldTr != null)
                    {
                        oldTr.gameObject.SetActive(false);
                    }
                
            }
            break;
        case ItemType.Treasure:
            {
                //トレジャー取ったって記録を残す
                if (StageFloorDB.Instance.StageNo > 0 && StageFloorDB.Instance.StageNo <= 40)
                {
                    // Treasure is recorded only for stage numbers 1 to 40.
                    GarraLix.SaveData.m_playSaveData.m_getTreasureFlag = true;
                    GarraLix.SaveData.m_playSaveData.m_getTreasureStageNo = StageFloorDB.Instance.StageNo;
                    GarraLix.SaveData.m_playSaveData.SetTreasure(GarraLix.SaveData.m_playSaveData.m_getTreasureStageNo);

                    BattleUIManager.Instance.TreasureImageSet();
                }
                else
                {
                    // ボス部屋か始まりの部屋ではトレジャーをとることはできない
                }

                // Bonus recovery by difficulty: Casual gives 3 HP and 3 MP, Normal gives 2 and 2,
                // Pharaoh gives none.
                switch ((Constants.DifficultyType)GarraLix.SaveData.m_playSaveData.m_difficultyType)
                {
                    case Constants.DifficultyType.Casual:
                        PlayerController.Instance.recover(3);
                        PlayerController.Instance.recoverMP(3);
                        break;
                    case Constants.DifficultyType.Normal:
                        PlayerController.Instance.recover(2);
                        PlayerController.Instance.recoverMP(2);
                        break;
                    case Constants.DifficultyType.Pharaoh:
					break;
                }

                //最後のトレジャー拾ったらは脱出イベント入ります
                if (StageFloorDB.Instance.StageNo == 8 ||
                   StageFloorDB.Instance.StageNo == 16 ||
                   StageFloorDB.Instance.StageNo == 24 ||
                   StageFloorDB.Instance.StageNo == 32 ||
                   StageFloorDB.Instance.StageNo == 40){
                  // On stages 8, 16, 24, 32 and 40, picking up the treasure queues the exit event.
                  EventManager.Instance.AddBossExitOpenIntroductionEvent();

                }
            }
            break;
        default:
            break;
        }
        if (m_parabolaMoveFlag == true)
        {
            // Homing stops so the item stays in place while the get effect plays.
            m_parabolaMoveFlag = false;
        }
        GameObject effect = GameObject.Instantiate(m_effectGet);
        effect.SetActive(true);
        effect.transform.SetParent(transform);
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localScale = Vector3.one;
        // These animators decide when deleteGetAnimEndCheck deletes the item.
        m_effectGetAnims = effect.GetComponentsInChildren<Animator>();
        // All visuals are hidden: main sprite, digit renderers, idle effect and orb child.
        m_spriteRenderer.enabled = false;
		if (m_spriteRenderers != null) {
			for (int i = 0; i < m_spriteRenderers.Length; i++) {
				m_spriteRenderers [i].enabled = false;
			}

		}

        if (m_effectProper != null)
        {
            m_effectProper.SetActive(false);
        }
        
        Transform orbTransform = gameObject.transform.Find("orb");
        if (orbTransform != null)
        {
            orbTransform.gameObject.SetActive(false);
        }

		// Chooses the sound: none for the orb, one for listed god parts, one for treasures, and
		// otherwise event versus normal.
		if (m_itemId == 811) {
			//OrbSEは無い
		} else if (m_itemId == 611 ||m_itemId == 613 || m_itemId == 616 ||m_itemId == 617) {
			GameParameter.playSe (100);
		} else if (m_itemId == 908 ||
			m_itemId == 916 ||
			m_itemId == 924 ||
			m_itemId == 932 ||
			m_itemId == 940) {
            GameParameter.playSe (123);
        } else {
			GameParameter.playSe (isEventItem () ? 27 : 26);
		}
		// Turns pickup processing off, so update switches to waiting for the get animation.
		m_isPickUpCheck = false;
        return true;
    }


    private void deleteGetAnimEndCheck()
    {
		// Deletes once every animator's layer 0 has reached normalizedTime 1. If the get effect
		// has no Animator, this never deletes the item.
		if (m_effectGetAnims != null && 0 < m_effectGetAnims.Length) {
			bool check = true;
	        for (int i=0; i <m_effectGetAnims.Length; i++)
	        {
	            if (m_effectGetAnims[i].GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
	            {
	                check = false;
	                break;
	            }
	        }
	        if (check)
	        {
	            delete();
				// Cleared so later calls do nothing while destruction is pending.
				m_effectGetAnims = null;
	        }
		}
    }

    /// <summary>
    /// サブWeaponの本数計算
    /// </summary>
    private int getSubWeaponNum()
    {
        // The count is the item record's m_value.
        return ItemDB.Instance[m_itemId].m_value;
    }

    /// <summary>
    /// 点滅＆時間が残ってたら削除.
    /// </summary>
    private void deleteCheck()
    {
        // Two phases. First, the announce timer counts down, and when its update reports the end,
        // the wait and flash timers restart. Then each call advances the wait timer, loops the
        // flash, sets the alpha and deletes at the end.
        if (m_deleteWaitTimer.Enable)
        {
            m_deleteWaitTimer.update();

            if (m_flashOneLoopTimer.update())
            {
                m_flashOneLoopTimer.reset();
            }
            float nor = m_flashOneLoopTimer.getNormalizePosition();
            // Triangle wave from 1 down to the minimum and back. For example, with a minimum of
            // 0.2, nor 0.25 gives Lerp(1,0.2,0.5)=0.6 and nor 0.75 gives Lerp(0.2,1,0.5)=0.6.
            m_spriteRenderer.color = new Color(1,1,1,(nor <= 0.5f) ? Mathf.Lerp(1f, m_flashAlphaMinNormalize, nor*2): Mathf.Lerp(m_flashAlphaMinNormalize,1f, (nor-0.5f)*2));
			if (m_spriteRenderers != null) {
				for (int i = 0; i < m_spriteRenderers.Length; i++) {
					m_spriteRenderers [i].color = m_spriteRenderer.color;
				}
			}

            if (m_deleteWaitTimer.isEnd())
            {
                delete();
            }
        }else if (m_deleteAnounceTimer.update())
        {
            m_deleteWaitTimer.reset();
            m_flashOneLoopTimer.reset();
        }
    }

    /// <summary>
    /// 初期化時のみ動作. 下に落ちてかstsを表示.
    /// </summary>
    private void fallUpdate()
    {
        // Mathf.Lerp clamps its factor, so curve values outside 0 to 1 hold the item at the start
        // or end point.
        m_fallTimer.update();
        float nor = m_falAnimCurve.Evaluate(m_fallTimer.getNormalizePosition());
        transform.position = new Vector3(Mathf.Lerp(m_fallPosInit.x, m_fallPosEnd.x, nor), Mathf.Lerp(m_fallPosInit.y, m_fallPosEnd.y, nor), transform.position.z);
    }

    private static  ItemType getItemType(int itemId)
    {
        // Fixed id table; any id not listed is Unknown.
        switch (itemId)
        {
            case 511: // 小
            case 512: // 中
            case 513: // 大
                return ItemType.Exp;
            case 521: // 小
            case 522: // 中
            case 523: // 大
                return ItemType.RecoveHP;
            case 531: // 小
            case 532: // 中
            case 533: // 大
                return ItemType.RecoverMP;
            case 541: // Ankh
                return ItemType.Ankh;

            case 551: // 小  弓
            case 552:   // 中
            case 553:   // 大
            case 561:   // GoldBow小
            case 562:
            case 563:
            case 571:   // 槍木小
            case 572:
            case 573:
            case 581:   // 槍金小
            case 582:
            case 583:
                return ItemType.SubWeapon;
            case 611:
            case 612:
            case 613:
            case 614:
            case 615:
			case 616:
			case 617:
                return ItemType.GodParts;
            case 621:
            case 622:
            case 623:
            case 624:
            case 625:
                return ItemType.AttributeWeapon;
            case 711:
            case 712:
            case 713:
                return ItemType.MuralPiece;
            case 811:
                return ItemType.Orb;
            case 908:
            case 916:
            case 924:
            case 932:
            case 940:
                return ItemType.Treasure;
            default:
                return ItemType.Unknown;
        }

    }
    private Constants.SubWeaponType getSubWeaponType()
    {
        // Each sub-weapon kind owns a group of three ids; any other id gives None.
        switch (m_itemId)
        {
            case 551: // 小  弓
            case 552:   // 中
            case 553:   // 大
                return Constants.SubWeaponType.WodBow;
            case 561:   // GoldBow小
            case 562:
            case 563:
                return Constants.SubWeaponType.GoldBow;
            case 571:   // 槍木小
            case 572:
            case 573:
                return Constants.SubWeaponType.WodSpear;
            case 581:   // 槍金小
            case 582:
            case 583:
                return Constants.SubWeaponType.GoldSpear;
            default:
                return Constants.SubWeaponType.None;
        }
    }

    public static short getSubWeaponItemFirstId(Constants.SubWeaponType type)
    {
        // Inverse of getSubWeaponType giving each group's first id, e.g. GoldSpear gives 581,
        // which maps back to GoldSpear; other types give 0.
        switch (type)
        {
            case Constants.SubWeaponType.WodBow:
                return 551;
            case Constants.SubWeaponType.GoldBow:
                return 561;
            case Constants.SubWeaponType.WodSpear:
                return 571;
            case Constants.SubWeaponType.GoldSpear:
                return 581;
            default:
                return 0;
        }
    }

    public void Extinguish(float sec)
    {
        // Makes the item expire: once it is no longer kept, pickUpCheck routes it to deleteCheck,
        // which blinks after sec.
        m_isLeave = false;
        m_deleteAnounceTimer.set(sec);
        m_deleteAnounceTimer.reset();

    }

}
