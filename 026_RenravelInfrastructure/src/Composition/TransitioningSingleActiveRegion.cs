/*
 * Switches the single active view of a Prism region and gives both the outgoing and incoming view
 * a bitmap cache. Activate first flags the new view's metadata active, then caches and deactivates
 * a different previously active view, and last caches the new view. It hands activation to the
 * base class only when the view is registered in the region.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Renravel.Common;
using Prism.Regions;

namespace Renravel.Infrastructure.Composition
{
    public class TransitioningSingleActiveRegion : SingleActiveRegion
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Activate(object view)
        {
            try
            {
                var currentlyActiveView = ActiveViews.FirstOrDefault();

                var metadata = ItemMetadataCollection.FirstOrDefault(data => data.Item == view);

                if (metadata != null)
                {
                    metadata.IsActive = true;
                }

                if (currentlyActiveView != null && currentlyActiveView != view)
                {
                    ApplyViewCaching(currentlyActiveView);

                    Deactivate(currentlyActiveView);
                }

                ApplyViewCaching(view);

                // A view not in Views still gets its metadata flagged and its cache applied, but
                // the base activation is skipped.
                if (Views.Contains(view))
                {
                    base.Activate(view);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "activating the view [{0}]", view);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyViewCaching(object viewToCache)
        {
            // Region items are view models, not views. The cast throws for any item that is not an
            // IViewModel whose View is a UIElement.
            var fe = (UIElement)((IViewModel) viewToCache).View;

            if (fe.CacheMode == null)
            {
                fe.CacheMode = new BitmapCache();
            }
        }
    }
}
