/*
 * Drives the Dashboard view model through connect, sign-in and disconnect against a local NAS
 * device server and a loopback TCP listener on the tunnel port. It then checks the connection log
 * that SavedNASEntryManager reads back from SQLite. Each test gets a fresh database copy in its
 * own temp folder, a Unity-backed service locator with an event aggregator, and a device server
 * holding one admin account. SavedVendorTunnelNAS saves a NAS and points its ports at the server
 * and listener. ConnectOnDashboard navigates with the connect-now flag, and WaitFor polls until
 * the session ID appears in the shared cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommonServiceLocator;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Mapper;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Implementation;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;
using DRAVANIX.Data;
using DRAVANIX.DataAccess.UnitOfWork;
using NasDevice;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;

namespace DRAVANIX.Tests.Connection
{
    // As the program joins it, the Dashboard is navigated to with a saved vendor-tunnel NAS
    // to connect now, connects it through the tunnel-library stand-in, opens the NAS session on the
    // NAS stand-in, disconnects, and its connection log comes back from GetFilteredConnectionLogs.
    public class DashboardTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dravanix-dash-" + Guid.NewGuid().ToString("N"));
        private readonly NasDeviceServer nasDevice = new NasDeviceServer();
        /// <summary>
        /// Port 0 lets the OS pick a free port; the chosen one is read back from LocalEndpoint once
        /// Start has run.
        /// </summary>
        private readonly TcpListener vpnPort = new TcpListener(IPAddress.Loopback, 0);

        static DashboardTests()
        {
            // As in the NAS API tests: under Mono, System.Web's encoder must be set before URIHelper uses it.
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }

        public DashboardTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "zenratec_win.sqlite"), Path.Combine(folder, "zenratec_win.sqlite"));
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            var mapperConfiguration = AutoMapperConfiguration.Instance;

            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));

            // These credentials must match the user name and password saved for the NAS below, or
            // sign-in on the device server fails.
            nasDevice.Accounts["admin"] = new NasAccount { Password = "s3cret", IsAdmin = true };
            nasDevice.Start();
            // Both listeners start in the constructor so their ports are known before the NAS
            // entry is pointed at them.
            vpnPort.Start();
        }

        public void Dispose()
        {
            vpnPort.Stop();
            nasDevice.Stop();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        private static ISavedNASEntryManager NewManager()
        {
            var manager = new SavedNASEntryManager(new UnitOfWork(new DBContext(), Logger.Instance), null, null, null, Logger.Instance);
            Assert.True(manager.CheckDBVersion());
            return manager;
        }

        private NASEntryModel SavedVendorTunnelNAS(ISavedNASEntryManager manager)
        {
            var saved = new NASEntryModel { Name = "Office NAS", IPAddress = "127.0.0.1", IsVPNEnabled = 1 };
            saved.NASEntryProperties.UserName = "admin";
            saved.NASEntryProperties.StaySignedIn = true;
            saved.NASEntryProperties.Password = "s3cret".Base64Encode();
            saved.NASEntryProperties.VPNType = (long)NASAPIConfigType.QBelt_Client;
            Assert.True(manager.SaveSelectedNASEntry(saved));
            // Reading back by name and address gives the stored entry with its database ID; the
            // port changes after this are made only on this object and are not written back.
            var nas = manager.GetNASEntryForNameAndIPAddress("Office NAS", "127.0.0.1");
            // LANPortUser takes the device server's port from its base URI, and VPNPort takes the
            // listener's OS-assigned port.
            nas.NASEntryProperties.LANPortUser = new Uri(nasDevice.BaseUri).Port;
            nas.VPNPort = ((IPEndPoint)vpnPort.LocalEndpoint).Port;
            return nas;
        }

        private DashboardViewModel ConnectOnDashboard(ISavedNASEntryManager manager, NASEntryModel nas, ICache cache, out ApiWithSessionHandlingHelper sessionHelper)
        {
            // One DashboardManager is shared by the session helper and the view model, so both
            // talk through the same REST client.
            var dashboardManager = new DashboardManager(new NASCommunicationsManager(new RestClient(Logger.Instance), Logger.Instance));
            // The same cache goes to the helper and the view model, which is how the test later
            // sees the session ID the connection stores.
            sessionHelper = new ApiWithSessionHandlingHelper(Logger.Instance, cache, dashboardManager, null);
            var dashboard = new DashboardViewModel(Logger.Instance, cache, manager, dashboardManager, sessionHelper);
            var parameters = new NavigationParameters();
            parameters.Add(NavigationParamKeys.ConnectImmediatelySelected, true);
            parameters.Add(NavigationParamKeys.NASEntryToConnect, nas);
            // The context is built with a null navigation service; its parameters ask for an
            // immediate connection to this NAS.
            dashboard.OnNavigatedTo(new NavigationContext(null, new Uri("Dashboard", UriKind.Relative), parameters));
            return dashboard;
        }

        /// <summary>
        /// Polls every 100 ms for at most 100 tries, about 10 seconds, and returns quietly on
        /// timeout; the caller's next assertions report the failure.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task Dashboard_ConnectsVendorTunnelSignsInAndLogsConnectAndDisconnect()
        {
            var manager = NewManager();
            var nas = SavedVendorTunnelNAS(manager);
            var cache = new InMemoryCache();
            ApiWithSessionHandlingHelper sessionHelper;
            var dashboard = ConnectOnDashboard(manager, nas, cache, out sessionHelper);

            // A non-empty tier-1 session ID in the cache marks that connect and sign-in have
            // finished.
            await WaitFor(() => !string.IsNullOrEmpty(cache.Get(CacheEntryKeys.SessionIDTier1) as string));
            Assert.Equal(DashboardState.CONNECTED, dashboard.State);
            Assert.False(string.IsNullOrEmpty(cache.Get(CacheEntryKeys.SessionIDTier1) as string));
            Assert.Same(nas, sessionHelper.tier1NASEntry);
            // A new manager reads the database afresh, so the recent list reflects what the
            // Dashboard saved.
            Assert.Equal(nas.ID, NewManager().GetRecentlyConnectedNASList().First().ID);

            await dashboard.DisconnectAsync();
            Assert.Equal(DashboardState.DISCONNECTED, dashboard.State);
            // Disconnecting removes the session ID from the cache.
            Assert.Null(cache.Get(CacheEntryKeys.SessionIDTier1));

            var logs = NewManager().GetFilteredConnectionLogs(new ConnectionLogFilter { NasEntryName = "Office NAS", TimePeriod = TimeSpan.FromHours(1), ExcludeLiveLogs = true });
            // Three Info entries in order, connecting, connected and disconnected; only the
            // disconnect entry needs to carry a duration.
            Assert.Equal(3, logs.Count);
            Assert.All(logs, log => Assert.Equal(nas.ID, log.NASID));
            Assert.All(logs, log => Assert.Equal((long)ConnectionLogEntryType.Info, log.Type));
            Assert.StartsWith("Connecting to Office NAS", logs[0].Description);
            Assert.StartsWith("Connected to Office NAS", logs[1].Description);
            Assert.StartsWith("Disconnected from Office NAS", logs[2].Description);
            Assert.NotNull(logs[2].Duration);
        }

        [Fact]
        public async Task Dashboard_TunnelDropIsLoggedAndRetriedAsTheSettingsSay()
        {
            var manager = NewManager();
            var nas = SavedVendorTunnelNAS(manager);
            var cache = new InMemoryCache();
            var dashboard = ConnectOnDashboard(manager, nas, cache, out _);
            await WaitFor(() => !string.IsNullOrEmpty(cache.Get(CacheEntryKeys.SessionIDTier1) as string));

            // The NAS drops the tunnel; "retry when disconnected" is on by default, and the first
            // back-off step reconnects after 3 s.
            vpnPort.AcceptTcpClient().Close();
            // Waiting for RETRYING_CONNECTION first shows the drop was noticed; otherwise the next
            // wait could pass at once on the CONNECTED state from before the drop.
            await WaitFor(() => dashboard.State == DashboardState.RETRYING_CONNECTION);
            await WaitFor(() => dashboard.State == DashboardState.CONNECTED);
            Assert.Equal(DashboardState.CONNECTED, dashboard.State);
            await dashboard.DisconnectAsync();

            var logs = NewManager().GetFilteredConnectionLogs(new ConnectionLogFilter { NasEntryName = "Office NAS", TimePeriod = TimeSpan.FromHours(1), ExcludeLiveLogs = true });
            // Connecting, connected, lost, retrying, connecting, connected, disconnected.
            Assert.Equal(new long[] { 1, 1, 3, 2, 1, 1, 1 }, logs.Select(log => log.Type.Value).ToArray());
            // The lost entry's text gives the reason after the colon.
            Assert.StartsWith("Connection to Office NAS lost: disconnect", logs[2].Description);
        }
    }
}
