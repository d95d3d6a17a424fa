/*
 * Reads launch arguments handed over by a parent process, checks that parent by process id and
 * name, and stores its language, email, channel and TCP port in static properties. AuthorizeCheck
 * has to run first, because AppTcpConnectWithUnlimited does nothing unless LaunchedByUnlimited and
 * UnlimitedAppTcpPort were set by it. AppTcpConnectWithUnlimited then starts one shared EasyTcp
 * listener, sends its port to the parent, and AppReceivedUnlimitedTcpData turns incoming JSON
 * notifications into the OnLanguageChanged and OnActivatedStatusChanged callbacks. Errors are
 * logged, not thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Web;

namespace Zenvitor.CommUtilities.Base.V2.Unlimited
{
    public class UnlimitedClient
    {
        public const string UNLIMITED_APP_NAME = "Zenvitor Unlimited";
        internal const string UNLIMITED_SETUP_GUID = "c03dc130-3664-4210-b9b2-3d35a08c76f5";
        internal const int UNLIMITED_PRODUCT_ID = 120;

        /// <summary>
        /// Set as soon as an argument with the expected prefix is seen, even if the parent check
        /// below later fails.
        /// </summary>
        public static bool LaunchedByUnlimited { get; private set; }
        public static bool AuthorizedPassportOnly { get; private set; }
        public static string UnlimitedAppVersion { get; private set; }
        public static string AuthorizedAppLanguage { get; private set; }
        public static string AuthorizedUserEmail { get; private set; }
        public static string AuthorizedAppType { get; private set; }
        public static int UnlimitedAppTcpPort { get; private set; }
        /// <summary>
        /// Set true only when the parent process is verified and an email is present; no shown code
        /// sets it back to false.
        /// </summary>
        public static bool Authorized { get; private set; }
        /// <summary>
        /// Invoked on the context captured when the shared listener started, i.e. the thread that
        /// first called AppTcpConnectWithUnlimited.
        /// </summary>
        public static Action<string> OnLanguageChanged { get; set; }
        public static Action OnActivatedStatusChanged { get; set; }

        /// <summary>
        /// Created on the first AppTcpConnectWithUnlimited call and reused afterwards, so the
        /// listening port stays the same across calls.
        /// </summary>
        private static Helpers.EasyTcp m_client_easy_tcp;

        /// <summary>
        /// 授权验证
        /// </summary>
        /// <param name="OnlyUsePassport"></param>
        /// <param name="CommandLineArgs"></param>
        public static void AuthorizeCheck(bool OnlyUsePassport = false, string[] CommandLineArgs = null)
        {
            try
            {
                //命令行参数
                string[] args = Environment.GetCommandLineArgs();
                // Explicit arguments replace the process arguments entirely rather than being
                // added to them.
                if (CommandLineArgs != null)
                    args = CommandLineArgs;

                if (args != null)
                {
                    //多语言  user mail  type parent port
                    foreach (var m_item in args)
                    {
                        // The prefix must match exactly as spelled; every matching argument is
                        // processed, and a later one overwrites values set by an earlier one.
                        if (m_item.StartsWith("UmlimitedArgs="))
                        {
                            LaunchedByUnlimited = true;
                            // The prefix is stripped, and the remainder is decrypted into a query
                            // string.
                            string m_arg_base64 = Helpers.Utils.DecryptString(m_item.Replace("UmlimitedArgs=", ""), "");
                            LogHelper.Info(MethodBase.GetCurrentMethod().DeclaringType.FullName, "UmlimitedArgs: " + m_arg_base64);

                            //解析
                            var m_dict = Helpers.Utils.NameValueCollectionToDictionary(HttpUtility.ParseQueryString(m_arg_base64), true);

                            //Zenvitor Unlimetied Process
                            int m_parent_pid = Helpers.Utils.ConvertToInt(Helpers.Utils.GetValueFromDictionary(m_dict, "parent", 0).ToString());
                            // Needs at least one entry and a positive parent id; otherwise only
                            // LaunchedByUnlimited has been set.
                            if (m_dict != null && m_dict.Count > 0 && m_parent_pid > 0)
                            {
                                // Recorded once the arguments parse, before the parent process
                                // name is checked.
                                AuthorizedPassportOnly = OnlyUsePassport;
                                var m_process = Helpers.Utils.GetProcessByID(m_parent_pid);
                                // The parent is accepted only if the process with that id exists
                                // and its name starts with UNLIMITED_APP_NAME.
                                if (m_process != null && m_process.ProcessName.StartsWith(UNLIMITED_APP_NAME))
                                {
                                    UnlimitedAppVersion = Helpers.Utils.GetFileVersion(m_process.StartInfo.FileName);
                                    // Missing values fall back to "English" for lang, empty text
                                    // for email and channel, and 0 for port.
                                    AuthorizedAppLanguage = Helpers.Utils.GetValueFromDictionary(m_dict, "lang", "English").ToString();
                                    AuthorizedUserEmail = Helpers.Utils.GetValueFromDictionary(m_dict, "email", "").ToString();
                                    AuthorizedAppType = Helpers.Utils.GetValueFromDictionary(m_dict, "channel", "").ToString();
                                    UnlimitedAppTcpPort = Helpers.Utils.ConvertToInt(Helpers.Utils.GetValueFromDictionary(m_dict, "port", 0).ToString());

                                    // Authorization depends only on a non-empty email once the
                                    // parent is verified.
                                    if (!string.IsNullOrEmpty(AuthorizedUserEmail))
                                    {
                                        Authorized = true;
                                    }

                                    LogHelper.Info(MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        string.Format("AuthorizedAppLanguage: {0}, AuthorizedUserEmail: {1}, AuthorizedAppType: {2}, Authorized: {3}",
                                        AuthorizedAppLanguage, AuthorizedUserEmail, AuthorizedAppType, Authorized
                                        ));
                                }
                                else
                                {
                                    LogHelper.Info(MethodBase.GetCurrentMethod().DeclaringType.FullName, string.Format("{0} not running", UNLIMITED_APP_NAME));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }

            // Runs after the try block in every case, including when no launch argument was found
            // or parsing failed.
            Helpers.Utils.FixHostsEntryForSupportDomain();
        }

        /// <summary>
        /// 应用程序与Unlimited建立tcp连接，并获取变化通知
        /// </summary>
        /// <param name="type"></param>
        /// <param name="appId"></param>
        public static void AppTcpConnectWithUnlimited(string type, int appId)
        {
            try
            {
                // Does nothing unless AuthorizeCheck found a launch argument and a positive parent
                // port.
                if (LaunchedByUnlimited && UnlimitedAppTcpPort > 0)
                {
                    // The first call starts listening on loopback at a random unused port and
                    // subscribes the handler; StartListen captures this thread's
                    // SynchronizationContext for later notifications.
                    if (m_client_easy_tcp == null)
                    {
                        m_client_easy_tcp = new Helpers.EasyTcp();
                        m_client_easy_tcp.OnDataReceived += new Helpers.EasyTcp.OnDataReceivedEventHandler(AppReceivedUnlimitedTcpData);
                        m_client_easy_tcp.StartListen();
                    }
                    // Json.NET writes this as nested Key/Value objects, e.g. type "app", appId 7
                    // and listener port 50000 give {"Key":"app","Value":{"Key":7,"Value":50000}},
                    // telling the parent where to send notifications.
                    var m_dict = new KeyValuePair<string, KeyValuePair<int, int>>(
                        type, new KeyValuePair<int, int>(appId, m_client_easy_tcp.Port));
                    // Sent to loopback at the parent's port as one connection per message.
                    m_client_easy_tcp.SendData(m_dict, UnlimitedAppTcpPort);
                }
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }
        }

        /// <summary>
        /// 应用程序接受Unlimited传来的状态通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void AppReceivedUnlimitedTcpData(EndPoint sender, string e)
        {
            try
            {
                // Expects a JSON object with a "K" name and a "V" object; other JSON fails the
                // cast and is logged by the catch below.
                var m_jobject = (JObject)JsonConvert.DeserializeObject(e);
                // Removes "Response" anywhere in the name, so "OnLanguageChangedResponse" is
                // handled like "OnLanguageChanged".
                var m_key = Helpers.Utils.GetJsonValueFromKey(m_jobject, "K", null).ToString().Replace("Response", "");
                // Indexing and casting happen before the switch, so a message whose "V" is not a
                // JSON object is logged as an error even for names with no handler.
                var m_dict = (JObject)m_jobject["V"];
                switch (m_key)
                {
                    case "OnLanguageChanged":
                        // A missing "Language" value falls back to "English".
                        var m_language = Helpers.Utils.GetJsonValueFromKey(m_dict, "Language", "English").ToString();
                        if (OnLanguageChanged != null)
                            OnLanguageChanged.Invoke(m_language);
                        break;
                    case "OnActivatedStatusChanged":
                        if (OnActivatedStatusChanged != null)
                            OnActivatedStatusChanged.Invoke();
                        break;
                }
                // Logged after dispatch, including for names the switch ignores.
                LogHelper.Info(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }
        }
    }
}
