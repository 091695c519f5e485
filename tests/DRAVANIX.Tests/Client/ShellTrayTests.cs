/*
 * Exercises the shell view model's tray and navigation paths against a copy of the bundled SQLite
 * database and a region manager that records calls. The constructor gives each test instance its
 * own temp folder as DataDirectory. It registers one event aggregator and the recorder in a Unity
 * container and points the global service locator at it, so code resolving services through the
 * locator gets these same instances. The test publishes events or runs commands, then reads the
 * last region target and parameters the recorder saw. Dispose clears SQLite pools before deleting
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CommonServiceLocator;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Mapper;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;
using DRAVANIX.Data;
using DRAVANIX.DataAccess.UnitOfWork;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;

namespace DRAVANIX.Tests.Client
{
    // A recent NAS or Disconnect chosen in the tray menu reaches the Dashboard through the
    // Shell's view model, as does the start when the options ask for it; its log menu hands the NAS
    // names of the connection log to the log screen, and its current-connection button shows the
    // connected NAS.
    public class ShellTrayTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives every test its own folder and so its own database copy.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dravanix-tray-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The test publishes tray events on this instance, and it is the same instance the
        /// container hands out through the locator.
        /// </summary>
        private readonly IEventAggregator events = new EventAggregator();
        /// <summary>
        /// Keeps only the last RequestNavigate call, so each assertion reads the state left by the
        /// most recent navigation.
        /// </summary>
        private readonly NavigationRecorder regions = new NavigationRecorder();

        public ShellTrayTests()
        {
            Directory.CreateDirectory(folder);
            // Copies the database out of the build output so writes go to a throwaway copy and the
            // shipped file stays untouched.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "zenratec_win.sqlite"), Path.Combine(folder, "zenratec_win.sqlite"));
            // Connection strings using |DataDirectory| resolve to this folder and so to the copy.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            var mapperConfiguration = AutoMapperConfiguration.Instance;
            var container = new UnityContainer();
            container.RegisterInstance(events);
            container.RegisterInstance<IRegionManager>(regions);
            // The locator provider is static and process-wide, so the last constructor to run
            // decides what every later resolution returns.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open; clearing them first lets the
            // recursive delete remove the database.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RecentCloudNASConnectsOnTheDashboard_DisconnectAsksTheDashboard()
        {
            var manager = new SavedNASEntryManager(new UnitOfWork(new DBContext(), Logger.Instance), null, null, null, Logger.Instance);
            // Checking the version first stops the test early if the copied database's schema is
            // not the one the manager expects.
            Assert.True(manager.CheckDBVersion());
            var account = manager.SaveZENRATECCloudProfileToDB(new QIDModel { ZENRATECCloudID = "user@cloud", AccessToken = "a" });
            var cloudNas = new NASEntryModel { Name = "Cloud NAS", IPAddress = "c1.example.com", AssociatedQID = account.ID, NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID };
            manager.SaveAllImportedNAS(new List<NASEntryModel> { cloudNas });
            // The NAS is linked to the profile by the account's ID; reading it back gets the row
            // with its assigned ID, and Single also checks it is the only one.
            cloudNas = manager.GetAllNASProfilesForQID(new List<long> { account.ID }).Single();
            cloudNas.LastConnected = 100;
            // Storing a LastConnected value is what lets this NAS show up in the recently
            // connected list read below.
            manager.UpdateLatencyForNAS(cloudNas);
            var shell = new ShellViewModel(manager, Logger.Instance, new InMemoryCache());

            // The tray menu lists the recent NAS by ID and publishes the one chosen.
            events.GetEvent<NavigateToDashboardEvent>().Publish(manager.GetRecentlyConnectedNASList().Single().ID);

            Assert.Equal(ViewNames.Dashboard, regions.Target);
            Assert.Equal("Cloud NAS", ((NASEntryModel)regions.Parameters[NavigationParamKeys.NASEntryToConnect]).Name);
            // A positive ID leads to a Dashboard navigation carrying the full NAS model and a
            // request to connect at once.
            Assert.Equal(true, regions.Parameters[NavigationParamKeys.ConnectImmediatelySelected]);

            // The same event with -1 names no NAS; it asks the Dashboard to disconnect instead.
            events.GetEvent<NavigateToDashboardEvent>().Publish(-1L);
            Assert.Equal(ViewNames.Dashboard, regions.Target);
            Assert.Equal(true, regions.Parameters[NavigationParamKeys.DisconnectNASDashboard]);

            // A start with "connect when the app starts" connects the most recent NAS.
            regions.Target = null;
            // Target was cleared just above, so a null Target afterwards shows that with the
            // setting off the call did not navigate.
            shell.ConnectRecentNASIfSettingsSay(true);
            Assert.Null(regions.Target);
            // The setting lives on a shared settings object, so the finally puts it back even if
            // the call throws and later tests see the default.
            DRAVANIX.Core.DRAVANIXUserSettings.Default.DoConnectWhenAppStarts = true;
            try
            {
                shell.ConnectRecentNASIfSettingsSay(true);
            }
            finally
            {
                DRAVANIX.Core.DRAVANIXUserSettings.Default.DoConnectWhenAppStarts = false;
            }
            // The previous parameters held only the disconnect flag, so finding a NAS under
            // NASEntryToConnect shows this call navigated.
            Assert.Equal("Cloud NAS", ((NASEntryModel)regions.Parameters[NavigationParamKeys.NASEntryToConnect]).Name);

            // The current-connection button opens the list until a NAS is connected, then its Dashboard.
            shell.CurrentConnectionCommand.Execute();
            // Before any NASConnectedEvent the button opens the NAS list; once the event reports a
            // connection, the same command goes to the Dashboard.
            Assert.Equal(ViewNames.SelectNASView, regions.Target);
            events.GetEvent<NASConnectedEvent>().Publish(new NASConnectedEventArgs { IsNASConnectedEvent = true });
            shell.CurrentConnectionCommand.Execute();
            Assert.Equal(ViewNames.Dashboard, regions.Target);
            // The recorder stores an empty collection when none is passed, so this shows the
            // Dashboard was opened without a connect or disconnect request.
            Assert.Empty(regions.Parameters);

            shell.ConnectionLogCommand.Execute();
            Assert.Equal(ViewNames.ConnectionLogView, regions.Target);
            // Key 0 of the dictionary handed to the log screen holds the single name "All".
            Assert.Equal("All", ((Dictionary<long, List<string>>)regions.Parameters[NavigationParamKeys.ListNASForConnectionLogParam])[0].Single());
        }

        /// <summary>
        /// Each RequestNavigate overload funnels into the four-argument one, which checks the
        /// region and records the target and parameters; Regions is always null.
        /// </summary>
        private class NavigationRecorder : IRegionManager
        {
            public string Target;
            public NavigationParameters Parameters;

            public IRegionCollection Regions { get { return null; } }

            public void RequestNavigate(string regionName, Uri source) { RequestNavigate(regionName, source, null, null); }
            public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback) { RequestNavigate(regionName, source, navigationCallback, null); }
            public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters) { RequestNavigate(regionName, source, null, navigationParameters); }
            public void RequestNavigate(string regionName, string source) { RequestNavigate(regionName, new Uri(source, UriKind.Relative), null, null); }
            public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters) { RequestNavigate(regionName, new Uri(source, UriKind.Relative), null, navigationParameters); }

            public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            {
                // A navigation to any region other than the main one fails the test at the moment
                // of the call.
                Assert.Equal(RegionNames.MainRegion, regionName);
                Target = target.OriginalString;
                // Null parameters become an empty collection, so Assert.Empty works after a
                // navigation that passed none.
                Parameters = navigationParameters ?? new NavigationParameters();
            }
        }
    }
}
