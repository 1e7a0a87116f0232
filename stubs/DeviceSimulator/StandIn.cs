// Part of the terminal stand-ins: what both have in common, a listener on 127.0.0.1 that takes
// one driver connection at a time.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceSimulator
{
    /// <summary>
    /// A device on 127.0.0.1:port; a new connection of the driver replaces the one before.
    /// </summary>
    public abstract class StandIn : IDisposable
    {
        private readonly int port_;
        private TcpListener listener_;
        private Socket connection_;
        private readonly object sendSync_ = new object();

        /// <summary>
        /// Every line the device prints: the requests it got, parameters, log lines.
        /// </summary>
        public event Action<string> Print;

        /// <summary>
        /// How long the customer takes at the device, in milliseconds.
        /// </summary>
        public int CustomerMomentMs = 1000;

        /// <summary>
        /// Set by the driver's Cancel; a transaction or card read clears it when it starts.
        /// </summary>
        protected volatile bool cancelled_;

        /// <summary>
        /// The customer's moment; false when a Cancel ended it.
        /// </summary>
        protected bool customerMoment()
        {
            for (int waited = 0; waited < CustomerMomentMs; waited += 20)
            {
                if (cancelled_)
                    return false;
                Thread.Sleep(20);
            }
            return !cancelled_;
        }

        protected StandIn(int port)
        {
            port_ = port;
        }

        public void Start()
        {
            listener_ = new TcpListener(IPAddress.Loopback, port_);
            listener_.Start();
            Task.Run(acceptLoop);
        }

        /// <summary>
        /// Stops listening and drops the driver's connection.
        /// </summary>
        public void Dispose()
        {
            listener_.Stop();
            Socket connection = connection_;
            if (connection != null)
                connection.Close();
        }

        protected void print(string format, params object[] args)
        {
            Action<string> print = Print;
            if (print != null)
                print(String.Format(format, args));
        }

        private async Task acceptLoop()
        {
            try
            {
                while (true)
                {
                    Socket socket = await listener_.AcceptSocketAsync();
                    Socket old = connection_;
                    connection_ = socket;
                    if (old != null)
                        old.Close();
                    Thread reader = new Thread(() => readLoop(socket)) { IsBackground = true };
                    reader.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// Reads the connection until it closes.
        /// </summary>
        protected abstract void readLoop(Socket socket);

        /// <summary>
        /// Sends to the driver's connection, one sender at a time.
        /// </summary>
        protected void send(byte[] data)
        {
            lock (sendSync_)
            {
                Socket connection = connection_;
                if (connection != null)
                    connection.Send(data);
            }
        }
    }
}
