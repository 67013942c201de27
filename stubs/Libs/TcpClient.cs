// Stand-in for the maker's TCP client library: a real socket to the configured server and port,
// raising MessageReceived with the bytes of each read. Not the real library.
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config
{
    public interface ITcpClientConfiguration
    {
        string Server { get; }

        int Port { get; }

        int? ReceiveBufferSize { get; }

        int? SendBufferSize { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    public interface ITcpClient
    {
        bool IsConnected { get; }

        /// <summary>
        /// Raised with the bytes of each read; a message may come in several reads.
        /// </summary>
        event EventHandler<byte[]> MessageReceived;

        event EventHandler<SocketError> SocketError;

        /// <summary>
        /// Connects, or does nothing when already connected.
        /// </summary>
        void Connect();

        void Send(byte[] bytes);
    }
}

namespace Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer
{
    using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;

    public class SocketTcpClient : ITcpClient
    {
        private readonly ITcpClientConfiguration config;
        private readonly object locker = new object();
        private Socket socket;

        public SocketTcpClient(ITcpClientConfiguration config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public bool IsConnected => socket?.Connected == true;

        public event EventHandler<byte[]> MessageReceived;

        public event EventHandler<SocketError> SocketError;

        public void Connect()
        {
            lock (locker)
            {
                if (IsConnected)
                {
                    return;
                }

                try
                {
                    socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                    if (config.ReceiveBufferSize.HasValue) socket.ReceiveBufferSize = config.ReceiveBufferSize.Value;
                    if (config.SendBufferSize.HasValue) socket.SendBufferSize = config.SendBufferSize.Value;
                    socket.Connect(config.Server, config.Port);
                    Logger.Info($"TCP client connected to {config.Server}:{config.Port}");
                    var connected = socket;
                    // The blocking reads get a thread of their own rather than one of the pool's.
                    Task.Factory.StartNew(() => ReadLoop(connected), TaskCreationOptions.LongRunning);
                }
                catch (SocketException ex)
                {
                    Logger.Error($"TCP client cannot connect to {config.Server}:{config.Port}: {ex.SocketErrorCode}");
                    SocketError?.Invoke(this, ex.SocketErrorCode);
                }
            }
        }

        public void Send(byte[] bytes)
        {
            try
            {
                if (!IsConnected)
                {
                    throw new SocketException((int)System.Net.Sockets.SocketError.NotConnected);
                }

                socket.Send(bytes);
            }
            catch (SocketException ex)
            {
                SocketError?.Invoke(this, ex.SocketErrorCode);
            }
        }

        private void ReadLoop(Socket connected)
        {
            var buffer = new byte[64 * 1024];
            try
            {
                int read;
                while ((read = connected.Receive(buffer)) > 0)
                {
                    MessageReceived?.Invoke(this, buffer[..read]);
                }

                Logger.Warn($"TCP connection to {config.Server}:{config.Port} closed by the server");
                SocketError?.Invoke(this, System.Net.Sockets.SocketError.ConnectionReset);
            }
            catch (SocketException ex)
            {
                SocketError?.Invoke(this, ex.SocketErrorCode);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
