using UnityEngine;

/// <summary>
/// Base of the scene managers. Instance is the one registered in Awake, or the one found in the
/// scene before that; a second copy destroys itself.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    /// <summary>
    /// The instance in the scene, or null; never creates one.
    /// </summary>
    public static T SingletonInScene
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            return FindObjectOfType<T>();
        }
    }

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this as T;
    }

    /// <summary>
    /// Keeps the instance across scene loads.
    /// </summary>
    protected void DontDestroySingleton()
    {
        DontDestroyOnLoad(gameObject);
    }
}
