/*
 * Wraps one lazily created HttpClient with a 20-second timeout and offers POST and GET helpers in
 * async and blocking forms. Each request method first writes the bearer token into the client's
 * default Authorization header, or clears it when the token is null or empty, so the header stays
 * on the shared client until the next call overwrites it. The POST helpers differ in body type
 * (JSON string, form-urlencoded, multipart, stream) and in result type. Failures are rewrapped: an
 * HttpRequestException becomes a new HttpRequestException and anything else a general Exception,
 * each keeping the original as InnerException.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Zenvitor.CommUtilities.Services.Http
{
    public class HttpClientHelper
    {
        /// <summary>
        /// Backing field for the HttpClient property. It stays null until that property is first
        /// read, and every helper below goes through the property, so all requests share this one
        /// instance and its default headers.
        /// </summary>
        private HttpClient httpClient;
        /// <summary>
        /// Twenty seconds. It is applied once, when the client is first created in the HttpClient
        /// getter.
        /// </summary>
        public readonly TimeSpan TimeOut = new TimeSpan(0, 0, 20);

        /// <summary>
        /// Runs once, before the type is first used. It sets the process-wide ServicePointManager
        /// value, which affects every other HTTP stack in the process, and it replaces any
        /// previously enabled protocol set with TLS 1.2 alone.
        /// </summary>
        static HttpClientHelper()
        {
            //这里加强加密，解决https无法连接问题
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        public HttpClient HttpClient
        {
            get
            {
                // Creates the client on first access and applies TimeOut. Later reads return the
                // same instance.
                if (httpClient == null)
                {
                    httpClient = new HttpClient();
                    httpClient.Timeout = TimeOut;
                }
                return httpClient;
            }
        }

        /// <summary>
        /// 添加默认头部,这里有多个请求按默认顺序添加
        /// </summary>
        public void AddDefultHeader(System.Collections.Generic.Dictionary<string, string> headerDic)
        {
            // Each pair is added to the shared client's default headers, so they go out with every
            // later request. HttpRequestHeaders.Add appends a value, so passing an existing name
            // again adds a second value rather than replacing the first. Content headers such as
            // Content-Type are rejected by Add with an exception.
            foreach (var item in headerDic)
            {
                HttpClient.DefaultRequestHeaders.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<string> HttpClientPostAsync(string url, string content, string token = "")
        {
            try
            {
                // StringContent starts as text/plain with UTF-8. Assigning a new
                // MediaTypeHeaderValue on the next line replaces the whole header, which also
                // drops the charset parameter.
                var bodyContent = new StringContent(content);
                bodyContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Sets the token for this call and for any later call that does not change it. An
                // empty token removes the header, so a token from an earlier call is not reused.
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, bodyContent);
                // The body is read whatever the status code, so an error page or a 500 body is
                // returned as text. Other overloads return null in that case. .Result blocks until
                // the body has been read.
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (HttpRequestException ex)
            {
                // Rethrowing here is not caught by the general catch below, because catch clauses
                // of one try never catch each other's throws. A timeout surfaces as
                // TaskCanceledException and therefore lands in the general catch as "Post filed".
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }


        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<Stream> HttpClientPostReadStreamAsync(string url, string content, string token = "")
        {
            try
            {
                var bodyContent = new StringContent(content);
                bodyContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, bodyContent);
                // Only 200 counts. Other success codes such as 201 or 204 make this method return
                // null.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The response is not disposed here. The caller owns the returned stream and
                    // must read and close it.
                    return response.Content.ReadAsStreamAsync().Result;
                }
                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }

        /// <summary>
        /// 使用HttpClient 进行post,这里会匹配返回的数据类型
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<object> HttpClientPostNormalAsync(string url, string content, string token = "")
        {
            try
            {
                var bodyContent = new StringContent(content);
                bodyContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, bodyContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A missing Content-Type becomes an empty string, which fails all three tests
                    // below and is returned as a stream. For example, "application/octet-stream"
                    // yields a Stream, while "text/html", "application/problem+json" or
                    // "application/xml" yield a string. The caller must check which type the
                    // object holds.
                    string mediaType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
                    if (!mediaType.StartsWith("text/") && !mediaType.Contains("json") && !mediaType.Contains("xml"))
                    {
                        return response.Content.ReadAsStreamAsync().Result;
                    }
                    else
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }



        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<string> HttpClientPostAsync(string url, FormUrlEncodedContent content, string token = "")
        {
            try
            {
                // The form content carries its own application/x-www-form-urlencoded type, so no
                // content type is set here. On any status other than 200 the method returns null.
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }

        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<string> HttpClientFilePostAsync(string url, MultipartFormDataContent content, string token = "")
        {
            try
            {
                // The multipart content supplies its own boundary-bearing content type. Only a 200
                // response body is returned; any other status gives null.
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }

        }

        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<string> HttpClientPostAsync(string url, StreamContent content, string token = "")
        {
            try
            {
                // The content type is whatever the caller set on the StreamContent. A 200 body is
                // returned as text and anything else as null.
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = await HttpClient.PostAsync(url, content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }

        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public string HttpClientPost(string url, FormUrlEncodedContent content, string token = "")
        {
            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                // Blocks on the task. Task.Result wraps failures in an AggregateException, so
                // network errors in this and the other blocking helpers reach the general catch
                // and become "Post filed", not "Internet error".
                var resultTask = HttpClient.PostAsync(url, content);
                if (resultTask.Result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return resultTask.Result.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }


        /// <summary>
        ///  使用HttpClient 进行post 支持multipart/form-data
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public string HttpClientPost(string url, MultipartFormDataContent content, string token = "")
        {
            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                // Same blocking pattern and status rule as the form overload above. Failures
                // surface through AggregateException into the general catch.
                var resultTask = HttpClient.PostAsync(url, content);
                if (resultTask.Result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return resultTask.Result.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }

        /// <summary>
        /// 使用HttpClient 进行post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content">请求内容，isDefult为false时ContentType为application/json</param>
        /// <returns></returns>
        public string HttpClientPost(string url, string content, string token = "", bool isDefult = true)
        {
            try
            {
                HttpContent postcontent = new StringContent(content);

                // With the default isDefult = true the body goes out as text/plain with UTF-8.
                // Passing false switches it to application/json without a charset.
                if (!isDefult)
                {
                    postcontent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                }
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);

                var resultTask = HttpClient.PostAsync(url, postcontent);
                // Reading Result twice returns the same completed response. The first read is the
                // one that blocks for the request.
                if (resultTask.Result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return resultTask.Result.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Post filed", ex);
            }
        }

        /// <summary>
        /// 使用GetStreamAsync 请求流
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<Stream> HttpClientGetStreamAsync(string url, string token = "")
        {
            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                // GetStreamAsync throws HttpRequestException for a non-success status, so callers
                // see an exception here rather than a null.
                return await HttpClient.GetStreamAsync(url);
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Get filed", ex);
            }
        }


        /// <summary>
        /// 使用GetAsync异步请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<string> HttpClientGetAsync(string url, string token = "")
        {
            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                // GetStringAsync also throws HttpRequestException for non-success status codes.
                // That exception is rewrapped as "Internet error".
                return await HttpClient.GetStringAsync(url);

            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Get filed", ex);
            }
        }

        /// <summary>
        /// 使用GetStringAsync同步请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string HttpClientGet(string url, string token = "")
        {
            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
                // The blocking .Result turns any failure, including a non-success status, into an
                // AggregateException. It is therefore rewrapped as "Get filed" with the
                // AggregateException inside.
                return HttpClient.GetStringAsync(url).Result;
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Internet error", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Get filed", ex);
            }
        }
    }
}
