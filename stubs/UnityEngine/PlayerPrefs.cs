// Stand-in for UnityEngine.PlayerPrefs: typed key/values in a text file in the persistent-data folder.
namespace UnityEngine
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Values live in memory, loaded on first use from "PlayerPrefs.txt" in Engine.PersistentDataPath;
    /// Save writes them there, one "key TAB type TAB value" line each (tabs, newlines and backslashes escaped).
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string s_folder;

        public static int GetInt(string _key, int _default = 0)
        {
            return Values.TryGetValue(_key, out object v) && v is int i ? i : _default;
        }

        public static void SetInt(string _key, int _value)
        {
            Values[_key] = _value;
        }

        public static string GetString(string _key, string _default = "")
        {
            return Values.TryGetValue(_key, out object v) && v is string s ? s : _default;
        }

        public static void SetString(string _key, string _value)
        {
            Values[_key] = _value;
        }

        public static bool HasKey(string _key)
        {
            return Values.ContainsKey(_key);
        }

        public static void DeleteKey(string _key)
        {
            Values.Remove(_key);
        }

        public static void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                char type = pair.Value is int ? 'i' : 's';
                string value = pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
                text.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(value)).Append('\n');
            }
            Directory.CreateDirectory(s_folder);
            File.WriteAllText(FilePath(s_folder), text.ToString());
        }

        /// <summary>Forgets the values in memory; the next read loads the file again.</summary>
        internal static void Clear()
        {
            s_values = null;
            s_folder = null;
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                // Values not yet saved are dropped whenever Engine.PersistentDataPath changes,
                // because the store is reloaded from the file in the new folder; Unity keeps a
                // single store for the whole run.
                if (s_values == null || s_folder != Engine.PersistentDataPath)
                {
                    s_folder = Engine.PersistentDataPath;
                    s_values = Load(FilePath(s_folder));
                }
                return s_values;
            }
        }

        private static Dictionary<string, object> Load(string _path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(_path))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(_path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string value = Unescape(parts[2]);
                values[Unescape(parts[0])] = parts[1] == "i" ? int.Parse(value, CultureInfo.InvariantCulture) : (object)value;
            }
            return values;
        }

        private static string FilePath(string _folder)
        {
            return Path.Combine(_folder, "PlayerPrefs.txt");
        }

        private static string Escape(string _text)
        {
            return _text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string _text)
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                if (c == '\\' && i + 1 < _text.Length)
                {
                    char n = _text[++i];
                    s.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    s.Append(c);
                }
            }
            return s.ToString();
        }
    }
}
