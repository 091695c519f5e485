/*
 * Exercises the NAS web API against a local NasDeviceServer: sign-in (two-step, refusals,
 * redirect, unreachable host), package install and enable, VPN privilege and server settings, the
 * OpenVPN profile download, tunnel add/list/edit/enable/disable/delete, .ovpn upload, VyprVPN
 * server lists and latency, and nearby NAS discovery. DashboardManager and Tier2Manager share one
 * RestClient, and ApiWithSessionHandlingHelper wraps both for the session retry tests. xUnit
 * builds a new instance for each test, so each test gets a fresh server whose accounts, tunnels
 * and provider settings it seeds itself, and Dispose stops it. Tests that use the ConnectToNetwork
 * view model first install a Unity container as the global ServiceLocator provider.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using DRAVANIX.Client;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Services.Implementation;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using NasDevice;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;

namespace DRAVANIX.Tests.Api
{
    // Jobs 4, 13, 14 and 15: the NAS web API through DashboardManager and Tier2Manager, as the
    // NASSetup, TunnelSetup and ConnectDiscoveredNAS view models call them, against the NAS stand-in.
    public class NasApiTests : IDisposable
    {
        /// <summary>
        /// One server per test instance. Tests change its state (TwoStepCode, ExpireSessions,
        /// RedirectTo, Stop) as they run, and no other test sees those changes.
        /// </summary>
        private readonly NasDeviceServer nas = new NasDeviceServer();
        private readonly DashboardManager dashboard;
        private readonly Tier2Manager tier2;

        /// <summary>
        /// A static constructor runs once, before the first instance is built, so the encoder is in
        /// place before any test's first URL encoding.
        /// </summary>
        static NasApiTests()
        {
            // URIHelper encodes with System.Web's HttpUtility; under Mono its first use loads the
            // web configuration in place of this program's appSettings, unless an encoder is set.
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }

        public NasApiTests()
        {
            // The only account to start with is an admin without a two-step code, which is what
            // SignIn relies on. Tests add other accounts or a TwoStepCode where they need them.
            nas.Accounts["admin"] = new NasAccount { Password = "s3cret", IsAdmin = true };
            nas.Start();
            var restClient = new RestClient(Logger.Instance);
            dashboard = new DashboardManager(new NASCommunicationsManager(restClient, Logger.Instance));
            tier2 = new Tier2Manager(new Tier2CommunicationManager(restClient, Logger.Instance));
        }

        public void Dispose()
        {
            nas.Stop();
        }

        /// <summary>
        /// The password goes in Base64-encoded, in the field the request type names
        /// EnryptedPassword. When no host is given the request targets the main server; the
        /// nearby-NAS test passes the neighbour's address instead.
        /// </summary>
        private AuthenticationRequestEntity Credentials(string user, string password, string host = null)
        {
            return new AuthenticationRequestEntity { UserName = user, EnryptedPassword = password.Base64Encode(), RemoteIP = host ?? nas.BaseUri };
        }

        private async Task<string> SignIn()
        {
            // Returns an empty session when the account has a TwoStepCode, because then the first
            // call answers with Need2StepVerification instead of a session (see the first test).
            return (await dashboard.AuthenticateUser(Credentials("admin", "s3cret"), null, true)).Data.SessionId;
        }

        /// <summary>
        /// Every tunnel gets the same address, credentials and NL metadata, so tunnels differ only
        /// in name and VPN type. A repeated name is what DeviceRefusals uses to get the duplicate
        /// code.
        /// </summary>
        private static NASEntryModel Tunnel(string name, long type)
        {
            var tunnel = new NASEntryModel { Name = name, IPAddress = "198.51.100.7", MaskLength = 24, CanReconnect = true };
            tunnel.NASEntryProperties.VPNType = type;
            tunnel.NASEntryProperties.UserName = "vpnuser";
            tunnel.NASEntryProperties.Password = "vpnpass";
            tunnel.NASEntryProperties.Authentication = 2;
            tunnel.NASEntryProperties.PreSharedKey = "psk";
            tunnel.TunnelMetadata = new TunnelMetadataModel { tunnelType = 1, countryCode = "NL" };
            return tunnel;
        }

        [Fact]
        public async Task SignInWithTwoStepThenInstallAndEnableServiceGrantPrivilegeEnableVpnServerAndDownloadProfile()
        {
            // With a code set, the password alone gives no session. Need2StepVerification comes
            // back as "1" and the session id stays empty.
            nas.Accounts["admin"].TwoStepCode = "123456";
            var first = await dashboard.AuthenticateUser(Credentials("admin", "s3cret"), null, true);
            Assert.Equal("1", first.Data.Need2StepVerification);
            Assert.True(string.IsNullOrEmpty(first.Data.SessionId));
            // The second step sends a fresh request with the same credentials plus the code. That
            // call, not the first, returns the session id and a qToken.
            var request = Credentials("admin", "s3cret");
            request.Verify2StepString = "123456";
            var second = await dashboard.Auth2StepVerify(request);
            Assert.Equal("1", second.Data.AuthenticationPassed);
            Assert.False(string.IsNullOrEmpty(second.Data.qToken));
            var sid = second.Data.SessionId;

            // Before the install the package reports not installed. After InstallServiceOnNAS, a
            // status read reports "COMPLETE" (compared in upper case) and enabled.
            Assert.False((await dashboard.GetIsServiceInstalledOnNAS(sid, nas.BaseUri, "DRAVANIX")).IsInstalled);
            Assert.True((await dashboard.InstallServiceOnNAS(sid, nas.BaseUri, "DRAVANIX")).IsInstalled);
            var status = await dashboard.GetIsServiceInstalledOnNAS(sid, nas.BaseUri, "DRAVANIX");
            Assert.Equal("COMPLETE", status.Status.ToUpper());
            // NASSetup's install waits for the package to be installed and enabled.
            Assert.True(status.IsEnabled);
            // Enabling an already enabled package still succeeds without a service error and
            // reports the version the server holds.
            var enabled = await dashboard.EnableServiceOnNAS(sid, nas.BaseUri, "DRAVANIX", CancellationToken.None);
            Assert.True(enabled.IsEnabled && !enabled.IsServiceError);
            Assert.Equal("2.1.0", enabled.Version);

            // The privilege check for "admin" is false until UpdateVPNPrivilege grants it, and
            // true after. This shows the update changes state on the server and not just the
            // reply.
            Assert.False(await dashboard.CheckVPNPrivilege(sid, nas.BaseUri, "admin", 4));
            Assert.True(await dashboard.UpdateVPNPrivilege(sid, nas.BaseUri, "admin"));
            Assert.True(await dashboard.CheckVPNPrivilege(sid, nas.BaseUri, "admin", 4));

            // Same false, enable, true pattern for the VPN server, then a settings read that must
            // agree with the enabled state.
            Assert.False(await dashboard.CheckVPNServerEnabled(sid, nas.BaseUri, 4));
            Assert.True(await dashboard.EnableVPNServer(sid, nas.BaseUri, 4));
            Assert.True(await dashboard.CheckVPNServerEnabled(sid, nas.BaseUri, 4));
            var settings = await dashboard.GetVPNServiceSettings(sid, nas.BaseUri, 4);
            Assert.True(settings.IsEnabled);
            Assert.Equal(1194, settings.VPNPort);
            Assert.Equal(2, settings.AuthIndex);

            var profile = Path.GetTempFileName();
            try
            {
                // Data is a bool that tells whether the profile was written to the given path. The
                // file must then hold the server's remote line.
                Assert.True((await dashboard.DownloadZENRATECOpenVPNFile(profile, nas.BaseUri, sid)).Data);
                Assert.Contains("remote 127.0.0.1 1194", File.ReadAllText(profile));
                // A download that cannot reach the NAS leaves the file as it was, and closed.
                Assert.False((await dashboard.DownloadZENRATECOpenVPNFile(profile, "http://127.0.0.1:1", sid)).Data);
                // FileShare.None throws IOException if any other handle to the file is still open.
                // Getting through this block shows the failed download released the file.
                using (new FileStream(profile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                Assert.Contains("remote 127.0.0.1 1194", File.ReadAllText(profile));
            }
            finally
            {
                File.Delete(profile);
            }
        }

        [Fact]
        public async Task TunnelsAddListEditEnableDisableDeleteAndVyprVpnServersWithLatency()
        {
            var sid = await SignIn();
            // Both adds must succeed. pptp.Data is kept because its Index identifies the tunnel in
            // the later edit, enable, disable and delete calls.
            var pptp = await tier2.AddNewTunnel(Tunnel("Office A", 256), sid, nas.BaseUri);
            var l2tp = await tier2.AddNewTunnel(Tunnel("Office B", 512), sid, nas.BaseUri);
            Assert.Equal(ServiceOperationResult.Success, l2tp.ServiceOperationResult);

            var list = (await tier2.FetchAvailableTunnels(sid, nas.BaseUri)).Data;
            // The list comes back in the order the tunnels were added, with the country code from
            // TunnelMetadata and the VPN type each was created with.
            Assert.Equal(new[] { "Office A", "Office B" }, list.Select(t => t.Name));
            Assert.Equal("NL", list[0].CountryCode);
            Assert.Equal(512L, list[1].NASEntryProperties.VPNType.Value);

            var edited = pptp.Data;
            edited.Name = "Office C";
            Assert.Equal("Office C", (await tier2.EditTunnel(edited, sid, nas.BaseUri)).Data.Name);
            // Enable and disable take the type as a string, here "256" to match the type Office A
            // was created with, plus the Index from the add. TunnelStatus reads 1 after enable and
            // 0 after disable.
            Assert.Equal(1, (await tier2.EnableTunnel("256", edited.Index, sid, nas.BaseUri)).Data.TunnelStatus);
            Assert.Equal(0, (await tier2.DisableTunnel("256", edited.Index, sid, nas.BaseUri)).Data.TunnelStatus);
            Assert.Equal(ServiceOperationResult.Success, (await tier2.DeleteTunnel("256", edited.Index, sid, nas.BaseUri)).ServiceOperationResult);
            // After the delete only the second tunnel remains. The rename to "Office C" made no
            // extra entry.
            Assert.Equal(new[] { "Office B" }, (await tier2.FetchAvailableTunnels(sid, nas.BaseUri)).Data.Select(t => t.Name));

            var ovpn = Path.GetTempFileName();
            try
            {
                // A minimal client profile is enough for the upload. Data is the returned value,
                // which must be positive.
                File.WriteAllText(ovpn, "client\nproto udp\nremote vpn.example.net 1194\n");
                // The upload trusts the NAS's certificate for itself, not for the whole process.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                Assert.True((await tier2.CreateOpenVPNConnection(sid, nas.BaseUri, ovpn, Tunnel("Imported", 1024))).Data > 0);
                Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
            }
            finally
            {
                File.Delete(ovpn);
            }

            // The server lists its provider servers only for these credentials. The two servers
            // are returned in the order added, each with a country code, and Port holds 1194 as
            // the first port.
            nas.ProviderUser = "vypr";
            nas.ProviderPassword = "vyprpass";
            nas.ProviderServers.Add(new ProviderServer { Hostname = "nl1.vpn.example", Name = "Netherlands", Latitude = 52.4, Longitude = 4.9 });
            nas.ProviderServers.Add(new ProviderServer { Hostname = "us1.vpn.example", Name = "USA", Latitude = 40.7, Longitude = -74 });
            var servers = (await tier2.GetVyprVPNServers(nas.BaseUri, sid, "vypr", "vyprpass")).Data;
            Assert.Equal(new[] { "NL", "us" }, servers.VyprVPNServers.Select(s => s.CountryCode));
            Assert.Equal(1194, servers.Port[0][0]);
            // A password holding "&" or "+" reaches the NAS whole.
            nas.ProviderPassword = "vypr&pass+1";
            Assert.Equal(ServiceOperationResult.Success, (await tier2.GetVyprVPNServers(nas.BaseUri, sid, "vypr", "vypr&pass+1")).ServiceOperationResult);
            var latency = await tier2.GetLatencyForVyprVPNServer(nas.BaseUri, sid, "127.0.0.1");
            Assert.Equal(ServiceOperationResult.Success, latency.ServiceOperationResult);
            // The latency comes back as text that must parse as a long no lower than -1.
            Assert.True(long.Parse(latency.Data) >= -1);
        }

        // Edit on a VyprVPN tunnel in ConnectToNetwork: the protocol dialog opens in its
        // edit form with the tunnel's protocol and reconnect choice, and a changed choice is saved.
        [Fact]
        public async Task VyprVpnTunnelEditSavesTheReconnectChoice()
        {
            var sid = await SignIn();
            // Creates and connects a VyprVPN tunnel on the server, which ConnectToNetwork then
            // lists as its one tunnel.
            Assert.Equal(ServiceOperationResult.Success, (await tier2.CreateAndConnectVyprVPN(sid, nas.BaseUri, "vypr", "vyprpass", "127.0.0.1", "1194", true, false, "52.4", "4.9", "NL")).ServiceOperationResult);
            // The NAS holds it as an OpenVPN tunnel, as an OpenVPN create leaves it (that create
            // reads the program's template beside the entry assembly, which the runner lacks).
            nas.Tunnels.Single()["type"] = (int)VyprVPNProtocol.OpenVPN;
            // The view model's dependencies are resolved through the global ServiceLocator, so
            // this container supplies the event aggregator and the scripted dialog.
            var dialogs = new ProtocolDialog();
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IDialogService>(dialogs);
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            var cache = new InMemoryCache();
            // The session from SignIn is cached under the tier-1 key for the view model's API
            // calls.
            cache.Add(CacheEntryKeys.SessionIDTier1, sid);
            var tier1 = new NASEntryModel { IPAddress = "127.0.0.1" };
            tier1.NASEntryProperties.LANPortUser = new Uri(nas.BaseUri).Port;
            var screen = new ConnectToNetworkViewModel(Logger.Instance, cache, new ApiWithSessionHandlingHelper(Logger.Instance, cache, dashboard, tier2));
            var parameters = new NavigationParameters();
            parameters.Add(NavigationParamKeys.Tier1NASEntry, tier1);
            // Navigation starts the tunnel load. The loop then polls every 100 ms for up to 5 s
            // until tunnels are listed and loading has ended.
            screen.OnNavigatedTo(new NavigationContext(null, new Uri("ConnectToNetwork", UriKind.Relative), parameters));
            for (int i = 0; i < 50 && (screen.Tunnels.Count == 0 || screen.IsLoading); i++) await Task.Delay(100);

            // The edit sets the choice on the shown model at once; wait for the list read back from the NAS.
            var shown = screen.Tunnels;
            screen.EditTunnelCommand.Execute(shown.Single());
            // The edit replaces the Tunnels collection when it reloads, so the loop waits for a
            // new collection reference and not just for IsLoading to clear.
            for (int i = 0; i < 50 && (screen.Tunnels == shown || screen.IsLoading); i++) await Task.Delay(100);

            Assert.True(dialogs.Shown.IsEditMode);
            Assert.Equal(VyprVPNProtocol.OpenVPN, dialogs.Shown.Protocol);
            // CanReconnect is true because ProtocolDialog ticks reconnect whatever the view model
            // passed in, and the edit saved that choice back to the server.
            Assert.True(screen.Tunnels.Single().CanReconnect);
            Assert.Equal((long)VyprVPNProtocol.OpenVPN, screen.Tunnels.Single().NASEntryProperties.VPNType);

            // Another protocol: the tunnel is made again under its name with the new type.
            var name = screen.Tunnels.Single().Name;
            // With Choose set, the dialog returns PPTP instead of the tunnel's current protocol.
            // The wait then lasts until a tunnel of PPTP type appears in the list.
            dialogs.Choose = VyprVPNProtocol.PPTP;
            screen.EditTunnelCommand.Execute(screen.Tunnels.Single());
            for (int i = 0; i < 50 && (screen.Tunnels.All(t => t.NASEntryProperties.VPNType != (long)VyprVPNProtocol.PPTP) || screen.IsLoading); i++) await Task.Delay(100);
            var remade = screen.Tunnels.Single();
            Assert.Equal(name, remade.Name);
            Assert.Equal((long)VyprVPNProtocol.PPTP, remade.NASEntryProperties.VPNType);
        }

        // Answers the VyprVPN protocol dialog by ticking "reconnect" (and choosing Choose, when set); the tests open no other dialog.
        private class ProtocolDialog : IDialogService
        {
            /// <summary>
            /// Holds the last view model handed to the callback, so the test can check the edit
            /// flag and protocol the screen opened the dialog with.
            /// </summary>
            public SelectVyprVPNProtocolViewModel Shown;
            public VyprVPNProtocol? Choose;

            public void ShowVyprVPNProtocolSelectionView(Action<IDialogViewModel> callback, bool isEditMode = false, VyprVPNProtocol protocol = VyprVPNProtocol.OpenVPN, bool isAutomaticallyReconnect = false)
            {
                // Choose, when set, overrides the passed protocol. AutomaticallyReconnect is set
                // to true regardless of isAutomaticallyReconnect, and the callback runs at once,
                // on the caller's thread.
                Shown = new SelectVyprVPNProtocolViewModel { IsEditMode = isEditMode, Protocol = Choose ?? protocol, AutomaticallyReconnect = true };
                callback(Shown);
            }

            /// <summary>
            /// All other dialogs throw, so a test fails if the screen opens one. The message-box
            /// overload below puts the message in the exception text.
            /// </summary>
            public void ShowLoginViewAsDialog(Action<IDialogViewModel> callback, bool stopNavigateToSelectNASView = false, bool isLoginForRefreshToken = false) { throw new NotSupportedException(); }
            public void ShowConfirmationBoxAsDialog(string messageToUser, string linkToUser, MessageBoxTypeOptions messageBoxType, Action<IDialogViewModel> callback, string title = null) { throw new NotSupportedException(); }
            public void ShowConfirmationBoxAsDialog(string messageToUser, MessageBoxTypeOptions messageBoxType = MessageBoxTypeOptions.GenericMessage, Action<IDialogViewModel> callback = null, string title = null) { throw new NotSupportedException(messageToUser); }
            public void ShowCredentialsViewAsDialog(Action<IDialogViewModel> callback, NASEntryModel selectedNASEntry, bool showInvalidCredentialsMessage = false, bool isRememberEnable = true, ActionType action = ActionType.Connect, string titleText = "") { throw new NotSupportedException(); }
            public void ShowProtocolSelectionView(Action<IDialogViewModel> callback) { throw new NotSupportedException(); }
            public void ShowInstallProgressView(Action<IDialogViewModel> callback, string hostAddress, string sessionId, string packageName) { throw new NotSupportedException(); }
            public void Show2StepView(Action<IDialogViewModel> callback, string remoteIP, string username, string password, int lostphone, string securityQuestion, bool noMoreRetry, bool showRemember, string errorMessage) { throw new NotSupportedException(); }
            public void ShowUserLoginView(Action<IDialogViewModel> callback, bool showInvalidCredentials = false, UserLoginMode userLoginMode = UserLoginMode.Default) { throw new NotSupportedException(); }
            public void ShowSharedFolderSelectionView(Action<IDialogViewModel> callback, System.Collections.ObjectModel.ObservableCollection<SharedFolderModel> SharedFolders) { throw new NotSupportedException(); }
            public void ShowUpdateNotification(string versionNumber, Action<IDialogViewModel> callback, bool notifyFromAutoChecking) { throw new NotSupportedException(); }
        }

        [Fact]
        public async Task SurroundingNasListedSignedInAndLoggedOut()
        {
            using (var neighbour = new NeighbourNas())
            {
                // The surrounding entry carries the neighbour's real port, so the address built
                // from the listed entry reaches a running server with a guest account.
                nas.Surrounding.Add(new SurroundingNas { Name = "NAS-B", Ip = "127.0.0.1", Port = neighbour.Server.Port, SecurePort = 443, Model = "DX-200" });
                var list = await dashboard.GetSurroundingNASList(await SignIn(), nas.BaseUri);
                var entry = list.Data.Single();
                Assert.Equal("NAS-B", entry.Name);
                Assert.Equal(neighbour.Server.Port, (int)entry.NASEntryProperties.LANPort.Value);

                // The host is rebuilt from the entry's address and LAN port, as a client would
                // reach the listed NAS.
                var host = "http://" + entry.IPAddress + ":" + entry.NASEntryProperties.LANPort;
                // LoginWithSID reports AuthPassed "1" for a live session and "0" once
                // LogoutWithSID has ended it on the neighbour.
                var sid = (await dashboard.AuthenticateUser(Credentials("guest", "guest", host))).Data.SessionId;
                Assert.Equal("1", (await dashboard.LoginWithSID(sid, host)).Data.AuthPassed);
                Assert.True(await dashboard.LogoutWithSID(sid, host));
                Assert.Equal("0", (await dashboard.LoginWithSID(sid, host)).Data.AuthPassed);

                // An expired session on the connected NAS gives error 39, which the session helper
                // answers by signing in again.
                var expiredSid = await SignIn();
                // ExpireSessions drops the main server's sessions. Called straight on
                // DashboardManager, the list call returns error 39 and does not sign in again.
                nas.ExpireSessions();
                Assert.Equal(39, (await dashboard.GetSurroundingNASList(expiredSid, nas.BaseUri)).ErrorCode);
            }
        }

        // Jobs 13 and 15 as ConnectToNetwork calls them: through ApiWithSessionHandlingHelper an
        // expired session is signed in again with the connected NAS's saved sign-in, cached, and
        // the tunnel call retried.
        [Fact]
        public async Task SessionHelperSignsInAgainAndRetriesTunnelCalls()
        {
            // The helper signs in again with this saved entry. The password is stored
            // Base64-encoded, in the same form Credentials sends, and the port points at this
            // test's server.
            var tier1 = new NASEntryModel { Name = "Office NAS", IPAddress = "127.0.0.1" };
            tier1.NASEntryProperties.UserName = "admin";
            tier1.NASEntryProperties.Password = "s3cret".Base64Encode();
            tier1.NASEntryProperties.LANPortUser = new Uri(nas.BaseUri).Port;
            var cache = new InMemoryCache();
            var helper = new ApiWithSessionHandlingHelper(Logger.Instance, cache, dashboard, tier2) { tier1NASEntry = tier1 };
            var sid = await SignIn();
            // The tunnel is added while the session is still valid, so the later fetch has
            // something to return after the re-sign-in.
            await helper.AddNewTunnel(Tunnel("Office A", 256), sid, nas.BaseUri);

            nas.ExpireSessions();
            var tunnels = await helper.FetchAvailableTunnels(sid, nas.BaseUri);
            Assert.Equal("Office A", tunnels.Data.Single().Name);
            // The new session is cached under SessionIDTier1. It must be non-empty and differ from
            // the expired one.
            var renewed = (string)cache.Get(CacheEntryKeys.SessionIDTier1);
            Assert.False(string.IsNullOrEmpty(renewed) || renewed == sid);

            nas.ExpireSessions();
            // Each ExpireSessions invalidates the current cached session too, so the enable works
            // only if the helper signs in again and retries.
            Assert.Equal(1, (await helper.EnableTunnel("256", tunnels.Data[0].Index, renewed, nas.BaseUri)).Data.TunnelStatus);

            // An .ovpn import with an expired session is signed in again and retried too.
            renewed = (string)cache.Get(CacheEntryKeys.SessionIDTier1);
            nas.ExpireSessions();
            var ovpn = Path.GetTempFileName();
            try
            {
                File.WriteAllText(ovpn, "client\nproto udp\nremote vpn.example.net 1194\n");
                Assert.True((await helper.CreateOpenVPNConnection(renewed, nas.BaseUri, ovpn, Tunnel("Imported", 1024))).Data > 0);
            }
            finally
            {
                File.Delete(ovpn);
            }
        }

        // Faults the sign-in rests on: a wrong password, a wrong or exhausted 2-step code, an
        // HTTPS redirect and an unreachable NAS (the port fallback reads ConnectionError).
        [Fact]
        public async Task SignInFaults()
        {
            // A wrong password is not a transport failure: the call reports Success and the
            // refusal shows as AuthenticationPassed "0" with no session.
            var wrong = await dashboard.AuthenticateUser(Credentials("admin", "nope"));
            Assert.Equal(ServiceOperationResult.Success, wrong.ServiceOperationResult);
            Assert.Equal("0", wrong.Data.AuthenticationPassed);
            Assert.True(string.IsNullOrEmpty(wrong.Data.SessionId));

            nas.Accounts["admin"].TwoStepCode = "123456";
            var request = Credentials("admin", "s3cret");
            request.Verify2StepString = "654321";
            var badCode = await dashboard.Auth2StepVerify(request);
            Assert.Equal("0", badCode.Data.AuthenticationPassed);
            // The server counts one failed attempt against a limit of 5.
            Assert.Equal("1", badCode.Data.RetryCount);
            Assert.Equal("5", badCode.Data.RetryLimit);

            // A redirect does not come back as a result. It surfaces as
            // HttpRequireRedirectExpcetion, whose redirectLocation carries the target scheme and
            // port.
            nas.RedirectTo = "https://127.0.0.1:5001/";
            var redirect = await Assert.ThrowsAsync<HttpRequireRedirectExpcetion>(() => dashboard.AuthenticateUser(Credentials("admin", "s3cret"), null, true));
            Assert.Equal("https", redirect.redirectLocation.Scheme);
            Assert.Equal(5001, redirect.redirectLocation.Port);

            // With the server stopped, the call returns ConnectionError instead of throwing.
            nas.Stop();
            Assert.Equal(ServiceOperationResult.ConnectionError, (await dashboard.AuthenticateUser(Credentials("admin", "s3cret"))).ServiceOperationResult);
        }

        // Faults on the device side: a non-admin cannot install the service or enable a VPN
        // server, a duplicate tunnel name gives the duplicate code, wrong provider credentials fail.
        [Fact]
        public async Task DeviceRefusals()
        {
            // This account is made without IsAdmin. The install reports a service error and
            // enabling the VPN server returns false.
            nas.Accounts["user"] = new NasAccount { Password = "pw" };
            var userSid = (await dashboard.AuthenticateUser(Credentials("user", "pw"))).Data.SessionId;
            Assert.True((await dashboard.InstallServiceOnNAS(userSid, nas.BaseUri, "DRAVANIX")).IsServiceError);
            Assert.False(await dashboard.EnableVPNServer(userSid, nas.BaseUri, 4));

            var sid = await SignIn();
            await tier2.AddNewTunnel(Tunnel("Office", 256), sid, nas.BaseUri);
            // A second tunnel with a taken name fails with ErrorCode 6 even though its VPN type
            // differs.
            var duplicate = await tier2.AddNewTunnel(Tunnel("Office", 512), sid, nas.BaseUri);
            Assert.Equal(ServiceOperationResult.Failure, duplicate.ServiceOperationResult);
            Assert.Equal(6, duplicate.ErrorCode);

            nas.ProviderUser = "vypr";
            nas.ProviderPassword = "vyprpass";
            // Correct provider user but a wrong password gives ErrorCode 17.
            Assert.Equal(17, (await tier2.GetVyprVPNServers(nas.BaseUri, sid, "vypr", "wrong")).ErrorCode);
        }

        /// <summary>
        /// A second server with only a guest account, used as the nearby NAS. The using block stops
        /// it even when an assertion fails.
        /// </summary>
        private sealed class NeighbourNas : IDisposable
        {
            public readonly NasDeviceServer Server = new NasDeviceServer();

            public NeighbourNas()
            {
                Server.Accounts["guest"] = new NasAccount { Password = "guest" };
                Server.Start();
            }

            public void Dispose()
            {
                Server.Stop();
            }
        }
    }
}
