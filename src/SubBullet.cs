using UnityEngine;

/// <summary>
/// 弾本体のアタッチされているオブジェクト
/// </summary>
public class SubBullet : MonoBehaviour
{
	/// <summary>
	/// Forwards enter, stay and exit trigger events alike to the same hit check, so the Bullet has
	/// to handle repeated calls for one contact.
	/// </summary>
	[SerializeField]
	private Bullet m_bullet;

	/// <summary>
	/// コライダーに入ったときのイベント
	/// </summary>
	/// <param name="col">コライダー</param>
	private void OnTriggerEnter2D( Collider2D col )
	{
		m_bullet.CheakTargetHit( col );
	}

	/// <summary>
	/// コライダー内にいるときのイベント
	/// </summary>
	/// <param name="col">Col.</param>
	private void OnTriggerStay2D( Collider2D col )
	{
		m_bullet.CheakTargetHit( col );
	}

	/// <summary>
	/// コライダーから抜けたときのイベント
	/// </summary>
	/// <param name="col">コライダー</param>
	private void OnTriggerExit2D( Collider2D col )
	{
		m_bullet.CheakTargetHit( col );
	}
}
