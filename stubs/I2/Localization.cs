// Stands in for I2 Localization: term lookup (the term itself when untranslated) and the Localize component.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>();

        static LocalizationManager() { Engine.Resetting += s_texts.Clear; }

        /// <summary>Stand-in only: gives term a translation.</summary>
        public static void AddTranslation(string term, string text) => s_texts[term] = text;

        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true)
        {
            Translation = null;
            return Term != null && s_texts.TryGetValue(Term, out Translation);
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true)
            => TryGetTranslation(Term, out var t, FixForRTL) ? t : Term;
    }

    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm = "";
        [SerializeField] string mTermSecondary = "";
        public string Term { get => mTerm; set => SetTerm(value); }

        void OnEnable() => OnLocalize();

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
