// Stand-in for Prism.Regions (Prism.Wpf): the region, its item metadata and its live view collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary>
    /// A Region keeps its items as ItemMetadata entries in an observable list. Views and
    /// ActiveViews are filtered ViewsCollection objects that update themselves whenever that list
    /// changes or an item's IsActive flag changes.
    /// </summary>
    public interface IRegion : INavigateAsync, INotifyPropertyChanged
    {
        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        object Context { get; set; }

        string Name { get; set; }

        IRegionManager RegionManager { get; set; }

        IRegionBehaviorCollection Behaviors { get; }

        IRegionNavigationService NavigationService { get; set; }

        IRegionManager Add(object view);

        IRegionManager Add(object view, string viewName);

        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary>Holds one item of a region and whether it is active.</summary>
    public class ItemMetadata
    {
        private bool _isActive;

        public ItemMetadata(object item)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
        }

        public object Item { get; }

        public string Name { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                MetadataChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler MetadataChanged;
    }

    /// <summary>The items of the metadata list that pass a filter, kept up to date with Add and Remove notifications.</summary>
    public class ViewsCollection : IViewsCollection
    {
        /// <summary>
        /// Items keep the order in which they passed the filter, so an item that passes again is
        /// added at the end. Prism's ViewsCollection can sort by a comparison, which its Region
        /// sets to a ViewSortHint ordering, and this collection does no sorting.
        /// </summary>
        private readonly ObservableCollection<ItemMetadata> _source;
        private readonly Predicate<ItemMetadata> _filter;
        private readonly List<object> _items = new List<object>();

        public ViewsCollection(ObservableCollection<ItemMetadata> source, Predicate<ItemMetadata> filter)
        {
            _source = source;
            _filter = filter;
            _source.CollectionChanged += OnSourceChanged;
            foreach (var metadata in _source) metadata.MetadataChanged += OnMetadataChanged;
            Refresh();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool Contains(object value) => _items.Contains(value);

        public IEnumerator<object> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (ItemMetadata metadata in e.OldItems) metadata.MetadataChanged -= OnMetadataChanged;
            if (e.NewItems != null) foreach (ItemMetadata metadata in e.NewItems) metadata.MetadataChanged += OnMetadataChanged;
            Refresh();
        }

        private void OnMetadataChanged(object sender, EventArgs e) => Refresh();

        private void Refresh()
        {
            var current = _source.Where(metadata => _filter(metadata)).Select(metadata => metadata.Item).ToList();
            foreach (var item in _items.Where(item => !current.Contains(item)).ToList())
            {
                var index = _items.IndexOf(item);
                _items.RemoveAt(index);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
            foreach (var item in current.Where(item => !_items.Contains(item)).ToList())
            {
                _items.Add(item);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _items.Count - 1));
            }
        }
    }

    /// <summary>A region that allows any number of active items.</summary>
    public class Region : IRegion
    {
        private object _context;
        private string _name;
        private IRegionManager _regionManager;
        private IRegionNavigationService _navigationService;
        private IViewsCollection _views;
        private IViewsCollection _activeViews;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IRegionBehaviorCollection Behaviors { get; }

        public virtual IViewsCollection Views => _views ?? (_views = new ViewsCollection(ItemMetadataCollection, metadata => true));

        public virtual IViewsCollection ActiveViews => _activeViews ?? (_activeViews = new ViewsCollection(ItemMetadataCollection, metadata => metadata.IsActive));

        public object Context
        {
            get => _context;
            set
            {
                if (_context == value) return;
                _context = value;
                OnPropertyChanged(nameof(Context));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != null && _name != value)
                    throw new InvalidOperationException($"The region name cannot be changed once set (it is {_name}).");
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public IRegionManager RegionManager
        {
            get => _regionManager;
            set
            {
                if (_regionManager == value) return;
                _regionManager = value;
                OnPropertyChanged(nameof(RegionManager));
            }
        }

        /// <summary>Made on first use from the service locator, so each region gets its own navigation service and journal.</summary>
        public IRegionNavigationService NavigationService
        {
            get
            {
                if (_navigationService == null)
                {
                    _navigationService = ServiceLocator.Current.GetInstance<IRegionNavigationService>();
                    _navigationService.Region = this;
                }
                return _navigationService;
            }
            set => _navigationService = value;
        }

        protected virtual ObservableCollection<ItemMetadata> ItemMetadataCollection { get; } = new ObservableCollection<ItemMetadata>();

        public IRegionManager Add(object view) => Add(view, null, false);

        public IRegionManager Add(object view, string viewName) => Add(view, viewName, false);

        public virtual IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            var manager = createRegionManagerScope ? RegionManager.CreateRegionManager() : RegionManager;
            if (ItemMetadataCollection.Any(metadata => metadata.Item == view))
                throw new InvalidOperationException("The view is already in the region.");
            if (viewName != null && ItemMetadataCollection.Any(metadata => metadata.Name == viewName))
                throw new InvalidOperationException($"The region already holds a view named {viewName}.");
            if (createRegionManagerScope && view is DependencyObject dependencyObject)
                Regions.RegionManager.SetRegionManager(dependencyObject, manager);
            ItemMetadataCollection.Add(new ItemMetadata(view) { Name = viewName });
            return manager;
        }

        /// <summary>
        /// Unlike Prism's Region.Remove, this leaves in place any RegionManager attached to a
        /// removed DependencyObject view, where Prism clears it when it is this region's manager.
        /// </summary>
        public virtual void Remove(object view)
        {
            var metadata = GetItemMetadataOrThrow(view);
            ItemMetadataCollection.Remove(metadata);
        }

        public virtual void Activate(object view) => GetItemMetadataOrThrow(view).IsActive = true;

        public virtual void Deactivate(object view) => GetItemMetadataOrThrow(view).IsActive = false;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            NavigationService.RequestNavigate(target, navigationCallback);
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private ItemMetadata GetItemMetadataOrThrow(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            return ItemMetadataCollection.FirstOrDefault(metadata => metadata.Item == view)
                ?? throw new ArgumentException("The view is not in the region.", nameof(view));
        }
    }

    /// <summary>A region that allows one active item at a time.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            var currentActiveView = ActiveViews.FirstOrDefault();
            if (currentActiveView != null && currentActiveView != view && Views.Contains(currentActiveView))
                Deactivate(currentActiveView);
            base.Activate(view);
        }
    }
}
