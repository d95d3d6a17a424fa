/*
 * Holds download and install settings for the "Unlimited" software feature and exposes static path
 * and URL builders for it. A new instance downloads into ZenvitorUnlimited\Download under
 * Config.MyDocuments, installs to Config.ProgramFilesDir and has auto install on. The static
 * members derive the web resource folder in user app data and beside the executable, server API
 * URLs under Config.SERVER_ENDPOINT_URL, and the path of the saved software info file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenvitor.CommUtilities.Unlimited
{
    public class SoftwareConfigure
    {
        private string _DownloadDir;

        private string _InstallDir;

        private bool _AutoInstall;

        private static string _web_unlimited_name = "Web Unlimited";
        private static string _web_resource_dir_name = "UnlimitedWebResource";

        internal static string web_unlimited_name { get { return _web_unlimited_name; } }

        private static string web_resource_dir_name { get { return _web_resource_dir_name; } }

        /// <summary>
        /// Both resource locations use the same folder name, one resolved by Config under the
        /// user's app data and one beside the program.
        /// </summary>
        internal static string appdata_web_resource_dir { get { return Config.GetUserAppDataDir(web_resource_dir_name); } }

        /// <summary>
        /// Application.StartupPath is the folder of the running executable.
        /// </summary>
        internal static string application_web_resource_dir { get { return Path.Combine(System.Windows.Forms.Application.StartupPath, web_resource_dir_name); } }

        public string DownloadDir
        {
            get
            {
                return _DownloadDir;
            }

            set
            {
                _DownloadDir = value;
            }
        }

        public string InstallDir
        {
            get
            {
                return _InstallDir;
            }

            set
            {
                _InstallDir = value;
            }
        }

        public bool AutoInstall
        {
            get
            {
                return _AutoInstall;
            }

            set
            {
                _AutoInstall = value;
            }
        }

        public SoftwareConfigure()
        {
            this.DownloadDir = Path.Combine(Path.Combine(Config.MyDocuments, "ZenvitorUnlimited"), "Download");
            this.InstallDir = Config.ProgramFilesDir;
            this.AutoInstall = true;
        }

        public override string ToString()
        {
            // The output reads, for example, "Download Dir: D, Install Dir: I, Auto Install:
            // True".
            return String.Format("Download Dir: {1}, Install Dir: {2}, Auto Install: {3}", "\r\n", this.DownloadDir, this.InstallDir, this.AutoInstall);
        }

        /// <summary>
        /// Convert.ToString on the bool yields "True" or "False" for the auto_install entry.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string> {
                { "download_dir", this.DownloadDir },
                { "install_dir", this.InstallDir },
                { "auto_install", Convert.ToString(this.AutoInstall) }
            };
        }

        internal static string GetAllSoftwareApiUrl(string cat_hash)
        {
            string url = Config.SERVER_ENDPOINT_URL + "/unlimited/cat-product?platform=windows";
            // cat_hash is appended without URL encoding. For example, "abc" gives
            // ".../unlimited/cat-product?platform=windows&cat_hash=abc", and a null or empty hash
            // leaves only the platform filter.
            if (!String.IsNullOrEmpty(cat_hash)) url += "&cat_hash=" + cat_hash;
            return url;
        }

        internal static string GetUpdateApiUrl()
        {
            return Config.SERVER_ENDPOINT_URL + "/unlimited/update-info";
        }

        internal static string AllSoftwareInfoFile
        {
            get { return Path.Combine(Config.UserAppDataDir, "ZenvitorLimited.softinfo"); }
        }
    }
}
