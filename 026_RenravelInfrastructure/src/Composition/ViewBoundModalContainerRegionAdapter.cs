/*
 * Connects a Prism region to a ViewBoundModalContainerControl and makes it a
 * TransitioningSingleActiveRegion, whose items are view models. Every change to the active views
 * pushes the first active view model's view into the control. Each view model removed from the
 * region has its view taken out of the control and is then disposed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Renravel.Common;
using Prism.Regions;

namespace Renravel.Infrastructure.Composition
{
    public class ViewBoundModalContainerRegionAdapter : RegionAdapterBase<ViewBoundModalContainerControl>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewBoundModalContainerRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Adapt(IRegion region, ViewBoundModalContainerControl regionTarget)
        {
            region.ActiveViews.CollectionChanged += (sender, args) =>
            {
                // Fires for every change, including deactivation. An empty active set yields null
                // and adds nothing, and a view already shown is moved to the top rather than
                // duplicated.
                var viewModel = region.ActiveViews.FirstOrDefault() as IViewModel;

                if (viewModel != null)
                {
                    regionTarget.AddView(viewModel.View);
                }
            };

            region.Views.CollectionChanged +=
                delegate(object sender, NotifyCollectionChangedEventArgs eventArgs)
                {
                    if (eventArgs.Action == NotifyCollectionChangedAction.Remove)
                    {
                        // The foreach cast throws if a removed item is not an IViewModel.
                        foreach (IViewModel viewModelToRemove in eventArgs.OldItems)
                        {
                            regionTarget.RemoveView(viewModelToRemove.View);

                            // Disposal runs straight after RemoveView returns, while an animated
                            // removal is still fading out.
                            viewModelToRemove.Dispose();
                        }
                    }
                };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IRegion CreateRegion()
        {
            return new TransitioningSingleActiveRegion();
        }
    }
}
