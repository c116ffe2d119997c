/*
 * Animates a SpriteRenderer's size: awake captures the current size as the base, and each update
 * writes the base plus the curve offset; z is dropped when the value is converted to the
 * renderer's 2D size.
 */
using UnityEngine;

public class SpriteScaleAnimation : TransformAnimationBase
{
    [SerializeField]
    private SpriteRenderer m_sprite;

    protected override void awake()
    {
        m_init_vec = m_sprite.size;
    }

    protected override void update()
    {
        m_sprite.size = getVectorNow();
    }

    //マネージャー管理用
    public void ManualUpdate()
    {
        // Runs one update without TransformAnimationBase's timer checks, so the size is set from
        // the timer's current position.
        update();
    }
}
