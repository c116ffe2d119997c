/*
 * Captures the starting local scale on awake, then writes getVectorNow() to it each update.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScaleAnimation : TransformAnimationBase {
  protected override void awake() {
    m_init_vec = transform.localScale;
  }

  protected override void update() {
    transform.localScale = getVectorNow();
  }
}
