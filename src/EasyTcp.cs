/*
 * Sends and receives one UTF-8 text message per TCP connection: the sender connects, writes the
 * whole string and closes, and the listener reads each accepted connection to end-of-stream as a
 * single message. StartListen captures the caller's SynchronizationContext, binds a TcpListener
 * and starts an accept loop in which DoAccept handles one client and then posts the next accept.
 * Received text is raised through OnDataReceived on that captured context, while OnDataSent fires
 * synchronously on the sending thread.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
namespace Zenvitor.CommUtilities
{
    public class EasyTcp
    {
        public delegate void OnDataReceivedEventHandler(EndPoint sender, string data);
        public event OnDataReceivedEventHandler OnDataReceived;
        public delegate void OnDataSentEventHandler(EndPoint sender,string data);
        public event OnDataSentEventHandler OnDataSent;
        int m_port;
        bool m_is_listening;
        bool _IsListening;
        TcpListener m_listener;
        /// <summary>
        /// Captured in StartListen so DoAccept can post OnDataReceived back to where listening
        /// began, such as a UI thread; without a current context a plain SynchronizationContext is
        /// used, whose Post runs the handler on a thread-pool thread.
        /// </summary>
        SynchronizationContext m_synchronization_context;

        public EasyTcp()
        {
            m_port = 0;
            m_is_listening = false;
            _IsListening = false;
            m_listener = null;
        }

        /// <summary>
        /// Holds the port chosen in StartListen, including a randomly picked one when 0 or less was
        /// passed, so callers can tell senders where to connect.
        /// </summary>
        public int Port
        {
            get { return m_port; }
        }

        public bool IsListening
        {
            get { return m_is_listening; }
        }

        public void StartListen()
        {
            StartListen(string.Empty, 0);
        }

        public void StartListen(string hostAdress, int hostPort)
        {
            m_synchronization_context = SynchronizationContext.Current ?? new SynchronizationContext();

            if (hostPort <= 0)
            {
                hostPort = Utils.GetRandomUnusedPort();
            }
            if (string.IsNullOrEmpty(hostAdress))
            {
                hostAdress = System.Net.IPAddress.Loopback.ToString();
            }

            m_port = hostPort;
            try
            {
                IPAddress ip = IPAddress.Parse(hostAdress);
                m_listener = new TcpListener(ip, hostPort);
            }
            catch (Exception ex)
            {
                Logger.Log.e(ex);
            }
            m_is_listening = false;
            try
            {
                //服务器开始侦听来自客户端的连接请求
                m_listener.Start();                    //开始侦听
                //开启异步通信
                m_listener.BeginAcceptTcpClient(new AsyncCallback(DoAccept), m_listener);
                m_is_listening = true;

            }
            catch (Exception ex)
            {
                Logger.Log.e(ex);
            }
        }

        public void StopListen()
        {
            try
            {
                m_listener.Stop();
                m_is_listening = false;
            }
            catch (Exception ex)
            {
                Logger.Log.e(ex);
            }
        }

        public void SendData(object obj, int remotePort)
        {
            if (obj != null)
            {
                SendData(JsonConvert.SerializeObject(obj), IPAddress.Loopback.ToString(), remotePort);
            }
        }

        public void SendData(string txt, string remoteAddress, int remotePort)
        {
            //connect remote address
            TcpClient client = new TcpClient();
            IPAddress ip = IPAddress.Loopback;
            try
            {
                // A literal IP address is connected to directly; anything else, e.g. "localhost",
                // goes to Connect as a host name to resolve.
                if (IPAddress.TryParse(remoteAddress, out ip))
                {
                    client.Connect(ip, remotePort);
                }
                else
                {
                    client.Connect(remoteAddress, remotePort);
                }
                // Read before Close, because the socket and its endpoint are no longer available
                // once the client is closed.
                EndPoint remote = client.Client.RemoteEndPoint;

                byte[] buf = Encoding.UTF8.GetBytes(txt);
                client.NoDelay = true;
                client.GetStream().Write(buf, 0, buf.Length);

                client.GetStream().Close();
                client.Close();
                if (OnDataSent != null ) OnDataSent(remote, txt);
  
            }
            catch (Exception ex)
            {
                Logger.Log.e(ex);
                client.Close();
            }
        }


        /// <summary>
        /// Runs once per accepted client: it reads the whole message, closes the client, then
        /// re-arms BeginAcceptTcpClient, and the read-error paths re-arm too, so one bad client
        /// does not stop listening.
        /// </summary>
        private void DoAccept(IAsyncResult ar)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                TcpClient remote = null;
                EndPoint rem_end = null;
                EndPoint local_end = null;
                try
                {
                    remote = ((TcpListener)ar.AsyncState).EndAcceptTcpClient(ar);
                }
                catch (ObjectDisposedException ex)
                {
                    // Ends the accept loop without posting another accept, the path taken once the
                    // listener is stopped; any other failure reaching the outer catch is likewise
                    // only logged.
                    Logger.Log.e(ex);
                    return;
                }

                //receive remote data
                try
                {
                    // Bounds each read to 5 seconds: a sender that stays connected without closing
                    // makes the read fail, and the catches below close it and re-arm.
                    remote.ReceiveTimeout = 5000;
                    rem_end = remote.Client.RemoteEndPoint;
                    local_end = remote.Client.LocalEndPoint;
                    System.IO.MemoryStream buffer = new System.IO.MemoryStream();
                    remote.GetStream().CopyTo(buffer);
                    builder.Append(Encoding.UTF8.GetString(buffer.ToArray()));
                    remote.Close();
                }
                catch (TimeoutException ex)
                {
                    Logger.Log.e(ex);
                    remote.Close();
                    m_listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAccept), m_listener);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Log.e(ex);
                    remote.Close();
                    m_listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAccept), m_listener);
                    return;
                }

                //发送事件
                m_synchronization_context.Post(delegate(object state)
                {
                    if (OnDataReceived != null ) OnDataReceived((EndPoint)NewLateBinding.LateGet(state, null, "Remote", new object[0], null, null, null), Conversions.ToString(NewLateBinding.LateGet(state, null, "Data", new object[0], null, null, null)));
                }, new { Remote = rem_end, Data = builder.ToString() });

                m_listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAccept), m_listener);
            }
            catch (Exception ex)
            {
                Logger.Log.e(ex);
            }
        }
    }
}
