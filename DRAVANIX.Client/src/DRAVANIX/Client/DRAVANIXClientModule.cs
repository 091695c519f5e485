/*
 * Registers every navigable screen by name with the container. Once registration is done, it binds
 * the main window to the shell view model and starts navigation in the main region. The
 * InitializedFirstTime setting chooses the first screen: the tutorial when it is true, otherwise
 * the NAS selection screen followed by the shell's attempt to reconnect to a recent NAS. The
 * user's country info is cached in both cases.
 */
using System;
using System.Windows;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Client.Views;
using DRAVANIX.Core;

namespace DRAVANIX.Client
{
    /// <summary>
    /// The client's module: registers each view for navigation under its ViewNames name, with its
    /// view model as DataContext, gives the Shell its view model and shows the first screen.
    /// </summary>
    public class DRAVANIXClientModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public DRAVANIXClientModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            // Views must be registered before the RequestNavigate call below, because navigation
            // resolves each view by the name passed here.
            RegisterView<Tutorial, TutorialViewModel>(ViewNames.TutorialView);
            RegisterView<SelectNAS, SelectNASViewModel>(ViewNames.SelectNASView);
            RegisterView<NASSetup, NASSetupViewModel>(ViewNames.NASSetupView);
            RegisterView<ImportNAS, ImportNASViewModel>(ViewNames.ImportNASView);
            RegisterView<DiscoveredNAS, DiscoveredNASViewModel>(ViewNames.DiscoveredNASView);
            RegisterView<ConnectDiscoveredNAS, ConnectDiscoveredNASViewModel>(ViewNames.ConnectDiscoveredNASView);
            RegisterView<Login, LoginViewModel>(ViewNames.LoginView);
            RegisterView<Settings, SettingsViewModel>(ViewNames.SettingsView);
            RegisterView<About, AboutViewModel>(ViewNames.AboutView);
            RegisterView<ConnectionLog, ConnectionLogViewModel>(ViewNames.ConnectionLogView);
            RegisterView<LiveSpeedGraph, LiveSpeedGraphViewModel>(ViewNames.LiveSpeedGraph);
            RegisterView<StaticSpeedGraph, StaticSpeedGraphViewModel>(ViewNames.StaticSpeedGraphView);
            RegisterView<Dashboard, DashboardViewModel>(ViewNames.Dashboard);
            RegisterView<ConnectToNetwork, ConnectToNetworkViewModel>(ViewNames.ConnectToNetworkView);
            RegisterView<TunnelSetup, TunnelSetupViewModel>(ViewNames.TunnelSetup);
            RegisterView<SelectTier2TunnelType, SelectTier2TunnelTypeViewModel>(ViewNames.SelectTier2TunnelTypeView);

            var shellViewModel = container.Resolve<ShellViewModel>();
            // The cast yields null when the main window is not a Shell. The view model is then
            // still used for the calls below but is bound to no window.
            var shell = Application.Current.MainWindow as Shell;
            if (shell != null)
            {
                shell.DataContext = shellViewModel;
            }

            bool firstRun = DRAVANIXUserSettings.Default.InitializedFirstTime;
            regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(firstRun ? ViewNames.TutorialView : ViewNames.SelectNASView, UriKind.Relative));
            shellViewModel.CacheUserCountryInfo();
            if (!firstRun)
            {
                shellViewModel.ConnectRecentNASIfSettingsSay(true);
            }
        }

        /// <summary>
        /// Navigation resolves a view by name; each one is built with a fresh view model.
        /// </summary>
        private void RegisterView<TView, TViewModel>(string viewName) where TView : FrameworkElement
        {
            // The factory is registered as object under the view name, which is the lookup Prism's
            // region navigation performs for a relative URI such as ViewNames.LoginView. The
            // factory runs on every resolve, so each navigation gets a new view paired with
            // whatever the container returns for TViewModel.
            container.RegisterFactory<object>(viewName, c =>
            {
                TView view = c.Resolve<TView>();
                view.DataContext = c.Resolve<TViewModel>();
                return view;
            });
        }
    }
}
