/*
 * Shows a loading indicator made of a randomly chosen icon, a loading image, a blinking animation
 * and a row of dots that fill in one at a time. StartAnim resets the dot state, shows the images
 * and starts the blink. Update then advances the dots on a fixed interval while active. ExitAnim
 * hides everything and stops the stepping.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarraLix
{
    public class Loading : SingletonMonoBehaviour<Loading>
    {
        [SerializeField]
        private Image               m_icon      = null;
        [SerializeField]
        private Image               m_loading   = null;
        [SerializeField]
        private Image[]             m_dots      = null;
        [SerializeField]
        private Sprite[]            m_sprites   = null;
        [SerializeField]
        private BlinkingAnimation   m_blingAnim = null;
        [SerializeField]
        private float               m_targetSec = 1f;

        /// <summary>
        /// Seconds gathered since the last dot step.
        /// </summary>
        private float               m_addSec = 0f;
        /// <summary>
        /// Number of steps taken in the current cycle, from 0 up to the number of dots.
        /// </summary>
        private byte                m_addCount = 0;
        private bool                m_isActive = false;

        public void StartAnim()
        {
            m_addCount = 0;
            m_addSec = 0f;
            m_isActive = true;
            for( int i = 0; i < m_dots.Length; i++ )
            {
                m_dots[i].enabled = false;
            }
            // The int overload of Random.Range excludes its upper bound, so any entry of m_sprites
            // can be picked, and the array must not be empty.
            m_icon.sprite = m_sprites[Random.Range( 0, m_sprites.Length )];
            m_icon.enabled = true;
            m_loading.enabled = true;
            m_blingAnim.gameObject.SetActive( true );
            m_blingAnim.StartAnim();
        }

        public void ExitAnim()
        {
            m_isActive = false;
            m_icon.enabled = false;
            m_loading.enabled = false;
            m_blingAnim.gameObject.SetActive( false );
            for( int i = 0; i < m_dots.Length; i++ )
            {
                m_dots[i].enabled = false;
            }
        }

        private void Update()
        {
            if( false == m_isActive )
            {
                return;
            }
            // Unscaled time keeps the dots moving even when Time.timeScale is 0.
            m_addSec += Time.unscaledDeltaTime;
            if( m_addSec >= m_targetSec )
            {
                // With 3 dots the steps light dot 0, then dots 0 to 1, then all three, then clear
                // them all, so one cycle takes 4 intervals.
                if( m_addCount >= m_dots.Length )
                {
                    for( int i = 0; i < m_dots.Length; i++ )
                    {
                        m_dots[i].enabled = false;
                    }
                    m_addCount = 0;
                }
                else
                {
                    for( int i = 0; i < m_dots.Length; i++ )
                    {
                        m_dots[i].enabled = ( m_addCount >= i );
                    }
                    m_addCount++;
                }
                // Reset to zero rather than subtracting the interval, so any overshoot past
                // m_targetSec is dropped.
                m_addSec = 0f;
            }
        }
    }
}
