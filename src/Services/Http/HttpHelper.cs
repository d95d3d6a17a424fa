/*
 * Wraps HttpWebRequest in async helpers that send GET, HEAD, POST and PUT requests and multipart
 * uploads, and return an HttpResult holding the response, its stream, its status and, for textual
 * types, the decoded body. Every verb helper funnels into SendRequest, which may swap the URL's
 * host for a mapped or spare domain before InnerSendRequest builds the request with
 * GetHttpWebRequest. Static state is shared by all callers: the last request hash for the
 * frequent-request guard, the proxy switch, the timeout and the server time taken from the last
 * Date header. Multipart uploads go through PostMutiFormRequest and WriteFileToRequest, which
 * build the whole body in memory before sending it. KeyValue carries form fields and files, and
 * Utils url-encodes them.
 */
namespace Zenvitor.CommUtilities.Services.Http
{
    using Zenvitor;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;

    public class HttpHelper
    {
        /// <summary>
        /// Content-type strings that callers can pass as the contentType argument of Post or Put.
        /// </summary>
        public const string APPLICASTION_FORM = "application/x-www-form-urlencoded";
        public const string APPLICASTION_JSON = "application/json";
        /// <summary>
        /// Hash of the most recent request that asked for the frequent-request check. It is shared
        /// across all threads and only read or written under requestHashLock.
        /// </summary>
        private static string requestHash = string.Empty;
        private static readonly object requestHashLock = new object();
        /// <summary>
        /// Set only through SetProxyEnable. While it is false, GetHttpWebRequest clears the proxy
        /// so requests connect directly.
        /// </summary>
        private static bool isProxyEnable;
        private const int NETWORK_TIMEOUT = 30000;
        /// <summary>
        /// Read/write timeout in milliseconds for request and response streams: 14,400,000 ms is
        /// four hours. It is much longer than the connect timeout so that large uploads and
        /// downloads are not cut off.
        /// </summary>
        private const int STREAM_TIMEOUT = 14400000;
        /// <summary>
        /// Public and mutable, so a change applies to every request created after it. The default
        /// is 30,000 ms, or 30 seconds.
        /// </summary>
        public static int TimeOut = NETWORK_TIMEOUT;
        private const int TRUNK_SIZE = 16384;

        /// <summary>
        /// Message of the exception that InnerSendRequest throws when a checked request repeats too
        /// soon, so callers can recognise it by comparing the exception's Message with this value.
        /// </summary>
        public static string FrequentRequest
        {
            get
            {
                return "FrequentRequest";
            }
        }

        /// <summary>
        /// Server time from the Date header of the most recent response that carried one, as whole
        /// seconds since 1970-01-01 UTC. It stays 0 until such a response arrives.
        /// </summary>
        public static long LastEffectiveResponseDateTime { get; private set; } = 0L;

