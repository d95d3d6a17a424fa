/*
 * Exercises EasyHttp and XWebClient against a LocalHttpServer whose Route method serves an echo
 * page, a multipart upload summary, a chunked body, a redirect, range-aware file downloads and a
 * 404 page. xUnit builds a new instance for each test, so each test gets its own server and its
 * own temporary directory. The constructor creates both, and Dispose removes them. The file route
 * records every Range header and the highest number of file requests in progress at once, so tests
 * can check resume offsets and queue concurrency after the fact. Asynchronous calls are awaited
 * through wait handles, with limits of ten or twenty seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenvitor.CommUtilities.Stubs;

namespace Zenvitor.CommUtilities.Tests
{
    public class EasyHttpTests : IDisposable
    {
        /// <summary>
        /// Index i holds (i * 7) mod 256, so index 37 holds 259 mod 256 = 3. A resumed file joined
        /// at an offset that is not a multiple of 256 therefore fails the byte comparison.
        /// </summary>
        private static readonly byte[] Payload = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
        private readonly LocalHttpServer m_server;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a distinct
        /// folder under the system temp path.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "zv-http-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the Range header of each /files/ request in arrival order, or null where none was
        /// sent. Requests can be handled concurrently, so access is guarded by locking this list.
        /// </summary>
        private readonly List<string> m_ranges = new List<string>();
        /// <summary>
        /// Counts the /files/ requests currently inside the handler.
        /// </summary>
        private int m_active;
        /// <summary>
        /// Holds the highest value m_active reached. The queue test expects 1 here.
        /// </summary>
        private int m_maxActive;

        public EasyHttpTests()
        {
            Directory.CreateDirectory(m_dir);
            m_server = new LocalHttpServer(Route);
        }

        public void Dispose()
        {
            m_server.Dispose();
            Directory.Delete(m_dir, true);
        }

        // echo: the request as JSON; files/<name>: Payload, honouring Range unless asked ?whole; chunked: Payload
        // with no length; redirect: to files/suggested.bin.
        private void Route(HttpListenerContext context, byte[] body)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path == "/echo")
            {
                EchoRoute.Reply(context, body);
            }
            else if (path == "/upload")
            {
                // The multipart boundary is taken from the Content-Type header. The reply is
                // "title|file name|file length", for example "Holiday|photo.png|200000".
                MultipartForm form = new MultipartForm(request.ContentType, body);
                LocalHttpServer.Reply(context, string.Format("{0}|{1}|{2}", form.Field("title"), form.FileName("file"), form.FileData("file").Length));
            }
            else if (path == "/chunked")
            {
                // Chunked transfer sends no Content-Length, so the client has to download without
                // knowing the total size.
                context.Response.SendChunked = true;
                context.Response.ContentType = "application/octet-stream";
                context.Response.OutputStream.Write(Payload, 0, Payload.Length);
            }
            else if (path == "/redirect")
            {
                // The redirect points at a URL ending in suggested.bin, and the download test
                // expects the saved file to take that name.
                context.Response.Redirect(m_server.Url + "files/suggested.bin");
            }
            else if (path.StartsWith("/files/"))
            {
                // The counter is raised before the 150 ms sleep and lowered after it. Two file
                // requests that overlap inside that window push m_maxActive above 1.
                int active = Interlocked.Increment(ref m_active);
                lock (m_ranges)
                {
                    m_maxActive = Math.Max(m_maxActive, active);
                    m_ranges.Add(request.Headers["Range"]);
                }
                Thread.Sleep(150);
                // For "bytes=50000-", Substring(6) drops "bytes=" and TrimEnd('-') leaves "50000",
                // so from = 50000. Only open-ended ranges of this form parse. The ?whole query
                // forces from = 0 even when a Range header is present.
                int from = request.Headers["Range"] == null || request.Url.Query == "?whole" ? 0 : int.Parse(request.Headers["Range"].Substring(6).TrimEnd('-'));
                Interlocked.Decrement(ref m_active);
                // The status is 206 only when from is above zero. A range of "bytes=0-" gets a 200
                // reply with the full payload.
                LocalHttpServer.Reply(context, Payload.Skip(from).ToArray(), from > 0 ? 206 : 200, "application/octet-stream");
            }
            else
            {
                LocalHttpServer.Reply(context, "no such page", 404);
            }
        }

        /// <summary>
        /// Fails the test unless the request succeeded with status 200, then parses the JSON
        /// written by EchoRoute.
        /// </summary>
        private static JObject Echo(EasyHttp.HttpResult result)
        {
            Assert.Null(result.Exception);
            Assert.Equal(200, result.StatusCode);
            return JObject.Parse(result.Html);
        }

        [Fact]
        public void RequestsSendHeadersAndBodies()
        {
            JObject plain = Echo(EasyHttp.Get(m_server.Url + "echo"));
            // With no headers given, the client sends the configured default user agent and the
            // accept-language from Utils.
            Assert.Equal(Config.DefaultUserAgent, (string)plain["headers"]["user-agent"]);
            Assert.Equal(Utils.GetHttpAcceptLanguage(false), (string)plain["headers"]["accept-language"]);

            // The cookie is set through its own property, while the other headers go through Add.
            // All of them must reach the server unchanged.
            EasyHttp.HttpHeaders headers = new EasyHttp.HttpHeaders() { Cookie = "a=1" };
            headers.Add("User-Agent", "Tester/1.0");
            headers.Add("Referer", "http://127.0.0.1/from");
            headers.Add("Accept", "application/json");
            headers.Add("X-Extra", "yes");
            JObject sent = Echo(EasyHttp.Get(m_server.Url + "echo", headers))["headers"] as JObject;
            Assert.Equal("Tester/1.0", (string)sent["user-agent"]);
            Assert.Equal("http://127.0.0.1/from", (string)sent["referer"]);
            Assert.Equal("application/json", (string)sent["accept"]);
            Assert.Equal("a=1", (string)sent["cookie"]);
            Assert.Equal("yes", (string)sent["x-extra"]);

            EasyHttp.HttpResult posted = EasyHttp.Post(m_server.Url + "echo", new NameValueCollection { { "a", "1 2" }, { "b", "&" } });
            // Form encoding turns the space into "+" and "&" into "%26".
            Assert.Equal("a=1+2&b=%26", (string)Echo(posted)["body"]);
            Assert.Equal("application/x-www-form-urlencoded", (string)Echo(posted)["headers"]["content-type"]);
            // The echo page's Set-Cookie of "sid=abc123; path=/" comes back in the result's cookie
            // as just "sid=abc123".
            Assert.Equal("sid=abc123", posted.Headers.Cookie);
            JObject json = Echo(EasyHttp.Post(m_server.Url + "echo", "{\"k\":1}", null, "application/json"));
            Assert.Equal("POST", (string)json["method"]);
            Assert.Equal("application/json", (string)json["headers"]["content-type"]);
            Assert.Equal("{\"k\":1}", (string)json["body"]);

            EasyHttp.HttpResult head = EasyHttp.Head(m_server.Url + "echo");
            Assert.Equal(200, head.StatusCode);
            // A HEAD reply has no body, so Html is empty rather than null.
            Assert.Equal("", head.Html);

            EasyHttp.HttpResult missing = EasyHttp.Get(m_server.Url + "missing");
            Assert.Equal(404, missing.StatusCode);
            Assert.Equal("no such page", missing.Html);
            // A 404 still yields the body text and status code, and the error is reported as a
            // WebException in Exception rather than thrown.
            Assert.IsType<WebException>(missing.Exception);

            ManualResetEvent done = new ManualResetEvent(false);
            EasyHttp.HttpResult async = null;
            // The callback receives the result on another thread and signals the event, which the
            // test waits on.
            EasyHttp.PostAsync(m_server.Url + "echo", new NameValueCollection { { "x", "y" } }, null, (s, r) => { async = r; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal("x=y", (string)Echo(async)["body"]);
        }

        [Fact]
        public void UploadSendsFieldsAndFile()
        {
            string file = Path.Combine(m_dir, "photo.png");
            File.WriteAllBytes(file, Payload);
            // The uploaded file's name and its length of 200000 bytes arrive alongside the title
            // field.
            Assert.Equal("Holiday|photo.png|200000", new EasyHttp().UploadFile(m_server.Url + "upload", new NameValueCollection { { "title", "Holiday" } }, file));

            int last = -1;
            EasyHttp.CompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            new EasyHttp().UploadFileAsync(m_server.Url + "upload", new NameValueCollection { { "title", "Again" } }, file,
                (s, e) => last = e.ProgressPercentage, (s, e) => { completed = e; done.Set(); });
            Assert.True(done.WaitOne(10000));
            // The last progress report must be 100 percent.
            Assert.Equal(100, last);
            Assert.Equal("Again|photo.png|200000", completed.Response);

            EasyHttp uploader = new EasyHttp();
            done.Reset();
            // The first progress report cancels the upload. The completion must then report
            // Cancelled and IsUploading must be false. The same instance must also still upload
            // synchronously, where null fields give an empty title before the first "|".
            uploader.UploadFileAsync(m_server.Url + "upload", null, file, (s, e) => uploader.CancelUpload(), (s, e) => { completed = e; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.True(completed.Cancelled);
            Assert.False(uploader.IsUploading);
            Assert.Equal("|photo.png|200000", uploader.UploadFile(m_server.Url + "upload", null, file));
        }

        [Fact]
        public void DownloadToFileFolderAndTemp()
        {
            string target = Path.Combine(m_dir, "data.bin");
            EasyHttp.CompletedEventArgs named = new EasyHttp().DownloadFile(m_server.Url + "files/data.bin", target);
            Assert.Null(named.Error);
            Assert.Equal(target, named.FileName);
            Assert.Equal(Payload, File.ReadAllBytes(target));

            EasyHttp.CompletedEventArgs again = new EasyHttp().DownloadFile(m_server.Url + "files/data.bin", target);
            // When the target already exists, the new download is saved as "data (1).bin" beside
            // it instead of overwriting.
            Assert.Equal(Path.Combine(m_dir, "data (1).bin"), again.FileName);

            // When a folder is given, the file name comes from the redirect target rather than
            // from the requested URL.
            EasyHttp.CompletedEventArgs suggested = new EasyHttp().DownloadFile(m_server.Url + "redirect", m_dir);
            Assert.Equal(Path.Combine(m_dir, "suggested.bin"), suggested.FileName);

            EasyHttp.CompletedEventArgs temp = new EasyHttp().DownloadFile(m_server.Url + "files/other.bin");
            // With no target, the file lands in Config.TempDir under the URL's file name. It is
            // deleted so reruns start clean.
            Assert.Equal(Path.Combine(Config.TempDir, "other.bin"), temp.FileName);
            File.Delete(temp.FileName);

            EasyHttp.CompletedEventArgs failed = new EasyHttp().DownloadFile(m_server.Url + "nothing.bin", Path.Combine(m_dir, "x.bin"));
            // A 404 is reported in Error rather than thrown, and no "x.bin.temp" partial file is
            // left behind.
            Assert.IsType<WebException>(failed.Error);
            Assert.False(File.Exists(Path.Combine(m_dir, "x.bin.temp")));
            // A relative URL fails with UriFormatException, which is also returned in Error rather
            // than thrown.
            Assert.IsType<UriFormatException>(new EasyHttp().DownloadFile("files/data.bin", Path.Combine(m_dir, "y.bin")).Error);

            EasyHttp.CompletedEventArgs chunked = new EasyHttp().DownloadFile(m_server.Url + "chunked", Path.Combine(m_dir, "chunked.bin"));
            Assert.Null(chunked.Error);
            // A body with no Content-Length must still be saved in full.
            Assert.Equal(Payload, File.ReadAllBytes(chunked.FileName));
        }

        [Fact]
        public void DownloadResumesReportsAndCancels()
        {
            string target = Path.Combine(m_dir, "resume.bin");
            // Seeds a partial download of 50000 bytes in the ".temp" file next to the target, so
            // the download must continue from there.
            File.WriteAllBytes(target + ".temp", Payload.Take(50000).ToArray());
            List<int> progress = new List<int>();
            EasyHttp.CompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            new EasyHttp().DownloadFileAsync(m_server.Url + "files/resume.bin", (s, e) => progress.Add(e.ProgressPercentage), (s, e) => { completed = e; done.Set(); }, true, target);
            Assert.True(done.WaitOne(10000));
            Assert.Null(completed.Error);
            Assert.Equal(Payload, File.ReadAllBytes(target));
            // The resumed request must ask for the remaining bytes, which confirms the offset was
            // taken from the partial file's length.
            Assert.Equal("bytes=50000-", m_ranges.Last());
            Assert.Equal(100, progress.Last());
            // Each percentage is reported at most once.
            Assert.Equal(progress.Count, progress.Distinct().Count());

            // A server that ignores the range sends the whole file again: it replaces the partial data.
            string whole = Path.Combine(m_dir, "whole.bin");
            File.WriteAllBytes(whole + ".temp", Payload.Take(50000).ToArray());
            // The synchronous call has already run the completion delegate when it returns,
            // because completed is checked right away.
            new EasyHttp().DownloadFileSync(new EasyHttp.DownloadTask() { Url = m_server.Url + "files/whole.bin?whole", FileName = whole, CompletedDelegate = (s, e) => completed = e });
            Assert.Null(completed.Error);
            Assert.Equal(Payload, File.ReadAllBytes(whole));

            EasyHttp downloader = new EasyHttp();
            done.Reset();
            // Cancelling on the first non-zero progress report must end with Cancelled set and no
            // file at the final path.
            downloader.DownloadFileAsync(m_server.Url + "files/cancel.bin", (s, e) => { if (e.ProgressPercentage > 0) downloader.CancelDownload(); }, (s, e) => { completed = e; done.Set(); }, true, Path.Combine(m_dir, "cancel.bin"));
            Assert.True(done.WaitOne(10000));
            Assert.True(completed.Cancelled);
            Assert.False(File.Exists(Path.Combine(m_dir, "cancel.bin")));
        }

        [Fact]
        public void DownloadQueueRunsTasksOneAtATime()
        {
            // Allows one download at a time. The 150 ms server delay would expose any overlap
            // through m_maxActive.
            EasyHttp.DownloadQueue queue = new EasyHttp.DownloadQueue() { MaxSimultaneousCount = 1 };
            Dictionary<string, EasyHttp.CompletedEventArgs> results = new Dictionary<string, EasyHttp.CompletedEventArgs>();
            CountdownEvent done = new CountdownEvent(3);
            foreach (string name in new[] { "q1.bin", "q2.bin", "missing.bin" })
            {
                EasyHttp.DownloadTask task = new EasyHttp.DownloadTask()
                {
                    Url = m_server.Url + (name == "missing.bin" ? name : "files/" + name),
                    FileName = Path.Combine(m_dir, name),
                    CompletedDelegate = (s, e) => { lock (results) results[((EasyHttp.DownloadTask)s).FileName] = e; done.Signal(); }
                };
                queue.Add(task);
            }
            // TotalCount includes tasks added before Start.
            Assert.Equal(3, queue.TotalCount);
            queue.Start();
            Assert.True(done.Wait(20000));
            queue.Stop();
            Assert.Equal(1, m_maxActive);
            Assert.Equal(Path.Combine(m_dir, "q2.bin"), results[Path.Combine(m_dir, "q2.bin")].FileName);
            Assert.Equal(Payload, File.ReadAllBytes(Path.Combine(m_dir, "q1.bin")));
            // The missing.bin URL is outside /files/ and gets a 404. It fails with an Error, yet
            // the countdown still reaches zero, so a failed task does not stall the queue.
            Assert.NotNull(results[Path.Combine(m_dir, "missing.bin")].Error);
        }

        [Fact]
        public void UploadToStorageThroughTheConfiguredServer()
        {
            string file = Path.Combine(m_dir, "report.txt");
            File.WriteAllText(file, "stored report");
            using (FileStorageServer storage = new FileStorageServer())
            {
                // UploadFileToStorage reads StorageAuthorizeUrl from the [Server] section of
                // Config.AppConfigFile. Here it points at the storage stub.
                File.WriteAllText(Config.AppConfigFile, "[Server]\nStorageAuthorizeUrl=" + storage.AuthorizeUrl + "\n");
                try
                {
                    EasyHttp.CompletedEventArgs completed = null;
                    int last = -1;
                    ManualResetEvent done = new ManualResetEvent(false);
                    new EasyHttp().UploadFileToStorage("doc", file, (s, e) => last = e.ProgressPercentage, (s, e) => { completed = e; done.Set(); });
                    Assert.True(done.WaitOne(10000));
                    Assert.Null(completed.Error);
                    Assert.Equal(100, last);
                    // The completion's Response is JSON whose "url" serves the stored file's text
                    // back.
                    string url = (string)JObject.Parse(completed.Response)["url"];
                    Assert.Equal("stored report", new WebClient().DownloadString(url));

                    // An authorization without status 1 completes the upload with an error.
                    File.WriteAllText(Config.AppConfigFile, "[Server]\nStorageAuthorizeUrl=" + m_server.Url + "echo\n");
                    // The echo page's JSON has no status field, so authorization does not succeed.
                    done.Reset();
                    new EasyHttp().UploadFileToStorage("doc", file, null, (s, e) => { completed = e; done.Set(); });
                    Assert.True(done.WaitOne(10000));
                    Assert.NotNull(completed.Error);
                }
                finally
                {
                    // Removes the config file even when an assertion fails, so later tests do not
                    // see this storage setting.
                    File.Delete(Config.AppConfigFile);
                }
            }
        }

        [Fact]
        public void XWebClientHeadersTimeoutAndProgress()
        {
            // The constructor argument is in seconds: 7 becomes a request Timeout of 7000 ms.
            XWebClient client = new XWebClient(7);
            WebResponse seen = null;
            client.ResponseHeadersReceived += (s, r) => seen = r;
            JObject echo = JObject.Parse(client.DownloadString(m_server.Url + "echo"));
            Assert.Equal(Utils.GetHttpAcceptLanguage(false), (string)echo["headers"]["accept-language"]);
            Assert.Equal(7000, client.WebRequest.Timeout);
            // The ResponseHeadersReceived event passes the same response object the client exposes
            // as WebResponse.
            Assert.Same(client.WebResponse, seen);

            XWebClient downloader = new XWebClient();
            List<int> percentages = new List<int>();
            ManualResetEvent done = new ManualResetEvent(false);
            downloader.DownloadProgressChanged += (s, e) => percentages.Add(e.ProgressPercentage);
            downloader.DownloadDataCompleted += (s, e) => done.Set();
            // Events are posted through the context that is current at the start, here in order.
            TcpTests.WithContext(new TcpTests.CountingContext(), () => { downloader.DownloadDataAsync(new Uri(m_server.Url + "files/x.bin")); return 0; });
            Assert.True(done.WaitOne(10000));
            // No percentage is reported twice, and the last one is 100.
            Assert.Equal(percentages.Count, percentages.Distinct().Count());
            Assert.Equal(100, percentages.Last());
            downloader.CancelAsyncWithoutException();

            // Errors keep their cause, and a later download on the same client does not inherit them.
            XWebClient failing = new XWebClient();
            // A synchronous failure is thrown as a WebException with status ProtocolError.
            Assert.Equal(WebExceptionStatus.ProtocolError, Assert.Throws<WebException>(() => failing.DownloadString(m_server.Url + "missing")).Status);
            System.ComponentModel.AsyncCompletedEventArgs result = null;
            failing.DownloadFileCompleted += (s, e) => { result = e; done.Set(); };
            failing.DownloadStringCompleted += (s, e) => { result = e; done.Set(); };
            done.Reset();
            // The next download on the same client must succeed, with no error carried over from
            // the failure above.
            failing.DownloadFileAsync(new Uri(m_server.Url + "files/y.bin"), Path.Combine(m_dir, "y.bin"));
            Assert.True(done.WaitOne(10000));
            Assert.Null(result.Error);
            done.Reset();
            failing.DownloadStringAsync(new Uri(m_server.Url + "missing"));
            Assert.True(done.WaitOne(10000));
            // An asynchronous failure is delivered in Error, with the ProtocolError status intact.
            Assert.Equal(WebExceptionStatus.ProtocolError, ((WebException)result.Error).Status);
        }
    }
}
