// Stand-in for UnityEngine.SceneManagement: the one scene the host builds and loads.
namespace UnityEngine.SceneManagement
{
    using System.Collections.Generic;

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene();
        }
    }

    public struct Scene
    {
        /// <summary>The scene's top-level objects (no parent, not templates), in the order they were made.</summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }
}
