// Stand-in for the I2 Localization plug-in (I2.Loc: LocalizationManager, Localize, TermData, LanguageSourceData): terms per language read from StreamingAssets/I2Languages.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        public string[] Languages = new string[0];

        public string GetTranslation(int index)
        {
            return index >= 0 && index < Languages.Length ? Languages[index] : null;
        }
    }

    // A term's Languages hold its translations in the order of mLanguages.
    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        // With allowDiscardingRegion, "Spanish (Mexico)" also finds "Spanish".
        public int GetLanguageIndex(string language, bool allowDiscardingRegion = true)
        {
            int index = mLanguages.FindIndex(data => data.Name == language);
            return index >= 0 || !allowDiscardingRegion ? index : mLanguages.FindIndex(data => BaseName(data.Name) == BaseName(language));
        }

        public TermData GetTermData(string term)
        {
            return mTerms.Find(data => data.Term == term);
        }

        static string BaseName(string language)
        {
            int region = (language ?? string.Empty).IndexOf(" (", StringComparison.Ordinal);
            return region < 0 ? language : language.Substring(0, region);
        }
    }

    public static class LocalizationManager
    {
        public const string FontTerm = "Font";
        static List<LanguageSourceData> _sources;
        static string _sourcesPath;
        static string _language;

        public static event Action OnLocalizeEvent;

        // Loaded on first use (again when the streaming assets folder changes) from I2Languages.json there, if it is there.
        public static List<LanguageSourceData> Sources
        {
            // Sources come only from I2Languages.json in the streaming assets folder here, whereas
            // I2 Localization loads its global sources from the I2Languages asset in Resources.
            get
            {
                string path = Path.Combine(Application.streamingAssetsPath, "I2Languages.json");
                if (_sources == null || path != _sourcesPath)
                {
                    _sources = new List<LanguageSourceData>();
                    _sourcesPath = path;
                    _language = null;
                    if (File.Exists(path))
                    {
                        _sources.Add(JsonConvert.DeserializeObject<LanguageSourceData>(File.ReadAllText(path)));
                    }
                }
                return _sources;
            }
        }

        public static bool IsInitialized { get { return Sources.Count > 0; } }

        // The first language of the sources until another one is set; setting it refreshes every enabled Localize.
        public static string CurrentLanguage
        {
            get { return _language ?? GetAllLanguages().FirstOrDefault(); }
            set
            {
                if (value != CurrentLanguage && GetAllLanguages().Contains(value))
                {
                    _language = value;
                    if (OnLocalizeEvent != null)
                    {
                        OnLocalizeEvent();
                    }
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get { return GetLanguageCode(CurrentLanguage); }
            set { CurrentLanguage = Languages().Where(data => data.Code == value).Select(data => data.Name).FirstOrDefault(); }
        }

        static IEnumerable<LanguageData> Languages()
        {
            return Sources.SelectMany(source => source.mLanguages);
        }

        public static List<string> GetAllLanguages()
        {
            return Languages().Select(data => data.Name).Distinct().ToList();
        }

        public static string GetLanguageCode(string language)
        {
            return Languages().Where(data => data.Name == language).Select(data => data.Code).FirstOrDefault();
        }

        public static LanguageSourceData GetSourceContaining(string term, bool fallbackToFirst = true)
        {
            return Sources.FirstOrDefault(source => source.GetTermData(term) != null) ?? (fallbackToFirst ? Sources.FirstOrDefault() : null);
        }

        public static TermData GetTermData(string term)
        {
            var source = GetSourceContaining(term, false);
            return source == null ? null : source.GetTermData(term);
        }

        public static bool TryGetTermTranslation(string term, out string translation)
        {
            var source = GetSourceContaining(term, false);
            translation = source == null ? null : source.GetTermData(term).GetTranslation(source.GetLanguageIndex(CurrentLanguage));
            return !string.IsNullOrEmpty(translation);
        }

        // Assets (fonts) named by a translation are Resources assets.
        public static UnityEngine.Object FindAsset(string name)
        {
            // Only Resources are searched here, whereas I2 Localization first looks in each
            // source's list of assets.
            return string.IsNullOrEmpty(name) ? null : Resources.Load<UnityEngine.Object>(name);
        }

        // Terms for key and mouse bindings: "Key_" + key (Key_Space), "mouse_" + button (mouse_LeftButton).
        public static string GetTermForMouseKeyboardBinding(BindingSource binding)
        {
            var key = binding as KeyBindingSource;
            var mouse = binding as MouseBindingSource;
            return key != null ? "Key_" + key.Control.Get(0) : mouse != null ? "mouse_" + mouse.Control : binding.Name;
        }

        public static string GetTranslationForMouseKeyboardBinding(BindingSource binding)
        {
            string translation;
            return TryGetTermTranslation(GetTermForMouseKeyboardBinding(binding), out translation) ? translation : binding.Name;
        }
    }

    // Writes its term's translation into the text of a sibling text component, and its secondary term's asset into that component's font.
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary, string secondary = null)
        {
            if (primary != null)
            {
                mTerm = primary;
            }
            if (secondary != null)
            {
                mTermSecondary = secondary;
            }
            OnLocalize();
        }

        void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        public void OnLocalize()
        {
            string translation;
            if (LocalizationManager.TryGetTermTranslation(mTerm, out translation))
            {
                SetOnTarget("text", translation);
            }
            if (LocalizationManager.TryGetTermTranslation(mTermSecondary, out translation))
            {
                SetOnTarget("font", LocalizationManager.FindAsset(translation));
            }
        }

        /// <summary>
        /// Writes through the first other component that has a writable property of that name and
        /// type, found by reflection, whereas I2 Localization goes through its registered localize
        /// targets (Text, TextMeshPro and others).
        /// </summary>
        void SetOnTarget(string property, object value)
        {
            foreach (var component in GetComponents<Component>())
            {
                var info = component == this ? null : component.GetType().GetProperty(property);
                if (info != null && info.CanWrite && info.PropertyType.IsInstanceOfType(value))
                {
                    info.SetValue(component, value);
                    return;
                }
            }
        }
    }
}
