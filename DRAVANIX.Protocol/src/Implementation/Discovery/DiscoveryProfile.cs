/*
 * Runs one round of LAN device discovery over a UDP socket. SendBroadcast sends a fixed 16-byte
 * request three times, and ReceiveMulticastMessage registers a callback and starts an asynchronous
 * receive loop. Each reply whose bytes 6 and 7 read 'S' and 'e' is parsed on a pool task by the
 * injected parser, and each non-null result raises DiscoverCompleted. A timer ticking every
 * listenerTimeout milliseconds ends the round once replies stop for that long, or once the round
 * passes packetTimeout. It then raises one final event with no device and disposes the socket and
 * timer.
 */
using DRAVANIX.Protocol.Contracts.Discovery;
using DRAVANIX.Protocol.Discovery;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using DRAVANIX.Client.Model;

namespace DRAVANIX.Protocol.Implementation.Discovery
{
    public class DiscoveryProfile : IDisposable
    {
        #region Fields

        /// <summary>
        /// Overall cap in milliseconds on a round, measured by receiveTimerWatch from the moment
        /// receiving starts, whether or not packets keep arriving.
        /// </summary>
        private const int packetTimeout = 10000; //between 1 - 30 seconds
        /// <summary>
        /// Serves both as the timer interval and as the idle gap: a tick ends the round when no
        /// accepted packet has been seen for more than 3000 ms.
        /// </summary>
        private const int listenerTimeout = 3000;

        /// <summary>
        /// Incremented on the receive callback for each accepted packet; Listener_TimeOut compares
        /// it with parsedNASCount to wait for pending parse tasks.
        /// </summary>
        private int receivedNASCount = 0;
        /// <summary>
        /// Incremented inside each parse task before ParsePacket runs, so it counts tasks that have
        /// started rather than finished.
        /// </summary>
        private int parsedNASCount = 0;
        private bool isDisposing = false;
        private List<NASEntryModel> discoveredDevices;

        private System.Timers.Timer listenTimer;

        private Stopwatch receiveTimerWatch;

        private UdpClient udpClient;
        private IQNAPPacketDataParser packetDataParser;
        private IPEndPoint remoteEP;
        /// <summary>
        /// Keeps its default value until the first accepted packet is handled, so a tick before any
        /// reply finds the idle gap exceeded.
        /// </summary>
        private DateTime dateLastPacketReceived;

        #endregion Fields

        #region Events

        public event EventHandler<DRAVANIX.Core.EventArgs.DiscoverCompletedEventArgs> DiscoverCompleted;

        #endregion Events

        #region Constructor

        public DiscoveryProfile(UdpClient udpClient, IPEndPoint remoteEP, IQNAPPacketDataParser packetDataParser)
        {
            this.udpClient = udpClient;
            // A TTL of 1 keeps the request datagrams from being forwarded past the first router
            // hop.
            this.udpClient.Ttl = 1;
            this.remoteEP = remoteEP;
            this.packetDataParser = packetDataParser;

            this.receivedNASCount = 0;
            this.parsedNASCount = 0;

            this.discoveredDevices = new List<NASEntryModel>();

            // InitializeTimer enables the timer, so ticks begin from construction;
            // Listener_TimeOut reads receiveTimerWatch, which only ReceiveMulticastMessage
            // creates.
            InitializeTimer();
        }

        #endregion

        #region Broadcast

        /// <summary>
        /// Sends the identical request three times, so a device gets more than one chance to
        /// receive it over UDP, which does not guarantee delivery.
        /// </summary>
        public void SendBroadcast()
        {
            byte[] broadcastBytes = GetBroadcastData();

            this.udpClient.Send(broadcastBytes, broadcastBytes.Length, remoteEP);
            this.udpClient.Send(broadcastBytes, broadcastBytes.Length, remoteEP);
            this.udpClient.Send(broadcastBytes, broadcastBytes.Length, remoteEP);
        }

        /// <summary>
        /// Builds the 16-byte request: the 8-byte preamble followed by sequence number, command id,
        /// result and pad as 2-byte values written little-endian by BinaryWriter. The layout
        /// matches the 16-byte header the parser reads back.
        /// </summary>
        private byte[] GetBroadcastData()
        {
            byte[] broadcastData;
            byte[] preamble = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x43, 0x6C };
            ushort sequenceNumber = 0;
            ushort commandID = UDPConstants.FINDER_CMD_ACQUIRE_SERVER;
            ushort result = 0;
            ushort pad = 0;

            using (MemoryStream broadcastStream = new MemoryStream())
            {
                BinaryWriter broadcastBinary = new BinaryWriter(broadcastStream, System.Text.Encoding.ASCII);

                broadcastBinary.Write(preamble);
                broadcastBinary.Write(sequenceNumber);
                broadcastBinary.Write(commandID);
                broadcastBinary.Write(result);
                broadcastBinary.Write(pad);

                broadcastBinary.Flush();
                // Closing the writer also closes the stream; MemoryStream.ToArray still returns
                // the written bytes after that.
                broadcastBinary.Close();

                broadcastData = broadcastStream.ToArray();
            }

            return broadcastData;
        }

        #endregion

