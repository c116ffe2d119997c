using UnityEngine;


public class EnmyInvincibleCollider : EnemyGimmick
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Rejects every hit, whatever its attribute and position.
    /// </summary>
    public override bool Damage(Constants.AttributeType attributeType, Vector3 hitPos)
    {
        // ダメージ無効
        return false;
    }

}
