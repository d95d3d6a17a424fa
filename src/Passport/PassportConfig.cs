/*
 * Builds the web and API addresses for account, message and purchase pages from
 * Config.SERVER_API_URL and the caller's language, and resolves where passport user info, messages
 * and avatars are stored on disk. All members are static and keep no state, so they can be called
 * in any order, and the constructor does nothing. The page builders lowercase and trim the
 * language first, so a null language throws NullReferenceException.
 */
using System;

namespace Zenvitor.CommUtilities.Passport
{
    internal class PassportConfig
    {
        #region Constants
        private static String _HashEncryptKey = "YOUR_HASH_ENCRYPT_KEY";
        private static String _PassportUserInfoFileName = "passport.userinfo";
        #endregion

        #region Constructors
        public PassportConfig()
        {
        }
        #endregion

        #region Properties
        internal static String HashEncryptKey
        {
            get
            {
                return _HashEncryptKey;
            }
        }

        public static String GetAccountIndexUrl(String appLang, enumPassportAccountInitWebPage initPageType, String ver)
        {
            appLang = appLang.ToLower().Trim();

            // The host is chosen by whether Lang.IsCurrentLanguageChinese accepts the normalised
            // language; e.g. " ZH-CN " is checked as "zh-cn".
            if (Lang.IsCurrentLanguageChinese(appLang, true))
                return "https://cn.myaccount.example";
            else
                return "https://myaccount.example";
        }

        public static String GetMessageIndexUrl(String appLang, enumPassportMessageTemplate template)
        {
            appLang = appLang.ToLower().Trim();
            // The template parameter is the member's integer value; e.g. a member equal to 3 gives
            // template=3.
            return $"{ Config.SERVER_API_URL }?type=17&action=push-message&platform=win&lang={ appLang }&template={ (int)template }";
        }

        public static String GetPurchaseIndexUrl(String appLang, String appType)
        {
            appLang = appLang.ToLower().Trim();

            // appType goes into the SRC parameter as given, and the #order fragment comes after
            // the query string.
            return $"{ Config.SERVER_API_URL }?type=17&lang={ appLang }&SRC={ appType }#order";
        }

        public static String GetMessageApiUrl(String appLang, String appId, String appName)
        {
            // The language parameter is always all, and only spaces in appName are escaped, so
            // "Photo Tool" becomes Photo%20Tool.
            return $"{ Config.SERVER_API_URL }?type=6&action=get-push-message&platform=win&language={ "all" }&product_id={ appId }&product_name={ appName.Replace(" ", "%20") }";
        }

        internal static String GetApiUrl(String action)
        {
            return $"{ Config.SERVER_API_URL }?type=6&action={ action }";
        }

        internal static String PassportUserInfoFileName
        {
            get
            {
                return _PassportUserInfoFileName;
            }
        }

        public static String UserInfoFile
        {
            get
            {
                // Both the user info file and the message file sit directly in
                // Config.UserAppDataPath, named passport.userinfo and passport.messageinfo.
                return System.IO.Path.Combine(Config.UserAppDataPath, PassportUserInfoFileName);
            }
        }

        public static String MessageFile
        {
            get
            {
                return System.IO.Path.Combine(Config.UserAppDataPath, "passport.messageinfo");
            }
        }

        /// <summary>
        /// 用户头像缓存目录
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public static String UserAvatarCachedDir
        {
            get
            {
                // Each read checks for the Passport then Avatar folder under
                // Config.UserCommProgramDataPath and creates it if needed, so the path exists when
                // it is returned; CreateDirectory also creates a missing Passport parent.
                String passport_cachedir = System.IO.Path.Combine(System.IO.Path.Combine(Config.UserCommProgramDataPath, "Passport"), "Avatar");

                if (!System.IO.Directory.Exists(passport_cachedir))
                    System.IO.Directory.CreateDirectory(passport_cachedir);

                return passport_cachedir;
            }
        }
        #endregion
    }
}
