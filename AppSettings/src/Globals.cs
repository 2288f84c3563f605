using System;
using System.Collections.Generic;
using System.Linq;

namespace AppSettings
{
    /// <summary>
    /// Globals variables and functions for the app.
    /// </summary>
    public static class Globals
    {
        public const string Version = "261";

        /// <summary>
        /// Keys are compared case-insensitively and also serve as the language folder names.
        /// Lookups by display name compare case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string> Languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"zh-Hans", "Chinese (Simplified)"},
            {"zh-Hant", "Chinese (Traditional)"},
            {"cs", "Czech"},
            {"nl", "Dutch"},
            {"en-us", "English"},
            {"fr", "French"},
            {"de", "German"},
            {"hu", "Hungarian"},
            {"it", "Italian"},
            {"ja", "Japanese"},
            {"ko", "Korean"},
            {"pl", "Polish"},
            {"pt-BR", "Portuguese (Brazilian)"},
            {"ru", "Russian"},
            {"es", "Spanish"}
        };

        private static string _currentLanguageName = null;

        private static string _currentLanguageCode = null;

        private static string _osLanguageCode = null;

        /// <summary>
        /// The string code of the user's operating system's language
        /// "en-us", "ru", "zh-Hant", etc.
        /// </summary>
        public static string OSLanguageCode
        {
            get
            {
                return _osLanguageCode;
            }

            set
            {
                _osLanguageCode = value;
            }
        }

        public static void setCurrentLanguageByName(string languageName)
        {
            // Unknown names are ignored, and the current language stays unchanged.
            if (Languages.ContainsValue(languageName))
            {
                _currentLanguageName = languageName;
                _currentLanguageCode = getLanguageCodeFromName(languageName);
            }
        }

        public static string getCurrentLanguageName()
        {
            return _currentLanguageName;
        }

        /// <summary>
        /// Get the language code from the language name.
        /// Converts English into en-us, etc.
        /// </summary>
        /// <param name="txtLanguageName"></param>
        /// <returns></returns>
        public static string getLanguageCodeFromName(string txtLanguageName)
        {
            // When nothing matches, the default pair has a null Key, so the result is null.
            string code = Languages.FirstOrDefault(x => x.Value == txtLanguageName).Key;
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            return code;
        }

        /// <summary>
        /// Call this when you have the name of the language, which is generally what the settings UI returns.
        /// </summary>
        /// <param name="txtLanguageName">long name, like "English", "Chinese (Traditional)"</param>
        /// <returns></returns>
        public static string getLanguageFolderFromName(string txtLanguageName)
        {
            string folder = Languages.FirstOrDefault(x => x.Value == txtLanguageName).Key;
            if (string.IsNullOrEmpty(folder))
            {
                // For an unknown name, use the OS language instead. The result is null when the OS
                // code is unset or unsupported.
                folder = getLanguageCodeFromName(getLanguageNameFromCode(OSLanguageCode));
            }

            return folder;
        }

        public static string getLanguageNameFromCode(string txtLanguageCode)
        {
            if (string.IsNullOrEmpty(txtLanguageCode))
            {
                return null;
            }

            string languageName = null;
            string normalizedLanguageCode = NormalizeLanguageCode(txtLanguageCode);
            if (normalizedLanguageCode == null)
            {
                return null;
            }

            Languages.TryGetValue(normalizedLanguageCode, out languageName);

            return languageName;
        }

        /// <summary>
        /// Call when you have a language code, like "zh-Hans", and need to turn it into a supported language code.
        /// Returns null if no sensible match.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private static string NormalizeLanguageCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            // An exact key match is returned in the caller's casing. Later lookups still succeed
            // because the dictionary ignores case.
            if (Languages.ContainsKey(code))
            {
                return code;
            }

            code = code.ToLowerInvariant();

            // Any English variant, such as "en-GB", maps to the single supported English code.
            if (code.StartsWith("en"))
            {
                return "en-us";
            }

            if (code.StartsWith("zh-"))
            {
                // The suffix test runs before the generic "zh" rule below; otherwise every Chinese
                // code would become Simplified. "zh-TW", "zh-HK", "zh-MO" and "zh-Hant" map to
                // Traditional, and any other zh code to Simplified.
                if (code.EndsWith("hant") || code.EndsWith("hk") || code.EndsWith("mo") || code.EndsWith("tw"))
                {
                    return "zh-Hant";
                }
            }

            if (code.StartsWith("zh"))
            {
                return "zh-Hans";
            }

            // A regional code falls back to its base language when that is supported: "fr-CA"
            // gives "fr", but "pt-PT" gives "pt", which is not a key, so the result is null.
            string leftCode = getLeftLanguageCode(code);
            if (Languages.ContainsKey(leftCode))
            {
                return leftCode;
            }

            return null;
        }

        private static string getLeftLanguageCode(string code)
        {
            string leftCode = code;
            if (leftCode.IndexOf('-') > -1)
            {
                leftCode = leftCode.Substring(0, leftCode.IndexOf('-'));
            }

            return leftCode;
        }

        public static string getCurrentLanguageCode()
        {
            return _currentLanguageCode;
        }

        /// <summary>
        /// Given a code, set the language accordingly.
        /// </summary>
        /// <param name="code"></param>
        public static void setCurrentLanguageByCode(string code)
        {
            string leftCode = NormalizeLanguageCode(code) ?? getLeftLanguageCode(code);
            if (Languages.ContainsKey(code))
            {
                _currentLanguageName = getLanguageNameFromCode(code);
            }
            else if (Languages.ContainsKey(leftCode))
            {
                _currentLanguageName = getLanguageNameFromCode(leftCode);
            }
            else
            {
                // Codes with no supported exact or base match fall back to English.
                _currentLanguageName = getLanguageNameFromCode("en-us");
            }

            // The code is derived again from the stored name, so it always has the key's own
            // casing, e.g. "EN-US" is stored as "en-us".
            _currentLanguageCode = getLanguageCodeFromName(_currentLanguageName);
        }

        public static Dictionary<string, string> GetLanguages()
        {
            return Languages;
        }

        /// <summary>
        /// So this is not name, but the folder, which is the same as the code. "zh-Hant", "en-us", etc.
        /// </summary>
        /// <returns></returns>
        public static string[] getLanguageFolderNames()
        {
            return Languages.Keys.ToArray();
        }
    }
}
