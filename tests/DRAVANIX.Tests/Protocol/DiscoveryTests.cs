/*
 * Runs LAN discovery through SavedNASEntryManager, with a DiscoveryService and packet parser,
 * against a Responder that answers for two described devices on loopback. Discover queues every
 * DiscoverCompletedEventArgs and sets the finished event when one is marked final. Each test
 * therefore waits on that event and then inspects the queue. The first test checks both devices'
 * details and that the final event carries no device. The second sends a reply with the wrong
 * command, which must be ignored, and checks that RefreshDiscoverProcess asks again and gets
 * answered.
 */
using DiscoveryResponder;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Core.EventArgs;
using DRAVANIX.Protocol.Discovery;
using DRAVANIX.Protocol.Implementation.Discovery;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DRAVANIX.Tests.Protocol
{
    /// <summary>
    /// LAN discovery as DiscoveredNASViewModel runs it, through SavedNASEntryManager, with the
    /// stand-in devices answering on 127.0.0.1 (DiscoveryBroadcastAddress in App.config).
    /// </summary>
    public class DiscoveryTests
    {
        private static readonly NASDevice Office = new NASDevice { Name = "Office", Model = "TS-453D", DisplayModel = "TS-453D", MACAddress = "00:08:9B:11:22:33", HttpPort = 8080, HttpsPort = 443 };
        /// <summary>
        /// The two devices differ in model versus display model and in every port, so the
        /// assertions can tell which field each value came from.
        /// </summary>
        private static readonly NASDevice Backup = new NASDevice { Name = "Backup", Model = "TS-231P", DisplayModel = "TS-231P3", MACAddress = "24:5E:BE:44:55:66", HttpPort = 5000, HttpsPort = 5001 };

        /// <summary>
        /// A concurrent queue, since the callback may run on discovery's own threads while the test
        /// reads the results.
        /// </summary>
        private readonly ConcurrentQueue<DiscoverCompletedEventArgs> results = new ConcurrentQueue<DiscoverCompletedEventArgs>();
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim();

        private ISavedNASEntryManager Discover()
        {
            var manager = new SavedNASEntryManager(null, null, null, new DiscoveryService(new ZENRATECPacketDataParser()), null);
            manager.Discover((sender, e) =>
            {
                results.Enqueue(e);
                if (e.IsFinalResult)
                {
                    finished.Set();
                }
            });
            return manager;
        }

        private string[] FoundMACs()
        {
            // Events without a device are the final marker and are skipped; Distinct drops
            // repeated reports of the same device, and sorting fixes the order for comparison.
            return results.Where(e => e.DiscoveredDevice != null).Select(e => e.DiscoveredDevice.MACAddress).Distinct().OrderBy(m => m).ToArray();
        }

        [Fact]
        public void Discover_ReturnsBothNASWithTheirDetails_ThenTheFinalEvent()
        {
            using (new Responder(IPAddress.Loopback, Office, Backup))
            {
                Discover();
                // Twenty seconds bounds the wait; a false return means no final event arrived.
                Assert.True(finished.Wait(20000));
            }

            // Office's MAC sorts before Backup's, which fixes the expected order.
            Assert.Equal(new[] { Office.MACAddress, Backup.MACAddress }, FoundMACs());
            var backup = results.First(e => e.DiscoveredDevice != null && e.DiscoveredDevice.Name == "Backup").DiscoveredDevice;
            // The LAN and Internet ports both come from the device's HTTP and HTTPS ports, and the
            // address is the loopback one the reply came from.
            Assert.Equal(new object[] { "TS-231P", "TS-231P3", "127.0.0.1", 5000L, 5000L, 5001L, 5001L },
                new object[] { backup.ModelName, backup.DisplayModelName, backup.IPAddress, backup.NASEntryProperties.LANPort, backup.NASEntryProperties.InternetPort,
                    backup.NASEntryProperties.LANSecurePort, backup.NASEntryProperties.InternetSecurePort });
            var office = results.First(e => e.DiscoveredDevice != null && e.DiscoveredDevice.Name == "Office").DiscoveredDevice;
            Assert.Equal(new object[] { 8080L, 443L }, new object[] { office.NASEntryProperties.LANPort, office.NASEntryProperties.LANSecurePort });
            var last = results.Last();
            Assert.True(last.IsFinalResult);
            Assert.Null(last.DiscoveredDevice);
        }

        [Fact]
        public void Discover_IgnoresANonNASReply_AndRefreshAsksTheLANAgain()
        {
            // Nobody answers the first request.
            var manager = Discover();
            using (var other = new UdpClient())
            {
                // The reply signature, but command 2 instead of the server list (1).
                var reply = new byte[] { 0, 1, 2, 3, 4, 5, (byte)'S', (byte)'e', 0, 0, 2, 0, 0, 0, 0, 0, 1, 4, (byte)'J', (byte)'u', (byte)'n', (byte)'k' };
                // Sent to the client discovery port the manager listens on; had it been taken as a
                // NAS, FoundMACs would hold an extra entry.
                other.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, UDPConstants.DEVICE_BCCLIENT_PORT));
            }

            using (var responder = new Responder(IPAddress.Loopback, Office, Backup))
            {
                manager.RefreshDiscoverProcess();
                Assert.True(finished.Wait(20000));
                // The responder started only after the first request went out, so the single
                // request it saw came from the refresh.
                Assert.Equal(1, responder.RequestCount);
            }

            Assert.Equal(new[] { Office.MACAddress, Backup.MACAddress }, FoundMACs());
        }
    }
}