        /// <summary>
        /// Copies the stream into filePath, overwriting any existing file, and returns the number
        /// of bytes written. The buffer is 10,240 bytes when length is over 1024 and 1,024 bytes
        /// otherwise. Disposing the BinaryReader also disposes the source stream.
        /// </summary>
        public static long ReadAllAsFile(Stream stream, long length, string filePath)
        {
            long total = 0L;
            byte[] buffer = null;
            if (length > 1024L)
            {
                buffer = new byte[10240];
            }
            else
            {
                buffer = new byte[1024];
            }
            using (BinaryReader reader = new BinaryReader(stream))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    int read = -1;
                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, read);
                        total += read;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Sends content as a GET body with a JSON content type. Because the content is not empty,
        /// InnerSendRequest takes the reflection path that allows a body on GET.
        /// </summary>
        public static async Task<HttpResult> Get(string url, string content, HttpHeaders headers, bool doCheckFrequentRequest = false)
        {
            return await SendRequest(url, enumHttpMethod.GET, content, "application/json", headers, doCheckFrequentRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Plain GET with no body and no content type.
        /// </summary>
        public static async Task<HttpResult> Get(string url, HttpHeaders headers, bool doCheckFrequentRequest = false)
        {
            return await SendRequest(url, enumHttpMethod.GET, string.Empty, string.Empty, headers, doCheckFrequentRequest).ConfigureAwait(false);
        }

        public static async Task<HttpResult> Get(string url)
        {
            return await Get(url, null, false).ConfigureAwait(false);
        }

        private static HttpWebRequest GetHttpWebRequest(string url, enumHttpMethod method, HttpHeaders headers)
        {
            // WebRequest.Create throws for a malformed URL or one whose scheme is not registered,
            // before any setting below runs.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            try
            {
                request.Timeout = TimeOut;
                // ReadWriteTimeout covers stream reads and writes, while Timeout covers
                // GetResponse and GetRequestStream.
                request.ReadWriteTimeout = STREAM_TIMEOUT;
                request.Method = method.ToString();
                request.KeepAlive = true;
                if (!isProxyEnable)
                {
                    request.Proxy = null;
                }
                // Write buffering is off, so ContentLength must be set before the body is written.
                // InnerSendRequest and WriteFileToRequest both set it before writing.
                request.AllowWriteStreamBuffering = false;
                if (headers != null)
                {
                    if (!string.IsNullOrEmpty(headers.UserAgent))
                    {
                        request.UserAgent = headers.UserAgent;
                    }
                    if (!string.IsNullOrEmpty(headers.Accept))
                    {
                        request.Accept = headers.Accept;
                    }
                    if (!string.IsNullOrEmpty(headers.Cookie))
                    {
                        request.Headers.Add("Cookie", headers.Cookie);
                    }
                    if (!string.IsNullOrEmpty(headers.Referer))
                    {
                        request.Referer = headers.Referer;
                    }
                    if (!string.IsNullOrEmpty(headers.Authorization))
                    {
                        request.Headers.Add("authorization", headers.Authorization);
                    }
                    // A wx-real-ip value on the headers wins over HttpConfig.RealIp. The global
                    // value is used only when the per-request one is empty.
                    if (!string.IsNullOrEmpty(headers.RealIp))
                    {
                        request.Headers.Add("wx-real-ip", headers.RealIp);
                    }
                    else if (!string.IsNullOrEmpty(HttpConfig.RealIp))
                    {
                        request.Headers.Add("wx-real-ip", HttpConfig.RealIp);
                    }
                    if (headers.AdditioanHeaders != null)
                    {
                        // Extra headers are added last. A name that HttpWebRequest reserves for a
                        // property, such as User-Agent, makes Add throw, and that exception is
                        // rethrown to the caller.
                        request.Headers.Add(headers.AdditioanHeaders);
                    }
                }
                else if (!string.IsNullOrEmpty(HttpConfig.RealIp))
                {
                    request.Headers.Add("wx-real-ip", HttpConfig.RealIp);
                }
                // The default user agent fills in only when neither the headers nor anything
                // earlier set one.
                if (string.IsNullOrEmpty(request.UserAgent))
                {
                    request.UserAgent = HttpConfig.GetDefaultUserAgent(HttpConfig.HttpMethod.HttpWebRequest);
                }
                // A cookie container is attached only when no Cookie header was added by hand.
                // Response cookies can then be collected from it after the call.
                if (!Zenvitor.CommUtilities.Services.Helper.Utils.InArray("Cookie", request.Headers.AllKeys))
                {
                    request.CookieContainer = new CookieContainer();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return request;
        }

        /// <summary>
        /// HEAD request with no body and no headers. Since the check in InnerSendRequest only
        /// matches POST, PUT or a GET with content, no request stream is opened.
        /// </summary>
        public static async Task<HttpResult> Head(string url, bool doCheckFrequentRequest = false)
        {
            return await SendRequest(url, enumHttpMethod.HEAD, string.Empty, string.Empty, null, doCheckFrequentRequest).ConfigureAwait(false);
        }

        public static async Task<HttpResult> JsonPost(string url, string postData, HttpHeaders headers = null, bool doCheckFrequentRequest = false)
        {
            // Plain POST of postData with the JSON content type.
            return await Post(url, postData, headers, "application/json", doCheckFrequentRequest).ConfigureAwait(false);
        }

        public static async Task<HttpResult> Post(string url, string postData, HttpHeaders headers, string contentType, bool doCheckFrequentRequest = false)
        {
            return await SendRequest(url, enumHttpMethod.POST, postData, contentType, headers, doCheckFrequentRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Without files (hasStreamUpdate false), the pairs are url-encoded and sent as a form POST
        /// through SendRequest. With files, the call goes straight to PostMutiFormRequest, which
        /// skips SendRequest's domain substitution and the frequent-request check.
        /// </summary>
        public static async Task<HttpResult> MutiFormDataPost(string url, List<KeyValue> postData, bool hasStreamUpdate, HttpHeaders headers = null, bool doCheckFrequentRequest = false)
        {
            if (!hasStreamUpdate)
            {
                string postContent = Zenvitor.CommUtilities.Services.Http.Helper.Utils.NameValuesToQueryParamString(postData);
                return await SendRequest(url, enumHttpMethod.POST, postContent, "application/x-www-form-urlencoded", headers, doCheckFrequentRequest).ConfigureAwait(false);
            }
            return await PostMutiFormRequest(url, postData, headers).ConfigureAwait(false);
        }

        public static async Task<HttpResult> FormdataPost(string url, NameValueCollection postData, HttpHeaders headers = null, bool doCheckFrequentRequest = false)
        {
            // Flattens the collection into a form-encoded string before posting it as
            // application/x-www-form-urlencoded.
            string postContent = Zenvitor.CommUtilities.Services.Helper.Utils.ParseQueryStringFromNameValueCollection(postData);
            return await Post(url, postContent, headers, "application/x-www-form-urlencoded", doCheckFrequentRequest).ConfigureAwait(false);
        }

        public static async Task<HttpResult> Put(string url, string putData, HttpHeaders headers = null, string contentType = "", bool doCheckFrequentRequest = false)
        {
            return await SendRequest(url, enumHttpMethod.PUT, putData, contentType, headers, doCheckFrequentRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// When contentType is left empty, InnerSendRequest sends this PUT as
        /// application/x-www-form-urlencoded, which matches the encoded body.
        /// </summary>
        public static async Task<HttpResult> Put(string url, NameValueCollection putData, HttpHeaders headers = null, string contentType = "", bool doCheckFrequentRequest = false)
        {
            string postContent = Zenvitor.CommUtilities.Services.Helper.Utils.ParseQueryStringFromNameValueCollection(putData);
            return await SendRequest(url, enumHttpMethod.PUT, postContent, contentType, headers, doCheckFrequentRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the target host from HttpConfig. A host mapped in DefultDomain is replaced and
        /// tried once. A host with spare domains tries each spare in order until one gives no
        /// WebException. Any other host is sent as is. The returned result is null when the spare
        /// list is empty.
        /// </summary>
        public static async Task<HttpResult> SendRequest(string url, enumHttpMethod method, string postContent, string contenType, HttpHeaders headers, bool doCheckFrequentRequest)
        {
            HttpResult result = null;
            string host = new Uri(url).Host;
            if (HttpConfig.DefultDomain.ContainsKey(host))
            {
                UpdateHost(ref url, ref headers, HttpConfig.DefultDomain[host], method, postContent, contenType);
                result = await InnerSendRequest(url, method, postContent, contenType, headers, doCheckFrequentRequest).ConfigureAwait(false);
            }
            else if ((HttpConfig.SpareDomains != null) && HttpConfig.SpareDomains.ContainsKey(host))
            {
                // UpdateHost replaces the URL's current host, so after the first pass the next
                // spare replaces the previous spare rather than the original host.
                foreach (string spareHost in HttpConfig.SpareDomains[host])
                {
                    UpdateHost(ref url, ref headers, spareHost, method, postContent, contenType);
                    // Each earlier failed result is disposed before the next attempt, which
                    // releases its request, response and stream. Only the last result reaches the
                    // caller.
                    result?.Dispose();
                    result = await InnerSendRequest(url, method, postContent, contenType, headers, doCheckFrequentRequest).ConfigureAwait(false);
                    // HttpWebRequest reports 4xx and 5xx statuses as WebException, so error
                    // statuses also move on to the next spare. A non-web exception, such as a body
                    // that fails to write for another reason, still counts as success here.
                    if (!(result.Exception is WebException))
                    {
                        if (HttpConfig.DefultDomain.ContainsKey(host))
                        {
                            // The working spare is remembered as the default for this host, so
                            // later calls take the first branch and go straight to it.
                            HttpConfig.DefultDomain[host] = spareHost;
                        }
                        else
                        {
                            HttpConfig.DefultDomain.Add(host, spareHost);
                        }
                        break;
                    }
                }
            }
            else
            {
                UpdateHost(ref url, ref headers, host, method, postContent, contenType);
                result = await InnerSendRequest(url, method, postContent, contenType, headers, doCheckFrequentRequest).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// Builds the hash from the current whole-second count and the URL. Two checked requests to
        /// the same URL within the same second therefore produce the same hash.
        /// </summary>
        private static string GetRequestHash(string content, string url)
        {
            TimeSpan span = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string hashSource = Convert.ToInt64(span.TotalSeconds).ToString() + "," + url;
            Console.WriteLine("requesthash: " + hashSource);
            return Zenvitor.CommUtilities.Services.Helper.Utils.MD5(hashSource, 32);
        }

        /// <summary>
        /// Runs the blocking HttpWebRequest calls on a thread-pool thread and fills an HttpResult.
        /// Web failures become the result's Exception and status. Only the frequent-request
        /// exception escapes to the awaiting caller.
        /// </summary>
        private static async Task<HttpResult> InnerSendRequest(string url, enumHttpMethod method, string postContent, string contenType, HttpHeaders headers, bool doCheckFrequentRequest)
        {
            return await Task.Run<HttpResult>(delegate {
                HttpResult httpResult = new HttpResult {
                    Headers = new HttpHeaders()
                };
                if (doCheckFrequentRequest)
                {
                    // The check and the update happen under one lock, so two concurrent calls
                    // cannot both pass with the same hash. Only the last checked request is
                    // compared. A request to URL A, then B, then A within one second passes each
                    // time.
                    lock (requestHashLock)
                    {
                        string hash = GetRequestHash(postContent, url);
                        if (requestHash.Equals(hash))
                        {
                            // This exception is thrown outside the try below, so it faults the
                            // task instead of being stored in the result.
                            throw new Exception(FrequentRequest);
                        }
                        requestHash = hash;
                    }
                }
                try
                {
                    // These process-wide ServicePointManager settings are reassigned on every call
                    // and affect all other HttpWebRequest users in the process.
                    ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11) | SecurityProtocolType.Tls12;
                    ServicePointManager.DefaultConnectionLimit = 100;
                    httpResult.HttpWebRequest = GetHttpWebRequest(url, method, headers);
                    if (!string.IsNullOrEmpty(contenType))
                    {
                        httpResult.HttpWebRequest.ContentType = contenType;
                    }
                    // A body is written for POST and PUT even when it is empty, but for GET only
                    // when there is content.
                    if ((method == enumHttpMethod.POST) || (method == enumHttpMethod.PUT) || ((method == enumHttpMethod.GET) && !string.IsNullOrEmpty(postContent)))
                    {
                        if (method == enumHttpMethod.GET)
                        {
                            // HttpWebRequest refuses a request stream for GET. Clearing the
                            // non-public ContentBodyNotAllowed flag on its current verb object
                            // lets GetRequestStream succeed for this request.
                            object currentMethod = httpResult.HttpWebRequest.GetType().GetProperty("CurrentMethod", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(httpResult.HttpWebRequest, null);
                            currentMethod.GetType().GetField("ContentBodyNotAllowed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(currentMethod, false);
                        }
                        else if (string.IsNullOrEmpty(contenType))
                        {
                            // POST or PUT without a content type falls back to form encoding.
                            httpResult.HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                        }
                        if (!string.IsNullOrEmpty(postContent))
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(postContent);
                            // The length is the UTF-8 byte count, not the character count. For
                            // example, "é" is 1 character but 2 bytes. It must be set before
                            // GetRequestStream because write buffering is off.
                            httpResult.HttpWebRequest.ContentLength = bytes.Length;
                            using (Stream stream = httpResult.HttpWebRequest.GetRequestStream())
                            {
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                    try
                    {
                        httpResult.Headers.UserAgent = httpResult.HttpWebRequest.UserAgent;
                        httpResult.Headers.Referer = httpResult.HttpWebRequest.Referer;
                        httpResult.HttpWebResponse = (HttpWebResponse) httpResult.HttpWebRequest.GetResponse();
                        httpResult.Stream = httpResult.HttpWebResponse.GetResponseStream();
                        httpResult.StatusCode = (int) httpResult.HttpWebResponse.StatusCode;
                        httpResult.StatusDescription = httpResult.HttpWebResponse.StatusDescription;
                        httpResult.Headers.CookieCollection = httpResult.HttpWebResponse.Cookies;
                        // When the response reports no cookies, the container's cookies for the
                        // request URI are used instead. If no container was attached because a
                        // Cookie header was sent, the collection stays as the response gave it.
                        if ((httpResult.Headers.CookieCollection == null) || (httpResult.Headers.CookieCollection.Count == 0))
                        {
                            if (httpResult.HttpWebRequest.CookieContainer != null)
                            {
                                httpResult.Headers.CookieCollection = httpResult.HttpWebRequest.CookieContainer.GetCookies(httpResult.HttpWebRequest.RequestUri);
                            }
                        }
                        httpResult.Headers.Cookie = HttpHeaders.CookieCollectionToString(httpResult.Headers.CookieCollection);
                    }
                    catch (WebException exception)
                    {
                        httpResult.Exception = exception;
                        // For HTTP error statuses the WebException carries the response, so its
                        // status and body stream are still exposed. For connection failures
                        // Response is null and only Exception is set.
                        HttpWebResponse response = (HttpWebResponse) exception.Response;
                        if (response != null)
                        {
                            httpResult.HttpWebResponse = response;
                            httpResult.StatusCode = (int) response.StatusCode;
                            httpResult.StatusDescription = response.StatusDescription;
                            httpResult.Stream = response.GetResponseStream();
                        }
                    }
                    try
                    {
                        // If there is no response, this throws NullReferenceException, and the
                        // empty catch below swallows it, as it does an unparsable Date value.
                        foreach (string current in httpResult.HttpWebResponse.Headers.AllKeys)
                        {
                            if (current.ToLower().Equals("date"))
                            {
                                DateTime date = DateTime.Parse(httpResult.HttpWebResponse.Headers.Get(current));
                                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                // The parsed Date is converted to UTC and stored as seconds since
                                // the Unix epoch, truncated toward zero.
                                LastEffectiveResponseDateTime = (long) (date.ToUniversalTime() - epoch).TotalSeconds;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception ex)
                {
                    httpResult.Exception = ex;
                }
                // The body is read into Html only for content types that start with "application"
                // or contain "text". Other types, such as images, leave Html null and Stream
                // unread for the caller.
                if (httpResult.HttpWebResponse != null)
                {
                    if (httpResult.HttpWebResponse.ContentType.StartsWith("application") || httpResult.HttpWebResponse.ContentType.Contains("text"))
                    {
                        // Bodies whose Content-Encoding names gzip are decompressed while reading.
                        // All others are read as they are.
                        if (httpResult.HttpWebResponse.ContentEncoding.ToLower().Contains("gzip"))
                        {
                            httpResult.Html = Zenvitor.CommUtilities.Services.Helper.Utils.GetGZipStringFromStream(httpResult.Stream);
                        }
                        else
                        {
                            httpResult.Html = Zenvitor.CommUtilities.Services.Helper.Utils.GetStringFromStream(httpResult.Stream);
                        }
                    }
                }
                return httpResult;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes effect for requests created after the call, since GetHttpWebRequest reads the flag
        /// each time.
        /// </summary>
        public static void SetProxyEnable(bool proxyEnable)
        {
            isProxyEnable = proxyEnable;
        }

        public static void UpdateHost(ref string url, ref HttpHeaders headers, string host, enumHttpMethod method, string postContent, string contenType)
        {
            url = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(new Uri(url).Host), System.Text.RegularExpressions.RegexOptions.IgnoreCase).Replace(url, host, 1);
            headers = headers?.FormatHeader(url, method, postContent, contenType);
        }

        /// <summary>
        /// Writes a multipart/form-data body to the request and overrides its method with POST and
        /// its credentials with the default ones. The whole body is assembled in a MemoryStream
        /// first, so ContentLength is known before the stream opens, as disabled write buffering
        /// requires.
        /// </summary>
        public static void WriteFileToRequest(HttpWebRequest request, List<KeyValue> nvc)
        {
            // The boundary is the current tick count in hex behind a run of dashes, giving a
            // different value for each call.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Every part, including the first, is preceded by CRLF, "--", boundary, CRLF. The
            // leading CRLF before the first boundary counts as preamble.
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.Credentials = CredentialCache.DefaultCredentials;
            using (MemoryStream body = new MemoryStream())
            {
                string fieldTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                string fileTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                foreach (KeyValue current in nvc)
                {
                    // A null FilePath marks a plain field whose Value is written as the part body.
                    // Otherwise the file's bytes are copied in, and Value is not sent.
                    if (current.FilePath == null)
                    {
                        body.Write(boundaryBytes, 0, boundaryBytes.Length);
                        string field = string.Format(fieldTemplate, current.Key, current.Value);
                        byte[] fieldBytes = Encoding.UTF8.GetBytes(field);
                        body.Write(fieldBytes, 0, fieldBytes.Length);
                    }
                    else
                    {
                        body.Write(boundaryBytes, 0, boundaryBytes.Length);
                        // The filename sent is the full FilePath as given, and the part's
                        // Content-Type comes from KeyValue.ContentType.
                        string fileHeader = string.Format(fileTemplate, current.Key, current.FilePath, current.ContentType);
                        byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
                        body.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                        using (FileStream fileStream = new FileStream(current.FilePath, FileMode.Open, FileAccess.Read))
                        {
                            byte[] fileBuffer = new byte[4096];
                            int count = 0;
                            while ((count = fileStream.Read(fileBuffer, 0, fileBuffer.Length)) != 0)
                            {
                                body.Write(fileBuffer, 0, count);
                            }
                        }
                    }
                }
                // The closing boundary adds the trailing "--" that ends the multipart body.
                byte[] trailerBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(trailerBytes, 0, trailerBytes.Length);
                request.ContentLength = body.Length;
                using (Stream requestStream = Extensions.GetRequestStreamWithTimeout(request, STREAM_TIMEOUT))
                {
                    byte[] copyBuffer = new byte[4096];
                    int read = 0;
                    // The memory stream is rewound because writing the parts left its position at
                    // the end.
                    body.Seek(0L, SeekOrigin.Begin);
                    while ((read = body.Read(copyBuffer, 0, copyBuffer.Length)) != 0)
                    {
                        requestStream.Write(copyBuffer, 0, read);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a multipart POST to the URL as given, with the same response handling as
        /// InnerSendRequest. When postContent is null or empty, no body is written.
        /// </summary>
        public static async Task<HttpResult> PostMutiFormRequest(string url, List<KeyValue> postContent, HttpHeaders headers)
        {
            return await Task.Factory.StartNew<HttpResult>(delegate {
                HttpResult result = new HttpResult {
                    Headers = new HttpHeaders()
                };
                try
                {
                    ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11) | SecurityProtocolType.Tls12;
                    ServicePointManager.DefaultConnectionLimit = 100;
                    result.HttpWebRequest = GetHttpWebRequest(url, enumHttpMethod.POST, headers);
                    if ((postContent != null) && (postContent.Count > 0))
                    {
                        WriteFileToRequest(result.HttpWebRequest, postContent);
                    }
                    try
                    {
                        result.Headers.UserAgent = result.HttpWebRequest.UserAgent;
                        result.Headers.Referer = result.HttpWebRequest.Referer;
                        result.HttpWebResponse = (HttpWebResponse) result.HttpWebRequest.GetResponse();
                        result.Stream = result.HttpWebResponse.GetResponseStream();
                        result.StatusCode = (int) result.HttpWebResponse.StatusCode;
                        result.StatusDescription = result.HttpWebResponse.StatusDescription;
                        result.Headers.CookieCollection = result.HttpWebResponse.Cookies;
                        if ((result.Headers.CookieCollection == null) || (result.Headers.CookieCollection.Count == 0))
                        {
                            if (result.HttpWebRequest.CookieContainer != null)
                            {
                                result.Headers.CookieCollection = result.HttpWebRequest.CookieContainer.GetCookies(result.HttpWebRequest.RequestUri);
                            }
                        }
                        result.Headers.Cookie = HttpHeaders.CookieCollectionToString(result.Headers.CookieCollection);
                    }
                    catch (WebException exception)
                    {
                        result.Exception = exception;
                        HttpWebResponse response = (HttpWebResponse) exception.Response;
                        if (response != null)
                        {
                            result.HttpWebResponse = response;
                            result.StatusCode = (int) response.StatusCode;
                            result.StatusDescription = response.StatusDescription;
                            result.Stream = response.GetResponseStream();
                        }
                    }
                    try
                    {
                        // As in InnerSendRequest, a missing response or a bad Date header is
                        // swallowed by the empty catch.
                        foreach (string current in result.HttpWebResponse.Headers.AllKeys)
                        {
                            if (current.ToLower().Equals("date"))
                            {
                                DateTime date = DateTime.Parse(result.HttpWebResponse.Headers.Get(current));
                                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                LastEffectiveResponseDateTime = (long) (date.ToUniversalTime() - epoch).TotalSeconds;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception ex)
                {
                    result.Exception = ex;
                }
                if (result.HttpWebResponse != null)
                {
                    if (result.HttpWebResponse.ContentType.StartsWith("application") || result.HttpWebResponse.ContentType.Contains("text"))
                    {
                        if (result.HttpWebResponse.ContentEncoding.ToLower().Contains("gzip"))
                        {
                            result.Html = Zenvitor.CommUtilities.Services.Helper.Utils.GetGZipStringFromStream(result.Stream);
                        }
                        else
                        {
                            result.Html = Zenvitor.CommUtilities.Services.Helper.Utils.GetStringFromStream(result.Stream);
                        }
                    }
                }
                return result;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// GetHttpWebRequest uses each member name as the HTTP method through ToString, so the
        /// names must stay as the verb spellings.
        /// </summary>
        public enum enumHttpMethod
        {
            OPTIONS,
            GET,
            HEAD,
            POST,
            PUT,
            DELETE,
            TRACE,
            CONNECT
        }
    }

    /// <summary>
    /// Owns the request, response and stream of one call. Callers should dispose it once they have
    /// finished reading Stream or Html.
    /// </summary>
    public class HttpResult : IHttpResult, IDisposable
    {
        public HttpHeaders Headers { get; set; }

        public HttpWebRequest HttpWebRequest { get; set; }

        public HttpWebResponse HttpWebResponse { get; set; }

        public Stream Stream { get; set; }

        public string Html { get; set; }

        /// <summary>
        /// True only when the response has an X-Content-Mode header whose value is exactly
        /// "encrypted", case-sensitive. It is false when there is no response.
        /// </summary>
        public bool IsResponseEncript
        {
            get
            {
                if (this.HttpWebResponse?.Headers["X-Content-Mode"] != null)
                {
                    return this.HttpWebResponse?.Headers["X-Content-Mode"] == "encrypted";
                }
                return false;
            }
        }

        public int StatusCode { get; set; }

        /// <summary>
        /// A plain cast of StatusCode, so it is 0 when no response arrived, which is not a named
        /// HttpStatusCode value.
        /// </summary>
        public HttpStatusCode Status
        {
            get
            {
                return (HttpStatusCode) this.StatusCode;
            }
        }

        public string StatusDescription { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Returns the decoded body, which is null for non-text responses or failed calls.
        /// </summary>
        public override string ToString()
        {
            return this.Html;
        }

        /// <summary>
        /// Aborts the request before disposing the response and its stream, which ends any transfer
        /// still in progress.
        /// </summary>
        public void Dispose()
        {
            if (this.HttpWebRequest != null)
            {
                this.HttpWebRequest.Abort();
            }
            if (this.HttpWebResponse != null)
            {
                this.HttpWebResponse.Dispose();
            }
            if (this.Stream != null)
            {
                this.Stream.Dispose();
            }
        }
    }

    /// <summary>
    /// One form entry. A null FilePath makes it a plain field, and a set FilePath makes it a file
    /// part in WriteFileToRequest.
    /// </summary>
    public class KeyValue
    {
        /// <summary>
        /// Content type of a file part. Only the four-argument constructor can change it, and it
        /// can set it to null.
        /// </summary>
        public string ContentType = "*/*";
        public string FilePath;
        public string Key;
        public string Value;

        public KeyValue(string key, string value, string filePath, string contentType)
        {
            this.Key = key;
            this.Value = value;
            this.FilePath = filePath;
            this.ContentType = contentType;
        }

        public KeyValue()
        {
        }

        public KeyValue(string key, string value, string filePath)
        {
            this.Key = key;
            this.Value = value;
            this.FilePath = filePath;
            this.ContentType = "*/*";
        }

        /// <summary>
        /// Plain field constructor: FilePath is null, so the multipart writer sends Value rather
        /// than a file.
        /// </summary>
        public KeyValue(string key, string value)
        {
            this.Key = key;
            this.Value = value;
            this.FilePath = null;
        }
    }
}

namespace Zenvitor.CommUtilities.Services.Http.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;

    public class Utils
    {
        /// <summary>
        /// Joins the pairs as key=value with '&amp;', url-encoding both sides. For example,
        /// ("a","1") and ("b","x y") give "a=1&amp;b=x+y". Duplicate keys are kept in order, and a
        /// null or empty list gives an empty string.
        /// </summary>
        public static string NameValuesToQueryParamString(List<KeyValue> nameValueCollection)
        {
            StringBuilder builder = new StringBuilder();
            if ((nameValueCollection == null) || (nameValueCollection.Count == 0))
            {
                return string.Empty;
            }
            foreach (KeyValue keyValue in nameValueCollection)
            {
                builder.Append(System.Web.HttpUtility.UrlEncode(keyValue.Key)).Append('=').Append(System.Web.HttpUtility.UrlEncode(keyValue.Value)).Append('&');
            }
            if (builder.Length > 0)
            {
                // Removes the '&' left after the last pair. The list is not empty at this point,
                // so there is always one to remove.
                builder.Remove(builder.Length - 1, 1);
            }
            return builder.ToString();
        }
    }
}
