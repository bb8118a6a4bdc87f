// A small working replacement for the Lidgren.Network library (not Lidgren itself): peers and connections over
// TCP. Each frame is a 32-bit length in bits, a kind byte (Connect, Data or Disconnect) and the message bytes;
// frames keep their order. A client's Connect frame carries the hail data and is answered by a Connect frame.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Lidgren.Network
{
    public abstract class NetPeer
    {
        Action<NetIncomingMessage> _callback;
        SynchronizationContext _context;

        public NetOutgoingMessage CreateMessage(NetMessageType type) { return new NetOutgoingMessage(type); }

        /// <summary>Messages reach the callback through the SynchronizationContext current here, else on the receiving thread.</summary>
        public void RegisterReceivedCallback(Action<NetIncomingMessage> callback)
        {
            _callback = callback;
            _context = SynchronizationContext.Current;
        }

        internal void Deliver(NetIncomingMessage message)
        {
            var callback = _callback;
            var context = _context;
            if (callback == null) return;
            if (context != null) context.Post(_ => callback(message), null);
            else callback(message);
        }

        /// <summary>A status carries true when connected; false, then the reason, when disconnected.</summary>
        internal void DeliverStatus(NetConnection connection, bool connected, string reason)
        {
            var status = new NetBuffer();
            status.Write(connected);
            if (!connected) status.Write(reason);
            Deliver(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, status.Data, status.LengthBits, connection));
        }
    }

    public sealed class NetConnection
    {
        internal const byte ConnectFrame = 0, DataFrame = 1, DisconnectFrame = 2;
        readonly TcpClient _tcp;
        readonly Stream _stream;
        readonly NetPeer _peer;
        readonly object _sendLock = new object();
        int _closed;

        internal NetConnection(NetPeer peer, TcpClient tcp)
        {
            _peer = peer;
            _tcp = tcp;
            _stream = tcp.GetStream();
        }

        /// <summary>On a server, the data that the client wrote into its connect message.</summary>
        public NetIncomingMessage RemoteHailMessage { get; internal set; }

        internal void SendFrame(byte kind, NetBuffer message)
        {
            var frame = new byte[5 + message.LengthBytes];
            BitConverter.GetBytes(message.LengthBits).CopyTo(frame, 0);
            frame[4] = kind;
            Array.Copy(message.Data, 0, frame, 5, message.LengthBytes);
            try
            {
                lock (_sendLock) _stream.Write(frame, 0, frame.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Close(e.Message);
            }
        }

        internal NetIncomingMessage ReadFrame(out byte kind)
        {
            var header = new byte[5];
            _stream.ReadExactly(header, 0, 5);
            int bits = BitConverter.ToInt32(header, 0);
            if (bits < 0) throw new IOException("Bad frame length");
            kind = header[4];
            var data = new byte[(bits + 7) / 8];
            _stream.ReadExactly(data, 0, data.Length);
            return new NetIncomingMessage(NetIncomingMessageType.Data, data, bits, this);
        }

        /// <summary>Data frames go to the peer until a Disconnect frame, or the end of the stream, closes the connection.</summary>
        internal async Task ReadLoop()
        {
            try
            {
                while (true)
                {
                    byte kind = 0;
                    var message = await Task.Run(() => ReadFrame(out kind));
                    if (kind == DisconnectFrame)
                    {
                        Close(message.ReadString());
                        return;
                    }
                    if (kind == DataFrame) _peer.Deliver(message);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException || e is NetException)
            {
                Close("Connection lost: " + e.Message);
            }
        }

        /// <summary>Claims the connection as closed before the Disconnect frame leaves, so that this side reports its own reason.</summary>
        public void Disconnect(string byeMessage)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0) return;
            var bye = new NetBuffer();
            bye.Write(byeMessage);
            SendFrame(DisconnectFrame, bye);
            Report(byeMessage);
        }

        /// <summary>The first close reports the disconnection once, with its reason.</summary>
        void Close(string reason)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 0) Report(reason);
        }

        void Report(string reason)
        {
            _tcp.Close();
            _peer.DeliverStatus(this, false, reason);
        }
    }

    public sealed class NetClient : NetPeer
    {
        NetConnection _connection;

        /// <summary>The owner is the network that uses this client; nothing here needs it.</summary>
        public NetClient(object owner) { }

        /// <summary>Connects in the background; a failed connect ends in a disconnected status with the reason.</summary>
        public void Connect(string host, int port, NetOutgoingMessage hail)
        {
            Task.Run(async () =>
            {
                NetConnection connection;
                try
                {
                    var tcp = new TcpClient();
                    await tcp.ConnectAsync(host, port);
                    connection = new NetConnection(this, tcp);
                    connection.SendFrame(NetConnection.ConnectFrame, hail);
                    connection.ReadFrame(out byte kind);
                    if (kind != NetConnection.ConnectFrame) throw new IOException("The server did not accept the connection");
                }
                catch (Exception e)
                {
                    DeliverStatus(null, false, e.Message);
                    return;
                }
                _connection = connection;
                DeliverStatus(connection, true, null);
                await connection.ReadLoop();
            });
        }

        public void Send(NetOutgoingMessage message)
        {
            _connection?.SendFrame(NetConnection.DataFrame, message);
        }

        public void Disconnect() { Disconnect("Disconnected"); }

        public void Disconnect(string byeMessage)
        {
            _connection?.Disconnect(byeMessage);
        }
    }

    public sealed class NetServer : NetPeer
    {
        readonly System.Collections.Generic.List<NetConnection> _connections = new System.Collections.Generic.List<NetConnection>();
        TcpListener _listener;

        /// <summary>The owner is the network that uses this server; nothing here needs it.</summary>
        public NetServer(object owner) { }

        /// <summary>The port listened on; Start(0) takes a free one.</summary>
        public int Port { get; private set; }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.IPv6Any, port);
            _listener.Server.DualMode = true;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = await _listener.AcceptTcpClientAsync(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                _ = Task.Run(async () =>
                {
                    var connection = new NetConnection(this, tcp);
                    try
                    {
                        connection.RemoteHailMessage = connection.ReadFrame(out byte kind);
                        if (kind != NetConnection.ConnectFrame) throw new IOException("Expected a connect message");
                        connection.SendFrame(NetConnection.ConnectFrame, new NetBuffer());
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        tcp.Close();
                        return;
                    }
                    lock (_connections) _connections.Add(connection);
                    DeliverStatus(connection, true, null);
                    await connection.ReadLoop();
                    lock (_connections) _connections.Remove(connection);
                });
            }
        }

        public void SendMessage(NetOutgoingMessage message, NetConnection recipient)
        {
            recipient.SendFrame(NetConnection.DataFrame, message);
        }

        /// <summary>Disconnects every connection with the reason and stops listening.</summary>
        public void Shutdown(string byeMessage)
        {
            _listener?.Stop();
            NetConnection[] connections;
            lock (_connections) connections = _connections.ToArray();
            foreach (var connection in connections) connection.Disconnect(byeMessage);
        }
    }
}
