/*
 * Drives QTHConnectionHelper against a loopback TcpListener, which its tunnel library dials as the
 * NAS's VPN port. The tests collect the status and interruption events it publishes through a
 * Prism EventAggregator. They also check QTHRetryHelper's step timing and step limit,
 * OpenVPNConnectionHelper's idle state, and how OpenVPNConfig reads, rewrites and renames a
 * profile. QTHConnectionHelper keeps its event aggregator, logger and connection state in static
 * members, and each test instance points them at its own lists. xUnit runs the tests of one class
 * one after another, so each test sees only its own events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.Logger;
using Prism.Events;
using Xunit;

namespace DRAVANIX.Tests.Connection
{
    // The vendor tunnel through QTHConnectionHelper and the tunnel-library stand-in (which
    // dials the NAS's VPN port on 127.0.0.1), the retry back-off, and the OpenVPN profile rewrite.
    public class TunnelHelperTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port once Start runs. The Port property reads back the
        /// one chosen.
        /// </summary>
        private readonly TcpListener vpnPort = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled from event handlers that run on the publishing thread, which can be a tunnel
        /// callback thread, hence the locks around every Add.
        /// </summary>
        private readonly List<QTHConnectionReturnType> statuses = new List<QTHConnectionReturnType>();
        private readonly List<QTHConnectionReturnType> interruptions = new List<QTHConnectionReturnType>();

        public TunnelHelperTests()
        {
            var eventAggregator = new EventAggregator();
            // keepSubscriberReferenceAlive is true, so the lambdas stay subscribed without being
            // held elsewhere. PublisherThread records each event before Publish returns.
            eventAggregator.GetEvent<QTHConnectionStatusEvent>().Subscribe(s => { lock (statuses) statuses.Add(s); }, ThreadOption.PublisherThread, true);
            eventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Subscribe(s => { lock (interruptions) interruptions.Add(s); }, ThreadOption.PublisherThread, true);
            // Static properties, set again by every test instance, so events from this test go to
            // this instance's lists.
            QTHConnectionHelper.EventAggregator = eventAggregator;
            QTHConnectionHelper.Logger = Logger.Instance;
            vpnPort.Start();
        }

        public void Dispose()
        {
            vpnPort.Stop();
        }

        /// <summary>
        /// Every parameter except the port is fixed. The port is passed as a string.
        /// </summary>
        private QTHConnectionParameters Parameters(int port)
        {
            return new QTHConnectionParameters { UserName = "admin", Password = "s3cret", IPAddress = "127.0.0.1", VPNPort = port.ToString(), PreSharedKey = "psk", RedirectGateway = "0" };
        }

        private int Port { get { return ((IPEndPoint)vpnPort.LocalEndpoint).Port; } }

        [Fact]
        public async Task QTH_ConnectsOnConnectCallback_DisconnectsOnDisconnectCallback()
        {
            // Success requires the connect callback. The test also expects CONNECTED state and a
            // DRAVANIX_CONNECT status event.
            var result = await QTHConnectionHelper.ConnectQTHProtocol(Parameters(Port));

            Assert.True(result.IsOperationSuccessful);
            Assert.Equal(DashboardState.CONNECTED, QTHConnectionHelper.CurrentConnectionState);
            Assert.Contains(statuses, s => s.Arg == (int)DRAVANIX_RETURN_CODE.DRAVANIX_CONNECT);

            var stopwatch = Stopwatch.StartNew();
            // Timed to show the disconnect callback ends the wait early. No interruption may be
            // published for a disconnect the client asked for.
            var disconnect = await QTHConnectionHelper.DisconnectQTH();
            Assert.True(disconnect.IsOperationSuccessful);
            // The disconnect callback ends the wait well before the 3 s budget.
            Assert.True(stopwatch.ElapsedMilliseconds < 2000);
            Assert.Equal(DashboardState.DISCONNECTED, QTHConnectionHelper.CurrentConnectionState);
            Assert.Empty(interruptions);
        }

        [Fact]
        public async Task QTH_FailureCallbackEndsConnectWithItsErrorCode()
        {
            // The port is read before Stop, so the parameters name a port with nothing listening
            // and the dial fails.
            int closedPort = Port;
            vpnPort.Stop();

            var stopwatch = Stopwatch.StartNew();
            var result = await QTHConnectionHelper.ConnectQTHProtocol(Parameters(closedPort));

            Assert.False(result.IsOperationSuccessful);
            // The result carries E_QTH_CONNECT_FAILED in Arg, and the state falls back to
            // DISCONNECTED.
            Assert.Equal((int)QTH_ERRORCODE.E_QTH_CONNECT_FAILED, result.Arg);
            Assert.Equal(DashboardState.DISCONNECTED, QTHConnectionHelper.CurrentConnectionState);
            // Far below the 30 s connect budget: the failure callback cancelled the wait.
            Assert.True(stopwatch.ElapsedMilliseconds < 10000);
        }

        [Fact]
        public async Task QTH_PeerDropWhileConnectedPublishesInterruption_AndReconnectKeepsItsSession()
        {
            var result = await QTHConnectionHelper.ConnectQTHProtocol(Parameters(Port));
            Assert.True(result.IsOperationSuccessful);

            // Accepts the connection the tunnel opened and closes it at once, so the peer drops
            // while the helper believes it is connected.
            vpnPort.AcceptTcpClient().Close();
            // Polls every 100 ms for up to 5 s until the drop is published.
            for (int i = 0; i < 50 && interruptions.Count == 0; i++)
            {
                await Task.Delay(100);
            }

            // Exactly one interruption, carrying E_DISCONNECT and marked unsuccessful.
            var interruption = Assert.Single(interruptions);
            Assert.Equal((int)QTH_ERRORCODE.E_DISCONNECT, interruption.Arg);
            Assert.False(interruption.IsOperationSuccessful);

            // A reconnect right after the drop (as a retry does) keeps its own tunnel session.
            Assert.True((await QTHConnectionHelper.ConnectQTHProtocol(Parameters(Port))).IsOperationSuccessful);
            Assert.True((await QTHConnectionHelper.DisconnectQTH()).IsOperationSuccessful);
        }

        [Fact]
        public void RetryHelper_FirstStepWaitsThreeSecondsAndStopEndsRetries()
        {
            var fired = new ManualResetEventSlim();
            var stopwatch = Stopwatch.StartNew();
            // The action sets the event, so its wait measures the first step. The 2.5 to 6 s range
            // allows for timer slack around the 3 s first step.
            var retry = new QTHRetryHelper(() => { fired.Set(); return Task.FromResult(0); }, timeUp => Task.FromResult(0), 5);
            retry.StartRetry();
            Assert.True(retry.IsRunning);

            Assert.True(fired.Wait(6000));
            Assert.InRange(stopwatch.ElapsedMilliseconds, 2500, 6000);
            retry.StopRetryTimer();

            // After a stop the next step never fires.
            fired.Reset();
            // Stopped straight after starting, so IsRunning is false at once. The 4 s wait is
            // longer than the first step, so a step that still fired would be caught.
            var stopped = new QTHRetryHelper(() => { fired.Set(); return Task.FromResult(0); }, timeUp => Task.FromResult(0), 5);
            stopped.StartRetry();
            stopped.StopRetryTimer();
            Assert.False(stopped.IsRunning);
            Assert.False(fired.Wait(4000));
        }

        [Fact]
        public void RetryHelper_EndsAfterFifteenSteps()
        {
            // Fifteen StartRetry calls are allowed. The sixteenth throws
            // InvalidOperationException, and the timer is stopped so no step runs after the test.
            var retry = new QTHRetryHelper(() => Task.FromResult(0), timeUp => Task.FromResult(0), 60);
            for (int step = 0; step < 15; step++)
            {
                retry.StartRetry();
            }

            Assert.Throws<InvalidOperationException>(() => retry.StartRetry());
            retry.StopRetryTimer();
        }

        // Before any OpenVPN connection the state is disconnected, and a cancel has nothing to stop.
        [Fact]
        public async Task OpenVPN_NoConnectionYet_IsDisconnectedAndCancelDoesNothing()
        {
            // With no connection made in this process, the state is DISCONNECTED and
            // CancelCurentOperation returns false.
            Assert.Equal(DashboardState.DISCONNECTED, OpenVPNConnectionHelper.CurrentConnectionState);
            Assert.False(await OpenVPNConnectionHelper.CancelCurentOperation());
        }

        [Fact]
        public void OpenVPNConfig_ReadsProfileAndRewritesItUnderTheNewName()
        {
            // A Guid-named folder keeps parallel runs apart and lets the finally block delete
            // everything the saves create.
            string folder = Path.Combine(Path.GetTempPath(), "dravanix-ovpn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string profile = Path.Combine(folder, "Office.ovpn");
                // The profile has an inline CA block as its last lines, so a save must insert new
                // options before "<ca>" and keep "</ca>" last.
                File.WriteAllLines(profile, new[]
                {
                    "client", "dev tun", "proto udp", "remote nas.example.com 1194", "resolv-retry infinite", "nobind",
                    "auth-user-pass", "cipher AES-256-CBC", "comp-lzo", "<ca>", "-----BEGIN CERTIFICATE-----", "</ca>"
                });

                // EntryName is the file name without ".ovpn". RedirectGateway is false because the
                // profile has no redirect-gateway line.
                var config = new OpenVPNConfig(profile);
                Assert.Equal("Office", config.EntryName);
                Assert.Equal("nas.example.com", config.RemoteIP);
                Assert.Equal(1194, config.VPNPort);
                Assert.Equal(OpenVPNConfig.ProtoTypes.OPENVPN_PROTO_UDP, config.Proto);
                Assert.Equal(OpenVPNConfig.CiperTypes.OPENVPN_FLAG_CIPHER_256, config.Cipher);
                Assert.True(config.IsCompress);
                Assert.True(config.IsIntegratedCA);
                Assert.False(config.RedirectGateway);

                config.EntryName = "Home";
                config.RemoteIP = "home.example.com";
                config.VPNPort = 443;
                config.Proto = OpenVPNConfig.ProtoTypes.OPENVPN_PROTO_TCP;
                config.IsCompress = false;
                config.RedirectGateway = true;
                config.AuthFile = "ovpnpass.txt";
                // Setting EntryName to "Home" makes SaveConfig write Home.ovpn and remove
                // Office.ovpn, as the next assertion checks.
                Assert.True(config.SaveConfig());

                Assert.False(File.Exists(profile));
                var saved = new OpenVPNConfig(Path.Combine(folder, "Home.ovpn"));
                Assert.Equal("home.example.com", saved.RemoteIP);
                Assert.Equal(443, saved.VPNPort);
                Assert.Equal(OpenVPNConfig.ProtoTypes.OPENVPN_PROTO_TCP, saved.Proto);
                Assert.False(saved.IsCompress);
                Assert.True(saved.RedirectGateway);
                Assert.Equal("ovpnpass.txt", saved.AuthFile);
                // The added option goes before the inline certificate, which stays last.
                string[] lines = File.ReadAllLines(Path.Combine(folder, "Home.ovpn"));
                Assert.True(Array.IndexOf(lines, "redirect-gateway def1") < Array.IndexOf(lines, "<ca>"));
                Assert.Equal("</ca>", lines[lines.Length - 1]);

                // A second save on the same object writes the renamed file.
                config.VPNPort = 1194;
                Assert.True(config.SaveConfig());
                Assert.Equal(1194, new OpenVPNConfig(Path.Combine(folder, "Home.ovpn")).VPNPort);

                // With a certificate file instead of an inline one, a path with a space stays
                // quoted and an option turned on is added.
                string lab = Path.Combine(folder, "Lab.ovpn");
                File.WriteAllLines(lab, new[] { "client", "remote lab.example.com 1194", "ca \"C:\\My Certs\\ca.crt\"" });
                // The profile names its CA in a file instead of inline. The quoted path containing
                // a space must survive the save, and compression is added as a new line.
                var labConfig = new OpenVPNConfig(lab);
                labConfig.IsCompress = true;
                Assert.True(labConfig.SaveConfig());
                Assert.Contains("ca \"C:\\My Certs\\ca.crt\"", File.ReadAllLines(lab));
                Assert.True(new OpenVPNConfig(lab).IsCompress);

                // A cipher and protocol the enums do not name load, and a save keeps them as written.
                string gcm = Path.Combine(folder, "Gcm.ovpn");
                // "tcp-client" and AES-256-GCM are values the enums do not name. A save with no
                // changes writes the four lines back exactly as they were.
                File.WriteAllLines(gcm, new[] { "client", "proto tcp-client", "remote gcm.example.com 1194", "cipher AES-256-GCM" });
                var gcmConfig = new OpenVPNConfig(gcm);
                Assert.Equal("Gcm", gcmConfig.EntryName);
                Assert.True(gcmConfig.SaveConfig());
                Assert.Equal(new[] { "client", "proto tcp-client", "remote gcm.example.com 1194", "cipher AES-256-GCM" }, File.ReadAllLines(gcm));
            }
            finally
            {
                // Recursive delete also removes the renamed profile and any other file the saves
                // left in the folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
