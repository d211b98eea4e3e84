/*
 * Provides two Unity container extensions for pairing views with view models. LoadViewForModel
 * resolves a view model and hands back the view it exposes. RegisterView derives the view, view
 * interface and view model type names from a view model interface by naming convention, then
 * registers whichever of those types exist in that interface's assembly. Both log any failure and
 * rethrow it.
 */
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using System;
using System.Runtime.CompilerServices;

namespace Unity
{
    /// <summary>
    /// A static class for utilities methods that work with Unity containers.
    /// </summary>
    public static class ContainerExtensions
    {
        /// <summary>
        /// Resolves the supplied <see cref="IViewModel"/> type and returns its view.
        /// </summary>
        /// <typeparam name="TViewModel">The model for which to get the view.</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IView LoadViewForModel<TViewModel>(this IUnityContainer container)
            where TViewModel : IViewModel
        {
            try
            {
                var model = container.Resolve<TViewModel>();
                // The result is whatever the resolved model exposes as View; no view is resolved
                // separately here.
                return model.View;
            }
            catch (Exception ex)
            {
                var typeName = ExceptionLogger.Try(() => typeof(TViewModel).Name);
                ExceptionLogger.LogException(ex, "loading view for [{0}]", typeName);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Registers the view and view model that belong to the specified view model interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]        
        public static void RegisterView(this IUnityContainer container, Type viewModelInterfaceType)
        {
            try
            {
                // A null type registers nothing and returns without error.
                if (viewModelInterfaceType is object)
                {
                    if (!viewModelInterfaceType.IsInterface)
                    {
                        throw new ArgumentException("Type must be an interface", nameof(viewModelInterfaceType));
                    }

                    var viewModelClassName = viewModelInterfaceType.Name;
                    if (viewModelInterfaceType.IsInterface)
                    {
                        // Drops the leading I, so IOrderViewModel gives OrderViewModel.
                        viewModelClassName = viewModelClassName.Remove(0, 1);
                    }

                    // Only the trailing "Model" of "ViewModel" is removed: OrderViewModel becomes OrderView.
                    var viewClassName = viewModelClassName.EndsWith("ViewModel") ? viewModelClassName.Remove(viewModelClassName.Length - 5) : viewModelClassName;
                    // With namespace N and IOrderViewModel, this yields N.OrderViewModel,
                    // N.OrderView and N.IOrderView.
                    var nameSpaceName = viewModelInterfaceType.Namespace;
                    var viewModelFullName = nameSpaceName + "." + viewModelClassName;
                    var viewFullName = nameSpaceName + "." + viewClassName;
                    var viewInterfaceFullName = nameSpaceName + ".I" + viewClassName;

                    var assembly = viewModelInterfaceType.Assembly;
                    // This overload returns null for an unknown name, so a missing view class is
                    // simply skipped.
                    var viewType = assembly.GetType(viewFullName);
                    if (viewType is object)
                    {
                        // Once a view class exists, its I-prefixed interface must exist too;
                        // passing true makes a missing one throw into the catch block.
                        var viewInterfaceType = assembly.GetType(viewInterfaceFullName, true);
                        container.RegisterType(viewInterfaceType, viewType);
                    }
                    var viewModelType = assembly.GetType(viewModelFullName);
                    if (viewModelType is object)
                    {
                        // The view model is registered as object under its class name, so callers
                        // resolve it by that name.
                        container.RegisterType(typeof(object), viewModelType, name: viewModelClassName);
                    }
                }
            }
            catch (Exception ex)
            {
                var typeName = ExceptionLogger.Try(() => viewModelInterfaceType.Name);
                ExceptionLogger.LogException(ex, "registering view for [{0}]", typeName);
                throw;
            }
        }
    }
}
