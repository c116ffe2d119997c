/*
 * Holds ten fixed strings on a scene singleton, each exposed through a get-only property, so other
 * code reads them through the one instance instead of repeating the literals. The properties only
 * return their fields, and nothing in the class assigns them after initialisation. The values are
 * therefore the initializers below.
 */
using UnityEngine;

public class BattleDefineManager : SingletonMonoBehaviour<BattleDefineManager>
{
    /// <summary>
    /// These are private and lack SerializeField, so Unity does not serialize them and the
    /// Inspector cannot override them; the literal here is what each getter returns.
    /// </summary>
    private string m_gimmickTag                = "Gimmick";
    private string m_enableBreakGimmickTag     = "EnableBreakGimmick";
    private string m_stageTag                  = "Stage";
    private string m_damageAreaTag             = "DamageArea";
    private string m_noMoveFollowGimmickTag    = "NoMoveFollowGimmick";
    private string m_controlBallTag            = "ControlBall";
    private string m_bigBallTag                = "BigBall";
    private string m_ballBreakGimmickSame      = "BallBreakGimmickSame";
    private string m_ridableObject             = "RidableObject";
    private string m_noMovableBossArea         = "NoMovableBossArea";

    public string GimmickTag
    {
        get { return m_gimmickTag; }
    }

    public string EnableBreakGimmickTag
    {
        get { return m_enableBreakGimmickTag; }
    }

    public string StageTag
    {
        get { return m_stageTag; }
    }

    public string DamageAreaTag
    {
        get { return m_damageAreaTag; }
    }

    public string NoMoveFollowGimmickTag
    {
        get { return m_noMoveFollowGimmickTag; }
    }

    public string ControlBallTag
    {
        get { return m_controlBallTag; }
    }

    public string BigBallTag
    {
        get { return m_bigBallTag; }
    }

    public string BallBreakGimmickSame
    {
        get { return m_ballBreakGimmickSame; }
    }

    public string RidableObject
    {
        get { return m_ridableObject; }
    }

    public string NoMovableBossArea
    {
        get { return m_noMovableBossArea; }
    }
}
