/*
 * Holds the process-wide app, URL and window info in static fields. Init fills all three at once,
 * and the AppInfo setter notifies OnAppInfoChanged subscribers when a replacement changes the
 * language.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    //This class present a general info for all statics, you can extended new field from this class
    [Obsolete("仅Unlimited使用")]
    public class CommInfo
    {
        private static CommAppInfo m_appInfo = null;
        private static CommUrlInfo m_urlInfo = null;
        private static CommWindowInfo m_windowInfo = null;

        internal delegate void OnAppInfoChangedEventHandler();
        /// <summary>
        /// Raised only from the AppInfo setter, never from Init.
        /// </summary>
        internal static event OnAppInfoChangedEventHandler OnAppInfoChanged;
        public static CommAppInfo AppInfo
        {
            get
            {
                return m_appInfo;
            }
            set
            {
                // Fires only when an existing instance is replaced by one with a different
                // Language. The first assignment is silent. Assigning null over an instance whose
                // Language is set also fires, because value?.Language is then null.
                if (((m_appInfo != null)) && (m_appInfo.Language != value?.Language))
                {
                    m_appInfo = value;
                    OnAppInfoChangedEventHandler handler = OnAppInfoChanged;
                    if ((handler != null))
                    {
                        handler();
                    }
                }
                else
                {
                    m_appInfo = value;
                }
            }
        }
        public static CommUrlInfo UrlInfo
        {
            get
            {
                return m_urlInfo;
            }
            set
            {
                m_urlInfo = value;
            }
        }

        public static CommWindowInfo WindowInfo
        {
            get
            {
                return m_windowInfo;
            }
            set
            {
                m_windowInfo = value;
            }
        }
        [Obsolete()]
        public static void Init(CommWindowInfo windowInfo, CommAppInfo appInfo, CommUrlInfo urlInfo)
        {
            Logger.Log.i(string.Format("Version: {0}", "20221227"));
            // Turns off WinForms cross-thread call checks for every control in the process.
            Control.CheckForIllegalCrossThreadCalls = false;
            // Assigns the fields directly and bypasses the AppInfo setter, so Init never raises
            // OnAppInfoChanged.
            m_windowInfo = windowInfo;
            m_appInfo = appInfo;
            m_urlInfo = urlInfo;
        }
        [Obsolete()]
        public static void Dispose()
        {
        }
    }
}
