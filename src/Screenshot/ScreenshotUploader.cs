/*
 * Uploads one image file to an image-sharing server and reports progress and completion through
 * two events. StartUpload checks that the file exists and builds form parameters from the
 * ImageInfo and the passport. It then hands the file to a new EasyHttp, whose callbacks turn byte
 * counts into percentages and parse the JSON reply into links. Failures are delivered in the
 * completion event's Error instead of being thrown: a missing file, a transfer error, an
 * unparsable reply or a non-empty "error" field. CancelUpload acts only on the EasyHttp created by
 * the most recent StartUpload.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Zenvitor.CommUtilities.Screenshot
{
    public class ScreenshotUploader
    {
        /// <summary>
        /// Backing delegates for the two public events, changed only through the synchronized
        /// add/remove accessors below.
        /// </summary>
        private OnUploadFileCompletedEventHandler OnUploadFileCompletedEvent;

        private OnUploadProgressChangedEventHandler OnUploadProgressChangedEvent;

        /// <summary>
        /// Passed to Config.GetConfig as the default value for the "Server"/"ImageShareUploadUrl"
        /// setting.
        /// </summary>
        private const string UploadURL = "https://upload.imageshare.example/api/upload";

        private ImageInfo m_image_info = null;

        private EasyHttp m_easy_http = null;

        private ScreenshotPassportInfo m_passport_instance;

        public event OnUploadFileCompletedEventHandler OnUploadFileCompleted
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscribers
            // don't overwrite each other's Delegate.Combine result.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnUploadFileCompletedEvent = (OnUploadFileCompletedEventHandler)Delegate.Combine(OnUploadFileCompletedEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnUploadFileCompletedEvent = (OnUploadFileCompletedEventHandler)Delegate.Remove(OnUploadFileCompletedEvent, value);
            }
        }

        public event OnUploadProgressChangedEventHandler OnUploadProgressChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnUploadProgressChangedEvent = (OnUploadProgressChangedEventHandler)Delegate.Combine(OnUploadProgressChangedEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnUploadProgressChangedEvent = (OnUploadProgressChangedEventHandler)Delegate.Remove(OnUploadProgressChangedEvent, value);
            }
        }

        public ScreenshotPassportInfo PassportInstance
        {
            get
            {
                return m_passport_instance;
            }
            set
            {
                m_passport_instance = value;
            }
        }

        public delegate void OnUploadFileCompletedEventHandler(ScreenshotUploader sender, ScreenshotUploadCompletedEventArgs e);

        public delegate void OnUploadProgressChangedEventHandler(ScreenshotUploader sender, ScreenshotUploadProgressChangedEventArgs e);

        /// <summary>
        /// The ImageInfo is kept for StartUpload, which reads its FileName and parameters, so it
        /// must not be null.
        /// </summary>
        public ScreenshotUploader(ImageInfo imageInfo)
        {
            m_image_info = imageInfo;
        }

        public void StartUpload(ScreenshotPassportInfo UploadPassport)
        {
            // A missing file is reported synchronously through the completion event, before any
            // HTTP object is created, and the method returns.
            if(!File.Exists(m_image_info.FileName))
            {
                // The inner exception only supplies the framework's default message text; the
                // outer one pairs it with the missing path as FileName.
                FileNotFoundException ex = new FileNotFoundException(new FileNotFoundException().Message, m_image_info.FileName);
                ScreenshotUploadCompletedEventArgs e = new ScreenshotUploadCompletedEventArgs();
                e.Error = ex;
                OnUploadFileCompletedEvent?.Invoke(this, e);
                return;
            }

            this.PassportInstance = UploadPassport;
            var parameters = m_image_info.toNameValueCollection(UploadPassport);
            // A new EasyHttp is created for each call and replaces the field, so CancelUpload can
            // only reach the latest upload.
            m_easy_http = new EasyHttp();
            m_easy_http.UploadFileAsync(
                Config.GetConfig("Server", "ImageShareUploadUrl", UploadURL), 
                parameters, 
                m_image_info.FileName, 
                (object ss, EasyHttp.ProgressChangedEventArgs ee) => {
                    // The percentage is truncated toward zero: for example, 512 of 2048 bytes
                    // gives 0.25 * 100 = 25. The checked cast throws if the quotient does not fit
                    // in an int.
                    int progress = checked((int)((double)ee.ProcessedBytes / (double)ee.TotalBytes * 100d));
                    ScreenshotUploadProgressChangedEventArgs myargs = new ScreenshotUploadProgressChangedEventArgs();
                    myargs.TotalBytes = ee.TotalBytes;
                    myargs.ProcessedBytes = ee.ProcessedBytes;
                    myargs.ProgressPercentage = progress;
                    OnUploadProgressChangedEvent?.Invoke(this, myargs);
                }, 
                (object ss, EasyHttp.CompletedEventArgs ee) => {
                    ScreenshotUploadCompletedEventArgs myargs = new ScreenshotUploadCompletedEventArgs();
                    // The transfer error is kept by default; the reply is parsed only when the
                    // upload was neither cancelled nor failed.
                    Exception primary_exception = ee.Error;
                    if (!ee.Cancelled && ee.Error == null)
                    {
                        try
                        {
                            // Response is set before parsing, so handlers still receive the raw
                            // reply when parsing fails.
                            myargs.Response = ee.Response;

                            try
                            {
                                // JObject.Parse throws on a reply that is not a JSON object; the
                                // catch below turns that into the event's Error.
                                JObject jsonResult = JObject.Parse(ee.Response);
                                myargs.Url = Convert.ToString(Utils.GetJsonValueFromKey(jsonResult, "link", ""));
                                // An absent "share" key gives null and is skipped. A "share" value
                                // that is not an object makes this cast throw, which is caught
                                // like a parse error.
                                JObject jsonSub = (JObject)jsonResult["share"];
                                if(jsonSub != null)
                                {
                                    myargs.ShareGoogleUrl = Convert.ToString(Utils.GetJsonValueFromKey(jsonSub, "google", ""));
                                    myargs.ShareTwitterUrl = Convert.ToString(Utils.GetJsonValueFromKey(jsonSub, "twitter", ""));
                                    myargs.ShareFacebookUrl = Convert.ToString(Utils.GetJsonValueFromKey(jsonSub, "facebook", ""));
                                    myargs.SharePinterestUrl = Convert.ToString(Utils.GetJsonValueFromKey(jsonSub, "pinterest", ""));
                                }

                                // A non-empty "error" value marks the upload as failed even though
                                // Url and the share links may already be filled.
                                object error = Utils.GetJsonValueFromKey(jsonResult, "error", "");
                                if (!string.IsNullOrEmpty(Convert.ToString(error)))
                                {
                                    primary_exception = new Exception(Convert.ToString(error));
                                }

                            }
                            catch (Exception ex)
                            {
                                primary_exception = ex;
                            }
                        }
                        catch (Exception ex)
                        {
                            primary_exception = ex;
                        }
                    }

                    // The cancelled flag is copied from the transfer as-is, alongside whichever
                    // error was settled on above.
                    myargs.Error = primary_exception;
                    myargs.Cancelled = ee.Cancelled;
                    OnUploadFileCompletedEvent?.Invoke(this, myargs);
                }
            );
        }

        /// <summary>
        /// This does nothing when StartUpload has never created an EasyHttp, for example when it
        /// returned early on a missing file.
        /// </summary>
        public void CancelUpload()
        {
            if (m_easy_http != null)
            {
                m_easy_http.CancelUpload();
            }
        }

    }
}
