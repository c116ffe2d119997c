/*
 * Wraps an AnimationController built around this object's Animator and exposes a scale state and a
 * shake bool. Init must run before the other methods, because it creates the controller and
 * computes the hashes they use.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// UIアニメーションコントローラーを使用する場合のクラス。
/// </summary>
public class UIAnimation : MonoBehaviour
{
	public AnimationController m_controller;

	//ぶるぶるするやつのハッシュ値。
	private AnimaHash m_hash;
	//これはアニメーションハッシュの構造体。
	private struct AnimaHash
	{
		public int m_shake;
		public int m_scale;
	}

	public void Init()
	{
		if (m_controller == null)
		{
			// The controller is built only when none was assigned in the inspector.
			m_controller = new AnimationController(GetComponent<Animator>());
		}
		//ハッシュ値を代入する。
		m_hash.m_scale = Animator.StringToHash("Scale");
		m_hash.m_shake = Animator.StringToHash("Shake");
	}

	/// <summary>
	/// 増殖アニメーション。
	/// </summary>
	public void ScaleAnima()
	{
		// Selects the state by name, while ShakeAnima uses the stored hash.
		m_controller.SetState("Scale");
	}

	/// <summary>
	/// 震えるアニメーション。
	/// </summary>
	/// <param name="flag"></param>
	public void ShakeAnima(bool flag)
	{
		m_controller.SetBool(m_hash.m_shake, flag);
	}

	/// <summary>
	/// 終了時アニメーション。
	/// </summary>
	public void ShakeScriptAnima()
	{
		StartCoroutine(EndAnima());
	}

	private IEnumerator EndAnima()
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		yield return wait;
	}

}
