using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI震えクラス。
/// </summary>
public class UIShake : MonoBehaviour
{
	//対象。
	private RectTransform m_transform;

	//初期座標。
	private Vector3 m_initPosition;

	//震えることを確認するフラグ。
	[SerializeField] bool m_isShake = false;

	//震えの力。
	[SerializeField] private float m_shakePower = 10;

	//震えを更新するコルーチン。
	private IEnumerator m_shakeUpdate;

	private void Awake()
	{
		if (m_transform == null)
		{
			m_transform = GetComponent<RectTransform>();
		}
	}

	private void Start()
	{
		//初期座標を振る。
		m_initPosition = m_transform.localPosition;
	}

	private void Update()
	{
		// m_isShake is serialized, so setting it in the inspector shakes with no coroutine and no
		// end.
		if (m_isShake)
		{
			Shake();
		}
	}


	/// <summary>
	/// 震え開始メソッド。
	/// </summary>
	/// <param name="shakeFrame">震えさせるフレーム。</param>
	/// <param name="shakeAfterAction">もし、震え終了後に何かさせたいことがコールバクという形であるのであれば。</param>
	public void ShakeStart(int shakeFrame, Action shakeAfterAction = null)
	{
		//止める。
		ShakeStop();
		
		//コルーチンを格納する。
		m_isShake = true;
		m_shakeUpdate = ShakeUpdate(shakeFrame, shakeAfterAction);

		//震わし開始。
		StartCoroutine(m_shakeUpdate);
	}

	/// <summary>
	/// 震え終了メソッド。
	/// </summary>
	public void ShakeStop()
	{
		//震え終了。
		m_isShake = false;

		//もし、コルーチンが存在していたら終了する。
		if(m_shakeUpdate != null)
		{
			StopCoroutine(m_shakeUpdate);
			//コルーチンを破棄する。
			m_shakeUpdate = null;
		}

		//元の位置に戻しておく。
		m_transform.localPosition = m_initPosition;
	}

	/// <summary>
	/// 震え処理。
	/// </summary>
	private void Shake()
	{	
		//揺れ幅の取る場所を修得する。
		Vector3 setPos = m_initPosition + UnityEngine.Random.insideUnitSphere * m_shakePower;

		//位置を更新する。
		m_transform.localPosition = setPos;
	}

	/// <summary>
	/// 震え更新。
	/// </summary>
	/// <returns>何か帰して欲しいの。</returns>
	private IEnumerator ShakeUpdate(int shakeFrame, Action shakeAfterAction)
	{
		//現在のフレームを取る。
		int nowFrame = Time.frameCount;
		// Duration counts frames, not seconds, so ShakeStart(10) lasts 10 frames at any frame
		// rate.
		while (Time.frameCount - nowFrame < shakeFrame)
		{
			//一回帰す。
			yield return null;
		}

		//もし、震え終了アクションがあれば実行する。
		if (shakeAfterAction != null) { shakeAfterAction(); }

		//震え終了。
		m_isShake = false;
		//元の位置に戻す。
		m_transform.localPosition = m_initPosition;
	}
}
