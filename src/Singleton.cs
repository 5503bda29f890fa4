/*
 * Base class that gives each component type one shared instance, found in the scene or created on
 * first access.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Static fields belong to each closed generic type, so Singleton&lt;Shop&gt; and
    /// Singleton&lt;SkillsShop&gt; keep separate instances.
    /// </summary>
    protected static T instance;

    /// Access singleton instance through this propriety.
    public static T Instance
    {
        get {
            // UnityEngine.Object's equality makes a destroyed instance compare equal to null, so
            // it is looked up or created again.
            if (instance == null) {
                instance = (T) FindObjectOfType(typeof(T));
                
                if (instance == null) {
                    Debug.LogWarning("Creating an instance of " + typeof (T) + " automatically");
                    var singletonObject = new GameObject();
                    instance = singletonObject.AddComponent<T>();
                    singletonObject.name = instance.GetType().Name;
                }
            }

            return instance;
        }
    }

    public static bool isLoaded
    {
        get {
            // Reading this never searches or creates, so it stays false until Instance has been
            // accessed.
            return instance != null;
        }
    }
}
