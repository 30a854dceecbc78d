/*
 * Looks up translated UI strings by term through LocalizationManager, falling back to the term
 * itself, and reads the embedded English term list into a dictionary. Each named property fetches
 * the term spelled exactly like the property. A term with no translation therefore shows up on
 * screen as that raw name, e.g. notenoughcoinsforroom.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            // Forwards with FixForRTL false, so both overloads end in the same lookup.
            return Get(Term, false);
        }

        // An unknown term gives the term itself, never null.
        public static string Get(string Term, bool FixForRTL)
        {
            string text = LocalizationManager.GetTermTranslation(Term);
            return text != null ? text : Term;
        }

        // Reads the English term list (src/I2/Loc/English.txt, embedded): one "term=text" a line, "\n" for a line break.
        public static Dictionary<string, string> LoadTerms()
        {
            var terms = new Dictionary<string, string>();
            Assembly assembly = typeof(ScriptLocalization).Assembly;
            // Every manifest resource whose name ends in English.txt is read, in the order the
            // assembly lists them. A term found again, in the same file or a later one, replaces
            // the earlier text.
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith("English.txt")) continue;
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first '=' splits the line, so the text may hold more of them:
                        // "a=b=c" gives term "a" with text "b=c".
                        int separator = line.IndexOf('=');
                        // A line with no '=' (-1) or one starting with '=' (0) would give no term
                        // or an empty one, so it is skipped; blank lines are passed over the same
                        // way.
                        if (separator <= 0) continue;
                        // The two characters backslash and n in the file become a real line break;
                        // any spaces around the term are kept as part of the key.
                        terms[line.Substring(0, separator)] = line.Substring(separator + 1).Replace("\\n", "\n");
                    }
                }
            }
            // Empty when no matching resource is embedded.
            return terms;
        }

        /// <summary>
        /// Each property below calls Get on every read, so its text follows whatever
        /// LocalizationManager returns at that moment.
        /// </summary>
        public static string Level { get { return Get("Level"); } }
        public static string areyousuretorestart { get { return Get("areyousuretorestart"); } }
        public static string bigprize { get { return Get("bigprize"); } }
        public static string bonus_coin { get { return Get("bonus_coin"); } }
        public static string bonus_ticket { get { return Get("bonus_ticket"); } }
        public static string buy { get { return Get("buy"); } }
        public static string cancel { get { return Get("cancel"); } }
        public static string connectionlost { get { return Get("connectionlost"); } }
        public static string distance { get { return Get("distance"); } }
        public static string eliminated { get { return Get("eliminated"); } }
        public static string error { get { return Get("error"); } }
        public static string gainmultiplier { get { return Get("gainmultiplier"); } }
        public static string go { get { return Get("go"); } }
        public static string lanesettings { get { return Get("lanesettings"); } }
        public static string no { get { return Get("no"); } }
        public static string notenoughcoinsforitem { get { return Get("notenoughcoinsforitem"); } }
        public static string notenoughcoinsforroom { get { return Get("notenoughcoinsforroom"); } }
        public static string ok { get { return Get("ok"); } }
        public static string opponentrejected { get { return Get("opponentrejected"); } }
        public static string pleaseconfirm { get { return Get("pleaseconfirm"); } }
        public static string pleasewaitopponent { get { return Get("pleasewaitopponent"); } }
        public static string prize { get { return Get("prize"); } }
        public static string racesettings { get { return Get("racesettings"); } }
        public static string rematch { get { return Get("rematch"); } }
        public static string rematchoffer { get { return Get("rematchoffer"); } }
        public static string seconds { get { return Get("seconds"); } }
        public static string time { get { return Get("time"); } }
        public static string unknownerror { get { return Get("unknownerror"); } }
        public static string warning { get { return Get("warning"); } }
        public static string yes { get { return Get("yes"); } }
        public static string youaredisconnected { get { return Get("youaredisconnected"); } }
    }
}
