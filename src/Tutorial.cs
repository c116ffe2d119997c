/*
 * Shows a paged tutorial panel with localized text for each page and a small demo of the player
 * model acting out moves. Static TutorialDataLoad builds a hidden copy of the player model in
 * GameMain and keeps its parts in static fields. Open freezes the battle, stores the type and exit
 * callback, and loads the Tutorial scene; that scene's Tutorial component borrows the model in
 * Start and hands it back in OnDestroy. Update runs a mode machine: opening animation, then pages
 * where A calls NextPage and SetOtherView sets images, animation and a looping demo coroutine,
 * then the closing animation and PopScene, whose callback resumes the battle. TutorialDataDelete
 * tears down the static model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GarraLix;
using GarraLix.Scene;
using GarraLix.Audio;
using GarraLix.CommonInput;
using GarraLix.AB;

public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Sound effect IDs passed to AudioManager.PlaySe; ICE_SE and THUNDER_SE are also reused for
	/// the bow and spear shots in ShotSubWeapon.
	/// </summary>
	private readonly int ATTACK_SE = 7;
	private readonly int CHARGE_SE = 14;
	private readonly int ICE_SE = 15;
	private readonly int FIRE_SE = 16;
	private readonly int THUNDER_SE = 17;
	private readonly int GOD_SE = 56;
	private readonly int OPEN_SE = 75;
	private readonly int NEXT_SE = 1;
	
	/// <summary>
	/// Scene loaded by Open and popped in Update; both calls must use the same name.
	/// </summary>
	private static readonly string m_sceneName = "Tutorial";
	/// <summary>
	/// Base of the localization IDs; GetText adds 100 per tutorial type and 10 per page, then 0, 1
	/// and 2 for the title, upper and lower text.
	/// </summary>
	private int m_baseTextId = 60000;

	/// <summary>
	/// Copied into the camera's orthographicSize every frame in Update, so SetOtherView can zoom
	/// out just by writing 2.5 here.
	/// </summary>
	[SerializeField]
	private float m_cameraSize = 1.8f;

	/// <summary>
	/// Static model state is filled once by TutorialDataLoad and outlives each Tutorial scene
	/// instance; m_initParent is the GameMain root named Manager, and the model is parked under it
	/// between tutorials.
	/// </summary>
	public static Transform m_initParent;
	public static GameObject m_model = null;
	public static GameObject m_tutorialModel = null;

	[SerializeField]
	private RectTransform m_rectTransform;
	[SerializeField]
	private Transform m_modelParent;

	[SerializeField]
	private Text m_titleText;
	[SerializeField]
	private Text m_upText;
	[SerializeField]
	private Text m_downText;

	[SerializeField]
	private ScaleAnimation m_inAnimation;
	[SerializeField]
	private ScaleAnimation m_outAnimation;

	/// <summary>
	/// Set by Open before the scene loads and invoked once from the PopScene callback, then cleared
	/// so it cannot run twice.
	/// </summary>
	private static Action m_exitCallback = null;

	/// <summary>
	/// 0 while the opening animation plays, 1 while pages are shown, 2 while the closing animation
	/// plays, 3 once PopScene has been requested so it is not requested again.
	/// </summary>
	private int m_mode = 0;
	/// <summary>
	/// 1-based once Start has made its first NextPage call; it feeds both GetText and SetOtherView.
	/// </summary>
	private int m_page = 0;
	/// <summary>
	/// Static so Open can hand the type and stop flag to the instance created by the scene load,
	/// and so the PopScene callback can read the flag.
	/// </summary>
	private static Constants.TutorialType m_tutorialType;
	private static bool m_isStopMotion;
	/// <summary>
	/// Attribute that Update passes to the demo coroutines; SetOtherView sets it for each attribute
	/// tutorial, and to Normal for BasicAction2.
	/// </summary>
	private Constants.AttributeType m_attributeType;
	private static MainWeapon m_weapon;
	private static Animator m_humanAnim;
	private static GroundIK m_groundIK;
	private static Animator m_catAnim;

	[SerializeField]
	private Camera m_camera;

	private static GameObject m_slash;
	private Transform m_slashEffectParent;
	private Effect m_slashEffect;
	private static TranslateAnimation m_slashAnim;

	/// <summary>
	/// Holds only the demo coroutine started from Update; UpdatePosition coroutines are not stored,
	/// so StopCoroutine on this handle does not cancel them.
	/// </summary>
	private Coroutine m_coroutine = null;
	/// <summary>
	/// True while a demo runs; each demo's exit callback sets it back to false, which lets Update
	/// start the same demo again.
	/// </summary>
	private bool m_playCoroutine = false;

	/// <summary>
	/// Animator bool names that ChangeAnim has turned on, without duplicates; ResetHash sets them
	/// all to false but keeps the list.
	/// </summary>
	private List<string> m_resetHashName = new List<string>();

	[SerializeField]
	private Image m_iconImage;
	[SerializeField]
	private Image m_fullImage;
	[SerializeField]
	private Image m_halfImage;
	[SerializeField]
	private RawImage m_modelImage;
	[SerializeField]
	private Sprite[] m_icons;
	[SerializeField]
	private Color[] m_outLineColor;
	/// <summary>
	/// Demo chosen by SetOtherView: 0 none, 1 Attack, 2 ChargeAttack, 3 bow SubWeaponAction, 4
	/// spear SubWeaponAction. Nothing sets it back to 0 within an instance, so a value set for one
	/// page carries over to later pages that do not assign it.
	/// </summary>
	private byte m_useAttack = 0;

	private static OutLineColorControl m_outLineColorControl;

	[SerializeField]
	private Color[] m_weaponColor;

	private static WhiteColorControl m_weaponColorControl;

	[SerializeField]
	private Sprite[] m_armSprite;
	[SerializeField]
	private Sprite[] m_eyeSprite;
	[SerializeField]
	private Sprite m_catSprite;
	[SerializeField]
	private Sprite[] m_breakSprite;
	[SerializeField]
	private Sprite[] m_repairSprite;
	[SerializeField]
	private Sprite[] m_resultSprite_man;
	[SerializeField]
	private Sprite[] m_resultSprite_woman;
	[SerializeField]
	private Sprite[] m_weaponSprite_man;
	[SerializeField]
	private Sprite[] m_weaponSprite_woman;

	/// <summary>
	/// Template FallSun found on the loaded model; SetChargeAttack clones it for each God charge
	/// demo, and m_fallSun holds the live clone until its update reports it finished.
	/// </summary>
	private static FallSun m_fallSunOriginal;
	private FallSun m_fallSun;
	private static GameObject m_swordObject;
	private static GameObject m_swordCentor;
	private static GameObject m_bowObject;
	private static GameObject[] m_arrowObject;
	private static GameObject m_spearObject;
	private static Transform m_subWeaponShotTargetSpear;
	private static Transform m_subWeaponShotTargetArrow;
	private static Transform m_arrowTarget;

	[SerializeField]
	private Effect m_typeEffect;

	private static Cloth[] m_cloths;

	/// <summary>
	/// Indices returned by AudioManager.PlaySe; StopSe stops and clears them when A is pressed, so
	/// entries pile up over repeated demo loops until then.
	/// </summary>
	private List<int> m_seList = new List<int>();

	private PlayerWeaponState m_weaponState;

	private Effect m_effectData;
	/// <summary>
	/// Scale given to the borrowed model in Start; outside the tutorial the model is parked at
	/// scale zero.
	/// </summary>
	private Vector3 m_playerScale = new Vector3(1.4f, 1.4f, 1.4f);

	/// <summary>
	/// Bullets created by the demos; UpdateChargeAttack ticks them, and they are made to disappear
	/// when a demo ends or the page changes.
	/// </summary>
	private List<Bullet> m_bulletDatas = new List<Bullet>();
	/// <summary>
	/// Indexed by bulletIndex in ShotSubWeapon; with these defaults the bow uses 9502 and the spear
	/// 9504.
	/// </summary>
	[SerializeField]
	private int[] m_subWeaponBulletIDs = new int[4]
	{
		9501,
		9502,
		9503,
		9504
	};


	/// <summary>
	/// Builds the hidden tutorial copy of the player model inside GameMain and caches its
	/// animators, weapons, shot targets and colour controls in static fields. It returns early and
	/// leaves everything null when not all tutorials are cleared and m_startEvent is set; Start
	/// then skips placing the model. It must run before a Tutorial instance starts, because Start,
	/// SetOtherView and OnDestroy read these statics.
	/// </summary>
	public static void TutorialDataLoad()
	{
		// 未クリアならreturn
		if (false == SaveData.m_playSaveData.CheckTutorialAll())
		{
			if (true == SaveData.m_playSaveData.m_startEvent)
			{
				return;
			}
		}

		// Sex and colour type from the save select the asset bundle model and its colour texture.
		byte playerModelType = SaveData.m_playSaveData.m_sex;
		byte colorType = SaveData.m_playSaveData.m_colorType;
		m_tutorialModel = AssetBundleUtility.AssetBundleLoadPlayer(playerModelType);
		m_model = Instantiate(m_tutorialModel, Vector3.zero, Quaternion.identity);
		AssetBundleManager.FindShader(m_model);
		AssetBundleUtility.AdaptationColorTex(m_model, playerModelType, colorType, true);

		// The model is put under GameMain's root object named Manager; if there is no such root,
		// m_initParent keeps its old value and the model stays at the scene root.
		Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameMain");
		GameObject[] rootObject = scene.GetRootGameObjects();
		GameObject managerObject = null;

		for (int cnt = 0; cnt < rootObject.Length; cnt++)
		{
			if (rootObject[cnt].name == "Manager")
			{
				managerObject = rootObject[cnt];
				break;
			}
		}

		if (managerObject != null)
		{
			m_initParent = managerObject.transform;

			m_model.transform.SetParent(m_initParent);
		}
		// Parked far away at zero scale so it stays invisible until a Tutorial instance borrows
		// it; OnDestroy restores these same values.
		m_model.transform.localPosition = new Vector3(9999f, 9999f, 0f);
		m_model.transform.localScale = new Vector3(0f, 0f, 0f);
		m_model.transform.localRotation = Quaternion.identity;

		// The weapon references are read from PlayerController before it is destroyed so this copy
		// does not act as a live player; the Rigidbody2D is made kinematic so physics does not
		// move it.
		var playerController = m_model.transform.GetComponent<PlayerController>();
		playerController.enabled = false;
		m_model.transform.GetComponent<Rigidbody2D>().isKinematic = true;

		m_swordObject = playerController.MainWeaponSword;
		m_bowObject = playerController.SubWeaponBowWood;
		m_arrowObject = playerController.SubWeaponArrowWood;
		m_spearObject = playerController.SubWeaponSpearWood;

		m_model.transform.GetComponent<Rigidbody2D>().isKinematic = true;
		Destroy(playerController);

		// These hierarchy paths must exist in the player prefab; Find returns null otherwise, and
		// the GetComponent call on it throws.
		m_humanAnim = m_model.transform.Find("Player/player/human/humanModel").GetComponent<Animator>();
		m_groundIK = m_model.transform.Find("Player/player/human/humanModel").GetComponent<GroundIK>();
		m_catAnim = m_model.transform.Find("Player/player/cat/catModel").GetComponent<Animator>();
		m_slash = m_model.transform.Find("Weapon/Slash").gameObject;
		m_slashAnim = m_model.transform.Find("Weapon/Slash/Slash").
			GetComponent<TranslateAnimation>();

		m_subWeaponShotTargetSpear = m_model.transform.Find("Player/ShotSpearTarget");
		m_subWeaponShotTargetArrow = m_model.transform.Find("Player/ShotArrowTarget");
		m_arrowTarget = m_model.transform.Find("ArrowTarget");

		// アウトライン制御用取得
		m_outLineColorControl = m_humanAnim.gameObject.GetComponent<OutLineColorControl>();
		m_weaponColorControl = m_model.transform.GetComponentInChildren<WhiteColorControl>();
		m_weapon = m_model.transform.GetComponentInChildren<MainWeapon>();

		// エフェクト表示用
		m_swordCentor = m_swordObject.gameObject.transform.Find("CenterPosition").gameObject;

		// その他の属性の武器を非表示にする
		SubWeaponHide(m_model);

		// Cloth stays off while the model is parked and during the opening animation; Update
		// enables it once the panel has finished scaling in.
		m_cloths = m_model.transform.GetComponentsInChildren<Cloth>();

		if (null != m_cloths && 0 < m_cloths.Length)
		{
			for (int cnt = 0; cnt < m_cloths.Length; cnt++)
			{
				m_cloths[cnt].enabled = false;
			}
		}

		// The FallSun object is activated briefly to fetch its component and then left inactive;
		// only the clones made in SetChargeAttack are shown.
		GameObject fallSunObject = m_model.transform.Find("FallSun").gameObject;
		if(fallSunObject != null)
		{
			fallSunObject.SetActive(true);
			m_fallSunOriginal = fallSunObject.GetComponent<FallSun>();
			fallSunObject.SetActive(false);
		}


		// エフェクトを先読みする
		// 魔法エフェクト
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1118, Vector3.zero, Quaternion.identity, null, false));
		// 1118, 1120, 1122 and 1124 are the sword effects that AddAttributeEffect creates;
		// 1001–1003, 1007–1009, 1014–1016, 1021–1023 and 1028–1030 are the combo slashes SetSlash
		// builds as 1001 + index. For example, Fire combo 2 gives 6 + 1 = 7, which is 1008.
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1120, Vector3.zero, Quaternion.identity, null, false));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1122, Vector3.zero, Quaternion.identity, null, false));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1124, Vector3.zero, Quaternion.identity, null, false));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1001, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1002, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1003, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1007, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1008, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1009, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1014, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1015, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1016, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1021, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1022, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1023, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1028, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1029, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1030, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1129, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1130, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1131, Vector3.zero, Quaternion.identity));
		EffectManager.Instance.Remove(EffectManager.Instance.Create(1132, Vector3.zero, Quaternion.identity));
	}

	/// <summary>
	/// Destroys the model and its cached parts and sets the static references to null, so a later
	/// TutorialDataLoad builds a fresh copy; every step checks for null first, so steps with
	/// nothing loaded are skipped.
	/// </summary>
	public static void TutorialDataDelete()
	{
		if (null != m_model)
		{
			Destroy(m_model);
			m_model = null;
		}

		if (null != m_tutorialModel)
		{
			// Only the reference is dropped; the loaded asset itself is not destroyed here.
			m_tutorialModel = null;
		}

		if (null != m_exitCallback)
		{
			m_exitCallback = null;
		}

		m_isStopMotion = false;

		if (null != m_weapon)
		{
			Destroy(m_weapon);
			m_weapon = null;
		}

		if (null != m_groundIK)
		{
			Destroy(m_groundIK);
			m_groundIK = null;
		}

		if (null != m_catAnim)
		{
			Destroy(m_catAnim);
			m_catAnim = null;
		}

		if (null != m_slash)
		{
			Destroy(m_slash);
			m_slash = null;
		}

		if (null != m_slashAnim)
		{
			Destroy(m_slashAnim);
			m_slashAnim = null;
		}

		if (null != m_outLineColorControl)
		{
			Destroy(m_outLineColorControl);
			m_outLineColorControl = null;
		}

		if (null != m_weaponColorControl)
		{
			Destroy(m_weaponColorControl);
			m_weaponColorControl = null;
		}

		if (null != m_fallSunOriginal)
		{
			Destroy(m_fallSunOriginal);
			m_fallSunOriginal = null;
		}

		if (null != m_swordObject)
		{
			Destroy(m_swordObject);
			m_swordObject = null;
		}

		if (null != m_swordCentor)
		{
			Destroy(m_swordCentor);
			m_swordCentor = null;
		}

		if (null != m_bowObject)
		{
			Destroy(m_bowObject);
			m_bowObject = null;
		}

		if (null != m_arrowObject)
		{
			for (int cnt = 0; cnt < m_arrowObject.Length; cnt++)
			{
				if (null != m_arrowObject[cnt])
				{
					Destroy(m_arrowObject[cnt]);
					m_arrowObject[cnt] = null;
				}
			}

			m_arrowObject = null;
		}

		if (null != m_spearObject)
		{
			Destroy(m_spearObject);
			m_spearObject = null;
		}

		if (null != m_subWeaponShotTargetSpear)
		{
			Destroy(m_subWeaponShotTargetSpear);
			m_subWeaponShotTargetSpear = null;
		}

		if (null != m_subWeaponShotTargetArrow)
		{
			Destroy(m_subWeaponShotTargetArrow);
			m_subWeaponShotTargetArrow = null;
		}

		if (null != m_arrowTarget)
		{
			Destroy(m_arrowTarget);
			m_arrowTarget = null;
		}

		if (null != m_cloths)
		{
			for (int cnt = 0; cnt < m_cloths.Length; cnt++)
			{
				if (null != m_cloths[cnt])
				{
					Destroy(m_cloths[cnt]);
					m_cloths[cnt] = null;
				}
			}

			m_cloths = null;
		}

	}
	
	/// <summary>
	/// Entry point for showing a tutorial. When m_isOrbitingPlay is set, BasicAction1 is skipped
	/// and the exit callback runs at once. Otherwise, if isStopMotion is set and a BattleManager
	/// exists, it freezes characters, the player, effects, bullets, the timer and gimmicks; the
	/// PopScene callback in Update resumes them, keyed on the same static flag.
	/// </summary>
	public static void Open(Constants.TutorialType type, Action exitCallback = null, bool isStopMotion = true)
	{
		// 周回プレイ中は基本動作１のチュートリアルを表示しない
		if (true == SaveData.m_playSaveData.m_isOrbitingPlay)
		{
			if (Constants.TutorialType.BasicAction1 == type)
			{
				if (null != exitCallback)
				{
					exitCallback();
				}

				return;
			}
		}

		m_isStopMotion = isStopMotion;

		// 動きを止める
		if (BattleManager.IsInstance && true == m_isStopMotion)
		{
			BattleManager.Instance.stopBattleCharaAll();
			PlayerController.Instance.FullStop();
			EffectManager.Instance.Pose(true);
			BulletManager.Instance.Pose(true);
			BattleManager.Instance.CountTime(false);
			GimmickManager.Instance.IsStop = true;
		}

		// 終了時のコールバック保存
		m_exitCallback = exitCallback;

		// どのTIPSか保存しておく
		m_tutorialType = type;

		// プラスボタンを非表示
		PlayerController.Instance.EnableButtonPlus = false;

		// The scene load creates the Tutorial component whose Start reads the statics set above,
		// so they must be assigned before this call.
		AssetBundleUtility.AssetBundleLoadScene(m_sceneName, false);
	}

	/// <summary>
	/// Runs when the Tutorial scene's component starts: plays the open sound, squashes the panel to
	/// zero width for the opening animation, moves the shared model under this scene's parent at
	/// m_playerScale, hides the cat model, and shows page 1 through NextPage.
	/// </summary>
	void Start()
	{

		AudioManager.Instance.PlaySe (OPEN_SE);
		m_weaponState = new PlayerWeaponState();

		// 閉じている状態のスケールに設定しておく
		m_rectTransform.localScale = new Vector3(0f, 1f, 1f);

		m_mode = 0;
		m_page = 0;

		m_inAnimation.ManualStart();

		// チュートリアル用のプレイヤーのデータの取りこみ
		byte playerModelType = SaveData.m_playSaveData.m_sex;
		byte colorType = SaveData.m_playSaveData.m_colorType;

		// When TutorialDataLoad returned early no model exists, so placement is skipped.
		if (null != m_tutorialModel)
		{
			m_model.transform.parent = m_modelParent;
			m_model.transform.localPosition = Vector3.zero;
			m_model.transform.localScale = m_playerScale;
			m_model.transform.localRotation = Quaternion.identity;

			m_catAnim.gameObject.SetActive(false);
		}

		NextPage();
	}

	/// <summary>
	/// Writes the camera size every frame so changes to m_cameraSize show at once, then advances
	/// the m_mode state machine.
	/// </summary>
	void Update()
	{
		m_camera.orthographicSize = m_cameraSize;

		if (m_mode == 0)
		{
			if (true == m_inAnimation.IsEnd)
			{
				m_mode = 1;

				// Cloth is switched on here, once, when the opening animation ends.
				if (null != m_cloths && 0 < m_cloths.Length)
				{
					for (int cnt = 0; cnt < m_cloths.Length; cnt++)
					{
						m_cloths[cnt].enabled = true;
					}
				}
			}
		}
		else if (m_mode == 1)
		{
			// Demo bullets and the falling sun advance only through this call, once per frame in
			// mode 1.
			UpdateChargeAttack();

			// Starts the demo chosen by m_useAttack when none is running; each demo's callback
			// clears m_playCoroutine when it finishes, so the demo replays from the next frame
			// until A is pressed.
			if (0 < m_useAttack && false == m_playCoroutine)
			{
				if (1 == m_useAttack)
				{
					m_coroutine = StartCoroutine(
						Attack(
							m_attributeType,
							() => { m_playCoroutine = false; }));
				}
				else if (2 == m_useAttack)
				{
					m_coroutine = StartCoroutine(
						ChargeAttack(
							m_attributeType,
							() => { m_playCoroutine = false; }));
				}
				else if (3 == m_useAttack)
				{
					m_coroutine = StartCoroutine(
						SubWeaponAction(
							Constants.SubWeaponType.WodBow,
							() => { m_playCoroutine = false; }));
				}
				else if (4 == m_useAttack)
				{
					m_coroutine = StartCoroutine(
						SubWeaponAction(
							Constants.SubWeaponType.WodSpear,
							() => { m_playCoroutine = false; }));
				}

				// Set after StartCoroutine returns; every demo started here yields before it calls
				// its callback, so this does not overwrite a finished demo's false.
				m_playCoroutine = true;
			}

			// Pressing A cancels the running demo and the sounds it tracked before turning the
			// page; StopSeAll also silences any other sound that is playing.
			if (InputManager.Instance.Just(ButtonType.A))
			{
				// 該当処理を止める
				if (null != m_coroutine)
				{
					StopCoroutine(m_coroutine);
				}
				m_coroutine = null;
				m_playCoroutine = false;
				StopSe();

				AudioManager.Instance.StopSeAll();
				AudioManager.Instance.PlaySe (NEXT_SE);
				NextPage();
			}
		}
		else if (m_mode == 2)
		{
			// Once the closing animation ends, the sword effect is removed and the scene is
			// popped; the callback shows the plus button again, resumes whatever Open stopped, and
			// runs the exit callback once.
			if (true == m_outAnimation.IsEnd)
			{
				var type = m_tutorialType;

				DeleteAttributeEffect();

				GarraLix.Scene.SceneManager.Instance.PopScene(
					() =>
					{
						// プラスボタンを表示
						PlayerController.Instance.EnableButtonPlus = true;

						// 動かしていた場合
						if (BattleManager.IsInstance && true == m_isStopMotion)
						{
							// 止めていたオブジェクトを動かす
							BattleManager.Instance.restartBattleCharaAll();
							PlayerController.Instance.ResumeFromFullStop();
							EffectManager.Instance.Pose(false);
							BulletManager.Instance.Pose(false);
							BattleManager.Instance.CountTime(true);
							GimmickManager.Instance.IsStop = false;
						}

						if (null != m_exitCallback)
						{
							m_exitCallback();
							m_exitCallback = null;
						}
					},
					m_sceneName
				);

				// Mode 3 has no branch, so Update does nothing more while the pop completes.
				m_mode = 3;
			}
		}
	}

	/// <summary>
	/// Advances the page and loads its text. If the new page's title is empty, the tutorial ends:
	/// mode 2 starts the closing animation. Either way the previous page's demo bullets and aura
	/// effect are removed; for a page that is shown, SetOtherView runs before that cleanup.
	/// </summary>
	private void NextPage()
	{
		m_page++;

		string titleText = string.Empty;
		string upText = string.Empty;
		string downText = string.Empty;

		// The page count comes from the localization data: the first page whose title is empty
		// ends the tutorial.
		if (!GetText(out titleText, out upText, out downText))
		{
			m_mode = 2;
			m_outAnimation.ManualStart();

			// 弾の破棄
			for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
			{
				if (null != m_bulletDatas[cnt])
				{
					m_bulletDatas[cnt].Disappear();
					m_bulletDatas[cnt] = null;
				}
			}

			m_bulletDatas.Clear();

			if (null != m_effectData)
			{
				m_effectData.Discard();
				m_effectData = null;
			}

			return;
		}

		m_titleText.text = titleText;
		m_upText.text = upText;
		m_downText.text = downText;

		SetOtherView(m_page);

		// 弾の破棄
		for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
		{
			if (null != m_bulletDatas[cnt])
			{
				m_bulletDatas[cnt].Disappear();
				m_bulletDatas[cnt] = null;
			}
		}

		m_bulletDatas.Clear();

		if (null != m_effectData)
		{
			m_effectData.Discard();
			m_effectData = null;
		}
	}

	/// <summary>
	/// Example: with (byte)type 3 and page 2, id = 60000 + 300 + 20 = 60320, so the title, upper
	/// and lower text come from 60320, 60321 and 60322. Returns false only when the title is empty;
	/// empty upper or lower text is still shown.
	/// </summary>
	private bool GetText(out string titleText, out string upText, out string downText)
	{
		int id = m_baseTextId + (byte)m_tutorialType * 100 + (m_page * 10);

		titleText = LocalizeManager.Instance.GetText(id);
		upText = LocalizeManager.Instance.GetText(id + 1);
		downText = LocalizeManager.Instance.GetText(id + 2);

		return titleText != string.Empty;
	}

	/// <summary>
	/// Replaces the slash effect for one hit: moves the Slash holder to the animator body position
	/// (keeping its z), restarts its TranslateAnimation, and spawns effect 1001 + index under it.
	/// index is combo − 1, or 0 for a charge, plus 0 for Normal, 6 Fire, 13 Ice, 20 Thunder and 27
	/// for any other type; an Ice charge is fixed at 19. Example: God combo 3 gives 27 + 2 = 29, so
	/// effect 1030.
	/// </summary>
	private void SetSlash(Constants.AttributeType type, int combo = 0, bool isCharge = false)
	{
		// The previous effect is discarded and the field is reassigned below, so only one slash
		// effect exists at a time.
		if (null != m_slashEffect)
		{
			m_slashEffect.Discard();
		}

		m_slash.transform.position =
			new Vector3(
				m_groundIK.AnimatorBodyPosition.x,
				m_groundIK.AnimatorBodyPosition.y,
				m_slash.transform.position.z);

		m_slashAnim.transform.localPosition = Vector3.zero;
		m_slashAnim.ManualReset();

		int index = isCharge ? 0 : combo - 1;
		index += type == Constants.AttributeType.Normal ? 0 : 
				type == Constants.AttributeType.Fire ? 6 :
				type == Constants.AttributeType.Ice ? 13 :
				type == Constants.AttributeType.Thunder ? 20 : 27;
		if(type == Constants.AttributeType.Ice && isCharge)
		{
			index = 19;
		}
		// The effect is shifted one unit toward the side the in-game PlayerController faces, as
		// read from getDirNormalize.
		float offsetX = 1.0f;
		if (PlayerController.Instance.getDirNormalize() == -1f)
		{
			offsetX = -1.0f;
		}
		var parent = m_slashAnim.transform;
		// The last argument converts the slash animation's CountSec to frames at
		// Application.targetFrameRate; for example, 0.5 s at 60 gives 30.
		m_slashEffect = EffectManager.Instance.Create(
				1001 + index,
				Vector3.zero,
				parent.rotation,
				parent,
				false,
				(int)(m_slashAnim.CountSec * Application.targetFrameRate)
				);
		//Z座標を 5 ずらして pt・effカメラで描画させる
		m_slashEffect.transform.localPosition = new Vector3(
			m_slashEffect.transform.localPosition.x + offsetX,
			m_slashEffect.transform.localPosition.y,
			m_slashEffect.transform.localPosition.z + 5f
		);
	}

	/// <summary>
	/// Starts the attribute-specific part of a charge demo and returns the AudioManager index of
	/// its sound so ChargeAttack can stop it later; Normal or any type not listed plays nothing and
	/// returns -1.
	/// </summary>
	private int SetChargeAttack(Constants.AttributeType type)
	{
		switch (type)
		{
			case Constants.AttributeType.Ice:

				return PlaySe(ICE_SE);

			case Constants.AttributeType.Fire:

				// Fire sends one horizontal bullet from the model, aimed at enemies and bullets,
				// with the model as owner; it gets TutorialFlag and the camera position and is
				// stored so UpdateChargeAttack ticks it.
				BulletManager.Data data;
				data = new BulletManager.Data();
				data.SetTargetType(BulletManager.TaegetType.Enemy);
				data.AddTargetType (BulletManager.TaegetType.Bullet);
				data.m_actionType = BulletManager.ActionType.Horizontal;
				data.m_ownerId = m_model.GetInstanceID();
				data.m_atk = 1;

				Quaternion quaternion = Quaternion.Euler(0f, 90f, 0f);
				Bullet bullet = BulletManager.Instance.Create(
					9505,
					data,
					m_model.transform.position,
					quaternion);
				if (null != bullet)
				{
					bullet.TutorialFlag = true;
					bullet.TargetCameraPos = m_camera.transform.position;
					m_bulletDatas.Add(bullet);
				}

				return PlaySe(FIRE_SE);

			case Constants.AttributeType.Thunder:

				return PlaySe(THUNDER_SE);

			case Constants.AttributeType.God:
				// God replaces any previous falling sun with a fresh clone of the template,
				// started against this scene's model parent and camera before it is shown.
				if(m_fallSun != null)
				{
					GameObject.Destroy(m_fallSun.gameObject);
					m_fallSun = null;
				}

				FallSun fallSun = GameObject.Instantiate<FallSun>(m_fallSunOriginal);
				fallSun.tutorialStart(m_modelParent, m_camera);
				fallSun.gameObject.SetActive(true);
				m_fallSun = fallSun;
				return PlaySe(GOD_SE);

		}

		return -1;
	}

	// チャージ攻撃で使用するものを動かす
	private void UpdateChargeAttack ()
	{
		// 弾の更新
		for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
		{
			// Entries can be null because ShotSubWeapon adds whatever BulletManager.Create returns
			// without checking.
			if (null != m_bulletDatas[cnt])
			{
				m_bulletDatas[cnt].update();
			}
		}

		// 魂喰の降る攻撃オブジェクト更新
		if(null != m_fallSun)
		{
			// An update result of true means the sun has finished, so it is destroyed here;
			// ResetChargeAttack does the same early when the page changes.
			if(m_fallSun.update())
			{
				GameObject.Destroy(m_fallSun.gameObject);
				m_fallSun = null;
			}
		}
	}

	/// <summary>
	/// Called from SetOtherView and OnDestroy so a falling sun does not outlive its page or the
	/// scene.
	/// </summary>
	private void ResetChargeAttack ()
	{
		// 魂喰の降る攻撃オブジェクトの削除
		if(m_fallSun != null)
		{
			GameObject.Destroy(m_fallSun.gameObject);
			m_fallSun = null;
		}
	}

	// 通常攻撃
	private IEnumerator Attack(Constants.AttributeType type, Action exitCallback)
	{
		
		// WeaponType also sets the aura ID and ShotSubWeapon's bullet branch in later demos, so
		// this value persists beyond the combo.
		m_weaponState.WeaponType = type;

		// Each hit turns on its animator bool, spawns the matching combo slash and plays the
		// attack sound, 0.3 s apart. Normal, Fire, Ice and Thunder get two hits and God gets a
		// third, so one run lasts 1.6 s, or 1.9 s for God, counting the final 1 s pause.
		ChangeAnim("Attack" + 1, true);
		SetSlash(type, 1);
		PlaySe(ATTACK_SE);

		yield return new WaitForSeconds(0.3f);

		ChangeAnim("Attack" + 1, false);
		ChangeAnim("Attack" + 2, true);
		SetSlash(type, 2);
		PlaySe(ATTACK_SE);

		yield return new WaitForSeconds(0.3f);

		// 三段目
		if(m_weaponState.WeaponType == Constants.AttributeType.God)
		{
			ChangeAnim("Attack" + 2, false);
			ChangeAnim("Attack" + 3, true);
			SetSlash(type, 3);
			PlaySe(ATTACK_SE);
			yield return new WaitForSeconds(0.3f);
			ChangeAnim("Attack" + 3, false);
		}
		else
		{
			ChangeAnim("Attack" + 2, false);
		}

		yield return new WaitForSeconds(1.0f);

		if (null != exitCallback)
		{
			exitCallback();
		}
	}

	// チャージ攻撃
	private IEnumerator ChargeAttack(Constants.AttributeType type, Action exitCallback)
	{
		// Timeline: swing at 0 s; aura and attribute charge at 0.1 s; swing released at 0.6 s;
		// sound stopped and bullets and aura removed at 3.6 s; callback at 4.6 s.
		ChangeAnim("Attack1", true);
		PlaySe(ATTACK_SE);

		yield return new WaitForSeconds(0.1f);

		// Set before GetAuraEffectId so the aura matches the charged attribute.
		m_weaponState.WeaponType = type;

		m_effectData = EffectManager.Instance.Create(
			m_weaponState.GetAuraEffectId(),
			Vector3.zero,
			Quaternion.identity,
			m_model.transform);

		// Reads the field rather than the type parameter; Update passes m_attributeType, so both
		// hold the same value.
		var se = SetChargeAttack (this.m_attributeType);

		yield return new WaitForSeconds(0.5f);

		ChangeAnim("Attack1", false);

		yield return new WaitForSeconds(3f);

		AudioManager.Instance.StopSe(se);

		// 弾の破棄
		for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
		{
			if (null != m_bulletDatas[cnt])
			{
				m_bulletDatas[cnt].Disappear();
				m_bulletDatas[cnt] = null;
			}
		}

		m_bulletDatas.Clear();

		if (null != m_effectData)
		{
			m_effectData.Discard();
			m_effectData = null;
		}

		yield return new WaitForSeconds(1f);

		if (null != exitCallback)
		{
			exitCallback();
		}

		yield return null;
	}
	
	/// <summary>
	/// Shows a sub-weapon throw: displays the right weapon models, waits 1 s, adds the aura, holds
	/// the ready pose for 0.9 s, then plays the attack and polls each frame until it reaches
	/// shotWait frames before hiding the thrown item and calling ShotSubWeapon. It ends with 1 s of
	/// flight, cleanup and an animator reset. The aura and ShotSubWeapon read
	/// m_weaponState.WeaponType, which this coroutine does not set; it keeps the value from the
	/// last Attack or ChargeAttack.
	/// </summary>
	private IEnumerator SubWeaponAction(Constants.SubWeaponType type, Action exitCallback)
	{
		// 使用するアニメーション名の指定
		string stateNameWait = string.Empty;
		string stateNameAttack = string.Empty;
		int shotWait = 0;
		// Bow: bow and arrows are shown and the shot fires on the first attack frame. Spear: only
		// the spear is shown and the shot fires from frame 3.
		if (Constants.SubWeaponType.WodBow == type)
		{
			SetWeaponActive(false, true, true, false);
			shotWait = 0;
			stateNameWait = "BowReady";
			stateNameAttack = "BowAttack";
		}
		else if (Constants.SubWeaponType.WodSpear == type)
		{
			SetWeaponActive(false, false, false, true);
			shotWait = 3;
			stateNameWait = "SpearReady";
			stateNameAttack = "SpearAttack";
		}
		else
		{
			// Any other sub-weapon type ends here without calling exitCallback, so m_playCoroutine
			// stays true.
			yield break;
		}

		// 状態初期化
		yield return new WaitForSeconds(1f);

		// 色オーラ表示
		m_effectData = EffectManager.Instance.Create(
			m_weaponState.GetAuraEffectId(),
			Vector3.zero,
			Quaternion.identity,
			m_model.transform);

		// 構え
		ChangeAnim(stateNameWait, true);

		yield return new WaitForSeconds(0.9f);

		// 攻撃
		ChangeAnim(stateNameAttack, true);

		// Polls until the animator has actually entered the attack state, which can happen on a
		// frame after the bool is set.
		bool isWait = false;
		while (!isWait)
		{
			var stateType = m_humanAnim.GetCurrentAnimatorStateInfo(0);
			if (stateType.IsName(stateNameAttack))
			{
				// 矢を射る
				var clips = m_humanAnim.GetCurrentAnimatorClipInfo(0);
				// Frame estimate as written: normalizedTime × number of playing clips × clip frame
				// rate. For example, 0.1 × 1 × 30 = 3, which meets the spear's shotWait of 3.
				int currentFrame = (int)(stateType.normalizedTime * clips.Length * (clips[0].clip.frameRate));
				if (shotWait <= currentFrame)
				{
					isWait = true;

					if (Constants.SubWeaponType.WodBow == type)
					{
						SetWeaponActive(false, true, false, false);
					}
					else if (Constants.SubWeaponType.WodSpear == type)
					{
						SetWeaponActive(false, false, false, false);
					}
					
					ShotSubWeapon(type);
				}
			}

			yield return null;
		}

		// 状態終了
		yield return new WaitForSeconds(1f);

		// 弾の破棄
		for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
		{
			if (null != m_bulletDatas[cnt])
			{
				m_bulletDatas[cnt].Disappear();
				m_bulletDatas[cnt] = null;
			}
		}

		m_bulletDatas.Clear();

		if (null != m_effectData)
		{
			m_effectData.Discard();
			m_effectData = null;
		}

		// アニメーション初期化
		ChangeAnim(stateNameWait, false);
		ChangeAnim(stateNameAttack, false);

		if (null != exitCallback)
		{
			exitCallback();
		}

		yield return null;
	}

	/// <summary>
	/// Applies the page's model offset one frame later, after SetOtherView has zeroed the position
	/// in the same call that started this. It is not stored in m_coroutine, so the A-button
	/// StopCoroutine does not affect it.
	/// </summary>
	private IEnumerator UpdatePosition(Vector3 pos)
	{
		yield return null;
		m_model.transform.localPosition = pos;
	}

	/// <summary>
	/// Turning a bool on first clears every bool turned on earlier through here, so at most one
	/// tracked animator bool stays true; turning one off clears only that bool. Example: turning
	/// Attack2 on clears Attack1 before setting Attack2.
	/// </summary>
	private void ChangeAnim(string name, bool flag)
	{
		if (true == flag)
		{
			ResetHash();
			AddResetHash(name);
		}

		m_humanAnim.SetBool(name, flag);
	}
	
	/// <summary>
	/// Resets the view for the new page (animator bools, falling sun, model position, slash effect,
	/// running demo, all four images, outline and weapon colour), then sets images, animation,
	/// camera and the m_useAttack demo for the tutorial type and page. Sprite lookups index
	/// serialized arrays with save data, so the array sizes must cover the sex and colour ranges.
	/// </summary>
	private void SetOtherView(int page)
	{
		ResetHash();
		ResetChargeAttack();

		m_model.transform.localPosition = Vector3.zero;

		if (null != m_slashEffect)
		{
			m_slashEffect.Discard();
			m_slashEffect = null;
		}

		if (true == m_playCoroutine)
		{
			if (null != m_coroutine)
			{
				StopCoroutine(m_coroutine);
			}

			m_coroutine = null;
			m_playCoroutine = false;
		}

		var type = m_tutorialType;

		m_modelImage.gameObject.SetActive(false);
		m_fullImage.gameObject.SetActive(false);
		m_halfImage.gameObject.SetActive(false);
		m_iconImage.gameObject.SetActive(false);
		m_outLineColorControl.resetColor();
		m_weaponColorControl.resetColor();

		// Colour type minus one indexes the per-colour Result sprites; with colour type 2, Result
		// pages 1 and 3 use entries 1 and 5, and Result2 uses 8.
		int index = SaveData.m_playSaveData.m_colorType - 1;

		switch (type)
		{
			case Constants.TutorialType.BasicAction1:
				m_modelImage.gameObject.SetActive(true);

				switch (page)
				{
					case 1: ChangeAnim("Wake", true); break;
					case 2: ChangeAnim("Dash", true); break;
					case 3: ChangeAnim("Jump", true); break;

				}


				SetWeaponActive(false, false, false, false);

				break;
			case Constants.TutorialType.BasicAction2:
				m_modelImage.gameObject.SetActive(true);
				m_useAttack = 1;
				m_attributeType = Constants.AttributeType.Normal;

				break;
			case Constants.TutorialType.BasicAction3:
				m_halfImage.gameObject.SetActive(false);
				m_iconImage.gameObject.SetActive(false);
				m_fullImage.gameObject.SetActive(true);
				if (1 == SaveData.m_playSaveData.m_sex)
				{
					// Sex 1 selects the woman set and any other value the man set, indexed by
					// colour type minus one.
					m_fullImage.sprite = m_weaponSprite_woman[SaveData.m_playSaveData.m_colorType - 1];
				}
				else
				{
					m_fullImage.sprite = m_weaponSprite_man[SaveData.m_playSaveData.m_colorType - 1];
				}

				break;

			case Constants.TutorialType.Treasure:



				break;




			case Constants.TutorialType.IceAction:
				m_modelImage.gameObject.SetActive(true);

				m_attributeType = Constants.AttributeType.Ice;
				// Weapon colours are indexed by the attribute's enum value minus one.
				m_weaponColorControl.setColor(5, m_weaponColor[(int)m_attributeType - 1]);

				if (1 == page)
				{
					m_iconImage.gameObject.SetActive(true);
					m_iconImage.sprite = m_icons[4];
					m_useAttack = 1;
				}
				else if (2 == page)
				{
					// Page 2 shifts the model left, raises the camera to y 1.8 and zooms out to
					// size 2.5 for the bow demo; the camera settings stay for any later page of
					// this instance.
					StartCoroutine(UpdatePosition(new Vector3(-4f, 0f, 0f)));
					m_camera.transform.localPosition = new Vector3(
						m_camera.transform.localPosition.x,
						1.8f,
						m_camera.transform.localPosition.z);
					m_cameraSize = 2.5f;
					m_useAttack = 3;
				}

				AddAttributeEffect(Constants.AttributeType.Ice);

				break;
			case Constants.TutorialType.FireAction:
				m_modelImage.gameObject.SetActive(true);
				m_attributeType = Constants.AttributeType.Fire;
				m_weaponColorControl.setColor(5, m_weaponColor[(int)m_attributeType - 1]);

				AddAttributeEffect(Constants.AttributeType.Fire);

				if (1 == page)
				{
					m_iconImage.gameObject.SetActive(true);
					m_iconImage.sprite = m_icons[5];
					m_useAttack = 1;
				}
				else if (2 == page)
				{
					// Page 2 puts the model at x −1 for the fire charge demo, with the same camera
					// raise and zoom.
					StartCoroutine(UpdatePosition(new Vector3(-1f, 0f, 0f)));
					m_camera.transform.localPosition = new Vector3(
						m_camera.transform.localPosition.x,
						1.8f,
						m_camera.transform.localPosition.z);
					m_cameraSize = 2.5f;
					m_useAttack = 2;
				}

				break;
			case Constants.TutorialType.ThunderAction:
				m_modelImage.gameObject.SetActive(true);
				m_attributeType = Constants.AttributeType.Thunder;
				m_weaponColorControl.setColor(5, m_weaponColor[(int)m_attributeType - 1]);

				AddAttributeEffect(Constants.AttributeType.Thunder);

				if (1 == page)
				{
					m_iconImage.gameObject.SetActive(true);
					m_iconImage.sprite = m_icons[6];
					m_useAttack = 1;
				}
				else if (2 == page)
				{
					// Page 2 moves the model to x −3 and runs the spear demo without changing the
					// camera.
					StartCoroutine(UpdatePosition(new Vector3(-3f, 0f, 0f)));
					m_useAttack = 4;
				}
				break;
			case Constants.TutorialType.GodAction:
				m_modelImage.gameObject.SetActive(true);
				m_attributeType = Constants.AttributeType.God;
				m_weaponColorControl.setColor(5, m_weaponColor[(int)m_attributeType - 1]);

				AddAttributeEffect(Constants.AttributeType.God);

				if (1 == page)
				{
					m_iconImage.gameObject.SetActive(true);
					m_iconImage.sprite = m_icons[7];
					m_useAttack = 1;
				}
				else if (2 == page)
				{
					// Page 2 keeps the model at the origin and zooms to 2.5 for the falling-sun
					// charge demo.
					StartCoroutine(UpdatePosition(new Vector3(0, 0f, 0f)));
					m_cameraSize = 2.5f;
					m_useAttack = 2;
				}

				break;
			case Constants.TutorialType.Jump:
				m_modelImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(true);
				m_iconImage.sprite = m_icons[0];
				ChangeAnim("Jump", true);
				break;
			case Constants.TutorialType.Cat:
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(true);
				m_iconImage.sprite = m_icons[2];
				m_halfImage.sprite = m_catSprite;
				break;
			case Constants.TutorialType.Cliff:
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(true);
				m_iconImage.sprite = m_icons[1];

				// Arm and eye sprites are stored three colours per sex: index = (sex − 1) × 3 +
				// (colour − 1), so sex 2 with colour 3 reads entry 5.
				int sex = SaveData.m_playSaveData.m_sex - 1;
				int color = SaveData.m_playSaveData.m_colorType - 1;
				m_halfImage.sprite = m_armSprite[(sex * 3) + color];
				break;
			case Constants.TutorialType.GodEye:
				
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(true);
				m_iconImage.sprite = m_icons[3];

				sex = SaveData.m_playSaveData.m_sex - 1;
				color = SaveData.m_playSaveData.m_colorType - 1;
				m_halfImage.sprite = m_eyeSprite[(sex * 3) + color];
				break;
			case Constants.TutorialType.MuralBreak:
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(false);
				m_fullImage.gameObject.SetActive(false);
				// Pages 1 to 4 map to break sprites 0 to 3; any other page keeps the previous
				// sprite.
				if (1 == page)
				{
					m_halfImage.sprite = m_breakSprite[0];
				}
				else if (2 == page)
				{
					m_halfImage.sprite = m_breakSprite[1];
				}
				else if (3 == page)
				{
					m_halfImage.sprite = m_breakSprite[2];
				}
				else if (4 == page)
				{
					m_halfImage.sprite = m_breakSprite[3];
				}
				break;
			case Constants.TutorialType.MuralRepair:
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(false);
				m_fullImage.gameObject.SetActive(false);
				if (1 == page)
				{
					m_halfImage.sprite = m_repairSprite[0];
				}
				else if (2 == page)
				{
					// Page 2 swaps the half image for the full one, and page 3 swaps back.
					m_halfImage.gameObject.SetActive(false);
					m_fullImage.gameObject.SetActive(true);
					m_fullImage.sprite = m_repairSprite[1];
				}
				else if (3 == page)
				{
					m_halfImage.gameObject.SetActive(true);
					m_fullImage.gameObject.SetActive(false);
					m_halfImage.sprite = m_repairSprite[2];
				}
				break;

			case Constants.TutorialType.Result:
				
				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(false);
				m_fullImage.gameObject.SetActive(false);
				// Result sprites for each sex: entries 0–2 by colour for page 1, entry 3 for page
				// 2, 4–6 by colour for page 3; Result2 page 1 uses 7–9.
				if (1 == page)
				{
					if(1 == SaveData.m_playSaveData.m_sex)
					{
						m_halfImage.sprite = m_resultSprite_woman[index];
					}
					else
					{
						m_halfImage.sprite = m_resultSprite_man[index];
					}
				}
				else if (2 == page)
				{
					m_halfImage.gameObject.SetActive(false);
					m_fullImage.gameObject.SetActive(true);
					if (1 == SaveData.m_playSaveData.m_sex)
					{
						m_fullImage.sprite = m_resultSprite_woman[3];
					}
					else
					{
						m_fullImage.sprite = m_resultSprite_man[3];
					}
				}
				else if (3 == page)
				{
					m_halfImage.gameObject.SetActive(true);
					m_fullImage.gameObject.SetActive(false);
					if (1 == SaveData.m_playSaveData.m_sex)
					{
						m_halfImage.sprite = m_resultSprite_woman[4 + index];
					}
					else
					{
						m_halfImage.sprite = m_resultSprite_man[4 + index];
					}
				}
				break;

			case Constants.TutorialType.Result2:

				m_halfImage.gameObject.SetActive(true);
				m_iconImage.gameObject.SetActive(false);
				m_fullImage.gameObject.SetActive(false);
				if (1 == page)
				{
					if (1 == SaveData.m_playSaveData.m_sex)
					{
						m_halfImage.sprite = m_resultSprite_woman[7 + index];
					}
					else
					{
						m_halfImage.sprite = m_resultSprite_man[7 + index];
					}
				}
				break;
		}
	}

	/// <summary>
	/// Attaches the effect for Fire, Ice, Thunder or God to the sword centre, replacing any
	/// previous one; for other types it returns before removing the old effect.
	/// </summary>
	private void AddAttributeEffect(Constants.AttributeType type)
	{
		int effectId = 0;

		if (type == Constants.AttributeType.Fire)
		{
			effectId = 1118;
		}
		else if (type == Constants.AttributeType.Ice)
		{
			effectId = 1120;
		}
		else if (type == Constants.AttributeType.Thunder)
		{
			effectId = 1122;
		}
		else if (type == Constants.AttributeType.God)
		{
			effectId = 1124;
		}
		else
		{
			return;
		}

		DeleteAttributeEffect();

		m_typeEffect = EffectManager.Instance.Create(
			effectId,
			Vector3.zero,
			Quaternion.identity,
			m_swordCentor.transform,
			true);

		m_typeEffect.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// Also called when the tutorial closes, so the sword effect does not stay on the shared model.
	/// </summary>
	private void DeleteAttributeEffect()
	{
		if (null != m_typeEffect)
		{
			m_typeEffect.Discard();
			m_typeEffect = null;
		}
	}

	/// <summary>
	/// Each model is toggled only if TutorialDataLoad found it; all arrow objects share one flag.
	/// </summary>
	private void SetWeaponActive(bool isSword, bool isBow, bool isArrow, bool isSpear)
	{
		if (null != m_swordObject)
		{
			m_swordObject.SetActive(isSword);
		}
		if (null != m_spearObject)
		{
			m_spearObject.SetActive(isSpear);
		}

		if (null != m_bowObject)
		{
			m_bowObject.SetActive(isBow);
		}
		if (null != m_arrowObject)
		{
			for (int cnt = 0; cnt < m_arrowObject.Length; cnt++)
			{
				m_arrowObject[cnt].SetActive(isArrow);
			}
		}
	}

	/// <summary>
	/// Returns AudioManager's index for the started sound and records it so StopSe can stop it.
	/// </summary>
	private int PlaySe(int seId, bool loop = false)
	{
		int seIdx = AudioManager.Instance.PlaySe(seId, loop);

		m_seList.Add(seIdx);

		return seIdx;
	}

	/// <summary>
	/// Stops every recorded sound and empties the list so the next page starts with none tracked.
	/// </summary>
	private void StopSe()
	{
		for (int cnt = 0; cnt < m_seList.Count; cnt++)
		{
			AudioManager.Instance.StopSe(m_seList[cnt]);
		}

		m_seList.Clear();
	}

	/// <summary>
	/// Names are kept unique so ResetHash touches each bool once.
	/// </summary>
	private void AddResetHash(string name)
	{
		if (!m_resetHashName.Contains(name))
		{
			m_resetHashName.Add(name);
		}
	}

	/// <summary>
	/// The list is not cleared, so later calls keep resetting every bool ever used.
	/// </summary>
	private void ResetHash ()
	{
		for (int cnt = 0; cnt < m_resetHashName.Count; cnt++)
		{
			m_humanAnim.SetBool(m_resetHashName[cnt], false);
		}
	}

	// 弾を射ったりとか回収したりとかの更新を担当
	private void ShotSubWeapon(Constants.SubWeaponType type)
	{
		// Builds the bullet data for each weapon: the bow uses bullet index 1 and a 45° parabola
		// at speed 10 toward an arrow target placed 10 units ahead; the spear uses index 3 and a
		// horizontal flight at speed 20 with the model as owner.
		BulletManager.Data data;
		data = new BulletManager.Data();
		data.SetTargetType(BulletManager.TaegetType.Enemy);

		// 撃つ場所の選択
		Transform shotPos = null;

		// 対象弾IDの設定
		int bulletIndex = 0;

		switch (type)
		{
			case Constants.SubWeaponType.WodBow:
				bulletIndex = 1;
				data.m_actionType = BulletManager.ActionType.Parabola;
				data.m_angle = 45f;
				m_arrowTarget.transform.localPosition = new Vector3(10f, 0f, 0f);
				shotPos = m_subWeaponShotTargetArrow;
				data.m_speed = 10f;

				PlaySe(ICE_SE);
				break;
			case Constants.SubWeaponType.WodSpear:
				bulletIndex = 3;
				data.m_actionType = BulletManager.ActionType.Horizontal;
				data.m_ownerId = m_model.GetInstanceID();
				shotPos = m_subWeaponShotTargetSpear;
				data.m_speed = 20f;

				PlaySe(THUNDER_SE);
				break;
		}

		// The bullet count follows the weapon state, not the sub-weapon: Thunder fires one bullet
		// toward m_arrowTarget, Ice fires three, and any other state fires none.
		if (Constants.AttributeType.Thunder == m_weaponState.WeaponType)
		{
			// 発射
			Bullet bullet = BulletManager.Instance.Create(
				m_subWeaponBulletIDs[bulletIndex],
				data,
				shotPos.transform.position,
				Quaternion.Euler(0f, 90f, 0f),
				m_arrowTarget);
			m_bulletDatas.Add(bullet);
		}
		else if (Constants.AttributeType.Ice == m_weaponState.WeaponType)
		{
			var prevPos = m_arrowTarget.position;
			// Spread example: with the target at x = T, the three shots aim at T − 2, T and T + 2,
			// since the first step subtracts 2 and the later ones add 2.
			for (int cnt = 0; cnt < 3; cnt++)
			{
				prevPos.x = cnt > 0 ? prevPos.x + 2f : prevPos.x - 2f;

				// 発射
				Bullet bullet = BulletManager.Instance.Create(
					m_subWeaponBulletIDs[bulletIndex],
					data,
					shotPos.transform.position,
					Quaternion.Euler(0f, 90f, 0f),
					prevPos);
				m_bulletDatas.Add(bullet);
			}
		}

		// Loops over the whole list, so earlier bullets get the flag and the camera position
		// again.
		for (int cnt = 0; cnt < m_bulletDatas.Count; cnt++)
		{
			if (null != m_bulletDatas[cnt])
			{
				m_bulletDatas[cnt].TutorialFlag = true;
				m_bulletDatas[cnt].TargetCameraPos = m_camera.transform.position;
			}
		}
	}
	

	/// <summary>
	/// Hands the shared model back when the Tutorial scene goes away: reparents and parks it as
	/// TutorialDataLoad did, clears animator bools and the falling sun, hides the images, resets
	/// colours, shows only the sword and turns cloth off again. It refreshes the static m_cloths
	/// from the model, so TutorialDataDelete destroys the current set.
	/// </summary>
	void OnDestroy()
	{
		m_model.transform.SetParent(m_initParent);
		m_model.transform.localPosition = new Vector3(9999f, 9999f, 0f);
		m_model.transform.localScale = new Vector3(0f, 0f, 0f);
		m_model.transform.localRotation = Quaternion.identity;

		ResetHash();
		ResetChargeAttack();

		m_modelImage.gameObject.SetActive(false);
		m_fullImage.gameObject.SetActive(false);
		m_halfImage.gameObject.SetActive(false);
		m_iconImage.gameObject.SetActive(false);
		m_outLineColorControl.resetColor();

		m_weaponColorControl.resetColor();

		SetWeaponActive(true, false, false, false);

		m_cloths = m_model.transform.GetComponentsInChildren<Cloth>();

		if (null != m_cloths && 0 < m_cloths.Length)
		{
			for (int cnt = 0; cnt < m_cloths.Length; cnt++)
			{
				m_cloths[cnt].enabled = false;
			}
		}
	}

	/// <summary>
	/// Prepares a freshly loaded model: hides the ice arrows, the ice bow and the wooden spear
	/// under both name spellings, turns m_PCF_sword on and hides EyeMask. Each lookup is optional;
	/// names not found are skipped.
	/// </summary>
	private static void SubWeaponHide(GameObject obj)
	{
		// 副武器類の非表示
		// 矢x3
		GameObject work_arrow_1 = FindDeep(obj, "m_arrow_ice1");
		if (null != work_arrow_1)
		{
			work_arrow_1.SetActive(false);
		}
		GameObject work_arrow_2 = FindDeep(obj, "m_arrow_ice2");
		if (null != work_arrow_2)
		{
			work_arrow_2.SetActive(false);
		}
		GameObject work_arrow_3 = FindDeep(obj, "m_arrow_ice3");
		if (null != work_arrow_3)
		{
			work_arrow_3.SetActive(false);
		}

		// 弓
		GameObject work_bow = FindDeep(obj, "m_bow_ice");
		if (null != work_bow)
		{
			work_bow.SetActive(false);
		}

		// 槍
		GameObject work_spear = FindDeep(obj, "m_Spear_wood");
		if (null != work_spear)
		{
			work_spear.SetActive(false);
		}
		work_spear = FindDeep(obj, "m_spear_wood");
		if (null != work_spear)
		{
			work_spear.SetActive(false);
		}

		// 剣
		GameObject work_sword = FindDeep(obj, "m_PCF_sword");
		if (null != work_sword)
		{
			work_sword.SetActive(true);
		}

		// 目の穴抜きを非表示
		GameObject work_eyemask = FindDeep(obj, "EyeMask");
		if( null != work_eyemask)
		{
			work_eyemask.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the first object with exactly this name among self and its descendants, in
	/// GetComponentsInChildren order, or null; by default, inactive objects and those under
	/// inactive parents are not searched.
	/// </summary>
	private static GameObject FindDeep(GameObject self, string name, bool includeInactive = false)
	{
		Transform[] children = self.GetComponentsInChildren<Transform>(includeInactive);
		foreach (Transform child in children)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
		}
		return null;
	}
}
