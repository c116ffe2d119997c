/*
 * Moves the transform's local position by the base animation: awake captures it as the base, and
 * update writes back base plus curve offset.
 */
using UnityEngine;

public class TranslateAnimation : TransformAnimationBase
{
    protected override void awake()
    {
        m_init_vec = transform.localPosition;
    }

    protected override void update()
    {
        transform.localPosition = getVectorNow();
    }
}
