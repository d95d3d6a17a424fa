/*
 * Stand-in for the file-storage server that EasyHttp.UploadFileToStorage talks to. POST
 * api/authorize issues a security token, an upload address and one object name per file; POST
 * api/upload stores the "file" part under its object, only with an issued token; GET files/<object>
 * serves the stored file back.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvitor.CommUtilities.Stubs
{
    public class FileStorageServer : IDisposable
    {
        private readonly ConcurrentDictionary<string, bool> m_tokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, byte[]> m_files = new ConcurrentDictionary<string, byte[]>();
        private readonly LocalHttpServer m_server;

        public FileStorageServer()
        {
            m_server = new LocalHttpServer(Handle);
        }

        public string AuthorizeUrl
        {
            get { return m_server.Url + "api/authorize"; }
        }

        public string FileUrl(string objectName)
        {
            return m_server.Url + "files/" + objectName;
        }

        private void Handle(HttpListenerContext context, byte[] body)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/api/authorize")
            {
                var form = HttpUtility.ParseQueryString(System.Text.Encoding.UTF8.GetString(body));
                string token = Guid.NewGuid().ToString("N");
                m_tokens[token] = true;
                string[] files = JsonConvert.DeserializeObject<string[]>(form["files"] ?? "[]");
                var storage = new JObject
                {
                    { "security_token", token },
                    { "upload_url", m_server.Url + "api/upload" },
                    { "callback_url", m_server.Url + "api/callback" },
                    { "objects", new JArray(files.Select(f => form["type"] + "/" + token + "/" + f).ToArray()) }
                };
                LocalHttpServer.Reply(context, new JObject { { "status", 1 }, { "data", new JObject { { "storage", storage } } } }.ToString());
            }
            else if (path == "/api/upload")
            {
                MultipartForm form = new MultipartForm(context.Request.ContentType, body);
                string token = form.Field("security_token");
                if (token == null || !m_tokens.ContainsKey(token) || !form.HasFile("file"))
                {
                    LocalHttpServer.Reply(context, "{\"status\":0,\"error\":\"invalid token or no file\"}", 403);
                    return;
                }
                string objectName = form.Field("object");
                m_files[objectName] = form.FileData("file");
                LocalHttpServer.Reply(context, new JObject { { "status", 1 }, { "url", FileUrl(objectName) } }.ToString());
            }
            else if (path.StartsWith("/files/") && m_files.ContainsKey(Uri.UnescapeDataString(path.Substring(7))))
            {
                LocalHttpServer.Reply(context, m_files[Uri.UnescapeDataString(path.Substring(7))], 200, "application/octet-stream");
            }
            else
            {
                LocalHttpServer.Reply(context, "not found", 404);
            }
        }

        public void Dispose()
        {
            m_server.Dispose();
        }
    }
}