        #region Receiver

        /// <summary>
        /// Each call adds another handler to DiscoverCompleted, starts a fresh stopwatch for the
        /// packetTimeout cap, and arms the first asynchronous receive.
        /// </summary>
        public void ReceiveMulticastMessage(EventHandler<DRAVANIX.Core.EventArgs.DiscoverCompletedEventArgs> discoverCompletedCallback)
        {
            this.DiscoverCompleted += discoverCompletedCallback;
            this.listenTimer.Start();           //starting the listenTimer 
            this.receiveTimerWatch = new Stopwatch();
            receiveTimerWatch.Start();
            this.udpClient.BeginReceive(this.MultiCastMessageReceived, null);
        }

        /// <summary>
        /// Completes one receive and re-arms the next, forming a loop that runs until Dispose sets
        /// isDisposing or closes the client.
        /// </summary>
        private void MultiCastMessageReceived(IAsyncResult asyncResult)
        {
            try
            {
                if (this.udpClient != null && !isDisposing)
                {
                    IPEndPoint receivedPacketSourceAddress = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receivedBytes = this.udpClient.EndReceive(asyncResult, ref receivedPacketSourceAddress);
                    // The length check guards the reads of bytes 6 and 7; other datagrams are
                    // dropped without counting but the loop still re-arms.
                    if (receivedBytes.Length > 7 && (Convert.ToChar(receivedBytes[6]) == 'S') && (Convert.ToChar(receivedBytes[7]) == 'e'))
                    {
                        this.receivedNASCount++;
                        // Parsing runs on a pool task so the receive loop can re-arm without
                        // waiting; the task captures the bytes and source address of this packet.
                        Task.Run(() =>
                        {
                            // The last-packet time is stamped when the task starts, so the idle
                            // gap is measured from the start of parsing.
                            dateLastPacketReceived = DateTime.Now;
                            this.parsedNASCount++;

                            NASEntryModel discoveredDevice = packetDataParser.ParsePacket(receivedBytes);
                            if (discoveredDevice != null)
                            {
                                // The address comes from the datagram's source endpoint, not from
                                // the packet contents.
                                discoveredDevice.IPAddress = receivedPacketSourceAddress.Address.ToString();
                                DiscoverCompleted(this, new DRAVANIX.Core.EventArgs.DiscoverCompletedEventArgs(discoveredDevice, false, null, false, true));
                            }
                        });
                    }

                    // Once Dispose has set isDisposing, no new receive is armed and the loop
                    // stops.
                    if (!isDisposing)
                    {
                        this.udpClient.BeginReceive(this.MultiCastMessageReceived, null);
                    }
                }
                else if (this.udpClient != null && !isDisposing)
                {
                    this.udpClient.Close();
                }
            }
            catch (ObjectDisposedException)
            {
                // Closing the client completes a pending receive with ObjectDisposedException,
                // which lands here and runs Dispose a second time.
                Dispose();
            }
        }

        /// <summary>
        /// Pushes the packetTimeout cap back by restarting the stopwatch; it does nothing before
        /// receiving starts or after a timeout has stopped the stopwatch.
        /// </summary>
        public void ResetReceiveTimerWatch()
        {
            if (this.receiveTimerWatch != null && this.receiveTimerWatch.IsRunning)
            {
                this.receiveTimerWatch.Restart();
            }
        }

        #endregion

        #region Timer Configuration

        private void InitializeTimer()
        {
            this.listenTimer = new System.Timers.Timer();
            this.listenTimer.Elapsed += new ElapsedEventHandler(this.Listener_TimeOut);

            //timeout for receiving multicast packets
            this.listenTimer.Interval = listenerTimeout;
            this.listenTimer.Enabled = true;
        }

        /// <summary>
        /// Example: at a tick with the last packet 1.2 s ago and the stopwatch at 6 s, neither
        /// limit is exceeded and the round continues. Later, at 3.5 s idle or 10.5 s total, the
        /// round ends. This runs on a timer pool thread, so the wait below blocks that thread.
        /// </summary>
        private void Listener_TimeOut(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(dateLastPacketReceived).TotalMilliseconds > listenerTimeout || this.receiveTimerWatch.ElapsedMilliseconds > packetTimeout)
            {
                this.listenTimer.Stop();
                this.receiveTimerWatch.Stop();

                int packetCounter = 0;
                // Waits at most 4 × 500 ms = 2 s for started parse tasks to catch up before
                // reporting completion.
                while (this.parsedNASCount < this.receivedNASCount && packetCounter < 4)
                {
                    packetCounter++;
                    Thread.Sleep(500);
                }

                // The final event carries no device and true in the second position, unlike the
                // per-device events, which pass false.
                DiscoverCompleted(this, new DRAVANIX.Core.EventArgs.DiscoverCompletedEventArgs(null, true, null, false, true));

                Dispose();
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Set first so the receive callback stops re-arming and skips EndReceive before the
            // client is closed.
            this.isDisposing = true;
            if (this.udpClient != null)
            {
                this.udpClient.Close();
            }

            if (this.listenTimer != null)
            {
                this.listenTimer.Dispose();
            }
        }

        #endregion
    }
}
