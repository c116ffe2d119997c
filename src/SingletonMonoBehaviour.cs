using UnityEngine;

/// <summary>
/// Base of the scene singletons. Instance finds the one live T in the loaded scenes and never
/// creates one; T need not derive from this class.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_instance;

    /// <summary>
    /// The live T, or null when none exists. A destroyed cached object compares equal to null, so
    /// it is looked up again; subclasses with their own Awake are found here on first use.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<T>();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// True while a live T exists; asking caches nothing.
    /// </summary>
    public static bool IsInstance
    {
        get { return m_instance != null || FindObjectOfType<T>() != null; }
    }

    /// <summary>
    /// Unity calls this only when the subclass declares no Awake of its own.
    /// </summary>
    private void Awake()
    {
        m_instance = this as T;
        awake();
    }

    /// <summary>
    /// 初期化 (set-up of subclasses that declare no Awake)
    /// </summary>
    public virtual void awake()
    {
    }
}
