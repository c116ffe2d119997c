/*
 * Tread plate that counts its riders. Each trigger collider with an attached Rigidbody2D and a tag
 * other than DamageArea adds 1 to Weight on entry and takes 1 away on exit. The door calls update
 * every frame so that riders whose colliders have been disabled are dropped from the count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドア用の足場
/// </summary>
public class GravitySensorDoorTreadpot: MonoBehaviour
{
	public float Weight 
	{
		get
		{
			return m_weight;
		}
		set
		{
			// Assigning a value also empties both rider lists, so the count and the lists restart
			// together.
			m_weight							= value;
			m_probablyBaggages.Clear();
			m_actuallyBaggages.Clear();
		}
	}

	private float										m_weight;								
	private bool										m_checkActually;						

	private List<Rigidbody2D>							m_actuallyBaggages	= new List<Rigidbody2D>();		
	private List<Collider2D>							m_probablyBaggages	= new List<Collider2D>();		

	private void OnTriggerEnter2D( Collider2D collision )
	{
		if( isBaggage( collision ) == true )
		{
			m_checkActually	= true;
			if( GameParameter.addCollectionCheck( m_probablyBaggages, collision ) )
			{
				changeWeight( true );
			}
		}
	}
	private void OnTriggerExit2D( Collider2D collision )
	{
		// Exits are ignored while gimmicks are stopped, so a rider that leaves during that time
		// stays counted.
		if( SingletonMonoBehaviour<GimmickManager>.Instance.IsStop == true )
		{
			return;
		}
		if( isBaggage( collision ) == true )
		{
			if( GameParameter.removeCollectionCheck( m_probablyBaggages, collision ) )
			{
				changeWeight( false );
			}
		}
	}

	public void update()
	{
		removeCheckBaggagesNotExit( false );
	}

	/// <summary>
	/// 存在しない荷物を外す
	/// </summary>
	/// <param name="force">強制フラグ</param>
	public void	removeCheckBaggagesNotExit( bool force )
	{
		m_checkActually							= false;

		List<Collider2D>	list	= new List<Collider2D>();

		// Disabled colliders are collected first and removed afterwards, so the list is not
		// changed while it is being walked; each removal takes 1 off the weight.
		for( int i = 0; i < m_probablyBaggages.Count; ++i )
		{
			if( m_probablyBaggages[i].enabled == false )
			{
				list.Add( m_probablyBaggages[i] );
			}
		}

		for( int i = 0; i < list.Count; ++i )
		{
			m_probablyBaggages.Remove( list[i] );
			changeWeight( false );
		}
		m_actuallyBaggages.Clear();
	}

	private bool isBaggage( Collider2D collision )
	{
		return collision.attachedRigidbody != null
			&& collision.tag != "DamageArea";
	}

	private void changeWeight( bool isAdd )
	{
		m_weight							+= isAdd ? 1 : -1;
	}
}
