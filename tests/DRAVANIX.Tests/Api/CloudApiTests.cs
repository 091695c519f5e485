using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using CloudService;
using CommonServiceLocator;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Core.Cache;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Services.Implementation;
using DRAVANIX.Core.Logger;
using Prism.Events;
using Prism.Unity;
using Unity;
using Xunit;

namespace DRAVANIX.Tests.Api
{
    // Jobs 7, 8 and 9: the cloud account and geolocation API through SavedNASEntryManager, as the
    // Login, ImportNAS, SelectNAS and Settings view models call it, against the cloud stand-in
    // (App.config points CloudEndpoint, GeoEndpoint and LoginEndpoint at it).
    public class CloudApiTests : IDisposable
    {
        private readonly CloudServiceServer cloud = new CloudServiceServer();
        private readonly SavedNASEntryManager manager;
        private readonly Tuple<string, string> tokens;

        static CloudApiTests()
        {
            // URIHelper encodes with System.Web's HttpUtility; under Mono its first use loads the
            // web configuration in place of this program's appSettings, unless an encoder is set.
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }

        public CloudApiTests()
        {
            cloud.Accounts["ann@example.com"] = new CloudAccount { Password = "pw", FirstName = "Ann", LastName = "Lee" };
            cloud.Accounts["ann@example.com"].Devices.Add(new CloudDevice { DeviceId = "d1", DeviceName = "nas1", Model = "TS-453D", DomainName = "nas1.cloud.example", ExternalPort = 18080, InternalPort = 8080, PackageEnabled = true, EnabledServices = { "QBelt" } });
            cloud.Locations["203.0.113.9"] = Tuple.Create("Netherlands", "NL", 52.37, 4.89);
            cloud.Start(new Uri(ConfigurationManager.AppSettings["CloudEndpoint"]).Port);
            var restClient = new RestClient(Logger.Instance);
            manager = new SavedNASEntryManager(null, new NASCommunicationsManager(restClient, Logger.Instance), new ZENRATECCloudManager(restClient), null, Logger.Instance);
            // What the sign-in page hands to the Login view model in the redirect.
            tokens = cloud.SignIn("ann@example.com", "pw");
        }

        public void Dispose()
        {
            cloud.Stop();
        }

        [Fact]
        public async Task TokenInfoAndAccountInfoOfASignedInAccount()
        {
            Assert.Equal("ann@example.com", await manager.GetZENRATECCloudTokenInfo(cloud.BaseUri + "/oauth/tokeninfo?access_token=" + tokens.Item1));
            Assert.Equal(Tuple.Create("Ann", "Lee"), await manager.GetZENRATECCloudAccountInfo(cloud.BaseUri + "/v1.1/user/me?access_token=" + tokens.Item1));
        }

        [Fact]
        public async Task DeviceListWithVpnStatusAndLocation()
        {
            var device = (await manager.GetMyZENRATECCloudNASEntries(tokens.Item1, 0, 100)).Single();
            Assert.Equal("nas1", device.Name);
            Assert.Equal("nas1.cloud.example", device.IPAddress);
            Assert.Equal(18080L, device.NASEntryProperties.InternetPort.Value);
            Assert.Equal(8080L, device.NASEntryProperties.LANPort.Value);

            var status = await manager.GetDeviceVPNStatus(tokens.Item1, device.CloudDeviceId);
            Assert.Equal(Tuple.Create(2, true), status);

            var location = await manager.GetCountryForNASIPAddress("203.0.113.9");
            Assert.Equal(Tuple.Create("Netherlands", "NL", 52.37, 4.89), location);
        }

        [Fact]
        public async Task RefreshedTokenReplacesTheOldOneAndSignOutEndsIt()
        {
            var renewed = await manager.RefreshZENRATECCloudAccountToken(tokens.Item2);
            Assert.NotEqual(tokens.Item1, renewed.Item1);
            Assert.True((await manager.GetMyZENRATECCloudNASEntries(tokens.Item1, 0, 100)).Single().IsAccessTokenInvalid);
            Assert.Equal("nas1", (await manager.GetMyZENRATECCloudNASEntries(renewed.Item1, 0, 100)).Single().Name);

            Assert.True(await manager.LogoutQID(renewed.Item1));
            Assert.True((await manager.GetMyZENRATECCloudNASEntries(renewed.Item1, 0, 100)).Single().IsAccessTokenInvalid);
        }

        // Jobs 6 and 13 read this machine's location, which the Shell looks up and caches at start.
        [Fact]
        public async Task StartCachesThisMachinesLocationForTheSetupScreens()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            cloud.Locations["127.0.0.1"] = Tuple.Create("Netherlands", "NL", 52.37, 4.89);
            var cache = new InMemoryCache();

            await new ShellViewModel(manager, Logger.Instance, cache).CacheUserCountryInfo();

            var location = cache.Get<UserCountryModel>(CacheEntryKeys.UserCountryInfo);
            Assert.Equal("NL", location.CountryCode);
            Assert.Equal(52.37m, location.Latitude);
        }

        // Faults: a used refresh token gives no tokens, an unknown address has no location, and a
        // geolocation token the service no longer knows is fetched again.
        [Fact]
        public async Task TokenAndLocationFaults()
        {
            await manager.RefreshZENRATECCloudAccountToken(tokens.Item2);
            Assert.True(string.IsNullOrEmpty((await manager.RefreshZENRATECCloudAccountToken(tokens.Item2)).Item1));

            Assert.Equal(Tuple.Create("", "", 0d, 0d), await manager.GetCountryForNASIPAddress("198.51.100.1"));

            await manager.GetCountryForNASIPAddress("203.0.113.9");
            cloud.AccessTokens.Clear();
            Assert.Equal("NL", (await manager.GetCountryForNASIPAddress("203.0.113.9")).Item2);
        }
    }
}
