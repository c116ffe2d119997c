/*
 * Routes Unity's 2D trigger enter, stay and exit events for this object into one overridable
 * checkCollision, which does nothing here.
 */
using UnityEngine;

public class DamageCollider : MonoBehaviour
{
    void OnTriggerStay2D(Collider2D collision)
    {
        checkCollision(collision);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        checkCollision(collision);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        checkCollision(collision);
    }

    protected virtual void checkCollision(Collider2D collision)
    {
    }
}
