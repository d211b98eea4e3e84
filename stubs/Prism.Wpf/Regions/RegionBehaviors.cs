// Stand-in for the Prism.Regions region behaviors (Prism.Wpf): the behavior contract and base, the per-region
// behavior collection, the factory of default behaviors, and the behavior that keeps IActiveAware in step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Regions
{
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get => _region;
            set
            {
                if (IsAttached) throw new InvalidOperationException("The region of an attached behavior cannot be changed.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null) throw new InvalidOperationException("A behavior needs its region before it is attached.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        IRegionBehavior this[string key] { get; }

        void Add(string key, IRegionBehavior regionBehavior);

        bool ContainsKey(string key);
    }

    /// <summary>Behaviors are attached to the region as soon as they are added.</summary>
    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly Dictionary<string, IRegionBehavior> _behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region)
        {
            _region = region;
        }

        public IRegionBehavior this[string key] => _behaviors[key];

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (regionBehavior == null) throw new ArgumentNullException(nameof(regionBehavior));
            if (_behaviors.ContainsKey(key)) throw new ArgumentException($"The region already has a behavior with key {key}.", nameof(key));
            _behaviors.Add(key, regionBehavior);
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        bool ContainsKey(string behaviorKey);

        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>Behavior types by key; each region gets its own instance, made through the service locator.</summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly Dictionary<string, Type> _registeredBehaviors = new Dictionary<string, Type>();

        public RegionBehaviorFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            // A null key or type gets no ArgumentNullException of its own here as it does in
            // Prism: a null type fails IsAssignableFrom and then throws NullReferenceException at
            // behaviorType.Name.
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType.Name} is no IRegionBehavior.", nameof(behaviorType));
            if (!_registeredBehaviors.ContainsKey(behaviorKey)) _registeredBehaviors.Add(behaviorKey, behaviorType);
        }

        public bool ContainsKey(string behaviorKey) => _registeredBehaviors.ContainsKey(behaviorKey);

        /// <summary>
        /// An unregistered key throws KeyNotFoundException from the dictionary, whereas Prism's
        /// factory throws an ArgumentException for it.
        /// </summary>
        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)_serviceLocator.GetInstance(_registeredBehaviors[key]);

        public IEnumerator<string> GetEnumerator() => _registeredBehaviors.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Sets IActiveAware.IsActive on the region's items as they become active or inactive.</summary>
    public class RegionActiveAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ActiveAware";

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += OnActiveViewsChanged;
        }

        private static void OnActiveViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the items themselves are checked for IActiveAware; Prism also sets IsActive on
            // an item's DataContext when that view model is active-aware, which this stub never
            // does.
            if (e.NewItems != null) foreach (var item in e.NewItems.OfType<IActiveAware>()) item.IsActive = true;
            if (e.OldItems != null) foreach (var item in e.OldItems.OfType<IActiveAware>()) item.IsActive = false;
        }
    }
}
