/*
 * Turns a fixed set of 2D colliders on and off as a group or one at a time. It also keeps a
 * per-collider record of the enabled state it last set. Init must run before ChangeCollider,
 * ActiveColliderOne, ChangeColliderOne or UndoColision, because the record array is allocated only
 * there. DisableColision switches colliders off without touching the record, so a later
 * UndoColision can restore the state from before.
 */
using UnityEngine;
using System.Linq;

//種類が違うがサブウエポンが同時に同じ箇所に出現しないのでまとめて管理する
public class ColliderControl : MonoBehaviour {

    [SerializeField]
    //コライダー管理オブジェクトー番号
    private Collider2D[] m_Collider;

	private bool[] m_enableCollistions;

    public int GetColliderNum
    {
        get
        {
            return m_Collider.Length;
        }
    }

	public void Init(){
		if (m_Collider!=null && 0<m_Collider.Length){
			// Every record entry starts as true, matching a collider set that begins fully
			// enabled.
			m_enableCollistions = Enumerable.Repeat (true, m_Collider.Length).ToArray ();
		}
	}

	public void ChangeCollider(bool active){
		if (m_Collider.Length <= 0){
			return;
		}
		for (int i=0;i<m_Collider.Length;++i){
            m_Collider[i].enabled=active;
			m_enableCollistions [i] = active;
		}
	}

	/// <summary>
	/// 一つだけ残して消す　もしも-1なら全消
	/// </summary>
	/// <param name="num">最後に残すインデックス(0はじまり).</param>
	public void ActiveColliderOne(int num){
		if (m_Collider.Length <= 0){
			return;
		}
		bool active = false;
		// Exactly the index equal to num stays on; a num outside the range (for example -1)
		// matches no index and turns every collider off.
		for( int i=0 ;i<m_Collider.Length;++i){
			active=( num == i );
			m_enableCollistions [i] = active;
			m_Collider [i].enabled = active;
		}

	}

	public void ChangeColliderOne(int num, bool active){
        if (m_Collider.Length <= 0){
			return;
		}
		// Out-of-range indices are ignored rather than throwing.
		if (num < 0 || m_Collider.Length <= num){
			return;
		}
		m_enableCollistions [num] = active;
		m_Collider [num].enabled = active;

	}
    //ノーマル攻撃をしたとき衝突を発生させないようにする
    /// <summary>
    /// すべて
    /// </summary>
	public void DisableColision(){
		if (m_Collider.Length <= 0){
			return;
		}
		// The record is left untouched here, so UndoColision can bring back the pre-disable state.
		for( int i=0 ;i<m_Collider.Length;++i){
            if (!m_Collider[i].enabled){
                continue;
            }

            m_Collider[i].enabled = false;
		}

	}

	public void UndoColision(){
		if (m_Collider.Length <= 0){
			return;
		}
		for( int i=0 ;i<m_Collider.Length;++i){
			// Restores from the record, which only Init, ChangeCollider, ActiveColliderOne and
			// ChangeColliderOne write.
			m_Collider [i].enabled = m_enableCollistions [i];
		}

	}

}
