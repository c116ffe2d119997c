/*
 * Each update copies the target's x and y while keeping its own z, and sets z rotation from the
 * target's forward vector through GameParameter, skipping the rotation when that returns NaN.
 */
using UnityEngine;

public class MoveFollowObject : MonoBehaviour
{
    [SerializeField]
    Transform m_followTarget = null;

    //毎フレーム呼ばれる
    public void update()
    {
        transform.position = new Vector3(m_followTarget.position.x, m_followTarget.position.y, transform.position.z);

        // 回転量設定
        float deg = GameParameter.getDegBetweenUpAndVectorHaveDir(m_followTarget.forward);
        if (!float.IsNaN(deg))
        {
            // 回転量設定
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, deg);

        }

    }
}
