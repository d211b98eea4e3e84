/*
 * Gives user-control views a DataContext that doubles as their view model. Outside the designer,
 * the constructor turns on layout rounding and pixel snapping and hooks a one-time Loaded handler
 * that calls OnViewLoaded and then the view model's RaiseViewLoaded. When the view model is ready,
 * a view in the primary work space region has its content wrapped in a grid beside a
 * ViewBoundModalContainerControl registered as the view-bound modal region; InitializeView runs
 * afterwards in every case. Dispose removes that region name from the view model's region manager.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common;
using Prism.Regions;

namespace Renravel.Infrastructure.Composition
{
    public class ViewUserControlBase : UserControl, IView, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The getter returns null for a null DataContext and throws for any other value that is
        /// not an IViewModel.
        /// </summary>
        IViewModel IView.ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (IViewModel)DataContext; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { DataContext = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewUserControlBase()
        {
            // In the designer the constructor stops here, so no Loaded handler is attached.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            Loaded += HandleViewUserControlLoadedEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Dispose()
        {
            try
            {
                var viewModel = ((IView)this).ViewModel;

                if (viewModel?.RegionManager != null)
                {
                    // It must match the name given when the region was registered or nothing is
                    // removed.
                    viewModel.RegionManager.Regions.Remove(RegionNames.ViewBoundModalWindow);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "disposing of view [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void InitializeView()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnViewModelReady()
        {
            try
            {
                var viewModel = ((IView)this).ViewModel;

                // We wrap our views in a container that allows us to
                // add views inside a modal blur over this specific view
                // but only if it's the main container
                if (viewModel?.Region != null && viewModel.Region.Name == RegionNames.PrimaryWorkSpace)
                {
                    // Wrapping happens once: if Content is already the named grid, a repeated
                    // ready call only runs InitializeView.
                    var currentContent = Content as Grid;

                    if (currentContent == null || currentContent.Name !=  "ViewModalContainer")
                    {
                        // Detaches the current content as a logical child, so it can be added to
                        // the new grid while Content still refers to it.
                        RemoveLogicalChild(Content);

                        var parent = new Grid
                        {
                            Name = "ViewModalContainer"
                        };

                        // The original content goes in at index 0, which is where
                        // ViewBoundModalContainerControl.AddView looks for the grid to blur. The
                        // modal control is added after it and so renders above.
                        parent.Children.Add((UIElement)Content);

                        var viewModalWindow = new ViewBoundModalContainerControl();

                        // Prism attached properties: the name must match the one Dispose removes,
                        // and the manager comes from the view model.
                        RegionManager.SetRegionName(viewModalWindow, RegionNames.ViewBoundModalWindow);
                        RegionManager.SetRegionManager(viewModalWindow, viewModel.RegionManager);

                        parent.Children.Add(viewModalWindow);

                        Content = parent;

                        AddLogicalChild(parent);
                    }
                }

                InitializeView();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "handling view model ready event");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnViewLoaded()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for the named property; without a name, for the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property the expression reads, e.g. () => ViewModel.
        /// </summary>
        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // A conversion in the lambda, such as a value-type property read as object, wraps the
            // member access in a UnaryExpression, so that layer is stripped first. Any body that
            // is not then a member access makes the cast throw.
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            OnPropertyChanged(((MemberExpression)body).Member.Name);
        }

        /// <summary>
        /// Tells bindings that the view's ViewModel changed (views with a typed ViewModel call it from its setter).
        /// </summary>
        protected void OnViewModelChanged(object viewModel = null)
        {
            // The argument is not used; the raised name is always ViewModel.
            OnPropertyChanged("ViewModel");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleViewUserControlLoadedEvent(object sender, RoutedEventArgs eventArgs)
        {
            // Unsubscribes first, so a later Loaded, which WPF raises again when the control
            // re-enters the tree, does not repeat the notifications.
            Loaded -= HandleViewUserControlLoadedEvent;

            // The view's own hook runs before the view model is told the view has loaded.
            OnViewLoaded();

            ((IView)this).ViewModel.RaiseViewLoaded();
        }
    }
}
