/*
 * Sets up the client's Unity dependency container, registers the single client module and shows
 * the main window once Prism's bootstrapper has initialized modules. Before any service is
 * registered, ConfigureContainer points the DataDirectory domain setting at a per-user AppData
 * folder and seeds that folder with the bundled SQLite database. Registrations made without a
 * lifetime manager give a new instance on each resolve, while the cache, the session-handling API
 * helper and the logger are shared for the container's lifetime.
 */
using System;
using System.Windows;
using System.IO;
using System.Reflection;

using Prism.Unity;
using Unity;
using Unity.Lifetime;
using DRAVANIX.Core.Cache;
using DRAVANIX.Client.Services.Implementation;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Core.Contracts.Repository;
using DRAVANIX.DataAccess.UnitOfWork;
using DRAVANIX.Data;
using DRAVANIX.Core.Logger;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Protocol.Discovery;
using DRAVANIX.Protocol.Contracts.Discovery;
using DRAVANIX.Protocol.Implementation.Discovery;

using Prism.Modularity;
using System.Windows.Interop;

namespace DRAVANIX.Client
{
	public class Bootstrapper : UnityBootstrapper
	{
		protected override DependencyObject CreateShell()
		{
			return Container.Resolve<DRAVANIX.Client.Views.Shell>();
		}

		protected override void ConfigureContainer() 
		{		
			base.ConfigureContainer();

			// Sets the value that a |DataDirectory| token in a connection string resolves to, so
			// the database lives under the user's roaming AppData rather than beside the
			// executable.
			AppDomain.CurrentDomain.SetData("DataDirectory", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DRAVANIX");

			// Runs before the data-access types are registered, so the database file is in place
			// before anything can resolve a context against it.
			CopyDatabaseToUserFolderIfNotExists();

			// Registering all the required services.
			// Instance is managed by container
			Container.RegisterType<ICache, InMemoryCache>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IRestClient, RestClient>();
			Container.RegisterType<IDbContext, DBContext>();
			Container.RegisterType<IUnitOfWork, UnitOfWork>();
			Container.RegisterType<IDialogService, DialogService>();
			// Registers the existing logger singleton rather than letting Unity construct one, so
			// every resolve returns that same object.
			Container.RegisterInstance<ILogger>(DRAVANIX.Core.Logger.Logger.Instance,new ContainerControlledLifetimeManager());
			Container.RegisterType<ISavedNASEntryManager, SavedNASEntryManager>();
			Container.RegisterType<IDashboardVPNManager, DashboardVPNManager>();
			Container.RegisterType<IDashboardManager, DashboardManager>();
            Container.RegisterType<ITier2Manager, Tier2Manager>();

			// Container-controlled lifetime makes this helper one shared instance, so state it
			// keeps across API calls is common to every consumer.
			Container.RegisterType<IApiWithSessionHandlingHelper, ApiWithSessionHandlingHelper>(new ContainerControlledLifetimeManager());
			Container.RegisterType<INASCommunicationsManager, NASCommunicationsManager>();
			Container.RegisterType<IQNAPCloudManager, ZENRATECCloudManager>();

			Container.RegisterType<ITier2CommunicationManager, Tier2CommunicationManager>();

			Container.RegisterType<IQNAPPacketDataParser, ZENRATECPacketDataParser>();
			Container.RegisterType<IDiscoveryService, DiscoveryService>();

            // Configuring Automapper
            var mapperConfiguration = DRAVANIX.Client.Mapper.AutoMapperConfiguration.Instance;
		}

		protected override void ConfigureModuleCatalog()
		{
			ModuleCatalog catalog = (ModuleCatalog)ModuleCatalog;
			catalog.AddModule(typeof(DRAVANIXClientModule));	
		}
		protected override void InitializeModules()
		{
			base.InitializeModules();

			// Runs after base.InitializeModules, so the module's setup has finished before the
			// window becomes visible.
			App.Current.MainWindow.Show();
		}

		private void CopyDatabaseToUserFolderIfNotExists()
		{
			var databaseName = "zenratec_win.sqlite";
			var path = AppDomain.CurrentDomain.GetData("DataDirectory") + "\\" + databaseName;

			// Creates the per-user folder on first run; File.Copy below cannot create missing
			// directories.
			if (!Directory.Exists(AppDomain.CurrentDomain.GetData("DataDirectory").ToString()))
			{
				Directory.CreateDirectory(AppDomain.CurrentDomain.GetData("DataDirectory").ToString());
			}

			// Copies only when no user copy exists, so a database the user already has is never
			// overwritten by the bundled one.
			if (!File.Exists(path))
			{
				var dbSourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				dbSourcePath = Path.Combine(dbSourcePath, "Resources\\" + databaseName);

				File.Copy(dbSourcePath, path);
			}
		}
	}
}
