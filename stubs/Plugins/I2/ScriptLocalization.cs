// Stand-in for I2 Localization (I2.Loc): terms read from the shipped Resources/Localization/Terms file for the current language.
namespace I2.Loc
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static class LocalizationManager
    {
        internal const string DEFAULT_LANGUAGE_CODE = "en";

        /// <summary>Language code of the translations Get returns, e.g. "en" or "de".</summary>
        public static string CurrentLanguageCode = DEFAULT_LANGUAGE_CODE;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                CurrentLanguageCode = DEFAULT_LANGUAGE_CODE;
                ScriptLocalization.s_terms = null;
            };
        }
    }

    public static class ScriptLocalization
    {
        /// <summary>Resources path of the terms file (tab separated: a header "Term, code, code...", then one term a line).</summary>
        public const string TERMS_PATH = "Localization/Terms";

        /// <summary>Term -> (language code -> translation), read on first use.</summary>
        internal static Dictionary<string, Dictionary<string, string>> s_terms;

        /// <summary>The term's translation in the current language; the term itself when it has none.</summary>
        public static string Get(string _term)
        {
            if (s_terms == null)
            {
                s_terms = Parse(Resources.Load<TextAsset>(TERMS_PATH));
            }
            if (s_terms.TryGetValue(_term, out Dictionary<string, string> translations)
                && translations.TryGetValue(LocalizationManager.CurrentLanguageCode, out string translation)
                && translation.Length > 0)
            {
                return translation;
            }
            return _term;
        }

        private static Dictionary<string, Dictionary<string, string>> Parse(TextAsset _file)
        {
            Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
            if (_file == null)
            {
                Debug.LogError("I2 Localization: no terms file at Resources/" + TERMS_PATH);
                return terms;
            }
            string[] codes = null;
            foreach (string line in _file.text.Split('\n'))
            {
                string row = line.TrimEnd('\r');
                if (row.Length == 0 || row.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string[] cells = row.Split('\t');
                if (codes == null)
                {
                    codes = cells;
                    continue;
                }
                Dictionary<string, string> translations = new Dictionary<string, string>();
                for (int i = 1; i < cells.Length && i < codes.Length; i++)
                {
                    translations[codes[i].Trim()] = cells[i];
                }
                terms[cells[0]] = translations;
            }
            return terms;
        }
    }
}
