// Stand-in for the I2 Localization runtime: looks terms up in the game's English term list (ScriptLocalization.LoadTerms).
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> terms;

        // The English text of a term, or null when the term is unknown.
        public static string GetTermTranslation(string Term)
        {
            if (terms == null)
            {
                terms = ScriptLocalization.LoadTerms();
            }
            string text;
            return terms.TryGetValue(Term, out text) ? text : null;
        }
    }
}
