/*
 * Tests EasyTcp and the Base.V2 helper version, the UnlimitedClient launch check, and hosts-file
 * cleanup. A server started under CountingContext is expected to raise OnDataReceived through that
 * context. The shared checks then restart the same server to show three things: it survives reset
 * and idle clients, it takes a 300,000-character message, and it keeps short messages in order.
 * Received strings go into a list locked by handlers and checks alike, since the handlers fire
 * while the test thread polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zenvitor.CommUtilities.Base.V2.Unlimited;
using V2Tcp = Zenvitor.CommUtilities.Base.V2.Helpers.EasyTcp;

namespace Zenvitor.CommUtilities.Tests
{
    public class TcpTests
    {
        // Runs posted callbacks at once and counts them, so the test sees the context being used.
        internal class CountingContext : SynchronizationContext
        {
            /// <summary>
            /// Incremented with Interlocked because posts come from the server's threads while the
            /// test reads the count.
            /// </summary>
            public int Posts;

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Posts);
                // The callback runs inline on the posting thread, so the handler has finished
                // before Post returns.
                d(state);
            }
        }

        /// <summary>
        /// The context is installed only while start runs, and the previous one is restored in
        /// finally. A server that later delivers through it must therefore have captured it when it
        /// began listening.
        /// </summary>
        internal static T WithContext<T>(CountingContext context, Func<T> start)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return start();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 5 seconds and returns quietly on timeout, leaving the
        /// following assertions to report the failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
        }

        // Restarts a server on a thread with no context, then a reset connection and one closed unused do not
        // stop it from taking a message that arrives in many segments.
        private static void CheckListenerOutlivesBadClients(Action start, Func<int> port, Action<string, int> send, List<string> received)
        {
            received.Clear();
            // The type argument is spelled out because a null context gives nothing to infer T
            // from; this start runs with no context at all.
            WithContext<int>(null, () => { start(); return 0; });
            // Linger enabled with a zero timeout makes the close reset the connection instead of
            // shutting it down normally.
            using (TcpClient reset = new TcpClient() { LingerState = new LingerOption(true, 0) })
            {
                reset.Connect("127.0.0.1", port());
            }
            // This client connects and closes without sending anything.
            new TcpClient("127.0.0.1", port()).Close();
            string large = new string('x', 300000);
            send(large, port());
            WaitFor(() => { lock (received) return received.Contains(large); });
            lock (received)
            {
                // Empty strings the bad clients may produce are filtered out; only the large
                // message may remain, exactly once.
                Assert.Equal(new[] { large }, received.Where(text => text.Length > 0).ToArray());
            }
        }

        // Restarts a server, then short messages sent in a row with no wait between them arrive in the order sent.
        private static void CheckMessagesArriveInOrder(Action start, Action<string> send, List<string> received)
        {
            string[] steps = { "step A", "step B", "step C", "step D", "step E", "step F" };
            lock (received) received.Clear();
            WithContext(new CountingContext(), () => { start(); return 0; });
            foreach (string step in steps)
            {
                // Messages go out back to back with no wait, so the receiver must keep them apart
                // and in order.
                send(step);
            }
            WaitFor(() => { lock (received) return received.Count == steps.Length; });
            lock (received)
            {
                Assert.Equal(steps, received.ToArray());
            }
        }

        [Fact]
        public void EasyTcpDeliversMessagesThroughTheContext()
        {
            CountingContext context = new CountingContext();
            List<string> received = new List<string>();
            EasyTcp server = new EasyTcp();
            server.OnDataReceived += (sender, data) => { lock (received) received.Add(data); };
            // With no arguments, StartListen picks a port itself, read back through Port.
            WithContext(context, () => { server.StartListen(); return 0; });
            Assert.True(server.IsListening);
            Assert.True(server.Port > 0);

            EasyTcp client = new EasyTcp();
            EndPoint sentTo = null;
            client.OnDataSent += (remote, data) => sentTo = remote;
            // The accented character checks that text survives the encoding round trip.
            client.SendData("héllo", "127.0.0.1", server.Port);
            WaitFor(() => received.Count == 1);
            // Without a host argument, the object is serialized to JSON and still reaches the
            // server.
            client.SendData(new Dictionary<string, int> { { "a", 1 } }, server.Port);
            WaitFor(() => received.Count == 2);
            server.StopListen();
            Assert.False(server.IsListening);

            Assert.Equal(new[] { "héllo", "{\"a\":1}" }, received.ToArray());
            // One Post per message shows that both deliveries went through the captured context.
            Assert.Equal(2, context.Posts);
            // OnDataSent reports the remote endpoint, whose port is the server's.
            Assert.Equal(server.Port, ((IPEndPoint)sentTo).Port);

            CheckListenerOutlivesBadClients(() => server.StartListen(), () => server.Port, (text, port) => client.SendData(text, "127.0.0.1", port), received);
            server.StopListen();
            CheckMessagesArriveInOrder(() => server.StartListen(), text => client.SendData(text, "127.0.0.1", server.Port), received);
            server.StopListen();
        }

        [Fact]
        public void V2EasyTcpDeliversMessagesThroughTheContext()
        {
            CountingContext context = new CountingContext();
            List<string> received = new List<string>();
            V2Tcp server = new V2Tcp();
            server.OnDataReceived += (sender, data) => { lock (received) received.Add(data); };
            // The V2 server is started with an explicit host and port.
            int port = Utils.GetRandomUnusedPort();
            WithContext(context, () => { server.StartListen("127.0.0.1", port); return 0; });
            Assert.Equal(port, server.Port);
            Assert.True(server.IsListening);

            V2Tcp client = new V2Tcp();
            EndPoint sentTo = null;
            client.OnDataSent += (remote, data) => sentTo = remote;
            client.SendData("first", "127.0.0.1", port);
            WaitFor(() => received.Count == 1);
            client.SendData(new[] { 1, 2 }, port);
            WaitFor(() => received.Count == 2);
            server.StopListen();
            Assert.False(server.IsListening);

            Assert.Equal(new[] { "first", "[1,2]" }, received.ToArray());
            Assert.Equal(2, context.Posts);
            Assert.Equal(port, ((IPEndPoint)sentTo).Port);

            CheckListenerOutlivesBadClients(() => server.StartListen(), () => server.Port, (text, to) => client.SendData(text, "127.0.0.1", to), received);
            server.StopListen();
            CheckMessagesArriveInOrder(() => server.StartListen(), text => client.SendData(text, "127.0.0.1", server.Port), received);
            server.StopListen();
        }

        [Fact]
        public void UnlimitedAuthorizationStaysInForce()
        {
            UnlimitedClient.AuthorizeCheck(false, new[] { "app.exe", "/quiet" });
            Assert.False(UnlimitedClient.LaunchedByUnlimited);
            Assert.False(UnlimitedClient.Authorized);

            List<string> received = new List<string>();
            V2Tcp fakeLauncher = new V2Tcp();
            fakeLauncher.OnDataReceived += (sender, data) => received.Add(data);
            int port = Utils.GetRandomUnusedPort();
            WithContext(new CountingContext(), () => { fakeLauncher.StartListen("127.0.0.1", port); return 0; });

            // The launch arguments are a query string naming the fake launcher's port and this
            // process as parent. It is encrypted and passed after the UmlimitedArgs= prefix.
            string query = string.Format("lang=German&email=user@zenvitor.example&channel=web&port={0}&parent={1}", port, Process.GetCurrentProcess().Id);
            UnlimitedClient.AuthorizeCheck(true, new[] { "app.exe", "UmlimitedArgs=" + Utils.EncryptString(query, "") });
            Assert.True(UnlimitedClient.LaunchedByUnlimited);
            // This launch yields passport-only authorization: Authorized stays false, the tcp port
            // stays 0 and no email is taken.
            Assert.False(UnlimitedClient.Authorized);
            Assert.True(UnlimitedClient.AuthorizedPassportOnly);
            Assert.Equal(0, UnlimitedClient.UnlimitedAppTcpPort);
            Assert.Null(UnlimitedClient.AuthorizedUserEmail);

            UnlimitedClient.AppTcpConnectWithUnlimited("web", 120);
            Thread.Sleep(300);
            fakeLauncher.StopListen();
            // Nothing reaches the fake launcher within 300 ms of the connect call.
            Assert.Empty(received);
        }

        [Fact]
        public void HostsEntriesForTheSupportDomainAreRemoved()
        {
            Base.V2.Helpers.Utils.FixHostsEntryForSupportDomain();

            string hosts = Path.Combine(Environment.SystemDirectory, @"drivers\etc\hosts");
            string dir = Path.GetDirectoryName(hosts);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllLines(hosts, new[] { "# 127.0.0.1 www.zenvitor.com", "127.0.0.1 localhost", "10.1.2.3 www.zenvitor.com", "10.1.2.4\tcdn.example WWW.ZENVITOR.COM" });
            try
            {
                Base.V2.Helpers.Utils.FixHostsEntryForSupportDomain();
                // Comment lines and other hosts stay. Any entry naming the support domain is
                // dropped, matched regardless of case, even with a tab or extra host names on the
                // line.
                Assert.Equal(new[] { "# 127.0.0.1 www.zenvitor.com", "127.0.0.1 localhost" }, File.ReadAllLines(hosts));
            }
            finally
            {
                File.Delete(hosts);
            }
        }
    }
}
