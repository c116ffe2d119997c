/*
 * Drives the battle HUD as a scene singleton: init sets up weapon frames, the character clip and
 * the stage number, and the orb, treasure and mural-piece methods sync their UI slots from the
 * SaveData.m_playSaveData flags. Each orb slot in m_orbs is reached through its child "img" Image,
 * and getOrbNum caches the count of owned orbs in m_orbNum. An orb pickup plays over several
 * frames. SetOrbDirect shows the flying sprite and raises OrbDirectFlag, and Update then calls
 * OrbDirect on each unpaused frame to move and shrink it. When the timer ends, the callback runs,
 * the sprite is hidden and SetOrbState fills one more slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GarraLix.AB;
using GarraLix;

public class BattleUIManager : SingletonMonoBehaviour<BattleUIManager> {

    [SerializeField]
    private Text m_subWeaponRemain = null;

    [SerializeField]
    private UINumber m_stageNo = null;

    [SerializeField]
    private WeaponFramesControl m_weaponFramesControl = null;
    public WeaponFramesControl WeaponFramesControl { get { return m_weaponFramesControl; } }

    [SerializeField]
    private List<GameObject> m_orbs;

    [SerializeField]
    private Sprite m_orbNone = null;

    [SerializeField]
    private Sprite m_orbHave = null;

    private byte m_orbNum = 0;
    /// <summary>
    /// -1 means not yet computed. getOrbStageIndex clamps its result to 0..4, so once the value is
    /// cached it is never recomputed.
    /// </summary>
    private int m_orbStageIndex = -1;
    public int OrbStageIndex {
        get {
            if (m_orbStageIndex == -1) {
                m_orbStageIndex = getOrbStageIndex();
            }
            return m_orbStageIndex;
        }
    }

    [SerializeField]
    private List<GameObject> m_muralPieces;
    private float m_hpFrameWidthInit = 0f;
    private float m_mpFrameWidthInit = 0f;

    [SerializeField]
    private PointOperation m_hitPointOperation = null;
    public PointOperation HitPointOperation { get { return m_hitPointOperation; } }
    [SerializeField]
    private PointOperation m_magicPointOperation = null;
    public PointOperation MagicPointOperation { get { return m_magicPointOperation; } }

    [SerializeField]
    private CharaCip m_charaCip = null;
    public CharaCip CharaCip { get { return m_charaCip; } }

    [SerializeField]
    private TimeUIControl m_timeUI = null;
    public TimeUIControl TimeUI { get { return m_timeUI; } }
    [SerializeField]
    private Image m_treasureImage = null;

    [SerializeField]
    private Timer m_pickUpTimer = null;
    [SerializeField]
    private AnimationCurve m_posAnim = null;
    [SerializeField]
    private AnimationCurve m_scaleAnim = null;
    private Vector3 m_posInit;
    private Vector3 m_scaleInit;

    [SerializeField]
    private SpriteRenderer m_orbSpriteRenderer = null;
    private Action m_orbDirectCallback = null;
    private bool m_orbDirectFlag = false;
    public bool OrbDirectFlag { get { return m_orbDirectFlag; } set { m_orbDirectFlag = value; } }

    [SerializeField]
    private GameObject m_upperUI = null;

    public void init() {
        this.WeaponFramesControl.InfoReset();
        m_weaponFramesControl.setMainWeapon(0);
        m_charaCip.SetCharaCip(SaveData.m_playSaveData.m_sex, SaveData.m_playSaveData.m_colorType);
        m_stageNo.UpdateDisplayNumber(StageFloorDB.Instance.StageNo);
    }

    /// <summary>
    /// Finds the first stage whose orb flag is false and returns it if its m_playStageNo flag is
    /// set, else the stage before it, clamped to 0..4. For example, flags true,true,false give 2
    /// when m_playStageNo[2] is true and 1 when it is false. An unowned, unplayed first stage gives
    /// -1, which is clamped to 0. If every orb is owned, the result is 4.
    /// </summary>
    private int getOrbStageIndex() {
        for (int i = 0; i < SaveData.m_playSaveData.m_haveOrbFlag.Length; ++i) {
            if (SaveData.m_playSaveData.m_haveOrbFlag[i] == false) {
                return Mathf.Clamp(SaveData.m_playSaveData.m_playStageNo[i] ? i : i - 1, 0, 4);
            }
        }
        return 4;
    }

    public void OrbStateInit() {
        // Slots at or past the stage's OrbNum are hidden. The first m_orbNum visible slots show
        // the owned sprite and the rest show the empty one. For example, OrbNum 3 with 1 owned
        // gives slot 0 owned, slots 1-2 empty and the rest hidden. getOrbNum is called first to
        // refresh m_orbNum.
        if (StageInfoManager.Instance.OrbNum > 0) {
            getOrbNum();
            for (int i = 0; i < m_orbs.Count; ++i) {
                if (i >= StageInfoManager.Instance.OrbNum) {
                    GameParameter.activeCheckGameObject(m_orbs[i].gameObject, false);
                    continue;
                }
                GameParameter.activeCheckGameObject(m_orbs[i].gameObject, true);
                var orbSprite = (i < m_orbNum) ? m_orbHave : m_orbNone;
                var img = m_orbs[i].transform.Find("img").GetComponent<Image>();
                if (img.sprite != orbSprite) {
                    img.sprite = orbSprite;
                }
            }
        } else {
            for (int i = 0; i < m_orbs.Count; ++i) {
                GameParameter.activeCheckGameObject(m_orbs[i].gameObject, false);
            }
        }
    }

    /// <summary>
    /// Marks only the first active slot that is not yet showing the owned sprite, so each call
    /// fills one more slot from left to right.
    /// </summary>
    public void SetOrbState() {
        for (int i = 0; i < m_orbs.Count; ++i) {
            var img = m_orbs[i].transform.Find("img").GetComponent<Image>();
            if (m_orbs[i].gameObject.activeSelf &&
                img.sprite != m_orbHave) {
                img.sprite = m_orbHave;
                break;
            }
        }
    }

    /// <summary>
    /// Reads m_haveOrbFlag at each slot index, so that array must be at least as long as m_orbs.
    /// </summary>
    public byte getOrbNum() {
        m_orbNum = 0;
        for (int i = 0; i < m_orbs.Count; ++i) {
            m_orbNum += (byte)(SaveData.m_playSaveData.m_haveOrbFlag[i] ? 1 : 0);
        }
        return m_orbNum;
    }

    /// <summary>
    /// no is a 1-based slot number, so slot no maps to m_orbs[no - 1]. A value that checkInRange
    /// rejects against 1 and 8 yields Vector2.zero. The slot's transform position is passed to
    /// ScreenToWorldPoint as a screen point, and only x and y are kept.
    /// </summary>
    public Vector2 getNextOrbPos(int no) {
        if (GameParameter.checkInRange(no, 1, 8) == false) {
            return Vector2.zero;
        }
        var pos = CameraManager.Instance.TargetCamara.ScreenToWorldPoint(m_orbs[no - 1].transform.position);
        return new Vector2(pos.x, pos.y);
    }

    /// <summary>
    /// With m_getTreasureFlag set, the stage's treasure sprite is shown, or the image is hidden if
    /// there is none. Otherwise, if GeTreasure reports the stage's treasure, it is shown without a
    /// null check. In both of those cases every orb slot's img Image is disabled while the slot
    /// objects stay active. In the remaining case the treasure image is hidden.
    /// </summary>
    public void TreasureImageSet() {
        if (SaveData.m_playSaveData.m_getTreasureFlag) {
            GameParameter.activeCheckGameObject(m_treasureImage.gameObject, true);
            Sprite ts = BattleManager.Instance.GetTreasureSprite(StageFloorDB.Instance.StageNo);
            if (ts != null ) {
                m_treasureImage.sprite = ts;
            } else {
                GameParameter.activeCheckGameObject(m_treasureImage.gameObject, false);
            }
            for (var i = 0; i < m_orbs.Count; ++i) {
                var img = m_orbs[i].transform.Find("img").GetComponent<Image>();
                img.enabled = false;
            }            
        } else if (SaveData.m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo)) {
            GameParameter.activeCheckGameObject(m_treasureImage.gameObject, true);
            Sprite ts = BattleManager.Instance.GetTreasureSprite(StageFloorDB.Instance.StageNo);
            m_treasureImage.sprite = ts;
            for (var i = 0; i < m_orbs.Count; ++i) {
                var img = m_orbs[i].transform.Find("img").GetComponent<Image>();
                img.enabled = false;
            }            
        } else {
            GameParameter.activeCheckGameObject(m_treasureImage.gameObject, false);
        }
    }

    void Update() {
        // While everything is stopped, weapon switching and the orb animation both pause, and the
        // pickup timer is not advanced.
        if (BattleManager.isAllStop())
            return;

        m_weaponFramesControl.changeMainWeaponCheck();
        
        if (m_orbDirectFlag) {
            OrbDirect();
        }
    }
    public void setSubWeapon(byte index, byte num) {
    }

    public void setMuralPiece(int num) {
        
    }

    /// <summary>
    /// Indices at or past the list are ignored. Otherwise the piece is shown and its child Nums
    /// UINumber displays num.
    /// </summary>
    public void SetMuralPiece(int index, int num) {
        if (index >= m_muralPieces.Count) {
            return;
        }
        var nums = m_muralPieces[index].transform.Find("Nums");
        GameParameter.activeCheckGameObject(m_muralPieces[index], true);
        nums.GetComponent<UINumber>().UpdateDisplayNumber(num);
    }

    /// <summary>
    /// colorType is read at every piece index, so it needs at least m_muralPieces.Count entries.
    /// Flagged pieces are shown with a count of 0 and the rest are hidden.
    /// </summary>
    public void MuralPieceInit(bool[] colorType) {
        for (int i = 0; i < m_muralPieces.Count; ++i) {
            if (colorType[i]) {
                GameParameter.activeCheckGameObject(m_muralPieces[i], true);
                var nums = m_muralPieces[i].transform.Find("Nums");
                nums.GetComponent<UINumber>().UpdateDisplayNumber(0);
            } else {
                GameParameter.activeCheckGameObject(m_muralPieces[i], false);
            }
        }
    }
    private void setImg(Image img, float target, int max) {
        
    }

    /// <summary>
    /// pos and scale are the animation's start values. CheckGetHaveOrb runs here, before any
    /// OrbDirect frame, and OrbDirect recounts the owned flags each frame to pick its target slot.
    /// </summary>
    public void SetOrbDirect(Vector3 pos, Vector3 scale, Action callback = null) {
        m_orbSpriteRenderer.gameObject.SetActive(true);
        m_posInit = pos;
        m_scaleInit = scale;
        m_orbSpriteRenderer.transform.position = m_posInit;
        m_orbSpriteRenderer.transform.localScale = m_scaleInit;
        m_orbDirectCallback = callback;
        SaveData.m_playSaveData.CheckGetHaveOrb();
        GameParameter.playSe(122, false);
        OrbDirectFlag = true;
    }

    /// <summary>
    /// While the timer is disabled, it is only reset and nothing moves. Otherwise the owned-orb
    /// count is used as the target slot: a count of 3 flies to m_orbs[2], and a count of 0 makes
    /// getNextOrbPos return the world origin. The position curve lerps x and y toward that target,
    /// the scale curve lerps them toward 0, and z is kept for both.
    /// </summary>
    private void OrbDirect() {
        if (m_pickUpTimer.Enable == false) {
            m_pickUpTimer.reset();
            return;
        }
        m_pickUpTimer.update();

        byte orbCurrenNo = getOrbNum();
        float t = m_pickUpTimer.getNormalizePosition();
        var nextPos = SingletonMonoBehaviour<BattleUIManager>.Instance.getNextOrbPos(orbCurrenNo);
        var lt = this.m_posAnim.Evaluate(t);
        m_orbSpriteRenderer.transform.position = new Vector3(
            Mathf.Lerp( m_posInit.x, nextPos.x, lt),
            Mathf.Lerp( m_posInit.y, nextPos.y, lt),
            m_orbSpriteRenderer.transform.position.z);

        var ls = this.m_scaleAnim.Evaluate(t);
        m_orbSpriteRenderer.transform.localScale = new Vector3(
            Mathf.Lerp(m_scaleInit.x, 0f, ls),
            Mathf.Lerp(m_scaleInit.y, 0f, ls),
            m_orbSpriteRenderer.transform.localScale.z);

        // The callback runs before the state is cleared. The sprite's local transform is then
        // reset and the sprite hidden, and SetOrbState marks one more HUD slot as owned.
        if (m_pickUpTimer.isEnd()) {
            m_pickUpTimer.init();
            if (m_orbDirectCallback != null) {
                m_orbDirectCallback();
            }
            m_orbDirectCallback = null;
            m_orbDirectFlag = false;
            m_orbSpriteRenderer.transform.localPosition = Vector3.zero;
            m_orbSpriteRenderer.transform.localScale = Vector3.one;
            m_orbSpriteRenderer.gameObject.SetActive(false);
            SetOrbState();
        }
    }

    public void HideAllUI() {
        m_upperUI.SetActive(false);
    }
    public void HideStageNo() {
        m_stageNo.gameObject.SetActive(false);
    }
}
