/*
 * Implements one-message-per-connection TCP over JSON or plain text. SendData opens a new
 * connection, writes the UTF-8 text, closes it and raises OnDataSent. The listener started by
 * StartListen accepts one connection at a time, reads until the sender closes, decodes the bytes
 * as UTF-8 and posts the text to the SynchronizationContext captured in StartListen, where
 * OnDataReceived is raised. Each accept callback arms the next accept. Errors are passed to
 * LogHelper.Error instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;
using System.Net;
using System.Reflection;
using System.Threading;

namespace Zenvitor.CommUtilities.Base.V2.Helpers
{
    public class EasyTcp
    {
        /// <summary>
        /// Raised on the SynchronizationContext captured by StartListen, with the sender's endpoint
        /// and the whole decoded message.
        /// </summary>
        public delegate void OnDataReceivedEventHandler(EndPoint sender, string data);
        public event OnDataReceivedEventHandler OnDataReceived;
        /// <summary>
        /// Raised on the caller's thread, only after the write and close succeed; the endpoint is
        /// the one read before closing.
        /// </summary>
        public delegate void OnDataSentEventHandler(EndPoint sender, string data);
        public event OnDataSentEventHandler OnDataSent;

        /// <summary>
        /// Set only by StartListen, including a randomly chosen port when hostPort &lt;= 0; stays 0
        /// until then.
        /// </summary>
        private int m_port;
        public int Port
        {
            get { return m_port; }
        }

        private TcpListener m_listener;
        /// <summary>
        /// DoAccept posts received data through this context so handlers run there, for example on
        /// the thread that called StartListen, instead of on the socket callback thread; without a
        /// current context a plain SynchronizationContext is used, whose Post queues to the thread
        /// pool.
        /// </summary>
        private SynchronizationContext m_synchronization_context;

        /// <summary>
        /// Becomes true only after Start and the first BeginAcceptTcpClient both succeed, and false
        /// after Stop succeeds; if either throws it keeps its old value.
        /// </summary>
        public bool IsListening
        {
            get;
            private set;
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        public void StartListen()
        {
            // An empty address and port 0 select the defaults in the overload below: loopback and
            // a random unused port.
            StartListen(string.Empty, 0);
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        /// <param name="hostAdress"></param>
        /// <param name="hostPort"></param>
        public void StartListen(string hostAdress, int hostPort)
        {
            // Must be captured on the caller's thread before any accept callback runs, because
            // callbacks run on other threads.
            m_synchronization_context = SynchronizationContext.Current ?? new SynchronizationContext();

            // Any port <= 0, such as 0 or -1, is replaced by Utils.GetRandomUnusedPort.
            if (hostPort <= 0)
            {
                hostPort = Utils.GetRandomUnusedPort();
            }
            if (string.IsNullOrEmpty(hostAdress))
            {
                hostAdress = IPAddress.Loopback.ToString();
            }
            // Stored before the listener is created, so Port reports this value even if creating
            // or starting the listener fails.
            m_port = hostPort;
            try
            {
                // IPAddress.Parse accepts only a literal IP; a host name throws here and the error
                // is logged.
                m_listener = new TcpListener(IPAddress.Parse(hostAdress), hostPort);
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }

            try
            {
                m_listener.Start();
                // The listener is passed as AsyncState so DoAccept can end the accept; only one
                // accept is pending at a time and DoAccept arms the next.
                m_listener.BeginAcceptTcpClient(new AsyncCallback(DoAccept), m_listener);
                IsListening = true;
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void StopListen()
        {
            try
            {
                // Stopping the listener completes the pending accept, and DoAccept then returns
                // from its ObjectDisposedException branch without arming another.
                m_listener.Stop();
                IsListening = false;
            }
            catch (Exception ep)
            {
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="obj">要发送的对象</param>
        /// <param name="remotePort">对方监听的端口</param>
        public void SendData(object obj, int remotePort)
        {
            if (obj != null)
            {
                // The object is serialized with Json.NET and sent to loopback at remotePort; a
                // null object sends nothing and raises no event.
                SendData(JsonConvert.SerializeObject(obj), IPAddress.Loopback.ToString(),remotePort);
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="txt">要发送的字符串</param>
        /// <param name="remoteAddress">对方监听的IP地址</param>
        /// <param name="remotePort">对方监听的端口</param>
        public void SendData(string txt, string remoteAddress, int remotePort)
        {
            // A fresh connection per message; the receiver reads until the connection closes, so
            // closing is what ends the message.
            var client = new TcpClient();
            var sendIp = IPAddress.Loopback;
            try
            {
                // A literal IP is connected directly, otherwise the text is resolved as a host
                // name by Connect; TryParse overwrites the loopback initial value either way.
                if (IPAddress.TryParse(remoteAddress, out sendIp))
                {
                    client.Connect(sendIp, remotePort);
                }
                else
                {
                    client.Connect(remoteAddress, remotePort);
                }

                // Read before Close, since the endpoint is no longer available once the socket is
                // closed.
                var endPoint = client.Client.RemoteEndPoint;
                byte[] buffer = Encoding.UTF8.GetBytes(txt);
                // Disables Nagle's algorithm so the single write goes out without delay.
                client.NoDelay = true;
                client.GetStream().Write(buffer, 0, buffer.Length);
                // Closing the stream ends the receiver's CopyTo, which marks the message boundary.
                client.GetStream().Close();
                client.Close();
                if (OnDataSent != null)
                { OnDataSent(endPoint, txt); }
            }
            catch (Exception ep)
            {
                // On failure no OnDataSent is raised; the client is closed and the error is only
                // logged.
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
                client.Close();
            }
        }

        /// <summary>
        /// 当接受到连接时
        /// </summary>
        /// <param name="ar"></param>
        private void DoAccept(IAsyncResult ar)
        {
            try
            {
                var builder = new StringBuilder();
                TcpClient tcpClient = null;
                EndPoint remoteAddr = null, localAddr = null;
                try
                {
                    // After StopListen this throws ObjectDisposedException; returning without
                    // arming another accept ends the accept loop.
                    tcpClient = ((TcpListener)ar.AsyncState).EndAcceptTcpClient(ar);
                }
                catch (ObjectDisposedException ep)
                {
                    LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
                    return;
                }

                try
                {
                    // Bounds each read to 5000 ms; a failed or stalled read goes to the catch
                    // blocks below, which log, close the client and arm the next accept.
                    tcpClient.ReceiveTimeout = 5000;
                    remoteAddr = tcpClient.Client.RemoteEndPoint;
                    localAddr = tcpClient.Client.LocalEndPoint;
                    var bytes = new System.IO.MemoryStream();
                    // CopyTo reads until the sender closes its side, so the whole message is in
                    // memory before decoding.
                    tcpClient.GetStream().CopyTo(bytes);
                    // Decoding the full buffer at once keeps multi-byte UTF-8 characters intact
                    // even when they arrived split across reads.
                    builder.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                    tcpClient.Close();
                }
                catch (TimeoutException ep)
                {
                    LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
                    tcpClient.Close();
                    // Arms the next accept so one failed connection does not stop the listener.
                    m_listener.BeginAcceptTcpClient(new AsyncCallback(DoAccept), m_listener);
                    return;
                }
                catch (Exception ep)
                {
                    LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
                    tcpClient.Close();
                    m_listener.BeginAcceptTcpClient(new AsyncCallback(DoAccept), m_listener);
                    return;
                }


                // The state object carries the sender endpoint and text to the captured context;
                // the handler runs later, not on this callback thread.
                m_synchronization_context.Post(state =>
                {
                    // The JSON round trip copies only Data, because Remote is marked JsonIgnore,
                    // so the endpoint is taken from the original state instead.
                    var model = JsonConvert.DeserializeObject<EasyTcpModel>(JsonConvert.SerializeObject(state));
                    if (OnDataReceived != null)
                    {
                        OnDataReceived(((EasyTcpModel)state).Remote, model.Data);
                    }
                }, new EasyTcpModel { Remote = remoteAddr, Data = builder.ToString() });

                // Armed after posting, so the next accept does not wait for the OnDataReceived
                // handler to finish.
                m_listener.BeginAcceptTcpClient(new AsyncCallback(DoAccept), m_listener);
            }
            catch (Exception ep)
            {
                // Logs errors raised outside the two inner blocks, such as from Post or from
                // arming the next accept.
                LogHelper.Error(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep.ToString());
            }
        }
    }

    /// <summary>
    /// State passed through Post in DoAccept; only Data is serialized, Remote is kept on the
    /// original object.
    /// </summary>
    public class EasyTcpModel
    {
        /// <summary>
        /// 请求来源
        /// </summary>
        [JsonIgnore]
        public EndPoint Remote;
        /// <summary>
        /// 数据
        /// </summary>
        public string Data;
    }
}
