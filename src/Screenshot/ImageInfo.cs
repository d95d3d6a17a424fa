/*
 * Collects the metadata for a screenshot upload and turns it into form fields with
 * `toNameValueCollection`. The fields include the optional signed-in user from a
 * `ScreenshotPassportInfo`, plus app name, version and language, the title, the expiry duration
 * and the password. The app name and version come from the running application's assembly
 * information.
 */
using my = Zenvitor.CommUtilities.My;
using System;
using System.Collections.Specialized;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace Zenvitor.CommUtilities.Screenshot
{
    public class ImageInfo
    {

        /// <summary>
        /// Strings start empty and `ExpireDuration` starts at 0, so every posted field has a value
        /// even if a caller sets nothing.
        /// </summary>
        public ImageInfo()
        {
            FileName = string.Empty;
            Title = string.Empty;
            Password = string.Empty;
            Author = string.Empty;
            Language = string.Empty;
            ExpireDuration = 0;
        }

        private string _FileName;

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        private string _Author;

        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        private string _Language;

        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        private long _ExpireDuration;

        public long ExpireDuration
        {
            get { return _ExpireDuration; }
            set { _ExpireDuration = value; }
        }

        internal string AppName
        {
            get { return my.MyProject.Application.Info.ProductName; }
        }

        internal string AppVersion
        {
            get { return my.MyProject.Application.Info.Version.ToString(); }
        }

        /// <summary>
        /// User fields are added only when a passport is given and both its id and email are
        /// non-empty. Otherwise the upload is posted without a user. The id, email and nickname are
        /// encrypted with `Utils.EncryptString`, while the token is sent as it is. The `author`
        /// field comes from the passport nickname, not from the `Author` property. `FileName` is
        /// not part of the form.
        /// </summary>
        internal NameValueCollection toNameValueCollection(ScreenshotPassportInfo passport)
        {
            var post_parm = new NameValueCollection();
            if (passport != null && !string.IsNullOrEmpty(passport.UserId) && !string.IsNullOrEmpty(passport.UserEmail))
            {
                post_parm.Add("uid", Utils.EncryptString(passport.UserId));
                post_parm.Add("email", Utils.EncryptString(passport.UserEmail));
                post_parm.Add("author", Utils.EncryptString(passport.UserNickName));
                post_parm.Add("sylogin_hash", passport.UserToken);
            }
            post_parm.Add("app_name", AppName);
            post_parm.Add("app_version", AppVersion);
            post_parm.Add("app_lang", Language);
            post_parm.Add("title", Title);
            // The number is sent as text, so 0 is posted as the string "0".
            post_parm.Add("expire", Conversions.ToString(ExpireDuration));
            post_parm.Add("password", Password);
            return post_parm;
        }
    }
}
