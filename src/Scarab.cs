/*
 * A rolling ball enemy. Init picks its element from the status data, attaches an element effect
 * for Fire and Water types, sets its speed and shows the ball. Action waits until InCamera reports
 * true, then WalK advances, spins the ScarabSphere by the current speed, turns at walls or edges
 * and tilts the body to the ground. On death the effect is discarded and, for non-boss scarabs,
 * the ball is hidden behind a burst effect before base.dead runs.
 */
using UnityEngine;

public class Scarab : EnemyBase {



    [SerializeField]
    Type m_type = Type.Normal;

    [SerializeField]
    float m_moveSpeed;


    // 属性タイプ
    enum Type {
        Normal,
        Water,
        Fire
    }

    [SerializeField]
    protected ScarabSphere m_scarabSphere;

    /// <summary>
    /// Set only for Fire and Water types; dead uses null here to skip the discard and the vanish
    /// effect.
    /// </summary>
    protected Effect m_effect;

    [SerializeField]
    Transform m_effectPoint;

    protected float m_wallLineDistance;


    protected float m_rotatingTime;
    /*
     *  初期化
     */
    public override void Init() {

        base.Init();
        StartStatusApplication();

        m_anima.WalkAnime(true);

        // よりタイプを属性に従わせる
        if (StatusBaseData.m_attribute == Constants.AttributeType.Fire) {

            m_type = Type.Fire;

        } else if (StatusBaseData.m_attribute == Constants.AttributeType.Ice) {

            m_type = Type.Water;

        }

        // Fixed from the frame time at the moment Init runs, e.g. a deltaTime of 0.02 gives 3.6;
        // later frame-rate changes do not update it.
        m_rotatingTime = 180 * Time.deltaTime;

        m_wallLineDistance = 1.2f;

        if (m_type == Type.Fire || m_type == Type.Water) {

            // エフェクトを生成
            int effectId = m_type == Type.Fire ? 1036 : 1037;
            // Parented to m_effectPoint so it follows the body; the zeroed local position below
            // puts it exactly on that point.
            m_effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(effectId, m_effectPoint.position, m_effectPoint.rotation, m_effectPoint);


            // サイズ調整
            m_effect.SetSize(2, ParticleSystemScalingMode.Hierarchy);

            m_effect.SetLocalPosition(Vector3.zero);

        }



        // 移動スピード調整
        m_afterSpeed = m_moveSpeed;

        // レベル調整
        if (!m_isBoss) EnemyManager.ConvertSpeedByLevel(ref m_afterSpeed);

        // スピード
        m_speed.x = m_afterSpeed;

        // 球をはめる
        m_scarabSphere.ActiveBall(true);
    }

    /*
	 *  行動
	 */
    override public void Action() {


        if (!m_moveStart) {

            // The frame on which the scarab first enters the camera still returns here, so walking
            // starts on the next frame.
            m_moveStart = InCamera();

            return;
        }



        WalK();

    }

    /// <summary>
    /// Order matters: only Fire and Water types test for an edge below, and turning there returns
    /// before the wall test; the wall test runs only when CheckDestinationGround or CheckStage
    /// reports true, and any turn also returns, so the ground tilt at the end is skipped on turning
    /// frames.
    /// </summary>
    protected virtual void WalK() {

        // アニメーション調整
        m_anima.WalkAnime(true);

        // 共通移動アクション
        UpdatePositionForward();

        // 球の回転
        m_scarabSphere.RolingUpdate(m_speed.x);


        // 壁判定の前に段差にいたら後ろを振り返る
        if (m_type != Type.Normal && TurnBackOutsideStage(Vector3.down, 1, m_rotatingTime)) return;


        // 足場が変わったら
        if (CheckDestinationGround(Vector3.down, 2) || CheckStage(Vector3.down, 2, true)) {

            // 壁に当たったら反転する
            if (TurnBackWall(m_wallLineDistance, m_rotatingTime)) return;



        }

        // 地面に合せる
        Vector3 tmp = m_transform.eulerAngles;
        // FollowToGround writes ground-aligned angles into tmp, which SetRotateModel then eases
        // the model toward.
        FollowToGround(Vector3.down, 1, ref tmp);
        SetRotateModel(tmp, 10, 1);

    }


    // 死んだら
    override protected void dead() {

        // エフェクトのアタッチを外す
        if (m_effect != null) {

            // エフェクトを削除
            m_effect.Discard();

            // 属性別消滅エフェクトを生成
            if (m_effectPoint != null) SingletonMonoBehaviour<EffectManager>.Instance.Create(1076, m_effectPoint.position, m_effectPoint.rotation);

        }


        // ボスでなければ
        if (!m_isBoss) {

            // 球の死亡エフェクト
            Effect temp = SingletonMonoBehaviour<EffectManager>.Instance.Create(1094, m_scarabSphere.GetCenterPos, Quaternion.identity);
            // Placed at the ball's centre before ActiveBall(false) hides it, since GetCenterPos
            // reads the rolling transform.
            temp.SetSize(0.8f, ParticleSystemScalingMode.Hierarchy);

            // 球の破壊
            m_scarabSphere.ActiveBall(false);

        }


        base.dead();
    }

}
