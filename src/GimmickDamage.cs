/*
 * Damageable gimmick base. Damage notifications are forwarded to overridable actions. breakGimmick
 * marks the gimmick broken, detaches known riders and, by default, deactivates the object; reset
 * reactivates it and makes it accept damage again.
 */
using UnityEngine;

public class GimmickDamage : GimmickBase
{
    #region static

    #endregion
    #region member

    //破壊されているか
    private bool m_isBreak = false;
    protected bool m_isNeedDamage = true;//敵からダメージを受け付けるか

    #endregion

    #region プロパティ
    public bool isBreak
    {
        get { return m_isBreak; }
    }
    /// <summary>
    /// ダメージ受け付けをするしない
    /// </summary>
    public bool isNeedDamage
    {
        get { return m_isNeedDamage; }
    }
    #endregion
    #region method

    /// <summary>
    /// ダメージ通知があった時に呼び出される
    /// </summary>
    public bool damageGimiick()
    {
        // The public entry points just dispatch to the protected virtual actions, which return
        // false unless overridden.
        return damageGimmickAction();
    }

    public bool damageMagicGimiick(Constants.AttributeType type)
    {
        return damageMagicGimmickAction(type);
    }
    /// <summary>
    /// ギミック破壊した時呼ばれる
    /// </summary>
    public void breakGimmick()
    {
        //すでに破壊されている状態なら無視
        if (m_isBreak)
        {
            return;
        }
        //乗っているものの親子関係を解除する
        var addChild = transform.Find("Ball(Clone)");
        if (addChild != null)
        {
            addChild.GetComponent<Ball>().resetParent();
        }
        addChild = transform.Find("BigBall(Clone)");
        if (addChild != null)
        {
            addChild.GetComponent<BigBall>().resetParent();
        }
        addChild = transform.Find("411(Clone)");
        if (addChild != null)
        {
            addChild.GetComponent<PlayerController>().resetParent();
        }
        addChild = transform.Find("412(Clone)");
        if (addChild != null)
        {
            addChild.GetComponent<PlayerController>().resetParent();
        }
        //破壊フラグをオンにする
        m_isBreak = true;
        // A broken gimmick stops accepting damage until reset.
        m_isNeedDamage = false;
        //ギミック破壊時呼ばれるメソッド
        breakGimmickAction();
    }
    /// <summary>
    /// ダメージを受けた時
    /// </summary>
    protected virtual bool damageGimmickAction()
    {
        return false;
    }
    /// <summary>
    /// ダメージを受けた時
    /// </summary>
    protected virtual bool damageMagicGimmickAction(Constants.AttributeType type)
    {
        return false;
    }
    /// <summary>
    /// 破壊アニメーションが終わった時用
    /// </summary>
    protected virtual void breakGimmickAction()
    {
        //ギミック破壊時の演出
        destroy();
    }
    protected virtual void destroy()
    {
        // The guard makes a second call on an already inactive object do nothing.
        if(gameObject.activeSelf)
        {
            //とりあえず自身を削除
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears both flags so breakGimmick can take effect again.
    /// </summary>
    public override void reset()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        m_isBreak = false;
        m_isNeedDamage = true;
    }

    #endregion
}
