/*
 * Builds a trailing after-image effect by cycling a camera through a pool of render-texture
 * elements. One element at a time receives the camera's output, while the other elements are shown
 * as fading copies left at this object's position. Each time the change counter expires, the
 * capturing element becomes a copy and the next element takes over the capture. enable, the public
 * update once per frame, and disable drive the cycle. After disable, update keeps fading the
 * remaining copies until checkAlphaEnd switches off the whole parent.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 残像クラス
/// </summary>
public class AfterImage : MonoBehaviour
{
	/// <summary>
	/// One pooled slot: the camera renders into its texture while it is current, and its images
	/// show that texture once it becomes an after-image; m_alphaDuration is the fade progress, from
	/// 0 up to ALPHA_DURATION_MAX.
	/// </summary>
	[System.Serializable]
	private class Element
	{
		[SerializeField]
		public RenderTexture m_renderTexture;
		[SerializeField]
		public Canvas m_canvas;
		[SerializeField]
		public RawImage m_image;
		[SerializeField]
		public RawImage m_addtiveImage;
		[HideInInspector]
		public float m_alphaDuration;
	}

	[SerializeField]
	private Camera m_targetCamera;
	[SerializeField]
	private GameObject m_canvasParent;
	[SerializeField]
	private Element[] m_elements;
	/// <summary>
	/// Element that the camera currently renders into; updateAfterImageAlpha skips it and
	/// updateFlash drives its colors instead.
	/// </summary>
	private int m_elementIndex = 0;
	[SerializeField]
	private Counter m_changeCounter;
	[SerializeField]
	[Range(0.0f,1.0f)]
	private float m_alphaMax;
	[SerializeField]
	[Range(0.0f,1.0f)]
	private float m_alphaMin;
	/// <summary>
	/// Fade step added each update, derived in Awake so that a copy's fade lasts exactly one trip
	/// through the other elements.
	/// </summary>
	private float m_alphaDurationAddValue;
	/// <summary>
	/// The fade uses sin(duration * PI), so stopping at 0.5 ends exactly at the peak, where the
	/// alpha reaches m_alphaMin.
	/// </summary>
	private const float ALPHA_DURATION_MAX = 0.5f;
	/// <summary>
	/// Set once every active copy has finished fading; while the camera is off, update stops fading
	/// when this is true.
	/// </summary>
	private bool m_isAlphaEnd;
	[SerializeField]
	private Color m_imageColor;
	[SerializeField]
	private Color m_addtiveImageColor;
	[SerializeField]
	private float m_flashPosZ;
	[SerializeField]
	private Counter m_flashCounter;
	[SerializeField]
	[Range(0.0f,1.0f)]
	private float m_flashAlphaMax;
	/// <summary>
	/// Flash phase in the range 0 to 1, advanced once per update.
	/// </summary>
	private float m_flashAlphaDuration = 0.0f;
	private float m_flashAlphaDurationAddValue;


	private void Awake()
	{
		// Example: CountNum 10 with 4 elements gives 1/(10*3*2) = 1/60, so a copy reaches 0.5
		// after 30 updates, which is three change periods, just as the next capture would
		// overwrite it.
		this.m_alphaDurationAddValue = 1.0f / (m_changeCounter.CountNum * (m_elements.Length - 1) * 2.0f);
		this.m_flashAlphaDurationAddValue = 1.0f / m_flashCounter.CountNum;
	}

	/// <summary>
	/// 有効化
	/// </summary>
	public void enable()
	{
		// Returns early if the camera is already running, so repeated enable calls do not restart
		// the counters or the elements in the middle of the effect.
		if( this.m_targetCamera.enabled ) return;

		this.m_targetCamera.enabled = true;
		GameParameter.activeCheckGameObject( this.m_canvasParent, true );
		m_changeCounter.reset();
		m_flashCounter.reset();
		this.m_flashAlphaDuration = 0.0f;
		this.initElement();
	}

	/// <summary>
	/// 無効化
	/// </summary>
	public void disable()
	{
		this.m_targetCamera.enabled = false;
		// The capturing canvas is hidden before the check, so checkAlphaEnd does not wait on its
		// fade, which never advances.
		GameParameter.activeCheckGameObject( this.m_elements[this.m_elementIndex].m_canvas.gameObject, false );
		this.m_isAlphaEnd = this.checkAlphaEnd();
	}

	/// <summary>
	/// 使用しているシェーダーを一通り確認
	/// </summary>
	public void applyShaderCheck()
	{
		GarraLix.AB.AssetBundleManager.FindCanvasShader( this.m_canvasParent );
		this.disableCanvasAll();
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	public void update()
	{
		// While the camera is off, only the fading continues; no new copies are made and no flash
		// runs.
		if( this.m_targetCamera.enabled ) {
			this.countCheck();
			this.updateAfterImageAlpha();
			this.updateFlash();
		} else {
			if( this.m_isAlphaEnd == false) {
				this.updateAfterImageAlpha();
				this.m_isAlphaEnd = this.checkAlphaEnd();
			}
		}
	}

	private void countCheck()
	{
		// On expiry, the counter is reset before the capture is handed over, so the next period
		// starts counting at once.
		if( m_changeCounter.update() ) {
			m_changeCounter.reset();
			this.nextElement();
		}

		if( m_flashCounter.update() ) {
			m_flashCounter.reset();
		}
	}

	private void initElement()
	{
		this.disableCanvasAll();
		this.setElement( 0 );
	}

	private void disableCanvasAll()
	{
		for( int i = 0; i < this.m_elements.Length; i++ )
		{
			GameParameter.activeCheckGameObject( this.m_elements[i].m_canvas.gameObject, false );
		}
	}

	/// <summary>
	/// Turns the current element into an after-image and then moves the capture to the next index;
	/// the order matters because setElement overwrites m_elementIndex, which setAfterImageElement
	/// reads.
	/// </summary>
	private void nextElement()
	{
		//前のエレメントを残像用に変更
		this.setAfterImageElement();
		//次のエレメントを保存用に設定
		this.setElement( GameParameter.wrap( m_elementIndex + 1, 0, this.m_elements.Length ) );
	}

	/// <summary>
	/// 残像用にエレメントを設定
	/// </summary>
	private void setAfterImageElement()
	{
		// The element leaves the camera and is parked under m_canvasParent at this object's x and
		// y but at the parent's z, so the copy stays where the object was.
		Element setElement = this.m_elements[this.m_elementIndex];

		GameParameter.activeCheckGameObject( setElement.m_canvas.gameObject, true );
		setElement.m_canvas.transform.SetParent( this.m_canvasParent.transform );
		setElement.m_canvas.transform.position = new Vector3( this.transform.position.x, this.transform.position.y, this.m_canvasParent.transform.position.z );

		GameParameter.activeCheckGameObject( setElement.m_image.gameObject, true );
		setElement.m_image.color = new Color( this.m_imageColor.r, this.m_imageColor.g, this.m_imageColor.b, this.m_alphaMax );
		setElement.m_addtiveImage.color = new Color( this.m_addtiveImageColor.r, this.m_addtiveImageColor.g, this.m_addtiveImageColor.b, this.m_alphaMax );
		// Resets the fade so this copy starts again at m_alphaMax.
		setElement.m_alphaDuration = 0.0f;
	}

	/// <summary>
	/// カメラ用にエレメントを設定
	/// </summary>
	/// <param name="index">Index.</param>
	private void setElement( int index )
	{
		this.m_elementIndex = index;
		Element setElement = this.m_elements[this.m_elementIndex];

		// From now on the camera's output lands in this element's texture.
		this.m_targetCamera.targetTexture = setElement.m_renderTexture;

		GameParameter.activeCheckGameObject( setElement.m_canvas.gameObject, true );
		setElement.m_canvas.transform.SetParent( m_targetCamera.transform );
		setElement.m_canvas.transform.position = new Vector3( this.m_targetCamera.transform.position.x, this.m_targetCamera.transform.position.y, this.m_flashPosZ );

		// The capture element's image is deactivated, so the texture being written is not shown as
		// a copy.
		GameParameter.activeCheckGameObject( setElement.m_image.gameObject, false );
	}

	/// <summary>
	/// 透過値調整が最後まで行われたかどうか
	/// </summary>
	/// <returns><c>true</c>, if alpha end was checked, <c>false</c> otherwise.</returns>
	private bool checkAlphaEnd()
	{
		for( int i = 0; i < this.m_elements.Length; i++ )
		{
			// An inactive canvas counts as finished. A single active copy below 0.5 keeps the
			// effect running.
			if( this.m_elements[i].m_canvas.gameObject.activeSelf && this.m_elements[i].m_alphaDuration < ALPHA_DURATION_MAX )
			{
				return false;
			}
		}

		// Side effect: once every copy has finished, the whole canvas parent is deactivated.
		GameParameter.activeCheckGameObject( this.m_canvasParent, false );

		return true;
	}

	/// <summary>
	/// 残像透過値の更新
	/// </summary>
	private void updateAfterImageAlpha()
	{
		for( int i = 0; i < this.m_elements.Length; i++ )
		{
			if( i == this.m_elementIndex ) continue;

			// The value is clamped, so a finished copy stays at 0.5 and keeps m_alphaMin instead
			// of fading back in.
			this.m_elements[i].m_alphaDuration = Mathf.Clamp( this.m_elements[i].m_alphaDuration + this.m_alphaDurationAddValue, 0.0f, ALPHA_DURATION_MAX );
			// Example: with max 0.8, min 0.2 and duration 0.25, sin gives 0.707, so the alpha is
			// 0.8 - 0.707*0.6, about 0.38.
			float alpha = Mathf.Lerp( this.m_alphaMax, this.m_alphaMin, Mathf.Sin( this.m_elements[i].m_alphaDuration * Mathf.PI ) );
			this.m_elements[i].m_image.color = new Color( this.m_imageColor.r, this.m_imageColor.g, this.m_imageColor.b, alpha );
			this.m_elements[i].m_addtiveImage.color = new Color( this.m_addtiveImageColor.r, this.m_addtiveImageColor.g, this.m_addtiveImageColor.b, alpha );
		}
	}

	/// <summary>
	/// 閃光演出
	/// </summary>
	private void updateFlash()
	{
		Element element = this.m_elements[this.m_elementIndex];

		// The step is 1/CountNum of the flash counter, so the phase covers 0 to 1 in CountNum
		// updates.
		this.m_flashAlphaDuration = GameParameter.wrap( this.m_flashAlphaDuration + this.m_flashAlphaDurationAddValue, 0.0f, 1.0f );
		// sin(phase * PI) rises from 0 to 1 at phase 0.5 and falls back, so the capture element
		// pulses from 0 to m_alphaMax and back to 0.
		float alpha = Mathf.Lerp( 0.0f, this.m_alphaMax, Mathf.Sin( this.m_flashAlphaDuration * Mathf.PI ) );
		element.m_image.color = new Color( this.m_imageColor.r, this.m_imageColor.g, this.m_imageColor.b, alpha );
		element.m_addtiveImage.color = new Color( this.m_addtiveImageColor.r, this.m_addtiveImageColor.g, this.m_addtiveImageColor.b, alpha );
	}
}
