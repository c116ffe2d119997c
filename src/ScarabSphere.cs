/*
 * The scarab's ball: a scale target that Update eases toward, a rolling child spun by
 * RolingUpdate, a collider switch, and colour calls passed on to ScarabBallColor. ScalseUpdate
 * grows the target with distance travelled, and Damage shrinks it, never below 1, sets isDamage
 * and hands on to EnemyGimmick.Damage.
 */
using UnityEngine;

public class ScarabSphere : EnemyGimmick {

    [SerializeField]
    Collider2D m_colider;

    [SerializeField]
    Transform m_transform;

    [SerializeField]
    Transform m_rolingTransform;

    /// <summary>
    /// Target uniform scale; Size reports its x, not the scale currently shown.
    /// </summary>
    Vector3 m_targtSclase;


    [SerializeField]
    float m_moveUpwardDistance = 1;
    
    float m_movingDistance;


    [SerializeField]
    float m_upwardRate;

    [SerializeField]
    float m_maxUpwardRate;

    [SerializeField]
    float m_decreaseRate;

    bool m_ballDamage;

    [SerializeField]
    ScarabBallColor m_ballColor;


    public bool isDamage { get { return m_ballDamage; } set { m_ballDamage = value; } }

    [SerializeField]
    public Vector3 GetCenterPos { get { return m_rolingTransform.position; } }

    public float Size { get { return m_targtSclase.x; } }


    void Start() { m_targtSclase = Vector3.one; }


    /// <summary>
    /// MoveTowards caps each step at deltaTime, so the scale vector moves at most one unit of
    /// length per second.
    /// </summary>
    private void Update() { m_transform.localScale = Vector3.MoveTowards(m_transform.localScale, m_targtSclase, Time.deltaTime); }

    // 拡張
    public void ScalseUpdate(float dis) {

        m_movingDistance += dis;

        // With m_moveUpwardDistance 1 and dis 0.4 per call, the totals run 0.4, 0.8, 1.2, so the
        // third call grows the target and resets to 0, dropping the extra 0.2.
        if (m_movingDistance > m_moveUpwardDistance) {

            m_movingDistance = 0;

             m_targtSclase += new Vector3(m_upwardRate, m_upwardRate, m_upwardRate);


            if (m_targtSclase.x > m_maxUpwardRate) {

                m_targtSclase = new Vector3(m_maxUpwardRate, m_maxUpwardRate, m_maxUpwardRate);

            }

        }
    }

    // 回転
    public void RolingUpdate(float rot) { m_rolingTransform.Rotate(rot + 0.2f, 0, 0); }



    /*
	 *   ダメージ
	 */
    public override bool Damage(Constants.AttributeType attributeType, Vector3 hitPos) {

        m_targtSclase -= new Vector3(m_decreaseRate, m_decreaseRate, m_decreaseRate);
        // The floor of 1 keeps damage from shrinking the ball below its starting scale.
        if (m_targtSclase.x < 1) m_targtSclase = Vector3.one;
        m_ballDamage = true;

        PlayerController.Instance.Weapon.playHitSe(true);

        // エフェクトを生成
        SingletonMonoBehaviour<EffectManager>.Instance.Create(1094, hitPos, Quaternion.identity);



        return base.Damage(attributeType, hitPos);
    }

    // 当たり判定を有効・無効にする
    public void ActiveColider(bool active) { m_colider.enabled = active; }

    /*
	 *  色関連
	 */
    #region Color

    // 通常色
    public void ChangeSafeColorColor() { m_ballColor.ChangeBlueColor(); }

    public void ChangeDangerousColor() { m_ballColor.ChangeRedColor(); }

    public void ChangeFlashDangerousColor(float sec, int count = 0) {
        m_ballColor.ChangeRedColorFlash(sec);
    }

    #endregion

    // 球を外す
    public void ActiveBall(bool active) {
        // Only the rolling child is toggled; the collider and this object keep their state.
        m_rolingTransform.gameObject.SetActive(active);
    }
}
