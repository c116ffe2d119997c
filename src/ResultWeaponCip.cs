/*
 * Plays the chip-gain effect on the result screen. Start hides every chip image and the animator
 * object. StartWeaponAnimation gives each held attribute its own image, slot i for attribute i,
 * strips the player's weapons and plays the "Weapon" state. Active toggles the whole object and
 * plays "Move" plus a pattern number. ForcedEnd hides everything again and swaps in a new
 * controller, so the next run starts from a fresh controller.
 */
using UnityEngine;
using UnityEngine.UI;

// リザルト中のチップ獲得演出
public class ResultWeaponCip : MonoBehaviour
{
	private AnimationController m_controller;

	[SerializeField]
	private Image[] m_weaponCips;
	[SerializeField]
	private Sprite[] m_weaponSprites;
	[SerializeField]
	private Animator m_animator;

	void Start()
	{
		for (int i = 0; i < m_weaponCips.Length; ++i)
		{
			m_weaponCips[i].gameObject.SetActive(false);
		}
		m_controller = new AnimationController(m_animator);
		m_animator.gameObject.SetActive(false);
	}

	public void Active( bool active, int pattern )
	{
		GameParameter.activeCheckGameObject( gameObject, active);
		if (active)
		{
			if (m_controller == null)
			{
				m_controller = new AnimationController(m_animator);
			}
			// For example, pattern 2 plays the state "Move2".
			m_controller.SetState("Move" + pattern);
		}
	}

	public void StartWeaponAnimation( Constants.AttributeType[] haveAttributeType )
	{
		if (haveAttributeType == null || haveAttributeType.Length < 0)
		{
			return;
		}

		// haveAttributeType must be no longer than m_weaponCips, since slot i is indexed directly.
		for (int i = 0; i < haveAttributeType.Length; ++i )
		{
			// The sprite order is Normal, Ice, Fire, Thunder, God; any other attribute leaves the
			// image with a null sprite.
			Sprite sprite = null;
			if (haveAttributeType[i] == Constants.AttributeType.Normal)
			{
				sprite = m_weaponSprites[0];
			}
			if (haveAttributeType[i] == Constants.AttributeType.Ice)
			{
				sprite = m_weaponSprites[1];
			}
			if (haveAttributeType[i] == Constants.AttributeType.Fire)
			{
				sprite = m_weaponSprites[2];
			}
			if (haveAttributeType[i] == Constants.AttributeType.Thunder)
			{
				sprite = m_weaponSprites[3];
			}
			if (haveAttributeType[i] == Constants.AttributeType.God)
			{
				sprite = m_weaponSprites[4];
			}

			m_weaponCips[i].sprite = sprite;
			m_weaponCips[i].gameObject.SetActive(true);
		}

		PlayerController.Instance.AllRemoveWeapon();
		m_animator.gameObject.SetActive(true);
		m_controller.SetState("Weapon");
	}

	// シーン遷移するならこっち
	public void ForcedEnd( )
	{
		for (int i = 0; i < m_weaponCips.Length; ++i)
		{
			m_weaponCips[i].gameObject.SetActive(false);
		}
		if (m_controller != null)
		{
			m_controller.Stop();
		}
		// The stopped controller is replaced rather than reused.
		m_controller = new AnimationController(m_animator);
		m_animator.gameObject.SetActive(false);
	}
}
