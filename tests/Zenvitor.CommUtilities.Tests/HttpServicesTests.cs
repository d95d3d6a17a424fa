/*
 * Tests the HttpHelper and HttpClientHelper services against a LocalHttpServer. Its Route method
 * echoes requests, summarises multipart uploads as "name|file|content", returns three raw bytes,
 * serves gzip-compressed text and answers anything else with a JSON 404. The tests cover header
 * mapping, body encodings, decompression, error results, the refusal of a repeated request within
 * a second, and fallback to spare domains. One test sets HttpConfig.RealIp and clears it again in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenvitor.CommUtilities.Services.Http;
using Zenvitor.CommUtilities.Stubs;

namespace Zenvitor.CommUtilities.Tests
{
    public class HttpServicesTests : IDisposable
    {
        private readonly LocalHttpServer m_server;

        public HttpServicesTests()
        {
            m_server = new LocalHttpServer(Route);
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        private static void Route(HttpListenerContext context, byte[] body)
        {
            switch (context.Request.Url.AbsolutePath)
            {
                case "/echo":
                    EchoRoute.Reply(context, body);
                    break;
                case "/upload":
                    MultipartForm form = new MultipartForm(context.Request.ContentType, body);
                    // The uploaded file name is cut down to its final component before the reply
                    // is built.
                    LocalHttpServer.Reply(context, string.Format("{0}|{1}|{2}", form.Field("name"), Path.GetFileName(form.FileName("file")), Encoding.UTF8.GetString(form.FileData("file"))));
                    break;
                case "/bytes":
                    LocalHttpServer.Reply(context, new byte[] { 1, 2, 3 }, 200, "application/octet-stream");
                    break;
                case "/gzip":
                    MemoryStream packed = new MemoryStream();
                    // The GZipStream must be disposed before packed.ToArray(). Disposing flushes
                    // the compressed data and writes the gzip footer, and without it the reply
                    // would be truncated.
                    using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        byte[] text = Encoding.UTF8.GetBytes("unpacked text");
                        gzip.Write(text, 0, text.Length);
                    }
                    // The Content-Encoding header tells the client to decompress. The gzip test
                    // expects the plain text "unpacked text".
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    LocalHttpServer.Reply(context, packed.ToArray(), 200, "text/plain");
                    break;
                default:
                    LocalHttpServer.Reply(context, "{\"error\":\"missing\"}", 404, "application/json");
                    break;
            }
        }

        private static JObject Echo(HttpResult result)
        {
            Assert.Null(result.Exception);
            Assert.Equal(200, result.StatusCode);
            return JObject.Parse(result.Html);
        }

        [Fact]
        public async Task HttpHelperRequestForms()
        {
            string url = m_server.Url + "echo";
            JObject get = Echo(await HttpHelper.Get(url));
            Assert.Equal(HttpConfig.GetDefaultUserAgent(HttpConfig.HttpMethod.HttpWebRequest), (string)get["headers"]["user-agent"]);
            // LastEffectiveResponseDateTime is in Unix seconds and must lie within two minutes of
            // the current time.
            Assert.True(Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - HttpHelper.LastEffectiveResponseDateTime) < 120);

            HttpHeaders headers = new HttpHeaders() { Cookie = "c=1" };
            headers.Add("Referer", "http://127.0.0.1/r");
            headers.Add("User-Agent", "Agent/2");
            headers.Add("Accept", "text/plain");
            headers.Add("Authorization", "tok");
            headers.Add("wx-real-ip", "10.0.0.9");
            headers.Add("X-One", "1");
            HttpResult withHeaders = await HttpHelper.Get(url, headers);
            JObject sent = (JObject)Echo(withHeaders)["headers"];
            Assert.Equal("http://127.0.0.1/r", (string)sent["referer"]);
            Assert.Equal("Agent/2", (string)sent["user-agent"]);
            Assert.Equal("text/plain", (string)sent["accept"]);
            Assert.Equal("c=1", (string)sent["cookie"]);
            // A bare Authorization value is sent with a "Bearer " prefix.
            Assert.Equal("Bearer tok", (string)sent["authorization"]);
            Assert.Equal("10.0.0.9", (string)sent["wx-real-ip"]);
            Assert.Equal("1", (string)sent["x-one"]);

            HttpConfig.RealIp = "10.0.0.1";
            try
            {
                // With RealIp configured and no header given, the helper adds wx-real-ip itself.
                Assert.Equal("10.0.0.1", (string)Echo(await HttpHelper.Get(url))["headers"]["wx-real-ip"]);
            }
            finally
            {
                HttpConfig.RealIp = null;
            }

            HttpResult post = await HttpHelper.Post(url, "raw", null, "text/plain");
            Assert.Equal("raw", (string)Echo(post)["body"]);
            // As in the EasyHttp tests, the echo page's Set-Cookie comes back as "sid=abc123"
            // without its path.
            Assert.Equal("sid=abc123", post.Headers.Cookie);
            JObject json = Echo(await HttpHelper.JsonPost(url, "{\"a\":1}"));
            Assert.Equal("application/json", (string)json["headers"]["content-type"]);
            JObject form = Echo(await HttpHelper.FormdataPost(url, new NameValueCollection { { "q", "a b" } }));
            Assert.Equal("q=a+b", (string)form["body"]);
            Assert.Equal("application/x-www-form-urlencoded", (string)form["headers"]["content-type"]);
            JObject put = Echo(await HttpHelper.Put(url, "p=1"));
            Assert.Equal("PUT", (string)put["method"]);
            // A string body sent by PUT defaults to the form content type.
            Assert.Equal("application/x-www-form-urlencoded", (string)put["headers"]["content-type"]);
            // A NameValueCollection is form-encoded even when text/plain is passed, and "/" is
            // escaped with lower-case hex as "%2f".
            Assert.Equal("v=%2f", (string)Echo(await HttpHelper.Put(url, new NameValueCollection { { "v", "/" } }, null, "text/plain"))["body"]);
            Assert.Equal(200, (await HttpHelper.Head(url)).StatusCode);

            JObject fields = Echo(await HttpHelper.MutiFormDataPost(url, new List<KeyValue> { new KeyValue("k", "v"), new KeyValue("n", "m") }, false));
            Assert.Equal("k=v&n=m", (string)fields["body"]);
            // With false, pairs are URL-encoded: "&" becomes %26, "=" %3d, "+" %2b, the space "+",
            // and é its UTF-8 bytes %c3%a9.
            Assert.Equal("a%26b=c%3d%2b+%c3%a9", (string)Echo(await HttpHelper.MutiFormDataPost(url, new List<KeyValue> { new KeyValue("a&b", "c=+ \u00e9") }, false))["body"]);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "file body");
            // With true, the pairs go out as multipart. The file entry carries a null value, the
            // file path and a content type.
            HttpResult upload = await HttpHelper.MutiFormDataPost(m_server.Url + "upload", new List<KeyValue> { new KeyValue("name", "value"), new KeyValue("file", null, file, "text/plain") }, true);
            File.Delete(file);
            Assert.Equal("value|" + Path.GetFileName(file) + "|file body", upload.Html);

            Assert.Equal("unpacked text", (await HttpHelper.Get(m_server.Url + "gzip")).Html);
            HttpResult missing = await HttpHelper.Get(m_server.Url + "missing");
            Assert.Equal(404, missing.StatusCode);
            Assert.IsType<WebException>(missing.Exception);
        }

        [Fact]
        public async Task FrequentRequestsAreRefused()
        {
            // The request hash counts whole seconds, rounded: warm the client up, then stay clear
            // of the rounding edge so that both checked requests fall in the same second.
            string url = m_server.Url + "echo?frequent";
            Assert.Equal(200, (await HttpHelper.Get(url)).StatusCode);
            // Rounding to whole seconds moves at each half second. Between .550 and .700 the next
            // edge is at least 800 ms away, so 5.600 and a request at 5.900 both round to 6.
            while (DateTime.Now.Millisecond < 550 || DateTime.Now.Millisecond > 700)
            {
                Thread.Sleep(10);
            }
            // The third argument turns on the repeat check. The first checked request passes.
            Assert.Equal(200, (await HttpHelper.Get(url, (HttpHeaders)null, true)).StatusCode);
            // An identical checked request in the same second throws a plain Exception whose
            // message is HttpHelper.FrequentRequest.
            Exception ex = await Assert.ThrowsAsync<Exception>(() => HttpHelper.Get(url, (HttpHeaders)null, true));
            Assert.Equal(HttpHelper.FrequentRequest, ex.Message);
            // Without the check, the same URL still succeeds.
            Assert.Equal(200, (await HttpHelper.Get(url)).StatusCode);
        }

        [Fact]
        public async Task SpareDomainsAreTriedInOrder()
        {
            string port = new Uri(m_server.Url).Port.ToString();
            HttpConfig.SetSpareDomains(new Dictionary<string, string[]> { { "127.0.0.5", new[] { "127.0.0.2", "127.0.0.1" } } });
            HttpResult result = await HttpHelper.Get("http://127.0.0.5:" + port + "/echo");
            Assert.Equal("GET", (string)Echo(result)["method"]);
            Assert.Equal("127.0.0.1", HttpConfig.DefultDomain["127.0.0.5"]);
            Assert.Equal(200, (await HttpHelper.Get("http://127.0.0.5:" + port + "/echo")).StatusCode);
        }

        [Fact]
        public async Task HttpClientHelperForms()
        {
            HttpClientHelper helper = new HttpClientHelper();
            string url = m_server.Url + "echo";
            // The third argument becomes a Bearer token, and the string is sent as
            // application/json.
            JObject json = JObject.Parse(await helper.HttpClientPostAsync(url, "{\"x\":1}", "secret"));
            Assert.Equal("application/json", (string)json["headers"]["content-type"]);
            Assert.Equal("Bearer secret", (string)json["headers"]["authorization"]);
            Assert.Equal("{\"x\":1}", (string)json["body"]);

            JObject plain = JObject.Parse(helper.HttpClientPost(url, "plain"));
            // With only a URL and a string, the body goes out as UTF-8 text/plain with no
            // Authorization header.
            Assert.Equal("text/plain; charset=utf-8", (string)plain["headers"]["content-type"]);
            Assert.Null(plain["headers"]["authorization"]);
            // With an empty token and false, the same string is sent as application/json.
            Assert.Equal("application/json", (string)JObject.Parse(helper.HttpClientPost(url, "{}", "", false))["headers"]["content-type"]);
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "a", "b c" } });
            Assert.Equal("a=b+c", (string)JObject.Parse(await helper.HttpClientPostAsync(url, form))["body"]);
            Assert.Equal("a=1", (string)JObject.Parse(helper.HttpClientPost(url, new FormUrlEncodedContent(new Dictionary<string, string> { { "a", "1" } })))["body"]);
            Assert.Equal("stream", (string)JObject.Parse(await helper.HttpClientPostAsync(url, new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes("stream")))))["body"]);

            // A factory builds a new MultipartFormDataContent for each of the two posts rather
            // than sending one instance twice.
            Func<MultipartFormDataContent> multipart = () =>
            {
                MultipartFormDataContent content = new MultipartFormDataContent();
                content.Add(new StringContent("value"), "name");
                content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("file body")), "file", "f.txt");
                return content;
            };
            Assert.Equal("value|f.txt|file body", await helper.HttpClientFilePostAsync(m_server.Url + "upload", multipart()));
            Assert.Equal("value|f.txt|file body", helper.HttpClientPost(m_server.Url + "upload", multipart()));

            using (StreamReader reader = new StreamReader(await helper.HttpClientPostReadStreamAsync(url, "{}")))
            {
                Assert.Equal("POST", (string)JObject.Parse(reader.ReadToEnd())["method"]);
            }
            Assert.Equal("POST", (string)JObject.Parse(Convert.ToString(await helper.HttpClientPostNormalAsync(url, "{}")))["method"]);
            // For the /bytes reply the result is a Stream holding the three bytes, while the JSON
            // echo above converts to its text.
            Assert.Equal(3, Assert.IsAssignableFrom<Stream>(await helper.HttpClientPostNormalAsync(m_server.Url + "bytes", "{}")).Read(new byte[8], 0, 8));
            Assert.Equal("GET", (string)JObject.Parse(await helper.HttpClientGetAsync(url))["method"]);
            Assert.Equal("GET", (string)JObject.Parse(helper.HttpClientGet(url))["method"]);
            using (StreamReader reader = new StreamReader(await helper.HttpClientGetStreamAsync(url)))
            {
                Assert.Equal("GET", (string)JObject.Parse(reader.ReadToEnd())["method"]);
            }

            Assert.Null(await helper.HttpClientPostReadStreamAsync(m_server.Url + "missing", "{}"));
            Assert.Null(await helper.HttpClientPostNormalAsync(m_server.Url + "missing", "{}"));
            // A 404 gives null from these three methods rather than an exception.
            Assert.Null(await helper.HttpClientPostAsync(m_server.Url + "missing", form));

            // A port with no listener, so the connection is refused.
            int closedPort = Utils.GetRandomUnusedPort();
            HttpRequestException refused = await Assert.ThrowsAsync<HttpRequestException>(() => helper.HttpClientPostAsync("http://127.0.0.1:" + closedPort + "/", "{}"));
            // A refused connection is thrown as HttpRequestException with the message "Internet
            // error", and the underlying cause is kept as InnerException.
            Assert.Equal("Internet error", refused.Message);
            Assert.NotNull(refused.InnerException);
        }
    }
}
