using System;
using System.Net;
using System.Net.Sockets;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// Base of the driver configurations: parameters come from the station and from a
    /// configuration file, and endpoints are given as text.
    /// </summary>
    public abstract class ConfigBase
    {
        /// <summary>
        /// Reads the configuration file of the given device.
        /// </summary>
        public abstract void LoadParameters(string deviceId, string deviceName);

        /// <summary>
        /// Sets one parameter.
        /// </summary>
        public abstract void SetParameter(Parameter parameter);

        /// <summary>
        /// Parses "host[:port]", where host is an IPv4 address or a name, which is resolved to its
        /// first IPv4 address. Without a port, defaultPort is used.
        /// </summary>
        /// <exception cref="FormatException">The host or the port is not valid.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The port is out of range.</exception>
        /// <exception cref="SocketException">The name cannot be resolved.</exception>
        public static IPEndPoint parseEndPoint(string text, int defaultPort)
        {
            string host = (text ?? String.Empty).Trim();
            int port = defaultPort;
            int colon = host.LastIndexOf(':');
            if (colon >= 0)
            {
                port = Int32.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            if (host.Length == 0)
            {
                throw new FormatException("Host missing in '" + text + "'");
            }

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            if (address == null || address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new FormatException("No IPv4 address for '" + host + "'");
            }
            return new IPEndPoint(address, port);
        }

        /// <summary>
        /// Shows CR and LF as \r and \n, so a value fits on one trace line.
        /// </summary>
        protected static string escapeString(string text)
        {
            return text == null ? null : text.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
