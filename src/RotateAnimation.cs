/*
 * Captures the starting Euler angles on awake, then writes getVectorNow() to local rotation each
 * update.
 */
using UnityEngine;
using UnityEngine.Events;

public class RotateAnimation : TransformAnimationBase {
  protected override void awake() {
    m_init_vec = transform.localRotation.eulerAngles;
  }

  protected override void update() {
    transform.localRotation = Quaternion.Euler(getVectorNow());
  }
}
