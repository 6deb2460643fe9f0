// Stand-in for Prism 6 (not served here): RegionManager, its RegionName attached property and the view registry.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Unity;

namespace Prism.Regions
{
    /// <summary>
    /// Keeps the regions, navigates them and adds registered views to them. Setting the attached
    /// property <c>RegionManager.RegionName</c> on a ContentControl or an ItemsControl creates a region
    /// of that name in <see cref="Default"/> (a later control with the same name replaces the region).
    /// Views are resolved from the container: by type for registered views, and by name
    /// (<c>RegisterType&lt;object, TView&gt;("name")</c>) for navigation.
    /// </summary>
    public class RegionManager : IRegionManager, IRegionViewRegistry
    {
        /// <summary>
        /// The attached property naming the region a ContentControl or an ItemsControl hosts.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly IUnityContainer _container;
        private readonly RegionCollection _regions = new RegionCollection();
        private readonly List<KeyValuePair<string, Type>> _registeredViews = new List<KeyValuePair<string, Type>>();

        /// <summary>
        /// A region manager resolving views from <paramref name="container"/>.
        /// </summary>
        public RegionManager(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <summary>
        /// The region manager regions declared in XAML register with; set by the bootstrapper.
        /// </summary>
        public static RegionManager Default { get; set; }

        /// <inheritdoc />
        public IRegionCollection Regions => _regions;

        /// <summary>
        /// Sets the region name of a ContentControl or an ItemsControl.
        /// </summary>
        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        /// <summary>
        /// The region name of a control.
        /// </summary>
        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        /// <inheritdoc />
        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(regionName, source, navigationCallback, null);
        }

        /// <inheritdoc />
        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (!_regions.ContainsRegionWithName(regionName))
            {
                var error = new InvalidOperationException($"There is no region named '{regionName}'.");
                navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null, source, navigationParameters), error));
                return;
            }

            _regions[regionName].NavigationService.RequestNavigate(source, navigationCallback, navigationParameters);
        }

        /// <inheritdoc />
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (viewType == null)
            {
                throw new ArgumentNullException(nameof(viewType));
            }

            _registeredViews.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (_regions.ContainsRegionWithName(regionName))
            {
                _regions[regionName].Add(_container.Resolve(viewType));
            }

            return this;
        }

        void IRegionViewRegistry.RegisterViewWithRegion(string regionName, Type viewType)
        {
            RegisterViewWithRegion(regionName, viewType);
        }

        internal object ResolveNavigationTarget(string name)
        {
            if (!_container.IsRegistered(typeof(object), name))
            {
                throw new InvalidOperationException($"No view is registered under the name '{name}'.");
            }

            return _container.Resolve<object>(name);
        }

        private void AddRegion(Region region)
        {
            _regions.Set(region);
            foreach (var registration in _registeredViews.Where(r => r.Key == region.Name).ToList())
            {
                region.Add(_container.Resolve(registration.Value));
            }
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var regionName = e.NewValue as string;
            if (string.IsNullOrEmpty(regionName) || DesignerProperties.GetIsInDesignMode(target))
            {
                return;
            }

            var regionManager = Default
                ?? throw new InvalidOperationException($"Region '{regionName}': RegionManager.Default is not set; run the bootstrapper first.");
            regionManager.AddRegion(new Region(regionName, target, regionManager));
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get
                {
                    if (regionName == null || !_regions.TryGetValue(regionName, out var region))
                    {
                        throw new KeyNotFoundException($"There is no region named '{regionName}'.");
                    }

                    return region;
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return regionName != null && _regions.ContainsKey(regionName);
            }

            public void Set(IRegion region)
            {
                _regions[region.Name] = region;
            }
        }
    }
}
