// Stand-in for Prism 6's regions (Prism is not served here): a region keeps its views, shows the
// active one in the control it is attached to, and navigates by view name through the container.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary>
    /// Unlike Prism, navigation here does not ask active views through IConfirmNavigationRequest
    /// before leaving them, and it keeps no navigation journal.
    /// </summary>
    public interface IRegion
    {
        string Name { get; }

        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        bool ContainsRegionWithName(string regionName);

        void Add(IRegion region);

        bool Remove(string regionName);
    }

    public class Region : IRegion
    {
        private readonly List<object> views = new List<object>();
        private readonly List<object> activeViews = new List<object>();
        private readonly ContentControl host;

        public Region(string name, ContentControl host)
        {
            Name = name;
            this.host = host;
        }

        public string Name { get; private set; }

        public IEnumerable<object> Views { get { return new ReadOnlyCollection<object>(views); } }

        public IEnumerable<object> ActiveViews { get { return new ReadOnlyCollection<object>(activeViews); } }

        public void Add(object view)
        {
            // Adding a view the region already holds does nothing here, where Prism's Region
            // throws an InvalidOperationException.
            if (!views.Contains(view)) views.Add(view);
        }

        public void Remove(object view)
        {
            Deactivate(view);
            views.Remove(view);
        }

        /// <summary>A content control shows one view at a time, so activating one deactivates the rest.</summary>
        public void Activate(object view)
        {
            // Activating a view the region does not hold adds it here, where Prism's
            // Region.Activate throws an ArgumentException, as its Remove does for an unknown view.
            Add(view);
            activeViews.Clear();
            activeViews.Add(view);
            if (host != null) host.Content = view;
        }

        public void Deactivate(object view)
        {
            if (activeViews.Remove(view) && host != null && ReferenceEquals(host.Content, view))
                host.Content = null;
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(this, target, navigationParameters);
            try
            {
                string viewName = NavigationContext.GetTarget(target);
                object view = views.FirstOrDefault(v => IsCandidate(v, viewName) && IsNavigationTarget(v, context));
                if (view == null)
                    view = ServiceLocator.Current.GetInstance<object>(viewName);

                foreach (object active in activeViews.ToList())
                {
                    if (ReferenceEquals(active, view)) continue;
                    ForNavigationAware(active, n => n.OnNavigatedFrom(context));
                    Deactivate(active);
                    // Views whose KeepAlive is false leave the region only when navigated away
                    // from here; in Prism its region member lifetime behavior removes them on any
                    // deactivation.
                    if (!KeepAlive(active)) views.Remove(active);
                }

                Activate(view);
                ForNavigationAware(view, n => n.OnNavigatedTo(context));
                navigationCallback?.Invoke(new NavigationResult(context, true));
            }
            catch (Exception e)
            {
                if (navigationCallback == null) throw;
                navigationCallback(new NavigationResult(context, e));
            }
        }

        private static bool IsCandidate(object view, string viewName)
        {
            return view.GetType().Name == viewName || view.GetType().FullName == viewName;
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            bool result = true;
            ForNavigationAware(view, n => result &= n.IsNavigationTarget(context));
            return result;
        }

        private static bool KeepAlive(object view)
        {
            bool keepAlive = true;
            var lifetime = view as IRegionMemberLifetime;
            if (lifetime != null) keepAlive &= lifetime.KeepAlive;
            lifetime = (view as FrameworkElement)?.DataContext as IRegionMemberLifetime;
            if (lifetime != null) keepAlive &= lifetime.KeepAlive;
            return keepAlive;
        }

        private static void ForNavigationAware(object view, Action<INavigationAware> action)
        {
            var aware = view as INavigationAware;
            if (aware != null) action(aware);
            var dataContextAware = (view as FrameworkElement)?.DataContext as INavigationAware;
            if (dataContextAware != null && !ReferenceEquals(dataContextAware, aware)) action(dataContextAware);
        }
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                if (!regions.TryGetValue(regionName, out region))
                    throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                return region;
            }
        }

        public bool ContainsRegionWithName(string regionName)
        {
            return regions.ContainsKey(regionName);
        }

        public void Add(IRegion region)
        {
            // A second region with the same name replaces the first here, where Prism's region
            // collection throws an ArgumentException.
            regions[region.Name] = region;
        }

        public bool Remove(string regionName)
        {
            return regions.Remove(regionName);
        }

        public IEnumerator<IRegion> GetEnumerator()
        {
            return regions.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
