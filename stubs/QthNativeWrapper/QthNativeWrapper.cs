// Stand-in for the vendor's native tunnel library behind QthNativeWrapper (not available here).
// A plain stand-in: Init opens a TCP connection to the NAS's VPN port and reports its progress,
// success or failure through callBackHandler(type, arg, response) with the library's codes, as
// QTHConnectionHelper reads them; it carries no tunnel traffic. While connected, the peer closing
// the connection is reported as E_DISCONNECT; Disconnect closes it and reports DRAVANIX_DISCONNECT.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DRAVANIX.Client.Helpers.Wrapper
{
    public delegate void QthCallBackHandler(int type, int arg, string response);

    public class QthNativeWrapper
    {
        // DRAVANIX_RETURN_TYPE
        private const int Success = 0;
        private const int Failure = 1;

        // DRAVANIX_RETURN_CODE
        private const int RcConnect = 0;
        private const int RcDisconnect = 1;
        private const int RcConnection = 2;
        private const int RcSetupIPv4IP = 3;
        private const int RcAuthentication = 7;
        private const int RcSetupOutgoingInterface = 8;

        // QTH_ERRORCODE
        private const int EInvalidAddress = 4;
        private const int ELackOrWrongArgs = 14;
        private const int EQthConnectFailed = 24;
        private const int EDisconnect = 28;

        private readonly object sync = new object();
        private TcpClient client;
        private bool closing;

        public QthCallBackHandler callBackHandler;

        public void Init(string userName, string password, string ipAddress, string macAddress, string deviceInfo,
            string preSharedKey, string dns, string vpnPort, string redirectGateway, string tapAdapterId)
        {
            int port;
            IPAddress address;
            if (string.IsNullOrEmpty(userName) || !int.TryParse(vpnPort, out port) || port <= 0 || port > 65535)
            {
                Report(Failure, ELackOrWrongArgs, string.Empty);
                return;
            }

            if (!IPAddress.TryParse(ipAddress ?? string.Empty, out address))
            {
                try
                {
                    address = Dns.GetHostAddresses(ipAddress)[0];
                }
                catch (Exception)
                {
                    Report(Failure, EInvalidAddress, ipAddress);
                    return;
                }
            }

            var tcp = new TcpClient(address.AddressFamily);
            try
            {
                tcp.Connect(address, port);
            }
            catch (SocketException e)
            {
                tcp.Close();
                Report(Failure, EQthConnectFailed, e.Message);
                return;
            }

            lock (sync)
            {
                client = tcp;
                closing = false;
            }

            Report(Success, RcConnection, address.ToString());
            Report(Success, RcAuthentication, userName);
            Report(Success, RcSetupIPv4IP, ((IPEndPoint)tcp.Client.LocalEndPoint).Address.ToString());
            Report(Success, RcConnect, address.ToString());
            new Thread(() => WatchConnection(tcp)) { IsBackground = true }.Start();
        }

        public void Disconnect(int force)
        {
            if (Close())
                Report(Success, RcDisconnect, string.Empty);
        }

        public void SetOutgoingInterface(string interfaceName, string reserved)
        {
            Report(Success, RcSetupOutgoingInterface, interfaceName);
        }

        public void DeleteNative()
        {
            Close();
            callBackHandler = null;
        }

        private bool Close()
        {
            TcpClient tcp;
            lock (sync)
            {
                tcp = client;
                client = null;
                closing = true;
            }
            if (tcp == null) return false;
            tcp.Close();
            return true;
        }

        private void WatchConnection(TcpClient tcp)
        {
            var buffer = new byte[256];
            try
            {
                NetworkStream stream = tcp.GetStream();
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (Exception)
            {
            }

            bool lost;
            lock (sync)
            {
                lost = !closing && client == tcp;
                if (lost) client = null;
            }
            if (lost)
            {
                tcp.Close();
                Report(Failure, EDisconnect, string.Empty);
            }
        }

        private void Report(int type, int arg, string response)
        {
            QthCallBackHandler handler = callBackHandler;
            if (handler != null) handler(type, arg, response);
        }
    }
}
