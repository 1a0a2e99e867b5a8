using System;
using System.Text.RegularExpressions;
using Utils;

namespace Utils.Text
{
    /// <summary>
    /// Knihovna regulárních výrazů
    /// </summary>
    public class RegularExpressions
    {
        /// <summary>
        /// Matches the whole input: either a dot-separated local part or a quoted string, then @,
        /// then either a dotted host name or a bracketed IPv4 or tagged address literal. IgnoreCase
        /// makes the a-z ranges accept upper-case letters too.
        /// </summary>
        public static readonly Regex _emailRegex = new Regex(
        @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*|" +
        @"""(?:[\x01-\x08\x0b\x0c\x0e-\x1f\x21\x23-\x5b\x5d-\x7f]|\\[\x01-\x09\x0b\x0c\x0e-\x7f])*"")@" +
        @"(?:(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?|\[" +
        @"(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?|" +
        @"[a-z0-9-]*[a-z0-9]:(?:[\x01-\x08\x0b\x0c\x0e-\x1f\x21-\x5a\x53-\x7f]|\\[\x01-\x09\x0b\x0c\x0e-\x7f])+)\])\z", 
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// Test zda password vyhovuje upřesnění sémantiky heslo je libovolný řetězec dlohý jako minmálně 6 znaků 
        /// který nesmí obsahovat mezera ani na počátku ani na konci řetezce
        /// </summary>
        /// <param name="password">Heslo k otestování.</param>
        /// <returns>Zda password vyhovuje upřesnění sémantiky.</returns>
        public static bool IsPasswordCorrect(string password)
        {
            // Null and empty passwords are rejected before indexing, so password[0] cannot throw.
            if (password == null) return false;
            if (password.Length < 1) return false;
            // Only a plain space at either end is rejected; tabs or other whitespace at the ends
            // pass. Inner spaces are allowed.
            if (password[0] == ' ') return false;
            if (password[password.Length - 1] == ' ') return false;
            // Example: "abcde" fails (length 5), "abc def" passes (length 7, no space at the
            // ends).
            return password.Length >= 6;
        }

        /// <summary>
        /// Regulární výraz ověřující formát e-mailu.
        /// </summary>
        public static Regex EmailRegex
        {
            get { return _emailRegex; }
        }
        public static readonly Regex MsisdnRegex = new Regex(@"^(\+[0-9]{3})?[0-9 ]{6,50}\z");
        
        /// <summary>
        /// Escapuje znaky specialní pro výraz  [] (třída znaků )
        /// </summary>
        public static string EscapeClassChars(string chars)
        {
            // Example: "a-z]" becomes "a\-z\]". The backslash is escaped first, so the step doubles
            // only backslashes already present in the input and the escapes added later stay
            // single.
            string res = chars;
            foreach (Char ch in ClassSpecialChars)
                res = res.Replace(ch.ToString(), "\\" + ch);
            return res;
        }

        /// <summary>
        /// Znaky specialní pro výraz  [] (třída znaků )
        /// </summary>
        public static string ClassSpecialChars
        {
            get
            {
                // The order matters: '\' is handled first, so escapes added later are not doubled.
                // Moving '\' after another character would double the escapes added for it.
                return "\\]-[^";
            }
        }
    }
}
