/*
 * Maps between two-letter language codes, English language names and regional suffixes of a site's
 * domain, using fixed tables. Several codes are aliases of one language (for example "ja" and
 * "jp"), and GetLangCodes returns a whole alias group. GetAutoLanguage derives a name from the
 * current thread's culture through GetLangName. Unknown input falls back to "English", "en" or
 * ".com".
 */
using System;
using System.Collections.Generic;

namespace Zenvitor.CommUtilities.Base.V2.Helpers
{
    public class LangHelper
    {
        /// <summary>
        /// 根据系统当前的语言自动获取语言名称
        /// </summary>
        /// <returns></returns>
        public static string GetAutoLanguage()
        {
            // CurrentCulture.Name is like "de-DE"; the invariant culture has an empty name and
            // yields "English".
            string Culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            if (string.IsNullOrEmpty(Culture))
            {
                return "English";
            }
            // Only the first two characters are used, e.g. "de-DE" gives "de" and then "German"; a
            // culture name whose language part is not in the table, such as "en-US", also gives
            // "English".
            return LangHelper.GetLangName(Culture.Substring(0, 2));
        }

        /// <summary>
        /// 对照表的方法，根据语言代码，得到语言名称
        /// </summary>
        /// <param name="langCode"></param>
        /// <returns></returns>
        public static string GetLangName(string langCode)
        {
            // An empty code is replaced by the auto-detected full name, e.g. "German", which is
            // longer than two characters and is then normalized by GetCorrectLangName;
            // GetAutoLanguage always passes a non-empty two-character code back, so the two do not
            // recurse endlessly.
            if (string.IsNullOrEmpty(langCode))
                langCode = GetAutoLanguage();
            // Longer input is treated as a name, not a code; the length is checked before
            // trimming, so " fr" goes to the name lookup and returns "English".
            if (langCode.Length > 2)
                return GetCorrectLangName(langCode);
            // Codes are matched case-insensitively, e.g. "FR" becomes "fr" and returns "French".
            langCode = langCode.ToLower().Trim();
            switch (langCode)
            {
                case "fr":
                    return "French";
                case "de":
                    return "German";
                case "it":
                    return "Italian";
                case "es":
                    return "Spanish";
                case "pt":
                // "br" is an alias of "pt"; both give "PortugueseBrazil".
                case "br":
                    return "PortugueseBrazil";
                case "nl":
                    return "Dutch";
                case "jp":
                case "ja":
                    return "Japanese";
                case "cn":
                case "zh":
                // "hk" is grouped with the simplified Chinese codes, while only "tw" gives
                // "ChineseTraditional".
                case "hk":
                    return "ChineseSimplified";
                case "tw":
                    return "ChineseTraditional";
                case "cz":
                case "cs":
                    return "Czech";
                case "dk":
                case "da":
                    return "Danish";
                case "fi":
                    return "Finnish";
                case "gr":
                case "el":
                    return "Greek";
                case "hu":
                    return "Hungarian";
                case "no":
                    return "Norwegian";
                case "pl":
                    return "Polish";
                case "se":
                case "sv":
                    return "Swedish";
                case "tr":
                    return "Turkish";
                case "sl":
                    return "Slovenian";
                case "ru":
                    return "Russian";

                // Any other two-character code, including "en", gives "English".
                default:
                    return "English";
            }

        }

        /// <summary>
        /// Returns the supported name matching langName case-insensitively, with its canonical
        /// casing, e.g. "chinesesimplified" gives "ChineseSimplified"; anything unmatched gives
        /// "English".
        /// </summary>
        internal static string GetCorrectLangName(string langName)
        {
            // Only the exact spelling "Portuguese" is remapped; "portuguese" does not match the
            // list and gives "English".
            if (langName == "Portuguese")
                langName = "PortugueseBrazil";
            // Every name GetLangName returns from its switch is in this list, so passing one back
            // returns it unchanged.
            List<string> allSupportLanguages = new List<string>() {"ChineseSimplified","ChineseTraditional","Czech","Danish","Dutch","English","Finnish","French","German","Greek","Hungarian","Italian","Japanese","Norwegian","Polish","PortugueseBrazil","Spanish","Swedish","Turkish","Slovenian","Russian" }; 
            foreach (string str in allSupportLanguages)
            {
                if (str.ToLower() == langName.ToLower())
                    return str;
            }
            return "English";
        }

