using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace EvneVex.UI.Extensions
{
    /// <summary>
    /// Extension methods for the <see cref="FrameworkElement"/> class.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Gets the element's DataContext cast to <typeparamref name="TInterface"/>. Throws an exception if the actual DataContext or the
        /// cast DataContext are null.
        /// </summary>
        /// <typeparam name="TInterface">The expected interface type.</typeparam>
        /// <param name="element">The element in which to look for the DataContext.</param>
        /// <returns>The cast interface.</returns>
        public static TInterface GetDataContextOfInterfaceType<TInterface>(this FrameworkElement element)
            where TInterface : class
        {
            // The class constraint does not guarantee an interface, so class types are rejected
            // here even when the DataContext derives from them.
            if (!typeof(TInterface).IsInterface)
            {
                throw new InvalidOperationException(typeof(TInterface).Name + " is not an interface type.");
            }
            else if (element.DataContext is TInterface dataContext)
            {
                return dataContext;
            }
            // A null DataContext also ends here, because the type pattern never matches null.
            throw new InvalidOperationException(element.GetType().Name + " requires a DataContext that implements " + typeof(TInterface).Name);
        }

        /// <summary>
        /// Ensures that the element's DataContext implements or inherits the specified interface type. This method performs an immediate,
        /// synchronous check. In order to implement a check that is deferred until FrameworkElement.Loaded, consider using
        /// <see cref="EnsureDataContextImplementsInterfaceOfTypeDeferred"/> instead.
        /// </summary>
        /// <param name="element">The element on which to check the DataContext type.</param>
        /// <param name="interfaceType">The interface type the DataContext must implement or inherit.</param>
        public static void EnsureDataContextImplementsInterfaceOfTypeImmediate(this FrameworkElement element, Type interfaceType)
        {
            // Before initialization this returns silently without checking anything.
            if (element.IsInitialized)
            {
                EnsureDataContextImplementsInterfaceOfType(element, interfaceType);
            }
        }

        /// <summary>
        /// Ensures that the element's DataContext implements or inherits the specified interface type. This method executes deferred, such that this check is put on the <see cref="Dispatcher.CurrentDispatcher"/>
        /// and executes when the element is elevated to the FrameworkElement.Loaded priority state. In order to ensure an immediate check, consider using
        /// <see cref="EnsureDataContextImplementsInterfaceOfTypeImmediate"/> instead.
        /// </summary>
        /// <param name="element">The element on which to check the DataContext type.</param>
        /// <param name="interfaceType">The interface type the DataContext must implement or inherit.</param>
        public static void EnsureDataContextImplementsInterfaceOfTypeDeferred(this FrameworkElement element, Type interfaceType)
        {
            // The check is queued on the calling thread's dispatcher, not necessarily the
            // element's, at Loaded priority. A failure is thrown on that dispatcher later, not to
            // this caller.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => EnsureDataContextImplementsInterfaceOfType(element, interfaceType)), DispatcherPriority.Loaded);
        }

        private static void EnsureDataContextImplementsInterfaceOfType(this FrameworkElement element, Type interfaceType)
        {
            // Unlike GetDataContextOfInterfaceType, a null DataContext or
            // BindingOperations.DisconnectedSource passes without error.
            if (!interfaceType.IsInterface)
            {
                throw new InvalidOperationException(interfaceType.Name + " is not an interface type.");
            }
            else if (element.DataContext != null && element.DataContext != BindingOperations.DisconnectedSource
                && !element.DataContext.GetType().GetInterfaces().Any(i => i.IsGenericType ? interfaceType.IsAssignableFrom(i.GetGenericTypeDefinition()) : interfaceType.IsAssignableFrom(i)))
            {
                // Generic interfaces on the DataContext are compared by their open definition, so
                // passing typeof(IList<>) accepts a DataContext that implements IList<string>.
                throw new InvalidOperationException(element.GetType().Name + " requires a DataContext that implements " + interfaceType.Name);
            }
        }
    }
}
