// Stands in for I2 Localization: term lookup (the term itself when untranslated) and the Localize component.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<(string lang, string term), string> s_texts = new Dictionary<(string, string), string>();
        static string s_language = "English";
        public static event Action OnLocalizeEvent;

        static LocalizationManager() { Engine.Resetting += () => { s_texts.Clear(); OnLocalizeEvent = null; s_language = "English"; CurrentLanguageCode = "en"; }; }

        public static string CurrentLanguageCode { get; set; } = "en";
        public static string CurrentLanguage
        {
            get => s_language;
            set { if (s_language == value) return; s_language = value; LocalizeAll(); }
        }

        /// <summary>Stand-in only: gives term a translation in language (the current one when null).</summary>
        public static void AddTranslation(string term, string text, string language = null) => s_texts[(language ?? s_language, term)] = text;

        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true)
        {
            Translation = null;
            return Term != null && s_texts.TryGetValue((s_language, Term), out Translation);
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true)
            => TryGetTranslation(Term, out var t, FixForRTL) ? t : Term;

        public static void LocalizeAll(bool Force = false) => OnLocalizeEvent?.Invoke();
    }

    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm = "";
        [SerializeField] string mTermSecondary = "";
        public string Term { get => mTerm; set => SetTerm(value); }

        void OnEnable() { LocalizationManager.OnLocalizeEvent += OnLocalizeAll; OnLocalize(); }
        void OnDisable() => LocalizationManager.OnLocalizeEvent -= OnLocalizeAll;
        void OnLocalizeAll() { if (this) OnLocalize(true); }

        public void SetTerm(string primary) { mTerm = primary ?? ""; OnLocalize(true); }
        public void SetTerm(string primary, string secondary) { mTermSecondary = secondary ?? ""; SetTerm(primary); }

        /// <summary>Writes the term's translation into the text component beside it; with no term, the text is the term.</summary>
        public void OnLocalize(bool Force = false)
        {
            var tmp = GetComponent<TMP_Text>();
            var ui = GetComponent<UnityEngine.UI.Text>();
            if (string.IsNullOrEmpty(mTerm)) mTerm = tmp != null ? tmp.text : ui != null ? ui.text : "";
            if (string.IsNullOrEmpty(mTerm)) return;
            var s = LocalizationManager.GetTermTranslation(mTerm);
            if (tmp != null) tmp.text = s;
            else if (ui != null) ui.text = s;
        }
    }
}
