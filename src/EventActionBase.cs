/*
 * Base for queued event actions: EventObject calls EventStart once, then EventUpdate each frame
 * until a subclass sets IsEnd, after which Reset clears the flag so the action can run again.
 * CheckUseEvent and CheckPreCondition let subclasses keep an event from starting; both return true
 * here. The nested EventEffect bundles an effect with an empty holder object and offers coroutines
 * that move or scale the holder on unscaled time, so time scale does not slow them.
 */
using System.Collections.Generic;
using GarraLix.Audio;
using GarraLix.CommonInput;
using UnityEngine;

public class EventActionBase
{
    /// <summary>
    /// Only subclasses set this; EventObject reads it after each update and calls Reset once it is
    /// true.
    /// </summary>
    public bool IsEnd
    {
        get;
        protected set;
    }

    public void Reset()
    {
        IsEnd = false;
    }
    public virtual void EventUpdate()
    {
    }
    public virtual void EventStart()
    {
    }
    public virtual void EventSkip()
    {
    }

    /// <summary>
    /// イベントが使用可能か
    /// </summary>
    public virtual bool CheckUseEvent()
    {
        return true;
    }

    public virtual bool CheckPreCondition()
    {
        return true;
    }

    protected EventEffect CreateEventEffect(int effectId, Transform parent, Vector3 pos)
    {
        // An empty holder object is made for each effect; the effect is its child, pushed to local
        // z -1, and the holder is placed at pos.
        GameObject newObject = new GameObject();
        Effect effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(effectId, Vector3.zero, Quaternion.identity, newObject.transform, true, -1, false);
        effect.transform.localPosition = new Vector3(0, 0, -1);
        TranslateAnimation ani = newObject.GetComponent<TranslateAnimation>();
        newObject.transform.position = pos;
        return new EventEffect(newObject, effect, ani);
    }

    protected class EventEffect
    {
        public GameObject m_parentObject;
        public Effect m_effect;
        public TranslateAnimation m_anim;

        public EventEffect(GameObject parentObject, Effect effect, TranslateAnimation anim)
        {
            m_parentObject = parentObject;
            m_effect = effect;
            m_anim = anim;
        }

        /// <summary>
        /// Discards the effect and destroys the holder, nulling both so a second call does nothing.
        /// </summary>
        public void Delete()
        {
            // エフェクト
            if (m_effect != null)
            {
                m_effect.Discard();
                m_effect = null;
            }

            // 親のゲームオブジェクト
            if (m_parentObject != null)
            {
                Object.Destroy(m_parentObject);
                m_parentObject = null;
            }
        }

        /// <summary>
        /// Moves the holder in a straight line over sec seconds of unscaled time; for example,
        /// start (0,0,0), end (4,0,0) and sec 2 put it at (2,0,0) after one second. The fraction is
        /// capped at 1 so the last frame lands on end, and the coroutine stops early if the holder
        /// was destroyed.
        /// </summary>
        public System.Collections.IEnumerator TargetMove(Vector3 start, Vector3 end, float sec)
        {
            Vector3 add = end - start;
            float moveCount = 0.0f;
            while (moveCount <= sec)
            {
                if (m_parentObject == null)
                {
                    yield break;
                }
                moveCount += Time.unscaledDeltaTime;
                float normalizeCount = moveCount / sec;
                if (normalizeCount > 1.0f)
                {
                    normalizeCount = 1.0f;
                }
                m_parentObject.transform.position = start + add * normalizeCount;
                yield return null;
            }
        }

        /// <summary>
        /// Scales linearly like TargetMove; with loop set, reaching end swaps start and end once
        /// and runs again, so the scale goes out and back over about twice sec, then stops.
        /// </summary>
        public System.Collections.IEnumerator TargetScale(Vector3 start, Vector3 end, float sec,bool loop)
        {
            Vector3 add = end - start;
            float scaleCount = 0.0f;
            while (scaleCount <= sec)
            {
                if (m_parentObject == null)
                {
                    yield break;
                }
                scaleCount += Time.unscaledDeltaTime;
                float normalizeCount = Mathf.Clamp(scaleCount/ sec,0.0f,1.0f);
                m_parentObject.transform.localScale = start + add * normalizeCount;

                if (loop && normalizeCount >= 1.0f)
                {
                    Vector3 tmp = start;
                    start = end;
                    end = tmp;

                    add = end - start;
                    scaleCount = 0.0f;
                    loop = false;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Moves along y = a·x² + tan·x relative to start, where tan is the launch slope from angle
        /// in degrees and a makes the curve pass through end; x advances linearly with time. Needs
        /// end.x to differ from start.x, since a divides by the squared horizontal distance.
        /// </summary>
        public System.Collections.IEnumerator ParabolaMove(Vector3 start, Vector3 end, float sec ,float angle)
        {
            float tan = Mathf.Tan(angle * Mathf.Deg2Rad);
            Vector3 target = end - start;

            // Example: a target of (4,0) at 45 degrees gives tan 1 and a = (0 - 4) / 16 = -0.25,
            // so halfway, at x 2, the height is -1 + 2 = 1.
            float a = (target.y - tan * target.x) / (target.x * target.x);

            float moveCount = 0.0f;
            while (moveCount <= sec)
            {
                if (m_parentObject == null)
                {
                    yield break;
                }
                moveCount += Time.unscaledDeltaTime;
                float normalizeCount = moveCount / sec;
                if (normalizeCount > 1.0f)
                {
                    normalizeCount = 1.0f;
                }

                float nx = target.x * normalizeCount;
                float ny = (a * nx * nx + tan * nx);
                // z comes only from start, since the offset's z is 0.
                m_parentObject.transform.position = new Vector3(nx, ny,0) + start;
                yield return null;
            }
        }
    }
}
