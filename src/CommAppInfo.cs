using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvitor.CommUtilities
{
    //This class present app info for statics， you can extended new field from this class
    [Obsolete("仅Unlimited使用")]
    public class CommAppInfo
    {
        /// <summary>
        /// ToDictionary sends this flag as the integer 1 or 0 under "verify_ver", not as a bool.
        /// </summary>
        private bool _PassportOrLicenseNeedVerifyVersion;
        public bool PassportOrLicenseNeedVerifyVersion
        {
            get
            {
                return _PassportOrLicenseNeedVerifyVersion;
            }
            set
            {
                _PassportOrLicenseNeedVerifyVersion = value;
            }
        }
        private enumLicenseLocation _LicenseSaveLocation = enumLicenseLocation.locationFileForCurrentUser;
        public enumLicenseLocation LicenseSaveLocation
        {
            get
            {
                return _LicenseSaveLocation;
            }
            set
            {
                _LicenseSaveLocation = value;
            }
        }
        private enumAppActivateType _ActivateType = enumAppActivateType.enumPassportOnly;
        public enumAppActivateType ActivateType
        {
            get
            {
                return _ActivateType;
            }
            set
            {
                _ActivateType = value;
            }
        }
        private bool _UpdateVIPStatusInside;
        public bool UpdateVIPStatusInside
        {
            get
            {
                return _UpdateVIPStatusInside;
            }
            set
            {
                _UpdateVIPStatusInside = value;
            }
        }
        /// <summary>
        /// Captured once when the instance is created and read-only afterwards. ToDictionary sends
        /// it under the "computer_name" key.
        /// </summary>
        private string _UserName = Environment.UserName;
        public string UserName
        {
            get
            {
                return _UserName;
            }
        }
        private CommProduct.enumProductID _AppID = CommProduct.enumProductID.NONE;
        public CommProduct.enumProductID AppID
        {
            get
            {
                return _AppID;
            }
            set
            {
                _AppID = value;
            }
        }
        public string Name
        {
            get
            {
                return CommProductInfo.Identify;
            }
        }
        public string Brand
        {
            get
            {
                return CommProductInfo.Brand;
            }
        }
        public string Copyright
        {
            get
            {
                return CommProductInfo.CopyRight;
            }
        }
        /// <summary>
        /// Starts unset. Nothing in this class fills it, so a caller has to assign it through the
        /// CommProductInfo setter.
        /// </summary>
        private CommProduct.CommProductInfo m_CommProductInfo;
        public CommProduct.CommProductInfo CommProductInfo
        {
            get
            {
                return m_CommProductInfo;
            }
            set
            {
                m_CommProductInfo = value;
            }
        }
        private string m_LocalizedName = string.Empty;
        public string LocalizedName
        {
            get
            {
                // Falls back to the product info's Name when the stored value is null or empty, so
                // assigning "" restores the fallback rather than clearing the name.
                return string.IsNullOrEmpty(m_LocalizedName) ? m_CommProductInfo.Name : m_LocalizedName;
            }
            set
            {
                m_LocalizedName = value;
            }
        }
        private string _Version = string.Empty;
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
            }
        }
        internal string VersionNumber
        {
            get
            {
                // Built on ValidVersion, which never throws, and strips every dot from the string
                // Utils.GetVer returns. For example, "2.1.0" becomes "210".
                return Utils.GetVer(ValidVersion).Replace(".", "");
            }
        }
        /// <summary>
        /// Captured from the WinForms executable path when the instance is created. The setter lets
        /// a caller point at a different file.
        /// </summary>
        private string _ExecFile = System.Windows.Forms.Application.ExecutablePath;
        internal string ExecFile
        {
            get
            {
                return _ExecFile;
            }
            set
            {
                _ExecFile = value;
            }
        }
        /// <summary>
        /// Resolves Version in three steps. Utils.GetVer first normalizes the string. A null or
        /// empty result falls back to the application's own version, and any other result is parsed
        /// as a System.Version.
        /// </summary>
        internal System.Version ValidVersion
        {
            get
            {
                System.Version result;
                try
                {
                    string ver = Utils.GetVer(Version);
                    if (string.IsNullOrEmpty(ver))
                    {
                        result = My.MyProject.Application.Info.Version;
                    }
                    else
                    {
                        result = new System.Version(ver);
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a string the System.Version constructor rejects,
                    // ends in 0.0.0, so VersionNumber and ToDictionary always get a value.
                    result = new System.Version("0.0.0");
                }
                return result;
            }
        }
        /// <summary>
        /// The "___NONE___" sentinel means not loaded yet. The first read replaces it with the INI
        /// value, and an empty INI value is cached as "" so the file is not read again. Assigning
        /// the sentinel back forces a reload on the next read.
        /// </summary>
        private string m_browsertype = "___NONE___";
        public string BrowserType
        {
            get
            {
                if ((m_browsertype == "___NONE___"))
                {
                    m_browsertype = GetBrowserTypeFromConfig();
                }
                return m_browsertype;
            }
            set
            {
                m_browsertype = value;
            }
        }

        /// <summary>
        /// Looks up the BrowserType key of the [Main] section in the application config INI,
        /// passing "" as the default.
        /// </summary>
        public static string GetBrowserTypeFromConfig()
        {
            return Utils.INI.GetINI("Main", "BrowserType", "", Config.AppConfigFile);
        }

        /// <summary>
        /// Uses the same sentinel caching as BrowserType, loaded through GetWxgaFromConfig.
        /// </summary>
        private string m_wxga = "___NONE___";
        public string Wxga
        {
            get
            {
                if ((m_wxga == "___NONE___"))
                {
                    m_wxga = GetWxgaFromConfig();
                }
                return m_wxga;
            }
            set
            {
                m_wxga = value;
            }
        }

        /// <summary>
        /// Prefers the GAID key of the INI. Only when that is empty does it fall back to the
        /// "appgaid" entry of the decoded TrackInfo dictionary, converted to a string.
        /// </summary>
        public string GetWxgaFromConfig()
        {
            string result = Utils.INI.GetINI("Main", "GAID", "", Config.AppConfigFile);
            if ((string.IsNullOrEmpty(result)))
            {
                //config文件没有，先从 track_setup_data 里取
                result = Convert.ToString(Utils.GetValueFromDictionary(GetAdsTrackInfo(), "appgaid", ""));
            }

            return result;
        }

        /// <summary>
        /// Cached lazily like BrowserType. AppType feeds IsVolType, IsToUsStore, EnableTrack and
        /// the "type" key of ToDictionary, so overriding it through the setter changes all of them.
        /// </summary>
        private string m_apptype = "___NONE___";
        public string AppType
        {
            get
            {
                if ((m_apptype == "___NONE___"))
                {
                    m_apptype = GetAppTypeFromConfig();

                }
                return m_apptype;
            }
            set
            {
                m_apptype = value;
            }
        }

        public bool IsToUsStore
        {
            set { }
            // True when AppType is a gg or bing ad type whose third dash-separated segment is
            // either missing or absent from JudgeIsOfficial's list.
            get { return IsAdsGgUs(AppType) || IsAdsBingUs(AppType); }
        }

        /// <summary>
        /// Reads the AppType key first and falls back to the Type key of the same section only when
        /// AppType is empty. If both are empty, the result is "".
        /// </summary>
        public static string GetAppTypeFromConfig()
        {
            string result = Utils.INI.GetINI("Main", "AppType", "", Config.AppConfigFile);

            if ((string.IsNullOrEmpty(result)))
            {
                result = Utils.INI.GetINI("Main", "Type", "", Config.AppConfigFile);
            }
            return result;
        }

        /// <summary>
        /// None marks the value as not loaded, and the getter replaces it on the first read.
        /// </summary>
        private enumPackageType m_packageType = enumPackageType.None;
        public enumPackageType PackageType
        {
            get
            {
                if ((m_packageType == enumPackageType.None))
                {
                    // The INI text is parsed as an integer and accepted only from 0 to 2. For
                    // example, "1" is cast to the member with value 1, "7" becomes OfficalPackage,
                    // and non-numeric text leaves TryParse's output at 0, which is then cast.
                    string packageTypeStr = Utils.INI.GetINI("Main", "PackageType", "0", Config.AppConfigFile);
                    int packageTypeNumber = 0;
                    int.TryParse(packageTypeStr, out packageTypeNumber);
                    if (((packageTypeNumber >= 0) & (packageTypeNumber <= 2)))
                    {
                        m_packageType = (enumPackageType)packageTypeNumber;
                    }
                    else
                    {
                        m_packageType = enumPackageType.OfficalPackage;
                    }

                    return m_packageType;
                }
                else
                {
                    return m_packageType;
                }
            }
            set
            {
                // The setter applies the same 0 to 2 range check, so an out-of-range cast value is
                // stored as OfficalPackage.
                if (((int)value >= 0) & ((int)value <= 2))
                {
                    m_packageType = value;
                }
                else
                {
                    m_packageType = enumPackageType.OfficalPackage;
                }
            }
        }


        /// <summary>
        /// Stored as an int so that -1 can mean not loaded. The getter then caches the INI value as
        /// either 1 or 0.
        /// </summary>
        private int m_purchase_type = -1;
        public enumPurchaseType PurchaseType
        {
            get
            {
                if ((m_purchase_type == -1))
                {
                    int purchase_type = 0;
                    int.TryParse(Utils.INI.GetINI("Main", "PurchaseType", "0", Config.AppConfigFile), out purchase_type);

                    // Only an INI value of exactly 1 gives 1. A 0, any other number, or unparsable
                    // text all give 0.
                    if ((purchase_type == 1))
                    {
                        m_purchase_type = 1;
                    }
                    else
                    {
                        m_purchase_type = 0;
                    }

                }
                return ((enumPurchaseType)m_purchase_type);
            }
            set
            {
                // Stores the enum's integer value without any range check.
                m_purchase_type = (int)value;
            }
        }

        public bool IsVolType
        {
            get
            {
                bool result;
                // AppType counts as a volume type when it starts with "vol-" in any letter case,
                // such as "VOL-abc", or when Utils.InArray finds it among these names.
                string[] vols = new[] { "v4vol", "ging", "shart", "sinopower", "kronos", "freesoft100", "avanquest" };
                if ((AppType.ToLower().StartsWith("vol-")))
                {
                    result = true;
                }
                else if (Utils.InArray(AppType, vols))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }
        }

        public static bool IsAdsType(string t)
        {
            // Case-insensitive prefix test, so "ADS-x" and "aps-y" both return true. t must be
            // non-null because ToLower is called on it.
            return ((t.ToLower().StartsWith("ads-") | t.ToLower().StartsWith("aps-")));
        }

        /// <summary>
        /// Matches the gg prefix without regard to case, then splits t on '-' and checks the third
        /// segment. "ads-gg" has only two parts and returns true, "ads-gg-fr" returns false because
        /// "fr" is in JudgeIsOfficial's list, and "aps-gg-us" returns true.
        /// </summary>
        public static bool IsAdsGgUs(string t)
        {
            bool result;
            if (((t.ToLower().StartsWith("ads-gg") | t.ToLower().StartsWith("aps-gg"))))
            {

                string[] values = t.Split('-');
                if ((values.Length > 2))
                {
                    result = !JudgeIsOfficial(values[2]);
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Applies the same rule as IsAdsGgUs to the bing prefix. For example, "ads-bing-de" gives
        /// false and "ads-bing" gives true.
        /// </summary>
        public static bool IsAdsBingUs(string t)
        {
            bool result;
            if ((t.ToLower().StartsWith("ads-bing") || t.ToLower().StartsWith("aps-bing")))
            {
                string[] values = t.Split('-');
                if ((values.Length > 2))
                {
                    result = !JudgeIsOfficial(values[2]);
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        internal bool EnableTrack
        {
            get
            {
                // Requires both a specific product ID and an AppType equal to one of three exact,
                // case-sensitive strings. Any other combination returns false.
                return ((AppID == CommProduct.enumProductID.Unlimited) && (AppType == "ironsrc" | AppType == "ironsrc-display" | AppType == "ironsrc-install"));
            }
        }
        public bool CreateTrackSetupData
        {
            get
            {
                try
                {
                    // Scans every command-line argument, including the executable path at index 0,
                    // for an exact, case-sensitive match of the switch. Any exception raised while
                    // doing so is swallowed and reported as false.
                    string[] arguments = Environment.GetCommandLineArgs();
                    if ((arguments != null))
                    {
                        foreach (string arg in arguments)
                        {
                            if ((arg== "/CREATETRACKSETUPDATA"))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        private string m_language = "English";
        public string Language
        {
            get
            {
                return m_language;
            }
            set
            {
                // Null or empty input is replaced by "English", so Language, and with it
                // LanguageCode and LanguageCodes, never works from an empty value.
                if (string.IsNullOrEmpty(value))
                {
                    value = "English";
                }
                m_language = value;
            }
        }
        /// <summary>
        /// DateTime.MinValue is the no-expiry marker, which ExpireDate turns into an empty string.
        /// </summary>
        private DateTime _ExpireDateTime = DateTime.MinValue;
        internal DateTime ExpireDateTime
        {
            get
            {
                return _ExpireDateTime;
            }
            set
            {
                _ExpireDateTime = value;
            }
        }

        internal string ExpireDate
        {
            get
            {
                string result;
                if ((DateTime.Compare(ExpireDateTime, DateTime.MinValue) == 0))
                {
                    result = string.Empty;
                }
                else
                {
                    result = ExpireDateTime.ToString("yyyy-MM-dd hh:mm:ss");
                }
                return result;
            }
        }

        public string GUID
        {
            get
            {
                // Recomputed through HardwareInfo.FingerPrint on every read rather than cached
                // here.
                return HardwareInfo.FingerPrint(false);
            }
        }

        public string OSLanguage
        {
            get
            {
                return Utils.GetOSLanguage();
            }
        }

        internal string OSVersion
        {
            get
            {
                string result;
                result = Environment.OSVersion.ToString();
                // On a 64-bit operating system the OS version string gets a "#64bit" suffix;
                // otherwise it is left unchanged.
                if ((Utils.Is64BitOperatingSystem()))
                    result += "#64bit";

                return result;
            }
        }

        internal string OSResolution
        {
            get
            {
                // Joins the width and height of the screen bounds with "x", for example
                // "1920x1080".
                return string.Format("{0}x{1}", My.MyProject.Computer.Screen.Bounds.Width, My.MyProject.Computer.Screen.Bounds.Height);
            }
        }

        public string LanguageCode
        {
            get
            {
                return Lang.GetLangCode(Language);
            }
        }

        internal string LanguageCodes
        {
            get
            {
                // Expands the single code for Language into the list Lang.GetLangCodes returns and
                // joins it with commas and no spaces.
                string[] langCodes = Lang.GetLangCodes(Lang.GetLangCode(Language));
                return string.Join(",", langCodes);
            }
        }

        public int DpiScale
        {
            get
            {
                // Gives the horizontal DPI scale as a whole percentage. For example, a factor of
                // 1.25 gives 125 and 1.0 gives 100.
                return (int)Math.Round(DpiHelper.DpiScaleFactorX * 100);
            }
        }
        private bool _DisableReport;
        public bool DisableReport
        {
            get
            {
                return _DisableReport;
            }
            set
            {
                _DisableReport = value;
            }
        }
        public override string ToString()
        {
            // Reads Name, so CommProductInfo must already be set before this is called.
            return string.Format("PassportAppInfo -> AppName: {0}, AppType: {1}, AppVersion: {2}, AppLang: {3}", Name, AppType, Version, Language);
        }
        public Dictionary<string, object> ToDictionary()
        {

            return new Dictionary<string, object>() {
                { "computer_name", UserName },
                { "id", AppID },
                { "name", Name },
                { "brand", Brand },
                { "localized_name", LocalizedName },
                { "version", Version },
                { "app_ver", ValidVersion.ToString() },
                { "verify_ver", (PassportOrLicenseNeedVerifyVersion?1:0) },
                { "type", AppType },
                { "package_type", PackageType },
                { "lang", Language },
                { "expire_date", ExpireDate },
                { "guid", GUID },
                { "os_lang", OSLanguage },
                { "lang_code", LanguageCodes },
                { "dpi_scale", DpiScale },
                { "copyright", CommInfo.AppInfo.Copyright }
            };
        }

        //track info

        private Dictionary<object, object> m_ads_track_info = null;
        /// <summary>
        /// Reads the TrackInfo INI key, Base64-decodes it, parses the text as JSON into a
        /// dictionary and caches the result. When the decoded text is empty the field stays null,
        /// null is returned, and the INI is read again on the next call.
        /// </summary>
        public Dictionary<object, object> GetAdsTrackInfo()
        {
            if ((m_ads_track_info == null))
            {
                string trackInfoBase64 = Utils.INI.GetINI("Main", "TrackInfo", "", Config.AppConfigFile);
                string trackInfoPlain = Utils.Base64.Decode(trackInfoBase64, false);
                if ((!string.IsNullOrEmpty(trackInfoPlain)))
                {
                    m_ads_track_info = Utils.ParaseDictionaryFromJson(trackInfoPlain);
                }
            }
            return m_ads_track_info;
        }



        /// <summary>
        /// Case-sensitive lookup of a code against the fixed cases below. Only exact lowercase
        /// matches return true, so "FR" gives false.
        /// </summary>
        private static bool JudgeIsOfficial(string code)
        {
            bool result;
            switch (code)
            {
                case "fr":
                    {
                        result = true;
                        break;
                    }

                case "de":
                    {
                        result = true;
                        break;
                    }

                case "it":
                    {
                        result = true;
                        break;
                    }

                case "es":
                    {
                        result = true;
                        break;
                    }

                case "br":
                    {
                        result = true;
                        break;
                    }

                case "nl":
                    {
                        result = true;
                        break;
                    }

                case "jp":
                    {
                        result = true;
                        break;
                    }

                case "zh":
                    {
                        result = true;
                        break;
                    }

                case "tw":
                    {
                        result = true;
                        break;
                    }

                case "cz":
                    {
                        result = true;
                        break;
                    }

                case "dk":
                    {
                        result = true;
                        break;
                    }

                case "fi":
                    {
                        result = true;
                        break;
                    }

                case "gr":
                    {
                        result = true;
                        break;
                    }

                case "hu":
                    {
                        result = true;
                        break;
                    }

                case "no":
                    {
                        result = true;
                        break;
                    }

                case "pl":
                    {
                        result = true;
                        break;
                    }

                case "se":
                    {
                        result = true;
                        break;
                    }

                case "tr":
                    {
                        result = true;
                        break;
                    }

                case "sl":
                    {
                        result = true;
                        break;
                    }

                case "ru":
                    {
                        result = true;
                        break;
                    }

                default:
                    {
                        result = false;
                        break;
                    }
            }
            return result;
        }
    }
}
