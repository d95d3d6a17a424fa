/*
 * A small HttpListener server on 127.0.0.1 that hands each request, with its body, to a handler.
 * The image-share and file-storage stand-ins are built on it. It stands in for no product code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Zenvitor.CommUtilities.Stubs
{
    public class LocalHttpServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Action<HttpListenerContext, byte[]> m_handler;
        private readonly string m_url;

        public LocalHttpServer(Action<HttpListenerContext, byte[]> handler)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            m_handler = handler;
            m_url = string.Format("http://127.0.0.1:{0}/", port);
            m_listener.Prefixes.Add(m_url);
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string Url
        {
            get { return m_url; }
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(state => Handle(context));
                }
                catch (Exception)
                {
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                m_handler(context, body.ToArray());
            }
            catch (Exception ex)
            {
                try
                {
                    Reply(context, ex.Message, 500);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Reply(HttpListenerContext context, string text, int status = 200, string contentType = "text/plain; charset=utf-8")
        {
            Reply(context, Encoding.UTF8.GetBytes(text), status, contentType);
        }

        public static void Reply(HttpListenerContext context, byte[] data, int status, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
