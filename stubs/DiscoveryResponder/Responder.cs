// Stands in for NAS devices on the LAN (a device): answers the client's 16-byte discovery request
// on UDP 8097 with one reply per device, in the layout the client's packet parser reads (MAC, 'S',
// 'e', header, then tag/length/value entries), sent to the requester's address on port 8097.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DiscoveryResponder
{
    public class NASDevice
    {
        public string Name;
        public string Model;
        public string DisplayModel;
        public string MACAddress;
        public int HttpPort;
        public int HttpsPort;
    }

    public sealed class Responder : IDisposable
    {
        public const int Port = 8097;

        /// <summary>
        /// A device takes a moment to answer; the client opens its receiver just after sending.
        /// </summary>
        private const int ReplyDelay = 200;

        private readonly IPAddress address;
        private readonly NASDevice[] devices;
        private readonly object sync = new object();
        private Socket listener;
        private bool stopped;
        private int requestCount;

        public Responder(IPAddress address, params NASDevice[] devices)
        {
            this.address = address;
            this.devices = devices;
            listener = Listen();
            new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Requests answered so far.
        /// </summary>
        public int RequestCount
        {
            get { return Volatile.Read(ref requestCount); }
        }

        public void Dispose()
        {
            lock (sync)
            {
                stopped = true;
                listener.Close();
            }
        }

        private Socket Listen()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The client's receiver is bound to the same port on any address.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(address, Port));
            return socket;
        }

        private void Run()
        {
            var request = new byte[1500];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = listener.ReceiveFrom(request, ref from);
                }
                catch (Exception) when (Volatile.Read(ref stopped))
                {
                    return;
                }

                // Preamble ends in 'C','l'; command 1 asks for the servers.
                if (length != 16 || request[6] != 'C' || request[7] != 'l' || BitConverter.ToUInt16(request, 10) != 1)
                {
                    continue;
                }

                Thread.Sleep(ReplyDelay);
                lock (sync)
                {
                    if (stopped)
                    {
                        return;
                    }

                    // On one host this listener's more specific bind would take the replies, so it
                    // is closed while they go out (copies of the request queued on it go too).
                    listener.Close();
                    using (var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        foreach (var device in devices)
                        {
                            sender.SendTo(BuildReply(device, request), new IPEndPoint(((IPEndPoint)from).Address, Port));
                        }
                    }

                    Interlocked.Increment(ref requestCount);
                    listener = Listen();
                }
            }
        }

        private static byte[] BuildReply(NASDevice device, byte[] request)
        {
            var reply = new List<byte>();
            foreach (var part in device.MACAddress.Split(':', '-'))
            {
                reply.Add(Convert.ToByte(part, 16));
            }

            reply.AddRange(new byte[] { (byte)'S', (byte)'e', request[8], request[9], 1, 0, 0, 0, 0, 0 });
            AddTag(reply, 0x01, Encoding.UTF8.GetBytes(device.Name));
            AddTag(reply, 0x29, Encoding.UTF8.GetBytes(device.Model));
            AddTag(reply, 0x49, Encoding.UTF8.GetBytes(device.DisplayModel));
            AddTag(reply, 0x35, BitConverter.GetBytes((ushort)device.HttpPort));
            // Tag IDs above 0xFF travel inside extension tag 202: a 4-byte ID, a length, the value.
            var secure = new List<byte>(BitConverter.GetBytes(0x107));
            AddValue(secure, BitConverter.GetBytes((ushort)device.HttpsPort));
            AddTag(reply, 202, secure.ToArray());
            return reply.ToArray();
        }

        private static void AddTag(List<byte> packet, int tag, byte[] value)
        {
            packet.Add((byte)tag);
            AddValue(packet, value);
        }

        private static void AddValue(List<byte> packet, byte[] value)
        {
            packet.Add((byte)value.Length);
            packet.AddRange(value);
        }
    }
}
