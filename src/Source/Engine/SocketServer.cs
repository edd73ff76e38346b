/*
 * Runs a minimal WebSocket server by hand over a TcpListener. Start binds the port and launches an
 * accept loop, and each accepted connection gets its own task. That task answers the Upgrade
 * handshake, joins the shared client list and then only waits for the close. Send snapshots the
 * list and writes a text frame to each client in turn. The client list is guarded by its own lock,
 * and sends are serialised by a semaphore.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelveRex;

namespace Socket
{
    /// <summary>
    /// Push-only WebSocket server on 127.0.0.1 for the web tracker page. Every Send goes to each
    /// connected client; what clients send is read only to notice their closing.
    /// </summary>
    public class SocketServer
    {
        /// <summary>
        /// Fixed suffix appended to the client's key before hashing the handshake answer.
        /// </summary>
        private const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly int mPort;
        private TcpListener mListener;
        private readonly List<WebSocket> mClients = new List<WebSocket>();
        /// <summary>
        /// A WebSocket allows one send at a time, and callers do not always await Send.
        /// </summary>
        private readonly SemaphoreSlim mSendLock = new SemaphoreSlim(1, 1);

        public SocketServer(int port)
        {
            mPort = port;
        }

        /// <summary>
        /// A port that cannot be bound is logged and the server stays without clients.
        /// </summary>
        public void Start()
        {
            try
            {
                // Bound to loopback only, so only local connections are accepted.
                mListener = new TcpListener(IPAddress.Loopback, mPort);
                mListener.Start();
            }
            catch (SocketException e)
            {
                THDebug.PrintException(THLogPriority.ERROR, "Tracker: cannot listen on port " + mPort, e);
                // With the listener null, the accept loop never starts, and Send has no clients to
                // write to.
                mListener = null;
                return;
            }
            Task.Run(AcceptClients);
        }

        private async Task AcceptClients()
        {
            while (true)
            {
                // Each client is handled on its own task, so a slow handshake doesn't hold up
                // further accepts.
                TcpClient client = await mListener.AcceptTcpClientAsync();
                _ = Task.Run(() => Connect(client));
            }
        }

        /// <summary>
        /// Answers the HTTP Upgrade request, then reads until the client leaves.
        /// </summary>
        private async Task Connect(TcpClient client)
        {
            WebSocket socket = null;
            try
            {
                NetworkStream stream = client.GetStream();
                string request = await ReadRequest(stream);
                string key = null;
                foreach (string line in request.Split("\r\n"))
                {
                    if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    {
                        // 18 is the length of "Sec-WebSocket-Key:", so the rest of the line is the
                        // key.
                        key = line.Substring(18).Trim();
                    }
                }
                // A request without the key header is dropped without any response.
                if (key == null)
                {
                    client.Close();
                    return;
                }
                // The accept value is the Base64 of the SHA-1 of the key followed by the fixed
                // suffix.
                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + HandshakeGuid)));
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);

                // Server side, no subprotocol, with a 30-second keep-alive interval.
                socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                lock (mClients)
                {
                    mClients.Add(socket);
                }
                byte[] buffer = new byte[1024];
                // Received payloads are discarded. On a close frame the server answers with its
                // own close, the state leaves Open and the loop ends.
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                }
            }
            catch (Exception e)
            {
                THDebug.PrintException(THLogPriority.WARN, "Tracker: client dropped", e);
            }
            // Reached after a normal close or an exception, so the socket always leaves the list
            // and the TCP connection is closed.
            if (socket != null)
            {
                lock (mClients)
                {
                    mClients.Remove(socket);
                }
            }
            client.Close();
        }

        private static async Task<string> ReadRequest(NetworkStream stream)
        {
            StringBuilder request = new StringBuilder();
            byte[] buffer = new byte[1024];
            // Reads until the blank line that ends the headers. If the stream ends first, whatever
            // arrived is returned, which then lacks the key.
            while (!request.ToString().Contains("\r\n\r\n"))
            {
                int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    break;
                }
                request.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            return request.ToString();
        }

        public async Task Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            WebSocket[] clients;
            lock (mClients)
            {
                // The copy lets connections be added or removed while sends are awaited, without
                // holding the lock across an await.
                clients = mClients.ToArray();
            }
            await mSendLock.WaitAsync();
            try
            {
                foreach (WebSocket socket in clients)
                {
                    try
                    {
                        await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        // A client that fails to receive is dropped from the list; the remaining
                        // clients in the snapshot still get the message.
                        THDebug.PrintException(THLogPriority.WARN, "Tracker: send failed", e);
                        lock (mClients)
                        {
                            mClients.Remove(socket);
                        }
                    }
                }
            }
            finally
            {
                mSendLock.Release();
            }
        }
    }
}
