using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Client.Helpers
{
    /// <summary>
    /// Helpers the view models share: the NAS's base URI, network availability, ping latency and
    /// the password encoding the NAS entries store.
    /// </summary>
    public static class GenericHelper
    {
        private const int PingTimeout = 1000;

        /// <summary>
        /// The NAS's base URI, such as http://host:8080: https when the entry signs in securely,
        /// and the LAN port (or, with useLANPort false, the Internet port) the user chose, else the
        /// stored one, else 443 or 8080.
        /// </summary>
        public static string GetNASUriWithPortNumber(NASEntryModel nasEntry, bool useLANPort = true)
        {
            NASEntryPropertiesModel properties = nasEntry.NASEntryProperties;
            bool secure = properties != null && properties.SecureSignIn;
            long? port = null;
            if (properties != null)
            {
                port = useLANPort ? properties.LANPortUser : properties.InternetPortUser;
                if (!port.HasValue || port.Value == 0)
                {
                    port = useLANPort ? (secure ? properties.LANSecurePort : properties.LANPort)
                                      : (secure ? properties.InternetSecurePort : properties.InternetPort);
                }
            }

            if (!port.HasValue || port.Value == 0)
            {
                port = secure ? 443 : 8080;
            }

            string host = nasEntry.IPAddress;
            if (host != null && host.Contains(":") && !host.StartsWith("["))
            {
                host = "[" + host + "]";
            }

            return string.Format("{0}://{1}:{2}", secure ? "https" : "http", host, port.Value);
        }

        /// <summary>
        /// True when any network interface is up.
        /// </summary>
        public static bool IsConnectedToNetwork()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The average round trip in milliseconds of the replies to reTryTimes pings, or
        /// PositiveInfinity when none came back.
        /// </summary>
        public static async Task<double> PingTimeAverage(string ipAddress, int reTryTimes)
        {
            long total = 0;
            int replies = 0;
            for (int attempt = 0; attempt < reTryTimes; attempt++)
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        PingReply reply = await ping.SendPingAsync(ipAddress, PingTimeout);
                        if (reply.Status == IPStatus.Success)
                        {
                            total += reply.RoundtripTime;
                            replies++;
                        }
                    }
                }
                catch (Exception)
                {
                    // An unknown host or a failed send counts as no reply.
                }
            }

            return replies == 0 ? double.PositiveInfinity : (double)total / replies;
        }

        /// <summary>
        /// The password as the NAS entries store it: its text Base64-encoded.
        /// </summary>
        public static string EncodeSecurePasswordToBase64(SecureString password)
        {
            if (password == null)
            {
                return string.Empty;
            }

            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                return Marshal.PtrToStringUni(text).Base64Encode();
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
