/*
 * Carries the outcome of a screenshot upload. Besides the inherited completion data that
 * ScreenshotUploader fills in (Error, Cancelled, Response), it holds the uploaded image's link and
 * one share link per service.
 */
using System;

namespace Zenvitor.CommUtilities.Screenshot
{
    /// <summary>
    /// ScreenshotUploader fills Url from the reply's "link" key and the four share links from keys
    /// inside its "share" object.
    /// </summary>
    public class ScreenshotUploadCompletedEventArgs : EasyHttp.CompletedEventArgs
    {
        private string _Url;

        private string _ShareGoogleUrl;

        private string _ShareTwitterUrl;

        private string _ShareFacebookUrl;

        private string _SharePinterestUrl;

        public string Url
        {
            get
            {
                return _Url;
            }

            set
            {
                _Url = value;
            }
        }

        public string ShareGoogleUrl
        {
            get
            {
                return _ShareGoogleUrl;
            }

            set
            {
                _ShareGoogleUrl = value;
            }
        }

        public string ShareTwitterUrl
        {
            get
            {
                return _ShareTwitterUrl;
            }

            set
            {
                _ShareTwitterUrl = value;
            }
        }

        public string ShareFacebookUrl
        {
            get
            {
                return _ShareFacebookUrl;
            }

            set
            {
                _ShareFacebookUrl = value;
            }
        }

        public string SharePinterestUrl
        {
            get
            {
                return _SharePinterestUrl;
            }

            set
            {
                _SharePinterestUrl = value;
            }
        }

        /// <summary>
        /// Every link starts as an empty string rather than null. A failed or cancelled upload, or
        /// a reply without a "share" object, therefore still gives handlers empty strings for the
        /// links they did not get.
        /// </summary>
        public ScreenshotUploadCompletedEventArgs() : base()
        {
            this.Url = String.Empty;
            this.ShareGoogleUrl = String.Empty;
            this.ShareTwitterUrl = String.Empty;
            this.ShareFacebookUrl = String.Empty;
            this.SharePinterestUrl = String.Empty;
        }
    }
}
