// Stand-in for Prism 6's UnityBootstrapper (Prism is not served here): module catalog, container
// with the event aggregator, region manager and service locator, shell, then the modules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        public IModuleCatalog ModuleCatalog { get; protected set; }

        public DependencyObject Shell { get; protected set; }

        public void Run()
        {
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            ConfigureServiceLocator();
            Shell = CreateShell();
            // Unlike Prism, no logger or region adapter mappings are set up, and the shell is not
            // given the region manager before InitializeShell.
            if (Shell != null)
                InitializeShell();
            InitializeModules();
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IServiceLocator>(new UnityServiceLocatorAdapter(Container));
        }

        protected virtual void ConfigureServiceLocator()
        {
            IServiceLocator locator = Container.Resolve<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            // Modules are resolved and initialized straight from the catalog in the order it
            // yields them, with no module manager, so dependencies and on-demand modules are not
            // handled as in Prism.
            foreach (Type moduleType in ModuleCatalog.Modules)
            {
                ((IModule)Container.Resolve(moduleType)).Initialize();
            }
        }
    }

    /// <summary>Lets CommonServiceLocator resolve from the Unity container.</summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.ResolveAll(serviceType).ToList();
        }
    }
}
