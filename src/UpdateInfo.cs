/*
 * Holds the paths, URLs, text and flags that describe one update, with no behaviour beyond storing
 * them. The constructor gives every string property a non-null value, while AvalibleVersion and
 * KillAppFullPaths start as null. Code reading those two must therefore check for null, and
 * AvalibleVersionString does this for the version.
 */
using System;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// With no access modifier the class is internal, usable only inside this assembly.
    /// </summary>
    class UpdateInfo
    {
        private string _AppName;

        private string _ExecutablePath;

        private string _Zip7Path;

        private string _DownloadURL;

        private string _MD5;

        /// <summary>
        /// This is stored as text, not a bool, and defaults to "1", so readers compare strings.
        /// </summary>
        private string _FullUpdate;

        private string _Changelog;

        private string _Advertisement;

        /// <summary>
        /// This stays null until assigned; AvalibleVersionString maps null to an empty string.
        /// </summary>
        private Version _AvalibleVersion;

        private string _InstallType;

        private string _OpenURL;

        private string _UpdateURL;

        /// <summary>
        /// This is a string despite holding flag-like content; the constructor sets it to "0".
        /// </summary>
        private string _UrlWithArgs;

        /// <summary>
        /// Get and set pass the array reference through, so the caller and this object share one
        /// array instance.
        /// </summary>
        private string[] _KillAppFullPaths;

        private string _StartAppFullPath;

        public string AppName
        {
            get
            {
                return _AppName;
            }

            set
            {
                _AppName = value;
            }
        }

        public string ExecutablePath
        {
            get
            {
                return _ExecutablePath;
            }

            set
            {
                _ExecutablePath = value;
            }
        }

        public string Zip7Path
        {
            get
            {
                return _Zip7Path;
            }

            set
            {
                _Zip7Path = value;
            }
        }

        public string DownloadURL
        {
            get
            {
                return _DownloadURL;
            }

            set
            {
                _DownloadURL = value;
            }
        }

        public string MD5
        {
            get
            {
                return _MD5;
            }

            set
            {
                _MD5 = value;
            }
        }

        public string FullUpdate
        {
            get
            {
                return _FullUpdate;
            }

            set
            {
                _FullUpdate = value;
            }
        }

        public string Changelog
        {
            get
            {
                return _Changelog;
            }

            set
            {
                _Changelog = value;
            }
        }

        public string Advertisement
        {
            get
            {
                return _Advertisement;
            }

            set
            {
                _Advertisement = value;
            }
        }

        public Version AvalibleVersion
        {
            get
            {
                return _AvalibleVersion;
            }

            set
            {
                _AvalibleVersion = value;
            }
        }

        internal string AvalibleVersionString
        {
            // For example, new Version(2, 1, 0) gives "2.1.0", and null gives "".
            get { return (AvalibleVersion == null) ? String.Empty : AvalibleVersion.ToString(); }
        }

        public string InstallType
        {
            get
            {
                return _InstallType;
            }

            set
            {
                _InstallType = value;
            }
        }

        public string OpenURL
        {
            get
            {
                return _OpenURL;
            }

            set
            {
                _OpenURL = value;
            }
        }

        public string UpdateURL
        {
            get
            {
                return _UpdateURL;
            }

            set
            {
                _UpdateURL = value;
            }
        }

        internal string UrlWithArgs
        {
            get
            {
                return _UrlWithArgs;
            }

            set
            {
                _UrlWithArgs = value;
            }
        }

        internal string[] KillAppFullPaths
        {
            get
            {
                return _KillAppFullPaths;
            }
            set
            {
                _KillAppFullPaths = value;
            }
        }
        internal string StartAppFullPath
        {
            get
            {
                return _StartAppFullPath;
            }

            set
            {
                _StartAppFullPath = value;
            }
        }

        /// <summary>
        /// These defaults apply only at construction, and the setters accept anything later,
        /// including null.
        /// </summary>
        public UpdateInfo()
        {
            this.AppName = String.Empty;
            this.ExecutablePath = String.Empty;
            this.Zip7Path = String.Empty;
            this.DownloadURL = String.Empty;
            this.MD5 = String.Empty;
            // Text defaults "1" and, for UrlWithArgs below, "0" are set here instead of booleans,
            // so consumers must match those exact strings.
            this.FullUpdate = "1";
            this.Changelog = String.Empty;
            this.Advertisement = String.Empty;
            this.AvalibleVersion = null;
            // The install mode defaults to the string "normal".
            this.InstallType = "normal";
            this.OpenURL = String.Empty;
            this.UpdateURL = String.Empty;
            this.UrlWithArgs = "0";
            this.KillAppFullPaths = null;
            this.StartAppFullPath = String.Empty;
        }
    }
}
