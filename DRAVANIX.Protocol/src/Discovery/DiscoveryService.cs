/*
 * Finds servers on the local network over UDP. BroadcastMessage sends one discovery broadcast from
 * a socket with no local binding, then one more from each unicast address of every interface that
 * is up and has a gateway. ReceiveMulticastMessage binds a shared listener on the discovery port,
 * joins the multicast group and keeps the resulting DiscoveryProfile in clientReceive.
 * RefreshDiscoverProcess only acts once that listener exists: it rebroadcasts and resets the
 * listener's receive timer. A failed send is dropped silently for that socket alone, while a
 * failed listener setup is reported through the caller's callback and clears clientReceive.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DRAVANIX.Core.EventArgs;
using DRAVANIX.Protocol.Contracts.Discovery;
using DRAVANIX.Protocol.Implementation.Discovery;

namespace DRAVANIX.Protocol.Discovery
{
    public class DiscoveryService : IDiscoveryService
    {
        /// <summary>
        /// Receive timeout in milliseconds, applied to the listening socket's ReceiveTimeout.
        /// </summary>
        private const int TimeOut = 1000;
        private IQNAPPacketDataParser PacketDataParser;
        /// <summary>
        /// Listening profile created by ReceiveMulticastMessage; it is null before that call and
        /// after a failed setup, which makes RefreshDiscoverProcess do nothing.
        /// </summary>
        private DiscoveryProfile clientReceive;

        public DiscoveryService(IQNAPPacketDataParser packetDataParser)
        {
            this.PacketDataParser = packetDataParser;
        }

        /// <summary>
        /// Broadcast message for getting the available servers.
        /// </summary>
        /// <remarks>Method to perform BroadCast on all network interfaces.</remarks>
        public void BroadcastMessage()
        {
            List<IPAddress> sourceAddresses = new List<IPAddress>();
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var netInterface in interfaces)
            {
                // Interfaces that are not up are skipped entirely.
                if (netInterface.OperationalStatus == OperationalStatus.Up)
                {
                    UnicastIPAddressInformationCollection unicastIPAddressInformationCollection = netInterface.GetIPProperties().UnicastAddresses;
                    GatewayIPAddressInformationCollection gatewayIPAddressInformationCollection = netInterface.GetIPProperties().GatewayAddresses;

                    // An interface contributes only when it has at least one unicast address and
                    // at least one gateway; all of its unicast addresses are then collected.
                    if (unicastIPAddressInformationCollection.Count > 0 && gatewayIPAddressInformationCollection.Count > 0)
                    {
                        foreach (var address in unicastIPAddressInformationCollection)
                        {
                            sourceAddresses.Add(address.Address);
                        }
                    }
                }
            }

            // The first send lets the system choose the source; each later send binds to one
            // collected address with port 0, so the OS picks the port. For example, two qualifying
            // interfaces with one address each give three broadcasts in total.
            BroadcastMessageInternal();
            sourceAddresses.ForEach(address =>
            {
                BroadcastMessageInternal(new IPEndPoint(address, 0));
            });
        }

        /// <summary>
        /// Refresh the broadcast process.
        /// </summary>
        public void RefreshDiscoverProcess()
        {
            if (this.clientReceive != null)
            {
                this.BroadcastMessage();
                // Rebroadcasts first, then restarts the existing listener's receive timer; no new
                // listener is created here.
                this.clientReceive.ResetReceiveTimerWatch();
            }
        }

        private void BroadcastMessageInternal(IPEndPoint localEndPoint = null)
        {
            // Any exception in this block, such as a Bind to an address that is no longer present,
            // is swallowed, so only this one send is lost and the remaining addresses are still
            // tried.
            try
            {
                UdpClient udpClient = new UdpClient()
                {
                    Client =
                        { EnableBroadcast = true },
                };

                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // Both sharing options are set before any Bind; ExclusiveAddressUse cannot be
                // changed once the socket is bound.
                udpClient.ExclusiveAddressUse = false;

                if (localEndPoint != null)
                {
                    udpClient.Client.Bind(localEndPoint);
                }

                var endPoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["DiscoveryBroadcastAddress"] ?? IPAddress.Broadcast.ToString()), UDPConstants.DEVICE_BCCLIENT_PORT);

                // The profile is disposed by the using block right after its single SendBroadcast.
                using (DiscoveryProfile discoveryProfile = new DiscoveryProfile(udpClient, endPoint, this.PacketDataParser))
                {
                    discoveryProfile.SendBroadcast();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recieve the multicast message and trigger the event to find out the NAS details.
        /// </summary>
        /// <param name="discoverCompletedCallback">Call back method to trigger to get the server details.</param>
        public void ReceiveMulticastMessage(EventHandler<DiscoverCompletedEventArgs> discoverCompletedCallback)
        {
            try
            {
                var receivingClient = new UdpClient()
                {
                    Client =
                        { ReceiveTimeout = TimeOut },
                };

                // Non-exclusive use and ReuseAddress are set before the Bind so that other sockets
                // can share port 8097 on every local address.
                receivingClient.ExclusiveAddressUse = false;

                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, UDPConstants.DEVICE_BCCLIENT_PORT);
                receivingClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                receivingClient.Client.Bind(ipEndPoint);

                var multicastAddress = IPAddress.Parse(UDPConstants.UDP_MULTICAST_ADDRESS);
                receivingClient.JoinMulticastGroup(multicastAddress);

                var endPoint = new IPEndPoint(IPAddress.Any, UDPConstants.DEVICE_BCCLIENT_PORT);

                // Kept in the field so that RefreshDiscoverProcess can later reset this profile's
                // timer.
                this.clientReceive = new DiscoveryProfile(receivingClient, endPoint, this.PacketDataParser);
                this.clientReceive.ReceiveMulticastMessage(discoverCompletedCallback);
            }
            catch (Exception)
            {
                // The caller is notified through the same callback with this fixed argument set.
                // Whatever profile clientReceive still holds is then disposed and the field is
                // cleared.
                discoverCompletedCallback(this, new DiscoverCompletedEventArgs(null, true, null, false, true));
                if (this.clientReceive != null)
                {
                    this.clientReceive.Dispose();
                }

                this.clientReceive = null;
            }
        }
    }
}
