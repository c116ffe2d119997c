/*
 * Acts as a save point: while the player's rectangle overlaps its sprite, it registers a restart
 * position, refills health, blocks jumping and opens the save window when A is pressed. SetUp
 * reads the id, facing and flip from arrangement data. update polls the overlap every frame and
 * drives SetAnimMode, which toggles the effect objects and the button help only when the state
 * changes.
 */
using UnityEngine;
using GarraLix.Audio;
using GarraLix.CommonInput;

public class SavePoint : GimmickBase, IGimmickArrangement {
	//==============================================================
	//　↓ Public Input ↓
	//--------------------------------------------------------------
    public short SavePointId { get; private set; }
	public short Direction { get; private set;}

    //==============================================================
    //　↓ Functions ↓
    //--------------------------------------------------------------
	public override void update()
	{
		if (BattleManager.isAllStop())
		{
			return;
		}

        if ( Collision() && !PlayerController.Instance.isDead() )
        {
            m_inArea = true;
			SetAnimMode(true);
            PlayerJumpEnable(false);
            // The restart facing is the other index: Direction 0 gives 1, and any other value
            // gives 0.
            short playerdir = (short)(Direction == 0 ? 1 : 0);
            SingletonMonoBehaviour<BattleManager>.Instance.passRestartPoint(GetSavePointUnderPos(), playerdir);
            // Recovery runs only while HP is below max, so the sound plays once per refill rather
            // than every frame.
            if (!PlayerController.Instance.isHPMax())
            {
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(RECOVER_SE);
				PlayerController.Instance.recoverAll();
            }
			if (SingletonMonoBehaviour<InputManager>.Instance.Just(ButtonType.A))
			{
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SE_ID.DETERMINATION);
				// Battle stops only when SaveOpen returns true; the lambda passed in calls
				// restartAll.
				if (DataWindow.SaveOpen(SavePointId, () => SingletonMonoBehaviour<BattleManager>.Instance.restartAll()))
                {
                    SingletonMonoBehaviour<BattleManager>.Instance.stopAll();
                }
            }
        }
        else
        {
			SetAnimMode(false);
            // Jumping is re-enabled only on the frame the player leaves, not forced on every frame
            // spent outside.
            if (m_inArea) {
                PlayerJumpEnable(true);
            }
            m_inArea = false;
        }
    }
    //--------------------------------------------------------------
    public void SetUp(BaseData.GimmickArrangementData param) {
        SavePointId = param.m_sParam[0];
        Direction = param.m_sParam[1];

        m_conditions = (Conditions)param.m_sParam[2];

        if ( param.m_sParam.Length > 3 )
        {
			// The optional sParam[3] picks the x scale: 0 keeps 1, and any other value sets -1.
			m_transform.localScale = new Vector3(param.m_sParam[3] == 0 ? 1 : -1,1,1);
		}
    }

	private bool Collision()
	{
		if ( PlayerController.Instance == null )
		{
			return false;
		}

		// Rect takes the transform position as its minimum corner and the sprite's bounds as its
		// size.
		Rect myRect = new Rect(m_transform.position, m_sprite.bounds.size);
		return PlayerController.Instance.CollisionRect(myRect);
	}


    private void PlayerJumpEnable(bool flag) {
        if (PlayerController.Instance == null) {
            return;
        }
        PlayerController.Instance.EnableButtonA = flag;
    }

	public Vector3 GetSavePointUnderPos()
	{
		var playerObject = this.gameObject;
		var playerPos = playerObject.transform.position;
		// This object's foot point is centre y minus half the sprite height, plus 0.05: y 3 with
		// height 2 gives 2.05.
		return new Vector3(playerPos.x, playerPos.y - m_sprite.bounds.size.y / 2 + 0.05f, playerPos.z);
	}

    private void SetAnimMode(bool isPlay)
    {
        // The early return makes activation and ButtonHelp calls happen only on transitions. With
        // no objects assigned, it returns before m_animMode changes.
        if (isPlay == m_animMode)
        {
            return;
        }
        if (m_animParent == null || m_animParent.Length == 0)
        {
            return;
        }

		for (int i = 0; i < m_animParent.Length; i++) {
			m_animParent[i].SetActive (isPlay);
		}
            
		if (isPlay) {
			ButtonHelp.Create (ButtonHelp.CommandType.A,ButtonHelp.HelpType.SAVE,0);
        }
		else {
			ButtonHelp.Delete (0);
		}

        m_animMode = isPlay;
    }
    //==============================================================
    //　↓ Private Variable ↓
    //--------------------------------------------------------------
    private enum Conditions : short
    {
        UnConditional,          // 無条件
        CrushingMediumBoss,     // 中ボス倒してなきゃ動かさない
    }

	[SerializeField] private Transform m_transform;
	[SerializeField] private SpriteRenderer m_sprite;

	[SerializeField]
	private GameObject[] m_animParent;

    private bool m_inArea;
    private Conditions m_conditions;

    private bool m_stop;

    // アニメーション変更処理
    private bool m_animMode;

    private readonly int RECOVER_SE = 62;

    //==============================================================
    //　↓ Private Function Word ↓
    //--------------------------------------------------------------

}
