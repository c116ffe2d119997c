using UnityEngine;

/// <summary>
/// Base for hit parts of an enemy; the default Damage returns true, so the hit is accepted.
/// </summary>
public class EnemyGimmick : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public virtual bool Damage(Constants.AttributeType attributeType, Vector3 hitPos)
    {
        return true;
    }
}
