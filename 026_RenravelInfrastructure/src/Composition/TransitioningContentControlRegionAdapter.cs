/*
 * Makes a region hosted by a TransitioningContentControl display the view of its active view
 * model. Prism calls CreateRegion to build the region and then Adapt to link it to the control.
 * After that, each change to the active views replaces the control's content.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Prism.Regions;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Adapts a TransitioningContentControl to a region of view models: the control shows the view of the active one.
    /// </summary>
    public class TransitioningContentControlRegionAdapter : RegionAdapterBase<TransitioningContentControl>
    {
        /// <summary>
        /// Needs the behavior factory so that RegionAdapterBase can attach the standard region
        /// behaviors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TransitioningContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Adapt(IRegion region, TransitioningContentControl regionTarget)
        {
            // The content is set only when ActiveViews changes, so the control shows nothing until
            // the first activation. A first active item that is not an IViewModel, or having no
            // active item, sets the content to null.
            region.ActiveViews.CollectionChanged += (sender, args) =>
                regionTarget.Content = (region.ActiveViews.FirstOrDefault() as IViewModel)?.View;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IRegion CreateRegion()
        {
            // The region returned here is the one that Adapt later receives.
            return new TransitioningSingleActiveRegion();
        }
    }
}
