/*
 * Static helpers turn language names, two-letter codes and their aliases into one another through
 * fixed switch tables, and resolve native display names through an alias list. Per-component texts
 * come from PrivateLang objects stored by the full name of the calling assembly, so each assembly
 * must call Init before it uses Get, LangInfos or CurrentLanguageName. Setting CurrentLanguageName
 * pushes the value into every stored instance and then raises CurrentLanguageChanged. GetComm
 * reads a separate cache of XML resource tables shared by all callers. The path is current
 * language, then English, then a "#Key#" marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Resources;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Xml;
namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// All state is static. Instance lookups go through Assembly.GetCallingAssembly, so the
    /// assembly that calls a member decides which registered PrivateLang answers.
    /// </summary>
    [Obsolete()]
    public class Lang
    {
        public delegate void CurrentLanguageChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Holds the combined subscriber list. It is null while nobody is subscribed, which is why
        /// the CurrentLanguageName setter checks it before invoking.
        /// </summary>
        private static CurrentLanguageChangedEventHandler CurrentLanguageChangedEvent;
        public static event CurrentLanguageChangedEventHandler CurrentLanguageChanged
        {
            add
            {
                CurrentLanguageChangedEventHandler handler = CurrentLanguageChangedEvent;
                CurrentLanguageChangedEventHandler snapshot;
                // Lock-free subscribe: build a new combined delegate from a snapshot and swap it
                // in only if the field still equals that snapshot. If another thread changed the
                // field in between, CompareExchange returns the newer value and the loop retries
                // with it.
                do
                {
                    snapshot = handler;
                    CurrentLanguageChangedEventHandler combined = (CurrentLanguageChangedEventHandler)Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange(ref CurrentLanguageChangedEvent, combined, snapshot);
                }
                while (handler != (Object)snapshot);
            }
            remove
            {
                CurrentLanguageChangedEventHandler handler = CurrentLanguageChangedEvent;
                CurrentLanguageChangedEventHandler snapshot;
                do
                {
                    snapshot = handler;
                    // Delegate.Remove returns null once the last handler is gone, which resets the
                    // field to the no-subscriber state.
                    CurrentLanguageChangedEventHandler remaining = (CurrentLanguageChangedEventHandler)Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange(ref CurrentLanguageChangedEvent, remaining, snapshot);
                }
                while (handler != (Object)snapshot);
            }
        }
        public static bool IsCurrentLanguageChinese(string Lang, bool SimplifiedOnly = false)
        {
            // Only whole lowercase tokens match, so a culture name like "zh-CN" returns false
            // while "zh" or "ChineseTraditional" returns true.
            List<String> lstLang = new List<string>() { "zh", "cn", "hk", "tw", "chinesesimplified", "chinesetraditional", "chinese" };
            // The simplified list drops "tw" and "chinesetraditional" but keeps "hk".
            if (SimplifiedOnly)
                lstLang = new List<string>() { "zh", "cn", "hk", "chinesesimplified", "chinese" };

            // Null or empty input is treated as not Chinese rather than falling back to the thread
            // culture.
            if (string.IsNullOrEmpty(Lang))
                return false;
            Lang = Lang.ToLower();
            if (lstLang.Contains(Lang))
                return true;
            else
                return false;
        }
        public static string GetAutoLanguage()
        {
            // An empty name comes from the invariant culture. Otherwise the first two letters are
            // mapped, e.g. "de-DE" gives "de", which GetLangName turns into "German".
            string s = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            if (string.IsNullOrEmpty(s))
                return "English";
            return Lang.GetLangName(s.Substring(0, 2));
        }

        public static string[] GetLangCodes(string LangCode)
        {
            // The match is case-sensitive and expects lowercase codes. Every alias of one language
            // yields the same array, so callers can test all spellings of a code.
            switch (LangCode)
            {
                case "zh":
                case "cn":
                case "hk":
                    {
                        // The order matters to GetLanguageDisplayName, which takes the first
                        // element found in its table. For "cn" that is "zh", because "hk" has no
                        // entry.
                        return new string[] { "hk", "zh", "cn" };
                    }
                case "cz":
                case "cs":
                    {
                        return new string[] { "cz", "cs" };
                    }
                case "dk":
                case "da":
                    {
                        return new string[] { "dk", "da" };
                    }
                case "gr":
                case "el":
                    {
                        return new string[] { "gr", "el" };
                    }
                case "se":
                case "sv":
                    {
                        return new string[] { "se", "sv" };
                    }
                case "ja":
                case "jp":
                    {
                        // "jp" comes first because the display table and GetLangCode use "jp", not
                        // "ja".
                        return new string[] { "jp", "ja" };
                    }
                case "pt":
                case "br":
                    {
                        // With "pt" first, a plain alias lookup resolves to the PT display name.
                        // GetLanguageDisplayName handles "br" before reaching this array.
                        return new string[] { "pt", "br" };
                    }
                default:
                    {
                        // An unknown code comes back alone and unchanged, e.g. "tw" gives { "tw"
                        // }.
                        return new string[] { LangCode };
                    }
            }
        }
        /// <summary>
        /// 根据语言名称获取语言的缩写，如ChineseSimplified的zh。两个字母的简写则转为小写返回，无法识别的返回en
        /// </summary>
        public static string GetLangCode(string LangName)
        {
            // Any two-character input counts as a code and is lowercased without checking it, so
            // "XY" returns "xy". A null LangName throws here before any fallback.
            if (LangName.Length == 2)
                return LangName.ToLower();
            else
                switch (LangName)
                {
                    case "French":
                        {
                            return "fr";
                        }
                    case "German":
                    case "Deutsch":
                        {
                            return "de";
                        }
                    case "Italian":
                        {
                            return "it";
                        }
                    case "Spanish":
                        {
                            return "es";
                        }
                    case "Portuguese":
                    case "PortugueseBrazil":
                        {
                            return "pt";
                        }
                    case "Dutch":
                    case "Nederlands":
                        {
                            return "nl";
                        }
                    // Both spellings map to "jp", the code the display table uses.
                    case "Janpanese":
                    case "Japanese":
                        {
                            return "jp";
                        }
                    case "Chinese":
                    case "ChineseSimplified":
                        {
                            return "zh";
                        }
                    case "ChineseTraditional":
                        {
                            return "tw";
                        }
                    case "Czech":
                        {
                            return "cz";
                        }
                    case "Danish":
                        {
                            return "da";
                        }
                    case "Finnish":
                        {
                            return "fi";
                        }
                    case "Greek":
                        {
                            return "gr";
                        }
                    case "Hungarian":
                        {
                            return "hu";
                        }
                    case "Norwegian":
                        {
                            return "no";
                        }
                    case "Polish":
                        {
                            return "pl";
                        }
                    case "Swedish":
                        {
                            return "se";
                        }
                    case "Turkish":
                        {
                            return "tr";
                        }
                    case "Slovenian":
                        {
                            return "sl";
                        }
                    case "Russian":
                        {
                            return "ru";
                        }
                    case "Korean":
                    case "Korea":
                        {
                            return "ko";
                        }
                    // Name matching is case-sensitive, so "french" or an unknown name falls
                    // through to "en".
                    default:
                        {
                            return "en";
                        }
                }
        }

        internal static string GetCorrectLangName(string langName)
        {
            // "Portuguese" is rewritten so it resolves to the Brazilian table, matching how
            // GetLangName maps "pt".
            if (langName == "Portuguese")
            {
                langName = "PortugueseBrazil";
            }
            string[] array = new string[]
            {
                "ChineseSimplified",
                "ChineseTraditional",
                "Czech",
                "Danish",
                "Dutch",
                "English",
                "Finnish",
                "French",
                "German",
                "Greek",
                "Hungarian",
                "Italian",
                "Japanese",
                "Norwegian",
                "Polish",
                "PortugueseBrazil",
                "Spanish",
                "Swedish",
                "Turkish",
                "Slovenian",
                "Russian",
                "Korean"
            };
            // The comparison ignores case and returns the list's own spelling, so "german" comes
            // back as "German".
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].ToLower() == langName.ToLower())
                {
                    return array[i];
                }
            }
            // Any name outside the list, such as "Klingon", falls back to "English".
            return "English";
        }

        /// <summary>
        /// 根据LangCode(zh或chinesesimplified)获取语言的名称（ChineseSimplified）
        /// </summary>
        public static string GetLangName(string langCode)
        {
            // With no code given, the thread culture decides. GetAutoLanguage calls back here with
            // a two-letter code, so the recursion ends after one step.
            if (string.IsNullOrEmpty(langCode))
            {
                langCode = GetAutoLanguage();
            }
            // Longer input is taken as a full name and only checked against the known names. This
            // test runs before trimming, so " de " with spaces takes the name path.
            if (langCode.Length > 2)
            {
                return GetCorrectLangName(langCode);
            }
            // Several aliases share one name, e.g. "cn" and "hk" both give "ChineseSimplified",
            // while only "tw" gives "ChineseTraditional".
            switch (langCode.ToLower().Trim())
            {
                case "fr":
                    {
                        return "French";
                    }
                case "de":
                    {
                        return "German";
                    }
                case "it":
                    {
                        return "Italian";
                    }
                case "es":
                    {
                        return "Spanish";
                    }
                case "pt":
                case "br":
                    {
                        return "PortugueseBrazil";
                    }
                case "nl":
                    {
                        return "Dutch";
                    }
                case "ja":
                case "jp":
                    {
                        return "Japanese";
                    }
                case "zh":
                case "cn":
                case "hk":
                    {
                        return "ChineseSimplified";
                    }
                case "tw":
                    {
                        return "ChineseTraditional";
                    }
                case "cs":
                case "cz":
                    {
                        return "Czech";
                    }
                case "da":
                case "dk":
                    {
                        return "Danish";
                    }
                case "fi":
                    {
                        return "Finnish";
                    }
                case "el":
                case "gr":
                    {
                        return "Greek";
                    }
                case "hu":
                    {
                        return "Hungarian";
                    }
                case "no":
                    {
                        return "Norwegian";
                    }
                case "pl":
                    {
                        return "Polish";
                    }
                case "se":
                case "sv":
                    {
                        return "Swedish";
                    }
                case "tr":
                    {
                        return "Turkish";
                    }
                case "sl":
                    {
                        return "Slovenian";
                    }
                case "ru":
                    {
                        return "Russian";
                    }
                case "ko":
                    {
                        return "Korean";
                    }
                // Unknown codes, including "en", resolve to "English".
                default:
                    {
                        return "English";
                    }
            }
        }

        public static string GetLanguageDisplayName(string langNameOrCode)
        {
            string display;
            // Both names and codes are normalised first. "Swedish" becomes "se" and then { "se",
            // "sv" }, and "hk" stays "hk" and becomes { "hk", "zh", "cn" }.
            string[] cs = GetLangCodes(GetLangCode(langNameOrCode));
            // Keys follow the codes GetLangCode produces ("cz", "gr", "jp", "se"), not every ISO
            // alias. That is why the alias array from GetLangCodes is searched.
            Dictionary<string, string> codes = new Dictionary<string, string>() {
                {"cz","Čeština"}
                , {"da","Dansk"}
                , {"de","Deutsch"}
                , {"gr","Ελληνικά"}
                , {"es","Español"}
                , {"fi","Suomi"}
                , {"fr","Français"}
                , {"hu","Magyar"}
                , {"it","Italiano"}
                , {"jp","日本語"}
                , {"nl","Nederlands"}
                , {"no","Norsk"}
                , {"pl","Polski"}
                , {"pt","Português(PT)"}
                , {"br","Português(BR)"}
                , {"se","Svenska"}
                , {"tr","Türkçe"}
                , {"tw","中文繁體"}
                , {"zh","中文简体"}
                , {"ko","한국어"}

            };
            // Checked before the alias loop because GetLangCode turns "PortugueseBrazil" into
            // "pt", which would otherwise show the PT label. The match is exact and
            // case-sensitive.
            if (langNameOrCode == "PortugueseBrazil" || langNameOrCode == "br")
                display = codes["br"];
            else if (langNameOrCode == "Portuguese" || langNameOrCode == "pt")
                display = codes["pt"];
            else
            {
                // The first alias with an entry wins. "hk" misses, then "zh" hits and returns
                // 中文简体.
                foreach (string s in cs)
                {
                    if (codes.ContainsKey(s))
                    {
                        display = codes[s];
                        return display;
                    }
                }
                // Reached when no alias has an entry, e.g. "en" or "Russian" ("ru").
                display = "English";
            }
            return display;
        }

        private static void SetLangInstance(string AssemblyName, PrivateLang LangInstance)
        {
            // A second Init from the same assembly replaces its earlier instance rather than
            // adding one.
            if (m_dict.ContainsKey(AssemblyName))
                m_dict[AssemblyName] = LangInstance;
            else
                m_dict.Add(AssemblyName, LangInstance);
        }

        private static PrivateLang GetLangInstance(string AssemblyName)
        {
            // Fails loudly when the calling assembly never ran Init, instead of returning another
            // assembly's texts.
            if (m_dict.ContainsKey(AssemblyName))
                return m_dict[AssemblyName];
            else
                throw new Exception(string.Format("Coult not find the language instance with assembly name '{0}', forgot call the Init function?", AssemblyName));
        }
        /// <summary>
        /// One PrivateLang per assembly, keyed by Assembly.FullName, filled only through Init.
        /// </summary>
        private static Dictionary<string, PrivateLang> m_dict = new Dictionary<string, PrivateLang>();
        public static LangInfo[] LangInfos
        {
            // The assembly that reads this property picks the instance. A call routed through a
            // helper in another assembly looks up that assembly instead.
            get { return GetLangInstance(Assembly.GetCallingAssembly().FullName).LangInfos; }
        }

        public static string CurrentLanguageName
        {
            // The getter reads only the caller's instance, but the setter below writes to all of
            // them.
            get { return GetLangInstance(Assembly.GetCallingAssembly().FullName).CurrentLanguageName; }
            set
            {
                // Every registered component switches together, so the event fires once after all
                // instances agree. Nothing is validated here; the value goes straight to each
                // PrivateLang.
                foreach (KeyValuePair<string, PrivateLang> item in m_dict)
                    item.Value.CurrentLanguageName = value;
                // The sender is always null, so handlers cannot tell who changed the language and
                // should read CurrentLanguageName again.
                if (CurrentLanguageChangedEvent != null)
                    CurrentLanguageChangedEvent(null, EventArgs.Empty);
            }
        }


        public static string Get(string Key, bool isAttrib = false, bool ReturnEnglishIfDoesnExist = false)
        {
            // All three arguments pass through unchanged to the caller's PrivateLang, and its
            // exception surfaces if Init was skipped.
            return GetLangInstance(Assembly.GetCallingAssembly().FullName).Get(Key, isAttrib, ReturnEnglishIfDoesnExist);
        }
        //用于common项目中
        private static Dictionary<string, Hashtable> m_comm_lang_map = new Dictionary<string, Hashtable>();

        public static string GetComm(string Key)
        {
            // The one-argument call binds here rather than to the optional-parameter overload, and
            // both end in the same lookup with no suffix.
            return GetComm(Key, "");
        }

        /// <summary>
        /// Builds a key-to-text table from an embedded XML resource the first time a language is
        /// asked for, then serves it from the cache. On any failure it returns null and caches
        /// nothing, so the next call tries again.
        /// </summary>
        public static Hashtable GetCommLangTable(string languageName = "")
        {
            try
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    // An empty argument means the application's configured language.
                    languageName = CommInfo.AppInfo.Language;
                }
                if (!m_comm_lang_map.ContainsKey(languageName))
                {
                    // GetLangName's result is used only when languageName is still empty here.
                    // Otherwise the resource name is built from languageName as given, e.g.
                    // "German" loads "German.xml".
                    string lang = GetLangName(languageName);

                    if (!string.IsNullOrEmpty(languageName))
                    {
                        lang = languageName;
                    }

                    //解决PortugueseBrazil在window8上显示为Portuguese的问题
                    if (lang == "Portuguese")
                    {
                        lang = "PortugueseBrazil";
                    }

                    // A language with no matching resource silently gets the English texts, but
                    // they are cached under the requested name.
                    Stream str = Utils.GetResource(lang + ".xml");
                    if (str == null)
                    {
                        str = Utils.GetResource("English.xml");
                    }
                    Hashtable htabComponnetInfo = new Hashtable();
                    XmlDocument doc = new System.Xml.XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities that the
                    // resource may reference.
                    doc.XmlResolver = null;
                    doc.Load(str);
                    str.Dispose();
                    // Only item elements directly under the Lang root are read. Other elements are
                    // ignored.
                    XmlNodeList nodeList = doc.SelectNodes("/Lang/item");

                    foreach (XmlNode node in nodeList)
                    {
                        // An item without a name attribute throws here, and the catch below makes
                        // the whole table come back as null.
                        string key = node.Attributes["name"].InnerText.Trim();
                        string value = node.InnerText.Trim();

                        //避免有重复key抛异常
                        if (!htabComponnetInfo.ContainsKey(key))
                            htabComponnetInfo.Add(key, value);
                    }
                    // Storing the table under the requested name means later calls skip the
                    // resource and XML work entirely.
                    m_comm_lang_map.Add(languageName, htabComponnetInfo);
                }
                return m_comm_lang_map[languageName];
            }
            catch (Exception ex)
            {
            }
            // Reached only after an exception, which GetComm then turns into the "#Key#" marker.
            return null;
        }

        public static string GetComm(string Key, string AppendSymbol = "")
        {
            try
            {
                // Uses the application language each time, so a change to
                // CommInfo.AppInfo.Language takes effect on the next lookup without clearing the
                // cache.
                Hashtable hashtable = Lang.GetCommLangTable();
                if (!hashtable.ContainsKey(Key))
                {
                    // A key missing from the current table is looked up in English. If it is
                    // missing there too, the method falls through to the marker below.
                    hashtable = Lang.GetCommLangTable("English");
                }
                if (hashtable.ContainsKey(Key))
                {
                    // The suffix is added after trimming, e.g. a value " Port " with AppendSymbol
                    // ":" becomes "Port:".
                    string result = hashtable[Key].ToString().Trim();
                    if (!string.IsNullOrEmpty(AppendSymbol))
                    {
                        result += AppendSymbol;
                    }
                    return result;
                }
            }
            catch (Exception)
            {
                // A null table from GetCommLangTable also lands here through ContainsKey, and the
                // exception is not rethrown.
            }
            // Callers always get a non-null string; an unresolved key "Baud" shows as "#Baud#".
            return "#" + Key + "#";
        }
        /// <summary>
        /// Must run from the assembly that will later call Get, LangInfos or CurrentLanguageName,
        /// because that assembly's full name becomes the lookup key.
        /// </summary>
        public static void Init(string LangDir = "", bool ReadImage = true, string[] AppResourceLanguages = null, string AppResourceSubDir = "", string DefaultNamespace = null)
        {
            PrivateLang li = new PrivateLang();
            // Captured here, in the caller's frame, so the instance is tied to the component that
            // initialised it and not to this library.
            li.ApplicationAssembly = System.Reflection.Assembly.GetCallingAssembly();
            li.ApplicationAppResourceSubDir = AppResourceSubDir;
            li.ApplicationDefaultNamespace = DefaultNamespace;
            // The instance is registered before its own Init runs, so it stays registered even if
            // loading throws.
            SetLangInstance(li.ApplicationAssembly.FullName, li);
            li.Init(LangDir, ReadImage, AppResourceLanguages);
        }
    }
}
