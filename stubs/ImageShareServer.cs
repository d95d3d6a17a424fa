/*
 * Stand-in for the image-share server that ScreenshotUploader posts to. POST api/upload stores the
 * "file" part with the form's other fields and answers {"link", "share": {"google", "twitter",
 * "facebook", "pinterest"}}; the link serves the file back. An upload without a file, or with an
 * empty one, gets {"error": ...}.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Zenvitor.CommUtilities.Stubs
{
    public class ImageShareServer : IDisposable
    {
        private readonly ConcurrentDictionary<string, MultipartForm> m_uploads = new ConcurrentDictionary<string, MultipartForm>();
        private readonly LocalHttpServer m_server;

        public ImageShareServer()
        {
            m_server = new LocalHttpServer(Handle);
        }

        public string UploadUrl
        {
            get { return m_server.Url + "api/upload"; }
        }

        /// <summary>
        /// The form that was posted with the image behind a link.
        /// </summary>
        public MultipartForm Upload(string link)
        {
            MultipartForm form;
            m_uploads.TryGetValue(link, out form);
            return form;
        }

        private void Handle(HttpListenerContext context, byte[] body)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/api/upload")
            {
                MultipartForm form = new MultipartForm(context.Request.ContentType, body);
                if (!form.HasFile("file") || form.FileData("file").Length == 0)
                {
                    LocalHttpServer.Reply(context, "{\"error\":\"No image was uploaded.\"}", 200, "application/json");
                    return;
                }
                string link = m_server.Url + "i/" + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(form.FileName("file"));
                m_uploads[link] = form;
                string escaped = Uri.EscapeDataString(link);
                JObject share = new JObject
                {
                    { "google", "https://plus.google.com/share?url=" + escaped },
                    { "twitter", "https://twitter.com/intent/tweet?url=" + escaped },
                    { "facebook", "https://www.facebook.com/sharer/sharer.php?u=" + escaped },
                    { "pinterest", "https://pinterest.com/pin/create/button/?url=" + escaped }
                };
                LocalHttpServer.Reply(context, new JObject { { "link", link }, { "share", share } }.ToString(), 200, "application/json");
            }
            else if (Upload(context.Request.Url.ToString()) != null)
            {
                LocalHttpServer.Reply(context, Upload(context.Request.Url.ToString()).FileData("file"), 200, "application/octet-stream");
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
