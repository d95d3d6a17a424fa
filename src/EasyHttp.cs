/*
 * Wraps HttpWebRequest in static request helpers and in per-instance upload and download routines
 * that report progress. Every Head, Get and Post overload ends in SendRequest, which builds the
 * request through GetHttpWebRequest, writes an optional UTF-8 body, and packs the status, cookies,
 * response stream and response text into an HttpResult. Uploads build the whole multipart body in
 * memory, then write it out in chunks while a timer computes speeds. Downloads write to a '.temp'
 * file, resume with a Range header, make up to four attempts, and move the file to its final name
 * once its length matches. DownloadQueue uses a one-second timer to start queued DownloadTask
 * objects, one per tick, up to a concurrency cap.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Reflection;

namespace Zenvitor.CommUtilities
{
    public class EasyHttp
    {
        /// <summary>
        /// Milliseconds. Used for Timeout and ReadWriteTimeout in GetHttpWebRequest, and for
        /// Timeout and the response-stream ReadTimeout in downloads, so a stalled exchange fails
        /// after 20 seconds instead of blocking.
        /// </summary>
        private const int NETWORK_TIMEOUT = 20000;
        /// <summary>
        /// Downloads allocate a read buffer of this size plus one, 16385 bytes, and each Read call
        /// fills at most that much.
        /// </summary>
        private const int TRUNK_SIZE = 16384;

        /// <summary>
        /// Each kind of transfer (upload, storage upload, download) has its own flags, so one
        /// instance can track one of each. Two transfers of the same kind on one instance share the
        /// same pair of flags.
        /// </summary>
        public EasyHttp()
        {
            m_cancel_upload = false;
            m_is_uploading = false;
            m_canceld_upload_to_storate = false;
            m_cancel_download = false;
            m_is_downloading = false;
        }

        /// <summary>
        /// Carries caller headers into GetHttpWebRequest and the download code, and on the result
        /// side records the user agent, referer and cookies of a finished exchange. Accept, Referer
        /// and UserAgent have their own properties because HttpWebRequest throws when these
        /// restricted headers are added through its Headers collection, so they have to be set
        /// through request properties.
        /// </summary>
        public class HttpHeaders
        {
            private string _Accept;
            private string _Referer;
            private string _UserAgent;
            private string _Cookie;
            /// <summary>
            /// Internal and filled only by SendRequest from the response or the request's cookie
            /// container. Cookie is then derived from it as a string.
            /// </summary>
            private System.Net.CookieCollection _CookieCollection;

            public HttpHeaders()
            {
                Accept = string.Empty;
                Referer = string.Empty;
                UserAgent = string.Empty;
                Cookie = string.Empty;
                // The extra-header collection stays null until Add first needs it, so every reader
                // of AdditioanHeaders checks for null, as GetHttpWebRequest and the download code
                // do.
                CookieCollection = null;
                m_additioanHeaders = null;
            }

            public string Accept
            {
                get => _Accept;
                set => _Accept = value;
            }

            public string Referer
            {
                get => _Referer;
                set => _Referer = value;
            }

            public string UserAgent
            {
                get => _UserAgent;
                set => _UserAgent = value;
            }

            public string Cookie
            {
                get => _Cookie;
                set => _Cookie = value;
            }

            internal System.Net.CookieCollection CookieCollection
            {
                get => _CookieCollection;
                set => _CookieCollection = value;
            }

            /// <summary>
            /// Keys are compared lower-cased and trimmed, so ' User-Agent ' is routed to UserAgent.
            /// Any other key, including 'cookie', goes into the extra collection under its original
            /// spelling.
            /// </summary>
            public void Add(string key, string value)
            {
                if (key.ToLower().Trim() == "referer")
                {
                    Referer = value;
                    return;
                }

                if (key.ToLower().Trim() == "user-agent")
                {
                    UserAgent = value;
                    return;
                }

                if (key.ToLower().Trim() == "accept")
                {
                    Accept = value;
                    return;
                }

                if (m_additioanHeaders == null)
                {
                    m_additioanHeaders = new System.Collections.Specialized.NameValueCollection();
                }

                // Replaces an existing value instead of appending. NameValueCollection.Add on an
                // existing key would join the values with a comma. For example, adding 'X-A'='1'
                // and then 'X-A'='2' leaves only '2'. The default collection compares keys
                // case-insensitively, so 'x-a' also replaces it.
                if (m_additioanHeaders[key] != null)
                {
                    m_additioanHeaders[key] = value;
                }
                else
                {
                    m_additioanHeaders.Add(key, value);
                }
            }

            private System.Collections.Specialized.NameValueCollection m_additioanHeaders;

            /// <summary>
            /// Read-only view and null until the first non-special Add. Callers can change the
            /// returned collection directly.
            /// </summary>
            public System.Collections.Specialized.NameValueCollection AdditioanHeaders
            {
                get => m_additioanHeaders;
            }

            /// <summary>
            /// Builds a Cookie header value from name=value pairs joined by ';' with no space, in
            /// collection order. For example, cookies a=1 and b=2 give 'a=1;b=2'. A null collection
            /// gives an empty string, and so does an empty collection, because joining no items
            /// yields an empty string.
            /// </summary>
            public static string CookieCollectionToString(System.Net.CookieCollection CookieCollection)
            {
                string retVal;
                if (CookieCollection != null)
                {
                    var cookies = new List<string>();
                    foreach (Cookie cookie in CookieCollection)
                        cookies.Add(string.Format("{0}={1}", cookie.Name, cookie.Value));
                    retVal = string.Join(";", cookies.ToArray());
                }
                else
                {
                    retVal = string.Empty;
                }

                return retVal;
            }
        }

        /// <summary>
        /// SendRequest returns this for every call instead of throwing. On failure Exception is
        /// set, StatusCode stays 0 when no response arrived, and Html holds whatever
        /// Utils.GetStringFromStream returns for Stream.
        /// </summary>
        public class HttpResult
        {
            private EasyHttp.HttpHeaders _Headers;
            private System.Net.HttpWebRequest _HttpWebRequest;
            private System.Net.HttpWebResponse _HttpWebResponse;
            private System.IO.Stream _Stream;
            private string _Html;
            private int _StatusCode;
            private string _StatusDescription;
            private System.Exception _Exception;

            public HttpResult()
            {
                Headers = null;
                HttpWebRequest = null;
                HttpWebResponse = null;
                Stream = null;
                Html = string.Empty;
                StatusCode = 0;
                StatusDescription = string.Empty;
                Exception = null;
            }

            public EasyHttp.HttpHeaders Headers
            {
                get => _Headers;
                set => _Headers = value;
            }

            public System.Net.HttpWebRequest HttpWebRequest
            {
                get => _HttpWebRequest;
                set => _HttpWebRequest = value;
            }

            public System.Net.HttpWebResponse HttpWebResponse
            {
                get => _HttpWebResponse;
                set => _HttpWebResponse = value;
            }

            public System.IO.Stream Stream
            {
                get => _Stream;
                set => _Stream = value;
            }

            public string Html
            {
                get => _Html;
                set => _Html = value;
            }

            public int StatusCode
            {
                get => _StatusCode;
                set => _StatusCode = value;
            }

            public string StatusDescription
            {
                get => _StatusDescription;
                set => _StatusDescription = value;
            }

            public System.Exception Exception
            {
                get => _Exception;
                set => _Exception = value;
            }

            /// <summary>
            /// Returns the body text, so a result can be used directly where a string is expected.
            /// </summary>
            public override string ToString()
            {
                return Html;
            }
        }

        /// <summary>
        /// Sends no body and no content type, and uses only the default headers chosen in
        /// GetHttpWebRequest.
        /// </summary>
        public static EasyHttp.HttpResult Head(string url)
        {
            return SendRequest(url, EasyHttp.enumHttpMethod.HEAD, string.Empty, string.Empty, null);
        }

        public static EasyHttp.HttpResult Get(string Url)
        {
            return Get(Url, null);
        }

        public static EasyHttp.HttpResult Get(string Url, EasyHttp.HttpHeaders Headers)
        {
            return SendRequest(Url, EasyHttp.enumHttpMethod.GET, string.Empty, string.Empty, Headers);
        }

        /// <summary>
        /// A GET that may carry a body. When Content is non-empty, SendRequest takes its reflection
        /// path so the request stream can be opened for GET.
        /// </summary>
        public static EasyHttp.HttpResult Get(string Url, string Content, string ContentType, EasyHttp.HttpHeaders Headers)
        {
            return SendRequest(Url, EasyHttp.enumHttpMethod.GET, Content, ContentType, Headers);
        }

        public static EasyHttp.HttpResult Post(string Url, string PostData)
        {
            return Post(Url, PostData, null);
        }

        public static EasyHttp.HttpResult Post(string Url, System.Collections.Specialized.NameValueCollection PostData)
        {
            return Post(Url, PostData, null);
        }

        /// <summary>
        /// Encodes the fields with Utils.ParseQueryStringFromNameValueCollection and posts them
        /// with an empty content type, so SendRequest falls back to
        /// application/x-www-form-urlencoded.
        /// </summary>
        public static EasyHttp.HttpResult Post(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                               EasyHttp.HttpHeaders Headers)
        {
            string postData = Utils.ParseQueryStringFromNameValueCollection(PostData);
            return Post(Url, postData, Headers);
        }

        public static EasyHttp.HttpResult Post(string Url, string PostData, EasyHttp.HttpHeaders Headers)
        {
            return SendRequest(Url, EasyHttp.enumHttpMethod.POST, PostData, string.Empty, Headers);
        }

        public static EasyHttp.HttpResult Post(string Url, string PostData, EasyHttp.HttpHeaders Headers,
                                               string ContentType)
        {
            return SendRequest(Url, EasyHttp.enumHttpMethod.POST, PostData, ContentType, Headers);
        }

        /// <summary>
        /// Runs the form post on a BackgroundWorker thread and passes the result to callback with a
        /// null sender. The callback therefore runs on that worker thread, not the caller's.
        /// Exceptions thrown inside DoWork are captured by BackgroundWorker and, with no
        /// RunWorkerCompleted handler attached, nothing observes them.
        /// </summary>
        public static void PostAsync(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                     EasyHttp.HttpHeaders Headers,
                                     Action<object, EasyHttp.HttpResult> callback)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (obj, e) =>
            {
                {
                    string postData = Utils.ParseQueryStringFromNameValueCollection(PostData);

                    EasyHttp.HttpResult Result = SendRequest(Url, EasyHttp.enumHttpMethod.POST, postData,
                                                             string.Empty, Headers);
                    callback(null, Result);
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Process-wide switch read by GetHttpWebRequest and the download loop. When true, each
        /// request's Proxy is set to null, so it connects directly instead of through the system
        /// default proxy.
        /// </summary>
        public static bool IsNotDefaultProxy = false;

        /// <summary>
        /// Builds the request without sending it: timeouts and method first, then caller headers,
        /// then defaults for User-Agent, Accept-Language and cookies. WebRequest.Create and the
        /// cast sit outside the try, so a malformed or non-HTTP URL throws back to SendRequest. Any
        /// failure after that is swallowed and the partly configured request is returned.
        /// </summary>
        private static System.Net.HttpWebRequest GetHttpWebRequest(string Url, EasyHttp.enumHttpMethod Method,
                                                                   EasyHttp.HttpHeaders Headers)
        {
            System.Net.HttpWebRequest HttpWebRequest =
                (System.Net.HttpWebRequest) System.Net.WebRequest.Create(Url);
            try
            {
                HttpWebRequest.Timeout = NETWORK_TIMEOUT;
                HttpWebRequest.ReadWriteTimeout = NETWORK_TIMEOUT;
                // ToString on the enum gives the member name, so enumHttpMethod.POST becomes the
                // verb 'POST'. The enum names must therefore match HTTP verbs exactly.
                HttpWebRequest.Method = Method.ToString();
                if (IsNotDefaultProxy)
                {
                    HttpWebRequest.Proxy = null;
                }

                if (Headers != null)
                {
                    // An exception here stops the remaining caller headers but not the defaults
                    // below. For example, an invalid entry in the extra collection still leaves
                    // the earlier UserAgent, Referer and Accept applied.
                    try
                    {
                        if (!string.IsNullOrEmpty(Headers.UserAgent))
                        {
                            HttpWebRequest.UserAgent = Headers.UserAgent;
                        }

                        if (!string.IsNullOrEmpty(Headers.Referer))
                        {
                            HttpWebRequest.Referer = Headers.Referer;
                        }

                        if (!string.IsNullOrEmpty(Headers.Accept))
                        {
                            HttpWebRequest.Accept = Headers.Accept;
                        }

                        // The caller's Cookie string is sent verbatim as a header. Its presence
                        // also makes the check further down skip creating a CookieContainer.
                        if (!string.IsNullOrEmpty(Headers.Cookie))
                            HttpWebRequest.Headers.Add("Cookie", Headers.Cookie);
                        if (Headers.AdditioanHeaders != null)
                        {
                            HttpWebRequest.Headers.Add(Headers.AdditioanHeaders);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Applies only when no caller user agent was set. A request whose path contains
                // Config.SERVER_API_URL gets the assembly name plus a fixed tag, and any other
                // request gets Config.DefaultUserAgent. The test uses RequestUri.AbsolutePath, so
                // the host and query string play no part.
                if (string.IsNullOrEmpty(HttpWebRequest.UserAgent))
                {
                    if (HttpWebRequest.RequestUri.AbsolutePath.Contains(Config.SERVER_API_URL))
                    {
                        HttpWebRequest.UserAgent = string.Format("{0} {1}", Config.AssemblyName, "20221227");
                    }
                    else
                    {
                        HttpWebRequest.UserAgent = Config.DefaultUserAgent;
                    }
                }

                // Added only when absent, so a caller-supplied Accept-Language wins. The
                // Add(string) overload of WebHeaderCollection expects a single 'Name: value' line,
                // which is what Utils.GetHttpAcceptLanguage must supply.
                if (!Utils.InArray("Accept-Language", HttpWebRequest.Headers.AllKeys))
                {
                    HttpWebRequest.Headers.Add(Utils.GetHttpAcceptLanguage(true));
                }

                // An empty CookieContainer lets HttpWebRequest store the Set-Cookie values of the
                // response. SendRequest reads them back from the container when the response's own
                // cookie collection is empty.
                if (!Utils.InArray("Cookie", HttpWebRequest.Headers.AllKeys))
                {
                    HttpWebRequest.CookieContainer = new System.Net.CookieContainer();
                }
            }
            catch (Exception ex)
            {
            }

            return HttpWebRequest;
        }

        /// <summary>
        /// Core routine behind Head, Get and Post. A WebException that carries a response fills
        /// StatusCode, StatusDescription and Stream from that error response, and any other
        /// exception is stored in Exception. Html is read at the end whichever path ran, so callers
        /// inspect Exception and StatusCode rather than catching.
        /// </summary>
        public static EasyHttp.HttpResult SendRequest(string Url, EasyHttp.enumHttpMethod Method, string PostContent,
                                                      string ContentType, EasyHttp.HttpHeaders Headers)
        {
            var result = new EasyHttp.HttpResult();
            result.Headers = new EasyHttp.HttpHeaders();
            try
            {
                // Both settings are process-wide and are set again on every call. The callback
                // accepts a server certificate only when there are no SSL policy errors.
                // DefaultConnectionLimit applies to service points created after it is set.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    (a, b, c, d) => { return d == System.Net.Security.SslPolicyErrors.None; };

                System.Net.ServicePointManager.DefaultConnectionLimit = 100;

                // If GetHttpWebRequest throws (for example on a bad URL), the outer catch takes
                // over and HttpWebRequest and Stream stay null.
                result.HttpWebRequest = GetHttpWebRequest(Url, Method, Headers);
                // A caller content type is applied even for methods that send no body below.
                if (!string.IsNullOrEmpty(ContentType))
                {
                    result.HttpWebRequest.ContentType = ContentType;
                }

                // Because && binds tighter than ||, this reads (POST or PUT) or (GET with a
                // non-empty body). HEAD, DELETE and the other verbs never write a body here.
                if ((Method == EasyHttp.enumHttpMethod.POST || Method == EasyHttp.enumHttpMethod.PUT) ||
                    Method == EasyHttp.enumHttpMethod.GET && !string.IsNullOrEmpty(PostContent))
                {
                    // HttpWebRequest normally refuses a request stream for GET. This step reads
                    // the non-public CurrentMethod object and clears its ContentBodyNotAllowed
                    // flag, so GetRequestStream below succeeds. It relies on those internal member
                    // names. If either is absent, the reflection call returns null, and the
                    // resulting NullReferenceException ends in the outer catch with no request
                    // sent.
                    if (Method == EasyHttp.enumHttpMethod.GET)
                    {
                        // Accessing the Current Method                
                        var CurrentMethod = result.HttpWebRequest.GetType().GetProperty("CurrentMethod", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(result.HttpWebRequest, null);

                        // Accessing the 'ContentBodyNotAllowed' field       
                        var field = CurrentMethod.GetType().GetField("ContentBodyNotAllowed", BindingFlags.NonPublic | BindingFlags.Instance);

                        // Modifying the 'ContentBodyNotAllowed' field to 'false'
                        field.SetValue(CurrentMethod, false);
                    }

                    // Any body without a caller content type, including PUT and GET with content,
                    // is labelled as form-urlencoded.
                    if (string.IsNullOrEmpty(ContentType))
                    {
                        result.HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    }

                    // An empty POST or PUT writes nothing and leaves ContentLength unset. A body
                    // is encoded as UTF-8 and ContentLength is its byte count, not its character
                    // count. For example, 'é=1' is 3 characters but 4 bytes. The stream must be
                    // closed with exactly that many bytes written before GetResponse.
                    if (!string.IsNullOrEmpty(PostContent))
                    {
                        byte[] resquestContent = Encoding.UTF8.GetBytes(PostContent);
                        result.HttpWebRequest.ContentLength = resquestContent.Length;

                        System.IO.Stream requestStream = result.HttpWebRequest.GetRequestStream();
                        requestStream.Write(resquestContent, 0, resquestContent.Length);
                        requestStream.Close();
                    }
                }

                // User agent and referer are copied before sending, so the result reports what
                // went out even if GetResponse then throws.
                try
                {
                    result.Headers.UserAgent = result.HttpWebRequest.UserAgent;
                    result.Headers.Referer = result.HttpWebRequest.Referer;
                    // HttpWebRequest follows redirects by default and throws WebException for 4xx
                    // and 5xx statuses. Those statuses are handled by the catch below, not here.
                    result.HttpWebResponse = (System.Net.HttpWebResponse) result.HttpWebRequest.GetResponse();
                    result.Stream = result.HttpWebResponse.GetResponseStream();
                    result.StatusCode = (int) result.HttpWebResponse.StatusCode;
                    result.StatusDescription = result.HttpWebResponse.StatusDescription;
                    result.Headers.CookieCollection = result.HttpWebResponse.Cookies;
                    // When the response reports no cookies, the container attached in
                    // GetHttpWebRequest is asked for the cookies that match the request URI. When
                    // the caller supplied a Cookie header, no container exists and the collection
                    // stays as the response gave it.
                    if (result.Headers.CookieCollection == null || result.Headers.CookieCollection.Count == 0)
                    {
                        if (result.HttpWebRequest.CookieContainer != null)
                        {
                            result.Headers.CookieCollection =
                                result.HttpWebRequest.CookieContainer.GetCookies(result.HttpWebRequest.RequestUri);
                        }
                    }

                    result.Headers.Cookie =
                        EasyHttp.HttpHeaders.CookieCollectionToString(result.Headers.CookieCollection);
                }
                catch (System.Net.WebException exception)
                {
                    result.Exception = exception;
                    // Response is null for failures such as timeouts, name resolution errors or
                    // refused connections, which leaves StatusCode at 0 and Stream null. For HTTP
                    // error statuses the error body stream is kept, so Html holds the server's
                    // error page.
                    System.Net.HttpWebResponse response = (System.Net.HttpWebResponse) exception.Response;
                    if (response != null)
                    {
                        result.StatusCode = (int) response.StatusCode;
                        result.StatusDescription = response.StatusDescription;
                        result.Stream = response.GetResponseStream();
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches failures outside the inner try, such as URL creation, request-stream
                // writes and the reflection step, and stores them on the result.
                result.Exception = exception;
                Logger.e(string.Format("Exception: {0} -> {1}", Url, exception.ToString()));
            }

            // Runs on every path, including after an exception. With no response, Stream is still
            // null here, and Utils.GetStringFromStream decides what Html becomes.
            result.Html = Utils.GetStringFromStream(result.Stream);

            return result;
        }


        /// <summary>
        /// One instance is created per transfer, changed in place, and passed to every progress
        /// callback, so a receiver that keeps the reference sees later values change. Speeds are
        /// bytes per second and are written by a timer thread while the transfer loop updates
        /// ProcessedBytes.
        /// </summary>
        public class ProgressChangedEventArgs
        {
            private int _ProgressPercentage;
            private long _ProcessedBytes;
            private long _TotalBytes;
            private long _AverageSpeed;
            private long _InstantaneousSpeed;
            private string _DownloadUrl;
            private string _ResponseUrl;

            public ProgressChangedEventArgs()
            {
                ProgressPercentage = 0;
                ProcessedBytes = 0;
                TotalBytes = 0;
                AverageSpeed = 0;
                InstantaneousSpeed = 0;
                // DownloadUrl is set when a download starts. ResponseUrl is filled only when the
                // suggested name is taken from the final response URI.
                DownloadUrl = string.Empty;
                ResponseUrl = string.Empty;
            }

            public int ProgressPercentage
            {
                get => _ProgressPercentage;
                set => _ProgressPercentage = value;
            }

            public long ProcessedBytes
            {
                get => _ProcessedBytes;
                set => _ProcessedBytes = value;
            }

            public long TotalBytes
            {
                get => _TotalBytes;
                set => _TotalBytes = value;
            }

            public long AverageSpeed
            {
                get => _AverageSpeed;
                set => _AverageSpeed = value;
            }

            public long InstantaneousSpeed
            {
                get => _InstantaneousSpeed;
                set => _InstantaneousSpeed = value;
            }

            public string DownloadUrl
            {
                get => _DownloadUrl;
                set => _DownloadUrl = value;
            }

            public string ResponseUrl
            {
                get => _ResponseUrl;
                set => _ResponseUrl = value;
            }
        }


        /// <summary>
        /// Delivered at the end of each upload or download. Cancelled together with a 'User
        /// cancelled' Error marks a user stop, and Error alone marks a failure. Otherwise Response
        /// holds the upload reply text, or FileName holds the final download path. Tag is only ever
        /// initialised to null in this class.
        /// </summary>
        public class CompletedEventArgs
        {
            private bool _Cancelled;
            private System.Exception _Error;
            private string _Response;
            private string _FileName;
            private object _Tag;

            public CompletedEventArgs()
            {
                Cancelled = false;
                Error = null;
                Response = string.Empty;
                FileName = string.Empty;
                Tag = null;
            }

            public bool Cancelled
            {
                get => _Cancelled;
                set => _Cancelled = value;
            }

            public System.Exception Error
            {
                get => _Error;
                set => _Error = value;
            }

            public string Response
            {
                get => _Response;
                set => _Response = value;
            }

            public string FileName
            {
                get => _FileName;
                set => _FileName = value;
            }

            public object Tag
            {
                get => _Tag;
                set => _Tag = value;
            }
        }


        /// <summary>
        /// The sender is this EasyHttp instance for uploads, null for downloads, and the
        /// DownloadTask for completions routed through DownloadQueue.
        /// </summary>
        public delegate void ProgressChangedDelegate(object sender, EasyHttp.ProgressChangedEventArgs e);

        public delegate void CompletedDelegate(object sender, EasyHttp.CompletedEventArgs e);

        /// <summary>
        /// Shared by every upload started on this instance, so only one upload per instance can be
        /// tracked and cancelled at a time.
        /// </summary>
        private bool m_cancel_upload;
        private bool m_is_uploading;


        public bool IsUploading
        {
            get => m_is_uploading;
        }


        /// <summary>
        /// Only sets a flag. The upload loop checks it before writing each 65536-byte chunk, so it
        /// has no effect while the in-memory body is being built or while the server reply is
        /// awaited.
        /// </summary>
        public void CancelUpload()
        {
            m_cancel_upload = true;
        }


        /// <summary>
        /// Runs the upload on the calling thread with field name 'file' and no progress callback,
        /// and captures Response from the completion callback. On error or cancellation Response
        /// keeps its initial empty string, so that is what is returned.
        /// </summary>
        public string UploadFile(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                 string FileName)
        {
            string Result = string.Empty;
            this.UploadFileSync(Url, PostData, FileName, null, (ss, ee) =>
                {
                    Result = ee.Response;
                }
            );
            return Result;
        }

        /// <summary>
        /// Background-thread variant. Progress calls come from the upload loop and completion comes
        /// from its finally block, both on the worker thread.
        /// </summary>
        public void UploadFileAsync(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                    string FileName, EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                    EasyHttp.CompletedDelegate CompletedDelegate)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (sss, eee) => { this.UploadFileSync(Url, PostData, FileName, ProgressChangedDelegate, CompletedDelegate); };
            bw.RunWorkerAsync();
        }

        public void UploadFileAsync(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                    string UploadKey, string FileName, EasyHttp.HttpHeaders Header,
                                    EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                    EasyHttp.CompletedDelegate CompletedDelegate)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork +=
                (sss, eee) =>
                    this.UploadFileSync(Url, PostData, UploadKey, FileName, Header, ProgressChangedDelegate,
                                        CompletedDelegate);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Uses the field name 'file' and no extra headers.
        /// </summary>
        private void UploadFileSync(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                    string FileName, EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                    EasyHttp.CompletedDelegate CompletedDelegate)
        {
            UploadFileSync(Url, PostData, "file", FileName, null, ProgressChangedDelegate, CompletedDelegate);
        }


        /// <summary>
        /// Builds the whole multipart/form-data body in a MemoryStream (text fields, then the file
        /// part, then the closing boundary). It sets ContentLength from that body and copies it to
        /// the request stream in chunks while reporting progress. The whole file is therefore held
        /// in memory. The finally block invokes the completion delegate whether the upload
        /// succeeded, failed or was cancelled.
        /// </summary>
        private void UploadFileSync(string Url, System.Collections.Specialized.NameValueCollection PostData,
                                    string UploadKey, string FileName, EasyHttp.HttpHeaders Header,
                                    EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                    EasyHttp.CompletedDelegate CompletedDelegate)
        {
            m_is_uploading = true;
            m_cancel_upload = false;
            var CompletedEventArgs = new EasyHttp.CompletedEventArgs();
            var ProgressChangedEventArgs = new EasyHttp.ProgressChangedEventArgs();
            var stopwatch = new Stopwatch();
            // Fires every 200 ms on a thread-pool thread and reads ProcessedBytes written by the
            // upload loop. It only updates the speed fields and raises no callback, so new speeds
            // become visible at the next progress call.
            var AverageSpeedTimer = new System.Timers.Timer()
            {
                Interval = 200
            };
            long last_milliseconds = 0;
            long last_processed_bytes = 0;
            AverageSpeedTimer.Elapsed += (timer, elapsedEventArgs) =>
            {
                try
                {
                    EasyHttp.ProgressChangedEventArgs e = ProgressChangedEventArgs;
                    // Average speed is all bytes over the total elapsed time, scaled to per
                    // second, once a full second has passed. For example, 300000 bytes after 1500
                    // ms gives 200000 B/s.
                    if (e.TotalBytes > 0 && stopwatch.ElapsedMilliseconds >= 1000)
                        e.AverageSpeed = (long)Math.Round((double)e.ProcessedBytes / (double)stopwatch.ElapsedMilliseconds * 1000);
                    // Instantaneous speed is sampled when at least 1000 ms have passed since the
                    // previous sample. For example, going from 500000 to 800000 bytes across 1200
                    // ms gives 250000 B/s. A zero rate keeps the previous value instead of showing
                    // 0.
                    if (stopwatch.ElapsedMilliseconds - last_milliseconds >= 1000)
                    {
                        double InstantaneousSpeed = (double)(e.ProcessedBytes - last_processed_bytes) / (double)(stopwatch.ElapsedMilliseconds - last_milliseconds) * 1000;
                        if (InstantaneousSpeed > 0)
                            e.InstantaneousSpeed = (long)Math.Round(InstantaneousSpeed);
                        last_milliseconds = stopwatch.ElapsedMilliseconds;
                        last_processed_bytes = e.ProcessedBytes;
                    }
                }
                catch (Exception ex)
                {
                }
            };

            // Timing starts before the request is created, so the elapsed time also includes
            // building the body and connecting.
            AverageSpeedTimer.Start();
            stopwatch.Start();
            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(Url);
                // Only the extra-header collection of Header is used. Its UserAgent, Referer,
                // Accept and Cookie are ignored, and the user agent is always set to the assembly
                // name plus a fixed tag.
                if (Header != null && Header.AdditioanHeaders != null)
                {
                    req.Headers.Add(Header.AdditioanHeaders);
                }

                req.UserAgent = string.Format("{0}.{1}", Config.AssemblyName, "20221227");
                req.Method = EasyHttp.enumHttpMethod.POST.ToString();
                // The boundary is a run of dashes plus the current tick count in hexadecimal. The
                // Content-Type header carries the bare boundary. Body delimiter lines carry it
                // with a '--' prefix, and the final line adds a '--' suffix, as
                // multipart/form-data requires.
                string boundary = "----------------------------" + System.DateTime.Now.Ticks.ToString("x");
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                boundary = "--" + boundary;
                System.IO.MemoryStream MS = new System.IO.MemoryStream();
                byte[] buffer = null;
                if (PostData != null && PostData.Count > 0)
                {
                    var ContentBuilder = new System.Text.StringBuilder();
                    foreach (string key in PostData.Keys)
                    {
                        // Double quotes are removed from field names because the name is written
                        // inside a quoted name= parameter. Values are written as they are, one
                        // part per key. A key holding several values is sent once as their
                        // comma-joined string, because the collection's indexer joins them.
                        var skey = key.Replace("\"", "").Trim();
                        var value = PostData[key];
                        ContentBuilder.Append(boundary + Environment.NewLine);
                        ContentBuilder.Append(string.Format(
                                                  "Content-Disposition: form-data; name=\"{0}\"{1}{1}", skey,
                                                  Environment.NewLine));
                        ContentBuilder.Append(value + Environment.NewLine);
                    }

                    buffer = System.Text.Encoding.UTF8.GetBytes(ContentBuilder.ToString());
                    MS.Write(buffer, 0, buffer.Length);
                }

                // The file part is skipped without any error when FileName is empty or the file
                // does not exist, so the request goes out with only the text fields. The part
                // header gives just the file's name, not its path, and a fixed
                // application/octet-stream type.
                if (string.IsNullOrEmpty(FileName) == false && System.IO.File.Exists(FileName))
                {
                    buffer = System.Text.Encoding.UTF8.GetBytes(boundary + Environment.NewLine);
                    MS.Write(buffer, 0, buffer.Length);
                    buffer = System.Text.Encoding.UTF8.GetBytes(string.Format(
                                                                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
                                                                    UploadKey,
                                                                    System.IO.Path.GetFileName(FileName),
                                                                    Environment.NewLine));
                    MS.Write(buffer, 0, buffer.Length);
                    buffer =
                        System.Text.Encoding.UTF8.GetBytes(string.Format(
                                                               "Content-Type: application/octet-stream{0}{0}",
                                                               Environment.NewLine));
                    MS.Write(buffer, 0, buffer.Length);

                    FileStream FS = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                    Utils.CopyStreamTo(FS, MS);

                    buffer = System.Text.Encoding.UTF8.GetBytes(Environment.NewLine);
                    MS.Write(buffer, 0, buffer.Length);
                    FS.Close();
                }

                buffer = System.Text.Encoding.UTF8.GetBytes(boundary + "--");
                MS.Write(buffer, 0, buffer.Length);

                // The stream is rewound before the body is read back out. ContentLength must equal
                // the buffered size exactly. TotalBytes covers the whole body including boundaries
                // and field text, so a 1000-byte file with 300 bytes of framing reports 1300.
                MS.Position = 0;
                req.ContentLength = MS.Length;
                System.IO.Stream request_stream = req.GetRequestStream();
                ProgressChangedEventArgs.TotalBytes = MS.Length;
                // Chunks are 65536 bytes (ushort.MaxValue + 1), so cancellation and progress are
                // checked once per chunk.
                buffer = new byte[ushort.MaxValue + 1];
                int bytes = 0;
                int last_processed_percentage = -1;
                while ((bytes = MS.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Aborts the request and returns through finally, so the completion delegate
                    // still runs with Cancelled true and the 'User cancelled' error.
                    if (m_cancel_upload)
                    {
                        CompletedEventArgs.Cancelled = true;
                        CompletedEventArgs.Error = new Exception("User cancelled");
                        req.Abort();
                        return;
                    }

                    request_stream.Write(buffer, 0, bytes);
                    ProgressChangedEventArgs.ProcessedBytes += bytes;
                    // Rounded percentage of the buffered body written so far. For example, 98304
                    // of 131072 bytes gives 75. The progress callback fires after every chunk,
                    // even when the percentage did not change. Reaching 100 means only that the
                    // body was written, not that the server accepted it.
                    int processed_percentage = (int)Math.Round(((double)ProgressChangedEventArgs.ProcessedBytes / (double)ProgressChangedEventArgs.TotalBytes * 100));
                    ProgressChangedEventArgs.ProgressPercentage = processed_percentage;
                    if (ProgressChangedDelegate != null)
                    {
                        if (last_processed_percentage != processed_percentage)
                        {
                            last_processed_percentage = processed_percentage;
                        }

                        ProgressChangedDelegate(this, ProgressChangedEventArgs);
                    }
                }

                // Closing the request stream completes the body. The reply is then read whole as
                // text into Response. A non-success status makes GetResponse throw, and that
                // exception becomes Error.
                request_stream.Close();

                using (System.Net.WebResponse WR = req.GetResponse())
                {
                    using (System.IO.Stream ST = WR.GetResponseStream())
                    {
                        CompletedEventArgs.Response = Utils.GetStringFromStream(ST);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers file access, stream and HTTP status failures alike. Response stays empty
                // in these cases.
                CompletedEventArgs.Error = ex;
            }
            finally
            {
                // Flags and timer are cleared before the completion callback, so the callback
                // already sees IsUploading as false.
                m_is_uploading = false;
                AverageSpeedTimer.Stop();
                stopwatch.Stop();
                if (CompletedDelegate != null)
                {
                    CompletedDelegate(this, CompletedEventArgs);
                }
            }
        }


        /// <summary>
        /// Kept apart from m_cancel_upload because the storage upload runs on a second EasyHttp
        /// instance. The flag reaches that instance only through its progress callback.
        /// </summary>
        private bool m_canceld_upload_to_storate = false;

        public void CancelUploadFileToStorage()
        {
            m_canceld_upload_to_storate = true;
        }

        /// <summary>
        /// Two steps. First a synchronous form POST goes to the authorize URL read from Config,
        /// with a built-in default. A reply with status '1' supplies, under data.storage, an upload
        /// URL, a security token, a callback URL and object names. A fresh EasyHttp instance then
        /// uploads the file asynchronously with those values as form fields. This method returns
        /// once that upload has started, and its completion comes later on a worker thread.
        /// </summary>
        public void UploadFileToStorage(string FileType, string File,
                                        EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                        CompletedDelegate CompletedDelegate)
        {
            // Reset on entry, so a cancel from an earlier storage upload does not stop this one.
            m_canceld_upload_to_storate = false;

            string FileName = System.IO.Path.GetFileName(File);

            string Url_getUploadToken = Config.GetConfig("Server", "StorageAuthorizeUrl", "https://file.storage.example/api/authorize");
            // The 'files' field holds a JSON array containing the single file name, without its
            // directory.
            var postData =
                new System.Collections.Specialized.NameValueCollection
                {
                    {"type", FileType},
                    {"files", Utils.SerializeObjectToJsonString(new string[] {FileName})}
                };
            EasyHttp.HttpResult authorize = Post(Url_getUploadToken, postData);
            string json = authorize.Html;
            if (!string.IsNullOrEmpty(json))
            {
                var JO = Utils.ParseJson(json);
                // Only a status equal to '1' proceeds. Anything else, including a missing status
                // that yields the '' default, falls through to the error callback below.
                if (Operators.ConditionalCompareObjectEqual(Utils.GetJsonValueFromKey(JO, "status", ""), "1", false))
                {
                    var storage = Utils.GetJsonValueFromKey(JO, new[] {"data", "storage"});
                    var security_token =
                        Convert.ToString(Utils.GetJsonValueFromKey((Newtonsoft.Json.Linq.JObject)storage, "security_token", ""));
                    var postUrl_image = Convert.ToString(Utils.GetJsonValueFromKey((Newtonsoft.Json.Linq.JObject)storage, "upload_url", ""));
                    var callback_url =
                        Utils.GetJsonValueFromKey(storage, new[] {"callback_url"});
                    var file = Utils.GetJsonValueFromKey(storage, new[] {"objects"});
                    string callback_file = string.Empty;
                    // The objects value is read late-bound. When it is non-null and its count is
                    // above 0, its first element becomes the 'object' field. Otherwise that field
                    // is sent empty.
                    if (file != null && Operators.ConditionalCompareObjectGreater(NewLateBinding.LateGet(file, null, "count", new object[] { }, null, null, null), 0, false))
                        callback_file = Convert.ToString(NewLateBinding.LateIndexGet(file, new object[] {0}, null));
                    // callback_url is serialized again to a JSON string before being sent as a
                    // plain form field.
                    var nameValueCollection =
                        new System.Collections.Specialized.NameValueCollection
                        {
                            {"type", FileType},
                            {"security_token", Convert.ToString(security_token)},
                            {"object", callback_file},
                            {"callback_url", Utils.SerializeObjectToJsonString(callback_url)}
                        };

                    // A separate instance keeps its own cancel flag, which is set only from inside
                    // this progress callback. A call to CancelUploadFileToStorage therefore takes
                    // effect at the next progress report, and the chunk after it is not sent. If
                    // no progress is reported (for example, the file was missing), the cancel
                    // never reaches the upload.
                    var ht = new EasyHttp();
                    ht.UploadFileAsync(Convert.ToString(postUrl_image),
                             nameValueCollection, File,
                             (ss, ee) =>
                             {
                                 if (m_canceld_upload_to_storate)
                                 {
                                     ht.CancelUpload();
                                 }

                                 if (ProgressChangedDelegate != null)
                                 {
                                     ProgressChangedDelegate(ss, ee);
                                 }

                             }, CompletedDelegate);
                    // The caller's CompletedDelegate now belongs to the asynchronous upload and
                    // must not also be called below.
                    return;
                }
            }
            // Reached when the authorize reply is empty or its status is not '1'. The error passed
            // on is the request's exception if one was recorded, otherwise a new exception whose
            // message is the raw reply text, which may be empty.
            if (CompletedDelegate != null)
            {
                CompletedDelegate(this, new EasyHttp.CompletedEventArgs() { Error = authorize.Exception ?? new Exception(json) });
            }
        }

        /// <summary>
        /// Shared by downloads started on this instance. The cancel flag is polled at the start of
        /// each attempt and before writing each received chunk.
        /// </summary>
        private bool m_cancel_download;
        private bool m_is_downloading;


        public bool IsDownloading
        {
            get => m_is_downloading;
        }

        /// <summary>
        /// Only sets the flag. The partial '.temp' file stays on disk, so a later download to the
        /// same FileName with resuming enabled continues from it.
        /// </summary>
        public void CancelDownload()
        {
            m_cancel_download = true;
        }


        /// <summary>
        /// Tolerates null and swallows close errors. This lets the download path close the same
        /// stream more than once, after the read loop, in the catch and again in finally.
        /// </summary>
        private void CloseStream(System.IO.Stream Stream)
        {
            try
            {
                if (Stream != null)
                {
                    Stream.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Describes one queued download. The public properties are the arguments passed to
        /// DownloadFileAsync, and the internal flags are the state DownloadQueue reads and writes
        /// to decide what to start next. A new task gets an ID from Utils.GetUniqID and starts with
        /// resuming enabled.
        /// </summary>
        public class DownloadTask
        {
            private string _ID;
            private string _Url;
            private EasyHttp.ProgressChangedDelegate _ProgressChangedDelegate;
            private EasyHttp.CompletedDelegate _CompletedDelegate;
            /// <summary>
            /// When true, an existing '.temp' file for the target is reused, and only the remaining
            /// bytes are requested with a Range header.
            /// </summary>
            private bool _BrokenPointContinuinglyTransferring;
            private string _FileName;
            /// <summary>
            /// When true, the final file name becomes the last path segment of the response URI,
            /// placed in FileName's directory.
            /// </summary>
            private bool _UseSuggestedName;
            private EasyHttp.HttpHeaders _HttpHeaders;
            private bool _IsDownloading;
            private bool _IsPausedByManual;
            private bool _IsPausedByError;
            private bool _IsCompleted;

            /// <summary>
            /// Created by the queue on the task's first start and reused on restarts, so
            /// StopDownload can reach its cancel flag. It is null until then, so stopping a task
            /// that never started does nothing.
            /// </summary>
            private EasyHttp _EasyHttpInstance;

            public DownloadTask()
            {
                ID = Utils.GetUniqID();
                Url = string.Empty;
                this.ProgressChangedDelegate = null;
                this.CompletedDelegate = null;
                BrokenPointContinuinglyTransferring = true;
                FileName = string.Empty;
                UseSuggestedName = false;
                this.HttpHeaders = null;

                IsDownloading = false;
                IsPausedByManual = false;
                IsPausedByError = false;
                IsCompleted = false;
                EasyHttpInstance = null;
            }

            public string ID
            {
                get => _ID;
                set => _ID = value;
            }

            public string Url
            {
                get => _Url;
                set => _Url = value;
            }

            public EasyHttp.ProgressChangedDelegate ProgressChangedDelegate
            {
                get => _ProgressChangedDelegate;
                set => _ProgressChangedDelegate = value;
            }

            public EasyHttp.CompletedDelegate CompletedDelegate
            {
                get => _CompletedDelegate;
                set => _CompletedDelegate = value;
            }

            public bool BrokenPointContinuinglyTransferring
            {
                get => _BrokenPointContinuinglyTransferring;
                set => _BrokenPointContinuinglyTransferring = value;
            }

            public string FileName
            {
                get => _FileName;
                set => _FileName = value;
            }

            public bool UseSuggestedName
            {
                get => _UseSuggestedName;
                set => _UseSuggestedName = value;
            }

            public EasyHttp.HttpHeaders HttpHeaders
            {
                get => _HttpHeaders;
                set => _HttpHeaders = value;
            }


            internal bool IsDownloading
            {
                get => _IsDownloading;
                set => _IsDownloading = value;
            }

            internal bool IsPausedByManual
            {
                get => _IsPausedByManual;
                set => _IsPausedByManual = value;
            }

            internal bool IsPausedByError
            {
                get => _IsPausedByError;
                set => _IsPausedByError = value;
            }

            internal bool IsCompleted
            {
                get => _IsCompleted;
                set => _IsCompleted = value;
            }

            internal EasyHttp EasyHttpInstance
            {
                get => _EasyHttpInstance;
                set => _EasyHttpInstance = value;
            }
        }

        /// <summary>
        /// Runs DownloadFileSync on a BackgroundWorker, so both delegates are called on that worker
        /// thread.
        /// </summary>
        public void DownloadFileAsync(string Url, EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                      EasyHttp.CompletedDelegate CompletedDelegate,
                                      bool BrokenPointContinuinglyTransferring = true, string FileName = null,
                                      bool UseSuggestedName = false, EasyHttp.HttpHeaders Headers = null)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork +=
                (sss, eee) =>
                    this.DownloadFileSync(Url, ProgressChangedDelegate, CompletedDelegate,
                                          BrokenPointContinuinglyTransferring, FileName, UseSuggestedName, Headers);
            bw.RunWorkerAsync();
        }


        /// <summary>
        /// Runs the task's download in the background without touching its IsDownloading, paused or
        /// completed flags. Only DownloadQueue maintains those flags.
        /// </summary>
        public void DownloadFileAsync(EasyHttp.DownloadTask DownloadTask)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (sss, eee) => this.DownloadFileSync(DownloadTask);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Downloads on the caller's thread with resuming off and no progress callback, and returns
        /// the captured completion arguments. If no completion arrived, an empty CompletedEventArgs
        /// is returned instead of null.
        /// </summary>
        public EasyHttp.CompletedEventArgs DownloadFile(string Url, string FileName = null, bool UseSuggestedName = false)
        {
            EasyHttp.CompletedEventArgs localCompletedEventArgs = null;
            this.DownloadFileSync(Url, null, (ss, ee) => localCompletedEventArgs = ee, false, FileName, UseSuggestedName, null);
            if (localCompletedEventArgs == null)
                localCompletedEventArgs = new CompletedEventArgs();
            return localCompletedEventArgs;
        }

        /// <summary>
        /// Unpacks the task's properties into the full overload. The task's internal state flags
        /// are not changed here.
        /// </summary>
        public void DownloadFileSync(EasyHttp.DownloadTask DownloadTask)
        {
            this.DownloadFileSync(DownloadTask.Url, DownloadTask.ProgressChangedDelegate, DownloadTask.CompletedDelegate,
                                  DownloadTask.BrokenPointContinuinglyTransferring, DownloadTask.FileName,
                                  DownloadTask.UseSuggestedName, DownloadTask.HttpHeaders);
        }


        /// <summary>
        /// Downloads Url into a '.temp' file beside FileName. Once the temp file's length equals
        /// the expected total, it is moved to the final name. Up to four attempts run
        /// (AutoRetryCount 0 to 3). Each attempt reopens or recreates the temp file and, when bytes
        /// are already present, asks for the rest with a Range header. The outer finally block
        /// calls the completion delegate with FileName set on success, or with Error or Cancelled
        /// otherwise.
        /// </summary>
        private void DownloadFileSync(string Url, EasyHttp.ProgressChangedDelegate ProgressChangedDelegate,
                                      EasyHttp.CompletedDelegate CompletedDelegate,
                                      bool BrokenPointContinuinglyTransferring = true, string FileName = null,
                                      bool UseSuggestedName = false, EasyHttp.HttpHeaders Headers = null)
        {
            try
            {
                // Same process-wide certificate rule as SendRequest, set on every download. A
                // failure while setting it is ignored.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == System.Net.Security.SslPolicyErrors.None; };
            }
            catch (Exception ex)
            {
            }            
            m_is_downloading = true;
            m_cancel_download = false;
            System.Net.HttpWebRequest WebRequest = null;
            System.Net.HttpWebResponse WebResponse = null;
            System.IO.Stream ResponseStream = null;
            // The loop condition uses <=, so this value allows four attempts, not three.
            int MaxAutoRetryCount = 3;

            var CompletedEventArgs = new EasyHttp.CompletedEventArgs();
            var ProgressChangedEventArgs = new EasyHttp.ProgressChangedEventArgs();
            ProgressChangedEventArgs.DownloadUrl = Url;

            var stopwatch = new Stopwatch();
            // Fires every 100 ms and only updates speed fields. Progress callbacks come from the
            // read loop.
            var AverageSpeedTimer = new System.Timers.Timer()
            {
                Interval = 100
            };            
            // First progress report, with zero counts and the requested URL, made before any file
            // or network work. It sits outside the try, so an exception from this callback skips
            // the completion call.
            if (ProgressChangedDelegate != null)
            {
                ProgressChangedDelegate(null, ProgressChangedEventArgs);
            }

            try
            {
                // With no FileName, a random name with a '.file' suffix is placed in
                // Config.TempDir. Suggested naming is switched on so the server's name replaces
                // it.
                if (string.IsNullOrEmpty(FileName))
                {
                    FileName = Path.Combine(Config.TempDir,
                                            System.IO.Path.GetRandomFileName()) + ".file";
                    UseSuggestedName = true;
                }

                // A FileName without an extension is treated as a directory: a random '.file' name
                // is placed inside it and suggested naming is switched on. For example,
                // 'C:\Downloads' becomes a random file inside 'C:\Downloads'.
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(FileName)))
                {
                    FileName = System.IO.Path.Combine(FileName,
                                                      System.IO.Path.GetRandomFileName()) + ".file";
                    UseSuggestedName = true;
                }

                // Derived before any server name is known, so resuming matches on the requested
                // FileName, not on the name finally used.
                string TempName = FileName + ".temp";
                // A malformed Url throws here and is caught by the outermost catch, which reports
                // it as Error without any attempt being made.
                Uri ResponseUri = new System.Uri(Url);
                System.Net.ServicePointManager.DefaultConnectionLimit = 100;
                long last_milliseconds = 0;
                long last_processed_bytes = 0;
                long current_segment_processed_bytes = 0;
                // Speeds exclude bytes already on disk when the attempt began
                // (last_processed_bytes), while the stopwatch runs across all attempts.
                AverageSpeedTimer.Elapsed += (timer, elapsedEventArgs) =>
                {
                    try
                    {
                        EasyHttp.ProgressChangedEventArgs e = ProgressChangedEventArgs;
                        // For example, resuming at 1000000 bytes and reaching 1400000 after 2000
                        // ms gives (400000 / 2000) * 1000 = 200000 B/s.
                        if (e.TotalBytes > 0 && stopwatch.ElapsedMilliseconds >= 1000)
                            e.AverageSpeed =
                                (long) Math.Round(
                                    (double) (e.ProcessedBytes - last_processed_bytes) /
                                    (double) stopwatch.ElapsedMilliseconds * 1000);
                        // current_segment_processed_bytes holds this attempt's byte count at the
                        // previous sample. For example, a sample at 1000 ms with 300000 bytes
                        // followed by one at 2100 ms with 850000 bytes gives 550000 / 1100 * 1000
                        // = 500000 B/s.
                        if (stopwatch.ElapsedMilliseconds - last_milliseconds >= 1000)
                        {
                            double InstantaneousSpeed = (double) (e.ProcessedBytes
                                                                  - last_processed_bytes -
                                                                  current_segment_processed_bytes) /
                                                        (double) (stopwatch.
                                                                      ElapsedMilliseconds -
                                                                  last_milliseconds) * 1000;
                            if (InstantaneousSpeed > 0)
                                e.InstantaneousSpeed = (long) Math.Round(InstantaneousSpeed);
                            last_milliseconds = stopwatch.ElapsedMilliseconds;
                            current_segment_processed_bytes = (e.ProcessedBytes - last_processed_bytes);
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                };

                AverageSpeedTimer.Start();
                stopwatch.Start();
                // Success breaks out of the loop. A length mismatch deletes the temp file and
                // loops again. An exception breaks only on the last attempt. Retries follow
                // immediately with no delay, and after four failures the last Error is reported.
                for (int AutoRetryCount = 0; AutoRetryCount <= MaxAutoRetryCount; AutoRetryCount++)
                {
                    // Checked before each attempt, so a cancel between attempts ends the download
                    // without another request.
                    if (m_cancel_download)
                    {
                        CompletedEventArgs.Cancelled = true;
                        CompletedEventArgs.Error = new Exception("User cancelled");
                        return;
                    }

                    if (AutoRetryCount > 0)
                    {
                        Logger.i(string.Format("Retry: {0}", AutoRetryCount));
                    }

                    try
                    {
                        try
                        {
                            // With resuming on and a temp file present, the file is opened for
                            // read and write and its length becomes ProcessedBytes. Seeking by
                            // that length from position 0 puts writes at the end. Otherwise a new
                            // temp file is created under a name from Utils.GetNoDuplicateName.
                            // TempName is reassigned, so later attempts in this call reuse that
                            // same file.
                            if (BrokenPointContinuinglyTransferring &&
                                File.Exists(TempName))
                            {
                                ResponseStream = File.Open(TempName, FileMode.Open, FileAccess.ReadWrite,
                                                           FileShare.Read);
                                ProgressChangedEventArgs.ProcessedBytes = ResponseStream.Length;
                                ResponseStream.Seek(ProgressChangedEventArgs.ProcessedBytes,
                                                    SeekOrigin.Current);
                            }
                            else
                            {
                                TempName = Utils.GetNoDuplicateName(TempName);
                                ResponseStream = new FileStream(TempName, FileMode.Create,
                                                                FileAccess.Write);
                                ProgressChangedEventArgs.ProcessedBytes = 0;
                            }

                            // Baseline for the speed calculations and the point the Range request
                            // starts from.
                            last_processed_bytes = ProgressChangedEventArgs.ProcessedBytes;
                            WebRequest =
                                (System.Net.HttpWebRequest) System.Net.WebRequest.Create(Url);
                            // Redirects are followed, and the final address is what suggested
                            // naming reads. Only Timeout is set here; the read timeout is set on
                            // the response stream below.
                            WebRequest.AllowAutoRedirect = true;
                            WebRequest.Timeout = NETWORK_TIMEOUT;
                            if (IsNotDefaultProxy)
                            {
                                WebRequest.Proxy = null;
                            }

                            // Unlike GetHttpWebRequest, extra headers are added one by one and
                            // entries with an empty key or value are skipped. Accept and Cookie
                            // from Headers are not applied. Any exception here is swallowed, and
                            // the request proceeds with whatever headers were already set.
                            try
                            {
                                if (Headers != null)
                                {
                                    if (!string.IsNullOrEmpty(Headers.UserAgent))
                                    {
                                        WebRequest.UserAgent = Headers.UserAgent;
                                    }

                                    if (!string.IsNullOrEmpty(Headers.Referer))
                                    {
                                        WebRequest.Referer = Headers.Referer;
                                    }

                                    if (Headers.AdditioanHeaders != null)
                                    {
                                        foreach (string key in Headers.AdditioanHeaders)
                                        {
                                            string value = Headers.AdditioanHeaders[key];
                                            if (!string.IsNullOrEmpty(key) &&
                                                !string.IsNullOrEmpty(value))
                                                WebRequest.Headers.Add(key, value);
                                        }
                                    }
                                }

                                if (!Utils.InArray("Accept-Language", WebRequest.Headers.AllKeys))
                                {
                                    WebRequest.Headers.Add(Utils.GetHttpAcceptLanguage(true));
                                }
                            }
                            catch (Exception ex)
                            {
                            }

                            // AddRange(n) sends 'Range: bytes=n-', which asks for everything from
                            // offset n onward. For example, 1048576 bytes on disk request
                            // bytes=1048576-.
                            if (ProgressChangedEventArgs.ProcessedBytes > 0)
                                WebRequest.AddRange(ProgressChangedEventArgs.ProcessedBytes);


                            try
                            {
                                WebResponse =
                                    (System.Net.HttpWebResponse) WebRequest.GetResponse();
                                // A server that ignores Range answers with the full body instead
                                // of 206. The temp file is then truncated and the counters reset,
                                // so the body is written from the start rather than appended after
                                // the partial data.
                                if (ProgressChangedEventArgs.ProcessedBytes > 0 && WebResponse.StatusCode != HttpStatusCode.PartialContent)
                                {
                                    ResponseStream.SetLength(0);
                                    ProgressChangedEventArgs.ProcessedBytes = 0;
                                    last_processed_bytes = 0;
                                }
                                // For a 206 reply ContentLength counts only the remaining bytes,
                                // so adding the bytes on disk gives the full size. For example,
                                // 1048576 on disk plus a 3145728-byte remainder gives 4194304. The
                                // body is read when ContentLength is positive or unknown (-1), and
                                // is skipped when it is 0.
                                long length = WebResponse.ContentLength +
                                              ProgressChangedEventArgs.ProcessedBytes;
                                if (ProgressChangedEventArgs.ProcessedBytes < length || WebResponse.ContentLength < 0)
                                {
                                    // FileName becomes the last segment of the unescaped path of
                                    // the final response URI, placed in FileName's directory. For
                                    // example, a redirect to /files/report.pdf saves report.pdf
                                    // beside the requested path.
                                    if (UseSuggestedName && WebResponse != null &&
                                        WebResponse.ResponseUri != null)
                                    {
                                        ResponseUri = WebResponse.ResponseUri;
                                        string filename = System.IO.Path.GetFileName(ResponseUri.LocalPath);
                                        FileName = System.IO.Path.Combine(
                                            System.IO.Path.GetDirectoryName(FileName), filename);
                                        ProgressChangedEventArgs.ResponseUrl = ResponseUri.ToString();
                                    }

                                    // Math.Max turns an unknown length (-1) into 0, so TotalBytes
                                    // starts at the bytes on disk and grows as data arrives. The
                                    // checked addition throws OverflowException instead of
                                    // wrapping around.
                                    ProgressChangedEventArgs.TotalBytes = checked(Math.Max(WebResponse.ContentLength, 0) + ProgressChangedEventArgs.ProcessedBytes);
                                    System.IO.Stream ResponseReaderStream = WebResponse.GetResponseStream();
                                    ResponseReaderStream.ReadTimeout = NETWORK_TIMEOUT;
                                    // The buffer is one byte larger than TRUNK_SIZE, and each Read
                                    // fills at most its full length.
                                    var buffer = new byte[TRUNK_SIZE + 1];
                                    long read = ResponseReaderStream.Read(buffer, 0, buffer.Length);
                                    // Reads until the server stream reports its end with 0. A
                                    // callback fires only when the rounded percentage changes.
                                    // With an unknown length TotalBytes tracks ProcessedBytes, so
                                    // the percentage is 100 after the first chunk and no later
                                    // callbacks follow.
                                    while (read > 0)
                                    {
                                        // Closes the response and returns. The finally blocks
                                        // close the temp file and report completion with Cancelled
                                        // set, and the partial '.temp' file is kept.
                                        if (m_cancel_download)
                                        {
                                            CompletedEventArgs.Cancelled = true;
                                            CompletedEventArgs.Error =
                                                new Exception("User cancelled");
                                            WebResponse.Close();
                                            return;
                                        }                                                

                                        ProgressChangedEventArgs.ProcessedBytes += read;
                                        if (WebResponse.ContentLength < 0)
                                            ProgressChangedEventArgs.TotalBytes = ProgressChangedEventArgs.ProcessedBytes;
                                        ResponseStream.Write(buffer, 0, (int) read);
                                        read = ResponseReaderStream.Read(buffer, 0, buffer.Length);
                                        // Rounded share of the expected total. For example,
                                        // 2097152 of 4194304 bytes gives 50.
                                        int ProgressPercentage =
                                            (int)
                                            Math.Round(((double) ProgressChangedEventArgs.ProcessedBytes /
                                                        (double) ProgressChangedEventArgs.TotalBytes) *
                                                       100);
                                        if (ProgressChangedEventArgs.ProgressPercentage != ProgressPercentage)
                                        {
                                            ProgressChangedEventArgs.ProgressPercentage = ProgressPercentage;

                                            if (ProgressChangedDelegate != null)
                                            {
                                                ProgressChangedDelegate(null, ProgressChangedEventArgs);
                                            }
                                        }
                                    }

                                    CloseStream(ResponseReaderStream);
                                }

                                // The temp file is closed before its length is read, so FileInfo
                                // sees every written byte.
                                CloseStream(ResponseStream);
                                if (File.Exists(TempName))
                                {
                                    var temp_file = new FileInfo(TempName);
                                    // Exact equality with TotalBytes is the only success test. The
                                    // final name goes through Utils.GetNoDuplicateName before
                                    // Utils.MoveFile, the Error of any earlier attempt is cleared,
                                    // and the loop ends.
                                    if (temp_file.Length == ProgressChangedEventArgs.TotalBytes)
                                    {
                                        FileName = Utils.GetNoDuplicateName(FileName);
                                        Utils.MoveFile(TempName, FileName);
                                        Logger.i(string.Format("Move file '{0}' to '{1}'", TempName, FileName));
                                        CompletedEventArgs.Error = null;
                                        CompletedEventArgs.FileName = FileName;
                                        break;
                                    }
                                    else
                                    {
                                        // The temp file is deleted, so the next attempt starts
                                        // from zero instead of resuming a bad file. This Error
                                        // remains if no later attempt succeeds.
                                        string mismatch = string.Format(
                                                     "Downloaded file length: {0} <> Server response file length: {1}",
                                                     temp_file.Length, ProgressChangedEventArgs.TotalBytes);
                                        Logger.w(mismatch + ", try again");
                                        Utils.DeleteFile(TempName);
                                        CompletedEventArgs.Error = new Exception(mismatch);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // The temp file is closed first. If the failure is a WebException
                                // carrying an HTTP response, such as 404 or 416, the temp file is
                                // deleted. Failures without a response (timeouts, dropped
                                // connections) keep it, so the next attempt resumes. The exact
                                // type comparison means WebException subclasses are not treated
                                // this way.
                                CloseStream(ResponseStream);
                                Logger.e(exception);                                        
                                var exceptionType = (exception.GetType());                                        
                                if(exceptionType == typeof(WebException) && ((WebException)exception).Response != null)
                                {
                                    Utils.DeleteFile(TempName);
                                }
                                
                                CompletedEventArgs.Error = exception;
                                // On earlier attempts the loop continues and retries immediately.
                                if (AutoRetryCount >= MaxAutoRetryCount) break;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Catches failures while opening or creating the temp file or building
                            // the request. It does not break, so the next attempt still runs.
                            CompletedEventArgs.Error = exception;
                            Logger.e(exception);
                        }
                    }
                    finally
                    {
                        // Closes the temp file after every attempt, including when an attempt
                        // returns because of a cancel.
                        CloseStream(ResponseStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the loop starts, such as URI parsing, and reports them
                // as Error.
                CompletedEventArgs.Error = ex;
            }
            finally
            {
                // Timer and busy flag are cleared before the completion callback, which receives a
                // null sender.
                AverageSpeedTimer.Stop();
                stopwatch.Stop();
                m_is_downloading = false;
                if (CompletedDelegate != null)
                {
                    CompletedDelegate(null, CompletedEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds tasks by ID and starts them gradually. A one-second timer, plus an immediate first
        /// run from Start, calls TimerElapsed, which starts at most one eligible task per tick
        /// while fewer than MaxSimultaneousCount are downloading. The completion wrapper moves each
        /// task to completed or paused. StartDownload clears the pause flags so the timer picks the
        /// task up again.
        /// </summary>
        public class DownloadQueue
        {
            private int _MaxSimultaneousCount;
            private System.Collections.Generic.Dictionary<string, EasyHttp.DownloadTask> m_queue;
            private System.Timers.Timer m_timer;

            public DownloadQueue()
            {
                // At most three downloads run at once unless changed.
                MaxSimultaneousCount = 3;
                m_queue = new Dictionary<string, DownloadTask>();
                m_timer = null;
                m_sync_count = new object();
                m_sync_lock = new object();
            }

            public int MaxSimultaneousCount
            {
                get => _MaxSimultaneousCount;
                set => _MaxSimultaneousCount = value;
            }

            public int TotalCount
            {
                get => m_queue.Count;
            }

            /// <summary>
            /// Add, RemoveDownloadTask and TimerElapsed take m_sync_lock before m_sync_count
            /// (TimerElapsed through DownloadingCount). Keeping that single order avoids lock
            /// inversion between the two.
            /// </summary>
            private object m_sync_count;

            /// <summary>
            /// Counts tasks started by the timer whose completion wrapper has not yet run.
            /// </summary>
            public int DownloadingCount
            {
                get
                {
                    lock (m_sync_count)
                    {
                        int DownloadingCount = 0;
                        foreach (KeyValuePair<string, EasyHttp.DownloadTask> item in m_queue)
                        {
                            if (item.Value.IsDownloading)
                            {
                                DownloadingCount++;
                            }
                        }

                        return DownloadingCount;
                    }
                }
            }

            /// <summary>
            /// Returns null for an unknown ID and takes no lock.
            /// </summary>
            public EasyHttp.DownloadTask GetDownloadTask(string DownloadTaskID)
            {
                return m_queue.ContainsKey(DownloadTaskID) ? m_queue[DownloadTaskID] : null;
            }

            /// <summary>
            /// A running task is cancelled before removal. Its download still finishes later on its
            /// worker thread, updating the removed task object and calling that task's
            /// CompletedDelegate.
            /// </summary>
            public void RemoveDownloadTask(string DownloadTaskID)
            {
                lock (m_sync_lock)
                {
                    lock (m_sync_count)
                    {
                        if (m_queue.ContainsKey(DownloadTaskID))
                        {
                            if (m_queue[DownloadTaskID].IsDownloading)
                            {
                                StopDownload(DownloadTaskID);
                            }

                            m_queue.Remove(DownloadTaskID);
                        }
                    }
                }
            }


            /// <summary>
            /// Clears both pause flags only for a task that is not running. A completed task keeps
            /// IsCompleted and will not be restarted. Start runs even for an unknown ID, so the
            /// queue resumes scheduling either way.
            /// </summary>
            public void StartDownload(string DownloadTaskID)
            {
                EasyHttp.DownloadTask DownloadTask = GetDownloadTask(DownloadTaskID);
                if (DownloadTask != null)
                    if (DownloadTask.IsDownloading == false)
                    {
                        DownloadTask.IsPausedByManual = false;
                        DownloadTask.IsPausedByError = false;
                    }

                Start();
            }

            /// <summary>
            /// Only requests cancellation. The task's flags change later, when the download reports
            /// back. A cancel carries both Cancelled and an Error, so the wrapper marks the task
            /// paused manually and paused by error, and StartDownload clears both.
            /// </summary>
            public void StopDownload(string DownloadTaskID)
            {
                EasyHttp.DownloadTask DownloadTask = GetDownloadTask(DownloadTaskID);
                if (DownloadTask != null)
                    if (DownloadTask.EasyHttpInstance != null)
                    {
                        DownloadTask.EasyHttpInstance.CancelDownload();
                    }
            }

            /// <summary>
            /// An existing ID is replaced by the new object. Adding does not start anything; Start
            /// or StartDownload is needed.
            /// </summary>
            public void Add(EasyHttp.DownloadTask DownloadTask)
            {
                lock (m_sync_lock)
                {
                    lock (m_sync_count)
                    {
                        if (m_queue.ContainsKey(DownloadTask.ID))
                        {
                            m_queue[DownloadTask.ID] = DownloadTask;
                        }
                        else
                        {
                            m_queue.Add(DownloadTask.ID, DownloadTask);
                        }
                    }
                }
            }

            private object m_sync_lock;

            /// <summary>
            /// The timer is created once. Whenever it is not running, a pass is also started at
            /// once on a worker thread, so the first task does not wait a second.
            /// </summary>
            public void Start()
            {
                if (m_timer == null)
                {
                    m_timer = new System.Timers.Timer();
                    m_timer.Interval = 1000;
                    m_timer.Elapsed += (a, b) => { this.TimerElapsed(); };
                }

                if (m_timer.Enabled == false)
                {
                    var bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += (a, b) => { this.TimerElapsed(); };
                    bw.RunWorkerAsync();
                    m_timer.Start();
                }
            }

            /// <summary>
            /// Stops scheduling and cancels every task that has an instance. Running tasks end
            /// marked as paused, and StartDownload followed by Start is needed to continue them.
            /// </summary>
            public void Stop()
            {
                if (m_timer != null)
                {
                    m_timer.Stop();
                }

                foreach (KeyValuePair<string, EasyHttp.DownloadTask> item in m_queue)
                {
                    EasyHttp.DownloadTask DownloadTask = item.Value;
                    if (DownloadTask.EasyHttpInstance != null)
                    {
                        DownloadTask.EasyHttpInstance.CancelDownload();
                    }
                }
            }


            /// <summary>
            /// Starts only the first eligible task in dictionary enumeration order and then stops.
            /// With three free slots, filling them takes three ticks, about three seconds. Eligible
            /// means not downloading, not paused either way and not completed. IsDownloading is set
            /// before the asynchronous start, so the next tick's count already includes this task.
            /// </summary>
            private void TimerElapsed()
            {
                lock (m_sync_lock)
                {
                    if (DownloadingCount < MaxSimultaneousCount)
                    {
                        foreach (string DownloadTaskID in m_queue.Keys)
                        {
                            EasyHttp.DownloadTask DownloadTask = this.m_queue[DownloadTaskID];
                            if (DownloadTask.IsDownloading == false && DownloadTask.IsPausedByManual == false &&
                                DownloadTask.IsPausedByError == false && DownloadTask.IsCompleted == false)
                            {
                                DownloadTask.IsDownloading = true;
                                if (DownloadTask.EasyHttpInstance == null)
                                    DownloadTask.EasyHttpInstance = new EasyHttp();

                                DownloadTask.EasyHttpInstance.DownloadFileAsync(DownloadTask.Url, DownloadTask.ProgressChangedDelegate,
                                    (object sender, CompletedEventArgs e) =>
                                    {
                                        DownloadTaskCompletedDelegate(DownloadTask, e);
                                    }, DownloadTask.BrokenPointContinuinglyTransferring, DownloadTask.FileName, DownloadTask.UseSuggestedName, DownloadTask.HttpHeaders);
                                break;
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Any Error, including the 'User cancelled' one, marks the task paused by error, and
            /// only an error-free result marks it completed. A cancellation also marks it paused
            /// manually. This runs on the download's worker thread before the task's own
            /// CompletedDelegate, which receives the task as sender.
            /// </summary>
            private void DownloadTaskCompletedDelegate(EasyHttp.DownloadTask sender, EasyHttp.CompletedEventArgs e)
            {
                sender.IsDownloading = false;
                if (e.Error != null)
                {
                    sender.IsPausedByError = true;
                }
                else
                {
                    sender.IsCompleted = true;
                }

                if (e.Cancelled)
                {
                    sender.IsPausedByManual = true;
                }

                if (sender.CompletedDelegate != null)
                {
                    sender.CompletedDelegate(sender, e);
                }
            }
        }

        /// <summary>
        /// Request code uses the member names as HTTP verbs through ToString, so they must stay
        /// exact uppercase verb names. The numeric values play no part in building requests.
        /// </summary>
        public enum enumHttpMethod : int
        {
            OPTIONS = 0,
            GET = 1,
            HEAD = 2,
            POST = 3,
            PUT = 4,
            DELETE = 5,
            TRACE = 6,
            CONNECT = 7
        }
    }
}
