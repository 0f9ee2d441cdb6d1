// Stand-in for I2 Localization (namespace I2.Loc), an outside Unity asset that is not here, and for the
// ScriptLocalization class it generates. No language data ships, so a term translates to itself.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        /// <summary>The translation of a term: here the term itself (empty for null).</summary>
        public static string Get(string term)
        {
            return term ?? string.Empty;
        }
    }

    /// <summary>Keeps a term and shows its translation in the text component on the same object.</summary>
    public class Localize : MonoBehaviour
    {
        public string Term = string.Empty;
        public string SecondaryTerm = string.Empty;

        void Start()
        {
            OnLocalize();
        }

        public void SetTerm(string primary, string secondary)
        {
            if (primary != null)
                Term = primary;
            if (secondary != null)
                SecondaryTerm = secondary;
            OnLocalize();
        }

        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(Term))
                return;
            string translation = ScriptLocalization.Get(Term);
            TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                tmp.text = translation;
                return;
            }
            Text uiText = GetComponent<Text>();
            if (uiText != null)
                uiText.text = translation;
        }
    }
}
