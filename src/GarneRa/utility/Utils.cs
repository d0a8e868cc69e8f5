using System.Collections.Generic;
using UnityEngine;

namespace GarneRa.utility
{
    /// <summary>
    /// Scene and resource helpers shared by the game's objects.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Instantiates the prefab at the Resources path under _parent, names the copy _name and
        /// returns its T (null when the copy has none).
        /// </summary>
        public static T InstantiateFromResource<T>(string _path, Transform _parent, string _name) where T : Component
        {
            GameObject prefab = Resources.Load<GameObject>(_path);
            GameObject instance = Object.Instantiate(prefab);

            instance.name = _name;
            instance.transform.SetParent(_parent, false);

            return instance.GetComponent<T>();
        }

        /// <summary>
        /// Destroys every child of _parent; as with Destroy, they go at the end of the frame.
        /// </summary>
        public static void DestroyChildren(Transform _parent)
        {
            for (int i = _parent.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(_parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Walks up from _child (itself first) and returns the first transform that carries a T,
        /// or null when no ancestor has one.
        /// </summary>
        public static Transform FindObject<T>(Transform _child) where T : Component
        {
            for (Transform current = _child; current != null; current = current.parent)
            {
                if (current.GetComponent<T>() != null)
                    return current;
            }

            return null;
        }

        public static void SetLayerRecursively(GameObject _object, int _layer)
        {
            _object.layer = _layer;

            Transform transform = _object.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                SetLayerRecursively(transform.GetChild(i).gameObject, _layer);
            }
        }

        /// <summary>
        /// Reads a text asset from Resources (path without extension) as rows of ';'-separated
        /// fields, one T per row. Tabs are dropped; rows whose first field is empty are skipped.
        /// </summary>
        public static List<T> LoadTextData<T>(string _path) where T : IData, new()
        {
            List<T> result = new List<T>();

            TextAsset textAsset = Resources.Load<TextAsset>(_path);
            string[] lines = textAsset.text.Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Replace("\t", string.Empty).Replace("\r", string.Empty).Split(';');

                if (fields[0].Trim() == string.Empty)
                    continue;

                T data = new T();
                data.ParseData(fields);
                result.Add(data);
            }

            return result;
        }
    }
}
