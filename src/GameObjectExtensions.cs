/*
 * Two lookups over Unity objects: a depth-first search for a component on a root or any of its
 * descendants, and a search of the active scene's top-level objects by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameObjectExtensions
{
    public static TType GetComponentInChildrenAll<TType>(GameObject _objRoot) where TType : Component
    {
        // The root is checked before its children, and children are visited from the last index
        // down, so the first hit in that order is returned; null when none has one.
        var component = _objRoot.GetComponent<TType>();
        if (null != component)
        {
            return component;
        }

        var transform = _objRoot.transform;
        for (var i = transform.childCount; i-- > 0;)
        {
            component = GetComponentInChildrenAll<TType>(transform.GetChild(i).gameObject);
            if (null != component)
            {
                break;
            }
        }

        return component;
    }

    public static GameObject FindSceneRoot(string _name)
    {
        var currentScene = SceneManager.GetActiveScene();
        var rootGameObjects = currentScene.GetRootGameObjects();

        // Only root objects of the active scene are compared; the first name match wins, and null
        // is returned if none matches.
        for (var i = 0; i < rootGameObjects.Length; i++)
        {
            if (rootGameObjects[i].gameObject.name == _name)
            {
                return rootGameObjects[i];
            }
        }

        return null;
    }
}
