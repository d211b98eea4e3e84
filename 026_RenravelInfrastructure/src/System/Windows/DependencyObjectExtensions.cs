/*
 * Extension methods for WPF dependency objects that find ancestors or descendants in the visual
 * tree by type or name, and that track value-changed handlers per owning view model.
 * AddValueChangedHandler attaches a handler through a DependencyPropertyDescriptor and records it
 * in a static dictionary. While the primary workspace region is initializing, it queues the
 * recording instead, and AssociateViewModelWithRegisteredValueChangedHandlers completes it later.
 * PurgeValueChangedHandlersForView detaches and forgets the handlers recorded for one view model.
 */
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows {
    public static class DependencyObjectExtensions {
        /// <summary>
        /// Deferred recordings, each waiting for the view model to file its handler under. Filled
        /// only while the primary workspace is initializing, and drained in FIFO order by
        /// AssociateViewModelWithRegisteredValueChangedHandlers.
        /// </summary>
        static readonly Queue<Action<IViewModel>> DependencyPropertyRegistrations;
        /// <summary>
        /// Each attached handler, keyed by (property, instance, view model), so that a purge can
        /// hand the exact delegate back to RemoveValueChanged. Assigning an existing key replaces
        /// the stored handler.
        /// </summary>
        static readonly Dictionary<Tuple<DependencyProperty, DependencyObject, IViewModel>, EventHandler> DependencyPropertyEvents;

        static DependencyObjectExtensions() {
            DependencyPropertyRegistrations = new Queue<Action<IViewModel>>();
            DependencyPropertyEvents = new Dictionary<Tuple<DependencyProperty, DependencyObject, IViewModel>, EventHandler>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddValueChangedHandler(this DependencyProperty dependencyProperty, DependencyObject instance, Action eventHandler) {
            try {
                // When FromProperty returns null, nothing is attached or recorded.
                var descriptor = DependencyPropertyDescriptor.FromProperty(dependencyProperty, dependencyProperty.OwnerType);
                if(descriptor != null) {
                    // The same delegate instance is both attached and stored, because
                    // RemoveValueChanged needs that instance to detach it.
                    EventHandler valueChangedHandler = (sender, eventArgs) => eventHandler();
                    // are we currently loading the home screen?
                    if(Renravel.Infrastructure.Navigation.RegionNavigationContentLoader.IsRegionInitializing(RegionNames.PrimaryWorkSpace)) {
                        // if yes then enqueue a callback to register the value change event once the home screen has loaded
                        DependencyPropertyRegistrations.Enqueue(viewModel => {
                            // This runs only when the queue is drained, so the key uses the view
                            // model passed to
                            // AssociateViewModelWithRegisteredValueChangedHandlers, not one found
                            // from the tree.
                            var key = new Tuple<DependencyProperty, DependencyObject, IViewModel>(dependencyProperty, instance, viewModel);
                            DependencyPropertyEvents[key] = valueChangedHandler;
                        });
                    } else {
                        // otherwise if home screen isn't loading, then   
                        IViewModel viewModel = null;
                        // Holds the nearest owning IView; its ViewModel is used when set.
                        var view = getViewModelForInstance(instance);
                        if(view != null) {
                            viewModel = view.ViewModel;
                        }
                        if(viewModel == null) {
                            // it is also possible that this instance is a view that doesn't have a view model yet because
                            // the services of the application haven't be initialized yet. in this scenario we'll just
                            // grab the current view model and assume it's the owner for now. if we hook these up correctly,
                            // the async process of loading services will eventually do this for us.  
                            viewModel = ServiceFactory.Current.Create<IRegionManager>().Regions[RegionNames.PrimaryWorkSpace].ActiveViews.OfType<IViewModel>().FirstOrDefault();
                        }
                        // viewModel is still null here when no active view in the primary
                        // workspace is an IViewModel, and the entry is then recorded with a null
                        // owner.
                        var key = new Tuple<DependencyProperty, DependencyObject, IViewModel>(dependencyProperty, instance, viewModel);
                        DependencyPropertyEvents[key] = valueChangedHandler;
                    }
                    // The handler is attached in both branches, so in the deferred case it is
                    // already live before it is recorded.
                    descriptor.AddValueChanged(instance, valueChangedHandler);
                }
            } catch(Exception ex) {
                ExceptionLogger.LogException(ex, "adding a value changed handler to a dependency property");
                // Logs, then rethrows with throw; so the original stack trace is kept; the other
                // methods do the same.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement FindParentOfType<TElement>(this DependencyObject child) where TElement : class {
            try {
                // The start element counts: if child already is a TElement, it is returned. The
                // result is null when the walk passes the root without a match.
                while(child != null && !(child is TElement)) {
                    child = VisualTreeHelper.GetParent(child);
                }
                return child as TElement;
            } catch(Exception ex) {
                string typeName = ExceptionLogger.Try(() => typeof(TElement).Name);
                ExceptionLogger.LogException(ex, "finding parent of type [{0}]", typeName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement FindParentWithName<TElement>(this DependencyObject child, string name) where TElement : FrameworkElement {
            try {
                // Same walk as FindParentOfType, but it stops only at a TElement whose Name equals
                // name by ordinal, case-sensitive comparison.
                while(child != null && (!(child is TElement) || ((TElement)child).Name != name)) {
                    child = VisualTreeHelper.GetParent(child);
                }
                return child as TElement;
            } catch(Exception ex) {
                string typeName = ExceptionLogger.Try(() => typeof(TElement).Name);
                ExceptionLogger.LogException(ex, "finding parent of type [{0}]", typeName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TChild FindChildByName<TChild>(this DependencyObject parent, string childName) where TChild : DependencyObject {
            try {
                if(parent == null) {
                    return null;
                }
                TChild foundChild = null;
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                // The search is depth-first in child index order and never considers parent
                // itself. Example: a Grid holds a Border (containing TextBox "a") and then TextBox
                // "b". FindChildByName<TextBox>("b") searches the Border's subtree, rejects "a"
                // and then matches "b".
                for(int i = 0; i < childrenCount; i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    // An element that is not TChild is searched depth-first. An element that is
                    // TChild but has the wrong name is also searched below, so a matching
                    // descendant under a same-typed element is found.
                    if(!(child is TChild)) {
                        foundChild = FindChildByName<TChild>(child, childName);
                        if(foundChild != null) break;
                    } else if(!string.IsNullOrEmpty(childName)) {
                        var frameworkElement = child as FrameworkElement;
                        if(frameworkElement != null && frameworkElement.Name == childName) {
                            foundChild = (TChild)child;
                            break;
                        }
                        foundChild = FindChildByName<TChild>(child, childName);
                        if(foundChild != null) break;
                    } else {
                        // With a null or empty name, the first TChild met in this order is
                        // returned.
                        foundChild = (TChild)child;
                        break;
                    }
                }
                return foundChild;
            } catch(Exception ex) {
                ExceptionLogger.LogException(ex, "finding child by name [{0}]", childName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TChild FindChildOfType<TChild>(this DependencyObject parent) where TChild : DependencyObject {
            try {
                if(parent == null) {
                    return null;
                }

                for(int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    //is this the child that you are trying to find
                    TChild childOfT = child as TChild ?? child.FindChildOfType<TChild>();
                    if(childOfT != null) {
                        return childOfT;
                    }
                }
                return null;
            } catch(Exception ex) {
                ExceptionLogger.LogException(ex, "finding a child of type " + typeof(TChild).Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TChild> FindChildrenOfType<TChild>(this DependencyObject parent) where TChild : DependencyObject {
            // This is an iterator, so nothing runs until it is enumerated. Exceptions surface in
            // the caller's loop and are not logged here.
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for(var i = 0; i < childrenCount; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);
                if(child is TChild) {
                    yield return (TChild)child;
                }
                // Descendants of a match are searched as well, so nested matches follow their
                // ancestor in pre-order.
                foreach(var grandChild in child.FindChildrenOfType<TChild>()) {
                    yield return grandChild;
                }
            }

            // Items of an ItemsControl that are DependencyObjects are walked as well. Nothing is
            // de-duplicated, so an element reached by both walks is yielded by each.
            var itemsControl = parent as ItemsControl;
            if(itemsControl != null) {
                foreach(var item in itemsControl.Items.OfType<DependencyObject>()) {
                    var child = item as TChild;
                    if(child != null) {
                        yield return child;
                        foreach(var grandChild in child.FindChildrenOfType<TChild>()) {
                            yield return grandChild;
                        }
                    } else {
                        foreach(var grandChild in item.FindChildrenOfType<TChild>()) {
                            yield return grandChild;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest IView at or above instance. Failing that, it returns the IView above
        /// the combo box that owns the enclosing ComboBoxItem, or null.
        /// </summary>
        static IView getViewModelForInstance(DependencyObject instance) {
            var viewModel = instance.FindParentOfType<IView>();
            if(viewModel == null) {
                // it is possible that this instance is a dependency control in the context of a combo box, which are
                // initialized before their containers. thus we should double-check the association by querying the
                // combobox:
                var comboBoxItem = instance.FindParentOfType<ComboBoxItem>();
                if(comboBoxItem != null) {
                    var parent = ItemsControl.ItemsControlFromItemContainer(comboBoxItem);
                    if(parent != null) {
                        viewModel = parent.FindParentOfType<IView>();
                    }
                }
            }
            return viewModel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PurgeValueChangedHandlersForView(IViewModel view) {
            try {
                // Keys are collected first and removed after the loop, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                var removeTheseEvents = new List<Tuple<DependencyProperty, DependencyObject, IViewModel>>();
                // == on interface types compares references, so only entries recorded under this
                // exact instance match.
                foreach(var entry in DependencyPropertyEvents.Where(x => x.Key.Item3 == view)) {
                    var property = entry.Key.Item1;
                    var instance = entry.Key.Item2;
                    // Entries recorded with a null view model are never detached or removed here,
                    // even when view is null.
                    if(entry.Key.Item3 != null) {
                        var descriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);
                        descriptor.RemoveValueChanged(instance, entry.Value);
                        removeTheseEvents.Add(entry.Key);
                    }
                }
                foreach(var remove in removeTheseEvents) {
                    DependencyPropertyEvents.Remove(remove);
                }
            } catch(Exception ex) {
                ExceptionLogger.LogException(ex, "purging orphaned value changed handlers");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AssociateViewModelWithRegisteredValueChangedHandlers(IViewModel viewModel) {
            try {
                // Each deferred handler is filed under viewModel. If a callback throws, it has
                // already been dequeued, and the callbacks after it stay queued.
                while(DependencyPropertyRegistrations.Count > 0) {
                    var registration = DependencyPropertyRegistrations.Dequeue();
                    registration(viewModel);
                }
            } catch(Exception exception) {
                ExceptionLogger.LogException(exception, "purging orphaned value changed handlers");
                throw;
            }
        }
    }
}