        /// <summary>
        /// 用语言代码拼接官网的域名
        /// </summary>
        /// <param name="url"></param>
        /// <param name="langCode"></param>
        /// <returns></returns>
        internal static string SplicingUrlByCode(string url, string langCode)
        {
            // Selects a suffix by exact, case-sensitive code, so "DE" falls to the default ".com";
            // "sl" and "ru" also get ".com".
            string domainextension = "";
            switch (langCode)
            {
                case "en":
                    domainextension = ".com";
                    break;
                case "fr":
                    domainextension = ".fr";
                    break;
                case "de":
                    domainextension = ".de";
                    break;
                case "it":
                    domainextension = ".it";
                    break;
                case "es":
                    domainextension = ".es";
                    break;
                case "pt":
                case "br":
                    // Both Portuguese codes replace ".com" with ".com.br", so the text keeps its
                    // ".com" and gains ".br".
                    domainextension = ".com.br";
                    break;
                case "nl":
                    domainextension = ".nl";
                    break;
                case "jp":
                case "ja":
                    domainextension = ".jp";
                    break;
                case "cn":
                case "zh":
                case "hk":
                    domainextension = ".cn";
                    break;
                case "tw":
                    domainextension = ".tw";
                    break;
                case "cz":
                case "cs":
                    domainextension = ".cz";
                    break;
                case "dk":
                case "da":
                    domainextension = ".dk";
                    break;
                case "fi":
                    domainextension = ".fi";
                    break;
                case "gr":
                case "el":
                    domainextension = ".gr";
                    break;
                case "hu":
                    domainextension = ".hu";
                    break;
                case "no":
                    // Norwegian and Turkish change the host name instead of the top-level domain,
                    // e.g. "x.com" becomes "x-no.com".
                    domainextension = "-no.com";
                    break;
                case "pl":
                    domainextension = ".pl";
                    break;
                case "se":
                case "sv":
                    domainextension = ".se";
                    break;
                case "tr":
                    domainextension = "-tr.com";
                    break;
                default:
                    domainextension = ".com";
                    break;
            }
            // String.Replace changes every ".com" in the text, including any in a path or query,
            // not just the one in the host.
            return url.Replace(".com", domainextension);
        }

        /// <summary>
        /// 对照表的方法，根据语言名称，得到语言代码
        /// </summary>
        /// <param name="LangName"></param>
        /// <returns></returns>
        public static string GetLangCode(string LangName)
        {
            // Any two-character input is returned lowercased without checking it against the
            // table, e.g. "EN" gives "en"; null input throws at Length.
            if (LangName.Length == 2)
                return LangName.ToLower();
            // Names are matched exactly and case-sensitively, with aliases such as "Deutsch",
            // "Nederlands", "Janpanese" and "Chinese"; every code returned here maps back to the
            // same name in GetLangName, e.g. "Danish" gives "da" and "da" gives "Danish".
            switch (LangName)
            {
                case "French":
                    return "fr";
                case "German":
                case "Deutsch":
                    return "de";
                case "Italian":
                    return "it";
                case "Spanish":
                    return "es";
                case "PortugueseBrazil":
                case "Portuguese":
                    return "pt";
                case "Dutch":
                case "Nederlands":
                    return "nl";
                case "Japanese":
                case "Janpanese":
                    return "jp";
                case "Chinese":
                case "ChineseSimplified":
                    return "zh";
                case "ChineseTraditional":
                    return "tw";
                case "Czech":
                    return "cz";
                case "Danish":
                    return "da";
                case "Finnish":
                    return "fi";
                case "Greek":
                    return "gr";
                case "Hungarian":
                    return "hu";
                case "Norwegian":
                    return "no";
                case "Polish":
                    return "pl";
                case "Swedish":
                    return "se";
                case "Turkish":
                    return "tr";
                case "Slovenian":
                    return "sl";
                case "Russian":
                    return "ru";
                // Unlisted names, including "English" and lowercase spellings like "french", give
                // "en".
                default:
                    return "en";
            }
        }

        /// <summary>
        /// 根据全球语言代码的标准，取出另外那个重复的语言代码
        /// </summary>
        /// <param name="LangCode"></param>
        /// <returns></returns>
        public static string[] GetLangCodes(string LangCode)
        {
            // Matching is exact and case-sensitive; e.g. "zh" gives {"hk", "zh", "cn"}, while "fr"
            // or "JA" is returned alone as {"fr"} or {"JA"}.
            switch (LangCode)
            {
                case "jp":
                case "ja":
                    return new string[] { "jp", "ja" };
                case "cn":
                case "zh":
                case "hk":
                    return new string[] { "hk", "zh", "cn" };
                case "cz":
                case "cs":
                    return new string[] { "cz", "cs" };
                case "dk":
                case "da":
                    return new string[] { "dk", "da" };
                case "gr":
                case "el":
                    return new string[] { "gr", "el" };
                case "se":
                case "sv":
                    return new string[] { "se", "sv" };
                case "pt":
                case "br":
                    return new string[] { "pt", "br" };
                default:
                    return new string[] { LangCode };
            }
        }

    }
}
