using UnityEngine;

/// <summary>
/// Base of the scene-wide managers: Instance is the scene's one T, found on first use and found
/// again once the cached one has been destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            // Unity null: a destroyed instance compares equal to null, so a new scene's T is found.
            if (s_instance == null)
                s_instance = FindObjectOfType<T>();

            return s_instance;
        }
    }
}
