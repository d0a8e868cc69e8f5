// Stand-in for UnityEngine.Resources and TextAsset: assets the host registers, and text files under <output>/Resources.
namespace UnityEngine
{
    using System;
    using System.IO;

    public static class Resources
    {
        public static Object Load(string _path)
        {
            return Load(_path, typeof(Object));
        }

        public static T Load<T>(string _path) where T : Object
        {
            return Load(_path, typeof(T)) as T;
        }

        /// <summary>
        /// A registered asset (Engine.AddResource) or else a text file found by its path under the output's
        /// Resources folder, without extension and case-insensitive; null if there is none of that type.
        /// </summary>
        public static Object Load(string _path, Type _type)
        {
            if (!Engine.s_resources.TryGetValue(_path, out Object asset) && _type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = LoadText(_path);
                if (asset != null)
                {
                    Engine.s_resources[_path] = asset;
                }
            }
            return asset != null && _type.IsInstanceOfType(asset) ? asset : null;
        }

        private static TextAsset LoadText(string _path)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root))
            {
                return null;
            }
            foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                string withoutExtension = Path.ChangeExtension(relative, null);
                if (string.Equals(withoutExtension, _path, StringComparison.OrdinalIgnoreCase))
                {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        private readonly string m_text;

        public TextAsset(string _text)
        {
            m_text = _text;
        }

        public string text
        {
            get { return m_text; }
        }
    }
}
