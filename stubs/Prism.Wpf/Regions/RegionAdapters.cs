// Stand-in for the Prism.Regions region adapters (Prism.Wpf): the adapter contract and base, the type-to-adapter
// mappings, and the ContentControl adapter that shows a region's active item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        protected IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            var region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        /// <summary>
        /// A target that is not a T fails this cast with InvalidCastException, whereas Prism's base
        /// class reports a target of the wrong type with an InvalidOperationException.
        /// </summary>
        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) => Initialize((T)regionTarget, regionName);

        /// <summary>Adds every behavior the factory knows that the region doesn't hold yet; host-aware ones get the target.</summary>
        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null) return;
            foreach (var key in RegionBehaviorFactory)
            {
                if (region.Behaviors.ContainsKey(key)) continue;
                var behavior = RegionBehaviorFactory.CreateFromKey(key);
                if (behavior is IHostAwareRegionBehavior hostAware) hostAware.HostControl = regionTarget as DependencyObject;
                region.Behaviors.Add(key, behavior);
            }
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null) throw new ArgumentNullException(nameof(controlType));
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            if (_mappings.ContainsKey(controlType))
                throw new InvalidOperationException($"A region adapter is already registered for {controlType.Name}.");
            _mappings.Add(controlType, adapter);
        }

        /// <summary>The adapter of the type or of its nearest base type.</summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out var adapter)) return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is registered for {controlType.Name}.");
        }
    }

    /// <summary>Shows the first active item of the region as the control's content.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            // Prism rejects a ContentControl whose Content is set or bound and does not look at
            // ContentTemplate; this stub instead rejects a set ContentTemplate and lets a binding
            // on Content through.
            if (regionTarget.Content != null || regionTarget.ContentTemplate != null)
                throw new InvalidOperationException("A ContentControl that hosts a region must have no content of its own.");
            region.ActiveViews.CollectionChanged += (sender, args) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            // An item added to an empty region becomes its active item.
            region.Views.CollectionChanged += (sender, args) =>
            {
                if (args.NewItems != null && !region.ActiveViews.Any()) region.Activate(args.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }
}
