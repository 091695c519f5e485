// Stand-in for Prism 6's RegionManager (Prism is not served here): the RegionName attached property
// makes a ContentControl a region of the manager the container holds; RequestNavigate navigates it.
using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RequestNavigate(string regionName, Uri source);

        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        private readonly RegionCollection regions = new RegionCollection();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            string name = e.NewValue as string;
            // Only a ContentControl becomes a region here, registered at once with the container's
            // manager; Prism also adapts ItemsControl and Selector and finds the manager through
            // the element tree.
            if (host == null || string.IsNullOrEmpty(name) || !ServiceLocator.IsLocationProviderSet) return;
            IRegionManager manager = ServiceLocator.Current.GetInstance<IRegionManager>();
            manager.Regions.Add(new Region(name, host));
        }

        public IRegionCollection Regions { get { return regions; } }

        public void RequestNavigate(string regionName, Uri source)
        {
            RequestNavigate(regionName, source, null, null);
        }

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(regionName, source, navigationCallback, null);
        }

        public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, source, null, navigationParameters);
        }

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null, null);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null, navigationParameters);
        }

        public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            // An unknown region name throws a KeyNotFoundException here, where Prism passes the
            // callback an unsuccessful result.
            regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
        }
    }
}
