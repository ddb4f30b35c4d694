// Stands in for the HTTP server of a Wi-Fi controller device: a minimal HTTP/1.1 server on one
// loopback address, port 80 (request line, headers, Content-Length body; replies close the
// connection).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Controller
{
    /// <summary>
    /// Serves HTTP/1.1 on one address, port 80: a background thread accepts connections and gives
    /// each its own thread, which reads up to the blank line, then the Content-Length body, passes
    /// address, method, path and body to the handler, writes the reply as JSON with Connection:
    /// close, and closes. Stop drops the listener and every tracked connection under _lock. Each
    /// thread compares the listener it was started with against _listener, so a connection or
    /// request that arrives after a Stop, or after a later Start, is closed without reaching the
    /// handler.
    /// </summary>
    internal class HttpEndpoint
    {
        // Handler arguments: local address, method, path with query, body. Returns status and body.
        private readonly Func<string, string, string, string, (int Status, string Body)> _handler;
        private readonly object _lock = new object();
        private readonly HashSet<TcpClient> _clients = new HashSet<TcpClient>();
        private TcpListener _listener;

        public HttpEndpoint(string address, Func<string, string, string, string, (int Status, string Body)> handler)
        {
            Address = address;
            _handler = handler;
        }

        public string Address { get; }

        public bool IsRunning
        {
            get { lock (_lock) { return _listener != null; } }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_listener != null)
                    return;
                TcpListener listener = new TcpListener(IPAddress.Parse(Address), 80);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                _listener = listener;
                // Dedicated threads, so serving does not wait on a thread pool the app keeps busy.
                new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Stops listening and drops open connections, so requests fail as when the device goes away.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _listener?.Stop();
                _listener = null;
                foreach (TcpClient client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_lock)
                {
                    if (_listener != listener)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                }
                new Thread(() => Serve(client, listener)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client, TcpListener listener)
        {
            try
            {
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                List<byte> data = new List<byte>();
                byte[] buffer = new byte[4096];
                int headerEnd = -1;
                while (headerEnd < 0)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        return;
                    for (int i = 0; i < n; i++)
                        data.Add(buffer[i]);
                    headerEnd = FindHeaderEnd(data);
                }
                string head = Encoding.ASCII.GetString(data.GetRange(0, headerEnd).ToArray());
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                string[] requestLine = lines[0].Split(' ');
                if (requestLine.Length < 2)
                    return;
                int contentLength = 0;
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    if (colon > 0 && lines[i].Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        contentLength = int.Parse(lines[i].Substring(colon + 1).Trim());
                }
                int bodyStart = headerEnd + 4;
                while (data.Count - bodyStart < contentLength)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        return;
                    for (int i = 0; i < n; i++)
                        data.Add(buffer[i]);
                }
                string body = Encoding.UTF8.GetString(data.GetRange(bodyStart, contentLength).ToArray());

                lock (_lock)
                {
                    if (_listener != listener)
                        return;
                }
                (int status, string replyBody) = _handler(Address, requestLine[0], requestLine[1], body);

                byte[] replyBytes = Encoding.UTF8.GetBytes(replyBody ?? string.Empty);
                string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Request";
                string replyHead =
                    $"HTTP/1.1 {status} {reason}\r\n" +
                    "Content-Type: application/json\r\n" +
                    $"Content-Length: {replyBytes.Length}\r\n" +
                    "Connection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(replyHead);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(replyBytes, 0, replyBytes.Length);
                stream.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        private static int FindHeaderEnd(List<byte> data)
        {
            for (int i = 0; i + 3 < data.Count; i++)
            {
                if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                    return i;
            }
            return -1;
        }
    }
}
