// Stand-in for Prism.Regions.RegionManager (Prism.Wpf): the region manager, its region collection, and the attached
// RegionName / RegionManager properties that create a region on an element and register it with the nearest manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using CommonServiceLocator;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager CreateRegionManager();
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        void Add(string regionName, IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionTargetChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(OnRegionTargetChanged));

        /// <summary>The region made for an element by its adapter, kept until a manager is found for it.</summary>
        private static readonly DependencyProperty ObservableRegionProperty = DependencyProperty.RegisterAttached(
            "ObservableRegion", typeof(IRegion), typeof(RegionManager), new PropertyMetadata(null));

        /// <summary>Elements whose region still waits for a manager; tried again on Loaded and on UpdateRegions.</summary>
        private static readonly List<WeakReference> PendingTargets = new List<WeakReference>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public IRegionManager CreateRegionManager() => new RegionManager();

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        /// <summary>Registers every region still waiting for a manager that can now be found.</summary>
        public static void UpdateRegions()
        {
            foreach (var reference in PendingTargets.ToList())
            {
                if (reference.Target is DependencyObject target) TryRegisterRegion(target);
                else PendingTargets.Remove(reference);
            }
        }

        private static void OnRegionTargetChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (DesignerProperties.GetIsInDesignMode(target) || GetRegionName(target) == null) return;

            // Prism retries a region that waits for its manager through a per-element behavior
            // that listens to Loaded and to the manager's UpdatingRegions event; this stub does
            // the retry with a static list of weak references and its own Loaded handler instead.
            if (!PendingTargets.Any(reference => reference.Target == target))
            {
                PendingTargets.Add(new WeakReference(target));
                if (target is FrameworkElement element) element.Loaded += OnTargetLoaded;
            }
            TryRegisterRegion(target);
        }

        private static void OnTargetLoaded(object sender, RoutedEventArgs e) => TryRegisterRegion((DependencyObject)sender);

        private static void TryRegisterRegion(DependencyObject target)
        {
            var regionName = GetRegionName(target);
            var region = (IRegion)target.GetValue(ObservableRegionProperty);
            if (region == null)
            {
                // The adapters come from the container, so nothing is made before the service locator is set.
                if (!ServiceLocator.IsLocationProviderSet) return;
                var adapter = ServiceLocator.Current.GetInstance<RegionAdapterMappings>().GetMapping(target.GetType());
                region = adapter.Initialize(target, regionName);
                target.SetValue(ObservableRegionProperty, region);
            }

            var regionManager = FindRegionManager(target);
            if (regionManager == null) return;

            if (!regionManager.Regions.ContainsRegionWithName(regionName)) regionManager.Regions.Add(region);
            PendingTargets.RemoveAll(reference => reference.Target == target || !reference.IsAlive);
            if (target is FrameworkElement element) element.Loaded -= OnTargetLoaded;
        }

        /// <summary>The manager set on the element or on the nearest element above it.</summary>
        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (var current = target; current != null; current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null))
            {
                var regionManager = GetRegionManager(current);
                if (regionManager != null) return regionManager;
            }
            return null;
        }

        /// <summary>
        /// The indexer, ContainsRegionWithName and enumeration read only the regions already added.
        /// Prism's collection calls UpdateRegions before these lookups, so a region still waiting
        /// for its manager is found there but stays missing here until Loaded or an explicit
        /// UpdateRegions call registers it.
        /// </summary>
        private class RegionCollection : IRegionCollection
        {
            private readonly IRegionManager _regionManager;
            private readonly List<IRegion> _regions = new List<IRegion>();

            public RegionCollection(IRegionManager regionManager)
            {
                _regionManager = regionManager;
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public IRegion this[string regionName]
                => _regions.FirstOrDefault(region => region.Name == regionName)
                   ?? throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("A region needs a name to be added to a region manager.");
                if (ContainsRegionWithName(region.Name)) throw new ArgumentException($"A region named {region.Name} is already registered.");
                _regions.Add(region);
                region.RegionManager = _regionManager;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region, _regions.Count - 1));
            }

            public void Add(string regionName, IRegion region)
            {
                if (region.Name != null && region.Name != regionName)
                    throw new ArgumentException($"The region is named {region.Name}, not {regionName}.");
                region.Name = regionName;
                Add(region);
            }

            public bool Remove(string regionName)
            {
                var region = _regions.FirstOrDefault(item => item.Name == regionName);
                if (region == null) return false;
                var index = _regions.IndexOf(region);
                _regions.RemoveAt(index);
                region.RegionManager = null;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region, index));
                return true;
            }

            public bool ContainsRegionWithName(string regionName) => _regions.Any(region => region.Name == regionName);

            public IEnumerator<IRegion> GetEnumerator() => _regions.ToList().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
